/*
 * Manages a queue of download items whose Status moves through Waiting, Downloading, Importing,
 * Finish, Pause and Error. The list is shared by UI handlers and three background loops, and two
 * ManualResetEvents coordinate them. ThreadTaskPorcess starts one Waiting item whenever
 * event_task_finish is set, then resets it. The finish, error and menu handlers set it again;
 * import start and finish drive event_task_monitor for a restart on timeout. ThreadTaskSynchronize
 * periodically re-queues finished items. Settings come from a key=value file (bo3_information) and
 * an XML file with AES-encrypted credentials.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

using System.Security.Cryptography;
using System.Xml;

using VeldaDor;


namespace TickDownloader
{    
    public partial class MainWindow : Window
    {
        public DraleRixData tc = new DraleRixData();
        /// <summary>
        /// Kept in the same order as the DownloadItem controls in stackPanel_download.
        /// AddDownloadItem, DeleteDownloadItem and LoadingSelectInformation update both together.
        /// Its order is the order SaveSelectInformation writes to disk and the order in which
        /// ThreadTaskPorcess picks the next Waiting item.
        /// </summary>
        public List<DownloadItem> download_item = new List<DownloadItem> ();       
        /// <summary>
        /// Gate for starting work. When it is signalled, the task loop may start one Waiting item,
        /// and it resets the gate right after. ChangeProcessStatusToError, tc_OnFinishedImport and
        /// the menu actions set it again. It starts signalled so the first pass can start an item
        /// at once.
        /// </summary>
        public ManualResetEvent event_task_finish = new ManualResetEvent(true);
        /// <summary>
        /// Reset when an item enters Importing and set when its import finishes. While it is set,
        /// ThreadTaskMonitor's wait returns at once. While it stays reset longer than task_time_out
        /// seconds, the process restarts. It starts signalled, so no timeout runs until an import
        /// begins.
        /// </summary>
        private ManualResetEvent event_task_monitor = new ManualResetEvent(true);

        private Thread thread_task;
        private Thread thread_synchronize;
        private Thread thread_task_monitor;       
        private System.ComponentModel.BackgroundWorker thread_load_symbol_classifications;
        
        /// <summary>
        /// Tray icon; Window_Closing hides the window here instead of closing it, and the icon's
        /// menu holds the exit command.
        /// </summary>
        System.Windows.Forms.NotifyIcon notify_icon = new System.Windows.Forms.NotifyIcon ();

        /// <summary>
        /// Each item's working folder is this path plus its download_key, so the trailing backslash
        /// is required for plain concatenation; it is deleted on error or removal.
        /// </summary>
        private const string tcore_path = @"C:\ProgramData\TCore\TCData\temp\";
        private const string DEFAULT_INFORMATION_PATH = @"data\default_information.data";
        /// <summary>
        /// Relative path, so it resolves against the process's current working directory.
        /// </summary>
        private const string SETTING_FILE_PATH = "TickDownloader.xml";
        /// <summary>
        /// Root removed by the DeleteDatabase menu action; tcore_path lies inside it, so that
        /// deletion also removes every item's working folder.
        /// </summary>
        private const string DATABASE_PATH = @"C:\ProgramData\TCore\TCData";
        /// <summary>
        /// Relative to the user's Personal folder; holds a single line of download keys joined by
        /// '|'.
        /// </summary>
        private const string TASK_INFORMATION_PATH = @"TickDownload\exchange_task.data";
        /// <summary>
        /// Its UTF-8 bytes are used directly as the AES key, so the byte length must be a valid AES
        /// key size (16, 24 or 32) or assigning Key throws.
        /// </summary>
        private const string PSWD_KEY = "REPLACE_WITH_32_CHAR_SECRET_KEY!";
        /// <summary>
        /// Serves as both the window title and the title searched for by SendProcessHandle, so
        /// another running instance is only found when its title, including the file version,
        /// matches exactly.
        /// </summary>
        private static string title_name = "历史数据下载器" + " (Ver. " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion + ")";
        /// <summary>
        /// Filled by LoadBO3Information; IsIntactForBO3 lists the nine keys the rest of the class
        /// reads by indexer, which throws when a key is absent.
        /// </summary>
        private Dictionary<string, string> bo3_information = new Dictionary<string, string> ();
        public static MainWindow self = null;


        /// <summary>
        /// Index into the ';'-separated FTPServer list, moved by ChangeServer and GetRandomIP.
        /// </summary>
        private int random_ip_index;
        /// <summary>
        /// Both values are in seconds and stay 0 until GetSettingFileInformation has read the XML
        /// file.
        /// </summary>
        private int synchronize_interval;
        private int task_time_out;

        /// <summary>
        /// 0 stock, 1 future, 2 option; set by grid_menu_MouseLeftButtonDown and read by
        /// item_MouseEnter to choose how submenu entries are filtered and labelled.
        /// </summary>
        private int select_classification = 0;
        /// <summary>
        /// Private message number sent by SendProcessHandle and handled in WindowProcess; wParam 1
        /// asks the receiver to come to the foreground.
        /// </summary>
        private const int  WM_TICK_DOWNLOAD = 5555;

        
        /// <summary>
        /// One pending close timer per popup plus a flag telling whether the pointer is inside that
        /// popup; the grid's MouseLeave starts the timer and the popup's MouseEnter/MouseLeave
        /// maintain the flag.
        /// </summary>
        private DispatcherTimer closePopUpTimer_history = null;
        private bool IsMouseInMenu_history = false;
        private DispatcherTimer closePopUpTimer_alarm = null;
        private bool IsMouseInMenu_alarm = false;
        private DispatcherTimer closePopUpTimer_setting = null;
        private bool IsMouseInMenu_setting = false;
        private DispatcherTimer closePopUpTimer2 = null;
        private DispatcherTimer closePopUpTimer = null;
        
        private static System.Threading.Mutex mutex = new System.Threading.Mutex(false, "TickDownloader");

        /// <summary>
        /// Static, so the four icons are loaded once per process and shared by every window
        /// instance.
        /// </summary>
        private static BitmapImage img_alarm1 = null;
        private static BitmapImage img_alarm2 = null;
        private static BitmapImage img_history1 = null;
        private static BitmapImage img_history2 = null;

       
        public MainWindow()
        {          
            InitializeComponent();
            self = this;
            // If another window with the same title answered the search, it has already been told
            // to show itself, and this instance shuts down. Shutdown is queued at background
            // priority, so it runs after the constructor returns rather than inside it.
            if (SendProcessHandle(title_name))
            {
                Application.Current.Dispatcher.BeginInvoke(
                            DispatcherPriority.Background,
                        new Action(() => {
                            Application.Current.Shutdown();
                        }));
            }
            else
            {
                // All event wiring happens only in the instance that stays alive.
                Loaded += MainWindow_Loaded;
                grid_stock_menu.MouseLeftButtonDown += grid_menu_MouseLeftButtonDown;
                grid_future_menu.MouseLeftButtonDown += grid_menu_MouseLeftButtonDown;
                grid_option_menu.MouseLeftButtonDown += grid_menu_MouseLeftButtonDown;

                // Initial target only; grid_menu_MouseLeftButtonDown re-targets popUpMenu to
                // whichever category grid was clicked.
                popUpMenu.PlacementTarget = grid_stock_menu;
                popUpMenu.Placement = PlacementMode.Bottom;
                popUpMenu.MouseLeave += popUpMenu_MouseLeave;
                popUpMenu2.MouseLeave += popUpMenu2_MouseLeave;
    
                grid_setting.MouseLeftButtonDown += grid_setting_MouseLeftButtonDown;
                grid_alarm.MouseLeftButtonDown += grid_alarm_MouseLeftButtonDown;
                grid_history.MouseLeftButtonDown += grid_history_MouseLeftButtonDown;

                grid_setting.MouseLeave += grid_setting_MouseLeave;
                grid_alarm.MouseLeave += grid_alarm_MouseLeave;            
                grid_history.MouseLeave += grid_history_MouseLeave;            
                     
                popUpMenu_setting.PlacementTarget = grid_setting;
                popUpMenu_setting.Placement = PlacementMode.Bottom;
                popUpMenu_setting.MouseLeave += popUpMenu_setting_MouseLeave;
                popUpMenu_setting.MouseEnter += popUpMenu_setting_MouseEnter;

                popUpMenu_alarm.PlacementTarget = grid_alarm;
                popUpMenu_alarm.Placement = PlacementMode.Bottom;            
                popUpMenu_alarm.MouseLeave += popUpMenu_alarm_MouseLeave;
                popUpMenu_alarm.MouseEnter += popUpMenu_alarm_MouseEnter;

                popUpMenu_history.PlacementTarget = grid_history;
                popUpMenu_history.Placement = PlacementMode.Bottom;
                popUpMenu_history.MouseLeave += popUpMenu_history_MouseLeave;
                popUpMenu_history.MouseEnter += popUpMenu_history_MouseEnter;
            }
            // Set in both branches because the title was already used for the instance search
            // above.
            Title = title_name;

            GetImage();
        }

        /// <summary>
        /// Starts a 100 ms one-shot timer. When it fires and the pointer has not entered
        /// popUpMenu_history, the popup closes. The delay lets the pointer travel from the grid
        /// onto the popup placed below it. An older pending timer is stopped first, so repeated
        /// leaves never stack closes.
        /// </summary>
        private void grid_history_MouseLeave(object sender, MouseEventArgs e)
        {
            if (closePopUpTimer_history != null)
            {
                closePopUpTimer_history.Stop();
                closePopUpTimer_history = null;
            }            
            closePopUpTimer_history = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100),
                IsEnabled = true
            };
            closePopUpTimer_history.Tick += (timerSender, timerArgs) =>
            {
                if (!IsMouseInMenu_history)
                {
                    popUpMenu_history.IsOpen = false;
                }

                // Stopping inside Tick makes the timer one-shot; clearing the field lets the next
                // MouseLeave start a fresh one.
                closePopUpTimer_history.Stop();
                closePopUpTimer_history = null;
            };
        }

        /// <summary>
        /// Same 100 ms delayed close as grid_history_MouseLeave, for popUpMenu_alarm and
        /// IsMouseInMenu_alarm.
        /// </summary>
        private void grid_alarm_MouseLeave(object sender, MouseEventArgs e)
        {
            if (closePopUpTimer_alarm != null) {
                closePopUpTimer_alarm.Stop();
                closePopUpTimer_alarm = null;
            }            
            closePopUpTimer_alarm = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100),
                IsEnabled = true
            };
            closePopUpTimer_alarm.Tick += (timerSender, timerArgs) =>
            {
                if (!IsMouseInMenu_alarm)
                {
                    popUpMenu_alarm.IsOpen = false;
                }

                closePopUpTimer_alarm.Stop();
                closePopUpTimer_alarm = null;
            };
        }

        /// <summary>
        /// Same 100 ms delayed close as grid_history_MouseLeave, for popUpMenu_setting and
        /// IsMouseInMenu_setting.
        /// </summary>
        private void grid_setting_MouseLeave(object sender, MouseEventArgs e)
        {
            if (closePopUpTimer_setting != null) {
                closePopUpTimer_setting.Stop();
                closePopUpTimer_setting = null;
            }                
            closePopUpTimer_setting= new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100),
                IsEnabled = true
            };
            closePopUpTimer_setting.Tick += (timerSender, timerArgs) =>
            {
                if (!IsMouseInMenu_setting) {
                    popUpMenu_setting.IsOpen = false; 
                }
                
                closePopUpTimer_setting.Stop();
                closePopUpTimer_setting = null;
            };
        }
        /// <summary>
        /// Moves random_ip_index to the next non-empty entry of the ';'-separated FTPServer value,
        /// wrapping to 0 after the last. Example: with "a;;b" and index 0, it tries 1 (empty,
        /// skipped) then stops at 2; from 2 it wraps to 0. Any exception, such as a missing
        /// FTPServer key, is swallowed.
        /// </summary>
        private void ChangeServer()
        {           
            try {
                string user_name = "", user_password = "";
                int port = 0;

                string[] server_array;

                server_array = bo3_information["FTPServer"].Split(';');
                // The ref results are not used here. The call still re-reads synchronize_interval
                // and task_time_out from the XML file and shows a message box when that file is
                // missing.
                GetSettingFileInformation(ref port, ref user_name, ref user_password);
                do {
                    random_ip_index = ((random_ip_index +1 ) >= server_array.Length) ? 0 : random_ip_index + 1;
                } while (server_array[random_ip_index] == "");
            
            } catch (Exception) { }           
        }

        /// <summary>
        /// Turns each DraleRixDataErrorCode into a log line, an alarm entry and the highlighted
        /// alarm icon. Every branch except the login error first calls ChangeProcessStatusToError,
        /// so the active item becomes Error and the task loop may move on. Codes not listed are
        /// ignored, and any exception is swallowed.
        /// </summary>
        void tc_OnErrorMessage(DraleRixDataErrorCode error_code)
        {   
            try {
                  if (error_code == DraleRixDataErrorCode.ID_PW_ERROR)
                  {
                      Global.logger.Error("login failed");
                      AddAlarmItem("登入失败，已尝试切换服务器");
                      ShowAlarm(true);
                  }
                  else if (error_code == DraleRixDataErrorCode.REMOTE_HASH_DOWNLOAD_FAIL)
                  {
                      ChangeProcessStatusToError();
                      Global.logger.Error("get remote file hash failed");
                      AddAlarmItem("从服务器获取hash失败，已尝试切换服务器");
                      ShowAlarm(true);
                  }
                  else if (error_code == DraleRixDataErrorCode.SERVER_PATH_FAIL)
                  {
                      ChangeProcessStatusToError();
                      Global.logger.Error("get server path failed");
                      AddAlarmItem("服务器路径获取失败");
                      ShowAlarm(true);
                  }
                  else if (error_code == DraleRixDataErrorCode.DOWNLOAD_FILE_FAIL)
                  {
                      // name is empty when no item was Downloading or Importing.
                      string name = ChangeProcessStatusToError();                     
                      Global.logger.Error("download failed name:" + name);
                      AddAlarmItem("档案下载失败:" + name);                      
                      ShowAlarm(true);
                  }
            } catch (Exception) { }
        }
        /// <summary>
        /// Only the first Downloading or Importing item, in list order, is marked Error, and its
        /// working folder is deleted recursively. A deletion failure throws to the caller before
        /// the event is set.
        /// </summary>
        private string ChangeProcessStatusToError()
        {
            string name = "";
            for (int index = 0; index < download_item.Count; index++)
            {
                if (download_item[index].Status == DownloadItemStatus.Importing ||
                    download_item[index].Status == DownloadItemStatus.Downloading)
                {
                    download_item[index].SetStatus(DownloadItemStatus.Error);                    
                    if (Directory.Exists(tcore_path + download_item[index].download_key))
                    {
                        Directory.Delete(tcore_path + download_item[index].download_key , true);
                    }
                    name = download_item[index].download_name;
                    break;
                }
            }
            // Set even when no item matched, so the task loop is never left blocked after an error
            // report.
            event_task_finish.Set();
            return name;
        }
        /// <summary>
        /// Waits up to 2 s on event_task_finish. When the event is set, the loop starts the first
        /// Waiting item and resets the event, so nothing else starts until a finish, error or menu
        /// action sets it again. It then sleeps 2 s. If no item is Waiting, the event stays set and
        /// the loop simply polls. The try wraps the whole while, so any exception ends the loop for
        /// good.
        /// </summary>
        private void ThreadTaskPorcess()
        {
            try {
                while (true)
                {
                    if (event_task_finish.WaitOne(2000))
                    {
                        for (int i = 0; i < download_item.Count; i++)
                        {
                            if (download_item[i].Status == DownloadItemStatus.Waiting)
                            {
                                Global.logger.Info("start downloading file:" + download_item[i].download_key);
                                // The status changes before the key is handed to tc.StartSchedule,
                                // so any later speed, error or finish handling already finds this
                                // item as Downloading.
                                download_item[i].SetStatus(DownloadItemStatus.Downloading);
                                tc.StartSchedule(download_item[i].download_key);
                                event_task_finish.Reset();
                                break;
                            }
                        }
                        System.Threading.Thread.Sleep(2000);
                    }                   
                }
            } catch (Exception) { }
        }
        /// <summary>
        /// Each pass waits task_time_out seconds on event_task_monitor. While no import is pending,
        /// the event is set and the wait returns at once, so the loop just sleeps 2 s. If an import
        /// stays unfinished past the limit (for example 600 gives ten minutes), the process
        /// requests a restart and kills itself.
        /// </summary>
        private void ThreadTaskMonitor()
        {
            try {
                while (true)
                {
                    if (!(event_task_monitor.WaitOne(task_time_out * 1000)))
                    {
                        Global.logger.Info("import time out");
                        // Hiding the tray icon first removes it before the process is killed,
                        // since the kill skips normal disposal.
                        notify_icon.Visible = false;
                        System.Windows.Forms.Application.ExitThread();
                        System.Windows.Forms.Application.Exit();
                        System.Windows.Forms.Application.Restart();
                        Process.GetCurrentProcess().Kill();
                    }
                    Thread.Sleep(2000);
                }
            } catch (Exception) { }
        }
        
        /// <summary>
        /// Every synchronize_interval seconds, Finish items return to Waiting so the task loop
        /// fetches them again. Pause and Error items are untouched. A history entry and the
        /// highlighted clock icon are added each time, even when nothing was re-queued. Example: an
        /// interval of 3600 re-queues finished items hourly.
        /// </summary>
        private void ThreadTaskSynchronize()
        {   
            try {
                while (true)
                {
                    System.Threading.Thread.Sleep(synchronize_interval * 1000);
                    for (int i = 0; i < download_item.Count; i++)
                    {
                        if (download_item[i].Status == DownloadItemStatus.Finish) { download_item[i].SetStatus(DownloadItemStatus.Waiting); }
                    }
                    Global.logger.Info("synchronizing...");
                    AddHistoryItem("已进行同步");
                    ShowHistory(true);
                }
            } catch (Exception) { }
        }
        /// <summary>
        /// Expects text of the form "key@time". The part before the first '@' selects the item by
        /// download_key, and the part after it goes to ChangeCompleteTimeDate together with the
        /// local completion time. Text without '@' throws on the [1] index. Both events are set
        /// even when no key matches, so the task loop may start the next item and the import
        /// timeout stops.
        /// </summary>
        void tc_OnFinishedImport(string bstrSymbol)
        {
            string time = bstrSymbol.Split('@')[1];
            string symbol = bstrSymbol.Split('@')[0];
            for (int i = 0; i < download_item.Count; i++) {
                if (download_item[i].download_key == symbol) {
                    Global.logger.Info("finish imported   symbol:" + bstrSymbol);
                    download_item[i].SetStatus(DownloadItemStatus.Finish);
                    // Year/Month/Day are written without zero padding, followed by the current
                    // culture's long time string.
                    download_item[i].ChangeCompleteTimeDate(string.Format("{0}/{1}/{2} {3}", DateTime.Now.Year, DateTime.Now.Month,
                                             DateTime.Now.Day, DateTime.Now.ToLongTimeString()), time);
                    break;
                }
            }

            event_task_finish.Set();
            event_task_monitor.Set();
        }
        /// <summary>
        /// Moves the matching item to Importing and resets event_task_monitor, which starts
        /// ThreadTaskMonitor's timeout. event_task_finish stays reset, so no other item starts
        /// until the import finishes or fails. An unknown key changes nothing.
        /// </summary>
        void tc_OnFinishedDownload(string bstrSymbol)
        {
            for (int i = 0; i < download_item.Count; i++)
            {
                if (download_item[i].download_key == bstrSymbol)
                {
                    Global.logger.Info("start importing   symbol:" + bstrSymbol);
                    download_item[i].SetStatus(DownloadItemStatus.Importing);
                    event_task_monitor.Reset();
                    break;
                }
            }          
        }
        /// <summary>
        /// After 300 ms, closes the top-level popUpMenu (not popUpMenu2) unless
        /// TopItem.IsMouseInSubMenu is set. popUpMenu_Closed then closes popUpMenu2 as well.
        /// </summary>
        private void popUpMenu2_MouseLeave(object sender, MouseEventArgs e)
        {
            if (closePopUpTimer2 != null) {
                closePopUpTimer2.Stop();
                closePopUpTimer2 = null;
            }

            closePopUpTimer2 = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(300),
                IsEnabled = true
            };
            closePopUpTimer2.Tick += (timerSender, timerArgs) =>
            {
                if (!TopItem.IsMouseInSubMenu)
                {
                    popUpMenu.IsOpen = false;
                }

                closePopUpTimer2.Stop();
                closePopUpTimer2 = null;
            };

        }

        /// <summary>
        /// Same 300 ms delayed close of popUpMenu, but kept open while SubItem.IsMouseInSubMenu is
        /// set, so moving into the submenu does not collapse the list.
        /// </summary>
        private void popUpMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (closePopUpTimer != null) {
                closePopUpTimer.Stop();
                closePopUpTimer = null;
            }
            
            closePopUpTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(300),
                IsEnabled = true
            };
            closePopUpTimer.Tick += (timerSender, timerArgs) =>
            {
                if (!SubItem.IsMouseInSubMenu)
                {                    
                    popUpMenu.IsOpen = false;
                }
                closePopUpTimer.Stop();
                closePopUpTimer = null;
            };
        }
        /// <summary>
        /// Entering a popup sets its flag, so the grid's pending close timer leaves it open.
        /// </summary>
        private void popUpMenu_history_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseInMenu_history = true;
        }
        private void popUpMenu_alarm_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseInMenu_alarm = true;
        }
        private void popUpMenu_setting_MouseEnter(object sender, MouseEventArgs e)
        {            
            IsMouseInMenu_setting = true;
        }

        /// <summary>
        /// Leaving the popup itself closes it at once, with no delay, and clears the flag for the
        /// next grid leave.
        /// </summary>
        private void popUpMenu_history_MouseLeave(object sender, MouseEventArgs e)
        {            
            popUpMenu_history.IsOpen = false;
            IsMouseInMenu_history = false;
        }
        private void popUpMenu_alarm_MouseLeave(object sender, MouseEventArgs e)
        {            
            popUpMenu_alarm.IsOpen = false;
            IsMouseInMenu_alarm = false;
        }
        private void popUpMenu_setting_MouseLeave(object sender, MouseEventArgs e)
        {            
            popUpMenu_setting.IsOpen = false;
            IsMouseInMenu_setting = false;
        }

        /// <summary>
        /// The click always clears the clock highlight; the popup only toggles when there is at
        /// least one history entry.
        /// </summary>
        private void grid_history_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowHistory(false);

            if (stackPanel_history.Children.Count == 0)
                return;

            if (!popUpMenu_history.IsOpen)
                popUpMenu_history.IsOpen = true;
            else
                popUpMenu_history.IsOpen = false;
        }
        /// <summary>
        /// Same as the history grid: the highlight is cleared first, and an empty alarm list opens
        /// nothing.
        /// </summary>
        private void grid_alarm_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowAlarm(false);
            if (stackPanel_alarm.Children.Count == 0)
                return;

            if (!popUpMenu_alarm.IsOpen)
                popUpMenu_alarm.IsOpen = true;
            else
                popUpMenu_alarm.IsOpen = false;
        }
        /// <summary>
        /// Toggles the setting popup only when it has entries; there is no highlight to clear here.
        /// </summary>
        private void grid_setting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (stackPanel_setting.Children.Count == 0)
                return;
            if (!popUpMenu_setting.IsOpen)
                popUpMenu_setting.IsOpen = true;
            else
                popUpMenu_setting.IsOpen = false;
        }
        /// <summary>
        /// Rebuilds the top-level list for the clicked category and toggles popUpMenu under it. The
        /// early return on an empty stackPanel means clicks do nothing until
        /// thread_load_symbol_classifications_RunWorkerCompleted has filled it.
        /// </summary>
        private void grid_menu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string[] top_symbol_array = { "" };
            if (stackPanel.Children.Count == 0) {               
                return;
            }
            
            stackPanel.Children.Clear();
            if (grid_stock_menu == sender)
            {
                // Queries "root[<bo3 value>][CHS]" and splits the result on '|'. Each part becomes
                // both header and key, and an empty result still yields one empty entry.
                top_symbol_array = tc.GetSymbolClassifications("root[" + bo3_information["ClassificationStock"] + "][CHS]").Split('|');
                popUpMenu.PlacementTarget = grid_stock_menu;
                // Recorded so item_MouseEnter knows which filter to apply when a top item is
                // hovered.
                select_classification = 0;
            }
            else if (grid_future_menu == sender)
            {
                top_symbol_array = tc.GetSymbolClassifications("root[" + bo3_information["ClassificationFuture"] + "][CHS]").Split('|');
                popUpMenu.PlacementTarget = grid_future_menu;
                select_classification = 1;
            }
            else if (grid_option_menu == sender)
            {
                top_symbol_array = tc.GetSymbolClassifications("root[" + bo3_information["ClassificationOption"] + "][CHS]").Split('|');
                popUpMenu.PlacementTarget = grid_option_menu;
                select_classification = 2;
            }

            for (int i = 0; i < top_symbol_array.Length; i++) {
                AddTopItem(top_symbol_array[i], top_symbol_array[i]);
            }         
              
            
            if (!popUpMenu.IsOpen)
                popUpMenu.IsOpen = true;
            else
                popUpMenu.IsOpen = false;            			
        }
        /// <summary>
        /// App.command is split on '|' and App.argument on '&amp;', paired by position: the i-th
        /// command uses the i-th argument. Example: command "display|file" with argument
        /// "1&amp;a.txt" brings the window forward, then loads a.txt. If either is null,
        /// LoadArgumentFile("") finds no file and falls back to the default file. A missing
        /// argument part throws, and the remaining commands are skipped.
        /// </summary>
        private void ExecuteCommandArgument()
        {
            string value;
            try {
                if (App.command != null && App.argument != null)
                {
                    string[] commands = App.command.Split('|');
                    for (int textIndex = 0; textIndex < commands.Length; textIndex++)
                    {
                        switch (commands[textIndex])
                        {
                            case "display":
                                {
                                    value = App.argument.Split('&')[textIndex];
                                    if (value == "0")
                                    {
                                        Hide();
                                    }
                                    else if (value == "1")
                                    {
                                        DisplayFormToForeground();
                                    }
                                } break;
                            case "syn_days":
                                {
                                    value = App.argument.Split('&')[textIndex];
                                } break;
                            case "file":
                                {
                                    value = App.argument.Split('&')[textIndex];
                                        LoadArgumentFile(value);
                                } break;
                        } //end switch    
                    } //end for
                }
                else { LoadArgumentFile(""); }
            } catch (Exception) { }
        }
        /// <summary>
        /// Loads the given file. If any required key is absent, it clears everything and loads
        /// DEFAULT_INFORMATION_PATH instead, so values from the two files are not combined. It then
        /// passes the four length values, parsed as int, to tc.SynDays; a missing or non-numeric
        /// value throws to the caller.
        /// </summary>
        private void LoadArgumentFile(string path)
        {
            Global.logger.Info("bo3 path:" + path);
            LoadBO3Information(path, ref bo3_information);
            if (!IsIntactForBO3()) {
                Global.logger.Info("loading default bo3");
                bo3_information.Clear();
                LoadBO3Information(DEFAULT_INFORMATION_PATH, ref bo3_information);
            }
            tc.SynDays(int.Parse(bo3_information["TickLength"]),
                         int.Parse(bo3_information["TickLengthFUT"]), 
                         int.Parse(bo3_information["1KLength"]), 
                         int.Parse(bo3_information["1KLengthFUT"]));
        }

        /// <summary>
        /// Checks only that the nine keys exist; their values are not validated here.
        /// </summary>
        private bool IsIntactForBO3()
        {
            if (bo3_information.ContainsKey("1KLength") &&
                bo3_information.ContainsKey("TickLength") &&
                bo3_information.ContainsKey("1KLengthFUT") &&
                bo3_information.ContainsKey("TickLengthFUT") &&
                bo3_information.ContainsKey("FTPServer") &&
                bo3_information.ContainsKey("ClassificationStock") &&
                bo3_information.ContainsKey("ClassificationFuture") &&
                bo3_information.ContainsKey("ClassificationOption") &&
                bo3_information.ContainsKey("ICECreamURL"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads lines until the end of the file or a line exactly "[EXCHANGES]", skipping blank
        /// lines. Each line is split on '='. The first part is the key, and the remaining parts are
        /// joined without '=', so "a=b=c" gives key a, value "bc". The first occurrence of a key
        /// wins. A missing file is only logged, leaving the dictionary unchanged.
        /// </summary>
        private void LoadBO3Information(string path,ref Dictionary<string,string> bo3)
        {            
           if (File.Exists(path))
            {
                var fs = new FileStream(path, FileMode.Open);
                var sr = new StreamReader(fs, Encoding.UTF8);
                Global.logger.Info("loading bo3 information");
                string text = "";
                while ((text = sr.ReadLine()) != null)
                {
                    if (text == "") continue;
                    if (text == "[EXCHANGES]") break;
                    string[] data = text.Split('=');
                    if (!(bo3.ContainsKey(data[0])))
                    {
                        string value = "";
                        // For ICECreamURL only the text before the first '|' in the second part is
                        // kept, and a line with that key but no '=' throws here.
                        if(data[0] == "ICECreamURL")
                        {
                            value = data[1].Split('|')[0];
                        }
                        else {
                            for(int index = 1; index < data.Length; index++)
                            {
                                value += data[index];
                            }
                        }
                        
                        bo3.Add(data[0], value);
                        Global.logger.Info( string.Format("key:{0}, value:{1}",data[0], value));
                    }
                }

                sr.Close();
                fs.Close();
            }
            else
            {
                Global.logger.Fatal("the BO3 was not found");
            }
        }
        /// <summary>
        /// Index is (MAC value + current hour) mod (Length-1), so the same machine in the same hour
        /// always gets the same index.
        /// </summary>
        private string GetRandomIP(string[] ip_array)
        {
            random_ip_index = (int)GetRandom(ip_array.Length-1);
            return ip_array[random_ip_index];
        }

        private UInt64 GetRandom(int max_value)
        {
            // The MAC hex string is parsed as a base-16 number. The hour (0 to 23) shifts the
            // result once per hour, and the modulo bounds it to 0..max_value-1.
            UInt64 random = (Convert.ToUInt64(GetMACAddress(), 16) + (UInt64)DateTime.Now.Hour) % (UInt64)max_value;  
            return random;
        }
        /// <summary>
        /// Returns the address of the first adapter whose PhysicalAddress.ToString is non-empty, as
        /// uppercase hex without separators. An adapter reporting an empty address is skipped
        /// because the check repeats for each adapter.
        /// </summary>
        private string GetMACAddress()
        {
            NetworkInterface[] interface_array = NetworkInterface.GetAllNetworkInterfaces();
            String sMacAddress = string.Empty;
            foreach (NetworkInterface adapter in interface_array)
            {
                if (sMacAddress == String.Empty)// only return MAC Address from first card  
                {
                    sMacAddress = adapter.GetPhysicalAddress().ToString();
                }
            }
            return sMacAddress;
        }

        /// <summary>
        /// Reloads all four images whenever any of them is null, for example after a failed load
        /// returned null.
        /// </summary>
        public void GetImage()
        {
            if (img_alarm1 == null || img_alarm2 == null || img_history1 == null || img_history2 == null)
            {
                img_alarm1 = GetImageFromUri("alarm.png");

                img_alarm2 = GetImageFromUri("alarm2.png");

                img_history1 = GetImageFromUri("clock.png");

                img_history2 = GetImageFromUri("clock2.png");
            }
        }
        /// <summary>
        /// Marshalled through the dispatcher, so background loops may call it; true shows the
        /// highlighted alarm image and false the normal one.
        /// </summary>
        public void ShowAlarm(bool enable)
        {
            Application.Current.Dispatcher.BeginInvoke(
                            DispatcherPriority.Background,
                        new Action(() => {
                            if (enable)
                                image_alarm.Source = img_alarm2;
                            else
                                image_alarm.Source = img_alarm1;
                        }));
        }
        /// <summary>
        /// Same dispatcher-marshalled image swap as ShowAlarm, for the history clock icon.
        /// </summary>
        public void ShowHistory(bool enable)
        {
            Application.Current.Dispatcher.BeginInvoke(
                            DispatcherPriority.Background,
                        new Action(() => {
                            if (enable)
                                image_history.Source = img_history2;
                            else
                                image_history.Source = img_history1;
                        }));
        }
        /// <summary>
        /// Every Downloading item gets the speed text, which is normally a single item because the
        /// task loop starts one at a time.
        /// </summary>
        void tc_OnDownloadSpeed(string bstrSpeed)
        {
            for (int i = 0; i < download_item.Count; i++) {
                if (download_item[i].Status == DownloadItemStatus.Downloading) {
                    download_item[i].SetExtraText(bstrSpeed);
                }
            }
        }
        /// <summary>
        /// wParam 1 restores and brings the window to the foreground, and any other value only
        /// shows it. handled is left false and zero is returned, so WPF still processes the message
        /// normally.
        /// </summary>
        private IntPtr WindowProcess(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {

            if (msg == WM_TICK_DOWNLOAD)
            {
                if ((int)wParam == 1)
                {
                    DisplayFormToForeground();
                }
                else
                {
                    Show();
                }
            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// Show alone leaves a minimized window minimized, so WindowState is reset before asking
        /// for the foreground through the window's HWND.
        /// </summary>
        private void DisplayFormToForeground()
        {            
            Show();
            WindowState = WindowState.Normal;
            Win32API.SetForegroundWindow(((HwndSource)PresentationSource.FromVisual(this)).Handle);
        }
        private void ShowTray()
        {
            notify_icon.Text = "历史数据下载器";
            // The logo resource is requested at 256x256, and the icon picks its closest image.
            notify_icon.Icon = new System.Drawing.Icon(global::TickDownloader.Properties.Resources.logo,
                                                                         new System.Drawing.Size(256,256));
            notify_icon.MouseDoubleClick += notify_icon_MouseDoubleClick;
            notify_icon.Visible = true; //设置托盘可用                
        }
        private void notify_icon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left double-click reopens the window; it is shown without restoring a
            // minimized state.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.Show();
            }
        }        
        /// <summary>
        /// Runs after DoWork on the thread that started the worker. It fills the top-level list
        /// from "root[ENG]", restores saved tasks, and only then starts the three loops, so they
        /// see the restored list. Clearing textBlock_status ends the loading state that
        /// OpenImportExport checks. Each Thread can be started only once, so this must run once.
        /// </summary>
        private void thread_load_symbol_classifications_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            string[] eng_symbol_array = tc.GetSymbolClassifications("root[ENG]").Split('|');
            for (int i = 0; i < eng_symbol_array.Length; i++)
            {
                AddTopItem(eng_symbol_array[i], eng_symbol_array[i]);                
            }   
            LoadingSelectInformation();
            thread_task.Start();
            thread_synchronize.Start();
            thread_task_monitor.Start();
            textBlock_status.Text = "";
        }

        /// <summary>
        /// Builds the classification URL by appending a fixed query to ICECreamURL and joins the
        /// three classification keys with '|'. It then hands these, the FTPServer value and the
        /// decrypted credentials to tc before tc.LoginToSFTP. Exceptions are swallowed, so the
        /// completed handler still runs.
        /// </summary>
        private void thread_load_symbol_classifications_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                string user_name = "", user_password = "", icm_url = "", classifications = "";
                int port = 0;
                icm_url = bo3_information["ICECreamURL"] + "Classification_getClassification.do?lastVersion=-1&cname=";
                Global.logger.Info("icm URL:" + icm_url);
                classifications = string.Format("{0}|{1}|{2}", bo3_information["ClassificationStock"],
                                                           bo3_information["ClassificationFuture"],
                                                           bo3_information["ClassificationOption"]
                                 );
                GetSettingFileInformation(ref port, ref user_name, ref user_password);
                tc.SetServerInformation(bo3_information["FTPServer"], port, user_name, user_password, icm_url, classifications);
                tc.LoginToSFTP();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Expects &lt;environment&gt; with at least two child elements, read by position (names
        /// are ignored). The first child's children are port, encrypted user name and encrypted
        /// password; the second child's children are synchronize interval and timeout in seconds. A
        /// missing file shows a box and leaves every value unchanged. XmlResolver is null, so
        /// external resources referenced by the document are not fetched.
        /// </summary>
        private void GetSettingFileInformation(ref int port, ref string user_name, ref string user_password)
        {
            XmlDocument myXmlDocument = new XmlDocument();
            myXmlDocument.XmlResolver = null;
            if (!File.Exists(SETTING_FILE_PATH))
            {
                System.Windows.MessageBox.Show("无法找到" + SETTING_FILE_PATH, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            myXmlDocument.Load(SETTING_FILE_PATH);
            XmlNodeList setting_node_list = myXmlDocument.SelectSingleNode("environment").ChildNodes;
            XmlNodeList list = setting_node_list.Item(0).ChildNodes;
            port = int.Parse(list.Item(0).InnerText);
            user_name = AESDecrypt(list.Item(1).InnerText);          
            user_password = AESDecrypt(list.Item(2).InnerText);            
            list = setting_node_list.Item(1).ChildNodes;
            synchronize_interval = int.Parse(list.Item(0).InnerText);
            task_time_out = int.Parse(list.Item(1).InnerText);
            Global.logger.Info(string.Format("setting   synchronize_interval:{0}, task_time_out:{1}", synchronize_interval, task_time_out));
        }
        
        private ContextMenu CreateContextMenu()
        {
            ContextMenu menu = new ContextMenu();          
            return menu;
        }

        /// <summary>
        /// Newest entry is inserted at index 0, and the list is trimmed to 10 by removing from the
        /// end. The 11th insertion drops the entry at index 10, the oldest one. Runs through the
        /// dispatcher so background loops can call it.
        /// </summary>
        private void AddHistoryItem(string message)
        {            
            Application.Current.Dispatcher.BeginInvoke(
                            DispatcherPriority.Background,
                        new Action(() => {
                            TopItem item = new TopItem(false);
                            item.textBlock.Text = string.Format("{0}/{1}/{2} {3}", DateTime.Now.Year, DateTime.Now.Month,
                                             DateTime.Now.Day, DateTime.Now.ToLongTimeString()) + " : " +  message;
                            stackPanel_history.Children.Insert(0, item);
                            if (stackPanel_history.Children.Count > 10)
                            {
                                for (int i = stackPanel_history.Children.Count - 1; i >= 10; i--)
                                    stackPanel_history.Children.RemoveAt(i);
                            }
                        }));                      

        }
        /// <summary>
        /// Same newest-first, ten-entry list as AddHistoryItem, stamped with DateTime.ToString in
        /// the current culture.
        /// </summary>
        private void AddAlarmItem(string message)
        {
            Application.Current.Dispatcher.BeginInvoke(
                            DispatcherPriority.Background,
                        new Action(() => {
                            TopItem item = new TopItem(false);
                            item.textBlock.Text = string.Format(DateTime.Now.ToString()) + " : " + message;                            
                            stackPanel_alarm.Children.Insert(0, item);
                            if (stackPanel_alarm.Children.Count > 10)
                            {
                                for (int i = stackPanel_alarm.Children.Count - 1; i >= 10; i--)
                                    stackPanel_alarm.Children.RemoveAt(i);
                            }
                    }));          

        }
        /// <summary>
        /// Tag carries the command key matched by the switch in item_MouseLeftButtonUp.
        /// </summary>
        private void AddSettingItem(string header, string key)
        {
            TopItem item = new TopItem(false);
            item.textBlock.Text = header;
            item.Tag = key;
            item.MouseLeftButtonUp += item_MouseLeftButtonUp;
            stackPanel_setting.Children.Add(item);
        }

        /// <summary>
        /// Dispatches on the clicked item's Tag; the popup closes first so any message box appears
        /// without it.
        /// </summary>
        private void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TopItem item = sender as TopItem;
            popUpMenu_setting.IsOpen = false;            
            if (item.Tag != null)
            {                
                switch (item.Tag.ToString()) {
                    case "StartAllDownload":
                        {
                            // Only Pause and Error items are re-queued; Downloading, Importing and
                            // Finish items keep their state.
                            for (int i = 0; i < download_item.Count; i++)
                            {
                                if (download_item[i].Status == DownloadItemStatus.Pause || download_item[i].Status == DownloadItemStatus.Error)
                                {
                                    download_item[i].SetStatus(DownloadItemStatus.Waiting);
                                    download_item[i].text_status.Text = "等待中";
                                }
                            }
                        } break;
                   case "SuspendAllDownload":
                        {
                            // The gate is held reset during the pass so the task loop cannot start
                            // a Waiting item that is about to be paused. Waiting and Downloading
                            // items become Pause, and a Downloading one also has tc.CloseSchedule
                            // called. The gate is set afterwards so later re-queued items can
                            // start.
                            event_task_finish.Reset();
                            for (int i = 0; i < download_item.Count; i++)
                            {
                                if (download_item[i].Status != DownloadItemStatus.Importing &&
                                    download_item[i].Status != DownloadItemStatus.Error &&
                                    download_item[i].Status != DownloadItemStatus.Finish)
                                {
                                    if (download_item[i].Status == DownloadItemStatus.Downloading)
                                    {
                                        self.tc.CloseSchedule();
                                    }
                                    download_item[i].SetStatus(DownloadItemStatus.Pause);
                                    download_item[i].text_status.Text = "暂停";
                                }
                            }
                            event_task_finish.Set();
                        } break;
                   case "DeleteAllDownload":
                        {
                            event_task_finish.Reset();
                            for (int i = 0; i < download_item.Count; i++)
                            {
                                // Every item except an Importing one is removed. The index steps
                                // back after each removal because DeleteDownloadItem removes the
                                // item from download_item, shifting the rest down.
                                if (download_item[i].Status != DownloadItemStatus.Importing)
                                {
                                    DeleteDownloadItem(download_item[i].download_name,download_item[i].download_key);
                                    i--;
                                }
                            }
                            event_task_finish.Set();
                        }break;
                    case "DeleteDatabase":
                        {
                            // Refuses while anything is Downloading or Importing. After
                            // confirmation, it deletes DATABASE_PATH recursively. The completion
                            // box appears after the attempt whether or not deletion threw, and
                            // failures go only to the log.
                            if (IsTaskRunning())
                            {
                                System.Windows.MessageBox.Show("侦测到任务进行中，请关闭所有任务在尝试", "提示",  MessageBoxButton.OK, MessageBoxImage.Warning);
                                break;
                            }                                
                                                     
                            if (System.Windows.MessageBox.Show("确定要清除全部回补的数据吗?", "提示", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                Global.logger.Error("delete database");
                                try
                                {
                                    if (Directory.Exists(DATABASE_PATH))
                                    {
                                        Directory.Delete(DATABASE_PATH, true);
                                    }
                                }catch(Exception exp)
                                {
                                    Global.logger.Error(exp.ToString());
                                }
                                
                                System.Windows.MessageBox.Show("数据库已经清除完成", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }break;
                   case "ExportDatabase":
                        {
                            OpenImportExport(ImportExportWindowType.Export); 
                        }break;
                    case "ImportDatabase":
                        {
                            OpenImportExport(ImportExportWindowType.Import);
                        }break;
                }
                
            }
        }
        /// <summary>
        /// Three guards must pass: no active task, no classification load in progress (status text
        /// still equal to the loading text), and neither of two chart process names running. The
        /// gate is reset while the modal dialog is open so no new item starts, then set again after
        /// it closes.
        /// </summary>
        private void OpenImportExport(ImportExportWindowType type)
        {
            if (IsTaskRunning())
            {
                System.Windows.MessageBox.Show("侦测到任务进行中，请关闭所有任务在尝试", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }                
            if (this.textBlock_status.Text == "读取中...")
            {
                System.Windows.MessageBox.Show("商品读取中，请稍后在试", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }   
            if (IsMultiChartsOpen())
            {
                System.Windows.MessageBox.Show("侦测到MC开启中，请关闭在尝试", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }                

            ImportExportWindow window = new ImportExportWindow(type);            
            event_task_finish.Reset();
            window.ShowDialog();
            event_task_finish.Set();
        }

        private void run(object obj)
        {
            new Process()
            {
                StartInfo = { FileName = obj.ToString() }
            }.Start();
        }
        /// <summary>
        /// True when any item is Downloading or Importing; Waiting, Pause, Error and Finish count
        /// as idle.
        /// </summary>
        private bool IsTaskRunning()
        {
            bool is_running = false;
            for (int i = 0; i < download_item.Count; i++)
            {
                if (download_item[i].Status == DownloadItemStatus.Downloading ||
                    download_item[i].Status == DownloadItemStatus.Importing)
                {
                    is_running = true;
                    break;
                }                   
            }
            if (is_running)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Top-level entries are TopItem(true) and open their submenu on MouseEnter through
        /// item_MouseEnter.
        /// </summary>
        private void AddTopItem(string header, string key)
        {
            TopItem item = new TopItem(true);
            item.textBlock.Text = header;
            item.Tag = key;
            item.MouseEnter += item_MouseEnter;
            stackPanel.Children.Add(item);
        }
        private void AddSubItem(string header, string key)
        {
            SubItem item = new SubItem();
            item.textBlock.Text = header;
            item.Tag = key;
            stackPanel2.Children.Add(item);
        }        
        /// <summary>
        /// The item is created with key as both name and key. A key already present with the same
        /// name and key is ignored. Each addition immediately rewrites the saved task file.
        /// </summary>
        public void AddDownloadItem(string name, string key)
        {
            foreach (var childItem in stackPanel_download.Children.Cast<DownloadItem>().ToList())
            {
                if (childItem.download_name == key && childItem.download_key == key)
                {
                    return;
                }
            }
            DownloadItem item = new DownloadItem(key,key);
            download_item.Add(item);
            stackPanel_download.Children.Add(item);
            SaveSelectInformation();
        }
        /// <summary>
        /// Removes the matching control and list entry. If it was Downloading, tc.CloseSchedule is
        /// called; its working folder is deleted unless it is Importing. The task file is rewritten
        /// afterwards even when nothing matched, and exceptions are logged rather than thrown.
        /// </summary>
        public void DeleteDownloadItem(string name, string key)
        {
            try {
                for (int i = 0; i < stackPanel_download.Children.Count; i++)
                {

                    DownloadItem item = stackPanel_download.Children[i] as DownloadItem;
                    if (item.download_name == name && item.download_key == key)
                    {

                        stackPanel_download.Children.Remove(item);
                        download_item.Remove(item);

                        if (System.IO.Directory.Exists(tcore_path + key))
                        {
                            if (item.Status == DownloadItemStatus.Downloading)
                            {                                
                                tc.CloseSchedule();
                            }
                            if (item.Status != DownloadItemStatus.Importing)
                            {
                                Global.logger.Info("DeleteDownloadItem:" + tcore_path + key);
                                System.IO.Directory.Delete(tcore_path + key, true);
                            }

                        }
                    }
                }
                SaveSelectInformation();
            }catch(Exception exp)
            {
                Global.logger.Error(exp.ToString());
            }
        }
        /// <summary>
        /// Builds the submenu for the hovered top item from "&lt;key&gt;_CHS". Stock takes every
        /// child, labelled with its last '.' segment, so "A.B.C" shows "C". Future keeps only
        /// children containing either of two fixed substrings. Option goes one level deeper and
        /// labels with the second and third segments, so "X.Y.Z" shows "Y.Z"; fewer than three
        /// segments throws.
        /// </summary>
        private void item_MouseEnter(object sender, MouseEventArgs e)
        {                      
            popUpMenu2.IsOpen = false;
            stackPanel2.Children.Clear();
            TopItem child = sender as TopItem;
            string key = child.Tag.ToString();
            string[] child_array = tc.GetSymbolClassifications(key+"_CHS").Split('|');                     
            for (int i = 0; i < child_array.Length; i++)
            {
                string[] header_split_array = child_array[i].Split('.');
                if (select_classification == 0) //Stock
                {
                    AddSubItem(header_split_array[header_split_array.Length - 1], child_array[i]);
                }
                else if (select_classification == 1) //Future
                {
                    if (child_array[i].IndexOf("热门月") != -1 ||
                        child_array[i].IndexOf("期货指数") != -1)
                    {
                        AddSubItem(header_split_array[header_split_array.Length - 1], child_array[i]);
                    }
                }
                else if(select_classification == 2)  // Option
                {
                    string[] sub_array = tc.GetSymbolClassifications(child_array[i]).Split('|');
                    for(int sub_index = 0; sub_index < sub_array.Length; sub_index++)
                    {
                        header_split_array = sub_array[sub_index].Split('.');
                        if (sub_array[sub_index].IndexOf("热门月") != -1 ||
                            sub_array[sub_index].IndexOf("热门月下月") != -1)
                        {
                            AddSubItem(header_split_array[1] + "." +
                                          header_split_array[2], sub_array[sub_index]);
                        }
                    }
                }                
            }
            // The submenu opens to the right of the hovered item, one pixel up, and scrolled to
            // the top for each new item.
            popUpMenu2.PlacementTarget = child;
            popUpMenu2.Placement = PlacementMode.Right;
            popUpMenu2.VerticalOffset = -1;
            scrollViewer2.ScrollToHome();
            popUpMenu2.IsOpen = true;           
        }      
        /// <summary>
        /// FileMode.Create truncates the file, and keys are written as one line joined by '|'. Keys
        /// A and B give "A|B", and an empty list writes an empty line. The TickDownload folder must
        /// already exist, or opening the file throws.
        /// </summary>
        private void SaveSelectInformation()
        {
            FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + TASK_INFORMATION_PATH, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
            string symbols = "";

            for (int i = 0; i < download_item.Count; i++)
            {               
                symbols += download_item[i].download_key + "|";
            }           
            if (symbols != "")
            {
                sw.WriteLine(symbols.Remove(symbols.Length-1));
            }
            else { sw.WriteLine(""); }


            
            sw.Close();
            fs.Close();
        }
        /// <summary>
        /// Reads only the first line and creates an item for each '|'-separated key, appending to
        /// whatever is already in the list. Empty segments such as in "A||B" yield an item with an
        /// empty key, and nothing is saved back here.
        /// </summary>
        private void LoadingSelectInformation()
        {
             string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
             if (File.Exists(path + TASK_INFORMATION_PATH))
             {
                 var fs = new FileStream(path + TASK_INFORMATION_PATH, FileMode.Open);
                 var sr = new StreamReader(fs, Encoding.UTF8);

                 string text = sr.ReadLine();
                 
                 if (text != null && text != "")
                 {
                     string[] symbol_split = text.Split('|');
                     for (int i = 0; i < symbol_split.Length; i++)
                     {   
                         DownloadItem item = new DownloadItem(symbol_split[i],symbol_split[i]);
                         download_item.Add(item);
                         stackPanel_download.Children.Add(item);
                     }
                 }

                 sr.Close();
                 fs.Close();
             }
        }
        /// <summary>
        /// Each FindWindowEx call continues after the previously found handle, so the loop visits
        /// every top-level window with exactly this title and ends when zero comes back. Every
        /// match other than this process's main window is sent WM_TICK_DOWNLOAD with wParam 1.
        /// SendMessage waits until the other window has handled it.
        /// </summary>
        private bool SendProcessHandle(string process_name)
        {
            IntPtr window_handle = IntPtr.Zero;
            IntPtr current_handle = Process.GetCurrentProcess().MainWindowHandle;
            bool is_find = false;
            do
            {
                window_handle = Win32API.FindWindowEx(IntPtr.Zero, window_handle, IntPtr.Zero, process_name);
                if (window_handle != IntPtr.Zero)
                {
                    if (current_handle != window_handle)
                    {
                        Win32API.SendMessage(window_handle, WM_TICK_DOWNLOAD, 1, 0);
                        is_find = true;
                    }
                }
            } while (window_handle != IntPtr.Zero);
            return is_find;
        }
        /// <summary>
        /// Process names are given without the ".exe" extension. The first process whose main
        /// window handle differs from this one's is returned, and IntPtr.Zero means none was found.
        /// </summary>
        private IntPtr GetProcessHandle(string process_name)
        {
            Process[] process_array = Process.GetProcessesByName(process_name);
            IntPtr current_handle = Process.GetCurrentProcess().MainWindowHandle;
            
            for (int i = 0; i < process_array.Length; i++)
            {
                if (current_handle != process_array[i].MainWindowHandle)
                {                   
                    return process_array[i].MainWindowHandle;
                }

            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// The tray menu has a single item, which is the only exit path because Window_Closing
        /// cancels ordinary closes.
        /// </summary>
        private void InitialNotifyIconMenu()
        {
            System.Windows.Forms.MenuItem item = new System.Windows.Forms.MenuItem();
            item.Text = "关闭";
            item.Click += new EventHandler(menu_item_Click);
            var context = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[1] { item });
            notify_icon.ContextMenu = context;
        }
        private void menu_item_Click(object sender, EventArgs e)
        {
            // The tray icon is hidden and tc.Close is called before the application shuts down.
            notify_icon.Visible = false;
            tc.Close();
            System.Windows.Application.Current.Shutdown();
        }
        #region encrypt
        /// <summary>
        /// AES in ECB mode with PKCS7 padding, output as Base64; it must stay paired with
        /// AESDecrypt so stored credentials round-trip. A 5-byte input pads to one 16-byte block,
        /// giving 24 Base64 characters.
        /// </summary>
        public string AESEncrypt(string toEncrypt)
        {
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(PSWD_KEY);
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);           
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);          
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
          
        }
        /// <summary>
        /// Invalid Base64 throws FormatException, and a key mismatch usually throws
        /// CryptographicException on padding. GetSettingFileInformation does not catch either, so
        /// both reach its caller.
        /// </summary>
        public string AESDecrypt(string toDecrypt)
        {
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(PSWD_KEY);
            byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
        #endregion
        /// <summary>
        /// Cancelling the close keeps the process and its loops running in the background. The
        /// window is only hidden, and a 3 s balloon tip says so.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            notify_icon.ShowBalloonTip(3000,"历史数据下载器", "下载器常驻于背景运行", System.Windows.Forms.ToolTipIcon.Info);
            this.Hide();
            popUpMenu.IsOpen = false;
            e.Cancel = true;
        }
        private BitmapImage GetImageFromUri(string fileName)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // Pack URI to a resource compiled into the assembly named TickDownloader. Any
                // failure returns null, which GetImage treats as a reason to reload.
                Uri uri = new Uri("pack://application:,,,/" + "TickDownloader" + ";component/" + fileName, UriKind.RelativeOrAbsolute);
                bitmap.UriSource = uri;
                bitmap.EndInit();
                return bitmap;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// True if either of two process names has a window owned by another process.
        /// </summary>
        private bool IsMultiChartsOpen()
        {
            if (GetProcessHandle("MultiCharts64") != IntPtr.Zero)
            {
                return true;
            }
            if (GetProcessHandle("MultiCharts") != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closing the top-level list always closes the submenu that hangs off it.
        /// </summary>
        private void popUpMenu_Closed(object sender, EventArgs e)
        {
            popUpMenu2.IsOpen = false;
        }
    }
}
