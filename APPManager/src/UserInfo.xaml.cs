/*
 * Shows the login ID and the server time, binding the time text to MainContent.serverTimeData. The
 * newest instance is kept in the static self so other code can call ChangeLoginID. On load, Tag is
 * read as "color,flag": the colour sets the login ID text, and a flag of "0" hides the plus text
 * and the image.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>
    /// UserInfo.xaml 的互動邏輯
    /// </summary>
    public partial class UserInfo : UserControl
    {
        /// <summary>
        /// Overwritten by each new instance, so it points to the one constructed last.
        /// </summary>
        public static UserInfo self = null;
        public UserInfo()
        {
            InitializeComponent();
            self = this;
            text_server_time.DataContext = MainContent.serverTimeData;
            Loaded += new RoutedEventHandler(UserInfo_Loaded);
        }

        private void UserInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Tag != null)
                {
                    // E.g. Tag "Red,0" gives red login text and hides both elements, while
                    // "#FF00FF00" alone only sets the colour.
                    string[] strs = Tag.ToString().Split(',');
                    if (strs.Length > 1)
                    {
                        if (strs[1] == "0")
                        {
                            text_plus.Visibility = Visibility.Collapsed;
                            image.Visibility = Visibility.Collapsed;
                        }
                    }
                    if (strs.Length > 0)
                    {
                        // A colour that can't be parsed throws, and the catch below logs it; a
                        // visibility change made just before is kept.
                        text_loginid.Foreground = (new BrushConverter().ConvertFromString(strs[0]) as SolidColorBrush);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void ChangeLoginID(string loginid)
        {
            text_loginid.Text = loginid;
        }
    }
}
