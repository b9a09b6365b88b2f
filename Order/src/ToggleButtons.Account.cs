/*
 * Turns each account callback of the trade API into updates of the shared maps and lists in
 * Common, the callback's data type choosing the branch and its itemCount rows being read one by
 * one with TradeAPI.GetAccountData. The account and group maps are rebuilt from empty on each
 * update. An account-list update then calls the button rebuild, AccoutMapRemove and the three
 * queries in turn. Margin and position rows are gathered before their manager methods run, and
 * closed positions replace the account's previous rows. Any exception in a callback is logged
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using TCTradeWrapperAPILib;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        // The controls InitializeComponent (ToggleButtons.Messages.cs) builds in code.
        private bool _contentLoaded;
        private CheckBox checkBox_all;
        private WrapPanel wrapPanel;
        private WrapPanel wrapPanel_Group;

        /// <summary>
        /// The trade API's account data: the account list (1) and group accounts (31) rebuild the
        /// buttons, then the shown accounts' positions, margin and closed positions are queried;
        /// the answers to those queries (6 or 10, 5, 12) fill the position, margin and
        /// closed-position lists. Runs on the UI thread.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            // Invoke is synchronous, so the API's calling thread waits until the UI thread has
            // finished this handler.
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    switch (dataType)
                    {
                        case (int)I4Framework.Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                            // Cleared first so accounts missing from the new list disappear; the
                            // key is BrokerID-Account, and a duplicate key keeps the last row
                            // read.
                            Common.accountMap.Clear();
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIAccount acc = new ADIAccount();
                                TradeAPI.GetAccountData(dataType, i, "", acc);
                                Common.accountMap[acc.BrokerID + "-" + acc.Account] = acc;
                            }
                            // The buttons and maps are settled before the three queries are sent.
                            ReBulidAccountButton();
                            AccoutMapRemove();
                            GetPositionData();
                            GetMarginData();
                            GetClosedPositionData();
                            break;
                        case (int)I4Framework.Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNTGROUP:
                            // Both group maps are cleared together so a group's entry and its
                            // member list stay in step under the same BrokerID-Account key.
                            Common.accountGroupMap.Clear();
                            Common.accountGroupDetail.Clear();
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIAccount acc = new ADIAccount();
                                TradeAPI.GetAccountData(dataType, i, "", acc);
                                List<string> members = new List<string>();
                                // A group with no sub-accounts still gets an entry, with an empty
                                // member list.
                                for (int j = 0; j < acc.GetSubAccountCount(); j++)
                                {
                                    members.Add(acc.GetSubAccountData(j));
                                }
                                Common.accountGroupMap[acc.BrokerID + "-" + acc.Account] = acc;
                                Common.accountGroupDetail[acc.BrokerID + "-" + acc.Account] = members;
                            }
                            ReBulidAccountButton_Group();
                            break;
                        case 5:
                            // All rows are read before ManagerMargin runs, since the base-currency
                            // check needs the whole list.
                            List<ADIMargin> list_margin = new List<ADIMargin>();
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIMargin margin = new ADIMargin();
                                TradeAPI.GetAccountData(dataType, i, AccMask, margin);
                                list_margin.Add(margin);
                            }
                            // An account with a base-currency row lists only that row.
                            ManagerMargin(ref list_margin, list_margin.Any(m => m.CurrencyToClient == Common.BaseCurrencyString), itemCount);
                            break;
                        case (int)I4Framework.Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_SYMBOL_POSITION:
                        case 10:
                            // Both position data types share this path: ManagerPosition20 gets the
                            // raw count and mask first, then ManagerPosition gets the symbols,
                            // where list_symbol[i] is the symbol of row i.
                            ManagerPosition20(itemCount, AccMask, dataType);
                            List<string> list_symbol = new List<string>();
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIPosition position = new ADIPosition();
                                TradeAPI.GetAccountData(dataType, i, AccMask, position);
                                list_symbol.Add(position.Symbol);
                            }
                            ManagerPosition(list_symbol, itemCount, AccMask, dataType);
                            break;
                        case 12:
                            // The account's closed-position query is marked finished before its
                            // rows are replaced.
                            list_doingQueryClosedPosition.Remove(AccMask);
                            // Rows are matched on BrokerID-Account, so AccMask must have that
                            // form; an answer with zero items leaves the account with no closed
                            // rows.
                            Common.closedPositionDatas.RemoveAll(d => d.BrokerID + "-" + d.Account == AccMask);
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIClosedPosition closed = new ADIClosedPosition();
                                TradeAPI.GetAccountData(dataType, i, AccMask, closed);
                                // Example: a Fee of 12345000000000 becomes 1234.5 and shows as
                                // 1,234.50 under an English culture; Tax is not formatted with
                                // "N", so it keeps its plain decimal text; a price of
                                // long.MinValue shows as "-".
                                Common.closedPositionDatas.Add(new ClosedPositionData
                                {
                                    BrokerID = closed.BrokerID,
                                    Account = closed.Account,
                                    AccountName = closed.AccountName,
                                    BrokerName = TCoreAPI.Util.GetBrokerName(closed.BrokerID),
                                    Symbol = closed.Symbol,
                                    // Amounts are scaled by 10^10, as the positions' are.
                                    CloseProfitByDate = ((decimal)closed.CloseProfitByDate / 10000000000).ToString("N"),
                                    CloseProfitByTrade = ((decimal)closed.CloseProfitByTrade / 10000000000).ToString("N"),
                                    Fee = ((decimal)closed.Fee / 10000000000).ToString("N"),
                                    Tax = ((decimal)closed.Tax / 10000000000).ToString(),
                                    OpenPrice = closed.OpenPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(closed.Symbol, closed.OpenPrice),
                                    ClosePrice = closed.ClosePrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(closed.Symbol, closed.ClosePrice),
                                    LongLots = closed.LongLots,
                                    ShortLots = closed.ShortLots,
                                });
                            }
                            // The summary is built only after every row of the account has been
                            // added, and OrderManager is told to refresh afterwards.
                            CreateClosedPositionSummary(AccMask);
                            Func.SendMessage(this, I4Framework.Define.MessageType.OrderManager, null, "OrderManager_RefreshClosedPositionData");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure stops the remaining steps of that callback; the message carries
                    // the thread id and stack trace.
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
    }
}
