/*
 * Hosts the BrokerList control in a window owned by the main window, taking its icon. A close from
 * the title bar button, Escape or the system ends in btn_close_Click. That method empties the
 * shared BrokerList dictionaries and controls, clears MainContent.win_broker, and shows either the
 * connection window or the main window depending on MainWindowPostfix.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// BrokerListWindow.xaml 的互動邏輯
    /// </summary>
    public partial class BrokerListWindow : Window
    {
        /// <summary>
        /// Set by btn_close_Click just before Close, so the Closing handler knows the close came
        /// from that method and does not call it again.
        /// </summary>
        private bool closing_by_button = false;

        public BrokerListWindow()
        {
            this.InitializeComponent();

            this.Owner = Prop.MainWindow;
            this.Icon = Prop.MainWindow.Icon;

            brokerList.parent_win = this;
            this.Closing += new CancelEventHandler(BrokerListWindow_Closing);

            // 設定主題棉反 Style
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // Hooks the template's close button and title bar now; the null checks cover parts the
            // template does not provide.
            this.OnApplyTemplate();
        }

        /// <summary>
        /// Every close is cancelled and the window only hidden. A close started elsewhere is sent
        /// on to btn_close_Click asynchronously, which calls Close again with the flag set; the
        /// flag is then reset here.
        /// </summary>
        private void BrokerListWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;

            if (!closing_by_button)
            {
                this.Dispatcher.BeginInvoke(new Action(() => btn_close_Click(null, null)));
            }
            closing_by_button = false;
        }

        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;

            if (btnClose != null)
            {
                btnClose.Click += btn_close_Click;
            }

            Border bdrTitle = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitle != null)
            {
                bdrTitle.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The custom title bar has to move the window itself through DragMove.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the search and shared data first, so the next GetBrokerList starts from
                // an empty list.
                brokerList.textBox_search.Text = "";

                BrokerList.dict_category.Clear();
                BrokerList.dict_broker.Clear();
                BrokerList.dict_cate_broker.Clear();
                BrokerList.dict_permission.Clear();

                brokerList.comboBox_type.Items.Clear();                
                brokerList.wrapPanel.Children.Clear();

                closing_by_button = true;
                this.Close();

                // Cleared after Close, which with the flag set only hides this window.
                MainContent.win_broker = null;

                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.connWin != null)
                    {
                        MainContent.connWin.Show();
                        MainContent.connWin.Activate();
                    }
                }
                else
                {
                    System.Windows.Application.Current.MainWindow.Show();
                    System.Windows.Application.Current.MainWindow.Activate();
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as the close button.
            if (e.Key == Key.Escape)
                btn_close_Click(null, null);
        }
    }
}
