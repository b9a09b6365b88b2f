// Stand-in for the maker's application framework I4Framework: I4Def, the quote data's kinds.
// Values as the other callers write them: security types 1 stock, 2 future, 3 option; data type 1 quote.
namespace I4Framework
{
    public static class I4Def
    {
        public enum SecurityType
        {
            Stock = 1,
            Future = 2,
            Option = 3,
        }

        /// <summary>The time-and-sales type is not given by the tree; 2 is unused by the other data types (1 quote, 6 Greeks).</summary>
        public enum DataType
        {
            DATATYPE_QUOTE = 1,
            DATATYPE_TIMEANDSALES = 2,
        }
    }
}
