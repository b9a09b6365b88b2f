/*
 * Loads the control's XAML layout and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteGroupItem.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteGroupItem : UserControl
    {
        public QuoteGroupItem()
        {
            InitializeComponent();
        }
    }
}
