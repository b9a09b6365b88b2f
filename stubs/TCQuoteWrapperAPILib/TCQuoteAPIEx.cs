// Stand-in for the trading core's quote COM library TCQuoteWrapperAPILib (TCQuoteAPIEx, IAlgoCompute).
// The core is a server that trades with brokers and is not rebuilt: this stand-in keeps what it is
// given (subscriptions, instrument data, symbols, classifications, quotes put into it) and raises its
// events from that. It invents no market: quotes and instrument data come only from what a caller puts in.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TCQuoteWrapperAPILib
{
    public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);

    public delegate void _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler();

    public delegate void _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler();

    public delegate void _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler();

    public delegate void _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(int SecurityType, int DataType, object QuoteData);

    public delegate void _ITCQuoteAPIExEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);

    public delegate void _ITCQuoteAPIExEvents_OnQuoteTriggerEventHandler(string strKey, string strParam, int lSymbolType, object QuoteData);

    /// <summary>Price alerts kept by the core; the quote API object also offers this interface.</summary>
    public interface IAlgoCompute
    {
        string GetKey();

        int AddAlgoCompute(string Alert);

        void DelAlgoCompute(string Key);
    }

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

        string GetSymbolClassifications(string Key1, string Key2, string Key3, string Key4, string Key5);

        void TopicSub(string Topic);

        void TopicPublish(string Topic, int Type, string Message, ref object Param);
    }

    public interface _ITCQuoteAPIExEvents_Event
    {
        event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;

        event _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;

        event _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;

        event _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler OnSymbolClassificationsUpdate;

        event _ITCQuoteAPIExEvents_OnQuoteDataEventHandler OnQuoteData;

        event _ITCQuoteAPIExEvents_OnSetTopicEventHandler OnSetTopic;

        event _ITCQuoteAPIExEvents_OnQuoteTriggerEventHandler OnQuoteTrigger;
    }

    [ComImport, Guid("6C1F4A52-3E0B-4C8E-9B57-0E2F4D1A7C31"), CoClass(typeof(TCQuoteAPIExClass))]
    public interface TCQuoteAPIEx : ITCQuoteAPIEx, _ITCQuoteAPIExEvents_Event
    {
    }

    [Guid("A9728003-7B76-47BF-9F13-5D4102534292"), ClassInterface(ClassInterfaceType.None)]
    public class TCQuoteAPIExClass : TCQuoteAPIEx, IAlgoCompute
    {
        private readonly Dictionary<string, Dictionary<string, string>> instrumentInfo = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        private readonly Dictionary<string, string> expirationDates = new Dictionary<string, string>();
        private readonly Dictionary<string, string> exchangeRates = new Dictionary<string, string>();
        private readonly List<KeyValuePair<int, string>> lookupEntries = new List<KeyValuePair<int, string>>();
        private readonly Dictionary<string, string> classifications = new Dictionary<string, string>();
        private readonly Dictionary<string, KeyValuePair<int, object>> quotes = new Dictionary<string, KeyValuePair<int, object>>();
        private string lastKey;

        /// <summary>The price alerts added with AddAlgoCompute, by the key GetKey gave.</summary>
        public readonly Dictionary<string, string> Alerts = new Dictionary<string, string>();

        /// <summary>The subscriptions made, as "DataType|Symbol".</summary>
        public readonly HashSet<string> Subscriptions = new HashSet<string>();

        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        public event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;

        public event _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;

        public event _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;

        public event _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler OnSymbolClassificationsUpdate;

        public event _ITCQuoteAPIExEvents_OnQuoteDataEventHandler OnQuoteData;

        public event _ITCQuoteAPIExEvents_OnSetTopicEventHandler OnSetTopic;

        public event _ITCQuoteAPIExEvents_OnQuoteTriggerEventHandler OnQuoteTrigger;

        /// <summary>
        /// Records the host and system and reports the quote link before it returns: up (OnCommandMsg
        /// 2/1, which the callers read as connected) and 1, or, for an app that presents a service key,
        /// down (2/0) and 0, since the sign-in service grants no key.
        /// </summary>
        public int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            int connected = string.IsNullOrEmpty(ServiceKey) ? 1 : 0;
            RaiseCommandMsg(2, connected, "");
            return connected;
        }

        /// <summary>Keeps the subscription, returns its key and sends the quote held for it, if any.</summary>
        public string SubQuote(int DataType, DataParameters Parameters)
        {
            string key = DataType + "|" + Parameters.Key;
            Subscriptions.Add(key);
            KeyValuePair<int, object> quote;
            if (quotes.TryGetValue(key, out quote) && OnQuoteData != null) OnQuoteData(quote.Key, DataType, quote.Value);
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

        /// <summary>The children of the classification path put in for these keys, as "id,name|...".</summary>
        public string GetSymbolClassifications(string Key1, string Key2, string Key3, string Key4, string Key5)
        {
            return Lookup(classifications, string.Join("|", Key1, Key2, Key3, Key4, Key5));
        }

        /// <summary>Topics are published by other programs through the core; none run here.</summary>
        public void TopicSub(string Topic)
        {
        }

        /// <summary>The core hands a topic on to other programs; none run here, so it goes nowhere.</summary>
        public void TopicPublish(string Topic, int Type, string Message, ref object Param)
        {
        }

        /// <summary>A new alert key; the next alert added is kept under it.</summary>
        public string GetKey()
        {
            lastKey = Guid.NewGuid().ToString("N");
            return lastKey;
        }

        /// <summary>Keeps the alert under the last key given; 1 means it was taken. No alert is ever
        /// triggered here, since the core's alert engine is not rebuilt.</summary>
        public int AddAlgoCompute(string Alert)
        {
            Alerts[lastKey ?? ""] = Alert;
            return 1;
        }

        public void DelAlgoCompute(string Key)
        {
            Alerts.Remove(Key);
        }

        /// <summary>Puts a quote in for a symbol and sends it through OnQuoteData when it is subscribed.</summary>
        public void PutQuoteData(int SecurityType, int DataType, string Symbol, object QuoteData)
        {
            string key = DataType + "|" + Symbol;
            quotes[key] = new KeyValuePair<int, object>(SecurityType, QuoteData);
            if (Subscriptions.Contains(key) && OnQuoteData != null) OnQuoteData(SecurityType, DataType, QuoteData);
        }

        /// <summary>Puts in the children ("id,name|...") of a classification path of up to five keys
        /// and raises OnSymbolClassificationsUpdate.</summary>
        public void SetSymbolClassifications(string Children, params string[] Keys)
        {
            string[] path = new string[5];
            for (int i = 0; i < 5; i++) path[i] = i < Keys.Length ? Keys[i] : "";
            classifications[string.Join("|", path)] = Children;
            if (OnSymbolClassificationsUpdate != null) OnSymbolClassificationsUpdate();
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
