using TCQuoteWrapperAPILib;

namespace Quote
{
    /// <summary>
    /// The quote API of the depth panel (UserControl6), got on first use; the panel hooks its events and
    /// connects it.
    /// </summary>
    public static class QuoteCOM
    {
        private static TCQuoteAPIEx quoteAPI;

        public static TCQuoteAPIEx QuoteAPI
        {
            get
            {
                lock (typeof(QuoteCOM))
                {
                    if (quoteAPI == null)
                        quoteAPI = TCoreAPI.Quote.GetQuoteAPI();
                    return quoteAPI;
                }
            }
        }
    }
}
