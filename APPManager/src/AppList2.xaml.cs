/*
 * Keeps the installed apps' tiles in a wrap panel, reachable through the static self. A tile is
 * added only once, and removing an app takes its tile out of both the panel and MainContent's
 * shared list.
 */
using System.Linq;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>The app page of the NewAppManager "1" layout: the tiles of the installed apps.</summary>
    public partial class AppList2 : UserControl
    {
        public static AppList2 self;

        public AppList2()
        {
            InitializeComponent();
            self = this;
        }

        public void AddAppListItem(AppListItemBig item)
        {
            if (!wrapPanel.Children.Contains(item))
            {
                wrapPanel.Children.Add(item);
            }
        }

        public void RemoveAppListItem(string appid)
        {
            // ToList copies the list, so removing from it inside the loop is allowed; only the
            // first match is removed.
            foreach (AppListItemBig item in MainContent.list_appListItemBig.ToList())
            {
                if (item.appId == appid)
                {
                    MainContent.list_appListItemBig.Remove(item);
                    wrapPanel.Children.Remove(item);
                    break;
                }
            }
        }
    }
}
