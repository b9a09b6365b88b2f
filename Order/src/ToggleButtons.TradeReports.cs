/*
 * Merges queried account data into the shared static caches on Common and then tells the order
 * manager through Func.SendMessage what changed. ManagerMargin turns each raw margin record into
 * display strings on a reused or new MarginData. It then marks which base-currency rows belong to
 * accounts holding other currencies. ManagerPosition20 pulls position rows one index at a time
 * from TradeAPI, skips blank and closed ones, builds a PositionData per open row and fills
 * per-position caches before forwarding it through SendMessageToUC4. ManagerPosition and
 * ManagerExerciseStatus prune or replace one account's rows, selected by an AccMask string
 * compared with BrokerID + "-" + Account. SetReportFilter queues a filter call on this control's
 * dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Xaml;
using System.Windows.Controls.Primitives;
using System.Net.Sockets;
using System.Diagnostics;
using TCoreAPI;
using I4Framework;
using TCTradeWrapperAPILib;
using Xceed.Wpf.Toolkit;
using NewOrderBox;
using Newtonsoft.Json;


namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        
        #region ManagerMargin
        /// <summary>
        /// Rebuilds the margin view from one batch of records. Each record updates the MarginData
        /// that matches its broker, account, client currency and system currency, or creates a new
        /// one. The list is passed by ref but is only read here. A non-negative itemCount sends one
        /// update message per record and a reload message at the end. A negative itemCount sends
        /// neither, and only -200 opens the failure window.
        /// </summary>
        private void ManagerMargin(ref List<ADIMargin> list_margin, bool hasBaseCurrency, int itemCount)
        {
            // The outer catch only covers the multi-currency pass and the final messages, because
            // each record below has its own try.
            try
            {
                // Each record runs inside its own try, so a record that throws is logged and the
                // loop moves on to the next one.
                foreach (ADIMargin st_margin in list_margin)
                {
                    try
                    {
                        MarginData mData = null;
                        // Linear search on all four identifying fields. The first match is reused,
                        // so repeating a query overwrites the same object instead of adding a
                        // duplicate row.
                        foreach (MarginData md in Common.marginData)
                        {
                            if (md.BrokerID == st_margin.BrokerID && md.Account == st_margin.Account
                                && md.CurrencyToClient == st_margin.CurrencyToClient
                                && md.CurrencyToSystem == st_margin.CurrencyToSystem)
                            {
                                mData = md;
                                break;
                            }
                        }
                        if (mData == null)
                        {
                            // Only name, login, broker and account are seeded here. The blank
                            // strings are placeholders that the formatted fields below overwrite.
                            mData = new MarginData(st_margin.AccountName, st_margin.LoginID, st_margin.BrokerID, st_margin.Account,
                                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                                "");
                            mData.CurrencyToClient = st_margin.CurrencyToClient;
                            try
                            {
                                // When hasBaseCurrency is false, every new entry joins the list.
                                // When it is true, only entries whose client currency equals
                                // Common.BaseCurrencyString join it. For example, with base "USD",
                                // a new "JPY" entry stays out of the list but still gets its
                                // dictionary key on the next step.
                                if (!hasBaseCurrency || mData.CurrencyToClient == Common.BaseCurrencyString)
                                {
                                    Common.marginData.Add(mData);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                        #region margin key management
                        // The key runs from broker to account to client currency to system
                        // currency, for example "B1-100-USD-USD". It is written for every record,
                        // whether or not the object was added to Common.marginData, and the
                        // multi-currency pass below scans these keys.
                        Common.dict_marginData[st_margin.BrokerID + "-" + st_margin.Account + "-" + st_margin.CurrencyToClient + "-" + st_margin.CurrencyToSystem] = mData;                        
                        #endregion

                        // Typed fields come straight from the record. long.MinValue in any of them
                        // means "no value" and is shown as "-" further down.
                        long BeginningBalance = st_margin.BeginningBalance;
                        long PreCredit = st_margin.PreCredit;                        
                        long PreMortgage = st_margin.PreMortgage;
                        long Mortgage = st_margin.Mortgage;
                        long Deposit = st_margin.Deposit;
                        long Withdraw = st_margin.Withdraw;
                        long EndingBalance = st_margin.EndingBalance;
                        long GrossPL = st_margin.GrossPL;
                        long GrossOptionPL = 0;
                        // Values without a typed property are read as strings. long.TryParse
                        // leaves 0 when the item is missing or not numeric, so these fields fall
                        // back to zero rather than to the "-" marker.
                        long.TryParse(st_margin.GetItemData("GrossOptionPL"), out GrossOptionPL);
                        long Commissions = 0;
                        long.TryParse(st_margin.GetItemData("Commissions"), out Commissions);
                        long CurrMargin = st_margin.CurrMargin;
                        long FrozenMargin = st_margin.FrozenMargin;
                        long FrozenCommission = st_margin.FrozenCommission;
                        long OptionPremium = st_margin.OptionPremium;
                        long FrozenCash = st_margin.FrozenCash;
                        long Credit = st_margin.Credit;
                        long ExcessEquity = st_margin.ExcessEquity;
                        long ReserveBalance = st_margin.ReserveBalance;
                        long WithdrawQuota = st_margin.WithdrawQuota;
                        long PreMargin = st_margin.PreMargin;
                        long CashIn = st_margin.CashIn;
                        long DeliveryMargin = st_margin.DeliveryMargin;
                        long OTEnPL = 0;
                        long.TryParse(st_margin.GetItemData("OTEnPL"), out OTEnPL);
                        if (GrossPL != long.MinValue)//快照有GrossPL值就無需找OTEnPL, 快照本身會直接給下去
                        {
                            // Zeroing here means the scaled OTEnPL shows 0.00 unless the
                            // account-level OTEnPL cache supplies a value further down.
                            OTEnPL = 0;
                        }
                        long TotalEquity = st_margin.TotalEquity;
                        // These fund-mortgage and special-product figures exist only as item
                        // strings. They start at 0 and stay 0 when parsing fails.
                        long PreFundMortgageIn = 0;
                        long PreFundMortgageOut = 0;
                        long FundMortgageIn = 0;
                        long FundMortgageOut = 0;
                        long FundMortgageAvailable = 0;
                        long MortgageableFund = 0;
                        long SpecProductMargin = 0;
                        long SpecProductFrozenMargin = 0;
                        long SpecProductCommission = 0;
                        long SpecProductFrozenCommission = 0;
                        long SpecProductPositionProfit = 0;
                        long SpecProductCloseProfit = 0;
                        long SpecProductPositionProfitByAlg = 0;
                        long SpecProductExchangeMargin = 0;
                        long.TryParse(st_margin.GetItemData("PreFundMortgageIn"), out PreFundMortgageIn);
                        long.TryParse(st_margin.GetItemData("PreFundMortgageOut"), out PreFundMortgageOut);
                        long.TryParse(st_margin.GetItemData("FundMortgageIn"), out FundMortgageIn);
                        long.TryParse(st_margin.GetItemData("FundMortgageOut"), out FundMortgageOut);
                        long.TryParse(st_margin.GetItemData("FundMortgageAvailable"), out FundMortgageAvailable);
                        long.TryParse(st_margin.GetItemData("MortgageableFund"), out MortgageableFund);
                        long.TryParse(st_margin.GetItemData("SpecProductMargin"), out SpecProductMargin);
                        long.TryParse(st_margin.GetItemData("SpecProductFrozenMargin"), out SpecProductFrozenMargin);
                        long.TryParse(st_margin.GetItemData("SpecProductCommission"), out SpecProductCommission);
                        long.TryParse(st_margin.GetItemData("SpecProductFrozenCommission"), out SpecProductFrozenCommission);
                        long.TryParse(st_margin.GetItemData("SpecProductPositionProfit"), out SpecProductPositionProfit);
                        long.TryParse(st_margin.GetItemData("SpecProductCloseProfit"), out SpecProductCloseProfit);
                        long.TryParse(st_margin.GetItemData("SpecProductPositionProfitByAlg"), out SpecProductPositionProfitByAlg);
                        long.TryParse(st_margin.GetItemData("SpecProductExchangeMargin"), out SpecProductExchangeMargin);

                        string CurrencyToClient = st_margin.CurrencyToClient;
                        string CurrencyToSystem = st_margin.CurrencyToSystem;
                        // Both currencies are copied onto the object on every pass, including the
                        // client currency already set on a new entry.
                        mData.CurrencyToClient = CurrencyToClient;
                        mData.CurrencyToSystem = CurrencyToSystem;

                        // Raw amounts are integers scaled by 1,000,000. For example,
                        // 12,345,678,900 becomes 12,345.6789 and is formatted with "N" using the
                        // current culture's default decimals, typically giving "12,345.68".
                        mData.BeginningBalance = BeginningBalance == long.MinValue ? "-" : ((decimal)BeginningBalance / 1000000).ToString("N");
                        mData.PreCredit = PreCredit == long.MinValue ? "-" : ((decimal)PreCredit / 1000000).ToString("N");
                        mData.PreMortgage = PreMortgage == long.MinValue ? "-" : ((decimal)PreMortgage / 1000000).ToString("N");
                        mData.Mortgage = Mortgage == long.MinValue ? "-" : ((decimal)Mortgage / 1000000).ToString("N");
                        mData.Deposit = Deposit == long.MinValue ? "-" : ((decimal)Deposit / 1000000).ToString("N");
                        mData.Withdraw = Withdraw == long.MinValue ? "-" : ((decimal)Withdraw / 1000000).ToString("N");
                        mData.EndingBalance = EndingBalance == long.MinValue ? "-" : ((decimal)EndingBalance / 1000000).ToString("N");
                        mData.GrossPL = GrossPL == long.MinValue ? "-" : ((decimal)GrossPL / 1000000).ToString("N");
                        mData.GrossOptionPL = GrossOptionPL == long.MinValue ? "-" : ((decimal)GrossOptionPL / 1000000).ToString("N");
                        mData.Commission = Commissions == long.MinValue ? "-" : ((decimal)Commissions / 1000000).ToString("N");
                        mData.CurrMargin = CurrMargin == long.MinValue ? "-" : ((decimal)CurrMargin / 1000000).ToString("N");
                        mData.FrozenMargin = FrozenMargin == long.MinValue ? "-" : ((decimal)FrozenMargin / 1000000).ToString("N");
                        mData.FrozenCommission = FrozenCommission == long.MinValue ? "-" : ((decimal)FrozenCommission / 1000000).ToString("N");
                        mData.OptionPremium = OptionPremium == long.MinValue ? "-" : ((decimal)OptionPremium / 1000000).ToString("N");
                        mData.FrozenCash = FrozenCash == long.MinValue ? "-" : ((decimal)FrozenCash / 1000000).ToString("N");
                        mData.Credit = Credit == long.MinValue ? "-" : ((decimal)Credit / 1000000).ToString("N");
                        mData.ReserveBalance = ReserveBalance == long.MinValue ? "-" : ((decimal)ReserveBalance / 1000000).ToString("N");
                        mData.WithdrawQuota = WithdrawQuota == long.MinValue ? "-" : ((decimal)WithdrawQuota / 1000000).ToString("N");
                        mData.PreMargin = PreMargin == long.MinValue ? "-" : ((decimal)PreMargin / 1000000).ToString("N");
                        mData.CashIn = CashIn == long.MinValue ? "-" : ((decimal)CashIn / 1000000).ToString("N");
                        mData.OTEnPL = OTEnPL == long.MinValue ? "-" : ((decimal)OTEnPL / 1000000).ToString("N");
                        mData.DeliveryMargin = DeliveryMargin == long.MinValue ? "-" : ((decimal)DeliveryMargin / 1000000).ToString("N");
                        // ExcessEquity and TotalEquity land in the _Query properties, not in
                        // fields with the same names as the locals.
                        mData.ExcessEquity_Query = ExcessEquity == long.MinValue ? "-" : ((decimal)ExcessEquity / 1000000).ToString("N");
                        mData.Dynamic_Query = TotalEquity == long.MinValue ? "-" : ((decimal)TotalEquity / 1000000).ToString("N");

                        // This group has no long.MinValue check. A missing item has already parsed
                        // to 0 and shows as a formatted zero.
                        mData.PreFundMortgageIn = ((decimal)PreFundMortgageIn / 1000000).ToString("N");
                        mData.PreFundMortgageOut = ((decimal)PreFundMortgageOut / 1000000).ToString("N");
                        mData.FundMortgageIn = ((decimal)FundMortgageIn / 1000000).ToString("N");
                        mData.FundMortgageOut = ((decimal)FundMortgageOut / 1000000).ToString("N");
                        mData.FundMortgageAvailable = ((decimal)FundMortgageAvailable / 1000000).ToString("N");
                        mData.MortgageableFund = ((decimal)MortgageableFund / 1000000).ToString("N");
                        mData.SpecProductMargin = ((decimal)SpecProductMargin / 1000000).ToString("N");
                        mData.SpecProductFrozenMargin = ((decimal)SpecProductFrozenMargin / 1000000).ToString("N");
                        mData.SpecProductCommission = ((decimal)SpecProductCommission / 1000000).ToString("N");
                        mData.SpecProductFrozenCommission = ((decimal)SpecProductFrozenCommission / 1000000).ToString("N");
                        mData.SpecProductPositionProfit = ((decimal)SpecProductPositionProfit / 1000000).ToString("N");
                        mData.SpecProductCloseProfit = ((decimal)SpecProductCloseProfit / 1000000).ToString("N");
                        mData.SpecProductPositionProfitByAlg = ((decimal)SpecProductPositionProfitByAlg / 1000000).ToString("N");
                        mData.SpecProductExchangeMargin = ((decimal)SpecProductExchangeMargin / 1000000).ToString("N");

                        // Account-level caches are keyed only by broker, account and system
                        // currency. Every client-currency row of the same account and system
                        // currency therefore gets the same figure, and it replaces the scaled
                        // OTEnPL set above.
                        if (GrossPL != long.MinValue && Common.m_dict_AccOTEnPL.ContainsKey(mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem))
                        {
                            var price = Common.m_dict_AccOTEnPL[mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem];
                            mData.OTEnPL = price.ToString("N");
                        }
                        // OpenTradeEquity and OpenTradeEquityFuture change only when their cache
                        // has an entry. Otherwise they keep whatever the object already held.
                        if (Common.m_dict_AccPL.ContainsKey(mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem))
                        {
                            var price = Common.m_dict_AccPL[mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem];
                            mData.OpenTradeEquity = price.ToString("N");
                        }
                        if (Common.m_dict_AccPLFuture.ContainsKey(mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem))
                        {
                            var price = Common.m_dict_AccPLFuture[mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem];
                            mData.OpenTradeEquityFuture = price.ToString("N");
                        }
                        // Unlike the open-trade equity fields, MVO and StockMarketValue are always
                        // written, and fall back to a formatted zero when no cache entry exists.
                        decimal mvo = 0;
                        if (Common.m_dict_AccMVO.ContainsKey(mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem))
                        {
                            mvo = Common.m_dict_AccMVO[mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem];
                        }
                        mData.MVO = mvo.ToString("N");
                        decimal mvs = 0;
                        if (Common.m_dict_AccMVS.ContainsKey(mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem))
                        {
                            mvs = Common.m_dict_AccMVS[mData.BrokerID + "-" + mData.Account + "-" + mData.CurrencyToSystem];
                        }
                        mData.StockMarketValue = mvs.ToString("N");
                        // The per-record message identifies the row by broker, account and client
                        // currency only. The system currency is not part of it.
                        if (itemCount >= 0)
                        {
                            Func.SendMessage(this, Define.MessageType.OrderManager, st_margin.BrokerID + "-" + st_margin.Account + "-" + st_margin.CurrencyToClient,
                                "OrderManager_AccountMarginUpdate");
                        }
                    }
                    catch (Exception xx)
                    {
                        Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + xx.Message + Environment.NewLine + xx.StackTrace);
                    }
                }

                // This pass covers the whole list, not just this batch. A base-currency row is
                // marked Visible when some key for the same broker and account lacks the
                // base-currency text anywhere in it. With base "USD", the key "B1-100-HKD-USD"
                // does not count because "USD" appears in it, while "B1-100-HKD-HKD" does.
                foreach (MarginData mData in Common.marginData)
                {

                    if (mData.CurrencyToClient == Common.BaseCurrencyString)
                    {
                        // ToList copies the keys, so other code changing the dictionary does not
                        // disturb this enumeration.
                        foreach (string acckey in Common.dict_marginData.Keys.ToList())
                        {
                            if (acckey.StartsWith(mData.BrokerID + "-" + mData.Account))
                            {
                                if (!acckey.Contains(Common.BaseCurrencyString))
                                {
                                    
                                    // The base-currency branch only ever sets Visible, so a row
                                    // made Visible earlier stays that way here.
                                    mData.MultipleCurrencyVisibility = Visibility.Visible;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Every row not in the base currency is collapsed outright.
                        mData.MultipleCurrencyVisibility = Visibility.Collapsed;
                    }
                }


                // The -200 case passes 4 as the message payload. Any other negative count ends
                // without a message.
                if (itemCount >= 0)
                {
                    Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_MarginReloadOK");
                }
                else
                {
                    if (itemCount == -200)
                    {
                        Func.SendMessage(this, Define.MessageType.OrderManager, 4, "OrderManager_ShowQueryMarginFailMsgWindow");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion


        #region TradeReport_2.TradePosition 2.0
        /// <summary>
        /// Reads itemCount position rows by index through TradeAPI.GetAccountData for the given
        /// dataType and AccMask, using a fresh ADIPosition each time. spread_list collects open
        /// symbols containing the markers "TC.F2", "TC.O2" or "TC.FO", and the sweep after the loop
        /// uses it to drop stale rows for this account from Common.list_all_position2. The reload
        /// messages at the end sit outside the main try, so they are sent even if the body throws.
        /// </summary>
        private void ManagerPosition20(int itemCount, string AccMask, int dataType)
        {
            try
            {
                string broker = "";
                string account = "";
                List<string> spread_list = new List<string>();


                // A zero or negative itemCount skips the loop. spread_list then stays empty, so
                // the sweep below clears every list_all_position2 row of this AccMask.
                for (int i = 0; i < itemCount; i++)
                {
                    try
                    {
                        ADIPosition oPosition = new ADIPosition();
                        TradeAPI.GetAccountData(dataType, i, AccMask, oPosition);
                        // The combination and self-close volumes exist only as item strings.
                        // TryParse leaves 0 when an item is missing, and the raw strings are kept
                        // for the debug line.
                        int CombLongPosition = 0;
                        int CombShortPosition = 0;
                        string StrCombLongPosition = oPosition.GetItemData("CombLongPosition");
                        string StrCombShortPosition = oPosition.GetItemData("CombShortPosition");
                        int.TryParse(StrCombLongPosition, out CombLongPosition);
                        int.TryParse(StrCombShortPosition, out CombShortPosition);
                        int LongSelfCloseVolume = 0;
                        int ShortSelfCloseVolume = 0;
                        string StrLongSelfCloseVolume = oPosition.GetItemData("LongSelfCloseVolume");
                        string StrShortSelfCloseVolume = oPosition.GetItemData("ShortSelfCloseVolume");
                        int.TryParse(StrLongSelfCloseVolume, out LongSelfCloseVolume);
                        int.TryParse(StrShortSelfCloseVolume, out ShortSelfCloseVolume);

                        // The raw row is logged before any filtering, so rows that are skipped
                        // below still appear in the debug log.
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                                    string.Format("Query Account={0},Symbol={1},Quantity={2},SumLongQty={3},SumShortQty={4},TodayLongQty={5},TodayShortQty={6},YdLongQty={7},YdShortQty={8},LongFrozen={9},ShortFrozen={10},Side={11},AvgPrice={12},UsedMargin={13},OpenPrice={14}," +
                                    "OpenCost={15},CombPosition={16},LongAvailable={17},ShortAvailable={18},CombLongPosiiton={19},CombShortPosition={20},LongAvgPrice={21},ShortAvgPrice={22},Lock_ExecFrozen={23},LongSelfCloseVolume={24},ShortSelfCloseVolume={25}",
                                    oPosition.Account, oPosition.Symbol, oPosition.Quantity, oPosition.SumLongQty, oPosition.SumShortQty, oPosition.TodayLongQty, oPosition.TodayShortQty,
                                    oPosition.YdLongQty, oPosition.YdShortQty, oPosition.LongFrozen, oPosition.ShortFrozen, oPosition.Side, oPosition.AvgPrice, oPosition.UsedMargin, oPosition.OpenPrice,
                                    oPosition.OpenCost, oPosition.CombPosition, oPosition.LongAvailable, oPosition.ShortAvailable, StrCombLongPosition, StrCombShortPosition,
                                    oPosition.LongAvgPrice, oPosition.ShortAvgPrice, oPosition.Lock_ExecFrozen, StrLongSelfCloseVolume, StrShortSelfCloseVolume));

                        broker = oPosition.BrokerID;
                        account = oPosition.Account;
                        // The empty-symbol check runs before any cache write. Such a row never
                        // reaches spread_list or SendMessageToUC4.
                        if (oPosition.Symbol == "")
                        {
                            //如果商品代碼為空，代表此筆是BLOCK
                            continue;
                        }

                        //==============================================================================================
                        //持倉數為0，且該商品是選擇權或期貨商品移除
                        if ((oPosition.Symbol.Contains("TC.F2") || oPosition.Symbol.Contains("TC.O2") || oPosition.Symbol.Contains("TC.FO")))
                        {
                            // A row counts as closed only when both summed sides are zero or
                            // negative. The first matching cached row is hidden and zeroed, and
                            // the queried row is skipped. Because it never enters spread_list, the
                            // sweep after the loop also removes it from list_all_position2.
                            if (oPosition.SumLongQty <= 0 && oPosition.SumShortQty <= 0)
                            {
                                foreach (PositionData pd in Common.list_all_position2.ToList())
                                {
                                    if (pd.Account == oPosition.Account && pd.Symbol == oPosition.Symbol)
                                    {
                                        pd.IsShow = false;
                                        pd.Qty = 0;
                                        pd.SumLongQty = 0;
                                        pd.SumShortQty = 0;
                                        // The market value is recomputed right after Qty and both
                                        // sums are zeroed.
                                        pd.CalcMarketValue();
                                        pd.TQty = 0;
                                        pd.YQty = 0;
                                        break;
                                    }
                                }
                                continue;
                            }
                        }
                        else
                        {
                            // Rows without the markers live in Common.list_all_position. A closed
                            // one is hidden and zeroed there but is not removed, since the sweep
                            // only covers list_all_position2.
                            if (oPosition.SumLongQty <= 0 && oPosition.SumShortQty <= 0)
                            {
                                foreach (PositionData pd in Common.list_all_position.ToList())
                                {
                                    if (pd.Account == oPosition.Account && pd.Symbol == oPosition.Symbol)
                                    {
                                        pd.IsShow = false;
                                        pd.Qty = 0;
                                        pd.SumLongQty = 0;
                                        pd.SumShortQty = 0;
                                        pd.CalcMarketValue();
                                        pd.TQty = 0;
                                        pd.YQty = 0;
                                        break;
                                    }
                                }
                                continue;
                            }
                        }

                        // Only marker symbols that survived the closed-row filter reach
                        // spread_list, which keeps their list_all_position2 rows through the
                        // sweep.
                        if (oPosition.Symbol.Contains("TC.F2") || oPosition.Symbol.Contains("TC.O2") || oPosition.Symbol.Contains("TC.FO"))
                        {
                            spread_list.Add(oPosition.Symbol);
                        }


                        //產品名稱
                        string productName = "";
                        // productName is always empty at this point, so the display name always
                        // comes from TCoreAPI.Util.
                        if (productName == "")
                        {
                            productName = TCoreAPI.Util.GetProductShowName(oPosition.Symbol);
                        }

                        #region Transact Time
                        string timeString = "";
                        try
                        {
                            // TransactTime is read as decimal digits hhmmss. For example, 93015
                            // gives (93015/10000)%100 = 9, (93015/100)%100 = 30 and 93015%100 =
                            // 15, which formats as "09:30:15".
                            timeString = String.Format("{0:00}:{1:00}:{2:00}", (oPosition.TransactTime / 10000) % 100, (oPosition.TransactTime / 100) % 100, oPosition.TransactTime % 100);
                        }
                        catch (Exception exc)
                        {
                            timeString = "";
                        }
                        #endregion

                        //(商品)最後交易日
                        string expirationdate = TCoreAPI.Util.GetExpirationDate(oPosition.Symbol);
                        string SpreadType = oPosition.GetItemData("SpreadType");
                        // A missing SpreadType item reads as "" and is stored as "0".
                        if (SpreadType == "")
                        {
                            SpreadType = "0";
                        }

                        // The decimals take long.MinValue, which decimal holds exactly, and are
                        // passed unchanged as the combination margins. In the PositionData built
                        // next, today's and yesterday's quantities are long minus short (5 long
                        // and 2 short give 3). Amounts are scaled by 10,000,000,000 and use ""
                        // rather than "-" for long.MinValue. Prices turn long.MinValue into 0, and
                        // the frozen amounts are cast to int.
                        decimal LongCombinationMargin = new decimal();
                        decimal ShortCombinationMargin = new decimal();
                        LongCombinationMargin = long.MinValue;
                        ShortCombinationMargin = long.MinValue;

                        //UI
                        PositionData pos = new PositionData(oPosition.Account,
                            productName,
                            oPosition.Side.ToString(),
                            oPosition.Quantity,
                            oPosition.TodayLongQty - oPosition.TodayShortQty,	//TodayQty
                            oPosition.YdLongQty - oPosition.YdShortQty,	//YdQty
                            oPosition.SumLongQty,	//SumLongQty
                            oPosition.SumShortQty,	//SumShortQty
                            oPosition.AvgPrice == long.MinValue ? 0 : oPosition.AvgPrice,
                            oPosition.LongAvgPrice == long.MinValue ? 0 : oPosition.LongAvgPrice,
                            oPosition.ShortAvgPrice == long.MinValue ? 0 : oPosition.ShortAvgPrice,
                            LongCombinationMargin,
                            ShortCombinationMargin,
                            oPosition.BrokerID,
                            oPosition.Symbol,
                            oPosition.SymbolA,	//SymbolA
                            oPosition.SymbolB,	//SymbolB
                            oPosition.CurrencyToSystem,
                            oPosition.AccountName,
                            oPosition.UsedMargin == long.MinValue ? "" : ((decimal)oPosition.UsedMargin / 10000000000).ToString("N"),
                            oPosition.FrozenMargin == long.MinValue ? "" : ((decimal)oPosition.FrozenMargin / 10000000000).ToString("N"),
                            oPosition.Commission == long.MinValue ? "" : ((decimal)oPosition.Commission / 10000000000).ToString("N"),
                            oPosition.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(oPosition.Symbol, oPosition.StrikePrice),
                            oPosition.CallPut,
                            oPosition.SettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(oPosition.Symbol, oPosition.SettlementPrice),
                            oPosition.PrevSettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(oPosition.Symbol, oPosition.PrevSettlementPrice),
                            "",	//BSInfo
                            "",	//spreadqty
                            "",	//MultiCurrencyAccountName
                            0	//MultiCurrencyMargin
                            , true, 0 //Delta
                            , oPosition.LongFrozen	//LongFrozen
                            , oPosition.ShortFrozen	//ShortFrozen
                            , oPosition.LongFrozenAmount == long.MinValue ? 0 : (int)oPosition.LongFrozenAmount
                            , oPosition.ShortFrozenAmount == long.MinValue ? 0 : (int)oPosition.ShortFrozenAmount
                            , oPosition.OpenVolume
                            , oPosition.CloseVolume
                            , oPosition.PositionCost == long.MinValue ? "" : ((decimal)oPosition.PositionCost / 10000000000).ToString("N")
                            , oPosition.OpenCost == long.MinValue ? "" : ((decimal)oPosition.OpenCost / 10000000000).ToString("N")
                            , oPosition.OpenAmount == long.MinValue ? "" : ((decimal)oPosition.OpenAmount / 10000000000).ToString("N")
                            , oPosition.CloseAmount == long.MinValue ? "" : ((decimal)oPosition.CloseAmount / 10000000000).ToString("N")
                            , oPosition.CloseProfitByDate == long.MinValue ? "" : ((decimal)oPosition.CloseProfitByDate / 10000000000).ToString("N")
                            , oPosition.CloseProfitByTrade == long.MinValue ? "" : ((decimal)oPosition.CloseProfitByTrade / 10000000000).ToString("N")
                            , oPosition.PreMargin == long.MinValue ? "" : ((decimal)oPosition.PreMargin / 10000000000).ToString("N")
                            , oPosition.FrozenCash == long.MinValue ? "" : ((decimal)oPosition.FrozenCash / 10000000000).ToString("N")
                            , oPosition.CashIn == long.MinValue ? "" : ((decimal)oPosition.CashIn / 10000000000).ToString("N")
                            , oPosition.StrikeFrozen
                            , oPosition.StrikeFrozenAmount == long.MinValue ? "" : ((decimal)oPosition.StrikeFrozenAmount / 10000000000).ToString("N")
                            , oPosition.AbandonFrozen
                            , CombLongPosition
                            , CombShortPosition
                            , oPosition.CombLongFrozen
                            , oPosition.CombShortFrozen
                            , oPosition.Covered
                            , oPosition.TodayLongQty	//持倉今日多部位
                            , oPosition.TodayShortQty	//持倉今日空部位
                            , oPosition.YdLongQty	//持倉昨日多部位
                            , oPosition.YdShortQty	//持倉昨日空部位
                            , oPosition.WorkingLong	//FMoreQTY減去OpenVolume真正剩時的可用多單部位
                            , oPosition.WorkingShort	//FMoreQTY減去OpenVolume真正剩時的可用空單部位
                            , timeString
                            , oPosition.Lock_ExecFrozen
                            , oPosition.LongAvailable
                            , oPosition.ShortAvailable
                            , oPosition.TdBuyQty
                            , oPosition.TdSellQty
                            , oPosition.TdTotalQty
                            , oPosition.OpenPrice == long.MinValue ? 0 : oPosition.OpenPrice
                            , oPosition.Exchange
                            , expirationdate
                            , SpreadType
                            , LongSelfCloseVolume
                            , ShortSelfCloseVolume
                            );

                        // Rows with Side 2 get a negative PositionCost: the formatted string is
                        // parsed back, negated by absolute value, and reformatted, so "1,234.50"
                        // becomes "-1,234.50". An empty cost fails to parse, and the value used is
                        // 0.
                        if (oPosition.Side == 2)
                        {
                            decimal Position_cost = new decimal();
                            decimal.TryParse(pos.PositionCost, out Position_cost);
                            pos.PositionCost = (-Math.Abs(Position_cost)).ToString("N");
                        }
                        // The client currency comes from the instrument's own info, not from the
                        // queried row.
                        pos.CurrencyToClient = TCoreAPI.Util.GetInstrumentInfo(oPosition.Symbol).Currency;

                        pos.dataobj = pos;

                        // Symbols starting "TC.F." or "TC.S." get a fixed delta of 1, printed with
                        // Common.frac_Delta decimals. With frac_Delta 2, the format is "{0:F2}"
                        // and the result is "1.00".
                        if (pos.Symbol.StartsWith("TC.F.") || pos.Symbol.StartsWith("TC.S."))
                        {
                            pos.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                        }

                        //加到Common，讓線上更新直接用key找到data
                        decimal decimalValueForCommonDict = 0;

                        if (decimal.TryParse(pos.UsedMargin, out decimalValueForCommonDict))
                        {
                            Common.m_dict_UsedMargin[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.FrozenMargin, out decimalValueForCommonDict))
                        {
                            Common.m_dict_FrozenMargin[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.Commission, out decimalValueForCommonDict))
                        {
                            Common.m_dict_Commission[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.OpenAmount, out decimalValueForCommonDict))
                        {
                            Common.m_dict_OpenAmount[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.CloseAmount, out decimalValueForCommonDict))
                        {
                            Common.m_dict_CloseAmount[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.CloseProfitByDate, out decimalValueForCommonDict))
                        {
                            Common.m_dict_CloseProfitByDate[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.CloseProfitByTrade, out decimalValueForCommonDict))
                        {
                            Common.m_dict_CloseProfitByTrade[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.PreMargin, out decimalValueForCommonDict))
                        {
                            Common.m_dict_PreMargin[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.FrozenCash, out decimalValueForCommonDict))
                        {
                            Common.m_dict_FrozenCash[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        if (decimal.TryParse(pos.CashIn, out decimalValueForCommonDict))
                        {
                            Common.m_dict_CashIn[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        // The integer counters below are copied without any parsing and overwrite
                        // their cache entries every time.
                        Common.m_dict_StrikeFrozen[pos.Account + pos.Symbol] = pos.StrikeFrozen;
                        if (decimal.TryParse(pos.StrikeFrozenAmount, out decimalValueForCommonDict))
                        {
                            Common.m_dict_StrikeFrozenAmount[pos.Account + pos.Symbol] = decimalValueForCommonDict;
                        }
                        Common.m_dict_AbandonFrozen[pos.Account + pos.Symbol] = pos.AbandonFrozen;
                        Common.m_dict_CombLongPosition[pos.Account + pos.Symbol] = pos.CombLongPosition;
                        Common.m_dict_CombShortPosition[pos.Account + pos.Symbol] = pos.CombShortPosition;
                        Common.m_dict_CombLongFrozen[pos.Account + pos.Symbol] = pos.CombLongFrozen;
                        Common.m_dict_CombShortFrozen[pos.Account + pos.Symbol] = pos.CombShortFrozen;

                        // The position row is sent on only after every cache above has been
                        // written. The queried row also holds the account's current quantities
                        // and prices, so it goes on as a real-time update too, which is what adds
                        // a new row to Common.list_all_position.
                        SendMessageToUC4(pos, false);
                        // This second call passes true, while the one above passes false, and both
                        // send the same row object.
                        SendMessageToUC4(pos, true);
                    }
                    catch (Exception ee)
                    {
                        // A failure in one row is logged and the loop continues with the next
                        // index.
                        Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ee.Message + Environment.NewLine + ee.StackTrace);
                    }
                }

                // The sweep works on a copy because it removes from the live list. Only rows of
                // this AccMask are touched, and any symbol not seen open in this query is zeroed,
                // hidden and removed.
                foreach (PositionData pd in Common.list_all_position2.ToList())
                {
                    //====Bugfix - Query user changed, old data still display====
                    if ((pd.BrokerID + "-" + pd.Account) == AccMask)
                    {
                        if (!spread_list.Contains(pd.Symbol))
                        {
                            pd.IsShow = false;
                            pd.Qty = 0;
                            pd.SumLongQty = 0;
                            pd.SumShortQty = 0;
                            pd.CalcMarketValue();
                            pd.TQty = 0;
                            pd.YQty = 0;
                            Common.list_all_position2.Remove(pd);
                        }
                    }
                }

                // The position update goes first, then a refresh with a null argument, then one
                // refresh per non-empty group key in Common.dict_groupID_showAcc.
                Func.SendMessage(this, Define.MessageType.OrderManager, "", "OrderManager_UpdatePosition");
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "(" + Thread.CurrentThread.ManagedThreadId + ") send message OrderManager_UpdatePosition");
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshPositionData");

                foreach (string key in Common.dict_groupID_showAcc.Keys)
                {
                    //multi group
                    if (key != "")
                    {
                        Func.SendMessage(this, Define.MessageType.OrderManager, key, "OrderManager_RefreshPositionData");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // This runs outside the try, so it still reports even when the body failed. The -200
            // case passes 5 as its payload.
            if (itemCount >= 0)
            {
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_PositionReloadOK");
            }
            else
            {
                if (itemCount == -200)
                {
                    Func.SendMessage(this, Define.MessageType.OrderManager, 5, "OrderManager_ShowQueryPositionFailMsgWindow");
                }
            }
        }
        #endregion

        #region TradeReport_4.Position
        /// <summary>
        /// Removes from Common.positionDatas every row of this AccMask whose symbol is missing from
        /// list_symbol. Each removed row has its quantities zeroed and its market value recomputed
        /// first. A removed row that was filtered triggers one filter message per row. Nothing is
        /// added here, and the loop works on a copy because rows are removed as it goes.
        /// </summary>
        private void ManagerPosition(List<string> list_symbol, int itemCount, string AccMask, int dataType = 0)
        {
            try
            {
                foreach (PositionData pos in Common.positionDatas.ToList())
                {
                    if (pos.BrokerID + "-" + pos.Account == AccMask)
                    {
                        if (!list_symbol.Contains(pos.Symbol))
                        {
                            //商品不在回資料的清單裡就把它移除掉
                            pos.Qty = 0;
                            pos.SumLongQty = 0;
                            pos.SumShortQty = 0;
                            pos.CalcMarketValue();
                            Common.positionDatas.Remove(pos);

                            if (pos.IsFilter)
                            {
                                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_FilterPositionSymbol");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion



        #region TradeReport_5.ExerciseStatus
        /// <summary>
        /// Replaces an account's exercise rows. Every row in Common.exerciseDatas whose broker and
        /// account match AccMask is removed, and then each new record is forwarded through
        /// SendMessageToExerciseStatus. Cast with ToList iterates a typed copy while the collection
        /// shrinks. The removal has its own catch, so a failure there is logged and the new records
        /// are still forwarded.
        /// </summary>
        private void ManagerExerciseStatus(List<ExerciseData> list_edata, int itemCount, string AccMask)
        {
            try
            {
                //先清掉舊資料
                try
                {
                    foreach (ExerciseData edata in Common.exerciseDatas.Cast<ExerciseData>().ToList())
                    {
                        if ((edata.BrokerID + "-" + edata.Account) == AccMask)
                        {
                            Common.exerciseDatas.Remove(edata);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                }

                foreach (ExerciseData edata in list_edata)
                {
                    SendMessageToExerciseStatus(edata);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Report filter
        /// <summary>
        /// Queues uc2.SetFilter(null, true, reportData) on this control's Dispatcher at the given
        /// priority and returns at once. Any exception is caught and logged on the dispatcher
        /// thread, so the caller never sees it.
        /// </summary>
        private void SetReportFilter(UserControl2 uc2, ReportData reportData, DispatcherPriority priority)
        {
            Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
            {
                try
                {
                    uc2.SetFilter(null, true, reportData);
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + e.Message + Environment.NewLine + e.StackTrace);
                }
            }));
        }
        #endregion
    }
}
