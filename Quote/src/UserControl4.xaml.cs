/*
 * Shows a WPF log of trade execution reports. When the control loads, a background thread fetches
 * the trade API, subscribes to its account and execution-report events, and connects. Account
 * updates rebuild a map of accounts whose status reads "2". Each execution report ID is resolved
 * on its own worker thread and formatted into a text line with local time, side, position effect,
 * quantity and price. Each line is checked against list_log under a lock so duplicates are
 * dropped, then inserted at the top of the list box through the Dispatcher; the right-click menu
 * clears both the text list and the list box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using I4Framework;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Quote
{
    /// <summary>
    /// UserControl4.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Assigned on the background thread started from Loaded, so it stays null until that
        /// thread has obtained the API.
        /// </summary>
        private TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// Every line already logged; worker threads add to it, so all access locks on the list
        /// itself, and its contents decide which lines count as duplicates.
        /// </summary>
        public List<string> list_log = new List<string>();
        /// <summary>
        /// Keyed by the account's index in the API's account list, holding only accounts whose
        /// status text is "2".
        /// </summary>
        public Dictionary<int, TCTradeWrapperAPILib.ADIAccount> accountMap = new Dictionary<int, TCTradeWrapperAPILib.ADIAccount>();
        private Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> reportMap = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();

        public UserControl4()
        {
            InitializeComponent();
            // Setup is deferred to Loaded, so the connection starts when the control is shown
            // rather than when it is constructed.
            this.Loaded += new RoutedEventHandler(UserControl4_Loaded);
            myListBox.ContextMenu = CreateContentMenu();
        }

        private void UserControl4_Loaded(object sender, RoutedEventArgs e)
        {
            // Once TradeAPI has been assigned, a later Loaded event skips the setup, so handlers
            // are not subscribed twice.
            if (TradeAPI == null)
            {
                // Getting the API and connecting run off the UI thread, so the window stays
                // responsive.
                new Thread(new ThreadStart(() =>
                {
                    // The log's trade API: its account and execution reports, then the connection.
                    TradeAPI = TCoreAPI.Trade.GetTradeAPI();
                    // With no API, nothing is subscribed and TradeAPI stays null, so the next
                    // Loaded event tries again.
                    if (TradeAPI == null)
                        return;
                    // Handlers are attached before Connect so events raised while connecting reach
                    // this control.
                    TradeAPI.OnAccountUpdate += new TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(TradeAPI_OnAccountUpdate);
                    TradeAPI.OnExecutionReport += new TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnExecutionReportEventHandler(TradeAPI_OnExecutionReport);
                    TCoreAPI.Trade.Connect(TradeAPI, 0);
                })).Start();
            }
        }

        #region 訊息顯示內容

        /// <summary>
        /// 滑鼠右鍵顯示
        /// </summary>
        /// <returns></returns>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contentMenu = new ContextMenu();
            MenuItem item = new MenuItem();
            // The header text comes from the resource key, with "Clear" as the fallback.
            item.Header = Func.GetResource("Log.kk00", "Clear").ToString();
            item.Tag = this;
            item.Click += new System.Windows.RoutedEventHandler(item_Click);
            contentMenu.Items.Add(item);

            return contentMenu;
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            // Clearing under the lock keeps a worker thread from adding a line mid-clear;
            // afterwards, lines seen before count as new again.
            lock (list_log)
            {
                list_log.Clear();
            }
            // Click handlers run on the UI thread, so the list box can be changed directly here.
            myListBox.Items.Clear();
        }

        #endregion

        #region TQuote Event

        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                // Only data type 1 with at least one item rebuilds the map; other updates leave it
                // unchanged.
                if (dataType == 1 && itemCount > 0)
                {
                    // Clearing first means accounts that no longer have status "2" drop out of the
                    // map.
                    accountMap.Clear();
                    for (int index = 0; index < itemCount; index++)
                    {
                        TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();
                        // The account object passed in is filled in place with the data at this
                        // index.
                        TradeAPI.GetAccountData(1, index, "", account);
                        // Status is compared through its string form, so only a value that prints
                        // as "2" is kept.
                        if (account.Status.ToString() == "2")
                        {
                            accountMap.Add(index, account);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the map may hold only the accounts added before the failure.
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #region 成交通知
        private void TradeAPI_OnExecutionReport(string ReportID)
        {
            // Reports that arrive before the API is assigned are ignored.
            if (TradeAPI == null)
            {
                return;
            }
            //開新執行緒作回報處理
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    TCTradeWrapperAPILib.RPTExecutionReport _report = new TCTradeWrapperAPILib.RPTExecutionReport();
                    // A result other than 1 means no data was filled, and the report is dropped
                    // without a log entry.
                    if (TradeAPI.GetReportData(0, ReportID, _report) == 1)
                    {
                        try
                        {
                            SendMessageToReportLog(_report);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    return;
                }));
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        private void SendMessageToReportLog(TCTradeWrapperAPILib.RPTExecutionReport report)
        {
            // A report whose transaction date and time are both zero produces no line.
            if (report.TransactDate == 0 && report.TransactTime == 0)
            {
                return;
            }
            int FilledOrderCount = report.OrderStatusCount; //有幾張 Order
            int FilledCount = report.FilledOrdersCount;     //成交幾張

            // When both counts are zero, the report itself is formatted; a report with orders but
            // no fills adds nothing; otherwise each fill is logged.
            if (FilledOrderCount == 0 && FilledCount == 0)      //等於 0 是代表連線成交回報
            {
                // TransactTime is read as an HHMMSS integer, e.g. 13015 gives 01:30:15
                // (13015/10000%100=1, /100%100=30, %100=15).
                string time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                // Parsing a bare time gives today's date at that time, which is then marked as
                // UTC.
                DateTime gmt = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc); // 接收到的時間是 UTC, 先把他設定為 GMT
                DateTime localTime = gmt.ToLocalTime();             // 將利用 ToLocalTime 這個 function 將 GMT 轉成當地時區.
                // Only the time of day is kept, e.g. 01:30:15 UTC at UTC+8 shows as 09:30:15; any
                // date change from the conversion is dropped.
                time = localTime.TimeOfDay.ToString();
                // Side values other than 1 or 2 leave the side text empty.
                string side = "";
                if (report.Side == 1)
                {
                    side = Func.GetResource("Log.k01", "Buy").ToString();
                }
                else if (report.Side == 2)
                {
                    side = Func.GetResource("Log.k02", "Sell").ToString();
                }
                string position = "";
                // Position effects outside 0 to 4 leave the position text empty.
                switch (report.PositionEffect)
                {
                    case 0:
                        position = Func.GetResource("Log.k03", "Open").ToString();
                        break;
                    case 1:
                        position = Func.GetResource("Log.k04", "Close").ToString();
                        break;
                    case 2:
                        position = Func.GetResource("Log.k05", "Rolled Day Trade").ToString();
                        break;
                    case 3:
                        position = Func.GetResource("Log.k06", "DayTradeOpen").ToString();
                        break;
                    case 4:
                        position = Func.GetResource("Log.k07", "Auto").ToString();
                        break;
                }

                // A negative price or average price is shown as "-"; other prices go through
                // ConvertToDisplay for the report's symbol.
                string ReportLog = time + "　" + TCoreAPI.Trade.GetExecTypeText(report.ExecType)
                               + "（" + report.Account + "）：" + report.Security + "." + report.Month + "　" + side + "　" + position + "　" + Func.GetResource("Log.k10", "") + Func.GetResource("Log.k08", "") + "：" + report.OrderQty
                               + "　" + Func.GetResource("Log.k10", "") + Func.GetResource("Log.k09", "") + "：" + (report.Price < 0 ? "-" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price))
                               + "　" + Func.GetResource("Log.k11", "") + Func.GetResource("Log.k08", "") + "：" + report.CumQty
                               + "　" + Func.GetResource("Log.k11", "") + Func.GetResource("Log.k09", "") + "：" + (report.AvgPrice < 0 ? "-" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice));
                lock (list_log)
                {
                    // A line with the same text as any earlier line is dropped, and the method
                    // ends.
                    if (list_log.Contains(ReportLog))
                    {
                        return;
                    }
                    list_log.Add(ReportLog);
                }

                // This runs on a worker thread, so the list box update is posted to the UI thread
                // at ContextIdle priority.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new ThreadStart(delegate
                    {
                        // When UserControl5.self is null, nothing is inserted, but the line is
                        // already in list_log, so a later identical report is still treated as a
                        // duplicate.
                        if (UserControl5.self != null)
                        {
                            ListBoxItem newItem = new ListBoxItem();
                            newItem.Content = ReportLog;
                            // Inserting at index 0 keeps the newest line at the top.
                            myListBox.Items.Insert(0, newItem);
                        }
                    }));
            }
            else if (FilledCount == 0)              //委託回報
            {
            }
            else                                    //成交回報
            {
                // Each fill is fetched separately through its own report ID; a fill whose fetch
                // does not return 1 is skipped.
                for (int i = 0; i < FilledCount; i++)
                {
                    TCTradeWrapperAPILib.RptFilledOrder filledOrder = new TCTradeWrapperAPILib.RptFilledOrder();
                    string reportID = report.GetFilledOrderReportID(i);
                    if (TradeAPI.GetReportData(0, reportID, filledOrder) == 1)
                    {
                        string time = string.Format("{0:00}:{1:00}:{2:00}", filledOrder.TransactTime / 10000 % 100, filledOrder.TransactTime / 100 % 100, filledOrder.TransactTime % 100);
                        DateTime gmt = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc); // 接收到的時間是 UTC, 先把他設定為 GMT
                        DateTime localTime = gmt.ToLocalTime();             // 將利用 ToLocalTime 這個 function 將 GMT 轉成當地時區.
                        time = localTime.TimeOfDay.ToString();
                        string side = "";
                        if (filledOrder.Side == 1)
                        {
                            side = Func.GetResource("Log.k01", "Buy").ToString();
                        }
                        else if (filledOrder.Side == 2)
                        {
                            side = Func.GetResource("Log.k02", "Sell").ToString();
                        }
                        string position = "";
                        switch (filledOrder.PositionEffect)
                        {
                            case 0:
                                position = Func.GetResource("Log.k03", "Open").ToString();
                                break;
                            case 1:
                                position = Func.GetResource("Log.k04", "Close").ToString();
                                break;
                            case 2:
                                position = Func.GetResource("Log.k05", "Rolled Day Trade").ToString();
                                break;
                            case 3:
                                position = Func.GetResource("Log.k06", "DayTradeOpen").ToString();
                                break;
                            case 4:
                                position = Func.GetResource("Log.k07", "Auto").ToString();
                                break;
                        }

                        // ExecType comes from the parent report, while account, security, quantity
                        // and price come from the individual fill.
                        string ReportLog = time + "　" + TCoreAPI.Trade.GetExecTypeText(report.ExecType)
                                       + "（" + filledOrder.Account + "）：" + filledOrder.Security + "." + filledOrder.Month + "　" + side + "　" + position
                                       + "　" + Func.GetResource("Log.k11", "") + Func.GetResource("Log.k08", "") + "：" + filledOrder.MatchedQty
                                       + "　" + Func.GetResource("Log.k11", "") + Func.GetResource("Log.k09", "") + "：" + (filledOrder.MatchedPrice < 0 ? "-" : TCoreAPI.Util.ConvertToDisplay(filledOrder.Symbol, filledOrder.MatchedPrice));
                        lock (list_log)
                        {
                            if (list_log.Contains(ReportLog))
                            {
                                // A duplicate fill is skipped with continue, so the remaining
                                // fills are still processed.
                                continue;
                            }
                            list_log.Add(ReportLog);
                        }
                        // Posted to the UI thread, as in the branch above, because the fill loop
                        // runs on the worker thread.
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                            new ThreadStart(delegate
                            {
                                if (UserControl5.self != null)
                                {
                                    ListBoxItem newItem = new ListBoxItem();
                                    newItem.Content = ReportLog;
                                    myListBox.Items.Insert(0, newItem);
                                }
                            }));
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
