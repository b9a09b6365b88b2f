// Stand-in for the trading core's trade COM library TCTradeWrapperAPILib: the account, position,
// margin, closed-position and report records, the order requests, and the constants the callers
// name. Prices are scaled by 1e10 and long.MinValue means "no value", as the callers read them.
// The order requests carry the CLSIDs the callers create them by and are COM-visible under them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace TCTradeWrapperAPILib
{
    public interface IADIAccount
    {
        int Status { get; set; }
    }

    public class ADIAccount : IADIAccount
    {
        public string BrokerID, Account, AccountName, AccountType, LoginID;
        public int Status { get; set; }

        /// <summary>The members of a group account, as "BrokerID:Account".</summary>
        public List<string> SubAccounts = new List<string>();
        public Dictionary<string, string> ItemData = new Dictionary<string, string>();

        /// <summary>Text fields start empty, as the COM object's do.</summary>
        public ADIAccount() { Records.Blank(this); }

        public string GetStringItem(string Key) { return Records.Item(ItemData, Key); }
        public int GetSubAccountCount() { return SubAccounts.Count; }
        public string GetSubAccountData(int Index) { return SubAccounts[Index]; }
    }

    public class ADIPosition
    {
        public string BrokerID, Account, AccountName, Symbol, SymbolA, SymbolB, Exchange, CallPut, CurrencyToSystem;
        public int Side, Quantity, SumLongQty, SumShortQty, TodayLongQty, TodayShortQty, YdLongQty, YdShortQty, LongAvailable, ShortAvailable;
        public int LongFrozen, ShortFrozen, CombPosition, CombLongFrozen, CombShortFrozen, Lock_ExecFrozen, StrikeFrozen, AbandonFrozen, Covered;
        public int OpenVolume, CloseVolume, WorkingLong, WorkingShort, TdBuyQty, TdSellQty, TdTotalQty, TransactTime;
        public long AvgPrice, LongAvgPrice, ShortAvgPrice, OpenPrice, StrikePrice, SettlementPrice, PrevSettlementPrice;
        public long UsedMargin, FrozenMargin, PreMargin, Commission, FrozenCash, CashIn, LongFrozenAmount, ShortFrozenAmount, StrikeFrozenAmount;
        public long PositionCost, OpenCost, OpenAmount, CloseAmount, CloseProfitByDate, CloseProfitByTrade;
        public Dictionary<string, string> ItemData = new Dictionary<string, string>();

        public string GetItemData(string Key) { return Records.Item(ItemData, Key); }
    }

    public class ADIMargin
    {
        public string BrokerID, Account, AccountName, LoginID, CurrencyToClient, CurrencyToSystem;
        public long BeginningBalance, EndingBalance, TotalEquity, ExcessEquity, ReserveBalance, Deposit, Withdraw, WithdrawQuota, CashIn, Credit, PreCredit;
        public long CurrMargin, PreMargin, DeliveryMargin, FrozenMargin, FrozenCash, FrozenCommission, Mortgage, PreMortgage, OptionPremium, GrossPL;
        public Dictionary<string, string> ItemData = new Dictionary<string, string>();

        public string GetItemData(string Key) { return Records.Item(ItemData, Key); }
    }

    /// <summary>A closed position (realised P/L) of an account and symbol, as the answer to data type 12 lists them.</summary>
    public class ADIClosedPosition
    {
        public string BrokerID, Account, AccountName, Symbol;
        public int LongLots, ShortLots;
        public long OpenPrice, ClosePrice, CloseProfitByDate, CloseProfitByTrade, Fee, Tax;
    }

    public class RPTExecutionReport
    {
        public string ReportID, OrderID, BrokerID, Account, Symbol, SymbolA, SymbolB, Security, Month, CallPut, Group, Strategy, TouchCondition;
        public string ExecTypeText, ErrorCode, UserKey1, UserKey2, UserKey3;
        public int ExecType, Side, OrderType, TimeInForce, PositionEffect, OrderQty, OriginalQty, LeavesQty, CumQty, OrderStatusCount, TransactDate, TransactTime;
        public long Price, StopPrice, AvgPrice, StrikePrice, TrailingAmount, TriggeredPrice;

        /// <summary>The report ids of this order's fills.</summary>
        public List<string> FilledOrderReportIDs = new List<string>();
        public Dictionary<string, string> ItemData = new Dictionary<string, string>();

        public int FilledOrdersCount
        {
            get { return FilledOrderReportIDs.Count; }
        }

        public string GetFilledOrderReportID(int Index) { return FilledOrderReportIDs[Index]; }
        public string GetItemData(string Key) { return Records.Item(ItemData, Key); }
    }

    public class RptFilledOrder
    {
        public string ReportID, OrderID, Account, Symbol, SymbolA, SymbolB, Security, Month, CallPut, UserKey1;
        public int Side, PositionEffect, MatchedQty, TransactTime;
        public long MatchedPrice, StrikePrice;
        public Dictionary<string, string> ItemData = new Dictionary<string, string>();

        public string GetItemData(string Key) { return Records.Item(ItemData, Key); }
    }

    public class RPTReports
    {
        public List<string> ReportIDs = new List<string>();

        public int Count
        {
            get { return ReportIDs.Count; }
        }

        public string GetReportID(int Index) { return ReportIDs[Index]; }
    }

    [ComVisible(true), Guid("26A9FCF9-93E2-486F-8139-A3D2772957B9")]
    public class NOPStock
    {
        public string BrokerID, Account, Symbol, Exchange, Security, Price, StopPrice, TouchPrice, Strategy, ExtCommands, UserKey1, UserKey2, UserKey3;
        public int Side, OrderQty, OrderType, TimeInForce, TouchField, TouchCondition, Synthetic;

        /// <summary>Text fields start empty, as the COM object's do.</summary>
        public NOPStock() { Records.Blank(this); }
    }

    [ComVisible(true), Guid("FD1350F3-7D1B-4DAF-840F-B7BF6DE06607")]
    public class NOPFutOpt
    {
        public string BrokerID, Account, Symbol, Exchange, Security, Month, Price, StopPrice, TouchPrice, ChasePrice, Strategy, ExtCommands, GroupID, UserKey1, UserKey2, UserKey3;
        public int Side, OrderQty, OrderType, TimeInForce, PositionEffect, TouchField, TouchCondition, Synthetic, SlicedType, DiscloseQty, Variance, GroupType;

        public NOPFutOpt() { Records.Blank(this); }
    }

    public class NOPReplaceOrder
    {
        public string ReportID;
        public int ReplaceExecType, OrderQty, TimeInForce;
        public long Price, StopPrice;
    }

    /// <summary>Execution type of a failed request (one of the final states the callers group
    /// together as failed: 10, 12, 18).</summary>
    public enum ErrorExecType
    {
        etError = 10,
    }

    internal static class Records
    {
        public static string Item(Dictionary<string, string> Items, string Key)
        {
            string value;
            return Key != null && Items.TryGetValue(Key, out value) ? value : "";
        }

        public static void Blank(object Record)
        {
            foreach (FieldInfo field in Record.GetType().GetFields())
                if (field.FieldType == typeof(string)) field.SetValue(Record, "");
        }

        /// <summary>Sets the record's public fields and settable properties named by the element's
        /// attributes; a list of text takes a comma-separated value. Other attributes are left alone.</summary>
        public static void Fill(object Record, XElement Element)
        {
            foreach (XAttribute attribute in Element.Attributes())
            {
                FieldInfo field = Record.GetType().GetField(attribute.Name.LocalName);
                PropertyInfo property = field == null ? Record.GetType().GetProperty(attribute.Name.LocalName) : null;
                Type type = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
                if (type == null) continue;
                object value = type == typeof(List<string>) ? new List<string>(attribute.Value.Split(',')) : Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture);
                if (field != null) field.SetValue(Record, value);
                else property.SetValue(Record, value, null);
            }
        }

        /// <summary>Copies the public fields and settable properties that From and To share by name and type.</summary>
        public static void Copy(object From, object To)
        {
            foreach (FieldInfo field in From.GetType().GetFields())
            {
                FieldInfo target = To.GetType().GetField(field.Name);
                if (target != null && target.FieldType == field.FieldType) target.SetValue(To, field.GetValue(From));
            }
            foreach (PropertyInfo property in From.GetType().GetProperties())
            {
                PropertyInfo target = To.GetType().GetProperty(property.Name);
                if (target != null && target.CanWrite && target.PropertyType == property.PropertyType) target.SetValue(To, property.GetValue(From, null), null);
            }
        }
    }
}

namespace TCTradeWrapperAPILib.Enum
{
    /// <summary>What an order-type matrix is asked for; NEW is a new order (NewOrder passes 0 for the same query).</summary>
    public enum OrderUseType
    {
        NEW = 0,
    }
}
