// Stand-in for the trading core's quote COM library TCQuoteWrapperAPILib (TCQuoteAPIEx, IAlgoCompute).
// The core is a server that trades with brokers and is not rebuilt: this stand-in keeps what it is
// given (subscriptions, alerts, instrument data, symbols, classifications, quotes put into it) and raises
// its events from that. It invents no market: quotes and instrument data come only from what a caller
// puts in, or from the optional input file StandInQuote.xml in the program folder, read when the first
// instance connects. As the core is one server for all its clients, what it holds is shared by every
// instance in the process and its updates are announced to every connected instance; subscriptions are
// each instance's own. TCQuoteAPIExClass is COM-visible under the CLSID the callers create it by.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;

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

    [ComVisible(true), Guid("A9728003-7B76-47BF-9F13-5D4102534292"), ClassInterface(ClassInterfaceType.None)]
    public class TCQuoteAPIExClass : TCQuoteAPIEx, IAlgoCompute
    {
        /// <summary>The optional input file in the program folder, read when the first instance connects.</summary>
        public const string InputFile = "StandInQuote.xml";

        private static readonly object core = new object();
        private static readonly object load = new object();
        private static bool loaded;
        private static readonly List<TCQuoteAPIExClass> connected = new List<TCQuoteAPIExClass>();
        private static readonly Dictionary<string, Dictionary<string, string>> instrumentInfo = new Dictionary<string, Dictionary<string, string>>();
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> expirationDates = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> exchangeRates = new Dictionary<string, string>();
        private static readonly List<KeyValuePair<int, string>> lookupEntries = new List<KeyValuePair<int, string>>();
        private static readonly Dictionary<string, string> classifications = new Dictionary<string, string>();
        private static readonly Dictionary<string, KeyValuePair<int, object>> quotes = new Dictionary<string, KeyValuePair<int, object>>();

        /// <summary>The price alerts added with AddAlgoCompute, by the key GetKey gave: the rule and the instance that added it.</summary>
        private static readonly Dictionary<string, KeyValuePair<string, TCQuoteAPIExClass>> alerts = new Dictionary<string, KeyValuePair<string, TCQuoteAPIExClass>>();

        private string lastKey;

        /// <summary>This instance's subscriptions, as "DataType|Symbol".</summary>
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
        /// down (2/0) and 0, since the sign-in service grants no key. The first link up reads the input
        /// file before it is reported.
        /// </summary>
        public int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            int linked = string.IsNullOrEmpty(ServiceKey) ? 1 : 0;
            if (linked == 1)
            {
                Load();
                lock (core) if (!connected.Contains(this)) connected.Add(this);
            }
            RaiseCommandMsg(2, linked, "");
            return linked;
        }

        /// <summary>Keeps the subscription, returns its key and sends the quote held for it, if any.</summary>
        public string SubQuote(int DataType, DataParameters Parameters)
        {
            string key = DataType + "|" + Parameters.Key;
            KeyValuePair<int, object> quote;
            bool held;
            lock (core)
            {
                Subscriptions.Add(key);
                held = quotes.TryGetValue(key, out quote);
            }
            if (held && OnQuoteData != null) OnQuoteData(quote.Key, DataType, quote.Value);
            return key;
        }

        public string UnsubQuote(int DataType, DataParameters Parameters)
        {
            string key = DataType + "|" + Parameters.Key;
            lock (core) return Subscriptions.Remove(key) ? key : "";
        }

        /// <summary>The entries put in whose text holds the keyword, joined by '|'; type 0 or less matches every type.</summary>
        public string SymbolLookup(int LookupType, string Keyword)
        {
            List<string> found = new List<string>();
            lock (core)
            {
                foreach (KeyValuePair<int, string> entry in lookupEntries)
                {
                    if ((LookupType <= 0 || entry.Key == LookupType) && entry.Value.IndexOf(Keyword ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        found.Add(entry.Value);
                    }
                }
            }
            return string.Join("|", found);
        }

        public string GetInstrumentInfo(string PropertyName, string Symbol)
        {
            Dictionary<string, string> properties;
            string value;
            lock (core) return Symbol != null && instrumentInfo.TryGetValue(Symbol, out properties) && properties.TryGetValue(PropertyName, out value) ? value : "";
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

        /// <summary>A new alert key; the next alert this instance adds is kept under it.</summary>
        public string GetKey()
        {
            lastKey = Guid.NewGuid().ToString("N");
            return lastKey;
        }

        /// <summary>
        /// Keeps the alert ("symbol,field,condition,value", condition "&gt;=" or "&lt;=") under the last
        /// key given; 1 means it was taken. A real-time quote held for the symbol is checked against it
        /// after this call returns, and every quote put in later (see Trigger).
        /// </summary>
        public int AddAlgoCompute(string Alert)
        {
            string key = lastKey ?? "";
            KeyValuePair<int, object> quote;
            bool held;
            lock (core)
            {
                alerts[key] = new KeyValuePair<string, TCQuoteAPIExClass>(Alert, this);
                held = quotes.TryGetValue("1|" + Alert.Split(',')[0], out quote);
            }
            if (held) Trigger(quote.Key, quote.Value);
            return 1;
        }

        public void DelAlgoCompute(string Key)
        {
            lock (core) alerts.Remove(Key ?? "");
        }

        /// <summary>Puts a quote in for a symbol, sends it through OnQuoteData to each connected instance
        /// that subscribed to it, and checks the alerts against it.</summary>
        public void PutQuoteData(int SecurityType, int DataType, string Symbol, object QuoteData)
        {
            string key = DataType + "|" + Symbol;
            TCQuoteAPIExClass[] subscribers;
            lock (core)
            {
                quotes[key] = new KeyValuePair<int, object>(SecurityType, QuoteData);
                subscribers = connected.Where(api => api.Subscriptions.Contains(key)).ToArray();
            }
            foreach (TCQuoteAPIExClass api in subscribers)
            {
                if (api.OnQuoteData != null) api.OnQuoteData(SecurityType, DataType, QuoteData);
            }
            Trigger(SecurityType, QuoteData);
        }

        /// <summary>Puts in the children ("id,name|...") of a classification path of up to five keys
        /// and raises OnSymbolClassificationsUpdate.</summary>
        public void SetSymbolClassifications(string Children, params string[] Keys)
        {
            string[] path = new string[5];
            for (int i = 0; i < 5; i++) path[i] = i < Keys.Length ? Keys[i] : "";
            lock (core) classifications[string.Join("|", path)] = Children;
            foreach (TCQuoteAPIExClass api in Connected())
            {
                if (api.OnSymbolClassificationsUpdate != null) api.OnSymbolClassificationsUpdate();
            }
        }

        /// <summary>Puts one instrument property in and raises OnInstrumentInfoUpdate.</summary>
        public void SetInstrumentInfo(string Symbol, string PropertyName, string Value)
        {
            lock (core)
            {
                if (!instrumentInfo.ContainsKey(Symbol))
                {
                    instrumentInfo[Symbol] = new Dictionary<string, string>();
                }
                instrumentInfo[Symbol][PropertyName] = Value;
            }
            foreach (TCQuoteAPIExClass api in Connected())
            {
                if (api.OnInstrumentInfoUpdate != null) api.OnInstrumentInfoUpdate();
            }
        }

        /// <summary>Puts a symbol in: its name, expiration date and an entry "symbol,name" for SymbolLookup of the given type.</summary>
        public void AddSymbol(int LookupType, string Symbol, string Name, string ExpirationDate = "")
        {
            lock (core)
            {
                symbolNames[Symbol] = Name;
                expirationDates[Symbol] = ExpirationDate;
                lookupEntries.Add(new KeyValuePair<int, string>(LookupType, Symbol + "," + Name));
            }
            foreach (TCQuoteAPIExClass api in Connected())
            {
                if (api.OnSymbolLookupUpdate != null) api.OnSymbolLookupUpdate();
            }
        }

        public void SetCurrencyExchangeRate(string Currency, string Rate)
        {
            lock (core) exchangeRates[Currency] = Rate;
        }

        /// <summary>Raises OnCommandMsg, as the core does to report its status.</summary>
        public void RaiseCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (OnCommandMsg != null) OnCommandMsg(MsgType, MsgCode, MsgString);
        }

        private static TCQuoteAPIExClass[] Connected()
        {
            lock (core) return connected.ToArray();
        }

        private static string Lookup(Dictionary<string, string> table, string key)
        {
            string value;
            lock (core) return key != null && table.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Each alert kept for the quote's symbol that the quote meets fires once: it is taken out and
        /// OnQuoteTrigger(key, rule, security type, quote) is raised to the instance that added it, on a
        /// pool thread a moment after the current call returns (so after the caller has recorded the alert
        /// it added), as the core's alert engine reports. A field with no value (0 or long.MinValue) meets
        /// nothing.
        /// </summary>
        private static void Trigger(int SecurityType, object QuoteData)
        {
            FieldInfo symbol = QuoteData.GetType().GetField("Symbol");
            if (symbol == null) return;
            List<KeyValuePair<string, KeyValuePair<string, TCQuoteAPIExClass>>> met = new List<KeyValuePair<string, KeyValuePair<string, TCQuoteAPIExClass>>>();
            lock (core)
            {
                foreach (KeyValuePair<string, KeyValuePair<string, TCQuoteAPIExClass>> alert in alerts)
                {
                    string[] rule = alert.Value.Key.Split(',');
                    FieldInfo field = rule.Length == 4 && rule[0] == (string)symbol.GetValue(QuoteData) ? QuoteData.GetType().GetField(rule[1]) : null;
                    long value = field != null ? Convert.ToInt64(field.GetValue(QuoteData)) : 0, limit;
                    if (value != 0 && value != long.MinValue && long.TryParse(rule[3], out limit) && (rule[2] == ">=" ? value >= limit : rule[2] == "<=" && value <= limit))
                    {
                        met.Add(alert);
                    }
                }
                foreach (KeyValuePair<string, KeyValuePair<string, TCQuoteAPIExClass>> alert in met) alerts.Remove(alert.Key);
            }
            foreach (KeyValuePair<string, KeyValuePair<string, TCQuoteAPIExClass>> alert in met)
            {
                Task.Delay(1000).ContinueWith(task =>
                {
                    TCQuoteAPIExClass owner = alert.Value.Value;
                    if (owner.OnQuoteTrigger != null) owner.OnQuoteTrigger(alert.Key, alert.Value.Key, SecurityType, QuoteData);
                });
            }
        }

        /// <summary>
        /// Reads the input file once, through the methods above. Its root holds, in any order:
        /// &lt;Symbol Type Symbol Name ExpirationDate/&gt; (AddSymbol), &lt;Instrument Symbol Name Value/&gt;
        /// (SetInstrumentInfo), &lt;Classification Key1..Key5 Children/&gt; (SetSymbolClassifications),
        /// &lt;Rate Currency Rate/&gt; (SetCurrencyExchangeRate) and &lt;Quote SecurityType DataType .../&gt;
        /// (PutQuoteData: a QuoteDataStock, QuoteDataFuture or QuoteDataOption for security type 1, 2 or 3,
        /// data type 1 when not given, its other attributes setting the fields of the same name).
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
                    switch (item.Name.LocalName)
                    {
                        case "Symbol":
                            AddSymbol((int)item.Attribute("Type"), Text(item, "Symbol"), Text(item, "Name"), Text(item, "ExpirationDate"));
                            break;
                        case "Instrument":
                            SetInstrumentInfo(Text(item, "Symbol"), Text(item, "Name"), Text(item, "Value"));
                            break;
                        case "Classification":
                            SetSymbolClassifications(Text(item, "Children"), Text(item, "Key1"), Text(item, "Key2"), Text(item, "Key3"), Text(item, "Key4"), Text(item, "Key5"));
                            break;
                        case "Rate":
                            SetCurrencyExchangeRate(Text(item, "Currency"), Text(item, "Rate"));
                            break;
                        case "Quote":
                            int securityType = (int)item.Attribute("SecurityType");
                            object quote = securityType == 1 ? new QuoteDataStock() : securityType == 2 ? (object)new QuoteDataFuture() : new QuoteDataOption();
                            foreach (XAttribute attribute in item.Attributes())
                            {
                                FieldInfo field = quote.GetType().GetField(attribute.Name.LocalName);
                                if (field != null) field.SetValue(quote, Convert.ChangeType(attribute.Value, field.FieldType, CultureInfo.InvariantCulture));
                            }
                            PutQuoteData(securityType, (int?)item.Attribute("DataType") ?? 1, Text(item, "Symbol"), quote);
                            break;
                    }
                }
            }
        }

        private static string Text(XElement item, string name)
        {
            return (string)item.Attribute(name) ?? "";
        }
    }
}
