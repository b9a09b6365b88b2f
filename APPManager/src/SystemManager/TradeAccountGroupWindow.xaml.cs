/*
 * Keeps one group window alive: the close button, Escape and the system close all end in the
 * Closing handler, which hides the window and puts the group list back in Context. The dark
 * BlackWindow style is used when the extended resources are "Dark".
 */
using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Menu "trace_account_group": shows TradeAccountGroup.self (made by TradeAccount) and a
    /// group's accounts. Closing hides it, so the one window is shown again.
    /// </summary>
    public partial class TradeAccountGroupWindow : Window
    {
        public TradeAccountGroupWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            Context.Content = TradeAccountGroup.self;
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }
            OnApplyTemplate();
            Closing += TradeAccountGroupWindow_Closing;
        }

        private void TradeAccountGroupWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            // A window closed while it shows one group's accounts therefore reopens on the list of
            // groups.
            Context.Content = TradeAccountGroup.self;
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
