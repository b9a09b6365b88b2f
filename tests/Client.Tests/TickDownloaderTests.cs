using System;
using System.IO;
using TickDownloader;
using Xunit;

namespace Client.Tests
{
    public class TickDownloaderTests
    {
        [Fact]
        public void TheLoggerWritesTheProgramsLogFile()
        {
            string line = "test line " + Guid.NewGuid();

            Global.logger.Info(line);

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "TickDownloader.log");
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains(line, reader.ReadToEnd());
            }
        }
    }
}
