/*
 * Static helpers on MainContent that manage the lifecycle of installed apps and their supporting
 * core components. ProcessRunning finds running processes launched from an app's folder under
 * AppFiles and, depending on its flags, reports them, kills them outright or asks the user before
 * killing them. DeleteDirectory removes a folder tree. SetMCPluginValue and ExecTCoreBatch both
 * find the core executable path through the same registry lookup keyed by TCSystemName, adding
 * "_SIM" in a SIM session. Most failures are logged through Func.SystemLogger and swallowed, and
 * ProcessRunning turns failures into true.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    public partial class MainContent :UserControl,System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Returns true when a matching process may still be running: some were found and left
        /// alone, the user declined, a kill failed or an exception occurred. Returns false when
        /// none were found or all were killed. isForce takes precedence over isAlert; with neither
        /// set, finding any process simply returns true.
        /// </summary>
        public static bool ProcessRunning(string exeFullName, string appId, string appName, bool isAlert, bool isForce=false)
        {
            try
            {

                // Holds the Process objects to report or kill; only processes whose executable
                // lies under this app's folder are added.
                var exist_process_list = new System.Collections.Generic.List<System.Diagnostics.Process>();

                // WMI supplies ExecutablePath and CommandLine, which the Process class alone does
                // not give reliably for every process.
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                {
                    using (var results = searcher.Get())
                    {
                        // The inner join keeps only processes present in both snapshots, so one
                        // that exits between GetProcesses and the WMI query drops out.
                        var query = from p in System.Diagnostics.Process.GetProcesses()
                                    join mo in results.Cast<System.Management.ManagementObject>()
                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                    select new
                                    {
                                        Process = p,
                                        Path = (string)mo["ExecutablePath"],
                                        CommandLine = (string)mo["CommandLine"],
                                    };

                        foreach (var process in query)
                        {
                            try
                            {
                                // Matching is by path prefix up to the appId folder itself, so
                                // only that app's executables are caught. ExecutablePath is null
                                // for processes whose path WMI cannot read; StartsWith then throws
                                // and the empty catch skips that process.
                                if (process.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId + "\\"))
                                {
                                    exist_process_list.Add(process.Process);
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
                
                // The count is logged before any action, so the log shows how many instances were
                // found even when they are then killed.
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[ProcessRunning] appId=" + appId + " count=" + exist_process_list.Count);
                // Forced path: no prompt. The first process that fails to die ends the method with
                // true, and the processes after it are not attempted.
                if (isForce && exist_process_list.Count > 0)
                {
                    foreach (var process in exist_process_list)
                    {
                        try
                        {
                            process.Kill();
                            // WaitForExit blocks until the process is gone, so files in the app
                            // folder are released before the caller continues.
                            process.WaitForExit();

                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, appId + " process is killed");
                        }
                        catch (System.Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            return true;
                        }
                    }

                    // GrayWindow(false) runs only when every kill succeeded; the failure return
                    // above skips it.
                    GrayWindow(false);
                    return false;
                }
                else if (isAlert && exist_process_list.Count > 0)
                {
                    // Modal confirmation dialog of popup type 5; its DialogResult decides whether
                    // the processes are killed.
                    DialogWindow dlg_stop = new DialogWindow(5, true, "", "");
                    try
                    {
                        // Setting Owner can throw, for example when the owner window is not yet
                        // shown; the catch then centres the dialog on screen instead.
                        dlg_stop.Owner = Prop.MainWindow;
                        if (MainWindowPostfix == "4")
                        {
                            dlg_stop.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (System.Exception)
                    {
                        dlg_stop.WindowStartupLocation = WindowStartupLocation.CenterScreen; //無法設定 Owner 時，改用別的方式求 CenterScreen。
                        dlg_stop.ShowInTaskbar = true; //順便調整 ShowInTaskbar 屬性，預設為 false。
                        dlg_stop.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, ""); //順便調整 Title 參數，顯示 "多國語言版本"。
                    }
                    // ShowDialog blocks until the user answers, so DialogResult is read only after
                    // the dialog has closed.
                    dlg_stop.ShowDialog();

                    // A null DialogResult or false means the user did not confirm; both fall
                    // through to the true return below.
                    if (dlg_stop.DialogResult.HasValue)
                    {
                        if (dlg_stop.DialogResult.Value)
                        {
                            // Non-modal progress dialog shown while the kills run; it is created
                            // only after the user confirms.
                            DialogWindow dlg_loading = new DialogWindow(Define.POPUP_TYPE.STOP_EXISTING_PROCESS, false, "", "");

                            try
                            {
                                // Owner here comes from Application.Current.MainWindow, while the
                                // confirmation dialog above uses Prop.MainWindow.
                                dlg_loading.Owner = Application.Current.MainWindow;
                                if (MainWindowPostfix == "4")
                                {
                                    dlg_loading.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (System.Exception)
                            {
                                dlg_loading.WindowStartupLocation = WindowStartupLocation.CenterScreen; //無法設定 Owner 時，改用別的方式求 CenterScreen。
                            }
                            // Show rather than ShowDialog, so execution continues into the kill
                            // loop while the dialog stays visible.
                            dlg_loading.Show(); //顯示 Loading 畫面(標題為: 正在終止舊版本程式)。
                            dlg_loading.Activate();
                            
                            try
                            {
                                // One try wraps the whole loop, so a failed kill stops the loop
                                // and leaves the remaining processes running.
                                foreach (var process in exist_process_list)
                                {
                                    process.Kill();
                                    process.WaitForExit();

                                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, appId + " process is killed");
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);

                                dlg_loading.Close(); //結束後關閉 Loading 畫面。
                                GrayWindow(false);
                                return true;
                            }

                            dlg_loading.Close(); //結束後關閉 Loading 畫面。
                            GrayWindow(false);
                            return false;
                        }
                    }

                    // Reached when the user cancels; the window is restored and true is returned
                    // because the processes are still alive.
                    GrayWindow(false);
                    return true;
                }
                else if (exist_process_list.Count > 0)
                {
                    // Found but neither forced nor alerted: only reports that the app is running.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);

                // On an unexpected error the method reports the app as running, so callers treat
                // it as not yet safe to proceed.
                return true;
            }
        }

        
        /// <summary>
        /// Deletes target_dir and everything beneath it, depth first. Returns true if the directory
        /// is gone or never existed, and false if this level throws. A log line is written only
        /// when sender is given.
        /// </summary>
        public static bool DeleteDirectory(string target_dir, object sender=null)
        {
            if (sender != null)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, null, "[DeleteDirectory] " + (sender != null ? "(" + sender + ") " : "") + target_dir);
            }

            // A missing directory counts as success, so repeated calls or calls on paths that were
            // never created do not fail.
            if (Directory.Exists(target_dir) == false)
            {
                return true;
            }

            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    // Clearing attributes removes read-only flags, which would otherwise make
                    // File.Delete throw.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    // The recursive result is ignored and sender is not passed on, so
                    // subdirectories are not logged. If a subfolder is left behind, the
                    // non-recursive Directory.Delete below throws on the non-empty folder and this
                    // call returns false; for a\b\c.txt, a locked c.txt leaves b, so deleting a
                    // fails.
                    DeleteDirectory(dir);
                }

                // recursive is false; contents were removed above, so only an empty folder is
                // expected here.
                Directory.Delete(target_dir, false);

                return true;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[DeleteDirectory] Directory = " + target_dir);
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Reads the core executable path from HKEY_LOCAL_MACHINE and writes its grandparent folder
        /// into two HKEY_CURRENT_USER plugin keys. Nothing is written when the path is missing or
        /// the file does not exist.
        /// </summary>
        public static void SetMCPluginValue()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SetMCPluginValue] start");

                // Name of the value written under the trade plugin key; the configuration can
                // override the default shown.
                string tradePluginKey = Func.GetAppGlobalPermanentData("MCTradePluginKey", "MCTCORE");

                string tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                // SIM sessions read a separate registry key, e.g. TCSystemName "X" becomes
                // "X_SIM".
                if (SessionType == "SIM")
                {
                    tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "") + "_SIM";
                }

                // Registry.GetValue returns null when the key is absent and "" when only the value
                // is absent; both leave the path empty, so File.Exists fails and nothing is
                // written.
                object value = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + tcSystemName, "TCore", "");
                string tCoreInstallPath = "";
                if (value != null)
                {
                    tCoreInstallPath = value.ToString();
                }
                if (File.Exists(tCoreInstallPath))
                {
                    FileInfo tCoreFileInfo = new FileInfo(tCoreInstallPath);
                    // Two levels up from the executable: for C:\A\B\core.exe, Directory is C:\A\B
                    // and Parent gives C:\A.
                    string quotePluginPath = tCoreFileInfo.Directory.Parent.FullName;
 
                    // OpenSubKey returns null when the key does not exist, so CreateSubKey makes
                    // it; write access is requested so SetValue can succeed.
                    Microsoft.Win32.RegistryKey rk_quote_root = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (rk_quote_root == null)
                    {
                        rk_quote_root = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    if (rk_quote_root != null)
                    {
                        rk_quote_root.SetValue("Last", quotePluginPath, Microsoft.Win32.RegistryValueKind.String);
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCQuotePlugin key=Last value=" + Prop.AppRootPath);
                    }

                    Microsoft.Win32.RegistryKey rk_trade_root = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (rk_trade_root == null)
                    {
                        rk_trade_root = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    if (rk_trade_root != null)
                    {
                        // The trade key receives the same folder as the quote key, under the
                        // configurable value name rather than "Last".
                        rk_trade_root.SetValue(tradePluginKey, quotePluginPath, Microsoft.Win32.RegistryValueKind.String);
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCTradePlugin key=" + tradePluginKey + " value=" + Prop.AppRootPath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing when memberAPI is null. Otherwise it makes one memberAPI.DoSomething call
        /// with fixed arguments and ignores whatever comes back in pValue. Exceptions are logged
        /// only.
        /// </summary>
        public static void RegisterTCoreDLL()
        {
            try
            {
                if (memberAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[RegisterTCoreDLL] start");
                    object pValue = null;
                    memberAPI.DoSomething(12, 1, "", ref pValue);
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[RegisterTCoreDLL] end");
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the Components\RegAPI.bat script found next to the core executable, using the same
        /// registry lookup as SetMCPluginValue, and blocks until the script ends. A missing script
        /// is logged at debug level, and errors are logged and swallowed.
        /// </summary>
        public static void ExecTCoreBatch()
        {
            try
            {
                string tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                if (SessionType == "SIM")
                {
                    tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "") + "_SIM";
                }

                object value = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + tcSystemName, "TCore", "");
                string tCoreInstallPath = "";
                if (value != null)
                {
                    tCoreInstallPath = value.ToString();
                }
                if (File.Exists(tCoreInstallPath))
                {
                    FileInfo tCoreFileInfo = new FileInfo(tCoreInstallPath);
                    // Unlike SetMCPluginValue, which climbs to the grandparent folder, the script
                    // is looked up in a subfolder of the executable's own folder.
                    string registerBatPath = tCoreFileInfo.DirectoryName + "\\Components\\RegAPI.bat";
                    if (File.Exists(registerBatPath))
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, "start register " + registerBatPath);
                        var processStartInfo = new System.Diagnostics.ProcessStartInfo();
                        processStartInfo.FileName = registerBatPath;
                        FileInfo batFileInfo = new FileInfo(registerBatPath);
                        // The working directory is the script's own folder, so relative paths
                        // inside the batch file resolve there.
                        processStartInfo.WorkingDirectory = batFileInfo.DirectoryName;
                        processStartInfo.UseShellExecute = false;
                        processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        processStartInfo.CreateNoWindow = true; //不要視窗。
                        // The runas verb is set only when IsInRole_Administrator is true and the
                        // OS major version is at least 6.
                        if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                        {
                            processStartInfo.Verb = "runas";
                        }
                        var process = System.Diagnostics.Process.Start(processStartInfo);
                        // Waits without a timeout, so a hung script blocks the calling thread
                        // indefinitely.
                        process.WaitForExit();
                        process.Close();
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, "end register " + registerBatPath);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, registerBatPath + " 不存在");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        // 非 UI Thread 需透過 BeginInvoke / Invoke 才能操作 UI 元件，否則會拋出交叉執行緒之類的錯誤。
        private void ShowStopAppLoadingButton(object state)
        {
            // The signature takes a single object state, so it can serve as a timer or thread-pool
            // callback. If state is not a DialogWindow, nothing happens.
            try
            {
                var loadingDialog = state as DialogWindow;
                if (loadingDialog != null)
                {
                    //開啟顯示 btn_StopAppLoading
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart
                    (
                        delegate() {
                            try
                            {
                                // Visibility is checked when the dispatched delegate runs, not
                                // when it is queued, so a dialog that has already closed does not
                                // get its buttons shown.
                                if (loadingDialog != null && loadingDialog.Visibility == Visibility.Visible)
                                {
                                    loadingDialog.grid_buttons.Visibility = Visibility.Visible;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        }
                    ));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
