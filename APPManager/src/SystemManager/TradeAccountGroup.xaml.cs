using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The account groups of the member, one TradeAccountGroupItem each: TradeAccount keeps the
    /// panel in step with OnGroupAccountUpdate (default groups first, then the user's).
    /// </summary>
    public partial class TradeAccountGroup : UserControl
    {
        public static TradeAccountGroup self = null;

        public TradeAccountGroup()
        {
            InitializeComponent();
            self = this;
        }
    }
}
