namespace TQuote
{
    /// <summary>
    /// One strike of the board's middle column. Status 2 marks the strike at the money (Common.SetATM).
    /// </summary>
    public class PriceData : NotifyData
    {
        private int status;

        public PriceData(decimal price, double fontsize)
        {
            Price = price;
            FontSize = fontsize;
        }

        public decimal Price { get; private set; }

        public double FontSize { get; private set; }

        public int Status { get { return status; } set { Set(ref status, value); } }
    }
}
