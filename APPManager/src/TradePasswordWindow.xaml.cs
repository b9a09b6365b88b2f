/*
 * Asks for the trade password of the account in m_broker_account and checks it by publishing a
 * TRADE.CHECK_TRADE_PASSWORD topic through the member API. The reply arrives later as a framework
 * message in the ChangeTradePwdResult group, which the window registers for in its constructor and
 * unregisters from on closing. On closing, the window also removes itself from MainContent's list
 * of open password windows. OK disables the window until the reply comes. Success shows a
 * confirmation and closes, while failure shows the error text and code and re-enables the window
 * for another try.
 */
using System;
using System.Windows;
using System.Windows.Input;
using I4Framework;
using I4Framework.Define;
using TCMemberLoginAPILib;

namespace APPManager
{
    /// <summary>
    /// TradePasswordWindow.xaml 的互動邏輯
    /// </summary> 
    public partial class TradePasswordWindow : Window
    {
        /// <summary>
        /// Set by the caller; it is sent in the request, and replies for any other account are
        /// ignored.
        /// </summary>
        public string m_broker_account = "";

        public TradePasswordWindow()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(TradePasswordWindow_Loaded);
            Closing += new System.ComponentModel.CancelEventHandler(TradePasswordWindow_Closing);
            btn_ok.Click += new RoutedEventHandler(Btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(Btn_cancel_Click);
            // Registered here so replies reach OnFrameworkMessageEx while the window is open.
            Func.RegisterMessage(this, "ChangeTradePwdResult", false);

            // The title gets the DialogWindowGrid_2 style for every postfix except "4", and for
            // "4" only when the extended resources aren't Dark; any error here is ignored and the
            // default style stays.
            try
            {
                // 換皮
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    PART_Title.Style = Func.GetResource("DialogWindowGrid_2", null) as Style;
                }
                else if (MainContent.MainWindowPostfix != "4")
                {
                    PART_Title.Style = Func.GetResource("DialogWindowGrid_2", null) as Style;
                }
            }
            catch (Exception) { }
        }

        void TradePasswordWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (MainContent.list_TradePasswordWindow.Contains(this))
                {
                    MainContent.list_TradePasswordWindow.Remove(this);
                }

                // Unregistering on close stops later replies from reaching this window.
                Func.UnRegisterMessage(this, "ChangeTradePwdResult");
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.Trace, this, new string[] { "[Btn_cancel_Click]" });
                Close();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.Trace, this, new string[] { "[Btn_ok_Click]" });
                string trade_pwd = passwordBox.Password;
                int pwd_rule = 1;
                object param = "";
                // The payload joins account, password and the fixed rule value with the literal
                // "[,]" separator, e.g. account "A1" and password "pw" give "A1[,]pw[,]1".
                MainContent.memberAPI.TopicPublish("TRADE.CHECK_TRADE_PASSWORD", 0,
                                                   m_broker_account + "[,]" + trade_pwd + "[,]" + pwd_rule, ref param);

                Func.SystemLogger(LogStatus.Trace, this, new string[] { "TopicPublish TRADE.CHECK_TRADE_PASSWORD " + m_broker_account });

                // Disabled only after a successful publish, which blocks a second submit until the
                // reply handler closes the window or enables it again.
                IsEnabled = false;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void TradePasswordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is deferred to ContextIdle so it runs after loading and layout finish, when
            // the password box can take keyboard focus.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    passwordBox.Focus();
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Clicking the label flips the checkbox as a click on the box would, then makes Cancel's
        /// enabled state match it.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                checkbox.IsChecked = !(checkbox.IsChecked.Value);
                btn_cancel.IsEnabled = checkbox.IsChecked.Value;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_cancel.IsEnabled = checkbox.IsChecked.Value;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Called by the framework for registered message groups; only ChangeTradePwdResult is
        /// handled.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            Func.SystemLogger(LogStatus.Trace, this, new string[] { "[OnFrameworkMessageEx] MsgData=" + MsgData + " Group=" + Group });
            try
            {
                if (Group.ToString() == "ChangeTradePwdResult")
                {
                    // A full reply has at least five comma-separated fields, with field 0 the
                    // account, 3 the result code and 4 the message; e.g. "A1,x,y,0,OK" is a
                    // success for account A1.
                    string[] strs = MsgData.ToString().Split(',');
                    if (strs.Length >= 5)
                    {
                        string broker_account = strs[0].Trim();
                        string result = strs[3].Trim();
                        string message = strs[4].Trim();

                        // Other password windows may be open for other accounts, so replies for a
                        // different account are left to them.
                        if (broker_account != m_broker_account)
                        {
                            return;
                        }

                        // When the lookup for this result code gives non-empty text, that text
                        // replaces the message sent in the reply.
                        string lastLoginMsg = Func.GetResource("ChangePwdErrorMsg." + result, "").ToString();
                        if (lastLoginMsg != "")
                        {
                            message = lastLoginMsg;
                        }

                        // Result "0" means success; any other code is shown after its text, e.g.
                        // "message (5)".
                        if (result == "0")
                        {   // 成功
                            DialogWindow customDialog = new DialogWindow(36, true, "", "", true);
                            customDialog.Owner = this;
                            customDialog.text3.Text = Func.GetResource("APPM.k1923", "Trade password success").ToString();
                            customDialog.ShowDialog();

                            Func.UnRegisterMessage(this, "ChangePwdResult");
                            Close();
                            // GrayWindow(false) is called on every handled path: success, failure
                            // and a short reply.
                            MainContent.GrayWindow(false);
                        }
                        else
                        {   // 失敗
                            DialogWindow customDialog = new DialogWindow(36, true, "", "", true);
                            customDialog.Owner = this;
                            customDialog.text3.Text = message + " (" + result + ")";
                            customDialog.ShowDialog();

                            Func.UnRegisterMessage(this, "ChangePwdResult");
                            MainContent.GrayWindow(false);
                            // The window stays open and is enabled again so the user can retry.
                            IsEnabled = true;
                        }
                    }
                    else
                    {
                        // A reply with fewer than five fields closes the window with no dialog and
                        // no account check.
                        Func.UnRegisterMessage(this, "ChangePwdResult");
                        Close();
                        MainContent.GrayWindow(false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
