/*
 * Handles the tray, window and page switching for the main control, and most methods catch their
 * own exceptions and log them through Func.SystemLogger rather than rethrowing.
 * ShowSettlementWindow keeps one settlement window per broker account in dict_settlementWin and
 * publishes a CTP_SETTLEMENT request through memberAPI each time it runs. UnzipControllerFiles
 * replaces the controller folders under controllerPath with the contents of matching zip files and
 * writes the version from each file name into that folder's SettingInfo.xml. The visibility and
 * session-ending handlers hide the main window while login_id is empty, show a one-time tray
 * balloon, and disconnect the quote and trade APIs when Windows logs off or shuts down. ShowPage
 * and ShowAppInfoPage pick one of three layouts from the NewAppManager and MainWindowPostfix
 * strings, so callers must pass page numbers that the active layout handles.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using System.Windows.Media.Effects;
using System.Xml;
using System.Windows.Resources;
using System.Threading;
using Prop = I4Framework.Prop;
using Serializable = I4Framework.Serializable;
using System.Linq;
using System.Diagnostics;
using TCMemberLoginAPILib;
using Microsoft.Win32;
using TCTradeAccountAPILib;
using TCQuoteAccountAPILib;
using TCQuoteAdvAPILib;
using TCTradeAdvAPILib;
using APPManager.SystemManager;
using System.Windows.Forms;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Reuses the window stored for this exact broker_account string, or creates one and stores
        /// it, then shows it, starts its timer and publishes one request. For account "A1" the
        /// window message is "A1@:" and the published string is "A1,Request" with lParam 0. An
        /// exception at any step is logged and skips every step after it, including the publish.
        /// </summary>
        public void ShowSettlementWindow(string broker_account)
        {
            try
            {
                ShowSettlementWindow win = null;
                // The key is the raw account string, so two accounts that differ only in case or
                // spacing get separate windows.
                if (dict_settlementWin.ContainsKey(broker_account))
                {
                    win = dict_settlementWin[broker_account];
                    win.ShowMessage(broker_account + "@:",0);
                    // A reused window has its message reset and its selected date and data date
                    // cleared, so it starts without the previous date selection.
                    win.select_date = "";
                    win.settlementData.DateString = "";
                }
                else
                {                    
                    // The window is built with the same message text and value that the reuse
                    // branch passes to ShowMessage, so both paths start from the same state.
                    win = new ShowSettlementWindow(broker_account + "@:",0);
                    dict_settlementWin[broker_account] = win;
                    // The icon is copied from the main window later, on this control's dispatcher,
                    // so it may not be set yet when Show runs below. A failure here is only logged
                    // and the window stays without that icon.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                    {
                        try
                        {
                            win.Icon = System.Windows.Application.Current.MainWindow.Icon;
                            
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
                
               
                // CheckAccess is true when the calling thread owns the window's dispatcher.
                // Otherwise Show and Activate are queued on the window's thread and may run after
                // StartTimer and the publish below.
                if (win.Dispatcher.CheckAccess())
                {
                    
                    win.Show();
                    win.Activate();
                }
                else
                {
                    win.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                    {
                        try
                        {
                            win.Show();
                            win.Activate();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
                // The timer start and the publish run for both new and reused windows, so every
                // call sends exactly one request.
                win.StartTimer();
                string strParam = broker_account + ",Request";
                Func.SystemLogger(Define.LogStatus.INFO, this, "send topic CTP_SETTLEMENT lParam=0 strParam=" + strParam);
                // The API takes this argument by reference, and an empty string is passed.
                object reserved = "";
                memberAPI.TopicPublish("CTP_SETTLEMENT", 0, strParam, ref reserved);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Scans only the top level of controllerPath for zip files named
        /// "&lt;id&gt;_&lt;version&gt;.zip". When a folder for that id already exists, the folder
        /// is deleted, the archive is extracted into it, the zip is removed and VERSION is written
        /// into SettingInfo.xml. Zips whose id has no folder are left in place. controllerPath is
        /// joined to the id with no separator, so it must already end with one.
        /// </summary>
        private void UnzipControllerFiles()
        {
            try
            {
                if (!Directory.Exists(controllerPath)) return;
                DirectoryInfo controllerFolder = new DirectoryInfo(controllerPath);
                foreach (FileInfo file in controllerFolder.GetFiles())
                {
                    // Only the extension test ignores case.
                    if (file.Extension.ToLower() == ".zip")
                    {
                        // Everything before the first ".zip" is the name, split on "_" into id and
                        // version; a name with no "_" (e.g. "abc.zip") makes nameParts[1] throw, and
                        // the catch below then stops the whole loop, so later zip files in the
                        // folder stay unpacked.
                        string name = file.Name.Substring(0, file.Name.IndexOf(".zip"));
                        string[] nameParts = name.Split(new string[] { "_" }, StringSplitOptions.None);
                        string id = nameParts[0];
                        // Parts after the second are dropped, so "ctrl_2_beta.zip" gives id "ctrl"
                        // and version "2".
                        string version = nameParts[1];
                        if (Directory.Exists(controllerPath + id))
                        {
                            // The old folder is removed before extracting, so files that are not
                            // in the new archive do not remain.
                            DeleteDirectory(controllerPath + id, this);
                            // The encoding name comes from the AppBinaryEncoding property and
                            // defaults to "UTF8". Encoding.GetEncoding throws for an unknown name,
                            // and the outer catch then ends the whole loop.
                            Encoding file_encoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF8").ToString());
                            MainContent.UnZip(file.FullName, controllerPath + id, file_encoding);
                            // The zip is deleted only after UnZip returns. If extraction throws,
                            // the zip stays but the old folder has already been deleted.
                            File.Delete(file.FullName);
                            string info_path = controllerPath + id + "\\SettingInfo.xml";
                            if (File.Exists(info_path))
                            {
                                Serializable.Property<string, string> property = new Serializable.Property<string, string>();
                                XmlTextReader reader = new XmlTextReader(info_path);
                                // Clearing XmlResolver stops the reader from resolving external
                                // resources referenced by the file.
                                reader.XmlResolver = null;
                                property.ReadXml(reader);
                                reader.Close();
                                // Only VERSION is replaced with the version from the file name.
                                // Every other key read from the file is written back, as indented
                                // UTF-8.
                                property["VERSION"] = version;
                                XmlTextWriter writer = new XmlTextWriter(info_path, System.Text.Encoding.UTF8);
                                writer.Formatting = Formatting.Indented;
                                property.WriteXml(writer);
                                writer.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        #region MenuItemEvents
        /// <summary>
        /// The first time the main window is not visible, the tray balloon is shown once and the
        /// flag is cleared so it is not shown again. Whenever the main window is visible with an
        /// empty login_id, hiding is queued at ContextIdle, so it runs after pending
        /// higher-priority dispatcher work rather than inside this event.
        /// </summary>
        private void MainContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (isFirstTimeHideWindow && System.Windows.Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                isFirstTimeHideWindow = false;
                ShowNotifyIconBalloon();
            }
          
            if (System.Windows.Application.Current.MainWindow.Visibility == Visibility.Visible && login_id == "")
            {
                
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                {
                    try
                    {
                        Prop.MainWindow.Hide();
                        
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);

                    }
                });
            }
        }

        /// <summary>
        /// Static, so it can be called without an instance, and it does nothing until m_notifyIcon
        /// exists. The balloon text is the APPM.k927 resource, a line break, the app name and the
        /// culture-specific postfix. The title is a single space, and the timeout argument is 5000
        /// ms.
        /// </summary>
        public static void ShowNotifyIconBalloon()
        {
            try
            {
                if (m_notifyIcon == null) return;
               
                m_notifyIcon.BalloonTipText = Func.GetResource("APPM.k927", "") + Environment.NewLine  +
                    Func.GetResource("App.Name", "APP Manager")+Func.GetAppGlobalPermanentData("Postfix."+Prop.AppCulture,"",false);
                m_notifyIcon.BalloonTipTitle = " ";
                m_notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
                m_notifyIcon.Visible = true;
                m_notifyIcon.ShowBalloonTip(5000);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Running apps are killed and saved first, whatever the reason. Both SessionEndReasons
        /// values then do the same work apart from the log text. Only memberAPI is checked for null
        /// before the four account APIs are disconnected and CoreQuit is called.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] start");
            KillAndSaveAllRunningApps();
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionEndReasons.Logoff:
                    if (memberAPI != null)
                    {
                        QuoteAccountAPI.Disconnect();
                        TradeAccountAPI.Disconnect();
                        QuoteAdvAPI.Disconnect();
                        TradeAdvAPI.Disconnect();
                        memberAPI.CoreQuit();
                    }                        
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] OS Logoff");                    
                    break; // 當使用者開始登出 Windows
                case Microsoft.Win32.SessionEndReasons.SystemShutdown:
                    if (memberAPI != null)
                    {
                        QuoteAccountAPI.Disconnect();
                        TradeAccountAPI.Disconnect();
                        QuoteAdvAPI.Disconnect();
                        TradeAdvAPI.Disconnect();
                        memberAPI.CoreQuit();
                    }
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] OS Shutdown");
                    break; // 當使用者開始關閉 Windows
            }
            Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] end");
        }


        #endregion
        #region NotifyIconMenuItemEvent
        /// <summary>
        /// Builds a new ContextMenuStrip and attaches it to the tray icon. Each item carries a Tag
        /// that mi_Click reads: "4" accounts, "3" quotes, "2" apps, "1" settings, "0" website, "5"
        /// top app, then unlock, log, loginout and close. The apps items appear only when ShowApps
        /// is "1". Image.FromFile throws if an icon file is missing, and nothing here catches it.
        /// </summary>
        private void CreateSystemTrayMenu2()
        {
            //Tray Menu

            
            ContextMenuStrip contextMenu = new ContextMenuStrip();


            if (m_notifyIcon != null)
                m_notifyIcon.ContextMenuStrip = contextMenu;

            // contextMenu was just constructed, so this check always passes.
            if (contextMenu != null)
            {
                ToolStripMenuItem mi1;

                mi1 = new ToolStripMenuItem();
                mi1.Text = Func.GetResource("APPM.k806", "Account management").ToString();
                mi1.Tag = "4";
                mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_account.png");
                mi1.Click += new EventHandler(mi_Click);
                contextMenu.Items.Add(mi1);

                mi1 = new ToolStripMenuItem();
                mi1.Text = Func.GetResource("APPM.k805", "Quote service").ToString();
                mi1.Tag = "3";
                mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_quote.png");
                mi1.Click += new EventHandler(mi_Click);
                contextMenu.Items.Add(mi1);

                // With ShowApps "1" the Apps item sits between Quote service and Settings. The
                // separator and Show top app block below depends on the same setting.
                if (ShowApps == "1")
                {
                    mi1 = new ToolStripMenuItem();
                    mi1.Text = Func.GetResource("APPM.k804", "Apps management").ToString();
                    mi1.Tag = "2";
                    mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_apps.png");
                    mi1.Click += new EventHandler(mi_Click);
                    contextMenu.Items.Add(mi1);
                }

                mi1 = new ToolStripMenuItem();
                mi1.Text = Func.GetResource("APPM.k803", "Settings").ToString();
                mi1.Tag = "1";
                mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_setting.png");
                mi1.Click += new EventHandler(mi_Click);
                contextMenu.Items.Add(mi1);

                mi1 = new ToolStripMenuItem();
                mi1.Text = Func.GetResource("APPM.k802", "Website").ToString();
                mi1.Tag = "0";
                mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_web.png");
                mi1.Click += new EventHandler(mi_Click);
                contextMenu.Items.Add(mi1);

               

                if (ShowApps == "1")
                {
                    ToolStripSeparator mi3;
                    mi3 = new ToolStripSeparator();
                    mi3.Tag = "";
                    contextMenu.Items.Add(mi3);

                    mi1 = new ToolStripMenuItem();
                    mi1.Text = Func.GetResource("APPM.k810", "Show top app").ToString();
                    mi1.Tag = "5";
                    mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_apps.png");
                    mi1.Click += new EventHandler(mi_Click);
                    contextMenu.Items.Add(mi1);
                }

                // The unlock item is added hidden. It becomes visible only in the lock-mode pass
                // at the end of this method.
                mi1 = new ToolStripMenuItem();
                mi1.Text = Func.GetResource("APPM.k808", "Unlock").ToString();
                mi1.Tag = "unlock";
                mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_unlock.png");
                mi1.Click += new EventHandler(mi_Click);
                contextMenu.Items.Add(mi1);
                mi1.Visible = false;

                mi1 = new ToolStripMenuItem();
                mi1.Text = Func.GetResource("APPM.k811", "Message Log").ToString();
                mi1.Tag = "log";
                mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_log.png");
                mi1.Click += new EventHandler(mi_Click);
                contextMenu.Items.Add(mi1);


                ToolStripSeparator mi2;
                mi2 = new ToolStripSeparator();
                mi2.Tag = "";
                contextMenu.Items.Add(mi2);

                // loginMenuItem is a shared field, not a new item. An empty login_id shows "Log
                // in". Otherwise it shows "Log out" with login_id when Common.loginType is 0, or
                // with Common.id for any other login type.
                if (login_id == "")
                {
                    loginMenuItem.Text = Func.GetResource("APPM.k807", "Log in").ToString();
                }
                else
                {
                    if (Common.loginType == 0)
                        loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString() + " (" + login_id + ")";
                    else
                        loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString() + " (" + Common.id + ")";
                }
                loginMenuItem.Tag = "loginout";
                loginMenuItem.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_account.png");
                loginMenuItem.Click += new EventHandler(mi_Click);
                // The login item is configured every time but added to the menu only when the
                // ShowLogout setting is "1". The default is "0".
                if (Func.GetAppGlobalPermanentData("ShowLogout","0",false) == "1")
                {
                    contextMenu.Items.Add(loginMenuItem);
                }
                mi1 = new ToolStripMenuItem();
                mi1.Text = Func.GetResource("APPM.k809", "Close system").ToString();
                mi1.Tag = "close";
                mi1.Image = System.Drawing.Image.FromFile(I4Framework.Prop.AppDictionariesAPath + @"Images\systemtray_exit.png");
                mi1.Click += new EventHandler(mi_Click);
                contextMenu.Items.Add(mi1);
            }

            // Items tagged "1" to "5" are disabled right after being built, which leaves website,
            // unlock, log, login and close enabled. Separators fail the cast and are skipped.
            foreach (object obj in m_notifyIcon.ContextMenuStrip.Items)
            {
                ToolStripMenuItem menuItem = obj as ToolStripMenuItem;
                if (menuItem != null)
                {
                    if (menuItem.Tag != null)
                    {
                        if (menuItem.Tag.ToString() == "1" || menuItem.Tag.ToString() == "2" || menuItem.Tag.ToString() == "3" ||
                            menuItem.Tag.ToString() == "4" || menuItem.Tag.ToString() == "5")
                        {
                            menuItem.Enabled = false;
                        }
                    }
                }
            }
            // When the main window's LockWindowBorder is visible, only the unlock and close items
            // stay visible and every other menu item is hidden. Separators are not menu items, so
            // they keep their visibility.
            Border border = Prop.MainWindow.FindName("LockWindowBorder") as Border;
            if (border != null)
            {
                if (border.Visibility == Visibility.Visible)
                {
                    if (m_notifyIcon.ContextMenuStrip != null)
                    {
                        foreach (object obj in m_notifyIcon.ContextMenuStrip.Items)
                        {
                            ToolStripMenuItem menuItem = obj as ToolStripMenuItem;
                            if (menuItem != null && menuItem.Tag != null)
                            {
                                if (menuItem.Tag.ToString() == "unlock" || menuItem.Tag.ToString() == "close")
                                {
                                    menuItem.Visible = true;
                                }
                                else
                                {
                                    menuItem.Visible = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs the source of the request before calling CloseSystem with the flags false, true,
        /// true.
        /// </summary>
        private void btn10_Click(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "CloseSystem from btn10_Click");
            CloseSystem(false, true, true);
        }

        /// <summary>
        /// The click has no other effect.
        /// </summary>
        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            // 暫時關閉此按鈕功能，因為正啟用網址畫面
            btn4.IsEnabled = false;
        }

        /// <summary>
        /// The counter is raised before the modal DialogWindow opens and is not lowered here. The
        /// dialog is owned by the main window and is centered on screen only when MainWindowPostfix
        /// is "4". ShowDialog blocks until the dialog closes.
        /// </summary>
        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            self.UpdateConfirmDialogCount++;
            DialogWindow win = new DialogWindow(1, true, "","", true);
            win.Owner = System.Windows.Application.Current.MainWindow;
            if (MainWindowPostfix == "4")
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ShowDialog();
        }
        


        #endregion

        /// <summary>
        /// The button's Tag is parsed as the page number, and the sub-page is always 1. A
        /// non-numeric or missing Tag does nothing. A sender that is not a Button makes btn null,
        /// and the resulting exception is logged.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
                if (btn.Tag != null)
                {
                    int p1 = -1;
                    if (int.TryParse(btn.Tag.ToString(), out p1))
                    {
                        ShowPage(p1, 1);
                    }
                }
               
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Picks a layout from NewAppManager: "1" uses page1_2, page2_2 and page3_2 with MenuBar
        /// styles. "2", or MainWindowPostfix "4", uses MenuBar2 toggle buttons, and postfix "4"
        /// opens separate windows. Any other value uses the plain page set. A p1 that the chosen
        /// layout does not handle leaves the content unchanged. brokerName and account are used
        /// only for page 3 to open a specific trade account.
        /// </summary>
        public void ShowPage(int p1 = 1, int p2 = 1, string brokerName = "",string account = "")
        {
            try
            {
                if (NewAppManager == "1")
                {


                    // All three buttons are reset to their normal style first, so the switch below
                    // sets exactly one selected style. For a p1 other than 1 to 3, none is
                    // selected.
                    MenuBar.btn1.Style =  Func.GetResource("APPM.MenuItem1", null) as Style;
                    MenuBar.btn2.Style =  Func.GetResource("APPM.MenuItem2", null) as Style;
                    MenuBar.btn3.Style =  Func.GetResource("APPM.MenuItem3", null) as Style;

                    switch (p1)
                    {
                        case 1:
                            Context.Content = page1_2;
                            MenuBar.btn1.Style =  Func.GetResource("APPM.MenuItem1_Selected", null) as Style;
                            break;
                        case 2:
                            Context.Content = page2_2;
                            MenuBar.btn2.Style =  Func.GetResource("APPM.MenuItem2_Selected", null) as Style;
                            break;
                        case 3:
                            // The sub-page is chosen before page3_2 becomes the content.
                            page3_2.ShowPage(p2);
                            Context.Content = page3_2;
                            // The account search is queued at ContextIdle, so it runs after the
                            // content switch has been processed. The broker name matches by
                            // substring and the account must match exactly. Each panel stops at
                            // its first match, but both panels are searched, so a match in each
                            // panel opens account info twice. Empty brokerName or account skips
                            // the search.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                            {
                                try
                                {
                                    if(brokerName!="" && account!="")
                                    {
                                        foreach(var item in SystemManager.TradeAccount.self.stackPanel1.Children)
                                        {
                                            AccountListItem tab = item as AccountListItem;
                                            if(tab!=null)
                                            {
                                                if(tab.brokerName.Contains(brokerName) &&tab.account == account)
                                                {
                                                    tab.JumpIntoAccountInfoPage();
                                                    break;
                                                }
                                            }
                                        }
                                        foreach (var item in SystemManager.TradeAccount.self.stackPanel2.Children)
                                        {
                                            AccountListItem tab = item as AccountListItem;
                                            if (tab != null)
                                            {
                                                if (tab.brokerName.Contains(brokerName) && tab.account == account)
                                                {
                                                    tab.JumpIntoAccountInfoPage();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                   
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            });

                            MenuBar.btn3.Style =  Func.GetResource("APPM.MenuItem3_Selected", null) as Style;
                            break;
                        
                    }
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // If MenuBar2.self is null, no page changes and only the back button is
                    // disabled. In each pair, btnN_2 visible with btnN collapsed is the unselected
                    // state, and the chosen case below flips its own pair. With postfix "4" the
                    // third pair is left as it was.
                    if (MenuBar2.self != null)
                    {

                        MenuBar2.self.btn1_2.Visibility = System.Windows.Visibility.Visible;
                        MenuBar2.self.btn2_2.Visibility = System.Windows.Visibility.Visible;
                        if (MainWindowPostfix != "4")
                            MenuBar2.self.btn3_2.Visibility = System.Windows.Visibility.Visible;

                        MenuBar2.self.btn1.Visibility = System.Windows.Visibility.Collapsed;
                        MenuBar2.self.btn2.Visibility = System.Windows.Visibility.Collapsed;
                        if (MainWindowPostfix != "4")
                            MenuBar2.self.btn3.Visibility = System.Windows.Visibility.Collapsed;
                        switch (p1)
                        {
                            case 1:
                                if (MainWindowPostfix == "4")
                                {
                                    // With postfix "4", page 1 goes to the separate app store
                                    // window. The EvviViaOEM and SolviTec version types get page1
                                    // and all others get page1_3.
                                    if (Common.version_type == Common.VersionType.EvviViaOEM || Common.version_type == Common.VersionType.SolviTec)
                                    {
                                        MainContent.appStoreWin.Context.Content = page1;
                                    }
                                    else
                                    {
                                        MainContent.appStoreWin.Context.Content = page1_3;
                                    }
                                    // Setting Topmost to true and back to false brings the window
                                    // to the front without keeping it above other windows.
                                    MainContent.appStoreWin.Topmost = true;
                                    MainContent.appStoreWin.Show();
                                    MainContent.appStoreWin.Activate();
                                    MainContent.appStoreWin.Topmost = false;
                                }
                                else
                                {
                                    Context.Content = page1_3;
                                }
                                
                                MenuBar2.self.btn1.Visibility = System.Windows.Visibility.Visible;
                                MenuBar2.self.btn1_2.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            case 2:
                                if (MainWindowPostfix == "4")
                                {
                                    MainContent.appStoreWin.Context.Content = page2_2;
                                    MainContent.appStoreWin.Topmost = true;
                                    MainContent.appStoreWin.Show();
                                    MainContent.appStoreWin.Activate();
                                    MainContent.appStoreWin.Topmost = false;
                                }                                    
                                else
                                    Context.Content = page2_2;
                                MenuBar2.self.btn2.Visibility = System.Windows.Visibility.Visible;
                                MenuBar2.self.btn2_2.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            case 3:
                                // With postfix "4", p2 selects a separate window: 1 opens the
                                // connection window, 2 opens the quote account window, and any
                                // other value opens the settings window. Each window is created
                                // again when its field is null or the window is not loaded.
                                if(MainWindowPostfix == "4")
                                {
                                    if (p2 == 1)
                                    {
                                        if (connWin == null || !connWin.IsLoaded)
                                            connWin = new ConnectionWindow();
                                        connWin.Topmost = true;
                                        connWin.Show();
                                        connWin.Activate();
                                        connWin.Topmost = false;
                                    }                                        
                                    else if (p2 == 2)
                                    {
                                        if (quoteWin == null || !quoteWin.IsLoaded)
                                            quoteWin = new QuoteAccountWindow();
                                        quoteWin.Topmost = true;
                                        quoteWin.Show();
                                        quoteWin.Activate();
                                        quoteWin.Topmost = false;
                                    }                                        
                                    else
                                    {
                                        if (settingWin == null || !settingWin.IsLoaded)
                                            settingWin = new SettingWindow(); 
                                        settingWin.Topmost = true;
                                        settingWin.Show();
                                        settingWin.Activate();
                                        settingWin.Topmost = false;                                       
                                    }                                        
                                }
                                else
                                {
                                    // Outside postfix "4", this repeats the page 3 behavior of the
                                    // "1" layout, including the queued account search that can
                                    // match in both panels.
                                    page3_2.ShowPage(p2);
                                    Context.Content = page3_2;
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                                    {
                                        try
                                        {
                                            if (brokerName != "" && account != "")
                                            {
                                                foreach (var item in SystemManager.TradeAccount.self.stackPanel1.Children)
                                                {
                                                    AccountListItem tab = item as AccountListItem;
                                                    if (tab != null)
                                                    {
                                                        if (tab.brokerName.Contains(brokerName) && tab.account == account)
                                                        {
                                                            tab.JumpIntoAccountInfoPage();
                                                            break;
                                                        }
                                                    }
                                                }
                                                foreach (var item in SystemManager.TradeAccount.self.stackPanel2.Children)
                                                {
                                                    AccountListItem tab = item as AccountListItem;
                                                    if (tab != null)
                                                    {
                                                        if (tab.brokerName.Contains(brokerName) && tab.account == account)
                                                        {
                                                            tab.JumpIntoAccountInfoPage();
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    });
                                    
                                }
                                
                                MenuBar2.self.btn3.Visibility = System.Windows.Visibility.Visible;
                                MenuBar2.self.btn3_2.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                        }
                    }
                    // Runs after every ShowPage call in this layout that does not throw, including
                    // calls where MenuBar2.self was null.
                    EnableBackButton(false);
                }
                else
                {
                    // The plain layout has no case for 2, so ShowPage(2) leaves the content
                    // unchanged there.
                    switch (p1)
                    {
                        case 1:
                            // With ShowApps "0" the app list is hidden, so page 1 shows page3
                            // instead of page1.
                            if (ShowApps == "0")
                                Context.Content = page3;
                            else
                                Context.Content = page1;
                            break;
                        case 3:
                            Context.Content = page3;
                            break;
                        case 4:
                            Context.Content = page4;
                            break;
                        case 5:
                            Context.Content = page5;
                            break;
                        case 6:
                            Context.Content = page6;
                            break;
                        case 7:
                            Context.Content = page7;
                            break;
                        case 8:
                            Context.Content = page8;
                            break;
                        case 9:
                            Context.Content = page9;
                            break;
                    }
                }
               
               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);

            }
        }

        /// <summary>
        /// Opens the info page of the first app whose appId matches exactly. Layout "2", or postfix
        /// "4", searches list_appListItemBig2. Layout "1" does nothing. The plain layout searches
        /// both AppList panels and returns after the first match, so at most one info page opens.
        /// There is no try/catch here, so exceptions reach the caller.
        /// </summary>
        public void ShowAppInfoPage(string appid)
        {
            if (NewAppManager == "2" || MainWindowPostfix == "4")
            {
                foreach (AppListItemBig2 item in list_appListItemBig2)
                {
                    if (item.appId == appid)
                    {
                        item.GoToInfoPage();
                        break;
                    }
                }
            }
            else if (NewAppManager == "1")
            {
                
            }
            else
            {
                foreach (object item in AppList.self.stackPanel1.Children)
                {
                    AppListItem tab = item as AppListItem;
                    if (tab != null)
                    {
                        if (tab.appId == appid)
                        {
                            tab.GoInfoPage();
                            return;
                        }
                    }
                }
                // Reached only when no item in the first panel matched.
                foreach (object item in AppList.self.stackPanel2.Children)
                {
                    AppListItem tab = item as AppListItem;
                    if (tab != null)
                    {
                        if (tab.appId == appid)
                        {
                            tab.GoInfoPage();
                            return;
                        }
                    }
                }
            }
        }
    }
}
