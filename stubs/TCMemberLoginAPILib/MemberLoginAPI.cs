// Stand-in for the trading core's member-login COM library TCMemberLoginAPILib (MemberLoginAPI).
// The sign-in service is not rebuilt: it records the connection and the general-service values it is
// given, signs nobody in and grants nothing (no app service keys, no entitlements). MemberLoginAPIClass
// is COM-visible under the CLSID the callers create it by.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TCMemberLoginAPILib
{
    public delegate void _IMemberLoginAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);

    public delegate void _IMemberLoginAPIEvents_OnMemberStatusEventHandler(string MemberID, int Status);

    public delegate void _IMemberLoginAPIEvents_OnTopicPublishEventHandler(string strTopic, int lParam, string strParam, ref object pVarRet);

    public delegate void _IMemberLoginAPIEvents_OnServerTimeDiffEventHandler(int TimeDiff);

    [ComImport, Guid("2E5B7A90-8C41-4F0D-A6E3-51B9C8D2F047"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMemberLoginAPI
    {
        int Connect(string HostAddress, string SystemName);

        void Disconnect();

        void CoreQuit();

        void DoSomething(int Command, int Param, string Text, ref object Result);

        void TopicPublish(string Topic, int Type, string Message, ref object Param);

        string GetGeneralService(string Name);

        void SetGeneralService(string Name, string Value);

        string GetAppServiceKeyList(string Reserved);

        void AddTradeAccount(string BrokerID, string InvestorID, string Password, int Type);

        void RemoveTradeAccount(string BrokerID, string InvestorID);

        int MemberLogin(string ServerAddress, string MemberID, string Password, string BrokerID, string Account);
    }

    public interface _IMemberLoginAPIEvents_Event
    {
        event _IMemberLoginAPIEvents_OnCommandMsgEventHandler OnCommandMsg;

        event _IMemberLoginAPIEvents_OnMemberStatusEventHandler OnMemberStatus;

        event _IMemberLoginAPIEvents_OnTopicPublishEventHandler OnTopicPublish;

        event _IMemberLoginAPIEvents_OnServerTimeDiffEventHandler OnServerTimeDiff;
    }

    [ComImport, Guid("2E5B7A90-8C41-4F0D-A6E3-51B9C8D2F047"), CoClass(typeof(MemberLoginAPIClass))]
    public interface MemberLoginAPI : IMemberLoginAPI, _IMemberLoginAPIEvents_Event
    {
    }

    [ComVisible(true), Guid("C83933DE-0770-495C-921F-172E78DDA748"), ClassInterface(ClassInterfaceType.None)]
    public class MemberLoginAPIClass : MemberLoginAPI
    {
        /// <summary>
        /// The app service key list: no keys. It is not empty, since the callers skip the key check
        /// for an empty list (MainContent.ExecuteApp); "," holds no key, so every check refuses.
        /// </summary>
        public const string NoServiceKeys = ",";

        private readonly Dictionary<string, string> generalService = new Dictionary<string, string>();

        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        public event _IMemberLoginAPIEvents_OnCommandMsgEventHandler OnCommandMsg;

        public event _IMemberLoginAPIEvents_OnMemberStatusEventHandler OnMemberStatus;

        public event _IMemberLoginAPIEvents_OnTopicPublishEventHandler OnTopicPublish;

        /// <summary>The seconds the core's clock is ahead of this machine's; the stand-in's core is this machine, so 0.</summary>
        public event _IMemberLoginAPIEvents_OnServerTimeDiffEventHandler OnServerTimeDiff;

        /// <summary>
        /// Records the host and system and reports the link to the core up (OnCommandMsg 5/1, which the
        /// shell reads as linked) and the server time difference before it returns; 1 means the request was taken.
        /// No member is signed in.
        /// </summary>
        public int Connect(string HostAddress, string SystemName)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            if (OnCommandMsg != null) OnCommandMsg(5, 1, "");
            if (OnServerTimeDiff != null) OnServerTimeDiff(0);
            return 1;
        }

        /// <summary>Leaving the core or closing it acts on the core, which is not rebuilt.</summary>
        public void Disconnect()
        {
        }

        public void CoreQuit()
        {
        }

        /// <summary>Core commands (lock, register, queries) act on the core, which is not rebuilt.</summary>
        public void DoSomething(int Command, int Param, string Text, ref object Result)
        {
        }

        /// <summary>The core hands a topic on to other programs; none run here, so it goes nowhere.</summary>
        public void TopicPublish(string Topic, int Type, string Message, ref object Param)
        {
        }

        /// <summary>The value set under this name, else "".</summary>
        public string GetGeneralService(string Name)
        {
            string value;
            return Name != null && generalService.TryGetValue(Name, out value) ? value : "";
        }

        public void SetGeneralService(string Name, string Value)
        {
            generalService[Name] = Value;
        }

        public string GetAppServiceKeyList(string Reserved)
        {
            return NoServiceKeys;
        }

        /// <summary>Binding a broker account is the core's work with the broker; nothing is bound here.</summary>
        public void AddTradeAccount(string BrokerID, string InvestorID, string Password, int Type)
        {
        }

        public void RemoveTradeAccount(string BrokerID, string InvestorID)
        {
        }

        /// <summary>The member sign-in (the shell's login window): nobody is signed in, so the request is refused (0).</summary>
        public int MemberLogin(string ServerAddress, string MemberID, string Password, string BrokerID, string Account)
        {
            return 0;
        }
    }
}
