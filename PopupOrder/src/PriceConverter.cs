namespace PriceConverter
{
    /// <summary>
    /// Shows a quote price (x1e10) with the symbol's decimals; hands on to TCoreAPI.Util.ConvertToDisplay.
    /// </summary>
    public class Converter
    {
        public string ConvertToDisplay(string symbol, long price)
        {
            return TCoreAPI.Util.ConvertToDisplay(symbol, price);
        }
    }
}
