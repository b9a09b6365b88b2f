/*
 * A second form of the trade-account binding window, where brokers come from BrokerList2's static
 * tables rather than from lists filled by the caller. Loaded fills a group selector, filtered by
 * MainContent.SessionType when session types are known. Choosing a group fills the connect
 * selector from that group's parallel key and name lists. A login with both fields filled sends
 * AddTradeAccount for the selected connect item, and results in the BindingTradeAccountResult
 * group drive a pending overlay and modal dialogs. Success closes the window, while failure leaves
 * it open for another try.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    public partial class TradeAccountLoginWindow2 : Window
    {
        public TradeAccountLoginData loginData = new TradeAccountLoginData();
        private BrokerList2 brokerList = new BrokerList2();
        private string ConnectType1 = "";
        private string ConnectType2 = "";


        public TradeAccountLoginWindow2()
        {
            InitializeComponent();
            this.DataContext = loginData;
            // The connect-type area is always shown here, whatever the number of entries.
            loginData.ConnectTypeVisibility = Visibility.Visible;
            this.Loaded += new RoutedEventHandler(TradeAccountLoginWindow2_Loaded);
            this.textBox_account.GotKeyboardFocus += textBox_account_GotKeyboardFocus;
            this.textBox_pwd.GotKeyboardFocus += textBox_pwd_GotKeyboardFocus;
            this.textBox_account.KeyDown += textBox_account_KeyDown;
            // The password watermark follows the box (Pwd is not bound).
            this.textBox_pwd.PasswordChanged += (s, e) => loginData.Pwd = textBox_pwd.Password;
            this.textBox_pwd.KeyDown += textBox_pwd_KeyDown;            
            btn_login.Click += btn_login_Click;            
            // Hooks the template close button now; template parts that are not found are skipped.
            OnApplyTemplate();
             
            // Result-message registration, which btn_close_Click and the success path remove
            // again.
            Func.RegisterMessage(this, "BindingTradeAccountResult", false);
            if (MainContent.AppExtendedResources == "Dark")
			{
                this.Style = Func.GetResource("BlackWindow", null) as Style;
			}
        }

        /// <summary>
        /// Enter in either field submits, the same as the login button.
        /// </summary>
        private void textBox_pwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_login_Click(null, null);
            }
        }

        private void textBox_account_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_login_Click(null, null);
            }
        }

        /// <summary>
        /// Checks the account, then the password, each with a modal prompt owned by this window
        /// that returns without sending. Unlike the first window, no overlay or cancel timer starts
        /// here; the overlay appears only when a result 1 message arrives.
        /// </summary>
        void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string id = textBox_account.Text;
                string pwd = textBox_pwd.Password;
                if (id == "")
                {
                    DialogWindow win = new DialogWindow(34, true, "", "", true);
                    win.text3.Text = Func.GetResource("APPM.k969", "Please enter account").ToString(); // "請輸入帳號";
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = this;
                    win.ShowDialog();
                    return;
                }
                if (pwd == "")
                {
                    DialogWindow win = new DialogWindow(34, true, "", "", true);
                    win.text3.Text = Func.GetResource("APPM.k970", "Please enter password").ToString(); // "請輸入密碼";
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = this;
                    win.ShowDialog();
                    return;
                }

                // With no connect item selected, nothing is sent and nothing is shown.
                if (combobox_connect.SelectedItem != null)
                {
                    string brokerID = (combobox_connect.SelectedItem as ComboBoxItem).Tag.ToString();
                    // Same pending marker as the first window: the key is the broker ID, a dash
                    // and the account, the value is -1, and it is stored before the request.
                    TradeAccount.dict_binding_account_status[brokerID + "-" + id] = -1;
                    MainContent.memberAPI.AddTradeAccount(brokerID, id, pwd, 0);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "AddTradeAccount " + brokerID + " " + id });
                }  
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void textBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_pwd.SelectAll();
        }

        void textBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_account.SelectAll();
        }


        /// <summary>
        /// Rebuilds the group selector each time Loaded runs.
        /// </summary>
        void TradeAccountLoginWindow2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                combobox_group.Items.Clear();
                // Detaching before attaching keeps a single SelectionChanged handler if Loaded
                // fires again.
                combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                combobox_group.SelectionChanged += combobox_group_SelectionChanged;

                ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
                ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();

                foreach (string loginKey in BrokerList2.dict_BrokerList.Keys)
                {
                    bool show = false;
                    // A group is listed when no session type is set, when the session-type table
                    // is empty, or when the group's type equals MainContent.SessionType. A key
                    // missing from a non-empty table throws KeyNotFoundException; the catch logs
                    // it and the remaining groups are not added.
                    if (MainContent.SessionType != "")
                    {
                        if (BrokerList2.dict_BrokerSessionType.Count > 0)
                        {
                            if (BrokerList2.dict_BrokerSessionType[loginKey] == MainContent.SessionType)
                            {
                                show = true;
                            }
                        }
                        else
                            show = true;
                    }
                    else
                    {
                        show = true;
                    }

                    if (show == true)
                    {
                        ComboBoxItem broker = new ComboBoxItem();
                        broker.Tag = loginKey;
                        broker.Content = BrokerList2.dict_BrokerList[loginKey];
                        combobox_group.Items.Add(broker);
                    }
                }
                if (combobox_group.Items.Count > 0)
                {
                    // Selecting the first group raises SelectionChanged, which fills the connect
                    // selector.
                    combobox_group.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Refills the connect selector for the chosen group from two index-aligned lists, with the
        /// key as Tag and the name as Content, then selects the first entry. The name list needs at
        /// least as many entries as the key list, or the loop throws and the catch logs it.
        /// </summary>
        void combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_connect.Items.Clear();
                ComboBoxItem item = combobox_group.SelectedItem as ComboBoxItem;
                // When no group is selected, the connect selector stays empty.
                if (item != null)
                {
                    string loginKey = item.Tag.ToString();

                    List<string> list_brokerkey = BrokerList2.dict_BrokerSessionKey[loginKey];
                    List<string> list_brokerName = BrokerList2.dict_BrokerSessionName[loginKey];

                    for (int row = 0; row < list_brokerkey.Count; row++)
                    {
                        string tag = list_brokerkey[row];
                        string broker = list_brokerName[row];
                        ComboBoxItem connectType = new ComboBoxItem();
                        connectType.Tag = tag;
                        connectType.Content = broker;
                        combobox_connect.Items.Add(connectType);
                    }
                    if (combobox_connect.Items.Count > 0)
                    {                       
                        combobox_connect.SelectedIndex = 0;
                    }
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region Framework

        /// <summary>
        /// Acts only on the BindingTradeAccountResult group with a boxed int payload. On 2 the
        /// success dialog is modal, so the overlay is hidden, the window closed and the
        /// registration removed only after the user dismisses it. On 1 the overlay shows. On 0 the
        /// failure dialog is shown modally, then the overlay is hidden and the window stays open
        /// for a retry.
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
                        new DialogWindow(34, true, "", "", true) { text3 = { Text = Func.GetResource("APPM.k971", "Adding trade account success").ToString() }, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();                                       
                        border_login.Visibility = Visibility.Collapsed;
                        this.Close();
                        Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                    }
                    else if (result == 1)//正在綁定
                    {
                        border_login.Visibility = Visibility.Visible;
                    }
                    else if (result == 0)//綁定失敗
                    {
                        //顯示alert
                        new DialogWindow(34, true, "", "", true) { text3 = { Text = Func.GetResource("APPM.k972", "Adding trade account fail").ToString() }, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                        border_login.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Attaches the close handler to PART_Close and hides image_icon, each only when the
        /// template contains that part.
        /// </summary>
        public override void OnApplyTemplate()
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

        /// <summary>
        /// Besides the success result, this is the path that closes the window and removes the
        /// message registration.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {            
            this.Close();
            Func.UnRegisterMessage(this, "BindingTradeAccountResult");
        }
        #endregion
    }
}
