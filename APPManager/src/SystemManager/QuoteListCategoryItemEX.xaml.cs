/*
 * Code-behind for a category list control that loads its XAML content and carries a cate string,
 * which is empty by default.
 */
using I4Framework;
using I4Framework.Define;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteListCategoryItemEX.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteListCategoryItemEX : UserControl
    {
        public string cate = "";

        public QuoteListCategoryItemEX()
        {
            InitializeComponent();

            

        }


    }
}
