using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using I4Framework;

namespace Order
{
    /// <summary>
    /// Picks the levels the position grid is grouped by (in list order) and applies them with
    /// parent_position.SetGroup. One window is kept and shown again: closing only hides it.
    /// UserControl2 has no grouping to apply, so a report panel's choice changes nothing.
    /// </summary>
    public partial class SetGroupWindow : Window
    {
        public static SetGroupWindow self;
        public UserControl2 parent_report;
        public UserControl4 parent_position;

        /// <summary>kind 1 opens it for a report panel, 2 for the position panel.</summary>
        public SetGroupWindow(int kind)
        {
            InitializeComponent();
            self = this;
            // The group paths and their labels, as UserControl4's Group A and Group B buttons give them.
            list_group.ItemsSource = new List<ColumnData>
            {
                new ColumnData { Name = Func.GetResource("PositionReport.k03", "Account").ToString() },
                new ColumnData { Name = "ProductType" },
                new ColumnData { Name = "Exchange" },
                new ColumnData { Name = "LeftDay" },
            };
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (parent_position != null)
            {
                string[] paths = { "ShowAccount", "ProductType", "Exchange", "LeftDayString" };
                List<ColumnData> items = (List<ColumnData>)list_group.ItemsSource;
                parent_position.SetGroup(paths.Where((p, i) => items[i].Check).ToList(), items.Where(c => c.Check).Select(c => c.Name).ToList());
            }
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A window cannot be hidden while it is closing, so the hide is queued.
            e.Cancel = true;
            Dispatcher.BeginInvoke(new System.Action(Hide));
        }
    }
}
