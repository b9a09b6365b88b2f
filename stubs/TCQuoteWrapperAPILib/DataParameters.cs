// Stand-in for the trading core's quote COM library TCQuoteWrapperAPILib: the parameters of a
// subscription request.
namespace TCQuoteWrapperAPILib
{
    public class DataParameters
    {
        public int SecurityType { get; set; }
        public string Symbol { get; set; }
        public string Exchange { get; set; }
        public string Security { get; set; }
        public string Month { get; set; }
        public string CallPut { get; set; }
        public long StrikePrice { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public string GreeksType { get; set; }

        /// <summary>The symbol when set, else the parts that name the instrument.</summary>
        internal string Key
        {
            get { return !string.IsNullOrEmpty(Symbol) ? Symbol : Exchange + "." + Security + "." + Month + "." + CallPut + "." + StrikePrice; }
        }
    }

    public enum TCSecurityType
    {
        STOCK = 1,
        FUTURE = 2,
        OPTION = 3,
        EXT = 9,
    }

    public enum TCQuoteDataType
    {
        TMT = 6,
    }
}
