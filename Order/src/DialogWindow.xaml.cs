/*
 * Shows one short message for the order manager. The first constructor turns a numeric message
 * type into a default English text and looks that text up among the resources under a key built
 * from the number. It also shows or hides the OK button. The second constructor takes a
 * Common.WindowType and converts it to the same number.
 */
using System.Windows;
using I4Framework;

namespace Order
{
    /// <summary>
    /// The order manager's message box: msgType picks the message (resource
    /// "OrderManager.DialogWindow.Type" + msgType), which the caller may replace through text1;
    /// showButton shows the OK button.
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow(int msgType, bool showButton, string param1, string param2)
        {
            InitializeComponent();
            string text;
            // Any other number gets an empty default text.
            switch (msgType)
            {
                case 3: text = "The order could not be changed."; break;
                case 4: text = "The margin query failed."; break;
                case 5: text = "The position query failed."; break;
                case 8: text = "The position query timed out."; break;
                case 9: text = "This position can't be exercised."; break;
                case 10: text = "There is no quantity available to exercise."; break;
                case (int)Common.WindowType.OutsideOfHourOrder: text = "Exercise is not available at this time."; break;
                default: text = ""; break;
            }
            // For type 4 the key is "OrderManager.DialogWindow.Type4", and "The margin query
            // failed." is passed as the fallback.
            text1.Text = Func.GetResource("OrderManager.DialogWindow.Type" + msgType, text).ToString();
            btn_ok.Visibility = showButton ? Visibility.Visible : Visibility.Collapsed;
        }

        public DialogWindow(Common.WindowType windowType, bool showButton, string param1, string param2)
            : this((int)windowType, showButton, param1, param2)
        {
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }
    }
}
