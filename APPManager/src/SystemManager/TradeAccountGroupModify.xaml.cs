using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The accounts of one group, as TradeAccount keeps them (hash_trade_group for the user's
    /// groups, hash_trade_group_default for the others); refreshed on each group or trade update.
    /// </summary>
    public partial class TradeAccountGroupModify : UserControl
    {
        public static TradeAccountGroupModify self = null;
        public string groupName = "";

        public TradeAccountGroupModify()
        {
            InitializeComponent();
            self = this;
            btn_back.Click += btn_back_Click;
        }

        /// <summary>TradeAccount calls this from the API's thread too, so the list is rebuilt on this page's dispatcher.</summary>
        public void UpdateAccountInfo()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    text_title.Text = groupName;
                    listBox_account.Items.Clear();
                    // Lines are "account,name,type,status,multiple,broker,investor,investor name".
                    List<string> list = (TradeAccount.hash_trade_group[groupName] ?? TradeAccount.hash_trade_group_default[groupName]) as List<string>;
                    if (list == null) return;
                    foreach (string line in list)
                    {
                        string[] s = line.Split(',');
                        listBox_account.Items.Add(s[0] + " (" + s[1] + ")  " + s[5] + "  x" + s[4]);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            TradeAccountGroupWindow win = Window.GetWindow(this) as TradeAccountGroupWindow;
            if (win != null) win.Context.Content = TradeAccountGroup.self;
        }
    }
}
