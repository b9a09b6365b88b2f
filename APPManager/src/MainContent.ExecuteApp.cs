/*
 * Launches one installed app from the manager. It first checks the user's service-key entitlement
 * and refuses apps that are still updating, then reads AppInfo.xml and the executable's .config to
 * verify a run key, pick a launch mode, offer a pending update and run an optional pre-executable.
 * It then starts the app in one of three ways: refocusing or starting the TickDownloader tool,
 * opening a web address (URL=1 fetches a key over HTTP first, URL=2 reads the address from a
 * file), or starting a hidden process with positional arguments. The loadingDialog and
 * appLoadingTimer fields are shared across the whole call. Each early exit after they are created
 * closes them, lifts the gray overlay and posts "EnableAppListItem" plus the app id so the list
 * item becomes clickable again. When a process really starts, its pid is mapped to the launch uid
 * and a separate thread takes over activating its window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using APPManager.Download;
using I4Framework;
using I4Framework.Define;
using I4Framework.Serializable;
using Microsoft.Win32;
using Newtonsoft.Json;
using TCoreAPI;
using Thread = System.Threading.Thread;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>
        /// exeFileName is the app's executable or a .url shortcut. restoreOpenApp skips the AppInfo
        /// and config checks, the update prompt and the pre-executable, and also keeps a newly
        /// built loading dialog hidden. A loaded loadingWin is reused instead of a new dialog; it
        /// also makes the failure paths leave the overlay and list item alone, because the caller
        /// owns that UI. An empty uid gets a fresh GUID, and an empty layout_name is sent as "_".
        /// </summary>
        public void ExecuteApp(string exeFileName, string appId, string appCate, string timeStamp, string appName = "App",
            bool restoreOpenApp = false, string force_update = "0", bool askUpdate = true, layout_appid app = null, DialogWindow loadingWin = null, string uid = "", string exec_param = "", bool setOwner = true, bool registerTCore = true, string layout_name="", bool doNotShowLoading=false)
        {
            Func.SystemLogger(LogStatus.LOG, this,
                "[ExecuteApp] start " + appId + " layout_name = " + layout_name);

            // This outer try only logs. Failures that happen after the loading dialog exists are
            // handled by the inner try further down, which also releases the loading UI and
            // schedules a re-download.
            try
            {
                // A stored display name for this id replaces the appName argument, so every dialog
                // below shows the registered name.
                if (dict_appName.ContainsKey(appId))
                {
                    appName = dict_appName[appId];
                }


                // The key list is fetched again on every launch and kept in the shared
                // AppServiceKeyList field. An empty result skips the entitlement check altogether.
                AppServiceKeyList = memberAPI.GetAppServiceKeyList("");
                Func.SystemLogger(LogStatus.LOG, this, "AppServiceKeyList = " + AppServiceKeyList);
                if (AppServiceKeyList != "")
                {
                    // When the key list is not empty, AppInfo.xml is read here for its ServiceKey.
                    // It is read again further down for the launch settings.
                    Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(AppFilesPath + appId + @"\AppInfo.xml", this);
                    if (appInfoMap != null && appInfoMap.ContainsKey("ServiceKey"))
                    {
                        string AppServiceKey = appInfoMap["ServiceKey"].ToString();
                        // Membership is a substring test on the whole list string. For example,
                        // key "AB" passes against the list "XABY" even if the list holds it only
                        // as part of another key.
                        if (!AppServiceKeyList.Contains(AppServiceKey))
                        {
                            // With doNotShowLoading set, the launch is refused silently. Otherwise
                            // a modal notice is shown and the overlay is lifted before returning.
                            if (!doNotShowLoading)
                            {
                                DialogWindow dwin = new DialogWindow(53, true, appName, "");
                                // Setting Owner can throw. The fallback centers the dialog, gives
                                // it a taskbar button and builds its title from the login-title
                                // resource plus the culture postfix. Every modal dialog in this
                                // method repeats this pattern.
                                try
                                {
                                    dwin.Owner = Application.Current.MainWindow;
                                    if (MainWindowPostfix == "4")
                                    {
                                        dwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    dwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    dwin.ShowInTaskbar = true;
                                    dwin.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                }
                                dwin.ShowDialog();
                                GrayWindow(false);
                            }
                            return;
                        }
                    }
                }

                // Only the newer list layouts and postfix "4" guard against launching an app whose
                // list item is busy. A busy item is one that is updating, shows its cancel button,
                // or whose id is in update_queue. In that case the click is swallowed and only the
                // overlay is cleared.
                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    foreach (AppListItemSmall listItem in AppManagement.self.stackPanel.Children)
                    {
                        if (listItem != null && listItem.appId == appId)
                        {
                            // The first item with a matching id decides the outcome. If it is
                            // idle, the loop breaks and the launch continues; otherwise the method
                            // returns.
                            if (!listItem.isUpdateing && listItem.btn_cancel.Visibility != Visibility.Visible && !update_queue.Contains(appId))
                            {
                                break;
                            }

                            // The overlay is cleared asynchronously on the dispatcher, and its own
                            // try means a failure there is only logged.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate ()
                            {
                                try
                                {
                                    GrayWindow(false);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            });
                            return;
                        }
                    }
                }

                // Defaults used when AppInfo lacks these keys. url "0" selects none of the web
                // modes. An empty appURL, together with an extension other than .url, sends the
                // launch down the plain-process path.
                string serviceKey = "";
                string appServiceKey = "";
                string appDIR = "";
                string appURL = "";
                string url = "0";

                // All checks, the update prompt and the pre-executable run only for a fresh launch
                // of a file that exists. Otherwise execution jumps straight to UpdateXPL with the
                // empty defaults above.
                if (!restoreOpenApp && File.Exists(exeFileName))
                {
                    #region .config value
                    // At every later use of property, the value is known to be non-null, because
                    // both branches below return when it is null.
                    Property<string, string> property = AppInfo.GetAppInfoMap(AppFilesPath + appId + @"\AppInfo.xml", this);
                    // The standard .NET settings file beside the executable, for example
                    // "App.exe.config".
                    string configPath = (exeFileName) + ".config";
                    if (File.Exists(configPath))
                    {
                        // The ServiceKey here comes from the first <setting name="ServiceKey">
                        // element's value in the .config. It feeds the run-key hash and is
                        // separate from appServiceKey, which is read from AppInfo and passed to
                        // the app.
                        var document = XDocument.Load(configPath);
                        var service = document
                            .Descendants("setting")
                            .Where(e => (string) e.Attribute("name") == "ServiceKey").FirstOrDefault();

                        if (service != null)
                        {
                            serviceKey = service.Element("value").Value;
                        }

                        // If the .config exists but AppInfo could not be read, an error dialog is
                        // shown and the app is queued for re-download before returning.
                        if (property == null)
                        {
                            DialogWindow dwin0 = new DialogWindow(11, true, appName, "");
                            try
                            {
                                dwin0.Owner = Prop.MainWindow;
                                if (MainWindowPostfix == "4")
                                {
                                    dwin0.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                dwin0.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dwin0.ShowInTaskbar = true;
                                dwin0.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                            }
                            dwin0.ShowDialog();
                            ReDownloadErrorApp(appId);
                            return;
                        }

                        // An app flagged COMINGSOON "1" is not started, and no dialog is shown.
                        if (property.ContainsKey("COMINGSOON") && property["COMINGSOON"] == "1")
                        {
                            return;
                        }
                        // Each optional AppInfo field is copied only when it is present, so a
                        // missing key keeps the default set above.
                        if (property.ContainsKey("APPDIR"))
                        {
                            appDIR = property["APPDIR"].ToString();
                        }
                        if (property.ContainsKey("APPURL"))
                        {
                            appURL = property["APPURL"].ToString();
                        }
                        if (property.ContainsKey("URL"))
                        {
                            url = property["URL"].ToString();
                        }
                        if (property.ContainsKey("ServiceKey"))
                        {
                            appServiceKey = property["ServiceKey"].ToString();
                        }

                        // The run-key rule applies only when a .config exists. A present RUNKEY is
                        // verified only when UseRunKey is "1", but an absent RUNKEY refuses the
                        // launch whatever UseRunKey says.
                        if (property.ContainsKey("RUNKEY"))
                        {
                            if (UseRunKey == "1")
                            {
                                string runKey = property["RUNKEY"].ToString();
                                var byteArray = Encoding.UTF8.GetBytes(appId + serviceKey);
                                // The expected key is the Base64 of the MD5 of the UTF-8 bytes of
                                // appId followed directly by the config ServiceKey, with no
                                // separator. For appId "A1" and key "K", "A1K" is hashed; the
                                // 16-byte digest becomes a 24-character string ending in "==". The
                                // comparison is exact and case-sensitive.
                                string expectedRunKey = Convert.ToBase64String(MD5.Create().ComputeHash(byteArray));
                                if (runKey != expectedRunKey)
                                {
                                    // A mismatch shows the refusal dialog and returns without
                                    // scheduling a re-download.
                                    DialogWindow dwin1 = new DialogWindow(10, true, appName, "");
                                    try
                                    {
                                        dwin1.Owner = Prop.MainWindow;
                                        if (MainWindowPostfix == "4")
                                        {
                                            dwin1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        dwin1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        dwin1.ShowInTaskbar = true;
                                        dwin1.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                    }
                                    dwin1.ShowDialog();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // With no RUNKEY entry, the same refusal dialog is shown as for a
                            // wrong key.
                            DialogWindow dwin1 = new DialogWindow(10, true, appName, "");
                            try
                            {
                                dwin1.Owner = Prop.MainWindow;
                                if (MainWindowPostfix == "4")
                                {
                                    dwin1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                dwin1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dwin1.ShowInTaskbar = true;
                                dwin1.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                            }
                            dwin1.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        // Without a .config, a missing AppInfo returns silently, with no dialog
                        // and no re-download, unlike the branch above.
                        if (property == null)
                        {
                            return;
                        }

                        if (property.ContainsKey("COMINGSOON") && property["COMINGSOON"] == "1")
                        {
                            return;
                        }

                        if (property.ContainsKey("APPDIR"))
                        {
                            appDIR = property["APPDIR"].ToString();
                        }
                        if (property.ContainsKey("APPURL"))
                        {
                            appURL = property["APPURL"].ToString();
                        }
                        if (property.ContainsKey("URL"))
                        {
                            url = property["URL"].ToString();
                        }
                        if (property.ContainsKey("ServiceKey"))
                        {
                            appServiceKey = property["ServiceKey"].ToString();
                        }
                    }
                    #endregion


                    // hash_update_app holds the ids with a pending update. Passing askUpdate false
                    // launches the installed version without asking.
                    if (askUpdate && hash_update_app.Contains(appId))
                    {
                        // The main window is brought forward by turning Topmost on and then off,
                        // which raises it without leaving it pinned. Topmost is then restored if
                        // the AppManagerTopmost setting is "1". Layout "4" skips this and makes
                        // the dialog itself topmost instead.
                        if (MainWindowPostfix != "4")
                        {
                            Prop.MainWindow.Topmost = true;
                            Prop.MainWindow.Show();
                            Prop.MainWindow.Activate();
                            Prop.MainWindow.Topmost = false;

                            if (((string) Func.GetAppCommonProperty("AppManagerTopmost", "0")) == "1")
                            {
                                Application.Current.MainWindow.Topmost = true;
                            }
                        }

                        // The dialog receives force_update as a constructor argument and a copy of
                        // the launch parameters.
                        DialogWindow dwin = new DialogWindow(2, true, appName, force_update);
                        dwin.appId = appId;
                        dwin.appName = appName;
                        dwin.ExeFileName = exeFileName;
                        dwin.appCate = appCate;
                        dwin.timeStamp = timeStamp;
                        try
                        {
                            dwin.Owner = Application.Current.MainWindow;
                            if (MainWindowPostfix == "4")
                            {
                                dwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            dwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dwin.ShowInTaskbar = true;
                            dwin.Title = Func.GetResource("App.LoginWindowTitle",
                                             Func.GetResource("App.Name", "").ToString()) +
                                         Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                        }

                        if (MainWindowPostfix == "4")
                        {
                            dwin.Topmost = true;
                        }

                        dwin.ShowDialog();
                        // DialogResult is nullable, so only an explicit true starts the update.
                        // Declining or closing the dialog falls through and launches the current
                        // version.
                        if (dwin.DialogResult != null && dwin.DialogResult.Value)
                        {
                            // This marks the app as waiting to execute. The mark is removed only
                            // once a process has actually started.
                            hash_waitToExec_app[appId] = appId;

                            // The update is started on the first matching list item:
                            // list_appListItemSmall in the new layouts, or AppList's children in
                            // the old one. The method then returns without launching.
                            if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                GrayWindow(false);
                                foreach (AppListItemSmall listItem in list_appListItemSmall)
                                {
                                    if (listItem.appId == appId)
                                    {
                                        listItem.DoUpdate(true, false, false, true);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var obj in AppList.self.stackPanel1.Children)
                                {
                                    var listItem = obj as AppListItem;

                                    if (listItem != null && listItem.appId == appId)
                                    {
                                        listItem.DoUpdate(true, false);
                                        break;
                                    }
                                }
                            }

                            return;
                        }
                    }

                    // The pre-executable path is AppFiles, then the app id, then the APPDIR
                    // indexer, then PREEXE. A PREEXE entry therefore also needs an APPDIR entry,
                    // or the lookup throws into the outer handler, which only logs.
                    if (property.ContainsKey("PREEXE"))
                    {
                        string preExe = AppFilesPath + appId + "\\" + property["APPDIR"] + "\\" + property["PREEXE"];

                        if (File.Exists(preExe))
                        {
                            Func.SystemLogger(LogStatus.LOG, Application.Current,
                                "[ExecuteApp] start pre-execute " + preExe);
                            ProcessStartInfo psinfo = new ProcessStartInfo();
                            psinfo.FileName = preExe;
                            FileInfo preExeApp = new FileInfo(preExe);
                            psinfo.WorkingDirectory = preExeApp.DirectoryName;
                            // The pre-executable runs hidden, with no window and no shell.
                            // Elevation is requested only when the current user is an
                            // administrator on OS major version 6 or later.
                            psinfo.UseShellExecute = false;
                            psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                            psinfo.CreateNoWindow = true;

                            if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                            {
                                psinfo.Verb = "runas";
                            }

                            // This call blocks until the pre-executable exits. Its exit code is
                            // not inspected, so the launch continues whatever it returned.
                            Process process_exeApp = Process.Start(psinfo);
                            process_exeApp.WaitForExit();
                            process_exeApp.Close();
                            Func.SystemLogger(LogStatus.LOG, Application.Current,
                                "[ExecuteApp] end pre-execute " + preExe);
                        }
                    }
                }

                // UpdateXPL runs for every launch that gets this far, including restores and the
                // web modes, before any loading UI appears.
                UpdateXPL(appId);


                // These fields are shared with ShowStopAppLoadingButton and with every cleanup
                // path below. Resetting them first means cleanup sees only what this call creates.
                loadingDialog = null;
                appLoadingTimer = null;

                try
                {
                    try
                    {
                        if (!doNotShowLoading)
                        {
                            // A new loading dialog is built only when no loaded loadingWin was
                            // passed in. It is shown only for a fresh launch; on a restore it
                            // exists but stays hidden. A loaded loadingWin is adopted as the
                            // loading dialog instead.
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                loadingDialog = new DialogWindow(4, false, appName, "", setOwner);
                                loadingDialog.appId = appId;
                                loadingDialog.Tag = exeFileName;

                                if (MainWindowPostfix == "4")
                                {
                                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }

                                if (setOwner)
                                {
                                    try
                                    {
                                        loadingDialog.Owner = Prop.MainWindow;
                                    }
                                    catch (Exception)
                                    {
                                        loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }

                                if (!restoreOpenApp)
                                {
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        loadingDialog.Show();
                                        loadingDialog.Activate();

                                        // After 5000 ms the one-shot timer (period 0) calls
                                        // ShowStopAppLoadingButton with the dialog as its state.
                                        // Timer callbacks run on a thread-pool thread. The cleanup
                                        // paths dispose the timer so the callback cannot fire
                                        // after the dialog is gone.
                                        int appLoadingDueTime = 5000;
                                        appLoadingTimer = new Timer(ShowStopAppLoadingButton, loadingDialog, appLoadingDueTime,
                                            0);
                                    }
                                }
                            }
                            else
                            {
                                loadingDialog = loadingWin;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while building the loading UI is only logged. The launch
                        // continues with whatever loadingDialog holds.
                        Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // The uid identifies this launch instance. The "N" format gives 32 hex digits
                    // with no hyphens, so it stays one token in the argument string.
                    if (uid == "")
                    {
                        Guid g = Guid.NewGuid();
                        uid = g.ToString("N");
                    }

                    var psinfo = new ProcessStartInfo();

                    var info = new FileInfo(exeFileName);
                    psinfo.WorkingDirectory = info.DirectoryName;
                    psinfo.FileName = exeFileName;


                    // TickDownloader is recognised by a substring of the file name and gets a
                    // single argument. The flag is 1 to show its dialog, or 0 under
                    // doNotShowLoading. For example, a path C:\t.txt gives file|display
                    // "C:\t.txt&1".
                    if (psinfo.FileName.Contains("TickDownloader.exe"))
                    {
                        int show_dialog = 1;
                        if (doNotShowLoading)
                        {
                            show_dialog = 0;
                        }

                        psinfo.Arguments = "file|display \"" + tick_download_file_path + "&" + show_dialog + "\"";

                        Func.SystemLogger(LogStatus.LOG, this, "TickDownloader.exe Arguments=" + psinfo.Arguments);

                        bool exec_tick = true;

                        // Running processes are joined with WMI Win32_Process rows on process id
                        // to obtain each executable path. A row whose path cannot be read yields a
                        // null Path; Contains then throws, and the empty catch simply moves on to
                        // the next process.
                        using (var searcher = new ManagementObjectSearcher(
                            "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection moc = searcher.Get())

                            foreach (var item in
                                Process.GetProcesses()
                                    .Join(moc.Cast<ManagementObject>(),
                                        p => p.Id,
                                        mo => (int)(UInt32)mo["ProcessId"],
                                        (p, mo) => new
                                        {
                                            Process = p,
                                            Path = (string)mo["ExecutablePath"],
                                            CommandLine = (string)mo["CommandLine"],
                                        }))
                            {
                                try
                                {
                                    // Any running process whose path contains TickDownloader.exe
                                    // means the tool is already open, so it is brought forward
                                    // instead of starting a second copy.
                                    if (item.Path.Contains("TickDownloader.exe"))
                                    {
                                        exec_tick = false;  // process is running
                                        break;
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }

                        if (!exec_tick)
                        {
                            using (var searcher = new ManagementObjectSearcher(
                            "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                            using (ManagementObjectCollection moc = searcher.Get())

                                foreach (var item in
                                    Process.GetProcesses()
                                        .Join(moc.Cast<ManagementObject>(),
                                            p => p.Id,
                                            mo => (int)(UInt32)mo["ProcessId"],
                                            (p, mo) => new
                                            {
                                                Process = p,
                                                Path = (string)mo["ExecutablePath"],
                                                CommandLine = (string)mo["CommandLine"],
                                            }))
                                {
                                    // The second scan matches on ProcessName rather than path.
                                    // Only the first match is handled.
                                    if (item.Process.ProcessName == "TickDownloader")
                                    {
                                        MyProcess2 mp = new MyProcess2();
                                        // A synthetic key event precedes SetForegroundWindow,
                                        // which Windows restricts for processes that did not
                                        // receive recent input. The window handle is found from
                                        // the process id by MyProcess2.
                                        keybd_event(0, 0, 0, 0);
                                        IntPtr hWnd = mp.FindWindowsHandle(item.Process.Id);
                                        Win32.ShowWindow(hWnd, 5);
                                        Win32.ShowWindow(hWnd, Win32.SW_SHOWNORMAL);
                                        Win32.SetForegroundWindow(hWnd);

                                        // A top-level window with this fixed title is also looked
                                        // up and focused when found.
                                        hWnd = FindWindow(null, "历史数据下载器 (Ver. 2.0.0.0)");
                                        if (hWnd != IntPtr.Zero)
                                        {
                                            SetForegroundWindow(hWnd);
                                        }

                                        break;
                                    }
                                }

                            // Only the loading dialog is closed here before returning. No new
                            // process is started for the tool.
                            if (loadingDialog != null)
                            {
                                loadingDialog.Close();
                                loadingDialog = null;
                            }

                            return;
                        }
                    }
                    else
                    {
                        // needReadApp is 0 when the caller supplies a layout_appid entry, and 1
                        // otherwise; it is passed to the app as the fifth comma field.
                        int needReadApp = 1;
                        if (app != null)
                        {
                            needReadApp = 0;
                        }

                        string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                        // The arguments are space-separated positional tokens. First comes the
                        // system name, or Prop.AppID when DebugMode.txt exists under AppRootPath.
                        // Next is appId, serviceKey, culture, login, needReadApp joined by commas,
                        // then the uid, then the layout name or "_", then any exec_param. Example:
                        // "SYS A1,K,en-US,u1,1 3f2a… _". The "_" placeholder keeps later token
                        // positions fixed.
                        psinfo.Arguments = (File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : TCSystemName) + " " + appId + "," + appServiceKey + "," + Prop.AppCulture + "," + login_id + "," + needReadApp + " " + uid + " " + (layout_name == "" ? "_" : layout_name);
                        if (exec_param != "")
                        {
                            psinfo.Arguments += " " + exec_param;
                        }
                    }


                    Process eprocess = null;

                    // The TCore DLL is registered before any of the start paths below, unless the
                    // caller opts out.
                    if (registerTCore)
                    {
                        RegisterTCoreDLL();
                    }

                    FileInfo exeApp = new FileInfo(exeFileName);
                    // The web branch is taken for a .url file in any letter case, or whenever
                    // AppInfo supplies APPURL. Everything else goes to the hidden-process branch.
                    if (exeApp.Extension.ToUpper() == ".URL" || appURL != "")
                    {
                        // With EnableWebSocket off, psinfo is started through the shell and the
                        // loading UI is torn down at once, since there is no process to watch.
                        if (Func.GetAppGlobalPermanentData("EnableWebSocket", "0") == "1")
                        {
                            if (url == "1")
                            {
                                #region 中央之窗Service模式(URL=1)
                                try
                                {
                                    string url_str = "";

                                    StreamReader sRead = new StreamReader(exeFileName);
                                    String sLine = null;
                                    while ((sLine = sRead.ReadLine()) != null)
                                    {
                                        if (sLine.ToUpper().StartsWith("URL="))
                                        {
                                            url_str = sLine.Substring(4);
                                            break;
                                        }
                                    }

                                    sRead.Close();
                                    if (!url_str.EndsWith("/"))
                                    {
                                        url_str += "/";
                                    }

                                    // The algo-key endpoint is called with the shared proxy when
                                    // one is set. The second ContentType assignment,
                                    // form-urlencoded, is the one sent with the request.
                                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(url_str + "ts-web/ts-web/algo-key.jsp");
                                    if (m_proxy != null)
                                    {
                                        httpWebRequest.Proxy = m_proxy;
                                    }

                                    httpWebRequest.Method = "POST";
                                    httpWebRequest.KeepAlive = false;
                                    httpWebRequest.ServicePoint.Expect100Continue = false;
                                    httpWebRequest.ContentType = "text/plain";

                                    string json = null;
                                    // The body is USER and PSWD form fields holding the login id
                                    // and the stored MD5 value, each URI-escaped. ContentLength
                                    // must equal the UTF-8 byte count and must be set before the
                                    // request stream is opened.
                                    String postStrEncoded = Uri.EscapeUriString("USER") + "=" + Uri.EscapeUriString(login_id) + "&"
                                                + Uri.EscapeUriString("PSWD") + "=" + Uri.EscapeUriString(Common.pwd_md5);
                                    var byteArray = Encoding.UTF8.GetBytes(postStrEncoded);
                                    httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                                    httpWebRequest.ContentLength = byteArray.Length;
                                    using (Stream dataStream = httpWebRequest.GetRequestStream())
                                    {
                                        dataStream.Write(byteArray, 0, byteArray.Length);
                                    }
                                    using (WebResponse response = httpWebRequest.GetResponse())
                                    {
                                        json = new StreamReader(response.GetResponseStream()).ReadToEnd();
                                        sRead.Close();
                                        Func.SystemLogger(LogStatus.LOG, this, "algo-key response length = " + json.Length);

                                        // The reply is parsed as generic JSON. If it is an object
                                        // carrying ALGO-X3-KEY, the browser address becomes
                                        // ts-web/#c=login&e=key and is opened with the default
                                        // handler, falling back to iexplore. A reply that is not a
                                        // JSON object leaves jsonObj null, so the key lookup
                                        // throws into the general catch below.
                                        var obj = JsonConvert.DeserializeObject(
                                                json);
                                        if (obj!=null)
                                        {
                                            var jsonObj = obj as Newtonsoft.Json.Linq.JObject;
                                            if (jsonObj["ALGO-X3-KEY"] != null)
                                            {
                                                string algoKey = jsonObj["ALGO-X3-KEY"].ToString();
                                                url_str = url_str + "ts-web/#c=" + login_id + "&e=" + algoKey;
                                                try
                                                {
                                                    Process.Start(new ProcessStartInfo(url_str)); // Opens the URL of this exe file  
                                                }
                                                catch (Exception)
                                                {
                                                    Process.Start("iexplore", url_str);
                                                }
                                            }
                                            else{
                                                // On success or a missing key, eprocess stays null,
                                                // so the null check after the branches performs the
                                                // usual UI cleanup.
                                                Func.SystemLogger(LogStatus.LOG, this, "ALGO-X3-KEY not exist!!");
                                            }
                                        }
                                    }

                                }
                                catch (Win32Exception ex)
                                {
                                    // Cleanup on failure runs only when no loaded loadingWin was
                                    // passed in. It lifts the overlay, disposes the timer so the
                                    // stop button never appears, closes the dialog, and re-enables
                                    // the list item by message. Every later early exit repeats
                                    // this same cleanup.
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current,
                                        "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);
                                        if (appLoadingTimer != null)
                                        {
                                            appLoadingTimer.Dispose();
                                            appLoadingTimer = null;
                                        }

                                        if (loadingDialog != null)
                                        {
                                            loadingDialog.Close();
                                            loadingDialog = null;
                                        }

                                        // The re-enable message is keyed by app id, so an empty id
                                        // sends nothing.
                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, MessageType.UpdateUI, null,
                                                "EnableAppListItem" + appId);
                                        }
                                    }

                                    return;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] url=1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);
                                        if (appLoadingTimer != null)
                                        {
                                            appLoadingTimer.Dispose();
                                            appLoadingTimer = null;
                                        }

                                        if (loadingDialog != null)
                                        {
                                            loadingDialog.Close();
                                            loadingDialog = null;
                                        }

                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, MessageType.UpdateUI, null,
                                                "EnableAppListItem" + appId);
                                        }
                                    }

                                    return;
                                }
                                #endregion
                            }
                            else if(url=="2")
                            {
                                #region 中央之窗Web模式(URL=2)
                                try
                                {
                                    string url_str = "";
                                    // URL=2 reads its address from AppFiles, then the app id,
                                    // APPDIR and APPURL under AppRootPath, not from exeFileName.
                                    // If that file is missing, the launch is abandoned with the
                                    // usual cleanup.
                                    string fileP = Prop.AppRootPath + "AppFiles\\" + appId + "\\" + appDIR + "\\" + appURL;
                                    if(File.Exists(fileP))
                                    {
                                        StreamReader sRead = new StreamReader(fileP);
                                        String sLine = null;
                                        while ((sLine = sRead.ReadLine()) != null)
                                        {
                                            if (sLine.ToUpper().StartsWith("URL="))
                                            {
                                                url_str = sLine.Substring(4);
                                                break;
                                            }
                                        }

                                        sRead.Close();
                                        
                                        if (url_str.Contains("?"))
                                        {
                                            url_str += "&";
                                        }

                                        // When CEF initialised, exeFileName itself is started
                                        // hidden with four arguments: system name, address, login
                                        // id and the encrypted password value. The resulting
                                        // process then goes through the activation thread like a
                                        // normal app, but no Exited handler is attached on this
                                        // path.
                                        if (CEFInitResult)
                                        {
                                            string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                                            psinfo.Arguments = (File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : TCSystemName) + " " + url_str + " " + login_id + " " + Common.pwd_md5_encrypt;
                                            psinfo.UseShellExecute = false;
                                            psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                                            psinfo.CreateNoWindow = true;

                                            if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                                            {
                                                psinfo.Verb = "runas";
                                            }

                                            eprocess = Process.Start(psinfo);
                                        }

                                        else
                                        {
                                            // Without CEF, the address is opened with the default
                                            // handler or iexplore. eprocess stays null, so the
                                            // cleanup after the branches runs.
                                            try
                                            {
                                                Process.Start(new ProcessStartInfo(url_str)); // Opens the URL of this exe file  
                                            }
                                            catch (Exception)
                                            {
                                                Process.Start("iexplore", url_str);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (loadingWin == null || !loadingWin.IsLoaded)
                                        {
                                            GrayWindow(false);
                                            if (appLoadingTimer != null)
                                            {
                                                appLoadingTimer.Dispose();
                                                appLoadingTimer = null;
                                            }

                                            if (loadingDialog != null)
                                            {
                                                loadingDialog.Close();
                                                loadingDialog = null;
                                            }

                                            if (appId != "")
                                            {
                                                Func.SendMessage(this, MessageType.UpdateUI, null,
                                                    "EnableAppListItem" + appId);
                                            }
                                        }

                                        return;
                                    }

                                }
                                catch (Win32Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current,
                                        "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);
                                        if (appLoadingTimer != null)
                                        {
                                            appLoadingTimer.Dispose();
                                            appLoadingTimer = null;
                                        }

                                        if (loadingDialog != null)
                                        {
                                            loadingDialog.Close();
                                            loadingDialog = null;
                                        }

                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, MessageType.UpdateUI, null,
                                                "EnableAppListItem" + appId);
                                        }
                                    }

                                    return;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] url=1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);
                                        if (appLoadingTimer != null)
                                        {
                                            appLoadingTimer.Dispose();
                                            appLoadingTimer = null;
                                        }

                                        if (loadingDialog != null)
                                        {
                                            loadingDialog.Close();
                                            loadingDialog = null;
                                        }

                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, MessageType.UpdateUI, null,
                                                "EnableAppListItem" + appId);
                                        }
                                    }

                                    return;
                                }
                                #endregion
                            
                            }
                            else{
                                // Any other URL value starts psinfo through the shell and releases
                                // the loading UI immediately.
                                Process.Start(psinfo);
                                if (loadingWin == null || !loadingWin.IsLoaded)
                                {
                                    GrayWindow(false);
                                    if (appLoadingTimer != null)
                                    {
                                        appLoadingTimer.Dispose();
                                        appLoadingTimer = null;
                                    }

                                    if (loadingDialog != null)
                                    {
                                        loadingDialog.Close();
                                        loadingDialog = null;
                                    }

                                    if (appId != "")
                                    {
                                        Func.SendMessage(this, MessageType.UpdateUI, null,
                                            "EnableAppListItem" + appId);
                                    }
                                }

                                return;
                            }
                        }
                        else{
                            Process.Start(psinfo);
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                GrayWindow(false);
                                if (appLoadingTimer != null)
                                {
                                    appLoadingTimer.Dispose();
                                    appLoadingTimer = null;
                                }

                                if (loadingDialog != null)
                                {
                                    loadingDialog.Close();
                                    loadingDialog = null;
                                }

                                if (appId != "")
                                {
                                    Func.SendMessage(this, MessageType.UpdateUI, null,
                                        "EnableAppListItem" + appId);
                                }
                            }

                            return;
                        }
                    }
                    else
                    {
                        // A plain app is started without the shell, hidden and windowless, with
                        // elevation requested under the same administrator and OS-version rule as
                        // the pre-executable.
                        psinfo.UseShellExecute = false;
                        psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                        psinfo.CreateNoWindow = true;

                        if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                        {
                            psinfo.Verb = "runas";
                        }

                        eprocess = Process.Start(psinfo);
                        // EnableRaisingEvents must be set for Exited to fire. eprocess_Exited then
                        // runs when the app ends.
                        eprocess.EnableRaisingEvents = true;
                        eprocess.Exited += eprocess_Exited;
                    }

                    // A null eprocess means a browser was opened or no process was returned, so
                    // there is nothing to activate. The loading UI is released here.
                    if (eprocess == null)
                    {
                        if (loadingWin == null || !loadingWin.IsLoaded)
                        {
                            GrayWindow(false);
                            if (appLoadingTimer != null)
                            {
                                appLoadingTimer.Dispose();
                                appLoadingTimer = null;
                            }

                            if (loadingDialog != null)
                            {
                                loadingDialog.Close();
                                loadingDialog = null;
                            }

                            if (appId != "")
                            {
                                Func.SendMessage(this, MessageType.UpdateUI, null,
                                    "EnableAppListItem" + appId);
                            }
                        }

                        return;
                    }

                    // The waiting mark set by the update prompt is cleared only now that a process
                    // exists. Mapping the pid to the uid in hash_pid_uid lets later code match the
                    // process to the uid passed in its arguments.
                    hash_waitToExec_app.Remove(appId);
                    hash_pid_uid[eprocess.Id] = uid;
                    // hwnd is reset so the activation thread starts looking for the new process's
                    // window from scratch.
                    hwnd = IntPtr.Zero;
                    try
                    {
                        // Window activation runs on a separate MTA thread carrying psinfo, the
                        // process and the loading helper built by Loading. If the thread cannot be
                        // created, the loading UI is released on the dispatcher and the app is
                        // queued for re-download.
                        Thread thr = new Thread(new AppWindowActivation { psinfo = psinfo, eprocess = eprocess, loading = Loading(loadingWin, app, appId, exeFileName, restoreOpenApp, appName) }.ActivateWindow);
                        thr.SetApartmentState(ApartmentState.MTA);
                        thr.Start();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 5 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(Loading(loadingWin, app, appId, exeFileName, restoreOpenApp, appName).ReleaseLoading));
                        ReDownloadErrorApp(appId);
                    }
                }
                catch (Win32Exception ex)
                {
                    // A Win32Exception from starting a process is reported through AppStartFailure
                    // on the dispatcher. A re-download is scheduled except when NativeErrorCode is
                    // 740, in which case the installed files are left in place.
                    Func.SystemLogger(LogStatus.ERROR, Application.Current,
                        "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(new AppStartFailure { ex2 = ex, loading = Loading(loadingWin, app, appId, exeFileName, restoreOpenApp, appName) }.ReportFailure));
                    if (ex.NativeErrorCode != 740)
                    {
                        ReDownloadErrorApp(appId);
                    }
                }
                catch (Exception ex)
                {
                    // Any other start failure releases the loading UI with the fallback routine
                    // and queues the app for re-download.
                    Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 6 " + ex.Message + Environment.NewLine + ex.StackTrace);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(Loading(loadingWin, app, appId, exeFileName, restoreOpenApp, appName).ReleaseLoadingFallback));
                    ReDownloadErrorApp(appId);
                }
            }
            catch (Win32Exception ex)
            {
                // These outer handlers only log. Failures before the loading UI exists, such as
                // AppInfo parsing or a failing pre-executable, leave the overlay and list item as
                // they were.
                Func.SystemLogger(LogStatus.ERROR, Application.Current,
                    "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 7 " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
