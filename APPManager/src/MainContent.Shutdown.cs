/*
 * Shows and restores the main window, shuts the application down, finds and ends related
 * processes, opens the message-log window and dispatches tray menu clicks. A tray click reaches
 * mi_Click, which picks an action by the item's Tag and calls ShowMainWindow, CloseSystem,
 * ShowSystemMessageLog or a settings page. CloseSystem asks for confirmation, checks for running
 * MC processes through CheckMCRunning, shows a closing dialog, calls KillProcess for "Apps" and
 * then "TCore", and finally ends its own process. CheckMCRunning, CheckProcess, KillProcess and
 * ForceKillTCore all join the running processes with WMI Win32_Process rows by process id, so they
 * can decide by executable path prefix. When KillProcess stops TCore through the API, it arms a
 * one-shot 12-second timer that calls ForceKillTCore if the disconnect sequence has not finished
 * by then.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;
using APPManager.SystemManager;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Brings the main window to the front, or handles a failed login instead. It does nothing
        /// while any change-password window is in the Normal state. With an empty login_id and the
        /// login window not visible, it either restarts TCore or resets the login form. Otherwise
        /// it restores the window on the dispatcher. x and y give a screen point to centre the
        /// window on, and -1 for either one means no repositioning.
        /// </summary>
        private void ShowMainWindow(bool waitTCoreKill = true, double x = -1, double y = -1)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[ShowMainWindow] waitTCoreKill=" + waitTCoreKill.ToString() + " x= " + x + " y=" + y);
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[ShowMainWindow] waitTCoreKill=" + waitTCoreKill.ToString() + " x=" + x + " y=" + y + " login_id="+login_id);
                //有changepassword page開啟，不做任何事
                foreach (var item in dict_changePwd_win.Values)
                {
                    // Only a window in the Normal state blocks the call. Minimized or maximized
                    // windows and null entries in dict_changePwd_win let it continue.
                    if (item != null && item.WindowState == WindowState.Normal)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[ShowMainWindow] return... do nothing");
                        return;
                    }
                }

                //登入失敗
                if (login_id == "" && loginWin.Visibility != Visibility.Visible)
                {
                    //CP登入時，若在ShowPage和LoginWindow的地方，都饅一拍，TCore會比AppManager提早kill掉。
                    //這邊的作法是，若appmanager&login還沒做就。就把核心kill掉，重開一次
                    if (waitTCoreKill)
                    {
                        // Every matching TCore process is ended first, then ConnectTCore(true) is
                        // called, so the core starts again from a fresh process rather than
                        // reusing the old one.
                        KillProcess("TCore");
                        ConnectTCore(true);
                    }
                    else
                    {
                        //重登
                        if (login_id == "")
                        {
                            // The form is reset so the user can try again: the error text comes
                            // from resource ErrorMsg.k00, with "Login fail" as the fallback, and
                            // both login and register are enabled again.
                            Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k00", "Login fail").ToString();
                            Common.loginData.LoginEnable = true;
                            Common.loginData.RegisterEnable = true;
#pragma warning disable CS4014 // 由於此呼叫不會等候，因此會在呼叫完成前先繼續執行目前的方法
                            // The close is queued on the dispatcher and not awaited, which is why
                            // CS4014 is suppressed. Setting loadingDialog to null afterwards lets
                            // later code see that no dialog is open.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                //登入圈圈
                                try
                                {
                                    if (Common.loadingDialog != null)
                                    {
                                        Common.loadingDialog.Close();
                                        Common.loadingDialog = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
#pragma warning restore CS4014 // 由於此呼叫不會等候，因此會在呼叫完成前先繼續執行目前的方法
                        }
                    }
                }
                else
                {
                   
                    // The window work is queued and runs after this method has returned, so the
                    // outer try does not cover it. The lambda therefore catches and logs its own
                    // exceptions.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            // A minimized window is restored to Normal first, so that the Show and
                            // Activate calls below bring up a window the user can actually see.
                            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                            {
                                Application.Current.MainWindow.WindowState = WindowState.Normal;                           
                            }
                            // Setting Topmost to true and then back to false pushes the window
                            // above other windows once. An AppManagerTopmost property of "1" then
                            // turns Topmost back on, so the window stays above others.
                            Application.Current.MainWindow.Topmost = true;
                            Application.Current.MainWindow.Show();
                            Application.Current.MainWindow.Activate();
                            Application.Current.MainWindow.Topmost = false;
                            if (I4Framework.Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                            {
                                Application.Current.MainWindow.Topmost = true;
                            }
                            //非postfix 4模式，才做螢幕復位的動作
                            if (MainWindowPostfix != "4")
                            {
                                // The workingArea_left/right/top/bottom bounds compared below are
                                // read after this call.
                                GetAllWorkingArea();
                                if (x != -1 && y != -1)
                                {
                                    // The window is centred on the given point. For example, x=800
                                    // and y=600 with a 400x300 window give Left=600 and Top=450.
                                    Application.Current.MainWindow.Left = x - (Application.Current.MainWindow.ActualWidth / 2);
                                    Application.Current.MainWindow.Top = y - (Application.Current.MainWindow.ActualHeight / 2);
                                }
                                //把main window移動正確的位置，確認在可以顯示的螢幕範圍內，進行移動
                                if (!(Application.Current.MainWindow.Left >= workingArea_left && Application.Current.MainWindow.Left < workingArea_right && Application.Current.MainWindow.Top >= workingArea_top && Application.Current.MainWindow.Top < workingArea_bottom))
                                {
                                    Application.Current.MainWindow.Left = 0;
                                    Application.Current.MainWindow.Top = 0;
                                }
                            }

                            //ctp~
                            if (Common.isCTP)
                            {
                                // In CTP mode btn12 is collapsed each time the window is shown.
                                btn12.Visibility = Visibility.Collapsed;
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // To close the main window
        public void CloseSystem(bool useCoreQuit = false, bool confirmMsg = true, bool killMCApp = true)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "CloseSystem useCoreQuit = " + useCoreQuit.ToString() + " confirmMsg = " + confirmMsg.ToString());
            try
            {
                //需要有confirm訊息，才會去詢問使用者是否要關閉應用程式
                if (islogined && confirmMsg)
                {
                    //Ask user
                    DialogWindow exitConfirmWin = new DialogWindow(DialogWindow.DialogType.ExitConfirmation, true, "", "", true);
                    // If assigning the owner throws, the catch block makes the dialog a taskbar
                    // window, centred on screen. Its title is built from the App.LoginWindowTitle
                    // resource plus the culture-specific Postfix value.
                    try
                    {
                        exitConfirmWin.Owner = Application.Current.MainWindow;

                        if (MainWindowPostfix == "4")
                        {
                            exitConfirmWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        exitConfirmWin.ShowInTaskbar = true;
                        exitConfirmWin.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                        exitConfirmWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    };
                    exitConfirmWin.ShowDialog();


                    // A null or false DialogResult means the user cancelled. A true result
                    // continues only if CheckAliveOrderFromTCore returns true. Both exits call
                    // GrayWindow(false) before returning.
                    if (exitConfirmWin.DialogResult != null && (bool)exitConfirmWin.DialogResult == true) //continue closing program else return immediately
                    {
                        if (!CheckAliveOrderFromTCore())
                        {
                            GrayWindow(false);
                            return;
                        }
                    }
                    else
                    {
                        GrayWindow(false);
                        return;
                    };
                }
                else { }; //未登入是否確認，直接進行關閉

                //判斷MC是執行中，跳出警告訊息視窗
                if ((login_id != ""?CheckMCRunning():false))
                {
                    return;
                }

                // This closing dialog is shown modelessly with Show, so the shutdown steps below
                // keep running while it is on screen.
                DialogWindow win = new DialogWindow(DialogWindow.DialogType.LoadingClose, false, "", "", true);
                try
                {
                    win.Owner = Application.Current.MainWindow;
                    if (MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception ex)
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                win.Show();
                win.Activate();

                // The timers are disposed before any process is ended, so their callbacks do not
                // start new work during shutdown.
                if (appIdListTimer != null)
                    appIdListTimer.Dispose();

                if (updateTimer != null)
                    updateTimer.Dispose();

                // Apps are ended before TCore. Because && short-circuits, a false result from the
                // Apps pass skips the TCore pass entirely. KillProcess returns false only when its
                // own setup throws.
                if (KillProcess("Apps", false, killMCApp) && KillProcess("TCore", useCoreQuit))
                {
                    if (m_notifyIcon != null)
                        m_notifyIcon.Dispose();
                    win.Close();
                    // Ending the current process stops the application at once, without a normal
                    // WPF shutdown. That is why the tray icon is disposed first.
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //判斷mc是否執行中
        private static bool CheckMCRunning()
        {
            bool r = false;
            //just for MCTrader
            if (Common.version_type != Common.VersionType.MCTrader)
                return false;

            try
            {
                bool isMCRunning = false;

                // The WMI ProcessId is a boxed uint, hence the double cast. Processes that exit
                // between the two snapshots drop out of the join. A row whose ExecutablePath is
                // null makes StartsWith throw, and the per-item catch then skips that row.
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    var query = Process.GetProcesses().Join(
                       results.Cast<ManagementObject>(),
                       p => p.Id,
                       mo => (int)(uint)mo["ProcessId"],
                       (p, mo) => new
                       {
                           Process = p,
                           Path = (string)mo["ExecutablePath"],
                           CommandLine = (string)mo["CommandLine"],
                       });


                    foreach (var item in query)
                    {
                        try
                        {
                            // An empty root is skipped so that it cannot prefix-match every path.
                            // The break leaves the foreach at the first match under either root.
                            if (mc_root32 != "" && item.Path.StartsWith(mc_root32))
                            {
                                if (item.Process.ProcessName == "MultiCharts" ||
                                    item.Process.ProcessName == "MultiCharts64" ||
                                    item.Process.ProcessName == "MCPortfolio" ||
                                    item.Process.ProcessName == "QuoteManager")
                                {
                                    isMCRunning = true;
                                    break;
                                }
                            }                                
                            if (mc_root64 != "" && item.Path.StartsWith(mc_root64))
                            {
                                if (item.Process.ProcessName == "MultiCharts" ||
                                    item.Process.ProcessName == "MultiCharts64" ||
                                    item.Process.ProcessName == "MCPortfolio" ||
                                    item.Process.ProcessName == "QuoteManager")
                                {
                                    isMCRunning = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            continue;
                        }
                    }
                }
                if (isMCRunning)
                {
                    //show msg win
                    DialogWindow win = new DialogWindow(DialogWindow.DialogType.MCStillRunningWarning, true, "", "", true);
                    try
                    {
                        win.Owner = Application.Current.MainWindow;
                        if (MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                    }
                    win.ShowDialog();
                    // True means the user chose to continue closing, so r stays false. False sets
                    // r to true, which makes CloseSystem return. A null result leaves r false.
                    if (win.DialogResult != null)
                    {
                        if ((bool)win.DialogResult == true)
                        {
                            r = false;
                        }
                        else
                        {
                            r = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return r;
        }

        //修改成找process name，如果有加入同檢查，如果沒有資訊就都call process name
        // 1. Quote Server from MC, it's process name is "QuoteManager" from "MultiCharts.exe".
        // 2. 由於 MC 要停 QM 中的 service, 有可能 MC kill 別人的 QM
        // 3. 因此應該用 path 判斷
        public static bool CheckProcess(string name)
        {
            try
            {
                // The registry key name is the TCSystemName value, with "_SIM" appended in SIM
                // sessions. The TCore value is treated as a path, and its parent folder becomes
                // the root. For example, D:\Srv\Core yields D:\Srv.
                string serverRoot = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (SessionType == "SIM")
                {
                    serverRoot += "_SIM";
                }
                Object tcore_reg = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + serverRoot, "TCore", "");
                string serverRootPath = "";
                // Registry.GetValue returns null when the key is absent. In that case the
                // application root is used as the server root instead.
                if (tcore_reg != null)
                {
                    DirectoryInfo dl = new DirectoryInfo(tcore_reg.ToString());
                    serverRootPath = dl.Parent.FullName;
                }
                else
                {
                    serverRootPath = I4Framework.Prop.AppRootPath;
                }
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    var query = Process.GetProcesses().Join(
                       results.Cast<ManagementObject>(),
                       p => p.Id,
                       mo => (int)(uint)mo["ProcessId"],
                       (p, mo) => new
                       {
                           Process = p,
                           Path = (string)mo["ExecutablePath"],
                           CommandLine = (string)mo["CommandLine"],
                       });

                    foreach (var item in query)
                    {
                        try
                        {
                            // The Apps test ignores the process name, so any program started from
                            // AppFiles counts as running.
                            if (name == "Apps")
                            {
                                if (item.Path.StartsWith(I4Framework.Prop.AppRootPath + "AppFiles"))
                                {
                                    return true;
                                }
                            }
                            else if (name == "TCore")
                            {
                                if (item.Process.ProcessName.StartsWith(name) && item.Path.StartsWith(serverRootPath))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (item.Process.ProcessName.StartsWith(name) && item.Path.StartsWith(I4Framework.Prop.AppRootPath))
                                {
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                    // False comes both from a scan with no match and from an exception in the
                    // setup, so callers cannot tell the two apart.
                    return false;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Ends the processes chosen by name and returns true once the scan finishes, even if
        /// individual kills failed. It returns false only when the lookup setup throws. With
        /// useCoreQuit and "TCore", it disconnects through the APIs instead and scans nothing.
        /// </summary>
        public static bool KillProcess(string name, bool useCoreQuit = false, bool killMCApp = true)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[KillProcess] name=" + name + " useCoreQuit=" + useCoreQuit.ToString());
            try
            {
                //如果是core反登出的狀況，則call core的function，kill process
                //但是，要做timer，怕core timeout...超過時間就直接用kill的
                if (useCoreQuit && name == "TCore")
                {
                    try
                    {
                        System.Threading.Timer timer = null;
                        //有kill死亡時間，如果超過時間則會強迫kill
                        if (I4Framework.Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1")
                        {
                            // With a period of 0 the timer fires only once, after 12000 ms, on a
                            // pool thread. If a call below throws, the timer is never disposed, so
                            // ForceKillTCore still runs. When KillTCore is not "1", no timer is
                            // armed at all.
                            timer = new System.Threading.Timer(new System.Threading.TimerCallback(ForceKillTCore), null, 12000, 0);
                        }
                        Trace.WriteLine("TCore CoreQuit & Disconnect......start");
                        Trace.WriteLine("QuoteAccountAPI Disconnect");
                        // The order is: the quote and trade account APIs, then the quote and trade
                        // adv APIs, then memberAPI CoreQuit and finally memberAPI Disconnect.
                        QuoteAccountAPI.Disconnect();
                        Trace.WriteLine("TradeAccountAPI Disconnect");
                        TradeAccountAPI.Disconnect();
                        Trace.WriteLine("QuoteAdvAPI Disconnect");
                        QuoteAdvAPI.Disconnect();
                        Trace.WriteLine("TradeAdvAPI Disconnect");
                        TradeAdvAPI.Disconnect();
                        Trace.WriteLine("MemberLoginAPI CoreQuit");
                        memberAPI.CoreQuit();
                        Trace.WriteLine("MemberLoginAPI Disconnect");
                        memberAPI.Disconnect();
                        Trace.WriteLine("TCore CoreQuit & Disconnect......OK");
                        if (timer != null)
                        {
                            timer.Dispose();
                            timer = null;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    return true;
                }
                // The server root is resolved the same way as in CheckProcess, including the _SIM
                // suffix and the fallback to AppRootPath.
                string serverRoot = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (SessionType == "SIM")
                {
                    serverRoot += "_SIM";
                }
                Object tcore_reg = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + serverRoot, "TCore", "");
                string serverRootPath = "";
                if (tcore_reg != null)
                {
                    DirectoryInfo dl = new DirectoryInfo(tcore_reg.ToString());
                    serverRootPath = dl.Parent.FullName;
                }
                else
                {
                    serverRootPath = I4Framework.Prop.AppRootPath;
                }
                //keep alive app 的 root path
                List<string> appid_rootpath_list = new List<string>();
                // Folders of keep-alive app IDs are collected so the Apps pass can spare their
                // processes. The match is a path prefix test against AppFiles\<id>\.
                foreach (var item in list_keepAliveAppID)
                {
                    appid_rootpath_list.Add(I4Framework.Prop.AppRootPath + "AppFiles\\" + item + "\\");
                }
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    var query = Process.GetProcesses().Join(
                       results.Cast<ManagementObject>(),
                       p => p.Id,
                       mo => (int)(uint)mo["ProcessId"],
                       (p, mo) => new
                       {
                           Process = p,
                           Path = (string)mo["ExecutablePath"],
                           CommandLine = (string)mo["CommandLine"],
                       });

                    // Each process is handled on its own. An exception, such as access denied or a
                    // null path, only skips that item.
                    foreach (var item in query)
                    {
                        try
                        {
                            // An Apps pass never reaches the name-based branches below, so for
                            // "Apps" only AppFiles and MC processes are candidates.
                            if (name == "Apps")
                            {
                                //appid_rootpath_list 不砍
                                bool dontKill = false;
                                foreach (var update_path in appid_rootpath_list)
                                {
                                    if (item.Path.StartsWith(update_path))
                                    {
                                        dontKill = true;
                                        break;
                                    }
                                }
                                if (!dontKill)
                                {
                                    // Every executable under AppFiles is ended, whatever its name,
                                    // unless it belongs to a keep-alive app folder.
                                    if (item.Path.StartsWith(I4Framework.Prop.AppRootPath + "AppFiles"))
                                    {
                                        //kill AppFiles下的所有lib
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[KillProcess] kill app process path=" + item.Path);
                                        // WaitForExit has no timeout, so the scan blocks until
                                        // each ended process is really gone.
                                        item.Process.Kill();
                                        item.Process.WaitForExit();
                                    }
                                    //MC
                                    else if (Common.version_type == Common.VersionType.MCTrader)
                                    {
                                        // Unlike CheckMCRunning, any process under an MC root is
                                        // ended here, not only the four named ones. A path under
                                        // both roots is killed twice, and the second kill's
                                        // exception is skipped.
                                        if (killMCApp)
                                        {
                                            if (mc_root32 != "" && item.Path.StartsWith(mc_root32))
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + item.Path);
                                                item.Process.Kill();
                                                item.Process.WaitForExit();
                                            }
                                            if (mc_root64 != "" && item.Path.StartsWith(mc_root64))
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + item.Path);
                                                item.Process.Kill();
                                                item.Process.WaitForExit();
                                            }
                                        }
                                    }
                                }
                            }
                            else if (item.Process.ProcessName.StartsWith(name) && item.Path.StartsWith(serverRootPath))
                            {
                                if (name == "TCore")
                                {
                                    // KillTCore set to anything but "1" leaves TCore running, and
                                    // the method still returns true.
                                    if (I4Framework.Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1")
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[KillProcess] kill TCore process path=" + item.Path);
                                        item.Process.Kill();
                                        item.Process.WaitForExit();
                                    }
                                    else
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, Application.Current, "[KillProcess] KillTCore = 0 ...... Do NOT kill TCore!!");
                                    }
                                }
                                else
                                {
                                    item.Process.Kill();
                                    item.Process.WaitForExit();
                                }
                            }
                            //其他的
                            else if (item.Process.ProcessName.StartsWith(name) && item.Path.StartsWith(I4Framework.Prop.AppRootPath))
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[KillProcess] kill process path=" + item.Path);
                                item.Process.Kill();
                                item.Process.WaitForExit();
                            }
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Timer callback that runs on a pool thread when CoreQuit has not finished within 12
        /// seconds; state is not read. It disconnects memberAPI, then ends every process under the
        /// server root whose name starts with TCore. Unlike KillProcess, it does not check the
        /// KillTCore setting before killing.
        /// </summary>
        public static void ForceKillTCore(object state)
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, Application.Current, "[ForceKillTCore] CoreQuit timeout(12s)!! force to kill TCore.exe process");
                if (memberAPI != null)
                    memberAPI.Disconnect();
                string serverRoot = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (SessionType == "SIM")
                {
                    serverRoot += "_SIM";
                }
                Object tcore_reg = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + serverRoot, "TCore", "");
                string serverRootPath = "";
                if (tcore_reg != null)
                {
                    DirectoryInfo dl = new DirectoryInfo(tcore_reg.ToString());
                    serverRootPath = dl.Parent.FullName;
                }
                else
                {
                    serverRootPath = I4Framework.Prop.AppRootPath;
                }
                // The process scan is the same WMI join used by KillProcess, and per-item failures
                // are skipped.
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    var query = Process.GetProcesses().Join(
                       results.Cast<ManagementObject>(),
                       p => p.Id,
                       mo => (int)(uint)mo["ProcessId"],
                       (p, mo) => new
                       {
                           Process = p,
                           Path = (string)mo["ExecutablePath"],
                           CommandLine = (string)mo["CommandLine"],
                       });
                    foreach (var item in query)
                    {
                        try
                        {
                            if (item.Process.ProcessName.StartsWith("TCore") && item.Path.StartsWith(serverRootPath))
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[ForceKillTCore] kill TCore process path=" + item.Path);
                                item.Process.Kill();
                                item.Process.WaitForExit();
                            }
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps only one message-log window. A visible window is activated. A hidden or closed
        /// window gets replaced by a new window and viewer, and the field then points at the new
        /// instance.
        /// </summary>
        public void ShowSystemMessageLog()
        {
            try
            {
                if (systemMessageLogWindow != null && systemMessageLogWindow.Visibility == Visibility.Visible)
                {
                    systemMessageLogWindow.Activate();
                }
                else
                {
                    systemMessageLogViewer = new SystemMessageLogViewer();
                    systemMessageLogWindow = new Window();
                    // The Closed handler clears both fields, so the next call builds a fresh
                    // window instead of touching a closed one.
                    systemMessageLogWindow.KeyDown += SystemMessageLogWindow_KeyDown;
                    systemMessageLogWindow.Style = Func.GetResource("AppWindowStyle", null) as Style;
                    systemMessageLogWindow.Closed += SystemMessageLogWindow_Closed;
                    systemMessageLogWindow.ResizeMode = ResizeMode.NoResize;
                    systemMessageLogWindow.Icon = Application.Current.MainWindow.Icon;
                    systemMessageLogWindow.Title = Func.GetResource("APPM.k811", "Message Log").ToString();
                    systemMessageLogWindow.Height = 550;
                    systemMessageLogWindow.Width = 410;
                    systemMessageLogWindow.Content = systemMessageLogViewer;

                    System.Windows.Rect workingAreas = SystemParameters.WorkArea;
                    // The window is placed at the bottom of the primary work area, 250 px in from
                    // the right edge. For example, a work area ending at 1920 by 1040 gives Left =
                    // 1920 - 410 - 250 = 1260 and Top = 1040 - 550 = 490.
                    systemMessageLogWindow.Left = workingAreas.Right - systemMessageLogWindow.Width - 250;
                    systemMessageLogWindow.Top = workingAreas.Bottom - systemMessageLogWindow.Height;
                    systemMessageLogWindow.Show();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape closes the log window, and closing it also triggers the field reset in
        /// SystemMessageLogWindow_Closed.
        /// </summary>
        private void SystemMessageLogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                    systemMessageLogWindow.Close();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clearing the fields makes ShowSystemMessageLog create a new window next time.
        /// </summary>
        private void SystemMessageLogWindow_Closed(object sender, EventArgs e)
        {
            systemMessageLogWindow = null;
            systemMessageLogViewer = null;
        }

        /// <summary>
        /// Tray menu handler that acts on the clicked item's Tag text. Senders that are not
        /// ToolStripMenuItem are ignored. A null Tag throws in ToString, and the outer catch logs
        /// it. Tags that match no case do nothing.
        /// </summary>
        private void mi_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.ToolStripMenuItem mi = sender as System.Windows.Forms.ToolStripMenuItem;
                if (mi == null)
                    return;
                string tabItem = mi.Tag.ToString();
                switch (tabItem)
                {
                    case "log":
                        this.ShowSystemMessageLog();
                        break;
                    case "unlock":
                        this.ShowMainWindow(true);
                        break;
                    case "close":
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "CloseSystem from mi_Click close");
                        // Closing from the tray stops TCore through the CoreQuit API path, with
                        // its 12-second forced-kill fallback.
                        this.CloseSystem(true);
                        break;
                    // Every window except the main one is hidden, the default layout is flagged
                    // for reloading, and then TCLogInOut(true) is called.
                    case "loginout":
                        //隱藏其餘window
                        foreach (Window item in Application.Current.Windows)
                        {
                            if (item != Application.Current.MainWindow)
                            {
                                item.Hide();
                            }
                        }
                        this.needLoadDefaultLayout = true;
                        this.TCLogInOut(true);
                        break;
                    case "5":
                        object commandParam = "";
                        // Publishes command 4 on the AppManager_Command topic with an empty
                        // parameter, which is passed by reference.
                        memberAPI.TopicPublish("AppManager_Command", 4, "", ref commandParam);
                        break;
                    case "0":
                        //help
                        string HelpSite = I4Framework.Func.GetAppGlobalPermanentData("HelpSite1", "", false).ToString();
                        try
                        {
                            // The HelpSite1 value is handed to the shell. If that throws, a second
                            // attempt starts iexplore with the same value.
                            Process.Start(new ProcessStartInfo(HelpSite));
                        }
                        catch (Exception)
                        {
                            //Most of the security policy is different when launching a new app.. Attempt for 3rd best option.
                            Process.Start("iexplore", HelpSite);
                        }
                        break;
                    // Tags 1 to 4 open settings pages, and the page numbers depend on
                    // NewAppManager. With "1", page 3 opens and SystemSettingPage.self picks a
                    // sub-page. With "2" or postfix "4", ShowPage takes the sub-page as a second
                    // argument. Otherwise an older page number is used. For tag 1 these are 3 plus
                    // sub-page 3, ShowPage(3,3), or ShowPage(5).
                    case "1":
                        //setting select app top
                        if (NewAppManager == "1")
                        {
                            ShowPage(3);
                            SystemSettingPage.self.ShowPage(3);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(3, 3);
                        }
                        else
                        {
                            ShowPage(5);
                        }
                        // In postfix "4" mode the page is switched without calling ShowMainWindow,
                        // so the window is not brought forward or moved.
                        if (MainWindowPostfix != "4")
                            this.ShowMainWindow(true);
                        break;
                    // Tag 2 opens ShowPage(2), ShowPage(2,1) or ShowPage(1), depending on the
                    // mode.
                    case "2":
                        //setting select membership
                        if (NewAppManager == "1")
                        {
                            ShowPage(2);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(2, 1);
                        }
                        else
                        {
                            ShowPage(1);
                        }
                        if (MainWindowPostfix != "4")
                            this.ShowMainWindow(true);
                        break;
                    // Tag 3 opens page 3 with sub-page 2, ShowPage(3,2) or ShowPage(4).
                    case "3":
                        //setting select horizontal pagination
                        if (NewAppManager == "1")
                        {
                            ShowPage(3);
                            SystemSettingPage.self.ShowPage(2);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(3, 2);
                        }
                        else
                        {
                            ShowPage(4);
                        }
                        if (MainWindowPostfix != "4")
                            this.ShowMainWindow(true);
                        break;
                    // Tag 4 opens page 3 in every mode. Only the NewAppManager "1" mode also
                    // selects sub-page 1 on SystemSettingPage.self.
                    case "4":
                        //setting select basic settings
                        if (NewAppManager == "1")
                        {
                            ShowPage(3);
                            SystemSettingPage.self.ShowPage(1);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(3);
                        }
                        else
                        {
                            ShowPage(3);
                        }
                        if (MainWindowPostfix != "4")
                            this.ShowMainWindow(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
