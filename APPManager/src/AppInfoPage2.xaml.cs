/*
 * Shows one store app at a time in a single shared page. ShowApp takes a tile, moves the message
 * registration from the previous app to this one, copies the tile's name, icon, version, progress
 * data and buttons, and puts the page in the store frame. The description and update notes are
 * fetched on a background thread and posted back to the UI thread. Install goes to the app's
 * installer item and Execute to the tile, and framework messages copy the tile's buttons again.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using APPManager.Download;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The detail page of an app of the store page (AppList3): the store's description and update notes
    /// (servlet AppInfoList), and Install or Execute as on the app's tile. Back returns to the store page.
    /// </summary>
    public partial class AppInfoPage2 : UserControl
    {
        /// <summary>
        /// The one page instance, created by AppListItemBig2.GoToInfoPage and reused for every app;
        /// appId stays empty until the first ShowApp.
        /// </summary>
        public static AppInfoPage2 self;
        public string appId = "";
        private AppListItemBig2 item;

        public AppInfoPage2()
        {
            InitializeComponent();
            self = this;
            DownloadIndicator.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
        }

        /// <summary>Shows the tile's app: its buttons and progress follow the tile's.</summary>
        public void ShowApp(AppListItemBig2 tile)
        {
            // The previous app's group is unregistered so that its install messages no longer
            // refresh this page.
            if (appId != "")
            {
                Func.UnRegisterMessage(this, appId);
            }
            item = tile;
            appId = tile.appId;
            progress_bar.DataContext = tile.data;
            image.Source = tile.image.Source;
            text_name.Text = tile.appName;
            // An app that is not yet installed has no appVersion, so the store's new version is
            // shown instead.
            text_version.Text = "Ver " + (tile.appVersion != "" ? tile.appVersion : tile.appNewVersion);
            text_description.Text = "";
            text_updateinfo.Text = "";
            ShowButtons();
            Func.RegisterMessage(this, appId);
            Func.RegisterMessage(this, "PleaseDoNextAppUpdate");

            // Layout "4" shows the store in its own window's frame; the other layouts use the main
            // window's frame.
            Frame frame = MainContent.MainWindowPostfix == "4" ? MainContent.appStoreWin.Context : MainContent.self.Context;
            frame.Content = this;

            DownloadIndicator.Visibility = Visibility.Visible;
            // The review flag and the id are read here on the UI thread and captured for the
            // worker thread.
            bool isReview = MainContent.isReviewVersion;
            string id = appId;
            Thread thread = new Thread(() =>
            {
                AppInfo appInfo = new AppInfo();
                appInfo.OnCompletedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If another app was shown before this fetch ended, appId has changed and the
                    // stale text is dropped, but the indicator is still hidden.
                    if (id == appId)
                    {
                        text_description.Text = appInfo.appDescription;
                        text_updateinfo.Text = appInfo.appUpdateInfo;
                    }
                    DownloadIndicator.Visibility = Visibility.Collapsed;
                }));
                appInfo.OnFailedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(() => DownloadIndicator.Visibility = Visibility.Collapsed));
                appInfo.Download(id, isReview);
            });
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        private void ShowButtons()
        {
            btn_install.Content = item.btn_install.Content;
            btn_install.IsEnabled = item.btn_install.IsEnabled;
            btn_install.Visibility = item.btn_install.Visibility;
            btn_execute.Content = item.btn_execute.Content;
            btn_execute.Visibility = item.btn_execute.Visibility;
        }

        private void text_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MainContent.MainWindowPostfix == "4")
            {
                MainContent.appStoreWin.Context.Content = MainContent.page1_3;
            }
            else
            {
                MainContent.self.ShowPage(Define.TabPage.GOAPPSTORE);
            }
        }

        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no item in the current layout installs this app. The third
            // argument asks for a fresh install when AppInfo.xml is absent, and ShowButtons copies
            // the tile's state straight afterwards.
            AppListItemSmall2 installer = AppItemActions.Installer(appId);
            if (installer != null)
            {
                installer.DoUpdate(true, false, !System.IO.File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml"));
                ShowButtons();
            }
        }

        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            item.ExecuteApp("", true, false, true);
        }

        /// <summary>After an install or update ends (the app's group, or the call for the next update), the
        /// buttons follow the tile's again, once its own handlers have set them.</summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (item != null)
            {
                // Background priority lets pending dispatcher work of higher priority run first.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(ShowButtons));
            }
        }
    }
}
