/*
 * Shows the details of one app in the app manager and offers install, run, update and delete
 * actions for it. The caller fills the public fields (appId, appName, versions, cate, TSR and so
 * on) before the control loads. Loading resets the view, picks the action buttons from the local
 * AppInfo.xml, and then fetches server info on a background thread; AppInfo's completed and failed
 * events are marshalled back through the Dispatcher. Install and update open a DownloadingApp
 * window whose failed and installed events restore the buttons and refresh the app list. While
 * visible, the page listens for framework messages keyed by appId, handled in
 * OnFrameworkMessageEx.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using I4Framework;
using I4Framework.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using TCMemberLoginAPILib;
using System.Windows.Threading;
using APPManager.Download;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using SevenZip;

namespace APPManager
{
    public partial class AppInfoPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by the constructor to the most recently created page, so other code can reach the
        /// current instance statically.
        /// </summary>
        public static AppInfoPage self;
        /// <summary>
        /// Used as the folder name under MainContent.AppFilesPath and as the suffix of the message
        /// groups this page listens to; it must be set before the page loads or becomes visible.
        /// </summary>
        public String appId;
        public String appName;
        /// <summary>
        /// Shown as the version when it is non-empty, with appNewVersion as the fallback; both are
        /// overwritten once server info arrives for an installed app.
        /// </summary>
        public String appVersion;
        public String appNewVersion;
        /// <summary>
        /// Not read here except to be passed unchanged to each DownloadingApp window.
        /// </summary>
        public String statusCode;
        /// <summary>
        /// Recomputed from MainContent.UpdateBeta and the OnlyRelease property before each
        /// AppInfo.Download call and passed to it.
        /// </summary>
        public Boolean isReview = false;
        public System.Windows.Controls.UserControl BackContent;
        public System.Drawing.Image IconImage = null;
        public Boolean isInstalled = false;
        /// <summary>
        /// Built in LoadAppInfo as AppFilesPath + appId, with no trailing separator; install and
        /// delete remove this directory.
        /// </summary>
        public String appInstallPath;
        /// <summary>
        /// Comes from FULLEXENAME in AppInfo.xml or from the DownloadingApp window after install;
        /// delete and update pass it to MainContent.ProcessRunning and stop if that returns true.
        /// </summary>
        public String exeFileName;
        /// <summary>
        /// Read only by btn_delete_Click, which concatenates appInstallPath, appDIR, a backslash
        /// and this name to locate an uninstaller.
        /// </summary>
        public String appRemoveExe;
        public String appDIR;
        public String zipEncodeName;
        public System.Text.Encoding appBinaryEncoding = null;
        public Frame BackFrame;
        /// <summary>
        /// Passed unchanged to DownloadingApp.
        /// </summary>
        public String timeStamp = "";
        public String cate;
        /// <summary>
        /// When false, deleting also records a "DEL" member action.
        /// </summary>
        public Boolean isExternalApp = false;
        public String sid;
        /// <summary>
        /// When true the delete button is hidden; after an install it is reloaded from the TSR key
        /// of AppInfo.xml.
        /// </summary>
        public Boolean TSR;

        /// <summary>
        /// The window opened by the latest install or update; the download-completed handler
        /// relabels it.
        /// </summary>
        private DownloadingApp downloadingWindow;

        /// <summary>
        /// Wires the buttons, the loading GIFs, the visibility handler and the error label's
        /// dismiss handlers. WebException messages are registered once for the page's lifetime,
        /// unlike the per-app groups, which follow visibility. Under the "4" shell the group box is
        /// hidden, grid2 is moved to the front of grid with a fixed width, and a clickable text
        /// link replaces the back button.
        /// </summary>
        public AppInfoPage()
        {
            InitializeComponent();
            self = this;

            btn_back.Click += new RoutedEventHandler(btn_back_Click);
            btn_install.Click += new RoutedEventHandler(btn_install_Click);
            btn_delete.Click += new RoutedEventHandler(btn_delete_Click);
            btn_execute.Click += new RoutedEventHandler(btn_execute_Click);
            btn_update.Click += new RoutedEventHandler(btn_update_Click);

            // Both indicators start visible and stay so until a completed, failed or web-status
            // handler hides them.
            DownloadIndicator1.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
            DownloadIndicator2.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";

            DownloadIndicator1.Visibility = Visibility.Visible;
            DownloadIndicator2.Visibility = Visibility.Visible;

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(AppInfoPage_IsVisibleChanged);

            ErrorMsg.MouseLeftButtonDown += new MouseButtonEventHandler(ErrorMsg_MouseLeftButtonDown);
            ErrorMsg.LostMouseCapture += new MouseEventHandler(ErrorMsg_LostMouseCapture);

            Func.RegisterMessage(this, "WebException", false);

            // 新版(wpf)外殼
            if (MainContent.MainWindowPostfix == "4")
            {
                groupBox.Content = null;
                groupBox.Visibility = Visibility.Collapsed;

                // Index 0 puts grid2 first among grid's children, so siblings added after it are
                // drawn above it where they overlap.
                grid.Children.Insert(0, grid2);
                grid2.Margin = new Thickness(10, 10, 10, 10);

                grid2.Width = 600;

                text_back.Text = "<< " + Func.GetResource("APPM.k206", "Back").ToString();

                text_back.Visibility = Visibility.Visible;
                text_back.MouseLeftButtonUp += new MouseButtonEventHandler(Text_back_MouseLeftButtonUp);

                btn_back.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reuses the back button's logic; btn_back_Click ignores its arguments, so passing nulls
        /// is fine.
        /// </summary>
        private void Text_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_back_Click(null, null);
        }

        /// <summary>
        /// Both this handler and the click handler below dismiss the error label by emptying and
        /// collapsing it.
        /// </summary>
        private void ErrorMsg_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ErrorMsg.Content = "";
            ErrorMsg.Visibility = Visibility.Collapsed;
        }

        private void ErrorMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ErrorMsg.Content = "";
            ErrorMsg.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// While visible the page receives its appId group plus the download and unzip progress
        /// groups; when hidden it unregisters so a page in the background does not react. The
        /// unregister uses the current appId, so appId should only change while the page is hidden,
        /// or the old registrations are left behind.
        /// </summary>
        private void AppInfoPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                Func.RegisterMessage(this, appId, false);
                Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId, false);
                Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId, false);
            }
            else
            {
                Func.UnRegisterMessage(this, appId);
                Func.UnRegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
                Func.UnRegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
            }
        }

        /// <summary>
        /// Returns to page1 of the app store window under the "4" shell, otherwise to the app list.
        /// </summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            if (MainContent.MainWindowPostfix == "4")
            {
                MainContent.appStoreWin.Context.Content = MainContent.page1;
            }
            else
            {
                MainContent.self.Context.Content = AppList.self;
            }
        }

        /// <summary>
        /// Hides all four action buttons and disables install and update, so nothing can start
        /// until LoadAppInfo picks the buttons and the server info arrives.
        /// </summary>
        private void ClearPage()
        {
            groupBox.Header = Func.GetResource("APPM.k001", "APP List").ToString();
            text_name.Text = "";
            text_version.Text = "";
            text_description.Text = "";
            text_updateinfo.Text = "";

            btn_install.Visibility = Visibility.Collapsed;
            btn_execute.Visibility = Visibility.Collapsed;
            btn_update.Visibility = Visibility.Collapsed;
            btn_delete.Visibility = Visibility.Collapsed;

            btn_install.IsEnabled = false;
            btn_update.IsEnabled = false;

            ErrorMsg.Content = "";
            ErrorMsg.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Failures while loading are only logged, so the control still shows even if LoadAppInfo
        /// throws.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadAppInfo();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the page, shows name and version, picks install or execute/delete from the local
        /// AppInfo.xml, and then downloads server info on a new thread. The result comes back
        /// through appInfo_OnCompletedEvent or appInfo_OnFailedEvent, which enable install and
        /// update or keep them disabled.
        /// </summary>
        public void LoadAppInfo()
        {
            try
            {
                ClearPage();

                this.appInstallPath = MainContent.AppFilesPath + this.appId;
                groupBox.Header = Func.GetResource("APPM.k001", "APP List").ToString() +  " > " + this.appName;

                text_name.Text = appName;
                // For example, appVersion "" and appNewVersion "1.2" shows "Ver 1.2"; a non-empty
                // appVersion always wins.
                if (appVersion != "")
                {
                    text_version.Text = "Ver " + appVersion;
                }
                else
                {
                    text_version.Text = "Ver " + appNewVersion;
                }

                // A readable AppInfo.xml counts as installed and shows execute and delete; a
                // missing file, or one GetAppInfoMap returns null for, shows install instead.
                if (File.Exists(MainContent.AppFilesPath + this.appId + "\\AppInfo.xml") == true)
                {
                    Property<String, String> list = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + this.appId + "\\AppInfo.xml", this, true);
                    if (list == null)
                    {
                        btn_install.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btn_execute.Visibility = Visibility.Visible;
                        btn_delete.Visibility = Visibility.Visible;

                        exeFileName = list["FULLEXENAME"];
                    }

                    // This runs whatever the parse result was, so with TSR false the delete button
                    // is shown even in the case where only install was chosen above.
                    if (TSR == true)
                    {
                        btn_delete.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btn_delete.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    btn_install.Visibility = Visibility.Visible;
                }

                // "2" always selects review builds; "1" selects them only when OnlyRelease is "0",
                // and an unset OnlyRelease defaults to "1". So UpdateBeta "1" with no OnlyRelease
                // gives false, and any other UpdateBeta value gives false.
                if (MainContent.UpdateBeta == "2")
                {
                    this.isReview = true;
                }
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    this.isReview = true;
                }
                else
                {
                    this.isReview = false;
                }

                DownloadIndicator1.Visibility = Visibility.Visible;
                DownloadIndicator2.Visibility = Visibility.Visible;

                // The download runs on its own MTA thread so the UI thread is not blocked; the
                // event handlers go back through the Dispatcher because they may be raised off the
                // UI thread. Exceptions on this thread are logged, and the indicators then stay
                // visible.
                ThreadStart ts = new ThreadStart(() =>
                {
                    try
                    {
                        AppInfo appInfo = new AppInfo();
                        appInfo.OnCompletedEvent += new AppInfo.DownloadCompletedDelegate(appInfo_OnCompletedEvent);
                        appInfo.OnFailedEvent += new AppInfo.DownloadFailedDelegate(appInfo_OnFailedEvent);
                        appInfo.Download(this.appId, this.isReview);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });

                Thread th = new Thread(ts);
                th.SetApartmentState(ApartmentState.MTA);
                th.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the failure text when the args are I4EventArgs, hides the indicators and leaves
        /// install and update disabled, so the user can only go back or run or delete an installed
        /// copy.
        /// </summary>
        void appInfo_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                I4EventArgs e1 = e as I4EventArgs;
                if (e1 != null)
                {
                    MessageBox.Show(e1.Data.ToString());
                }

                DownloadIndicator1.Visibility = Visibility.Hidden;
                DownloadIndicator2.Visibility = Visibility.Hidden;

                ErrorMsg.Visibility = Visibility.Hidden;

                btn_install.IsEnabled = false;
                btn_update.IsEnabled = false;
            });
        }

        /// <summary>
        /// Runs on the UI thread via the Dispatcher. An empty server version leaves the page
        /// unchanged apart from hiding the indicators. Otherwise it fills the description fields
        /// and enables install and update. For an installed app whose local APPVER differs from the
        /// server version, it also stores the new version in the saved app id list, raises a tray
        /// notice and a topic command, and shows the update button.
        /// </summary>
        void appInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                try
                {
                    AppInfo appInfo = sender as AppInfo;
                    if (appInfo != null)
                    {
                        if (appInfo.appVersion != "")
                        {
                            this.sid = appInfo.serviceid;
                            this.text_description.Text = appInfo.appDescription;
                            this.text_updateinfo.Text = appInfo.appUpdateInfo;
                            this.zipEncodeName = appInfo.zipEncodeName;
                            this.cate = appInfo.appCate;
                            this.btn_install.IsEnabled = true;
                            this.btn_update.IsEnabled = true;

                            Property<String, String> list = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + this.appId + "\\AppInfo.xml", this, true);
                            if (list != null)
                            {
                                this.appVersion = list["APPVER"];
                                this.appNewVersion = appInfo.appVersion;
                                // A plain string comparison: any difference, including a server
                                // version lower than the local one, counts as an update.
                                if (this.appVersion != this.appNewVersion)
                                {
                                    // If json_appIdList does not parse to a JSON object, json is
                                    // null and the exception below is logged; the indicator-hiding
                                    // lines at the end of the try are then skipped.
                                    JObject json = JsonConvert.DeserializeObject(MainContent.self.json_appIdList) as JObject;
                                    if (json["UPD"] != null)
                                    {
                                        JArray UPD = json["UPD"] as JArray;
                                        if (UPD != null)
                                        {
                                            // Both the UPD and ADD arrays are rebuilt with the
                                            // same entries, setting VER only on the entry whose ID
                                            // equals appId. Example: [{"ID":"A1","VER":"1.0"}]
                                            // with appId "A1" and new version "1.1" becomes
                                            // [{"ID":"A1","VER":"1.1"}]; other entries are copied
                                            // as they are.
                                            JArray newArray = new JArray();
                                            foreach (JObject value in UPD)
                                            {
                                                if (value["ID"].ToString() == this.appId)
                                                {
                                                    value["VER"] = this.appNewVersion;
                                                }
                                                newArray.Add(value);
                                            }
                                            json["UPD"] = newArray;
                                        }
                                    }

                                    if (json["ADD"] != null)
                                    {
                                        JArray UPD = json["ADD"] as JArray;
                                        if (UPD != null)
                                        {
                                            JArray newArray = new JArray();
                                            foreach (JObject value in UPD)
                                            {
                                                if (value["ID"].ToString() == this.appId)
                                                {
                                                    value["VER"] = this.appNewVersion;
                                                }
                                                newArray.Add(value);
                                            }
                                            json["ADD"] = newArray;
                                        }
                                    }
                                    // Saved compact, replacing the whole AppIdList value.
                                    Func.SetAppPermanentData("AppIdList", json.ToString(Newtonsoft.Json.Formatting.None));
                                    MainContent.self.ShowSystemTrayMessage(this.appName, Func.GetResource("APPM.k917", "Update available, please update").ToString(), "", this.appId, this.appNewVersion, false, 0, 0, "", "", "", "", true);
                                    MainContent.self.ChangeSystemTrayIcon(true);

                                    // The payload carries the app id and new version; in the
                                    // non-forced branch it also gets "type": 1.
                                    JObject txtContent = new JObject(); ;
                                    txtContent["appid"] = this.appId;
                                    txtContent["ver"] = this.appNewVersion;
                                    Object apiReturn = "";
                                    // FORCE is read from the local AppInfo.xml: "1" publishes with
                                    // the value 2, while a missing key or any other value
                                    // publishes with 1. apiReturn is filled by reference but not
                                    // read afterwards.
                                    if (list.ContainsKey("FORCE") && list["FORCE"] == "1")
                                    {
                                        MainContent.memberAPI.TopicPublish("AppManager_Command", 2, txtContent.ToString(Newtonsoft.Json.Formatting.None), ref apiReturn);
                                    }
                                    else
                                    {
                                        txtContent["type"] = 1;
                                        MainContent.memberAPI.TopicPublish("AppManager_Command", 1, txtContent.ToString(Newtonsoft.Json.Formatting.None), ref apiReturn);
                                    }
                                    this.btn_update.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                    // Reached whether or not the sender was an AppInfo or the version was empty,
                    // so the indicators are hidden on every path that does not throw.
                    DownloadIndicator1.Visibility = Visibility.Hidden;
                    DownloadIndicator2.Visibility = Visibility.Hidden;

                    ErrorMsg.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Looks for AppInfo.xml first under MainContent.appPath, then under
        /// MainContent.ExternalPath, and returns silently if neither exists or the file does not
        /// parse. Example: path "C:\Apps\X\" with APPDIR "bin" and APPEXE "x.exe" gives
        /// "C:\Apps\X\bin\x.exe". A name from dict_appName overrides APPNAME; CATE defaults to ""
        /// and FORCE to "0".
        /// </summary>
        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            String path = MainContent.appPath + appId + "\\";
            if (File.Exists(path + "AppInfo.xml") == false)
            {
                path = MainContent.ExternalPath + appId + "\\";
                if (File.Exists(path + "AppInfo.xml") == false)
                {
                    return;
                }
            }
            Property<String, String> list = AppInfo.GetAppInfoMap(path + "AppInfo.xml", this, true);
            if (list == null)
            {
                return;
            }
            String exePath = path + list["APPDIR"] + @"\" + list["APPEXE"];
            String name = list["APPNAME"];
            if (MainContent.dict_appName.ContainsKey(appId))
            {
                name = MainContent.dict_appName[appId];
            }
            String cate = list.ContainsKey("CATE") ? list["CATE"] : "";
            String force = list.ContainsKey("FORCE") ? list["FORCE"] : "0";
            MainContent.self.ExecuteApp(exePath, appId, cate, "", name, false, force, true);
        }
		
        /// <summary>
        /// Stops if ProcessRunning reports the app running. Otherwise it runs the uninstaller if
        /// one is set and present, deletes the install folder and the app's user-data folder,
        /// records the deletion for non-external apps, removes matching desktop shortcuts, and then
        /// resets the buttons and navigates away. Each stage logs its own failures.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (MainContent.ProcessRunning(exeFileName, appId, appName, true))
            {
                return;
            }

            if (!String.IsNullOrEmpty(appRemoveExe))
            {
                String exePath = appInstallPath + appDIR + @"\" + appRemoveExe;

                if (System.IO.File.Exists(exePath))
                {
                    Process p = null;
                    try
                    {
                        p = Process.Start(exePath);
                        // WaitForExit blocks the UI thread until the uninstaller ends. If it
                        // cannot be started, the error is logged and deletion continues anyway.
                        p.WaitForExit();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    finally
                    {
                        if (p != null)
                        {
                            p.Close();
                        }
                    }
                }
            }

            try
            {
                if (System.IO.Directory.Exists(appInstallPath))
                {
                    MainContent.DeleteDirectory(appInstallPath, this);
                }

                // The user-data folder sits beside Prop.AppUsersRootPath: for "D:\Data\Users" and
                // appId "X" it is "D:\Data\X".
                DirectoryInfo targetDirectory = new DirectoryInfo(new DirectoryInfo(Prop.AppUsersRootPath).Parent.FullName + "\\" + appId);

                if (targetDirectory.Exists)
                {
                    MainContent.DeleteDirectory(targetDirectory.FullName, this);
                }

                if (!isExternalApp)
                {
                    LogMemberAction logAction = new LogMemberAction();
                    logAction.LogAction(MainContent.login_id, appId, appVersion, MainContent.AppRegions, "DEL");
                }

                // 移除桌面捷徑
                try
                {
                    // A shortcut matches when its arguments contain both "run" and appId as
                    // substrings, so appId "12" also matches arguments mentioning "123". Matches
                    // are collected first and deleted after the scan; an unreadable shortcut is
                    // logged and skipped.
                    DirectoryInfo desktopDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    FileInfo[] info = desktopDirectory.GetFiles("*.lnk");

                    List<String> delFileList = new List<String>();
                    foreach (FileInfo file in info)
                    {
                        try
                        {
                            ShellLink link = new ShellLink(file.FullName);
                            if (link.Arguments.Contains("run") && link.Arguments.Contains(appId))
                            {
                                delFileList.Add(file.FullName);
                            }
                        }
                        catch (Exception)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, "Detect Desktop Shortcut Error: " + file.FullName);
                        }
                    }
                    foreach (String delFile in delFileList)
                    {
                        File.Delete(delFile);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                //刪除應用程式完成
                DeleteComplete();
                // The "4" shell goes to the app store tab; the other shell shows the app list.
                if (MainContent.MainWindowPostfix == "4")
                {
                    MainContent.self.ShowPage(Define.TabPage.GOAPPSTORE, 1, "", "");
                }
                else
                {
                    MainContent.self.Context.Content = AppList.self;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Disables all four buttons while it checks whether the update may start. Without a
        /// blocking condition it opens a DownloadingApp window; unlike install, it does not delete
        /// the existing install folder first.
        /// </summary>
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            btn_install.IsEnabled = false;
            btn_execute.IsEnabled = false;
            btn_delete.IsEnabled = false;
            btn_update.IsEnabled = false;

            text_status.Text = "";
            text_status.Visibility = Visibility.Visible;

            // Returning here re-enables the buttons and leaves the status text visible.
            if (MainContent.ProcessRunning(exeFileName, appId, appName, true) == true)
            {
                btn_install.IsEnabled = true;
                btn_execute.IsEnabled = true;
                btn_delete.IsEnabled = true;
                btn_update.IsEnabled = true;
                return;
            }

            // If btn3 or btn4 is visible, a dialog is shown instead of updating, and the buttons
            // are re-enabled afterwards.
            if (MainContent.self.btn3.Visibility == Visibility.Visible || (MenuBar.btn4 != null && MenuBar.btn4.Visibility == Visibility.Visible))
            {
                // If assigning the owner throws, the dialog is instead centred on screen, shown in
                // the taskbar and given a title made from the login window title resource plus the
                // culture-specific postfix.
                DialogWindow win = new DialogWindow(8, true, "", "", true);

                try
                {
                    win.Owner = System.Windows.Application.Current.MainWindow;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;

                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() +
                        Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                }
                win.ShowDialog();
                btn_install.IsEnabled = true;
                btn_execute.IsEnabled = true;
                btn_delete.IsEnabled = true;
                btn_update.IsEnabled = true;
                return;
            }

            // The flag is static and shared by every DownloadingApp, so it is cleared here before
            // each new download window is created.
            DownloadingApp.cancelDownload = false;
            downloadingWindow = new DownloadingApp(appId, appName, this.appVersion, this.timeStamp, this.statusCode, this.cate, false, true);

            try
            {
                downloadingWindow.Owner = System.Windows.Application.Current.MainWindow;
            }
            catch (Exception)
            {
                downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
            downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
            downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
            // Setting Topmost before Show and clearing it afterwards brings the new window to the
            // front when it opens, then lets other windows cover it again.
            downloadingWindow.Topmost = true;
            downloadingWindow.Show();
            downloadingWindow.Topmost = false;
        }

        /// <summary>
        /// Deletes any existing install folder so the download starts from an empty directory, then
        /// opens the same DownloadingApp window and handlers as update. If anything throws before
        /// the window opens, the error is logged and all four buttons stay disabled.
        /// </summary>
        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_install.IsEnabled = false;
                btn_execute.IsEnabled = false;
                btn_delete.IsEnabled = false;
                btn_update.IsEnabled = false;

                text_status.Text = "";
                text_status.Visibility = Visibility.Visible;

                if (System.IO.Directory.Exists(appInstallPath))
                {
                    MainContent.DeleteDirectory(appInstallPath, this);
                }

                DownloadingApp.cancelDownload = false;
                downloadingWindow = new DownloadingApp(appId, appName, this.appVersion, this.timeStamp, this.statusCode, this.cate, false, true);

                try
                {
                    downloadingWindow.Owner = System.Windows.Application.Current.MainWindow;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                downloadingWindow.Topmost = true;
                downloadingWindow.Show();
                downloadingWindow.Topmost = false;
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-enables the buttons, hides the status text and hides delete when no install folder is
        /// left. Sending 0 on the progress group makes any listening page run OnFrameworkMessageEx,
        /// where 0 / 2 = 0 hides its status; the direct call below does the same for this page even
        /// while it is hidden.
        /// </summary>
        void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                btn_install.IsEnabled = true;
                btn_execute.IsEnabled = true;
                btn_delete.IsEnabled = true;
                btn_update.IsEnabled = true;

                text_status.Visibility = Visibility.Hidden;
                if (!System.IO.Directory.Exists(appInstallPath))
                {
                    this.btn_delete.Visibility = Visibility.Collapsed;
                }
                MainContent.GrayWindow(false);
            });
            Func.SendMessage(this, Define.MessageType.Text, 0, "UpdateDownloadProgressBarValue" + appId);
            UpdateDownloadProgressBarValue(0);
        }

        /// <summary>
        /// Only an AppBinary sender means the binary download has finished, so the open window is
        /// relabelled to show installation in progress.
        /// </summary>
        void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    if (sender is AppBinary)
                    {
                        if (downloadingWindow != null)
                        {
                            downloadingWindow.txt_name.Text = this.appName;
                            downloadingWindow.txt_info.Text = Func.GetResource("APPM.k909", "Installing, please wait").ToString();
                        }
                    }
                });
        }

        /// <summary>
        /// Marks the app installed, swaps the buttons to execute and delete, updates every matching
        /// item in both app list panels, and reloads TSR from the fresh AppInfo.xml. If
        /// GetAppInfoMap returns null, the TSR lookup throws and is logged, leaving TSR and the
        /// delete button as they were. UpdateAppList is called directly rather than through the
        /// Dispatcher, so it can run before the queued block above.
        /// </summary>
        void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                try
                {
                    btn_install.IsEnabled = true;
                    btn_execute.IsEnabled = true;
                    btn_delete.IsEnabled = true;
                    btn_update.IsEnabled = true;

                    text_status.Visibility = Visibility.Hidden;

                    DownloadingApp downloadingWindow = sender as DownloadingApp;
                    if (downloadingWindow != null)
                    {
                        exeFileName = downloadingWindow.exeFileName;
                        this.isInstalled = true;
                        btn_install.Visibility = Visibility.Collapsed;
                        btn_execute.Visibility = Visibility.Visible;
                        btn_update.Visibility = Visibility.Collapsed;
                        btn_delete.Visibility = Visibility.Visible;
                    }

                    // No break here, so every list item with this appId gets the arrow image and
                    // loses the beta badge, while the TSR loops further down stop at the first
                    // match in each panel.
                    foreach (var item in AppList.self.stackPanel1.Children)
                    {
                        AppListItem _item = item as AppListItem;
                        if (_item != null)
                        {
                            if (_item.appId == this.appId)
                            {
                                _item.image_arrow.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/arrow.png", ImageFormat.Png, true);
                                _item.image_beta.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    foreach (var item in AppList.self.stackPanel2.Children)
                    {
                        AppListItem _item = item as AppListItem;
                        if (_item != null)
                        {
                            if (_item.appId == this.appId)
                            {
                                _item.image_arrow.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/arrow.png", ImageFormat.Png, true);
                                _item.image_beta.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    Property<String, String> list = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + this.appId + "\\AppInfo.xml", this, true);

                    // Only the exact value "1" turns TSR on; any other value or a missing key
                    // turns it off.
                    if (list.ContainsKey("TSR"))
                    {
                        if (list["TSR"] == "1")
                        {
                            TSR = true;
                        }
                        else
                        {
                            TSR = false;
                        }
                    }
                    else
                    {
                        TSR = false;
                    }

                    foreach (var item in AppList.self.stackPanel1.Children)
                    {
                        AppListItem _item = item as AppListItem;
                        if (_item != null)
                        {
                            if (_item.appId == this.appId)
                            {
                                _item.TSR = TSR;
                                break;
                            }
                        }
                    }
                    foreach (var item in AppList.self.stackPanel2.Children)
                    {
                        AppListItem _item = item as AppListItem;
                        if (_item != null)
                        {
                            if (_item.appId == this.appId)
                            {
                                _item.TSR = TSR;
                                break;
                            }
                        }
                    }

                    if (TSR == true)
                    {
                        btn_delete.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btn_delete.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            MainContent.self.UpdateAppList();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                MainContent.GrayWindow(false);
            });
            Func.SendMessage(this, Define.MessageType.Text, 0, "UpdateDownloadProgressBarValue" + appId);
            UpdateDownloadProgressBarValue(0);
        }

        /// <summary>
        /// Restores the not-installed buttons and asks MainContent to rebuild the app list;
        /// failures are only logged.
        /// </summary>
        private void DeleteComplete()
        {
            try
            {
                btn_install.Visibility = Visibility.Visible;
                btn_delete.Visibility = Visibility.Collapsed;
                MainContent.self.UpdateAppList();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The percentage only decides visibility: 0 hides the status text, and any other value,
        /// for example 40, shows the fixed "Downloading" label.
        /// </summary>
        private void UpdateDownloadProgressBarValue(Double percent)
        {
            try
            {
                text_status.Text = Func.GetResource("APPM.k947", "Downloading").ToString();
                text_status.Visibility = Visibility.Visible;

                if (percent == 0)
                {
                    text_status.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles every group this page registered: progress for this app, WebException, and
        /// commands addressed to appId. It also handles WebResponseStatusCode, which expects
        /// MsgData to be a boxed HttpStatusCode. Progress values are halved, so a download at 80 is
        /// passed on as 40. Any parse or cast failure is logged.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
                {
                    this.UpdateDownloadProgressBarValue(Double.Parse(MsgData.ToString()) / 2);
                }
                if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    text_status.Text = Func.GetResource("APPM.k948", "Downloading").ToString();
                    text_status.Visibility = Visibility.Visible;

                    // With x the parsed value, x / 2 + 50 is 0 only when x is -100; for example 0
                    // gives 50, which keeps the text visible.
                    if (Double.Parse(MsgData.ToString()) / 2 + 50 == 0)
                    {
                        text_status.Visibility = Visibility.Hidden;
                    }
                }
                if (Group.ToString() == "WebException")
                {
                    DownloadIndicator1.Visibility = Visibility.Hidden;
                    DownloadIndicator2.Visibility = Visibility.Hidden;
                    MainContent.GrayWindow(false); 
                }
                else if (Group.ToString() == "WebResponseStatusCode")
                {
                    // A timeout hides the indicators, OK also hides the error label, and every
                    // status code ungreys the main window.
                    System.Net.HttpStatusCode code = (System.Net.HttpStatusCode)MsgData;
                    if (code == System.Net.HttpStatusCode.RequestTimeout)
                    {
                        DownloadIndicator1.Visibility = Visibility.Hidden;
                        DownloadIndicator2.Visibility = Visibility.Hidden;
                    }
                    else if (code == System.Net.HttpStatusCode.OK)
                    {
                        DownloadIndicator1.Visibility = Visibility.Hidden;
                        DownloadIndicator2.Visibility = Visibility.Hidden;
                        ErrorMsg.Visibility = Visibility.Hidden;
                    }
                    MainContent.GrayWindow(false);
                }
                else
                {
                    if (Group.ToString() == appId)
                    {
                        // MsgData must be a string array of at least two items. ["update","1"]
                        // shows the update button and refetches server info on a new thread;
                        // ["update", anything else] hides the button; ["version", v] replaces the
                        // displayed version.
                        String[] Data = (String[])MsgData;
                        if (Data[0] == "update")
                        {
                            if (Data[1] == "1")
                            {
                                btn_update.Visibility = Visibility.Visible;
                                // Repeats LoadAppInfo's review choice on the background thread, so
                                // the completed handler sees fresh server info under the current
                                // UpdateBeta setting.
                                ThreadStart ts = new ThreadStart(() =>
                                {
                                    AppInfo appInfo = new AppInfo();
                                    appInfo.OnCompletedEvent += new AppInfo.DownloadCompletedDelegate(appInfo_OnCompletedEvent);
                                    appInfo.OnFailedEvent += new AppInfo.DownloadFailedDelegate(appInfo_OnFailedEvent);
                                    if (MainContent.UpdateBeta == "2")
                                    {
                                        this.isReview = true;
                                    }
                                    else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                                    {
                                        this.isReview = true;
                                    }
                                    else
                                    {
                                        this.isReview = false;
                                    }
                                    appInfo.Download(this.appId, this.isReview);
                                });

                                Thread th = new Thread(ts);
                                th.SetApartmentState(ApartmentState.MTA);
                                th.Start();
                            }
                            else
                            {
                                btn_update.Visibility = Visibility.Collapsed;
                            }
                        }
                        else if (Data[0] == "version")
                        {
                            this.appVersion = Data[1];
                            text_version.Text = "Ver " + appVersion;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
