using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Details of one trade account (AccountListItem): status, sub-accounts, and connecting or
    /// disconnecting it. TradeAccount refreshes it on each trade status of the shown account.
    /// </summary>
    public partial class AccountInfoPage : UserControl
    {
        public static AccountInfoPage self = null;
        public AccountListItem accountListItem = null;
        public int status;
        public string brokerID = "";
        public string brokerName = "";
        public int BrokerType;
        /// <summary>The account as a connection row, for its chosen broker and its review gate.</summary>
        private ConnectionData data;

        public AccountInfoPage()
        {
            InitializeComponent();
            self = this;
            Loaded += AccountInfoPage_Loaded;
            btn_back.Click += btn_back_Click;
            btn_login.Click += btn_login_Click;
            btn_logout.Click += btn_logout_Click;
        }

        private void AccountInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            // As on QuoteInfoPageEX: these hosts go back with the main window's back button.
            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                btn_back.Visibility = Visibility.Hidden;
                MainContent.self.EnableBackButton(true);
            }
        }

        /// <summary>
        /// Shows accountListItem with the status and broker last set and the sub-accounts that
        /// TradeAccount keeps; newItem clears the password typed for the previous one.
        /// </summary>
        public void UpdateAccountInfo(bool newItem)
        {
            try
            {
                if (accountListItem == null) return;
                if (newItem) passwordBox.Password = "";

                data = new ConnectionData(brokerID, accountListItem.account, accountListItem.accountName, status);
                data.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(data.SelectBrokerID, data.InventorID);

                text_title.Text = brokerName + " > " + accountListItem.account;
                text_account.Text = accountListItem.account + " (" + accountListItem.accountName + ")";
                if (status == 2) text_status.Text = Func.GetResource("APPM.k2408", "Connected").ToString();
                else if (!data.LoginEnabled) text_status.Text = data.LoginButtonContent;
                else text_status.Text = Func.GetResource("APPM.k2401", "No Connection").ToString();

                passwordBox.Visibility = status == 0 ? Visibility.Visible : Visibility.Collapsed;
                btn_login.Visibility = status == 0 ? Visibility.Visible : Visibility.Collapsed;
                // Accounts not reviewed or suspended can't connect, as on ConnectionWindow.
                btn_login.IsEnabled = data.LoginEnabled;
                btn_logout.Visibility = status == 2 ? Visibility.Visible : Visibility.Collapsed;

                // The sub-account lines are "account,name,type,status,broker".
                listBox_subAccount.Items.Clear();
                List<string> list = TradeAccount.hash_trade_account[brokerID + "," + accountListItem.account] as List<string>;
                if (list != null)
                {
                    foreach (string line in list)
                    {
                        string[] s = line.Split(',');
                        listBox_subAccount.Items.Add(s[0] + " (" + s[1] + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs in with the typed password, else with the remembered one (as ConnectionWindow's
        /// DoLogInOut); the result comes back as a trade status.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (data == null || data.Status != 0 || !data.LoginEnabled) return;

                string password = passwordBox.Password;
                if (password == "" && (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID) || data.SelectBrokerID.ToUpper().StartsWith("ALGO")))
                {
                    password = MainContent.TradeAccountAPI.GetAccountPassword(data.SelectBrokerID, data.InventorID);
                }
                if (password == "")
                {
                    DialogWindow win = new DialogWindow(34, true, "", "", true);
                    win.text3.Text = Func.GetResource("APPM.k970", "Please enter password").ToString();
                    win.Owner = Window.GetWindow(this);
                    win.ShowDialog();
                    return;
                }
                MainContent.TradeAccountAPI.Login(data.SelectBrokerID, data.InventorID, password, 0);
                Func.SystemLogger(LogStatus.INFO, this, "TradeAccountAPI.Login BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (data != null) MainContent.TradeAccountAPI.Logout(data.SelectBrokerID, data.InventorID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            if (MainContent.NewAppManager == "1")
                SystemSettingPage.self.Context.Content = MainContent.page3;
            else
                MainContent.self.Context.Content = MainContent.page3;
        }
    }
}
