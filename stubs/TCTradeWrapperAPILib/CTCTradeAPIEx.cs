// Stand-in for the trading core's trade COM library TCTradeWrapperAPILib (CTCTradeAPIEx).
// The core is a server that trades with brokers and is not rebuilt: this stand-in keeps what it is
// given (orders, and the accounts, positions, margins and reports put into it) and reports it back
// through its events; it sends nothing to a broker and makes no fills of its own. As the core is one
// server for all its clients, what it holds is shared by every instance in the process, and each
// order and account update is announced to every connected instance. What it holds comes from callers
// or from the optional input file StandInTrade.xml in the program folder, read when the first instance
// connects; nothing else is there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace TCTradeWrapperAPILib
{
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);

    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int DataType, string AccMask, int ItemCount);

    public delegate void _ICTCTradeAPIExEvents_OnExecutionReportEventHandler(string ReportID);

    public delegate void _ICTCTradeAPIExEvents_OnExecTCReportEventHandler(string ReportID);

    public delegate void _ICTCTradeAPIExEvents_OnReportResetEventHandler();

    public delegate void _ICTCTradeAPIExEvents_OnInstrumentInfoUpdateEventHandler();

    [ComImport, Guid("8F3D2B61-4A7C-4E19-B0D5-7C2E9A1F6B83"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICTCTradeAPIEx
    {
        int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType);

        void SetAccountSubscriptionLevel(int Level);

        int GetAccountData(int DataType, int Index, string AccMask, object Data);

        void QueryAccountData(int DataType, string BrokerID, string Account);

        int GetReportData(int DataType, string ReportID, object Data);

        string GetOrderTypeMatrix(string BrokerID, string Account, string Symbol, int Column);

        int NewOrder(int OrderKind, object Order);

        int NewOrder2(int OrderKind, object Order);

        int ReplaceOrder(NOPReplaceOrder Order);

        int CancelOrder(string ReportID, string Reserved);

        void GeneralQuery(int Type, string Command, string Data, int Flag, string Key);
    }

    public interface _ICTCTradeAPIExEvents_Event
    {
        event _ICTCTradeAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;

        event _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler OnAccountUpdate;

        event _ICTCTradeAPIExEvents_OnExecutionReportEventHandler OnExecutionReport;

        event _ICTCTradeAPIExEvents_OnExecTCReportEventHandler OnExecTCReport;

        event _ICTCTradeAPIExEvents_OnReportResetEventHandler OnReportReset;

        event _ICTCTradeAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;
    }

    [ComImport, Guid("8F3D2B61-4A7C-4E19-B0D5-7C2E9A1F6B83"), CoClass(typeof(CTCTradeAPIExClass))]
    public interface CTCTradeAPIEx : ICTCTradeAPIEx, _ICTCTradeAPIExEvents_Event
    {
    }

    [Guid("3B7E5C14-9D2A-4F68-8E41-B6A0C3D7F295"), ClassInterface(ClassInterfaceType.None)]
    public class CTCTradeAPIExClass : CTCTradeAPIEx
    {
        /// <summary>Data type of the account list (1, the complete account data).</summary>
        public const int Accounts = 1;

        /// <summary>Data type of the group accounts (31).</summary>
        public const int Groups = 31;

        /// <summary>Execution type of a cancelled order (one of the final states the callers group as done: 8, 9).</summary>
        public const int Cancelled = 8;

        /// <summary>Replace type that turns the working order into a market order (order type 1, price 0).</summary>
        public const int ToMarket = 6;

        /// <summary>The optional input file in the program folder, read when the first instance connects.</summary>
        public const string InputFile = "StandInTrade.xml";

        /// <summary>The input file's records: element name, the data type it is put in under and its record type.</summary>
        private static readonly Dictionary<string, KeyValuePair<int, Type>> inputs = new Dictionary<string, KeyValuePair<int, Type>>
        {
            { "Account", new KeyValuePair<int, Type>(Accounts, typeof(ADIAccount)) },
            { "Group", new KeyValuePair<int, Type>(Groups, typeof(ADIAccount)) },
            { "Margin", new KeyValuePair<int, Type>(5, typeof(ADIMargin)) },
            { "Position", new KeyValuePair<int, Type>(6, typeof(ADIPosition)) },
            { "ClosedPosition", new KeyValuePair<int, Type>(12, typeof(ADIClosedPosition)) },
        };

        /// <summary>Guards what the core holds and the list of connected instances; events are raised outside it.</summary>
        private static readonly object core = new object();
        private static readonly object load = new object();
        private static bool loaded;
        private static readonly Dictionary<string, List<object>> accountData = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> reports = new Dictionary<string, object>();
        private static readonly List<string> orderReports = new List<string>();
        private static readonly Dictionary<string, string> orderTypeMatrix = new Dictionary<string, string>();
        private static readonly List<CTCTradeAPIExClass> connected = new List<CTCTradeAPIExClass>();
        private static int lastID;

        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        public event _ICTCTradeAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;

        public event _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler OnAccountUpdate;

        public event _ICTCTradeAPIExEvents_OnExecutionReportEventHandler OnExecutionReport;

        public event _ICTCTradeAPIExEvents_OnExecTCReportEventHandler OnExecTCReport;

        public event _ICTCTradeAPIExEvents_OnReportResetEventHandler OnReportReset;

        public event _ICTCTradeAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;

        /// <summary>
        /// Records the host and system and, before it returns, reports the trade link up (OnCommandMsg
        /// 2/1) and the account lists it holds (OnAccountUpdate, data types 1 and 31), and returns 1. An
        /// app that presents a service key gets the link down (2/0) and 0, since the sign-in service
        /// grants no key. The first link up reads the input file first.
        /// </summary>
        public int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            int linked = string.IsNullOrEmpty(ServiceKey) ? 1 : 0;
            int accounts = 0, groups = 0;
            if (linked == 1)
            {
                Load();
                lock (core)
                {
                    if (!connected.Contains(this)) connected.Add(this);
                    accounts = Held(Accounts, "").Count;
                    groups = Held(Groups, "").Count;
                }
            }
            if (OnCommandMsg != null) OnCommandMsg(2, linked, "");
            if (linked == 1 && OnAccountUpdate != null)
            {
                OnAccountUpdate(Accounts, "", accounts);
                OnAccountUpdate(Groups, "", groups);
            }
            return linked;
        }

        /// <summary>The level of account data the core sends; this one sends what it holds.</summary>
        public void SetAccountSubscriptionLevel(int Level)
        {
        }

        /// <summary>Copies item Index of the data held for DataType and AccMask into Data; 1 when there is one.</summary>
        public int GetAccountData(int DataType, int Index, string AccMask, object Data)
        {
            lock (core)
            {
                List<object> items = Held(DataType, AccMask);
                if (Index < 0 || Index >= items.Count) return 0;
                Records.Copy(items[Index], Data);
                return 1;
            }
        }

        /// <summary>Answers with OnAccountUpdate for the data held for this account ("BrokerID-Account"),
        /// on a pool thread after this call returns, as the core answers over the network.</summary>
        public void QueryAccountData(int DataType, string BrokerID, string Account)
        {
            string accMask = BrokerID + "-" + Account;
            ThreadPool.QueueUserWorkItem(state =>
            {
                int count;
                lock (core) count = Held(DataType, accMask).Count;
                if (OnAccountUpdate != null) OnAccountUpdate(DataType, accMask, count);
            });
        }

        /// <summary>
        /// Type 0 copies the report (order or fill) with this id into Data; type 3 fills an RPTReports
        /// with the ids of every order report. 1 when found.
        /// </summary>
        public int GetReportData(int DataType, string ReportID, object Data)
        {
            object report;
            lock (core)
            {
                if (DataType == 3 && Data is RPTReports)
                {
                    ((RPTReports)Data).ReportIDs = new List<string>(orderReports);
                    return 1;
                }
                if (DataType != 0 || ReportID == null || !reports.TryGetValue(ReportID, out report) || report.GetType() != Data.GetType()) return 0;
                Records.Copy(report, Data);
                return 1;
            }
        }

        /// <summary>The matrix put in for the broker and column, else "".</summary>
        public string GetOrderTypeMatrix(string BrokerID, string Account, string Symbol, int Column)
        {
            string matrix;
            lock (core) return orderTypeMatrix.TryGetValue(BrokerID + "|" + Column, out matrix) ? matrix : "";
        }

        public int NewOrder(int OrderKind, object Order)
        {
            return NewOrder2(OrderKind, Order);
        }

        /// <summary>
        /// Keeps the order (NOPStock or NOPFutOpt) as a new, working order report with a new order
        /// id and reports it through OnExecutionReport; 1 means it was taken.
        /// </summary>
        public int NewOrder2(int OrderKind, object Order)
        {
            RPTExecutionReport report = new RPTExecutionReport();
            Records.Copy(Order, report);
            NOPStock stock = Order as NOPStock;
            NOPFutOpt futOpt = Order as NOPFutOpt;
            report.Price = Price(stock != null ? stock.Price : futOpt.Price);
            report.StopPrice = Price(stock != null ? stock.StopPrice : futOpt.StopPrice);
            report.ReportID = report.OrderID = Interlocked.Increment(ref lastID).ToString();
            report.ExecType = 0;
            report.OriginalQty = report.LeavesQty = report.OrderQty;
            report.AvgPrice = long.MinValue;
            report.OrderStatusCount = 1;
            DateTime now = DateTime.UtcNow;
            report.TransactDate = int.Parse(now.ToString("yyyyMMdd"));
            report.TransactTime = int.Parse(now.ToString("HHmmss"));
            PutReport(report);
            return 1;
        }

        /// <summary>
        /// Changes the working order: price for types 0 and 2, quantity (OrderQty is the amount taken
        /// off) for types 1 and 2, a market order for type 6, the stop price and time in force when given;
        /// -1 for an unknown order.
        /// </summary>
        public int ReplaceOrder(NOPReplaceOrder Order)
        {
            RPTExecutionReport report;
            lock (core)
            {
                report = Working(Order.ReportID);
                if (report == null) return -1;
                if (Order.ReplaceExecType == 0 || Order.ReplaceExecType == 2) report.Price = Order.Price;
                if (Order.ReplaceExecType == 1 || Order.ReplaceExecType == 2) report.LeavesQty = Math.Max(0, report.LeavesQty - Order.OrderQty);
                if (Order.ReplaceExecType == ToMarket)
                {
                    report.OrderType = 1;
                    report.Price = 0;
                }
                if (Order.StopPrice != 0) report.StopPrice = Order.StopPrice;
                if (Order.TimeInForce != 0) report.TimeInForce = Order.TimeInForce;
            }
            PutReport(report);
            return 1;
        }

        /// <summary>Cancels what is left of the working order; -1 for an unknown order.</summary>
        public int CancelOrder(string ReportID, string Reserved)
        {
            RPTExecutionReport report;
            lock (core)
            {
                report = Working(ReportID);
                if (report == null) return -1;
                report.LeavesQty = 0;
                report.ExecType = Cancelled;
            }
            PutReport(report);
            return 1;
        }

        /// <summary>General requests (exercise, self-close, ...) go to the broker, which is not here.</summary>
        public void GeneralQuery(int Type, string Command, string Data, int Flag, string Key)
        {
        }

        /// <summary>Puts a record (ADIAccount, ADIPosition, ADIMargin, ...) in under its data type and
        /// account ("" for the account lists, else "BrokerID-Account") and raises OnAccountUpdate.</summary>
        public void PutAccountData(int DataType, string AccMask, object Data)
        {
            int count;
            CTCTradeAPIExClass[] apis;
            lock (core)
            {
                List<object> items = Held(DataType, AccMask);
                items.Add(Data);
                accountData[DataType + "|" + AccMask] = items;
                count = items.Count;
                apis = connected.ToArray();
            }
            foreach (CTCTradeAPIExClass api in apis)
            {
                if (api.OnAccountUpdate != null) api.OnAccountUpdate(DataType, AccMask, count);
            }
        }

        /// <summary>Puts a report (RPTExecutionReport or RptFilledOrder) in under its ReportID; an
        /// order report is announced through OnExecutionReport.</summary>
        public void PutReport(object Report)
        {
            RPTExecutionReport order = Report as RPTExecutionReport;
            string id = order != null ? order.ReportID : ((RptFilledOrder)Report).ReportID;
            CTCTradeAPIExClass[] apis;
            lock (core)
            {
                reports[id] = Report;
                if (order == null) return;
                if (!orderReports.Contains(id)) orderReports.Add(id);
                apis = connected.ToArray();
            }
            foreach (CTCTradeAPIExClass api in apis)
            {
                if (api.OnExecutionReport != null) api.OnExecutionReport(id);
            }
        }

        public void SetOrderTypeMatrix(string BrokerID, int Column, string Matrix)
        {
            lock (core) orderTypeMatrix[BrokerID + "|" + Column] = Matrix;
        }

        /// <summary>
        /// Reads the input file once, through PutAccountData and SetOrderTypeMatrix. Its root holds, in any
        /// order: &lt;Account/&gt; and &lt;Group/&gt; (ADIAccount, the account lists 1 and 31; a group's
        /// SubAccounts="BrokerID:Account,..."), &lt;Margin/&gt; (ADIMargin, 5), &lt;Position/&gt; (ADIPosition,
        /// 6) and &lt;ClosedPosition/&gt; (ADIClosedPosition, 12), each under its BrokerID and Account and
        /// its attributes setting the record's fields of the same name (a DataType attribute puts it under
        /// another data type, e.g. 10); and &lt;OrderTypeMatrix BrokerID Column Matrix/&gt;.
        /// </summary>
        private void Load()
        {
            lock (load)
            {
                if (loaded) return;
                loaded = true;
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InputFile);
                if (!File.Exists(file)) return;
                foreach (XElement item in XDocument.Load(file).Root.Elements())
                {
                    KeyValuePair<int, Type> input;
                    if (item.Name.LocalName == "OrderTypeMatrix")
                    {
                        SetOrderTypeMatrix((string)item.Attribute("BrokerID"), (int)item.Attribute("Column"), (string)item.Attribute("Matrix"));
                    }
                    else if (inputs.TryGetValue(item.Name.LocalName, out input))
                    {
                        object record = Activator.CreateInstance(input.Value);
                        Records.Fill(record, item);
                        int dataType = (int?)item.Attribute("DataType") ?? input.Key;
                        PutAccountData(dataType, dataType == Accounts || dataType == Groups ? "" : (string)item.Attribute("BrokerID") + "-" + (string)item.Attribute("Account"), record);
                    }
                }
            }
        }

        private List<object> Held(int DataType, string AccMask)
        {
            List<object> items;
            return accountData.TryGetValue(DataType + "|" + AccMask, out items) ? items : new List<object>();
        }

        private RPTExecutionReport Working(string ReportID)
        {
            object report;
            return ReportID != null && reports.TryGetValue(ReportID, out report) ? report as RPTExecutionReport : null;
        }

        private static long Price(string Value)
        {
            long price;
            return long.TryParse(Value, out price) ? price : 0;
        }
    }
}
