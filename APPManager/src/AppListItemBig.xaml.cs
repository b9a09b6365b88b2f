using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// An installed app's tile on the app page of the NewAppManager "1" layout (AppList2): a click runs it.
    /// Its install, update and delete are done by the app's row on the management page.
    /// </summary>
    public partial class AppListItemBig : UserControl
    {
        public string appId = "", appName = "", appVersion = "", appNewVersion = "", statusCode = "", cate = "", forceUpdate = "0";

        public AppListItemBig(string appid, string appname, string version, string status_code, string category, string force_update)
        {
            InitializeComponent();
            appId = appid;
            appName = appname;
            appVersion = version;
            appNewVersion = version;
            statusCode = status_code;
            cate = category;
            forceUpdate = force_update;
            text.Text = appname;
            image.ToolTip = appname;
            AppItemActions.LoadIcon(image, appid);
        }

        public void ExecuteApp(string exec_param, bool askUpdate, bool restoreOpenApp, bool setOwner)
        {
            AppItemActions.Execute(appId, exec_param, askUpdate, restoreOpenApp, setOwner);
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (image.IsEnabled)
            {
                ExecuteApp("", true, false, true);
            }
        }
    }
}
