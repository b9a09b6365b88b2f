using System.Windows.Controls;

namespace Order
{
    /// <summary>The margin view: the shown accounts' margin rows (Common.marginData).</summary>
    public partial class UserControl1 : UserControl
    {
        public static UserControl1 self;

        public UserControl1()
        {
            InitializeComponent();
            self = this;
        }
    }
}
