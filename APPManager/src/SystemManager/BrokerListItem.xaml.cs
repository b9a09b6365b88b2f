/*
 * Shows one broker as a clickable tile that opens a trade account login window for it. On click,
 * each of the tile's service ids is turned into a permission string through
 * BrokerList.dict_permission. Each permission is passed to the trade account API, whose "id:name"
 * pairs fill the login window's broker id and name lists. The window given in parent_win is
 * disabled while the login window is open and enabled again when it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// BrokerListItem.xaml 的互動邏輯
    /// </summary>
    public partial class BrokerListItem : UserControl
    {
        /// <summary>
        /// Service ids for the current region, set by BrokerList; null is logged as having no
        /// permission.
        /// </summary>
        public List<int> list_service_id;
        public Window parent_win = null;       

        public BrokerListItem()
        {
            this.InitializeComponent();
            grid.MouseLeftButtonUp += grid_MouseLeftButtonUp;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.text_name.Foreground = Func.GetResource("AppManagerItemFGColor",null) as SolidColorBrush;                
            }
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A new login window is created on each click, and its Closed event re-enables the
                // parent.
                TradeAccountLoginWindow win_trade_login = new TradeAccountLoginWindow();                
                win_trade_login.Closed += win_Closed;
                win_trade_login.loginData.Broker = text_name.Text;

                // With MainWindowPostfix "4" the login window is owned by the broker window in
                // MainContent.win_broker; otherwise by the application's main window.
                if (MainContent.MainWindowPostfix == "4")                
                    win_trade_login.Owner = MainContent.win_broker;                
                else                
                    win_trade_login.Owner = System.Windows.Application.Current.MainWindow;
                
                win_trade_login.Topmost = true;

                if (list_service_id != null)
                {
                    foreach (int service_id in list_service_id)
                    {
                        if (BrokerList.dict_permission.ContainsKey(service_id))
                        {
                            string permission = BrokerList.dict_permission[service_id];
                            win_trade_login.list_permission.Add(permission);

                            // Holding Ctrl while clicking also logs each resolved permission.
                            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                Func.SystemLogger(Define.LogStatus.STATUS, this, new string[] { win_trade_login.loginData.Broker + " permission = " + permission });
                            }

                            // The API result is read as comma-separated "id:name" pairs. Example:
                            // "11:Alpha,12:Beta" adds ids 11 and 12 and names Alpha and Beta; an
                            // entry without a colon adds nothing, as does an empty result.
                            string str_accout = AddAccountPermission(permission);
                            string[] sp1 = str_accout.Split(',');
                            foreach (string str in sp1)
                            {
                                string[] sp2 = str.Split(':');
                                if (sp2.Length > 1)
                                {
                                    win_trade_login.list_brokerID.Add(sp2[0]);
                                    win_trade_login.list_brokerName.Add(sp2[1]);
                                }
                            }
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.STATUS, this, new string[] { win_trade_login.loginData.Broker + " touService=" + service_id + " 找不到對應的 permission"  });
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.STATUS, this, new string[] { win_trade_login.loginData.Broker + " 無對應的 permission" });
                }

                if (MainContent.MainWindowPostfix != "4")
                {
                    System.Windows.Application.Current.MainWindow.Activate();
                }

                // The parent stays disabled so no other broker can be clicked until win_Closed
                // enables it again.
                if (parent_win != null)
                    parent_win.IsEnabled = false;

                win_trade_login.Show();
                win_trade_login.Activate();
                win_trade_login.textBox_account.Focus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void win_Closed(object sender, EventArgs e)
        {
            if (parent_win != null)
                parent_win.IsEnabled = true;
        }

        /// <summary>
        /// Wraps the trade account API call; an exception is logged and an empty string returned,
        /// so the caller's parsing adds no pairs.
        /// </summary>
        private string AddAccountPermission(string premission)
        {
            string name = "";
            try
            {
                name = MainContent.TradeAccountAPI.AddAccountPermission(premission);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return name;
        }

    }
}
