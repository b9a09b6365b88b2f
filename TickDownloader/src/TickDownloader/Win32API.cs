/*
 * Declares user32 functions through P/Invoke for finding a window by class or title, sending it a
 * message and bringing it to the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace TickDownloader
{
    class Win32API
    {
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// The class argument is a pointer, so passing IntPtr.Zero matches windows of any class.
        /// </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, IntPtr lpszClass, string lpszWindow);
    }
}
