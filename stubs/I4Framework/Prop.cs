// Stand-in for the maker's application framework I4Framework: the process-wide properties (paths, ids,
// the host's windows and command line). The host program (stubs/I4Host) sets them at start.
using System;
using System.IO;

namespace I4Framework
{
    public static class Prop
    {
        /// <summary>The folder of the running program, ending in a separator.</summary>
        public static string AppRootPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The user's folder of this application, where settings and logs are kept.</summary>
        public static string AppUsersRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "I4Framework") + Path.DirectorySeparatorChar;

        public static string AppID = "";

        public static string AppServiceKey = "";
    }
}
