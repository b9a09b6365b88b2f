// The close-option question of the shell's close buttons: the caller reads the choice
// (radioBtn_hide / radioBtn_close, checkBox_doNotShowAgain) when DialogResult is true.
using System.Windows;

namespace APPManager
{
    public partial class CloseOptionWindow : Window
    {
        public CloseOptionWindow()
        {
            InitializeComponent();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
