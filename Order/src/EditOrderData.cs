/*
 * Holds an order's editable fields as bindable properties. Each setter stores a new value and
 * raises PropertyChanged through Notify only when the value differs, so bound listeners refresh
 * without repeated events. Numeric codes such as OrderType and TimeInForce sit beside separate
 * string properties that are set on their own, and nothing here keeps each pair in step.
 */
using System.ComponentModel;

namespace Order
{
    public class EditOrderData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when there are no
        /// subscribers. Callers pass string literals that match the property, so renaming a
        /// property without updating its literal leaves listeners watching the old name.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        #region Constructor

        /// <summary>
        /// Leaves every field at its default, so strings start as null and OrderType, TimeInForce
        /// and Qty start at 0 until set.
        /// </summary>
        public EditOrderData()
        {

        }


        #endregion

        #region Property

        /// <summary>
        /// Prices are kept as strings, so nothing here parses or range-checks them; "abc" is stored
        /// and notified as it is.
        /// </summary>
        private string _StrikePrice;
        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                // Strings compare by value, so setting "10" over "10" raises no event, while
                // changing null to "" does.
                if (_StrikePrice != value)
                {
                    _StrikePrice = value;
                    Notify("StrikePrice");
                }
            }
        }

        private string _Contract;
        public string Contract
        {
            get { return _Contract; }
            set
            {
                if (_Contract != value)
                {
                    _Contract = value;
                    Notify("Contract");
                }
            }
        }

        private int _OrderType;
        public int OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType != value)
                {
                    _OrderType = value;
                    Notify("OrderType");
                }
            }
        }

        private string _OrderTypeString;
        public string OrderTypeString
        {
            get { return _OrderTypeString; }
            set
            {
                if (_OrderTypeString != value)
                {
                    _OrderTypeString = value;
                    Notify("OrderTypeString");
                }
            }
        }

        private int _TimeInForce;
        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce != value)
                {
                    _TimeInForce = value;
                    Notify("TimeInForce");
                }
            }
        }


        private string _TimeInForceString;
        public string TimeInForceString
        {
            get { return _TimeInForceString; }
            set
            {
                if (_TimeInForceString != value)
                {
                    _TimeInForceString = value;
                    Notify("TimeInForceString");
                }
            }
        }


        private string _Price;
        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price != value)
                {
                    _Price = value;
                    Notify("Price");
                }
            }
        }

        private string _StopPrice;
        public string StopPrice
        {
            get { return _StopPrice; }
            set
            {
                if (_StopPrice != value)
                {
                    _StopPrice = value;
                    Notify("StopPrice");
                }
            }
        }
        private int _Qty;
        public int Qty
        {
            get { return _Qty; }
            set
            {
                // Any int is accepted, including zero or negatives, and assigning the same count
                // twice notifies only once.
                if (_Qty != value)
                {
                    _Qty = value;
                    Notify("Qty");
                }
            }
        }

        #endregion

    }
}
