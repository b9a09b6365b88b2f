/*
 * Keeps the main window's width and position in app permanent data, drives a custom edge-drag
 * resize, and manages the external TCore process and the memberAPI connection to it. ConnectTCore
 * connects through memberAPI and attaches an exit watcher to the running TCore process via
 * FindTCoreProcess. On failure it retries; on success it hands off to AfterTCoreConnected, which
 * publishes service values, connects the account pages and shows or drives the login window. The
 * TCore executable path comes from a machine registry value keyed by TCSystemName, with a _SIM
 * suffix in SIM sessions, and the registration, watch and wait methods each repeat that lookup.
 * TCLogInOut switches between logging out (killing Apps and TCore) and connecting, while
 * ReStartAppManager kills both and relaunches through Launcher.exe, with shared state held in
 * static fields such as tcore_process, TCore_ReConnect_count, loginWin and m_notifyIcon.
 */
using System;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>
        /// Reads the saved width as text and parses it. The default "-1" fails the width &gt; 0
        /// test, so with nothing saved the window keeps its width. A saved width below the current
        /// MinWidth is also ignored: saved 600 with MinWidth 800 leaves Width untouched. Parse
        /// failures and other errors are only logged.
        /// </summary>
        static void RestoreWindowSize()
        {
            try
            {
                // double.Parse uses the current culture, which matches the culture-dependent
                // width.ToString() that SaveWindowSize writes.
                double width = double.Parse(I4Framework.Func.GetAppPermanentData("WindowWidth", "-1").ToString());
                double min = I4Framework.Prop.MainWindow.MinWidth;
                if(width > 0 && width >= min)
                {
                    System.Diagnostics.Trace.WriteLine("[RestoreWindowSize] width=" + width);
                    I4Framework.Prop.MainWindow.Width = width;
                }
            }
            catch(Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Called when a resize drag ends. It stores ActualWidth, the rendered width, rather than
        /// Width, and only when that is at least MinWidth. A width below the minimum is never
        /// persisted, which RestoreWindowSize would reject anyway.
        /// </summary>
        static void SaveWindowSize()
        {
            try
            {
                //最小化時就不記錄寬度
                double width = System.Windows.Application.Current.MainWindow.ActualWidth;
                double min = I4Framework.Prop.MainWindow.MinWidth;
                if (width >= min)
                {
                    I4Framework.Func.SetAppPermanentData("WindowWidth", width.ToString());
                    System.Diagnostics.Trace.WriteLine("[SaveWindowSize] width=" + width);
                }
            }
            catch(Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Stores Left and Top as text with no range check; RestoreWindowPosition decides later
        /// whether they are still usable. The two values are written as separate keys.
        /// </summary>
        static void SaveWindowPosition()
        {
            try
            {
                double left = System.Windows.Application.Current.MainWindow.Left;
                double top = System.Windows.Application.Current.MainWindow.Top;
                I4Framework.Func.SetAppPermanentData("WindowPositionX", left.ToString());
                I4Framework.Func.SetAppPermanentData("WindowPositionY", top.ToString());
            }
            catch(Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Acts only when the FullScreen setting is "0", which is also its default; any other value
        /// leaves the position untouched. A stored position is used only if it is not the -1,-1
        /// default and its top-left corner lies inside the workingArea_ bounds, with the right and
        /// bottom limits exclusive.
        /// </summary>
        static void RestoreWindowPosition()
        {
            try
            {
                if (I4Framework.Func.GetAppPermanentData("FullScreen", "0").ToString() == "0")
                {
                    double x = double.Parse(I4Framework.Func.GetAppPermanentData("WindowPositionX", "-1").ToString());
                    double y = double.Parse(I4Framework.Func.GetAppPermanentData("WindowPositionY", "-1").ToString());
                    // Both coordinates must be -1 to count as unsaved. A pair such as (-1, 300)
                    // still counts as a saved position and is then judged by the bounds test.
                    bool hasSavedPosition = !(x == -1 && y == -1);
                    if (hasSavedPosition && x >= workingArea_left && x < workingArea_right && y >= workingArea_top && y < workingArea_bottom)
                    {
                        System.Windows.Application.Current.MainWindow.Left = x;
                        System.Windows.Application.Current.MainWindow.Top = y;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, "CommonControl.MainControl", new string[] { "[RestoreWindowPosition] x=" + x + " y=" + y });
                    }
                    else
                    {
                        //置中顯示並加上邊框
                        I4Framework.Prop.MainWindow.Top = System.Windows.SystemParameters.PrimaryScreenHeight / 2 - 200;
                        // The fallback sets Top to half the primary screen height minus 200 (340
                        // on a 1080-high screen). Left centres the current Width, so a 1000-wide
                        // window on a 1920-wide screen gets Left 460. Any width restored
                        // beforehand therefore affects where the window lands.
                        I4Framework.Prop.MainWindow.Left = System.Windows.SystemParameters.PrimaryScreenWidth / 2 - I4Framework.Prop.MainWindow.Width / 2;
                        // The fallback also gives the window a 1-pixel border in a fixed grey
                        // brush.
                        I4Framework.Prop.MainWindow.BorderThickness = new System.Windows.Thickness(1);
                        I4Framework.Prop.MainWindow.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#575757") as System.Windows.Media.Brush;
                    }
                }
            }
            catch(Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Saving here rather than in Thumb_DragDelta means the width is written once per finished
        /// drag, not on every movement step.
        /// </summary>
        private static void thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            SaveWindowSize();
        }
        /// <summary>
        /// Handles drags on the resize thumbs, whose Tag must be a string. A tag containing "L"
        /// moves the left edge and one containing "R" moves the right edge; a tag containing both
        /// applies both. The new width is always clamped between the main window's MinWidth and
        /// MaxWidth.
        /// </summary>
        private static void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            try
            {
                string name = (string)((System.Windows.Controls.Primitives.Thumb)sender).Tag;
                if (name.Contains("L"))
                {
                    double oldWidth = System.Windows.Application.Current.MainWindow.Width;
                    // Dragging left gives a negative HorizontalChange and a wider window, and Left
                    // shifts by the width difference so the right edge stays put. Example: width
                    // 800, change -50, large MaxWidth gives newWidth 850 and Left += 800 - 850, so
                    // the window moves 50 left. When the clamp bites, Left moves only as far as
                    // the width actually changed.
                    double newWidth = Math.Min(
                         Math.Max(System.Windows.Application.Current.MainWindow.MinWidth, System.Windows.Application.Current.MainWindow.ActualWidth - e.HorizontalChange),
                         System.Windows.Application.Current.MainWindow.MaxWidth);
                    System.Windows.Application.Current.MainWindow.Left += oldWidth - newWidth;
                    System.Windows.Application.Current.MainWindow.Width = newWidth;
                }
                if (name.Contains("R"))
                {
                    // The right edge needs no Left change: the width simply follows
                    // HorizontalChange, clamped the same way as the left edge.
                    System.Windows.Application.Current.MainWindow.Width =
                        Math.Min(
                        Math.Max(System.Windows.Application.Current.MainWindow.MinWidth, System.Windows.Application.Current.MainWindow.ActualWidth + e.HorizontalChange),
                        System.Windows.Application.Current.MainWindow.MaxWidth);
                }
                // Marking the routed event handled keeps other handlers along the route from
                // processing the same drag step.
                e.Handled = true;
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Publishes the SystemTimeChanged topic through memberAPI with 0, an empty string and a
        /// null reference argument. Any failure is only logged.
        /// </summary>
        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                object param = null;
                memberAPI.TopicPublish("SystemTimeChanged", 0, "", ref param);
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Finds the TCore executable through the registry. If a Register.bat script exists in the
        /// Components folder under a subfolder beside it, the script is run hidden and the method
        /// blocks until it exits. A missing registry entry, executable or script means nothing
        /// happens.
        /// </summary>
        private static void RegisterMCComponents()
        {
            try
            {
                // The system name selects the registry subkey. In a SIM session the _SIM suffix
                // selects a separate subkey, so a name X is looked up as X_SIM.
                string mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (SessionType == "SIM")
                {
                    mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM";
                }
                // Registry.GetValue returns null when the key does not exist, and the given
                // default "" when the key exists without a TCore value. Both cases end with an
                // empty path, which the check below skips.
                object result = Microsoft.Win32.Registry.GetValue(
                    "HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + mcName, "TCore", "");
                string path = "";
                if (result != null)
                {
                    path = result.ToString();
                }
                if (path != "" && System.IO.File.Exists(path))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
                    string exePath = fileInfo.DirectoryName + "\\MultiCharts\\Components\\Register.bat";
                    if (System.IO.File.Exists(exePath))
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "[RegisterMCComponents] 開始註冊MC元件 " + exePath });
                        // UseShellExecute false together with CreateNoWindow true starts the batch
                        // file without a visible console window.
                        System.Diagnostics.ProcessStartInfo p = new System.Diagnostics.ProcessStartInfo();
                        p.FileName = exePath;
                        System.IO.FileInfo exeFileInfo = new System.IO.FileInfo(exePath);
                        p.WorkingDirectory = exeFileInfo.DirectoryName;
                        p.UseShellExecute = false;
                        p.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        p.CreateNoWindow = true;
                        if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                        {
                            p.Verb = "runas";
                        }
                        // WaitForExit blocks the caller until the script finishes, so the success
                        // line is logged only afterwards, whatever the script's exit code. A
                        // failure to start lands in the catch and is logged instead.
                        System.Diagnostics.Process process = System.Diagnostics.Process.Start(p);
                        process.WaitForExit();
                        process.Close();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "[RegisterMCComponents] 註冊MC元件成功" });
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Unless KillTCore is "0", first stops any running TCore. Only when KillProcess reports
        /// success does it run Components\RegMemAPI.bat from the TCore folder, hidden and waited
        /// on. If the registry gives no existing TCore executable, the user is told and the
        /// application shuts itself down.
        /// </summary>
        private static void RegisterTCoreComponents()
        {
            try
            {
                // A KillTCore value of "0" disables both the kill and the registration. Any other
                // value, including the default "1", proceeds.
                if (I4Framework.Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "0")
                {
                    return;
                }
                //關閉現成的TCore.exe
                if (KillProcess("TCore", false, true))
                {
                    string mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    if (SessionType == "SIM")
                    {
                        mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM";
                    }
                    object result = Microsoft.Win32.Registry.GetValue(
                        "HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + mcName, "TCore", "");
                    string exePath = "";
                    if (result != null)
                    {
                        exePath = result.ToString();
                    }
                    // exePath is the TCore executable itself; the batch file is looked up in its
                    // Components folder. A missing batch file silently skips registration.
                    if (System.IO.File.Exists(exePath))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(exePath);
                        string dirPath = fileInfo.DirectoryName + "\\Components\\RegMemAPI.bat";
                        if (System.IO.File.Exists(dirPath))
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "[RegisterTCoreComponents] TCore開始註冊元件 " + dirPath });
                            System.Diagnostics.ProcessStartInfo p = new System.Diagnostics.ProcessStartInfo();
                            p.FileName = dirPath;
                            System.IO.FileInfo exeFileInfo = new System.IO.FileInfo(dirPath);
                            p.WorkingDirectory = exeFileInfo.DirectoryName;
                            p.UseShellExecute = false;
                            p.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                            p.CreateNoWindow = true;
                            if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                            {
                                p.Verb = "runas";
                            }
                            System.Diagnostics.Process process = System.Diagnostics.Process.Start(p);
                            process.WaitForExit();
                            process.Close();
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "[RegisterTCoreComponents] TCore註冊元件成功" });
                        }
                    }
                    else
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "[RegisterTCoreComponents] TCore.exe不存在" });
                        System.Windows.MessageBox.Show(I4Framework.Func.GetResource("APPM.k956", "TCore is not existed").ToString());
                        // The application terminates itself only when both the Apps and TCore
                        // kills report success, and the tray icon is disposed first because Kill
                        // ends the process without normal shutdown. If either kill fails, the
                        // method simply returns.
                        if (KillProcess("Apps", false, true) && KillProcess("TCore", false, true))
                        {
                            if (m_notifyIcon != null)
                            {
                                m_notifyIcon.Dispose();
                            }
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                    }
                }
            }
            catch(System.ComponentModel.Win32Exception err)
            {
                // A Win32Exception, raised for example when a process cannot be started, is logged
                // with its native error code in front of the message.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { "(" + err.NativeErrorCode + ") " + err.Message + System.Environment.NewLine + err.StackTrace });
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Shuts down Apps and TCore, relaunches through Launcher.exe (or this application's own
        /// executable if the launcher is missing) with the saved default layout as arguments, then
        /// kills the current process. When a login id is set and CheckMCRunning returns true, it
        /// returns without doing anything.
        /// </summary>
        public static void ReStartAppManager()
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "[ReStartAppManager]" });
                if (login_id != "" && CheckMCRunning())
                {
                    return;
                }
                // The closing dialog is shown modelessly so the kills below proceed while it is on
                // screen. It is never closed here because the process kills itself at the end.
                DialogWindow closingWindow = new DialogWindow(32, false, "", "", true);
                try
                {
                    closingWindow.Owner = System.Windows.Application.Current.MainWindow;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        closingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    // Setting Owner can throw, for example when the main window has not been shown
                    // yet. The dialog is then centred on screen without an owner.
                    closingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                closingWindow.Show();
                closingWindow.Activate();
                if (m_notifyIcon != null)
                {
                    // The tray icon is only hidden here; it is not disposed before the process
                    // kills itself below.
                    m_notifyIcon.Visible = false;
                }
                KillProcess("Apps", false, true);
                //將TCore.EXE一起關閉，由Launcher重開才能更新至最新版
                KillProcess("TCore", false, true);
                //取得記錄的Layout
                System.Collections.Generic.List<string> layoutList = new System.Collections.Generic.List<string>();
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "取得DefaultLayout" });
                // The layout file is AppLayout_<name>.txt in the app root, and each line
                // contributes the text before its first comma. Example: lines "A,1" and "B,2" give
                // the list [A, B] and later the arguments "run A,B".
                string defaultLayout = I4Framework.Func.GetAppGlobalPermanentData("DefaultLayout", "", false).ToString();
                if (defaultLayout != "")
                {
                    string filepath = "";
                    filepath = I4Framework.Prop.AppRootPath + "AppLayout_" + defaultLayout + ".txt";
                    if (System.IO.File.Exists(filepath))
                    {
                        // Each line yields one entry, so a blank line adds an empty name to the
                        // list.
                        System.IO.StreamReader sr = new System.IO.StreamReader(filepath);
                        string line = null;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string fileName = line.Split(',')[0];
                            layoutList.Add(fileName);
                        }
                        sr.Close();
                    }
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "取得DefaultLayout 完成" });
                //啟動Launcher.exe
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                string launcherPath = I4Framework.Prop.AppRootPath + "Launcher.exe";
                // When Launcher.exe is absent, the current application's executable, taken from
                // ResourceAssembly.Location, is started instead.
                if (System.IO.File.Exists(launcherPath))
                {
                    startInfo.FileName = launcherPath;
                }
                else
                {
                    startInfo.FileName = System.Windows.Application.ResourceAssembly.Location;
                }
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                // Layout arguments take precedence over extern_args, which are passed through
                // unchanged only when no layout lines were read. With neither, the new process
                // starts without arguments.
                if (layoutList.Count > 0)
                {
                    string arg = string.Join(",", layoutList);
                    // The joined text can still be empty, for example when the file has one line
                    // that starts with a comma; then no arguments are set.
                    if (arg != "")
                    {
                        startInfo.Arguments = "run " + arg;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "args = " + startInfo.Arguments });
                    }
                }
                else if (MainContent.extern_args != "")
                {
                    startInfo.Arguments = MainContent.extern_args;
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "args = " + startInfo.Arguments });
                }
                // The current process is killed straight after starting the new one, so none of
                // this application's normal exit handling runs.
                System.Diagnostics.Process.Start(startInfo);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Locates the running TCore process and hooks its Exited event. The search folder is the
        /// directory holding the registry-listed TCore executable, or the app root when the key is
        /// absent. The first process whose name starts with TCore and whose main module path starts
        /// with that folder is taken.
        /// </summary>
        private static void FindTCoreProcess()
        {
            string mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
            if (SessionType == "SIM")
            {
                mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM";
            }
            // Outside the loop there is no catch, so an exception from the registry read or path
            // handling reaches the caller; from ConnectTCore that means logging and killing this
            // process.
            object result = Microsoft.Win32.Registry.GetValue(
                "HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + mcName, "TCore", "");
            string path = "";
            if (result != null)
            {
                // Wrapping the executable path in DirectoryInfo makes Parent the folder that
                // contains it, so a path D\TCore.exe gives D.
                System.IO.DirectoryInfo fileInfo = new System.IO.DirectoryInfo(result.ToString());
                path = fileInfo.Parent.FullName;
            }
            else
            {
                path = I4Framework.Prop.AppRootPath;
            }
            System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process process in processlist)
            {
                // Reading MainModule can throw for processes this one may not inspect; such
                // processes are skipped silently.
                try
                {
                    if (process.ProcessName.StartsWith("TCore") && process.MainModule.FileName.StartsWith(path))
                    {
                        tcore_process = process;
                        // EnableRaisingEvents must be true for Exited to fire. The handler later
                        // unhooks itself and clears tcore_process.
                        tcore_process.EnableRaisingEvents = true;
                        tcore_process.Exited += new EventHandler(tcore_process_Exited);
                        break;
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Runs when the watched TCore process ends. It records the exit code, then unhooks and
        /// clears tcore_process so the next FindTCoreProcess call can attach afresh. Codes 0, 259
        /// and -1 show no alert, and any other code shows the crash-order alert. Apps is killed for
        /// every code except 259.
        /// </summary>
        private static void tcore_process_Exited(object sender, EventArgs e)
        {
            try
            {
                if (tcore_process != null)
                {
                    // ExitCode is read before tcore_process is cleared. A repeated call for the
                    // same process then finds null and does nothing.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "[tcore_process_Exited] TCore.exe exited" + " ExitCode=" + tcore_process.ExitCode });
                    int exitCode = tcore_process.ExitCode;
                    tcore_process.EnableRaisingEvents = false;
                    tcore_process.Exited -= new EventHandler(tcore_process_Exited);
                    tcore_process = null;
                    bool KillApps = true;
                    if (exitCode == 259)
                    {
                        KillApps = false;
                    }
                    switch (exitCode)
                    {
                        case 0:
                            break;
                        case 259:
                            break;
                        default:
                            if(exitCode != -1)
                            {
                                // Exited can be raised on a thread-pool thread, so the alert is
                                // marshalled to the UI dispatcher. Wait blocks this handler until
                                // the alert call returns, so Apps is killed only afterwards.
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                {
                                    try
                                    {
                                        ShowCrashOrderAlertMessage();
                                    }
                                    catch (Exception err)
                                    {
                                        I4Framework.Func.SystemLogger(
                                            I4Framework.Define.LogStatus.Error,
                                            System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
                                    }
                                })).Wait();
                            }
                            break;
                    }
                    if(KillApps)
                    {
                        KillProcess("Apps", false, true);
                    }
                }
            }
            catch(Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Publishes two general-service values through memberAPI: the pass code from Common, and
        /// the scheme plus host of the BrokerListUrl setting.
        /// </summary>
        private static void SendBrokerListUrlDomain()
        {
            try
            {
                string url = I4Framework.Func.GetAppGlobalPermanentData("BrokerListUrl", "", false);
                string domainName = url.Replace("http://", "").Replace("https://", "").Split('/')[0];
                if (url.StartsWith("http://"))
                {
                    domainName = "http://" + domainName;
                }
                else if (url.StartsWith("https://"))
                {
                    domainName = "https://" + domainName;
                }
                // The log line records only that the pass code was set, not its value.
                memberAPI.SetGeneralService("AppManager_PassCode", Common.pass_code);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current,
                    new string[] { "[SetGeneralService] AppManager_PassCode set" });
                memberAPI.SetGeneralService("AppManager_BrokerListDomain", domainName);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current,
                    new string[] { "[SetGeneralService] AppManager_BrokerListDomain = " + domainName });
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Connects memberAPI to TCore, attaches the exit watcher and reads the login-time setting,
        /// then branches on the result code. A positive result continues to AfterTCoreConnected;
        /// zero or negative results kill TCore and retry by calling this method again.
        /// isShowAppManager affects only the first call, since every retry passes true. Any
        /// exception is logged and ends this process.
        /// </summary>
        public static void ConnectTCore(bool isShowAppManager = true)
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, self, new string[] { "[ConnectTCore] TCore Connect Start" });
                // The defaults here ("." and the JALRELOR system name) differ from other readers
                // of TCSystemName, which default to an empty string.
                string tchost = I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
                string mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR", false).ToString();
                if (SessionType == "SIM")
                {
                    mcName += "_SIM";
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, self, new string[] { "[ConnectTCore] memberAPI.Connect TCSystemName=" + mcName });
                // The branches below group the codes: -3 means unavailable, -2, -4 and -5 mean
                // timeout, and any other value up to 0 is a general failure.
                int result = memberAPI.Connect(tchost, mcName);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, self, new string[] { "[ConnectTCore] TCore Connect Return = " + result });
                // FindTCoreProcess runs whatever the result, so the exit watcher is attached
                // before a failed connection is handled.
                FindTCoreProcess();

                TCoreLoginTime = 0;
                // TryParse leaves 0 when the setting is not a number, and negatives are clamped to
                // 0, so TCoreLoginTime is never below 0.
                int.TryParse(I4Framework.Func.GetAppCommonProperty("TCoreLoginTime", "0").ToString(), out TCoreLoginTime);
                if (TCoreLoginTime < 0)
                {
                    TCoreLoginTime = 0;
                }
                MainContent.showManager = isShowAppManager;
                object obj = new object();
                // This call runs before the result is checked, so it happens on failed attempts
                // too.
                memberAPI.DoSomething(8, 120421, "", ref obj);
                // For -3 the current process is killed right after TCore, so the retry logic below
                // is never reached.
                if (result == -3)//TCore Unavailable
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, self, new string[] { "TCore Unavailable (" + result + ")" });
                    System.Windows.MessageBox.Show(I4Framework.Func.GetResource("APPM.k960", "Can not connect to TCore").ToString());
                    KillProcess("TCore", false, true);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                else if (result == -4 || result == -5 || result == -2)//TCore API Connect Timeout
                {
                    // Timeout codes fail silently apart from the log; only -3 and the
                    // general-failure branch show a message box.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, self, new string[] { "TCore API Connect Timeout (" + result + ")" });
                    KillProcess("TCore", false, true);
                }
                else if (result <= 0)
                {
                    System.Windows.MessageBox.Show("TCore API Connect Fail (" + result + ")");
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, self, new string[] { "TCore API Connect Fail (" + result + ")" });
                    KillProcess("TCore", false, true);
                }
                // windowSate receives the raw result, including failure codes.
                windowSate = result;
                // TCore_ReConnect_count is reset only in AfterTCoreConnected. Starting from 0, the
                // first two failures raise it to 1 and 2 with a retry each time, and the third
                // failure shuts down. If either KillProcess call in that shutdown reports failure,
                // the method returns without retrying.
                if (result <= 0)
                {
                    TCore_ReConnect_count++;
                    if (TCore_ReConnect_count >= 3)
                    {
                        if (KillProcess("Apps", false, true) && KillProcess("TCore", false, true))
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "TCore API 重連次數到達 " + TCore_ReConnect_count + " 次，關閉系統" });
                            KillProcess("TCore", false, true);
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                    }
                    else
                    {
                        ConnectTCore(true);
                    }
                }
                else
                {
                    //連接成功
                    AfterTCoreConnected();
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Instance method that sets Common.version_type from stored settings and logs the outcome.
        /// An explicit VersionType wins; otherwise the edition is inferred from other settings.
        /// </summary>
        void GetVersionType()
        {
            try
            {
                string versionType = I4Framework.Func.GetAppGlobalPermanentData("VersionType", "", false);
                if (versionType == "")
                {
                    string key = I4Framework.Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                    // With no VersionType, the edition is inferred in this order: LoginWindowKey
                    // first, then NewAppManager or MainWindowPostfix, then the TCSystemName
                    // prefix, and SolviTec as the final default. Note that the key "Algo" maps to
                    // Other here, but VersionType "Algo" maps to AlgoStars below.
                    if(key == "Algo")
                    {
                        Common.version_type = Common.VersionType.Other;
                    }
                    else if (key == "SolviTec")
                    {
                        Common.version_type = Common.VersionType.SolviTec;
                    }
                    else if (key != "")
                    {
                        // Example: no VersionType, LoginWindowKey "X" and NewAppManager "2" give
                        // MCTrader; the same key with any other NewAppManager gives AlgoStarsOEM.
                        if (MainContent.NewAppManager == "2")
                        {
                            Common.version_type = Common.VersionType.MCTrader;
                        }
                        else
                        {
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                        }
                    }
                    else if (MainContent.NewAppManager == "2" ||
                        MainContent.MainWindowPostfix == "4")
                    {
                        Common.version_type = Common.VersionType.AlgoStars;
                    }
                    else if (I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TOUCAN"))
                    {
                        Common.version_type = Common.VersionType.Other;
                    }
                    else
                    {
                        Common.version_type = Common.VersionType.SolviTec;
                    }
                }
                else
                {
                    // An explicit VersionType is mapped directly, and any unrecognised value, such
                    // as a misspelling, becomes Other.
                    switch (versionType)
                    {
                        case "Algo":
                            Common.version_type = Common.VersionType.AlgoStars;
                            break;
                        case "MCTrader":
                            Common.version_type = Common.VersionType.MCTrader;
                            break;
                        case "SolviTec":
                            Common.version_type = Common.VersionType.SolviTec;
                            break;
                        case "AlgoOEM":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        case "":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        default:
                            Common.version_type = Common.VersionType.Other;
                            break;
                    }
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, null, new string[] { "[GetVersionType] version_type=" + Common.version_type.ToString() });
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Runs after a successful connection. It resets the retry counter, marks memberAPI as
        /// connected, publishes the broker values and connects the trade and quote account pages,
        /// creating them on first use. It then re-enables an existing login window or creates one
        /// matching Common.version_type.
        /// </summary>
        private static void AfterTCoreConnected()
        {
            try
            {
                // Resetting here gives a later reconnection a fresh set of three attempts in
                // ConnectTCore.
                MainContent.TCore_ReConnect_count = 0;
                memberAPIConnected = true;
                SendBrokerListUrlDomain();
                // The account pages (re)connect their APIs each time the core is up.
                if (page3 == null) page3 = new SystemManager.TradeAccount();
                page3.TradeAccountAPIConnect();
                if (page4 == null) page4 = new SystemManager.QuoteAccountEX();
                page4.QuoteAccountAPIConnect();
                page4.QuoteAdvAPIConnect();
                // An existing login window is reused rather than recreated, with its login and
                // register buttons re-enabled through Common.loginData.
                if (loginWin != null)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "login window is not null -> enable login button" });
                    Common.loginData.LoginEnable = true;
                    Common.loginData.RegisterEnable = true;
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "login window is null -> create new login window" });
                    // AlgoStars, MCTrader and Other use TCoreLoginWindow4, and SolviTec uses
                    // TCoreLoginWindow. AlgoStarsOEM picks window 4 or 3 depending on
                    // MainWindowPostfix.
                    switch (Common.version_type)
                    {
                        case Common.VersionType.AlgoStars:
                            loginWin = new TCoreLoginWindow4();
                            break;
                        case Common.VersionType.AlgoStarsOEM:
                            if(MainContent.MainWindowPostfix == "4")
                            {
                                loginWin = new TCoreLoginWindow4();
                            }
                            else
                            {
                                loginWin = new TCoreLoginWindow3();
                            }
                            break;
                        case Common.VersionType.SolviTec:
                            loginWin = new TCoreLoginWindow();
                            break;
                        case Common.VersionType.MCTrader:
                            loginWin = new TCoreLoginWindow4();
                            break;
                        case Common.VersionType.Other:
                            loginWin = new TCoreLoginWindow4();
                            break;
                    }
                }

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "CloseSplashScreen" });
                // The startup window is closed and released before the framework splash screen, so
                // the login step is what follows.
                if(startWin != null)
                {
                    startWin.Close();
                    startWin = null;
                }
                //隱藏啟動畫面
                I4Framework.Func.CloseSplashScreen();

                //開啟登入視窗
                if (loginWin.Visibility != System.Windows.Visibility.Visible)
                {
                    // Only a hidden login window is acted on; a visible one is left as it is. With
                    // extern_login set, the stored external credentials go to Common.DoLoginEx and
                    // the login window is not shown.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "login window not visible -> show login window" });
                    if (m_notifyIcon != null)
                    {
                        m_notifyIcon.Visible = true;
                    }

                    if(extern_login)
                    {
                        Common.DoLoginEx(extern_id, extern_pwd, extern_broker, extern_account);
                    }
                    else
                    {
                        loginWin.WindowState = System.Windows.WindowState.Normal;
                        loginWin.Show();
                        loginWin.Activate();
                    }
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, System.Windows.Application.Current, new string[] { "login window is visible -> do nothing" });
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Switches the login state: when islogined is set it logs out, after an optional
        /// confirmation, and otherwise it calls ConnectTCore. Nothing happens when memberAPI is
        /// null.
        /// </summary>
        public void TCLogInOut(bool showWarningMessage = true)
        {
            try
            {
                if (memberAPI != null)
                {
                    if (islogined)
                    {
                        if(showWarningMessage)
                        {
                            //訊息框確認是否登出
                            DialogWindow dw = new DialogWindow(3, true, "", "", true);
                            try
                            {
                                dw.Owner = System.Windows.Application.Current.MainWindow;
                                if(MainContent.MainWindowPostfix == "4")
                                {
                                    dw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                dw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                dw.ShowInTaskbar = true;
                                // When Owner cannot be set, the confirmation becomes a standalone
                                // taskbar window. Its title is the login-window title resource
                                // (falling back to the app name) plus the culture-specific Postfix
                                // setting.
                                dw.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "")) + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false);
                            }
                            dw.ShowDialog();
                            // After the dialog closes, a true CheckMCRunning aborts the logout
                            // whatever the user chose.
                            if (CheckMCRunning())
                            {
                                return;
                            }
                            // Logout proceeds only when the dialog returned true and
                            // CheckAliveOrderFromTCore also returns true. Closing or cancelling
                            // the dialog leaves everything running.
                            if (dw.DialogResult.HasValue)
                            {
                                if(dw.DialogResult.Value)
                                {
                                    if(CheckAliveOrderFromTCore())
                                    {
                                        DialogWindow closingWindow = new DialogWindow(32, false, "", "", true);
                                        try
                                        {
                                            closingWindow.Owner = System.Windows.Application.Current.MainWindow;
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                closingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            closingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        }
                                        closingWindow.Show();
                                        closingWindow.Activate();
                                        //AppManager登出
                                        KillProcess("Apps", false, true);
                                        // Apps is killed before TCore, and here TCore is killed
                                        // with the first flag true, unlike the calls outside
                                        // TCLogInOut. Only after both kills does the closing
                                        // dialog close and AfterTCoreDisconnected run.
                                        KillProcess("TCore", true, true);
                                        closingWindow.Close();
                                        AfterTCoreDisconnected();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without the confirmation, the same logout sequence runs directly. It
                            // is still gated by CheckAliveOrderFromTCore but skips the
                            // CheckMCRunning check.
                            if (CheckAliveOrderFromTCore())
                            {
                                DialogWindow closingWindow = new DialogWindow(32, false, "", "", true);
                                try
                                {
                                    closingWindow.Owner = System.Windows.Application.Current.MainWindow;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        closingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    closingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                }
                                closingWindow.Show();
                                closingWindow.Activate();
                                //AppManager登出
                                KillProcess("Apps", false, true);
                                KillProcess("TCore", true, true);
                                closingWindow.Close();
                                AfterTCoreDisconnected();
                            }
                        }
                    }
                    else
                    {
                        //AppManager登入
                        ConnectTCore();
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Blocks the calling thread until every process whose main module is exactly the
        /// registry-listed TCore executable has exited. Each one is polled once per second with no
        /// timeout. It returns at once when the registry key is missing or no process matches.
        /// </summary>
        public static void WaitTCoreExit()
        {
            try
            {
                System.Collections.Generic.List<System.Diagnostics.Process> processList = new System.Collections.Generic.List<System.Diagnostics.Process>();
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
                string mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (SessionType == "SIM")
                {
                    mcName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM";
                }
                object result = Microsoft.Win32.Registry.GetValue(
                    "HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + mcName, "TCore", "");
                if (result == null)
                {
                    return;
                }
                string path = result.ToString();
                foreach (System.Diagnostics.Process process in processes)
                {
                    try
                    {
                        // Matching uses exact, case-sensitive path equality, unlike the folder
                        // prefix match in FindTCoreProcess. Processes whose MainModule cannot be
                        // read are skipped.
                        if (process.MainModule.FileName == path)
                        {
                            processList.Add(process);
                        }
                    }
                    catch (Exception) { }
                }
                foreach (System.Diagnostics.Process process in processList)
                {
                    do
                    {
                        // Each pass refreshes, sleeps one second and only then checks HasExited,
                        // so even a process that has already exited costs one second.
                        process.Refresh();
                        System.Threading.Thread.Sleep(1000);
                    } while (!process.HasExited);
                }
            }
            catch(Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, new string[] { err.Message + System.Environment.NewLine + err.StackTrace });
            }
        }
    }
}
