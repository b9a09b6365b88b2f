// Stand-in for the trading core's quote COM library TCQuoteWrapperAPILib: the quote payloads that
// OnQuoteData and OnQuoteTrigger hand over. They hold only what a caller (a test) puts in; prices
// are scaled by 1e10 and long.MinValue means "no value", as the callers read them.
using System.Collections.Generic;

namespace TCQuoteWrapperAPILib
{
    public class QuoteDataStock
    {
        public string Symbol, Security, Exchange, SecurityName;
        public int TradeDate, FilledTime, TradeQuantity;
        public long TradeVolume, YTradeVolume;
        public long Change, ReferencePrice, TradingPrice, OpeningPrice, HighPrice, LowPrice, YClosedPrice, UpperLimitPrice, LowerLimitPrice;
        public long Bid, Bid1, Bid2, Bid3, Bid4, Bid5, Bid6, Bid7, Bid8, Bid9, Ask, Ask1, Ask2, Ask3, Ask4, Ask5, Ask6, Ask7, Ask8, Ask9;
        public int BidVolume, BidVolume1, BidVolume2, BidVolume3, BidVolume4, BidVolume5, BidVolume6, BidVolume7, BidVolume8, BidVolume9;
        public int AskVolume, AskVolume1, AskVolume2, AskVolume3, AskVolume4, AskVolume5, AskVolume6, AskVolume7, AskVolume8, AskVolume9;
    }

    public class QuoteDataFuture
    {
        public string Symbol, Security, Exchange, SecurityName, Month;
        public int TradeDate, FilledTime, TradeQuantity;
        public long TradeVolume, YTradeVolume;
        public long Change, ReferencePrice, TradingPrice, OpeningPrice, HighPrice, LowPrice, YClosedPrice, UpperLimitPrice, LowerLimitPrice, SettlementPrice, BestBid, BestAsk;
        public long Bid, Bid1, Bid2, Bid3, Bid4, Bid5, Bid6, Bid7, Bid8, Bid9, Ask, Ask1, Ask2, Ask3, Ask4, Ask5, Ask6, Ask7, Ask8, Ask9;
        public int BidVolume, BidVolume1, BidVolume2, BidVolume3, BidVolume4, BidVolume5, BidVolume6, BidVolume7, BidVolume8, BidVolume9;
        public int AskVolume, AskVolume1, AskVolume2, AskVolume3, AskVolume4, AskVolume5, AskVolume6, AskVolume7, AskVolume8, AskVolume9;
    }

    public class QuoteDataOption
    {
        public string Symbol, Security, Exchange, SecurityName, Month, CallPut, Future, Underlying, OptionStyle;
        public int TradeDate, FilledTime, TradeQuantity, EndDate;
        public long TradeVolume, YTradeVolume;
        public long Change, ReferencePrice, TradingPrice, OpeningPrice, HighPrice, LowPrice, YClosedPrice, UpperLimitPrice, LowerLimitPrice, SettlementPrice, BestBid, BestAsk, StrikePrice;
        public long Bid, Bid1, Bid2, Bid3, Bid4, Bid5, Bid6, Bid7, Bid8, Bid9, Ask, Ask1, Ask2, Ask3, Ask4, Ask5, Ask6, Ask7, Ask8, Ask9;
        public int BidVolume, BidVolume1, BidVolume2, BidVolume3, BidVolume4, BidVolume5, BidVolume6, BidVolume7, BidVolume8, BidVolume9;
        public int AskVolume, AskVolume1, AskVolume2, AskVolume3, AskVolume4, AskVolume5, AskVolume6, AskVolume7, AskVolume8, AskVolume9;
    }

    public class OptionGreeks
    {
        public string Symbol;
        public long ImpVol, Delta, Gamma, Theta, Vega, Rho, TheoVal, HV_W4, BIV, SIV, PreImpVol;
    }

    public class TimeAndSalesItem
    {
        public long TradingPrice, Bid, Ask;
    }

    public class TimeAndSales
    {
        /// <summary>The trades put in, oldest first.</summary>
        public readonly List<TimeAndSalesItem> Items = new List<TimeAndSalesItem>();

        public int ItemCount
        {
            get { return Items.Count; }
        }

        /// <summary>Copies trade Index into Item.</summary>
        public void GetItem(int Index, TimeAndSalesItem Item)
        {
            Item.TradingPrice = Items[Index].TradingPrice;
            Item.Bid = Items[Index].Bid;
            Item.Ask = Items[Index].Ask;
        }
    }
}
