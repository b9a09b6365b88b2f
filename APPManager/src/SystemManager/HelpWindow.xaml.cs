/*
 * Shows a single Help page in a window that takes the dark BlackWindow style when the extended
 * resources are "Dark". The template's close button, Escape and the system close all go through
 * Close, which the Closing handler turns into Hide.
 */
using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>Menu "help": the Help page in a window. Closing hides it, so the one window is shown again.</summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            border.Child = new Help();
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }
            OnApplyTemplate();
            Closing += HelpWindow_Closing;
        }

        private void HelpWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            // Cancelling keeps the window and its Help page alive for the next showing.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            if (GetTemplateChild("PART_Close") is Button closebtn) closebtn.Click += (s, e) => Close();
            if (GetTemplateChild("PART_TITLEBAR") is Border bdr) bdr.MouseLeftButtonDown += (s, e) => DragMove();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }
    }
}
