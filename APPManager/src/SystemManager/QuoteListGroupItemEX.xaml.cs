/*
 * Represents one broker group inside a quote group, holding that group's quote items by key and
 * showing its broker group name once the control loads.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteListGroupItemEX.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteListGroupItemEX : UserControl
    {

        /// <summary>
        /// Read by UpdateAccountInfo and QuoteListHeader.AddItem, which look for an item with
        /// status 1 to find a connection.
        /// </summary>
        public Dictionary<string, QuoteListItemEX> dict_quoteListItem = new Dictionary<string, QuoteListItemEX>();

        public string group = "";
        public string brokerGroupName = "";
        /// <summary>
        /// group must match a header's group for QuoteListHeader.AddItem to accept the item, and
        /// brokerGroupName is that header's dictionary key.
        /// </summary>
        public QuoteListGroupItemEX(string group,string brokerGroupName)
        {
            InitializeComponent();

            this.group = group;
            this.brokerGroupName = brokerGroupName;
            this.Loaded += QuoteListGroupItemEX_Loaded;
        }

        private void QuoteListGroupItemEX_Loaded(object sender,RoutedEventArgs e)
        {
            this.text1.Text = this.brokerGroupName;
        }
    }
}
