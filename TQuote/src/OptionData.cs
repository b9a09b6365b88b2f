using System;
using System.Globalization;
using TCQuoteWrapperAPILib;

namespace TQuote
{
    /// <summary>
    /// One call or put row of the board: the option's quote and Greeks as shown. Prices come scaled by 1e10 and
    /// long.MinValue means no value, shown as "-". PriceStatus is the last price's state for the foreground
    /// converter (0 flat or none, 1 up, 2 down, 3 at or above the upper limit, 4 at or below the lower limit);
    /// Status 1 marks the row in the money (Common.SetATM).
    /// </summary>
    public class OptionData : NotifyData
    {
        private string name = "", time = "-", price = "-", change = "-", percent = "-", volume = "-";
        private string bidPrice = "-", askPrice = "-", delta = "-", iv = "-";
        private int bidVol, askVol, priceStatus, status;

        public OptionData(string symbol, decimal strike)
        {
            Symbol = symbol;
            StrikePrice = strike;
        }

        public string Symbol { get; private set; }

        public decimal StrikePrice { get; private set; }

        public string Name { get { return name; } set { Set(ref name, value); } }

        public string Time { get { return time; } set { Set(ref time, value); } }

        public string Price { get { return price; } set { Set(ref price, value); } }

        public string Change { get { return change; } set { Set(ref change, value); } }

        public string Percent { get { return percent; } set { Set(ref percent, value); } }

        public string Volume { get { return volume; } set { Set(ref volume, value); } }

        public string BidPrice { get { return bidPrice; } set { Set(ref bidPrice, value); } }

        public string AskPrice { get { return askPrice; } set { Set(ref askPrice, value); } }

        public int BidVol { get { return bidVol; } set { Set(ref bidVol, value); } }

        public int AskVol { get { return askVol; } set { Set(ref askVol, value); } }

        public string Delta { get { return delta; } set { Set(ref delta, value); } }

        public string IV { get { return iv; } set { Set(ref iv, value); } }

        public int PriceStatus { get { return priceStatus; } set { Set(ref priceStatus, value); } }

        public int Status { get { return status; } set { Set(ref status, value); } }

        /// <summary>
        /// Takes the option's quote: the trade date and time (UTC) in local time, the prices, the change with its
        /// percentage of the reference price, the volumes and the price state.
        /// </summary>
        public void Update(QuoteDataOption quote)
        {
            Time = LocalTime(quote.TradeDate, quote.FilledTime);
            Name = quote.SecurityName;
            Price = Display(Symbol, quote.TradingPrice);
            BidPrice = Display(Symbol, quote.Bid);
            AskPrice = Display(Symbol, quote.Ask);
            BidVol = quote.BidVolume;
            AskVol = quote.AskVolume;
            Volume = quote.TradeVolume.ToString();
            Change = ChangeText(Symbol, quote.Change);
            Percent = PercentText(quote.Change, quote.ReferencePrice);
            PriceStatus = GetPriceStatus(quote.TradingPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
        }

        /// <summary>
        /// Takes the option's Greeks: IV as a percentage of ImpVol / 1e10, Delta as Delta / 1e10 / 100.
        /// </summary>
        public void UpdateGreeks(OptionGreeks greeks)
        {
            IV = greeks.ImpVol == long.MinValue ? "-" : string.Format("{0:F2}%", greeks.ImpVol / 1e10m);
            Delta = greeks.Delta == long.MinValue ? "-" : string.Format("{0:F4}", greeks.Delta / 1e10m / 100);
        }

        /// <summary>A price as shown: "-" for none (0 or long.MinValue).</summary>
        internal static string Display(string symbol, long value)
        {
            return value == long.MinValue || value == 0 ? "-" : TCoreAPI.Util.ConvertToDisplay(symbol, value);
        }

        /// <summary>The change with its sign, "-" when there is none.</summary>
        internal static string ChangeText(string symbol, long change)
        {
            return change == long.MinValue ? "-" : change < 0 ? "-" + Display(symbol, -change) : change == 0 ? "0" : Display(symbol, change);
        }

        /// <summary>The change as a percentage of the reference price, "-" when either is missing or the reference is 0.</summary>
        internal static string PercentText(long change, long reference)
        {
            return change == long.MinValue || reference == long.MinValue || reference == 0 ? "-" : string.Format("{0:0.00}%", change / (double)reference * 100);
        }

        /// <summary>A trade date (yyyyMMdd) and time (HHmmss) in UTC as the local time of day, "-" when they don't read.</summary>
        internal static string LocalTime(int tradeDate, int filledTime)
        {
            DateTime filled;
            return DateTime.TryParseExact(tradeDate + filledTime.ToString("000000"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out filled) ? filled.ToString("HH:mm:ss") : "-";
        }

        private static int GetPriceStatus(long price, long reference, long upper, long lower)
        {
            if (price == long.MinValue || price == 0 || reference == long.MinValue || reference == 0 || price == reference)
                return 0;
            if (upper > 0 && price >= upper)
                return 3;
            if (lower > 0 && price <= lower)
                return 4;
            return price > reference ? 1 : 2;
        }
    }
}
