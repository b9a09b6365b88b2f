/*
 * Code-behind for a user control that only loads its XAML-defined content and has no logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteItem.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteItem : UserControl
    {
        public QuoteItem()
        {
            InitializeComponent();
        }
    }
}
