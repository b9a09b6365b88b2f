using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace NewOrderBox
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow()
        {
            InitializeComponent();
            // Stored text may hold literal "\n" sequences, which become real line breaks here.
            txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "Confirm to use stop loss / stop profit order?").ToString().Replace("\\n", "\r\n");
            checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_no.Click += new RoutedEventHandler(btn_no_Click);
        }
        /// <summary>
        /// The "don't show again" checkbox is shown only when asked for; callers that want it
        /// shown also set its Visibility themselves.
        /// </summary>
        public DialogWindow(bool showCheckBox) : this()
        {
            checkBox.Visibility = showCheckBox ? Visibility.Visible : Visibility.Collapsed;
        }
        void btn_no_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // The opt-out is saved only while the checkbox is shown, so a hidden box never
            // suppresses the alert.
            if (checkBox.Visibility == Visibility.Visible)
            {
                if (checkBox.IsChecked == true)
                {
                    Func.SetAppCommonProperty("DontShowStopLossProfitOrderAlert", "1", false, null);
                }
            }
            // Setting DialogResult closes the modal dialog and returns true.
            DialogResult = true;
        }

    }
}
