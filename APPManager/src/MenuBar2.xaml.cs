/*
 * Drives the second menu layout, whose buttons come from XAML in pairs. Each btnN gets a selected
 * style and each btnN_2 a normal style, with the same localized caption and Tag, so both buttons
 * of a pair lead to the same page. Presses route through one handler that shows the page numbered
 * by the Tag via MainContent.self.ShowPage, or for Tag "4" opens a modal update confirmation
 * dialog. When the main window postfix is "4", the system setting pair is hidden and the dialog is
 * owned by the window hosting this menu. UpdateAppCountText messages drive a count badge.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// MenuBar2.xaml 的互動邏輯
    /// </summary>
    public partial class MenuBar2 : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance so other code can reach the menu;
        /// constructing another MenuBar2 replaces it.
        /// </summary>
        public static MenuBar2 self;

        public MenuBar2()
        {
            InitializeComponent();

            self = this;
            this.Loaded += this.MenuBar2_Loaded;

            this.btn1.Style = I4Framework.Func.GetResource("APPM.MenuItem1_2_Selected") as Style;
            this.btn1_2.Style = I4Framework.Func.GetResource("APPM.MenuItem1_2") as Style;
            this.btn1.Content = I4Framework.Func.GetResource("APPM.k1705", "APP List").ToString();
            this.btn1_2.Content = I4Framework.Func.GetResource("APPM.k1705", "APP List").ToString();
            this.btn1.Tag = "1";
            this.btn1_2.Tag = "1";
            this.btn1.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            this.btn1_2.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);

            this.btn2.Style = I4Framework.Func.GetResource("APPM.MenuItem2_2_Selected") as Style;
            this.btn2_2.Style = I4Framework.Func.GetResource("APPM.MenuItem2_2") as Style;
            this.btn2.Content = I4Framework.Func.GetResource("APPM.k1706", "Downloaded").ToString();
            this.btn2_2.Content = I4Framework.Func.GetResource("APPM.k1706", "Downloaded").ToString();
            this.btn2.Tag = "2";
            this.btn2_2.Tag = "2";
            this.btn2.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            this.btn2_2.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);

            this.btn3.Style = I4Framework.Func.GetResource("APPM.MenuItem3_2_Selected") as Style;
            this.btn3_2.Style = I4Framework.Func.GetResource("APPM.MenuItem3_2") as Style;
            this.btn3.Content = I4Framework.Func.GetResource("APPM.k1707", "System Setting").ToString();
            this.btn3_2.Content = I4Framework.Func.GetResource("APPM.k1707", "System Setting").ToString();
            this.btn3.Tag = "3";
            this.btn3_2.Tag = "3";
            this.btn3.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            this.btn3_2.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);

            this.btn4.Style = I4Framework.Func.GetResource("APPM.MenuItem4_2") as Style;
            this.btn4.Content = I4Framework.Func.GetResource("APPM.k1704", "System Update").ToString();
            this.btn4.Tag = "4";
            this.btn4.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_PreviewMouseLeftButtonDown);
            // The update button starts collapsed, and this control never makes it visible.
            this.btn4.Visibility = Visibility.Collapsed;

            I4Framework.Func.RegisterMessage(this, "UpdateAppCountText");
        }

        /// <summary>
        /// Deferred to Loaded; with postfix "4" the system setting pair is collapsed and the badge
        /// margin becomes 3 on top and 15 on the right.
        /// </summary>
        private void MenuBar2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.MainWindowPostfix == "4")
                {
                    this.btn3.Visibility = Visibility.Collapsed;
                    this.btn3_2.Visibility = Visibility.Collapsed;
                    this.border_count.Margin = new Thickness(0, 3, 15, 0);
                }
            }
            catch (Exception etext)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, etext.Message + Environment.NewLine + etext.StackTrace);
            }
        }

        private void btn_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                // A Tag of "4" opens the update dialog after bumping
                // MainContent.self.UpdateConfirmDialogCount; any other Tag is parsed as a page
                // number, for example "3" shows page 3 with the remaining arguments 1, "" and "".
                if (btn.Tag.ToString() == "4")
                {
                    MainContent.self.UpdateConfirmDialogCount += 1;
                    DialogWindow dlgk = new DialogWindow(1, true, "", "", true);
                    dlgk.Owner = Application.Current.MainWindow;
                    // With postfix "4" the dialog is owned by the window that contains this menu
                    // instead of the application's main window, so it stays above that window.
                    if (MainContent.MainWindowPostfix == "4")
                        dlgk.Owner = Window.GetWindow(this);
                    dlgk.ShowDialog();
                }
                else
                {
                    // Errors here, including a Tag that does not parse as a number, are caught and
                    // logged below rather than raised.
                    MainContent.self.ShowPage(int.Parse(btn.Tag.ToString()), 1, "", "");
                }
            }
            catch (Exception etext)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, etext.Message + Environment.NewLine + etext.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateAppCountText")
                {
                    // Same badge rule as the main menu: "" or "0" hides and clears it, and
                    // anything else is shown verbatim.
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
