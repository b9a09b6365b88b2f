using System.Windows;

namespace TCoreAPI
{
    /// <summary>
    /// A message with yes/no buttons; DialogResult tells which was pressed.
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow(bool showCheckBox)
        {
            InitializeComponent();
            checkBox.Visibility = showCheckBox ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
