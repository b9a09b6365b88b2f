/*
 * Drives a quote panel bound to one shared TargetData and tracks three symbols held in Common: an
 * underlying, a future and a hot contract. Loading the control starts a background thread that
 * fetches and connects the quote API. Once login succeeds, the stored symbols are subscribed,
 * along with greeks chosen by the underlying's prefix. The Sub and UnSub methods then swap single
 * symbols, each storing or blanking the Common field and filling or resetting the matching display
 * fields. TC.S. and TC.F.TWF. underlyings carry their own greeks, while other TC.F. underlyings
 * use the hot symbol's, so the underlying should be set before the hot symbol and cleared after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using I4Framework;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Ink;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using MessageBox = System.Windows.MessageBox;
using System.Threading;

namespace TQuote
{
    public partial class TargetQuote : UserControl
    {
        /// <summary>
        /// Points at the most recently constructed instance, because the constructor overwrites it
        /// each time.
        /// </summary>
        public static TargetQuote self = null;

        /// <summary>
        /// Static, so a Tag of "0" on any instance turns the bid/ask buttons off for every instance
        /// loaded afterwards; this class never sets it back to true.
        /// </summary>
        public static bool showTechChartButton = true;

        /// <summary>
        /// Stays null until the thread started in Loaded fetches it, so Sub/UnSub calls made before
        /// that pass a null API.
        /// </summary>
        TCQuoteAPIEx QuoteAPI = null;

        /// <summary>
        /// One static instance serves as DataContext for every TargetQuote, so all panels show and
        /// clear the same values.
        /// </summary>
        public static TargetData target = new TargetData();

        public TargetQuote()
        {
            InitializeComponent();
            self = this;
            this.DataContext = target;

            this.Loaded +=new RoutedEventHandler(TargetQuote_Loaded);
        }

        void TargetQuote_Loaded(object sender, RoutedEventArgs e)
        {
            // Connecting runs off the UI thread; if GetQuoteAPI returns null, QuoteAPI stays null
            // and the next Loaded event tries again.
            if (QuoteAPI == null)
            {
                Thread thread = new Thread(ConnectQuoteAPI);
                thread.Start();
            }

            if (this.Tag != null)
            {
                if (this.Tag.ToString() == "0")
                {
                    showTechChartButton = false;
                }
            }

            // When enabled, the bid/ask borders and buttons replace the plain price texts, which
            // are hidden even though they still get a hand cursor and underline.
            if (showTechChartButton)
            {
                this.text_buyprice.Cursor = Cursors.Hand;
                this.text_sellprice.Cursor = Cursors.Hand;

                this.text_buyprice.TextDecorations = System.Windows.TextDecorations.Underline;
                this.text_sellprice.TextDecorations = System.Windows.TextDecorations.Underline;

                this.border_bid.Visibility = Visibility.Visible;
                this.border_ask.Visibility = Visibility.Visible;
                this.btn_bid.Visibility = Visibility.Visible;
                this.btn_ask.Visibility = Visibility.Visible;

                this.text_buyprice.Visibility = Visibility.Hidden;
                this.text_sellprice.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets the panel's quote API, hooks its login message and the board's quote handler (the panel's
        /// quotes show through the board), then connects; the login message subscribes the target symbols.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
            if (QuoteAPI == null)
                return;
            QuoteAPI.OnCommandMsg += new _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
            // The board's handler is attached only if a TQuoteUC exists when this thread runs; a
            // board created later gets no quote data from this API.
            if (TQuoteUC.self != null)
                QuoteAPI.OnQuoteData += new _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(TQuoteUC.self.QuoteAPI_OnQuoteData);
            TCoreAPI.Quote.Connect(QuoteAPI, 0);
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only quote notifications matter here, and login-ready is acknowledged without
            // action.
            if (MsgType != (int)Define.TCLIBCMD.TC_QUOTE_NOTIFY)
                return;
            switch (MsgCode)
            {
                case (int)Define.TC_API_LOGIN_MSG.EVENT_API_QUOTE_LOGINREADY:
                    break;
                case (int)Define.TC_API_LOGIN_MSG.EVENT_API_QUOTE_LOGINOK:
                    // The symbol paired with the underlying is the future for a TC.S. underlying
                    // and the hot contract for a TC.F. one; with any other prefix it stays empty
                    // and the empty string is passed to SubSymbol.
                    string symbolFuture = "";
                    if (Common.target_symbol_underlying.StartsWith("TC.S."))
                    {
                        symbolFuture = Common.target_symbol_future;
                    }
                    else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                    {
                        symbolFuture = Common.target_symbol_hot;
                    }
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, symbolFuture);
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, Common.target_symbol_underlying);

                    // Example: an underlying starting TC.F.TWF. takes its own greeks, while one
                    // starting TC.F. with any other third segment takes the hot symbol's greeks.
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_underlying, "");
                    else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_hot, "");

                    break;
                default:
                    break;
            }
        }

        public void UnSubFuture()
        {
            if (Common.target_symbol_future != "")
            {
                // Unsubscribes with the stored symbol before blanking it, then resets only the
                // future's display fields; a second call does nothing because the symbol is then
                // empty.
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, Common.target_symbol_future);
                Common.target_symbol_future = "";
                ClearData_Future();
            }
        }

        public void UnSubUnderlying()
        {
            if (Common.target_symbol_underlying != "")
            {
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, Common.target_symbol_underlying);

                // Greeks are dropped here only for the prefixes whose greeks were subscribed on
                // the underlying itself.
                if (Common.target_symbol_underlying.StartsWith("TC.S") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_underlying, "");

                Common.target_symbol_underlying = "";
                ClearData_Underlying();
            }
        }

        public void UnSubHot()
        {
            if (Common.target_symbol_hot != "")
            {
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, Common.target_symbol_hot);

                // Reads the underlying to learn whether greeks were taken on the hot symbol, so
                // UnSubHot must run before UnSubUnderlying blanks it; in the other order those
                // greeks stay subscribed.
                if (Common.target_symbol_underlying.StartsWith("TC.F") && !Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_hot, "");

                Common.target_symbol_hot = "";
                ClearData_Hot();
            }
        }

        public void SubFuture(string symbol)
        {
            // Passing the current symbol again is skipped, with no lookup or subscription.
            if (Common.target_symbol_future != symbol)
            {
                // The name is the second comma-separated field of the first lookup result; a
                // result with one field leaves the name as it was.
                List<string> nameList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_US_FUTURES, symbol);
                if (nameList.Count > 0)
                {
                    string[] info = nameList[0].Split(',');
                    if (info.Length > 1)
                        target.LookUpName_Future = info[1];
                }
                else
                {
                    target.LookUpName_Future = "";
                    // The fallback expects at least five dot-separated segments; if the fifth is
                    // numeric it is lowered by one, e.g. A.B.C.D.12 becomes A.B.C.D.11, and looked
                    // up again.
                    string[] array = symbol.Split('.');
                    int year = 0;
                    if (int.TryParse(array[4], out year))
                        symbol = array[0] + "." + array[1] + "." + array[2] + "." + array[3] + "." + (year - 1);
                    nameList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_US_FUTURES, symbol);
                    if (nameList.Count > 0)
                    {
                        string[] info = nameList[0].Split(',');
                        if (info.Length > 1)
                            target.LookUpName_Future = info[1];
                    }
                }

                // The possibly rewritten symbol is stored and subscribed even when the second
                // lookup finds nothing.
                Common.target_symbol_future = symbol;

                TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, Common.target_symbol_future);

                // The panel title follows the future only under a TC.S. underlying, so the
                // underlying must already be set.
                if (Common.target_symbol_underlying.StartsWith("TC.S."))
                {
                    target.Name = TCoreAPI.Util.GetProductShowName(Common.target_symbol_future);
                }
            }
        }

        public void SubUnderlying(string symbol)
        {
            if (Common.target_symbol_underlying != symbol)
            {
                // Stored before subscribing, so the naming and greeks checks below read the new
                // symbol.
                Common.target_symbol_underlying = symbol;

                TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, Common.target_symbol_underlying);

                if (Common.target_symbol_underlying.StartsWith("TC.S."))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "symbollookup " + Common.target_symbol_underlying);
                    // For TC.S. symbols the lookup name is preferred; an empty result falls back
                    // to the product show name, but a result without a second field keeps the
                    // previous name.
                    List<string> nameList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_US_FUTURES, Common.target_symbol_underlying);
                    if (nameList.Count > 0)
                    {
                        string[] info = nameList[0].Split(',');
                        if (info.Length > 1)
                            target.Name_Underlying = info[1];
                    }
                    else
                    {
                        target.Name_Underlying = TCoreAPI.Util.GetProductShowName(Common.target_symbol_underlying);
                    }
                }
                else
                    target.Name_Underlying = TCoreAPI.Util.GetProductShowName(Common.target_symbol_underlying);

                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                {
                    TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_underlying, "");
                }
            }
        }

        public void SubHot(string symbol)
        {
            try
            {
                if (Common.target_symbol_hot != symbol)
                {
                    // Stored before subscribing, so if a call below throws, the symbol is already
                    // recorded and a retry with the same symbol does nothing.
                    Common.target_symbol_hot = symbol;

                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)Define.TCPRODTYPE.TC_LOCALE_TW_FUTURES, Common.target_symbol_hot);

                    // Depends on the underlying already being set; if SubUnderlying has not run
                    // first, the hot symbol's greeks are not requested.
                    if (Common.target_symbol_underlying.StartsWith("TC.F.") && !Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_hot, "");
                    }

                    // Overwrites any title set by SubFuture.
                    target.Name = TCoreAPI.Util.GetProductShowName(Common.target_symbol_hot);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers get no signal of failure.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ClearData_Hot()
        {
            // Resets the hot symbol's fields to the "-" placeholder and its volume to 0, including
            // the shared Name and MarketPosition.
            target.BestBuyPrice          = "-";
            target.BestSellPrice         = "-";
            target.Change                = "-";
            target.ChangePercent         = "-";
            target.Delta                 = "-";
            target.HighPrice             = "-";
            target.LowPrice              = "-";
            target.MarketPosition        = "-";
            target.Month                 = "-";
            target.Name                  = "-";
            target.Position              = "-";
            target.Time                  = "-";
            target.TradingPrice          = "-";
            target.TradingVolume         = 0;
            target.EndDate               = "-";
            target.LeftDay               = "-";
        }

        private void ClearData_Underlying()
        {
            // Resets the underlying's display fields to "-" and its volume to 0.
            target.Change_Underlying = "-";
            target.ChangePercent_Underlying = "-";
            target.HighPrice_Underlying = "-";
            target.LowPrice_Underlying = "-";
            target.Name_Underlying = "-";
            target.Time_Underlying = "-";
            target.TradingPrice_Underlying = "-";
            target.TradingVolume_Underlying = 0;
            target.EndDate_Underlying = "-";
            target.LeftDay_Underlying = "-";
        }

        private void ClearData_Future()
        {
            target.BestBuyPrice_Future = "-";
            target.BestSellPrice_Future = "-";
            // Resets the unsuffixed MarketPosition that ClearData_Hot also resets.
            target.MarketPosition = "-";
            target.Name_Future = "-";
            target.TradingPrice_Future = "-";
            target.EndDate_Future = "-";
            target.ReferencePrice_Future = "-";
        }
    }
}
