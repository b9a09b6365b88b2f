/*
 * Shows a horizontal strip of favorite app items and, for one version type, shortcut icons for
 * executables found on disk, and sizes the main window to fit them. AddItem and RemoveItem take
 * items from the shared MainContent.list_appListItemSmall2, keep the strip in
 * MainContent.AppItemOrder order and then redo the width and toolbar layout. The update-all button
 * collects every item whose update button is visible into MainContent.update_queue, asks to stop
 * running app processes, marks those items as waiting and hands over to
 * MainContent.self.CheckUpdateQueue. The static self field and the framework messages registered
 * in the constructor let other code reach the single live instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// AppManagement2.xaml 的互動邏輯
    /// </summary>
    public partial class AppManagement2 : UserControl
    {
        /// <summary>
        /// Set by each constructor run, so it points at the last instance built; other code reaches
        /// the strip through it.
        /// </summary>
        public static AppManagement2 self;

        /// <summary>
        /// Only written, cleared to false when a "CancelUpdateAll" message arrives.
        /// </summary>
        private bool updateAll_applayout = false;
        public AppManagement2()
        {
            InitializeComponent();
            self = this;
            this.Loaded += AppManagement2_Loaded;

            // Of the four groups registered here, only "CancelUpdateAll" and "UpdateAppCountText"
            // are handled in OnFrameworkMessageEx; other groups reach the switch and are ignored.
            Func.RegisterMessage(this, "RefreshUpdateCount");
            Func.RegisterMessage(this, "PleaseDoNextAppUpdate");
            Func.RegisterMessage(this, "CancelUpdateAll");
            Func.RegisterMessage(this, "UpdateAppCountText");

            // The executable shortcut strip exists only for this version type; for every other
            // type its panel and its separator line are collapsed.
            if (Common.version_type == Common.VersionType.MCTrader)
            {
                ShowMCApps();
            }
            else
            {
                line1.Visibility = Visibility.Collapsed;
                stackPanel_mc.Visibility = Visibility.Collapsed;
            }

            // The lighter separator strokes and the alternate store icon style apply only when the
            // window postfix is "4" and the dark resource set is off. A failure here is swallowed,
            // so a missing resource or style never stops the control from being built.
            try
            {
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    line1.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#B6B4B6") as System.Windows.Media.SolidColorBrush;
                    line2.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#B6B4B6") as System.Windows.Media.SolidColorBrush;
                    image_appstore.Style = this.Resources["AppStoreImageStyle2"] as Style;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds nothing when exePath does not exist. Otherwise the icon associated with the
        /// executable is turned into a WPF bitmap and shown as a clickable image. The tooltip holds
        /// the display name and the tag holds the identifier that the click handler passes on.
        /// </summary>
        private void AddMCApp(string exePath, string tag, string name)
        {
            if (System.IO.File.Exists(exePath))
            {
                Image item = new Image();
                item.Style = I4Framework.Func.GetResource("AppItemImageStyle") as Style;
                item.ToolTip = name;
                item.Tag = tag;
                item.VerticalAlignment = VerticalAlignment.Top;
                item.Margin = new Thickness(5, 8, 5, 5);
                item.UseLayoutRounding = true;
                var bsource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                   System.Drawing.Icon.ExtractAssociatedIcon(exePath).Handle,
                   System.Windows.Int32Rect.Empty,
                   System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                item.Source = bsource;
                item.MouseLeftButtonUp += item_MouseLeftButtonUp;
                stackPanel_mc.Children.Add(item);
            }
        }
        /// <summary>
        /// On a 64-bit OS the two roots and the two executable names are swapped, so the 64-bit
        /// location is tried first. For each program the first root that holds the file wins, so
        /// each program gets at most one icon. Icons are added in a fixed order: the main program,
        /// then the four helper executables.
        /// </summary>
        private void ShowMCApps()
        {
            try
            {
                string mc_root32 = MainContent.mc_root32;
                string mc_root64 = MainContent.mc_root64;

                string mc_exe32 = MainContent.mc_exe32;
                string mc_exe64 = MainContent.mc_exe64;

                if (Environment.Is64BitOperatingSystem)
                {
                    mc_root32 = MainContent.mc_root64;
                    mc_root64 = MainContent.mc_root32;

                    mc_exe32 = MainContent.mc_exe64;
                    mc_exe64 = MainContent.mc_exe32;
                }

                if (File.Exists(mc_root32 + mc_exe32))
                {
                    string exePath0 = mc_root32 + mc_exe32;
                    string tag0 = "MC";
                    string name0 = "MultiCharts";
                    AddMCApp(exePath0, tag0, name0);
                }
                else if (File.Exists(mc_root64 + mc_exe64))
                {
                    string exePath0 = mc_root64 + mc_exe64;
                    string tag0 = "MC";
                    string name0 = "MultiCharts";
                    AddMCApp(exePath0, tag0, name0);
                }

                if (File.Exists(mc_root32 + "QuoteManager.exe"))
                {
                    string exePath1 = mc_root32 + "QuoteManager.exe";
                    string tag1 = "QuoteManager.exe";
                    string name1 = Func.GetResource("APPM.k107", "QuoteManager").ToString();
                    AddMCApp(exePath1, tag1, name1);
                }
                else if (File.Exists(mc_root64 + "QuoteManager.exe"))
                {
                    string exePath1 = mc_root64 + "QuoteManager.exe";
                    string tag1 = "QuoteManager.exe";
                    string name1 = Func.GetResource("APPM.k107", "QuoteManager").ToString();
                    AddMCApp(exePath1, tag1, name1);
                }

                if (File.Exists(mc_root32 + "PLEditor.exe"))
                {
                    string exePath2 = mc_root32 + "PLEditor.exe";
                    string tag2 = "PLEditor.exe";
                    string name2 = Func.GetResource("APPM.k108", "PowerLanguage Editor").ToString();
                    AddMCApp(exePath2, tag2, name2);
                }
                else if (File.Exists(mc_root64 + "PLEditor.exe"))
                {
                    string exePath2 = mc_root64 + "PLEditor.exe";
                    string tag2 = "PLEditor.exe";
                    string name2 = Func.GetResource("APPM.k108", "PowerLanguage Editor").ToString();
                    AddMCApp(exePath2, tag2, name2);
                }

                if (File.Exists(mc_root32 + "OR3DVisualizer.exe"))
                {
                    string exePath3 = mc_root32 + "OR3DVisualizer.exe";
                    string tag3 = "OR3DVisualizer.exe";
                    string name3 = Func.GetResource("APPM.k109", "3D Optimization Charts").ToString();
                    AddMCApp(exePath3, tag3, name3);
                }
                else if (File.Exists(mc_root64 + "OR3DVisualizer.exe"))
                {
                    string exePath3 = mc_root64 + "OR3DVisualizer.exe";
                    string tag3 = "OR3DVisualizer.exe";
                    string name3 = Func.GetResource("APPM.k109", "3D Optimization Charts").ToString();
                    AddMCApp(exePath3, tag3, name3);
                }

                // The label changes only when the file's ProductVersion starts with the prefix
                // tested below. If the version cannot be read, or ProductVersion is null, the
                // exception is swallowed and the default label is kept.
                if (File.Exists(mc_root32 + "MCPortfolio.exe"))
                {
                    string exePath4 = mc_root32 + "MCPortfolio.exe";
                    string tag4 = "MCPortfolio.exe";
                    string name4 = Func.GetResource("APPM.k110", "Portfolio Trader").ToString();
                    try
                    {
                        if (System.Diagnostics.FileVersionInfo.GetVersionInfo(mc_root32 + "MCPortfolio.exe").ProductVersion.StartsWith("8.8"))
                        {
                            name4 = Func.GetResource("APPM.k111", "Portfolio Backtester").ToString();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    AddMCApp(exePath4, tag4, name4);
                }
                else if (File.Exists(mc_root64 + "MCPortfolio.exe"))
                {
                    string exePath4 = mc_root64 + "MCPortfolio.exe";
                    string tag4 = "MCPortfolio.exe";
                    string name4 = Func.GetResource("APPM.k110", "Portfolio Trader").ToString();
                    try
                    {
                        if (System.Diagnostics.FileVersionInfo.GetVersionInfo(mc_root64 + "MCPortfolio.exe").ProductVersion.StartsWith("8.8"))
                        {
                            name4 = Func.GetResource("APPM.k111", "Portfolio Backtester").ToString();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    AddMCApp(exePath4, tag4, name4);
                }



            }
            catch (Exception ex)
            {
                // Any failure stops the remaining icons from being added; the ones already added
                // stay.
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Only images with a tag react. The tooltip text and the tag string are forwarded to
        /// MainContent.self.ExecMCApp with 0 as the third argument.
        /// </summary>
        private void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image item = sender as Image;
                if (item.Tag != null)
                {
                    string path = item.ToolTip.ToString();
                    string file = item.Tag.ToString();
                    MainContent.self.ExecMCApp(path, file, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        private void stackPanel_goToAppList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.self.ShowPage(1, 1);
        }
        /// <summary>
        /// If either of the two checked buttons is visible, no update starts and only a modal
        /// dialog of kind 8 is shown. Otherwise the update-all flow runs.
        /// </summary>
        private void btn_updateAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.self.btn3.Visibility == System.Windows.Visibility.Visible
                    || (MenuBar.btn4 != null && MenuBar.btn4.Visibility == System.Windows.Visibility.Visible))
                {
                    DialogWindow win = new DialogWindow(8, true);
                    try
                    {
                        // Assigning Owner can throw, for example when the main window has not been
                        // shown yet. The catch then makes the dialog stand alone: centered, in the
                        // taskbar and with its own title.
                        win.Owner = Application.Current.MainWindow;
                        if (MainContent.MainWindowPostfix == "4")
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception ex)
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    win.ShowDialog();
                }
                else
                {
                    // Clears any earlier cancel request so the new run is not stopped by a
                    // leftover flag.
                    Download.DownloadingApp.cancelDownload = false;
                    // The typed foreach casts every child, so a child that is not an
                    // AppListItemSmall2 throws and ends the whole handler in the catch. The
                    // Contains check keeps ids unique when the button is pressed again while
                    // earlier ids are still queued.
                    foreach (AppListItemSmall2 item in stackPanel.Children)
                    {
                        if (item.btn_update.Visibility == Visibility.Visible)
                        {
                            if (!MainContent.update_queue.Contains(item.appId))
                                MainContent.update_queue.Add(item.appId);
                        }
                    }
                    // A true result means the user did not agree to stop the running apps, or the
                    // check failed, so nothing is marked. The ids added above stay in
                    // update_queue.
                    if (AppList.KillRunningApps(MainContent.update_queue))
                        return;

                    MainContent.GrayWindow(false);

                    // Disables update and delete on every queued item and shows the localized
                    // "Waiting" text, so a queued item cannot be started or removed a second time.
                    foreach (AppListItemSmall2 item in stackPanel.Children)
                    {
                        if (MainContent.update_queue.Contains(item.appId))
                        {
                            item.btn_update.IsEnabled = false;
                            item.btn_delete.IsEnabled = false;
                            item.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                        }
                    }

                    // In these layout modes the large list items mirror the waiting state: the
                    // execute button is hidden and a disabled install button shows "Waiting".
                    if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    {
                        foreach (var appListItemBig2 in MainContent.list_appListItemBig2)
                        {
                            if (MainContent.update_queue.Contains(appListItemBig2.appId))
                            {
                                appListItemBig2.btn_execute.Visibility = Visibility.Collapsed;
                                appListItemBig2.btn_install.Visibility = Visibility.Visible;
                                appListItemBig2.btn_install.IsEnabled = false;
                                appListItemBig2.btn_install.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                            }
                        }
                    }
                    MainContent.self.CheckUpdateQueue();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each time the control loads, the shared update timer is restarted after 100 and the app
        /// id list timer after 1000, each with its stored start time as the second argument. Both
        /// are skipped while they are still null.
        /// </summary>
        private void AppManagement2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.self.updateTimer != null)
                    MainContent.self.updateTimer.Change(100, MainContent.self.timerStartTime);

                if (MainContent.self.appIdListTimer != null)
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);

                // The width is computed at ContextIdle priority, after pending layout and input
                // work, so both panels already hold their children when they are counted.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    UpdateAppManagerWidth();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Ignored unless appid is in MainContent.FavoriteApps. Only the first matching item in the
        /// shared list is handled, and an appid with no matching item changes nothing. An item
        /// already in the strip is never added twice.
        /// </summary>
        public void AddItem(string appid)
        {
            try
            {
                if (!MainContent.FavoriteApps.Contains(appid))
                    return;

                foreach (var appListItemSmall2 in MainContent.list_appListItemSmall2)
                {
                    if (appListItemSmall2.appId == appid)
                    {
                        if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                        {
                            // With an order list, the strip is walked from the left. The new item
                            // goes before the first child that is missing from the order or comes
                            // later in it. Example: order [A,B,C], strip [A,C], adding B: for A
                            // the new index 1 is not below 0, so the walk goes on; for C, 1 < 2,
                            // so B is inserted at C's position, giving [A,B,C].
                            if (MainContent.AppItemOrder.Count() > 0)
                            {
                                if (!stackPanel.Children.Contains(appListItemSmall2))
                                {
                                    if (stackPanel.Children.Count == 0)
                                    {
                                        stackPanel.Children.Add(appListItemSmall2);
                                    }
                                    else
                                    {
                                        var isInsert = false;
                                        // The children are copied to an array first because the
                                        // panel is changed inside the loop.
                                        foreach (AppListItemSmall2 aui in stackPanel.Children.Cast<AppListItemSmall2>().ToArray())
                                        {
                                            var newIndex = MainContent.AppItemOrder.IndexOf(appListItemSmall2.appId);
                                            var oriIndex = MainContent.AppItemOrder.IndexOf(aui.appId);
                                            if (oriIndex < 0 && newIndex >= 0)
                                            {
                                                int index = stackPanel.Children.IndexOf(aui);
                                                stackPanel.Children.Insert(index, appListItemSmall2);
                                                isInsert = true;
                                                break;
                                            }
                                            else if (newIndex >= 0 && oriIndex >= 0 && newIndex < oriIndex)
                                            {
                                                int index = stackPanel.Children.IndexOf(aui);
                                                stackPanel.Children.Insert(index, appListItemSmall2);
                                                isInsert = true;
                                                break;
                                            }
                                        }
                                        // Reached when no child ranks after the new item, or when
                                        // the new item is not in the order list (newIndex -1 never
                                        // inserts), so it is appended at the end.
                                        if (!isInsert)
                                        {
                                            stackPanel.Children.Add(appListItemSmall2);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!stackPanel.Children.Contains(appListItemSmall2))
                                {
                                    stackPanel.Children.Add(appListItemSmall2);
                                }
                            }

                        }
                        else
                        {
                            if (!stackPanel.Children.Contains(appListItemSmall2))
                            {
                                stackPanel.Children.Add(appListItemSmall2);
                            }
                        }

                        // Each insertion path ends here, so the window width and the toolbar
                        // column always follow the new child count.
                        UpdateItemBGColor();
                        UpdateAppManagerWidth();
                        UpdateToolBarWidth();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Only for the version type that shows the executable strip. An empty favorites strip
        /// collapses grid column 1 to zero width and hides the separator; otherwise the column
        /// sizes to its content.
        /// </summary>
        private void UpdateToolBarWidth()
        {
            try
            {
                if (Common.version_type == Common.VersionType.MCTrader)
                {
                    if (this.stackPanel.Children.Count == 0)
                    {
                        grid.ColumnDefinitions[1].Width = new GridLength(0);
                        line1.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
                        line1.Visibility = System.Windows.Visibility.Visible;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Every icon in either panel takes 45, plus 45 for the store icon and 5 of padding. The
        /// result is kept between the main window's MinWidth and 1000. Example: 3 favorites and 2
        /// shortcuts give 135 + 90 + 45 + 5 = 275. 21 favorites give 945 + 50 = 995, and 22 give
        /// 1040, which is capped at 1000, after which the scroll viewer takes the overflow.
        /// </summary>
        private void UpdateAppManagerWidth()
        {
            try
            {
                int count1 = this.stackPanel.Children.Count;
                int count2 = this.stackPanel_mc.Children.Count;
                double width = 0;
                if (count1 > 0)
                    width += count1 * 45;
                if (count2 > 0)
                    width += count2 * 45;
                width += 45;
                width += 5;
                if (width > 1000)
                    width = 1000;
                if (width < Application.Current.MainWindow.MinWidth)
                    width = Application.Current.MainWindow.MinWidth;

                Application.Current.MainWindow.Width = width;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Looks up the item in the shared list, not in the strip. The layout is recomputed even
        /// when the item was not shown, and an appid with no matching item changes nothing.
        /// </summary>
        public void RemoveItem(string appid)
        {
            try
            {
                foreach (var appListItemSmall2 in MainContent.list_appListItemSmall2)
                {
                    if (appListItemSmall2.appId == appid)
                    {
                        if (stackPanel.Children.Contains(appListItemSmall2))
                        {
                            stackPanel.Children.Remove(appListItemSmall2);
                        }
                        UpdateItemBGColor();
                        UpdateAppManagerWidth();
                        UpdateToolBarWidth();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        private void UpdateItemBGColor()
        {
        }
        /// <summary>
        /// Dispatches on the message group. An empty or "0" count hides the badge and clears its
        /// text; any other value is shown as it is. A null Group or MsgData throws inside the try
        /// and is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "CancelUpdateAll":
                        updateAll_applayout = false;
                        break;
                    case "UpdateAppCountText":
                        if (MsgData.ToString() == "" || MsgData.ToString() == "0")
                        {
                            this.border_count.Visibility = Visibility.Collapsed;
                            this.text_count.Text = "";
                        }
                        else
                        {
                            this.border_count.Visibility = Visibility.Visible;
                            this.text_count.Text = MsgData.ToString();
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A null list matches any process whose main module lies under the AppFiles folder.
        /// Otherwise only processes under one of the listed app id folders match. True tells the
        /// caller to stop: the user declined or closed the prompt, or an error was logged. False
        /// means nothing was running or every match was killed.
        /// </summary>
        public static bool KillRunningApps(List<string> list_appid = null)
        {
            try
            {
                List<Process> list_runningApp = new List<Process>();
                foreach (var process in Process.GetProcesses())
                {
                    try
                    {
                        // Reading MainModule throws for processes this one cannot inspect, such as
                        // system or access-restricted ones; the empty catch skips just that
                        // process.
                        if (list_appid == null)
                        {
                            if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                                list_runningApp.Add(process);
                        }
                        else
                        {
                            foreach (var id in list_appid)
                            {
                                // The id must match a whole folder name, and a process is added
                                // at most once.
                                if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + id + "\\"))
                                {
                                    list_runningApp.Add(process);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    { }
                }
                if (list_runningApp.Count > 0)
                {
                    // A modal dialog of kind 5 asks first; processes are killed only when its
                    // DialogResult is true.
                    DialogWindow win1 = new DialogWindow(5, true);
                    try
                    {
                        win1.Owner = Prop.MainWindow;
                    }
                    catch (Exception ex)
                    {
                        win1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win1.ShowInTaskbar = true;
                        win1.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }

                    win1.ShowDialog();
                    if (win1.DialogResult.HasValue)
                    {
                        if (win1.DialogResult.Value)
                        {
                            DialogWindow win2 = new DialogWindow(Define.POPUP_TYPE.STOP_EXISTING_PROCESS, false);
                            try
                            {
                                win2.Owner = Application.Current.MainWindow;
                                if (MainContent.MainWindowPostfix == "4")
                                    win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception ex)
                            {
                                win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            // Setting Topmost on and then off brings the progress window to the
                            // front without keeping it above other windows. Show does not block,
                            // so the kill loop runs while it is visible.
                            win2.Topmost = true;
                            win2.Show();
                            win2.Topmost = false;
                            // Parallel.ForEach returns only after every process has been killed
                            // and has exited, so the progress window closes when all are gone. A
                            // Kill failure comes out as an exception, lands in the outer catch and
                            // makes the method return true.
                            Parallel.ForEach(list_runningApp, p =>
                            {
                                p.Kill();
                                p.WaitForExit();
                            });
                            win2.Close();

                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
                return true;
            }
        }

        /// <summary>
        /// The store window is shared and created elsewhere. When its content is still empty, the
        /// page is attached and the two menu buttons are set before the window is shown. Show
        /// followed by Activate brings an already open or hidden window to the front.
        /// </summary>
        private void image_appstore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MainContent.appStoreWin.Context.Content == null)
                {
                    MainContent.appStoreWin.Context.Content = MainContent.page1_3;

                    MenuBar2.self.btn1.Visibility = Visibility.Visible;
                    MenuBar2.self.btn1_2.Visibility = Visibility.Collapsed;

                }

                MainContent.appStoreWin.Show();
                MainContent.appStoreWin.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling in steps of 35: wheel up moves left,
        /// wheel down moves right. Handled stops the default vertical scroll.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            if (e.Delta > 0)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 35);
            }
            else
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 35);
            }
            e.Handled = true;
        }
        /// <summary>
        /// The horizontal scrollbar shows only while the pointer is over the strip.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
        }
        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
        }
    }

}
