using System.Windows;

namespace TCoreAPI
{
    /// <summary>
    /// The order confirmation window that Util.ShowOrderCheckBox opens.
    /// </summary>
    public partial class OrderCheckBox : Window
    {
        public OrderCheckBox()
        {
            InitializeComponent();
        }
    }
}
