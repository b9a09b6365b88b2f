/*
 * Holds one instrument's descriptive fields and prices as a mutable bag of properties: eleven
 * string properties and four long properties. Each property only reads or writes its own backing
 * field, with no validation, conversion or link between fields, so setting Price leaves
 * TradingPrice unchanged and the reverse.
 */
namespace TCoreAPI
{
	public class DataObject
	{
		private string _Symbol;
		
		private string _Exchange;
		
		private string _Security;
		
		private string _SecurityName;
		
		private string _Month;
		
		private string _Price;
		
		private string _SecurityType;
		
		private string _Side;
		
		private string _CallPut;
		
		private string _StrikePrice;
		
		private string _Qty;
		
		private long _TradingPrice;
		
		private long _ReferencePrice;
		
		private long _UpperLimitPrice;
		
		private long _LowerLimitPrice;
		
		/// <summary>
		/// Sets every string field to "" so a new object never returns null from a string property;
		/// the setters accept anything, so null can still be stored later. The four long fields are
		/// not set here and start at 0.
		/// </summary>
		public DataObject()
		{
			this._Symbol = "";
			this._Exchange = "";
			this._Security = "";
			this._SecurityName = "";
			this._Month = "";
			this._Price = "";
			this._SecurityType = "";
			this._Side = "";
			this._CallPut = "";
			this._StrikePrice = "";
			this._Qty = "";
		}
		
		public string Symbol
		{
			get
			{
				return this._Symbol;
			}
			set
			{
				this._Symbol = value;
			}
		}
		
		public string Exchange
		{
			get
			{
				return this._Exchange;
			}
			set
			{
				this._Exchange = value;
			}
		}
		
		public string Security
		{
			get
			{
				return this._Security;
			}
			set
			{
				this._Security = value;
			}
		}
		
		public string SecurityName
		{
			get
			{
				return this._SecurityName;
			}
			set
			{
				this._SecurityName = value;
			}
		}
		
		public string Month
		{
			get
			{
				return this._Month;
			}
			set
			{
				this._Month = value;
			}
		}
		
		public string Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				this._Price = value;
			}
		}
		
		public string SecurityType
		{
			get
			{
				return this._SecurityType;
			}
			set
			{
				this._SecurityType = value;
			}
		}
		
		public string Side
		{
			get
			{
				return this._Side;
			}
			set
			{
				this._Side = value;
			}
		}
		
		public string CallPut
		{
			get
			{
				return this._CallPut;
			}
			set
			{
				this._CallPut = value;
			}
		}
		
		public string StrikePrice
		{
			get
			{
				return this._StrikePrice;
			}
			set
			{
				this._StrikePrice = value;
			}
		}
		
		public string Qty
		{
			get
			{
				return this._Qty;
			}
			set
			{
				this._Qty = value;
			}
		}
		
		/// <summary>
		/// The long price properties are kept separately from the string Price and StrikePrice;
		/// nothing in this class converts between them.
		/// </summary>
		public long TradingPrice
		{
			get
			{
				return this._TradingPrice;
			}
			set
			{
				this._TradingPrice = value;
			}
		}
		
		public long ReferencePrice
		{
			get
			{
				return this._ReferencePrice;
			}
			set
			{
				this._ReferencePrice = value;
			}
		}
		
		public long UpperLimitPrice
		{
			get
			{
				return this._UpperLimitPrice;
			}
			set
			{
				this._UpperLimitPrice = value;
			}
		}
		
		public long LowerLimitPrice
		{
			get
			{
				return this._LowerLimitPrice;
			}
			set
			{
				this._LowerLimitPrice = value;
			}
		}
	}
}
