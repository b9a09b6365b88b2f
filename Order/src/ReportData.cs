/*
 * Row model for an order report whose public properties all change through Set, which compares
 * with EqualityComparer<T>.Default and raises PropertyChanged only on a real change. Several
 * setters also raise the names of read-only properties worked out from them (Product,
 * OrderTypeString, TimeInForceString, BtnEnable, ChangeBtnEnable); those extra notifications run
 * on every assignment, changed or not. The constructor writes backing fields directly, so building
 * a row raises nothing, and it seeds the inline editor's copies from the report.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace Order
{
    /// <summary>
    /// Row model for one order report (or, in DetailData, one of its fills). The feed updates a
    /// known report in place, so every property raises a change notification when it changes.
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected so that a derived row can raise a name itself; it raises any name given,
        /// including those of properties without a setter.
        /// </summary>
        protected void Notify(string propName)
        {
            // Nothing is raised while no binding or other handler has subscribed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// The name is passed by hand and must match the property's name exactly, or a binding on
        /// that property is never told of the change.
        /// </summary>
        private void Set<T>(ref T field, T value, string propName)
        {
            // Strings compare by content, ints and the Visibility enum by value, so a feed update
            // that repeats the current Status or LeavesQty raises no notification.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                // Raised after the field is written, so a handler reading the property sees the
                // new value.
                Notify(propName);
            }
        }

        /// <summary>
        /// All values are positional; many neighbouring parameters share a type, so a caller that
        /// swaps two strings or two ints still compiles and fills the wrong column.
        /// </summary>
        public ReportData(string Date, string Time, string BrokerID, string Account, string ReportID, string ProductNo, string Side, int PositionEffect,
            string Status, int OrderQty, int CumQty, string StopPrice, string OrderPrice, string AvgPrice, string C13, string ExecTypeText, string Trader,
            int OrderType, int TimeInForce, string OrderID, string COND, string ItsOdSeq, int ExecType, int LeavesQty, string StrikePrice, string CallPut,
            string Symbol, string SymbolA, string SymbolB, string Group, string TouchCondition, int OriginalQty, string ErrorCode, int SlicedType,
            string Strategy, string UserKey1, string SpreadType)
        {
            // Backing fields rather than properties are assigned, so construction raises no
            // PropertyChanged.
            _Date = Date; _Time = Time; _BrokerID = BrokerID; _Account = Account; _ReportID = ReportID; _ProductNo = ProductNo; _Side = Side;
            _PositionEffect = PositionEffect; _Status = Status; _OrderQty = OrderQty; _CumQty = CumQty; _StopPrice = StopPrice; _OrderPrice = OrderPrice;
            _AvgPrice = AvgPrice; _C13 = C13; _ExecTypeText = ExecTypeText; _Trader = Trader; _OrderType = OrderType; _TimeInForce = TimeInForce;
            _OrderID = OrderID; _COND = COND; _ItsOdSeq = ItsOdSeq; _ExecType = ExecType; _LeavesQty = LeavesQty; _StrikePrice = StrikePrice;
            _CallPut = CallPut; _Symbol = Symbol; _SymbolA = SymbolA; _SymbolB = SymbolB; _Group = Group; _TouchCondition = TouchCondition;
            _OriginalQty = OriginalQty; _ErrorCode = ErrorCode; _SlicedType = SlicedType; _Strategy = Strategy; _UserKey1 = UserKey1; _SpreadType = SpreadType;
            // The inline editor starts from the order's current values.
            _OrderQty_Change = LeavesQty; _OrderPrice_Change = OrderPrice; _StopPrice_Change = StopPrice;
        }

        private string _Date, _Time, _BrokerID, _Account, _ReportID, _ProductNo, _Side, _Status, _StopPrice, _OrderPrice, _AvgPrice, _C13, _ExecTypeText, _Trader;
        private string _OrderID, _COND, _ItsOdSeq, _StrikePrice, _CallPut, _Symbol, _SymbolA, _SymbolB, _Group, _TouchCondition, _ErrorCode, _Strategy, _UserKey1, _SpreadType;
        /// <summary>
        /// ProductName isn't a constructor argument; it starts as "" and is set later through its
        /// setter.
        /// </summary>
        private string _ProductName = "", _OrderPrice_Change, _StopPrice_Change;
        private int _PositionEffect, _OrderQty, _CumQty, _OrderType, _TimeInForce, _ExecType, _LeavesQty, _OriginalQty, _SlicedType, _OrderQty_Change;
        /// <summary>
        /// The inline editor starts hidden for every row.
        /// </summary>
        private Visibility _ChangePriceQtyVisibility = Visibility.Collapsed;

        public string Date { get { return _Date; } set { Set(ref _Date, value, "Date"); } }
        public string Time { get { return _Time; } set { Set(ref _Time, value, "Time"); } }
        public string BrokerID { get { return _BrokerID; } set { Set(ref _BrokerID, value, "BrokerID"); } }
        public string Account { get { return _Account; } set { Set(ref _Account, value, "Account"); } }
        public string ReportID { get { return _ReportID; } set { Set(ref _ReportID, value, "ReportID"); } }
        /// <summary>
        /// Product just returns ProductNo, so a ProductNo change must also be announced as Product
        /// for bindings on Product to refresh.
        /// </summary>
        public string ProductNo { get { return _ProductNo; } set { Set(ref _ProductNo, value, "ProductNo"); Notify("Product"); } }
        public string Side { get { return _Side; } set { Set(ref _Side, value, "Side"); } }
        public int PositionEffect { get { return _PositionEffect; } set { Set(ref _PositionEffect, value, "PositionEffect"); } }
        public string Status { get { return _Status; } set { Set(ref _Status, value, "Status"); } }
        public int OrderQty { get { return _OrderQty; } set { Set(ref _OrderQty, value, "OrderQty"); } }
        public int CumQty { get { return _CumQty; } set { Set(ref _CumQty, value, "CumQty"); } }
        public string StopPrice { get { return _StopPrice; } set { Set(ref _StopPrice, value, "StopPrice"); } }
        public string OrderPrice { get { return _OrderPrice; } set { Set(ref _OrderPrice, value, "OrderPrice"); } }
        public string AvgPrice { get { return _AvgPrice; } set { Set(ref _AvgPrice, value, "AvgPrice"); } }
        public string C13 { get { return _C13; } set { Set(ref _C13, value, "C13"); } }
        public string ExecTypeText { get { return _ExecTypeText; } set { Set(ref _ExecTypeText, value, "ExecTypeText"); } }
        public string Trader { get { return _Trader; } set { Set(ref _Trader, value, "Trader"); } }
        /// <summary>
        /// OrderTypeString is worked out from OrderType on each read, so it is raised here as well.
        /// </summary>
        public int OrderType { get { return _OrderType; } set { Set(ref _OrderType, value, "OrderType"); Notify("OrderTypeString"); } }
        public int TimeInForce { get { return _TimeInForce; } set { Set(ref _TimeInForce, value, "TimeInForce"); Notify("TimeInForceString"); } }
        public string OrderID { get { return _OrderID; } set { Set(ref _OrderID, value, "OrderID"); } }
        public string COND { get { return _COND; } set { Set(ref _COND, value, "COND"); } }
        public string ItsOdSeq { get { return _ItsOdSeq; } set { Set(ref _ItsOdSeq, value, "ItsOdSeq"); } }
        /// <summary>
        /// Both button states are worked out from ExecType through ToggleButtons.list_canNotCancel,
        /// so each ExecType assignment makes the cancel and change buttons re-evaluate.
        /// </summary>
        public int ExecType { get { return _ExecType; } set { Set(ref _ExecType, value, "ExecType"); Notify("BtnEnable"); Notify("ChangeBtnEnable"); } }
        public int LeavesQty { get { return _LeavesQty; } set { Set(ref _LeavesQty, value, "LeavesQty"); } }
        public string StrikePrice { get { return _StrikePrice; } set { Set(ref _StrikePrice, value, "StrikePrice"); } }
        public string CallPut { get { return _CallPut; } set { Set(ref _CallPut, value, "CallPut"); } }
        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value, "Symbol"); } }
        public string SymbolA { get { return _SymbolA; } set { Set(ref _SymbolA, value, "SymbolA"); } }
        public string SymbolB { get { return _SymbolB; } set { Set(ref _SymbolB, value, "SymbolB"); } }
        public string Group { get { return _Group; } set { Set(ref _Group, value, "Group"); } }
        public string TouchCondition { get { return _TouchCondition; } set { Set(ref _TouchCondition, value, "TouchCondition"); } }
        public int OriginalQty { get { return _OriginalQty; } set { Set(ref _OriginalQty, value, "OriginalQty"); } }
        public string ErrorCode { get { return _ErrorCode; } set { Set(ref _ErrorCode, value, "ErrorCode"); } }
        public int SlicedType { get { return _SlicedType; } set { Set(ref _SlicedType, value, "SlicedType"); } }
        public string Strategy { get { return _Strategy; } set { Set(ref _Strategy, value, "Strategy"); } }
        public string UserKey1 { get { return _UserKey1; } set { Set(ref _UserKey1, value, "UserKey1"); } }
        public string SpreadType { get { return _SpreadType; } set { Set(ref _SpreadType, value, "SpreadType"); } }
        public string ProductName { get { return _ProductName; } set { Set(ref _ProductName, value, "ProductName"); } }

        public string Product { get { return ProductNo; } }
        /// <summary>
        /// Texts come from TCoreAPI.Util on each read; OrderTypeString and TimeInForceString have
        /// no stored value.
        /// </summary>
        public string OrderTypeString { get { return TCoreAPI.Util.GetOrderTypeText(OrderType); } }
        public string TimeInForceString { get { return TCoreAPI.Util.GetTimeInForceText(TimeInForce); } }

        /// <summary>A report in a final state can't be cancelled or changed.</summary>
        public bool BtnEnable { get { return !ToggleButtons.list_canNotCancel.Contains(ExecType); } }
        /// <summary>
        /// Change follows exactly the same rule as cancel, so a report that can't be cancelled
        /// can't be changed either.
        /// </summary>
        public bool ChangeBtnEnable { get { return BtnEnable; } }

        /// <summary>The fills, loaded when the row is expanded.</summary>
        public ObservableCollection<ReportData> DetailData { get; } = new ObservableCollection<ReportData>();

        /// <summary>The inline price/quantity editor and its values.</summary>
        public Visibility ChangePriceQtyVisibility { get { return _ChangePriceQtyVisibility; } set { Set(ref _ChangePriceQtyVisibility, value, "ChangePriceQtyVisibility"); } }
        /// <summary>
        /// Seeded with LeavesQty, not OrderQty: an order of 10 with 4 filled leaves 6, so the
        /// editor starts at 6.
        /// </summary>
        public int OrderQty_Change { get { return _OrderQty_Change; } set { Set(ref _OrderQty_Change, value, "OrderQty_Change"); } }
        /// <summary>
        /// Edits here never write back to OrderPrice, and a later OrderPrice update from the feed
        /// doesn't refresh this copy.
        /// </summary>
        public string OrderPrice_Change { get { return _OrderPrice_Change; } set { Set(ref _OrderPrice_Change, value, "OrderPrice_Change"); } }
        public string StopPrice_Change { get { return _StopPrice_Change; } set { Set(ref _StopPrice_Change, value, "StopPrice_Change"); } }

        /// <summary>The transmission and log markers ToggleButtons.insertReport/setReport filter on.</summary>
        public string isTransmitYn, dataGubun, log_gubun, data_type;
    }
}
