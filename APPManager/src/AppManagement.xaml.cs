using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// The app management page of the NewAppManager "1", "2" and "4" layouts: a row (AppListItemSmall) for
    /// each installed app, where it is updated, deleted or its download cancelled.
    /// </summary>
    public partial class AppManagement : UserControl
    {
        public static AppManagement self;

        public AppManagement()
        {
            InitializeComponent();
            self = this;
        }

        public void AddItem(AppListItemSmall item)
        {
            if (!stackPanel.Children.Contains(item))
            {
                stackPanel.Children.Add(item);
            }
        }

        public void RemoveItem(AppListItemSmall item)
        {
            stackPanel.Children.Remove(item);
        }
    }
}
