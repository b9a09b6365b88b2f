/*
 * Turns quote API callbacks into display state for one order box. One handler branches on data
 * kind and security type, converts scaled long prices to display strings with
 * Util.ConvertToDisplay, and writes them into the orderData, symbolData and fiveData models on the
 * callback thread. Alert panels and price boxes are changed inside Dispatcher.BeginInvoke
 * delegates. Shared fields steer it: m_symbol and orderData.Symbol select the quotes that apply,
 * needSetPrice requests a one-time price pre-fill, and m_list_subSymbol tracks subscriptions. An
 * option quote resolves symbol_underlying and subscribes it, so later stock quotes for that symbol
 * refresh price_underlying.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions; //正则表达式
using I4Framework;
using TCoreAPI;
using I4Framework.Define;
using System.Windows.Threading; //DispatcherTimer
using System.Collections.Generic;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Single quote callback for the order box. DataType 6 carries option greeks and DataType 1
        /// carries a quote; within a quote, SecurityType 1 is handled as a stock, 2 as a future and
        /// 3 as an option. Any other type returns without touching state. The whole body is wrapped
        /// so a bad cast or parse is logged instead of escaping into the quote API's calling
        /// thread.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // This try covers only the work done synchronously on the callback thread. The
            // delegates handed to Dispatcher.BeginInvoke run later on the UI thread, so an
            // exception inside one of them is not caught by the catch at the end of this method.
            try
            {
                // Greeks are applied only when their symbol matches orderData.Symbol, so greeks
                // for other subscribed symbols are dropped.
                if (DataType == 6)
                {
                    // The greeks object is cast directly, so a payload of another type throws and
                    // ends in the outer catch. The match below uses orderData.Symbol, while the
                    // delta alert further down also requires m_symbol to carry the option prefix,
                    // so both fields must be set for the alert to run.
                    TCQuoteWrapperAPILib.OptionGreeks OG = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;
                    if (OG.Symbol == this.orderData.Symbol)
                    {
                        // Greeks arrive as scaled longs, and long.MinValue marks a missing value,
                        // shown as "0%" or "0". IV is divided by 10^10. For example, an ImpVol of
                        // 253400000000 gives 25.34 and is displayed as "25.34%".
                        string IV = (OG.ImpVol == long.MinValue) ? "0%" : string.Format("{0:F2}", Math.Round((decimal)OG.ImpVol / 10000000000, 2)) + "%";
                        // Delta is divided by 10^10 and then by a further 100, then rounded to 4
                        // places. For example, a Delta of 4567000000000 gives 456.7 / 100 = 4.567,
                        // displayed as "4.5670". This string is also what the low-delta check
                        // below parses.
                        string delta = (OG.Delta == long.MinValue) ? "0" : string.Format("{0:F4}", Math.Round((decimal)OG.Delta / 10000000000 / 100, 4));
                        // Gamma is scaled by 10^10 only, without the extra division by 100 that
                        // delta gets. For example, a Gamma of 12345000000 gives 1.2345 and is
                        // displayed as "1.2345".
                        string gamma = (OG.Gamma == long.MinValue) ? "0" : string.Format("{0:F4}", Math.Round((decimal)OG.Gamma / 10000000000, 4));


                        // These orderData fields are written on the quote thread, not through the
                        // Dispatcher.
                        this.orderData.IV = IV;
                        this.orderData.Delta = delta;
                        this.orderData.Gamma = gamma;

                        //處理delta提醒
                        if (this.m_symbol.StartsWith("TC.O.") && this.m_delta != delta)
                        {
                            // The comparison above is on the formatted string, so two raw deltas
                            // that round to the same four-place text trigger no new alert work.
                            // m_delta is updated before the Dispatcher call because the queued
                            // delegate reads it back when it runs.
                            this.m_delta = delta;
                            double dbl_Delta = 0;
                            // If the string does not parse, dbl_Delta stays 0, which counts as low
                            // delta whenever min_delta is zero or more.
                            double.TryParse(delta, out dbl_Delta);

                            // The bound is inclusive, and the absolute value makes puts with
                            // negative delta behave like calls.
                            if (Math.Abs(dbl_Delta) <= min_delta)
                            {
                                // UI elements may only be touched on the Dispatcher thread.
                                // ContextIdle priority lets these alert updates run after more
                                // urgent UI work. The closure reads this.m_delta when it runs, not
                                // when it is queued, so it shows the latest value.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                                {
                                    // The container and the delta panel are both made visible. In
                                    // WPF a child is not rendered while its container is
                                    // collapsed, so showing the panel alone would leave the alert
                                    // hidden.
                                    grid_msg.Visibility = Visibility.Visible;
                                    this.stackPanel_msg2.Visibility = Visibility.Visible;
                                    // The delta text is also written in the hide branch below, so
                                    // text_delta follows the latest value whether or not the alert
                                    // is showing.
                                    this.text_delta.Text = this.m_delta;
                                }));
                            }
                            else
                            {
                                // This branch runs when the delta has moved back above min_delta.
                                // It is queued at the same ContextIdle priority as the show
                                // branch, so show and hide requests run on the UI thread in the
                                // order they were queued.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                                {
                                    // grid_msg hosts two alerts: msg1 for expiry and msg2 for
                                    // delta. It is only collapsed when the other alert is also
                                    // hidden, so clearing one alert never hides the other.
                                    if (this.stackPanel_msg1.Visibility == System.Windows.Visibility.Collapsed)
                                        grid_msg.Visibility = Visibility.Collapsed;

                                    // The delta panel is collapsed after the container check, so
                                    // the check above sees the expiry panel's state and not this
                                    // one.
                                    this.stackPanel_msg2.Visibility = Visibility.Collapsed;
                                    this.text_delta.Text = this.m_delta;
                                }));
                            }
                        }
                    }
                }
                else if (DataType == 1)
                {
                    // The three cases run the same steps: store raw prices for m_symbol, build
                    // display strings, compute colors, then fill fiveData, orderData and
                    // symbolData and optionally pre-fill prices. They differ in volume scaling, in
                    // which symbols they accept, and in how they find the underlying's price.
                    switch (SecurityType)
                    {
                        case 1:
                            // The cast is direct, so a payload that is not a stock quote throws
                            // and is logged by the outer catch.
                            TCQuoteWrapperAPILib.QuoteDataStock quote = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;

                            // The m_tradingPrice, m_bid and m_ask fields keep raw scaled values,
                            // and only for m_symbol. The display strings below are built for
                            // whichever symbol arrived.
                            if (this.m_symbol == quote.Symbol)
                            {
                                // The raw longs are stored as they arrive, so long.MinValue can be
                                // kept here; the missing-value check is applied only to the
                                // display strings below.
                                this.m_tradingPrice = quote.TradingPrice;
                                this.m_bid = quote.Bid;
                                this.m_ask = quote.Ask;
                            }

                            // long.MinValue marks a missing field and becomes "". Every other
                            // value goes through Util.ConvertToDisplay for the symbol's own price
                            // format.
                            string Strask = (quote.Ask == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                            string Strbid = (quote.Bid == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                            string StrTradingPrice = (quote.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);
                            // The reference price string reaches orderData only. The change
                            // percent below is computed from the raw ReferencePrice, not from this
                            // string.
                            string StrReference = (quote.ReferencePrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);
                            string StrOpening = (quote.OpeningPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.OpeningPrice);
                            string StrHigh = (quote.HighPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.HighPrice);
                            string StrLow = (quote.LowPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.LowPrice);
                            string StrYClose = (quote.YClosedPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                            // The limit-price strings go to orderData only. symbolData is given no
                            // limit prices in this method.
                            string StrUpper = (quote.UpperLimitPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                            string StrLower = (quote.LowerLimitPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                            // Both branches yield TradeQuantity, so TradeQty is always equal to
                            // it.
                            int TradeQty = (quote.TradeQuantity < 0) ? quote.TradeQuantity : quote.TradeQuantity;
                            // A negative trade quantity is shown as an empty string, while zero is
                            // shown as "0".
                            string strTradeQuantity = (quote.TradeQuantity < 0) ? "" : quote.TradeQuantity.ToString();
                            // Volumes are turned into text with ToString and are not passed
                            // through ConvertToDisplay, so they carry no price scaling. This
                            // string becomes symbolData.Volume; a missing volume shows as empty.
                            string strTradeVolume = (quote.TradeVolume != long.MinValue) ? quote.TradeVolume.ToString() : "";
                            string strAccTradeVolume = (quote.YTradeVolume != long.MinValue) ? quote.YTradeVolume.ToString() : "";
                            // The four numbered levels are converted separately from Bid and Ask.
                            // fiveData gets them unchanged, and symbolData maps a "-" to empty.
                            string StrBid1 = (quote.Bid1 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Bid1);
                            string StrBid2 = (quote.Bid2 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Bid2);
                            string StrBid3 = (quote.Bid3 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Bid3);
                            string StrBid4 = (quote.Bid4 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Bid4);
                            string StrAsk1 = (quote.Ask1 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Ask1);
                            string StrAsk2 = (quote.Ask2 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Ask2);
                            string StrAsk3 = (quote.Ask3 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Ask3);
                            string StrAsk4 = (quote.Ask4 == long.MinValue) ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Ask4);
                            // Raw volumes are kept here. The stock depth ladder and orderData
                            // divide them by 100, while symbolData shows them undivided.
                            int Bidqty = quote.BidVolume;
                            // These stay as raw ints, so the /100 scaling for stocks is applied at
                            // the point of use and not here.
                            int Bidqty1 = quote.BidVolume1;
                            int Bidqty2 = quote.BidVolume2;
                            int Bidqty3 = quote.BidVolume3;
                            int Bidqty4 = quote.BidVolume4;
                            int Askqty = quote.AskVolume;
                            int Askqty1 = quote.AskVolume1;
                            int Askqty2 = quote.AskVolume2;
                            int Askqty3 = quote.AskVolume3;
                            int Askqty4 = quote.AskVolume4;
                            
                            //處理color
                            int bidColor = getColorType(1, quote.Bid, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            // Each color is found by classifying the raw price against the raw
                            // reference, upper and lower limit prices. Of these codes, only the
                            // bid, ask and trade colors are stored in orderData below.
                            int askColor = getColorType(1, quote.Ask, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int tradeColor = getColorType(1, quote.TradingPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            // The call with first argument 0 gives a second trade color alongside
                            // tradeColor from the same trading price. It is not stored in this
                            // branch.
                            int tradeColor_TC = getColorType(0, quote.TradingPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int openingColor = getColorType(1, quote.OpeningPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int highColor = getColorType(1, quote.HighPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int lowColor = getColorType(1, quote.LowPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int yColsedColor = getColorType(1, quote.YClosedPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int upperColor = getColorType(1, quote.UpperLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int lowerColor = getColorType(1, quote.LowerLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);


                            // StrChange starts empty, and it stays empty when Change is missing or
                            // exactly zero.
                            string StrChange = "";
                            // The sign is shown as an arrow and the magnitude is formatted, so the
                            // displayed number is never negative. A Change of exactly 0 gives "",
                            // not "0".
                            if (quote.Change != long.MinValue)
                                StrChange = quote.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(quote.Symbol, Math.Abs(quote.Change))) : quote.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(quote.Symbol, quote.Change)) : "";
                            // The default here is a single space, not "", while a missing Change
                            // or ReferencePrice keeps that space. A zero ReferencePrice shows a
                            // full-width dash instead of dividing by zero. A Change of 0 also
                            // keeps the space.
                            string StrChangePercent = " ";
                            // The percentage keeps its sign, unlike StrChange, which shows the
                            // sign as an arrow. Both values share one scale, so the scaling
                            // cancels. For example, a Change of -150 against a ReferencePrice of
                            // 10000 gives -1.5 and is displayed as "-1.50%".
                            if (quote.Change != long.MinValue && quote.ReferencePrice != long.MinValue)
                            {
                                if (quote.ReferencePrice == 0)
                                    StrChangePercent = "－";
                                else if (quote.Change != 0)
                                    StrChangePercent = string.Format("{0:0.00}%", (double)quote.Change / (double)quote.ReferencePrice * 100);
                            }

                            // For stocks, the underlying's price is captured before the symbol
                            // check, so it still updates when the order box shows an option on
                            // that stock.
                            if (quote.Symbol == symbol_underlying)
                                price_underlying = StrTradingPrice;

                            // The depth, order and panel data below are only refreshed for the
                            // symbol the order box shows.
                            if(this.orderData.Symbol == quote.Symbol)
                            {
                                //對應到Depth的畫面
                                this.fiveData.Bid1 = StrBid1;
                                // fiveData takes the level strings as they are, so a "-" from the
                                // conversion reaches the depth view unchanged. symbolData below
                                // maps it to empty.
                                this.fiveData.Bid2 = StrBid2;
                                this.fiveData.Bid3 = StrBid3;
                                this.fiveData.Bid4 = StrBid4;
                                this.fiveData.Ask1 = StrAsk1;
                                this.fiveData.Ask2 = StrAsk2;
                                this.fiveData.Ask3 = StrAsk3;
                                this.fiveData.Ask4 = StrAsk4;
                                // Integer division by 100 truncates. For example, 250 becomes 2.
                                this.fiveData.BidVolume1 = Bidqty1 / 100;
                                this.fiveData.BidVolume2 = Bidqty2 / 100;
                                this.fiveData.BidVolume3 = Bidqty3 / 100;
                                this.fiveData.BidVolume4 = Bidqty4 / 100;
                                this.fiveData.AskVolume1 = Askqty1 / 100;
                                this.fiveData.AskVolume2 = Askqty2 / 100;
                                this.fiveData.AskVolume3 = Askqty3 / 100;
                                this.fiveData.AskVolume4 = Askqty4 / 100;

                                // These display strings are what the price pre-fill below copies
                                // into the text boxes, so the pre-filled text matches the price
                                // shown to the user.
                                this.orderData.Bid = Strbid;
                                this.orderData.Ask = Strask;
                                // The stock branch scales these volumes by 100, like the depth
                                // ladder; the future and option branches do not.
                                this.orderData.BidVolume = quote.BidVolume / 100;
                                this.orderData.AskVolume = quote.AskVolume / 100;
                                // TradingPrice is empty when the trade is missing. The side-less
                                // limit pre-fill then fails to parse it and uses the mid price.
                                this.orderData.TradingPrice = StrTradingPrice;
                                this.orderData.ReferencePrice = StrReference;
                                this.orderData.OpeningPrice = StrOpening;
                                this.orderData.HighPrice = StrHigh;
                                this.orderData.LowPrice = StrLow;
                                this.orderData.UpperLimitPrice = StrUpper;
                                this.orderData.LowerLimitPrice = StrLower;
                                // The color codes are set in the same pass as the strings, so a
                                // price and its color always come from the same quote.
                                this.orderData.ColorBid = bidColor;
                                this.orderData.ColorAsk = askColor;
                                this.orderData.ColorTrade = tradeColor;
                                // The limit-price colors are fixed codes, not computed by
                                // getColorType.
                                this.orderData.ColorUpper = 3;
                                this.orderData.ColorLower = 4;


                                //symboldata
                                this.symbolData.Bid = Strbid;
                                // In symbolData, "-" as well as "" shows as blank. A level's
                                // volume is blanked when its price is blank, so a ladder row never
                                // shows a size without a price.
                                this.symbolData.Bid1 = (StrBid1 == "-") ? "" : StrBid1;
                                this.symbolData.Bid2 = (StrBid2 == "-") ? "" : StrBid2;
                                this.symbolData.Bid3 = (StrBid3 == "-") ? "" : StrBid3;
                                this.symbolData.Bid4 = (StrBid4 == "-") ? "" : StrBid4;
                                this.symbolData.Ask = Strask;
                                this.symbolData.Ask1 = (StrAsk1 == "-") ? "" : StrAsk1;
                                this.symbolData.Ask2 = (StrAsk2 == "-") ? "" : StrAsk2;
                                this.symbolData.Ask3 = (StrAsk3 == "-") ? "" : StrAsk3;
                                this.symbolData.Ask4 = (StrAsk4 == "-") ? "" : StrAsk4;
                                // The top-of-book volumes are always shown, even when Bid or Ask
                                // is missing.
                                this.symbolData.BidVolume = Bidqty.ToString();
                                this.symbolData.BidVolume1 = (StrBid1 == "" || StrBid1 == "-") ? "" : Bidqty1.ToString();
                                this.symbolData.BidVolume2 = (StrBid2 == "" || StrBid2 == "-") ? "" : Bidqty2.ToString();
                                this.symbolData.BidVolume3 = (StrBid3 == "" || StrBid3 == "-") ? "" : Bidqty3.ToString();
                                this.symbolData.BidVolume4 = (StrBid4 == "" || StrBid4 == "-") ? "" : Bidqty4.ToString();
                                this.symbolData.AskVolume = Askqty.ToString();
                                this.symbolData.AskVolume1 = (StrAsk1 == "" || StrAsk1 == "-") ? "" : Askqty1.ToString();
                                this.symbolData.AskVolume2 = (StrAsk2 == "" || StrAsk2 == "-") ? "" : Askqty2.ToString();
                                this.symbolData.AskVolume3 = (StrAsk3 == "" || StrAsk3 == "-") ? "" : Askqty3.ToString();
                                this.symbolData.AskVolume4 = (StrAsk4 == "" || StrAsk4 == "-") ? "" : Askqty4.ToString();

                                // Open, high and low share their strings with orderData, which got
                                // the same values above.
                                this.symbolData.Open = StrOpening;
                                this.symbolData.High = StrHigh;
                                this.symbolData.Low = StrLow;
                                // symbolData.Volume shows TradeVolume in its raw units, with no
                                // division by 100 even for stocks.
                                this.symbolData.Volume = strTradeVolume;
                                this.symbolData.Change = StrChange;
                                this.symbolData.ChangePercent = StrChangePercent;
                                // The brush follows the raw Change. For example, a Change of 150
                                // selects brush_up and a Change of -150 selects brush_down.
                                if (quote.Change > 0)
                                {
                                    // brush_up and brush_down are fields of the class, so the same
                                    // brush instances are reused across quotes.
                                    symbolData.Color_Change = this.brush_up;
                                }
                                else if (quote.Change < 0)
                                {
                                    symbolData.Color_Change = this.brush_down;
                                }
                                else
                                {
                                    // A Change that is zero or missing (long.MinValue is negative)
                                    // takes the Change < 0 branch only when it is missing; a zero
                                    // Change uses the neutral brush from resources, and may be
                                    // null if the resource is not a SolidColorBrush.
                                    symbolData.Color_Change = I4Framework.Func.GetResource("NewOrderBox_FG_Par", null) as SolidColorBrush;
                                }


                                //1005:為了處理期權的Y按鈕切換問題.之前會全部都顯示錯誤
                                ShowHideBidAsk();

                                //處理mid price方面的資料
                                string mid = CalcMidPrice(quote.Symbol, Strbid, Strask, StrTradingPrice);
                                // The mid price is stored before the pre-fill is queued. The
                                // queued delegate reads symbolData.Mid when it runs, which can
                                // fall back to it for a side-less limit order.
                                this.symbolData.Mid = mid;


                                // The price pre-fill runs once per request: the flag is cleared on
                                // the quote thread before queuing, so later quotes cannot
                                // overwrite what the user typed.
                                if (needSetPrice)
                                {
                                    needSetPrice = false;
                                    //處理限價單
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate ()
                                    {
                                        // OrderType "2" fills the single price box, "3" the stop
                                        // price, and "4" both the stop and limit prices. Other
                                        // order types leave the boxes untouched but still consume
                                        // needSetPrice.
                                        switch (OrderType)
                                        {
                                            // The delegate reads orderData when it runs on the UI
                                            // thread, not when it is queued. If more quotes have
                                            // arrived in the meantime, it copies their values.
                                            case "2":
                                                // m_side 2 takes the bid and 1 takes the ask. Any
                                                // other side falls back to the last trade.
                                                if (m_side == 2)
                                                    textBox_price.Text = this.orderData.Bid;
                                                else if (m_side == 1)
                                                    textBox_price.Text = this.orderData.Ask;
                                                else
                                                {
                                                    // The parsed number in tradeprice is not used.
                                                    // TryParse only decides whether the trade price
                                                    // string is numeric.
                                                    decimal tradeprice = 0;
                                                    // For a side-less limit order, the trade price is
                                                    // used if it parses; otherwise the mid price is
                                                    // used, so a symbol that has not traded yet still
                                                    // gets a price.
                                                    if (decimal.TryParse(this.orderData.TradingPrice, out tradeprice))
                                                        textBox_price.Text = this.orderData.TradingPrice;
                                                    else
                                                        textBox_price.Text = this.symbolData.Mid;
                                                }
                                                

                                                // After this break, no other boxes are touched for a
                                                // limit order.
                                                break;
                                            // For a stop order without a side, the trade price is
                                            // copied directly with no mid fallback, so a missing
                                            // trade leaves the stop box empty.
                                            case "3":
                                                if (m_side == 2)
                                                    textBox_stopPrice.Text = this.orderData.Bid;
                                                else if (m_side == 1)
                                                    textBox_stopPrice.Text = this.orderData.Ask;
                                                else
                                                    textBox_stopPrice.Text = this.orderData.TradingPrice;
                                                    
                                                break;
                                            // For a stop-limit order, the same value goes into
                                            // both the stop and the limit box. For example, with
                                            // m_side 1 both boxes show the current ask string.
                                            case "4":
                                                if (m_side == 2)
                                                {
                                                    textBox_stopPrice.Text = this.orderData.Bid;
                                                    textBox_limitPrice.Text = this.orderData.Bid;
                                                }
                                                else if (m_side == 1)
                                                {
                                                    textBox_stopPrice.Text = this.orderData.Ask;
                                                    textBox_limitPrice.Text = this.orderData.Ask;
                                                }
                                                else
                                                {
                                                    textBox_stopPrice.Text = this.orderData.TradingPrice;
                                                    textBox_limitPrice.Text = this.orderData.TradingPrice;
                                                }
                                                // Order types other than "2", "3" and "4" match no
                                                // case and leave all price boxes as they were.
                                                break;
                                        }
                                    }));
                                }

                                
                            }
                            // A stock quote for another symbol still reaches this break after
                            // storing m_* (when m_symbol matches) and price_underlying (when it is
                            // the underlying). Nothing else is updated.
                            break;
                        case 2:
                            // As with stocks, the cast is direct and a mismatched payload is
                            // logged by the outer catch.
                            TCQuoteWrapperAPILib.QuoteDataFuture quoteF = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            // Futures are handled the same way as stocks, except that the volumes
                            // are never divided by 100.
                            if (this.m_symbol == quoteF.Symbol)
                            {
                                // These fields are shared with the stock and option branches, so
                                // they hold the last raw prices for m_symbol, whatever its
                                // security type.
                                this.m_tradingPrice = quoteF.TradingPrice;
                                this.m_bid = quoteF.Bid;
                                this.m_ask = quoteF.Ask;
                            }


                            // The missing-value rule matches the stock branch: long.MinValue
                            // becomes empty and every other value is converted with the symbol's
                            // own display format.
                            string StrAskF = (quoteF.Ask == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Ask);
                            string StrBidF = (quoteF.Bid == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Bid);
                            string StrTradingPriceF = (quoteF.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.TradingPrice);
                            string StrReferenceF = (quoteF.ReferencePrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.ReferencePrice);
                            string StrOpeningF = (quoteF.OpeningPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.OpeningPrice);
                            string StrHighF = (quoteF.HighPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.HighPrice);
                            string StrLowF = (quoteF.LowPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.LowPrice);
                            string StrYCloseF = (quoteF.YClosedPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.YClosedPrice);
                            string StrUpperF = (quoteF.UpperLimitPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.UpperLimitPrice);
                            string StrLowerF = (quoteF.LowerLimitPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.LowerLimitPrice);

                            int TradeQtyF = (quoteF.TradeQuantity < 0) ? quoteF.TradeQuantity : quoteF.TradeQuantity;
                            string strTradeQuantityF = (quoteF.TradeQuantity < 0) ? "" : quoteF.TradeQuantity.ToString();
                            string strTradeVolumeF = (quoteF.TradeVolume != long.MinValue) ? quoteF.TradeVolume.ToString() : "";
                            string strAccTradeVolumeF = (quoteF.YTradeVolume != long.MinValue) ? quoteF.YTradeVolume.ToString() : "";
                            string strSettlementF = (quoteF.SettlementPrice != long.MinValue) ? Util.ConvertToDisplay(quoteF.Symbol, quoteF.SettlementPrice) : "";
                            // The four depth levels for the future, converted as in the stock
                            // branch. fiveData receives them raw and symbolData blanks a "-".
                            string StrBid1F = (quoteF.Bid1 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Bid1);
                            string StrBid2F = (quoteF.Bid2 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Bid2);
                            string StrBid3F = (quoteF.Bid3 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Bid3);
                            string StrBid4F = (quoteF.Bid4 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Bid4);
                            string StrAsk1F = (quoteF.Ask1 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Ask1);
                            string StrAsk2F = (quoteF.Ask2 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Ask2);
                            string StrAsk3F = (quoteF.Ask3 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Ask3);
                            string StrAsk4F = (quoteF.Ask4 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteF.Symbol, quoteF.Ask4);
                            // Future volumes stay in their raw units everywhere below: fiveData,
                            // orderData and symbolData.
                            int BidqtyF = quoteF.BidVolume;
                            int Bidqty1F = quoteF.BidVolume1;
                            int Bidqty2F = quoteF.BidVolume2;
                            int Bidqty3F = quoteF.BidVolume3;
                            int Bidqty4F = quoteF.BidVolume4;
                            int AskqtyF = quoteF.AskVolume;
                            int Askqty1F = quoteF.AskVolume1;
                            int Askqty2F = quoteF.AskVolume2;
                            int Askqty3F = quoteF.AskVolume3;
                            int Askqty4F = quoteF.AskVolume4;

                            //處理color
                            int bidColorF = getColorType(1, quoteF.Bid, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int askColorF = getColorType(1, quoteF.Ask, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int tradeColorF = getColorType(1, quoteF.TradingPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int tradeColor_TCF = getColorType(0, quoteF.TradingPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int settlementColorF = getColorType(1, quoteF.SettlementPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int openingColorF = getColorType(1, quoteF.OpeningPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int highColorF = getColorType(1, quoteF.HighPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int lowColorF = getColorType(1, quoteF.LowPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int yColsedColorF = getColorType(1, quoteF.YClosedPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int upperColorF = getColorType(1, quoteF.UpperLimitPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);
                            int lowerColorF = getColorType(1, quoteF.LowerLimitPrice, quoteF.ReferencePrice, quoteF.UpperLimitPrice, quoteF.LowerLimitPrice);


                            // A Change of exactly zero leaves StrChangeF empty, as in the stock
                            // branch.
                            string StrChangeF = "";
                            if (quoteF.Change != long.MinValue)
                                StrChangeF = quoteF.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(quoteF.Symbol, Math.Abs(quoteF.Change))) : quoteF.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(quoteF.Symbol, quoteF.Change)) : "";
                            // The single-space default and the full-width dash for a zero
                            // reference price match the stock branch. For example, a Change of 25
                            // against 5000 gives "0.50%".
                            string StrChangePercentF = " ";
                            if (quoteF.Change != long.MinValue && quoteF.ReferencePrice != long.MinValue)
                            {
                                if (quoteF.ReferencePrice == 0)
                                    StrChangePercentF = "－";
                                else if (quoteF.Change != 0)
                                    StrChangePercentF = string.Format("{0:0.00}%", (double)quoteF.Change / (double)quoteF.ReferencePrice * 100);
                            }

                            // When this future is not the order symbol, the else branch at the end
                            // writes its trade price into price_underlying. It does not compare
                            // the symbol with symbol_underlying, so the last non-order future
                            // quote to arrive sets that value.
                            if (this.orderData.Symbol == quoteF.Symbol)
                            {
                                //對應到Depth的畫面
                                this.fiveData.Bid1 = StrBid1F;
                                this.fiveData.Bid2 = StrBid2F;
                                this.fiveData.Bid3 = StrBid3F;
                                this.fiveData.Bid4 = StrBid4F;
                                this.fiveData.Ask1 = StrAsk1F;
                                this.fiveData.Ask2 = StrAsk2F;
                                this.fiveData.Ask3 = StrAsk3F;
                                this.fiveData.Ask4 = StrAsk4F;
                                // Futures depth volumes are stored unscaled.
                                this.fiveData.BidVolume1 = Bidqty1F;
                                // Unlike the stock ladder, no /100 is applied. For example, a raw
                                // level volume of 250 is shown as 250, not 2.
                                this.fiveData.BidVolume2 = Bidqty2F;
                                this.fiveData.BidVolume3 = Bidqty3F;
                                this.fiveData.BidVolume4 = Bidqty4F;
                                this.fiveData.AskVolume1 = Askqty1F;
                                this.fiveData.AskVolume2 = Askqty2F;
                                this.fiveData.AskVolume3 = Askqty3F;
                                this.fiveData.AskVolume4 = Askqty4F;

                                
                                this.orderData.Bid = StrBidF;
                                this.orderData.Ask = StrAskF;
                                // This is the raw, unscaled top-of-book volume for the future.
                                this.orderData.BidVolume = quoteF.BidVolume;
                                this.orderData.AskVolume = quoteF.AskVolume;
                                this.orderData.TradingPrice = StrTradingPriceF;
                                this.orderData.ReferencePrice = StrReferenceF;
                                this.orderData.OpeningPrice = StrOpeningF;
                                this.orderData.HighPrice = StrHighF;
                                this.orderData.LowPrice = StrLowF;
                                this.orderData.UpperLimitPrice = StrUpperF;
                                this.orderData.LowerLimitPrice = StrLowerF;
                                this.orderData.ColorBid = bidColorF;
                                this.orderData.ColorAsk = askColorF;
                                this.orderData.ColorTrade = tradeColorF;
                                this.orderData.ColorUpper = 3;
                                this.orderData.ColorLower = 4;
                                // These repeat the assignments to BidVolume and AskVolume made
                                // above, with the same values.
                                this.orderData.BidVolume = quoteF.BidVolume;
                                this.orderData.AskVolume = quoteF.AskVolume;


                                //symboldata
                                this.symbolData.Bid = StrBidF;
                                // Mapping "-" to empty keeps symbolData's level columns blank for
                                // levels the conversion marks with a dash.
                                this.symbolData.Bid1 = (StrBid1F == "-") ? "" : StrBid1F;
                                this.symbolData.Bid2 = (StrBid2F == "-") ? "" : StrBid2F;
                                this.symbolData.Bid3 = (StrBid3F == "-") ? "" : StrBid3F;
                                this.symbolData.Bid4 = (StrBid4F == "-") ? "" : StrBid4F;
                                this.symbolData.Ask = StrAskF;
                                this.symbolData.Ask1 = (StrAsk1F == "-") ? "" : StrAsk1F;
                                this.symbolData.Ask2 = (StrAsk2F == "-") ? "" : StrAsk2F;
                                this.symbolData.Ask3 = (StrAsk3F == "-") ? "" : StrAsk3F;
                                this.symbolData.Ask4 = (StrAsk4F == "-") ? "" : StrAsk4F;
                                // The top-of-book volumes are written even when the matching price
                                // string is empty, unlike the four numbered levels.
                                this.symbolData.BidVolume = BidqtyF.ToString();
                                this.symbolData.BidVolume1 = (StrBid1F == "" || StrBid1F == "-") ? "" : Bidqty1F.ToString();
                                this.symbolData.BidVolume2 = (StrBid2F == "" || StrBid2F == "-") ? "" : Bidqty2F.ToString();
                                this.symbolData.BidVolume3 = (StrBid3F == "" || StrBid3F == "-") ? "" : Bidqty3F.ToString();
                                this.symbolData.BidVolume4 = (StrBid4F == "" || StrBid4F == "-") ? "" : Bidqty4F.ToString();
                                this.symbolData.AskVolume = AskqtyF.ToString();
                                this.symbolData.AskVolume1 = (StrAsk1F == "" || StrAsk1F == "-") ? "" : Askqty1F.ToString();
                                this.symbolData.AskVolume2 = (StrAsk2F == "" || StrAsk2F == "-") ? "" : Askqty2F.ToString();
                                this.symbolData.AskVolume3 = (StrAsk3F == "" || StrAsk3F == "-") ? "" : Askqty3F.ToString();
                                this.symbolData.AskVolume4 = (StrAsk4F == "" || StrAsk4F == "-") ? "" : Askqty4F.ToString();

                                // These mirror the stock branch's symbolData fields, fed from the
                                // future's own strings.
                                this.symbolData.Open = StrOpeningF;
                                this.symbolData.High = StrHighF;
                                this.symbolData.Low = StrLowF;
                                this.symbolData.Volume = strTradeVolumeF;
                                this.symbolData.Change = StrChangeF;
                                this.symbolData.ChangePercent = StrChangePercentF;
                                // Same brush choice as for stocks: positive raw Change is up,
                                // negative is down, and the rest uses the neutral resource brush.
                                if (quoteF.Change > 0)
                                {
                                    symbolData.Color_Change = this.brush_up;
                                }
                                else if (quoteF.Change < 0)
                                {
                                    symbolData.Color_Change = this.brush_down;
                                }
                                else
                                {
                                    // The resource is looked up on every quote that takes this
                                    // branch. The "as" cast gives null when the resource is not a
                                    // SolidColorBrush.
                                    symbolData.Color_Change = I4Framework.Func.GetResource("NewOrderBox_FG_Par", null) as SolidColorBrush;
                                }

                                //1005:為了處理期權的Y按鈕切換問題.之前會全部都顯示錯誤
                                ShowHideBidAsk();

                                //處理mid price方面的資料
                                string mid = CalcMidPrice(quoteF.Symbol, StrBidF, StrAskF, StrTradingPriceF);
                                // The mid price comes from the future's display strings and is
                                // stored before the pre-fill is queued, so the limit fallback can
                                // use it.
                                this.symbolData.Mid = mid;


                                // The flag is tested and cleared on the quote thread, so only the
                                // first matching future quote after a request queues a pre-fill.
                                if (needSetPrice)
                                {
                                    needSetPrice = false;
                                    //處理限價單
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate ()
                                    {
                                        // OrderType is read when the delegate runs, so a change to
                                        // it made before the delegate runs decides which boxes are
                                        // filled.
                                        switch (OrderType)
                                        {
                                            case "2":
                                                // For futures, the limit price is only pre-filled
                                                // when this.price is "0", so a price passed in with
                                                // the order is kept. The flag is still cleared
                                                // either way.
                                                if (this.price == "0")
                                                {
                                                    // Inside the price check, the side rules match the
                                                    // stock branch: 2 takes the bid, 1 takes the ask,
                                                    // and any other side takes the trade price or the
                                                    // mid.
                                                    if (m_side == 2)
                                                        textBox_price.Text = this.orderData.Bid;
                                                    else if (m_side == 1)
                                                        textBox_price.Text = this.orderData.Ask;
                                                    else
                                                    {
                                                        decimal tradeprice = 0;
                                                        if (decimal.TryParse(this.orderData.TradingPrice, out tradeprice))
                                                            textBox_price.Text = this.orderData.TradingPrice;
                                                        else
                                                            textBox_price.Text = this.symbolData.Mid;
                                                    }    
                                                    
                                                }

                                                break;
                                            // Stop orders are pre-filled without the this.price
                                            // check, so for futures only the limit price of type
                                            // "2" depends on it.
                                            case "3":
                                                if (m_side == 2)
                                                    textBox_stopPrice.Text = this.orderData.Bid;
                                                else if (m_side == 1)
                                                    textBox_stopPrice.Text = this.orderData.Ask;
                                                else
                                                    textBox_stopPrice.Text = this.orderData.TradingPrice;

                                                break;
                                            // The stop-limit rule matches the other branches: both
                                            // boxes get the same bid, ask or trade string.
                                            case "4":
                                                if (m_side == 2)
                                                {
                                                    textBox_stopPrice.Text = this.orderData.Bid;
                                                    textBox_limitPrice.Text = this.orderData.Bid;
                                                }
                                                else if (m_side == 1)
                                                {
                                                    textBox_stopPrice.Text = this.orderData.Ask;
                                                    textBox_limitPrice.Text = this.orderData.Ask;
                                                }
                                                else
                                                {
                                                    textBox_stopPrice.Text = this.orderData.TradingPrice;
                                                    textBox_limitPrice.Text = this.orderData.TradingPrice;
                                                }
                                                break;
                                        }
                                    }));
                                }
                                
                            }
                            else
                                price_underlying = StrTradingPriceF;
                            
                            // This break is reached both after a full update for the order symbol
                            // and after only capturing price_underlying for any other future.
                            break;
                        case 3:
                            // Options are the only type whose quotes for a different symbol lead
                            // to unsubscription here, instead of being skipped.
                            TCQuoteWrapperAPILib.QuoteDataOption quoteOption = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            //處理不相關的quote
                            if (quoteOption.Symbol != this.orderData.Symbol)
                            {
                                // Only symbols recorded in m_list_subSymbol are unsubscribed. A
                                // stray quote for a symbol not in the list is just logged and
                                // dropped.
                                if (m_list_subSymbol.Contains(quoteOption.Symbol))
                                {
                                    // Removing the symbol before the API calls means a second
                                    // stray quote does not unsubscribe it again.
                                    m_list_subSymbol.Remove(quoteOption.Symbol);
                                    // The subscribe and unsubscribe calls run on a new thread, but
                                    // Join blocks the quote callback until they finish, so they
                                    // run one after another with the handler.
                                    System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                                    {
                                        // Both log lines are written from the worker thread before
                                        // the two API calls, so the log shows the intent even if a
                                        // call then fails.
                                        I4Framework.Func.SystemLogger(LogStatus.Info, this, "UnSubSymbol:" + quoteOption.Symbol);
                                        I4Framework.Func.SystemLogger(LogStatus.Info, this, "UnSubGreeks:" + quoteOption.Symbol);
                                        // The quote feed and the greeks feed for the stray option
                                        // are dropped together.
                                        TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, 1, quoteOption.Symbol);
                                        TCoreAPI.Quote.UnSubGreeks(this.QuoteAPI, quoteOption.Symbol, "");
                                    });
                                    thread.Start();
                                    // Join makes the callback wait for both API calls, so this
                                    // handler does not return, and no further quote is handled on
                                    // this thread, until they finish.
                                    thread.Join();
                                }

                                // This log line is written for every non-matching option quote,
                                // including those whose symbol was not in the list.
                                I4Framework.Func.SystemLogger(LogStatus.Info, this, "UnSub:" + quoteOption.Symbol);

                                // Returning here skips the whole option update for symbols other
                                // than the order symbol.
                                return;
                            }


                            // EndDate is read as a yyyymmdd integer. For example, 20240315 becomes
                            // "24/03/15". Values shorter than 8 digits are used as they are and do
                            // not update the expiry alert.
                            int Date = quoteOption.EndDate;
                            // The int is turned into its decimal text. A value such as 0 or a
                            // short number gives fewer than 8 characters and takes the else branch
                            // below.
                            string Edate = Date.ToString();
                            string StrLeftDate = "";
                            // This inner try keeps a bad expiry date from ending the whole option
                            // update. Without it, the outer catch would skip every orderData and
                            // symbolData assignment that follows.
                            try
                            {
                                // Only the first eight characters are used. A longer string keeps
                                // its leading yyyymmdd and ignores the rest.
                                if (Edate.Length >= 8)
                                {
                                    // The two-digit year is taken from offset 2, so the century
                                    // digits are dropped here and put back as "20" further down.
                                    StrLeftDate = Edate.Substring(2, 2) + "/" + Edate.Substring(4, 2) + "/" + Edate.Substring(6, 2);

                                    // The days-left value and the alert are only recomputed when
                                    // the expiry date changes, not on every quote.
                                    if (this.m_end_date != StrLeftDate)
                                    {
                                        // m_end_date is set before the conversion that can throw.
                                        // On failure, the catch resets it to empty, so the next
                                        // quote with the same EndDate is treated as new and
                                        // retried.
                                        this.m_end_date = StrLeftDate;

                                        //當日日期
                                        DateTime dtNow = DateTime.Now;
                                        // Local time is shifted by diff_servertime seconds so the
                                        // day count follows the server's date.
                                        dtNow = dtNow.AddSeconds(diff_servertime);
                                        // The round trip through a date string drops the time of
                                        // day, so days left is a whole-day difference. For
                                        // example, 24/03/15 seen on 24/03/10 gives 5.
                                        DateTime dt_day = System.Convert.ToDateTime(dtNow.ToString("yyyy/MM/dd"));
                                        // "20" is prefixed to rebuild a four-digit year. If the
                                        // conversion fails, the catch below resets the expiry
                                        // state.
                                        DateTime dt_end = System.Convert.ToDateTime("20" + StrLeftDate);
                                        // Subtracting two midnight values gives a whole number of
                                        // days. A past expiry gives a negative count, for example
                                        // -2 two days after the expiry date.
                                        m_left_day = dt_end.Subtract(dt_day).Days;
                                        // symbolData.LeftDay is written on the quote thread in the
                                        // same step as m_left_day, so the model and the field
                                        // agree.
                                        symbolData.LeftDay = m_left_day;

                                        // The alert shows when days left is at or below
                                        // mIn_left_day. This includes 0 and negative values once
                                        // past expiry.
                                        if (m_left_day <= mIn_left_day)
                                        {
                                            //控制是否靠近到期日提醒
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                                            {
                                                // The container and the expiry panel are both shown,
                                                // as for the delta alert, because a collapsed
                                                // container would hide the panel.
                                                grid_msg.Visibility = Visibility.Visible;
                                                this.stackPanel_msg1.Visibility = Visibility.Visible;

                                                // The date text is read from m_end_date when the
                                                // delegate runs, so it shows the latest expiry
                                                // string.
                                                this.text_endDate.Text = this.m_end_date;
                                                // The caption is only changed for "TC.F." symbols;
                                                // other symbols keep the default text.
                                                if (this.m_symbol.StartsWith("TC.F."))
                                                    this.text_context.Text = Func.GetResource("NewOrderBox.k67", "期权合约临近到期日").ToString(); ;

                                                // The days-left caption wraps the count in
                                                // parentheses with the resource text after it. For
                                                // example, 5 days gives "(5" followed by the
                                                // resource text and ")".
                                                this.text_leftday.Text = "(" + this.m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
                                            }));
                                        }
                                        else
                                        {
                                            // When days left is above the threshold, the expiry
                                            // alert is cleared using the same rule as the delta
                                            // alert, so the container stays up while the delta
                                            // panel is shown.
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                                            {
                                                if (this.stackPanel_msg2.Visibility == System.Windows.Visibility.Collapsed)
                                                    grid_msg.Visibility = Visibility.Collapsed;

                                                this.stackPanel_msg1.Visibility = Visibility.Collapsed;
                                            }));
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    StrLeftDate = Edate;
                                }
                            }
                            catch(Exception ex)
                            {
                                //初始设置
                                this.m_end_date = "";
                                // Resetting days left to 0 also writes 0 to symbolData.LeftDay, so
                                // the model does not keep a count from an earlier, valid expiry.
                                this.m_left_day = 0;
                                symbolData.LeftDay = m_left_day;

                                // The exception is logged together with the symbol and the raw
                                // EndDate on the next line, so the failing input can be found in
                                // the log.
                                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                I4Framework.Func.SystemLogger(LogStatus.Error, this, "quote.Symbol=" + quoteOption.Symbol + " quote.EndDate=" + quoteOption.EndDate);

                                // After a date failure, the expiry alert is hidden, and grid_msg
                                // is collapsed only if the delta panel is also hidden.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                                {
                                    if (this.stackPanel_msg2.Visibility == System.Windows.Visibility.Collapsed)
                                        grid_msg.Visibility = Visibility.Collapsed;

                                    this.stackPanel_msg1.Visibility = Visibility.Collapsed;
                                }));
                            }


                            // From here the option matches orderData.Symbol, so orderData and
                            // symbolData are updated without another symbol check.
                            if (this.m_symbol == quoteOption.Symbol)
                            {
                                // Unlike the stock and future branches, this check runs after the
                                // early return, so it only sees quotes for orderData.Symbol. The
                                // m_* fields change only when m_symbol names that same symbol.
                                this.m_tradingPrice = quoteOption.TradingPrice;
                                this.m_bid = quoteOption.Bid;
                                this.m_ask = quoteOption.Ask;
                            }


                            string CallPut = quoteOption.CallPut;
                            string Strikeprice = (quoteOption.StrikePrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.StrikePrice);
                            // The option's prices follow the same missing-value and display rules
                            // as stocks and futures.
                            string StrAskO = (quoteOption.Ask == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Ask);
                            string StrBidO = (quoteOption.Bid == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Bid);
                            string StrTradingPriceO = (quoteOption.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.TradingPrice);
                            string StrReferenceO = (quoteOption.ReferencePrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.ReferencePrice);
                            string StrOpeningO = (quoteOption.OpeningPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.OpeningPrice);
                            string StrHighO = (quoteOption.HighPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.HighPrice);
                            string StrLowO = (quoteOption.LowPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.LowPrice);
                            string StrYCloseO = (quoteOption.YClosedPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.YClosedPrice);
                            string StrUpperO = (quoteOption.UpperLimitPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.UpperLimitPrice);
                            string StrLowerO = (quoteOption.LowerLimitPrice == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.LowerLimitPrice);

                            int TradeQtyO = (quoteOption.TradeQuantity < 0) ? quoteOption.TradeQuantity : quoteOption.TradeQuantity;
                            string strTradeQuantityO = (quoteOption.TradeQuantity < 0) ? "" : quoteOption.TradeQuantity.ToString();
                            string strTradeVolumeO = (quoteOption.TradeVolume != long.MinValue) ? quoteOption.TradeVolume.ToString() : "";
                            string strAccTradeVolumeO = (quoteOption.YTradeVolume != long.MinValue) ? quoteOption.YTradeVolume.ToString() : "";
                            string strSettlementO = (quoteOption.SettlementPrice != long.MinValue) ? Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.SettlementPrice) : "";
                            string StrBid1O = (quoteOption.Bid1 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Bid1);
                            string StrBid2O = (quoteOption.Bid2 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Bid2);
                            string StrBid3O = (quoteOption.Bid3 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Bid3);
                            string StrBid4O = (quoteOption.Bid4 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Bid4);
                            string StrAsk1O = (quoteOption.Ask1 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Ask1);
                            string StrAsk2O = (quoteOption.Ask2 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Ask2);
                            string StrAsk3O = (quoteOption.Ask3 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Ask3);
                            string StrAsk4O = (quoteOption.Ask4 == long.MinValue) ? "" : Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Ask4);
                            // Option volumes are kept raw for fiveData, orderData and symbolData,
                            // as for futures.
                            int BidqtyO = quoteOption.BidVolume;
                            int Bidqty1O = quoteOption.BidVolume1;
                            int Bidqty2O = quoteOption.BidVolume2;
                            int Bidqty3O = quoteOption.BidVolume3;
                            int Bidqty4O = quoteOption.BidVolume4;
                            int AskqtyO = quoteOption.AskVolume;
                            int Askqty1O = quoteOption.AskVolume1;
                            int Askqty2O = quoteOption.AskVolume2;
                            int Askqty3O = quoteOption.AskVolume3;
                            int Askqty4O = quoteOption.AskVolume4;

                            //處理color
                            int bidColorO = getColorType(1, quoteOption.Bid, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int askColorO = getColorType(1, quoteOption.Ask, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int tradeColorO = getColorType(1, quoteOption.TradingPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int tradeColor_TCO = getColorType(0, quoteOption.TradingPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int settlementColorO = getColorType(1, quoteOption.SettlementPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int openingColorO =getColorType(1, quoteOption.OpeningPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int highColorO = getColorType(1, quoteOption.HighPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int lowColorO = getColorType(1, quoteOption.LowPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int yColsedColorO = getColorType(1, quoteOption.YClosedPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int upperColorO = getColorType(1, quoteOption.UpperLimitPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);
                            int lowerColorO = getColorType(1, quoteOption.LowerLimitPrice, quoteOption.ReferencePrice, quoteOption.UpperLimitPrice, quoteOption.LowerLimitPrice);


                            // A zero or missing Change leaves StrChangeO empty, matching the other
                            // branches.
                            string StrChangeO = "";
                            if (quoteOption.Change != long.MinValue)
                                StrChangeO = quoteOption.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(quoteOption.Symbol, Math.Abs(quoteOption.Change))) : quoteOption.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(quoteOption.Symbol, quoteOption.Change)) : "";
                            // For example, an option Change of 20 against a ReferencePrice of 400
                            // gives 5 and is displayed as "5.00%".
                            string StrChangePercentO = " ";
                            if (quoteOption.Change != long.MinValue && quoteOption.ReferencePrice != long.MinValue)
                            {
                                if (quoteOption.ReferencePrice == 0)
                                    StrChangePercentO = "－";
                                else if (quoteOption.Change != 0)
                                    StrChangePercentO = string.Format("{0:0.00}%", (double)quoteOption.Change / (double)quoteOption.ReferencePrice * 100);
                            }

                            // No symbol check is needed here: non-matching options returned
                            // earlier.
                            this.orderData.Bid = StrBidO;
                            this.orderData.Ask = StrAskO;
                            // Option volumes are stored unscaled, like futures.
                            this.orderData.BidVolume = quoteOption.BidVolume;
                            this.orderData.AskVolume = quoteOption.AskVolume;
                            this.orderData.TradingPrice = StrTradingPriceO;
                            this.orderData.ReferencePrice = StrReferenceO;
                            this.orderData.OpeningPrice = StrOpeningO;
                            this.orderData.HighPrice = StrHighO;
                            this.orderData.LowPrice = StrLowO;
                            this.orderData.UpperLimitPrice = StrUpperO;
                            this.orderData.LowerLimitPrice = StrLowerO;
                            this.orderData.ColorBid = bidColorO;
                            this.orderData.ColorAsk = askColorO;
                            this.orderData.ColorTrade = tradeColorO;
                            this.orderData.ColorUpper = 3;
                            this.orderData.ColorLower = 4;
                            
                            // These repeat the BidVolume and AskVolume assignments made above,
                            // with the same values.
                            this.orderData.BidVolume = quoteOption.BidVolume;
                            this.orderData.AskVolume = quoteOption.AskVolume;


                            //symboldata
                            this.symbolData.Bid = StrBidO;
                            // A "-" level is blanked for symbolData only. fiveData further down
                            // receives the dash unchanged.
                            this.symbolData.Bid1 = (StrBid1O == "-") ? "" : StrBid1O;
                            this.symbolData.Bid2 = (StrBid2O == "-") ? "" : StrBid2O;
                            this.symbolData.Bid3 = (StrBid3O == "-") ? "" : StrBid3O;
                            this.symbolData.Bid4 = (StrBid4O == "-") ? "" : StrBid4O;
                            this.symbolData.Ask = StrAskO;
                            this.symbolData.Ask1 = (StrAsk1O == "-") ? "" : StrAsk1O;
                            this.symbolData.Ask2 = (StrAsk2O == "-") ? "" : StrAsk2O;
                            this.symbolData.Ask3 = (StrAsk3O == "-") ? "" : StrAsk3O;
                            this.symbolData.Ask4 = (StrAsk4O == "-") ? "" : StrAsk4O;
                            // Top-of-book volumes are written as text even when Bid or Ask is
                            // empty. Numbered levels follow their price string.
                            this.symbolData.BidVolume = BidqtyO.ToString();
                            this.symbolData.BidVolume1 = (StrBid1O == "" || StrBid1O == "-") ? "" : Bidqty1O.ToString();
                            this.symbolData.BidVolume2 = (StrBid2O == "" || StrBid2O == "-") ? "" : Bidqty2O.ToString();
                            this.symbolData.BidVolume3 = (StrBid3O == "" || StrBid3O == "-") ? "" : Bidqty3O.ToString();
                            this.symbolData.BidVolume4 = (StrBid4O == "" || StrBid4O == "-") ? "" : Bidqty4O.ToString();
                            this.symbolData.AskVolume = AskqtyO.ToString();
                            this.symbolData.AskVolume1 = (StrAsk1O == "" || StrAsk1O == "-") ? "" : Askqty1O.ToString();
                            this.symbolData.AskVolume2 = (StrAsk2O == "" || StrAsk2O == "-") ? "" : Askqty2O.ToString();
                            this.symbolData.AskVolume3 = (StrAsk3O == "" || StrAsk3O == "-") ? "" : Askqty3O.ToString();
                            this.symbolData.AskVolume4 = (StrAsk4O == "" || StrAsk4O == "-") ? "" : Askqty4O.ToString();

                            // Same open, high, low, volume and change fields as the other
                            // branches, fed from the option's strings.
                            this.symbolData.Open = StrOpeningO;
                            this.symbolData.High = StrHighO;
                            this.symbolData.Low = StrLowO;
                            this.symbolData.Volume = strTradeVolumeO;
                            this.symbolData.Change = StrChangeO;
                            this.symbolData.ChangePercent = StrChangePercentO;
                            // Brush selection matches the other branches: positive raw Change is
                            // up, negative is down, and the rest uses the neutral resource.
                            if (quoteOption.Change > 0)
                            {
                                symbolData.Color_Change = this.brush_up;
                            }
                            else if (quoteOption.Change < 0)
                            {
                                symbolData.Color_Change = this.brush_down;
                            }
                            else
                            {
                                // The neutral brush is looked up from resources on each quote that
                                // reaches this branch. A missing resource or one of another type
                                // gives null.
                                symbolData.Color_Change = I4Framework.Func.GetResource("NewOrderBox_FG_Par", null) as SolidColorBrush;
                            }


                            //1005:為了處理期權的Y按鈕切換問題.之前會全部都顯示錯誤
                            ShowHideBidAsk();

                            //處理mid price方面的資料
                            string midO = CalcMidPrice(quoteOption.Symbol, StrBidO, StrAskO, StrTradingPriceO);
                            // The option's mid price is stored before the pre-fill below is
                            // queued, so the side-less limit fallback can read it.
                            this.symbolData.Mid = midO;


                            // The depth ladder is refreshed on every quote, as for stocks and futures.
                            fiveData.Bid1 = StrBid1O;
                            // For options, the depth ladder is written after symbolData, while
                            // stocks and futures write it first. The values are the same either
                            // way.
                            fiveData.Bid2 = StrBid2O;
                            fiveData.Bid3 = StrBid3O;
                            fiveData.Bid4 = StrBid4O;
                            fiveData.Ask1 = StrAsk1O;
                            fiveData.Ask2 = StrAsk2O;
                            fiveData.Ask3 = StrAsk3O;
                            fiveData.Ask4 = StrAsk4O;
                            fiveData.BidVolume1 = Bidqty1O;
                            fiveData.BidVolume2 = Bidqty2O;
                            fiveData.BidVolume3 = Bidqty3O;
                            fiveData.BidVolume4 = Bidqty4O;
                            fiveData.AskVolume1 = Askqty1O;
                            fiveData.AskVolume2 = Askqty2O;
                            fiveData.AskVolume3 = Askqty3O;
                            fiveData.AskVolume4 = Askqty4O;

                            // Unlike futures, the option limit pre-fill does not check this.price,
                            // so a pending request always overwrites the price box for order type
                            // "2".
                            if (needSetPrice)
                            {
                                needSetPrice = false;
                                //處理限價單
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate ()
                                {
                                    // OrderType and m_side are read when the delegate runs on the
                                    // UI thread.
                                    switch (OrderType)
                                    {
                                        // A side-less limit order takes the trade price if it
                                        // parses as a decimal, and otherwise the mid price stored
                                        // above.
                                        case "2":
                                            if (m_side == 2)
                                                textBox_price.Text = this.orderData.Bid;
                                            else if (m_side == 1)
                                                textBox_price.Text = this.orderData.Ask;
                                            else
                                            {
                                                // tradeprice only receives the parse result; it is
                                                // the string in orderData.TradingPrice that is
                                                // copied into the box.
                                                decimal tradeprice = 0;
                                                if (decimal.TryParse(this.orderData.TradingPrice, out tradeprice))
                                                    textBox_price.Text = this.orderData.TradingPrice;
                                                else
                                                    textBox_price.Text = this.symbolData.Mid;
                                            }
                                            break;
                                        // A side-less stop order copies the trade string directly,
                                        // so an option with no trade yet leaves the stop box
                                        // empty.
                                        case "3":
                                            if (m_side == 2)
                                                textBox_stopPrice.Text = this.orderData.Bid;
                                            else if (m_side == 1)
                                                textBox_stopPrice.Text = this.orderData.Ask;
                                            else
                                                textBox_stopPrice.Text = this.orderData.TradingPrice;
                                                
                                            break;
                                        // The stop-limit rule matches the stock and future
                                        // branches.
                                        case "4":
                                            if (m_side == 2)
                                            {
                                                textBox_stopPrice.Text = this.orderData.Bid;
                                                textBox_limitPrice.Text = this.orderData.Bid;
                                            }
                                            else if (m_side == 1)
                                            {
                                                textBox_stopPrice.Text = this.orderData.Ask;
                                                textBox_limitPrice.Text = this.orderData.Ask;
                                            }
                                            else
                                            {
                                                textBox_stopPrice.Text = this.orderData.TradingPrice;
                                                textBox_limitPrice.Text = this.orderData.TradingPrice;
                                            }
                                            break;
                                    }
                                }));
                            }

                            // The underlying is taken from the first option quote and subscribed
                            // once. An empty symbol_underlying is the signal that the underlying
                            // has not been resolved yet.
                            if (this.symbol_underlying == "")
                            {
                                // The field is assigned only while it equals "". Once it holds a
                                // symbol, later option quotes with another Underlying do not
                                // change it in this method.
                                this.symbol_underlying = quoteOption.Underlying;

                                // The list check stops a second subscription when the underlying
                                // was already subscribed for another reason.
                                if (!m_list_subSymbol.Contains(this.symbol_underlying))
                                {
                                    // The symbol is added to the list before subscribing, so the
                                    // list and the subscription state stay in step even if a later
                                    // quote arrives first.
                                    m_list_subSymbol.Add(this.symbol_underlying);

                                    // The worker reads this.symbol_underlying when it runs. Join
                                    // below makes it finish before this handler returns, so the
                                    // value it reads is the one just assigned.
                                    System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                                    {
                                        // The log entry is written before the subscribe call, so
                                        // the attempt is recorded even if the call throws.
                                        I4Framework.Func.SystemLogger(LogStatus.Info, this, "SubSymbol:" + this.symbol_underlying);
                                        TCoreAPI.Quote.SubSymbol(this.QuoteAPI, 1, this.symbol_underlying);
                                    });
                                    thread.Start();
                                    // As with unsubscription, the callback waits for the subscribe
                                    // call, and no further quote is handled until it returns.
                                    thread.Join();
                                }
                                
                            }
                            // After this break the handler falls through to its end; only the
                            // early return above leaves the option case sooner.
                            break;
                        default:
                            // Security types other than 1, 2 and 3 touch no state and produce no
                            // log entry.
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the handler returns normally, so the quote API's calling
                // thread never sees the exception.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
