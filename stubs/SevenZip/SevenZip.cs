// Stand-in for the SevenZipSharp library (namespace SevenZip): the compressor and extractor the parts call.
// The work is handed on to System.IO.Compression, so the archives are zip files; what the compressor makes,
// the extractor restores.
using System;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    public enum CompressionLevel
    {
        Normal,
        Fast,
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone)
        {
            PercentDone = percentDone;
        }

        public byte PercentDone { get; private set; }
    }

    public class SevenZipCompressor
    {
        public CompressionLevel CompressionLevel { get; set; }

        public bool IncludeEmptyDirectories { get; set; } = true;

        public event EventHandler<ProgressEventArgs> Compressing;

        public event EventHandler<EventArgs> CompressionFinished;

        /// <summary>System.IO.Compression needs no native library, so the path is not used.</summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }

        public void CompressDirectory(string directory, string archiveName)
        {
            CompressDirectory(directory, archiveName, "*", true);
        }

        /// <summary>Writes the files of the directory that match the pattern into a new archive, named relative
        /// to the directory, then raises CompressionFinished.</summary>
        public void CompressDirectory(string directory, string archiveName, string searchPattern, bool recursive)
        {
            SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string[] files = Directory.GetFiles(root, searchPattern, option);
            System.IO.Compression.CompressionLevel level = CompressionLevel == CompressionLevel.Fast
                ? System.IO.Compression.CompressionLevel.Fastest : System.IO.Compression.CompressionLevel.Optimal;
            using (ZipArchive archive = new ZipArchive(new FileStream(archiveName, FileMode.Create), ZipArchiveMode.Create))
            {
                if (IncludeEmptyDirectories)
                {
                    foreach (string dir in Directory.GetDirectories(root, "*", option))
                    {
                        archive.CreateEntry(EntryName(root, dir) + "/");
                    }
                }
                for (int i = 0; i < files.Length; i++)
                {
                    archive.CreateEntryFromFile(files[i], EntryName(root, files[i]), level);
                    Compressing?.Invoke(this, new ProgressEventArgs((byte)((i + 1) * 100 / files.Length)));
                }
            }
            CompressionFinished?.Invoke(this, EventArgs.Empty);
        }

        private static string EntryName(string root, string path)
        {
            return path.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
        }
    }

    public class SevenZipExtractor
    {
        private readonly string archiveName;

        public SevenZipExtractor(string archiveFullName)
        {
            archiveName = archiveFullName;
        }

        public event EventHandler<ProgressEventArgs> Extracting;

        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>Writes every entry of the archive under the directory, replacing files that are there,
        /// then raises ExtractionFinished.</summary>
        public void ExtractArchive(string directory)
        {
            using (ZipArchive archive = ZipFile.OpenRead(archiveName))
            {
                int count = archive.Entries.Count;
                for (int i = 0; i < count; i++)
                {
                    ZipArchiveEntry entry = archive.Entries[i];
                    string target = Path.Combine(directory, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
                    if (entry.Name == "")
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                    Extracting?.Invoke(this, new ProgressEventArgs((byte)((i + 1) * 100 / count)));
                }
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
