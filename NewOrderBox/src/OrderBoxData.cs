/*
 * Every public property stores into a private field through Set, which raises PropertyChanged only
 * when the value differs and names the calling property. Product has no field and is computed from
 * Symbol, so the Symbol setter also announces it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace NewOrderBox
{
    /// <summary>
    /// The order box's DataContext: the account, the symbol and its quote as display text, the
    /// position quantities and which time-in-force choices the order-type matrix allows.
    /// </summary>
    public class OrderBoxData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The side is not kept: the box keeps it in m_side.
        /// </summary>
        public OrderBoxData(string account, string accountName, string brokerID, string symbol, int side, int qty)
        {
            _Account = account;
            _AccountName = accountName;
            _BrokerID = brokerID;
            _Symbol = symbol;
            _Qty = qty;
        }

        /// <summary>
        /// The quote strings start as "", so bound text shows blank rather than null; the first
        /// four are set by the constructor.
        /// </summary>
        private string _Account, _AccountName, _BrokerID, _Symbol, _Bid = "", _Ask = "", _TradingPrice = "", _ReferencePrice = "", _OpeningPrice = "", _HighPrice = "", _LowPrice = "", _UpperLimitPrice = "", _LowerLimitPrice = "", _IV = "", _Delta = "", _Gamma = "";
        private int _Qty, _TQty, _YQty, _SumBuyQty, _SumSellQty, _BidVolume, _AskVolume, _ColorBid, _ColorAsk, _ColorTrade, _ColorUpper, _ColorLower;
        /// <summary>
        /// Only the last three have initialisers; ROD, IOC and FOK take default(Visibility), which
        /// is Visible, so those choices show until the box changes them.
        /// </summary>
        private Visibility _RODVisibility, _IOCVisibility, _FOKVisibility, _OPGVisibility = Visibility.Collapsed, _GTCVisibility = Visibility.Collapsed, _GTDVisibility = Visibility.Collapsed;

        public string Account { get => _Account; set => Set(ref _Account, value); }
        public string AccountName { get => _AccountName; set => Set(ref _AccountName, value); }
        public string BrokerID { get => _BrokerID; set => Set(ref _BrokerID, value); }
        /// <summary>
        /// Product is announced by name even when Set found the symbol unchanged.
        /// </summary>
        public string Symbol { get => _Symbol; set { Set(ref _Symbol, value); Notify("Product"); } }

        /// <summary>
        /// The product part of the symbol, e.g. "PROD" of "TC.F.EXCH.PROD.202403"; a symbol
        /// with fewer parts is its own product.
        /// </summary>
        public string Product
        {
            get
            {
                // A null symbol becomes one empty part, so Product returns null in that case.
                string[] parts = (_Symbol ?? "").Split('.');
                return parts.Length > 3 ? parts[3] : _Symbol;
            }
        }

        /// <summary>
        /// The quote data type the box subscribes with: real-time (1) for every symbol, as subsymbol
        /// subscribes.
        /// </summary>
        public int MarketID { get { return 1; } }

        /// <summary>
        /// Prices are kept as strings, so Set compares them as text: "100" followed by "100.0"
        /// counts as a change and notifies.
        /// </summary>
        public string Bid { get => _Bid; set => Set(ref _Bid, value); }
        public string Ask { get => _Ask; set => Set(ref _Ask, value); }
        public string TradingPrice { get => _TradingPrice; set => Set(ref _TradingPrice, value); }
        public string ReferencePrice { get => _ReferencePrice; set => Set(ref _ReferencePrice, value); }
        public string OpeningPrice { get => _OpeningPrice; set => Set(ref _OpeningPrice, value); }
        public string HighPrice { get => _HighPrice; set => Set(ref _HighPrice, value); }
        public string LowPrice { get => _LowPrice; set => Set(ref _LowPrice, value); }
        public string UpperLimitPrice { get => _UpperLimitPrice; set => Set(ref _UpperLimitPrice, value); }
        public string LowerLimitPrice { get => _LowerLimitPrice; set => Set(ref _LowerLimitPrice, value); }
        public string IV { get => _IV; set => Set(ref _IV, value); }
        public string Delta { get => _Delta; set => Set(ref _Delta, value); }
        public string Gamma { get => _Gamma; set => Set(ref _Gamma, value); }
        /// <summary>
        /// Qty is seeded by the constructor; the other quantities and the colour codes start at
        /// zero until they are assigned.
        /// </summary>
        public int Qty { get => _Qty; set => Set(ref _Qty, value); }
        public int TQty { get => _TQty; set => Set(ref _TQty, value); }
        public int YQty { get => _YQty; set => Set(ref _YQty, value); }
        public int SumBuyQty { get => _SumBuyQty; set => Set(ref _SumBuyQty, value); }
        public int SumSellQty { get => _SumSellQty; set => Set(ref _SumSellQty, value); }
        public int BidVolume { get => _BidVolume; set => Set(ref _BidVolume, value); }
        public int AskVolume { get => _AskVolume; set => Set(ref _AskVolume, value); }
        public int ColorBid { get => _ColorBid; set => Set(ref _ColorBid, value); }
        public int ColorAsk { get => _ColorAsk; set => Set(ref _ColorAsk, value); }
        public int ColorTrade { get => _ColorTrade; set => Set(ref _ColorTrade, value); }
        public int ColorUpper { get => _ColorUpper; set => Set(ref _ColorUpper, value); }
        public int ColorLower { get => _ColorLower; set => Set(ref _ColorLower, value); }
        public Visibility RODVisibility { get => _RODVisibility; set => Set(ref _RODVisibility, value); }
        public Visibility IOCVisibility { get => _IOCVisibility; set => Set(ref _IOCVisibility, value); }
        public Visibility FOKVisibility { get => _FOKVisibility; set => Set(ref _FOKVisibility, value); }
        public Visibility OPGVisibility { get => _OPGVisibility; set => Set(ref _OPGVisibility, value); }
        public Visibility GTCVisibility { get => _GTCVisibility; set => Set(ref _GTCVisibility, value); }
        public Visibility GTDVisibility { get => _GTDVisibility; set => Set(ref _GTDVisibility, value); }

        /// <summary>
        /// Equals here is the static object.Equals, so null against null counts as unchanged and
        /// value types are compared boxed; CallerMemberName supplies the property's name.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                Notify(name);
            }
        }

        private void Notify(string name)
        {
            // The null-conditional call skips raising the event when no binding has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
