/*
 * Lets the user bind a trade account by choosing a broker and entering an account and password.
 * The login sends these through MainContent.memberAPI.AddTradeAccount and then waits for results
 * in the BindingTradeAccountResult message group. The caller must fill the public broker ID and
 * name lists before the window loads, because Loaded turns them into the selector whose Tag the
 * login reads. While a request is pending an overlay shows, and a DispatcherTimer reveals a cancel
 * button after a configurable delay. Result dialogs close the window when dismissed, while input
 * prompts leave it open, and TradeAccountLoginData is the binding source behind the watermarks and
 * selector visibility.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;

namespace APPManager.SystemManager
{
    public partial class TradeAccountLoginWindow : Window
    {        
        /// <summary>
        /// Set as the DataContext in the constructor, so bindings on this window resolve against
        /// its properties.
        /// </summary>
        public TradeAccountLoginData loginData = new TradeAccountLoginData();
        public List<string> list_permission = new List<string>();
        /// <summary>
        /// Broker IDs, index-aligned with list_brokerName; the caller fills both before Loaded
        /// runs, and each ID becomes the item Tag that the login reads as brokerID.
        /// </summary>
        public List<string> list_brokerID = new List<string>();
        public List<string> list_brokerName = new List<string>();
        /// <summary>
        /// Reveals btn_cancel once a login has been pending for a while; null when no such wait is
        /// running.
        /// </summary>
        DispatcherTimer showCancelTimer;

        public TradeAccountLoginWindow()
        {
            InitializeComponent();
            this.DataContext = loginData;
            this.Loaded += new RoutedEventHandler(TradeAccountLoginWindow_Loaded);
            // Closing by any path runs TradeAccountLoginWindow_Closed, which drops the message
            // registration.
            this.Closed += TradeAccountLoginWindow_Closed;
            this.textBox_account.GotKeyboardFocus += textBox_account_GotKeyboardFocus;
            this.textBox_pwd.GotKeyboardFocus += textBox_pwd_GotKeyboardFocus;
            this.textBox_account.KeyDown += textBox_account_KeyDown;
            // The password watermark follows the box (Pwd is not bound).
            this.textBox_pwd.PasswordChanged += (s, e) => loginData.Pwd = textBox_pwd.Password;
            this.textBox_pwd.KeyDown += textBox_pwd_KeyDown;
            this.btn_login.Click += btn_login_Click;
            this.btn_cancel.Click += btn_cancel_Click;
            this.Icon = Prop.MainWindow.Icon;
            // Registers for the group name that OnFrameworkMessageEx checks for; the Closed
            // handler and the close paths remove it again.
            Func.RegisterMessage(this, "BindingTradeAccountResult", false);
            // The dark theme swaps in the BlackWindow style and resets the watermark and divider
            // colours to suit it.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
                watermark_id.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_pwd.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as Brush;
                line.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as Brush;                
            }

            // Hooks the template's close button and hides its icon now; parts that are not found
            // are skipped.
            OnApplyTemplate();
        }

        /// <summary>
        /// Runs after the window closes by any path. It removes the result-message registration
        /// and, when the main window postfix is "4" and a broker window exists, activates that
        /// window so focus returns to it.
        /// </summary>
        private void TradeAccountLoginWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                if (MainContent.MainWindowPostfix == "4" && MainContent.win_broker != null)                
                {
                    MainContent.win_broker.Activate();              
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only changes what is visible: it hides the pending overlay and the cancel button again.
        /// The AddTradeAccount request already sent is not withdrawn here, and a result that
        /// arrives later is still handled.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Enter in the account box submits the same way as the login button; btn_login_Click
        /// ignores its sender and args, so null is passed.
        /// </summary>
        private void textBox_account_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Enter in the password box also submits, so either field can finish the form.
        /// </summary>
        private void textBox_pwd_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Validates the input, marks the account as pending and sends the bind request. The
        /// account is checked before the password, so when both are empty only the account prompt
        /// shows. Each prompt is modal and returns without sending, and closing it runs
        /// win_Closed2, which leaves this window open.
        /// </summary>
        void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is read before validation: if no broker item is selected, it throws, the
                // catch logs it, and nothing is prompted or sent.
                string brokerID = (comboBox_connectType.SelectedItem as ComboBoxItem).Tag.ToString();
                string id = textBox_account.Text;
                string pwd = textBox_pwd.Password;
                if (id == "")
                {
                    DialogWindow win = new DialogWindow(34, true, "", "", true);
                    win.Closed += win_Closed2;
                    win.text3.Text = Func.GetResource("APPM.k969", "Please enter account").ToString(); // "請輸入帳號";
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // Owned by the application's main window rather than this one, and Topmost so
                    // it stays above the login window.
                    win.Owner = Application.Current.MainWindow;
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }
                if (pwd == "")
                {
                    DialogWindow win = new DialogWindow(34, true, "", "", true);
                    win.Closed += win_Closed2;
                    win.text3.Text = Func.GetResource("APPM.k970", "Please enter password").ToString(); // "請輸入密碼";
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }
                // Shows the pending overlay and keeps the cancel button hidden until the timer
                // below fires.
                border_login.Visibility = Visibility.Visible;
                btn_cancel.Visibility = Visibility.Hidden;
                // The status key is the broker ID and the account joined by a dash, e.g. broker
                // "B1" and account "A9" give "B1-A9"; -1 is stored before the request goes out.
                TradeAccount.dict_binding_account_status[brokerID + "-" + id] = -1;
                MainContent.memberAPI.AddTradeAccount(brokerID, id, pwd, 0);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "AddTradeAccount " + brokerID + " " + id});
                // Delay in milliseconds before the cancel button appears. TryParse leaves 0 for a
                // non-numeric value, and 0 then falls back to 10000. For example, "5000" shows the
                // button after 5 s, while "abc" or "0" shows it after 10 s.
                string t = Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString();
                int timetoshow = 0;  //登入中要顯示關閉按鈕的時間
                int.TryParse(t, out timetoshow);
                //預設10秒
                if (timetoshow == 0)
                    timetoshow = 10000;
                // A repeated login click stops the earlier timer, so its tick cannot reveal the
                // cancel button early during the new attempt.
                if (showCancelTimer != null)
                    showCancelTimer.Stop();
                // IsEnabled = true starts the countdown at once.
                showCancelTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(timetoshow), IsEnabled = true };
                // Fires once: it shows the cancel button, then stops and clears the timer so the
                // next login creates a fresh one.
                showCancelTimer.Tick += new EventHandler((object timerSender, EventArgs timerArgs) =>
                {
                    btn_cancel.Visibility = Visibility.Visible;
                    showCancelTimer.Stop();
                    showCancelTimer = null;
                });                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds the broker selector from the two parallel lists. list_brokerName needs at least
        /// as many entries as list_brokerID; otherwise the index throws, the catch logs it, and
        /// only the items added so far remain.
        /// </summary>
        void TradeAccountLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                textBox_account.Focus();
                for (int i = 0; i < list_brokerID.Count; i++)
                {
                    string tag = list_brokerID[i];
                    string broker = list_brokerName[i];
                    ComboBoxItem connectType = new ComboBoxItem();
                    connectType.Content = broker;
                    connectType.Tag = tag;                    
                    comboBox_connectType.Items.Add(connectType);
                }
                // With several brokers the selector is shown. With one it is collapsed but still
                // selected, so the login can read its Tag. With none, nothing is selected and a
                // later login click fails at the Tag read.
                if (comboBox_connectType.Items.Count > 0)
                {
                    if (comboBox_connectType.Items.Count > 1)
                        loginData.ConnectTypeVisibility = Visibility.Visible;
                    else
                        loginData.ConnectTypeVisibility = Visibility.Collapsed;
                    comboBox_connectType.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Selecting everything on focus lets the user overtype the whole field.
        /// </summary>
        void textBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_pwd.SelectAll();
        }

        void textBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_account.SelectAll();
        }

        /// <summary>
        /// Wires the template's PART_Close button to btn_close_Click and hides the template's
        /// image_icon; each part is skipped when the template lacks it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button PART_Close = this.GetTemplateChild("PART_Close") as Button;
                if (PART_Close != null)
                {
                    PART_Close.Click += new RoutedEventHandler(btn_close_Click);
                }
                Image image = this.GetTemplateChild("image_icon") as Image;
                if (image != null)
                {
                    image.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes the window and removes the registration; Close also raises Closed, whose handler
        /// removes it too.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                this.Close();
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region Framework

        /// <summary>
        /// Acts only on the BindingTradeAccountResult group, whose payload must be a boxed int. A
        /// value of 2 opens a success dialog, 1 shows the pending overlay, 0 opens a failure
        /// dialog, and any other value does nothing. A payload that is not an int makes the cast
        /// throw, and the catch logs it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { Group.ToString() + " MsgData=" + MsgData.ToString() });
            try
            {
                if (Group.ToString() == "BindingTradeAccountResult")
                {
                    int result = (int)MsgData;
                    if (result == 2)//綁定成功
                    {
                        // Both result dialogs are modeless and owned by this window; closing
                        // either one runs win_Closed, which closes this window as well.
                        DialogWindow win = new DialogWindow(34, true, "", "", true);
                        win.Closed += win_Closed;
                        win.text3.Text = Func.GetResource("APPM.k971", "Adding trade account success").ToString();//"新增交易帳戶成功";
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win.Owner = this;
                        win.Topmost = true;
                        win.Show();
                    }
                    else if (result == 1)//正在綁定
                    {
                        border_login.Visibility = Visibility.Visible;
                    }
                    else if (result == 0)//綁定失敗
                    {
                        //顯示alert
                        DialogWindow win = new DialogWindow(34, true, "", "", true);
                        win.Closed += win_Closed;
                        win.text3.Text = Func.GetResource("APPM.k972", "Adding trade account fail").ToString();//"新增交易帳戶失敗";
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win.Owner = this;
                        win.Topmost = true;
                        win.Show();
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Ends the flow after a result dialog. It resets the overlay and cancel button, closes
        /// this window, drops the registration and calls MainContent.GrayWindow(false).
        /// </summary>
        void win_Closed(object sender, EventArgs e)
        {
            try
            {
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
                this.Close();
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Runs after an input prompt. It resets the overlay and cancel button and calls
        /// MainContent.GrayWindow(false), but keeps this window open so the user can correct the
        /// entry.
        /// </summary>
        void win_Closed2(object sender, EventArgs e)
        {
            try
            {
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
    }

    #region Binding
    /// <summary>
    /// Change-notifying binding source shared by both login windows. Every setter returns early
    /// when the value is unchanged, so PropertyChanged fires only on real changes.
    /// </summary>
    public class TradeAccountLoginData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = null;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Starts with empty text, both watermarks and the broker selector visible, and ShowErrMsg
        /// set to true.
        /// </summary>
        public TradeAccountLoginData()
        {
            _Broker = "";
            _Id = "";
            _Pwd = "";
            _ErrMsg = "";
            _ShowErrMsg = true;
            _ConnectTypeVisibility = Visibility.Visible;
            _IDWatermarkVisibility= Visibility.Visible;
            _PwdWatermarkVisibility = Visibility.Visible;
        }

        private string _Broker;
        public string Broker
        {
            get { return _Broker; }
            set
            {
                if (_Broker == value)
                {
                    return;
                }
                _Broker = value;
                Notify("Broker");
            }
        }

        private string _Id;
        public string Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value)
                {
                    return;
                }
                _Id = value;
                Notify("Id");
                // The account watermark shows only while Id is the empty string; a null Id fails
                // this test and so collapses it.
                if (_Id == "")
                {
                    IDWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    IDWatermarkVisibility = Visibility.Collapsed;
                }
            }
        }

        private string _Pwd;
        public string Pwd
        {
            get { return _Pwd; }
            set
            {
                if (_Pwd == value)
                {
                    return;
                }
                _Pwd = value;
                Notify("Pwd");
                // PasswordBox.Password cannot be bound, so the windows set Pwd on PasswordChanged.
                if (_Pwd == "")
                {
                    PwdWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    PwdWatermarkVisibility = Visibility.Collapsed;
                }
            }
        }

        private string _ErrMsg;
        public string ErrMsg
        {
            get { return _ErrMsg; }
            set
            {
                if (_ErrMsg == value)
                {
                    return;
                }
                _ErrMsg = value;
                Notify("ErrMsg");
            }
        }

        private bool _ShowErrMsg;
        public bool ShowErrMsg
        {
            get { return _ShowErrMsg; }
            set
            {
                if (_ShowErrMsg == value)
                {
                    return;
                }
                _ShowErrMsg = value;
                Notify("ShowErrMsg");
            }
        }

        private Visibility _ConnectTypeVisibility;
        public Visibility ConnectTypeVisibility
        {
            get { return _ConnectTypeVisibility; }
            set
            {
                if (_ConnectTypeVisibility == value)
                {
                    return;
                }
                _ConnectTypeVisibility = value;
                Notify("ConnectTypeVisibility");
            }
        }

        private Visibility _IDWatermarkVisibility;
        public Visibility IDWatermarkVisibility
        {
            get { return _IDWatermarkVisibility; }
            set
            {
                if (_IDWatermarkVisibility == value)
                {
                    return;
                }
                _IDWatermarkVisibility = value;
                Notify("IDWatermarkVisibility");
            }
        }

        private Visibility _PwdWatermarkVisibility;
        public Visibility PwdWatermarkVisibility
        {
            get { return _PwdWatermarkVisibility; }
            set
            {
                if (_PwdWatermarkVisibility == value)
                {
                    return;
                }
                _PwdWatermarkVisibility = value;
                Notify("PwdWatermarkVisibility");
            }
        }       
    }
    #endregion
}
