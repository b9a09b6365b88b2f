using TQuote;

namespace Quote
{
    /// <summary>
    /// One of the depth panel's last trades: its label, the price traded at the bid (BuyPrice) or at the ask
    /// (SellPrice), and the colour state (1 bid, 2 ask).
    /// </summary>
    public class QuoteMatchData : NotifyData
    {
        private string index = "", buyPrice = "", sellPrice = "";
        private int color_Price;

        public string Index { get { return index; } set { Set(ref index, value); } }

        public string BuyPrice { get { return buyPrice; } set { Set(ref buyPrice, value); } }

        public string SellPrice { get { return sellPrice; } set { Set(ref sellPrice, value); } }

        public int Color_Price { get { return color_Price; } set { Set(ref color_Price, value); } }
    }
}
