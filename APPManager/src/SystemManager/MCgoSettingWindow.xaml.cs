using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Menu "mcgo_setting" and Help's offer after installing the remote-desktop tool: the
    /// multi-login switch, kept in the shared setting "MCgoEnable". Closing hides the window.
    /// </summary>
    public partial class MCgoSettingWindow : Window
    {
        public MCgoSettingWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            checkBox_enable.Click += (s, e) => Func.SetAppGlobalPermanentData("MCgoEnable", checkBox_enable.IsChecked == true ? "1" : "0");
            Closing += MCgoSettingWindow_Closing;
            Reload();
        }

        /// <summary>Shows the setting as saved.</summary>
        public void Reload()
        {
            checkBox_enable.IsChecked = Func.GetAppGlobalPermanentData("MCgoEnable", "0") == "1";
        }

        private void MCgoSettingWindow_Closing(object sender, CancelEventArgs e)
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
