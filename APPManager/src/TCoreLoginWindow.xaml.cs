// The member login window: picks the core's sign-in server (the TACServer/TACServerName lists that
// TCoreServerWindow edits), takes the id and password and signs in with Common.DoLoginEx. Closing
// it hides it; the shell stays in the tray and shows it again when the tray icon is clicked.
using System;
using System.Linq;
using System.Windows;
using I4Framework;

namespace APPManager
{
    public partial class TCoreLoginWindow : Window
    {
        private string[] serverIPs = new string[0];

        public TCoreLoginWindow()
        {
            InitializeComponent();
            DataContext = Common.loginData;
            Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
            Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();
            Common.loginData.LoginEnable = true;
            checkBox_rememberPwd.IsChecked = Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1";
            comboBox_server.SelectionChanged += (s, e) =>
            {
                if (comboBox_server.SelectedIndex >= 0)
                {
                    Common.tac_server_name = comboBox_server.SelectedItem.ToString();
                    Common.tac_server = serverIPs[comboBox_server.SelectedIndex];
                }
            };
            LoadServers();
            btn_server.Click += (s, e) =>
            {
                new TCoreServerWindow { Owner = this }.ShowDialog();
                LoadServers();
            };
            btn_proxy.Click += (s, e) => MainContent.ShowProxySetting(this);
            btn_login.Click += btn_login_Click;
            Closing += (s, e) =>
            {
                e.Cancel = true;
                Hide();
            };
        }

        /// <summary>The user's server list, else the program's, with the last used server selected.</summary>
        private void LoadServers()
        {
            string ips = Func.GetAppPermanentData("TACServer", "");
            string names = Func.GetAppPermanentData("TACServerName", "");
            if (ips == "" || names == "")
            {
                ips = Func.GetAppGlobalPermanentData("TACServer", "", false);
                names = Func.GetAppGlobalPermanentData("TACServerName", "", false);
            }
            serverIPs = ips.Split(',');
            comboBox_server.ItemsSource = names.Split(',').Take(serverIPs.Length).ToList();
            int last = Array.IndexOf(names.Split(','), Func.GetAppCommonProperty("TACServerName", "").ToString());
            comboBox_server.SelectedIndex = last >= 0 ? last : 0;
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            if (textBox_id.Text == "" || passwordBox.Password == "")
            {
                Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k01", "Enter the id and the password").ToString();
                return;
            }
            Func.SetAppCommonProperty("RememberPwd", checkBox_rememberPwd.IsChecked == true ? "1" : "0");
            Common.loginType = 0;
            Common.DoLoginEx(textBox_id.Text, passwordBox.Password, "", "");
        }
    }

    /// <summary>The login window of the OEM edition's classic window style; its view is TCoreLoginWindow's.</summary>
    public class TCoreLoginWindow3 : TCoreLoginWindow
    {
    }

    /// <summary>The login window of window style "4" and the editions that use it; its view is TCoreLoginWindow's.</summary>
    public class TCoreLoginWindow4 : TCoreLoginWindow
    {
    }
}
