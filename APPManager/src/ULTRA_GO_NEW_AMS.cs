// Starts the quote host of the core's folder (Common.tcore_path) after its update, on the UI thread
// it belongs to.
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

namespace APPManager
{
    public class ULTRA_GO_NEW_AMS : DispatcherObject
    {
        public static readonly ULTRA_GO_NEW_AMS self = new ULTRA_GO_NEW_AMS();

        public void ExecuteQHostAppNew()
        {
            string exe = Common.tcore_path + "\\QuoteHost\\I4Connect.exe";
            if (File.Exists(exe))
            {
                Process.Start(new ProcessStartInfo(exe, Setting.I4ConnectCommandline) { WorkingDirectory = Path.GetDirectoryName(exe) });
            }
        }
    }
}
