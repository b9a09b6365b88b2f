using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Menu "price_display": whether fractional prices show a whole number as "N 0/den". TCoreAPI.Util
    /// shows it so while the shared setting "ZeroNumerator" reads "false", the default.
    /// </summary>
    public partial class PriceDisplayWindow : Window
    {
        public PriceDisplayWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            checkBox_zeroNumerator.IsChecked = Func.GetAppGlobalPermanentData("ZeroNumerator", "False").ToLower() == "false";
            checkBox_zeroNumerator.Click += (s, e) => Func.SetAppGlobalPermanentData("ZeroNumerator", checkBox_zeroNumerator.IsChecked == true ? "False" : "True");
            Closing += PriceDisplayWindow_Closing;
        }

        private void PriceDisplayWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Hide();
        }
    }
}
