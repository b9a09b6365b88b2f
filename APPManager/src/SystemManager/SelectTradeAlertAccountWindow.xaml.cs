using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Picks one of the member's trade accounts for the risk and sliced/iceberg settings: the
    /// "group-account" keys TradeAccount gives a display name (dict_showName).
    /// </summary>
    public partial class SelectTradeAlertAccountWindow : Window
    {
        public string select_broker_acc = "";
        public string select_account_name = "";

        public SelectTradeAlertAccountWindow()
        {
            InitializeComponent();
            foreach (string key in TradeAccount.dict_showName.Keys.ToList())
            {
                listBox_account.Items.Add(new ListBoxItem() { Content = TradeAccount.dict_showName[key], Tag = key });
            }
            listBox_account.MouseDoubleClick += (s, e) => btn_ok_Click(null, null);
            btn_ok.Click += btn_ok_Click;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = listBox_account.SelectedItem as ListBoxItem;
            if (item == null) return;
            select_broker_acc = item.Tag.ToString();
            select_account_name = item.Content.ToString();
            DialogResult = true;
        }
    }
}
