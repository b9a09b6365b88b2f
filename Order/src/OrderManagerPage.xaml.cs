using System.Windows.Controls;

namespace Order
{
    /// <summary>The order manager's page, the one I4Host shows (--page Order.OrderManagerPage).</summary>
    public partial class OrderManagerPage : UserControl
    {
        public OrderManagerPage()
        {
            InitializeComponent();
        }
    }
}
