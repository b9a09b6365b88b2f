/*
 * A user control that only loads its XAML layout and exposes a public cate string, which stays
 * empty until other code sets it.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for AppListCategoryItem.xaml
    /// </summary>
    public partial class AppListCategoryItem : UserControl
    {
        public string cate = "";
        public AppListCategoryItem()
        {
            InitializeComponent();
        }
    }
}
