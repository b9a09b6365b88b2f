// The quote host's update, which the core announces (OnCommandMsg 3, reason 1) once it has the new
// quote host in its folder: the running quote host (QuoteHost\I4Connect.exe) is closed so the new
// one can start. Returns the core's folder, "" when the core is not registered.
using System;
using System.Diagnostics;
using System.IO;
using I4Framework;

namespace APPManager
{
    public static class OnLineUpdate
    {
        public static string DoUpdate()
        {
            object tcore = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + Setting.I4ConnectCommandline, "TCore", "");
            if (tcore == null || !File.Exists(tcore.ToString()))
            {
                return "";
            }
            string folder = Path.GetDirectoryName(tcore.ToString());
            foreach (Process process in Process.GetProcessesByName("I4Connect"))
            {
                try
                {
                    if (process.MainModule.FileName.StartsWith(folder))
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, "APPManager.OnLineUpdate", ex.Message);
                }
            }
            return folder;
        }
    }
}
