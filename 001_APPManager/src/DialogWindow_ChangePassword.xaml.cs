using I4Framework;
using I4Framework.Define;
using System;
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// Changes a password through the core: type 0 a trade account's ("BrokerName:broker-account"),
    /// type 1 the member's ("broker-account"). The request is the topic TRADE.CHANGE_PASSWORD
    /// "account[,]old[,]new[,]type", shaped like TradePasswordWindow's check; the reply comes as the
    /// message "ChangePwdResult" "account,,,code,message" (code 0: changed).
    /// </summary>
    public partial class DialogWindow_ChangePassword : Window
    {
        public string m_broker_account = "";
        private int m_type;

        public DialogWindow_ChangePassword(int type)
        {
            InitializeComponent();
            m_type = type;
            btn_ok.Click += btn_ok_Click;
            Closed += (s, e) => Func.UnRegisterMessage(this, "ChangePwdResult");
            Func.RegisterMessage(this, "ChangePwdResult", false);
        }

        /// <summary>The account part of m_broker_account, without the broker name.</summary>
        private string Account
        {
            get { return m_broker_account.Substring(m_broker_account.IndexOf(':') + 1); }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (passwordBox_old.Password == "" || passwordBox_new.Password == "")
                {
                    ShowMessage(Func.GetResource("APPM.k970", "Please enter password").ToString());
                    return;
                }
                if (passwordBox_new.Password != passwordBox_confirm.Password)
                {
                    ShowMessage("The new passwords do not match");
                    return;
                }
                object param = "";
                MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, Account + "[,]" + passwordBox_old.Password + "[,]" + passwordBox_new.Password + "[,]" + m_type, ref param);
                Func.SystemLogger(LogStatus.INFO, this, "TopicPublish TRADE.CHANGE_PASSWORD " + Account);
                // Disabled until the reply, as TradePasswordWindow does.
                IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() != "ChangePwdResult") return;
                string[] strs = MsgData.ToString().Split(',');
                if (strs.Length < 5 || strs[0].Trim() != Account) return;
                string code = strs[3].Trim();
                string message = Func.GetResource("ChangePwdErrorMsg." + code, strs[4].Trim()).ToString();
                ShowMessage(code == "0" ? message : message + " (" + code + ")");
                if (code == "0") DialogResult = true;
                else IsEnabled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowMessage(string text)
        {
            DialogWindow dialog = new DialogWindow(34, true, "", "", true);
            dialog.Owner = this;
            dialog.text3.Text = text;
            dialog.ShowDialog();
        }
    }
}
