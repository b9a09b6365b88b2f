using System;
using System.Globalization;
using TQuote;

namespace Quote
{
    /// <summary>
    /// A symbol and its name: the payload of a symbol dragged onto a tile (format "AddToPanel"). The rows of the
    /// quote list (Data) are dragged, so every drop target reads the same object, as a symbolandname or a Data.
    /// </summary>
    public class symbolandname : NotifyData
    {
        private string symbol = "", name = "";

        public string Symbol { get { return symbol; } set { Set(ref symbol, value); } }

        public string Name { get { return name; } set { Set(ref name, value); } }
    }

    /// <summary>
    /// One quote row: C0 code, C1 name, C2 bid, C3 ask, C4 last, C5 change (▲/▼), C6 change %, C7 last trade's
    /// quantity, C8 volume, C9 time, C10 call/put, C11 strike; the exchange, month and security type (1 stock,
    /// 2 future, 3 option) give the depth panel its "Exchange.Code[.Month[.CallPut.Strike]]" id.
    /// </summary>
    public class Data : symbolandname
    {
        private string c0, c2, c3, c4, c5, c6, c7, c8, c9, c10 = "", c11 = "";

        public Data(string c0, string c1, string c2, string c3, string c4, string c5, string c6, string c7, string c8, string c9, int securityType, string exchange)
        {
            this.c0 = c0;
            Name = c1;
            this.c2 = c2;
            this.c3 = c3;
            this.c4 = c4;
            this.c5 = c5;
            this.c6 = c6;
            this.c7 = c7;
            this.c8 = c8;
            this.c9 = c9;
            Security_Type = securityType;
            Exchange = exchange;
            Month = "";
        }

        public string C0 { get { return c0; } set { Set(ref c0, value); } }

        public string C1 { get { return Name; } set { Name = value; } }

        public string C2 { get { return c2; } set { Set(ref c2, value); } }

        public string C3 { get { return c3; } set { Set(ref c3, value); } }

        public string C4 { get { return c4; } set { Set(ref c4, value); } }

        public string C5 { get { return c5; } set { Set(ref c5, value); } }

        public string C6 { get { return c6; } set { Set(ref c6, value); } }

        public string C7 { get { return c7; } set { Set(ref c7, value); } }

        public string C8 { get { return c8; } set { Set(ref c8, value); } }

        public string C9 { get { return c9; } set { Set(ref c9, value); } }

        public string C10 { get { return c10; } set { Set(ref c10, value); } }

        public string C11 { get { return c11; } set { Set(ref c11, value); } }

        public string Exchange { get; set; }

        public string Month { get; set; }

        public int Security_Type { get; set; }

        /// <summary>
        /// The row of a full symbol "TC.&lt;S|F|O&gt;.Exchange.Code[.Month[.CallPut.Strike]]" with its name, no quote yet.
        /// </summary>
        public static Data FromSymbol(string symbol, string name)
        {
            string[] parts = symbol.Split('.');
            string kind = parts.Length > 1 ? parts[1] : "";
            Data data = new Data(parts.Length > 3 ? parts[3] : symbol, name, "", "", "", "", "", "", "", "",
                kind == "S" ? 1 : kind == "F" ? 2 : kind == "O" ? 3 : 0, parts.Length > 2 ? parts[2] : "");
            data.Symbol = symbol;
            data.Month = parts.Length > 4 ? parts[4] : "";
            data.C10 = parts.Length > 5 ? parts[5] : "";
            data.C11 = parts.Length > 6 ? parts[6] : "";
            return data;
        }

        /// <summary>
        /// Takes a quote of the row's symbol (prices scaled by 1e10, long.MinValue for none) as the tiles show it:
        /// no price is "", the change carries ▲ or ▼, the percentage is of the reference price ("-" for a 0
        /// reference), and the trade date and time, which the core gives in UTC, become the local time of day.
        /// </summary>
        public void SetQuote(long bid, long ask, long trade, long change, long reference, int quantity, long volume, int tradeDate, int filledTime)
        {
            C2 = Display(bid);
            C3 = Display(ask);
            C4 = Display(trade);
            C5 = change == long.MinValue || change == 0 ? "" : (change < 0 ? "▼" : "▲") + TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(change));
            C6 = change == long.MinValue || reference == long.MinValue ? "0.00%" : reference == 0 ? "-" : string.Format("{0:0.00}%", change / (double)reference * 100);
            C7 = quantity.ToString();
            C8 = volume.ToString();
            DateTime time;
            C9 = DateTime.TryParseExact(tradeDate + filledTime.ToString("000000"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out time) ? time.TimeOfDay.ToString() : "";
        }

        private string Display(long price)
        {
            return price == 0 || price == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, price);
        }
    }
}
