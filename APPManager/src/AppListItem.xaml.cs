/*
 * The constructor fills the row from the store's values, then reads the installed AppInfo.xml, if
 * there is one, for the local version, the executable and the TSR flag, and compares versions.
 * While DoUpdate runs, isUpdateing blocks clicks and a second update. Progress messages for the
 * app's download and unzip groups write a percentage into the status text. UpdateDone then rereads
 * the installed state, resets the status and sends the messages that refresh the update count and
 * start the next update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// A row of the app list (AppList, the old layout): the app's icon, name and state. A click opens its
    /// AppInfoPage; DoUpdate downloads and installs its new version in a DownloadingApp window, after which
    /// the next queued update is asked for.
    /// </summary>
    public partial class AppListItem : UserControl
    {
        /// <summary>
        /// appVersion is the installed version and stays empty while the app is not installed;
        /// appNewVersion is the store's version.
        /// </summary>
        public string appId = "", appName = "", appVersion = "", appNewVersion = "", statusCode = "", cate = "", forceUpdate = "0";
        public string ExeFileName = "", IconFileName = "";
        public bool TSR = false, isUpdateing = false, hasNewVersion = false;
        public DragDropEffects dragDropEffect = DragDropEffects.None;

        public AppListItem(string appid, string appname, string version, string status_code, string category, string force_update)
        {
            InitializeComponent();
            appId = appid;
            appName = appname;
            appNewVersion = version;
            statusCode = status_code;
            cate = category;
            forceUpdate = force_update;
            text.Text = appname;
            image_arrow.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/arrow.png", System.Drawing.Imaging.ImageFormat.Png);
            favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);

            // No readable AppInfo.xml means the app counts as not installed: no drag, no favourite
            // mark and no version check.
            Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this);
            if (info != null)
            {
                appVersion = info["APPVER"];
                ExeFileName = info["FULLEXENAME"];
                IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                TSR = info.ContainsKey("TSR") && info["TSR"] == "1";
                dragDropEffect = DragDropEffects.Copy;
                favorite.Visibility = Visibility.Visible;
                CheckVersion(version);
            }
            AppItemActions.LoadIcon(image, appid);

            // Progress arrives in two groups keyed by the app id, and OnFrameworkMessageEx reads
            // both.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
        }

        /// <summary>Notes the store's version: an installed app with another version has an update.</summary>
        public void CheckVersion(string version)
        {
            appNewVersion = version;
            // An app that is not installed never has an update, whatever the store's version;
            // otherwise MainContent.CompareVersion decides.
            hasNewVersion = appVersion != "" && MainContent.CompareVersion(version, appVersion);
            // While an update runs, the status text carries the progress, so it is left alone.
            if (!isUpdateing)
            {
                text_status.Text = Func.GetResource("APPM.k1804", "Update").ToString();
                text_status.Visibility = hasNewVersion ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isUpdateing)
            {
                GoInfoPage();
            }
        }

        /// <summary>Shows the app's AppInfoPage in place of the list.</summary>
        public void GoInfoPage()
        {
            if (AppInfoPage.self == null)
            {
                AppInfoPage.self = new AppInfoPage();
            }
            AppInfoPage page = AppInfoPage.self;
            page.appId = appId;
            page.appName = appName;
            page.image.Source = image.Source;
            page.appVersion = appVersion;
            page.appNewVersion = appNewVersion;
            page.exeFileName = ExeFileName;
            page.statusCode = statusCode;
            page.cate = cate;
            page.TSR = TSR;
            Frame frame = MainContent.MainWindowPostfix == "4" ? MainContent.appStoreWin.Context : MainContent.self.Context;
            // When the page is already the frame's content, LoadAppInfo is called directly so that
            // it shows the fields just set.
            if (frame.Content == page)
            {
                page.LoadAppInfo();
            }
            frame.Content = page;
        }

        /// <summary>
        /// Downloads and installs the store's version. A running copy of the app is closed first: forced
        /// (isForce), after asking (isAlert), or else the update waits for a later turn.
        /// </summary>
        public void DoUpdate(bool isAlert, bool isForce = false)
        {
            // isUpdateing stops a second download window for the same row; an app that is still
            // running also ends the call, with no update.
            if (isUpdateing || MainContent.ProcessRunning(ExeFileName, appId, appName, isAlert, isForce))
            {
                return;
            }
            isUpdateing = true;
            // The cancel flag is static and shared by all download windows, so a flag left set by
            // an earlier cancel is cleared here.
            DownloadingApp.cancelDownload = false;
            text_status.Text = Func.GetResource("APPM.k947", "Downloading").ToString();
            text_status.Visibility = Visibility.Visible;
            DownloadingApp window = new DownloadingApp(appId, appName, appVersion, "", statusCode, cate, false, true);
            // Setting Owner throws when the main window cannot own a window, for instance before
            // it has been shown; the window is then centred on screen instead.
            try
            {
                window.Owner = Application.Current.MainWindow;
            }
            catch (Exception)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // The window's events are posted to the row's dispatcher. Only the end of the install
            // counts as success; the end of the download does nothing.
            window.OnFailedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(() => UpdateDone(false)));
            window.OnDownloadCompletedEvent += (s, e) => { };
            window.OnInstalledCompletedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(() => UpdateDone(true)));
            window.Show();
        }

        private void UpdateDone(bool installed)
        {
            isUpdateing = false;
            if (installed)
            {
                // A finished install makes the store's version the installed one. The executable
                // and the TSR flag are read again because the new AppInfo.xml may differ.
                appVersion = appNewVersion;
                Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
                if (info != null)
                {
                    ExeFileName = info["FULLEXENAME"];
                    TSR = info.ContainsKey("TSR") && info["TSR"] == "1";
                }
                AppItemActions.LoadIcon(image, appId);
                MainContent.self.UpdateAppList();
            }
            // On both outcomes the highlight and hand cursor are restored and CheckVersion resets
            // the status, now that isUpdateing is false. The update count and the request for the
            // next queued update are sent last.
            border_highlight.Visibility = Visibility.Visible;
            grid.Cursor = Cursors.Hand;
            CheckVersion(appNewVersion);
            Func.SendMessage(this, Define.MessageType.TO_B, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");
            Func.SendMessage(this, Define.MessageType.TO_B, null, "PleaseDoNextAppUpdate");
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId || Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    string stage = Group.ToString().StartsWith("UpdateDownload") ? Func.GetResource("APPM.k947", "Downloading").ToString() : Func.GetResource("APPM.k948", "Installing").ToString();
                    // MsgData is a percentage truncated to int: "37.8" in the unzip group shows as
                    // "Installing 37%". Text that is not a number throws and is logged.
                    text_status.Text = stage + " " + (int)double.Parse(MsgData.ToString()) + "%";
                    text_status.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
