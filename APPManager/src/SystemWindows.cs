// Bringing a window to the front from a request of another program (the core's topics), where
// Windows would otherwise only flash it in the task bar.
using System.Windows;

namespace APPManager
{
    public static class SystemWindows
    {
        public static void GlobalActivate(Window window)
        {
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            bool topmost = window.Topmost;
            window.Topmost = true;
            window.Activate();
            window.Topmost = topmost;
        }
    }
}
