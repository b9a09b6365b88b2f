/*
 * Shows the shared MainContent.page4 content in its own window; closing the window only hides it,
 * so the same window and page can be shown again.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteAccountWindow.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAccountWindow : Window
    {
        /// <summary>
        /// Applies the dark window style when the resources are "Dark", then calls OnApplyTemplate
        /// so the close button and title bar get their handlers.
        /// </summary>
        public QuoteAccountWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            border.Child = MainContent.page4;
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            OnApplyTemplate();

            Closing += QuoteAccountWindow_Closing;
        }

        /// <summary>
        /// Cancelling the close keeps the window object alive for reuse, and page4 is assigned to
        /// border again.
        /// </summary>
        void QuoteAccountWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            border.Child = MainContent.page4;
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            // Template parts that are missing are skipped, leaving that button or drag handler
            // unhooked.
            if (GetTemplateChild("PART_Close") is Button closebtn) closebtn.Click += btn_close_Click;
            if (GetTemplateChild("PART_TITLEBAR") is Border bdr) bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            border.Child = MainContent.page4;
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Escape takes the same path as the close button: the window is hidden, not closed.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_close_Click(null, null);
            }
        }

    }
}
