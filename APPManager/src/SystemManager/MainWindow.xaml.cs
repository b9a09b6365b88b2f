// The system manager's window: it hides instead of closing, so the shell keeps one.
using System.Windows;

namespace APPManager.SystemManager
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Closing += (s, e) =>
            {
                e.Cancel = true;
                Hide();
            };
        }
    }
}
