namespace Quote
{
    /// <summary>
    /// The quote API's data and security types as the tiles compare them: data type 1 is a real-time quote;
    /// securities are 1 stock, 2 future, 3 option.
    /// </summary>
    public static class EnumQuote
    {
        public enum EnumDataType
        {
            eDataQuote = 1,
        }

        public enum EnumSecurityType
        {
            eSTOCK = 1,
            eFUTURE = 2,
            eOPTION = 3,
        }
    }
}
