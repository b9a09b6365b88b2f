/*
 * Builds the main left menu in code: four styled buttons, with localized captions and English
 * fallback text, are added to the stack panel and stored in static fields. A press on any of them
 * routes through one handler that reads the button's Tag. That handler either shows the matching
 * page through MainContent.self.ShowPage or, for the update button, opens a modal confirmation
 * dialog. The control also listens for UpdateAppCountText messages and shows the number they carry
 * in a badge.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace APPManager
{
    /// <summary>
    /// MenuBar.xaml 的互動邏輯
    /// </summary>
    public partial class MenuBar : UserControl
    {
        /// <summary>
        /// Static, so other code can reach the menu buttons without a MenuBar reference; each new
        /// MenuBar replaces them with its own buttons.
        /// </summary>
        public static Button btn1;
        public static Button btn2;
        public static Button btn3;
        public static Button btn4;

        public MenuBar()
        {
            InitializeComponent();

            btn1 = new Button();
            btn1.Style = I4Framework.Func.GetResource("APPM.MenuItem1") as Style;
            btn1.Content = I4Framework.Func.GetResource("APPM.k1701", "APP List").ToString();
            // The Tag carries the page number that the press handler parses and passes to
            // ShowPage, "1" to "3" here; "4" is handled separately.
            btn1.Tag = "1";
            btn1.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            btn2 = new Button();
            btn2.Style = I4Framework.Func.GetResource("APPM.MenuItem2") as Style;
            btn2.Content = I4Framework.Func.GetResource("APPM.k1702", "APP Manage").ToString();
            btn2.Tag = "2";
            btn2.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            btn3 = new Button();
            btn3.Style = I4Framework.Func.GetResource("APPM.MenuItem3") as Style;
            btn3.Content = I4Framework.Func.GetResource("APPM.k1703", "System Setting").ToString();
            btn3.Tag = "3";
            btn3.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            btn4 = new Button();
            btn4.Style = I4Framework.Func.GetResource("APPM.MenuItem4") as Style;
            btn4.Content = I4Framework.Func.GetResource("APPM.k1704", "System Update").ToString();
            btn4.Tag = "4";
            btn4.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            // The update button starts hidden, and nothing in this control shows it again.
            btn4.Visibility = Visibility.Collapsed;

            this.stackPanel.Children.Add(btn1);
            this.stackPanel.Children.Add(btn2);
            this.stackPanel.Children.Add(btn3);
            this.stackPanel.Children.Add(btn4);

            I4Framework.Func.RegisterMessage(this, "UpdateAppCountText");
        }

        /// <summary>
        /// Uses the preview press event, which fires as soon as the button is pressed rather than
        /// after a full click.
        /// </summary>
        private void btn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button btn = sender as Button;

            if (btn.Tag.ToString() == "4")
            {
                // The counter is raised before the dialog opens; ShowDialog then blocks this
                // handler until the dialog closes.
                MainContent.self.UpdateConfirmDialogCount += 1;
                DialogWindow dlgk = new DialogWindow(1, true, "", "", true);
                dlgk.Owner = Application.Current.MainWindow;
                dlgk.ShowDialog();
            }
            else
            {
                // Any Tag other than "4" is parsed as the page number, for example "2" shows page
                // 2 with the remaining arguments 1, "" and "".
                MainContent.self.ShowPage(int.Parse(btn.Tag.ToString()), 1, "", "");
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateAppCountText")
                {
                    // An empty or "0" message hides the badge and clears its text; any other
                    // value, such as "3", is shown as is.
                    if (MsgData.ToString() == "" || MsgData.ToString() == "0")
                    {
                        this.border_count.Visibility = Visibility.Collapsed;
                        this.text_count.Text = "";
                    }
                    else
                    {
                        this.border_count.Visibility = Visibility.Visible;
                        this.text_count.Text = MsgData.ToString();
                    }
                }
            }
            catch (Exception etext)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, etext.Message + Environment.NewLine + etext.StackTrace);
            }
        }
    }
}
