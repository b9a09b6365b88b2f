/*
 * A row for one account group: the name goes into text1 when the row loads, and a left-button
 * release opens the group's accounts in the surrounding TradeAccountGroupWindow, reusing one
 * shared TradeAccountGroupModify page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>One account group; a click shows its accounts (TradeAccountGroupModify) in the group window.</summary>
    public partial class TradeAccountGroupItem : UserControl
    {
        public string groupName = "";
        /// <summary>1 for a group the user made, 0 for a default group.</summary>
        public int userAdd;

        public TradeAccountGroupItem()
        {
            InitializeComponent();
            Loaded += TradeAccountGroupItem_Loaded;
            grid.MouseLeftButtonUp += grid_MouseLeftButtonUp;
        }

        private void TradeAccountGroupItem_Loaded(object sender, RoutedEventArgs e)
        {
            text1.Text = groupName;
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TradeAccountGroupWindow win = Window.GetWindow(this) as TradeAccountGroupWindow;
            if (win == null || image_arrow.Visibility != Visibility.Visible) return;
            // The page sets self in its constructor, so it is created once and reused; groupName
            // must be set before UpdateAccountInfo, which reads it when it rebuilds the list.
            if (TradeAccountGroupModify.self == null) new TradeAccountGroupModify();
            TradeAccountGroupModify.self.groupName = groupName;
            TradeAccountGroupModify.self.UpdateAccountInfo();
            win.Context.Content = TradeAccountGroupModify.self;
        }
    }
}
