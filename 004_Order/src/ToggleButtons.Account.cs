using System.Windows.Controls;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        // The controls InitializeComponent (ToggleButtons.5) builds in code.
        private bool _contentLoaded;
        private CheckBox checkBox_all;
        private WrapPanel wrapPanel;
        private WrapPanel wrapPanel_Group;
    }
}
