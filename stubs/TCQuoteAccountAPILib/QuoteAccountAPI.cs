// Stand-in for the trading core's quote-account COM library TCQuoteAccountAPILib (QuoteAccountAPI,
// QuoteItem). The core's quote sources and the quote vendors it signs into are not rebuilt: the
// stand-in holds no quote source, so its list is empty and a login to a source reaches nothing.
namespace TCQuoteAccountAPILib
{
    public delegate void _IQuoteAccountAPIEvents_OnQuoteStatusEventHandler(string QuoteID, int Status);

    public delegate void _IQuoteAccountAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);

    public class QuoteItem
    {
        public string QuoteID, QuoteName, QuoteGroup, LoginID, BrokerGroupName;
        public int Status, IsDefault, IsBackup, NeedPassword, MemoCode;
    }

    public class QuoteAccountAPI
    {
        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        public event _IQuoteAccountAPIEvents_OnQuoteStatusEventHandler OnQuoteStatus;

        public event _IQuoteAccountAPIEvents_OnCommandMsgEventHandler OnCommandMsg;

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

        /// <summary>With Index -1 the number of quote sources held (none), else 0: there is no item to copy.</summary>
        public int GetList(int Index, QuoteItem Item)
        {
            return 0;
        }

        /// <summary>No quote source is held, so the login reports the source offline (status 0).</summary>
        public void Login(string QuoteID, string Account, string Password)
        {
            LoginEX(QuoteID, Account, Password, 0);
        }

        public void LoginEX(string QuoteID, string Account, string Password, int Type)
        {
            if (OnQuoteStatus != null) OnQuoteStatus(QuoteID, 0);
        }

        public void Logout(string QuoteID)
        {
            if (OnQuoteStatus != null) OnQuoteStatus(QuoteID, 0);
        }
    }
}
