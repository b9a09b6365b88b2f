/*
 * Handles framework messages for the account toggle-button bar. It rebuilds the individual and
 * group account buttons from Common's account maps, and it clears or prunes the shared report,
 * margin and position collections when accounts go away. OnFrameworkMessageEx routes each message
 * by its Group string to one case. The account-selection cases end in ChangeAccount, which checks
 * the matching buttons, rewrites the shown-account list for a group in Common.dict_groupID_showAcc
 * and then broadcasts refresh messages. The static fields are shared by every instance, and
 * groupID is the key used whenever a message carries no group id. Report replays run on a new
 * thread: they first clear the report collections on the UI thread through Dispatcher.Invoke, and
 * only after that returns do they re-send every stored report.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using TCoreAPI;
using I4Framework;
using System;
using System.Linq;
using I4Framework.Define;
using TCTradeWrapperAPILib;
using Order;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Static, so every ToggleButtons instance sees the same reference; this file only declares
        /// it and never assigns it.
        /// </summary>
        public static ToggleButtons self = null;
        /// <summary>
        /// Static trade API handle shared across instances; nothing in this file reads or sets it.
        /// </summary>
        public static CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// One static map shared by all instances, keyed by string with a list of strings per key;
        /// it starts empty and is filled elsewhere.
        /// </summary>
        public static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        public static int productType = 0;
        /// <summary>
        /// Fallback key into Common.dict_groupID_showAcc. ChangeAccount uses it whenever the
        /// message gave no group id, and both rebuild methods index the shown-account list with it
        /// directly. It starts as the empty string.
        /// </summary>
        public static string groupID = "";
        /// <summary>
        /// The exec-type sets overlap: 13, 14, 15 and 16 appear in both this array and
        /// list_execType4, 4 and 6 also appear in list_execType2, and 8, 9, 10, 12 and 18 make up
        /// list_execType3. Because the arrays are public static, any code can change their
        /// elements, and the change is seen everywhere.
        /// </summary>
        public static int[] list_execType1 = { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
        public static int[] list_execType2 = { 3, 4, 5, 6, 7 };
        public static int[] list_execType3 = { 8, 9, 10, 12, 18 };
        public static int[] list_execType4 = { 13, 14, 15, 16, 20 };
        /// <summary>
        /// Every value here also appears in list_execType3; the same holds for list_execType8,
        /// while list_execType9 is contained in list_execType4.
        /// </summary>
        public static int[] list_execType7 = { 8, 9 };
        public static int[] list_execType8 = { 10, 12, 18 };
        public static int[] list_execType9 = { 20 };

        /// <summary>
        /// Codes listed here are meant to be looked up by membership. Code 11 also appears in
        /// list_execType1, and 8, 10, 12 and 18 appear in list_execType3.
        /// </summary>
        public static int[] list_canNotCancel = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };
        /// <summary>
        /// Static list of strings that starts empty; this file never adds to it or reads it.
        /// </summary>
        public static List<string> list_doingQueryClosedPosition = new List<string>();

        /// <summary>
        /// Builds the control tree in code instead of markup. The _contentLoaded guard makes a
        /// second call return at once, so the Loaded handler is attached only once and the panels
        /// are never rebuilt. The horizontal StackPanel puts the select-all box first, then the
        /// individual account buttons, then the group buttons.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            Loaded += UserControl_Loaded;

            checkBox_all = new CheckBox();
            wrapPanel = new WrapPanel();
            wrapPanel_Group = new WrapPanel();

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(checkBox_all);
            panel.Children.Add(wrapPanel);
            panel.Children.Add(wrapPanel_Group);
            Content = panel;
        }

        #region 清掉所有的Account按鈕
        /// <summary>
        /// Drops every account button and the shared margin and report state tied to them, leaving
        /// the bar empty with the select-all box hidden. Position, exercise and closed-position
        /// collections are not cleared here; AccoutMapRemove prunes those against accountMap
        /// instead.
        /// </summary>
        private void ClearAccountButton()
        {
            // One try covers all the clears, so an exception from any clear skips every clear
            // after it and is only logged.
            try
            {
                // Margin rows are cleared before the panels, so nothing keeps showing margins for
                // accounts whose buttons are about to go.
                Common.marginData.Clear();
                Common.dict_marginData.Clear();

                wrapPanel.Children.Clear();
                wrapPanel_Group.Children.Clear();
                // Collapsed rather than Hidden, so the box also gives up its space in the
                // horizontal panel.
                checkBox_all.Visibility = Visibility.Collapsed;

                // Both the list form and the keyed form of each report store are cleared together,
                // so later lookups by key cannot find rows that are missing from the lists.
                Common.reportDatas.Clear();
                Common.groupReportDatas.Clear();
                Common.dict_reportData.Clear();
                Common.dict_groupReportData.Clear();
                // Clearing accountMap here means a later AccoutMapRemove call will drop every
                // position, exercise, margin and closed-position row, because no BrokerID-Account
                // key is left to match.
                Common.accountMap.Clear();
                Common.reportMap.Clear();
                Common.groupReportMap.Clear();
                Common.marginMap.Clear();
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 重建AccountButton(for GroupID)
        /// <summary>
        /// Rebuilds only the group panel, with one button per entry of Common.accountGroupMap and
        /// no status filter. The individual panel is left untouched. If default_BrokerAccount is
        /// set, the same pass also keeps that account in the current group's shown-account list and
        /// removes any other listed account.
        /// </summary>
        private void ReBulidAccountButton_Group()
        {
            try
            {
                // Only the group panel is emptied; buttons in wrapPanel survive, so the select-all
                // box can stay visible when the individual panel still has buttons.
                wrapPanel_Group.Children.Clear();
                // This runs right after the clear; AddBtn sets the box again after each button it
                // adds below.
                if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                {
                    checkBox_all.Visibility = Visibility.Collapsed;
                }
                else
                {
                    checkBox_all.Visibility = Visibility.Visible;
                }
                // ToList takes a snapshot of the keys, so a change to accountGroupMap while
                // buttons are being added cannot break the enumeration.
                foreach (string key in Common.accountGroupMap.Keys.ToList())
                {
                    // Each account has its own try, so one failing account is logged and the loop
                    // goes on with the next one.
                    try
                    {
                        ADIAccount acc = Common.accountGroupMap[key];
                        // The true argument marks the button as a group button;
                        // ReBulidAccountButton passes false for individual ones.
                        AddBtn(acc, true);
                        Func.SystemLogger(LogStatus.INFO, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnAccountUpdate] (Group) Account=" + acc.Account + " AccountName=" + acc.AccountName + " LoginID=" + acc.LoginID + " Status=" + acc.Status + "");
                        // The shown-account list is touched only when a default account is
                        // configured. With an empty default, the list keeps whatever ChangeAccount
                        // last put in it.
                        if(default_BrokerAccount != "")
                        {
                            // The key is built as "BrokerID-Account", the same shape used for
                            // accountMap keys and the button-selection strings. For example,
                            // broker "B1" and account "100" give "B1-100".
                            string checkAcc = acc.BrokerID + "-" + acc.Account;
                            // Traced case: with default "B1-100" and group accounts B1-100 and
                            // B1-200, the list ends holding B1-100 and not B1-200. Each change,
                            // and only a change, sends one tooltip refresh.
                            if(checkAcc == default_BrokerAccount)
                            {
                                // The Contains check stops duplicates and avoids sending a tooltip
                                // message when nothing changed.
                                if (!Common.dict_groupID_showAcc[groupID].Contains(checkAcc))
                                {
                                    Common.dict_groupID_showAcc[groupID].Add(checkAcc);
                                    Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                }
                                    
                            }
                            else
                            {
                                // Any other account in this loop is taken out of the shown list
                                // for groupID. After this pass, the default is the only
                                // group-panel account that can remain shown.
                                if(Common.dict_groupID_showAcc[groupID].Contains(checkAcc))
                                {
                                    Common.dict_groupID_showAcc[groupID].Remove(checkAcc);
                                    Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                // The trade-button broadcast is sent only while this control is visible; a hidden
                // bar leaves the trade buttons as they were.
                if (this.Visibility == Visibility.Visible)
                {
                    // The trade buttons are disabled only when both panels are empty; one button
                    // in either panel is enough to enable them.
                    if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                    {
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_DisableTradeButtons");
                    }
                    else
                    {
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_EnableTradeButtons");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 移除無關的Account
        /// <summary>
        /// Prunes the shared data collections down to accounts still in Common.accountMap. It
        /// compares each row's "BrokerID-Account" key with the map's keys. Rows of unknown accounts
        /// are removed; nothing is added.
        /// </summary>
        private void AccoutMapRemove()
        {
            try
            {
                // Each loop walks a ToList copy, which is what lets Remove run on the live
                // collection inside the loop without breaking its enumerator.
                foreach (PositionData data in Common.positionDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(data.BrokerID + "-" + data.Account))
                    {
                        Common.positionDatas.Remove(data);
                    }
                }
                // The same check is applied to a second position collection; both have to be
                // pruned, or one view would keep showing rows for a removed account.
                foreach (PositionData data in Common.positionDatas2.ToList())
                {
                    if (!Common.accountMap.ContainsKey(data.BrokerID + "-" + data.Account))
                    {
                        Common.positionDatas2.Remove(data);
                    }
                }
                foreach (ExerciseData data in Common.exerciseDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(data.BrokerID + "-" + data.Account))
                    {
                        Common.exerciseDatas.Remove(data);
                    }
                }
                // Common.marginData is pruned here, while ClearAccountButton empties it outright.
                foreach (MarginData data in Common.marginData.ToList())
                {
                    if (!Common.accountMap.ContainsKey(data.BrokerID + "-" + data.Account))
                    {
                        Common.marginData.Remove(data);
                    }
                }
                // This is the last collection pruned. An exception in any earlier loop reaches the
                // single catch and skips every loop after it.
                foreach (ClosedPositionData data in Common.closedPositionSummary.ToList())
                {
                    if (!Common.accountMap.ContainsKey(data.BrokerID + "-" + data.Account))
                    {
                        Common.closedPositionSummary.Remove(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 重建AccountButton
        /// <summary>
        /// Rebuilds only the individual-account panel from Common.accountMap. Only accounts whose
        /// Status renders as "2" get a button. It runs the same default-account upkeep of the shown
        /// list and the same trade-button broadcast as ReBulidAccountButton_Group.
        /// </summary>
        private void ReBulidAccountButton()
        {
            try
            {
                // The box visibility is computed right after this clear, so only the group panel's
                // buttons can count at this point.
                wrapPanel.Children.Clear();
                if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                {
                    checkBox_all.Visibility = Visibility.Collapsed;
                }
                else
                {
                    checkBox_all.Visibility = Visibility.Visible;
                }
                //正常版
                foreach (string key in Common.accountMap.Keys.ToList())
                {
                    try
                    {
                        ADIAccount acc = Common.accountMap[key];
                        // Status is compared as text. An account with any other status gets no
                        // button and, because the default-account block is inside this if, also
                        // leaves the shown list unchanged.
                        if (acc.Status.ToString() == "2")
                        {
                            // The false argument marks an individual-account button, unlike the
                            // true passed in the group rebuild.
                            AddBtn(acc, false);
                            Func.SystemLogger(LogStatus.INFO, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnAccountUpdate] Account=" + acc.Account + " AccountName=" + acc.AccountName + " LoginID=" + acc.LoginID + " Status=" + acc.Status + "");
                            if (default_BrokerAccount != "")
                            {
                                string checkAcc = acc.BrokerID + "-" + acc.Account;
                                // For example, with default "B1-100", B1-100 is added if missing
                                // and every other active account is removed if listed, each change
                                // sending one tooltip refresh.
                                if (checkAcc == default_BrokerAccount)
                                {
                                    if (!Common.dict_groupID_showAcc[groupID].Contains(checkAcc))
                                    {
                                        Common.dict_groupID_showAcc[groupID].Add(checkAcc);
                                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                    }

                                }
                                else
                                {
                                    if (Common.dict_groupID_showAcc[groupID].Contains(checkAcc))
                                    {
                                        Common.dict_groupID_showAcc[groupID].Remove(checkAcc);
                                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                // This is the same visibility-gated enable or disable rule as the group rebuild,
                // so whichever rebuild runs last decides the trade-button state.
                if (this.Visibility == Visibility.Visible)
                {
                    if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                    {
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_DisableTradeButtons");
                    }
                    else
                    {
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_EnableTradeButtons");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Entry point for framework messages. Group is turned into a string and matched against
        /// fixed names; any other name falls through and does nothing. A null Group throws on
        /// ToString and is caught and logged by the outer catch. MsgData differs by case: a string
        /// for the ChangeAccount cases, and a list of group id, value text and "BrokerID-Account"
        /// for the PL, MVO and MVS cases.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                
                string strGrp = Group.ToString();

                switch (strGrp)
                {
                    // Fills in product names that were blank when the report rows were created.
                    // Rows whose ProductName is not the empty string, including null, are left as
                    // they are.
                    case "TCoreAPI_OnSymbolLookupUpdate":
                        {
                            // Walks list_all_report rather than reportDatas, and then the group
                            // reports; each is copied with ToList before looping.
                            foreach (ReportData data in Common.list_all_report.ToList())
                            {
                                if(data.ProductName == "")
                                {
                                    data.ProductName = TCoreAPI.Util.GetSymbolName(data.Symbol);
                                }
                            }
                            foreach (ReportData data in Common.groupReportDatas.ToList())
                            {
                                if (data.ProductName == "")
                                {
                                    data.ProductName = TCoreAPI.Util.GetSymbolName(data.Symbol);
                                }
                            }
                        }
                        break;
                    // Replays individual-account reports. The work runs on a new MTA thread, so
                    // the caller does not wait for the whole replay.
                    case "OrderManager_ListType":
                        {
                            Thread thread = new Thread(() =>
                            {
                                try
                                {
                                    // Dispatcher.Invoke is synchronous: the clears finish on the
                                    // UI thread before the replay loop starts, so replayed reports
                                    // are never wiped by a late clear.
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            Common.reportDatas.Clear();
                                            Common.list_all_report.Clear();
                                            Common.dict_reportData.Clear();
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    // Every stored report is sent again at ContextIdle priority,
                                    // which lets the UI handle input and rendering between rows.
                                    // The group reports are not replayed here.
                                    foreach (RPTExecutionReport data in Common.reportMap.Values)
                                    {
                                        SendMessageToUC2(data, true, DispatcherPriority.ContextIdle);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            });
                            thread.SetApartmentState(ApartmentState.MTA);
                            thread.Start();
                        }
                        break;
                    // The three reload cases call their loaders directly on the thread that sent
                    // the message, with no new thread.
                    case "ReloadPositionData":
                        {
                            GetPositionData();
                        }
                        break;
                    case "ReloadMarginData":
                        {
                            GetMarginData();
                        }
                        break;
                    case "ReloadClosedPositionData":
                        {
                            GetClosedPositionData();
                        }
                        break;
                    // Like OrderManager_ListType, but it also clears and replays the group
                    // reports. The group reports are sent with an extra argument of 1.
                    case "OrderComponentReady":
                        {
                            Thread thread = new Thread(() =>
                            {
                                try
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            Common.reportDatas.Clear();
                                            Common.list_all_report.Clear();
                                            Common.dict_reportData.Clear();

                                            Common.groupReportDatas.Clear();
                                            Common.dict_groupReportData.Clear();
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    // The individual reports are replayed before the group
                                    // reports, so group rows are queued after the individual ones.
                                    foreach (RPTExecutionReport data in Common.reportMap.Values)
                                    {
                                        SendMessageToUC2(data, true, DispatcherPriority.ContextIdle);
                                    }
                                    foreach (RPTExecutionReport data in Common.groupReportMap.Values)
                                    {
                                        SendMessageToUC2(data, true, DispatcherPriority.ContextIdle, 1);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            });
                            thread.SetApartmentState(ApartmentState.MTA);
                            thread.Start();
                        }
                        break;
                    // Sets one account's position P&L. MsgData must be a List<string> of [group
                    // id, P&L text, "BrokerID-Account"]. A wrong type or a shorter list throws and
                    // is caught by this case's own catch.
                    case "OrderManager_ChangeAccountPositionPL":
                        {
                            try
                            {
                                List<string> list = (List<string>)MsgData;
                                string group_id = list[0];
                                string pl_str = list[1];
                                string broker_acc = list[2];
                                decimal position_pl;
                                position_pl = 0;
                                // The TryParse result is ignored: text that does not parse sets
                                // position_pl to 0, and that 0 is stored and shown.
                                decimal.TryParse(pl_str, out position_pl);
                                
                                // The value is stored per group id before any margin row is looked
                                // at, so it is kept even if no margin row matches.
                                Common.m_dict_AccPL[group_id] = position_pl;

                                // The matching margin rows are counted first, to tell an account
                                // with one margin row from one with rows in several currencies.
                                int checkCount = 0;
                                foreach (MarginData marginData in Common.marginData)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                    {
                                        checkCount += 1;
                                    }
                                }
                                // With more than one row, every row in the base currency is
                                // updated and each one sends its own update message. If none of
                                // the rows is in the base currency, only the dictionary changes.
                                if(checkCount > 1)
                                {
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                                            {
                                                // The "N" format uses the current culture. For
                                                // example, 1234.5 becomes "1,234.50" under en-US.
                                                marginData.OpenTradeEquity = position_pl.ToString("N");
                                                Func.SendMessage(this, MessageType.Global, group_id, "OrderManager_AccountMarginUpdate");
                                            }
                                        }
                                    }
                                } else
                                {
                                    // With zero or one matching row, the first match is updated
                                    // and the loop stops. With no match, no message is sent.
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            marginData.OpenTradeEquity = position_pl.ToString("N");
                                            Func.SendMessage(this, MessageType.Global, group_id, "OrderManager_AccountMarginUpdate");
                                            break;
                                        }
                                    }
                                }
                               
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;

                    // Same flow as the position P&L case, but it writes m_dict_AccPLFuture and
                    // OpenTradeEquityFuture, so the two P&L figures are kept apart.
                    case "OrderManager_ChangeAccountPositionPLFuture":
                        {
                            try
                            {
                                List<string> list = (List<string>)MsgData;
                                string group_id = list[0];
                                string pl_str = list[1];
                                string broker_acc = list[2];

                                decimal position_pl;
                                position_pl = 0;
                                // Unparsable text becomes 0 here too, and that 0 is written to
                                // both the dictionary and the margin row.
                                decimal.TryParse(pl_str, out position_pl);

                                Common.m_dict_AccPLFuture[group_id] = position_pl;

                                int checkCount = 0;
                                foreach (MarginData marginData in Common.marginData)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                    {
                                        checkCount += 1;
                                    }
                                }
                                // Several rows for one account: only the base-currency rows take
                                // the value, each followed by its own update message.
                                if (checkCount > 1)
                                {
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                                            {
                                                marginData.OpenTradeEquityFuture = position_pl.ToString("N");
                                                Func.SendMessage(this, MessageType.Global, group_id, "OrderManager_AccountMarginUpdate");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            marginData.OpenTradeEquityFuture = position_pl.ToString("N");
                                            Func.SendMessage(this, MessageType.Global, group_id, "OrderManager_AccountMarginUpdate");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;

                    // Sets the selection for a group. Before the change it clears every position's
                    // IsFilter flag and the symbol filter list, so a new selection never inherits
                    // a symbol filter. A null MsgData leaves both strings empty, which unchecks
                    // every button that has a non-empty Tag.
                    case "OrderManager_ChangeAccountByGroupID":
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [OnFrameworkMessageEx] Group=OrderManager_ChangeAccountByGroupID MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                            string broker_acc = "";
                            string group_id = "";
                            if (MsgData != null)
                            {
                                // "group,accounts" is split on the first comma: the first item is
                                // the group and the rest stay joined as the comma-separated
                                // account list. Without a comma the whole text is taken as the
                                // account and group_id stays empty, which makes ChangeAccount use
                                // the static groupID.
                                if (MsgData.ToString().IndexOf(",") >= 0)
                                {
                                    // For example, "G1,B1-100,B1-200" gives group_id "G1" and
                                    // broker_acc "B1-100,B1-200". A trailing comma as in "G1,"
                                    // gives an empty broker_acc.
                                    string[] split = MsgData.ToString().Split(',');
                                    group_id = split[0];
                                    broker_acc = string.Join(",", split.Skip(1));
                                }
                                else
                                {
                                    broker_acc = MsgData.ToString();
                                }
                            }
                            // Only positionDatas has its filter flags cleared; positionDatas2 is
                            // not touched.
                            foreach (PositionData item in Common.positionDatas)
                            {
                                item.IsFilter = false;
                            }
                            Common.list_filter_position_symbol.Clear();
                            ChangeAccount(broker_acc, group_id);
                        }
                        break;
                    // Selects accounts for the default groupID. Unlike the by-group case, it
                    // leaves the position filters alone and does nothing at all when MsgData is
                    // null.
                    case "OrderManager_ChangeAccount":
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [OnFrameworkMessageEx] Group=OrderManager_ChangeAccount MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                            string broker_acc = "";
                            string group_id = "";
                            if (MsgData != null)
                            {
                                broker_acc = MsgData.ToString();
                                ChangeAccount(broker_acc, group_id);
                            }
                        }
                        break;
                    // Sets one account's MVO value, with the same MsgData layout and row-count
                    // rule as the P&L cases. This case sends no margin-update message, so the UI
                    // picks up the new value only through later refreshes or the row itself.
                    case "OrderManager_ChangeAccountMVO":
                        {
                            try
                            {
                                List<string> list = (List<string>)MsgData;
                                string group_id = list[0];
                                string pl_str = list[1];
                                string broker_acc = list[2];
                                decimal pl;
                                pl = 0;
                                // Text that does not parse turns into 0 and is stored as such.
                                decimal.TryParse(pl_str, out pl);
                                
                                Common.m_dict_AccMVO[group_id] = pl;
                              

                                int checkCount = 0;
                                foreach (MarginData marginData in Common.marginData)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                    {
                                        checkCount += 1;
                                    }
                                }
                                // If any currency row of the account exists more than once, only
                                // base-currency rows are written; otherwise the first matching row
                                // is.
                                if (checkCount > 1)
                                {
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                                            {
                                                marginData.MVO = pl.ToString("N");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            marginData.MVO = pl.ToString("N");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;
                    // Mirrors the MVO case but writes m_dict_AccMVS and the row's
                    // StockMarketValue. Like MVO, it sends no update message.
                    case "OrderManager_ChangeAccountMVS":
                        {
                            try
                            {
                                List<string> list = (List<string>)MsgData;
                                string group_id = list[0];
                                string pl_str = list[1];
                                string broker_acc = list[2];
                                decimal pl;
                                pl = 0;
                                // On a failed parse, pl is 0, and that is what gets written.
                                decimal.TryParse(pl_str, out pl);
                                
                                Common.m_dict_AccMVS[group_id] = pl;
                               

                                int checkCount = 0;
                                foreach (MarginData marginData in Common.marginData)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                    {
                                        checkCount += 1;
                                    }
                                }
                                // The rule is the same as before: several rows for the account
                                // means only base-currency rows change.
                                if (checkCount > 1)
                                {
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                                            {
                                                marginData.StockMarketValue = pl.ToString("N");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (MarginData marginData in Common.marginData)
                                    {
                                        if (marginData.BrokerID + "-" + marginData.Account == broker_acc)
                                        {
                                            marginData.StockMarketValue = pl.ToString("N");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies an account selection. broker_acc is a comma-separated list of account keys or
        /// group keys. group_id picks the shown-account list to rewrite, and an empty group_id
        /// means the static groupID. The steps run in a fixed order: check the buttons, reset the
        /// target list, expand and add the selected accounts, and broadcast a refresh for that
        /// group followed by a position update.
        /// </summary>
        private void ChangeAccount(string broker_acc, string group_id)
        {
            try
            {
                foreach (ToggleButton toggleButton in wrapPanel.Children)
                {
                    // Tag is matched against the comma-separated items; a Tag of null throws and
                    // the catch below ends the whole change.
                    toggleButton.IsChecked = broker_acc.Split(',').Contains(toggleButton.Tag.ToString()) ? true : false;
                }
                // The group panel uses the same exact string match, so a group button is checked
                // when its key itself is in the list.
                foreach (ToggleButton toggleButton in wrapPanel_Group.Children)
                {
                    toggleButton.IsChecked = broker_acc.Split(',').Contains(toggleButton.Tag.ToString()) ? true : false;
                }
                // An existing list for the group is emptied rather than replaced, so other holders
                // of the same list object see the change.
                if (group_id != "")
                {
                    if (Common.dict_groupID_showAcc.ContainsKey(group_id))
                    {
                        Common.dict_groupID_showAcc[group_id].Clear();
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        // A list stored under the empty key is moved to the new group id as the
                        // same object, and the empty key is removed. That list is not cleared, so
                        // its old entries stay and the accounts added below are merged in.
                        if (Common.dict_groupID_showAcc.ContainsKey(""))
                        {
                            Common.dict_groupID_showAcc[group_id] = Common.dict_groupID_showAcc[""];
                            Common.dict_groupID_showAcc.Remove("");
                        }
                        else
                        {
                            var newList = new List<string>();
                            Common.dict_groupID_showAcc[group_id] = newList;
                        }
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }
                else
                {
                    // With no group id given, the static groupID's list is cleared or created.
                    // This guarantees the later indexing by groupID finds a key.
                    if (Common.dict_groupID_showAcc.ContainsKey(groupID))
                    {
                        Common.dict_groupID_showAcc[groupID].Clear();
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        var newList = new List<string>();
                        Common.dict_groupID_showAcc[groupID] = newList;
                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }
                // An empty selection leaves the target list empty after the reset above, but the
                // refresh messages below are still sent.
                if (broker_acc != "")
                {
                    var list = new List<string>();
                    foreach (string brokerAccount in broker_acc.Split(','))
                    {
                        // A selected item that is a key of accountGroupDetail is expanded into its
                        // member accounts. For example, ["B1:100","B2:200"] becomes "B1-100" and
                        // "B2-200". Entries without a colon are skipped, and anything after a
                        // second colon is ignored.
                        if (Common.accountGroupDetail.ContainsKey(brokerAccount))
                        {
                            List<string> list_baa = Common.accountGroupDetail[brokerAccount];
                            foreach (string baa in list_baa)
                            {
                                string[] b_a = baa.Split(':');
                                if (b_a.Length > 1)
                                {
                                    string bb = b_a[0];
                                    string aa = b_a[1];
                                    list.Add(bb + "-" + aa);
                                }
                            }
                        }
                        else
                        {
                            // An item that is not a group key is added exactly as given, so a
                            // plain "B1-100" passes through unchanged.
                            list.Add(brokerAccount);
                        }
                    }

                    
                    // The adds are de-duplicated, so an account reached both directly and through
                    // a group appears only once. Each new entry sends its own tooltip refresh.
                    foreach (string ba in list)
                    {
                        if (group_id != "")
                        {
                            if (!Common.dict_groupID_showAcc[group_id].Contains(ba))
                            {
                                Common.dict_groupID_showAcc[group_id].Add(ba);
                                Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }

                        }
                        else
                        {
                            if (!Common.dict_groupID_showAcc[groupID].Contains(ba))
                            {
                                Common.dict_groupID_showAcc[groupID].Add(ba);
                                Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                    }
                }

                // The refresh goes out with the same group id whose list was just rebuilt.
                // OrderManager_UpdatePosition is sent after it for either branch.
                if (group_id != "")
                {
                    Func.SystemLogger(LogStatus.INFO, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [OnFrameworkMessageEx] dict_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[group_id].ToArray()));
                    Func.SendMessage(this, MessageType.Global, group_id, "OrderManager_RefreshData");
                }
                else
                {
                    Func.SystemLogger(LogStatus.INFO, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [OnFrameworkMessageEx] dict_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[groupID].ToArray()));
                    Func.SendMessage(this, MessageType.Global, groupID, "OrderManager_RefreshData");
                }

                Func.SendMessage(this, MessageType.Global, null, "OrderManager_UpdatePosition");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
