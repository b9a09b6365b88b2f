namespace Order
{
    /// <summary>The order-type codes of the trade API's reports, as UserControl2's inline editor reads them.</summary>
    public static class QuantityOrder
    {
        public const int ORDTYPE_MARKET = 1;
        public const int ORDTYPE_LIMIT = 2;
        public const int ORDTYPE_STOPMARKET = 3;
        public const int ORDTYPE_STOPLIMIT = 4;
        public const int ORDTYPE_MARKETTOUCH = 7;
        public const int ORDTYPE_LIMITTOUCH = 8;
    }
}
