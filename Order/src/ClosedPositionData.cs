namespace Order
{
    /// <summary>
    /// One closed-position (realised P/L) row of an account and symbol: a row of the trade API's
    /// answer in Common.closedPositionDatas, or a per-symbol total in Common.closedPositionSummary.
    /// Amounts and prices are display text; colours are 0 flat, 1 profit, 2 loss.
    /// </summary>
    public class ClosedPositionData
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string BrokerName { get; set; }
        public string Symbol { get; set; }
        public string CloseProfitByDate { get; set; }
        public string CloseProfitByTrade { get; set; }
        public string Fee { get; set; }
        public string Tax { get; set; }
        public string OpenPrice { get; set; }
        public string ClosePrice { get; set; }
        public int LongLots { get; set; }
        public int ShortLots { get; set; }
        public int ColorCloseProfitByDate { get; set; }
        public int ColorCloseProfitByTrade { get; set; }
    }
}
