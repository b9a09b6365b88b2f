/*
 * Holds one symbol's quote as display strings for data binding. Every setter goes through Set,
 * which stores the value and raises PropertyChanged under the property's own name only when the
 * value differs from the stored one, so feeding the same quote twice raises nothing. SymbolName
 * has no field of its own; it is worked out from Symbol on each read, so the Symbol setter raises
 * it as well.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using TCoreAPI;

namespace NewOrderBox
{
    /// <summary>
    /// The quote grid's DataContext: the symbol, its name and its quote with four depth levels as
    /// display text, the change colour and the days left to expiry.
    /// </summary>
    public class SymbolData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through Notify; null while nothing is bound, in which case setting a
        /// property only stores the value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Symbol and Product start as "" so that SymbolName yields "" before any symbol is set;
        /// the quote fields start null, which a binding shows as empty.
        /// </summary>
        private string _Symbol = "", _Product = "", _Bid, _Bid1, _Bid2, _Bid3, _Bid4, _Ask, _Ask1, _Ask2, _Ask3, _Ask4;
        private string _BidVolume, _BidVolume1, _BidVolume2, _BidVolume3, _BidVolume4, _AskVolume, _AskVolume1, _AskVolume2, _AskVolume3, _AskVolume4;
        private string _Open, _High, _Low, _Volume, _Change, _ChangePercent, _Mid;
        private SolidColorBrush _Color_Change;
        private int _LeftDay;

        /// <summary>
        /// Set raises "Symbol" only on a real change, but the "SymbolName" notification runs on
        /// every assignment, so reassigning the same symbol still makes bindings read the name from
        /// Util.GetSymbolName again.
        /// </summary>
        public string Symbol { get => _Symbol; set { Set(ref _Symbol, value); Notify("SymbolName"); } }

        /// <summary>
        /// The name the quote service gives the symbol; "" for no symbol.
        /// </summary>
        public string SymbolName { get { return string.IsNullOrEmpty(_Symbol) ? "" : Util.GetSymbolName(_Symbol); } }

        public string Product { get => _Product; set => Set(ref _Product, value); }
        public string Bid { get => _Bid; set => Set(ref _Bid, value); }
        public string Bid1 { get => _Bid1; set => Set(ref _Bid1, value); }
        public string Bid2 { get => _Bid2; set => Set(ref _Bid2, value); }
        public string Bid3 { get => _Bid3; set => Set(ref _Bid3, value); }
        public string Bid4 { get => _Bid4; set => Set(ref _Bid4, value); }
        public string Ask { get => _Ask; set => Set(ref _Ask, value); }
        public string Ask1 { get => _Ask1; set => Set(ref _Ask1, value); }
        public string Ask2 { get => _Ask2; set => Set(ref _Ask2, value); }
        public string Ask3 { get => _Ask3; set => Set(ref _Ask3, value); }
        public string Ask4 { get => _Ask4; set => Set(ref _Ask4, value); }
        public string BidVolume { get => _BidVolume; set => Set(ref _BidVolume, value); }
        public string BidVolume1 { get => _BidVolume1; set => Set(ref _BidVolume1, value); }
        public string BidVolume2 { get => _BidVolume2; set => Set(ref _BidVolume2, value); }
        public string BidVolume3 { get => _BidVolume3; set => Set(ref _BidVolume3, value); }
        public string BidVolume4 { get => _BidVolume4; set => Set(ref _BidVolume4, value); }
        public string AskVolume { get => _AskVolume; set => Set(ref _AskVolume, value); }
        public string AskVolume1 { get => _AskVolume1; set => Set(ref _AskVolume1, value); }
        public string AskVolume2 { get => _AskVolume2; set => Set(ref _AskVolume2, value); }
        public string AskVolume3 { get => _AskVolume3; set => Set(ref _AskVolume3, value); }
        public string AskVolume4 { get => _AskVolume4; set => Set(ref _AskVolume4, value); }
        public string Open { get => _Open; set => Set(ref _Open, value); }
        public string High { get => _High; set => Set(ref _High, value); }
        public string Low { get => _Low; set => Set(ref _Low, value); }
        public string Volume { get => _Volume; set => Set(ref _Volume, value); }
        public string Change { get => _Change; set => Set(ref _Change, value); }
        public string ChangePercent { get => _ChangePercent; set => Set(ref _ChangePercent, value); }
        public string Mid { get => _Mid; set => Set(ref _Mid, value); }
        public SolidColorBrush Color_Change { get => _Color_Change; set => Set(ref _Color_Change, value); }
        public int LeftDay { get => _LeftDay; set => Set(ref _LeftDay, value); }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so Set(ref _Bid, value)
        /// inside Bid raises "Bid"; a call from anywhere else than a property setter must pass the
        /// name itself.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // The static object.Equals copes with null on either side and compares strings by
            // content, so "12.5" replaced by another "12.5" raises nothing, and null replaced by
            // null is no change; LeftDay compares by value after boxing.
            if (!Equals(field, value))
            {
                field = value;
                // The field is written before the notification so that handlers reading the
                // property already see the new value.
                Notify(name);
            }
        }

        private void Notify(string name)
        {
            // With no subscriber the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
