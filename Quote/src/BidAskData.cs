using TQuote;

namespace Quote
{
    /// <summary>
    /// One level of the depth panel (UserControl6): the price, the bid or ask volume with its bar (the share of
    /// the largest volume shown), the price state (0 flat, 1 up, 2 down, 3 upper limit, 4 lower limit) and the
    /// bars' styles ("0" none, "1" ask, "2" bid).
    /// </summary>
    public class BidAskData : NotifyData
    {
        private string price = "", bidVolume = "", askVolume = "", bidBarStyle = "0", askBarStyle = "0";
        private double bidBar, askBar;
        private int color_Price;

        public string Price { get { return price; } set { Set(ref price, value); } }

        public string BidVolume { get { return bidVolume; } set { Set(ref bidVolume, value); } }

        public string AskVolume { get { return askVolume; } set { Set(ref askVolume, value); } }

        public double BidBar { get { return bidBar; } set { Set(ref bidBar, value); } }

        public double AskBar { get { return askBar; } set { Set(ref askBar, value); } }

        public int Color_Price { get { return color_Price; } set { Set(ref color_Price, value); } }

        public string BidBarStyle { get { return bidBarStyle; } set { Set(ref bidBarStyle, value); } }

        public string AskBarStyle { get { return askBarStyle; } set { Set(ref askBarStyle, value); } }
    }
}
