/*
 * Lets the user review one trading account's connection settings: choose a broker, type or recall
 * a password, toggle auto login, remember password and auto settlement, then log in, change the
 * password or open the settlement window. The constructor fills the broker combo box and picks a
 * broker. Because the SelectionChanged handler is attached first, each selection runs
 * RestoreIsAutoConnect and RestorePassword for the chosen broker. Those methods and the checkbox
 * handlers keep the MainContent lists keyed "broker-account" in step with the TradeAccountAPI
 * auto-login and stored-password calls. Every write to passwordBox.Password is copied into
 * data.Password by the PasswordChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// ConnectSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConnectSettingWindow : Window
    {
        /// <summary>
        /// The connection record this window edits and also uses as DataContext; the handlers write
        /// SelectBrokerID, Password, AutoLogin and AutoCheckSettlement back into it.
        /// </summary>
        public ConnectionData data;

        public ConnectSettingWindow(ConnectionData connData)
        {
            InitializeComponent();
            data = connData;
            this.DataContext = data;
            // Handlers are attached before any combo box item is selected below, so the selections
            // made later in the constructor already raise comboBox_connection_SelectionChanged.
            this.btn_ok.Click += this.btn_ok_Click;
            this.btn_login.Click += this.btn_login_Click;
            this.comboBox_connection.SelectionChanged += this.comboBox_connection_SelectionChanged;
            this.passwordBox.PasswordChanged += this.passwordBox_PasswordChanged;
            this.image_close.MouseLeftButtonUp += this.image_close_MouseLeftButtonUp;
            this.stackPanel_settlement.MouseLeftButtonUp += stackPanel_settlement_MouseLeftButtonUp;
            this.image_changePwd.MouseLeftButtonUp += image_changePwd_MouseLeftButtonUp;
            this.Loaded += this.ConnectSettingWindow_Loaded;
            this.KeyDown += ConnectSettingWindow_KeyDown;



            // The auto-settlement key uses the full BrokerID, which can be a comma list, while the
            // remember-password keys elsewhere use SelectBrokerID.
            if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID)) {
                checkBox_autoSettlement.IsChecked = true;
            }
            else {
                checkBox_autoSettlement.IsChecked = false;
            }

            

            // A comma after the first character means several brokers; a comma at index 0 returns
            // 0 and falls to the single-broker branch.
            if (data.BrokerID.IndexOf(",") > 0) {
                text_connection.Visibility = System.Windows.Visibility.Visible;
                comboBox_connection.Visibility = System.Windows.Visibility.Visible;

                var cp = data.BrokerID.Split(','); // split broker
                List<string> sortList = cp.ToList<string>();
                // Items are added in sorted order, so "B2,A1" gives the items A1 then B2, each
                // tagged with its raw id and labelled with the broker name when one is known.
                sortList.Sort();
                foreach (var name in sortList) {

                    ComboBoxItem citem = new ComboBoxItem();
                    citem.Tag = name;
                    if (TradeAccount.dict_broker_name.ContainsKey(name)) {
                        citem.Content = TradeAccount.dict_broker_name[name].ToString();
                    }
                    else {
                        citem.Content = name;
                    }
                    comboBox_connection.Items.Add(citem);

                    // An explicit SelectBrokerID takes priority. The last-used broker from
                    // dict_last_acc_broker is only consulted when SelectBrokerID matches no item.
                    // If both name different items, SelectBrokerID wins.
                    if (data.SelectBrokerID != null && data.SelectBrokerID == name) {
                        comboBox_connection.SelectedItem = citem;
                    }
                    else {
                        // Receives the last broker used for this account; only a non-empty value
                        // is compared against the current item.
                        string last_broker = "";
                        if (TradeAccount.dict_last_acc_broker.TryGetValue(data.InventorID, out last_broker) && last_broker != "") {
                            if (last_broker == name && (data.SelectBrokerID == null || !sortList.Contains(data.SelectBrokerID))) {
                                comboBox_connection.SelectedItem = citem;
                            }
                        }
                    }
                }
            }
            else {
                text_connection.Visibility = System.Windows.Visibility.Hidden;
                comboBox_connection.Visibility = System.Windows.Visibility.Hidden;
                ComboBoxItem citem = new ComboBoxItem();
                citem.Tag = data.BrokerID;
                if (TradeAccount.dict_broker_name.ContainsKey(data.BrokerID)) {
                    citem.Content = TradeAccount.dict_broker_name[data.BrokerID].ToString();
                }
                else {
                    citem.Content = data.BrokerID;
                }
                comboBox_connection.Items.Add(citem);

                if (data.SelectBrokerID != null && data.SelectBrokerID == data.BrokerID) {
                    comboBox_connection.SelectedItem = citem;
                }
                else {
                    string last_broker = "";
                    if (TradeAccount.dict_last_acc_broker.TryGetValue(data.InventorID, out last_broker) && last_broker != "") {
                        if (last_broker == data.BrokerID) {
                            comboBox_connection.SelectedItem = citem;
                        }
                    }
                }
            }

            // If neither SelectBrokerID nor the last-used broker matched an item, selecting index
            // 0 still raises SelectionChanged, so the restore steps always run once.
            if (comboBox_connection.SelectedIndex < 0) { // default to the first broker
                comboBox_connection.SelectedIndex = 0;
            }

            // border color change
            if (MainContent.MainWindowPostfix == "4") {
                // The border brush follows window focus only when the postfix is "4".
                this.Activated += new EventHandler(ConnectSettingWindow_Activated);
                this.Deactivated += new EventHandler(ConnectSettingWindow_Deactivated);
            }


            // Any status other than 0 hides the login button, so a connected or connecting account
            // can only be closed from here.
            if (data.Status != 0) { // not Disconnect
                btn_login.Visibility = System.Windows.Visibility.Hidden;
            }

            // Postfix "4" without the "Dark" resources swaps the title style and the close icon
            // image.
            if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark") {
                this.PART_Title.Style = Func.GetResource("DialogWindowGrid_2") as Style;
                this.image_close.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/cancel2.png");
            }
        }

        /// <summary>
        /// Escape sets the same DialogResult as OK and the close image, so a caller cannot tell
        /// these three exits apart by the result.
        /// </summary>
        void ConnectSettingWindow_KeyDown(object sender, KeyEventArgs e) {
            try {
                if (e.Key == Key.Escape) {
                    this.DialogResult = true;
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Grays the main window while the modal password dialog is open. The dialog gets the
        /// account as "BrokerName:SelectBrokerID-InventorID", for example "Name:A1-123".
        /// </summary>
        void image_changePwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                MainContent.GrayWindow(true);
                var dialogWin = new DialogWindow_ChangePassword(0);
                dialogWin.m_broker_account = data.BrokerName + ":" + data.SelectBrokerID + "-" + data.InventorID;
                dialogWin.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString();
                dialogWin.text_title.Text = dialogWin.Title;
                dialogWin.Owner = this;
                dialogWin.ShowInTaskbar = false;
                dialogWin.ShowDialog();
                // The gray overlay is removed only when the dialog returned with a DialogResult
                // value.
                if (dialogWin.DialogResult.HasValue) {
                    MainContent.GrayWindow(false);
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// An empty password leaves the window open and does nothing. Otherwise the dialog result
        /// is set first and the shared connection window's DoLogInOut receives the same data
        /// object.
        /// </summary>
        void btn_login_Click(object sender, RoutedEventArgs e) {
            try {
                if (data.Password == "") {
                    return;
                }
                this.DialogResult = true;
                MainContent.connWin.DoLogInOut(data);
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records "SelectBrokerID-InventorID" in list_do_not_show_margin_center_url once, without
        /// duplicates, before asking the main content to show that account's settlement window.
        /// </summary>
        void stackPanel_settlement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                string broker_acc_url = data.SelectBrokerID + "-" + data.InventorID;
                if (!MainContent.list_do_not_show_margin_center_url.Contains(broker_acc_url)) {
                    MainContent.list_do_not_show_margin_center_url.Add(broker_acc_url);
                    Func.SystemLogger(LogStatus.Log, this, "list_do_not_show_margin_center_url add " + broker_acc_url);
                }
                MainContent.self.ShowSettlementWindow(data.SelectBrokerID + "-" + data.InventorID);
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.DialogResult = true;
        }

        /// <summary>
        /// Keeps data.Password equal to the box's text. Programmatic assignments in RestorePassword
        /// and checkBox_rememberPwd_Click also pass through here.
        /// </summary>
        void passwordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            try {
                data.Password = this.passwordBox.Password;
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Attached only under postfix "4"; the brush comes from the application resources and is
        /// null if the resource is not a SolidColorBrush.
        /// </summary>
        void ConnectSettingWindow_Deactivated(object sender, EventArgs e) {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as SolidColorBrush;
        }

        void ConnectSettingWindow_Activated(object sender, EventArgs e) {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as SolidColorBrush;
        }

        /// <summary>
        /// Runs for every selection, including those made in the constructor. It stores the chosen
        /// broker's tag in data.SelectBrokerID, then shows or hides the password row and restores
        /// the auto-login and password state for that broker and account pair.
        /// </summary>
        void comboBox_connection_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                if (comboBox_connection.SelectedIndex >= 0) {
                    ComboBoxItem cbi = comboBox_connection.SelectedItem as ComboBoxItem;
                    string selectedBroker = cbi.Tag.ToString();
                    data.SelectBrokerID = selectedBroker;
                    // The broker test ignores case through ToUpper, while the account prefix test
                    // is case-sensitive. For such accounts the password controls are hidden and
                    // grid row 3 is collapsed to zero height.
                    if (selectedBroker.ToUpper().StartsWith("ALGO") || data.InventorID.StartsWith("y000")) { // hide passwordBox when Algo account
                        this.checkBox_rememberPwd.Visibility = System.Windows.Visibility.Hidden;
                        this.passwordBox.Visibility = System.Windows.Visibility.Hidden;
                        this.text_password.Visibility = System.Windows.Visibility.Hidden;
                        // Indexing RowDefinitions[3] requires the grid to define at least four
                        // rows.
                        this.grid.RowDefinitions[3].Height = new GridLength(0);
                    }
                    else {
                        this.checkBox_rememberPwd.Visibility = System.Windows.Visibility.Visible;
                        this.passwordBox.Visibility = System.Windows.Visibility.Visible;
                        this.text_password.Visibility = System.Windows.Visibility.Visible;
                        this.grid.RowDefinitions[3].Height = new GridLength(10);
                    }
                    //restore autoLogin & rememberPwd
                    RestoreIsAutoConnect();
                    RestorePassword();
                    // Runs after RestorePassword, so a hidden password box is shown again whenever
                    // no password could be restored.
                    if (passwordBox.Password == "") { // always show password if empty
                        this.passwordBox.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the checkbox enabling by status: 0 enables all three controls. Status 1 disables
        /// them all. Status 2 leaves only auto login enabled. Any other status keeps the XAML
        /// defaults.
        /// </summary>
        void ConnectSettingWindow_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID)) {
                    checkBox_autoSettlement.IsChecked = true;
                }
                else {
                    checkBox_autoSettlement.IsChecked = false;
                }
                if (data.Status == 0) {
                    checkBox_autoLogin.IsEnabled = true;
                    checkBox_rememberPwd.IsEnabled = true;
                    passwordBox.IsEnabled = true;
                }
                else if (data.Status == 1) {
                    checkBox_autoLogin.IsEnabled = false;
                    checkBox_rememberPwd.IsEnabled = false;
                    passwordBox.IsEnabled = false;
                }
                else if (data.Status == 2) {
                    checkBox_autoLogin.IsEnabled = true;
                    checkBox_rememberPwd.IsEnabled = false;
                    passwordBox.IsEnabled = false;
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the password box into data before closing; the dialog result is set even when
        /// that copy throws.
        /// </summary>
        void btn_ok_Click(object sender, RoutedEventArgs e) {
            try {
                data.Password = this.passwordBox.Password;
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            this.DialogResult = true;

        }

        /// <summary>
        /// Checking auto login also checks remember password. Setting IsChecked from code does not
        /// raise its Click handler, so the remember-password list entry is added here as well. The
        /// list is saved only when the key is new.
        /// </summary>
        private void checkBox_autoLogin_Click(object sender, RoutedEventArgs e) {
            try {
                if (this.checkBox_autoLogin.IsChecked == true) {
                    this.checkBox_rememberPwd.IsChecked = true;

                    //save to list_broker_acc_remember_pwd
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID)) {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }

                    // Auto-login flag 1 turns the setting on and 0 turns it off, for the selected
                    // broker and account.
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 1);
                    Func.SystemLogger(LogStatus.Log, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 1);
                }
                else {
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);
                    Func.SystemLogger(LogStatus.Log, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checking adds the key once and saves the list. Unchecking removes the key, turns auto
        /// login off in both the checkbox and the API, resets the stored password, and empties the
        /// password in data and in the box.
        /// </summary>
        private void checkBox_rememberPwd_Click(object sender, RoutedEventArgs e) {
            try {
                Func.SystemLogger(LogStatus.Log, this, "[checkBox_rememberPwd_Click] IsChecked=" + checkBox_rememberPwd.IsChecked);
                if (this.checkBox_rememberPwd.IsChecked == true) {
                    //save to list_broker_acc_remember_pwd
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID)) {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                }
                else { //再次取消
                    if (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID)) {
                        MainContent.list_broker_acc_remember_pwd.Remove(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    //cancel auto login
                    checkBox_autoLogin.IsChecked = false;
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);
                    Func.SystemLogger(LogStatus.Log, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);

                    //reset the Password
                    MainContent.TradeAccountAPI.ResetAccountPassword(data.SelectBrokerID, data.InventorID);
                    Func.SystemLogger(LogStatus.Log, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 1);

                    // Clearing the box also fires PasswordChanged, which writes the same empty
                    // string into data.Password again.
                    data.Password = "";
                    passwordBox.Password = "";
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds or removes the full BrokerID key and sets data.AutoCheckSettlement to 1 or 0.
        /// </summary>
        void checkBox_autoSettlement_Click(object sender, RoutedEventArgs e) {
            try {
                if (this.checkBox_autoSettlement.IsChecked == true) {
                    if (!MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID)) {
                        MainContent.list_autoCheckSettlement_account.Add(data.BrokerID + "-" + data.InventorID);
                        Func.SystemLogger(LogStatus.Log, this, "list_autoCheckSettlement_account Add " + data.BrokerID + "-" + data.InventorID);
                    }

                    data.AutoCheckSettlement = 1;

                }
                else {
                    if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID)) {
                        MainContent.list_autoCheckSettlement_account.Remove(data.BrokerID + "-" + data.InventorID);
                        Func.SystemLogger(LogStatus.Log, this, "list_autoCheckSettlement_account Remove " + data.BrokerID + "-" + data.InventorID);
                    }

                    data.AutoCheckSettlement = 0;
                }

                // StreamWriter with a path replaces the file, so the whole current list is
                // rewritten, one key per line, on every click.
                StreamWriter f0 = new StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt");
                foreach (string ac in MainContent.list_autoCheckSettlement_account) {
                    f0.WriteLine(ac);
                }
                f0.Close();
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the stored auto-login flag into data.AutoLogin and the checkbox. A flag of 1 also
        /// implies a remembered password, so the key is added to the remember list and saved if it
        /// was missing.
        /// </summary>
        void RestoreIsAutoConnect() {
            try {
                int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(data.SelectBrokerID, data.InventorID);
                data.AutoLogin = autoLogin;
                if (autoLogin == 1) {
                    this.checkBox_autoLogin.IsChecked = true;
                    //save to list_broker_acc_remember_pwd
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID)) {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                }
                else {
                    checkBox_autoLogin.IsChecked = false;
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides what the password box shows. When the remember checkbox is hidden, the stored
        /// password is loaded if one exists. Otherwise the remember list and auto-login flag decide
        /// whether to load it or to reset it.
        /// </summary>
        void RestorePassword() {
            try {
                string bPwd = MainContent.TradeAccountAPI.GetAccountPassword(data.SelectBrokerID, data.InventorID);
                if (bPwd == "") {
                    Func.SystemLogger(LogStatus.Log, this, "GetAccountPassword(" + data.SelectBrokerID + "," + data.InventorID + ") password is empty");
                }
                else {
                    Func.SystemLogger(LogStatus.Log, this, "GetAccountPassword(" + data.SelectBrokerID + "," + data.InventorID + ") OK");
                }
                // This branch follows the visibility set by the SelectionChanged handler just
                // before, so broker and account pairs whose password controls are hidden never
                // have their stored password reset here.
                if (checkBox_rememberPwd.Visibility != Visibility.Visible) { // rememberPwd hide
                    // update passwordBox.Password before LogIn
                    if (bPwd != "") {
                        passwordBox.Password = bPwd;
                    }

                }
                else {
                    // The stored password wins. If it is empty, a password already in data is put
                    // back in the box, which also writes it into data.Password again.
                    if (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID)) {
                        this.checkBox_rememberPwd.IsChecked = true;
                        // update passwordBox.Password before LogIn
                        if (bPwd != "") {
                            passwordBox.Password = bPwd;
                        }
                        else {
                            // Empty data.Password leaves the box unchanged.
                            if (data.Password != "") {
                                passwordBox.Password = data.Password;
                            }
                        }
                    }
                    else {
                        //restore autoLogin
                        int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(data.SelectBrokerID, data.InventorID);
                        // Auto login with no remember entry is treated as remembering. The key is
                        // known to be absent here, so Add cannot create a duplicate.
                        if (autoLogin == 1) {
                            this.checkBox_rememberPwd.IsChecked = true;
                            // update passwordBox.Password before LogIn
                            if (bPwd != "") {
                                passwordBox.Password = bPwd;
                            }
                            //save to list_broker_acc_remember_pwd
                            MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                            MainContent.SaveTradeAccountRememberPwd();
                        }
                        else {
                            // Not remembered and no auto login: the stored password is reset and
                            // both the data and the box are emptied, so any previous broker's
                            // password is not carried over.
                            checkBox_rememberPwd.IsChecked = false;

                            // cancel Password if not remember
                            MainContent.TradeAccountAPI.ResetAccountPassword(data.SelectBrokerID, data.InventorID);
                            Func.SystemLogger(LogStatus.Log, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
                            data.Password = "";
                            passwordBox.Password = "";




                        }
                    }
                }

                // Status 2 fills the box with a fixed string. Through PasswordChanged,
                // data.Password receives that string too.
                if (data.Status == 2) { // logined
                    passwordBox.Password = "xxxxxxxxxx";
                }
                // canChangePwd? change on
                if (data.Status == 2
                    && TradeAccount.dict_broker_canChangePwd.ContainsKey(data.SelectBrokerID)
                    && TradeAccount.dict_broker_canChangePwd[data.SelectBrokerID] == 1) {
                    // The change-password image appears only when the account's status is 2 and
                    // the selected broker's canChangePwd entry is 1. A missing entry leaves it as
                    // it was.
                    image_changePwd.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
