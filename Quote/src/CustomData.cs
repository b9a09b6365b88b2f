/*
 * Holds the text, background, visibilities and order-entry defaults of one custom quote tile, each
 * property storing its value through NotifyData.Set rather than assigning its field directly.
 */
using System.Windows;
using System.Windows.Media;
using TQuote;

namespace Quote
{
    /// <summary>
    /// What a custom quote tile (UserControl7) shows; the tile's bindings follow it as the quote thread changes it.
    /// </summary>
    public class CustomData : NotifyData
    {
        /// <summary>
        /// All text starts as empty strings, not null, until something fills it.
        /// </summary>
        private string id = "", name = "", time = "", price = "", percent = "", change = "", volume = "";
        private string bidPrice1 = "", bidPrice2 = "", bidVolume = "", askPrice1 = "", askPrice2 = "", askVolume = "";
        /// <summary>
        /// A new tile has no background colour until BgColor is set.
        /// </summary>
        private Brush bgColor = Brushes.Transparent;
        /// <summary>
        /// A new tile starts with TempVisibility shown and AlertVisibility collapsed.
        /// </summary>
        private Visibility tempVisibility = Visibility.Visible, alertVisibility = Visibility.Collapsed;
        /// <summary>
        /// BuySellEnable starts false and stays so until it is set.
        /// </summary>
        private bool buySellEnable;
        /// <summary>
        /// Both start at 1.
        /// </summary>
        private int defaultValue = 1, incrementValue = 1;

        public string Id { get { return id; } set { Set(ref id, value); } }

        public string Name { get { return name; } set { Set(ref name, value); } }

        public string Time { get { return time; } set { Set(ref time, value); } }

        public string Price { get { return price; } set { Set(ref price, value); } }

        public string Percent { get { return percent; } set { Set(ref percent, value); } }

        public string Change { get { return change; } set { Set(ref change, value); } }

        public string Volume { get { return volume; } set { Set(ref volume, value); } }

        public string BidPrice1 { get { return bidPrice1; } set { Set(ref bidPrice1, value); } }

        public string BidPrice2 { get { return bidPrice2; } set { Set(ref bidPrice2, value); } }

        public string BidVolume { get { return bidVolume; } set { Set(ref bidVolume, value); } }

        public string AskPrice1 { get { return askPrice1; } set { Set(ref askPrice1, value); } }

        public string AskPrice2 { get { return askPrice2; } set { Set(ref askPrice2, value); } }

        public string AskVolume { get { return askVolume; } set { Set(ref askVolume, value); } }

        public Brush BgColor { get { return bgColor; } set { Set(ref bgColor, value); } }

        public Visibility TempVisibility { get { return tempVisibility; } set { Set(ref tempVisibility, value); } }

        public Visibility AlertVisibility { get { return alertVisibility; } set { Set(ref alertVisibility, value); } }

        public bool BuySellEnable { get { return buySellEnable; } set { Set(ref buySellEnable, value); } }

        /// <summary>
        /// The setters make no range check, so a zero or negative value reaches the bindings as it
        /// is.
        /// </summary>
        public int DefaultValue { get { return defaultValue; } set { Set(ref defaultValue, value); } }

        public int IncrementValue { get { return incrementValue; } set { Set(ref incrementValue, value); } }
    }
}
