// Stand-in for the maker's application framework I4Framework: Win32, the window calls of user32.
using System;
using System.Runtime.InteropServices;

namespace I4Framework
{
    public static class Win32
    {
        public const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
