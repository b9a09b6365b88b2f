/*
 * Connects this control to the member login API and keeps the program in step with it. It reacts
 * to the API's command messages and member-status changes, keeps shared static login state
 * (connection flag, login id, locale, trade-password text) and updates the tray menu, status bar
 * and child windows to match. memberAPI_OnCommandMsg hands each message to a new STA thread and
 * sends anything that builds windows back to this control's dispatcher. memberAPI_OnMemberStatus
 * fills in titles, stored login properties and menu state on status 1 and clears them on any other
 * status, while AfterTCoreDisconnected resets connection state, caches and windows. ShowWebPage
 * opens a URL either through the shell or in a modal browser window whose title follows the loaded
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using APPManager.SystemManager;
using I4Framework;
using TCoreAPI;
using System.Resources;
using System.Xml;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;

namespace APPManager
{
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// System manager window; AfterTCoreDisconnected hides it together with the other child
        /// windows.
        /// </summary>
        private APPManager.SystemManager.MainWindow systemManager;
        /// <summary>
        /// Tray login entry. Its text becomes "Log out (id)" at login and resource APPM.k807 on
        /// logout or disconnect. On disconnect it is disabled first and re-enabled by a later
        /// dispatcher job queued after the cleanup.
        /// </summary>
        private ToolStripMenuItem loginMenuItem;
        /// <summary>
        /// Web window created by the latest ShowWebPage call. The load-completed handler and the
        /// message hook read this field rather than their own window, so they act on whichever
        /// window was created last.
        /// </summary>
        private Window WebWin;
        /// <summary>
        /// Pending shortcut launch. When both this flag and appid_shortcut are set at login,
        /// memberAPI_OnMemberStatus runs the app once through ExecRunAsApp and then clears both.
        /// </summary>
        private bool runAppFromShortcut = false;
        private string appid_shortcut = "";
        public static MainContent self;
        /// <summary>
        /// Shared member API instance, used here for service queries (GetGeneralService) and
        /// numbered commands (DoSomething).
        /// </summary>
        public static TCMemberLoginAPILib.MemberLoginAPI memberAPI;
        /// <summary>
        /// Cleared by AfterTCoreDisconnected. While it is false, CheckAliveOrderFromTCore skips the
        /// service query and returns true.
        /// </summary>
        private static bool memberAPIConnected = false;
        private static int windowSate = -1;//比對視窗狀態:呈現TCore登入視窗(0)、呈現登入後視窗(1)、再次叫呈現登入後視窗(2)、登出關閉程式(-3)。好讓收至通知列時顯示登入後視窗情況不會重複，以及關閉程式
        /// <summary>
        /// The stack panels of page3 and page4 are emptied after a disconnect, so account rows do
        /// not carry over to the next login.
        /// </summary>
        public static APPManager.SystemManager.TradeAccount page3;
        public static APPManager.SystemManager.QuoteAccountEX page4;
        private static bool islogined = false;      //記錄 MemberAPI狀態
        /// <summary>
        /// On login this holds MemberID, or Common.id when tac_server starts with http:. It is
        /// emptied on disconnect and on any member status other than 1.
        /// </summary>
        public static string login_id= "";           //記錄主帳號
        /// <summary>
        /// Filled from the API's Lang service by token message 9.1; ShowWebPage puts it in place of
        /// [LOCALE] in URLs.
        /// </summary>
        public static string url_locale;//for load WebAPI use
        /// <summary>
        /// Tray icon whose menu items are switched by Tag. Tags "1" to "5" are enabled at login and
        /// disabled on disconnect. At login, Tag "unlock" is hidden and every other tagged item is
        /// made visible.
        /// </summary>
        public static System.Windows.Forms.NotifyIcon m_notifyIcon;
        /// <summary>
        /// Its message panel is cleared whenever the member logs out or the connection drops.
        /// </summary>
        public static SystemTrayMessageBoxContainer messageBoxContainer;
        /// <summary>
        /// Chooses the page shown after a disconnect. "1" goes to the app store tab (skipped when
        /// MainWindowPostfix is "4"); any other value shows page 3.
        /// </summary>
        public static string ShowApps = "0";
        /// <summary>
        /// Width and height given to every window that ShowWebPage creates.
        /// </summary>
        public static double WebBrowserWindowWidth;
        public static double WebBrowserWindowHeight;
        /// <summary>
        /// When this is "4", dialogs are centred on screen, the status bar's login id is kept
        /// current, and the app store page is not shown after a disconnect.
        /// </summary>
        public static string MainWindowPostfix = "";

        /// <summary>
        /// Child window references that start as null. AfterTCoreDisconnected hides each one that
        /// is non-null and leaves it allocated.
        /// </summary>
        public static AppStoreWindow appStoreWin = null;
        public static ConnectionWindow connWin = null;
        public static HelpWindow helpWin = null;
        public static SettingWindow settingWin = null;
        public static TradeAccountGroupWindow tradeAccountGroupWin = null;
        public static AnnouncementWindow announceWin = null;
        public static QuoteAccountWindow quoteWin = null;
        public static PriceDisplayWindow priceWin = null;
        public static RiskSettingWindow riskWin = null;
        public static MCgoSettingWindow mcgoWin = null;
        public static string SessionType = "";
        /// <summary>
        /// Raw text from the API's TradePassword service. Unless forced, ShowTradePasswordWindow
        /// skips a broker account whose text appears anywhere in this string.
        /// </summary>
        public static string TradePassword = "";
        /// <summary>
        /// Open trade-password windows. ShowTradePasswordWindow scans this list so that no second
        /// window opens for an account that already has one.
        /// </summary>
        public static List<TradePasswordWindow> list_TradePasswordWindow = new List<TradePasswordWindow>();

        //=====
        private static bool CheckAliveOrderFromTCore()
        {
            // Asks the member API for a count. If the reply parses to a positive number, it shows
            // modal dialog 16 with that number filled in, and returns false only when the dialog
            // ends with an explicit false result. Every other path returns true so the caller goes
            // ahead: not connected, an unparsable or zero count, a null or true result, or an
            // exception. Example: the service returns "3" and the user cancels, giving false; the
            // service returns "abc", giving true.
            try
            {
                if (memberAPIConnected)
                {
                    // Service name MarketingCount. A non-numeric reply is treated the same as
                    // zero.
                    string str_count = memberAPI.GetGeneralService("MarketingCount");
                    int count = 0;
                    if (int.TryParse(str_count, out count))
                    {
                        if (count > 0)
                        {
                            DialogWindow dialog = new DialogWindow(16, true, "", "", true);
                            // If assigning the owner throws, the catch makes the dialog stand on
                            // its own: centred, shown in the taskbar, and titled with the
                            // login-window resource plus the culture-specific Postfix setting.
                            try
                            {
                                dialog.Owner = Prop.MainWindow;
                                if (MainWindowPostfix == "4")
                                {
                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dialog.ShowInTaskbar = true;
                                dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            // Fills the [count] placeholder in the dialog's third text block with
                            // the parsed value, for example 3.
                            dialog.text3.Text = dialog.text3.Text.Replace("[count]", count.ToString());
                            dialog.ShowDialog();

                            // Only an explicit false returns false here. A null or true result
                            // falls through to the final return true.
                            if (dialog.DialogResult != null && !(bool)dialog.DialogResult)
                            {
                                return false;
                            }
                        }
                        else
                            return true;
                    }
                    else
                        return true;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                return true;
            }
            return true;
        }

        public void DoLock()
        {
            // Sends command 33 to the member API with a minute count read from app settings. When
            // LockEnable is "1" and LockPassword is non-empty, it sends LockMinute (default 10).
            // When LockEnable is anything else, it sends 0. When locking is enabled but no
            // password is stored, nothing is sent at all.
            try
            {
                if (Func.GetAppPermanentData("LockEnable", "") == "1")
                {
                    // int.Parse below throws on a non-numeric LockMinute; the outer catch logs it
                    // and no command is sent.
                    string lockMin = Func.GetAppPermanentData("LockMinute", "10");
                    //驗證帳號 不 去執行 DoSomething動作
                    if (Func.GetAppPermanentData("LockPassword", "") != "")
                    {
                        object x = null;
                        memberAPI.DoSomething(33, int.Parse(lockMin), "", ref x);

                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "Do App Lock min=" + lockMin);
                    }
                }
                else
                {
                    object x = null;
                    // Zero minutes is sent whenever locking is not enabled, for example when
                    // LockEnable is empty or "0".
                    memberAPI.DoSomething(33, 0, "", ref x);

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "Do App Lock min=" + 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AfterTCoreDisconnected()
        {
            // Resets state after the member API connection drops. The static fields are cleared at
            // once on the calling thread, and the UI work is queued as separate Normal-priority
            // dispatcher jobs that run in queue order: clear messages, refresh the status-bar id,
            // reset the tray menu, page, caches and windows, and finally re-enable the login item.
            // Each job has its own try, so a failure in one does not stop the next.
            try
            {
                memberAPIConnected = false;
                // Cleared before the status-bar job below is queued, so that job shows an empty
                // id.
                login_id = "";
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        MainContent.messageBoxContainer.msg_stackPanel.Children.Clear();
                        if (announceWin != null)
                        {
                            announceWin.ClearMessage();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                if (MainWindowPostfix == "4")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        try
                        {
                            if (StatusBar.self != null)
                            {
                                StatusBar.self.ChangeLoginID(login_id);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
                // Lets the system suspend again, undoing Setting.SetNoSystemSuspend from the login
                // path.
                Setting.DisableNoSystemSuspend();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        // Disabled while the cleanup runs; the last queued job turns it back on.
                        loginMenuItem.Enabled = false;
                        loginMenuItem.Text = Func.GetResource("APPM.k807", null).ToString();
                        foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                        {
                            if (item is System.Windows.Forms.ToolStripMenuItem)
                            {
                                System.Windows.Forms.ToolStripMenuItem mItem = item as System.Windows.Forms.ToolStripMenuItem;
                                if (mItem.Tag != null)
                                {
                                    // This is the same Tag set that memberAPI_OnMemberStatus
                                    // enables on login.
                                    if (mItem.Tag.ToString() == "1" || mItem.Tag.ToString() == "2" || mItem.Tag.ToString() == "3" || mItem.Tag.ToString() == "4" || mItem.Tag.ToString() == "5")
                                    {
                                        mItem.Enabled = false;
                                    }
                                }
                            }
                        }
                        // windowSate -3 leaves the main window alone. Otherwise it is hidden and,
                        // if the member had been logged in, reopened through ShowMainWindow(true,
                        // -1, -1).
                        if (windowSate != -3)
                        {
                            Prop.MainWindow.Hide();
                            if (islogined)
                            {
                                ShowMainWindow(true, -1, -1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // A separate try, so the page switch and cache clearing still run even if the
                    // menu and window reset above threw.
                    try
                    {
                        // ShowApps "1" shows the app store tab unless the layout is "4", in which
                        // case no page is switched. Any other value shows page 3.
                        if (ShowApps == "1")
                        {
                            if (MainWindowPostfix != "4")
                            {
                                ShowPage(Define.TabPage.GOAPPSTORE, 1, "", "");
                            }
                        }
                        else
                        {
                            ShowPage(3, 1, "", "");
                        }

                        systemManager.Hide();
                        // Empties every cached broker, account and group table and both connection
                        // lists, so the next login rebuilds them from scratch.
                        TradeAccount.dict_broker_name.Clear();
                        TradeAccount.dict_broker_canChangePwd.Clear();
                        TradeAccount.dict_account.Clear();
                        TradeAccount.hash_trade_account.Clear();
                        TradeAccount.hash_trade_account2.Clear();
                        TradeAccount.hash_trade_group_default.Clear();
                        TradeAccount.hash_trade_group.Clear();
                        ConnectionWindow.connDatas.Clear();
                        ConnectionWindow.connDatas_login.Clear();
                        // Removes the account rows built into page3 and page4.
                        page3.stackPanel1.Children.Clear();
                        page3.stackPanel2.Children.Clear();
                        page4.stackPanel1.Children.Clear();

                        // Windows are hidden rather than closed, so their references stay non-null
                        // after the disconnect.
                        if (appStoreWin != null) appStoreWin.Hide();
                        if (connWin != null) connWin.Hide();
                        if (helpWin != null) helpWin.Hide();
                        if (settingWin != null) settingWin.Hide();
                        if (tradeAccountGroupWin != null) tradeAccountGroupWin.Hide();
                        if (announceWin != null) announceWin.Hide();
                        if (quoteWin != null) quoteWin.Hide();
                        if (priceWin != null) priceWin.Hide();
                        if (riskWin != null) riskWin.Hide();
                        if (mcgoWin != null) mcgoWin.Hide();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                // Queued last, so the login item becomes usable again only after the cleanup job
                // above has run.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        loginMenuItem.Enabled = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public static void GetMCDRM()
        {
            // Sends command 2 with the string MC_DRM. The result object is passed by reference but
            // is not read here; only the request time is traced.
            try
            {
                object result = "";
                memberAPI.DoSomething(2, 0, "MC_DRM", ref result);
                Trace.WriteLine("memberAPI query MC_DRM " + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        public static void GetTradePassword()
        {
            // Stores the raw TradePassword service text for the substring checks in
            // ShowTradePasswordWindow. If memberAPI is null this is skipped and the previous value
            // stays.
            try
            {
                if (memberAPI != null)
                {
                    TradePassword = memberAPI.GetGeneralService("TradePassword");
                    // Only the arrival is traced, never the value itself.
                    Trace.WriteLine("TradePassword received");
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        public static void ShowTradePasswordWindow(string broker_acc, bool forceToShow = false)
        {
            // Opens at most one password window per broker account, tracked in
            // list_TradePasswordWindow. With forceToShow, a window opens whatever TradePassword
            // holds; otherwise one opens only when broker_acc does not occur in TradePassword.
            // Example: if TradePassword contains "B2", a call for "B2" does nothing unless it is
            // forced.
            try
            {
                if (forceToShow)
                {
                    foreach (TradePasswordWindow item in list_TradePasswordWindow)
                    {
                        // If a window for this account already exists, the call ends without
                        // activating it.
                        if (item.m_broker_account == broker_acc) return;
                    }
                    {
                        TradePasswordWindow ui = new TradePasswordWindow();
                        list_TradePasswordWindow.Add(ui);
                        // The account is recorded on the window before it is shown, so the next
                        // duplicate check already matches it.
                        ui.m_broker_account = broker_acc;
                        ui.Show();
                        ui.Activate();
                    }
                }
                else if (!TradePassword.Contains(broker_acc))
                {
                    // Same duplicate check and window creation as in the forced branch above.
                    foreach (TradePasswordWindow item in list_TradePasswordWindow)
                    {
                        if (item.m_broker_account == broker_acc) return;
                    }
                    {
                        TradePasswordWindow ui = new TradePasswordWindow();
                        list_TradePasswordWindow.Add(ui);
                        ui.m_broker_account = broker_acc;
                        ui.Show();
                        ui.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Logs every message, then handles it on a new thread so the API callback returns at
            // once. MsgType 2 shows result dialogs for codes 8 and 9, type 3 parses popup XML,
            // type 5 sets StatusBar.TCPing, and type 9 reads login services or finishes login.
            // Anything that creates windows is sent back to this control's dispatcher. Other work,
            // such as the service reads and AfterLoginReady, runs on the new thread.
            Func.SystemLogger(Define.LogStatus.DEBUG, this, string.Format("[memberAPI_OnCommandMsg] MsgType={0}, MsgCode={1}, MsgString={2}", MsgType, MsgCode, MsgString));

            // A fresh thread is started for each message, so two messages can be handled at the
            // same time with no fixed order between them.
            Thread t = new Thread(delegate()
            {
                try
                {
                    switch (MsgType)
                    {
                        case 2:
                            switch (MsgCode)
                            {
                                case 8:     //更改密碼 8
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                    {
                                        try
                                        {
                                            // MsgString is read as a Boolean. An empty string
                                            // counts as false, and text that is not "True" or
                                            // "False" makes bool.Parse throw into the catch. True
                                            // shows dialog 8 and false shows dialog -1; both are
                                            // modeless and centred.
                                            bool result = false;
                                            string xml = MsgString;
                                            if (xml != "") result = bool.Parse(xml);
                                            if (result)
                                            {
                                                DialogWindow dialog = new DialogWindow(MsgCode, false, "", "", MainWindowPostfix == "4");
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                dialog.ShowInTaskbar = true;
                                                dialog.Owner = Prop.MainWindow;
                                                dialog.Title = "";
                                                dialog.Show();
                                            }
                                            else
                                            {
                                                DialogWindow dialog = new DialogWindow(-1, false, "", "", MainWindowPostfix == "4");
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                dialog.ShowInTaskbar = true;
                                                dialog.Owner = Prop.MainWindow;
                                                dialog.Title = "";
                                                dialog.Show();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    });
                                    break;
                                case 9: //強制下線 9
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                    {
                                        try
                                        {
                                            // Same parsing as code 8, but here the dialogs are
                                            // modal. A failing owner assignment falls back to a
                                            // standalone, centred, titled window, as in
                                            // CheckAliveOrderFromTCore.
                                            bool result = false;
                                            string xml = MsgString;
                                            if (xml != "") result = bool.Parse(xml);

                                            DialogWindow dialog;
                                            if (result)
                                            {
                                                dialog = new DialogWindow(MsgCode, false, "", "", true);
                                                try
                                                {
                                                    dialog.Owner = Prop.MainWindow;
                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    dialog.ShowInTaskbar = true;
                                                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                                }

                                                dialog.ShowDialog();
                                                // A false result makes the UI thread sleep one
                                                // second before this dispatcher job returns.
                                                if (!(bool)dialog.DialogResult)
                                                {
                                                    //When X buttom pressed. 連線數
                                                    Thread.Sleep(1000);
                                                }
                                            }
                                            else
                                            {
                                                dialog = new DialogWindow(-1, false, "", "", true);
                                                try
                                                {
                                                    dialog.Owner = Prop.MainWindow;
                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    dialog.ShowInTaskbar = true;
                                                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                                }

                                                dialog.ShowDialog();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    });
                                    break;
                            }
                            break;
                        case 3:
                            // Popup defaults: zero size and flags and type "Normal", used when the
                            // XML leaves those elements out.
                            int width = 0;
                            int height = 0;
                            int autoanimate = 0;
                            int nonactive = 0;
                            string type = "Normal";
                            try
                            {
                                // Parses MsgString with external resource resolution turned off.
                                // The root is expected to be PopUpWindow with Title and Column
                                // children. If Column is missing, reading ChildNodes throws and
                                // the outer catch logs it.
                                XmlDocument xmldoc = new XmlDocument();
                                xmldoc.XmlResolver = null;
                                xmldoc.LoadXml(MsgString);

                                XmlNode title = xmldoc.SelectSingleNode("/PopUpWindow/Title");
                                XmlNodeList n = xmldoc.SelectSingleNode("/PopUpWindow/Column").ChildNodes;
                                // Reads the known Column children by name and ignores unknown
                                // ones. A non-integer Width, Height, AutoAnimate or NonActive
                                // throws into the catch, and no popup is shown.
                                foreach (XmlNode item in n)
                                {
                                    if (item.Name == "Width")
                                    {
                                        width = int.Parse(item.InnerText);
                                    }
                                    else if (item.Name == "Height")
                                    {
                                        height = int.Parse(item.InnerText);
                                    }
                                    else if (item.Name == "AutoAnimate")
                                    {
                                        autoanimate = int.Parse(item.InnerText);
                                    }
                                    else if (item.Name == "NonActive")
                                    {
                                        nonactive = int.Parse(item.InnerText);
                                    }
                                    else if (item.Name == "Type")
                                    {
                                        type = item.InnerText;
                                    }
                                }

                                // Scans the document's top-level nodes for elements named NM.
                                XmlNodeList x = xmldoc.ChildNodes;
                                string dialogMessage = "";

                                bool needReceiveDWF = false;
                                foreach (XmlNode item in x)
                                {
                                    if (item.Name == "NM")
                                    {
                                        // The first NM's build_time sets Prop.BuildDate, converted
                                        // to UTC, but only while it is still DateTime.MinValue;
                                        // later messages never overwrite it.
                                        XmlNode buildTime = item.SelectSingleNode("build_time");
                                        if (buildTime != null)
                                        {
                                            DateTime dt;
                                            if (DateTime.TryParse(buildTime.InnerText, out dt))
                                            {
                                                if (Prop.BuildDate == DateTime.MinValue)
                                                {
                                                    Prop.BuildDate = dt.ToUniversalTime();
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                                // Builds the dialog text from each NM. Reason "1" marks an update:
                                // it appends the current host version and the message, and sets
                                // Common.tcore_update. Any other reason appends the message
                                // followed by a newline, and an NM without a reason adds nothing.
                                // Example: reason "2" with message "Hi" gives "Hi" plus a newline.
                                foreach (XmlNode item in x)
                                {
                                    if (item.Name == "NM")
                                    {
                                        XmlNode reason = item.SelectSingleNode("reason");
                                        XmlNode message = item.SelectSingleNode("message");
                                        if (reason != null)
                                        {
                                            if (reason.InnerText == "1")
                                            {
                                                needReceiveDWF = true;
                                                dialogMessage += "TCore version = " + Prop.QHostVersion;
                                                if (message != null)
                                                {
                                                    dialogMessage = dialogMessage + Environment.NewLine + message.InnerText;
                                                }
                                                Common.tcore_update = true;
                                            }
                                            else
                                            {
                                                if (message != null)
                                                {
                                                    dialogMessage += message.InnerText + Environment.NewLine;
                                                }
                                            }
                                        }
                                    }
                                }
                                // One of three outcomes: an update prompt if a reason-1 NM was
                                // seen, an information dialog for other collected text, or
                                // otherwise a balloon popup built from the Column values.
                                if (dialogMessage != "")
                                {
                                    if (needReceiveDWF)
                                    {
                                        //Last i4connect message
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                        {
                                            try
                                            {
                                                // Modal update prompt built from resources APPM.k103
                                                // and APPM.k104; a false result simply closes it.
                                                DialogWindow dialog = new DialogWindow(0, false, Func.GetResource("APPM.k103", null).ToString(), Func.GetResource("APPM.k104", null).ToString(), false);
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                dialog.ShowInTaskbar = true;
                                                dialog.Owner = Prop.MainWindow;
                                                dialog.Title = Func.GetResource("App.LoginWindowTitle", "").ToString();
                                                dialog.ShowDialog();

                                                if (!(bool)dialog.DialogResult)
                                                {
                                                    dialog.Close();
                                                }
                                                else
                                                {
                                                    //反轉檔
                                                    Common.tcore_path = OnLineUpdate.DoUpdate();
                                                    // A true result runs OnLineUpdate.DoUpdate, and an
                                                    // empty returned path stops the update here before
                                                    // anything is launched or stored.
                                                    if (Common.tcore_path == "") return;
                                                    // The host restart is queued on the ULTRA_GO_NEW_AMS
                                                    // instance's own dispatcher.
                                                    ULTRA_GO_NEW_AMS.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                                    {
                                                        ULTRA_GO_NEW_AMS.self.ExecuteQHostAppNew();
                                                    });
                                                    // Records the current host version under the
                                                    // QuoteHost_<culture>_TVersion global setting.
                                                    Func.SetAppGlobalPermanentData("QuoteHost_" + Prop.AppCulture + "_TVersion", Prop.QHostVersion, false, null);
                                                    Prop.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                                    {
                                                        DialogWindow dialog2 = new DialogWindow(16, false, "", Func.GetResource("APPM.k105", null).ToString(), false);
                                                        dialog2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                        dialog2.ShowInTaskbar = true;
                                                        dialog2.Owner = Prop.MainWindow;
                                                        dialog2.Title = Func.GetResource("App.LoginWindowTitle", "").ToString();
                                                        dialog2.ShowDialog();

                                                        // When the follow-up dialog ends false,
                                                        // I4Connect.exe under the QuoteHost folder of
                                                        // tcore_path is started with
                                                        // Setting.I4ConnectCommandline plus " -C".
                                                        if (!(bool)dialog2.DialogResult)
                                                        {
                                                            System.Diagnostics.Process.Start(Common.tcore_path + "\\QuoteHost\\I4Connect.exe", Setting.I4ConnectCommandline + " -C");
                                                        }
                                                    });
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        });

                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                        {
                                            try
                                            {
                                                // Text that is not about an update is shown in a
                                                // modeless dialog, with resource APPM.k003 and the
                                                // collected text as its arguments.
                                                DialogWindow dialog = new DialogWindow(0, false, Func.GetResource("APPM.k003", null).ToString(), dialogMessage, false);
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                dialog.ShowInTaskbar = true;
                                                dialog.Title = Func.GetResource("App.LoginWindowTitle", "").ToString();
                                                dialog.Owner = Prop.MainWindow;
                                                dialog.Show();
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        });
                                    }
                                }
                                else if (needReceiveDWF == false)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                    {
                                        try
                                        {
                                            // Type "WindowRiskSetting" suppresses the balloon. Any
                                            // other type shows a NotifyBalloonWindow with the
                                            // parsed size and flags, the title's inner XML and the
                                            // Column nodes. The flags go through uint.Parse of
                                            // their text, so a negative value throws into this
                                            // catch.
                                            if (type != "WindowRiskSetting")
                                            {
                                                NotifyBalloonWindow window = new NotifyBalloonWindow(width, height, uint.Parse(autoanimate.ToString()), uint.Parse(nonactive.ToString()), title.InnerXml, n);
                                                window.Show();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        case 5:     //MC_LINK
                            // Codes 1 and 2 set StatusBar.TCPing to 1 and 0; other codes are
                            // ignored.
                            switch (MsgCode)
                            {
                                case 1:
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[memberAPI_OnCommandMsg] TCore MC_LINK:201");
                                    StatusBar.TCPing = 1;
                                    break;
                                case 2:
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[memberAPI_OnCommandMsg] TCore MC_LINK:202");
                                    StatusBar.TCPing = 0;
                                    break;
                            }
                            break;
                        case 9:     //token
                            switch (MsgCode)
                            {
                                case 1: //代理階層 TCore 9.1 得到 ID_TYPE後 (player不用特別執行)，就得到 主畫面
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[memberAPI_OnCommandMsg] TCore TOKEN:1");
                                    // The listed codes need no action. Any other MsgString reads
                                    // MEMBER_ID, Master and Lang from the API into Common.pipi,
                                    // Common.master and url_locale.
                                    switch (MsgString)
                                    {
                                        case "601":
                                            break;
                                        case "602":
                                            break;
                                        case "644":
                                            break;
                                        case "650":
                                            break;
                                        case "651":
                                            break;
                                        case "621":
                                            break;
                                        default:
                                            Common.pipi = memberAPI.GetGeneralService("MEMBER_ID");
                                            Common.master = memberAPI.GetGeneralService("Master");
                                            url_locale = memberAPI.GetGeneralService("Lang");
                                            break;
                                    }
                                    break;
                                case 2: //登入完成，系統就緒
                                    // Also reached directly from memberAPI_OnMemberStatus when
                                    // KillTCore is "0". In both cases AfterLoginReady runs on a
                                    // background thread, not on the dispatcher.
                                    AfterLoginReady();
                                    break;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            // A single-threaded apartment lets code on this thread create COM or WPF objects that
            // require STA.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }
        private void QuoteAdvAPI_OnStatusInfoUpdate(string bstrType, int Status)
        {
            // Forwards the named status and its code to the status-bar light on the UI thread.
            // Nothing happens if no status bar exists.
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAdvAPI_OnStatusInfoUpdate] bstrType=" + bstrType + " Status=" + Status);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                try
                {
                    if (StatusBar.self != null)
                    {
                        StatusBar.self.SetLightColor(bstrType, Status);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        private void browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Copies the loaded page's title into WebWin through the late-bound document object.
            // If the document has no Title member, the runtime binder throws and the error is
            // logged.
            try
            {
                System.Windows.Controls.WebBrowser browser = sender as System.Windows.Controls.WebBrowser;
                if (browser != null)
                {
                    dynamic doc = browser.Document;
                    WebWin.Title = doc.Title;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ShowWebPage(Window owner,string url, bool needRedirect)
        {
            // An empty URL does nothing. A URL with the ex: prefix is opened through the shell,
            // falling back to iexplore if the shell launch throws. Any other URL may be rewritten
            // by GetUrl, gets [LOCALE] replaced, and loads in a new modal window owned by owner.
            try
            {               
                if (url == "")
                {
                    return;
                }
                if (url.StartsWith("ex:"))
                {
                    // Strips the ex: marker; for example "ex:report.htm" becomes "report.htm".
                    url = url.Replace("ex:", "");
                    try
                    {
                        System.Diagnostics.Process.Start(new ProcessStartInfo(url));
                    }
                    catch (Exception)
                    {
                        System.Diagnostics.Process.Start("iexplore", url);
                    }
                }
                else
                {
                    // Redirection is applied only when the caller asks for it and the global
                    // ReDirUrl setting is non-empty.
                    string redir = Func.GetAppGlobalPermanentData("ReDirUrl", "", false);
                    if (needRedirect && redir != "")
                    {
                        url = GetUrl(url);
                    }
                    // If url_locale is still null because no Lang has been received yet,
                    // String.Replace simply removes the [LOCALE] placeholder.
                    url = url.Replace("[LOCALE]", url_locale);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowWebPage] use WebBroswer");

                    // The field is reassigned on each call, and both browser handlers below read
                    // this field.
                    WebWin = new Window();
                    WebWin.Owner = owner;
                    WebWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    WebWin.Width = WebBrowserWindowWidth;
                    WebWin.Height = WebBrowserWindowHeight;

                    //Apply the icon
                    WebWin.Icon = System.Windows.Application.Current.MainWindow.Icon;
                    
                    System.Windows.Controls.WebBrowser browser = new System.Windows.Controls.WebBrowser();
                    browser.Navigate(url);
                    // The hook closes WebWin once the browser's native window is destroyed.
                    browser.MessageHook += new System.Windows.Interop.HwndSourceHook(browser_MessageHook);
                    browser.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(browser_LoadCompleted);
                    WebWin.Content = browser;
                    // Blocks until the web window closes.
                    WebWin.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Watches the hosted browser's window messages. On WM_NCDESTROY, the last message a native
        /// window receives, it closes the web window as well. handled is left false, so normal
        /// processing continues.
        /// </summary>
        private IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_NCDESTROY = 0x0082;
            if (msg == WM_NCDESTROY)
            {
                WebWin.Close();
            }

            return IntPtr.Zero;
        }

        private void memberAPI_OnMemberStatus(string MemberID, int Status)
        {
            // Status 1 takes the login path on the UI thread. It sets islogined, adds a simulation
            // suffix to the main title, records login_id, stores login properties, blocks system
            // suspend, updates the user info and applies the lock. It can also fire the ready
            // message and run a pending shortcut app, and it enables the login-only tray items.
            // Any other status clears the login state, queues the same message and status-bar
            // cleanup as a disconnect, and then sends CMLogOut.
            Trace.WriteLine(string.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", MemberID, Status));
            Func.SystemLogger(Define.LogStatus.DEBUG, this, string.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", MemberID, Status));
            if (Status == 1)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        islogined = true;
                        object obj = Prop.MainWindow.FindName("I4F_MainWindowTitle");
                        if (obj != null)
                        {
                            System.Windows.Controls.Label lb = obj as System.Windows.Controls.Label;
                            if (lb != null)
                            {
                                lb.Content = Prop.MainWindowTitle;
                                string sessionType = Func.GetAppGlobalPermanentData("SessionType", "", false);
                                // LoginMCPRO 2 wins over a SIM session type. Both append a suffix
                                // resource whose default text is "(SIM)".
                                if (Common.LoginMCPRO == 2)
                                {
                                    lb.Content = lb.Content + Func.GetResource("TCoreLogin.k048", "(SIM)").ToString();
                                }
                                else if (sessionType == "SIM")
                                {
                                    lb.Content = lb.Content + Func.GetResource("CommonControl.k01", "(SIM)").ToString();
                                }
                            }
                        }

                        // When tac_server does not start with http:, the id comes from MemberID
                        // and the login details are stored. Otherwise login_id is Common.id and
                        // nothing is stored.
                        if (!Common.tac_server.StartsWith("http:"))
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, Common.tac_server);
                            login_id = MemberID;
                            if (MainWindowPostfix == "4")
                            {
                                if (StatusBar.self != null)
                                {
                                    StatusBar.self.ChangeLoginID(login_id);
                                }
                            }

                            Func.SetAppCommonProperty("TACServerName", Common.tac_server_name);

                            //store login info
                            try
                            {
                                // Any exception in this block is ignored, so the password and
                                // suspend steps below still run.
                                Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString());
                                if (Common.loginType == 0)
                                {
                                    Func.SetAppCommonProperty("LoginType", "0");
                                    // Without a ThirdParty setting, MemberID is stored unless it
                                    // is Quote_Only. With ThirdParty set, the id from
                                    // Common.loginData is stored instead.
                                    if (Func.GetAppGlobalPermanentData("ThirdParty", "", false) == "")
                                    {
                                        //0 MemberID==Quote_Only when QS use "Quote on TP"
                                        if (MemberID != "Quote_Only")
                                        {
                                            Func.SetAppCommonProperty("MemberID", MemberID);
                                        }
                                    }
                                    else
                                    {
                                        Func.SetAppCommonProperty("MemberID", Common.loginData.Id);
                                    }
                                    Func.SetAppCommonProperty("MobileSection", "");
                                }
                                else if (Common.loginType == 1)
                                {
                                    Func.SetAppCommonProperty("LoginType", "1");
                                    Func.SetAppCommonProperty("MemberID", Common.loginData.Id);
                                    // Stores the section name found in list_mobile_section by the
                                    // stored section index.
                                    Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection]);
                                }
                            }
                            catch (Exception) { }

                            // Password values are stored only when RememberPwd is "1", an MD5
                            // value exists, and the account is not Quote_Only.
                            if ((Func.GetAppCommonProperty("RememberPwd", "0")).ToString() == "1" && Common.pwd_md5 != "" && MemberID != "Quote_Only")
                            {
                                Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5);
                                Func.SetAppCommonProperty("MemberPwd2", Common.pwd_rsa);
                            }

                            // LoginMCPRO 2 wipes the stored id and both password values,
                            // overriding whatever was just saved above.
                            if (Common.LoginMCPRO == 2)
                            {
                                Func.SetAppCommonProperty("MemberID", "");
                                Func.SetAppCommonProperty("MemberPwd", "");
                                Func.SetAppCommonProperty("MemberPwd2", "");
                            }
                        }
                        else
                        {
                            login_id = Common.id;
                            if (MainWindowPostfix == "4")
                            {
                                if (StatusBar.self != null)
                                {
                                    StatusBar.self.ChangeLoginID(login_id);
                                }
                            }
                        }
                        // Prevents system suspend while logged in; released again on logout or
                        // disconnect.
                        Setting.SetNoSystemSuspend();
                        if (UserInfo.self != null)
                        {
                            // loginType 0 shows login_id and other types show Common.id; the menu
                            // text below follows the same rule.
                            if (Common.loginType == 0)
                            {
                                UserInfo.self.ChangeLoginID(login_id);
                            }
                            else
                            {
                                UserInfo.self.ChangeLoginID(Common.id);
                            }
                        }

                        if (Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "0")
                        {
                            // With KillTCore "0" the core was already running and ready, so the
                            // handler is given its ready message (9.2) directly.
                            memberAPI_OnCommandMsg(9, 2, "");
                        }

                        // Re-applies the lock settings on every login.
                        DoLock();

                        if (Common.loginType == 0)
                        {
                            loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString() + " (" + login_id + ")";
                        }
                        else
                        {
                            loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString() + " (" + Common.id + ")";
                        }
                        // Tag "unlock" items are hidden and every other tagged item is shown;
                        // untagged items keep their state.
                        if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                        {
                            foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                            {
                                if (item is ToolStripMenuItem)
                                {
                                    ToolStripMenuItem mItem = item as ToolStripMenuItem;
                                    if (mItem.Tag != null)
                                    {
                                        if (mItem.Tag.ToString() == "unlock")
                                        {
                                            mItem.Visible = false;
                                        }
                                        else
                                        {
                                            mItem.Visible = true;
                                        }
                                    }
                                }
                            }
                        }

                        // Enables the Tag "1" to "5" items that AfterTCoreDisconnected disabled.
                        foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                        {
                            if (item is ToolStripMenuItem)
                            {
                                ToolStripMenuItem mItem = item as ToolStripMenuItem;
                                if (mItem.Tag != null)
                                {
                                    if (mItem.Tag.ToString() == "1" || mItem.Tag.ToString() == "2" || mItem.Tag.ToString() == "3" || mItem.Tag.ToString() == "4" || mItem.Tag.ToString() == "5")
                                    {
                                        mItem.Enabled = true;
                                    }
                                }
                            }
                        }

                        // A pending shortcut app runs only once: the flag is cleared before the
                        // launch and the id after it.
                        if (runAppFromShortcut && appid_shortcut != "")
                        {
                            runAppFromShortcut = false;
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecRunAsApp] 3");
                            ExecRunAsApp(appid_shortcut, "", true);
                            appid_shortcut = "";
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
            }
            else
            {
                // Cleared on the callback thread before any of the queued UI jobs run, so those
                // jobs see the logged-out state.
                islogined = false;
                login_id = "";
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        MainContent.messageBoxContainer.msg_stackPanel.Children.Clear();
                        if (announceWin != null)
                        {
                            announceWin.ClearMessage();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                if (MainWindowPostfix == "4")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        try
                        {
                            if (StatusBar.self != null)
                            {
                                StatusBar.self.ChangeLoginID(login_id);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
                // Allows system suspend again, the counterpart of SetNoSystemSuspend in the login
                // branch.
                Setting.DisableNoSystemSuspend();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        // Only the menu text is reset here. Unlike a disconnect, the tray items,
                        // pages, caches and windows are left as they are.
                        loginMenuItem.Text = Func.GetResource("APPM.k807", null).ToString();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                // Sends a CMLogOut message carrying "ClearQuoteList" to the other components.
                Func.SendMessage(this, Define.MessageType.CMLogOut, null, "ClearQuoteList");
            }
        }
    }

}
