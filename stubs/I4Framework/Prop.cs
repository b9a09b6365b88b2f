// Stand-in for the maker's application framework I4Framework: the process-wide properties (paths, ids,
// the host's windows and command line). The host program (stubs/I4Host) sets them at start.
// The windows are kept in object fields, so that reading the other properties loads no WPF type.
using System;
using System.IO;
using System.Windows;

namespace I4Framework
{
    public static class Prop
    {
        private static object mainWindow;
        private static object mainPage;

        /// <summary>The folder of the running program, ending in a separator.</summary>
        public static string AppRootPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The user's folder shared by the apps (logs, favourites), ending in a separator.</summary>
        public static string AppGlobalRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "I4Framework") + Path.DirectorySeparatorChar;

        /// <summary>The user's folder of this app, where its settings and logs are kept; its siblings are the other apps' folders.</summary>
        public static string AppUsersRootPath = AppGlobalRootPath + "App" + Path.DirectorySeparatorChar;

        /// <summary>The folder of the app manager, whose settings files the apps read.</summary>
        public static string AppManagerPath = AppRootPath;

        /// <summary>The language of the dictionaries; the host takes it from the setting AppCulture.</summary>
        public static string AppCulture = "zh-CHT";

        /// <summary>The dictionaries of the language (resources and Images), relative to the program folder.</summary>
        public static string AppDictionariesRPath
        {
            get { return AppCulture + "/Dictionaries/"; }
        }

        public static string AppDictionariesAPath
        {
            get { return AppRootPath + AppCulture + Path.DirectorySeparatorChar + "Dictionaries" + Path.DirectorySeparatorChar; }
        }

        /// <summary>The shared components' folder; its Images are those of the dictionaries.</summary>
        public static string CommonComPath
        {
            get { return AppDictionariesAPath; }
        }

        public static string AppID = "";

        public static string AppServiceKey = "";

        /// <summary>The program's command-line arguments, without the program and the host's own.</summary>
        public static string[] CommandLineArguments = new string[0];

        /// <summary>Comma-separated names of the program that runs the app manager; empty when there is none to restart.</summary>
        public static string FinalExeName = "";

        public static DateTime BuildDate = DateTime.MinValue;

        public static string QHostVersion = "";

        public static string MainWindowTitle = "";

        /// <summary>Whether the host shows the main window when it is ready; a page that lives in the tray clears it.</summary>
        public static bool IsShowMainWindow = true;

        /// <summary>The host's splash window until Func.CloseSplashScreen.</summary>
        public static object SplashScreen;

        public static Window MainWindow
        {
            get { return (Window)mainWindow; }
            set { mainWindow = value; }
        }

        /// <summary>The page the host shows in the main window.</summary>
        public static FrameworkElement MainPage
        {
            get { return (FrameworkElement)mainPage; }
            set { mainPage = value; }
        }
    }
}
