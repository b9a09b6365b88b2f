/*
 * Wires up the main content control's event handlers and the application's startup sequence. On
 * its first load, UserControl_Loaded shows or hides menu items according to the version type and
 * stored global flags. It then finds named controls in the framework's main window and attaches
 * handlers that lead into closing, logout, back navigation, feedback, help and the lock/unlock
 * pair. The static I4EventInitialize reacts to framework status events in stages: ComponentsReady
 * parses command-line login arguments and runs the one-time update check, MainWindowReady builds
 * pages, hooks window events, connects to TCore and restyles the window, and MainWindowActived may
 * hide the window to the tray. Several handlers branch on the shared MainWindowPostfix, which is
 * read at ComponentsReady and again on every load.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

using I4Framework;
using I4Framework.Define;
using APPManager.SystemManager;
using System.IO;
using System.Security.Principal;
using APPManager.Download;
using System.Net;
using System.Web;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Runs on every Loaded event, which WPF raises again whenever the control is re-added to a
        /// visual tree. The isLoaded flag limits menu setup and handler wiring to the first call,
        /// since attaching the same handler twice would run each click twice. Page selection,
        /// category header insertion and the title-bar wiring further down sit outside that guard
        /// and run on every load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isLoaded)
                {
                    isLoaded = true;

                    //初始化，僅執行一次
                    if (MainWindowPostfix == "4")
                    {
                        // Only the postfix "4" layout restores the saved size and adjusts menus
                        // here. MainWindowPostfix is re-read near the end of this method, so this
                        // check uses the value already held, which on the first load is the one
                        // read during ComponentsReady.
                        RestoreWindowSize();

                        if (Common.version_type == Common.VersionType.ObvaRo)
                        {
                            // This setting item appears only when the global flag
                            // EnableMCgoSetting is "1". Its default is "0", so it stays hidden
                            // unless the flag is stored. The separator and the two items below are
                            // shown for this version type regardless of any flag.
                            if(Func.GetAppGlobalPermanentData("EnableMCgoSetting", "0", false) == "1")
                                menuItem_mcgo_setting.Visibility = Visibility.Visible;
                            separator_mc_command.Visibility = Visibility.Visible;
                            menuItem_mc_alertTopic.Visibility = Visibility.Visible;   //US20190717-1, M190717036
                            menuItem_mc_changeHot.Visibility = Visibility.Visible;
                        }

                        if (Common.version_type == Common.VersionType.SolviTec)
                        {
                            // For this version type the account-group and apps menus are hidden
                            // and the layout menu is shown. The saved layouts are imported so that
                            // the layout menu has entries to offer.
                            menu_account_group.Visibility = Visibility.Collapsed;
                            menu_apps.Visibility = Visibility.Collapsed;
                            menu_layout.Visibility = Visibility.Visible;
                            ImportLayouts();
                        }
                        if (Common.version_type == Common.VersionType.EvviViaOEM)
                        {
                            // Only the account-group menu is hidden for this version type; the
                            // other menus keep whatever visibility they already have.
                            menu_account_group.Visibility = Visibility.Collapsed;
                        }

                        //風控
                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "1")
                        {
                            // EnableRiskSetting, EnableSlicedSetting and InvestGroupSetting all
                            // default to "1". Their items therefore stay visible unless the stored
                            // value is something other than "1", for example "0".
                            menuItem_risk_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "1")
                        {
                            menu_sliced.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menu_sliced.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1", false) == "1")
                        {
                            menuItem_invest_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_invest_setting.Visibility = Visibility.Collapsed;
                        }

                        //資致
                        if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("ObvaRoSYTAVO"))
                        {
                            // This check runs after the flags above, so a TCSystemName with this
                            // prefix overrides them and collapses the risk item even when
                            // EnableRiskSetting is "1". The empty default name never starts with
                            // the prefix, so nothing is hidden when no name is stored.
                            menu_connections.Visibility = Visibility.Collapsed;
                            menu_account_group.Visibility = Visibility.Collapsed;
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = Visibility.Collapsed;   //US20190717-1, M190717036
                        }
                    }

                    // Each lookup below searches the framework's main window by element name. A
                    // handler is attached only when the element is found there, so a layout that
                    // lacks a given control simply goes without that feature.
                    Image image_logo = I4Framework.Prop.MainWindow.FindName("image_logo") as Image;
                    if (image_logo != null)
                    {
                        image_logo.MouseLeftButtonUp += new MouseButtonEventHandler(image_logo_MouseLeftButtonUp);
                    }

                    Button btn_close = I4Framework.Prop.MainWindow.FindName("TCM_MainWindowClose") as Button;
                    if (btn_close != null)
                    {
                        btn_close.Click += new RoutedEventHandler(btn_close_Click);
                    }

                    // btn_back is stored in a field rather than a local so that EnableBackButton
                    // can enable or disable it later.
                    btn_back = I4Framework.Prop.MainWindow.FindName("btn_back") as Button;
                    if (btn_back != null)
                    {
                        btn_back.Click += new RoutedEventHandler(btn_back_Click);
                    }

                    //鎖定及解除
                    btn_unlock = I4Framework.Prop.MainWindow.FindName("TCM_btn_unlock") as Button;
                    // btn_unlock and passwordBox_unlock are kept in fields because
                    // btn_unlock_Click and LockScreen use them outside this method.
                    if (btn_unlock != null)
                    {
                        btn_unlock.Click += new RoutedEventHandler(btn_unlock_Click);
                    }

                    passwordBox_unlock = I4Framework.Prop.MainWindow.FindName("text_password") as PasswordBox;
                    if (passwordBox_unlock != null)
                    {
                        // Pressing Return in the password box routes to the same unlock check as
                        // the unlock button.
                        passwordBox_unlock.KeyDown += new KeyEventHandler(passwordBox_lock_KeyDown);
                    }

                    Button btn_exit = I4Framework.Prop.MainWindow.FindName("btn_logout") as Button;
                    if (btn_exit != null)
                    {
                        btn_exit.Click += new RoutedEventHandler(btn_exit_Click);
                    }

                    //意見回饋
                    Image image_feedback = I4Framework.Prop.MainWindow.FindName("image_feedback") as Image;
                    if (image_feedback != null)
                    {
                        image_feedback.MouseLeftButtonUp += new MouseButtonEventHandler(image_feedback_MouseLeftButtonUp);
                    }

                    TextBlock text_feedback = I4Framework.Prop.MainWindow.FindName("text_feedback") as TextBlock;
                    if (text_feedback != null)
                    {
                        text_feedback.MouseLeftButtonUp += new MouseButtonEventHandler(text_feedback_MouseLeftButtonUp);
                    }
                }
                // When ShowApps is "0" the content goes to page 3. Otherwise every layout except
                // postfix "4" opens the app store tab. With postfix "4" and ShowApps not "0", this
                // method chooses no page at all.
                if (ShowApps == "0")
                {
                    ShowPage(3);
                }
                else if (MainWindowPostfix != "4")
                {
                    //I4F框架的SDK版本在應用程式遊覽，Page1改為AppList
                    ShowPage(Define.TabPage.GOAPPSTORE);
                }

                // AppCategoryOrder is a comma-separated list of category ids. For each id greater
                // than zero, a collapsed header is added to both stack panels of the AppList page;
                // "2,0,5", for example, yields headers for 2 and 5 in each panel. int.Parse throws
                // on an empty or non-numeric entry, and the outer catch then logs it and skips the
                // rest of this method.
                if (AppList.self != null && AppCategoryOrder != "")
                {
                    string[] categories = AppCategoryOrder.Split(',');
                    for (int i = 0; i < categories.Length; i++)
                    {
                        // Two separate instances are created because a WPF element can have only
                        // one parent panel, and each of the two panels needs its own header.
                        AppListCategoryItem appListCategoryItem1 = new AppListCategoryItem();
                        AppListCategoryItem appListCategoryItem2 = new AppListCategoryItem();
                        if (int.Parse(categories[i]) > 0)
                        {
                            appListCategoryItem1.cate = categories[i];
                            appListCategoryItem2.cate = categories[i];
                            appListCategoryItem1.text.Text = categories[i];
                            appListCategoryItem2.text.Text = categories[i];
                            appListCategoryItem1.Visibility = Visibility.Collapsed;
                            appListCategoryItem2.Visibility = Visibility.Collapsed;
                            AppList.self.stackPanel1.Children.Add(appListCategoryItem1);
                            AppList.self.stackPanel2.Children.Add(appListCategoryItem2);
                        }
                    }
                }

                #region I4F框架的SDK版本在無標籤列頁面異動，最上層區塊可MouseLeftButtonDown拖拉及關閉交易系統
                try
                {
                    // MainWindowPostfix and AppExtendedResources are re-read from the common
                    // properties on every load. The first-load branch above therefore used the
                    // value held before this read.
                    MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                    AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                    if (MainWindowPostfix == "4")
                    {
                        FrameworkElement fe = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitleBar") as FrameworkElement;
                        if (fe != null)
                        {
                            // In the postfix "4" layout, the title bar becomes a drag area through
                            // borderGrid_MouseLeftButtonDown, and the close-system button is wired
                            // to btn_closeSystem_Click.
                            fe.MouseLeftButtonDown += new MouseButtonEventHandler(borderGrid_MouseLeftButtonDown);
                        }

                        Button btn_closeSystem = I4Framework.Prop.MainWindow.FindName("btn_closeSystem") as Button;
                        if (btn_closeSystem != null)
                        {
                            btn_closeSystem.Click += new RoutedEventHandler(btn_closeSystem_Click);
                        }
                    }
                }
                catch (Exception e3)
                {
                    Func.SystemLogger(LogStatus.ERR, this, e3.Message + Environment.NewLine + e3.StackTrace);
                }
                #endregion
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// Decides between hiding the main window and shutting the whole system down. Outside the
        /// postfix "4" layout, or with Ctrl held, it closes with kill_all set to true. Otherwise
        /// the stored CloseOption decides: "1" hides the window, "2" closes, and an empty value
        /// asks the user through CloseOptionWindow.
        /// </summary>
        private void btn_closeSystem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindowPostfix == "4")
                {
                    // ModifierKeys must equal Control exactly, so a combination such as Ctrl+Shift
                    // does not take this shortcut and falls through to the CloseOption path.
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                    {
                        Func.SystemLogger(LogStatus.REL, this, "CloseSystem from btn_closeSystem_Click");
                        bool kill_all = true;
                        CloseSystem(kill_all);
                    }
                    else
                    {
                        string close_option = Func.GetAppCommonProperty("CloseOption", "").ToString();
                        if (close_option == "")
                        {
                            // The main window stays grayed while the modal dialog is open.
                            // ShowDialog blocks until the dialog closes, and the gray is then
                            // removed whatever the result.
                            GrayWindow(true);
                            CloseOptionWindow window = new CloseOptionWindow();
                            window.Owner = Application.Current.MainWindow;
                            if (MainWindowPostfix == "4")
                            {
                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            window.ShowDialog();
                            GrayWindow(false);

                            // A cancelled dialog returns here and nothing closes. If the dialog is
                            // accepted with neither radio button checked, close_option stays empty
                            // and neither branch below runs.
                            if (window.DialogResult == true)
                            {
                                if (window.radioBtn_hide.IsChecked == true)
                                    close_option = "1";
                                else if (window.radioBtn_close.IsChecked == true)
                                    close_option = "2";

                                // The choice is saved only when "do not show again" is checked. A
                                // Function message then tells other components that the option
                                // changed. Without the check, the dialog appears again on the next
                                // click.
                                if (window.checkBox_doNotShowAgain.IsChecked == true)
                                {
                                    Func.SetAppCommonProperty("CloseOption", close_option);

                                    Func.SendMessage(this, MessageType.Function, null, "AppManager_ChangeCloseOption");
                                }

                            }
                            else
                            {
                                return;
                            }
                        }

                        if (close_option == "1")//最小化
                        {
                            // Hiding keeps the application running; a left click on the tray icon
                            // brings the window back through m_notifyIcon_MouseClick.
                            Application.Current.MainWindow.Hide();
                        }
                        else if (close_option == "2")//關閉
                        {
                            bool kill_all = true;
                            CloseSystem(kill_all);
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(LogStatus.REL, this, "CloseSystem from btn_closeSystem_Click");
                    bool kill_all = true;
                    CloseSystem(kill_all);
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// Opens the FeedbackUrl global setting in the web page viewer, owned by the main window.
        /// When no value is stored, an empty URL is passed.
        /// </summary>
        private void text_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //顯示意見回饋Html
            self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", "", false), false);
        }

        /// <summary>
        /// Behaves the same as text_feedback_MouseLeftButtonUp and is attached to the feedback
        /// image instead of the text.
        /// </summary>
        private void image_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //顯示意見回饋Html
            self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", "", false), false);
        }

        /// <summary>
        /// Opens the help site through the shell. The URL is HelpSite1 from the global data,
        /// falling back to the WebSite app property, and nothing opens when both are empty.
        /// </summary>
        private void image_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string url = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(),false).ToString();
                if (url != "")
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, this, e2.Message + Environment.NewLine + e2.StackTrace);

                // After logging the failure, the same URL is computed again and passed straight to
                // iexplore. An exception from this second attempt is not caught inside this
                // handler.
                string url = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(), false).ToString();
                if (url != "")
                {
                    Process.Start("iexplore", url);
                }
            }
        }

        /// <summary>
        /// From AppInfoPage2, back returns to the app store tab. Otherwise the user is on the
        /// system settings page, and the selected side button decides whether page3 (trade account
        /// logout) or page4 (quote account logout) is shown again. The back button is then
        /// disabled.
        /// </summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            if (Context.Content == AppInfoPage2.self)
            {
                ShowPage(Define.TabPage.GOAPPSTORE);
                return;
            }

            Style btn_Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
            // The trade button counts as selected when its Style is the very object that
            // GetResource returns for the selected style; this is a reference comparison.
            if (SystemSettingPage.self.btn_trade.Style == btn_Style)//交易帳號登出
            {
                SystemSettingPage.self.Context.Content = page3;
            }
            else//Quote帳號登出
            {
                SystemSettingPage.self.Context.Content = page4;
            }
            EnableBackButton(false);
        }

        /// <summary>
        /// Does nothing while btn_back is null, that is, before the first load has wired it or when
        /// the main window has no btn_back element.
        /// </summary>
        public void EnableBackButton(bool isEnabled)
        {
            try
            {
                if (btn_back != null)
                {
                    btn_back.IsEnabled = isEnabled;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Logout first hides every window except the main one. With Ctrl held, the whole system
        /// shuts down instead. Otherwise, in the new app manager modes "1" and "2" or the postfix
        /// "4" layout, each small app item whose cancel button is visible and enabled is cancelled,
        /// and TCLogInOut(true) runs afterwards.
        /// </summary>
        private void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window != Application.Current.MainWindow)
                    {
                        window.Hide();
                    }
                }

                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    I4Framework.Func.SystemLogger(LogStatus.REL, this, "CloseSystem from btn_exit_Click");
                    bool kill_all = true;
                    CloseSystem(kill_all);
                }
                else
                {
                    //把所有AppListItem對應正在啟動的Item都按下關閉鈕
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        foreach (AppListItemSmall item1 in list_appListItemSmall)
                        {
                            if (item1.btn_cancel.Visibility == Visibility.Visible && item1.btn_cancel.IsEnabled)
                            {
                                // The item's own click handler is called directly with null sender
                                // and arguments, as if its cancel button had been pressed.
                                item1.btn_cancel_Click(null, null);
                            }
                        }
                    }

                    TCLogInOut(true);
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        #region 鎖定、解鎖
        /// <summary>
        /// Enter in the unlock password box runs the same check as the unlock button by calling
        /// btn_unlock_Click with null arguments.
        /// </summary>
        private void passwordBox_lock_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    btn_unlock_Click(null, null);
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }
        /// <summary>
        /// The stored LockPassword is compared with the Base64 text of the MD5 hash of the typed
        /// UTF-8 password. On a match, memberAPI.DoSomething is called with the arguments shown,
        /// then the screen unlocks. On a mismatch the box is cleared and the lock stays. With no
        /// stored password, or no password box found, the screen unlocks without any check.
        /// </summary>
        private void btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string password = Func.GetAppPermanentData("LockPassword", "");
                if (password != "" && passwordBox_unlock != null)
                {
                    string pass = passwordBox_unlock.Password;

                    MD5 md5 = MD5.Create();
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(pass);

                    if (Convert.ToBase64String(md5.ComputeHash(data)) == password)
                    {
                        object result = null;
                        memberAPI.DoSomething(30, 0, "", ref result);
                        UnlockScreen();
                    }
                    else
                    {
                        passwordBox_unlock.Password = "";
                    }
                }
                else
                {
                    UnlockScreen();
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// Shows the lock overlay and restricts the tray menu. The unlock image is loaded from the
        /// common Images folder only while its Source is still null, so it is read from disk once.
        /// The password box is cleared so that no earlier entry remains.
        /// </summary>
        private void LockScreen()
        {
            try
            {
                Image image_unlock = I4Framework.Prop.MainWindow.FindName("image_unlock") as Image;
                if (image_unlock != null && image_unlock.Source == null)
                {
                    image_unlock.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.CommonComPath + "Images\\unlocked.png", ImageFormat.Png, true);
                }

                Border LockWindowBorder = I4Framework.Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Visible;
                }

                Grid LockGrid = I4Framework.Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Visible;
                }

                if (passwordBox_unlock != null)
                {
                    passwordBox_unlock.Password = "";
                }

            
                // While locked, only tray menu items tagged "unlock" or "close" remain visible.
                // Entries without a Tag, or that are not ToolStripMenuItems, are left as they are.
                if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                {
                    System.Windows.Forms.ToolStripMenuItem tsi;
                    foreach (var obj in m_notifyIcon.ContextMenuStrip.Items)
                    {
                        tsi = obj as System.Windows.Forms.ToolStripMenuItem;
                        if (tsi != null && tsi.Tag != null)
                        {
                            if (tsi.Tag.ToString() != "unlock" && tsi.Tag.ToString() != "close")
                            {
                                tsi.Visible = false;
                            }
                            else
                            {
                                tsi.Visible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Reverses LockScreen. It collapses the overlay, hides the "unlock" tray item, and shows
        /// every other tagged item, including the ones LockScreen hid.
        /// </summary>
        private void UnlockScreen()
        {
            try
            {
                Border LockWindowBorder = I4Framework.Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Collapsed;
                }

                Grid LockGrid = I4Framework.Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Collapsed;
                }

                if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                {
                    System.Windows.Forms.ToolStripMenuItem tsi;
                    foreach (var obj in m_notifyIcon.ContextMenuStrip.Items)
                    {
                        tsi = obj as System.Windows.Forms.ToolStripMenuItem;
                        if (tsi != null && tsi.Tag != null)
                        {
                            if (tsi.Tag.ToString() == "unlock")
                            {
                                tsi.Visible = false;
                            }
                            else
                            {
                                tsi.Visible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region 恢復先前應用程式
        /// <summary>
        /// Reopens the apps listed in OpenAppList.txt under the users root path, one path per line,
        /// but only when no DefaultLayout is set. Once the block completes, the file is deleted
        /// whether or not its lines were replayed, so a list is used at most once. An exception in
        /// the loop skips the deletion and is only logged.
        /// </summary>
        private void RestoreOpenApps()//USER_OPENED_APP
        {
            try
            {
                string custom_apps_filename = I4Framework.Prop.AppUsersRootPath + "OpenAppList.txt";
                if (File.Exists(custom_apps_filename))
                {
                    if (Func.GetAppCommonProperty("DefaultLayout", "").ToString() =="")
                    {
                        System.IO.StreamReader reader = new System.IO.StreamReader(
                            custom_apps_filename);
                        string line = null;

                        while ((line = reader.ReadLine()) != null)
                        {
                            // The app's id is its folder under AppFiles; a restored app goes through
                            // the entitlement and run-key checks as a fresh start does.
                            string appId = line.StartsWith(AppFilesPath, StringComparison.OrdinalIgnoreCase) ? line.Substring(AppFilesPath.Length).Split('\\', '/')[0] : "";
                            // For a line equal to AppFilesPath followed by Quote\bin\run.exe,
                            // appId is Quote: the first segment after the prefix, split on either
                            // kind of slash. A line outside AppFilesPath gets an empty id. All
                            // other arguments are fixed for every restored line.
                            ExecuteApp(line, appId, "", "", "", false, "0", false, null, null, "","",true,true,"",false);
                        }
                        reader.Close();
                    }

                    File.Delete(custom_apps_filename);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region 自選應用程式和工作列圖示

        #region 工作列圖示

        /// <summary>
        /// Only a left click on the tray icon restores the main window; other buttons do nothing
        /// here.
        /// </summary>
        private void m_notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Func.SystemLogger(LogStatus.REL, null, "[m_notifyIcon_MouseClick] show MainWindow");
                    ShowMainWindow(true);
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// Double clicks need no handling, because the first click of the pair already reaches
        /// m_notifyIcon_MouseClick.
        /// </summary>
        private void m_notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }


        /// <summary>
        /// Returns the current user's MenuDropAlignment setting as a string. Registry.GetValue
        /// returns the supplied default "0" when the value is missing and null when the key itself
        /// is absent; both cases, and any read error, give "0".
        /// </summary>
        private string GetMenuDropAlignment()
        {
            try
            {
                object menuDropAlignment = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\Windows", "MenuDropAlignment", "0");
                if (menuDropAlignment == null)
                {
                    return "0";
                }
                else
                {
                    return menuDropAlignment.ToString();
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, Application.Current, e2.Message + Environment.NewLine + e2.StackTrace);
                return "0";
            }
        }
        #endregion

        #endregion

        #region 使用 TCore.exe 執行 I69E & I69EG API

        /// <summary>
        /// 將 TCore.exe 的路徑登錄於 Regedit.exe
        /// </summary>
        private static void RegisterTCoreKey()
        {
            // The key name is TCSystemName, with _SIM appended in a SIM session, and the TCore.exe
            // path is written under it in HKEY_LOCAL_MACHINE. The executable is looked for first
            // under Prop.AppRootPath, then under the process base directory, and nothing is
            // written if neither exists. Writing to HKEY_LOCAL_MACHINE normally needs
            // administrative rights; a refusal is caught and logged.
            try
            {
                string tcore_path = "";

                string tcKey = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (SessionType == "SIM")
                {
                    tcKey = tcKey + "_SIM";
                }
                Func.SystemLogger(LogStatus.REL, Application.Current, "[RegisterTCoreKey] TCSystemName=" + tcKey);
                if (tcKey != "")
                {
                    tcore_path = Prop.AppRootPath + @"TCoreRelease\TCore.exe";
                    Func.SystemLogger(LogStatus.REL, Application.Current, "[RegisterTCoreKey] 1 tcore_path = " + tcore_path);

                    if (!File.Exists(tcore_path))
                    {
                        tcore_path = AppDomain.CurrentDomain.BaseDirectory + @"TCoreRelease\TCore.exe";
                        Func.SystemLogger(LogStatus.REL, Application.Current, "[RegisterTCoreKey] 2 tcore_path = " + tcore_path);
                    }

                    if (File.Exists(tcore_path))
                    {
                        Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + tcKey, "TCore", tcore_path);
                        Func.SystemLogger(LogStatus.REL, Application.Current, "[RegisterTCoreKey] TCore path register Key=" + tcKey + " Value=" + tcore_path);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.REL, Application.Current, "[RegisterTCoreKey] TCore.exe not exist " + tcore_path);
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERR, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
            }

        }
        #endregion

        /// <summary>
        /// Static handler for the framework's initialization events, chosen by Status; statuses
        /// other than the three handled here are ignored. Because it is static, it reaches the
        /// control's elements only through self and the framework's main window.
        /// </summary>
        public static void I4EventInitialize(I4EventArgs i4e)
        {
            try
            {
                switch (i4e.Status)
                {
                    case Status.ComponentsReady:
                        Trace.WriteLine("[I4EventInitialize] ComponentsReady");
                        Func.SystemLogger(LogStatus.REL, null, "[I4EventInitialize] ComponentsReady");

                        #region 讀取外部參數
                        try
                        {
                            // A single command-line argument carries the external login, with
                            // fields separated by spaces or by the literal token "[,]", which is
                            // turned into a space before splitting. For example,
                            // "id[,]pwd[,]broker" gives id, password and broker with no account.
                            // At least two fields are required, extern_login is set only when both
                            // id and password are non-empty, and any parsing error is silently
                            // ignored.
                            if (Prop.CommandLineArguments.Length == 1)
                            {
                                string[] cmd_Params = Prop.CommandLineArguments[0].Replace("[,]", " ").Split(' ');
                                if (cmd_Params.Length >= 2)
                                {
                                    extern_id = cmd_Params[0];
                                    extern_pwd = cmd_Params[1];

                                    if (cmd_Params.Length >= 3)
                                    {
                                        extern_broker = cmd_Params[2];
                                    }
                                    if (cmd_Params.Length >= 4)
                                    {
                                        extern_account = cmd_Params[3];
                                    }

                                    if (extern_id != "" && extern_pwd != "")
                                    {
                                        extern_login = true;
                                        extern_args = Prop.CommandLineArguments[0];
                                    }
                                }

                                Func.SystemLogger(LogStatus.REL, null, "extern_login = " + extern_login);
                            }
                        }
                        catch { 

                        }
                        #endregion

                        try
                        {
                            // alreadyCheckUpdate is set only after the whole block succeeds. If a
                            // step throws first, the error is logged, and a later ComponentsReady
                            // would repeat the region, .NET version, property and update steps.
                            if (!alreadyCheckUpdate)
                            {
                                GetRegion();
                                GetNETVersionFromRegistry();
                                LoadProperties();
                                WebRequestHelper.InitWebRequestHelper();
                                MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                                AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                                // The update checker is a shared instance, created on first use
                                // and reused for later checks.
                                if (CheckSystemUpdateSync.self == null)
                                {
                                    CheckSystemUpdateSync.self = new CheckSystemUpdateSync();
                                }
                                CheckSystemUpdateSync.self.CheckAvailableUpdate();
                                alreadyCheckUpdate = true;
                            }
                        }
                        catch (Exception e2)
                        {
                            Func.SystemLogger(LogStatus.ERR, null, "............." + e2.Message + Environment.NewLine + e2.StackTrace);
                        }

                        break;

                    case Status.MainWindowActived:
                        Trace.WriteLine("[I4EventInitialize] MainWindowActived");
                        Func.SystemLogger(LogStatus.REL, null, "[I4EventInitialize] MainWindowActived");

                        // When windowSate is -3, the main window is hidden as soon as it
                        // activates, isFirstTimeHideWindow is cleared, and the tray balloon is
                        // shown.
                        if (windowSate == -3)
                        {
                            Application.Current.MainWindow.Hide();
                            isFirstTimeHideWindow = false;
                            ShowNotifyIconBalloon();
                        }
                        break;

                    case Status.MainWindowReady:
                        Trace.WriteLine("[I4EventInitialize] MainWindowReady");
                        Func.SystemLogger(LogStatus.REL, null, "[I4EventInitialize] MainWindowReady");
                        // The framework's own main-window showing is switched off. The app list
                        // pages are created here, and AppStoreWindow only for the postfix "4"
                        // layout, before the handlers and TCore connection that follow.
                        I4Framework.Prop.IsShowMainWindow = false;
                        page1 = new AppList();
                        page1_3 = new AppList3();
                        if (MainWindowPostfix == "4") appStoreWin = new AppStoreWindow();

                        Application.Current.MainWindow.Closing += new CancelEventHandler(MainWindow_Closing);

                        // SystemEvents is static, so this TimeChanged subscription stays active
                        // for the life of the process unless it is removed.
                        Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);

                        string login_key = Func.GetAppGlobalPermanentData("LoginWindowKey", "",false);
                        // The session type is checked only when a LoginWindowKey is stored and it
                        // is not "Algo". ConnectTCore(true) runs in every case.
                        if(login_key != "Algo" && login_key != "")
                        {
                            CheckSessionType();
                        }
                        ConnectTCore(true);

                        //需啟動Thumb拖曳（GlassFramework）
                        Thumb ResizeLeft = I4Framework.Prop.MainWindow.FindName("ResizeLeft") as Thumb;
                        // Each resize thumb is made visible and given the shared Thumb_DragDelta
                        // and thumb_DragCompleted handlers only if it exists in the window.
                        Thumb ResizeRight = I4Framework.Prop.MainWindow.FindName("ResizeRight") as Thumb;
                        if (ResizeLeft != null)
                        {
                            ResizeLeft.Visibility = Visibility.Visible;
                            ResizeLeft.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                            ResizeLeft.DragCompleted += new DragCompletedEventHandler(thumb_DragCompleted);
                        }
                        if (ResizeRight != null)
                        {
                            ResizeRight.Visibility = Visibility.Visible;
                            ResizeRight.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                            ResizeRight.DragCompleted += new DragCompletedEventHandler(thumb_DragCompleted);
                        }
                        try
                        {
                            //上次關閉視窗前的大小
                            if (MainWindowPostfix == "4")
                            {
                                // The saved size and position are restored before LocationChanged
                                // is hooked, so restoring them does not trigger a save. From then
                                // on every move calls SaveWindowPosition. Errors in this block are
                                // ignored.
                                RestoreWindowSize();
                                RestoreWindowPosition();
                                Application.Current.MainWindow.LocationChanged += MainWindow_LocationChanged;
                            }
                        }
                        catch (Exception)
                        {

                        }

                        //SolviTec minWidth = 500
                        if (Common.version_type == Common.VersionType.SolviTec && MainWindowPostfix == "4")
                        {
                            // For this version type in the postfix "4" layout, the window cannot
                            // be narrowed below 500 device-independent pixels.
                            Application.Current.MainWindow.MinWidth = 500;
                        }

                        try
                        {
                            // The light restyling applies only to the postfix "4" layout when the
                            // extended resources are not Dark. The caption buttons get the "2"
                            // button styles, the bottom bar turns white, the status bar and menu
                            // use a light gray, and the window border gets a gray gradient. An
                            // exception here is swallowed, leaving the appearance partly or wholly
                            // unchanged.
                            if (MainWindowPostfix == "4" && AppExtendedResources != "Dark")
                            {
                                Button _MainWindowMinimize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                                Button _MainWindowMaximize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                                Button btn_closeSystem = I4Framework.Prop.MainWindow.FindName("btn_closeSystem") as Button;
                                Border border_bottom = I4Framework.Prop.MainWindow.FindName("border_bottom") as Border;
                                Border border_status = I4Framework.Prop.MainWindow.FindName("border_status") as Border;
                                Border I4F_MainWindowBorder = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                                _MainWindowMinimize.Style = I4Framework.Func.GetResource("CommonMinimizeRadialButton2") as Style;
                                _MainWindowMaximize.Style = I4Framework.Func.GetResource("CommonMaximizeRadialButton2") as Style;
                                btn_closeSystem.Style = I4Framework.Func.GetResource("CommonCloseRadialButton2") as Style;

                                if (border_bottom != null)
                                {
                                    border_bottom.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush;
                                }

                                // The gradient runs from top to bottom, from StartPoint (0,0) to
                                // EndPoint (0,1). It is #ADADAD at the top edge and #DDDDDD a
                                // quarter of the way down, and the last stop's color fills the
                                // rest to the bottom.
                                LinearGradientBrush windowBorderColor = new System.Windows.Media.LinearGradientBrush();
                                windowBorderColor.StartPoint = new System.Windows.Point(0, 0);
                                windowBorderColor.EndPoint = new System.Windows.Point(0, 1);
                                windowBorderColor.GradientStops.Add(new System.Windows.Media.GradientStop((Color)System.Windows.Media.ColorConverter.ConvertFromString("#ADADAD"), 0));
                                windowBorderColor.GradientStops.Add(new System.Windows.Media.GradientStop((Color)System.Windows.Media.ColorConverter.ConvertFromString("#DDDDDD"), 0.25));
                                if (border_status != null)
                                {
                                    border_status.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                }
                                if (I4F_MainWindowBorder != null)
                                {
                                    I4F_MainWindowBorder.Background = windowBorderColor;
                                }
                                // self is used here because this method is static and has no
                                // instance of its own.
                                self.main_menu.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                self.line1.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                                self.line2.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                            }
                        }
                        catch (Exception)
                        {

                        }


                        // An AppManagerTopmost value of "1" keeps the main window above other
                        // windows; the default "0" leaves Topmost unchanged.
                        if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                        {
                            Application.Current.MainWindow.Topmost = true;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERR, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// WPF raises LocationChanged as the window moves, so a drag saves each position it passes
        /// through, and errors are only logged.
        /// </summary>
        private static void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                SaveWindowPosition();
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERR, Application.Current, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }
    }
}
