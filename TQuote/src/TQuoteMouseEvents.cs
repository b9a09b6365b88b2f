/*
 * Plain data carrier with public fields for a quote's identifiers, time, price, change, volume and
 * bid/ask prices as strings, plus bid and ask volumes as ints.
 */
namespace TQuote
{
    public class TQuoteMouseEvents
    {
        public string strInfo = "";

        public string strID = "";
        public string strName = "";
        public string strTime = "";
        public string strPrice = "";
        public string strPercent = "";
        public string strChange = "";
        public string strVolume = "";
        public string strSymbol = "";
        public string strBidPrice = "";
        public string strAskPrice = "";

        public int nBidVol = 0;
        public int nAskVol = 0;
    }
}
