/*
 * A WPF user control that lists apps as AppListItem children of stackPanel1, lets the user drag an
 * item out as a temporary Windows shortcut, and drives bulk app updates. Pressing on an item
 * builds a custom drag visual, and moving past the system drag threshold writes a .lnk file, runs
 * DoDragDrop, and deletes the file afterwards. The update-all button adds apps with pending
 * updates to the shared MainContent.update_queue and first offers to kill their running processes
 * through KillRunningApps. It then marks the queued items as waiting and hands off to
 * MainContent.CheckUpdateQueue. Framework messages registered in the constructor update the
 * button's visibility, advance the queue or the layout update sequence, or cancel an update run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Collections.Specialized;
using System.Management;
using Newtonsoft.Json;
using I4Framework;
using I4Framework.Utilities;
using MenuItem = System.Windows.Controls.MenuItem;
using System.Threading.Tasks;
using APPManager.SystemManager;

namespace APPManager
{
    /// <summary>
    /// AppList.xaml 的互動邏輯
    /// </summary>
    public partial class AppList : UserControl
    {
        /// <summary>
        /// Set in the constructor to the most recently constructed instance, so other code can
        /// reach this control statically.
        /// </summary>
        static public AppList self;
        /// <summary>
        /// Position at left-button press, taken relative to the root (GetPosition(null)) so
        /// mouse-move positions can be compared with it on the same basis.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// The item under the cursor at the last press. It is null when the press hit no item or
        /// after the button was released.
        /// </summary>
        private AppListItem obj;
        /// <summary>
        /// Guards against starting a second drag while DoDragDrop is still running its blocking
        /// loop, since mouse-move events can still arrive then.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Drag visual, rebuilt on each press over an item and rendered into the cursor during
        /// GiveFeedback.
        /// </summary>
        private Border my_cursor = new Border();
        /// <summary>
        /// Set by the update-all button and cleared by the CancelUpdateAll message.
        /// </summary>
        private bool updateAll=false;
        /// <summary>
        /// True while CheckIfAppNeedUpdate2 still has layout apps to update; it decides where
        /// PleaseDoNextAppUpdate goes.
        /// </summary>
        private bool updateAll_applayout = false;


        public AppList()
        {
            InitializeComponent();

            self = this;

            // Preview (tunneling) events are used so the press and move reach this control before
            // the child items handle them.
            this.stackPanel1.PreviewMouseMove += new MouseEventHandler(stackPanel1_PreviewMouseMove);
            this.stackPanel1.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(stackPanel1_PreviewMouseLeftButtonDown);
            this.btn_updateAll.Click += new RoutedEventHandler(btn_updateAll_Click);

            // 註冊Framework Message處理事件
            Func.RegisterMessage(this, "RefreshUpdateCount");
            // Each registered group name matches a case in OnFrameworkMessageEx.
            Func.RegisterMessage(this, "PleaseDoNextAppUpdate");
            Func.RegisterMessage(this, "CancelUpdateAll");

            // 客製化
            if (MainContent.MainWindowPostfix != "4") return;

            // With postfix "4" the update-all button and group box are hidden and scrollViewer is
            // placed directly in grid. The group box content is cleared first because WPF refuses
            // to add an element to a panel while it still has another logical parent.
            this.btn_updateAll.Visibility = Visibility.Collapsed;
            groupBox.Content = null;
            groupBox.Visibility = Visibility.Collapsed;

            grid.Children.Add(scrollViewer);
            // Fixed width for this layout variant.
            grid2.Width = 650;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Restarts both MainContent timers when the control loads: the first argument is the
            // delay before the first tick (100 ms or 1000 ms), the second the repeat period.
            try
            {
                //啟用自動更新功能
                if (MainContent.self.updateTimer != null)
                    MainContent.self.updateTimer.Change(100, MainContent.self.timerStartTime);

                //啟用取回app list功能
                if (MainContent.self.appIdListTimer != null)
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
            }
            catch (Exception ex)
            {
                // Failures are only logged. Loading continues without the timers restarted.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// 左鍵壓下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stackPanel1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // 取得一開始滑鼠點擊的位置
                this.startPoint = e.GetPosition(null);

                //處理 drag-drop
                // 找出點擊位置的 AppListItem
                this.obj = TreeHelper.TryFindFromPoint<AppListItem>((UIElement)sender, e.GetPosition(stackPanel1));
                // The press point relative to stackPanel1 is used for the hit test, unlike
                // startPoint, which is relative to the root.
                if (this.obj != null)
                {
                    // 建立拖曳時的滑鼠指標：應用程式圖示 + 名稱
                    Image icon = new Image();
                    // The drag visual is a 25x25 copy of the item's icon followed by its name in
                    // the item's own text style.
                    icon.Source = this.obj.image.Source;
                    icon.Width = 25;
                    icon.Height = 25;

                    TextBlock label = new TextBlock();
                    label.Text = this.obj.text.Text;
                    label.Style = this.obj.text.Style;
                    label.VerticalAlignment = VerticalAlignment.Center;
                    label.Margin = new Thickness(5, 0, 0, 0);

                    StackPanel panel = new StackPanel();
                    panel.Orientation = Orientation.Horizontal;
                    panel.Children.Add(icon);
                    panel.Children.Add(label);

                    // A new Border is created on every press over an item, replacing the previous
                    // drag visual.
                    my_cursor = new Border();
                    my_cursor.Background = Brushes.White;
                    my_cursor.CornerRadius = new CornerRadius(5);
                    my_cursor.Padding = new Thickness(5);
                    my_cursor.BorderBrush = Brushes.Gray;
                    my_cursor.BorderThickness = new Thickness(1);
                    // Display formatting and ClearType keep the label's text crisp when the Border
                    // is rendered into a cursor bitmap.
                    my_cursor.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
                    my_cursor.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.ClearType);
                    my_cursor.Opacity = 0.8;
                    my_cursor.Child = panel;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 滑鼠移動時，處理拖曳捷徑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stackPanel1_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
				// Releasing the button clears obj, so a later move without a fresh press over an
				// item cannot start a drag.
				if (e.LeftButton != MouseButtonState.Pressed)
                {
                    if (this.obj != null)
                        this.obj = null;
                    return;
                }
                // 取得滑鼠目前的位置
                Point mousePos = e.GetPosition(null);
                // Example: press at (100,50), move to (103,58) gives |dx|=3 and |dy|=8. The drag
                // starts if either value exceeds the system minimum drag distance for that axis.
                Vector diff = this.startPoint - mousePos;

                // 如果拖曳的 AppListItem 有支援 DragDrop operation
                if (this.obj != null && this.obj.dragDropEffect != DragDropEffects.None
                    && !isDragging && e.LeftButton == MouseButtonState.Pressed)
                {
                    //如果滑鼠在應用程式區域內的移動距離大於windows系統的最小配置，開始drag drop
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // 建立 shotcut 檔案
                        //以暫存檔連接應用程式
                        string scut_path = System.IO.Path.GetTempPath() + this.obj.appName + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false) + ".lnk";
                        // The shortcut path is the temp folder plus appName, the culture postfix
                        // and ".lnk", so repeated drags of one app reuse the same file name. The
                        // finally block deletes it once DoDragDrop returns, so the drop target
                        // must take the file during the drop itself.
                        try
                        {
                            // The data object stays empty unless the item's effect is Copy. With
                            // any other non-None effect the drag runs with no payload.
                            DataObject dataObject = new DataObject();
                            // 如果應用程式支援 droping
                            if (this.obj.dragDropEffect == DragDropEffects.Copy)
                            {
                                // 建立 shotcut 檔案
                                ShellLink shortcut = new ShellLink();
                                // The shortcut starts the manager executable with the arguments
                                // "run <appId>" rather than the app's own executable.
                                shortcut.Target = Prop.AppRootPath + MainContent.AppManagerExeName;
                                shortcut.Arguments = "run " + this.obj.appId;
                                shortcut.WorkingDirectory = Prop.AppRootPath;
                                shortcut.Description = this.obj.appName;
                                shortcut.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                                // The icon path is stored with forward slashes.
                                shortcut.IconPath = this.obj.IconFileName.Replace('\\', '/');
                                shortcut.Save(scut_path);

                                // 將檔案加到 IDataObject 裡
                                System.Collections.Specialized.StringCollection _selected_files = new System.Collections.Specialized.StringCollection();
                                _selected_files.Add(scut_path);
                                // Handing the shortcut over as a file drop list lets shell targets
                                // such as Explorer receive it as a file.
                                dataObject.SetFileDropList(_selected_files);
                            }
                            // DoDragDrop blocks until the drop completes or is cancelled. The
                            // GiveFeedback handler is attached only for that span so the custom
                            // cursor shows only during this drag.
                            this.isDragging = true;
                            // 處發 GiveFeedbackEventHandler 事件，移動並更換成 customized 的滑鼠指標
                            GiveFeedbackEventHandler gh = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            this.GiveFeedback += gh;
                            DragDrop.DoDragDrop(this, dataObject, this.obj.dragDropEffect);
                            this.GiveFeedback -= gh;
                            this.isDragging = false;
                        }
                        finally
                        {
                            // Runs even when creating the shortcut failed. File.Delete does not
                            // throw when the file does not exist.
                            File.Delete(scut_path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// t替换鼠标光标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                Point mousePos = Mouse.GetPosition(null);
                // The cursor is rebuilt from my_cursor on every GiveFeedback event of the drag.
                Mouse.SetCursor(CursorHelper.CreateCursor(my_cursor, 0, 0, 96, 96));
                if (this.obj.dragDropEffect == DragDropEffects.Copy)
                    my_cursor.Visibility = Visibility.Visible;
                // Turning off default cursors stops WPF from replacing the custom cursor with the
                // standard drag cursor.
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region Event Handling

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Dispatches on the group name that the message was registered under in the
                // constructor.
                switch (Group.ToString())
                {
                    case "RefreshUpdateCount":
                        if (MainContent.MainWindowPostfix != "4")                            
                        {
                            // The button appears only when at least two updates are pending: a
                            // count of 1 hides it. A non-numeric payload makes int.Parse throw,
                            // which is caught and logged below.
                            if (int.Parse(MsgData.ToString()) >= 2)
                            {
                                this.btn_updateAll.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.btn_updateAll.Visibility = Visibility.Collapsed;
                            }
                        }
                        break;
                    case "PleaseDoNextAppUpdate":
                        // While a layout update sequence is active, each finished update triggers
                        // the next layout app. Otherwise the main queue continues only if it still
                        // holds entries.
                        if (updateAll_applayout)
                        {
                            CheckIfAppNeedUpdate2();
                        }
                        else
                        {
                            if (MainContent.update_queue.Count > 0)
                            {
                                MainContent.self.CheckUpdateQueue();
                            }
                        }
                        break;
                    case "CancelUpdateAll":
                        // Clearing both flags makes later PleaseDoNextAppUpdate messages stop
                        // advancing the layout sequence.
                        updateAll = false;
                        updateAll_applayout = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_updateAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If MainContent.btn3 or MenuBar.btn4 is visible, a type-8 dialog is shown instead
                // and nothing is queued.
                if (MainContent.self.btn3.Visibility == Visibility.Visible || (MenuBar.btn4 != null && MenuBar.btn4.Visibility == Visibility.Visible))
                {
                    DialogWindow dw = new DialogWindow(8);
                    try
                    {
                        // If setting Owner throws, the catch falls back to a centered window with
                        // its own taskbar entry and title.
                        dw.Owner = Application.Current.MainWindow;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dw.ShowInTaskbar = true;
                        dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    dw.ShowDialog();
                    return;
                }
                // Resets the static cancel flag so a cancel from an earlier run does not stop this
                // one.
                APPManager.Download.DownloadingApp.cancelDownload = false;
                this.updateAll = true;
                // Queues each listed app that has an entry in hash_update_app, skipping ids
                // already in the queue.
                foreach (UIElement ui in stackPanel1.Children)
                {
                    AppListItem a = ui as AppListItem;
                    if (a != null)
                    {
                        if (MainContent.self.hash_update_app.ContainsKey(a.appId) && !MainContent.update_queue.Contains(a.appId))
                            MainContent.update_queue.Add(a.appId);
                    }
                }
                // A true result means the user declined to close running apps, or the check
                // failed, so the update is abandoned.
                if (KillRunningApps(MainContent.update_queue))
                    return;
                // Re-runs the enqueue pass, where duplicates are skipped, then marks items and
                // starts the queue.
                CheckIfAppNeedUpdate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 關閉目前執行中的所有APP
        /// 警告:並讀取應用程式的路徑包含AppRootPath，
        /// 此項功能也會關閉如各應用程式由另掛槽掛上之應用程式。
        /// </summary>
        /// <returns> true = User Cancel Kill APP Job </returns>
        static public bool KillRunningApps(List<string> list_appid = null)
        {
            try
            {
                // Processes that match are collected first. The confirmation dialog is shown only
                // once, after the scan.
                List<Process> list_killprocess = new List<Process>();

                //管理員權限情況下，Process.MainModule會出Exception
                //無法按路徑尋找，只好改用其他API取得執行中app path
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    // Joins the .NET process list with WMI's Win32_Process on the process id,
                    // because WMI supplies the executable path and command line. WMI reports
                    // ProcessId as uint, hence the double cast. A process present in only one
                    // snapshot drops out of the join.
                    var query = from p in Process.GetProcesses()
                                join mo in results.Cast<ManagementObject>()
                                on p.Id equals (int)(uint)mo["ProcessId"]
                                select new
                                {
                                    Process = p,
                                    Path = (string)mo["ExecutablePath"],
                                    CommandLine = (string)mo["CommandLine"],
                                };

                    foreach (var item in query)
                    {
                        try
                        {
                            if (item != null)
                            {
                                // Processes whose executable path WMI does not report are skipped.
                                if (item.Path != null)
                                {
                                    // Without an id list, every process running from under
                                    // AppFiles is selected.
                                    if (list_appid == null)
                                    {
                                        if (item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\"))
                                            list_killprocess.Add(item.Process);
                                    }
                                    else
                                    {
                                        // Example: for id "A1" a path under AppFiles\A1\ matches,
                                        // but one under AppFiles\A12\ does not, because of the
                                        // trailing backslash.
                                        foreach (var appid in list_appid)
                                        {
                                            // Matching is a prefix test on the path up to the app
                                            // id's own folder, so only that app's processes are
                                            // selected.
                                            if (item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + appid + "\\"))
                                                list_killprocess.Add(item.Process);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }

                // When nothing matches, the method returns false (proceed) without showing any
                // dialog.
                if (list_killprocess.Count > 0)
                {
                    // A type-5 dialog asks for confirmation. Only a DialogResult of true leads to
                    // killing; false or no result returns true, meaning cancel.
                    DialogWindow wdc = new DialogWindow(5);
                    try
                    {
                        wdc.Owner = Prop.MainWindow;
                    }
                    catch (Exception)
                    {
                        wdc.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        wdc.ShowInTaskbar = true;
                        wdc.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    wdc.ShowDialog();
                    if (wdc.DialogResult.HasValue)
                    {
                        if (wdc.DialogResult.Value)
                        {
                            // The stop-process popup is shown non-modally. Setting Topmost on and
                            // then off brings it to the front without keeping it above other
                            // windows.
                            DialogWindow wd = new DialogWindow(Define.POPUP_TYPE.STOP_EXISTING_PROCESS, false);
                            try {
                                wd.Owner = Application.Current.MainWindow;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    wd.WindowStartupLocation = WindowStartupLocation.CenterScreen; 
                                }
                            }
                            catch (Exception) {
                                wd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            wd.Topmost = true;
                            wd.Show();
                            wd.Topmost = false;
                            // Kills the processes in parallel and waits for each to exit. The
                            // calling thread blocks until all are done, and one failure is logged
                            // without stopping the others.
                            Parallel.ForEach(list_killprocess, p =>
                    		{
							    try
				                {
					                p.Kill();
					                p.WaitForExit();
				                }
				                catch (Exception ex)
				                {
					                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
				                }
							});		
                            wd.Close();
                            // False tells the caller the apps are closed and the update can
                            // proceed.
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                // Any failure during the scan or dialogs is treated as a cancel.
                return true;
            }
        }

        #endregion
        private void CheckIfAppNeedUpdate()
        {
            try
            {
                // The first pass queues apps with pending updates, as the button handler does. The
                // second pass marks every queued item as waiting before the queue is processed.
                foreach (UIElement ui in stackPanel1.Children)
                {
                    AppListItem a = ui as AppListItem;
                    if (a != null)
                    {
                        if (MainContent.self.hash_update_app.ContainsKey(a.appId) && !MainContent.update_queue.Contains(a.appId))
                            MainContent.update_queue.Add(a.appId);
                    }
                }

                foreach (UIElement ui in stackPanel1.Children)
                {
                    AppListItem a = ui as AppListItem;
                    if (a != null)
                    {
                        if (MainContent.update_queue.Contains(a.appId))
                        {
                            // Shows the localized "Waiting" status, removes the hover highlight
                            // and resets the cursor so the item stops looking clickable.
                            a.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString();
                            a.text_status.Visibility = Visibility.Visible;
                            a.border_highlight.Visibility = Visibility.Collapsed;
                            a.grid.Cursor = Cursors.Arrow;
                        }
                    }
                }

                // MainContent processes the shared queue from here, and further progress arrives
                // through the PleaseDoNextAppUpdate message.
                MainContent.self.CheckUpdateQueue();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //layout app 用檢查
        public void CheckIfAppNeedUpdate2(string layout_name = "")
        {
            try
            {
                bool is_new = false;
                string appid = "";
                // Updates at most one app per call: the first listed item that has a pending
                // update and is also in hash_layout_appid. The next call comes from the
                // PleaseDoNextAppUpdate message once this update finishes.
                foreach (UIElement ui in stackPanel1.Children)
                {
                    AppListItem a = ui as AppListItem;
                    if (a != null)
                    {
                        if (MainContent.self.hash_update_app.ContainsKey(a.appId) && MainContent.hash_layout_appid.ContainsKey(a.appId))
                        {
                            is_new = true;
                            appid = a.appId;
                            a.DoUpdate(true);
                            break; 
                        }
                    }
                }
                // Removes the app just started from the shared queue so the main queue does not
                // process it again.
                MainContent.update_queue.Remove(appid);


                // When no layout app needs an update, the flag is cleared and the layout runs.
                // LayoutSetting.self is used if it exists, otherwise WorkSpace.self.
                if (!is_new) //所有更新完畢，執行layout
                {
                    updateAll_applayout = false;

                    if (LayoutSetting.self == null)
                        WorkSpace.self.ExecuteLayoutApps(null, layout_name);
                    else
                        LayoutSetting.self.ExecuteLayoutApps(null, layout_name);
                
                }
                else
                {
                    // Keeps the sequence going, so the next PleaseDoNextAppUpdate message calls
                    // this method again.
                    updateAll_applayout = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
