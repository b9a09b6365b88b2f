using I4Framework;
using System.Windows;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The Greeks type the apps subscribe with (TCoreAPI.Quote.SubGreeks reads "GreeksType",
    /// REAL or MDL, from the shared settings when no app property sets it).
    /// </summary>
    public partial class GreeksSettingWindow : Window
    {
        public GreeksSettingWindow(string brokerGroupName)
        {
            InitializeComponent();
            text_broker.Text = brokerGroupName;
            if (Func.GetAppGlobalPermanentData("GreeksType", "REAL") == "MDL") radio_model.IsChecked = true;
            else radio_real.IsChecked = true;
            btn_ok.Click += btn_ok_Click;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Func.SetAppGlobalPermanentData("GreeksType", radio_model.IsChecked == true ? "MDL" : "REAL");
            DialogResult = true;
        }
    }
}
