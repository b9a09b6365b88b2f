using TCQuoteWrapperAPILib;
using TCoreAPI;

namespace TCoreService
{
    /// <summary>
    /// The process-wide quote API that Util and Quote.SymbolLookup read.
    /// </summary>
    public static class ConnectChecker
    {
        private static TCQuoteAPIEx quoteAPI;

        private static readonly object obj = new object();

        /// <summary>
        /// Got and connected on first use, unless one was set before.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI
        {
            get
            {
                lock (obj)
                {
                    if (quoteAPI == null)
                    {
                        quoteAPI = Quote.GetQuoteAPI();
                        Quote.Connect(quoteAPI);
                    }

                    return quoteAPI;
                }
            }
            set
            {
                lock (obj)
                {
                    quoteAPI = value;
                }
            }
        }
    }
}
