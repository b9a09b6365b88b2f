using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace Order
{
    /// <summary>The positions by expiry: Common.positionDatas grouped by end date.</summary>
    public partial class UserControl5 : UserControl
    {
        /// <summary>Refreshed when a position's end date becomes known.</summary>
        public static ICollectionView view;

        public UserControl5()
        {
            InitializeComponent();
            view = new ListCollectionView(Common.positionDatas);
            view.GroupDescriptions.Add(new PropertyGroupDescription("EndDate"));
            myDataGrid.ItemsSource = view;
        }
    }
}
