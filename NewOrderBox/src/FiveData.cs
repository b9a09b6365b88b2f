namespace NewOrderBox
{
    /// <summary>
    /// The four depth levels of the box's symbol as the quote handler keeps them (stock volumes in
    /// lots of 100).
    /// </summary>
    public class FiveData
    {
        public string Bid1 { get; set; }
        public string Bid2 { get; set; }
        public string Bid3 { get; set; }
        public string Bid4 { get; set; }
        public string Ask1 { get; set; }
        public string Ask2 { get; set; }
        public string Ask3 { get; set; }
        public string Ask4 { get; set; }
        public int BidVolume1 { get; set; }
        public int BidVolume2 { get; set; }
        public int BidVolume3 { get; set; }
        public int BidVolume4 { get; set; }
        public int AskVolume1 { get; set; }
        public int AskVolume2 { get; set; }
        public int AskVolume3 { get; set; }
        public int AskVolume4 { get; set; }
    }
}
