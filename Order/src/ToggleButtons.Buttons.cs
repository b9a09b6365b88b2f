/*
 * Keeps the account selector's toggle buttons, the closed-position summary and the cached
 * execution reports in step with the trade API and the user's clicks. CreateClosedPositionSummary
 * rolls one account's per-symbol closed-position rows into summary rows. The TradeAPI handlers
 * fill Common.reportMap from the API and forward each report through SendMessageToUC2. AddBtn
 * builds a button per account or group and decides its initial check state from list_select_tag,
 * list_select_tag_group, list_unchecked_account and default_BrokerAccount. tBtn_Click turns a
 * click into a diff against Common.dict_groupID_showAcc[groupID] and sends local refresh messages
 * for each added or removed account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using TCoreAPI;


namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        #region 事件

        /// <summary>
        /// 建立平倉統計
        /// </summary>
        /// <param name="AccMask"></param>
        private void CreateClosedPositionSummary(string AccMask)
        {
            // Rebuilds the summary rows for one "BrokerID-Account" key. It first drops that
            // account's old rows from Common.closedPositionSummary, then aggregates
            // Common.closedPositionDatas by symbol, then adds the new rows.
            try
            {
                // Common.closedPositionSummary is changed only on the dispatcher thread. Off that
                // thread the removal is queued with BeginInvoke at Normal priority. The add
                // further down is queued the same way, so the old rows are removed before the new
                // ones arrive.
                if (Dispatcher.CheckAccess())
                {
                    // ToList takes a snapshot, so removing items from the live collection does not
                    // break the enumeration.
                    foreach (ClosedPositionData pd in Common.closedPositionSummary.ToList())
                    {
                        if (pd.BrokerID + "-" + pd.Account == AccMask)
                        {
                            Common.closedPositionSummary.Remove(pd);
                        }
                    }
                }
                else
                {
                    // Asynchronous: this returns at once, and the aggregation below runs without
                    // waiting for the removal to finish.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        try
                        {
                            foreach (ClosedPositionData pd in Common.closedPositionSummary.ToList())
                            {
                                if (pd.BrokerID + "-" + pd.Account == AccMask)
                                {
                                    Common.closedPositionSummary.Remove(pd);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }


                // Holds one summary row per symbol for this account. The rows are built off-list
                // and published at the end in a single dispatcher step.
                List<ClosedPositionData> list_summary = new List<ClosedPositionData>();

                foreach (ClosedPositionData data in Common.closedPositionDatas)
                {
                    ClosedPositionData summary = null;

                    // Rows from other accounts are skipped. The key is built as BrokerID + "-" +
                    // Account, the same format used for button tags.
                    if (data.BrokerID + "-" + data.Account == AccMask)
                    {
                        // Linear search for an existing summary row with the same symbol. The
                        // first row seen for a symbol creates it.
                        foreach (ClosedPositionData d in list_summary)
                        {
                            if (d.BrokerID + "-" + d.Account == AccMask && d.Symbol == data.Symbol)
                            {
                                summary = d;
                                break;
                            }
                        }
                        if (summary == null)
                        {
                            summary = new ClosedPositionData();
                            summary.Account = data.Account;
                            summary.AccountName = data.AccountName;
                            summary.BrokerID = data.BrokerID;
                            summary.BrokerName = data.BrokerName;
                            summary.Symbol = data.Symbol;
                            list_summary.Add(summary);
                        }

                        // The money fields are strings, so each one is parsed, added and written
                        // back. A failed parse counts as 0. The "N" format adds group separators,
                        // such as "1,234.50", and default decimal.TryParse accepts them in the
                        // same culture, so the running total parses back correctly.
                        decimal closeprofit_date, closeprofit_date_2;
                        decimal.TryParse(summary.CloseProfitByDate, out closeprofit_date);
                        decimal.TryParse(data.CloseProfitByDate, out closeprofit_date_2);
                        decimal closeprofit_trade, closeprofit_trade_2;
                        decimal.TryParse(summary.CloseProfitByTrade, out closeprofit_trade);
                        decimal.TryParse(data.CloseProfitByTrade, out closeprofit_trade_2);
                        summary.CloseProfitByDate = (closeprofit_date + closeprofit_date_2).ToString("N");
                        summary.CloseProfitByTrade = (closeprofit_trade + closeprofit_trade_2).ToString("N");
                        // Lot counts are numeric and are summed directly.
                        summary.LongLots += data.LongLots;
                        summary.ShortLots += data.ShortLots;
                        decimal summary_fee, fee;
                        decimal.TryParse(summary.Fee, out summary_fee);
                        decimal.TryParse(data.Fee, out fee);
                        summary.Fee = (summary_fee + fee).ToString("N");
                        decimal summary_tax, tax;
                        decimal.TryParse(summary.Tax, out summary_tax);
                        decimal.TryParse(data.Tax, out tax);
                        // Tax is written with plain ToString, not the "N" format used for the
                        // other sums, so its text has no group separators.
                        summary.Tax = (summary_tax + tax).ToString();


                        // Prices are converted to the symbol's integer trade units so they can be
                        // combined. The result is converted back with ConvertToDisplay.
                        long open1 = TCoreAPI.Util.ConvertToTrade(data.Symbol, data.OpenPrice);
                        long close1 = TCoreAPI.Util.ConvertToTrade(data.Symbol, data.ClosePrice);

                        // A positive incoming open price is averaged with the summary's current
                        // price. For example, 100 and 110 give 105, and integer division drops any
                        // half unit. If the summary has no valid price yet, the incoming price is
                        // taken as it is.
                        if (open1 > 0)
                        {
                            long open2 = TCoreAPI.Util.ConvertToTrade(summary.Symbol, summary.OpenPrice);
                            if (open2 > 0)
                            {
                                summary.OpenPrice = TCoreAPI.Util.ConvertToDisplay(summary.Symbol, ((open1 + open2) / 2)); ;
                            }
                            else
                            {
                                summary.OpenPrice = TCoreAPI.Util.ConvertToDisplay(summary.Symbol, open1);
                            }
                        }
                        else if (open1 <= 0)//沒有開均價,而且是第一筆
                        {
                            summary.OpenPrice = "-";
                        }

                        // Close price follows the open-price rule, except that a non-positive
                        // close price leaves the summary's value unchanged.
                        if (close1 > 0)
                        {
                            long close2 = TCoreAPI.Util.ConvertToTrade(summary.Symbol, summary.ClosePrice);
                            if (close2 > 0)
                            {
                                summary.ClosePrice = TCoreAPI.Util.ConvertToDisplay(summary.Symbol, ((close1 + close2) / 2));
                            }
                            else
                            {
                                summary.ClosePrice = TCoreAPI.Util.ConvertToDisplay(summary.Symbol, close1);
                            }
                        }

                        // Colour code for the running by-date total: 0 for zero, 1 for positive, 2
                        // for negative. For example, totals of 50 and -80 give -30, which is code
                        // 2.
                        int value = 0;
                        if (closeprofit_date + closeprofit_date_2 == 0)
                            value = 0;
                        else if (closeprofit_date + closeprofit_date_2 > 0)
                            value = 1;
                        else if (closeprofit_date + closeprofit_date_2 < 0)
                            value = 2;
                        summary.ColorCloseProfitByDate = value;

                        // The same 0/1/2 colour code, computed for the by-trade total.
                        value = 0;
                        if (closeprofit_trade + closeprofit_trade_2 == 0)
                            value = 0;
                        else if (closeprofit_trade + closeprofit_trade_2 > 0)
                            value = 1;
                        else if (closeprofit_trade + closeprofit_trade_2 < 0)
                            value = 2;
                        summary.ColorCloseProfitByTrade = value;
                    }
                }

                // Publishes the new rows with the same thread rule as the removal above.
                if (Dispatcher.CheckAccess())
                {
                    foreach (ClosedPositionData d in list_summary)
                    {
                        Common.closedPositionSummary.Add(d);
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        try
                        {
                            foreach (ClosedPositionData d in list_summary)
                            {
                                Common.closedPositionSummary.Add(d);
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }

            }
            catch (Exception ex)
            {
                // Any failure in parsing, API conversion or dispatching is logged with the thread
                // id and is not rethrown.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a single execution report. It fetches the full report by ID, caches it in
        /// Common.reportMap, logs its fields and forwards it to the views.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string recReportID)
        {
            string ReportID = recReportID;
            try
            {
                TCTradeWrapperAPILib.RPTExecutionReport processreport = new TCTradeWrapperAPILib.RPTExecutionReport();
                // Mode 0 fills processreport for one report ID. A response of 1 is treated as
                // success, and anything else as a missing report.
                int response = TradeAPI.GetReportData(0, ReportID, processreport);
                if (response == 1)
                {
                    // The indexer adds or overwrites, so a repeated report ID replaces the cached
                    // report.
                    Common.reportMap[ReportID] = processreport;

                    // An empty SpreadType is shown as "0" in the log line. The report object
                    // itself is not changed.
                    string sSpreadType = processreport.GetItemData("SpreadType");
                    if (sSpreadType == "")
                    {
                        sSpreadType = "0";
                    }

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this,
                            "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                            "[TradeAPI_OnExecutionReport] " +
                            "●ReportID=" + processreport.ReportID +
                            " ●OrderID=" + processreport.OrderID +
                            " ●BrokerID=" + processreport.BrokerID +
                            " ●Account=" + processreport.Account +
                            " ●Symbol=" + processreport.Symbol +
                            " ●SymbolA=" + processreport.SymbolA +
                            " ●SymbolB=" + processreport.SymbolB +
                            " ●Price=" + processreport.Price +
                            " ●StopPrice=" + processreport.StopPrice +
                            " ●AvgPrice=" + processreport.AvgPrice +
                            " ●Side=" + processreport.Side +
                             " ●OrderType=" + processreport.OrderType +
                            " ●OrderQty=" + processreport.OrderQty +
                            " ●OriginalQty=" + processreport.OriginalQty +
                            " ●LeavesQty=" + processreport.LeavesQty +
                            " ●TransactDate=" + processreport.TransactDate +
                            " ●TransactTime=" + processreport.TransactTime +
                            " ●ExecType=" + processreport.ExecType +
                            " ●ExecTypeText=" + processreport.ExecTypeText +
                            " ●ErrorCode=" + processreport.ErrorCode +

                            " ●TimeInForce=" + processreport.TimeInForce +
                            " ●TouchCondition=" + processreport.TouchCondition +
                            " ●TrailingAmount=" + processreport.TrailingAmount +
                            " ●TriggeredPrice=" + processreport.TriggeredPrice +
                            " ●SlicedType=" + processreport.GetItemData("SlicedType") +
                            " ●UserKey1=" + processreport.UserKey1 +
                            " ●UserKey2=" + processreport.UserKey2 +
                            " ●UserKey3=" + processreport.UserKey3 +
                            " ●SpreadType=" + sSpreadType);

                    // Forwarding has its own try, so a failure in SendMessageToUC2 is logged, but
                    // the report stays cached.
                    try
                    {
                        SendMessageToUC2(processreport, true, DispatcherPriority.Normal);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                else
                {
                    // On failure any stale cached entry for this ID is removed, so reportMap holds
                    // only reports that could be fetched.
                    if (Common.reportMap.ContainsKey(ReportID))
                        Common.reportMap.Remove(ReportID);

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[TradeAPI_OnExecutionReport] (" + response + ") ReportID = " + recReportID);
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reloads every report after the API signals a reset. It clears the caches and the report
        /// grid, waits for the grid clear, replays each report, then asks for the view to be
        /// rebuilt.
        /// </summary>
        void TradeAPI_OnReportReset()
        {
            try
            {
                // A null TradeAPI means there is nothing to reload.
                if (TradeAPI == null)
                {
                    return;
                }

                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                // Mode 3 with an empty ID fills the report list that the loop below walks by
                // index.
                TradeAPI.GetReportData(3, "", reports);

                // Both caches are emptied before the replay, so no report that is no longer in the
                // reset list survives.
                Common.reportMap.Clear();
                Common.list_all_report.Clear();

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);

                // The grid collection belongs to the dispatcher thread, so clearing it and sending
                // the loading and delete-view messages is marshalled there.
                var DOic = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        // The old collection is cleared before it is replaced, so anything still
                        // bound to the old instance is emptied too.
                        Common.reportDatas.Clear();//先清除report grid的东西
                        Common.reportDatas = new System.Collections.ObjectModel.ObservableCollection<ReportData>();
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_ShowLoadingReport");
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_DeleteView");
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });

                // Blocks until the dispatcher has run the clear. This keeps replayed reports from
                // landing in the grid before it is emptied.
                DOic.Wait();

                //从前往后
                for (int i = reports.Count - 1; i >= 0; i--)
                {
                    // The loop walks from the last index down to 0.
                    string ReportID = reports.GetReportID(i);

                    TCTradeWrapperAPILib.RPTExecutionReport processreport = new TCTradeWrapperAPILib.RPTExecutionReport();
                    int response = TradeAPI.GetReportData(0, ReportID, processreport);
                    if (response == 1)
                    {
                        Common.reportMap[ReportID] = processreport;
                        // Replayed reports are forwarded with false and at ContextIdle priority,
                        // unlike the true and Normal used for live reports in
                        // TradeAPI_OnExecutionReport.
                        SendMessageToUC2(processreport, false, DispatcherPriority.ContextIdle);
                    }
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[TradeAPI_OnReportReset] end");


                // Sent only after every report has been queued.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_CreateView");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void TradeAPI_OnExecTCReport(string ReportID)
        {

        }
        #endregion
        #region 功能

        /// <summary>
        /// Adds one toggle button for an account or account group, unless the control is hidden or
        /// a button with the same "BrokerID-Account" tag already exists in the target panel.
        /// </summary>
        public void AddBtn(TCTradeWrapperAPILib.ADIAccount acc, bool isGroupAccount)
        {
            try
            {
                // A hidden control gets no buttons at all, so the duplicate check and the
                // selection bookkeeping below are skipped.
                if (this.Visibility != Visibility.Visible)
                {
                    return;
                }

                bool exists = false;
                if (isGroupAccount)
                {
                    // Every child is cast to ToggleButton. A child of any other type throws, and
                    // the outer catch logs it.
                    foreach (var child in wrapPanel_Group.Children)
                    {
                        if (((System.Windows.Controls.Primitives.ToggleButton)child).Tag.ToString() == acc.BrokerID + "-" + acc.Account)
                        {
                            exists = true;
                        }
                    }
                }
                else
                {
                    foreach (var child in wrapPanel.Children)
                    {
                        if (((System.Windows.Controls.Primitives.ToggleButton)child).Tag.ToString() == acc.BrokerID + "-" + acc.Account)
                        {
                            exists = true;
                        }
                    }
                }
                if (exists)
                {
                    return;
                }


                // Puts a "/" after each type letter and drops the trailing one, then replaces S, F
                // and O with localized names. For example, "SF" becomes "S/F/", then "S/F", then
                // "Stock/Future" with the default resources. An empty AccountType stays empty.
                string sAcountType = System.Text.RegularExpressions.Regex.Replace(acc.AccountType, ".{1}", "$0/").Trim();
                if (sAcountType.Length > 1)
                {
                    sAcountType = sAcountType.Substring(0, sAcountType.Length - 1);
                    sAcountType = sAcountType.Replace("S", ((Object)I4Framework.Func.GetResource("AccountType.S", "Stock")).ToString());
                    sAcountType = sAcountType.Replace("F", ((Object)I4Framework.Func.GetResource("AccountType.F", "Future")).ToString());
                    sAcountType = sAcountType.Replace("O", ((Object)I4Framework.Func.GetResource("AccountType.O", "Option")).ToString());
                }


                ToggleButton tBtn = new ToggleButton();
                tBtn.Tag = acc.BrokerID + "-" + acc.Account;
                tBtn.Click += new RoutedEventHandler(tBtn_Click);
                // Restores the earlier selection: a tag remembered in either selection list starts
                // checked.
                if (list_select_tag_group.Contains(tBtn.Tag.ToString()))
                {
                    tBtn.IsChecked = true;
                }
                if (list_select_tag.Contains(tBtn.Tag.ToString()))
                {
                    tBtn.IsChecked = true;
                }

                if (isGroupAccount)
                {
                    tBtn.Content = string.Format("{0} {1}", sAcountType, acc.Account);
                    tBtn.Style = I4Framework.Func.GetResource("MyToggleButtonRedStyle") as System.Windows.Style;
                }
                else
                {
                    // For individual accounts the label shows the part after the first "-", so
                    // "ABC-123" shows "123". Accounts that start with "1998_" or "1999_" keep the
                    // full text, and so do accounts with no "-".
                    string[] ss = acc.Account.Split('-');
                    string account = "";
                    if (acc.Account.StartsWith("1998_") ||
                        acc.Account.StartsWith("1999_"))
                    {
                        account = acc.Account;
                    }
                    else
                    {
                        if (ss.Length > 1)
                            account = ss[1];
                        else
                            account = acc.Account;
                    }

                    tBtn.Content = string.Format("{0} {1} ({2})", sAcountType, account, acc.AccountName);
                    tBtn.Style = I4Framework.Func.GetResource("MyToggleButtonStyle") as System.Windows.Style;
                }

                if (!isGroupAccount)
                {
                    // A non-empty default_BrokerAccount decides alone. Only the button whose tag
                    // equals it is checked, overriding the state restored above. When it gets
                    // checked, it is recorded in the shown-account set and the margin tooltip is
                    // refreshed.
                    if (default_BrokerAccount != "")
                    {
                        tBtn.IsChecked = (default_BrokerAccount == acc.BrokerID + "-" + acc.Account);
                        if (tBtn.IsChecked == true && !Common.dict_groupID_showAcc[groupID].Contains(default_BrokerAccount))
                        {
                            //记录下来勾选的帐号
                            Common.dict_groupID_showAcc[groupID].Add(default_BrokerAccount);
                            //更新marginView的titletip内容
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                        }
                    }
                    else
                    {
                        // With no default, a new individual button is checked automatically only
                        // while no group button is checked. It stays unchecked if the user turned
                        // it off earlier, as recorded in list_unchecked_account.
                        bool hasSelect = false;
                        foreach (var child in wrapPanel_Group.Children)
                        {
                            if (((System.Windows.Controls.Primitives.ToggleButton)child).IsChecked == true)
                            {
                                hasSelect = true;
                                break;
                            }
                        }
                        if (!hasSelect)
                        {
                            if (list_unchecked_account.Contains(tBtn.Tag.ToString()))
                            {
                                tBtn.IsChecked = false;
                            }
                            else
                            {
                                tBtn.IsChecked = true;
                            }

                            if (tBtn.IsChecked == true)
                            {
                                string sAccID = acc.BrokerID + "-" + acc.Account;

                                // The Contains guard keeps the shown-account set free of
                                // duplicates, so the tooltip message is sent only when the set
                                // actually changes.
                                if (!Common.dict_groupID_showAcc[groupID].Contains(sAccID))
                                {
                                    //记录下来勾选的帐号
                                    Common.dict_groupID_showAcc[groupID].Add(sAccID);
                                    //更新marginView的titletip内容
                                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                }
                            }
                        }
                    }
                }

                if (isGroupAccount)
                {
                    wrapPanel_Group.Children.Add(tBtn);
                }
                else
                {
                    wrapPanel.Children.Add(tBtn);
                }

                // The "all" checkbox is hidden only when both panels are empty.
                if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                {
                    checkBox_all.Visibility = Visibility.Collapsed;
                }
                else
                {
                    checkBox_all.Visibility = Visibility.Visible;
                }

                SetCheckAllStatus();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets checkBox_all to checked when no button in wrapPanel has IsChecked == false. Group
        /// buttons are not examined, an empty panel gives checked, and an indeterminate (null)
        /// button does not count as unchecked.
        /// </summary>
        void SetCheckAllStatus()
        {
            try
            {
                bool allUnSelect = true;
                foreach (object child in wrapPanel.Children)
                {
                    ToggleButton tbtn = child as ToggleButton;
                    if (tbtn != null)
                    {
                        if (tbtn.IsChecked == false)
                        {
                            allUnSelect = false;
                            break;
                        }
                    }
                }

                checkBox_all.IsChecked = allUnSelect;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 帳號選取改變事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tBtn_Click(object sender, RoutedEventArgs e)
        {
            // Handles a click on any account or group button. It updates the remembered
            // selections, enforces the selection rules, then diffs the resulting account set
            // against Common.dict_groupID_showAcc[groupID] and refreshes only the accounts that
            // changed.
            try
            {
                ToggleButton clickBtn = sender as ToggleButton;
                string clickBtn_tag = clickBtn.Tag.ToString();

                // list_unchecked_account remembers accounts the user turned off. AddBtn reads it
                // so it does not re-check them automatically.
                if (clickBtn.IsChecked == true)
                {
                    if (list_unchecked_account.Contains(clickBtn_tag))
                    {
                        //从手动取消帐号记录中移除
                        list_unchecked_account.Remove(clickBtn_tag);
                    }
                }
                else
                {
                    if (!list_unchecked_account.Contains(clickBtn_tag))
                        list_unchecked_account.Add(clickBtn_tag);

                }

                List<string> showAcc = new List<string>();
                List<string> selectAcc_now = new List<string>();
                // Snapshot of the accounts shown before this click, taken before any button state
                // changes below.
                showAcc = Common.dict_groupID_showAcc[groupID].ToList();

                // A group tag is one found in Common.accountGroupMap. Choosing a group clears
                // every other selection, so at most one group is checked and no individual account
                // stays checked with it.
                if (Common.accountGroupMap.ContainsKey(clickBtn_tag))
                {
                    list_select_tag.Clear();
                    list_select_tag_group.Clear();
                    // The lists were just cleared, so the Contains check always passes. The
                    // clicked group is remembered only when it ends up checked.
                    if (clickBtn.IsChecked == true && !list_select_tag_group.Contains(clickBtn_tag))
                    {
                        list_select_tag_group.Add(clickBtn_tag);
                    }

                    // Every individual button is unchecked and marked as manually unchecked, so
                    // AddBtn will not re-check it later.
                    foreach (ToggleButton tBtn in wrapPanel.Children)
                    {
                        tBtn.IsChecked = false;

                        if (!list_unchecked_account.Contains(tBtn.Tag.ToString()))
                            list_unchecked_account.Add(tBtn.Tag.ToString());
                    }
                    foreach (ToggleButton tBtn in wrapPanel_Group.Children)
                    {
                        if (tBtn != clickBtn)
                        {
                            tBtn.IsChecked = false;

                            if (!list_unchecked_account.Contains(tBtn.Tag.ToString()))
                                list_unchecked_account.Add(tBtn.Tag.ToString());
                        }
                    }
                }
                else
                {
                    // An individual click adds or removes only its own tag. Any checked group is
                    // then cleared, because groups and individual accounts are never combined.
                    if (clickBtn.IsChecked == true)
                    {
                        if (!list_select_tag.Contains(clickBtn_tag))
                        {
                            list_select_tag.Add(clickBtn_tag);
                        }
                    }
                    else if (list_select_tag.Contains(clickBtn_tag))
                    {
                        list_select_tag.Remove(clickBtn_tag);
                    }

                    list_select_tag_group.Clear();
                    foreach (ToggleButton tBtn in wrapPanel_Group.Children)
                    {
                        tBtn.IsChecked = false;

                        if (!list_unchecked_account.Contains(tBtn.Tag.ToString()))
                            list_unchecked_account.Add(tBtn.Tag.ToString());
                    }
                }

                foreach (ToggleButton tBtn in wrapPanel.Children)
                {
                    if (tBtn.IsChecked == true)
                    {
                        string account = tBtn.Tag.ToString();
                        selectAcc_now.Add(account);
                    }
                }

                // A checked group expands to its member accounts. Detail entries have the form
                // "broker:account" and become "broker-account", the same format as button tags.
                // Entries without ":" are skipped, and a group missing from accountGroupDetail
                // throws, which the outer catch logs.
                foreach (ToggleButton tBtn in wrapPanel_Group.Children)
                {
                    if (tBtn.IsChecked == true)
                    {
                        string group = tBtn.Tag.ToString();

                        //取得此群组的明细并加入列表
                        var accountlist = Common.accountGroupDetail[group];

                        foreach (var d in accountlist)
                        {
                            string[] detail = d.Split(':');
                            if (detail.Length > 1)
                            {
                                string broker = detail[0];
                                string acc = detail[1];
                                selectAcc_now.Add(broker + "-" + acc);
                            }
                        }
                    }
                }

                List<string> unselect_accounts = new List<string>();
                List<string> select_accounts = new List<string>();

                // Set difference in both directions. For example, shown {A,B} and now {B,C} give
                // unselect {A} and select {C}, and B is left alone.
                foreach (string acc in showAcc)
                {
                    if (!selectAcc_now.Contains(acc))
                    {
                        unselect_accounts.Add(acc);
                    }
                }
                foreach (string acc in selectAcc_now)
                {
                    if (!showAcc.Contains(acc))
                    {
                        select_accounts.Add(acc);
                    }
                }

                SetCheckAllStatus();

                // Removed accounts leave the shown set first. Each Show* call then sends its
                // refresh message.
                foreach (string acc in unselect_accounts)
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(acc))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(acc);
                    }

                    //取消勾選
                    ShowMarginData(false, acc);
                    ShowReportData(false, acc);
                    ShowPositionData(false, acc);
                    ShowExerciseData(false, acc);
                    ShowClosedPositionData(false, acc);
                }

                // Added accounts enter the shown set before their refresh messages are sent.
                foreach (string acc in select_accounts)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(acc))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(acc);
                    }

                    //勾選
                    ShowMarginData(true, acc);
                    ShowReportData(true, acc);
                    ShowPositionData(true, acc);
                    ShowExerciseData(true, acc);
                    ShowClosedPositionData(true, acc);
                }

                // One tooltip refresh after all changes, so the header shows the final set.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 整理merginview呈現內容
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowMarginData(bool show, string broker_account)
        {
            // Sends the margin refresh message first. It then walks the shown accounts, resolving
            // each through a prefix match on Common.accountMap keys with a fallback to
            // accountGroupMap, and sets existsFutures at the first account whose BrokerType is
            // "1".
            try
            {
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_RefreshMarginData");

                // The account scan runs only while UserControl1.self is non-null.
                if (UserControl1.self != null)
                {
                    bool existsFutures = false;

                    foreach (string acc in Common.dict_groupID_showAcc[groupID].ToList())
                    {
                        TCTradeWrapperAPILib.ADIAccount account = null;
                        // The first key that starts with the shown "BrokerID-Account" text wins,
                        // and the keys are copied with ToList before the scan.
                        foreach (string key in Common.accountMap.Keys.ToList())
                        {
                            if (key.StartsWith(acc))
                            {
                                account = Common.accountMap[key];
                                break;
                            }
                        }
                        if (account == null && Common.accountGroupMap.ContainsKey(acc))
                        {
                            account = Common.accountGroupMap[acc];
                        }

                        if (account != null)
                        {
                            string sBrokerType = account.GetStringItem("BrokerType");

                            if (sBrokerType == "1")
                            {
                                existsFutures = true;
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 整理report呈現數據
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowReportData(bool show, string broker_account)
        {

            try
            {
                // Sends a local refresh message with no payload. tBtn_Click calls this once for
                // each added or removed account, so one click can send it several times.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_RefreshReportData_Now");

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 整理position呈現數據
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowPositionData(bool show, string broker_account)
        {

            try
            {
                // Sends the position refresh message with no payload. It is called once for each
                // changed account.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_RefreshPositionData_Now");

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 整理exercise呈現數據
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowExerciseData(bool show, string broker_account)
        {
            try
            {
                // Sends the exercise refresh message with no payload. It is called once for each
                // changed account.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_RefreshExerciseData");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 整理獲利統計解析數據
        /// </summary>
        /// <param name="show"></param>
        /// <param name="broker_account"></param>
        public void ShowClosedPositionData(bool show, string broker_account)
        {
            try
            {
                // Sends the closed-position refresh message with no payload. It is called once for
                // each changed account.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_RefreshClosedPositionData");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

    }
}
