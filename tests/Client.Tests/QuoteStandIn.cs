using TCoreService;
using TCQuoteWrapperAPILib;

namespace Client.Tests
{
    /// <summary>
    /// The quote stand-in, handed in where the program keeps its process-wide quote API before
    /// anything reads it (the COM creation path is never reached under Mono).
    /// </summary>
    public static class QuoteStandIn
    {
        public static readonly TCQuoteAPIExClass Api = Create();

        private static TCQuoteAPIExClass Create()
        {
            TCQuoteAPIExClass api = new TCQuoteAPIExClass();
            ConnectChecker.QuoteAPI = api;
            return api;
        }
    }
}
