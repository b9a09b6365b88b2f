using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Menu "system_setting" and ShowPage(3, n) of layout "4": the settings page in a window of
    /// its own. Closing hides it, so the one window is shown again.
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            border.Child = new SystemSettingPage();
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }
            OnApplyTemplate();
            Closing += SettingWindow_Closing;
        }

        private void SettingWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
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
