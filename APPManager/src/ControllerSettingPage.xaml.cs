// The controllers' settings page: the tabs are added and removed by MainContent
// (AddSystemSetting, UpdateControllerList).
using System.Windows.Controls;

namespace APPManager
{
    public partial class ControllerSettingPage : UserControl
    {
        public ControllerSettingPage()
        {
            InitializeComponent();
        }
    }
}
