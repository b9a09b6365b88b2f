/*
 * Shows one account's order reports as a list copied once, when the control is built.
 */
using System.Linq;
using System.Windows.Controls;

namespace Order
{
    /// <summary>The order reports of one account ("BrokerID-Account").</summary>
    public partial class OrderReport : UserControl
    {
        public OrderReport(string brokerAccount)
        {
            InitializeComponent();
            // ToList copies, so reports added later don't appear here.
            myDataGrid.ItemsSource = Common.list_all_report.Where(r => r.BrokerID + "-" + r.Account == brokerAccount).ToList();
        }
    }
}
