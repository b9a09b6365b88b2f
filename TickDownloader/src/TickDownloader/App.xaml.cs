/*
 * Copies the startup arguments into shared static fields that other code can read after startup.
 */
using System.Windows;

namespace TickDownloader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string command, argument;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Any count other than two leaves both fields untouched, which is null unless
            // something else assigns them.
            if (e.Args.Length == 2)
            {
                command = e.Args[0];
                argument = e.Args[1];
            }
        }
    }
}
