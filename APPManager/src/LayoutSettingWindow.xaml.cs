/*
 * Hosts MainContent.page9 in a reusable dialog window that takes its icon from the main window and
 * switches to the BlackWindow style when the Dark resources are active. Closing is turned into
 * hiding, so the same instance and its hosted page survive and can be shown again. The close
 * button, Escape and the system close all end by hiding this window and reactivating the main
 * window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// LayoutSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class LayoutSettingWindow : Window
    {
        public LayoutSettingWindow()
        {
            InitializeComponent();
            this.Icon = I4Framework.Prop.MainWindow.Icon;
            this.border.Child = MainContent.page9;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }

            // Called here so the template's close button and title bar get their handlers; each
            // lookup is null-checked because a part may be absent from the template in use.
            OnApplyTemplate();
            this.Closing += LayoutSettingWindow_Closing;
        }

        private void LayoutSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
            // Cancelling keeps the window alive after Hide, so later shows reuse this instance
            // rather than a closed window.
            e.Cancel = true;
        }

        //Override OnApplyTemplate to get the control
        public override void OnApplyTemplate()
        {
            //Get the certain winodw control from WindowChromeTemplate
            Button btn = this.GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
        }

        //滑鼠按下拖拉視窗的作用，缺少這個方法就不能拖拉視窗 set window draggable
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape reuses the close button handler, which ignores its null arguments.
            if (e.Key == System.Windows.Input.Key.Escape)
                btn_close_Click(null, null);
        }
    }
}
