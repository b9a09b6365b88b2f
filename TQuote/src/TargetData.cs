/*
 * Holds the target panel's values as bindable properties in three groups: the main contract, the
 * underlying (the _Underlying suffix) and the related future (the _Future suffix). Each setter
 * goes through NotifyData.Set, so bindings hear of a change only when the new value differs, and
 * writing the same string again raises nothing. TQuoteUC.UpdateTarget fills a group when a quote
 * for that group's symbol arrives; its three checks are separate, so one quote fills every group
 * whose symbol it matches. QuoteAPI_OnQuoteData writes Delta from the Greeks.
 */
using System.Windows;

namespace TQuote
{
    /// <summary>
    /// The target panel's data (TargetQuote.target): the main contract (the related future of a stock option,
    /// the hot month of a future option), the underlying and the related future, as shown; "-" is no data.
    /// </summary>
    public class TargetData : NotifyData
    {
        /// <summary>
        /// Display strings start as "-", the panel's mark for no data, which is also what
        /// OptionData.Display and ChangeText give for a missing value.
        /// </summary>
        private string name = "-", month = "-", tradingPrice = "-", change = "-", changePercent = "-", bestBuyPrice = "-",
            bestSellPrice = "-", highPrice = "-", lowPrice = "-", delta = "-", position = "-", marketPosition = "-",
            time = "-", endDate = "-", leftDay = "-";
        /// <summary>
        /// The underlying group has no bid or ask strings; the underlying quote that fills it also
        /// sets the board's underlying price, which picks the strike at the money.
        /// </summary>
        private string name_Underlying = "-", tradingPrice_Underlying = "-", change_Underlying = "-",
            changePercent_Underlying = "-", highPrice_Underlying = "-", lowPrice_Underlying = "-", time_Underlying = "-",
            endDate_Underlying = "-", leftDay_Underlying = "-";
        /// <summary>
        /// The future group gets its price, best bid and ask, reference price and end date, but no
        /// days-left value.
        /// </summary>
        private string name_Future = "-", tradingPrice_Future = "-", bestBuyPrice_Future = "-", bestSellPrice_Future = "-",
            referencePrice_Future = "-", endDate_Future = "-";
        /// <summary>
        /// Lookup names start empty rather than "-".
        /// </summary>
        private string lookUpName = "", lookUpName_Underlying = "", lookUpName_Future = "";
        /// <summary>
        /// Volumes are numbers rather than display strings, so they start at 0 instead of "-" and
        /// take the quote's volume as it comes.
        /// </summary>
        private long tradingVolume, tradingVolume_Underlying;
        private Visibility bidAskVisibility_Underlying = Visibility.Collapsed;

        public string Name { get { return name; } set { Set(ref name, value); } }

        /// <summary>
        /// A stock quote comes with an empty month, which UpdateTarget turns into "-" here.
        /// </summary>
        public string Month { get { return month; } set { Set(ref month, value); } }

        public string TradingPrice { get { return tradingPrice; } set { Set(ref tradingPrice, value); } }

        public string Change { get { return change; } set { Set(ref change, value); } }

        /// <summary>
        /// The change as a percentage of the reference price: a change of 5e10 on a reference of
        /// 100e10 reads "5.00%"; it reads "-" when either value is missing or the reference is 0.
        /// </summary>
        public string ChangePercent { get { return changePercent; } set { Set(ref changePercent, value); } }

        public string BestBuyPrice { get { return bestBuyPrice; } set { Set(ref bestBuyPrice, value); } }

        public string BestSellPrice { get { return bestSellPrice; } set { Set(ref bestSellPrice, value); } }

        public string HighPrice { get { return highPrice; } set { Set(ref highPrice, value); } }

        public string LowPrice { get { return lowPrice; } set { Set(ref lowPrice, value); } }

        /// <summary>
        /// Greeks Delta / 1e10 / 100 with four decimals: 5e11 gives 50 / 100 = "0.5000".
        /// </summary>
        public string Delta { get { return delta; } set { Set(ref delta, value); } }

        public string Position { get { return position; } set { Set(ref position, value); } }

        public string MarketPosition { get { return marketPosition; } set { Set(ref marketPosition, value); } }

        public string Time { get { return time; } set { Set(ref time, value); } }

        public string EndDate { get { return endDate; } set { Set(ref endDate, value); } }

        /// <summary>
        /// Whole days from today to the expiration date, negative once that date has passed, "-"
        /// when the core gives no date.
        /// </summary>
        public string LeftDay { get { return leftDay; } set { Set(ref leftDay, value); } }

        public long TradingVolume { get { return tradingVolume; } set { Set(ref tradingVolume, value); } }

        public string Name_Underlying { get { return name_Underlying; } set { Set(ref name_Underlying, value); } }

        public string TradingPrice_Underlying { get { return tradingPrice_Underlying; } set { Set(ref tradingPrice_Underlying, value); } }

        public string Change_Underlying { get { return change_Underlying; } set { Set(ref change_Underlying, value); } }

        public string ChangePercent_Underlying { get { return changePercent_Underlying; } set { Set(ref changePercent_Underlying, value); } }

        public string HighPrice_Underlying { get { return highPrice_Underlying; } set { Set(ref highPrice_Underlying, value); } }

        public string LowPrice_Underlying { get { return lowPrice_Underlying; } set { Set(ref lowPrice_Underlying, value); } }

        public string Time_Underlying { get { return time_Underlying; } set { Set(ref time_Underlying, value); } }

        public string EndDate_Underlying { get { return endDate_Underlying; } set { Set(ref endDate_Underlying, value); } }

        public string LeftDay_Underlying { get { return leftDay_Underlying; } set { Set(ref leftDay_Underlying, value); } }

        public long TradingVolume_Underlying { get { return tradingVolume_Underlying; } set { Set(ref tradingVolume_Underlying, value); } }

        public string Name_Future { get { return name_Future; } set { Set(ref name_Future, value); } }

        public string TradingPrice_Future { get { return tradingPrice_Future; } set { Set(ref tradingPrice_Future, value); } }

        public string BestBuyPrice_Future { get { return bestBuyPrice_Future; } set { Set(ref bestBuyPrice_Future, value); } }

        public string BestSellPrice_Future { get { return bestSellPrice_Future; } set { Set(ref bestSellPrice_Future, value); } }

        public string ReferencePrice_Future { get { return referencePrice_Future; } set { Set(ref referencePrice_Future, value); } }

        public string EndDate_Future { get { return endDate_Future; } set { Set(ref endDate_Future, value); } }

        public string LookUpName { get { return lookUpName; } set { Set(ref lookUpName, value); } }

        public string LookUpName_Underlying { get { return lookUpName_Underlying; } set { Set(ref lookUpName_Underlying, value); } }

        public string LookUpName_Future { get { return lookUpName_Future; } set { Set(ref lookUpName_Future, value); } }

        /// <summary>
        /// Starts Collapsed, the only property here that isn't a string or a number.
        /// </summary>
        public Visibility BidAskVisibility_Underlying { get { return bidAskVisibility_Underlying; } set { Set(ref bidAskVisibility_Underlying, value); } }
    }
}
