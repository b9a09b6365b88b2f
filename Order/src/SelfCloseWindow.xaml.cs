using System.Windows;

namespace Order
{
    /// <summary>
    /// Asks the quantity and close flag of a self-close (SHFE options); OK leaves them in qty and
    /// closeFlag with DialogResult true.
    /// </summary>
    public partial class SelfCloseWindow : Window
    {
        public int qty;
        public int closeFlag;

        public SelfCloseWindow(PositionData pd)
        {
            InitializeComponent();
            text_position.Text = pd.ShowAccount + "  " + pd.ProductName;
            intUpDown_qty.Value = pd.LongAvailable;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            qty = intUpDown_qty.Value ?? 0;
            closeFlag = intUpDown_closeFlag.Value ?? 0;
            DialogResult = true;
        }
    }
}
