using System;
using System.Windows;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// An app's row on the app management page (AppManagement): the same view and install, update, delete
    /// and cancel as the toolbar's AppListItemSmall2. In layout "4" the toolbar item is the app's installer,
    /// so the row hands its updates to it and follows their end; elsewhere the row installs itself and joins
    /// the page once installed.
    /// </summary>
    public class AppListItemSmall : AppListItemSmall2
    {
        public AppListItemSmall(string appid, string appname, string appnewversion, string status_code, string cate, string force_update, string descrip, string updatedAt, string updateInfo)
            : base(appid, appname, appnewversion, status_code, cate, force_update, descrip, updatedAt, updateInfo)
        {
        }

        public override void DoUpdate(bool isAlert, bool isForce, bool isInstall = false, bool needOverWrite = false)
        {
            AppListItemSmall2 installer = AppItemActions.Installer(appId);
            if (installer != null && installer != this)
            {
                installer.DoUpdate(isAlert, isForce, isInstall, needOverWrite);
                if (installer.isUpdateing)
                {
                    installer.downloadingWindow.OnFailedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(UpdateEnded));
                    installer.downloadingWindow.OnInstalledCompletedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(UpdateEnded));
                }
                return;
            }
            base.DoUpdate(isAlert, isForce, isInstall, needOverWrite);
            if (isUpdateing)
            {
                downloadingWindow.OnInstalledCompletedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(() => AppManagement.self.AddItem(this)));
            }
        }

        /// <summary>The installer's update has ended: the row shows the app as it now is.</summary>
        private void UpdateEnded()
        {
            btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();
            btn_update.IsEnabled = true;
            btn_delete.IsEnabled = !TSR;
            AfterInstalled();
        }
    }
}
