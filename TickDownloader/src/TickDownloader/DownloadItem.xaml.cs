/*
 * Shows one download entry as a row with name, status, size and times, and lets the user start,
 * pause or delete it from a right-click menu. The private status field drives both the status
 * text, set through SetStatus, and which menu entries ContextMenuOpening shows. Menu clicks change
 * status and call back into MainWindow.self to stop the running task, delete the entry and signal
 * event_task_finish. Text updates from SetStatus, SetExtraText and ChangeCompleteTimeDate are
 * queued on the application dispatcher, so callers need not be on the UI thread. Hover swaps the
 * text colours and a folder icon that all items share, and clicks move a focus border between the
 * rows of MainWindow.self.stackPanel_download.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;


namespace TickDownloader
{
    /// <summary>
    /// Interaction logic for DownloadItem.xaml
    /// </summary>
    public partial class DownloadItem : UserControl
    {
        /// <summary>
        /// Every item starts in the Waiting state with the matching status text; name and key are
        /// kept for the log lines and for MainWindow.self.DeleteDownloadItem.
        /// </summary>
        public DownloadItem(string name, string key)
        {
            InitializeComponent();
            this.text_name.Text = name;
            this.download_name = name;
            this.download_key = key;
            this.text_status.Text = "等待中";
            this.ContextMenu = CreateContextMenu();
            //context menu event
            this.ContextMenuOpening += new ContextMenuEventHandler(DownloadItem_ContextMenuOpening);
            this.MouseEnter += new MouseEventHandler(DownloadItem_MouseEnter);
            this.MouseLeave += new MouseEventHandler(DownloadItem_MouseLeave);
            this.MouseRightButtonDown += new MouseButtonEventHandler(DownloadItem_MouseRightButtonDown);
            this.MouseLeftButtonDown += DownloadItem_MouseLeftButtonDown;

            // The two icons are static, so a load is queued only while either is still unset; the
            // new thread just posts the load back to this item's dispatcher, so it runs on the UI
            // thread after the constructor returns, and items built before it runs each queue
            // another load.
            if (img_white == null || img_black == null)
            {
                new Thread(new ThreadStart(() =>
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        img_white = GetImageFromUri("folder.png");
                        img_black = GetImageFromUri("folder2.png");
                    }));
                })).Start();
            }
        }

        /// <summary>
        /// A left click hides the focus border on every row, this one included; each child of
        /// stackPanel_download must be a DownloadItem or the cast in the loop throws.
        /// </summary>
        void DownloadItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (DownloadItem item in MainWindow.self.stackPanel_download.Children)
            {
                item.SetFocus(false);
            }
        }

        /// <summary>
        /// A right click, which also opens the context menu, marks this row as the focused one.
        /// </summary>
        void DownloadItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetFocus(true);
        }

        /// <summary>
        /// Back to grey text and the dark icon; if the icons have not loaded yet the image source
        /// becomes null.
        /// </summary>
        void DownloadItem_MouseLeave(object sender, MouseEventArgs e)
        {
            text_name.Foreground = new BrushConverter().ConvertFromString("#606060") as SolidColorBrush;
            text_status.Foreground = new BrushConverter().ConvertFromString("#606060") as SolidColorBrush;
            img.Source = img_black;
        }

        void DownloadItem_MouseEnter(object sender, MouseEventArgs e)
        {
            text_name.Foreground = Brushes.White;
            text_status.Foreground = Brushes.White;
            img.Source = img_white;
        }

        /// <summary>
        /// Showing the border on this row hides it on every other row of stackPanel_download, so
        /// SetFocus(true) leaves this row as the only highlighted one; false only hides this row's
        /// border.
        /// </summary>
        public void SetFocus(bool focus)
        {
            if (focus)
            {
                border.Visibility = Visibility.Visible;
                foreach (DownloadItem item in MainWindow.self.stackPanel_download.Children)
                {
                    if (item != this) item.SetFocus(false);
                }
            }
            else border.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Relies on the order built in CreateContextMenu: index 0 starts, 1 pauses, 2 deletes.
        /// Finish leaves only delete visible; Importing hides all three and marks the event
        /// handled, which stops the menu from opening at all.
        /// </summary>
        void DownloadItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (status == DownloadItemStatus.Finish || status == DownloadItemStatus.Importing)
            {
                (this.ContextMenu.Items[0] as MenuItem).Visibility = Visibility.Hidden;
                (this.ContextMenu.Items[1] as MenuItem).Visibility = Visibility.Hidden;
                if (status == DownloadItemStatus.Importing)
                {
                    (this.ContextMenu.Items[2] as MenuItem).Visibility = Visibility.Hidden;
                    e.Handled = true;
                }
                else (this.ContextMenu.Items[2] as MenuItem).Visibility = Visibility.Visible;
            }
            else
            {
                // Start is offered for Pause or Error; any other unfinished state
                // (Downloading, Waiting) shows pause instead.
                if (status == DownloadItemStatus.Pause || status == DownloadItemStatus.Error)
                {
                    (this.ContextMenu.Items[0] as MenuItem).Visibility = Visibility.Visible;
                    (this.ContextMenu.Items[1] as MenuItem).Visibility = Visibility.Hidden;
                }
                else
                {
                    (this.ContextMenu.Items[0] as MenuItem).Visibility = Visibility.Hidden;
                    (this.ContextMenu.Items[1] as MenuItem).Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Each entry's Tag ("1", "2", "3") is what item_Click switches on, and each entry's
        /// position is what ContextMenuOpening indexes, so both must change together.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu ctx = new System.Windows.Controls.ContextMenu();
            MenuItem item;

            item = new MenuItem();
            item.Header = "启动下载";
            item.Tag = "1";
            item.Click += new RoutedEventHandler(item_Click);
            ctx.Items.Add(item);

            item = new MenuItem();
            item.Header = "暂停下载";
            item.Tag = "2";
            item.Click += new RoutedEventHandler(item_Click);
            ctx.Items.Add(item);

            item = new MenuItem();
            item.Header = "删除";
            item.Tag = "3";
            item.Click += new RoutedEventHandler(item_Click);
            ctx.Items.Add(item);

            return ctx;
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as MenuItem).Tag.ToString())
            {
                case "1":
                    // Start only returns the item to Waiting with its waiting text; nothing in
                    // this method launches the download itself.
                    status = DownloadItemStatus.Waiting;
                    SetStatus(DownloadItemStatus.Waiting);
                    Global.logger.Info("download task click:" + download_name);
                    break;

                case "2":
                    // Only a running download needs stopping: MainWindow.self.tc.CloseSchedule is
                    // called and event_task_finish is set before the state becomes Pause.
                    if (status == DownloadItemStatus.Downloading)
                    {
                        MainWindow.self.tc.CloseSchedule();
                        MainWindow.self.event_task_finish.Set();
                    }
                    Global.logger.Info("pause task click:" + download_name);
                    status = DownloadItemStatus.Pause;
                    SetStatus(DownloadItemStatus.Pause);
                    break;

                //delete
                case "3":
                    // Delete resets event_task_finish, removes the entry through MainWindow.self,
                    // then sets the event again only if no remaining item in download_item is
                    // Downloading or Importing; while one is, the event stays reset.
                    bool noTaskRunning = true;
                    MainWindow.self.event_task_finish.Reset();
                    MainWindow.self.DeleteDownloadItem(download_name, download_key);
                    Global.logger.Info("delete task click:" + download_name);
                    foreach (DownloadItem item in MainWindow.self.download_item)
                    {
                        if (item.status == DownloadItemStatus.Downloading || item.status == DownloadItemStatus.Importing)
                        {
                            noTaskRunning = false;
                            break;
                        }
                    }
                    Global.logger.Info("unlook:" + noTaskRunning);
                    if (noTaskRunning) MainWindow.self.event_task_finish.Set();
                    break;
                default:
                    break;
            }
            // Whichever entry was chosen, the focus border is cleared afterwards.
            SetFocus(false);
        }

        /// <summary>
        /// Loads a picture from the TickDownloader assembly's resources through a pack URI; any
        /// failure is swallowed and gives null, which leaves the hover image empty.
        /// </summary>
        private BitmapImage GetImageFromUri(string fileName)
        {
            try
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                Uri uri = new Uri("pack://application:,,,/TickDownloader;component/" + fileName, UriKind.RelativeOrAbsolute);
                img.UriSource = uri;
                img.EndInit();
                return img;
            }
            catch
            { }
            return null;
        }
        private static BitmapImage img_white = null;
        private static BitmapImage img_black = null;

        /// <summary>
        /// Last text set by ChangeText; SetExtraText appends its progress part to this, so the base
        /// status survives repeated progress updates.
        /// </summary>
        private string current_status = "";

        public string download_name = "";

        public string download_key = "";

        /// <summary>
        /// Read by ContextMenuOpening and item_Click, and by other items when a row is deleted;
        /// written by item_Click and SetStatus.
        /// </summary>
        private DownloadItemStatus status = DownloadItemStatus.Waiting;

        public DownloadItemStatus Status
        {
            get { return status; }
        }
        #region 設定狀態 更改狀態文字

        /// <summary>
        /// 設定狀態
        /// </summary>
        /// <param name="status"></param>
        public void SetStatus(DownloadItemStatus status)
        {
            // The field changes at once on the calling thread while the text change is queued on
            // the dispatcher; a value outside the listed cases updates the field but leaves the
            // text as it was.
            this.status = status;
            switch (status)
            {
                case DownloadItemStatus.Pause:
                    ChangeText("暂停");
                    break;
                case DownloadItemStatus.Waiting:
                    ChangeText("等待中");
                    break;
                case DownloadItemStatus.Finish:
                    ChangeText("完成");
                    break;
                case DownloadItemStatus.Importing:
                    ChangeText("正在汇入");
                    break;
                case DownloadItemStatus.Downloading:
                    ChangeText("正在下载");
                    break;
                case DownloadItemStatus.Error:
                    ChangeText("错误");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 設定額外文字
        /// </summary>
        /// <param name="text"></param>
        public void SetExtraText(string text)
        {
            // text needs at least three fields split on '|': for "45%|12|30" the status shows
            // current_status followed by "(45%)" and the size shows "12/30"; fewer fields throw
            // inside the queued callback.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                string[] fields = text.Split('|');
                this.text_status.Text = current_status + "(" + fields[0] + ")";
                this.text_download_size.Text = fields[1] + "/" + fields[2];
            }));
        }

        /// <summary>
        /// Queued at the same Background priority as SetExtraText, so a status change followed by
        /// progress text is applied in that order and the progress is appended to the new status.
        /// </summary>
        private void ChangeText(string text)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                current_status = this.text_status.Text = text;
            }));
        }
        #endregion

        /// <summary>
        /// Both strings are shown as given, set on the UI thread.
        /// </summary>
        public void ChangeCompleteTimeDate(string time, string database_date)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                this.text_complete_time.Text = time;
                this.text_database_date.Text = database_date;
            }));
        }
    }
}
