/*
 * Builds a store tile from the store's values and, when the app's AppInfo.xml can be read,
 * switches it to installed: Install hides, Execute or Coming soon shows, and the star becomes
 * usable. Install is passed to the app's installer item in the current layout. That item's
 * download and unzip progress messages arrive here and fill the shared AppListItemData, which both
 * this tile's progress bar and the detail page's show. The star edits MainContent.FavoriteApps.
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
    /// An app's tile in the app store page (AppList3, the NewAppManager "2" and "4" layouts): icon, name,
    /// category, audience and tags, with Install (done by the app's installer item, whose progress the tile
    /// shows), Execute, and a star that keeps the app in the favourites toolbar. A click on the icon opens
    /// the app's AppInfoPage2.
    /// </summary>
    public partial class AppListItemBig2 : UserControl
    {
        public string appId = "", appName = "", appVersion = "", appNewVersion = "", statusCode = "", cate = "", forceUpdate = "0";
        public string IconFileName = "";
        /// <summary>
        /// Shared with AppInfoPage2, which binds its progress bar to this same object.
        /// </summary>
        public AppListItemData data = new AppListItemData();
        public DragDropEffects dragDropEffect = DragDropEffects.None;

        public AppListItemBig2(string appid, string appname, string version, string status_code, string category, string force_update, string target_audience)
        {
            InitializeComponent();
            progress_bar.DataContext = data;
            appId = appid;
            appName = appname;
            appNewVersion = version;
            statusCode = status_code;
            cate = category;
            forceUpdate = force_update;
            text.Text = appname;
            image.ToolTip = appname;
            text_targetAudience.Text = target_audience;
            image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);

            Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this);
            if (info != null)
            {
                // appVersion is set only for an installed app; the store's version goes to
                // appNewVersion.
                appVersion = info["APPVER"];
                IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                dragDropEffect = DragDropEffects.Copy;
                btn_install.Visibility = Visibility.Collapsed;
                // A COMINGSOON value of "1" replaces Execute with the coming-soon button.
                bool comingSoon = info.ContainsKey("COMINGSOON") && info["COMINGSOON"] == "1";
                btn_execute.Visibility = comingSoon ? Visibility.Collapsed : Visibility.Visible;
                btn_comingSoon.Visibility = comingSoon ? Visibility.Visible : Visibility.Collapsed;
                // An executable ending in .url, in any letter case, labels Execute with the Go
                // resource.
                if (info["APPEXE"].ToLower().EndsWith(".url"))
                {
                    btn_execute.Content = Func.GetResource("APPM.k2005", "Go").ToString();
                }
            }
            else
            {
                // Without an installed app the star is disabled, so only installed apps can be
                // made favourites from the tile.
                image_star.IsEnabled = false;
            }
            // Full opacity marks a favourite, 0.4 a non-favourite.
            image_star.Opacity = MainContent.FavoriteApps.Contains(appid) ? 1 : 0.4;
            AppItemActions.LoadIcon(image, appid);

            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
        }

        public void ExecuteApp(string exec_param, bool askUpdate, bool restoreOpenApp, bool setOwner)
        {
            AppItemActions.Execute(appId, exec_param, askUpdate, restoreOpenApp, setOwner);
        }

        /// <summary>Shows the app's detail page in place of the store page.</summary>
        public void GoToInfoPage()
        {
            if (AppInfoPage2.self == null)
            {
                AppInfoPage2.self = new AppInfoPage2();
            }
            AppInfoPage2.self.ShowApp(this);
        }

        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoToInfoPage();
        }

        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            // As on the detail page, a fresh install is asked for when AppInfo.xml is absent; no
            // installer item means no action.
            AppListItemSmall2 installer = AppItemActions.Installer(appId);
            if (installer != null)
            {
                installer.DoUpdate(true, false, !System.IO.File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml"));
            }
        }

        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            ExecuteApp("", true, false, true);
        }

        private void image_star_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Removing also drops the app from AppManagement2 when that page exists; adding goes
            // through MainContent.AddToFavorite.
            if (MainContent.FavoriteApps.Contains(appId))
            {
                MainContent.FavoriteApps.Remove(appId);
                if (AppManagement2.self != null)
                {
                    AppManagement2.self.RemoveItem(appId);
                }
            }
            else
            {
                MainContent.self.AddToFavorite(appId, true);
            }
            // The opacity is read back from the set rather than toggled, so it matches whatever
            // the add or remove left.
            image_star.Opacity = MainContent.FavoriteApps.Contains(appId) ? 1 : 0.4;
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Download fills the first half of the bar and unzip the second: download 60 gives
                // 30, and unzip 40 gives 70.
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
                {
                    data.Ratio = double.Parse(MsgData.ToString()) / 2;
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    data.Ratio = double.Parse(MsgData.ToString()) / 2 + 50;
                }
            }
            catch (Exception ex)
            {
                // A MsgData that is not a number ends up here, and the ratio keeps its last value.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
