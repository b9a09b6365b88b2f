/*
 * Keeps one live row of the position screen in step with incoming position reports and quote
 * updates. The constructor copies a report into the backing fields and derives names, costs,
 * available amount, days left and exercise hints. It runs before any PropertyChanged handler can
 * be attached. After that, setters drive the recalculation. A new trade price updates intrinsic
 * value and market value, which re-sums the whole account over the shared Common.list_all_position
 * and Common.marginData and publishes totals through Func.SendMessage. Day P/L, commission and
 * position cost feed net P/L and the percent strings, while strike and futures prices feed the
 * exercise hints and the in/out value.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Order
{
    /// <summary>
    /// Row model for one position on the order screen. Every setter compares first and returns
    /// early on an equal value, so PropertyChanged fires only on a real change. Several setters
    /// also recompute dependent values or notify related display and sort properties. The screen
    /// binds to those names as strings, so renaming a property means updating its Notify calls too.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Starts false, and the constructor never runs CalcMarketValue. A new row therefore shows
        /// "-" in DayPLString until a later price, visibility or previous-settlement change makes
        /// CalcMarketValue find a positive trade or reference price.
        /// </summary>
        private bool _HasPrice;
        /// <summary>
        /// Public, non-generic table created empty for each row. Its keys and values are untyped
        /// objects, so readers must cast what they take out.
        /// </summary>
        public System.Collections.Hashtable hash_reportid_qty = new System.Collections.Hashtable();
        private string _Account;
        private string _AccountName;
        /// <summary>
        /// Rows start visible. CalcMarketValue values hidden rows at 0, and CalcMVO leaves them out
        /// of the account totals.
        /// </summary>
        private bool _IsShow = true;
        /// <summary>
        /// Product and ProductName start as empty text rather than null, so the constructor's later
        /// string joins and its empty-name fallback always work on text.
        /// </summary>
        private string _Product = "";
        private string _ProductName = "";
        /// <summary>
        /// Filled from the fourth dot-separated part of the symbol in the constructor. It stays
        /// null for symbols with fewer parts.
        /// </summary>
        private string _Underlying;
        /// <summary>
        /// Holds the raw side code. The LongShort getter turns "1" and "2" into localized text and
        /// any other code into "".
        /// </summary>
        private string _LongShort;
        private int _Qty;
        private int _YQty;
        private int _TQty;
        /// <summary>
        /// The two summed quantities decide the sign of every net figure in this class. A row
        /// counts as short only when SumShortQty is larger than SumLongQty. Equal sums count as
        /// flat in QtyString and ColorQty, but as short in CalcPositionCost and ColorSide.
        /// </summary>
        private int _SumLongQty;
        private int _SumShortQty;
        /// <summary>
        /// Average and open prices are stored scaled by 10^10, and long.MinValue marks a missing
        /// price. The string getters turn that marker into "", and the cost calculations turn it
        /// into "-".
        /// </summary>
        private long _AvgPrice;
        private long _LongAvgPrice;
        private long _ShortAvgPrice;
        private long _OpenPrice;
        /// <summary>
        /// The P/L fields are decimals, but long.MinValue is still their "no value" marker. It is
        /// compared through the implicit long-to-decimal conversion, so only that exact value
        /// counts as missing.
        /// </summary>
        private decimal _OpenPL;
        /// <summary>
        /// Percent fields start as "-", so a new row shows a dash until the matching setter
        /// computes a value.
        /// </summary>
        private string _OpenPLPercent = "-";
        private decimal _DayPL;
        private string _DayPLPercent = "-";
        /// <summary>
        /// NetPL starts null and is written only by the DayPL and Commission setters. Sort_NetPL
        /// treats null as text that does not parse, so it sorts as 0.
        /// </summary>
        private string _NetPL;
        private string _NetPLPercent = "-";
        private bool _BtnEnable;
        private string _BrokerID;
        /// <summary>
        /// Numeric copy of the side code. The constructor fills it with int.Parse.
        /// </summary>
        private int _Side;
        private string _Symbol;
        private string _SymbolA;
        private string _SymbolB;
        private string _CurrencyToSystem;
        /// <summary>
        /// The exercise hints and UpdateInOutValue compare this as exactly "C" or "P". The
        /// TradingPrice setter lower-cases it first, so a lower-case "c" or "p" counts only there.
        /// </summary>
        private string _CallPut;
        /// <summary>
        /// Either eight digits in year, month, day order, or any text Convert.ToDateTime accepts
        /// under the current culture.
        /// </summary>
        private string _EndDate;
        private string _HV20;
        private string _IV;
        private string _BIV;
        private string _SIV;
        private string _PIV;
        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;
        private string _Rho;
        private int _BidVolume;
        private int _AskVolume;
        /// <summary>
        /// Strike kept as text. The TradingPrice setter treats null and "-" as "no strike" and then
        /// writes no intrinsic value.
        /// </summary>
        private string _StrikePrice;
        private string _Month;
        /// <summary>
        /// N-formatted intrinsic value. The TradingPrice setter writes it only for rows with a
        /// strike and a call or put code.
        /// </summary>
        private string _RealValue;
        private string _PositionCost;
        private string _TradingPrice;
        private string _UpperLimitPrice;
        private string _LowerLimitPrice;
        private string _ReferencePrice;
        private string _Change;
        private string _ChangePercent;
        /// <summary>
        /// N-formatted market value, or "-" when no value could be computed. CalcMVO parses it back
        /// from every row of the account.
        /// </summary>
        private string _MarketValue;
        private string _Bid;
        private string _Ask;
        /// <summary>
        /// Written only by the Mid setter. The Mid getter computes its result from Bid and Ask
        /// instead.
        /// </summary>
        private string _Mid;
        private string _Theory;
        private string _Liquidation;
        private string _PrevSettlementPrice;
        private string _SettlementPrice;
        private string _SettlementPriceChange;
        private string _SettlementPriceChangePercent;
        /// <summary>
        /// Set to "" by the constructor, so the Future column binds to empty text rather than null.
        /// </summary>
        private string _Future;
        private string _FutureName;
        private string _FutureTradingPrice;
        private string _FutureSettlementPrice;
        private string _FuturePrevSettlementPrice;
        private string _FutureChange;
        private string _FutureChangePercent;
        private string _UsedMargin;
        private string _FrozenMargin;
        private string _Commission;
        private string _PLMark;
        private string _PLTrading;
        private string _MarksChg;
        private string _MarksMargin;
        private string _IVChg;
        private string _SL;
        private string _TP;
        private string _CurrencyToClient;
        /// <summary>
        /// Colour codes are small integers. Cost and P/L colours use 1 for positive, 2 for negative
        /// and 0 for zero or unknown. ColorSide uses 3 and 4. The Mid and Theory colours take their
        /// value from Common.getColorType.
        /// </summary>
        private int _ColorTrade;
        private int _ColorUpper;
        private int _ColorLower;
        private int _ColorChange;
        private int _ColorValue;
        private int _ColorDayPL;
        private int _ColorOpenPL;
        private int _ColorNetPL;
        private int _ColorPositionCost;
        private int _ColorOpenCost;
        private int _ColorSide;
        private int _ColorQty;
        private int _ColorTheory;
        private int _ColorMid;
        private int _ColorBid;
        private int _ColorAsk;
        private int _ColorAvgPrice;
        private int _ColorSettlementPrice;
        private int _ColorFuture;
        /// <summary>
        /// The analysis flags start false in the constructor and change only through their setters.
        /// </summary>
        private bool _IsAnalysis;
        private bool _EnableAnalysis;
        /// <summary>
        /// Mirrors whether the IsFilter setter last added or removed this row's symbol in
        /// Common.list_filter_position_symbol.
        /// </summary>
        private bool _IsFilter;
        /// <summary>
        /// The constructor starts every row collapsed.
        /// </summary>
        private bool _IsExpand;
        private bool _IsDetail;
        private string _UID;
        /// <summary>
        /// An empty strategy number means no strategy. The constructor then sets Strategy to ""
        /// without a lookup.
        /// </summary>
        private string _StrategyNo;
        private string _Strategy;
        private string _GroupPrice;
        private int _GroupQty;
        /// <summary>
        /// Visible on summary rows and Hidden on detail rows. Unlike Collapsed, WPF's Hidden keeps
        /// the element's layout space.
        /// </summary>
        private Visibility _ExpanderVisibility;
        /// <summary>
        /// Four exercise hints. UpdateExerciseVisibility makes at most one of them visible at a
        /// time. All four stay collapsed on rows whose symbol does not start with "TC.O.", because
        /// that method returns before touching them.
        /// </summary>
        private Visibility _ExerciseVisibility1;
        private Visibility _ExerciseVisibility2;
        private Visibility _ExerciseVisibility3;
        private Visibility _ExerciseVisibility4;
        /// <summary>
        /// Near-expiry flag. It is visible while 0 to 6 days remain until the end date.
        /// </summary>
        private Visibility _TimeCloseVisibility;
        private string _SecurityName;
        /// <summary>
        /// Days from today's midnight to the end date. The constructor writes it, and
        /// UpdateExerciseVisibility writes it again for option rows.
        /// </summary>
        private int _LeftDay;
        private int _FrozenAmount;
        /// <summary>
        /// Cache that the AvailableAmount getter overwrites on every read. Its stored value is only
        /// as fresh as the last read or the constructor.
        /// </summary>
        private int _AvailableAmount;
        private int _LongFrozen;
        private int _ShortFrozen;
        private int _LongFrozenAmount;
        private int _ShortFrozenAmount;
        /// <summary>
        /// The volume, amount and cash fields from the report are copied as given. After that they
        /// are only stored and announced by their setters.
        /// </summary>
        private int _OpenVolume;
        private int _CloseVolume;
        private string _OpenAmount;
        private string _CloseAmount;
        private string _OpenCost;
        private string _CloseProfitByDate;
        private string _CloseProfitByTrade;
        private string _PreMargin;
        private string _FrozenCash;
        private string _CashIn;
        private int _StrikeFrozen;
        private string _StrikeFrozenAmount;
        private int _AbandonFrozen;
        private int _CombLongPosition;
        private int _CombShortPosition;
        private int _CombLongFrozen;
        private int _CombShortFrozen;
        private int _Covered;
        private int _TodayLongQty;
        private int _TodayShortQty;
        private int _YdLongQty;
        private int _YdShortQty;
        private int _WorkingLong;
        private int _WorkingShort;
        private string _Time;
        private string _Exchange;
        /// <summary>
        /// Built in the constructor from the symbol's second to fourth dot parts, or the whole
        /// symbol when it is shorter.
        /// </summary>
        private string _ProductType;
        /// <summary>
        /// "0", "" and null mean a plain instrument. Any other value makes the constructor build a
        /// spread label from resources and both legs.
        /// </summary>
        private string _SpreadType;
        /// <summary>
        /// Signed distance between the futures price and the strike, written only by
        /// UpdateInOutValue.
        /// </summary>
        private decimal _InOutValue;
        private int _LongSelfCloseVolume;
        private int _ShortSelfCloseVolume;
        private int _Lock_ExecFrozen;
        private int _LongAvailable;
        private int _ShortAvailable;
        private int _TodayBuyQty;
        private int _TodaySellQty;
        private int _TodayTotalQty;
        /// <summary>
        /// The constructor sets this to "0".
        /// </summary>
        private string _OptionStyle;
        /// <summary>
        /// Set by UpdateExerciseVisibility: 1 when the option is in the money against the futures
        /// price, 2 otherwise. It is also 2 when either the strike or the futures price is missing
        /// or zero. It stays 0 for symbols that do not start with "TC.O.".
        /// </summary>
        public int ValueType = 0; //1:Value, 2:Zero

        private object _dataobj;//資料來源  就是自已

        private object _QuoteData;  //自已的報價來源 為了要轉CALL用

        private object _QuoteDataGreeks;  //自已的greek報價來源 為了要轉CALL用

        #endregion

        /// <summary>
        /// Raised only through Notify. During the constructor no handler can be attached yet, so
        /// the few setters it calls fire no events.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged by name. Nothing is raised when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                // The row itself is the sender, so a handler can cast it back to PositionData to
                // read the new value.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// The close button is enabled when either side's summed quantity covers its available
        /// quantity and that available quantity is above zero. With LongAvailable = 3 and
        /// SumLongQty = 5 it is enabled. With LongAvailable = 0 it stays disabled for the long
        /// side, whatever the quantity. Callers are the setters of SumLongQty, SumShortQty, Qty,
        /// FrozenAmount, LongAvailable and ShortAvailable, plus the constructor.
        /// </summary>
        private void SetBtnEnable()
        {
            bool bValue = false;
            try
            {
                // The long side is tested first, and when it qualifies the short side is not
                // examined. For example, LongAvailable 2 with SumLongQty 1 fails here, and
                // ShortAvailable 4 with SumShortQty 4 then enables the button.
                if (SumLongQty >= LongAvailable && LongAvailable > 0)
                {
                    bValue = true;
                }
                else if (SumShortQty >= ShortAvailable && ShortAvailable > 0)
                {
                    bValue = true;
                }
                else
                {
                    bValue = false;
                }
            }
            catch (Exception ex)
            {

                // Only the stack trace is logged, not the exception message.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
            // Assigned outside the try, so a logged exception still leaves the button disabled,
            // because bValue starts false.
            BtnEnable = bValue;
        }

        /// <summary>
        /// Totals, for one "broker-account" key, the market value of visible option rows ("TC.O.")
        /// and stock rows ("TC.S") in Common.list_all_position. The totals go into
        /// Common.m_dict_AccMVO and m_dict_AccMVS under "broker-account-currency". A menu message
        /// is sent only when the stored value differs or the key is new.
        /// </summary>
        private void CalcMVO(string broker_acc)
        {
            try
            {
                // Counts the margin rows of this account. When an account has more than one
                // currency row, only the row whose CurrencyToClient equals the base currency
                // receives the summed totals.
                int accCount = 0;

                // The account key is BrokerID + "-" + Account, the same form CalcMarketValue
                // passes in. Margin rows and position rows must build it identically to match.
                foreach (MarginData mData in Common.marginData)
                {
                    if (mData.BrokerID + "-" + mData.Account == broker_acc)
                    {
                        accCount++;
                    }
                }

                // Each matching margin row is handled on its own and gets its own currency key.
                // With several rows, the rows that are not in the base currency keep dMVO and dMVS
                // at 0. That 0 is still stored and announced under their key.
                foreach (MarginData mData in Common.marginData)
                {
                    // Rows of other accounts are skipped before any totals are created or
                    // announced for them.
                    if (mData.BrokerID + "-" + mData.Account != broker_acc)
                        continue;

                    // Both totals restart at zero for each matching margin row, so two rows of one
                    // account never share a running sum.
                    decimal dMVO = 0; //選擇權
                    decimal dMVS = 0; //其它

                    // CurrencyToSystem wins. An empty one falls back to CurrencyToClient, and the
                    // result names both the dictionary key and the currency that position values
                    // are converted into.
                    string sCurrency = mData.CurrencyToSystem;
                    // Only an exactly empty string falls back. A null CurrencyToSystem stays null,
                    // and in the joins below it becomes an empty piece, so the dictionary key then
                    // ends in "-".
                    if (sCurrency == "")
                        sCurrency = mData.CurrencyToClient;

                    // accCount was counted over all of Common.marginData before this loop, so
                    // every matching row takes the same branch here.
                    if (accCount > 1)
                    {
                        // The account test repeats the one already made by the continue above, so
                        // only the currency comparison decides here. It compares CurrencyToClient
                        // with the base currency, not the resolved sCurrency.
                        if ((mData.BrokerID + "-" + mData.Account == broker_acc) && (mData.CurrencyToClient == Common.BaseCurrencyString))
                        {
                            // ToList takes a snapshot, so the loop does not enumerate the shared
                            // list directly while other code may change it.
                            foreach (PositionData pData in Common.list_all_position.ToList())
                            {
                                // "TC.O." rows count toward the option total. "TC.S" rows, with no
                                // trailing dot required, count toward the stock total. All other
                                // symbols are ignored.
                                if (pData.Symbol.StartsWith("TC.O."))
                                {
                                    // Account filter. Rows of other accounts in the shared list
                                    // add nothing to these totals.
                                    if (pData.BrokerID + "-" + pData.Account == broker_acc)
                                    {
                                        // Flat rows (both summed sides zero) and hidden rows add
                                        // nothing.
                                        if ((pData.SumLongQty != 0 || pData.SumShortQty != 0) && pData.IsShow == true)
                                        {
                                            decimal dmv = 0;
                                            // MarketValue holds N-formatted text. "-" or any
                                            // unparsable text adds 0 rather than failing.
                                            decimal.TryParse(pData.MarketValue, out dmv);
                                            // The rate is looked up as
                                            // "positionCurrency/accountCurrency", for example
                                            // "USD/TWD". It is applied only when the currencies
                                            // differ. An unparsable rate leaves the value
                                            // unconverted in its own currency. For example,
                                            // 1,000.00 at a rate of 30.5 adds 30,500 to the total.
                                            string sCurrencyToSystem = TCoreAPI.Util.GetCurrencyExchangeRate(pData.CurrencyToClient + "/" + sCurrency);//商品幣別換匯率
                                            if (sCurrency != pData.CurrencyToClient)//商品幣別不是系統幣別
                                            {
                                                decimal temp = 0;
                                                // When the rate text is empty or will not parse, the
                                                // multiplication is skipped. dmv then keeps its own
                                                // value and is added unconverted instead of being
                                                // dropped.
                                                if (decimal.TryParse(sCurrencyToSystem, out temp))
                                                {
                                                    dmv *= temp;
                                                }
                                            }
                                            // Example: two visible option rows of 1,000.00 and
                                            // -250.00 in the account currency give an option total
                                            // of 750.00.
                                            dMVO += dmv;
                                        }
                                    }
                                }
                                else if (pData.Symbol.StartsWith("TC.S"))
                                {
                                    // Stock rows use the same account, quantity and visibility
                                    // rules as option rows. The checks are nested here but admit
                                    // exactly the same rows.
                                    if (pData.BrokerID + "-" + pData.Account == broker_acc)
                                    {
                                        if (pData.SumLongQty != 0 || pData.SumShortQty != 0)
                                        {
                                            if (pData.IsShow == true)
                                            {
                                                decimal dmv = 0;
                                                decimal.TryParse(pData.MarketValue, out dmv);
                                                string sCurrencyToSystem = TCoreAPI.Util.GetCurrencyExchangeRate(pData.CurrencyToClient + "/" + sCurrency);//商品幣別換匯率
                                                if (sCurrency != pData.CurrencyToClient)//商品幣別不是系統幣別
                                                {
                                                    decimal temp = 0;
                                                    if (decimal.TryParse(sCurrencyToSystem, out temp))
                                                    {
                                                        dmv *= temp;
                                                    }
                                                }
                                                dMVS += dmv;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Single-row accounts take the same totals without the base-currency
                        // check.
                        if (mData.BrokerID + "-" + mData.Account == broker_acc)
                        {
                            // This single-row path also walks a ToList snapshot of the shared
                            // position list.
                            foreach (PositionData pData in Common.list_all_position.ToList())
                            {
                                if (pData.Symbol.StartsWith("TC.O."))
                                {
                                    if (pData.BrokerID + "-" + pData.Account == broker_acc)
                                    {
                                        // Same filters as the multi-currency path: the matching
                                        // account, a non-zero summed side, and a visible row.
                                        if ((pData.SumLongQty != 0 || pData.SumShortQty != 0) && pData.IsShow == true)
                                        {
                                            decimal dmv = 0;
                                            decimal.TryParse(pData.MarketValue, out dmv);
                                            // The rate is looked up for every counted row, but
                                            // applied only when the row's currency differs from
                                            // sCurrency.
                                            string sCurrencyToSystem = TCoreAPI.Util.GetCurrencyExchangeRate(pData.CurrencyToClient + "/" + sCurrency);//商品幣別換匯率
                                            if (sCurrency != pData.CurrencyToClient)//商品幣別不是系統幣別
                                            {
                                                decimal temp = 0;
                                                if (decimal.TryParse(sCurrencyToSystem, out temp))
                                                {
                                                    dmv *= temp;
                                                }
                                            }
                                            dMVO += dmv;
                                        }
                                    }
                                }
                                else if (pData.Symbol.StartsWith("TC.S"))
                                {
                                    if (pData.BrokerID + "-" + pData.Account == broker_acc)
                                    {
                                        // A stock row with both summed sides at zero adds nothing,
                                        // even when its MarketValue text still holds an older
                                        // figure.
                                        if (pData.SumLongQty != 0 || pData.SumShortQty != 0)
                                        {
                                            if (pData.IsShow == true)
                                            {
                                                decimal dmv = 0;
                                                decimal.TryParse(pData.MarketValue, out dmv);
                                                string sCurrencyToSystem = TCoreAPI.Util.GetCurrencyExchangeRate(pData.CurrencyToClient + "/" + sCurrency);//商品幣別換匯率
                                                if (sCurrency != pData.CurrencyToClient)//商品幣別不是系統幣別
                                                {
                                                    decimal temp = 0;
                                                    if (decimal.TryParse(sCurrencyToSystem, out temp))
                                                    {
                                                        dmv *= temp;
                                                    }
                                                }
                                                dMVS += dmv;
                                            }
                                        }

                                    }
                                }
                            }
                        }

                    }

                    // Compares with the last published total so that repeated recalculations on
                    // price ticks do not flood the menu with identical messages.
                    bool bMVOChanged = false;
                    // The key adds the currency. Broker "B", account "A1" and currency "USD" give
                    // "B-A1-USD".
                    if (Common.m_dict_AccMVO.ContainsKey(broker_acc + "-" + sCurrency))
                    {
                        decimal dMVOOld = Common.m_dict_AccMVO[broker_acc + "-" + sCurrency];
                        // Decimal equality compares values, not scale. An old 100.0 and a new
                        // 100.00 therefore count as unchanged and send nothing.
                        if (dMVOOld != dMVO)
                        {
                            bMVOChanged = true;
                        }
                    }
                    else
                    {
                        // A key seen for the first time is always stored and announced, even when
                        // its total is 0.
                        bMVOChanged = true;
                    }
                    if (bMVOChanged == true)
                    {
                        // The dictionary is updated before the message is sent. A receiver that
                        // reads Common.m_dict_AccMVO during the message already finds the new
                        // total.
                        Common.m_dict_AccMVO[broker_acc + "-" + sCurrency] = dMVO;
                        // Message payload order: dictionary key, new total as text, then the plain
                        // "broker-account". Receivers read it by position.
                        List<string> list_param = new List<string>();
                        list_param.Add(broker_acc + "-" + sCurrency);
                        // decimal.ToString keeps the scale of the product and adds no group
                        // separators. For example, 1,000.00 times a rate of 30.5 is sent as
                        // "30500.000".
                        list_param.Add(dMVO.ToString());
                        list_param.Add(broker_acc);
                        Func.SendMessage(this, MessageType.Menu, list_param, "OrderManager_ChangeAccountMVO");
                    }

                    bool bMVSChanged = false;
                    // The stock total goes through the same compare, store and announce steps,
                    // using its own dictionary and message name.
                    if (Common.m_dict_AccMVS.ContainsKey(broker_acc + "-" + sCurrency))
                    {
                        decimal dMVSOld = Common.m_dict_AccMVS[broker_acc + "-" + sCurrency];
                        if (dMVSOld != dMVS)
                        {
                            bMVSChanged = true;
                        }
                    }
                    else
                    {
                        bMVSChanged = true;
                    }
                    if (bMVSChanged == true)
                    {
                        Common.m_dict_AccMVS[broker_acc + "-" + sCurrency] = dMVS;
                        List<string> list_param = new List<string>();
                        list_param.Add(broker_acc + "-" + sCurrency);
                        list_param.Add(dMVS.ToString());
                        list_param.Add(broker_acc);
                        Func.SendMessage(this, MessageType.Menu, list_param, "OrderManager_ChangeAccountMVS");
                    }

                }

            }
            catch (Exception ex)
            {
                // A failure partway through leaves the totals of earlier margin rows stored and
                // announced, and those of later rows untouched.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Recomputes this row's market value and then the account totals. Callers are the setters
        /// of IsShow, TradingPrice and PrevSettlementPrice. The instrument's PointValue must parse;
        /// otherwise MarketValue becomes "-" and no account total is refreshed.
        /// </summary>
        public void CalcMarketValue()
        {
            try
            {
                // Instrument data is looked up by Symbol on every call.
                TCoreAPI.Util.InstrumentInfo sII = TCoreAPI.Util.GetInstrumentInfo(Symbol);
                decimal dPointValue = 0;
                decimal dMarketValue = 0;

                // The point value arrives as text. A failed parse skips both the value calculation
                // and the account totals.
                if (decimal.TryParse(sII.PointValue, out dPointValue) == true)
                {
                    if (IsShow == true)
                    {
                        //policy: if TradePrice=null, this value is used ref price.
                        decimal price = 0;
                        // Falls back to ReferencePrice when the trade price is missing, unparsable
                        // or not positive. With no usable price at all the value is 0 and HasPrice
                        // becomes false.
                        decimal.TryParse(TradingPrice, out price);
                        // Zero and negative trade prices count as missing, just like unparsable
                        // text.
                        if (price <= 0)
                        {
                            // A failed TryParse writes 0 into price, so an unparsable
                            // ReferencePrice ends in the no-price branch below.
                            decimal.TryParse(ReferencePrice, out price);
                        }
                        if (price > 0)
                        {
                            // Example: price 12.5, point value 50 and Qty 4 give 2,500.
                            dMarketValue = price * dPointValue * Qty;

                            // HasPrice is written only in the visible branch. That is why hidden
                            // rows keep whatever it last held.
                            HasPrice = true;
                        }
                        else
                        {
                            dMarketValue = 0;
                            HasPrice = false;
                        }
                    }
                    else
                    {
                        // A hidden row is worth 0, but HasPrice keeps its previous value. The
                        // display may therefore still show a formatted "0.00".
                        dMarketValue = 0;
                    }
                    // A net short position shows a negative value: -2,500 in the example above.
                    // Equal sides keep the sign positive.
                    if (this.SumLongQty < this.SumShortQty)
                    {
                        // The negation comes after the visible/hidden choice, so a hidden short
                        // row stays at 0.
                        dMarketValue = -dMarketValue;
                    }
                    if (HasPrice == false)
                    {
                        // "-" replaces any earlier formatted value. CalcMVO then parses this row
                        // as 0.
                        MarketValue = "-";
                    }
                    else
                    {
                        // "N" formatting adds group separators, so readers must parse with
                        // decimal.TryParse, as CalcMVO does.
                        MarketValue = ((double)dMarketValue).ToString("N");
                    }

                    // Totals are recalculated for the whole account on every price change of any
                    // of its rows.
                    string broker_acc = BrokerID + "-" + Account;
                    // Runs after MarketValue is written. When this row is in
                    // Common.list_all_position, its new text is therefore already part of the sum.
                    CalcMVO(broker_acc);
                }
                else
                {
                    // CalcMVO is not called here, so the account totals keep whatever this row
                    // contributed on the last successful run.
                    MarketValue = "-";
                }
            }
            catch (Exception ex)
            {
                // A failure here leaves MarketValue and HasPrice at whatever was last written
                // before it.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }


        /// <summary>
        /// Position cost = average price × quantity × point value, negated for a net short, and
        /// written as N-formatted text. Its sign sets ColorPositionCost: 1 above zero, 2 below. A
        /// zero cost leaves the previous colour in place.
        /// </summary>
        public void CalcPositionCost()
        {
            try
            {
                // AvgPrice is stored scaled by 10^10. For example, 1,234,500,000,000 becomes
                // 123.45. A negative stored price, such as long.MinValue, gives "-".
                decimal dAvgPrice = (decimal)AvgPrice / 10000000000;


                // Zero passes this test. A zero average price therefore gives "0.00", and the
                // colour keeps its previous value.
                if (dAvgPrice >= 0)
                {
                    decimal dPointValue = 0;
                    string sPointValue = TCoreAPI.Util.GetInstrumentInfo(Symbol).PointValue;
                    if (decimal.TryParse(sPointValue, out dPointValue) == true)
                    {
                        if (SumLongQty > SumShortQty)
                        {
                            // Assigning through the property runs the PositionCost setter, which
                            // also recomputes DayPLPercent and NetPLPercent. Example: average
                            // 123.45, Qty 2 and point value 50 give "12,345.00", and a net short
                            // gives "-12,345.00".
                            PositionCost = (dAvgPrice * Qty * dPointValue).ToString("N");
                        }
                        else
                        {
                            // Equal long and short sums also take this branch and negate Qty.
                            PositionCost = (dAvgPrice * (-Qty) * dPointValue).ToString("N");
                        }

                        // decimal.Parse reads back the N-formatted string under the current
                        // culture. The catch below logs any parse failure and leaves the colours
                        // unchanged.
                        if (decimal.Parse(PositionCost) > 0)
                        {
                            ColorPositionCost = 1;
                        }
                        else if (decimal.Parse(PositionCost) < 0)
                        {
                            ColorPositionCost = 2;
                        }
                    }
                    else
                    {
                        // An unparsable point value gives "-" and skips the colour step, so
                        // ColorPositionCost keeps its old value.
                        PositionCost = "-";
                    }
                }
                else
                {
                    // The long.MinValue marker ends here, because dividing it gives a negative
                    // price.
                    PositionCost = "-";
                }

                // ColorSide is 3 for net long and 4 otherwise, including flat. ColorQty separates
                // flat (0) from long (1) and short (2).
                if (SumLongQty > SumShortQty)
                {
                    ColorSide = 3;
                }
                else
                {
                    ColorSide = 4;
                }

                if (SumLongQty > SumShortQty)
                {
                    ColorQty = 1;
                }
                else if (SumLongQty < SumShortQty)
                {
                    ColorQty = 2;
                }
                else
                {
                    ColorQty = 0;
                }
            }
            catch (Exception ex)
            {
                // A failure after PositionCost was written leaves the new cost in place but the
                // side and quantity colours unchanged.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Same formula as CalcPositionCost, but using OpenPrice. The colour follows the sign of
        /// the OpenCost just computed.
        /// </summary>
        public void CalcOpenCost()
        {
            try
            {
                // OpenPrice uses the same 10^10 scaling as AvgPrice.
                decimal dAvgPrice = (decimal)OpenPrice / 10000000000;

                // A long.MinValue open price divides to a negative number and gives "-".
                if (dAvgPrice >= 0)
                {
                    decimal dPointValue = 0;
                    string sPointValue = TCoreAPI.Util.GetInstrumentInfo(Symbol).PointValue;
                    if (decimal.TryParse(sPointValue, out dPointValue) == true)
                    {
                        if (SumLongQty > SumShortQty)
                        {
                            // The OpenCost setter only stores and announces. OpenPLPercent, which
                            // divides by OpenCost, is recomputed only when OpenPL next changes.
                            OpenCost = (dAvgPrice * Qty * dPointValue).ToString("N");
                        }
                        else
                        {
                            OpenCost = (dAvgPrice * (-Qty) * dPointValue).ToString("N");
                        }

                        decimal dPositionCost = 0;
                        // TryParse is used here, unlike decimal.Parse in CalcPositionCost. Text
                        // that will not parse reads as 0 and leaves the colour unchanged without
                        // throwing.
                        decimal.TryParse(OpenCost, out dPositionCost);
                        if (dPositionCost > 0)
                        {
                            ColorOpenCost = 1;
                        }
                        else if (dPositionCost < 0)
                        {
                            ColorOpenCost = 2;
                        }
                    }
                    else
                    {
                        // An unparsable point value also keeps the previous ColorOpenCost, as in
                        // CalcPositionCost.
                        OpenCost = "-";
                    }
                }
                else
                {
                    OpenCost = "-";
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        #region PositionData()
        /// <summary>
        /// Builds a row from one position report. Most fields are assigned directly, so no
        /// notifications fire here. The order below matters: quantities, prices and Symbol must be
        /// set before SetBtnEnable, the cost calculations and UpdateExerciseVisibility read them.
        /// Symbol must not be null, because it is split unconditionally further down.
        /// </summary>
        public PositionData(string account, string product, string side, int qty, int tqty, int yqty, int sumlongqty, int sumshortqty, long avgprice, long longavgprice, long shortavgprice, decimal day_pl, decimal open_pl, string brokerid,
            string symbol, string symbola, string symbolb, string currencytosystem, string accountname, string usedmargin, string frozenmargin, string commission, string strikeprice, string callput, string settlementprice, string prevsettlementprice,
            string uid, string strategyno, string groupprice, int groupqty, bool isdetail,
            int frozenamount, int longfrozen, int shortfrozen, int longfrozenamount, int shortfrozenamount, int openvolume, int closevolume, string positioncost, string opencost, string openamount, string closeamount,
            string closeprofitbydate, string closeprofitbytrade, string premargin, string frozencash, string cashin,
            int strikefrozen, string strikefrozenamount, int abandonfrozen, int comblongposition, int combshortposition, int comblongfrozen, int combshortfrozen, int covered, int todaylongqty, int todayshortqty, int ydlongqty, int ydshortqty,
            int workinglong, int workingshort, string time, int lockexecfrozen, int longavailable, int shortavailable, int todaybuyqty, int todaysellqty, int todaytotalqty
            , long openprice, string exchange, string enddate, string spreadtype, int longselfclosevolume, int shortselfclosevolume
             )
        {
            // dataobj starts out pointing at the row itself.
            _dataobj = this;
            _Future = "";

            // Fields are written directly, not through setters, so no setter side effects such as
            // CalcMarketValue run during construction.
            _LongSelfCloseVolume = longselfclosevolume;
            _ShortSelfCloseVolume = shortselfclosevolume;
            _Account = account;
            _Product = product;
            _LongShort = side;
            // Qty is stored as given. The sign used for display comes from comparing the two
            // summed quantities, not from Qty.
            _Qty = qty;
            _TQty = tqty;
            _YQty = yqty;
            // The sums must be in place before AvailableAmount, SetBtnEnable and the cost
            // calculations further down, because all of them compare the sums.
            _SumLongQty = sumlongqty;
            _SumShortQty = sumshortqty;
            // Scaled by 10^10, as CalcPositionCost and AvgPriceString expect.
            _AvgPrice = avgprice;
            _LongAvgPrice = longavgprice;
            _ShortAvgPrice = shortavgprice;
            _AccountName = accountname;
            _UsedMargin = usedmargin;
            _FrozenMargin = frozenmargin;
            _Commission = commission;
            _StrikePrice = strikeprice;
            _CallPut = callput;
            _SettlementPrice = settlementprice;
            _PrevSettlementPrice = prevsettlementprice;
            _FrozenAmount = frozenamount;
            _LongFrozen = longfrozen;
            _ShortFrozen = shortfrozen;
            _LongFrozenAmount = longfrozenamount;
            _ShortFrozenAmount = shortfrozenamount;
            _OpenVolume = openvolume;
            _CloseVolume = closevolume;
            _PositionCost = positioncost;
            _OpenCost = opencost;
            _OpenAmount = openamount;
            _CloseAmount = closeamount;
            _CloseProfitByDate = closeprofitbydate;
            _CloseProfitByTrade = closeprofitbytrade;
            _PreMargin = premargin;
            _FrozenCash = frozencash;
            _CashIn = cashin;
            _StrikeFrozen = strikefrozen;
            _StrikeFrozenAmount = strikefrozenamount;
            _AbandonFrozen = abandonfrozen;
            _CombLongPosition = comblongposition;
            _CombShortPosition = combshortposition;
            _CombLongFrozen = comblongfrozen;
            _CombShortFrozen = combshortfrozen;
            _Covered = covered;
            _TodayLongQty = todaylongqty;
            _TodayShortQty = todayshortqty;
            _YdLongQty = ydlongqty;
            _YdShortQty = ydshortqty;

            _WorkingLong = workinglong;
            _WorkingShort = workingshort;

            _Time = time;

            _Exchange = exchange;
            _EndDate = enddate;
            _SpreadType = spreadtype;
            _Lock_ExecFrozen = lockexecfrozen;
            // The available quantities are set here, before SetBtnEnable reads them further down.
            _LongAvailable = longavailable;
            _ShortAvailable = shortavailable;

            _TodayBuyQty = todaybuyqty;
            _TodaySellQty = todaysellqty;
            _TodayTotalQty = todaytotalqty;

            // Set before CalcOpenCost, which scales it the same way as AvgPrice.
            _OpenPrice = openprice;

            _OptionStyle = "0";//參考1314，預設為歐式
            // Reset to "" so that the plain-name and spread logic below starts from empty text.
            _ProductName = "";

            try
            {

                // Available amount = |Qty| − |frozen|, negated for a net short. For example, Qty
                // 10 with 3 frozen gives 7, or -7 when short. The AvailableAmount getter
                // recomputes this same value on every read.
                decimal decQty = Math.Abs(this._Qty);
                // Qty goes through Math.Abs(int), which throws OverflowException for int.MinValue.
                // FrozenAmount is cast to decimal first and cannot throw there. A throw lands in
                // the catch below and leaves _AvailableAmount at 0.
                decimal decFrozenQty = Math.Abs((decimal)this._FrozenAmount);
                _AvailableAmount = (int)(decQty - decFrozenQty);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one logs the message together with the stack
                // trace.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            if (this.SumLongQty < this.SumShortQty)
            {
                // The sign flip runs outside the try, so it also applies after a logged failure,
                // where 0 stays 0.
                _AvailableAmount = -_AvailableAmount;
            }


            // side must be an integer string. int.Parse throws on anything else, and that
            // exception is not caught here.
            _Side = int.Parse(side);
            _IsExpand = false;

            _IsDetail = isdetail;

            // Detail rows hide the expander. Only summary rows can be expanded.
            if (!_IsDetail)
            {
                _ExpanderVisibility = Visibility.Visible;
            }
            else
            {
                _ExpanderVisibility = Visibility.Hidden;
            }
            _UID = uid;
            _StrategyNo = strategyno;
            _GroupPrice = groupprice;
            _GroupQty = groupqty;
            // A null strategyno is not equal to "" and would reach the lookup.
            if (_StrategyNo != "")
            {
                // The display name is looked up from the strategy number through
                // ToggleButtons.GetStrategyName.
                _Strategy = ToggleButtons.GetStrategyName(_StrategyNo);
            }
            else
            {
                _Strategy = "";
            }


            // The symbol fields are set only here, after the side and strategy steps. The splits,
            // costs, exercise logic and names below all read _Symbol.
            _Symbol = symbol;
            _SymbolA = symbola;
            _SymbolB = symbolb;
            _DayPL = day_pl;
            _OpenPL = open_pl;
            _BrokerID = brokerid;

            // BtnEnable is written through its setter, but no handler is attached yet, so no event
            // fires.
            SetBtnEnable();
            _CurrencyToSystem = currencytosystem;
            _IsAnalysis = false;
            _EnableAnalysis = false;
            _IsFilter = false;

            // Starts at 0 so that CalcPositionCost below decides the first colour. A zero or
            // missing cost leaves it at 0.
            _ColorPositionCost = 0;
            _IsShow = true;

            // Symbols are dot-separated. Part 3 is stored as Underlying and part 4 as Month when
            // present. For example, "TC.O.X.Y.Z" gives Underlying "Y" and Month "Z".
            if (symbol != null && symbol != "")
            {
                string[] splitorders = symbol.Split(new char[] { '.' });

                if (splitorders.Length >= 4)
                {
                    _Underlying = splitorders[3].ToString();
                }
                if (splitorders.Length >= 5)
                {
                    _Month = splitorders[4].ToString();
                }
            }

            // Cost fields are recomputed here from the prices and overwrite the positioncost and
            // opencost arguments whenever the point value parses.
            CalcPositionCost();

            // Independent of CalcPositionCost. It reads OpenPrice and writes only OpenCost and
            // ColorOpenCost.
            CalcOpenCost();

            // All hints start collapsed. UpdateExerciseVisibility, called below, turns on at most
            // one of them for option rows and leaves other rows collapsed.
            _ExerciseVisibility1 = Visibility.Collapsed;
            _ExerciseVisibility2 = Visibility.Collapsed;
            _ExerciseVisibility3 = Visibility.Collapsed;
            _ExerciseVisibility4 = Visibility.Collapsed;
            _TimeCloseVisibility = Visibility.Collapsed;

            try
            {
                // Converts an eight-digit date such as "20240315" to "2024/03/15" before parsing.
                // Days are counted from today's midnight, so the expiry day itself gives 0. Any
                // parse failure is ignored and LeftDay keeps 0. The check throws if EndDate is
                // null, and the empty catch swallows that.
                if (EndDate != "")
                {
                    // Stays -1 only until the subtraction below, because LeftDay is written only
                    // after both dates have parsed.
                    int iLeftDay = -1;
                    // Formatting with "yyyy/MM/dd" and parsing back drops the time of day. Both
                    // steps use the current culture, whose date separator replaces the '/'
                    // placeholder, so they agree.
                    DateTime dtc = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));

                    string sEndDate = EndDate;
                    if (sEndDate.Length == 8)
                    {
                        sEndDate = sEndDate.Substring(0, 4) + "/" + sEndDate.Substring(4, 2) + "/" + sEndDate.Substring(6, 2);
                    }
                    // Other lengths go to Convert.ToDateTime unchanged, so any form the current
                    // culture accepts also works.
                    DateTime dte = Convert.ToDateTime(sEndDate);

                    TimeSpan ts = dte.Subtract(dtc);
                    // TimeSpan.Days counts whole days and truncates toward zero. An end date three
                    // days ahead gives 3, and one a day past gives -1.
                    iLeftDay = ts.Days;

                    this.LeftDay = iLeftDay;
                }
            }
            catch (Exception)
            {
            }
            // Called again on every later change to SumLongQty, EndDate, StrikePrice or
            // FutureTradingPrice.
            UpdateExerciseVisibility();

            // ProductType joins parts 1 to 3, so "TC.O.X.Y" gives "O.X.Y". Symbols with fewer than
            // four parts are used whole.
            string[] sSymbol = Symbol.Split(new char[] { '.' });

            if (sSymbol.Length >= 4)
            {
                string strProductType = sSymbol[1] + "." + sSymbol[2] + "." + sSymbol[3];
                _ProductType = strProductType;
            }
            else
            {
                // With fewer than four parts, the product type is the whole symbol, so "TC.S"
                // stays "TC.S".
                _ProductType = Symbol;
            }

            // Plain instruments take their name from TCoreAPI. Spread rows ("0", "" and null count
            // as not a spread) are labelled with a resource text keyed by spread type, first per
            // product type and then generic.
            if (_SpreadType == null || _SpreadType == "" || _SpreadType == "0")
            {
                // Plain instruments keep the product argument as Product and take their name from
                // TCoreAPI. An empty name is replaced by Product at the end.
                _ProductName = TCoreAPI.Util.GetSymbolName(_Symbol);
            }
            else
            {
                string sMenuKey = "";

                string[] sSymbol2 = _Symbol.Split(new char[] { '.' });
                // The product type used in the resource key is the third dot part. For example,
                // spread type "3" on "TC.F.X.Y" first looks up "TCoreAPI.SpreadType.k3.X".
                if (sSymbol2.Length >= 3)
                {
                    string sProductType = sSymbol2[2];
                    sMenuKey = I4Framework.Func.GetResource("TCoreAPI.SpreadType." + "k" + _SpreadType + "." + sProductType, "").ToString();
                }

                // Falls back to the key without the product type, which is
                // "TCoreAPI.SpreadType.k3" in the example above.
                if (sMenuKey == "")
                    sMenuKey = I4Framework.Func.GetResource("TCoreAPI.SpreadType." + "k" + _SpreadType, "").ToString();

                // When neither key has text, the spread row keeps the product argument and an
                // empty name. The fallback at the end then copies Product into ProductName.
                if (sMenuKey != "")
                {
                    // Product gets the spread label followed by both legs' show names. When either
                    // leg's name is empty, it falls back to splitting the combined symbol at '^'.
                    // The first leg then drops its first three dot parts, and the second leg is
                    // used raw.
                    _Product = sMenuKey;
                    _ProductName = sMenuKey;
                    string sPST_SymbolA = TCoreAPI.Util.GetProductShowName(_SymbolA);  // 商品名稱
                    string sPST_SymbolB = TCoreAPI.Util.GetProductShowName(_SymbolB);  // 商品名稱
                    // Both show names must be non-empty. If either one is empty, both legs come
                    // from splitting the combined symbol.
                    if (sPST_SymbolA != "" && sPST_SymbolB != "")
                    {
                        _Product = _Product + " " + sPST_SymbolA + " & " + sPST_SymbolB;
                    }
                    else
                    {
                        // Splits the combined symbol at '^'. Pieces after the second one are
                        // ignored.
                        string[] splitSymbolA = _Symbol.Split(new char[] { '^' });
                        if (splitSymbolA.Length > 1)
                        {
                            sPST_SymbolA = splitSymbolA[0];
                            string[] splitProductA = sPST_SymbolA.Split(new char[] { '.' });
                            // Example: "TC.F.X.Y.Z^W" gives "Y.Z" for the first leg and "W" for
                            // the second, so Product becomes the label followed by " Y.Z & W".
                            if (splitProductA.Length > 3)
                            {
                                sPST_SymbolA = "";
                                for (int i = 3; i < splitProductA.Length; i++)
                                {
                                    if (sPST_SymbolA.Length > 0)
                                        sPST_SymbolA += ".";
                                    sPST_SymbolA += splitProductA[i];
                                }
                            }
                            // Happens when the kept parts are empty text. For example, "a.b.c."
                            // leaves "", so the whole "a.b.c." is used.
                            if (sPST_SymbolA == "")
                            {
                                sPST_SymbolA = splitSymbolA[0];
                            }

                            sPST_SymbolB = splitSymbolA[1];
                            _Product = _Product + " " + sPST_SymbolA + " & " + sPST_SymbolB;
                        }
                        else
                        {
                            // Without a '^', the whole symbol follows the label.
                            _Product = _Product + " " + _Symbol;
                        }
                    }

                    // ProductName repeats the same composition using the legs' symbol names
                    // instead of their show names.
                    sPST_SymbolA = TCoreAPI.Util.GetSymbolName(_SymbolA);  // 商品中文名稱
                    sPST_SymbolB = TCoreAPI.Util.GetSymbolName(_SymbolB);  // 商品中文名稱
                    // Here the legs' symbol names are used. The same '^' fallback below applies
                    // when either of them is empty.
                    if (sPST_SymbolA != "" && sPST_SymbolB != "")
                    {
                        _ProductName = _ProductName + " " + sPST_SymbolA + " & " + sPST_SymbolB;
                    }
                    else
                    {
                        string[] splitSymbolA = _Symbol.Split(new char[] { '^' });
                        if (splitSymbolA.Length > 1)
                        {
                            sPST_SymbolA = splitSymbolA[0];
                            string[] splitProductA = sPST_SymbolA.Split(new char[] { '.' });
                            if (splitProductA.Length > 3)
                            {
                                sPST_SymbolA = "";
                                for (int i = 3; i < splitProductA.Length; i++)
                                {
                                    if (sPST_SymbolA.Length > 0)
                                        sPST_SymbolA += ".";
                                    sPST_SymbolA += splitProductA[i];
                                }
                            }
                            if (sPST_SymbolA == "")
                            {
                                sPST_SymbolA = splitSymbolA[0];
                            }

                            sPST_SymbolB = splitSymbolA[1];
                            _ProductName = _ProductName + " " + sPST_SymbolA + " & " + sPST_SymbolB;
                        }
                        else
                        {
                            _ProductName = _ProductName + " " + _Symbol;
                        }
                    }
                }
            }

            // Covers names that came back empty, so the column is never blank when Product has
            // text.
            if (_ProductName == "")
            {
                _ProductName = _Product;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Always empty. The setter discards values, so two-way bindings do not fail.
        /// </summary>
        public string RowTitle
        {

            get { return ""; }
            set { }
        }

        /// <summary>
        /// Tells whether CalcMarketValue found a usable trade or reference price. DayPLString shows
        /// "-" while it is false.
        /// </summary>
        public bool HasPrice
        {
            get { return _HasPrice; }
            set
            {
                if (value == _HasPrice)
                {
                    return;
                }
                else
                {
                    _HasPrice = value;
                    Notify("HasPrice");
                }
            }
        }

        /// <summary>
        /// Showing or hiding a row changes its market value and the account totals, so the setter
        /// recalculates both.
        /// </summary>
        public bool IsShow
        {
            get { return _IsShow; }
            set
            {
                if (_IsShow == value)
                {
                    return;
                }
                else
                {
                    _IsShow = value;
                    Notify("IsShow");
                    // After the notification, CalcMarketValue recomputes this row and then its
                    // whole account. Hiding a row therefore removes its value from the published
                    // totals, and showing it adds the value back.
                    CalcMarketValue();
                }
            }
        }

        /// <summary>
        /// Raises "ShowAccount" rather than "Account", because the screen shows the derived text.
        /// </summary>
        public string Account
        {
            get { return _Account; }
            set
            {
                if (value == _Account)
                {
                    return;
                }
                else
                {
                    _Account = value;
                    Notify("ShowAccount");
                }
            }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (value == _AccountName)
                {
                    return;
                }
                else
                {
                    _AccountName = value;
                    // ShowAccount is built from Account alone. Raising its name here makes the
                    // binding read it again.
                    Notify("ShowAccount");
                }
            }
        }

        /// <summary>
        /// Accounts starting with "1998_" or "1999_" are shown whole. Others show the part after
        /// the first '-', so "B01-12345" shows "12345". A value without a dash is shown whole.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                // A null Account makes StartsWith throw inside this getter.
                if (Account.StartsWith("1998_") || Account.StartsWith("1999_"))
                    return Account;

                // Only the second piece is returned, so "B-A1-X" shows "A1".
                string[] arrAcc = Account.Split('-');
                if (arrAcc.Length > 1)
                { return arrAcc[1]; }
                else
                {
                    return Account;
                }
            }
            set { }
        }

        public string Product
        {
            get { return _Product; }
            // After construction a spread row's Product holds the built label with both legs, not
            // the product argument.
            set
            {
                if (value == _Product)
                {
                    return;
                }
                else
                {
                    _Product = value;
                    Notify("Product");
                }
            }
        }
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (value == _ProductName)
                {
                    return;
                }
                else
                {
                    _ProductName = value;
                    Notify("ProductName");
                }
            }
        }

        public string Underlying
        {
            get { return _Underlying; }
            set
            {
                if (value == _Underlying)
                {
                    return;
                }
                else
                {
                    _Underlying = value;
                    Notify("Underlying");
                }
            }
        }


        /// <summary>
        /// Reads back as localized Buy or Sell text, padded with a full-width space, for the codes
        /// "1" and "2", and as "" for any other code. The setter compares the incoming value with
        /// the raw code.
        /// </summary>
        public string LongShort
        {
            get
            {
                if (_LongShort == "1")
                {
                    // Buy gets the full-width space after the word, and Sell gets it before the
                    // word.
                    return string.Format("{0}　", I4Framework.Func.GetResource("TradeReport.k49", "Buy").ToString()); //● Buy
                }
                else if (_LongShort == "2")
                {
                    return string.Format("　{0}", I4Framework.Func.GetResource("TradeReport.k50", "Sell").ToString()); //● Sell

                }
                else
                {
                    return "";
                }
            }
            set
            {
                // The setter takes the raw code while the getter returns localized text. Writing
                // back a value that was read out therefore stores the text, not the code.
                if (value == _LongShort)
                {
                    return;
                }
                else
                {
                    _LongShort = value;
                    Notify("LongShort");
                }
            }
        }

        /// <summary>
        /// A change to either summed side alters the sign of the net quantity. All Qty-weighted
        /// Greeks and their sort keys are re-announced. Only this setter, not SumShortQty, also
        /// refreshes the exercise hints.
        /// </summary>
        public int SumLongQty
        {
            get { return _SumLongQty; }
            set
            {
                if (value == _SumLongQty)
                {
                    return;
                }
                else
                {
                    _SumLongQty = value;

                    Notify("SumLongQty");
                    Notify("SumLongQtyString");
                    Notify("QtyString");
                    Notify("Sort_QtyString"); //QtyString同步更新

                    Notify("QtyDelta"); //QtyDelta同步更新
                    Notify("Sort_QtyDelta"); //排序用QtyDelta同步更新

                    Notify("QtyGamma"); //QtyGamma同步更新
                    Notify("Sort_QtyGamma"); //排序用QtyGamma同步更新

                    Notify("QtyTheta"); //QtyTheta同步更新
                    Notify("Sort_QtyTheta"); //排序用QtyTheta同步更新

                    Notify("QtyVega"); //QtyVega同步更新
                    Notify("Sort_QtyVega"); //排序用QtyVega同步更新


                    // SetBtnEnable runs before UpdateExerciseVisibility, and both read the new
                    // sum.
                    SetBtnEnable();
                    // Returns at once for symbols that do not start with "TC.O.".
                    UpdateExerciseVisibility();
                }
            }
        }

        public string SumLongQtyString
        {
            // Plain integer text without group separators.
            get { return _SumLongQty.ToString(); }
            set { }
        }

        public int SumShortQty
        {
            get { return _SumShortQty; }
            set
            {
                if (value == _SumShortQty)
                {
                    return;
                }
                else
                {
                    _SumShortQty = value;
                    Notify("SumShortQty");
                    Notify("SumShortQtyString");
                    Notify("QtyString");
                    Notify("Sort_QtyString"); //QtyString同步更新

                    Notify("QtyDelta"); //QtyDelta同步更新
                    Notify("Sort_QtyDelta"); //排序用QtyDelta同步更新

                    Notify("QtyGamma"); //QtyGamma同步更新
                    Notify("Sort_QtyGamma"); //排序用QtyGamma同步更新

                    Notify("QtyTheta"); //QtyTheta同步更新
                    Notify("Sort_QtyTheta"); //排序用QtyTheta同步更新

                    Notify("QtyVega"); //QtyVega同步更新
                    Notify("Sort_QtyVega"); //排序用QtyVega同步更新

                    // The close-button rule is re-evaluated, because it compares SumShortQty with
                    // ShortAvailable.
                    SetBtnEnable();

                }
            }
        }

        public string SumShortQtyString
        {
            get { return _SumShortQty.ToString(); }
            set { }
        }

        public int TQty
        {
            get { return _TQty; }
            set
            {
                if (value == _TQty)
                {
                    return;
                }
                else
                {
                    _TQty = value;
                    Notify("TQty");
                    Notify("TQtyString");
                    Notify("Sort_TQtyString"); //排序用TQtyString同步更新

                }
            }
        }

        public string TQtyString
        {
            get { return _TQty.ToString(); }
            set { }
        }

        /// <summary>
        /// The Sort_ properties give the grid numeric keys parsed from the display strings. Any
        /// text that will not parse, such as "-", sorts as 0.
        /// </summary>
        public decimal Sort_TQtyString //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                // Stripping '%' lets one parsing pattern serve both percentage and plain columns.
                // An integer such as "12" passes through unchanged.
                decimal.TryParse((TQtyString == null) ? "" : TQtyString.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public int YQty
        {
            get { return _YQty; }
            set
            {
                if (value == _YQty)
                {
                    return;
                }
                else
                {
                    _YQty = value;
                    Notify("YQty");
                    Notify("YQtyString");
                    Notify("Sort_YQtyString"); //排序用YQtyString同步更新

                }
            }
        }

        public string YQtyString
        {
            get { return _YQty.ToString(); }
            set { }
        }

        public decimal Sort_YQtyString //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((YQtyString == null) ? "" : YQtyString.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// Changing Qty does not re-announce QtyString, MarketValue or the costs. Those update only
        /// through their own paths.
        /// </summary>
        public int Qty
        {
            get { return this._Qty; }
            set
            {
                if (_Qty != value)
                {
                    this._Qty = value;
                    Notify("Qty");

                    // AvailableAmount is recomputed from Qty on each read, so announcing its name
                    // is enough to refresh the column.
                    Notify("AvailableAmount");
                    Notify("QtyDelta"); //QtyDelta同步更新
                    Notify("Sort_QtyDelta"); //排序用QtyDelta同步更新

                    Notify("QtyGamma"); //QtyGamma同步更新
                    Notify("Sort_QtyGamma"); //排序用QtyGamma同步更新

                    Notify("QtyTheta"); //QtyTheta同步更新
                    Notify("Sort_QtyTheta"); //排序用QtyTheta同步更新

                    Notify("QtyVega"); //QtyVega同步更新
                    Notify("Sort_QtyVega"); //排序用QtyVega同步更新

                    SetBtnEnable();
                }
            }
        }

        /// <summary>
        /// Shows the net of long minus short, not Qty. When Qty is 0 it shows "0" whatever the sums
        /// say.
        /// </summary>
        public string QtyString
        {
            get
            {
                // Example: Qty 5 with SumLongQty 2 and SumShortQty 7 shows "-5". Qty 0 with the
                // same sums shows "0".
                if (Qty == 0)
                {
                    return "0";
                }
                else
                {
                    return (SumLongQty - SumShortQty).ToString();
                }

            }
            set { }
        }

        public decimal Sort_QtyString//排序用
        {

            get {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((QtyString == null) ? "" : QtyString.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public long AvgPrice
        {
            get { return _AvgPrice; }
            // The value is the scaled long, not display text. AvgPriceString formats it, which is
            // why both names are announced.
            set
            {
                if (value == _AvgPrice)
                {
                    return;
                }
                else
                {
                    _AvgPrice = value;
                    Notify("AvgPrice");
                    Notify("AvgPriceString");
                }
            }
        }

        /// <summary>
        /// Shows the price with one more decimal than the tick size has. A tick of 0.25 gives 2 + 1
        /// = 3 decimals, and a tick of 5 gives 1. long.MinValue marks "no price" and shows "". An
        /// unparsable tick size uses the default conversion.
        /// </summary>
        public string AvgPriceString
        {
            get
            {
                string strCurOpenprice = "";
                string sProSymbol = this.Symbol;
                TCoreAPI.Util.InstrumentInfo sprod = TCoreAPI.Util.GetInstrumentInfo(sProSymbol);
                int temp = -1;
                decimal dticksize = 0;
                // The tick size arrives as text. A tick of "0.50" keeps its trailing zero through
                // decimal parsing and ToString, so it counts as 2 decimals and shows 3.
                if (decimal.TryParse(sprod.TickSize, out dticksize))
                {
                    // ToString uses the current culture. Where the decimal separator is not '.',
                    // IndexOf('.') finds nothing and the tick counts as 0 decimals.
                    string sticksize = dticksize.ToString();
                    if (sticksize.IndexOf('.') > 0)
                    {
                        temp = sticksize.Length - sticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        temp = 0;
                    }
                    // The decimal count goes to ConvertToDisplay2 as its last argument.
                    strCurOpenprice = (this.AvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(sProSymbol, this.AvgPrice, true, temp + 1);
                }
                else
                {
                    // Without a usable tick size, the plain conversion decides the decimals.
                    strCurOpenprice = (this.AvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(sProSymbol, this.AvgPrice);
                }

                return strCurOpenprice;
            }
            set { }
        }

        /// <summary>
        /// Also sets OpenPLPercent = OpenPL / |OpenCost| × 100. For example, 500 on a cost of
        /// -20,000 gives "2.50%". A zero or unparsable OpenCost, or the long.MinValue marker, gives
        /// "-".
        /// </summary>
        public decimal OpenPL
        {
            get { return _OpenPL; }
            set
            {
                if (value == _OpenPL)
                {
                    return;
                }
                else
                {
                    _OpenPL = value;

                    Notify("OpenPL");
                    Notify("OpenPLString");
                    Notify("Sort_OpenPL"); //排序用OpenPLString同步更新

                    decimal openCost = 0;
                    // OpenCost is N-formatted text. decimal.TryParse accepts its group separators,
                    // so "-20,000.00" reads as -20000.
                    decimal.TryParse(OpenCost, out openCost);
                    if (openCost == 0)
                    {
                        OpenPLPercent = "-";
                    }
                    else if (_OpenPL == long.MinValue)
                    {
                        OpenPLPercent = "-";
                    }
                    else
                    {
                        // F2 rounds to two places. OpenPL 100 on a cost of 3,000 gives "3.33%".
                        OpenPLPercent = (string.Format("{0:F2}%", (_OpenPL / Math.Abs(openCost)) * 100));
                    }

                }
            }
        }

        public string OpenPLString
        {
            get
            {
                if (_OpenPL == long.MinValue)
                {
                    return "-";
                }
                else
                {
                    // "N" uses the current culture's grouping and default decimal count, so 1234.5
                    // usually shows as "1,234.50".
                    return _OpenPL.ToString("N");
                }
            }
            set { }
        }

        public decimal Sort_OpenPL //排序用
        {
            // Sorting uses the raw decimal, so the long.MinValue marker sorts below every real
            // value.
            get { return OpenPL; }
            set { }
        }

        public string OpenPLPercent
        {
            // Written by the OpenPL setter, always as "-" or an F2 percentage.
            get { return _OpenPLPercent; }
            set
            {
                if (value == _OpenPLPercent)
                {
                    return;
                }
                else
                {
                    _OpenPLPercent = value;

                    Notify("OpenPLPercent");
                    Notify("Sort_OpenPLPercent"); //排序用OpenPLPercentString同步更新
                }
            }
        }


        public decimal Sort_OpenPLPercent //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((OpenPLPercent == null) ? "" : OpenPLPercent.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// Also updates NetPL = DayPL − Commission ("-" while DayPL holds the "no value" marker).
        /// That in turn sets NetPLPercent and ColorNetPL.
        /// DayPLPercent uses PositionCost: 300 on 15,000 gives "2.00%", and a zero cost gives "-".
        /// </summary>
        public decimal DayPL
        {
            get { return _DayPL; }
            set
            {
                if (value == _DayPL)
                {
                    return;
                }
                else
                {
                    _DayPL = value;
                    Notify("DayPL");
                    Notify("DayPLString");
                    Notify("Sort_DayPL"); //排序用DayPLString同步更新

                    decimal comm = 0;
                    // An empty or unparsable commission counts as 0, and NetPL then equals DayPL.
                    // Example: DayPL 1,200 with Commission "35" gives "1,165.00".
                    decimal.TryParse(Commission, out comm);
                    // Writing NetPL through its setter also updates ColorNetPL and NetPLPercent.
                    NetPL = _DayPL == long.MinValue ? "-" : (_DayPL - comm).ToString("N");

                    decimal positionCost = 0;
                    // Uses the PositionCost text left by the last CalcPositionCost or external
                    // set.
                    decimal.TryParse(PositionCost, out positionCost);
                    if (positionCost == 0)
                    {
                        DayPLPercent = "-";
                    }
                    else if (_DayPL == long.MinValue)
                    {
                        DayPLPercent = "-";
                    }
                    else
                    {
                        DayPLPercent = (string.Format("{0:F2}%", (_DayPL / Math.Abs(positionCost)) * 100));
                    }

                }
            }
        }

        /// <summary>
        /// Shows "-" until a price is known, even when DayPL holds a number.
        /// </summary>
        public string DayPLString
        {
            get
            {
                if (this.HasPrice) {
                    if (_DayPL == long.MinValue)
                    {
                        return "-";
                    }
                    else
                    {
                        return _DayPL.ToString("N");
                    }
                }
                else {
                    return "-";
                }
            }
            set { }
        }

        public decimal Sort_DayPL //排序用
        {
            // Same raw-decimal ordering as Sort_OpenPL, so the marker sorts lowest here too.
            get { return DayPL; }
            set { }
        }

        public string DayPLPercent
        {
            // Written by both the DayPL and the PositionCost setters, always as "-" or an F2
            // percentage.
            get { return _DayPLPercent; }
            set
            {
                if (value == _DayPLPercent)
                {
                    return;
                }
                else
                {
                    _DayPLPercent = value;

                    Notify("DayPLPercent");
                    Notify("Sort_DayPLPercent"); //排序用DayPLPercentString同步更新
                }
            }
        }


        public decimal Sort_DayPLPercent //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((DayPLPercent == null) ? "" : DayPLPercent.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// Colour follows the parsed sign: 1 positive, 2 negative, 0 zero or unparsable. With text
        /// present and a zero PositionCost the percent is "0%". The PositionCost setter writes "-"
        /// in the same situation.
        /// </summary>
        public string NetPL
        {
            get { return _NetPL; }
            set
            {
                if (value == _NetPL)
                {
                    return;
                }
                else
                {
                    _NetPL = value;

                    Notify("NetPL");
                    Notify("Sort_NetPL"); //排序用NetPLString同步更新
                    decimal temp = 0;
                    // "-" and any other text that will not parse read as 0 and give colour 0.
                    decimal.TryParse(_NetPL, out temp);
                    if (temp > 0)
                    {
                        ColorNetPL = 1;
                    }
                    else if (temp < 0)
                    {
                        ColorNetPL = 2;
                    }
                    else
                    {
                        ColorNetPL = 0;
                    }

                    // Any other text, including null, takes the percent branch with the parsed
                    // value, which is 0 when it does not parse.
                    if (_NetPL == "-" || _NetPL == "")
                    {
                        NetPLPercent = "-";
                    }
                    else
                    {
                        decimal positionCost = 0;
                        decimal.TryParse(PositionCost, out positionCost);
                        if (positionCost == 0)
                        {
                            NetPLPercent = "0%";
                        }
                        else
                        {
                            // Example: "1,160.00" against a cost of "-20,000.00" gives "5.80%".
                            NetPLPercent = (string.Format("{0:F2}%", (temp / Math.Abs(positionCost)) * 100));
                        }
                    }
                }
            }
        }



        public decimal Sort_NetPL //排序用
        {
            get
            {

                decimal sortNum = (decimal)0.00;
                decimal.TryParse((NetPL == null) ? "" : NetPL.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string NetPLPercent
        {
            // Written by the NetPL and PositionCost setters. They differ when the cost is zero:
            // "0%" from the first and "-" from the second.
            get { return _NetPLPercent; }
            set
            {
                if (value == _NetPLPercent)
                {
                    return;
                }
                else
                {
                    _NetPLPercent = value;
                    Notify("NetPLPercent");
                    Notify("Sort_NetPLPercent"); //排序用NetPLPercentString同步更新
                }
            }
        }


        public decimal Sort_NetPLPercent //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((NetPLPercent == null) ? "" : NetPLPercent.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }


        /// <summary>
        /// Written only by SetBtnEnable.
        /// </summary>
        public bool BtnEnable
        {
            get { return _BtnEnable; }
            set
            {
                if (value == _BtnEnable)
                {
                    return;
                }
                else
                {
                    _BtnEnable = value;
                    Notify("BtnEnable");
                }

            }
        }

        public string BrokerID
        {
            // BrokerID is part of the "BrokerID-Account" key that CalcMarketValue and CalcMVO
            // build, and changing it does not re-run them.
            get { return _BrokerID; }
            set
            {
                if (value == _BrokerID)
                {
                    return;
                }
                else
                {
                    _BrokerID = value;
                    Notify("BrokerID");
                }
            }
        }

        public int Side
        {
            get { return _Side; }
            set
            {
                if (value == _Side)
                {
                    return;
                }
                else
                {
                    _Side = value;
                    Notify("Side");
                }
            }
        }

        public string Symbol
        {
            // Many getters look up instrument data by Symbol on every read, among them the average
            // and open price strings.
            get { return _Symbol; }
            set
            {
                if (value == _Symbol)
                {
                    return;
                }
                else
                {
                    _Symbol = value;
                    Notify("Symbol");
                }
            }
        }

        public string SymbolA
        {
            get { return _SymbolA; }
            set
            {
                if (value == _SymbolA)
                {
                    return;
                }
                else
                {
                    _SymbolA = value;

                    Notify("SymbolA");
                }
            }
        }

        public string SymbolB
        {
            get { return _SymbolB; }
            set
            {
                if (value == _SymbolB)
                {
                    return;
                }
                else
                {
                    _SymbolB = value;
                    Notify("SymbolB");
                }
            }
        }

        public string CurrencyToSystem
        {
            // CalcMVO takes its account currency from the margin rows, not from this row's field.
            get { return _CurrencyToSystem; }
            set
            {
                if (value == _CurrencyToSystem)
                {
                    return;
                }
                else
                {
                    _CurrencyToSystem = value;
                    Notify("CurrencyToSystem");
                }
            }
        }

        /// <summary>
        /// A new cost refreshes both DayPLPercent and NetPLPercent, because each divides by
        /// |PositionCost|.
        /// </summary>
        public string PositionCost
        {
            get { return _PositionCost; }
            set
            {
                if (value == _PositionCost)
                {
                    return;
                }
                else
                {
                    // The new text is stored first, because the percent steps below read it back
                    // through the property.
                    _PositionCost = value;

                    Notify("PositionCost");
                    Notify("Sort_PositionCost"); //排序用PositionCostString同步更新

                    decimal positionCost = 0;
                    decimal.TryParse(PositionCost, out positionCost);
                    if (positionCost == 0)
                    {
                        DayPLPercent = "-";
                    }
                    else if (_DayPL == long.MinValue)
                    {
                        DayPLPercent = "-";
                    }
                    else
                    {
                        DayPLPercent = (string.Format("{0:F2}%", (_DayPL / Math.Abs(positionCost)) * 100));
                    }

                    decimal netpl = 0;
                    // A NetPL of "-" or null reads as 0. A non-zero cost then gives "0.00%" here,
                    // while the NetPL setter writes "-" for the same text.
                    decimal.TryParse(NetPL, out netpl);
                    if (positionCost == 0)
                    {
                        NetPLPercent = "-";
                    }
                    else
                    {
                        NetPLPercent = (string.Format("{0:F2}%", (netpl / Math.Abs(positionCost)) * 100));
                    }

                }
            }
        }

        public decimal Sort_PositionCost //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((PositionCost == null) ? "" : PositionCost.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// For options, RealValue is the intrinsic value against the strike: a call 110 at strike
        /// 100 gives 10.00, and a put gives 0.00. A missing or unparsable price counts as 0.
        /// CallPut must be set whenever StrikePrice is present. The market value and account totals
        /// are recalculated afterwards.
        /// </summary>
        public string TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (value == _TradingPrice)
                {
                    return;
                }
                else
                {
                    _TradingPrice = value;
                    Notify("TradingPrice");
                    Notify("Sort_TradingPrice"); //排序用TradingPriceString同步更新
                    //Convert to real value
                    if (StrikePrice != null && StrikePrice != "-")
                    {
                        decimal tp = 0;
                        // Price and strike are read back through their properties. Text that will
                        // not parse leaves tp or sp at 0.
                        decimal.TryParse(TradingPrice, out tp);
                        decimal sp = 0;
                        decimal.TryParse(StrikePrice, out sp);
                        // Codes other than "c" or "p", in either case, leave RealValue as it was.
                        if (CallPut.ToLower() == "c")
                        {
                            this.RealValue = Math.Max(tp - sp, 0).ToString("N");
                        }
                        else if (CallPut.ToLower() == "p")
                        {
                            // Example: a put at strike 100 with price 90 gives "10.00".
                            this.RealValue = Math.Max(sp - tp, 0).ToString("N");
                        }
                    }
                    // Runs for every instrument, option or not, after any intrinsic value has been
                    // written.
                    CalcMarketValue();
                }
            }

        }

        public decimal Sort_TradingPrice //排序用
        {
            get {

                decimal sortNum = (decimal)0.00;
                // decimal.TryParse accepts null and returns false, so a missing price sorts as 0
                // without a separate check.
                decimal.TryParse(TradingPrice, out sortNum);
                return sortNum;
            
            }
            set { }
        }
 

        public string UpperLimitPrice
        {
            // The limit prices are also inputs to the Mid and Theory colours, which are computed
            // only when both limits are present.
            get { return _UpperLimitPrice; }
            set
            {
                if (value == _UpperLimitPrice)
                {
                    return;
                }
                else
                {
                    _UpperLimitPrice = value;
                    Notify("UpperLimitPrice");
                    Notify("Sort_UpperLimitPrice"); //排序用UpperLimitPriceString同步更新
                }
            }
        }

        public decimal Sort_UpperLimitPrice //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((UpperLimitPrice == null) ? "" : UpperLimitPrice.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }


        public string LowerLimitPrice
        {
            get { return _LowerLimitPrice; }
            set
            {
                if (value == _LowerLimitPrice)
                {
                    return;
                }
                else
                {
                    _LowerLimitPrice = value;

                    Notify("LowerLimitPrice");
                    Notify("Sort_LowerLimitPrice"); //排序用LowerLimitPriceString同步更新
                }
            }
        }

        public decimal Sort_LowerLimitPrice //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((LowerLimitPrice == null) ? "" : LowerLimitPrice.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string Change
        {
            get { return _Change; }
            set
            {
                if (value == _Change)
                {
                    return;
                }
                else
                {
                    _Change = value;
                    Notify("Change");
                    Notify("Sort_Change"); //排序用ChangeString同步更新
                }
            }
        }

        public decimal Sort_Change //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                // The up and down arrow marks are removed before parsing, so "▲1.5" sorts as 1.5.
                decimal.TryParse((Change == null) ? "" : Change.Replace("%", "").Replace("▼", "").Replace("▲", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string ChangePercent
        {
            get { return _ChangePercent; }
            set
            {
                if (value == _ChangePercent)
                {
                    return;
                }
                else
                {
                    _ChangePercent = value;
                    // No sort key is announced for this column.
                    Notify("ChangePercent");
                }
            }
        }

        public string MarketValue
        {
            get { return _MarketValue; }
            set
            {
                if (value == _MarketValue)
                {
                    return;
                }
                else
                {

                    _MarketValue = value;
                    Notify("MarketValue");
                    Notify("Sort_MarketValue"); //排序用MarketValueString同步更新
                }
            }
        }

        public decimal Sort_MarketValue //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                // "-" sorts as 0, and the N group separators parse normally.
                decimal.TryParse((MarketValue == null) ? "" : MarketValue.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }


        public string Bid
        {
            get { return _Bid; }
            set
            {
                if (value == _Bid)
                {
                    return;
                }
                else
                {
                    _Bid = value;

                    Notify("Bid");
                    Notify("Sort_Bid"); //排序用BidString同步更新
                    // Liquidation returns Bid or Ask depending on the side, so both setters raise
                    // it.
                    Notify("Liquidation");

                }
            }
        }

        public decimal Sort_Bid //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Bid == null) ? "" : Bid.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string Ask
        {
            get { return _Ask; }
            set
            {
                if (value == _Ask)
                {
                    return;
                }
                else
                {
                    _Ask = value;
                    Notify("Ask");
                    Notify("Sort_Ask"); //排序用AskString同步更新
                    Notify("Liquidation");
                }
            }
        }

        public decimal Sort_Ask //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Ask == null) ? "" : Ask.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }
        /// <summary>
        /// The getter computes the midpoint from Bid and Ask instead of returning the stored value.
        /// A missing side parses as 0, so Bid 10 with an unparsable Ask gives 5. Reading it also
        /// updates ColorMid. The setter only stores the value and notifies.
        /// </summary>
        public string Mid
        {
            get
            {
                string strMid = "";
                // Both texts must be non-null. After that, an empty or unparsable side counts as
                // 0.
                if (this.Bid != null && this.Ask != null)
                {
                    decimal decBid = 0;
                    decimal decAsk = 0;
                    decimal.TryParse(this.Bid, out decBid);
                    decimal.TryParse(this.Ask, out decAsk);
                    // Example: Bid "10" and Ask "10.5" give "10.25". The text follows the current
                    // culture's decimal separator.
                    strMid = string.Format("{0}", (decBid + decAsk) / 2);


                    // The colour needs the reference price and both limit prices. Without them,
                    // ColorMid keeps its previous value.
                    if (strMid != null && this.ReferencePrice != null && this.UpperLimitPrice != null && this.LowerLimitPrice != null)
                    {
                        long lastlong = TCoreAPI.Util.ConvertToTrade(this.Symbol, strMid);
                        long refpricelong = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                        long lupper = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                        long llower = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);
                        // getColorType receives 1 as its first argument, then the mid, reference,
                        // upper and lower prices, all converted to trade units for this symbol.
                        ColorMid = Common.getColorType(1, lastlong, refpricelong, lupper, llower);
                    }
                }
                else
                {
                    ColorMid = 0;
                }
                return strMid;
            }
            set
            {
                if (value == _Mid)
                {
                    return;
                }
                else
                {
                    _Mid = value;
                    Notify("Mid");
                    Notify("Sort_Mid"); //排序用MidString同步更新
                }
            }
        }
        public string Theory
        {
            get { return _Theory; }
            set
            {
                if (value == _Theory)
                {
                    return;
                }
                else
                {
                    _Theory = value;
                    // The colour is compared against the reference and limit prices in trade
                    // units, and only when all of them are present.
                    if (_Theory != null && this.ReferencePrice != null && this.UpperLimitPrice != null && this.LowerLimitPrice != null)
                    {
                        long lastlong = TCoreAPI.Util.ConvertToTrade(this.Symbol, _Theory);
                        long refpricelong = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                        long lupper = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                        long llower = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);
                        ColorTheory = Common.getColorType(1, lastlong, refpricelong, lupper, llower);
                    }
                    // ColorTheory is set before these notifications, so its event fires first.
                    Notify("Theory");
                    Notify("Sort_Theory"); //排序用TheoryString同步更新
                }
            }
        }

        public decimal Sort_Theory //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Theory == null) ? "" : Theory.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// A net long position is valued at Ask, and net short or flat at Bid. Bid and Ask changes
        /// raise "Liquidation" for this reason. The stored field is never read.
        /// </summary>
        public string Liquidation
        {
            get
            {
                if (SumLongQty > SumShortQty)
                {
                    return Ask;
                }
                else
                {
                    return Bid;
                }
            }
            set
            {
                if (value == _Liquidation)
                {
                    return;
                }
                else
                {
                    _Liquidation = value;
                    Notify("Liquidation");
                    Notify("Sort_Liquidation"); //排序用LiquidationString同步更新
                }
            }
        }

        public string RealValue
        {
            get { return _RealValue; }
            set
            {
                if (value == _RealValue)
                {
                    return;
                }
                else
                {
                    _RealValue = value;
                    Notify("RealValue");
                    Notify("Sort_RealValue"); //排序用RealValueString同步更新
                }
            }
        }

        public decimal Sort_RealValue //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse(RealValue == null ? "" : RealValue.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string UsedMargin
        {
            get { return _UsedMargin; }
            set
            {
                if (value == _UsedMargin)
                {
                    return;
                }
                else
                {
                    _UsedMargin = value;
                    Notify("UsedMargin");
                    Notify("Sort_UsedMargin"); //排序用UsedMarginString同步更新
                }
            }
        }

        public decimal Sort_UsedMargin //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((UsedMargin == null) ? "" : UsedMargin.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string FrozenMargin
        {
            get { return _FrozenMargin; }
            set
            {
                if (value == _FrozenMargin)
                {
                    return;
                }
                else
                {
                    _FrozenMargin = value;
                    Notify("FrozenMargin");
                    Notify("Sort_FrozenMargin"); //排序用FrozenMarginString同步更新
                }
            }
        }

        public decimal Sort_FrozenMargin //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((FrozenMargin == null) ? "" : FrozenMargin.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// Commission feeds NetPL = DayPL − Commission ("-" while DayPL has no value).
        /// </summary>
        public string Commission
        {
            get { return _Commission; }
            set
            {
                if (value == _Commission)
                {
                    return;
                }
                else
                {
                    _Commission = value;
                    Notify("Commission");
                    Notify("Sort_Commission"); //排序用CommissionString同步更新

                    decimal comm = 0;
                    decimal.TryParse(Commission, out comm);
                    // Uses the same formula as the DayPL setter, so NetPL agrees whichever of
                    // DayPL and Commission changes last.
                    NetPL = DayPL == long.MinValue ? "-" : (DayPL - comm).ToString("N");
                }
            }
        }

        public decimal Sort_Commission //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Commission == null) ? "" : Commission.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }



        /// <summary>
        /// Empty until futures quote data is attached.
        /// </summary>
        public string Future
        {
            get
            {
                return _Future;
            }
            set
            {
                if (_Future == value)
                {
                    return;
                }
                else
                {
                    _Future = value;
                    Notify("Future");

                }
            }
        }

        public string FutureName
        {
            get
            {

                return _FutureName;
            }
            set
            {
                if (_FutureName == value)
                {
                    return;
                }
                else
                {
                    _FutureName = value;
                    Notify("FutureName");

                }
            }
        }

        /// <summary>
        /// The futures price drives both the exercise hints and the in/out value.
        /// </summary>
        public string FutureTradingPrice
        {
            get { return _FutureTradingPrice; }
            set
            {
                if (value == _FutureTradingPrice)
                {
                    return;
                }
                else
                {
                    _FutureTradingPrice = value;
                    Notify("FutureTradingPrice");
                    Notify("Sort_FutureTradingPrice"); //排序用FutureTradingPriceString同步更新
                    // The hints run before the in/out value. Both read the futures price in the
                    // same order: settlement, trading, previous settlement.
                    this.UpdateExerciseVisibility();
                    this.UpdateInOutValue();
                }
            }
        }

        public decimal Sort_FutureTradingPrice //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((FutureTradingPrice == null) ? "" : FutureTradingPrice.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string FutureChange
        {
            get { return _FutureChange; }
            set
            {
                if (value == _FutureChange)
                {
                    return;
                }
                else
                {
                    _FutureChange = value;
                    Notify("FutureChange");
                    Notify("Sort_FutureChange"); //排序用FutureChangeString同步更新
                }
            }
        }

        public decimal Sort_FutureChange //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((FutureChange == null) ? "" : FutureChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string FutureChangePercent
        {
            get { return _FutureChangePercent; }
            set
            {
                if (value == _FutureChangePercent)
                {
                    return;
                }
                else
                {
                    _FutureChangePercent = value;
                    Notify("FutureChangePercent");
                    Notify("Sort_FutureChangePercent"); //排序用FutureChangePercentString同步更新
                }
            }
        }


        public decimal Sort_FutureChangePercent //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((FutureChangePercent == null) ? "" : FutureChangePercent.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string FutureSettlementPrice
        {
            get { return _FutureSettlementPrice; }
            set
            {
                if (value == _FutureSettlementPrice)
                {
                    return;
                }
                else
                {
                    _FutureSettlementPrice = value;
                    Notify("FutureSettlementPrice");
                    // Only InOutValue is refreshed here. It prefers this settlement price over the
                    // trading price.
                    this.UpdateInOutValue();
                }
            }
        }


        public string FuturePrevSettlementPrice
        {
            get { return _FuturePrevSettlementPrice; }
            set
            {
                if (value == _FuturePrevSettlementPrice)
                {
                    return;
                }
                else
                {
                    _FuturePrevSettlementPrice = value;
                    Notify("FuturePrevSettlementPrice");
                    // The previous settlement is the last fallback for InOutValue, after the
                    // settlement and trading prices.
                    this.UpdateInOutValue();
                }
            }
        }

        public string ReferencePrice
        {
            // ReferencePrice is CalcMarketValue's fallback when the trade price is missing. It is
            // also the comparison base for the Mid and Theory colours.
            get { return _ReferencePrice; }
            set
            {
                if (value == _ReferencePrice)
                {
                    return;
                }
                else
                {
                    _ReferencePrice = value;
                    Notify("ReferencePrice");
                    Notify("Sort_ReferencePrice"); //排序用ReferencePriceString同步更新
                }
            }
        }

        public decimal Sort_ReferencePrice //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((ReferencePrice == null) ? "" : ReferencePrice.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }





        public string PrevSettlementPrice
        {
            get { return _PrevSettlementPrice; }
            set
            {
                if (value == _PrevSettlementPrice)
                {
                    return;
                }
                else
                {
                    _PrevSettlementPrice = value;
                    Notify("PrevSettlementPrice");
                    Notify("Sort_PrevSettlementPrice"); //排序用PrevSettlementPriceString同步更新
                    CalcMarketValue();
                }
            }
        }

        public decimal Sort_PrevSettlementPrice //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((PrevSettlementPrice == null) ? "" : PrevSettlementPrice.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string SettlementPrice
        {
            get { return _SettlementPrice; }
            set
            {
                if (value == _SettlementPrice)
                {
                    return;
                }
                else
                {
                    _SettlementPrice = value;
                    Notify("SettlementPrice");
                    Notify("Sort_SettlementPrice"); //排序用SettlementPriceString同步更新
                }
            }
        }

        public decimal Sort_SettlementPrice //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((SettlementPrice == null) ? "" : SettlementPrice.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string SettlementPriceChange
        {
            get { return _SettlementPriceChange; }
            set
            {
                if (value == _SettlementPriceChange)
                {
                    return;
                }
                else
                {
                    _SettlementPriceChange = value;
                    Notify("SettlementPriceChange");
                    Notify("Sort_SettlementPriceChange"); //排序用SettlementPriceChangeString同步更新
                }
            }

        }

        public decimal Sort_SettlementPriceChange //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((SettlementPriceChange == null) ? "" : SettlementPriceChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string SettlementPriceChangePercent
        {
            get { return _SettlementPriceChangePercent; }
            set
            {
                if (value == _SettlementPriceChangePercent)
                {
                    return;
                }
                else
                {
                    _SettlementPriceChangePercent = value;
                    Notify("SettlementPriceChangePercent");
                    Notify("Sort_SettlementPriceChangePercent"); //排序用SettlementPriceChangePercentString同步更新
                }
            }
        }

        public decimal Sort_SettlementPriceChangePercent //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((SettlementPriceChangePercent == null) ? "" : SettlementPriceChangePercent.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }


        public long OpenPrice
        {
            // Scaled by 10^10, like AvgPrice. CalcOpenCost and OpenPriceString both read it.
            get { return _OpenPrice; }
            set
            {
                if (value == _OpenPrice)
                {
                    return;
                }
                else
                {
                    _OpenPrice = value;
                    Notify("OpenPrice");
                    Notify("OpenPriceString");
                }
            }
        }

        public string OpenPriceString
        {
            get
            {
                string strCurOpenprice = "";
                string sProSymbol = this.Symbol;
                TCoreAPI.Util.InstrumentInfo sprod = TCoreAPI.Util.GetInstrumentInfo(sProSymbol);
                int temp = -1;
                decimal dticksize = 0;
                // Same tick-size rule as AvgPriceString, applied to OpenPrice.
                if (decimal.TryParse(sprod.TickSize, out dticksize))
                {
                    string sticksize = dticksize.ToString();
                    if (sticksize.IndexOf('.') > 0)
                    {
                        temp = sticksize.Length - sticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        temp = 0;
                    }
                    strCurOpenprice = (this.OpenPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(sProSymbol, this.OpenPrice, true, temp + 1);
                }
                else
                {
                    strCurOpenprice = (this.OpenPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(sProSymbol, this.OpenPrice);
                }

                return strCurOpenprice;
            }
            set { }
        }
        public int ColorTrade
        {
            get { return _ColorTrade; }
            set
            {
                if (value == _ColorTrade)
                {
                    return;
                }
                else
                {
                    _ColorTrade = value;
                    Notify("ColorTrade");
                }
            }
        }

        public int ColorUpper
        {
            get { return _ColorUpper; }
            set
            {
                if (value == _ColorUpper)
                {
                    return;
                }
                else
                {
                    _ColorUpper = value;
                    Notify("ColorUpper");
                }
            }
        }

        public int ColorLower
        {
            get { return _ColorLower; }
            set
            {
                if (value == _ColorLower)
                {
                    return;
                }
                else
                {
                    _ColorLower = value;
                    Notify("ColorLower");
                }
            }
        }

        public int ColorChange
        {
            get { return _ColorChange; }
            set
            {
                if (value == _ColorChange)
                {
                    return;
                }
                else
                {
                    _ColorChange = value;
                    Notify("ColorChange");
                }
            }
        }

        public int ColorValue
        {
            get { return _ColorValue; }
            set
            {
                if (value == _ColorValue)
                {
                    return;
                }
                else
                {
                    _ColorValue = value;
                    Notify("ColorValue");
                }
            }
        }

        public int ColorOpenPL
        {
            get { return _ColorOpenPL; }
            set
            {
                if (value == _ColorOpenPL)
                {
                    return;
                }
                else
                {
                    _ColorOpenPL = value;
                    Notify("ColorOpenPL");
                }
            }
        }

        public int ColorDayPL
        {
            get { return _ColorDayPL; }
            set
            {
                if (value == _ColorDayPL)
                {
                    return;
                }
                else
                {
                    _ColorDayPL = value;
                    Notify("ColorDayPL");
                }
            }
        }

        public int ColorNetPL
        {
            get { return _ColorNetPL; }
            set
            {
                if (value == _ColorNetPL)
                {
                    return;
                }
                else
                {
                    _ColorNetPL = value;
                    Notify("ColorNetPL");
                }
            }
        }

        public int ColorPositionCost
        {
            get { return _ColorPositionCost; }

            set
            {
                if (value == _ColorPositionCost)
                {
                    return;
                }
                else
                {
                    _ColorPositionCost = value;

                    Notify("ColorPositionCost");
                }
            }
        }

        public int ColorOpenCost
        {
            get { return _ColorOpenCost; }

            set
            {
                if (value == _ColorOpenCost)
                {
                    return;
                }
                else
                {
                    _ColorOpenCost = value;

                    Notify("ColorOpenCost");
                }
            }
        }

        public int ColorSide
        {
            get { return _ColorSide; }
            set
            {
                if (value == _ColorSide)
                {
                    return;
                }
                else
                {
                    _ColorSide = value;
                    Notify("ColorSide");
                }
            }
        }

        public int ColorQty
        {
            get { return _ColorQty; }
            set
            {
                if (value == _ColorQty)
                {
                    return;
                }
                else
                {
                    _ColorQty = value;
                    Notify("ColorQty");
                }
            }
        }

        public int ColorTheory
        {
            get { return _ColorTheory; }
            set
            {
                if (value == _ColorTheory)
                {
                    return;
                }
                else
                {
                    _ColorTheory = value;
                    Notify("ColorTheory");
                }
            }
        }

        public int ColorMid
        {
            get { return _ColorMid; }
            set
            {
                if (value == _ColorMid)
                {
                    return;
                }
                else
                {
                    _ColorMid = value;
                    Notify("ColorMid");
                }
            }
        }

        public int ColorBid
        {
            get { return _ColorBid; }
            set
            {
                if (value == _ColorBid)
                {
                    return;
                }
                else
                {
                    _ColorBid = value;
                    Notify("ColorBid");
                    // ColorLiquidation follows ColorBid for net short or flat rows, so this setter
                    // raises it.
                    Notify("ColorLiquidation");
                }
            }
        }

        public int ColorAsk
        {
            get { return _ColorAsk; }
            set
            {
                if (value == _ColorAsk)
                {
                    return;
                }
                else
                {
                    _ColorAsk = value;
                    Notify("ColorAsk");
                    // ColorLiquidation follows ColorAsk for net long rows, so this setter raises
                    // it.
                    Notify("ColorLiquidation");
                }
            }
        }

        /// <summary>
        /// Follows the same side rule as Liquidation. The ColorBid and ColorAsk setters raise this
        /// name for that reason.
        /// </summary>
        public int ColorLiquidation
        {
            get
            {
                if (SumLongQty > SumShortQty)
                {
                    return ColorAsk;
                }
                else
                {
                    return ColorBid;
                }
            }
            set { }
        }

        public int ColorAvgPrice
        {
            get { return _ColorAvgPrice; }
            set
            {
                if (value == _ColorAvgPrice)
                {
                    return;
                }
                else
                {
                    _ColorAvgPrice = value;
                    Notify("ColorAvgPrice");
                }
            }
        }

        public int ColorSettlementPrice
        {
            get { return _ColorSettlementPrice; }
            set
            {
                if (value == _ColorSettlementPrice)
                {
                    return;
                }
                else
                {
                    _ColorSettlementPrice = value;
                    Notify("ColorSettlementPrice");
                }
            }
        }

        public int ColorFuture
        {
            get { return _ColorFuture; }
            set
            {
                if (value == _ColorFuture)
                {
                    return;
                }
                else
                {
                    _ColorFuture = value;
                    Notify("ColorFuture");
                }
            }
        }

        public bool IsAnalysis
        {
            get { return _IsAnalysis; }
            set
            {
                if (value == _IsAnalysis)
                {
                    return;
                }
                else
                {
                    _IsAnalysis = value;
                    Notify("IsAnalysis");
                }
            }
        }

        public bool EnableAnalysis
        {
            get { return _EnableAnalysis; }
            set
            {
                if (value == _EnableAnalysis)
                {
                    return;
                }
                else
                {
                    _EnableAnalysis = value;
                    Notify("EnableAnalysis");
                }
            }
        }

        /// <summary>
        /// Keeps the shared symbol filter list in step with this row, then asks the order manager
        /// to apply the filter. Rows sharing a symbol share one list entry.
        /// </summary>
        public bool IsFilter
        {
            get { return _IsFilter; }
            set
            {
                if (value == _IsFilter)
                {
                    return;
                }
                else
                {
                    _IsFilter = value;
                    Notify("IsFilter");
                    if (_IsFilter == true)
                    {
                        // The Contains check keeps the shared list free of duplicates when several
                        // rows with the same symbol are ticked.
                        if (Common.list_filter_position_symbol.Contains(Symbol) == false)
                            Common.list_filter_position_symbol.Add(Symbol);
                    }
                    else
                    {
                        if (Common.list_filter_position_symbol.Contains(Symbol) == true)
                            Common.list_filter_position_symbol.Remove(Symbol);
                    }
                    // The message is sent after the list is updated, so the receiver filters with
                    // the new contents. Its payload is null.
                    Func.SendMessage(this, MessageType.Function, null, "OrderManager_FilterPositionSymbol");
                }
            }
        }

        public string CallPut
        {
            get { return _CallPut; }
            set
            {
                if (value == _CallPut)
                {
                    return;
                }
                else
                {
                    _CallPut = value;
                    Notify("CallPut");
                }
            }
        }

        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (value == _EndDate)
                {
                    return;
                }
                else
                {
                    _EndDate = value;
                    Notify("EndDate");
                    // The end date feeds both LeftDay and the near-expiry flag.
                    UpdateExerciseVisibility();
                }
            }
        }

        public string HV20
        {
            get { return _HV20; }
            set
            {
                if (value == _HV20)
                {
                    return;
                }
                else
                {
                    _HV20 = value;
                    Notify("HV20");
                }
            }
        }

        public string IV
        {
            get { return _IV; }
            set
            {
                if (value == _IV)
                {
                    return;
                }
                else
                {
                    _IV = value;

                    Notify("IV");
                    Notify("Sort_IV"); //排序用IVString同步更新
                }
            }
        }

        public decimal Sort_IV //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((IV == null) ? "" : IV.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string BIV
        {
            get { return _BIV; }
            set
            {
                if (value == _BIV)
                {
                    return;
                }
                else
                {
                    _BIV = value;
                    Notify("BIV");

                }
            }
        }

        public string SIV
        {
            get { return _SIV; }
            set
            {
                if (value == _SIV)
                {
                    return;
                }
                else
                {
                    _SIV = value;
                    Notify("SIV");

                }
            }
        }

        public string PIV
        {
            get { return _PIV; }
            set
            {
                if (value == _PIV)
                {
                    return;
                }
                else
                {
                    _PIV = value;
                    Notify("PIV");

                }
            }
        }

        public string Delta
        {
            get { return _Delta; }
            // Delta is kept as text and parsed again on every read of QtyDelta and DeltaAbs.
            set
            {
                if (value == _Delta)
                {
                    return;
                }
                else
                {
                    _Delta = value;
                    Notify("Delta");
                    Notify("Sort_Delta"); //排序用DeltaString同步更新
                    // DeltaAbs and QtyDelta are derived from Delta on read, so announcing their
                    // names refreshes them.
                    Notify("DeltaAbs");
                    Notify("Sort_DeltaAbs"); //排序用DeltaAbsString同步更新
                    Notify("QtyDelta"); //QtyDelta同步更新
                    Notify("Sort_QtyDelta"); //排序用QtyDelta同步更新
                }
            }
        }

        public decimal Sort_Delta //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Delta == null) ? "" : Delta.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string Gamma
        {
            get { return _Gamma; }
            set
            {
                if (value == _Gamma)
                {
                    return;
                }
                else
                {
                    _Gamma = value;
                    Notify("Gamma");
                    Notify("Sort_Gamma"); //排序用GammaString同步更新
                    Notify("QtyGamma"); //QtyGamma同步更新
                    Notify("Sort_QtyGamma"); //排序用QtyGamma同步更新
                }
            }
        }

        public decimal Sort_Gamma //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Gamma == null) ? "" : Gamma.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string Theta
        {
            get { return _Theta; }
            set
            {
                if (value == _Theta)
                {
                    return;
                }
                else
                {
                    _Theta = value;
                    Notify("Theta");
                    Notify("Sort_Theta"); //排序用ThetaString同步更新
                    Notify("QtyTheta"); //QtyTheta同步更新
                    Notify("Sort_QtyTheta"); //排序用QtyTheta同步更新
                }
            }
        }

        public decimal Sort_Theta //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Theta == null) ? "" : Theta.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string Vega
        {
            get { return _Vega; }
            set
            {
                if (value == _Vega)
                {
                    return;
                }
                else
                {
                    _Vega = value;
                    Notify("Vega");
                    Notify("Sort_Vega"); //排序用VegaString同步更新
                    Notify("QtyVega"); //QtyVega同步更新
                    Notify("Sort_QtyVega"); //排序用QtyVega同步更新
                }
            }
        }

        public decimal Sort_Vega //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Vega == null) ? "" : Vega.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// 持倉Delta=Qty*Delta
        /// </summary>
        public string QtyDelta
        {
            get
            {
                int iPosQty = this.Qty;
                // A net short row negates the quantity, while flat and long rows keep it as
                // stored.
                if (this.SumShortQty > this.SumLongQty)
                {
                    iPosQty = -iPosQty;
                }
                decimal decDelta = 0;
                // Unparsable Delta counts as 0, which gives a zero formatted to the configured
                // decimals.
                decimal.TryParse(this.Delta, out decDelta);
                // The decimals come from Common.frac_Delta. With 2, Delta 0.45 on Qty 4 held short
                // gives "-1.80".
                string strQty = string.Format("{0:F" + Common.frac_Delta + "}", decDelta * iPosQty);

                // Futures rows ignore the Delta text and show the signed quantity itself with the
                // same decimals. With 2, a quantity of 4 held short shows "-4.00".
                if (Symbol.StartsWith("TC.F."))
                {
                    strQty = string.Format("{0:F" + Common.frac_Delta + "}", iPosQty);
                }

                return strQty;


            }
            set { }
        }

        public decimal Sort_QtyDelta //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                // Checks Delta for null but parses QtyDelta.
                decimal.TryParse((Delta == null) ? "" : QtyDelta.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// Same signed-quantity rule as QtyDelta. Gamma 0.02 with 5 contracts short gives -0.10 at
        /// two decimals.
        /// </summary>
        public string QtyGamma
        {
            get
            {
                int iPosQty = this.Qty;
                if (this.SumShortQty > this.SumLongQty)
                {
                    iPosQty = -iPosQty;
                }
                decimal decGamma = 0;
                // Unparsable Gamma counts as 0.
                decimal.TryParse(this.Gamma, out decGamma);
                string strQty = string.Format("{0:F" + Common.frac_Gamma + "}", decGamma * iPosQty);
                return strQty;

            }
            set { }
        }

        public decimal Sort_QtyGamma //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((QtyGamma == null) ? "" : QtyGamma.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string QtyTheta
        {
            get
            {
                int iPosQty = this.Qty;
                if (this.SumShortQty > this.SumLongQty)
                {
                    iPosQty = -iPosQty;
                }
                decimal decTheta = 0;
                decimal.TryParse(this.Theta, out decTheta);
                // Example with Common.frac_Theta at 1: Theta -0.5 on 2 contracts long gives
                // "-1.0".
                string strQty = string.Format("{0:F" + Common.frac_Theta + "}", decTheta * iPosQty);
                return strQty;

            }
            set { }
        }

        public decimal Sort_QtyTheta //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((QtyTheta == null) ? "" : QtyTheta.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string QtyVega
        {
            get
            {
                int iPosQty = this.Qty;
                if (this.SumShortQty > this.SumLongQty)
                {
                    iPosQty = -iPosQty;
                }
                decimal decVega = 0;
                decimal.TryParse(this.Vega, out decVega);
                // Example with Common.frac_Vega at 2: Vega 0.12 on 3 contracts short gives
                // "-0.36".
                string strQty = string.Format("{0:F" + Common.frac_Vega + "}", decVega * iPosQty);
                return strQty;

            }
            set { }
        }

        public decimal Sort_QtyVega //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((QtyVega == null) ? "" : QtyVega.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        /// <summary>
        /// Absolute Delta, so that calls and puts sort by magnitude. Unparsable text gives "0".
        /// </summary>
        public string DeltaAbs //辅助排序-绝对值Delta
        {
            get
            {
                decimal delta = 0;
                decimal.TryParse(Delta, out delta);
                // Math.Abs keeps the parsed scale, so "-0.450" returns "0.450".
                return Math.Abs(delta).ToString();
            }
            set { }
        }

        public decimal Sort_DeltaAbs //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((DeltaAbs == null) ? "" : DeltaAbs.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }



        public string Rho
        {
            // Rho is kept only as text with its own sort key, and no quantity-weighted version
            // exists.
            get { return _Rho; }
            set
            {
                if (value == _Rho)
                {
                    return;
                }
                else
                {
                    _Rho = value;
                    Notify("Rho");
                    Notify("Sort_Rho"); //排序用RhoString同步更新
                }
            }
        }

        public decimal Sort_Rho //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((Rho == null) ? "" : Rho.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public int BidVolume
        {
            get { return _BidVolume; }
            set
            {
                if (value == _BidVolume)
                {
                    return;
                }
                else
                {
                    _BidVolume = value;
                    Notify("BidVolume");

                }
            }
        }

        public int AskVolume
        {
            get { return _AskVolume; }
            set
            {
                if (value == _AskVolume)
                {
                    return;
                }
                else
                {
                    _AskVolume = value;
                    Notify("AskVolume");
                }
            }
        }

        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                if (value == _StrikePrice)
                {
                    return;
                }
                else
                {
                    _StrikePrice = value;
                    Notify("StrikePrice");
                    Notify("Sort_StrikePrice"); //排序用StrikePriceString同步更新
                    // The exercise hints and the in/out value both compare against the strike, so
                    // both are refreshed.
                    this.UpdateExerciseVisibility();
                    this.UpdateInOutValue();

                }
            }
        }

        public decimal Sort_StrikePrice //排序用
        {
            get
            {
                decimal sortNum = (decimal)0.00;
                decimal.TryParse((StrikePrice == null) ? "" : StrikePrice.Replace("%", ""), out sortNum);
                return sortNum;
            }
            set { }
        }

        public string Month
        {
            get { return _Month; }
            set
            {
                if (value == _Month)
                {
                    return;
                }
                else
                {
                    _Month = value;
                    Notify("Month");
                }
            }
        }

        public string PLMark
        {
            get { return _PLMark; }
            set
            {
                if (value == _PLMark)
                {
                    return;
                }
                else
                {
                    _PLMark = value;
                    Notify("PLMark");

                }
            }
        }

        public string PLTrading
        {
            get { return _PLTrading; }
            set
            {
                if (value == _PLTrading)
                {
                    return;
                }
                else
                {
                    _PLTrading = value;
                    Notify("PLTrading");
                }
            }
        }

        public string MarksChg
        {
            get { return _MarksChg; }
            set
            {
                if (value == _MarksChg)
                {
                    return;
                }
                else
                {
                    _MarksChg = value;
                    Notify("MarksChg");
                }
            }
        }

        public string MarksMargin
        {
            get { return _MarksMargin; }
            set
            {
                if (value == _MarksMargin)
                {
                    return;
                }
                else
                {
                    _MarksMargin = value;
                    Notify("MarksMargin");
                }
            }
        }

        public string IVChg
        {
            get { return _IVChg; }
            set
            {
                if (value == _IVChg)
                {
                    return;
                }
                else
                {
                    _IVChg = value;
                    Notify("IVChg");
                }
            }
        }

        public string SL
        {
            get { return _SL; }
            set
            {
                if (value == _SL)
                {
                    return;
                }
                else
                {
                    _SL = value;
                    Notify("SL");
                }
            }
        }

        public string TP
        {
            get { return _TP; }
            set
            {
                if (value == _TP)
                {
                    return;
                }
                else
                {
                    _TP = value;
                    Notify("TP");
                }
            }
        }

        /// <summary>
        /// CalcMVO compares this with the account currency and, when they differ, looks up the rate
        /// for "thisCurrency/accountCurrency".
        /// </summary>
        public string CurrencyToClient
        {
            get { return _CurrencyToClient; }
            set
            {
                if (value == _CurrencyToClient)
                {
                    return;
                }
                else
                {
                    _CurrencyToClient = value;
                    Notify("CurrencyToClient");
                }
            }
        }

        /// <summary>
        /// Expanding or collapsing asks the order manager to reapply its filter.
        /// </summary>
        public bool IsExpand
        {
            get { return _IsExpand; }
            set
            {
                if (value == _IsExpand)
                {
                    return;
                }
                else
                {
                    _IsExpand = value;
                    Notify("IsExpand");
                    // Unlike IsFilter, this message is sent with an empty string as its payload.
                    Func.SendMessage(this, MessageType.Function, "", "OrderManager_SetFilter");
                }
            }
        }

        public bool IsDetail
        {
            get { return _IsDetail; }
            set
            {
                if (value == _IsDetail)
                {
                    return;
                }
                else
                {
                    _IsDetail = value;
                    Notify("IsDetail");
                }
            }
        }



        public string StrategyNo
        {
            get { return _StrategyNo; }
            set
            {
                if (value == _StrategyNo)
                {
                    return;
                }
                else
                {
                    _StrategyNo = value;
                    Notify("StrategyNo");
                }
            }
        }

        public string Strategy
        {
            get { return _Strategy; }
            set
            {
                if (value == _Strategy)
                {
                    return;
                }
                else
                {
                    _Strategy = value;
                    Notify("Strategy");

                }
            }
        }


        public int GroupQty
        {
            get { return _GroupQty; }
            set
            {
                if (value == _GroupQty)
                {
                    return;
                }
                else
                {
                    _GroupQty = value;
                    Notify("GroupQty");
                }
            }
        }

        public string UID
        {
            get { return _UID; }
            set
            {
                if (value == _UID)
                {
                    return;
                }
                else
                {
                    _UID = value;
                    Notify("UID");
                }
            }
        }

        public string GroupPrice
        {
            get { return _GroupPrice; }
            set
            {
                if (value == _GroupPrice)
                {
                    return;
                }
                else
                {
                    _GroupPrice = value;
                    Notify("GroupPrice");
                }
            }
        }

        public Visibility ExpanderVisibility
        {
            get { return _ExpanderVisibility; }
            set
            {
                if (value == _ExpanderVisibility)
                {
                    return;
                }
                else
                {
                    _ExpanderVisibility = value;
                    Notify("ExpanderVisibility");
                }
            }
        }

        public Visibility ExerciseVisibility1
        {
            get { return _ExerciseVisibility1; }
            set
            {
                if (value == _ExerciseVisibility1)
                {
                    return;
                }
                else
                {
                    _ExerciseVisibility1 = value;
                    Notify("ExerciseVisibility1");
                }
            }
        }
        public Visibility ExerciseVisibility2
        {
            get { return _ExerciseVisibility2; }
            set
            {
                if (value == _ExerciseVisibility2)
                {
                    return;
                }
                else
                {
                    _ExerciseVisibility2 = value;
                    Notify("ExerciseVisibility2");
                }
            }
        }
        public Visibility ExerciseVisibility3
        {
            get { return _ExerciseVisibility3; }
            set
            {
                if (value == _ExerciseVisibility3)
                {
                    return;
                }
                else
                {
                    _ExerciseVisibility3 = value;
                    Notify("ExerciseVisibility3");
                }
            }
        }
        public Visibility ExerciseVisibility4
        {
            get { return _ExerciseVisibility4; }
            set
            {
                if (value == _ExerciseVisibility4)
                {
                    return;
                }
                else
                {
                    _ExerciseVisibility4 = value;
                    Notify("ExerciseVisibility4");
                }
            }
        }

        public Visibility TimeCloseVisibility
        {
            get { return _TimeCloseVisibility; }
            set
            {
                if (value == _TimeCloseVisibility)
                {
                    return;
                }
                else
                {
                    _TimeCloseVisibility = value;
                    Notify("TimeCloseVisibility");
                }
            }
        }

        public string SecurityName
        {
            get { return _SecurityName; }
            set
            {
                if (value == _SecurityName)
                {
                    return;
                }
                else
                {
                    _SecurityName = value;
                    Notify("SecurityName");
                }
            }
        }

        public int LeftDay
        {
            get { return _LeftDay; }
            set
            {
                if (value == _LeftDay)
                {
                    return;
                }
                else
                {
                    _LeftDay = value;
                    Notify("LeftDay");
                }
            }
        }

        /// <summary>
        /// The label comes from resources, with "Left Day: " as the fallback text.
        /// </summary>
        public string LeftDayString
        {
            get
            {
                // Example: 3 days left shows "Left Day: 3" when the fallback label is used.
                return I4Framework.Func.GetResource("PositionReport.k46", "Left Day: ").ToString() + _LeftDay;
            }
            set { }
        }

        public int FrozenAmount
        {
            get { return _FrozenAmount; }
            set
            {
                if (value == _FrozenAmount)
                {
                    return;
                }
                else
                {
                    _FrozenAmount = value;
                    Notify("FrozenAmount");
                    // AvailableAmount subtracts the frozen amount, so it is re-announced.
                    Notify("AvailableAmount");
                    SetBtnEnable();
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from Qty and FrozenAmount, which is why the Qty and
        /// FrozenAmount setters raise this name.
        /// </summary>
        public int AvailableAmount
        {
            get
            {
                // Here Math.Abs(int) is outside any try, so a Qty of int.MinValue throws from this
                // getter. Both values are taken as absolute values, so Qty 10 with FrozenAmount -3
                // gives 7.
                _AvailableAmount = Math.Abs(this.Qty) - Math.Abs(this._FrozenAmount);

                if (this.SumLongQty < this.SumShortQty)
                {
                    _AvailableAmount = -_AvailableAmount;
                }

                return _AvailableAmount;
            }

            set { }

        }

        public int LongFrozen
        {
            get { return _LongFrozen; }
            set
            {
                if (value == _LongFrozen)
                {
                    return;
                }
                else
                {
                    _LongFrozen = value;
                    Notify("LongFrozen");
                }
            }
        }

        public int ShortFrozen
        {
            get { return _ShortFrozen; }
            set
            {
                if (value == _ShortFrozen)
                {
                    return;
                }
                else
                {
                    _ShortFrozen = value;
                    Notify("ShortFrozen");
                }
            }
        }

        public int LongFrozenAmount
        {
            get { return _LongFrozenAmount; }
            set
            {
                if (value == _LongFrozenAmount)
                {
                    return;
                }
                else
                {
                    _LongFrozenAmount = value;
                    Notify("LongFrozenAmount");
                }
            }
        }

        public int ShortFrozenAmount
        {
            get { return _ShortFrozenAmount; }
            set
            {
                if (value == _ShortFrozenAmount)
                {
                    return;
                }
                else
                {
                    _ShortFrozenAmount = value;
                    Notify("ShortFrozenAmount");
                }
            }
        }

        public int OpenVolume
        {
            get { return _OpenVolume; }
            set
            {
                if (value == _OpenVolume)
                {
                    return;
                }
                else
                {
                    _OpenVolume = value;
                    Notify("OpenVolume");
                }
            }
        }

        public int CloseVolume
        {
            get { return _CloseVolume; }
            set
            {
                if (value == _CloseVolume)
                {
                    return;
                }
                else
                {
                    _CloseVolume = value;
                    Notify("CloseVolume");
                }
            }
        }

        public string OpenAmount
        {
            get { return _OpenAmount; }
            set
            {
                if (value == _OpenAmount)
                {
                    return;
                }
                else
                {
                    _OpenAmount = value;
                    Notify("OpenAmount");
                }
            }
        }

        public string CloseAmount
        {
            get { return _CloseAmount; }
            set
            {
                if (value == _CloseAmount)
                {
                    return;
                }
                else
                {
                    _CloseAmount = value;
                    Notify("CloseAmount");
                }
            }
        }

        public string OpenCost
        {
            get { return _OpenCost; }
            set
            {
                if (value == _OpenCost)
                {
                    return;
                }
                else
                {
                    _OpenCost = value;
                    Notify("OpenCost");
                }
            }
        }

        public string CloseProfitByDate
        {
            get { return _CloseProfitByDate; }
            set
            {
                if (value == _CloseProfitByDate)
                {
                    return;
                }
                else
                {
                    _CloseProfitByDate = value;
                    Notify("CloseProfitByDate");
                }
            }
        }

        public string CloseProfitByTrade
        {
            get { return _CloseProfitByTrade; }
            set
            {
                if (value == _CloseProfitByTrade)
                {
                    return;
                }
                else
                {
                    _CloseProfitByTrade = value;
                    Notify("CloseProfitByTrade");
                }
            }
        }

        public string PreMargin
        {
            get { return _PreMargin; }
            set
            {
                if (value == _PreMargin)
                {
                    return;
                }
                else
                {
                    _PreMargin = value;
                    Notify("PreMargin");
                }
            }
        }

        public string FrozenCash
        {
            get { return _FrozenCash; }
            set
            {
                if (value == _FrozenCash)
                {
                    return;
                }
                else
                {
                    _FrozenCash = value;
                    Notify("FrozenCash");
                }
            }
        }

        public string CashIn
        {
            get { return _CashIn; }
            set
            {
                if (value == _CashIn)
                {
                    return;
                }
                else
                {
                    _CashIn = value;
                    Notify("CashIn");
                }
            }
        }

        public int StrikeFrozen
        {
            get { return _StrikeFrozen; }
            set
            {
                if (value == _StrikeFrozen)
                {
                    return;
                }
                else
                {
                    _StrikeFrozen = value;
                    Notify("StrikeFrozen");
                }
            }
        }

        public string StrikeFrozenAmount
        {
            get { return _StrikeFrozenAmount; }
            set
            {
                if (value == _StrikeFrozenAmount)
                {
                    return;
                }
                else
                {
                    _StrikeFrozenAmount = value;
                    Notify("StrikeFrozenAmount");
                }
            }
        }

        public int AbandonFrozen
        {
            get { return _AbandonFrozen; }
            set
            {
                if (value == _AbandonFrozen)
                {
                    return;
                }
                else
                {
                    _AbandonFrozen = value;
                    Notify("AbandonFrozen");
                }
            }
        }

        public int CombLongPosition
        {
            get { return _CombLongPosition; }
            set
            {
                if (value == _CombLongPosition)
                {
                    return;
                }
                else
                {
                    _CombLongPosition = value;
                    Notify("CombLongPosition");
                }
            }
        }

        public int CombShortPosition
        {
            get { return _CombShortPosition; }
            set
            {
                if (value == _CombShortPosition)
                {
                    return;
                }
                else
                {
                    _CombShortPosition = value;
                    Notify("CombShortPosition");
                }
            }
        }

        public int CombLongFrozen
        {
            get { return _CombLongFrozen; }
            set
            {
                if (value == _CombLongFrozen)
                {
                    return;
                }
                else
                {
                    _CombLongFrozen = value;
                    Notify("CombLongFrozen");
                }
            }
        }

        public int CombShortFrozen
        {
            get { return _CombShortFrozen; }
            set
            {
                if (value == _CombShortFrozen)
                {
                    return;
                }
                else
                {
                    _CombShortFrozen = value;
                    Notify("CombShortFrozen");
                }
            }
        }

        public int Covered
        {
            get { return _Covered; }
            set
            {
                if (value == _Covered)
                {
                    return;
                }
                else
                {
                    _Covered = value;
                    Notify("Covered");
                }
            }
        }

        public int TodayLongQty
        {
            get { return _TodayLongQty; }
            set
            {
                if (value == _TodayLongQty)
                {
                    return;
                }
                else
                {
                    _TodayLongQty = value;
                    Notify("TodayLongQty");
                }
            }
        }

        public int TodayShortQty
        {
            get { return _TodayShortQty; }
            set
            {
                if (value == _TodayShortQty)
                {
                    return;
                }
                else
                {
                    _TodayShortQty = value;
                    Notify("TodayShortQty");
                }
            }
        }

        public int YdLongQty
        {
            get { return _YdLongQty; }
            set
            {
                if (value == _YdLongQty)
                {
                    return;
                }
                else
                {
                    _YdLongQty = value;
                    Notify("YdLongQty");
                }
            }
        }

        public int YdShortQty
        {
            get { return _YdShortQty; }
            set
            {
                if (value == _YdShortQty)
                {
                    return;
                }
                else
                {
                    _YdShortQty = value;
                    Notify("YdShortQty");
                }
            }
        }

        public long LongAvgPrice
        {
            get { return _LongAvgPrice; }
            set
            {
                if (value == _LongAvgPrice)
                {
                    return;
                }
                else
                {
                    _LongAvgPrice = value;
                    Notify("LongAvgPrice");
                    Notify("LongAvgPriceString");
                }
            }
        }

        public string LongAvgPriceString
        {
            get
            {
                string strCurOpenprice = "";
                string sProSymbol = this.Symbol;
                TCoreAPI.Util.InstrumentInfo sprod = TCoreAPI.Util.GetInstrumentInfo(sProSymbol);
                int temp = -1;
                decimal dticksize = 0;
                // Same tick-size rule as AvgPriceString, applied to the long-side average price.
                if (decimal.TryParse(sprod.TickSize, out dticksize))
                {
                    string sticksize = dticksize.ToString();
                    if (sticksize.IndexOf('.') > 0)
                    {
                        temp = sticksize.Length - sticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        temp = 0;
                    }
                    strCurOpenprice = (this.LongAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(sProSymbol, this.LongAvgPrice, true, temp + 1);
                }
                else
                {
                    strCurOpenprice = (this.LongAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(sProSymbol, this.LongAvgPrice);
                }
                return strCurOpenprice;
            }
            set { }
        }

        public long ShortAvgPrice
        {
            get { return _ShortAvgPrice; }
            set
            {
                if (value == _ShortAvgPrice)
                {
                    return;
                }
                else
                {
                    _ShortAvgPrice = value;
                    Notify("ShortAvgPrice");
                    Notify("ShortAvgPriceString");
                }
            }
        }

        public string ShortAvgPriceString
        {
            get
            {
                string strCurOpenprice = "";
                string sProSymbol = this.Symbol;
                TCoreAPI.Util.InstrumentInfo sprod = TCoreAPI.Util.GetInstrumentInfo(sProSymbol);
                int temp = -1;
                decimal dticksize = 0;
                // Same tick-size rule as AvgPriceString, applied to the short-side average price.
                if (decimal.TryParse(sprod.TickSize, out dticksize))
                {
                    string sticksize = dticksize.ToString();
                    if (sticksize.IndexOf('.') > 0)
                    {
                        temp = sticksize.Length - sticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        temp = 0;
                    }
                    strCurOpenprice = (this.ShortAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(sProSymbol, this.ShortAvgPrice, true, temp + 1);
                }
                else
                {
                    strCurOpenprice = (this.ShortAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(sProSymbol, this.ShortAvgPrice);
                }
                return strCurOpenprice;
            }
            set { }
        }

        public int WorkingLong
        {
            get { return _WorkingLong; }
            set
            {
                if (value == _WorkingLong)
                {
                    return;
                }
                else
                {
                    _WorkingLong = value;
                    Notify("WorkingLong");
                }
            }
        }

        public int WorkingShort
        {
            get { return _WorkingShort; }
            set
            {
                if (value == _WorkingShort)
                {
                    return;
                }
                else
                {
                    _WorkingShort = value;
                    Notify("WorkingShort");
                }
            }
        }

        public string Time
        {
            get { return _Time; }
            set
            {
                if (value == _Time)
                {
                    return;
                }
                else
                {
                    _Time = value;
                    Notify("Time");
                }
            }
        }

        public string Exchange
        {
            get { return _Exchange; }
            set
            {
                if (value == _Exchange)
                {
                    return;
                }
                else
                {
                    _Exchange = value;
                    Notify("Exchange");
                }
            }
        }

        public string ProductType
        {
            get { return _ProductType; }
            set
            {
                if (value == _ProductType)
                {
                    return;
                }
                else
                {
                    _ProductType = value;
                    Notify("ProductType");
                }
            }
        }

        public string SpreadType
        {
            get { return _SpreadType; }
            set
            {
                if (value == _SpreadType)
                {
                    return;
                }
                else
                {
                    _SpreadType = value;
                    Notify("SpreadType");
                }
            }
        }

        public decimal InOutValue
        {
            get { return _InOutValue; }
            set
            {
                if (value == _InOutValue)
                {
                    return;
                }
                else
                {
                    _InOutValue = value;
                    Notify("InOutValue");
                    Notify("InOutValueString");
                }
            }
        }

        public string InOutValueString
        {
            get
            {
                // "N" shows two decimals in most cultures, so 5 becomes "5.00" and -5 becomes
                // "-5.00".
                return this.InOutValue.ToString("N");
            }
            set { }
        }

        public int LongSelfCloseVolume
        {
            get { return _LongSelfCloseVolume; }
            set
            {
                if (value == _LongSelfCloseVolume)
                {
                    return;
                }
                else
                {
                    _LongSelfCloseVolume = value;
                    Notify("LongSelfCloseVolume");
                }
            }
        }

        public int ShortSelfCloseVolume
        {
            get { return _ShortSelfCloseVolume; }
            set
            {
                if (value == _ShortSelfCloseVolume)
                {
                    return;
                }
                else
                {
                    _ShortSelfCloseVolume = value;
                    Notify("ShortSelfCloseVolume");
                }
            }
        }

        public int Lock_ExecFrozen
        {
            get { return _Lock_ExecFrozen; }
            set
            {
                if (value == _Lock_ExecFrozen)
                {
                    return;
                }
                else
                {
                    _Lock_ExecFrozen = value;
                    Notify("Lock_ExecFrozen");
                }
            }
        }

        public int LongAvailable
        {
            get { return _LongAvailable; }
            set
            {
                if (value == _LongAvailable)
                {
                    return;
                }
                else
                {
                    _LongAvailable = value;
                    Notify("LongAvailable");
                    // LongAvailable is part of the close-button rule, so the button state is
                    // re-evaluated.
                    SetBtnEnable();
                }
            }
        }

        public int ShortAvailable
        {
            get { return _ShortAvailable; }
            set
            {
                if (value == _ShortAvailable)
                {
                    return;
                }
                else
                {
                    _ShortAvailable = value;
                    Notify("ShortAvailable");
                    SetBtnEnable();
                }
            }
        }

        public int TodayBuyQty
        {
            get { return _TodayBuyQty; }
            set
            {
                if (value == _TodayBuyQty)
                {
                    return;
                }
                else
                {
                    _TodayBuyQty = value;
                    Notify("TodayBuyQty");
                }
            }
        }

        public int TodaySellQty
        {
            get { return _TodaySellQty; }
            set
            {
                if (value == _TodaySellQty)
                {
                    return;
                }
                else
                {
                    _TodaySellQty = value;
                    Notify("TodaySellQty");
                }
            }
        }

        public int TodayTotalQty
        {
            get { return _TodayTotalQty; }
            set
            {
                if (value == _TodayTotalQty)
                {
                    return;
                }
                else
                {
                    _TodayTotalQty = value;
                    Notify("TodayTotalQty");
                }
            }
        }

        public string OptionStyle
        {
            get { return _OptionStyle; }
            set
            {
                if (value == _OptionStyle)
                {
                    return;
                }
                else
                {
                    _OptionStyle = value;
                    Notify("OptionStyle");
                }
            }
        }

        /// <summary>
        /// 1 while either in-the-money hint is visible, -1 while either out-of-the-money hint is
        /// visible, otherwise 0. It is raised at the end of UpdateExerciseVisibility, except on the
        /// early return when a price is missing.
        /// </summary>
        public int ExerciseStatus
        {
            get
            {
                if (this.ExerciseVisibility1 == Visibility.Visible || this.ExerciseVisibility2 == Visibility.Visible)
                    return 1;
                if (this.ExerciseVisibility3 == Visibility.Visible || this.ExerciseVisibility4 == Visibility.Visible)
                    return -1;
                return 0;
            }
            set { }

        }

        /// <summary>
        /// Option rows only. It shows the near-expiry flag for 0 to 6 days left and picks one of
        /// four exercise hints. Hints 1 and 2 are in the money, for long and for short or flat.
        /// Hints 3 and 4 are out of the money, or have no price.
        /// </summary>
        private void UpdateExerciseVisibility()
        {
            // Non-option rows return here, so their LeftDay stays as computed in the constructor.
            if (this.Symbol.StartsWith("TC.O.") == false)
            {
                return;
            }


            int iLeftDay = -1;
            DateTime dtc;
            string sEndDate;
            DateTime dte;
            TimeSpan ts;
            try
            {
                dtc = DateTime.Now;
                dtc = Convert.ToDateTime(dtc.ToString("yyyy/MM/dd"));

                sEndDate = EndDate;
                // A null EndDate throws here and the exception is swallowed, which leaves iLeftDay
                // at -1.
                if (sEndDate.Length == 8)
                {
                    sEndDate = sEndDate.Substring(0, 4) + "/" + sEndDate.Substring(4, 2) + "/" + sEndDate.Substring(6, 2);
                }
                // The empty check comes after the length check. "" has length 0, so it reaches
                // this test and skips the parse.
                if (sEndDate != "")
                {
                    dte = Convert.ToDateTime(sEndDate);
                    ts = dte.Subtract(dtc);
                    iLeftDay = ts.Days;
                    // LeftDay changes only after both dates have parsed. A failed parse keeps the
                    // previous count.
                    this.LeftDay = iLeftDay;
                }
            }
            catch (Exception)
            {
            }

            // With an unknown or past end date, iLeftDay stays -1 and the flag stays hidden.
            if (iLeftDay >= 0 && iLeftDay <= 6)
            {
                // Example: an end date three days ahead gives 3 and shows the flag, while seven
                // days ahead hides it.
                this.TimeCloseVisibility = Visibility.Visible;
            }
            else
            {
                this.TimeCloseVisibility = Visibility.Collapsed;
            }

            decimal decStrikePrice = 0;
            // An unparsable strike reads as 0 and sends the row into the no-price branch below.
            decimal.TryParse(this.StrikePrice, out decStrikePrice);
            // The futures price is taken from the first positive of settlement, trading and
            // previous settlement, in that order.
            decimal decFuturePrice = 0;
            decimal.TryParse(this.FutureSettlementPrice, out decFuturePrice);
            if (decFuturePrice <= 0)
            {
                decimal.TryParse(this.FutureTradingPrice, out decFuturePrice);
            }
            if (decFuturePrice <= 0)
            {
                decimal.TryParse(this.FuturePrevSettlementPrice, out decFuturePrice);
            }

            if (decFuturePrice == 0 || decStrikePrice == 0)
            {
                this.ValueType = 2;
                this.ExerciseVisibility1 = Visibility.Collapsed;
                this.ExerciseVisibility2 = Visibility.Collapsed;
                // The long hint depends only on SumLongQty > 0. A row holding both sides shows the
                // long hint.
                if (this.SumLongQty > 0)
                {
                    this.ExerciseVisibility3 = Visibility.Visible;
                    this.ExerciseVisibility4 = Visibility.Collapsed;
                }
                else
                {
                    this.ExerciseVisibility3 = Visibility.Collapsed;
                    this.ExerciseVisibility4 = Visibility.Visible;
                }
                return;
            }

            // CallPut is compared case-sensitively. Any code other than "C" or "P" leaves the
            // hints from the previous call unchanged.
            if (this.CallPut == "C")
            {
                // A call is in the money when futures > strike, and a put when futures < strike.
                // Equal prices count as out of the money.
                if (decFuturePrice > decStrikePrice)
                {
                    // Example: a call at strike 100 with futures at 105 shows hint 1 when
                    // SumLongQty is 2, and hint 2 when there is no long quantity.
                    this.ValueType = 1;
                    this.ExerciseVisibility3 = Visibility.Collapsed;
                    this.ExerciseVisibility4 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        this.ExerciseVisibility1 = Visibility.Visible;
                        this.ExerciseVisibility2 = Visibility.Collapsed;
                    }
                    else
                    {
                        this.ExerciseVisibility1 = Visibility.Collapsed;
                        this.ExerciseVisibility2 = Visibility.Visible;
                    }
                }
                else
                {
                    this.ValueType = 2;
                    this.ExerciseVisibility1 = Visibility.Collapsed;
                    this.ExerciseVisibility2 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        this.ExerciseVisibility3 = Visibility.Visible;
                        this.ExerciseVisibility4 = Visibility.Collapsed;
                    }
                    else
                    {
                        this.ExerciseVisibility3 = Visibility.Collapsed;
                        this.ExerciseVisibility4 = Visibility.Visible;
                    }
                }
            }
            else if (this.CallPut == "P")
            {
                // Example: a put at strike 100 with futures at 95 is in the money, while futures
                // at 100 or above count as out.
                if (decFuturePrice < decStrikePrice)
                {
                    this.ValueType = 1;
                    this.ExerciseVisibility3 = Visibility.Collapsed;
                    this.ExerciseVisibility4 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        this.ExerciseVisibility1 = Visibility.Visible;
                        this.ExerciseVisibility2 = Visibility.Collapsed;
                    }
                    else
                    {
                        this.ExerciseVisibility1 = Visibility.Collapsed;
                        this.ExerciseVisibility2 = Visibility.Visible;
                    }
                }
                else
                {
                    this.ValueType = 2;
                    this.ExerciseVisibility1 = Visibility.Collapsed;
                    this.ExerciseVisibility2 = Visibility.Collapsed;
                    if (this.SumLongQty > 0)
                    {
                        this.ExerciseVisibility3 = Visibility.Visible;
                        this.ExerciseVisibility4 = Visibility.Collapsed;
                    }
                    else
                    {
                        this.ExerciseVisibility3 = Visibility.Collapsed;
                        this.ExerciseVisibility4 = Visibility.Visible;
                    }
                }
            }

            // ExerciseStatus reads all four hints, so it is raised once after they have settled.
            Notify("ExerciseStatus");
        }

        /// <summary>
        /// Signed moneyness: futures − strike for calls, strike − futures for puts. Futures 105
        /// against strike 100 gives 5 for the call and -5 for the put. A missing futures price
        /// counts as 0, so the value then equals -strike for calls and +strike for puts.
        /// </summary>
        private void UpdateInOutValue()
        {
            // Rows without a "C" or "P" code keep their previous InOutValue.
            if (this.CallPut == "C" || this.CallPut == "P")
            {
                decimal decStrikePrice = 0;
                decimal.TryParse(this.StrikePrice, out decStrikePrice);
                decimal decFuturePrice = 0;
                // Same fallback order as UpdateExerciseVisibility: settlement first, then trading,
                // then previous settlement.
                decimal.TryParse(this.FutureSettlementPrice, out decFuturePrice);
                if (decFuturePrice <= 0)
                {
                    decimal.TryParse(this.FutureTradingPrice, out decFuturePrice);
                }
                if (decFuturePrice <= 0)
                {
                    decimal.TryParse(this.FuturePrevSettlementPrice, out decFuturePrice);
                }

                if (this.CallPut == "C")
                {
                    this.InOutValue = decFuturePrice - decStrikePrice;
                }
                else if (this.CallPut == "P")
                {
                    this.InOutValue = decStrikePrice - decFuturePrice;
                }
            }
        }

        /// <summary>
        /// Holds the object the row treats as its data source. The constructor sets it to the row
        /// itself.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }

        public object QuoteData   //自已的報價來源
        {
            get { return _QuoteData; }
            // The quote references are stored and returned as given, with no further logic in this
            // class.
            set { _QuoteData = value; }
        }

        public object QuoteDataGreeks   //自己的greek報價來源
        {
            get { return _QuoteDataGreeks; }
            set { _QuoteDataGreeks = value; }
        }

        #endregion
    }
}
