using I4Framework;
using I4Framework.Define;
using System;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One quote source (QuoteListItemEX row): its status and a login with the account and, when
    /// the source needs one, a password; the result comes back as OnQuoteStatus.
    /// </summary>
    public partial class QuoteInfoPage : UserControl
    {
        public static QuoteInfoPage self = null;
        public int status;
        public string source;
        public string quotename;
        public string quoteid;
        public string loginid;
        public string password;
        public int needpassword = 1;

        public QuoteInfoPage()
        {
            InitializeComponent();
            self = this;
            Loaded += QuoteInfoPage_Loaded;
            btn_back.Click += btn_back_Click;
            btn_login.Click += btn_login_Click;
            btn_logout.Click += btn_logout_Click;
        }

        /// <summary>The row copies its fields in before the page is shown, so each showing reads them again.</summary>
        private void QuoteInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            text_title.Text = quotename;
            text_status.Text = status == 1 ? Func.GetResource("APPM.k2408", "Connected").ToString() : Func.GetResource("APPM.k2401", "No Connection").ToString();
            textBox_id.Text = loginid;
            passwordBox.Password = password ?? "";
            Visibility pwd = needpassword == 1 ? Visibility.Visible : Visibility.Collapsed;
            text_password.Visibility = pwd;
            passwordBox.Visibility = pwd;
            btn_login.Visibility = status == 1 ? Visibility.Collapsed : Visibility.Visible;
            btn_logout.Visibility = status == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.INFO, this, "QuoteAccountAPI.Login quoteid=" + quoteid);
                MainContent.QuoteAccountAPI.Login(quoteid, textBox_id.Text, needpassword == 1 ? passwordBox.Password : "");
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
                MainContent.QuoteAccountAPI.Logout(quoteid);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Back to the quote list, in the host QuoteListItemEX put this page in.</summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                SystemSettingPage.self.Context.Content = MainContent.page4;
            else
                MainContent.self.Context.Content = MainContent.page4;
        }
    }
}
