// Stand-in for the trading core's advanced-quote COM library TCQuoteAdvAPILib (QuoteAdvAPI): the
// Greeks engine switch. The engine is not rebuilt: the stand-in keeps the switch and the status it
// reports, computes no Greeks and holds no instrument data.
namespace TCQuoteAdvAPILib
{
    public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);

    public delegate void _IQuoteAdvAPIEvents_OnGreeksListUpadteEventHandler(string GreeksList);

    public delegate void _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler(string bstrType, int Status);

    public class QuoteAdvAPI
    {
        private int greekEngineStatus;

        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        public event _IQuoteAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;

        public event _IQuoteAdvAPIEvents_OnGreeksListUpadteEventHandler OnGreeksListUpadte;

        public event _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler OnStatusInfoUpdate;

        /// <summary>Records the host and system; 1 means the request was taken.</summary>
        public int Connect(string HostAddress, string SystemName)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            return 1;
        }

        public void Disconnect()
        {
        }

        public void StartGreekEngine()
        {
            greekEngineStatus = 1;
        }

        public void StopGreekEngine()
        {
            greekEngineStatus = 0;
        }

        /// <summary>1 after StartGreekEngine, 0 before it and after StopGreekEngine.</summary>
        public int GreekEngineStatus()
        {
            return greekEngineStatus;
        }

        /// <summary>No instrument data is held here: "".</summary>
        public string GetInstrumentInfo(string PropertyName, string Symbol)
        {
            return "";
        }
    }
}
