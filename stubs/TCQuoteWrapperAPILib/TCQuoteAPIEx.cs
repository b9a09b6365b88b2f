// Stand-in for the trading core's quote COM library TCQuoteWrapperAPILib (TCQuoteAPIEx).
// The core is a server that trades with brokers and is not rebuilt: this stand-in keeps what it is
// given (subscriptions, instrument data, symbols put into it) and raises its events from that. It
// invents no market: quotes and instrument data come only from what a caller puts in.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TCQuoteWrapperAPILib
{
    public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);

    public delegate void _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler();

    public delegate void _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler();

    [ComImport, Guid("6C1F4A52-3E0B-4C8E-9B57-0E2F4D1A7C31"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITCQuoteAPIEx
    {
        int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType);

        string SubQuote(int DataType, DataParameters Parameters);

        string UnsubQuote(int DataType, DataParameters Parameters);

        string SymbolLookup(int LookupType, string Keyword);

        string GetInstrumentInfo(string PropertyName, string Symbol);

        string GetExpirationDate(string Symbol);

        string GetSymbolName(string Symbol);

        string GetCurrencyExchangeRate(string Currency);

        void TopicPublish(string Topic, int Type, string Message, string Param);
    }

    public interface _ITCQuoteAPIExEvents_Event
    {
        event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;

        event _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;

        event _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;
    }

    [ComImport, Guid("6C1F4A52-3E0B-4C8E-9B57-0E2F4D1A7C31"), CoClass(typeof(TCQuoteAPIExClass))]
    public interface TCQuoteAPIEx : ITCQuoteAPIEx, _ITCQuoteAPIExEvents_Event
    {
    }

    [Guid("A9728003-7B76-47BF-9F13-5D4102534292"), ClassInterface(ClassInterfaceType.None)]
    public class TCQuoteAPIExClass : TCQuoteAPIEx
    {
        private readonly Dictionary<string, Dictionary<string, string>> instrumentInfo = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        private readonly Dictionary<string, string> expirationDates = new Dictionary<string, string>();
        private readonly Dictionary<string, string> exchangeRates = new Dictionary<string, string>();
        private readonly List<KeyValuePair<int, string>> lookupEntries = new List<KeyValuePair<int, string>>();

        /// <summary>The subscriptions made, as "DataType|Symbol".</summary>
        public readonly HashSet<string> Subscriptions = new HashSet<string>();

        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        public event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;

        public event _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;

        public event _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;

        /// <summary>Records the host and system; 1 means the request was taken.</summary>
        public int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            return 1;
        }

        /// <summary>Keeps the subscription and returns its key.</summary>
        public string SubQuote(int DataType, DataParameters Parameters)
        {
            string key = DataType + "|" + Parameters.Key;
            Subscriptions.Add(key);
            return key;
        }

        public string UnsubQuote(int DataType, DataParameters Parameters)
        {
            string key = DataType + "|" + Parameters.Key;
            return Subscriptions.Remove(key) ? key : "";
        }

        /// <summary>The entries put in whose text holds the keyword, joined by '|'; type 0 or less matches every type.</summary>
        public string SymbolLookup(int LookupType, string Keyword)
        {
            List<string> found = new List<string>();
            foreach (KeyValuePair<int, string> entry in lookupEntries)
            {
                if ((LookupType <= 0 || entry.Key == LookupType) && entry.Value.IndexOf(Keyword ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found.Add(entry.Value);
                }
            }
            return string.Join("|", found);
        }

        public string GetInstrumentInfo(string PropertyName, string Symbol)
        {
            Dictionary<string, string> properties;
            string value;
            return Symbol != null && instrumentInfo.TryGetValue(Symbol, out properties) && properties.TryGetValue(PropertyName, out value) ? value : "";
        }

        public string GetExpirationDate(string Symbol)
        {
            return Lookup(expirationDates, Symbol);
        }

        public string GetSymbolName(string Symbol)
        {
            return Lookup(symbolNames, Symbol);
        }

        public string GetCurrencyExchangeRate(string Currency)
        {
            return Lookup(exchangeRates, Currency);
        }

        public void TopicPublish(string Topic, int Type, string Message, string Param)
        {
        }

        /// <summary>Puts one instrument property in and raises OnInstrumentInfoUpdate.</summary>
        public void SetInstrumentInfo(string Symbol, string PropertyName, string Value)
        {
            if (!instrumentInfo.ContainsKey(Symbol))
            {
                instrumentInfo[Symbol] = new Dictionary<string, string>();
            }
            instrumentInfo[Symbol][PropertyName] = Value;
            if (OnInstrumentInfoUpdate != null) OnInstrumentInfoUpdate();
        }

        /// <summary>Puts a symbol in: its name, expiration date and an entry "symbol,name" for SymbolLookup of the given type.</summary>
        public void AddSymbol(int LookupType, string Symbol, string Name, string ExpirationDate = "")
        {
            symbolNames[Symbol] = Name;
            expirationDates[Symbol] = ExpirationDate;
            lookupEntries.Add(new KeyValuePair<int, string>(LookupType, Symbol + "," + Name));
            if (OnSymbolLookupUpdate != null) OnSymbolLookupUpdate();
        }

        public void SetCurrencyExchangeRate(string Currency, string Rate)
        {
            exchangeRates[Currency] = Rate;
        }

        /// <summary>Raises OnCommandMsg, as the core does to report its status.</summary>
        public void RaiseCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (OnCommandMsg != null) OnCommandMsg(MsgType, MsgCode, MsgString);
        }

        private static string Lookup(Dictionary<string, string> table, string key)
        {
            string value;
            return key != null && table.TryGetValue(key, out value) ? value : "";
        }
    }
}
