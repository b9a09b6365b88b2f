// The shell's system settings while a member is logged in: the computer is kept from sleeping
// (Win32 SetThreadExecutionState on the UI thread, where the state stays set), and the command line
// the quote host (QuoteHost\I4Connect.exe) is started with: the core's system name.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using I4Framework;

namespace APPManager
{
    public static class Setting
    {
        private const uint ES_CONTINUOUS = 0x80000000, ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static string I4ConnectCommandline
        {
            get { return Func.GetAppGlobalPermanentData("TCSystemName", "", false) + (MainContent.SessionType == "SIM" ? "_SIM" : ""); }
        }

        public static void SetNoSystemSuspend()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED)));
        }

        public static void DisableNoSystemSuspend()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => SetThreadExecutionState(ES_CONTINUOUS)));
        }
    }
}
