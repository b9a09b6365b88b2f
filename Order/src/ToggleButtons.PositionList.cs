/*
 * Keeps the order screen's shared position, margin, closed-position and exercise collections in
 * Common up to date for the accounts of the current groupID. Incoming position records are merged
 * into one of two list pairs, chosen by symbol. A real-time and a non-real-time record for the
 * same Account, Symbol and BrokerID each refresh a different set of fields on the stored entry.
 * Non-real-time records are also cached in list_all_position_temp, so a later real-time record for
 * a new key can take its descriptive fields from there. The query methods clear the group's old
 * rows and send UI loading messages. They then call TradeAPI.QueryAccountData once per shown
 * account with a numeric type code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;

namespace Order
{
    public partial class ToggleButtons : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Merges one position record into the shared lists, matching on the triple Account, Symbol
        /// and BrokerID. Records are never matched on the object reference. isRealTime decides
        /// which fields are copied and whether a new entry may be added. Any exception is logged
        /// with the thread id and stack trace and is not rethrown, so the caller never sees a
        /// failure.
        /// </summary>
        private void SendMessageToUC4(PositionData pdata, bool isRealTime)
        {
            try
            {
                int index = -1;

                Util.InstrumentInfo instrumentInfo;

                string pointValue;

                // Symbols containing any of these three markers go to list_all_position2 and
                // positionDatas2; every other symbol goes to list_all_position, positionDatas and
                // the temp cache.
                if (pdata.Symbol.Contains("TC.F2") || pdata.Symbol.Contains("TC.O2") || pdata.Symbol.Contains("TC.FO"))
                {
                    index = -1;
                    // Iterates a ToList copy, so the list may change during the loop without
                    // breaking the enumeration; every matching entry is updated, not only the
                    // first.
                    foreach (PositionData p in Common.list_all_position2.ToList())
                    {
                        if (pdata.Account == p.Account && pdata.Symbol == p.Symbol && pdata.BrokerID == p.BrokerID)
                        {
                            // This index is taken from positionDatas2, not from the list being
                            // scanned, and is reset before it is read again below.
                            index = Common.positionDatas2.IndexOf(p);
                            // Visibility and time are refreshed for every match, whichever mode
                            // the record came in.
                            p.IsShow = true;
                            p.Time = pdata.Time;
                            // In this symbol group only non-real-time records overwrite
                            // quantities, margins and prices; real-time records change just IsShow
                            // and Time here.
                            if (!isRealTime)
                            {
                                p.Product = pdata.Product;
                                p.Side = pdata.Side;
                                p.Qty = pdata.Qty;
                                p.SumLongQty = pdata.SumLongQty;
                                p.SumShortQty = pdata.SumShortQty;
                                p.TQty = pdata.TQty;
                                p.YQty = pdata.YQty;
                                p.TodayLongQty = pdata.TodayLongQty;
                                p.TodayShortQty = pdata.TodayShortQty;
                                p.YdLongQty = pdata.YdLongQty;
                                p.YdShortQty = pdata.YdShortQty;
                                p.UsedMargin = pdata.UsedMargin;
                                p.FrozenMargin = pdata.FrozenMargin;
                                p.AvgPrice = pdata.AvgPrice;
                                p.OpenPrice = pdata.OpenPrice;
                                p.LongAvgPrice = pdata.LongAvgPrice;
                                p.ShortAvgPrice = pdata.ShortAvgPrice;
                                // The three cost and value figures are recomputed from the fields
                                // copied just above, so they must run after the copies.
                                p.CalcOpenCost();
                                p.CalcPositionCost();
                                p.CalcMarketValue();
                                // Asks for a P/L recalculation keyed as BrokerID-Account, for
                                // example "B1-1001", once per matched entry.
                                I4Framework.Func.SendMessage(this, Define.MessageType.None, p.BrokerID + "-" + p.Account, "OrderManager_ReCalcPL");
                            }
                        }
                    }
                    // Second pass only answers whether any entry with the same key exists,
                    // stopping at the first hit.
                    index = -1;
                    foreach (PositionData p in Common.list_all_position2)
                    {
                        if (pdata.Account == p.Account && pdata.Symbol == p.Symbol && pdata.BrokerID == p.BrokerID)
                        {
                            index = Common.list_all_position2.IndexOf(p);
                            break;
                        }
                    }
                    // When no entry exists, the incoming object itself is stored, in either mode,
                    // so later updates for that key modify this same instance.
                    if (index < 0)
                    {
                        Common.list_all_position2.Add(pdata);
                    }
                }
                else
                {
                    // Regular symbols: the same key match over a ToList copy of list_all_position,
                    // with the work split between the two modes.
                    foreach (PositionData p in Common.list_all_position.ToList())
                    {
                        if (pdata.Account == p.Account && pdata.Symbol == p.Symbol && pdata.BrokerID == p.BrokerID)
                        {
                            index = Common.positionDatas.IndexOf(p);
                            p.IsShow = true;
                            p.Time = pdata.Time;
                            // Real-time records carry the fast-changing figures: quantities,
                            // average and open prices, frozen, working and available volumes, and
                            // today's traded and self-close volumes.
                            if (isRealTime)
                            {
                                p.YQty = pdata.YQty;
                                p.YdLongQty = pdata.YdLongQty;
                                p.YdShortQty = pdata.YdShortQty;

                                p.Side = pdata.Side;
                                p.Qty = pdata.Qty;
                                p.SumLongQty = pdata.SumLongQty;
                                p.SumShortQty = pdata.SumShortQty;
                                p.TQty = pdata.TQty;
                                p.YQty = pdata.YQty;
                                p.TodayLongQty = pdata.TodayLongQty;
                                p.TodayShortQty = pdata.TodayShortQty;
                                p.YdLongQty = pdata.YdLongQty;
                                p.YdShortQty = pdata.YdShortQty;
                                p.LongAvgPrice = pdata.LongAvgPrice;
                                p.ShortAvgPrice = pdata.ShortAvgPrice;
                                p.AvgPrice = pdata.AvgPrice;
                                p.OpenPrice = pdata.OpenPrice;
                                p.FrozenAmount = pdata.FrozenAmount;
                                p.LongFrozen = pdata.LongFrozen;
                                p.ShortFrozen = pdata.ShortFrozen;
                                p.Covered = pdata.Covered;
                                p.WorkingLong = pdata.WorkingLong;
                                p.WorkingShort = pdata.WorkingShort;
                                p.Lock_ExecFrozen = pdata.Lock_ExecFrozen;
                                p.LongAvailable = pdata.LongAvailable;
                                p.ShortAvailable = pdata.ShortAvailable;
                                p.TodayBuyQty = pdata.TodayBuyQty;
                                p.TodaySellQty = pdata.TodaySellQty;
                                p.TodayTotalQty = pdata.TodayTotalQty;
                                p.LongSelfCloseVolume = pdata.LongSelfCloseVolume;
                                p.ShortSelfCloseVolume = pdata.ShortSelfCloseVolume;
                                // Costs and market value are rebuilt from the new quantities and
                                // prices before the P/L recalculation message is sent.
                                p.CalcOpenCost();
                                p.CalcPositionCost();
                                p.CalcMarketValue();
                                I4Framework.Func.SendMessage(this, Define.MessageType.None, p.BrokerID + "-" + p.Account, "OrderManager_ReCalcPL");
                            }
                            else
                            {
                                // Non-real-time records carry the slower fields: product,
                                // commission, strike, call/put, margins, P/L, colours, amounts,
                                // close profits, cash and combination volumes. No recalculation or
                                // message follows them.
                                p.Product = pdata.Product;
                                p.Commission = pdata.Commission;
                                p.StrikePrice = pdata.StrikePrice;
                                p.CallPut = pdata.CallPut;
                                p.UsedMargin = pdata.UsedMargin;
                                p.FrozenMargin = pdata.FrozenMargin;
                                p.DayPL = pdata.DayPL;
                                p.OpenPL = pdata.OpenPL;
                                p.ColorSide = pdata.ColorSide;
                                p.ColorQty = pdata.ColorQty;
                                p.ColorAvgPrice = pdata.ColorAvgPrice;
                                p.PositionCost = pdata.PositionCost;
                                p.OpenAmount = pdata.OpenAmount;
                                p.CloseAmount = pdata.CloseAmount;
                                p.CloseProfitByDate = pdata.CloseProfitByDate;
                                p.CloseProfitByTrade = pdata.CloseProfitByTrade;
                                p.PreMargin = pdata.PreMargin;
                                p.FrozenCash = pdata.FrozenCash;
                                p.CashIn = pdata.CashIn;
                                p.StrikeFrozen = pdata.StrikeFrozen;
                                p.StrikeFrozenAmount = pdata.StrikeFrozenAmount;
                                p.AbandonFrozen = pdata.AbandonFrozen;
                                p.CombLongPosition = pdata.CombLongPosition;
                                p.CombShortPosition = pdata.CombShortPosition;
                                p.CombLongFrozen = pdata.CombLongFrozen;
                                p.CombShortFrozen = pdata.CombShortFrozen;
                            }
                        }
                    }
                    // Existence check against list_all_position, stopping at the first match.
                    index = -1;
                    foreach (PositionData p in Common.list_all_position)
                    {
                        if (pdata.Account == p.Account && pdata.Symbol == p.Symbol && pdata.BrokerID == p.BrokerID)
                        {
                            index = Common.list_all_position.IndexOf(p);
                            break;
                        }
                    }
                    // Only a real-time record can create a new entry in list_all_position. A
                    // non-real-time record for an unknown key never appears there and is only
                    // cached below.
                    if (index < 0 && isRealTime)
                    {
                        Common.list_all_position.Add(pdata);
                        // pdata is already in the list, so filling its descriptive fields from the
                        // first matching cached record also updates the stored entry. With no
                        // cached match, those fields keep whatever pdata arrived with.
                        foreach (PositionData p in Common.list_all_position_temp)
                        {
                            if (pdata.Account == p.Account && pdata.Symbol == p.Symbol && pdata.BrokerID == p.BrokerID)
                            {
                                pdata.Product = p.Product;
                                pdata.Commission = p.Commission;
                                pdata.StrikePrice = p.StrikePrice;
                                pdata.CallPut = p.CallPut;
                                pdata.UsedMargin = p.UsedMargin;
                                pdata.FrozenMargin = p.FrozenMargin;
                                pdata.DayPL = p.DayPL;
                                pdata.OpenPL = p.OpenPL;
                                pdata.ColorSide = p.ColorSide;
                                pdata.ColorQty = p.ColorQty;
                                pdata.ColorAvgPrice = p.ColorAvgPrice;
                                pdata.PositionCost = p.PositionCost;
                                pdata.OpenAmount = p.OpenAmount;
                                pdata.CloseAmount = p.CloseAmount;
                                pdata.CloseProfitByDate = p.CloseProfitByDate;
                                pdata.CloseProfitByTrade = p.CloseProfitByTrade;
                                pdata.PreMargin = p.PreMargin;
                                pdata.FrozenCash = p.FrozenCash;
                                pdata.CashIn = p.CashIn;
                                pdata.StrikeFrozen = p.StrikeFrozen;
                                pdata.StrikeFrozenAmount = p.StrikeFrozenAmount;
                                pdata.AbandonFrozen = p.AbandonFrozen;
                                pdata.CombLongPosition = p.CombLongPosition;
                                pdata.CombShortPosition = p.CombShortPosition;
                                pdata.CombLongFrozen = p.CombLongFrozen;
                                pdata.CombShortFrozen = p.CombShortFrozen;
                                break;
                            }
                        }
                    }
                    // Each non-real-time record replaces the first cached record with the same
                    // key, so the cache holds the latest descriptive data for later real-time
                    // arrivals.
                    if (!isRealTime)
                    {
                        int index2 = -1;
                        foreach (PositionData p in Common.list_all_position_temp)
                        {
                            if (pdata.Account == p.Account && pdata.Symbol == p.Symbol && pdata.BrokerID == p.BrokerID)
                            {
                                index2 = Common.list_all_position_temp.IndexOf(p);
                                break;
                            }
                        }
                        if (index2 >= 0)
                        {
                            // The old entry is removed and the new one is appended, so a refreshed
                            // key moves to the end of the cache.
                            Common.list_all_position_temp.RemoveAt(index2);
                        }
                        Common.list_all_position_temp.Add(pdata);

                    }
                }

                // Runs for both symbol groups after the merge and looks up the instrument by the
                // incoming symbol.
                instrumentInfo = Util.GetInstrumentInfo(pdata.Symbol);
                pointValue = instrumentInfo.PointValue;
                // With an empty point value, DayPL and OpenPL are set to long.MinValue and their
                // colours to 0. This changes pdata only, so a stored entry that pdata was merged
                // into keeps its own values.
                if (pointValue == "")
                {
                    pdata.DayPL = long.MinValue;
                    pdata.ColorDayPL = 0;
                    pdata.OpenPL = long.MinValue;
                    pdata.ColorOpenPL = 0;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] {
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Records one exercise entry. Nothing is looked up first, so the index stays -1 and every
        /// call inserts. Duplicates are kept.
        /// </summary>
        private void SendMessageToExerciseStatus(ExerciseData edata)
        {
            try
            {
                
                int index = -1;
                
                if (index < 0)
                {
                    // Inserting at position 0 keeps the newest exercise entry first in
                    // exerciseDatas.
                    Common.exerciseDatas.Insert(0, edata);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] {
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Maps a strategy number string to a localized name from resources, with two numbers per
        /// key: 1/3, 2/4, 5/12, 6/11, 7/10 and 8/9. For example, "12" returns the text of
        /// Strategy.k02. Any other value, including null, returns the empty string.
        /// </summary>
        public static string GetStrategyName(string strategyNo)
        {
            string StrategyName = "";
            switch (strategyNo)
            {
                case "1":
                case "3":
                    StrategyName = I4Framework.Func.GetResource("Strategy.k00", "").ToString();
                    break;
                case "2":
                case "4":
                    StrategyName = I4Framework.Func.GetResource("Strategy.k01", "").ToString();
                    break;
                case "5":
                case "12":
                    StrategyName = I4Framework.Func.GetResource("Strategy.k02", "").ToString();
                    break;
                case "6":
                case "11":
                    StrategyName = I4Framework.Func.GetResource("Strategy.k03", "").ToString();
                    break;
                case "7":
                case "10":
                    StrategyName = I4Framework.Func.GetResource("Strategy.k04", "").ToString();
                    break;
                case "8":
                case "9":
                    StrategyName = I4Framework.Func.GetResource("Strategy.k05", "").ToString();
                    break;
            }

            return StrategyName;
        }
        private void SendMessageToUC5(PositionData pdata)
        {
            
        }

        /// <summary>
        /// Starts a closed-position reload for the current groupID. It empties both closed-position
        /// collections, shows the loading state and sends one query of type 12 per shown account.
        /// </summary>
        private void GetClosedPositionData()
        {
            try
            {
                // Both collections are cleared before any query is sent, so the screen never mixes
                // old and new closed positions.
                Common.closedPositionDatas.Clear();
                Common.closedPositionSummary.Clear();
                // 通知畫面更新Closed Position 查詢中
                I4Framework.Func.SendMessage(this, Define.MessageType.None, null, System.Windows.Threading.DispatcherPriority.Normal, "OrderManager_ShowLoadingClosedPosition");

                // Debug logging only: writes every known group id, then the active one, so a
                // failed dictionary lookup below can be traced.
                foreach (string key in Common.dict_groupID_showAcc.Keys)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                        "(" + Thread.CurrentThread.ManagedThreadId + ") [GetClosedPosition] g_id="+key });
                }
                I4Framework.Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                    "(" + Thread.CurrentThread.ManagedThreadId + ") [GetClosedPosition] groupID=" + groupID });
                // The group's account list is copied with ToList, so changes to it during the
                // queries do not break this loop.
                foreach (string broker_acc in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                        "(" + Thread.CurrentThread.ManagedThreadId + ") [GetClosedPosition] broker_acc=" + broker_acc });
                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                            "(" + Thread.CurrentThread.ManagedThreadId + ") [GetClosedPosition] key=" + key });
                        // A shown account is entries of the form BrokerID-Account. The first
                        // accountMap key that starts with it supplies the account object, and the
                        // break stops after one query per shown account.
                        if (key.StartsWith(broker_acc))
                        {
                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[key];
                            // The account is marked as pending in list_doingQueryClosedPosition
                            // before the query is sent.
                            list_doingQueryClosedPosition.Add(account.BrokerID + "-" + account.Account);
                            // Query type 12 is the closed-position request used by this method.
                            TradeAPI.QueryAccountData(12, account.BrokerID, account.Account);
                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                                "(" + Thread.CurrentThread.ManagedThreadId + ") [GetClosedPosition] "
                                +"QueryAccountData " + "BrokerID=" + account.BrokerID + " Account=" + account.Account });
                            break;
                        }
                    }
                }

                
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] {
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Starts a margin reload for the current groupID. It shows the loading state, drops the
        /// stored margin rows of each shown account that has an accountMap entry, and sends one
        /// query of type 5 for each such account.
        /// </summary>
        private void GetMarginData()
        {
            
            
            try
            {
                // 通知畫面下載Margin(1) 開始
                I4Framework.Func.SendMessage(this, Define.MessageType.None, null, System.Windows.Threading.DispatcherPriority.Normal, "OrderManager_ShowLoadingMargin");
                // 先清掉資料
                bool queryOk = false;
                // Same account resolution as the closed-position query: the first accountMap key
                // that starts with the shown BrokerID-Account is used.
                foreach (string broker_acc in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        if (key.StartsWith(broker_acc))
                        {
                            // marginData is read through Cast and copied with ToList, so rows can
                            // be removed from the original during the loop. Only rows whose
                            // BrokerID-Account equals the shown account are dropped.
                            foreach (MarginData m in Common.marginData.Cast<MarginData>().ToList())
                            {
                                if (m.BrokerID + "-" + m.Account == broker_acc)
                                {
                                    Common.marginData.Remove(m);
                                }
                            }
                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[key];
                            // Query type 5 requests margin data.
                            TradeAPI.QueryAccountData(5, account.BrokerID, account.Account);
                            queryOk = true;
                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                                "(" + Thread.CurrentThread.ManagedThreadId + ") [GetMarginData] "
                                +"QueryAccountData " + "BrokerID=" + account.BrokerID + " Account=" + account.Account });
                            break;
                        }
                    }
                }
                // 通知畫面下載Margin(2) 已下達 => 查無資料告知查詢已完成!
                if (!queryOk)
                {
                    // If no shown account matched any accountMap key, no query was sent. The
                    // reload-finished message is then posted at ContextIdle so the loading state
                    // still ends.
                    I4Framework.Func.SendMessage(this, Define.MessageType.None, null, System.Windows.Threading.DispatcherPriority.ContextIdle, "OrderManager_MarginReloadOK");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] {
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 要求庫存檔
        /// </summary>
        private void GetPositionData()
        {
            // Clears and re-queries positions for the current groupID. Stored rows of the group's
            // shown accounts are removed from all four position lists before the new queries go
            // out.
            try
            {
                // 先清掉同樣交易所的 且帳號符合的.
                foreach (PositionData p in Common.list_all_position.ToList()) {
                    // A row is removed when its BrokerID-Account, for example "B1-1001", is in the
                    // group's shown list; rows of other groups stay. Each loop runs over a ToList
                    // copy, so Remove is allowed inside it.
                    if (Common.dict_groupID_showAcc[groupID].Contains(p.BrokerID + "-" + p.Account)) {
                        Common.list_all_position.Remove(p);
                    }
                }
                // The same filter is applied to positionDatas, list_all_position2 and
                // positionDatas2. list_all_position_temp is not cleared, so cached descriptive
                // fields stay available to SendMessageToUC4.
                foreach (PositionData p in Common.positionDatas.ToList())
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(p.BrokerID + "-" + p.Account)) {
                        Common.positionDatas.Remove(p);
                    }
                }
                foreach (PositionData p in Common.list_all_position2.ToList())
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(p.BrokerID + "-" + p.Account)) {
                        Common.list_all_position2.Remove(p);
                    }
                }
                foreach (PositionData p in Common.positionDatas2.ToList())
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(p.BrokerID + "-" + p.Account)) {
                        Common.positionDatas2.Remove(p);
                    }
                }

                // 刷新畫面
                I4Framework.Func.SendMessage(this, Define.MessageType.None, null, "OrderManager_RefreshPositionData");

                // 通知畫面下載Position(1) 開始
                I4Framework.Func.SendMessage(this, Define.MessageType.None, null, System.Windows.Threading.DispatcherPriority.Normal, "OrderManager_ShowLoadingPosition");


                // queryOk records whether at least one query was sent, so the screen is told when
                // no reply is coming.
                bool queryOk = false;
                foreach (string broker_acc in Common.dict_groupID_showAcc[groupID].ToList()) {
                    // Resolves each shown account to the first accountMap key that starts with it,
                    // sends one query and stops.
                    foreach (string key in Common.accountMap.Keys.ToList()) {
                        if (key.StartsWith(broker_acc)) {
                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[key];
                            // Query type 6 is the default. When the QuerySumPositionOnly setting
                            // equals "1", type 10 is sent instead; any other value, including the
                            // default "0", keeps type 6.
                            int type = 6;
                            // The setting is read again for every account, so a change made during
                            // the loop applies to the remaining queries.
                            string useQuerySumPositionOnly = I4Framework.Func.GetAppGlobalPermanentData("QuerySumPositionOnly", "0", false);
                            if (useQuerySumPositionOnly == "1")
                            {
                                type = 10;
                            }
                            TradeAPI.QueryAccountData(type, account.BrokerID, account.Account);
                            queryOk = true;
                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                                "(" + Thread.CurrentThread.ManagedThreadId + ") [GetPositionData] "
                                +"QueryAccountData " + "BrokerID=" + account.BrokerID + " Account=" + account.Account
                                + " Type="+ type});
                            break;
                        }
                    }
                }



                // 通知畫面下載Position(2) 已下達 => 查無資料告知查詢已完成!
                if (!queryOk)
                {
                    // With no query sent, the position reload is reported finished at ContextIdle
                    // so the loading indicator still closes.
                    I4Framework.Func.SendMessage(this, Define.MessageType.None, null, System.Windows.Threading.DispatcherPriority.ContextIdle, "OrderManager_PositionReloadOK");
                    
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, including in the clean-up above, is only logged. The lists may then
                // be partly cleared with no query sent.
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] {
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
