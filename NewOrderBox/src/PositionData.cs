namespace NewOrderBox
{
    /// <summary>
    /// One position of an account as the box keeps it: Qty is signed by side (short is negative),
    /// TQty and YQty are today's and yesterday's long minus short, Available is the long quantity
    /// that can be closed.
    /// </summary>
    public class PositionData
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public int Qty { get; set; }
        public int TQty { get; set; }
        public int YQty { get; set; }
        public int Available { get; set; }
    }
}
