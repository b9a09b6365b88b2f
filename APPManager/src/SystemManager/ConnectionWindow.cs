/*
 * Shows trade accounts in two sorted, filterable grids and runs login, logout, deletion, password
 * change, settings, auto-login, settlement-check and quote-source actions for the account bound to
 * each row's control. The static collections connDatas_login and connDatas are shared with outside
 * code. UpdateDataStatus moves items between them by Status, and RefreshView re-sorts both views
 * after changes. RefreshView goes through the static self, so a window must have been constructed
 * before it is called. Closing is cancelled and turned into Hide, so the single instance stays
 * alive and can be shown again. Ctrl+F toggles a filter box whose text narrows both views by
 * account ID or name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;
using I4Framework.Define;
using System.ComponentModel;
using System.IO; 

namespace APPManager.SystemManager
{
    /// <summary>
    /// ConnectionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Set by the constructor to the most recently built instance. The static RefreshView
        /// reaches the grids through it, so calling RefreshView before any window exists throws
        /// inside its try block, and the error is only logged.
        /// </summary>
        public static ConnectionWindow self = null;

        public ConnectionWindow()
        {
            InitializeComponent();
            self = this;

            // Both views sort the same way: Status descending first, then broker name, inventor
            // name and inventor ID ascending. For example, a Status 2 row lists above a Status 1
            // row whatever their names. The views wrap the shared static collections, so items
            // added or removed there appear in or vanish from the grids.
            view_login = new ListCollectionView(connDatas_login);
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("Status", ListSortDirection.Descending));
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("BrokerName", ListSortDirection.Ascending));
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorName", ListSortDirection.Ascending));
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorID", ListSortDirection.Ascending));
            dataGrid_login.ItemsSource = view_login;

            view = new ListCollectionView(connDatas);
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Status", ListSortDirection.Descending));
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("BrokerName", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorName", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorID", ListSortDirection.Ascending));
            dataGrid.ItemsSource = view;

            // Closing is intercepted so the window is hidden instead of destroyed.
            // ConnectionWindow_Closing cancels it.
            this.Closing += new CancelEventHandler(ConnectionWindow_Closing);
            this.Loaded += new RoutedEventHandler(ConnectionWindow_Loaded);

            Icon = Prop.MainWindow.Icon;
            if (MainContent.AppExtendedResources == "Dark")
            {
                // The style is swapped before the explicit OnApplyTemplate call below, so the
                // close button and title bar handlers are looked up in the replaced template.
                this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
            }
            // Hooks the close button and title bar by part name. Any part that GetTemplateChild
            // cannot find at this point is simply not hooked in this call.
            OnApplyTemplate();

            String OpenAccountUrl = Func.GetAppGlobalPermanentData("OpenAccountUrl", "", false);
            String BrokerListUrl  = Func.GetAppGlobalPermanentData("BrokerListUrl", "", false);
            // The add button is hidden only when both stored URLs are empty. If either URL is set,
            // it stays visible.
            if (OpenAccountUrl == "" && BrokerListUrl == "")
            {
                btn_add.Visibility = Visibility.Collapsed;
            }

            // These two handlers keep at most one row selected across the two grids.
            dataGrid_login.SelectionChanged += new SelectionChangedEventHandler(dataGrid_login_SelectionChanged);
            dataGrid.SelectionChanged += new SelectionChangedEventHandler(dataGrid_SelectionChanged);

            // For these two version types the add button is hidden regardless of the URL check
            // above. It is shown again only when the stored system name starts with the prefix
            // tested here.
            if (Common.version_type == Common.VersionType.EvviViaOEM || Common.version_type == Common.VersionType.SolviTec)
            {
                btn_add.Visibility = Visibility.Collapsed;
                if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("GALAXY"))
                { 
                    btn_add.Visibility = Visibility.Visible;
                }
            }

            this.KeyDown += ConnectionWindow_KeyDown;
        }

        private void ConnectionWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Ctrl state is read from the global keyboard, so either Ctrl key combined with F
                // toggles the filter bar.
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    if (e.Key == System.Windows.Input.Key.F)
                    {
                        if (this.stackPanel_filter.Visibility == System.Windows.Visibility.Visible)
                        {
                            this.stackPanel_filter.Visibility = System.Windows.Visibility.Collapsed;
                            // Clearing the text fires textBox_filter_TextChanged, which removes
                            // the filters from both views. Hiding the bar therefore also shows
                            // every row again.
                            this.textBox_filter.Text = "";
                        }
                        else
                        {
                            this.stackPanel_filter.Visibility = System.Windows.Visibility.Visible;
                            this.textBox_filter.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (dataGrid.SelectedItem != null)
                {
                    // Clearing the other grid's selection fires its SelectionChanged handler. That
                    // handler sees a null SelectedItem and does nothing, so the two handlers never
                    // bounce off each other.
                    dataGrid_login.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void dataGrid_login_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (dataGrid_login.SelectedItem != null)
                {
                    dataGrid.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            Button button_close = GetTemplateChild("PART_Close") as Button;
            if (button_close != null)
            {
                // The close part hides the window instead of closing it; see btn_close_Click.
                button_close.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border moveBorder = GetTemplateChild("PART_TITLEBAR") as Border;

            if (moveBorder != null)
            {
                moveBorder.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides the window and returns focus to the main window. The image close path and the
            // Escape key only hide.
            Hide();
            Application.Current.MainWindow.Activate();
        }

        void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held down, which is why it is wired only to
            // MouseLeftButtonDown handlers.
            DragMove();
        }

        /// <summary>
        /// Shared static row lists behind the two grids. UpdateDataStatus keeps Status 0 items in
        /// connDatas and Status 1 or 2 items in connDatas_login. Items with any other Status stay
        /// in whichever list they were added to.
        /// </summary>
        public static ObservableCollection<ConnectionData> connDatas_login = new ObservableCollection<ConnectionData>();
        public static ObservableCollection<ConnectionData> connDatas = new ObservableCollection<ConnectionData>();
        /// <summary>
        /// Null until the constructor builds the views. RefreshView checks for null before
        /// refreshing.
        /// </summary>
        public static ListCollectionView view = null;
        public static ListCollectionView view_login = null;

        //更新交易帳戶登入狀態
        public static void UpdateDataStatus()
        {
            // Each pass walks a ToList snapshot, so removing and adding items does not break
            // enumeration of the ObservableCollection. The first pass moves only Status 0 items
            // into connDatas, and the second moves only Status 1 or 2 items out of it, so nothing
            // moved by the first pass is moved back. Example: a Status 2 item sitting in connDatas
            // is removed and appended to connDatas_login, and the view then places it by the sort
            // order.
            try
            {
                //update dategrid_login
                foreach (var item in connDatas_login.ToList())
                {
                    // Skips snapshot items that are no longer in the collection.
                    if (connDatas_login.Contains(item))
                    {
                        if (item.Status == 0)
                        {
                            connDatas_login.Remove(item);
                            connDatas.Add(item);
                        }
                    }
                }

                //update datagrid
                foreach (var item in connDatas.ToList())
                {
                    if (connDatas.Contains(item))
                    {
                        if (item.Status == 1 || item.Status == 2)
                        {
                            connDatas.Remove(item);
                            connDatas_login.Add(item);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current,ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //重新刷新view
        public static void RefreshView()
        {
            try
            {
                // Open edits are committed before the refresh because ListCollectionView.Refresh
                // refuses to run while an item edit is in progress. Each grid gets two CommitEdit
                // calls so that both a cell-level and a row-level pending edit get committed.
                self.dataGrid_login.CommitEdit();
                self.dataGrid_login.CommitEdit();
                self.dataGrid.CommitEdit();
                self.dataGrid.CommitEdit();

                // Refresh re-applies the sort and filter, so rows whose Status or names changed
                // are placed again.
                if (view_login != null)
                    view_login.Refresh();
                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainContent.ReadTradeAccountRememberPwd();
            Icon = Prop.MainWindow.Icon;
        }

        private void image_close_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Used by the close image and, through Window_KeyDown, by the Escape key. It ignores
            // its arguments.
            Hide();
        }

        private void border_title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        void ConnectionWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            // Cancelling keeps the instance and its static collections alive. The window can be
            // shown again later, and self stays valid.
            e.Cancel = true;
        }

        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row's buttons carry the row's ConnectionData in Tag. Connect and disconnect
                // both call DoLogInOut, which chooses the action from Status rather than from
                // which button was pressed.
                ConnectionData data = (sender as Button).Tag as ConnectionData;
                if (data != null)
                {
                    DoLogInOut(data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_disconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectionData data = (sender as Button).Tag as ConnectionData;
                if (data != null)
                {
                    DoLogInOut(data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Status 2 logs out and Status 0 logs in. Any other Status, such as 1, skips both branches
        /// and only reaches the password clearing at the end. For a login, the password comes first
        /// from data.Password. If that is empty, the saved password is fetched, but only for
        /// remembered accounts or broker IDs starting with the prefix tested below. If the password
        /// is still empty, the settings dialog is opened with its login button shown.
        /// </summary>
        public void DoLogInOut(ConnectionData data)
        {
            try
            {
                if (data.Status == 2)
                {
                    MainContent.TradeAccountAPI.Logout(data.SelectBrokerID, data.InventorID);
                }
                else if (data.Status == 0)
                {
                    string password = "";
                    if (data.Password != null) password = data.Password;
                    // The fixed placeholder string is treated as no password, so the saved
                    // password can be fetched instead.
                    if (password == "xxxxxxxxxx") password = "";

                    if (password == "")
                    {
                        // Remembered-password keys have the form SelectBrokerID-InventorID. For
                        // example, broker "B1" and investor "123" give "B1-123".
                        if (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID) || data.SelectBrokerID.ToUpper().StartsWith("ALGO"))
                        {
                            password = MainContent.TradeAccountAPI.GetAccountPassword(data.SelectBrokerID, data.InventorID);
                        }
                    }
                    if (password == "")
                    {
                        // When Common.loginData.NewPwd is not empty, no dialog is shown and no
                        // login is attempted for an account without a password.
                        if (Common.loginData.NewPwd == "")
                        {
                            ConnectSettingWindow window = new ConnectSettingWindow(data);
                            window.Owner = this;
                            window.btn_login.Visibility = Visibility.Visible;
                            window.ShowDialog();
                            // Runs only after the modal dialog has closed, because ShowDialog
                            // blocks until then.
                            MainContent.GrayWindow(false);
                        }
                    }
                    else
                    {
                        MainContent.TradeAccountAPI.Login(data.SelectBrokerID, data.InventorID, password, 0);
                        Func.SystemLogger(LogStatus.Normal, this, "TradeAccountAPI.Login BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
                        // The window is brought back to the front after the login request is sent.
                        this.Activate();
                    }
                }
                
                // Runs after every branch, including logout. Accounts that are not remembered get
                // their row password cleared, so a typed or fetched password is not kept on the
                // data object.
                if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                {
                    data.Password = "";
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_delete_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ConnectionData data = (sender as Image).Tag as ConnectionData;
                if (data != null)
                {
                    // Asks for confirmation first, and the account is removed only if the dialog
                    // result is true. The key uses BrokerID, not the SelectBrokerID used for
                    // login. The row itself is not removed from the collections here.
                    DialogWindow window = new DialogWindow(35, true, "", "", true);
                    window.Owner = this;
                    window.ShowDialog();
                    if (window.DialogResult != null && window.DialogResult == true)
                    {
                        MainContent.memberAPI.RemoveTradeAccount(data.BrokerID, data.InventorID);
                        Func.SystemLogger(LogStatus.Normal, this, "memberAPI.RemoveTradeAccount BrokerID=" + data.BrokerID + " InvestorID=" + data.InventorID);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_changePwd_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ConnectionData data = (sender as Image).Tag as ConnectionData;
                if (data != null)
                {
                    DialogWindow_ChangePassword window = new DialogWindow_ChangePassword(0);
                    // The label has the form BrokerName:SelectBrokerID-InventorID, for example
                    // "N:B1-123".
                    window.m_broker_account = data.BrokerName + ":" + data.SelectBrokerID + "-" + data.InventorID;
                    // The resource lookup supplies the second argument as the text when the key is
                    // not found.
                    window.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString();
                    window.text_title.Text = window.Title;
                    window.Owner = this;
                    window.ShowInTaskbar = false;
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_setting_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ConnectionData data = (sender as Image).Tag as ConnectionData;
                if (data != null)
                {
                    // Unlike the dialog opened from DoLogInOut, the login button keeps its default
                    // visibility here.
                    ConnectSettingWindow window = new ConnectSettingWindow(data);
                    window.Owner = this;
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            MainContent.OpenTradeAccount();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Keeps the row flag, the shared list and the stored file in step. The list key is
        /// BrokerID-InventorID, which uses BrokerID rather than the SelectBrokerID used by the
        /// password list.
        /// </summary>
        private void checkBox_autoCheckSettlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                if (chk.Tag != null)
                {
                    ConnectionData data = chk.Tag as ConnectionData;

                    if (chk.IsChecked == true)
                    {
                        data.AutoCheckSettlement = 1;
                        // The Contains check keeps each key in the list at most once, even if the
                        // box is clicked repeatedly.
                        if (!MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                        {
                            MainContent.list_autoCheckSettlement_account.Add(data.BrokerID + "-" + data.InventorID);
                            Func.SystemLogger(LogStatus.Normal, this, "list_autoCheckSettlement_account Add " + data.BrokerID + "-" + data.InventorID);
                        }
                    }
                    else
                    {
                        data.AutoCheckSettlement = 0;
                        if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                        {
                            MainContent.list_autoCheckSettlement_account.Remove(data.BrokerID + "-" + data.InventorID);
                            Func.SystemLogger(LogStatus.Normal, this, "list_autoCheckSettlement_account Remove " + data.BrokerID + "-" + data.InventorID);
                        }
                    }


                    //Save To File
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt");
                    // The whole list is rewritten on every click, one key per line, replacing the
                    // previous file contents. After each click the file matches the in-memory
                    // list.
                    foreach (string acc in MainContent.list_autoCheckSettlement_account)
                    {
                        writer.WriteLine(acc);
                    }
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Checking the box also adds the account to the remembered-password list and saves that
        /// list, so DoLogInOut can later fetch the saved password. Unchecking only turns auto-login
        /// off and leaves the key in the remembered list.
        /// </summary>
        private void checkBox_autoLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                if (chk.Tag != null)
                {
                    ConnectionData data = chk.Tag as ConnectionData;
                    if (data != null)
                    {
                        if (chk.IsChecked == true)
                        {
                            if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                            {
                                MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                                MainContent.SaveTradeAccountRememberPwd();
                            }
                            MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 1);
                            Func.SystemLogger(LogStatus.Normal, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 1);
                        }
                        else
                        {
                            MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);
                            Func.SystemLogger(LogStatus.Normal, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //行情來源
        private void checkBox_quoteSource_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                ConnectionData data = chk.Tag as ConnectionData;
                if (data != null)
                {
                    if (chk.IsChecked == true)
                    {
                        if (data.Status == 2)
                        {
                            string brokerid = data.SelectBrokerID;

                            int provider = 0;
                            TCQuoteAccountAPILib.QuoteItem quote = null;
                            // Keys are copied with ToList before looping. The first group that
                            // contains the broker wins, in dictionary enumeration order.
                            foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                            {
                                if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(brokerid))
                                {
                                    quote = QuoteAccountEX.dict_quote_group_id[key][brokerid];
                                    break;
                                }
                            }
                            if (quote != null)
                            {
                                // Same placeholder handling as DoLogInOut. Here, though, the
                                // fetched password is stored back into data.Password.
                                if (data.Password == null || data.Password == "" || data.Password == "xxxxxxxxxx")
                                {
                                    data.Password = MainContent.TradeAccountAPI.GetAccountPassword(data.SelectBrokerID, data.InventorID);
                                }

                                if (data.Password != null && data.Password != "")
                                {
                                    data.QuoteEnable = false;
                                    // The QuoteID is queued at most once, whatever the number of
                                    // clicks.
                                    if (!QuoteAccountEX.list_waiting_connect_quoteid.Contains(quote.QuoteID))
                                        QuoteAccountEX.list_waiting_connect_quoteid.Add(quote.QuoteID);
                                    Func.SystemLogger(LogStatus.Normal, this, "QuoteAccountAPI.LoginEX QuoteID=" + quote.QuoteID);
                                    MainContent.QuoteAccountAPI.LoginEX(quote.QuoteID, data.InventorID, data.Password, provider);
                                }
                                else
                                {
                                    // There is no usable password, so the box is reverted and no
                                    // quote login is attempted.
                                    chk.IsChecked = false;
                                }
                            }
                            else
                            {
                                chk.IsChecked = false;
                            }



                            // If the broker belongs to no group, group_id stays empty. No group
                            // key equals the empty string, so the loops below change no row.
                            string group_id = "";
                            foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                            {
                                if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(brokerid))
                                {
                                    group_id = key;
                                    break;
                                }
                            }
                            foreach (var item in connDatas.ToList())
                            {
                                if (item.Status == 2)
                                {
                                    // The break stops at the first group that contains the row's
                                    // broker. Only that group is compared with group_id, matching
                                    // the lookup used for the clicked row.
                                    foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                                    {
                                        if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(item.SelectBrokerID))
                                        {
                                            if (key == group_id)
                                            {
                                                item.QuoteEnable = false;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            foreach (var item in connDatas_login.ToList())
                            {
                                if (item.Status == 2)
                                {
                                    foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                                    {
                                        if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(item.SelectBrokerID))
                                        {
                                            if (key == group_id)
                                            {
                                                item.QuoteEnable = false;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The row is not logged in, so the check is reverted.
                            chk.IsChecked = false;
                        }
                    }
                    else
                    {
                        string brokerid = data.SelectBrokerID;
                        string group_id = "";
                        TCQuoteAccountAPILib.QuoteItem quote = null;
                        // Finds the clicked broker's quote item and group in the same way as the
                        // enabling branch. When a quote item is found, a logout is sent and the
                        // QuoteID is queued.
                        foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                        {
                            if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(brokerid))
                            {
                                quote = QuoteAccountEX.dict_quote_group_id[key][brokerid];
                                group_id = key;
                                break;
                            }
                        }
                        if (quote != null)
                        {
                            data.QuoteEnable = false;
                            if (!QuoteAccountEX.list_waiting_connect_quoteid.Contains(quote.QuoteID))
                                QuoteAccountEX.list_waiting_connect_quoteid.Add(quote.QuoteID);
                            Func.SystemLogger(LogStatus.Normal, this, "QuoteAccountAPI.Logout QuoteID=" + quote.QuoteID);
                            MainContent.QuoteAccountAPI.Logout(quote.QuoteID);
                        }

                        // This repeats the group search above and yields the same key, because
                        // both take the first group containing brokerid.
                        foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                        {
                            if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(brokerid))
                            {
                                group_id = key;
                                break;
                            }
                        }
                        foreach (var item in connDatas.ToList())
                        {
                            if (item.Status == 2)
                            {
                                foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                                {
                                    if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(item.SelectBrokerID))
                                    {
                                        if (key == group_id)
                                        {
                                            item.QuoteEnable = false;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        foreach (var item in connDatas_login.ToList())
                        {
                            if (item.Status == 2)
                            {
                                foreach (string key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                                {
                                    if (QuoteAccountEX.dict_quote_group_id[key].ContainsKey(item.SelectBrokerID))
                                    {
                                        if (key == group_id)
                                        {
                                            item.QuoteEnable = false;
                                        }
                                        break;
                                    }
                                }
                            }
                        }

                        //檢查是否有沒登行情來源 有的話則改用預設的
                        if (group_id != "")
                        {
                            quote = null;
                            foreach (TCQuoteAccountAPILib.QuoteItem quote_item in QuoteAccountEX.dict_quote_group_id[group_id].Values.ToList())
                            {
                                if (quote_item.IsDefault == 1)
                                {
                                    quote = quote_item;
                                    break;
                                }
                            }
                            if (quote != null)
                            {
                                Func.SystemLogger(LogStatus.Normal, this, "QuoteAccountAPI.LoginEX QuoteID=" + quote.QuoteID);
                                MainContent.QuoteAccountAPI.LoginEX(quote.QuoteID, "", "", 1);
                            }
                        }
                    }
                }
                else
                {
                    // The Tag held no ConnectionData, so the box is reverted.
                    chk.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // The null arguments are fine because the handler ignores them.
                image_close_MouseLeftButtonUp(null,null);
            }
        }

        private void textBox_filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text removes both filters entirely. Any other text installs new
                // predicates, so each keystroke replaces the previous filter. Assigning Filter
                // makes the view re-evaluate its rows.
                if (textBox_filter.Text == "")
                {
                    view_login.Filter = null;
                    view.Filter = null;
                }
                else
                {
                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetFilter()
        {
            if (view != null)
            {
                try
                {
                    // The text is lowercased once and captured by both predicates. Matching is a
                    // case-insensitive substring test on InventorID or InventorName. For example,
                    // "ab" matches the ID "xAB12".
                    string acc = textBox_filter.Text.ToLower();

                    view_login.Filter = item =>
                    {
                        if (acc == "") return true;
                        ConnectionData data = item as ConnectionData;
                        if (data != null)
                        {
                            if (data.InventorID.ToLower().Contains(acc) || data.InventorName.ToLower().Contains(acc))
                            {
                                return true;
                            }

                            return false;
                        }

                        // Items that are not ConnectionData always pass the filter.
                        return true;
                    };

                    view.Filter = item =>
                    {
                        if (acc == "") return true;

                        ConnectionData data = item as ConnectionData;
                        if (data != null)
                        {
                            if (data.InventorID.ToLower().Contains(acc) || data.InventorName.ToLower().Contains(acc))
                            {
                                return true;
                            }

                            return false;
                        }

                        return true;
                    };
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        private void btn_stop_filter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.stackPanel_filter.Visibility = System.Windows.Visibility.Collapsed;
                // Clearing the text fires TextChanged, which removes both filters.
                this.textBox_filter.Text = "";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
