/*
 * Shows a broker account's settlement statement and lets the user confirm it, pick another date or
 * reload it. Text arrives through ShowMessage, either inline or as the path to a text file.
 * Requests are published on the CTP_SETTLEMENT topic as "account,Request" or
 * "account,Request,yyyyMMdd", and confirmation as "account,OK". Each request calls StartTimer,
 * which shows a downloading notice and, after five seconds without text, a no-result notice with a
 * reload button. Closing only hides the window, so one instance is reused and broker_acc and
 * select_date carry over between messages.
 */
using I4Framework;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TCoreAPI;

namespace APPManager
{
    public partial class ShowSettlementWindow : Window
    {
        public string broker_acc = "";
        /// <summary>
        /// Holds the last date picked, as yyyyMMdd, or an empty string. Reload and later
        /// ShowMessage calls reuse it.
        /// </summary>
        public string select_date = "";
        public bool dontShowAgain = false;
        public SettlementData settlementData = new SettlementData();
        /// <summary>
        /// One-shot five-second timer; at most one is pending because StartTimer disposes the old
        /// one first.
        /// </summary>
        private Timer noResultTimer = null;
        private int m_type = 0;

        public ShowSettlementWindow(string msg, int type = 0)
        {
            InitializeComponent();
            DataContext = settlementData;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.m_type = type;
            // Formatting to a date string and converting it back drops the time of day. Setting
            // DisplayDateEnd to this value keeps future dates out of the picker.
            DateTime today = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
            datePicker.DisplayDateEnd = today;
            // ShowMessage runs before the date handler is attached, so a date it sets from the
            // first message does not trigger a request.
            ShowMessage(msg, m_type);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            btn_reload.Click += new RoutedEventHandler(btn_reload_Click);
            this.datePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(datePicker_SelectedDateChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(ShowSettlementWindow_Closing);
            this.PART_Title.MouseLeftButtonDown += PART_Title_MouseLeftButtonDown;

            if (MainContent.AppExtendedResources == "Dark")
            {
                text_date.Foreground = Brushes.White;
                text_info.Foreground = Brushes.White;
                border.BorderBrush = new BrushConverter().ConvertFromString("#575757") as Brush;
                border.BorderThickness = new Thickness(1);
                PART_Title.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }

            try
            {
                // The margin center link is shown only when a MarginCenterUrl value is stored; a
                // failed lookup is logged and leaves the panel as defined in XAML.
                if (Func.GetAppGlobalPermanentData("MarginCenterUrl", "", false) != "")
                    stackPanel_marginCenter.Visibility = Visibility.Visible;
                else
                    stackPanel_marginCenter.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void PART_Title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no date picked, the request leaves the date out, for example "ACC,Request".
                // With a date it becomes "ACC,Request,yyyyMMdd".
                if (select_date == "")
                {
                    string strParam = broker_acc + ",Request";
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic CTP_SETTLEMENT lParam=0 strParam=" + strParam);
                    object rev = "";
                    MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, strParam, ref rev);
                }
                else
                {
                    string strParam = broker_acc + ",Request," + select_date;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic CTP_SETTLEMENT lParam=0 strParam=" + strParam);
                    object rev = "";
                    MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, strParam, ref rev);
                }
                StartTimer();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 顯示結算資訊
        /// </summary>
        /// <param name="msg">訊息內容</param>
        /// <param name="type">0=一般/1=txt檔案</param>
        public void ShowMessage(string msg, int type = 0)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMessage] type=" + type);
                // broker_acc and the displayed text are reset first, so an input that cannot be
                // parsed leaves an empty account rather than the previous one.
                this.broker_acc = "";
                string str_msg = "";
                string str_date = "";
                settlementData.Message = "";
                textEditor.Text = "";

                if (type == 1)
                {
                    // File form is "account@yyyyMMdd@path@encoding name". With fewer than four
                    // parts, indexing throws; the outer catch logs it and the text stays empty.
                    string[] messageParts = msg.Split('@');

                    this.broker_acc = messageParts[0];
                    str_date = messageParts[1].Trim();
                    string check_path = messageParts[2];//txt path
                    string encoding = messageParts[3];

                    if (System.IO.File.Exists(check_path))
                    {
                        // FileShare.ReadWrite lets the file be opened while another process still
                        // has it open for writing. The encoding name must be one
                        // Encoding.GetEncoding accepts, or the exception is logged.
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(new System.IO.FileStream(check_path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite), System.Text.Encoding.GetEncoding(encoding)))
                        {
                            str_msg = sr.ReadToEnd();
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMessage] settlement txt file not exist!! " + check_path);
                    }
                }
                else
                {
                    // Inline form is "account[@yyyyMMdd]:text", split at the first colon. For
                    // example, "ACC@yyyyMMdd:body" gives account "ACC", that date and text "body".
                    // Without a colon, the account stays empty and the whole msg is displayed by
                    // the else branch below.
                    int index = msg.IndexOf(':');

                    if (index >= 0)
                    {
                        this.broker_acc = msg.Substring(0, index);

                        string[] sa = this.broker_acc.Split('@');

                        this.broker_acc = sa[0];
                        if (sa.Length > 1)
                        {
                            str_date = sa[1].Trim();
                        }

                        str_msg = msg.Substring(index + 1);
                    }
                }

