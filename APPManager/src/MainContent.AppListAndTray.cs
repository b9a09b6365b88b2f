/*
 * Keeps the app list, the tray icon and the system message log in step with what is installed on
 * disk and with what launched apps and update checks report. ShowSystemTrayMessage records pending
 * update versions in alertAppid, hash_update_app and hash_update_system, queues a log line to the
 * thread pool and posts a tray popup. UpdateAppList and ChangeSystemTrayIcon later read those same
 * maps to move list items between panels and to choose the tray icon and update counts. Most UI
 * work is posted through Dispatcher.BeginInvoke, so these methods can be called from background
 * threads. The remaining helpers do housekeeping on disk: rotating the message log, renaming and
 * extracting the mctraderlib archive, and pruning WorkSpace folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using APPManager.Download;
using Func = I4Framework.Func;
using Prop = I4Framework.Prop;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>
        /// Handler for Process.Exited on launched apps. Without a SynchronizingObject, Process
        /// raises Exited off the UI thread, so every dialog here is posted through the Dispatcher
        /// rather than shown directly.
        /// </summary>
        private void eprocess_Exited(object sender, EventArgs e)
        {
            var myProcess = sender as Process;
            if (myProcess != null)
            {
                try
                {
                    var psi = myProcess.StartInfo;
                    var appid = "";
                    // The app id is the text before the first comma in the second space-separated
                    // argument. For example, Arguments "run ABC,1,x" gives params_ ["run",
                    // "ABC,1,x"] and appid "ABC". With a single argument, appid stays empty, which
                    // later disables the report dialog and the timer restart.
                    var params_ = psi.Arguments.Split(' ');
                    if (params_.Length > 1)
                    {
                        var subParams = params_[1].Split(',');
                        appid = subParams[0];
                    }
                    Func.SystemLogger(
                        Define.LogStatus.Sucess,
                        this,
                        "[eprocess_Exited] ExitCode=" + myProcess.ExitCode + " appid=" + appid);
                    var isError = false;
                    var errorMsg = "";
                    // The order of the tests matters. -1073741515 is also below -100, so it must
                    // be checked first or it would fall into the no-error branch. Exit codes 0,
                    // -1, 255 and anything below -100 count as normal exits. Every other code is
                    // an error with an empty errorMsg, and only this one code gets the localized
                    // launch-failure text with the code appended.
                    if (myProcess.ExitCode == -1073741515)
                    {
                        isError = true;
                        errorMsg = Func.GetResource("APPM.k955", "APP launch failed").ToString() + " (" +
                                   myProcess.ExitCode + ")";
                    }else if (myProcess.ExitCode == 0 || myProcess.ExitCode == -1 || myProcess.ExitCode < -100 || myProcess.ExitCode == 255)
                    {
                        isError = false;
                    }
                    else
                    {
                        // For example, exit code 3 lands here: the crash alert and the report
                        // dialog are shown, but the report carries no message text.
                        isError = true;
                    }
                    if (isError)
                    {
                        // Posted at Background priority, so the dialogs appear only after the
                        // dispatcher has handled pending higher-priority work.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            // This modal alert blocks until closed, so the error report dialog
                            // below opens only after the user dismisses it.
                            ShowCrashOrderAlertMessage();
                            try
                            {
                                Func.SystemLogger(
                                    Define.LogStatus.Sucess,
                                    this,
                                    "[eprocess_Exited] App error " + appid);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(
                                    Define.LogStatus.Fail,
                                    this,
                                    ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            finally
                            {
                                // Placed in finally so the report dialog still opens if the
                                // logging above throws. A dialog is opened only when an app id was
                                // parsed from the arguments.
                                if (appid != "")
                                {
                                    var window = new DialogWindow_ErrorReport(1, appid, errorMsg);
                                    try
                                    {
                                        // Setting Owner can throw, for example when the main
                                        // window is not yet shown. The catch then falls back to
                                        // centering on screen. With postfix "4" the window is
                                        // centered even when the owner was set.
                                        window.Owner = Application.Current.MainWindow;
                                        if (MainWindowPostfix == "4")
                                        {
                                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                    window.ShowDialog();
                                }
                            }
                        }));
                    }
                    // Only exits of launches that carried an app id restart the auto-update timer.
                    if (appid != "")
                    {
                        SetAutoUpdateTimer();
                    }
                }
                catch (Exception)
                {
                }
                // Runs outside the try, so the pid mapping is dropped and the handler detached
                // even when reading the exit data or the logging throws.
                if (hash_pid_uid.ContainsKey(myProcess.Id))
                {
                    hash_pid_uid.Remove(myProcess.Id);
                }
                // Detaching the handler releases this instance from the finished Process object.
                myProcess.Exited -= eprocess_Exited;
            }
        }

        /// <summary>
        /// Shows the modal crash alert while the main window is grayed out. GrayWindow(false) sits
        /// after the try/catch, so the gray overlay is lifted even if creating or showing the
        /// dialog throws.
        /// </summary>
        private static void ShowCrashOrderAlertMessage()
        {
            GrayWindow(true);
            try
            {
                var window = new DialogWindow(37, true);
                try
                {
                    window.Owner = Application.Current.MainWindow;
                    if (MainWindowPostfix == "4")
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                // Topmost keeps the alert above other applications, since the crashed app's own
                // windows may still be in front.
                window.Topmost = true;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
            GrayWindow(false);
        }

        public void UpdateAppList()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // Two list layouts exist. In this branch, stackPanel1 holds installed items
                    // and stackPanel2 holds not-installed items, each placed under a category
                    // header. The other branch keeps one set of cards and toggles their buttons
                    // instead.
                    if (Common.version_type == Common.VersionType.EvviViaOEM||Common.version_type==Common.VersionType.SolviTec)
                    {
                        // Items are collected first and moved afterwards, so neither panel is
                        // changed while its Children are being enumerated.
                        var removeList = new List<AppListItem>();
                        foreach (var element in AppList.self.stackPanel1.Children)
                        {
                            var item = element as AppListItem;
                            if (item != null)
                            {
                                // A missing AppInfo.xml means the app is no longer installed. The
                                // update arrow and pending alert are reset, and the item is queued
                                // to move to stackPanel2.
                                if (!System.IO.File.Exists(AppFilesPath + item.appId + "\\AppInfo.xml"))
                                {
                                    removeList.Add(item);
                                    item.image_arrow.Source = Func.GetImageFromFile(
                                        this,
                                        Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png",
                                        System.Drawing.Imaging.ImageFormat.Png);
                                    item.image_beta.Visibility = Visibility.Collapsed;
                                    // Only status codes "06" and "08" keep the beta badge visible
                                    // after the reset.
                                    if (item.statusCode == "06" || item.statusCode == "08")
                                    {
                                        item.image_beta.Visibility = Visibility.Visible;
                                    }
                                    alertAppid.Remove(item.appId);
                                    // ChangeSystemTrayIcon only queues a dispatcher operation.
                                    // Because this code already runs on the dispatcher, each
                                    // queued refresh runs after UpdateAppList finishes and sees
                                    // the final hash_update_app.
                                    ChangeSystemTrayIcon(false);
                                }
                                else
                                {
                                    // A null map means the file exists but could not be read as
                                    // app info. That case is handled like an uninstalled app in
                                    // the else branch below.
                                    var list =
                                        AppInfo.GetAppInfoMap(AppFilesPath + item.appId + "\\AppInfo.xml", this);
                                    if (list != null)
                                    {
                                        // With no pending update recorded for this app, the arrow
                                        // and alert are cleared but hash_update_app is left
                                        // unchanged.
                                        if (!hash_update_app.Contains(item.appId))
                                        {
                                            item.image_arrow.Source = Func.GetImageFromFile(
                                                this,
                                                Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png",
                                                System.Drawing.Imaging.ImageFormat.Png);
                                            item.image_beta.Visibility = Visibility.Collapsed;
                                            alertAppid.Remove(item.appId);
                                            ChangeSystemTrayIcon(false);
                                        }
                                        else if (!CompareVersion(list["APPVER"],
                                            hash_update_app[item.appId].ToString()))
                                        {
                                            item.image_arrow.Source = Func.GetImageFromFile(
                                                this,
                                                Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png",
                                                System.Drawing.Imaging.ImageFormat.Png);
                                            item.image_beta.Visibility = Visibility.Collapsed;
                                            if (item.statusCode == "06" || item.statusCode == "08")
                                            {
                                                item.image_beta.Visibility = Visibility.Visible;
                                            }
                                            // Reached when CompareVersion of the installed APPVER
                                            // against the recorded update version returns false.
                                            // The pending update is then forgotten, so it no
                                            // longer counts toward the tray icon or the update
                                            // counts.
                                            hash_update_app.Remove(item.appId);
                                            alertAppid.Remove(item.appId);
                                            ChangeSystemTrayIcon(false);
                                        }
                                    }
                                    else
                                    {
                                        // Same reset as a missing file: an unreadable AppInfo.xml
                                        // moves the item to the not-installed panel.
                                        removeList.Add(item);
                                        item.image_arrow.Source = Func.GetImageFromFile(
                                            this,
                                            Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png",
                                            System.Drawing.Imaging.ImageFormat.Png);
                                        item.image_beta.Visibility = Visibility.Collapsed;
                                        if (item.statusCode == "06" || item.statusCode == "08")
                                        {
                                            item.image_beta.Visibility = Visibility.Visible;
                                        }
                                        alertAppid.Remove(item.appId);
                                        ChangeSystemTrayIcon(false);
                                    }
                                }
                            }
                        }

                        // Moves each uninstalled item from stackPanel1 to stackPanel2, directly
                        // after the first header in stackPanel2 whose cate matches the item's
                        // cate.
                        foreach (var item in removeList)
                        {
                            item.favorite.Source = Func.GetImageFromFile(
                                this,
                                Prop.AppDictionariesAPath + "Images/favorite.png",
                                System.Drawing.Imaging.ImageFormat.Png);
                            item.favorite.Visibility = Visibility.Collapsed;
                            // Uninstalled items cannot be dragged. Installed ones get Copy in the
                            // second pass, so the drag effect follows the panel an item is in.
                            item.dragDropEffect = DragDropEffects.None;
                            AppList.self.stackPanel1.Children.Remove(item);
                            foreach (var element in AppList.self.stackPanel2.Children)
                            {
                                var category = element as AppListCategoryItem;
                                if (category != null && category.cate == item.cate )
                                {
                                    // Headers are only forced visible when a category order is
                                    // configured. Their final visibility is recalculated at the
                                    // end of this method.
                                    if (AppCategoryOrder != "")
                                    {
                                        category.Visibility = Visibility.Visible;
                                    }
                                    AppList.self.stackPanel2.Children.Insert(
                                        AppList.self.stackPanel2.Children.IndexOf(category) + 1, item);
                                    break;
                                }
                            }
                            if (MainWindowPostfix == "4")
                            {
                                // The small-item panel is copied to a list before any removal, so
                                // RemoveItem cannot disturb the enumeration.
                                var smallItems = new List<AppListItemSmall>();
                                foreach (var childElement in AppManagement.self.stackPanel.Children)
                                {
                                    smallItems.Add(childElement as AppListItemSmall);
                                }
                                foreach (var listItem in smallItems)
                                {
                                    // An entry whose cancel button is visible is left in place.
                                    // Only the first matching entry is removed.
                                    if (listItem.appId == item.appId && listItem.btn_cancel.Visibility != Visibility.Visible)
                                    {
                                        AppManagement.self.RemoveItem(listItem);
                                        break;
                                    }
                                }
                                var small2Items = new List<AppListItemSmall2>();
                                foreach (var childElement in AppManagement2.self.stackPanel.Children)
                                {
                                    small2Items.Add(childElement as AppListItemSmall2);
                                }
                                foreach (var listItem in small2Items)
                                {
                                    if (listItem.appId == item.appId && listItem.btn_cancel.Visibility != Visibility.Visible)
                                    {
                                        AppManagement2.self.RemoveItem(item.appId);
                                        self.RemoveAppMenuItem(item.appId);
                                        break;
                                    }
                                }
                            }
                        }

                        // Second pass, in the opposite direction: items in stackPanel2 whose
                        // AppInfo.xml now exists and parses are moved back under their category
                        // header in stackPanel1.
                        var removeList2 = new List<AppListItem>();
                        foreach (var element in AppList.self.stackPanel2.Children)
                        {
                            var item = element as AppListItem;
                            if (item != null)
                            {
                                if (System.IO.File.Exists(AppFilesPath + item.appId + "\\AppInfo.xml"))
                                {
                                    var list =
                                        AppInfo.GetAppInfoMap(AppFilesPath + item.appId + "\\AppInfo.xml", this);
                                    if (list != null)
                                    {
                                        removeList2.Add(item);
                                    }
                                }
                            }
                        }

                        foreach (var item in removeList2)
                        {
                            item.favorite.Source = Func.GetImageFromFile(
                                this,
                                Prop.AppDictionariesAPath + "Images/favorite.png",
                                System.Drawing.Imaging.ImageFormat.Png);
                            item.favorite.Visibility = Visibility.Visible;
                            // Installed items take their icon from the AppImg.ico in the app's own
                            // folder under AppFilesPath.
                            item.IconFileName = AppFilesPath + item.appId + "\\AppImg.ico";
                            item.dragDropEffect = DragDropEffects.Copy;
                            AppList.self.stackPanel2.Children.Remove(item);
                            foreach (var element in AppList.self.stackPanel1.Children)
                            {
                                var category = element as AppListCategoryItem;
                                if (category != null && category.cate == item.cate)
                                {
                                    if (AppCategoryOrder != "")
                                    {
                                        category.Visibility = Visibility.Visible;
                                    }
                                    AppList.self.stackPanel1.Children.Insert(
                                        AppList.self.stackPanel1.Children.IndexOf(category) + 1, item);
                                    break;
                                }
                            }

                            // With postfix "4", the cached small items are restored:
                            // AfterInstalled is called and the item is re-added if it is missing.
                            // The second-style item and its menu entry are restored too.
                            if (MainWindowPostfix == "4")
                            {
                                foreach (var im1 in list_appListItemSmall)
                                {
                                    if (im1.appId == item.appId)
                                    {
                                        im1.AfterInstalled();
                                        if (!AppManagement.self.stackPanel.Children.Contains(im1))
                                        {
                                            AppManagement.self.AddItem(im1);
                                        }
                                        break;
                                    }
                                }
                                foreach (var im1 in list_appListItemSmall2)
                                {
                                    if (im1.appId == item.appId)
                                    {
                                        if (!AppManagement2.self.stackPanel.Children.Contains(im1))
                                        {
                                            AppManagement2.self.AddItem(im1.appId);
                                        }
                                        AddAppMenuItem(im1.appId,im1.appName);
                                        break;
                                    }
                                }
                            }
                        }

                        // A header stays visible only if the element right after it is not another
                        // header and it is not the last child. For example, children [H1, A, H2,
                        // H3, B] leave H1 visible, hide H2 and show H3.
                        if (AppCategoryOrder != "")
                        {
                            foreach (var element in AppList.self.stackPanel1.Children)
                            {
                                var item = element as AppListCategoryItem;
                                if (item != null)
                                {
                                    if (AppList.self.stackPanel1.Children.IndexOf(item) ==
                                        AppList.self.stackPanel1.Children.Count - 1)
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        var index = AppList.self.stackPanel1.Children.IndexOf(item);
                                        var element1 = AppList.self.stackPanel1.Children[index + 1] as AppListCategoryItem;
                                        if (element1 != null)
                                        {
                                            item.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }

                            // The same header rule is applied to the not-installed panel.
                            foreach (var element in AppList.self.stackPanel2.Children)
                            {
                                var item = element as AppListCategoryItem;
                                if (item != null)
                                {
                                    if (AppList.self.stackPanel2.Children.IndexOf(item) ==
                                        AppList.self.stackPanel2.Children.Count - 1)
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        var index = AppList.self.stackPanel2.Children.IndexOf(item);
                                        var element1 = AppList.self.stackPanel2.Children[index + 1] as AppListCategoryItem;
                                        if (element1 != null)
                                        {
                                            item.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With NewAppManager "1", each card whose AppInfo.xml is gone is removed
                        // through AppList2. Iterating a copy keeps the loop valid even if
                        // RemoveAppListItem changes list_appListItemBig.
                        if (NewAppManager == "1")
                        {
                            var removeList = new List<AppListItemBig>();
                            foreach (var itm in list_appListItemBig)
                            {
                                removeList.Add(itm);
                            }
                            foreach (var im1 in removeList)
                            {
                                if (!System.IO.File.Exists(AppFilesPath + im1.appId + "\\AppInfo.xml"))
                                {
                                    AppList2.self.RemoveAppListItem(im1.appId);
                                }
                            }
                        }
                        else
                        { 
                            // In this layout, cards of uninstalled apps stay in the list. They get
                            // the install button back and lose the coming-soon state.
                            if (NewAppManager == "2"||MainWindowPostfix=="4")
                            {
                                var removeList = new List<AppListItemBig2>();
                                foreach (var itm in list_appListItemBig2)
                                {
                                    if (!System.IO.File.Exists(AppFilesPath + itm.appId + "\\AppInfo.xml"))
                                    {
                                        removeList.Add(itm);
                                    }
                                }
                                foreach (var im1 in removeList)
                                {
                                    im1.btn_install.Visibility = Visibility.Visible;
                                    im1.btn_comingSoon.Visibility = Visibility.Collapsed;

                                    // The star is disabled and reset to the plain favorite image,
                                    // so an uninstalled app cannot be marked as a favorite.
                                    im1.image_star.IsEnabled = false;
                                    im1.image_star.Source = Func.GetImageFromFile(
                                        this,
                                        Prop.AppDictionariesAPath + "Images/favorite.png",
                                        System.Drawing.Imaging.ImageFormat.Png);
                                    var smallItems = new List<AppListItemSmall>();
                                    foreach (var childElement in AppManagement.self.stackPanel.Children)
                                    {
                                        smallItems.Add(childElement as AppListItemSmall);
                                    }
                                    foreach (var listItem in smallItems)
                                    {
                                        if (listItem.appId == im1.appId && listItem.btn_cancel.Visibility != Visibility.Visible)
                                        {
                                            AppManagement.self.RemoveItem(listItem);
                                            break;
                                        }
                                    }
                                    // The second management panel and its menu entry exist only
                                    // with postfix "4". Outside that case only the first panel is
                                    // pruned.
                                    if (MainWindowPostfix == "4")
                                    {
                                        var small2Items = new List<AppListItemSmall2>();
                                        foreach (var childElement in AppManagement2.self.stackPanel.Children)
                                        {
                                            small2Items.Add(childElement as AppListItemSmall2);
                                        }
                                        foreach (var listItem in small2Items)
                                        {
                                            if (listItem.appId == im1.appId && listItem.btn_cancel.Visibility != Visibility.Visible)
                                            {
                                                AppManagement2.self.RemoveItem(im1.appId);
                                                self.RemoveAppMenuItem(im1.appId);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the pass is only logged, so a partial update can leave
                    // some items moved and others not.
                    Func.SystemLogger(
                        Define.LogStatus.Fail,
                        this,
                        ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Keeps a single backup generation. The current log overwrites any older .BAK file and is
        /// then deleted, and WriteSystemMessageLog creates a fresh file on its next append.
        /// </summary>
        private void ClearSystemMessageLog()
        {
            try
            {

                var logPath = Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt";
                var backupLogPath = Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.BAK.txt";
                if (System.IO.File.Exists(logPath))
                {
                    // The copy runs before the delete, so if copying fails the original log is
                    // kept and the failure is only logged.
                    System.IO.File.Copy(logPath, backupLogPath, true);
                    System.IO.File.Delete(logPath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Renames a downloaded MC.zip to mctraderlib.dat, the file that UnzipMC reads. If
        /// mctraderlib.dat already exists, File.Move throws, and the catch only logs it, leaving
        /// MC.zip in place.
        /// </summary>
        private void CheckFile()
        {
            try
            {
                var filePath = Prop.AppRootPath + "MC.zip";
                if (System.IO.File.Exists(filePath))
                {
                    var newFilePath = Prop.AppRootPath + "mctraderlib.dat";
                    System.IO.File.Move(filePath, newFilePath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Extracts mctraderlib.dat into AppRootPath with the bundled 7z.exe. The .dat is first
        /// copied to a .zip name, and only that copy is deleted afterwards, so the .dat remains for
        /// later runs.
        /// </summary>
        private void UnzipMC()//do unzip mc
        {
            try
            {
                // Nothing is extracted when the culture is en-US.
                if (Prop.AppCulture == "en-US")
                {
                    return;
                }
                var filePath = Prop.AppRootPath + "mctraderlib.dat";
                var zipFilePath = Prop.AppRootPath + "mctraderlib.zip";
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Copy(filePath, zipFilePath);
                }
                if (System.IO.File.Exists(zipFilePath))
                {
                    Func.SystemLogger(Define.LogStatus.Sucess, this, "[UnzipMC] upzip " + zipFilePath);
                    var file7z = Prop.AppRootPath + "7z\\7z.exe";
                    // 7z switches: "x" extracts with full paths, -o sets the output folder to
                    // AppRootPath, -y answers yes to overwrite prompts, and -p passes the archive
                    // password. The archive is named without a path, so it is looked up relative
                    // to the process working directory.
                    var process7z = new Process
                    {
                        StartInfo =
                        {
                            FileName = file7z,
                            Arguments =
                                "x mctraderlib.zip -o\"" + Prop.AppRootPath + "\" -y -p" +
                                mc_zip_pwd,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }
                    };

                    process7z.Start();
                    // Blocks the calling thread until extraction ends, so the temporary zip is not
                    // deleted while 7z is still reading it.
                    process7z.WaitForExit();

                    System.IO.File.Delete(zipFilePath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes each line of process output to Trace. The final callback for a stream has null
        /// Data, which concatenates as an empty string.
        /// </summary>
        private void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Trace.WriteLine("[process7z_OutputDataReceived] " + e.Data);
        }

        /// <summary>
        /// Deletes every folder under the WorkSpace folder, which sits beside AppUsersRootPath in
        /// its parent, unless AppRootPath contains AppLayout_&lt;folder name&gt;.txt. For example,
        /// WorkSpace\Default survives only if AppLayout_Default.txt exists.
        /// </summary>
        private void ClearWorkSpace()
        {
            try
            {
                var pathInfo = new System.IO.DirectoryInfo(Prop.AppUsersRootPath);
                // Parent is null when AppUsersRootPath is a drive root. The resulting exception is
                // caught and logged, and nothing is deleted.
                var path = pathInfo.Parent.FullName + "\\WorkSpace";
                if (System.IO.Directory.Exists(path))
                {
                    var dirInfo = new System.IO.DirectoryInfo(path);
                    foreach (var dir in dirInfo.GetDirectories())
                    {
                        if (!System.IO.File.Exists(Prop.AppRootPath + "AppLayout_" + dir.Name + ".txt"))
                        {
                            // The recursive delete removes the whole folder tree, including files.
                            System.IO.Directory.Delete(dir.FullName, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Thread-pool entry point for log writes queued by ShowSystemTrayMessage. A state object
        /// that is not a List&lt;string&gt; throws on the cast and is only logged.
        /// </summary>
        private void WriteSystemMessageLogCallBack(object msg)
        {
            try
            {
                var param = (List<string>)msg;
                WriteSystemMessageLog(param);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends one line per message to SystemMessageLog.txt. The list must hold eight strings
        /// in the order ShowSystemTrayMessage builds: appid, title, msg, type, code, date, time,
        /// url. A shorter list throws and is logged.
        /// </summary>
        private void WriteSystemMessageLog(List<string> list_msg)
        {
            try
            {
                // Several thread-pool items can write at once. The lock serializes them so lines
                // do not interleave and the file is never opened twice at the same time.
                lock (writeLock)
                {
                    var appid = list_msg[0];
                    var title = list_msg[1];
                    var msg = list_msg[2];
                    var type = list_msg[3];
                    var code = list_msg[4];
                    var date = list_msg[5];
                    var time = list_msg[6];
                    var url=list_msg[7];
                    using (var sw = new System.IO.StreamWriter(Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt", true))
                    {
                        // The current local time is used unless both date and time are supplied.
                        // Then their text is used with ".000" appended, so every line has the same
                        // timestamp shape.
                        var mytime = DateTime.Now.ToString("MM/dd HH:mm:ss.fff");
                        if (date != "" && time != "")
                        {
                            mytime = date + " " + time + ".000";
                        }
                        // The layout is [time][type][code][app][title][url]message. An empty appid
                        // is written as AppManager, and CRLF pairs in the message become "{,}" so
                        // each entry stays on one line.
                        var strMsg = string.Format("[{0}][{1}][{2}][{3}][{4}][{5}]{6}", mytime, type, code, appid == "" ? "AppManager" : appid, title,url, msg.Replace("\r\n", "{,}").Trim());
                        sw.WriteLine(strMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reuses the open announcement window and appends the message to it. A new window is
        /// created only when none exists or the old one has been closed and is no longer loaded.
        /// </summary>
        public void ShowAnnouncement(string date, string time, string title, string msg, string url)
        {
            try
            {
                var isFirst = false;
                if (announceWin == null || !announceWin.IsLoaded)
                {
                    isFirst = true;
                    announceWin = new AnnouncementWindow();
                }
                
                announceWin.AddMessage(date, time, title, msg, url);
                announceWin.Topmost = true;
                // The position is set only for a newly created window, so a window the user has
                // moved keeps its place when more announcements arrive.
                announceWin.Show();
                if (isFirst)
                {
                    // The window sits at the bottom of the work area, with its right edge 250
                    // pixels left of the work area's right edge.
                    var rect = SystemParameters.WorkArea;
                    announceWin.Left = rect.Right - announceWin.Width-250;
                    announceWin.Top = rect.Bottom - announceWin.Height;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Records, logs and pops up a tray message. It can be called from any thread; the UI part
        /// is posted to the Dispatcher.
        /// </summary>
        public void ShowSystemTrayMessage(string title, string info, string url = "", string appid = "", string appver = "", bool newOnSale = false, int type = 0, int code = 0, string brokerName = "", string account = "", string msgDate = "", string msgTime = "", bool showPopMessage = true)
        {
            try
            {
                Trace.WriteLine(
                    "[ShowSystemTrayMessage] title=" + title + " info=" + info + " appid=" + appid + " appver=" + appver +
                    " newOnSale=" + newOnSale + " type=" + type + " code=" + code + " brokerName=" + brokerName +
                    " account=" + account + " msgDate=" + msgDate + " msgTime=" + msgTime + " showPopMessage=" + showPopMessage);
                var isShowPopMessage = true;
                if (appid != "" && appver != "")
                {
                    // Duplicate suppression: if this app already has an alert for the same
                    // version, the call does nothing at all. Nothing is recorded, logged or shown.
                    if (alertAppid.ContainsKey(appid) && alertAppid[appid].ToString() == appver)
                    {
                        isShowPopMessage = false;
                    }
                }

                if (isShowPopMessage)
                {
                    // Non-sale messages with an app id are recorded as pending updates. The four
                    // system ids go to hash_update_system and every other id to hash_update_app.
                    // Only hash_update_app drives the tray icon, while both maps feed the update
                    // count.
                    if (!newOnSale && !string.IsNullOrEmpty(appid))
                    {
                        alertAppid[appid] = appver;
                        if (appid == "AppManager" || appid == "SettingFile" || appid == "PermanentData" || appid == "TCore")
                        {
                            hash_update_system[appid] = appver;
                        }
                        else
                        {
                            hash_update_app[appid] = appver;
                        }
                    }

                    // With an empty appver the message ends in a trailing space.
                    var msg = info + " " + appver;
                    var time = DateTime.Now.ToString("HH:mm:ss");
                    var date = DateTime.Now.ToString("MM/dd");
                    if (msgDate != "")
                    {
                        date = msgDate;
                    }
                    if (msgTime != "")
                    {
                        time = msgTime;
                    }
                    // The order of this list is the order WriteSystemMessageLog unpacks.
                    var list = new List<string> { appid, title, msg, type.ToString(), code.ToString(), date, time,url };
                    // The log line is queued before the alert filters below, so messages those
                    // filters suppress are still written to the log file.
                    ThreadPool.QueueUserWorkItem(WriteSystemMessageLogCallBack, list);

                    // Update messages are filtered by user settings. AppManager and TCore use
                    // SystemUpdateAlertMessage, and every other app id, including SettingFile and
                    // PermanentData, uses AppUpdateAlertMessage. Any value other than "1" stops
                    // before the viewer and the popup.
                    if (appver != "")
                    {
                        if (appid == "AppManager" || appid == "TCore")
                        {
                            if (Func.GetAppCommonProperty("SystemUpdateAlertMessage", "1").ToString() != "1")
                            {
                                return;
                            }
                        }else
                        {
                            if (Func.GetAppCommonProperty("AppUpdateAlertMessage", "1").ToString() != "1")
                            {
                                return;
                            }
                        }
                    }
                    // Applies only to messages without an app id whose type is neither 3 nor 6 and
                    // that are not type 0 with code 0.
                    if (type != 3 && type != 6 && appid == "")
                    {
                        {
                            if (type != 0 || code != 0)
                            {
                                var systemAlertMessage = Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString();
                                // SystemAlertMessage "1" shows everything. "2" lets through only
                                // code 2000 and negative codes, so code 500 returns here while
                                // code -5 continues. Any other value suppresses the message.
                                if (systemAlertMessage == "1")
                                {
                                    
                                }else if (systemAlertMessage == "2")
                                {
                                    if (code != 2000 && code >= 0)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                    }
                    
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Background,
                        new ThreadStart(
                            () =>
                            {
                                try
                                {

                                    // The open log viewer gets every message that passed the
                                    // filters, before the type checks below, so type 5 and type 1
                                    // with code 1 appear in the viewer but never as a popup.
                                    if (systemMessageLogWindow != null &&
                                        systemMessageLogWindow.Visibility == Visibility.Visible)
                                    {
                                        if (systemMessageLogViewer != null)
                                        {
                                            systemMessageLogViewer.AddLogItem(
                                                title,
                                                msg,
                                                time,
                                                date,
                                                appid == "" ? "AppManager" : appid,
                                                type,
                                                code,url);
                                        }
                                    }


                                    if (type == 5)
                                    {
                                        return;
                                    }

                                    if (type == 1 && code == 1)
                                    {
                                        return;
                                    }

                                    // showPopMessage false still records, logs and adds to the
                                    // viewer, and only skips the popup.
                                    if (!showPopMessage)
                                    {
                                        return;
                                    }

                                    var messageBox = new SystemTrayMessageBox();
                                    messageBox.appid = appid;
                                    messageBox.ver = appver;
                                    messageBox.txt_appname.Text = title;
                                    messageBox.txt_info.Text = msg;
                                    messageBox.txt_time.Text = time;
                                    messageBox.msgType = type.ToString();
                                    messageBox.msgCode = code.ToString();
                                    messageBox.brokerName = brokerName;
                                    messageBox.account = account;
                                    var isInAppList = false;
                                    try
                                    {
                                        // Looks up the app's icon in whichever list layout is
                                        // active, then in both AppList panels. A later match
                                        // overwrites an earlier one, so the AppList icon wins when
                                        // several are found.
                                        if (NewAppManager == "1")
                                        {
                                            // The typed foreach casts every child. A child of
                                            // another type throws, and the catch below then falls
                                            // back to the main window icon.
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                            {
                                                if (item.appId == appid && item.image.Source != null)
                                                {
                                                    messageBox.image.Source = item.image.Source;
                                                    isInAppList = true;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (NewAppManager == "2"||MainWindowPostfix=="4")
                                            {
                                                if (AppList3.self != null)
                                                {
                                                    foreach (AppListItemBig2 item in AppList3.self.wrapPanel.Children)
                                                    {
                                                        if (item.appId == appid && item.image.Source != null)
                                                        {
                                                            messageBox.image.Source = item.image.Source;
                                                            isInAppList = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (AppList.self != null)
                                        {
                                            foreach (var element in AppList.self.stackPanel1.Children)
                                            {
                                                var item = element as AppListItem;
                                                if (item != null && item.appId == appid && item.image.Source != null)
                                                {
                                                    messageBox.image.Source = item.image.Source;
                                                    isInAppList = true;
                                                    break;
                                                }
                                            }
                                            foreach (var element in AppList.self.stackPanel2.Children)
                                            {
                                                var item = element as AppListItem;
                                                if (item != null && item.appId == appid && item.image.Source != null)
                                                {
                                                    messageBox.image.Source = item.image.Source;
                                                    isInAppList = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        isInAppList = false;
                                        Func.SystemLogger(
                                            Define.LogStatus.Fail,
                                            this,
                                            ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                    // Messages for unknown apps, or apps with no loaded image,
                                    // show the main window's icon.
                                    if (!isInAppList)
                                    {
                                        messageBox.image.Source = Prop.MainWindow.Icon;
                                    }
                                    // StaysOpen keeps the popup from closing when focus moves
                                    // elsewhere. Each message is stacked in the container and
                                    // hides itself after SystemTrayMessageTimeout.
                                    notifyWin.StaysOpen = true;
                                    notifyWin.IsOpen = true;
                                    messageBoxContainer.msg_stackPanel.Children.Add(messageBox);
                                    messageBox.StartHideTimer(SystemTrayMessageTimeout);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(
                                        Define.LogStatus.Fail,
                                        this,
                                        "[ShowSystemTrayMessage] " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(
                    Define.LogStatus.Fail,
                    this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the tray icon and update counts. It is posted to the Dispatcher, so any thread may
        /// call it. Passing true always shows the update state, while false shows it only while
        /// hash_update_app still holds entries.
        /// </summary>
        public void ChangeSystemTrayIcon(bool update)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (update)
                    {
                        // These version types swap the icon to AppLogoUpdate.ico. The
                        // NewAppManager "2" and postfix "4" layouts start the tray timer with
                        // SetSystemTrayTimer(0, 150) instead.
                        if (Common.version_type == Common.VersionType.EvviViaOEM || Common.version_type == Common.VersionType.SolviTec)
                        {
                            if (m_notifyIcon != null)
                            {
                                m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                            }
                        }
                        else
                        {
                            if (NewAppManager == "2"||MainWindowPostfix=="4")
                            {
                                SetSystemTrayTimer(0, 150);
                            }else
                            {
                                if (m_notifyIcon != null)
                                {
                                    m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only pending app updates decide the icon. Pending system updates in
                        // hash_update_system do not keep the update icon, though they are still
                        // counted below.
                        if (hash_update_app.Count == 0)
                        {
                            if (sysTrayTimer != null)
                            {
                                // The timer is disposed and cleared before the normal logo is
                                // restored, so a running timer cannot switch the icon back
                                // afterwards.
                                sysTrayTimer.Dispose();
                                sysTrayTimer = null;
                            }
                            if (m_notifyIcon != null)
                            {
                                m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogo.ico");
                            }
                        }
                        else
                        {
                            if (Common.version_type == Common.VersionType.EvviViaOEM || Common.version_type == Common.VersionType.SolviTec)
                            {
                                if (m_notifyIcon != null)
                                {
                                    m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                                }
                            }
                            else
                            {
                                if (NewAppManager == "2"||MainWindowPostfix=="4")
                                {
                                    SetSystemTrayTimer(0, 150);
                                }
                                else
                                {
                                    if (m_notifyIcon != null)
                                    {
                                        m_notifyIcon.Icon = new System.Drawing.Icon(
                                            Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                                    }
                                }
                            }
                        }

                    }
                    // Two notifications follow every call. RefreshUpdateCount carries the app
                    // count as an int, and UpdateAppCountText carries app plus system counts as a
                    // string; for example, 2 app and 1 system updates send 2 and "3".
                    Func.SendMessage(this, Define.MessageType.Normal, hash_update_app.Count, "RefreshUpdateCount");
                    Func.SendMessage(this, Define.MessageType.Normal, (hash_update_app.Count + hash_update_system.Count).ToString(), "UpdateAppCountText");
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(
                        Define.LogStatus.Fail,
                        this,
                        ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
    }
}
