/*
 * Builds and maintains the app menu and the system menu of the main content control, and reacts to
 * download, install and close events. AddAppMenuItem and RemoveAppMenuItem keep one menu_apps
 * entry per app id, ordered by AppItemOrder, and item_Click either launches an installed app
 * through its small list item or opens the app store page. menu_Click dispatches every system menu
 * entry by its string Tag, mostly reusing one window field per entry and recreating it once that
 * window is no longer loaded. Install events remove the gray overlay and call AddSystemSetting,
 * which builds page8's setting tabs from the controller folders, while UpdateControllerList
 * removes those tabs again. DoSystemUpdate rewrites update.xml, calls KillProcess for Apps and
 * TCore, and starts an updater executable before killing this process.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Threading;
using System;
using System.IO;
using I4Framework;
using Xceed.Wpf.Toolkit;
using APPManager.SystemManager;
using APPManager.Download;
using System.Diagnostics;
using System.Xml;
using System.Collections;

namespace APPManager
{
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        #region app menu item
        /// <summary>
        /// Removes the first menu_apps entry whose Tag text equals appid. Entries that are not
        /// MenuItems are skipped, and an unknown appid leaves the menu unchanged.
        /// </summary>
        public void RemoveAppMenuItem(string appid)
        {
            try
            {
                // The items are copied with ToArray so the collection can be changed inside the
                // loop; removing from a live ItemCollection during foreach would throw.
                foreach (var app in menu_apps.Items.Cast<Object>().ToArray())
                {
                    MenuItem item = app as MenuItem;

                    if (item != null && item.Tag.ToString() == appid)
                    {
                        menu_apps.Items.Remove(item);
                        // Returning right after the removal means only one entry is removed, even
                        // if several had the same id.
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // A MenuItem with a null Tag makes ToString throw, and the exception lands here.
                // The log also carries the json_appIdList text for context.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + json_appIdList);
            }
        }
        /// <summary>
        /// Adds a menu entry for appid unless one with the same Tag exists, gives it the icon of
        /// the matching list_appListItemSmall2 item, and places it by its position in AppItemOrder.
        /// Example: with AppItemOrder A, B, C and a menu holding C then X (X not in the order),
        /// adding B compares with C, finds 1 &lt; 2 and inserts before C. Adding A to a menu
        /// holding only X inserts before X, because ordered ids go ahead of unordered ones. An id
        /// missing from AppItemOrder is appended.
        /// </summary>
        public void AddAppMenuItem(string appid, string appname)
        {
            try
            {
                foreach (var app in menu_apps.Items.Cast<Object>().ToArray())
                {
                    MenuItem item = app as MenuItem;

                    if (item != null && item.Tag.ToString() == appid)
                    {
                        // Duplicate ids are ignored, so calling this again for an existing app
                        // changes neither its header nor its icon.
                        return;
                    }
                }

                MenuItem appItem = new MenuItem();
                appItem.Header = appname;
                appItem.Tag = appid;
                // The Tag keeps the app id, which item_Click, RemoveAppMenuItem and the duplicate
                // check above all read back.
                appItem.Click += new RoutedEventHandler(item_Click);

                foreach (var item in list_appListItemSmall2)
                {
                    if (item.appId == appid)
                    {
                        // A new Image is created because a WPF element can have only one visual
                        // parent; only the ImageSource is shared with the list item.
                        System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                        img.Source = item.image.Source;
                        img.Height = 16;
                        img.Width = 16;
                        appItem.Icon = img;
                        // If no list item has this id, the entry is added without an icon.
                        break;
                    }
                }

                // Without any order the entry is simply appended, so the menu order then follows
                // the order of the calls.
                if (AppItemOrder.Count > 0)
                {
                    if (menu_apps.Items.Count == 0)
                    {
                        menu_apps.Items.Add(appItem);
                    }
                    else
                    {
                        bool isInserted = false;
                        foreach (var menuEntry in menu_apps.Items.Cast<Object>().ToArray())
                        {
                            MenuItem item = menuEntry as MenuItem;

                            // A separator or an untagged item stops the scan, and the new entry
                            // goes in front of it.
                            if (item == null || item.Tag == null)
                            {
                                //菜单顺序有错，加在前面
                                int ix = menu_apps.Items.IndexOf(menuEntry);
                                menu_apps.Items.Insert(ix, appItem);
                                isInserted = true;
                                break;
                            }
                            else
                            {
                                // IndexOf returns -1 for ids not in AppItemOrder. indexOfOrder1 is
                                // the same on every pass; only the compared item's index changes.
                                int indexOfOrder1 = AppItemOrder.IndexOf(appItem.Tag.ToString());
                                int indexOfOrder2 = AppItemOrder.IndexOf(item.Tag.ToString());

                                // Ordered ids are placed before the first unordered entry.
                                if (indexOfOrder2 < 0 && indexOfOrder1 >= 0)
                                {
                                    int ix = menu_apps.Items.IndexOf(item);
                                    menu_apps.Items.Insert(ix, appItem);
                                    isInserted = true;
                                    break;
                                }
                                else
                                {
                                    // Among ordered ids, the new entry goes before the first entry
                                    // with a higher order index. Equal indexes or an unordered new
                                    // id fall through to the next entry.
                                    if (indexOfOrder1 >= 0 && indexOfOrder2 >= 0 && indexOfOrder1 < indexOfOrder2)
                                    {
                                        int ix = menu_apps.Items.IndexOf(item);
                                        menu_apps.Items.Insert(ix, appItem);
                                        isInserted = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // Reached when no earlier slot was found, for example when the new id is
                        // absent from AppItemOrder or ranks after every entry.
                        if (!isInserted)
                        {
                            menu_apps.Items.Add(appItem);
                        }
                    }
                }
                else
                {
                    menu_apps.Items.Add(appItem);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles clicks on app menu entries. An app whose AppInfo.xml exists under AppFilesPath
        /// is treated as installed and launched through its small list item; otherwise the app
        /// store page is shown.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mItem = sender as MenuItem;

                if (mItem.Tag == null)
                {
                    //do nothing
                }
                else
                {
                    string appId = mItem.Tag.ToString();
                    // The path is built by plain concatenation, so AppFilesPath must end with a
                    // directory separator.
                    if (File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml"))
                    {
                        foreach (AppListItemSmall2 ai in MainContent.list_appListItemSmall2)
                        {
                            if (ai.appId == appId)
                            {
                                // Calls the list item's own mouse-up handler with a null event
                                // argument, so the click follows the same launch path as clicking
                                // that item directly.
                                ai.image_MouseLeftButtonUp(ai.image, null);
                                break;
                            }
                        }
                    }
                    else
                    {
                        //switch to app store and navigate to this app 
                        ShowPage(Define.TabPage.GOAPPSTORE, 1, "", "");

                        // Only these version types look up the app in AppList's panel and open its
                        // info page. Other types are left on the store page as ShowPage put it.
                        if (Common.version_type == Common.VersionType.EvviViaOEM || Common.version_type == Common.VersionType.SolviTec)
                        {
                            // If no AppListItem with this id is in stackPanel2, nothing beyond the
                            // page switch happens.
                            foreach (var item in AppList.self.stackPanel2.Children)
                            {
                                AppListItem ai = item as AppListItem;
                                if (ai != null)
                                {
                                    if (ai.appId == appId)
                                    {
                                        ai.GoInfoPage();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region menu
        /// <summary>
        /// Central handler for the system menu. Each MenuItem carries a string Tag naming its
        /// action, and an unknown tag does nothing. An Image sender is also accepted, for the
        /// system message icon.
        /// </summary>
        private void menu_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                MenuItem mItem = sender as MenuItem;
                if (mItem != null)
                {
                    // A MenuItem with a null Tag throws here, and the exception is logged by the
                    // catch at the end.
                    string tag = mItem.Tag.ToString();
                    switch (tag)
                    {
                        case "kill_apps":
                            KillProcess("Apps", false, true);
                            break;
                        case "logout":
                            // Reuses the exit button's handler with null arguments, so that
                            // handler must not rely on sender or event args.
                            btn_exit_Click(null, null);
                            break;
                        case "exit":
                            bool show = true;
                            CloseSystem(show);
                            break;
                        case "connections":
                            // connWin is used without the create-again check applied to the
                            // windows below, so it must exist whenever this entry is clicked; a
                            // null field throws and is logged.
                            connWin.Show();
                            connWin.Activate();
                            break;
                        case "app_store":
                            // The app store window's content is assigned only once; later clicks
                            // keep whatever page it already shows.
                            if (appStoreWin.Context.Content == null)
                            {
                                if (Common.version_type == Common.VersionType.EvviViaOEM || Common.version_type == Common.VersionType.SolviTec)
                                {
                                    appStoreWin.Context.Content = page1;
                                }
                                else
                                {
                                    appStoreWin.Context.Content = page1_3;
                                }
                            }
                            appStoreWin.Show();
                            appStoreWin.Activate();
                            break;
                        case "help":
                            // A WPF window cannot be shown again after it has been closed, and a
                            // closed window is no longer loaded. A fresh instance is therefore
                            // created in that case, while an open or hidden window is reused and
                            // brought to the front.
                            if (helpWin == null || helpWin.IsLoaded == false)
                            {
                                helpWin = new APPManager.SystemManager.HelpWindow();
                            }
                            helpWin.Show();
                            helpWin.Activate();
                            break;
                        case "system_setting":
                            if(settingWin == null || settingWin.IsLoaded == false)
                            {
                                settingWin = new SystemManager.SettingWindow();
                            }
                            settingWin.Show();
                            settingWin.Activate();
                            break;
                        case "system_update":
                            // The counter is raised before the modal dialog opens and is not
                            // lowered in this handler.
                            self.UpdateConfirmDialogCount++;
                            DialogWindow dialog = new DialogWindow(1, true, "", "", true);
                            // The dialog is modal and owned by the main window; ShowDialog blocks
                            // this handler until the dialog closes.
                            dialog.Owner = Application.Current.MainWindow;
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dialog.ShowDialog();
                            break;
                        case "trace_account_group":
                            if (tradeAccountGroupWin == null || tradeAccountGroupWin.IsLoaded == false)
                            {
                                tradeAccountGroupWin = new APPManager.SystemManager.TradeAccountGroupWindow();
                            }
                            tradeAccountGroupWin.Show();
                            tradeAccountGroupWin.Activate();
                            break;
                        case "quote":
                            if(quoteWin == null || quoteWin.IsLoaded == false)
                            {
                                quoteWin = new APPManager.SystemManager.QuoteAccountWindow();
                            }
                            quoteWin.Show();
                            quoteWin.Activate();
                            break;
                        case "price_display":
                            if (priceWin == null || priceWin.IsLoaded == false)
                            {
                                priceWin = new APPManager.SystemManager.PriceDisplayWindow();
                            }
                            priceWin.Show();
                            priceWin.Activate();
                            break;
                        case "mc_alertTopic":
                            {
                                object result = null;
                                // The result filled in by TopicPublish is not used; this entry
                                // only publishes and writes a log line.
                                memberAPI.TopicPublish("ALERT_TOPIC", 0, "MCTraderTrade", ref result);
                                Func.SystemLogger(Define.LogStatus.Info, this, "TopicPublish ALERT_TOPIC 0");
                            }
                            break;
                        case "mc_changeHot":
                            {
                                // Owner is set inside a try because WPF throws when the owner
                                // window has not been shown yet.
                                DialogWindow dialog1 = new DialogWindow(49, true, "", "", true);
                                    
                                try
                                {
                                    dialog1.Owner = Application.Current.MainWindow;
                                    if (MainContent.MainWindowPostfix == "4") 
                                    {
                                        dialog1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    // When the owner cannot be set, the dialog stands alone. It is
                                    // therefore centred, put in the taskbar and given the main
                                    // window's title, built from the same resources that
                                    // DoSystemUpdate uses for the updater argument.
                                    dialog1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    dialog1.ShowInTaskbar = true;
                                    dialog1.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                                }
                                

                                dialog1.ShowDialog();

                                // Publishing happens only when the user confirms the dialog.
                                // Cancelling or closing it leaves DialogResult false, and nothing
                                // is sent.
                                if (dialog1.DialogResult != null && dialog1.DialogResult == true)
                                {
                                    object result = null;
                                    memberAPI.TopicPublish("MCCHANGEHOT", 1, "", ref result);
                                    Func.SystemLogger(Define.LogStatus.Info, this, "TopicPublish MCCHANGEHOT 1");
                                }
                            }
                            break;
                        case "risk_setting":
                            // Besides the create-or-reuse rule, an existing window is told to
                            // Reload so it shows current settings rather than those from its last
                            // opening. A newly created window is not reloaded.
                            if(riskWin == null || riskWin.IsLoaded == false)
                            {
                                riskWin = new APPManager.SystemManager.RiskSettingWindow();
                            }
                            else
                            {
                                riskWin.Reload();
                            }
                            riskWin.Show();
                            riskWin.Activate();
                            break;
                        case "mcgo_setting":
                            if (mcgoWin == null || mcgoWin.IsLoaded == false)
                            {
                                mcgoWin = new APPManager.SystemManager.MCgoSettingWindow();
                            }
                            else
                            {
                                mcgoWin.Reload();
                            }
                            mcgoWin.Show();
                            mcgoWin.Activate();
                            break;
                        case "layout_setting":
                            if (layoutSettingWin == null || layoutSettingWin.IsLoaded == false)
                            {
                                layoutSettingWin = new LayoutSettingWindow();
                            }
                            layoutSettingWin.Show();
                            layoutSettingWin.Activate();
                            break;
                        case "layout":
                            // The header text itself is the layout name passed to LoadLayout.
                            if (mItem.Header != null)
                            {
                                string layout = mItem.Header.ToString();
                                // Layout switching applies only to SolviTec. If
                                // AppList.KillRunningApps returns true, the switch is abandoned
                                // and the current layout is left untouched.
                                if (Common.version_type == Common.VersionType.SolviTec)
                                {
                                    if (AppList.KillRunningApps(null))
                                    {
                                        return;
                                    }

                                    // Both layout collections are emptied before loading, so the
                                    // new layout starts with no recorded apps.
                                    MainContent.hash_layout_appid.Clear();
                                    MainContent.layout_list_app.Clear();

                                    // LoadLayout goes through LayoutSetting.self when it exists,
                                    // and otherwise through WorkSpace.self.
                                    if (LayoutSetting.self == null)
                                    {
                                        WorkSpace.self.LoadLayout(layout);
                                    }
                                    else
                                    {
                                        LayoutSetting.self.LoadLayout(layout);
                                    }
                                }
                            }
                            break;
                        case "sliced_setting":
                            // The sliced and iceberg entries use the same window class, told apart
                            // by the constructor argument 1 or 2. Each keeps its own window field,
                            // so both can be open at once.
                            if (slicedWin1 == null || slicedWin1.IsLoaded == false)
                            {
                                slicedWin1 = new SlicedSettingWindow(1);
                            }
                            else
                            {
                                slicedWin1.Reload();
                            }
                            slicedWin1.Show();
                            slicedWin1.Activate();
                            break;
                        case "iceberg_setting":
                            if (slicedWin2 == null || slicedWin2.IsLoaded == false)
                            {
                                slicedWin2 = new SlicedSettingWindow(2);
                            }
                            else
                            {
                                slicedWin2.Reload();
                            }
                            slicedWin2.Show();
                            slicedWin2.Activate();
                            break;
                        case "invest_setting":
                            if (investWin == null || investWin.IsLoaded == false)
                            {
                                investWin = new InvestGroupSettingWindow();
                            }
                            else
                            {
                                investWin.Reload();
                            }
                            investWin.Show();
                            investWin.Activate();
                            break;
                    }
                }
                else
                {
                    // A sender that is not a MenuItem is handled only when it is an Image tagged
                    // "system_message". An Image with a null Tag throws, and the exception is
                    // logged.
                    Image imgSender = sender as Image;
                    if (imgSender != null && imgSender.Tag.ToString() == "system_message")
                    {
                        ShowSystemMessageLog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region UpdateControllerList
        /// <summary>
        /// Removes setting tabs from page8 whose controller id is no longer in list_controller, and
        /// hides btn11 when no tab remains.
        /// </summary>
        private void UpdateControllerList()
        {
            // The null check runs on the calling thread before anything is queued. The rest runs
            // later on the UI thread because it touches controls.
            if(page8 == null)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new ThreadStart(
                        () =>
                        {
                            try
                            {
                                // Tabs are collected first and removed afterwards, since removing
                                // them inside the foreach would invalidate the enumerator.
                                List<TabItem> toDel = new List<TabItem>();

                                foreach (TabItem tabItem in page8.tabControl.Items)
                                {
                                    if (tabItem.Tag != null)
                                    {
                                        Hashtable hash = tabItem.Tag as Hashtable;
                                        // Only tabs tagged with a Hashtable are candidates; tabs
                                        // with any other Tag or no Tag are kept.
                                        if (hash != null && !list_controller.Contains(hash["APPID"]))
                                        {
                                            toDel.Add(tabItem);
                                        }
                                    }
                                }

                                foreach (TabItem tabItem in toDel)
                                {
                                    page8.tabControl.Items.Remove(tabItem);
                                }

                                // Example: if the last controller is removed, the tab control
                                // becomes empty and btn11 is hidden. When page8 is the page on
                                // screen, the view also switches to the app store page, so an
                                // empty page is not left showing.
                                if (page8.tabControl.Items.Count == 0 && btn11.Visibility == Visibility.Visible)
                                {
                                    btn11.Visibility = Visibility.Hidden;
                                    if (Context.Content == page8)
                                    {
                                        ShowPage(Define.TabPage.GOAPPSTORE, 1, "", "");
                                    }
                                }
                            }
                            catch (System.Exception ie)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ie.Message + Environment.NewLine + ie.StackTrace);
                            }
                        }
                    )
                );
        }
        #endregion 
        #region event 
        /// <summary>
        /// A failed download only removes the gray overlay. The work is queued to the dispatcher so
        /// it runs on the UI thread, whichever thread raises the event.
        /// </summary>
        void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new ThreadStart(
                        () =>
                        {
                            try
                            {
                                GrayWindow(false);
                            }
                            catch (System.Exception ie)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ie.Message + Environment.NewLine + ie.StackTrace);
                            }
                        }
                    )
                );
        }
        /// <summary>
        /// No action is taken when a download completes; the follow-up happens in the installed
        /// handler below.
        /// </summary>
        void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// After an install, an app waiting in hash_waitToExec_app is announced with a LoadApp log
        /// action message, and the gray overlay is left as is. Otherwise, or when the sender is not
        /// a DownloadingApp, the overlay is removed. AddSystemSetting runs in every case.
        /// </summary>
        void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            DownloadingApp dd = sender as DownloadingApp;
            if (dd != null)
            {
                if (hash_waitToExec_app.ContainsKey(dd.appId))
                {
                    Func.SendMessage(this, Define.MessageType.LogAction, dd.appId, "LoadApp");
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        GrayWindow(false);
                                    }
                                    catch (System.Exception ie)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, ie.Message + Environment.NewLine + ie.StackTrace);
                                    }
                                }
                            )
                        );
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        GrayWindow(false);
                                    }
                                    catch (System.Exception ie)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, ie.Message + Environment.NewLine + ie.StackTrace);
                                    }
                                }
                            )
                        );
            }

            // Runs on every install, so the setting tabs are rebuilt each time. AddSystemSetting
            // removes a matching older tab before adding the new one, which keeps repeated calls
            // from piling up tabs.
            AddSystemSetting();
        }
        #endregion
        #region AddSystemSetting
        /// <summary>
        /// Builds one page8 tab per controller setting component. Each subfolder of controllerPath
        /// that has a folder for the current culture supplies an info.xml, whose comma lists NAME
        /// and COMPONENT are paired by position. Example: NAME "N1,N2" with COMPONENT "C1,C2"
        /// yields a tab N1 showing C1 and a tab N2 showing C2, both created from the folder's dll.
        /// </summary>
        private void AddSystemSetting()
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new ThreadStart(
                    () =>
                    {
                        try
                        {
                            // With an empty culture every folder is skipped, and no tab is added.
                            string appCulture = Func.GetAppGlobalPermanentData("AppCulture");

                            DirectoryInfo dir = new DirectoryInfo(controllerPath);
                            foreach (DirectoryInfo dirInfo in dir.GetDirectories())
                            {
                                // Each folder has its own try, so one broken controller is logged
                                // and the remaining folders are still processed.
                                try
                                {
                                    if (appCulture != "" && Directory.Exists(dirInfo.FullName + "\\" + appCulture))
                                    {
                                        I4Framework.Serializable.Property<string, string> info = AppInfo.GetAppInfoMap(dirInfo.FullName + "\\" + appCulture + "\\info.xml", this);
                                        if (info != null && info.ContainsKey("NAME") && info.ContainsKey("COMPONENT"))
                                        {
                                            string[] name_list = info["NAME"].Split(',');
                                            string[] component_list = info["COMPONENT"].Split(',');

                                            for (int i = 0; i < name_list.Length; i++)
                                            {
                                                string name = name_list[i];
                                                // component_list is indexed up to name_list's
                                                // length, so COMPONENT needs at least as many
                                                // entries as NAME. A shorter list throws, and the
                                                // rest of that folder is skipped.
                                                string component = component_list[i];

                                                string dllPath = "";
                                                // When the folder holds several .dll files, the one
                                                // enumerated last is used; with none, dllPath stays
                                                // empty.
                                                FileInfo[] fileInfos2 = dirInfo.GetFiles();
                                                foreach (FileInfo fileInfo2 in fileInfos2)
                                                {
                                                    if (fileInfo2.Extension.ToLower() == ".dll")
                                                    {
                                                        dllPath = fileInfo2.FullName;
                                                    }
                                                }

                                                TabItem setting1;
                                                int is_setting_1 = 0;
                                                {
                                                    // The hashtable carries the ids and paths that
                                                    // UpdateControllerList, tabItem_Loaded and the
                                                    // old-tab check read back from the tab's Tag.
                                                    Hashtable hash = new Hashtable();
                                                    hash["APPID"] = dirInfo.Name;
                                                    hash["NAME"] = name;
                                                    hash["COMPONENT"] = component;
                                                    hash["DLL"] = dllPath;
                                                    hash["RESOURCE"] = dirInfo.FullName + "\\" + appCulture;
                                                    hash["PATH"] = dirInfo.FullName;

                                                    if (is_setting_1 == 0)
                                                    {
                                                        setting1 = new TabItem();
                                                        setting1.Header = name;
                                                        setting1.Tag = hash;
                                                        // tabItem_Loaded re-checks the update marker every
                                                        // time the tab is loaded.
                                                        setting1.Loaded += tabItem_Loaded;

                                                        string res = hash["RESOURCE"].ToString();
                                                        // The string and style dictionaries are loaded
                                                        // before the control is created, so its resource
                                                        // lookups can find them.
                                                        Func.LoadResourceDictionary(res + "\\Setting.Strings.xaml");
                                                        Func.LoadResourceDictionary(res + "\\Setting.Styles.xaml");
                                                        // The component is instantiated by type name from
                                                        // the dll. A null or non-UserControl result leaves
                                                        // the tab empty, but the tab is still added.
                                                        var obj = Func.LoadAssemblyClass(dllPath, component);
                                                        if (obj != null)
                                                        {
                                                            UserControl usr = obj as UserControl;
                                                            if (usr != null)
                                                            {
                                                                Hashtable hash1 = new Hashtable();
                                                                hash1["PATH"] = hash["RESOURCE"].ToString();
                                                                // The control gets its own small hashtable with the
                                                                // resource folder in PATH, separate from the tab's
                                                                // Tag.
                                                                usr.Tag = hash1;

                                                                setting1.Content = usr;

                                                                DirectoryInfo dir2 = new DirectoryInfo(controllerPath);
                                                                foreach (FileInfo fileInfo in dir2.GetFiles())
                                                                {
                                                                    // Example: for APPID "abc", a file "abc_2.zip" in
                                                                    // controllerPath marks the tab as needing an update.
                                                                    // Matching is a plain prefix test on the file name.
                                                                    // The suffix text comes from resource APPM.k1302,
                                                                    // with "Need update" as the fallback.
                                                                    if (fileInfo.Extension.ToLower() == ".zip" && fileInfo.Name.StartsWith(hash["APPID"].ToString()))
                                                                    {
                                                                        setting1.Header = hash["NAME"] + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // A tab from an earlier call for the same controller entry is replaced.
                                                        foreach (TabItem oldTab in page8.tabControl.Items.OfType<TabItem>().ToArray())
                                                        {
                                                            Hashtable oldHash = oldTab.Tag as Hashtable;
                                                            // A tab counts as the same entry only when its
                                                            // APPID, NAME and COMPONENT all equal the new
                                                            // entry's values.
                                                            if (oldHash != null && dirInfo.Name.Equals(oldHash["APPID"]) && name.Equals(oldHash["NAME"]) && component.Equals(oldHash["COMPONENT"]))
                                                            {
                                                                page8.tabControl.Items.Remove(oldTab);
                                                            }
                                                        }
                                                        page8.tabControl.Items.Add(setting1);

                                                        // btn11 is shown whenever at least one tab is added;
                                                        // UpdateControllerList hides it again once the tab
                                                        // control is empty.
                                                        btn11.Visibility = Visibility.Visible;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (System.Exception ie)
                                {
                                    Func.SystemLogger(Define.LogStatus.Error, this, "[AddSystemSetting] 1 " + ie.Message + Environment.NewLine + ie.StackTrace);
                                }
                            }
                        }
                        catch (System.Exception e1)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "[AddSystemSetting] 2 " + e1.Message + Environment.NewLine + e1.StackTrace);
                        }
                    }
                )
            );
        }
        /// <summary>
        /// Re-applies the update marker when a setting tab loads, so a zip that arrived after the
        /// tab was built still shows in the header. The header is never reset here when the zip is
        /// gone.
        /// </summary>
        private void tabItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TabItem item = sender as TabItem;
                if (item != null && item.Tag != null)
                {
                    Hashtable hash = item.Tag as Hashtable;
                    if (hash != null)
                    {
                        DirectoryInfo dir2 = new DirectoryInfo(controllerPath);
                        foreach (FileInfo fileInfo in dir2.GetFiles())
                        {
                            if (fileInfo.Extension.ToLower() == ".zip" && fileInfo.Name.StartsWith(hash["APPID"].ToString()))
                            {
                                item.Header = hash["NAME"] + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ie)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ie.Message + Environment.NewLine + ie.StackTrace);
            }
        }
        #endregion
        #region DoSystemUpdate
        /// <summary>
        /// Marks an update as pending in update.xml. Then, if CheckAliveOrderFromTCore allows it,
        /// it stops the Apps and TCore processes, launches the updater and kills the current
        /// process. The method is static, so it reads only static state such as m_notifyIcon and
        /// extern_args.
        /// </summary>
        public static void DoSystemUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[DoSystemUpdate] start");

                // A DebugMode.txt file in the application root skips the whole update after the
                // start log line.
                if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                {
                    return;
                }

                string old_uu = Prop.AppRootPath + "update.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(old_uu);

                // Each property node is read by position: its first attribute is the key and its
                // second the value. A node with its attributes in another order is misread, and a
                // node with fewer than two attributes throws.
                XmlNodeList nlist = xmlDoc.SelectNodes("//property");
                bool have_APPManagerName = false;
                foreach (var item in nlist)//遍历每个节点，这里不是子节点
                {
                    XmlNode node = (XmlNode)item;
                    XmlAttributeCollection attrCol = node.Attributes;
                    if (attrCol[0].Value == "NeedUpdate")
                    {
                        // NeedUpdate is set to "1" on every update request.
                        attrCol[1].Value = "1";
                    }
                    else if (attrCol[0].Value == "TCoreCurrVer")
                    {
                        var TCoreCurrVer = attrCol[1].Value;
                    }
                    else if (attrCol[0].Value == "TCoreNewVer")
                    {
                        var TCoreNewVer = attrCol[1].Value;
                    }
                    else if (attrCol[0].Value == "AppManagerName")
                    {
                        //防止App manage不能判斷新舊的update manager
                        have_APPManagerName = true;
                        attrCol[1].Value = Func.GetResource("App.Name", "APP Manager").ToString();
                    }
                }
                // An update.xml without an AppManagerName entry gets one appended under the root
                // node. Its key and value attributes are added in the same order the loop above
                // reads them.
                if (have_APPManagerName == false)
                {
                    XmlAttribute newxa21 = xmlDoc.CreateAttribute("key");
                    newxa21.Value = "AppManagerName";

                    XmlAttribute newxa22 = xmlDoc.CreateAttribute("value");
                    newxa22.Value = Func.GetResource("App.Name", "APP Manager").ToString();

                    //创建节点
                    XmlNode RootNode = xmlDoc.SelectSingleNode("//root");
                    var xx0 = xmlDoc.CreateNode(XmlNodeType.Element, "property", null);//创建节点
                    xx0.Attributes.Append(newxa21);
                    xx0.Attributes.Append(newxa22);
                    RootNode.AppendChild(xx0);
                }

                // The file is saved before the alive check, so update.xml is changed even when the
                // restart below does not happen.
                xmlDoc.Save(old_uu);

                // When CheckAliveOrderFromTCore returns false, nothing further happens and the
                // application keeps running.
                if (CheckAliveOrderFromTCore())
                {
                    // The waiting dialog is shown without blocking, so this method keeps running
                    // while the dialog is visible.
                    DialogWindow waiting3 = new DialogWindow(32, false, "", "", true);
                    try
                    {
                        // Setting Owner throws when the main window has not been shown; the
                        // fallback just centres the dialog on the screen.
                        waiting3.Owner = Application.Current.MainWindow;
                        if (MainContent.MainWindowPostfix == "4") 
                        {
                            waiting3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        waiting3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    waiting3.Show();
                    waiting3.Activate();

                    bool show = true;
                    // With &&, TCore is killed only after KillProcess for Apps returns true. If
                    // either call returns false, the updater is not started and the waiting dialog
                    // is closed.
                    if (KillProcess("Apps", false, true) && KillProcess("TCore", show))
                    {
                        try
                        {
                            string update_exe = Prop.FinalExeName;
                            // Prop.FinalExeName is used only if it is set and the file exists in
                            // the root folder; otherwise UpdateI4Framework.exe is tried.
                            if(update_exe == "" || !File.Exists(Prop.AppRootPath + update_exe))
                            {
                                update_exe = "UpdateI4Framework.exe";
                            }

                            if (File.Exists(Prop.AppRootPath + update_exe))
                            {
                                if (m_notifyIcon != null)
                                {
                                    // The tray icon is disposed now because the process is killed
                                    // below and gets no chance to remove the icon later.
                                    m_notifyIcon.Dispose();//release system tray icon
                                }
                                Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[DoSystemUpdate] start UpdateI4Framework");

                                ProcessStartInfo info = new ProcessStartInfo();
                                info.FileName = Prop.AppRootPath + update_exe;
                                info.WorkingDirectory = Prop.AppRootPath;
                                info.Arguments = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();     //最后一个参数必须为主模块窗体标题，该标题改 必须要改 RestartCore2 参数
                                // Spaces become "[]" so the title passes as a single argument. For
                                // example, "App Manager" plus the postfix " X" becomes
                                // "App[]Manager[]X".
                                info.Arguments = info.Arguments.Replace(" ", "[]");
                                if(extern_args != "")
                                {
                                    // extern_args is appended after one space, as further
                                    // arguments following the title.
                                    info.Arguments = info.Arguments + " " + extern_args;
                                }
                                info.WindowStyle = ProcessWindowStyle.Hidden;
                                info.UseShellExecute = false;
                                info.CreateNoWindow = true;
                                Process.Start(info);
                                Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[DoSystemUpdate] args = " + info.Arguments);
                                // Killing the current process ends it at once, so on this path the
                                // waiting dialog is never closed and no later code runs.
                                Process.GetCurrentProcess().Kill();
                            }
                            else
                            {
                                // Reached when neither the configured updater nor the default one
                                // exists.
                                System.Windows.MessageBox.Show(Func.GetResource("APPM.k959", "Update Manager not exist").ToString());
                            }
                        }
                        catch (System.Exception e1)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, null, e1.Message + Environment.NewLine + e1.StackTrace);
                        }
                    }
                    // Reached after a failed kill, a missing updater or a logged exception. The
                    // dialog is closed, and the application keeps running.
                    waiting3.Close();
                }
            }
            catch (System.Exception ie)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ie.Message + Environment.NewLine + ie.StackTrace);
            }
        }
        #endregion
        
        /// <summary>
        /// Cancels the close and hides the main window instead, so the window object and the
        /// application stay alive. Being static, this handler can be attached without an instance.
        /// </summary>
        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.Info, null, "[MainWindow_Closing]");

            Application.Current.MainWindow.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Applies the stored CloseOption: "1" hides the main window, and "2" calls CloseSystem.
        /// When no option is stored, a CloseOptionWindow asks the user, and the choice can be saved
        /// with its "do not show again" box.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string option =  Func.GetAppCommonProperty("CloseOption", "").ToString();

                if(option == "")
                {
                    // The main window is grayed while the modal dialog is open and ungrayed as
                    // soon as the dialog returns.
                    GrayWindow(true);
                    CloseOptionWindow cw = new CloseOptionWindow();
                    cw.Owner = Application.Current.MainWindow;
                    if (MainContent.MainWindowPostfix == "4") 
                    {
                        cw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    cw.ShowDialog();
                    GrayWindow(false);

                    if(cw.DialogResult != null && cw.DialogResult == true)
                    {
                        // If neither radio button is checked, option stays empty and neither
                        // branch below runs.
                        if(cw.radioBtn_hide.IsChecked == true)
                        {
                            option = "1";
                        }
                        else if(cw.radioBtn_close.IsChecked == true)
                        {
                            option = "2";
                        }

                        if(cw.checkBox_doNotShowAgain.IsChecked == true)
                        {
                            // Only a saved choice raises the AppManager_ChangeCloseOption log
                            // action; a choice that is not saved applies just to this click.
                            Func.SetAppCommonProperty("CloseOption", option);
                            Func.SendMessage(this, Define.MessageType.LogAction, null, "AppManager_ChangeCloseOption");
                        }
                    }
                    else if (cw.DialogResult != null)
                    {
                        // A cancelled dialog ends the handler without hiding or closing anything.
                        return;
                    }
                }

                if(option == "1")
                {
                    Application.Current.MainWindow.Hide();
                }
                else if(option == "2")
                {
                    bool show = true;
                    CloseSystem(show);
                }
			}
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Runs after the catch too, so the window is ungrayed even when an exception is thrown
            // after it was grayed. On the early return above, the call after ShowDialog has
            // already ungrayed it.
            GrayWindow(false);
        }
    }
}
