using I4Framework;
using I4Framework.Define;
using System;
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// Changes a password: type 0 a trade account's ("BrokerName:broker-account"), type 1 the member's
    /// ("broker-account"). The tree shows no request for the change (README, gaps), so OK shows the
    /// failure the core's reply 2/8 "false" shows. A reply "ChangePwdResult" "account,,,code,message"
    /// (code 0: changed) is taken. While open, the window is in dict_changePwd_win, so the main window
    /// is not brought up over it.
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
            Loaded += (s, e) => MainContent.dict_changePwd_win[m_broker_account] = this;
            Closed += (s, e) =>
            {
                Func.UnRegisterMessage(this, "ChangePwdResult");
                MainContent.dict_changePwd_win.Remove(m_broker_account);
            };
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
                Func.SystemLogger(LogStatus.Warn, this, "[btn_ok_Click] no change-password request to send, type " + m_type + " " + Account);
                DialogWindow dialog = new DialogWindow(-1, true, "", "", true);
                dialog.Owner = this;
                dialog.ShowDialog();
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
