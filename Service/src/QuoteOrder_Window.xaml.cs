using System.Collections.Generic;
using System.Linq;
using System.Windows;
using I4Framework;
using I4Framework.Define;
using TCTradeWrapperAPILib;
using DataObject = TCoreAPI.DataObject;

namespace Service
{
    /// <summary>
    /// The quote tile's order request (OrderBox_QuoteMonitor): shows the symbol and side, lets the
    /// trader pick the account and change price and quantity, and hands the order on to the order
    /// ticket through the service's own groups: SetAccount_QuoteMonitor with the account text
    /// ("Account(Name)" for a single account, the bare id for a group), then OrderBox_PlaceOrder
    /// with the order.
    /// </summary>
    public partial class QuoteOrder_Window : Window
    {
        private readonly DataObject data;

        public QuoteOrder_Window(DataObject data, List<ADIAccount> accounts, List<ADIAccount> groupAccounts, ADIAccount current)
        {
            InitializeComponent();
            this.data = data ?? new DataObject();
            text_symbol.Text = (this.data.SecurityName + " " + this.data.Symbol).Trim();
            // 1 buy, 2 sell, as the order ticket reads the side.
            text_side.Text = this.data.Side == "1" ? "Buy" : this.data.Side == "2" ? "Sell" : "";
            textBox_price.Text = this.data.Price;
            textBox_qty.Text = this.data.Qty;
            ReSetAcc(accounts, groupAccounts, current);
        }

        /// <summary>
        /// Refills the account choices; the trade API's account updates call it from their thread.
        /// </summary>
        public void ReSetAcc(List<ADIAccount> accounts, List<ADIAccount> groupAccounts, ADIAccount current)
        {
            Dispatcher.Invoke(() =>
            {
                comboBox_account.Items.Clear();
                foreach (ADIAccount acc in accounts.ToList())
                {
                    comboBox_account.Items.Add(acc.Account + "(" + acc.AccountName + ")");
                    if (acc == current) comboBox_account.SelectedIndex = comboBox_account.Items.Count - 1;
                }
                foreach (ADIAccount acc in groupAccounts.ToList())
                {
                    comboBox_account.Items.Add(acc.Account);
                    if (acc == current) comboBox_account.SelectedIndex = comboBox_account.Items.Count - 1;
                }
            });
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            data.Price = textBox_price.Text;
            data.Qty = textBox_qty.Text;
            string account = comboBox_account.SelectedItem as string;
            Close();
            if (account != null)
            {
                Func.SendMessage(this, MessageType.Request, account, "SetAccount_QuoteMonitor");
            }
            Func.SendMessage(this, MessageType.Request, data, "OrderBox_PlaceOrder");
        }
    }
}
