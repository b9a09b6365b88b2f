/*
 * Hosts the app store page in a window that is hidden instead of closed, so the single shared
 * instance can be shown again. Its close button, title bar, Escape key and the window close
 * command all lead to Hide.
 */
using System.Windows;
using System.Windows.Input;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// AppStoreWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AppStoreWindow : Window
    {
        public AppStoreWindow()
        {
            InitializeComponent();
            this.Loaded += AppStoreWindow_Loaded;
            // These two version types get the other page and a fixed width of 700; every other
            // type gets the page that the store icon also attaches when the content is empty.
            if (Common.version_type == Common.VersionType.EvviViaOEM || Common.version_type == Common.VersionType.SolviTec)
            {
                Context.Content = MainContent.page1;
                this.Width = 700;
            }
            else
            {
                Context.Content = MainContent.page1_3;
            }

            this.Closing += new System.ComponentModel.CancelEventHandler(AppStoreWindow_Closing);
            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow") as Style;
            // Hooks the close button and the title bar dragging; template parts not found at this
            // point return null and are skipped.
            OnApplyTemplate();
        }
        private void AppStoreWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Icon = Prop.MainWindow.Icon;
        }

        public override void OnApplyTemplate()
        {
            var closeButton = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (closeButton != null)
            {
                closeButton.Click += new RoutedEventHandler(btn_close_Click);
            }

            var titleBar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Cancelling the close keeps the instance alive for the next Show.
        /// </summary>
        private void AppStoreWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_close_Click(null, null);
            }
        }
    }
}