                try
                {
                    if (str_date != "")
                    {
                        // The handler is detached while the date from the message is applied.
                        // Otherwise, selecting it would publish a new request for the statement
                        // just received.
                        this.datePicker.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(datePicker_SelectedDateChanged);
                        DateTime dt = DateTime.ParseExact(str_date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        this.datePicker.SelectedDate = dt;
                        this.datePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(datePicker_SelectedDateChanged);
                    }
                    else if (select_date != "")
                    {
                        DateTime dt = DateTime.ParseExact(select_date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        this.datePicker.SelectedDate = dt;
                    }
                    else
                    {
                        // Clearing the text leaves SelectedDate null, which the change handler
                        // ignores, so no request is sent.
                        this.datePicker.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                settlementData.BrokerAccount = this.broker_acc;
                settlementData.WinTitle = Func.GetResource("APPM.k1501", "Settlement Info.").ToString() + " " + this.broker_acc;

                if (str_msg != "")
                {
                    settlementData.Message = str_msg;
                    textEditor.Text = str_msg;
                    this.settlementData.InfoVisibility = Visibility.Collapsed;

                    // Text has arrived, so the pending no-result timer is cancelled before it can
                    // replace the display with the reload notice.
                    if (noResultTimer != null)
                    {
                        noResultTimer.Dispose();
                        noResultTimer = null;
                    }
                }
                else
                {
                    if (type == 1)
                    {
                        settlementData.Message = "";
                        textEditor.Text = "";
                    }
                    else
                    {
                        // In inline form with empty text after the colon, or with no colon at all,
                        // the raw msg is displayed unchanged.
                        settlementData.Message = msg;
                        textEditor.Text = msg;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancelling the close and hiding keeps the window object alive for later ShowMessage
        /// calls; only the displayed text is cleared.
        /// </summary>
        private void ShowSettlementWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            settlementData.Message = "";
            textEditor.Text = "";
            this.Hide();
            e.Cancel = true;
        }

        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (datePicker.SelectedDate != null)
                {
                    // The account is recorded in this shared list once, on its first date
                    // selection; Contains prevents duplicates.
                    if (!MainContent.list_do_not_show_margin_center_url.Contains(this.broker_acc))
                    {
                        MainContent.list_do_not_show_margin_center_url.Add(this.broker_acc);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "list_do_not_show_margin_center_url add " + this.broker_acc);
                    }

                    DateTime dt = datePicker.SelectedDate.Value;
                    // The picked date is kept in select_date so that Reload and the no-result
                    // notice use the same date as this request.
                    select_date = dt.ToString("yyyyMMdd");
                    string strParam = this.broker_acc + ",Request," + select_date;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic CTP_SETTLEMENT lParam=0 strParam=" + strParam);
                    object rev = "";
                    MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, strParam, ref rev);
                    StartTimer();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void StartTimer()
        {
            try
            {
                // Resets the view to its downloading state and hides the reload button until the
                // no-result timer fires.
                settlementData.Message = "";
                textEditor.Text = "";
                settlementData.SelectDateString = "";
                settlementData.InfoString = Func.GetResource("APPM.k1506", "Downloading...").ToString();
                settlementData.ReloadVisibility = Visibility.Hidden;
                settlementData.InfoVisibility = Visibility.Visible;

                if (noResultTimer != null)
                {
                    noResultTimer.Dispose();
                    noResultTimer = null;
                }

                // A period of 0 fires ShowNoResult once, five seconds from now, on a thread-pool
                // thread.
                noResultTimer = new Timer(ShowNoResult, null, 5000, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowNoResult(object state)
        {
            // The timer callback is not on the UI thread, so the check and updates are posted to
            // the window's dispatcher.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // The no-result notice and reload button appear only if textbox_msg is still
                    // empty when the timer fires.
                    if (textbox_msg.Text == "")
                    {
                        settlementData.SelectDateString = select_date;
                        settlementData.InfoString = Func.GetResource("APPM.k1505", "No settlement information!!").ToString();
                        settlementData.ReloadVisibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel removes the main window's grey overlay and hides without publishing anything.
            MainContent.GrayWindow(false);
            this.Hide();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.GrayWindow(false);
                string strParam = this.broker_acc + ",OK";
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic CTP_SETTLEMENT lParam=0 strParam=" + strParam);
                object rev = "";
                MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, strParam, ref rev);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Placed outside the try block, so the window hides even if publishing the
            // confirmation throws.
            this.Hide();

        }

        /// <summary>
        /// Puts localized text on the date box's placeholder. It walks into the picker's template
        /// and returns silently if any part is missing.
        /// </summary>
        private void datePicker_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var datePicker = sender as DatePicker;
                if (datePicker == null) return;

                var textBox = GetChildOfType<DatePickerTextBox>(datePicker);
                if (textBox == null) return;

                var watermark = textBox.Template.FindName("PART_Watermark", textBox) as ContentControl;
                if (watermark == null) return;

                watermark.Content = Func.GetResource("APPM.k1504", "Select a date").ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Depth-first search: each child is tested, then its own descendants, before the next
        /// sibling. It returns the first element of type T, or null if none is found or depObj is
        /// null.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        private void stackPanel_marginCenter_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The stored MarginCenterUrl is passed to Process.Start; failures such as an empty
                // value are logged.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Func.GetAppGlobalPermanentData("MarginCenterUrl", "", false)));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape acts as Cancel and Return as OK; the handlers ignore their arguments, so
            // nulls are passed.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                btn_cancel_Click(null, null);
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                btn_ok_Click(null, null);
            }
        }
    }
}
