using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using I4Framework;
using TCQuoteWrapperAPILib;

namespace TQuote
{
    /// <summary>
    /// The option board: the series selector, the target panel and the call | strike | put grids over Common's
    /// collections. The selector loads the strikes and subscribes the legs on QuoteAPI; the quotes and Greeks of
    /// the legs, and those of the target symbols, come back to QuoteAPI_OnQuoteData. The quote page holds it as
    /// "tq", and the page's category tree picks its series with the message "QuoteMoniterMessage".
    /// </summary>
    public partial class TQuoteUC : UserControl
    {
        public static TQuoteUC self = null;

        /// <summary>
        /// The quote API the legs are subscribed on; OptionSelector.Initialize sets it before the strikes load.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI = null;

        public static double fontsize = 14;

        /// <summary>
        /// The strikes (view1), calls (view2) and puts (view3) as the grids show them, sorted by OptionSelector.
        /// </summary>
        public static ListCollectionView view1, view2, view3;

        private Point startPoint;

        /// <summary>
        /// The underlying's last price, which places the strike at the money; 0 until it is known.
        /// </summary>
        private decimal underlyingPrice = 0;

        public TQuoteUC()
        {
            self = this;
            InitializeComponent();
            if (view1 == null)
            {
                view1 = new ListCollectionView(Common.priceDatas);
                view2 = new ListCollectionView(Common.optionDatasCall);
                view3 = new ListCollectionView(Common.optionDatasPut);
            }
            Func.RegisterMessage(this, "QuoteMoniterMessage");
        }

        public void SetATM()
        {
            Common.SetATM(underlyingPrice);
        }

        /// <summary>
        /// Drops the quotes and Greeks of the old series' legs; the underlying's price goes with them.
        /// </summary>
        public void UnSubQuote(List<string> symbols)
        {
            underlyingPrice = 0;
            foreach (string symbol in symbols)
            {
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, "");
            }
        }

