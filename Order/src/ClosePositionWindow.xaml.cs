using System.Windows;

namespace Order
{
    /// <summary>
    /// Closes one position through UserControl4.ClosePosition at the price chosen: market, the
    /// bid or ask, or the last price moved by a number of ticks against the position.
    /// </summary>
    public partial class ClosePositionWindow : Window
    {
        private PositionData data;

        public ClosePositionWindow(PositionData pd)
        {
            InitializeComponent();
            data = pd;
            if (pd != null)
            {
                text_position.Text = pd.ShowAccount + "  " + pd.ProductName + "  " + pd.QtyString;
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (data != null)
            {
                int priceType = radio_bidask.IsChecked == true ? 1 : (radio_tick.IsChecked == true ? 2 : 0);
                UserControl4.self.ClosePosition(data, priceType, intUpDown_tick.Value ?? 0);
            }
            DialogResult = true;
        }
    }
}
