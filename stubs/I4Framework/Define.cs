// Stand-in for the enums and constants of the maker's application framework I4Framework (namespace
// I4Framework.Define). Not the framework itself: only the names that the parts use, with values taken
// from the callers where they show one.
//
// MessageType names that share one value, because a sender and its receiver name the same message
// differently (the receiver compares MsgType, so with different values the message would be dropped):
//   Request = Response = Notify = ReplyMessage = EVENT:
//     "UpdateAlertStatus" is sent as Response (PopupOrder Window2) and accepted as Notify (Quote UserControl6),
//     Request (Quote UserControl7) and ReplyMessage (Quote UserControl3); "PlaceOrder" is sent as Request
//     (Quote UserControl6) and accepted as EVENT (PopupOrder Window1); "AlertSetting" is accepted as Request
//     (PopupOrder Window2).
//   Query = Group: "RequestAlertStatus" is sent as Query (Quote UserControl6) and accepted as Group (PopupOrder Window2).
// Order UserControl4 names (MessageType)5 "broadcast", hence Broadcast = 5.
// LogStatus: Order UserControl4 logs errors as (LogStatus)0 and information as (LogStatus)4; every other
// spelling has a value of its own, so the log shows the level as the caller wrote it.
namespace I4Framework.Define
{
    /// <summary>Level of a line written by Func.SystemLogger.</summary>
    public enum LogStatus
    {
        ERROR = 0, Error, error, ERR, INFO = 4, Info, info, LOG_INFO, LOG_ERROR, LOG_DEBUG, LOG_WARNING, LOG,
        Log, LV1, LV4, DEBUG, Debug, debug, TRACE, Trace, WARN, Warn, Warning, FAIL, Fail, FAILED, FAIL_MSG,
        Exception, exception, NORMAL, Normal, SYSTEM, System, SYS, STATUS, COMMAND, REL, Sucess, Enter, NOTSEND,
    }

    /// <summary>Kind of a message on the framework's message bus (Func.SendMessage).</summary>
    public enum MessageType
    {
        None = 0,
        Local = 1,
        Global = 2,
        Normal = 3,
        Request = 4, Response = 4, Notify = 4, ReplyMessage = 4, EVENT = 4,
        Broadcast = 5,
        Query = 6, Group = 6,
        UpdateUI, OrderManager, APP_TO_APPMANAGER, TO_B, SYSTEM, MESSAGE_OBJECT, Post, Function, Demand,
        CtmChgSymbol, UpdateStatus, Text, Menu, LogAction, UPDATE_PROPERTY, Transfer_To_Trade, SwitchPage, Show,
        ST, Refresh, CustomMessage, Command, CMLogOut,
    }

    /// <summary>
    /// The host's start-up statuses, raised in this order on each static I4EventInitialize(I4EventArgs)
    /// (stubs/I4Host), and the failure statuses of I4EventArgs.
    /// </summary>
    public enum Status
    {
        ComponentsReady,
        MainWindowReady,
        MainLoaded,
        MainWindowActived,
        EXCEPTION,
        Error,
    }

    /// <summary>OnCommandMsg message types of the trading core's APIs: 2 reports the connection.</summary>
    public enum COMMANDMSG_TYPE
    {
        COMMSG_ARG2 = 2,
    }

    /// <summary>OnCommandMsg codes of type COMMSG_ARG2: 0 failed or lost, 1 logged in.</summary>
    public enum COMMANDMSG_ARG2
    {
        EV_QUOTE_LOGIN_FAIL = 0,
        EV_QUOTE_LOGIN_SUCCESS = 1,
    }

    /// <summary>The quote API's notification type, the same type 2 as COMMSG_ARG2.</summary>
    public enum TCLIBCMD
    {
        TC_QUOTE_NOTIFY = 2,
    }

    /// <summary>Codes of TC_QUOTE_NOTIFY: 1 logged in (as EV_QUOTE_LOGIN_SUCCESS); the ready code is not in the tree.</summary>
    public enum TC_API_LOGIN_MSG
    {
        EVENT_API_QUOTE_LOGINOK = 1,
        EVENT_API_QUOTE_LOGINREADY = 3,
    }

    /// <summary>
    /// Product kinds. TargetQuote subscribes with TW futures as the quote data type, which the other
    /// callers give as 1 (real-time quote), and looks up with US futures as the kind, which the other
    /// callers give as 2 (future).
    /// </summary>
    public enum TCPRODTYPE
    {
        TC_LOCALE_TW_FUTURES = 1,
        TC_LOCALE_US_FUTURES = 2,
    }

    /// <summary>Quote data type to unsubscribe: the real-time quote (1) that the order box subscribes.</summary>
    public enum PRICE_TYPE
    {
        PRICE_ALL = 1,
    }

    /// <summary>
    /// OnAccountUpdate data types: 1 accounts and 31 account groups (Service QMService); positions are 6, the
    /// type Order queries them with.
    /// </summary>
    public enum ACCOUNT_DATA_TYPE
    {
        ACCOUNT_DATA_TYPE_ACCOUNT = 1,
        ACCOUNT_DATA_TYPE_SYMBOL_POSITION = 6,
        ACCOUNT_DATA_TYPE_ACCOUNTGROUP = 31,
    }

    /// <summary>Trade alert kinds, actions (1 add, 2 change, 3 delete as APPManager TradeAccount writes them) and sides.</summary>
    public enum TRADE_ALERT
    {
        GUI_Normal = 0,
        GUI_Interval = 1,
        Operator_Add = 1,
        Operator_Change = 2,
        Operator_Delete = 3,
        Side_All = 0,
    }

    /// <summary>Dialog types, passed as the int type of APPManager's DialogWindow: 6 is "stopping the running program".</summary>
    public static class POPUP_TYPE
    {
        public const int STOP_EXISTING_PROCESS = 6;
    }

    /// <summary>Pages of APPManager's MainContent.ShowPage(int): 1 is the app store.</summary>
    public static class TabPage
    {
        public const int GOAPPSTORE = 1;
    }
}