        /// <summary>
        /// A path "category,exchange,product,month[,side]" from the category tree selects that series.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group as string == "QuoteMoniterMessage" && MsgData is string)
                optionSelector.SelectSeries((string)MsgData);
        }

        /// <summary>
        /// Hooked on the board's and the target panel's quote APIs. Option quotes and Greeks go to their rows;
        /// the first option quote names the underlying and the related future, which the target panel then
        /// subscribes; stock and future quotes go to the target panel.
        /// </summary>
        internal void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)TCQuoteDataType.TMT)
                {
                    OptionGreeks greeks = (OptionGreeks)QuoteData;
                    OptionData data = Common.GetOptionData(greeks.Symbol);
                    if (data != null)
                        data.UpdateGreeks(greeks);
                    else if (greeks.Symbol == Common.target_symbol_underlying || greeks.Symbol == Common.target_symbol_hot)
                        TargetQuote.target.Delta = greeks.Delta == long.MinValue ? "-" : string.Format("{0:F4}", greeks.Delta / 1e10m / 100);
                }
                else if (DataType == 1 && SecurityType == 3)
                {
                    QuoteDataOption quote = (QuoteDataOption)QuoteData;
                    OptionData data = Common.GetOptionData(quote.Symbol);
                    if (data == null)
                        return;
                    data.Update(quote);
                    if (Common.target_symbol_underlying == "" && !string.IsNullOrEmpty(quote.Underlying))
                        Dispatcher.BeginInvoke(new Action(() => SubTarget(quote.Underlying, quote.Future)));
                }
                else if (DataType == 1 && SecurityType == 1)
                {
                    QuoteDataStock quote = (QuoteDataStock)QuoteData;
                    UpdateTarget(quote.Symbol, "", quote.TradingPrice, quote.Change, quote.ReferencePrice, quote.Bid, quote.Ask, quote.HighPrice, quote.LowPrice, quote.TradeVolume, quote.TradeDate, quote.FilledTime);
                }
                else if (DataType == 1 && SecurityType == 2)
                {
                    QuoteDataFuture quote = (QuoteDataFuture)QuoteData;
                    UpdateTarget(quote.Symbol, quote.Month, quote.TradingPrice, quote.Change, quote.ReferencePrice, quote.Bid, quote.Ask, quote.HighPrice, quote.LowPrice, quote.TradeVolume, quote.TradeDate, quote.FilledTime);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The target panel follows the series: its underlying, the hot month (".HOT") of a future underlying, and
        /// the related future when the option names one.
        /// </summary>
        private void SubTarget(string underlying, string future)
        {
            try
            {
                if (TargetQuote.self == null || Common.target_symbol_underlying != "")
                    return;
                TargetQuote.self.SubUnderlying(underlying);
                string[] parts = underlying.Split('.');
                if (underlying.StartsWith("TC.F.") && parts.Length > 4)
                    TargetQuote.self.SubHot(string.Join(".", parts, 0, 4) + ".HOT");
                if (!string.IsNullOrEmpty(future))
                    TargetQuote.self.SubFuture(future);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A target quote fills the panel's part of its symbol: the main part (the related future of a stock
        /// underlying, else the hot month), the underlying, whose price places the strike at the money, and the
        /// related future.
        /// </summary>
        private void UpdateTarget(string symbol, string month, long trade, long change, long reference, long bid, long ask, long high, long low, long volume, int date, int time)
        {
            TargetData target = TargetQuote.target;
            string leftDay;
            if (symbol == (Common.target_symbol_underlying.StartsWith("TC.S.") ? Common.target_symbol_future : Common.target_symbol_hot))
            {
                target.Month = month == "" ? "-" : month;
                target.TradingPrice = OptionData.Display(symbol, trade);
                target.Change = OptionData.ChangeText(symbol, change);
                target.ChangePercent = OptionData.PercentText(change, reference);
                target.BestBuyPrice = OptionData.Display(symbol, bid);
                target.BestSellPrice = OptionData.Display(symbol, ask);
                target.HighPrice = OptionData.Display(symbol, high);
                target.LowPrice = OptionData.Display(symbol, low);
                target.TradingVolume = volume;
                target.Time = OptionData.LocalTime(date, time);
                target.EndDate = GetEndDate(symbol, out leftDay);
                target.LeftDay = leftDay;
            }
            if (symbol == Common.target_symbol_underlying)
            {
                target.TradingPrice_Underlying = OptionData.Display(symbol, trade);
                target.Change_Underlying = OptionData.ChangeText(symbol, change);
                target.ChangePercent_Underlying = OptionData.PercentText(change, reference);
                target.HighPrice_Underlying = OptionData.Display(symbol, high);
                target.LowPrice_Underlying = OptionData.Display(symbol, low);
                target.TradingVolume_Underlying = volume;
                target.Time_Underlying = OptionData.LocalTime(date, time);
                target.EndDate_Underlying = GetEndDate(symbol, out leftDay);
                target.LeftDay_Underlying = leftDay;
                underlyingPrice = trade == long.MinValue ? 0 : trade / 1e10m;
                Dispatcher.BeginInvoke(new Action(SetATM));
            }
            if (symbol == Common.target_symbol_future)
            {
                target.TradingPrice_Future = OptionData.Display(symbol, trade);
                target.BestBuyPrice_Future = OptionData.Display(symbol, bid);
                target.BestSellPrice_Future = OptionData.Display(symbol, ask);
                target.ReferencePrice_Future = OptionData.Display(symbol, reference);
                target.EndDate_Future = GetEndDate(symbol, out leftDay);
            }
        }

        /// <summary>
        /// The symbol's expiration date as shown, with the days left to it; "-" when the core gives none.
        /// </summary>
        private static string GetEndDate(string symbol, out string leftDay)
        {
            DateTime end;
            leftDay = "-";
            if (!DateTime.TryParseExact(TCoreAPI.Util.GetExpirationDate(symbol), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
                return "-";
            leftDay = (end - DateTime.Today).Days.ToString();
            return end.ToString("yyyy/MM/dd");
        }

        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Dragging a call or put row past the system distance hands its quote to a custom quote panel
        /// (format "AddToPanelT").
        /// </summary>
        private void DataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            OptionData data = element != null ? element.DataContext as OptionData : null;
            Vector diff = startPoint - e.GetPosition(null);
            if (e.LeftButton != MouseButtonState.Pressed || data == null
                || (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance))
                return;
            TQuoteMouseEvents events = new TQuoteMouseEvents
            {
                strSymbol = data.Symbol, strName = data.Name, strTime = data.Time, strPrice = data.Price, strPercent = data.Percent,
                strChange = data.Change, strVolume = data.Volume, strBidPrice = data.BidPrice, strAskPrice = data.AskPrice,
                nBidVol = data.BidVol, nAskVol = data.AskVol,
            };
            DragDrop.DoDragDrop((DependencyObject)sender, new System.Windows.DataObject("AddToPanelT", events), DragDropEffects.Copy);
        }

        /// <summary>
        /// A double-clicked call or put becomes the app's symbol (the framework's symbol link).
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OptionData data = ((DataGrid)sender).SelectedItem as OptionData;
            if (data == null)
                return;
            TCoreAPI.DataObject DO = new TCoreAPI.DataObject();
            DO.Symbol = data.Symbol;
            DO.SecurityName = data.Name;
            Func.SendMessage(this, Define.MessageType.Request, DO, "I4_ChangeSymbol");
        }
    }
}
