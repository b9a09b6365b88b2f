using I4Framework;
using I4Framework.Define;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One trade account in TradeAccount's panels: "account (name)" and the broker name. A click
    /// opens AccountInfoPage; in delete mode the delete mark removes the account from the member.
    /// </summary>
    public partial class AccountListItem : UserControl
    {
        public string brokerID = "";
        public string brokerName = "";
        public string account = "";
        public string accountName = "";
        public int status;
        public int BrokerType;
        /// <summary>False for the sim adapter's accounts, which never get the delete mark.</summary>
        public bool canDelete = true;

        public AccountListItem()
        {
            InitializeComponent();
            Loaded += AccountListItem_Loaded;
            grid.MouseLeftButtonUp += grid_MouseLeftButtonUp;
            image_delete.MouseLeftButtonUp += image_delete_MouseLeftButtonUp;
        }

        private void AccountListItem_Loaded(object sender, RoutedEventArgs e)
        {
            text1.Text = account + " (" + accountName + ")";
            text2.Text = brokerName;
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // TradeAccount's delete mode hides the arrow; the row then opens nothing.
            if (image_arrow.Visibility == Visibility.Visible) JumpIntoAccountInfoPage();
        }

        /// <summary>Shows this account in the shared AccountInfoPage, in the host the quote rows use.</summary>
        public void JumpIntoAccountInfoPage()
        {
            try
            {
                if (AccountInfoPage.self == null) AccountInfoPage.self = new AccountInfoPage();
                AccountInfoPage.self.accountListItem = this;
                AccountInfoPage.self.status = status;
                AccountInfoPage.self.brokerID = brokerID;
                AccountInfoPage.self.brokerName = brokerName;
                AccountInfoPage.self.BrokerType = BrokerType;
                AccountInfoPage.self.UpdateAccountInfo(true);
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    SystemSettingPage.self.Context.Content = AccountInfoPage.self;
                else
                    MainContent.self.Context.Content = AccountInfoPage.self;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>After the confirmation (dialog 35) the member drops the account, as ConnectionWindow does.</summary>
        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                DialogWindow window = new DialogWindow(35, true, "", "", true);
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
                if (window.DialogResult == true)
                {
                    MainContent.memberAPI.RemoveTradeAccount(brokerID, account);
                    Func.SystemLogger(LogStatus.INFO, this, "memberAPI.RemoveTradeAccount BrokerID=" + brokerID + " InvestorID=" + account);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
