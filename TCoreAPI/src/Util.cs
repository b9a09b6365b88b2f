/*
 * Fetches contract details, display names, expiration dates, symbol names and currency rates from
 * the quote service on demand, and keeps them in static dictionaries that the quote-service event
 * handlers partly clear. The price helpers read the cached tick bands and the numerator and
 * denominator from GetInstrumentInfo. They use these to step a price by ticks and to convert
 * between the long trade form (the real price times 1e10) and display text, and ConvertToTrade
 * reverses the display conversion. Other helpers turn codes into resource text, launch child
 * executables and message them by topic, show dialogs, and publish tray notices. The symbol-search
 * helpers read a local SQLite file, filtering SymbolSearch rows through a type and category map
 * built from the ContractList table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Globalization;
using I4Framework;
using I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCQuoteWrapperAPILib;
using System.Security.Principal;
using TCoreService;

namespace TCoreAPI
{
    /// <summary>
    /// Every member is static, and the caches below live as long as the process. The getter methods
    /// fill them lazily, and only the quote-event handlers clear any of them.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Maps a symbol string to a boxed InstrumentInfo struct, using the string's own
        /// case-sensitive equality. Reading an entry back unboxes a copy, so changing a returned
        /// struct's string fields leaves the cached entry unchanged. Its TickSizeList and
        /// OrderTypeMatrix are references, though, and are shared with the cached entry.
        /// </summary>
        private static Hashtable hash_InstrumentInfo;
        /// <summary>
        /// Maps a currency code to the rate text returned by the service. It is cleared together
        /// with the instrument cache when message type 2 with code 4 arrives, and nothing else
        /// removes entries.
        /// </summary>
        private static Dictionary<string, string> dict_currency_rate;
        /// <summary>
        /// Holds the results of GetProductShowName for each symbol. It is never cleared, so a name
        /// computed once is reused for the rest of the process.
        /// </summary>
        private static Dictionary<string, string> dict_symbol_showName;
        /// <summary>
        /// Holds the results of GetProductShowName2, kept apart from the first format because the
        /// two methods format option names differently for the same symbol.
        /// </summary>
        private static Dictionary<string, string> dict_symbol_showName2;
        /// <summary>
        /// This is public, so code outside this class can read or change it directly.
        /// GetExpirationDate itself only ever adds non-empty dates.
        /// </summary>
        public static Dictionary<string, string> dict_expirationDate;
        /// <summary>
        /// This is public like the expiration cache. GetSymbolName adds only non-empty names, keyed
        /// by the exact symbol string.
        /// </summary>
        public static Dictionary<string, string> dict_symbolName;
        /// <summary>
        /// Both display converters read this flag when a fractional-price instrument comes out as a
        /// whole number. It is set once in the static constructor, but any code can overwrite it
        /// because it is public.
        /// </summary>
        public static bool showZeroNumerator;
        /// <summary>
        /// Filled from the broker name file on every GetBrokerName call. Entries are added or
        /// overwritten but never removed, even when a line disappears from the file.
        /// </summary>
        private static Dictionary<string, string> dict_brokerName;

        /// <summary>
        /// Runs once, on first use of Util. Quote events are hooked only if QuoteAPI already exists
        /// at that moment. If it does not, the caches are never cleared by the events below.
        /// </summary>
        static Util()
        {
            // The start time lets the constructor log how long its setup took, which matters
            // because the settings read and the event hookup run on first use of any Util member.
            DateTime begin = DateTime.Now;

            // The caches are all created before any handler is attached, so an event that arrives
            // right after hooking always finds a dictionary to clear.
            hash_InstrumentInfo = new Hashtable();
            dict_currency_rate = new Dictionary<string, string>();
            dict_symbol_showName = new Dictionary<string, string>();
            dict_symbol_showName2 = new Dictionary<string, string>();
            dict_expirationDate = new Dictionary<string, string>();
            dict_brokerName = new Dictionary<string, string>();
            dict_symbolName = new Dictionary<string, string>();
            // The flag is true when the "ZeroNumerator" setting reads "false" in any letter case.
            // The default is "False".
            showZeroNumerator = Func.GetAppGlobalPermanentData("ZeroNumerator", "False", false).ToLower().Equals("false");

            // The handlers are attached only once, here, and are never detached.
            if (ConnectChecker.QuoteAPI != null)
            {
                ConnectChecker.QuoteAPI.OnCommandMsg += new _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
                ConnectChecker.QuoteAPI.OnSymbolLookupUpdate += new _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler(QuoteAPI_OnSymbolLookupUpdate);
                ConnectChecker.QuoteAPI.OnInstrumentInfoUpdate += new _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler(QuoteAPI_OnInstrumentInfoUpdate);
            }
            // The elapsed time in seconds goes to the LV4 system log together with the message
            // text that follows.
            double span = (DateTime.Now - begin).TotalSeconds;
            Func.SystemLogger(LogStatus.LV4, null, new string[] { "TCoreAPI.Util 建構耗時：" + span + " 秒" });
        }

        /// <summary>
        /// Message type 2 with code 4 drops the instrument and currency-rate caches so that they
        /// are fetched again. No other message type or code clears anything.
        /// </summary>
        static void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2 && MsgCode == 4)
            {
                hash_InstrumentInfo.Clear();
                dict_currency_rate.Clear();
            }
        }

        /// <summary>
        /// Passes the lookup-updated notice on as a local message to the rest of the program.
        /// </summary>
        static void QuoteAPI_OnSymbolLookupUpdate()
        {
            Func.SendMessage(null, MessageType.Local, null, "TCoreAPI_OnSymbolLookupUpdate");
        }

        /// <summary>
        /// Any instrument update clears the whole cache, not just the symbol that changed.
        /// </summary>
        private static void QuoteAPI_OnInstrumentInfoUpdate()
        {
            // Logs the event at LV4 before dropping the cache, so the log shows when instrument
            // details were refetched.
            Func.SystemLogger(LogStatus.LV4, null, new string[] { "[QuoteAPI_OnInstrumentInfoUpdate]" });
            hash_InstrumentInfo.Clear();
        }

        /// <summary>
        /// Most fields hold the quote service's raw text. TickSize ends up holding the first band's
        /// value, and TickSizeList holds all the bands.
        /// </summary>
        public struct InstrumentInfo
        {
            /// <summary>
            /// This is filled from the property whose name is held in tickSizePropertyName, which
            /// is "1" by default. It becomes "1" when the service returns an empty string.
            /// </summary>
            public string QuoteSourceDenominator;
            /// <summary>
            /// This is fetched from the property named by TradablePriceListPropertyName, which is
            /// "2" by default. After parsing it holds the fixed tick as given, the first band's
            /// value, or the raw text. An empty reply for an SSE stock symbol becomes "0.001". The
            /// display converters count its decimals.
            /// </summary>
            public string TickSize;
            /// <summary>
            /// Holds raw text in the ';'-separated "HH:mm~HH:mm" form that is summed into
            /// TotalTradableHour.
            /// </summary>
            public string TradableTime;
            /// <summary>
            /// This comes from the multiplier property, whose name is "4" unless a param or the
            /// QuoteMultiplier setting renames it, and it becomes "1" when empty. Display
            /// conversion multiplies by it, and ConvertToTrade divides by it.
            /// </summary>
            public string Numerator;
            /// <summary>
            /// The display converters compare this raw string with "1" and print it after the '/'.
            /// A value such as "1.0" therefore still produces fraction text.
            /// </summary>
            public string Denominator;
            /// <summary>
            /// This becomes "1" when the reply is empty or "0". The whole entry is cached only when
            /// this text parses as a decimal.
            /// </summary>
            public string PointValue;
            /// <summary>
            /// TradableOrderType, TradableTimeInForce, SettlementTime, HotMonth, Currency,
            /// PositionEffect, Underlying and Future are stored exactly as the service returns
            /// them, without any parsing.
            /// </summary>
            public string TradableOrderType;
            public string TradableTimeInForce;
            /// <summary>
            /// This is null in a default struct, which is what a missing connection or a failure
            /// returns. It is empty when the band text yields no pairs. The tick-step methods scan
            /// it from the last entry down, so they rely on ascending price order.
            /// </summary>
            public List<TickSize> TickSizeList;
            /// <summary>
            /// Holds the sum of all tradable ranges in hours, or 24 when no range could be summed.
            /// </summary>
            public double TotalTradableHour;
            public string SettlementTime;
            /// <summary>
            /// Holds the keys BeginHHmm, EndHHmm, LIMIT and MARKET only when the service reply is a
            /// JSON array, and is left empty otherwise.
            /// </summary>
            public Dictionary<string, string> OrderTypeMatrix;
            public string HotMonth;
            public string Currency;
            public string PositionEffect;
            public string Underlying;
            public string Future;
        }

        /// <summary>
        /// One price band. Price is the lower bound and value is the tick step that applies above
        /// that bound.
        /// </summary>
        public struct TickSize
        {
            /// <summary>
            /// GetPriceTickSize compares this bound with a strict greater-than. GetPriceTickSize2
            /// also checks for an exact match to detect a boundary.
            /// </summary>
            public decimal price;
            public decimal value;
        }

        /// <summary>
        /// Returns the cached contract details for a symbol, or fetches each field from the quote
        /// service on the first call. The param JSON may rename the property keys "1" to "8" and
        /// the named keys. The cache is keyed only by symbol, so param only affects the fetch that
        /// fills the cache. Any failure returns a default struct whose strings and lists are null.
        /// </summary>
        public static InstrumentInfo GetInstrumentInfo(string symbol, string param)
        {
            try
            {
                // Holds the optional property-name overrides. It stays null when param is not a
                // JSON object.
                JObject jObject = null;

                // With no param, only the multiplier and denominator property names are taken from
                // the app settings. Those settings default to "4" and "5", the same as the
                // built-in names.
                if (param != null && param != "")
                {
                    try
                    {
                        // A param that parses to a JSON array or a plain value is not a JObject.
                        // The cast below then yields null, so every default name is used.
                        object obj = JsonConvert.DeserializeObject(param);
                        if (obj != null)
                        {
                            jObject = obj as JObject;
                        }
                    }
                    catch (Exception e)
                    {
                        // Malformed param JSON is logged and ignored, so every property name falls
                        // back to its default.
                        Func.SystemLogger(LogStatus.LV1, null, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                        jObject = null;
                    }
                }
                else
                {
                    //取得報價來源的乘數及除數, 這資訊只有為呼叫方是否需要呼叫 QuoteAPI.GetInstrumentInfo 時決定是否要使用呼叫非同步更新資訊的(在 quoteapi 上會用到, 給予不同的來源)
                    string multiplier = Func.GetAppGlobalPermanentData("QuoteMultiplier", "4", false);
                    string denominator = Func.GetAppGlobalPermanentData("QuoteDenominator", "5", false);
                    // The settings values go under keys "4" and "5", so they rename the multiplier
                    // and denominator properties exactly as a caller-supplied param would.
                    jObject = new JObject();
                    jObject["4"] = multiplier;
                    jObject["5"] = denominator;
                }

                InstrumentInfo info;

                // On a cache hit the unboxed copy is returned at once. The fifteen service calls
                // below run only on a miss.
                if (hash_InstrumentInfo.ContainsKey(symbol))
                {
                    info = (InstrumentInfo)hash_InstrumentInfo[symbol];
                }
                else
                {
                    info = new InstrumentInfo();

                    // Without a quote connection, the empty struct is returned and nothing is
                    // cached. A later call after connecting will fetch again.
                    if (ConnectChecker.QuoteAPI == null)
                    {
                        return info;
                    }

                    string order_type_martix = "";
                    //因為登入後的 quote 不一定可以確認報價的狀態, 所以改為登入後直接抓 掛給 QuoteAPI 的資訊, 然後於此轉換即可

                    // 以下參數會需要由 JObject 中取得
                    string tickSizePropertyName = "1";
                    string TradablePriceListPropertyName = "2";
                    string TradableTimePropertyName = "3";
                    string MultiplierPropertyName = "4";
                    string DenominatorPropertyName = "5";
                    string PointValuePropertyName = "6";
                    string TradableOrderTypePropertyName = "7";
                    string TradableTimeInForcePropertyName = "8";
                    string SettlementTimePropertyName = "SettlementTime";
                    string OrderTypeMatrixPropertyName = "OrderTypeMatrix";
                    string HotMonthPropertyName = "HotMonth";
                    string CurrencyPropertyName = "Currency";
                    string PositionPropertyName = "Position";
                    string UnderlyingPropertyName = "Underlying";
                    string FuturePropertyName = "Future";

                    ///////////////////////////從 JObject 中取得指定的參數名稱/////////////////////////////////////
                    if (jObject != null)
                    {
                        // ToString on the token is used, so a numeric override such as 9 becomes
                        // the property name "9".
                        if (jObject["1"] != null)
                        {
                            tickSizePropertyName = jObject["1"].ToString();
                        }

                        if (jObject["2"] != null)
                        {
                            TradablePriceListPropertyName = jObject["2"].ToString();
                        }

                        if (jObject["3"] != null)
                        {
                            TradableTimePropertyName = jObject["3"].ToString();
                        }

                        if (jObject["4"] != null)
                        {
                            MultiplierPropertyName = jObject["4"].ToString();
                        }

                        if (jObject["5"] != null)
                        {
                            DenominatorPropertyName = jObject["5"].ToString();
                        }

                        if (jObject["6"] != null)
                        {
                            PointValuePropertyName = jObject["6"].ToString();
                        }

                        if (jObject["7"] != null)
                        {
                            TradableOrderTypePropertyName = jObject["7"].ToString();
                        }

                        if (jObject["8"] != null)
                        {
                            TradableTimeInForcePropertyName = jObject["8"].ToString();
                        }

                        if (jObject["SettlementTime"] != null)
                        {
                            SettlementTimePropertyName = jObject["SettlementTime"].ToString();
                        }

                        if (jObject["OrderTypeMatrix"] != null)
                        {
                            OrderTypeMatrixPropertyName = jObject["OrderTypeMatrix"].ToString();
                        }

                        if (jObject["HotMonth"] != null)
                        {
                            HotMonthPropertyName = jObject["HotMonth"].ToString();
                        }

                        if (jObject["Currency"] != null)
                        {
                            CurrencyPropertyName = jObject["Currency"].ToString();
                        }

                        if (jObject["Position"] != null)
                        {
                            PositionPropertyName = jObject["Position"].ToString();
                        }

                        if (jObject["Underlying"] != null)
                        {
                            UnderlyingPropertyName = jObject["Underlying"].ToString();
                        }

                        if (jObject["Future"] != null)
                        {
                            FuturePropertyName = jObject["Future"].ToString();
                        }
                    }
                    ///////////////////////////從 JObject 中取得指定的參數名稱/////////////////////////////////////

                    info.QuoteSourceDenominator = ConnectChecker.QuoteAPI.GetInstrumentInfo(tickSizePropertyName, symbol);
                    info.TickSize = ConnectChecker.QuoteAPI.GetInstrumentInfo(TradablePriceListPropertyName, symbol);
                    info.TradableTime = ConnectChecker.QuoteAPI.GetInstrumentInfo(TradableTimePropertyName, symbol); //可交易時段(台指期現在有期現貨兩種交易時段; ESZ8 則未有期貨 只有現貨交易時段)
                    info.Numerator = ConnectChecker.QuoteAPI.GetInstrumentInfo(MultiplierPropertyName, symbol);
                    info.Denominator = ConnectChecker.QuoteAPI.GetInstrumentInfo(DenominatorPropertyName, symbol);
                    info.PointValue = ConnectChecker.QuoteAPI.GetInstrumentInfo(PointValuePropertyName, symbol);
                    info.TradableOrderType = ConnectChecker.QuoteAPI.GetInstrumentInfo(TradableOrderTypePropertyName, symbol);
                    info.TradableTimeInForce = ConnectChecker.QuoteAPI.GetInstrumentInfo(TradableTimeInForcePropertyName, symbol);
                    info.SettlementTime = ConnectChecker.QuoteAPI.GetInstrumentInfo(SettlementTimePropertyName, symbol);
                    // The order-type text is held in a local variable, because it is parsed into
                    // the OrderTypeMatrix dictionary further down rather than stored raw.
                    order_type_martix = ConnectChecker.QuoteAPI.GetInstrumentInfo(OrderTypeMatrixPropertyName, symbol);
                    info.HotMonth = ConnectChecker.QuoteAPI.GetInstrumentInfo(HotMonthPropertyName, symbol);
                    info.Currency = ConnectChecker.QuoteAPI.GetInstrumentInfo(CurrencyPropertyName, symbol);
                    info.PositionEffect = ConnectChecker.QuoteAPI.GetInstrumentInfo(PositionPropertyName, symbol);
                    info.Underlying = ConnectChecker.QuoteAPI.GetInstrumentInfo(UnderlyingPropertyName, symbol);
                    info.Future = ConnectChecker.QuoteAPI.GetInstrumentInfo(FuturePropertyName, symbol);

                    // An empty or zero point value becomes 1, so callers never multiply by zero.
                    if (info.PointValue == "" || info.PointValue == "0")
                    {
                        info.PointValue = "1";
                    }

                    //上交所非期貨商品，quote api 傳回 tickSize 為空字串，但實際會有報價；將其給定一個最小 tick size 值 0.001
                    if (info.TickSize == "" && symbol.StartsWith("TC.S.SSE."))
                    {
                        info.TickSize = "0.001";
                    }

                    // Both collections are created before any parsing, so a fetched entry has
                    // empty collections rather than null ones even when the band or matrix text is
                    // unusable.
                    info.TickSizeList = new List<TickSize>();
                    info.OrderTypeMatrix = new Dictionary<string, string>();
                    #region 產生交易時段的時數
                    double tradableTimeTotalHours = 0;
                    // TradableTime is a ';'-separated list of "HH:mm~HH:mm" ranges whose hours are
                    // summed. For example, "08:45~13:45;15:00~17:00" gives 5 + 2 = 7.
                    if (info.TradableTime != "")
                    {
                        string[] timeRange = info.TradableTime.Split(new char[] { ';' });
                        foreach (string range in timeRange)
                        {
                            string[] bounds = range.Split(new char[] { '~' });
                            if (bounds.Length > 1)
                            {
                                // ParseExact needs exactly two-digit "HH:mm". Any other form
                                // throws, and the outer catch then returns an empty struct without
                                // caching anything.
                                DateTime start = DateTime.ParseExact(bounds[0], "HH:mm", CultureInfo.InvariantCulture);
                                DateTime end = DateTime.ParseExact(bounds[1], "HH:mm", CultureInfo.InvariantCulture);
                                TimeSpan ts = end - start;
                                // A range that ends before it starts is taken to cross midnight,
                                // so one day is added. For example, "22:00~05:00" gives -17 h + 24
                                // h = 7 h.
                                if (ts < TimeSpan.Zero)
                                {
                                    ts = ts.Add(TimeSpan.FromDays(1));
                                }
                                tradableTimeTotalHours += ts.TotalHours;
                            }
                        }
                    }
                    // When no range could be summed, a 24-hour day is assumed.
                    if (tradableTimeTotalHours == 0)
                    {
                        tradableTimeTotalHours = 24 * 1;
                    }
                    info.TotalTradableHour = tradableTimeTotalHours;
                    #endregion

                    // Only text that starts with '[' is parsed, and any other reply leaves the
                    // matrix empty.
                    if (order_type_martix.StartsWith("["))
                    {
                        // The as-cast yields null for JSON that is not an array, and the matrix
                        // then stays empty.
                        JArray jArray = JsonConvert.DeserializeObject(order_type_martix) as JArray;
                        if (jArray != null)
                        {
                            try
                            {
                                // Every array entry writes the same four keys, so only the last
                                // entry's values remain in the matrix.
                                foreach (JObject jo in jArray)
                                {
                                    // A missing key makes the indexer return null, and ToString
                                    // then throws. The inner catch logs it, and any keys already
                                    // written for earlier entries stay in the matrix.
                                    info.OrderTypeMatrix["BeginHHmm"] = jo["BeginHHmm"].ToString();
                                    info.OrderTypeMatrix["EndHHmm"] = jo["EndHHmm"].ToString();
                                    info.OrderTypeMatrix["LIMIT"] = jo["LIMIT"].ToString();
                                    info.OrderTypeMatrix["MARKET"] = jo["MARKET"].ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }
                    }

                    decimal fixedTickSize = 0;
                    // TickSize comes in one of three forms. A plain number is a fixed tick. A JSON
                    // array of {"p","v"} objects and a "price:value;price:value" string both give
                    // price bands. The band lookups below expect the bands in ascending price
                    // order.
                    if (!decimal.TryParse(info.TickSize, out fixedTickSize))
                    {
                        // Text that is neither a number nor starts with '[' falls through to the
                        // semicolon form below.
                        if (info.TickSize.StartsWith("["))
                        {
                            JArray jArray = JsonConvert.DeserializeObject(info.TickSize) as JArray;
                            if (jArray != null)
                            {
                                try
                                {
                                    for (int i = 0; i < jArray.Count; i++)
                                    {
                                        // An array element that is not an object gives a null jo.
                                        // Reading "p" then throws into the inner catch, and bands
                                        // added before that element are kept.
                                        JObject jo = jArray[i] as JObject;
                                        decimal key = 0;
                                        // An unparsable "p" or "v" becomes 0 rather than failing
                                        // the whole list.
                                        decimal.TryParse(jo["p"].ToString(), out key);

                                        decimal tickSizePrice = 0;
                                        decimal.TryParse(jo["v"].ToString(), out tickSizePrice);

                                        TickSize ts = new TickSize();
                                        ts.price = key;
                                        ts.value = tickSizePrice;
                                        info.TickSizeList.Add(ts);

                                        if (i == 0)
                                        {
                                            // The first band's value replaces the raw string,
                                            // because ConvertToDisplay counts its decimals to
                                            // choose the display digits.
                                            info.TickSize = tickSizePrice.ToString(); //將 tickSize 設定為第一個
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }
                        }
                        else //書信格式
                        {
                            // For example, "0:0.01;10:0.05" gives the bands (0, 0.01) and (10,
                            // 0.05), and TickSize becomes "0.01".
                            string[] splTick = info.TickSize.Split(new char[] { ';' });
                            for (int i = 0; i < splTick.Length; i++)
                            {
                                if (splTick[i].Trim() == "")
                                {
                                    continue;
                                }

                                // A piece without a ':' yields a single part and is skipped by the
                                // length check. Parts after the second are ignored.
                                string[] spl = splTick[i].Split(new char[] { ':' });

                                decimal key = 0;
                                decimal tickSizePrice = 0;
                                if (spl.Length > 1)
                                {
                                    decimal.TryParse(spl[0], out key);
                                    decimal.TryParse(spl[1], out tickSizePrice);

                                    TickSize ts = new TickSize();
                                    ts.price = key;
                                    ts.value = tickSizePrice;
                                    info.TickSizeList.Add(ts);

                                    // i counts raw ';' pieces, including skipped blanks. If the
                                    // first piece is blank or has no ':', TickSize keeps the raw
                                    // band string.
                                    if (i == 0)
                                    {
                                        info.TickSize = tickSizePrice.ToString(); //將 tickSize 設定為第一個
                                    }
                                }
                            }
                        }
                    }
                    else //固定報價最小單位
                    {
                        // A fixed tick is stored as a single band starting at price 0. The
                        // tick-step methods check for a count of 1 to take their fixed path.
                        TickSize ts = new TickSize();
                        ts.price = 0;
                        ts.value = fixedTickSize;
                        info.TickSizeList.Add(ts);
                    }

                    // Empty numerator and denominator fields default to "1", which the display
                    // code reads as no fraction conversion.
                    if (info.QuoteSourceDenominator == "")
                    {
                        info.QuoteSourceDenominator = "1";
                    }

                    if (info.Numerator == "")
                    {
                        info.Numerator = "1";
                    }

                    if (info.Denominator == "")
                    {
                        info.Denominator = "1";
                    }

                    decimal pointValue = 0;
                    // The entry is cached only when PointValue parses as a decimal. Otherwise the
                    // service is queried again on every call.
                    if (decimal.TryParse(info.PointValue, out pointValue))
                    {
                        // The boxed copy is stored under the raw symbol string, so a symbol in
                        // another letter case counts as a separate entry.
                        hash_InstrumentInfo[symbol] = info;
                    }
                }



                return info;
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                // A default struct has null strings and null lists. Callers that read
                // TickSizeList.Count then throw, and each of them catches that itself.
                return new InstrumentInfo();
            }
        }

        /// <summary>
        /// Uses the settings-based property names, with the same caching and failure behavior as
        /// the overload above.
        /// </summary>
        public static InstrumentInfo GetInstrumentInfo(string symbol)
        {
            try
            {
                // Passing "" takes the settings-based branch of the overload, which renames the
                // multiplier and denominator properties from the app settings.
                return GetInstrumentInfo(symbol, "");
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                return new InstrumentInfo();
            }
        }

        /// <summary>
        /// 取得合約代號(symbol)的商品顯示名稱
        /// </summary>
        /// <param name="symbol">合約代號</param>
        /// <returns></returns>
        public static string GetProductShowName(string symbol)
        {
            // An empty symbol skips all the work and returns "" without caching.
            string ret = "";
            try
            {
                // A null symbol passes this check, and ContainsKey then throws on it. The catch
                // returns the symbol, which here is null.
                if (symbol != "")
                {
                    if (dict_symbol_showName.ContainsKey(symbol))
                    {
                        ret = dict_symbol_showName[symbol];
                    }
                    else
                    {
                        // Symbols are '.'-separated. Part 3 is the product and part 4 is the month
                        // or date, so for example "TC.F.X.P.202312" shows as "P 2312".
                        string[] spl = symbol.Split(new char[] { '.' });

                        // The stock and option prefixes are matched in any letter case, but the
                        // future prefix below is matched as written. A lowercase "tc.f." symbol
                        // therefore reaches the final branch and shows unchanged.
                        if (symbol.ToUpper().StartsWith("TC.S.")) //股票
                        {
                            // A stock shows part 3 alone. A symbol with fewer than four parts
                            // throws here, and the catch returns the symbol itself.
                            ret = spl[3];
                        }
                        else if (symbol.StartsWith("TC.F.")) //期貨
                        {
                            if (spl.Length > 4)
                            {
                                if (spl[4].ToUpper() == "HOT") //熱門月
                                {
                                    // The month text keeps the letter case it arrived in, for
                                    // example "Hot".
                                    ret = spl[3] + " " + spl[4];
                                }
                                else if (spl[4].StartsWith("20"))
                                {
                                    // A year-first month of 6 or more characters keeps the four
                                    // characters after the first two. For example, "202312" gives
                                    // "2312".
                                    if (spl[4].Length >= 6)
                                    {
                                        ret = spl[3] + " " + spl[4].Substring(2, 4);
                                    }
                                    else
                                    {
                                        // A year-first month shorter than six characters, such as
                                        // "2023", is shown whole.
                                        ret = spl[3] + " " + spl[4];
                                    }
                                }
                                else //例如美股期貨為 Month 代號為 U8, Z8
                                {
                                    ret = spl[3] + " " + spl[4];
                                }
                            }
                            else
                            {
                                // A future with only four parts has no month, so only the product
                                // is shown.
                                ret = spl[3];
                            }
                        }
                        else if (symbol.ToUpper().StartsWith("TC.O.")) //期貨選擇權
                        {
                            //TC.O.CFFEX.MXFF8.20180913.C.9800(串)
                            //TC.O.CFFEX.MXFF8.Hot.Call.9800(讀)
                            if (spl[4].ToUpper() == "HOT") //熱門月
                            {
                                // A hot-month option shows only the product and "Hot", leaving out
                                // the side and strike.
                                ret = spl[3] + " " + spl[4];
                            }
                            else
                            {
                                // A strike that contains a dot arrives split across parts 6 and 7,
                                // and is joined back together here. For example, "2.5" arrives as
                                // "2" and "5".
                                string decimalString = spl[6];
                                if (spl.Length > 7)
                                {
                                    decimalString = spl[6] + "." + spl[7];
                                }

                                // Inside the localized branches, any letter other than "C" in any
                                // case is treated as a put.
                                string pc = spl[5];
                                // The call and put letters are localized for each exchange group.
                                // Other exchanges keep the raw letter.
                                if (symbol.StartsWith("TC.O.SSE"))
                                {
                                    if (pc.ToUpper() == "C")
                                    {
                                        // When the resource key is missing, the fallback text
                                        // given as the second argument is shown instead.
                                        pc = Func.GetResource("TCoreAPI.ProductName.k01", "C").ToString();
                                    }
                                    else
                                    {
                                        pc = Func.GetResource("TCoreAPI.ProductName.k02", "P").ToString();
                                    }
                                }
                                else if (symbol.StartsWith("TC.O.TWF"))
                                {
                                    if (pc.ToUpper() == "C")
                                    {
                                        pc = Func.GetResource("TCoreAPI.ProductName.k03", "C").ToString();
                                    }
                                    else
                                    {
                                        pc = Func.GetResource("TCoreAPI.ProductName.k04", "P").ToString();
                                    }
                                }
                                else if (symbol.StartsWith("TC.O.CFFEX") || symbol.StartsWith("TC.O.DCE") || symbol.StartsWith("TC.O.CZCE") || symbol.StartsWith("TC.O.SHFE"))
                                {
                                    if (pc.ToUpper() == "C")
                                    {
                                        pc = Func.GetResource("TCoreAPI.ProductName.k05", "C").ToString();
                                    }
                                    else
                                    {
                                        pc = Func.GetResource("TCoreAPI.ProductName.k06", "P").ToString();
                                    }
                                }

                                // Characters 2 to 5 of the date are kept, so "20180913" becomes
                                // "1809". For example, "TC.O.X.P.20180913.C.9800" shows as "P 1809
                                // 9800C". A date shorter than six characters throws, and the catch
                                // returns the symbol.
                                ret = spl[3] + " " + spl[4].Substring(2, 4) + " " + decimalString + pc;
                            }
                        }
                        else
                        {
                            // Any symbol with another prefix is shown unchanged, and that result
                            // is cached too.
                            ret = symbol;
                        }

                        // Only names computed without an exception are cached. The catch path
                        // returns the symbol without storing it, so a failing symbol is parsed
                        // again on every call.
                        dict_symbol_showName[symbol] = ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + " symbol=" + symbol });
                ret = symbol;
            }

            return ret;
        }

        /// <summary>
        /// Like GetProductShowName, but options always keep the raw call or put letter and put it
        /// before the strike. For example, "Y 2312 C9800". Hot-month options are formatted as well,
        /// not just labeled.
        /// </summary>
        public static string GetProductShowName2(string symbol)
        {
            string ret = "";
            try
            {
                if (symbol != "")
                {
                    if (dict_symbol_showName2.ContainsKey(symbol))
                    {
                        ret = dict_symbol_showName2[symbol];
                    }
                    else
                    {
                        string[] spl = symbol.Split(new char[] { '.' });

                        // The stock and future branches give the same results as
                        // GetProductShowName. Only options differ.
                        if (symbol.ToUpper().StartsWith("TC.S.")) //股票
                        {
                            ret = spl[3];
                        }
                        else if (symbol.StartsWith("TC.F.")) //期貨
                        {
                            if (spl.Length > 4)
                            {
                                if (spl[4].ToUpper() == "HOT") //熱門月
                                {
                                    ret = spl[3] + " " + spl[4];
                                }
                                else if (spl[4].StartsWith("20"))
                                {
                                    if (spl[4].Length >= 6)
                                    {
                                        ret = spl[3] + " " + spl[4].Substring(2, 4);
                                    }
                                    else
                                    {
                                        ret = spl[3] + " " + spl[4];
                                    }
                                }
                                else //例如美股期貨為 Month 代號為 U8, Z8
                                {
                                    ret = spl[3] + " " + spl[4];
                                }
                            }
                            else
                            {
                                ret = spl[3];
                            }
                        }
                        else if (symbol.ToUpper().StartsWith("TC.O.")) //期貨選擇權
                        {
                            //TC.O.CFFEX.MXFF8.20180913.C.9800(串)
                            //TC.O.CFFEX.MXFF8.Hot.Call.9800(讀)
                            if (spl[4].ToUpper() == "HOT") //熱門月
                            {
                                // Unlike the first format, the strike is kept for hot months. For
                                // example, "TC.O.X.P.Hot.Call.9800" shows as "P Hot Call9800".
                                string decimalString = spl[6];
                                if (spl.Length > 7)
                                {
                                    decimalString = spl[6] + "." + spl[7];
                                }

                                string pc = spl[5];

                                ret = spl[3] + " " + spl[4] + " " + pc + decimalString;
                            }
                            else
                            {
                                string decimalString = spl[6];
                                if (spl.Length > 7)
                                {
                                    decimalString = spl[6] + "." + spl[7];
                                }

                                string pc = spl[5];

                                // For example, "TC.O.X.P.20180913.C.9800" shows as "P 1809 C9800".
                                // The side letter is never replaced with resource text.
                                ret = spl[3] + " " + spl[4].Substring(2, 4) + " " + pc + decimalString;
                            }
                        }
                        else
                        {
                            ret = symbol;
                        }

                        // This is cached apart from GetProductShowName, so a symbol can hold a
                        // different string in each cache.
                        dict_symbol_showName2[symbol] = ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + " symbol=" + symbol });
                ret = symbol;
            }

            return ret;
        }


        /// <summary>
        /// Only non-empty dates are cached, so an empty answer is asked for again next time. An
        /// error returns "".
        /// </summary>
        public static string GetExpirationDate(string symbol)
        {
            string ret = "";
            try
            {
                // A null symbol makes ContainsKey throw, and the catch returns "".
                if (dict_expirationDate.ContainsKey(symbol))
                {
                    ret = dict_expirationDate[symbol];
                }
                else
                {
                    // When QuoteAPI is null this call throws, so the catch returns "" and nothing
                    // is cached.
                    ret = ConnectChecker.QuoteAPI.GetExpirationDate(symbol);
                    if (ret != "")
                    {
                        dict_expirationDate[symbol] = ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + " symbol=" + symbol });
                ret = "";
            }

            return ret;
        }

        /// <summary>
        /// Only non-empty names are cached. An error returns the symbol itself.
        /// </summary>
        public static string GetSymbolName(string symbol)
        {
            string ret = "";
            try
            {
                if (dict_symbolName.ContainsKey(symbol))
                {
                    ret = dict_symbolName[symbol];
                }
                else
                {
                    // When QuoteAPI is null this call throws, and the catch returns the symbol.
                    // This differs from GetExpirationDate, which returns "" instead.
                    ret = ConnectChecker.QuoteAPI.GetSymbolName(symbol);
                    if (ret != "")
                    {
                        dict_symbolName[symbol] = ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + " symbol=" + symbol });
                ret = symbol;
            }

            return ret;
        }

        //至打價板後一步的價格(一跳)
        public static decimal GetPriceTickSize(string symbol, decimal price)
        {
            // The result stays 0 when no band lies below the price, or when the instrument has no
            // tick list.
            decimal tickSize = 0;
            try
            {
                // A default struct, returned without a connection or after a failure, has a null
                // list. Count then throws, and the catch logs it and returns 0.
                InstrumentInfo info = GetInstrumentInfo(symbol);
                // A single band counts as a fixed tick whatever its price bound is.
                if (info.TickSizeList.Count == 1) //固定價差
                {
                    tickSize = info.TickSizeList[0].value;
                }
                else //ArrayList
                {
                    // The scan runs from the highest band down, so the first match is the band
                    // that applies.
                    for (int i = info.TickSizeList.Count - 1; i >= 0; i--)
                    {
                        TickSize ts = info.TickSizeList[i];
                        // The comparison is strict, so a price exactly on a boundary uses the
                        // lower band. With the bands (0, 0.01) and (10, 0.05), 10 gives 0.01,
                        // 10.01 gives 0.05, and 0 gives 0.
                        if (price > ts.price)
                        {
                            tickSize = ts.value;
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, "TCoreAPI.Util", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return tickSize;
        }

        //至打價板後一步的價格[0]=一跳前的價格, [1]=一跳後的價格
        public static List<decimal> GetPriceTickSize2(string symbol, decimal price)
        {
            // The list holds exactly two entries: [0] is the step used when moving down and [1] is
            // the step used when moving up.
            List<decimal> retList = new List<decimal>();
            try
            {
                InstrumentInfo info = GetInstrumentInfo(symbol);
                if (info.TickSizeList.Count == 1) //固定價差
                {
                    retList.Add(info.TickSizeList[0].value);
                    retList.Add(info.TickSizeList[0].value);
                }
                else //ArrayList
                {
                    for (int i = info.TickSizeList.Count - 1; i >= 0; i--)
                    {
                        TickSize ts = info.TickSizeList[i];

                        // A price exactly on a band boundary uses the lower band's tick going down
                        // and this band's tick going up. With the bands (0, 0.01) and (10, 0.05),
                        // the price 10 gives [0.01, 0.05].
                        if (price == ts.price)
                        {
                            // On the first boundary, both directions use that band's own tick.
                            if (i == 0)
                            {
                                retList.Add(ts.value);
                                retList.Add(ts.value);
                                break;
                            }

                            // When i is above 0 the previous band exists, so reading index i - 1
                            // cannot go out of range here.
                            TickSize tsBefore = info.TickSizeList[i - 1];
                            retList.Add(tsBefore.value);
                            retList.Add(ts.value);
                            break;
                        }
                    }

                    // Off any boundary, both directions use the band below the price, as in
                    // GetPriceTickSize.
                    if (retList.Count == 0)
                    {
                        // With the bands (0, 0.01) and (10, 0.05), the price 12 gives [0.05, 0.05]
                        // and the price 5 gives [0.01, 0.01].
                        for (int i = info.TickSizeList.Count - 1; i >= 0; i--)
                        {
                            TickSize ts = info.TickSizeList[i];
                            if (price > ts.price)
                            {
                                retList.Add(ts.value);
                                retList.Add(ts.value);
                                break;
                            }
                        }
                    }
                }

                // When nothing matched, [0, 0] is returned so callers can index both slots without
                // checking.
                if (retList.Count == 0)
                {
                    retList.Add(0);
                    retList.Add(0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, "TCoreAPI.Util", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // After an exception the list is empty, because the [0, 0] fill comes after the step
            // that failed. A caller that indexes it then throws.
            return retList;
        }

        //依據現在價格及至打價板前或後幾步取得報價
        //price:目前價格
        //tick:至打價板幾步, 轉換後的價格, 當此數值大於 0 時表示往上的檔位, 小於 0 往下 , 等於 0 的反則為參數 price 的值
        public static decimal GetPriceByTick(string symbol, decimal price, int tick)
        {
            // A tick of 0 returns the price unchanged, apart from the clamp below for negative
            // prices.
            decimal retPrice = price;
            try
            {
                if (tick > 0) //往上
                {
                    List<decimal> arr;
                    // The tick is looked up again at each new price, so the step size changes when
                    // a band boundary is crossed. With the bands (0, 0.01) and (10, 0.05), 9.99
                    // with tick +2 goes to 10.00 and then 10.05.
                    while (tick > 0)
                    {
                        arr = GetPriceTickSize2(symbol, retPrice);
                        retPrice = retPrice + arr[1];
                        tick--;
                    }
                }
                else //往下
                {
                    // Going down uses slot [0], so a boundary steps by the lower band. With the
                    // same bands, 10.05 with tick -2 goes to 10.00 and then 9.99.
                    while (tick < 0)
                    {
                        List<decimal> arr = GetPriceTickSize2(symbol, retPrice);
                        retPrice = retPrice - arr[0];
                        tick++;
                    }
                }

                // A run of down steps never goes below 0.
                if (retPrice < 0)
                {
                    // This also turns a negative input price into 0 when tick is 0.
                    retPrice = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, "TCoreAPI.Util", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // After an exception, the price reached by the last completed step is returned, not
            // the original price.
            return retPrice;
        }

        /// <summary>
        /// Turns a trade-form price (the real price times 10,000,000,000) into display text. For
        /// example, 12,345,000,000,000 shows as "1234.5". When the instrument has a numerator or
        /// denominator other than 1, it builds "integer fraction/denominator" text instead. For
        /// example, 100.25 with denominator 32 shows as "100 8/32". Any exception shows as "-".
        /// </summary>
        public static string ConvertToDisplay(string symbol, long price)
        {


            // The info is fetched before the try. GetInstrumentInfo catches its own failures and
            // returns a default struct, whose null fields lead to no decimal limit and a factor of
            // 1.
            InstrumentInfo info = Util.GetInstrumentInfo(symbol);
            int digit;

            string ret;
            try
            {
                // Both of these signed sentinel prices show the localized "Market" text instead of
                // a number.
                if (price == 9999999990000000 || price == -9999999990000000)
                {
                    // When the resource is missing, the English fallback text is shown.
                    ret = Func.GetResource("TCoreAPI.k001", "Market").ToString();
                    return ret;
                }

                #region 計算顯示的小數點位置
                // The number of decimals comes from how many digits follow the dot in TickSize.
                // For example, "0.25" gives 2 and "5" gives 0. With no TickSize, -1 means the
                // value is shown unrounded.
                digit = -1; //如果都沒有設定則使用最大relog因子

                if (info.TickSize != null && info.TickSize != "")
                {
                    if (info.TickSize.Contains("."))
                    {
                        digit = info.TickSize.Split(new char[] { '.' })[1].Length;
                    }
                    else
                    {
                        digit = 0;
                    }
                }
                #endregion

                // Zero and long.MinValue show as "-". This check comes after the digit count is
                // worked out but before any division.
                if (price == 0 || price == long.MinValue)
                {
                    ret = "-";
                    return ret;
                }

                double Numerator = 0;
                double Denominator = 0;

                // With the null strings of a default struct, both parses fail and leave 0. The
                // checks below then turn both values into 1.
                double.TryParse(info.Numerator, out Numerator);
                double.TryParse(info.Denominator, out Denominator);

                // A missing, unparsable or non-positive numerator or denominator is treated as 1.
                // This keeps the multiply below from zeroing the price.
                if (Numerator <= 0)
                {
                    Numerator = 1;
                }

                if (Denominator <= 0)
                {
                    Denominator = 1;
                }

                double tempDouble;
                // Only this branch works in double, so tiny binary rounding errors can show in the
                // unrounded output.
                if (Numerator != 1 || Denominator != 1)
                {
                    // The scaled price is multiplied by Numerator. ConvertToTrade divides by the
                    // same Numerator, so a display and trade round trip uses the same factor.
                    var scaledPrice = (((double)price) / 10000000000) * Numerator;

                    // The default double text uses the current culture's number format. The
                    // fraction split below looks only for '.'.
                    string str = scaledPrice.ToString();

                    // This compares the raw Denominator string, not the parsed value. A fractional
                    // display happens only when that string is not exactly "1".
                    if (info.Denominator == "1")
                    {
                        // For example, Numerator 100 with denominator "1" and a TickSize of two
                        // decimals turns 12,345,000,000 into 1.2345 × 100, which rounds to 123.45.
                        if (digit == -1)
                        {
                            ret = scaledPrice.ToString();
                            return ret;
                        }
                        else if (digit == 0) //無條件捨去
                        {
                            // With zero decimals the value is floored, not rounded. For example,
                            // 99.9 shows as "99".
                            tempDouble = Math.Floor(scaledPrice);
                            ret = tempDouble.ToString();
                            return ret;
                        }
                        else //四捨五入至小數位數
                        {
                            tempDouble = Math.Round(scaledPrice, digit, MidpointRounding.AwayFromZero);
                            ret = tempDouble.ToString();
                            return ret;
                        }
                    }
                    else
                    {
                        // The fractional digits of the double's default text are scaled by
                        // Denominator to get the fraction's numerator. For example, "100.25" with
                        // denominator 32 gives 0.25 × 32 = 8.
                        if (str.Contains("."))
                        {
                            // For example, "3.75" with denominator "4" gives the integer "3" and
                            // the fraction 0.75 × 4 = 3, which shows as "3 3/4".
                            string[] splArr = str.Split(new char[] { '.' });
                            string integerString = splArr[0];
                            string fractionalString;

                            if (digit == -1)
                            {
                                // With no digit limit, the scaled fraction is printed as computed,
                                // which can include binary rounding noise.
                                tempDouble = double.Parse("0." + splArr[1]) * Denominator;
                                fractionalString = tempDouble.ToString();
                            }
                            else if (digit == 0) //無條件捨去
                            {
                                tempDouble = Math.Floor(double.Parse("0." + splArr[1]) * Denominator);
                                fractionalString = tempDouble.ToString();
                            }
                            else //四捨五入至小數位數
                            {
                                tempDouble = Math.Round(double.Parse("0." + splArr[1]) * Denominator, digit, MidpointRounding.AwayFromZero);
                                fractionalString = tempDouble.ToString();
                            }

                            // The printed denominator is the raw text from the instrument, not the
                            // parsed number used in the multiplication.
                            string denominatorString = info.Denominator;

                            // When both parts are zero the price shows as "-" rather than "0
                            // 0/den".
                            if (integerString == "0" && fractionalString == "0")
                            {
                                ret = "-";
                                return ret;
                            }
                            else
                            {
                                ret = integerString + " " + fractionalString + "/" + denominatorString;
                                return ret;
                            }
                        }
                        else
                        {
                            if (str == "0")
                            {
                                ret = "-";
                                return ret;
                            }
                            else
                            {
                                // A whole number shows "N 0/den" only when showZeroNumerator is
                                // set. Otherwise it shows the bare integer.
                                string newString = str + " 0/" + info.Denominator;
                                if (Util.showZeroNumerator)
                                {
                                    ret = newString;
                                    return ret;
                                }
                                else
                                {
                                    ret = str; //最後若已無小數位清空，不顯示0/X
                                    return ret;
                                }
                            }
                        }
                    }
                }
                else //Numerator, Denominator 都等於 1, 不作小數點分割計算
                {
                    // With the default numerator and denominator the arithmetic stays in decimal,
                    // so no double rounding creeps in. For example, 12,345,000,000,000 / 1e10
                    // gives exactly 1234.5.
                    if (digit == -1)
                    {
                        // The long is converted to decimal for the division, so the quotient is
                        // exact for every long value.
                        ret = (price / 10000000000M).ToString();
                        return ret;
                    }
                    else if (digit == 0)
                    {
                        // With zero decimals this branch rounds half away from zero, while the
                        // fraction branch floors. For example, 1234.5 shows as "1235" here but as
                        // "1234" there.
                        ret = Math.Round(price / 10000000000M, digit, MidpointRounding.AwayFromZero).ToString();
                        return ret;
                    }
                    else
                    {
                        ret = Math.Round(price / 10000000000M, digit, MidpointRounding.AwayFromZero).ToString();
                        return ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Any failure, including a bad resource lookup, shows "-" just like a zero price.
                ret = "-";
            }

            return ret;
        }

        /// <summary>
        /// This follows ConvertToDisplay, with three additions. minDigit raises the decimal count.
        /// showDigit = false skips the fixed-width formatting. A positive multiplier changes the
        /// format width.
        /// </summary>
        public static string ConvertToDisplay2(string symbol, long price, bool showDigit = true, int minDigit = 0)
        {
            int digit;

            string ret;
            try
            {
                if (price == 9999999990000000 || price == -9999999990000000)
                {
                    ret = Func.GetResource("TCoreAPI.k001", "Market").ToString();
                    return ret;
                }

                #region 計算顯示的小數點位置
                digit = -1; //如果都沒有設定則使用最大relog因子

                // Unlike ConvertToDisplay, the info is fetched inside the try. Any failure
                // therefore also ends at "-".
                InstrumentInfo info = Util.GetInstrumentInfo(symbol);
                if (info.TickSize != null && info.TickSize != "")
                {
                    if (info.TickSize.Contains("."))
                    {
                        digit = info.TickSize.Split(new char[] { '.' })[1].Length;
                    }
                    else
                    {
                        digit = 0;
                    }
                }

                // minDigit only ever raises the digit count. A value of 0 or less leaves the count
                // from TickSize unchanged.
                if (minDigit > 0 && digit < minDigit)
                {
                    // For example, a TickSize of "0.5" gives 1 decimal, and minDigit 3 raises that
                    // to 3. A TickSize with 4 decimals stays at 4.
                    digit = minDigit;
                }
                #endregion

                if (price == 0 || price == long.MinValue)
                {
                    ret = "-";
                    return ret;
                }

                double Numerator = 0;
                double Denominator = 0;

                double.TryParse(info.Numerator, out Numerator);
                double.TryParse(info.Denominator, out Denominator);

                if (Numerator <= 0)
                {
                    Numerator = 1;
                }

                if (Denominator <= 0)
                {
                    Denominator = 1;
                }

                double tempDouble;
                if (Numerator != 1 || Denominator != 1)
                {
                    var scaledPrice = (((double)price) / 10000000000) * Numerator;

                    string str = scaledPrice.ToString();

                    if (info.Denominator == "1")
                    {
                        // With showDigit false, this branch prints the scaled double unrounded,
                        // whatever the digit count is.
                        if (showDigit)
                        {
                            if (digit == -1)
                            {
                                ret = scaledPrice.ToString();
                                return ret;
                            }
                            else if (digit == 0) //無條件捨去
                            {
                                tempDouble = Math.Floor(scaledPrice);
                                ret = tempDouble.ToString();
                                return ret;
                            }
                            else //依小數位數格式化
                            {
                                // Each extra digit in the Numerator string removes one decimal
                                // place. For example, Numerator "100" with a digit count of 4
                                // formats as "f2".
                                int thisLegth = info.Numerator.Length - 1;
                                ret = scaledPrice.ToString("f" + (digit - thisLegth));
                                return ret;
                            }
                        }
                        else
                        {
                            // This matches the digit == -1 output above.
                            ret = scaledPrice.ToString();
                            return ret;
                        }
                    }
                    else
                    {
                        if (str.Contains("."))
                        {
                            string[] splArr = str.Split(new char[] { '.' });
                            string integerString = splArr[0];
                            string fractionalString;

                            if (digit == -1)
                            {
                                tempDouble = double.Parse("0." + splArr[1]) * Denominator;
                                fractionalString = tempDouble.ToString();
                            }
                            else if (digit == 0) //無條件捨去
                            {
                                tempDouble = Math.Floor(double.Parse("0." + splArr[1]) * Denominator);
                                fractionalString = tempDouble.ToString();
                            }
                            else //四捨五入至小數位數
                            {
                                tempDouble = Math.Round(double.Parse("0." + splArr[1]) * Denominator, digit, MidpointRounding.AwayFromZero);
                                fractionalString = tempDouble.ToString();
                            }

                            string denominatorString = info.Denominator;

                            // Here the fraction is compared as a decimal, so "0.0" also counts as
                            // zero and shows "-".
                            if (integerString == "0" && decimal.Parse(fractionalString) == 0)
                            {
                                ret = "-";
                                return ret;
                            }
                            else
                            {
                                // This builds the same "integer fraction/denominator" text as
                                // ConvertToDisplay.
                                ret = integerString + " " + fractionalString + "/" + denominatorString;
                                return ret;
                            }
                        }
                        else
                        {
                            if (str == "0")
                            {
                                ret = "-";
                                return ret;
                            }
                            else
                            {
                                string newString = str + " 0/" + info.Denominator;
                                if (Util.showZeroNumerator)
                                {
                                    ret = newString;
                                    return ret;
                                }
                                else
                                {
                                    ret = str; //最後若已無小數位清空，不顯示0/X
                                    return ret;
                                }
                            }
                        }
                    }
                }
                else ////Numerator, Denominator 都等於 1, 不作小數點分割計算
                {
                    // Only this decimal path pads with zeros. The digit == 0 case rounds half away
                    // from zero to a whole number.
                    if (showDigit)
                    {
                        if (digit == -1)
                        {
                            ret = (price / 10000000000M).ToString();
                            return ret;
                        }
                        else if (digit == 0)
                        {
                            // For example, 1234.5 shows as "1235".
                            ret = Math.Round((price / 10000000000M), digit, MidpointRounding.AwayFromZero).ToString();
                            return ret;
                        }
                        else
                        {
                            // The "f" format pads with trailing zeros to a fixed width. For
                            // example, 1234.5 with 2 digits shows as "1234.50".
                            ret = Math.Round((price / 10000000000M), digit, MidpointRounding.AwayFromZero).ToString("f" + digit);
                            return ret;
                        }
                    }
                    else
                    {
                        // With showDigit false, both digit == -1 and digit == 0 print the
                        // unrounded quotient. Only a positive digit count rounds, and it does so
                        // without padding.
                        if (digit == -1)
                        {
                            ret = (price / 10000000000M).ToString();
                            return ret;
                        }
                        else if (digit == 0)
                        {
                            ret = (price / 10000000000M).ToString();
                            return ret;
                        }
                        else
                        {
                            ret = Math.Round((price / 10000000000M), digit, MidpointRounding.AwayFromZero).ToString();
                            return ret;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                ret = "-";
            }

            return ret;
        }

        /// <summary>
        /// Parses display text back to trade form, scaled by 1e10 and divided by Numerator. This is
        /// the inverse of ConvertToDisplay. "-", "" and "0" map to 0, and so does any parse
        /// failure.
        /// </summary>
        public static long ConvertToTrade(string symbol, string price)
        {
            long ret;
            try
            {
                // A missing connection gives a default struct with null Numerator and Denominator.
                // That skips the fractional branch below.
                var info = Util.GetInstrumentInfo(symbol);

                // These three strings, which are the display forms of an empty or zero price, all
                // map back to 0.
                if (price == "-" || price == "" || price == "0")
                {
                    ret = 0;
                    return ret;
                }

                if (info.Numerator != null && info.Denominator != null)
                {
                    // This compares strings, so a value such as "1.0" counts as not 1. int.Parse
                    // on it then throws, and the method returns 0.
                    if (info.Numerator != "1" || info.Denominator != "1")
                    {

                        // int.Parse throws on a non-integer Numerator. The catch below then
                        // returns 0.
                        int Numerator = int.Parse(info.Numerator);

                        // Fractional text must be "integer numerator/denominator" with a single
                        // space. For example, "100 8/32" gives (100 + 0.25) × 1e10 / Numerator.
                        // The denominator is read from the text, not from the instrument info.
                        if (price.Contains("/"))
                        {
                            // The text is split first on the space and then on '/'. For example,
                            // "100 8/32" gives "100", "8" and "32". With Numerator 1 that is
                            // 100.25 × 1e10 = 1,002,500,000,000.
                            string[] spl = price.Split(new char[] { ' ' });

                            string integerPart = spl[0];

                            string[] spl2 = spl[1].Split(new char[] { '/' });
                            string fractionalPart = spl2[0];
                            string denominatorPart = spl2[1];


                            // The cast to long truncates toward zero, so any fraction of a trade
                            // unit left after dividing by Numerator is dropped.
                            ret = (long)(((decimal.Parse(integerPart) + (decimal.Parse(fractionalPart) / decimal.Parse(denominatorPart))) * 10000000000) / Numerator);
                            return ret;
                        }
                        else
                        {
                            // For example, Numerator 100 with "123.45" gives 123.45 × 1e10 / 100 =
                            // 12,345,000,000, which matches the display example in
                            // ConvertToDisplay.
                            ret = (long)(decimal.Parse(price) * 10000000000 / Numerator);
                            return ret;
                        }
                    }
                }

                // This path covers instruments with both values "1", or with missing info. A plain
                // decimal is scaled by 1e10. For example, "1234.5" gives 12,345,000,000,000.
                decimal retDecimal = 0;
                // TryParse uses the current culture, so the decimal separator must match it for
                // the text to parse.
                if (decimal.TryParse(price, out retDecimal))
                {
                    ret = (long)(retDecimal * 10000000000);
                    return ret;
                }
                else
                {
                    ret = 0;
                    return ret;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                ret = 0;
            }

            return ret;
        }

        /// <summary>
        /// Splits the service's '|'-separated reply. An empty or null reply, or any error, gives an
        /// empty list.
        /// </summary>
        public static List<string> SymbolLookup(int LookupType, string Keyword)
        {
            List<string> arr = new List<string>();
            try
            {
                // When QuoteAPI is null this throws, and the catch leaves the list empty.
                string reply = ConnectChecker.QuoteAPI.SymbolLookup(LookupType, Keyword);
                if (!string.IsNullOrEmpty(reply))
                {
                    // RemoveEmptyEntries drops the empty pieces left by doubled or trailing '|'
                    // characters.
                    arr.AddRange(reply.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
            return arr;
        }

        /// <summary>
        /// Only negative codes are looked up. Zero and positive codes return "". A code with no
        /// resource text returns "Unknow Error(code)".
        /// </summary>
        public static string GetNewOrderErrorMsg(int code)
        {
            string retString = "";
            try
            {
                if (code < 0)
                {
                    // The key keeps the minus sign, so for example code -5 looks up
                    // "NewOrderErrorMsg.k-5".
                    retString = Func.GetResource("NewOrderErrorMsg.k" + code, "").ToString();
                    if (retString == "")
                    {
                        retString = "Unknow Error(" + code + ")";
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return retString;
        }

        /// <summary>
        /// 取得交易型態描述
        /// </summary>
        /// <param name="ExecType"></param>
        /// <returns></returns>
        public static string GetExecTypeText(int ExecType)
        {
            try
            {
                // The resource key is "TCoreAPI.k" followed by the number as typed, and a missing
                // key gives "".
                return Func.GetResource("TCoreAPI.k" + ExecType, "").ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return "";
            }
        }

        /// <summary>
        /// Sends a system tray notice as JSON on the App_SystemTrayMessage topic, tagged with this
        /// app's ID.
        /// </summary>
        public static void SendSystemMessage(string title, string message)
        {
            try
            {
                JObject jObject = new JObject();
                jObject["Title"] = title;
                jObject["Msg"] = message;
                jObject["AppID"] = Prop.AppID;

                // The JSON is sent as one compact line, with "" as the last argument.
                ConnectChecker.QuoteAPI.TopicPublish("App_SystemTrayMessage", 0, jObject.ToString(Formatting.None), "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 取得委託類型描述
        /// </summary>
        /// <param name="OrderType"></param>
        /// <returns></returns>
        public static string GetOrderTypeText(int OrderType)
        {
            try
            {
                // The key is "OrderType.k" plus the number, and a missing resource gives "".
                return Func.GetResource("OrderType.k" + OrderType, "").ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return "";
            }
        }

        /// <summary>
        /// 取得有效類型描述
        /// </summary>
        /// <param name="TimeInForce"></param>
        /// <returns></returns>
        public static string GetTimeInForceText(int TimeInForce)
        {
            try
            {
                // The key is "TCoreAPI.TIF.k" plus the number, and a missing resource gives "".
                return Func.GetResource("TCoreAPI.TIF.k" + TimeInForce, "").ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return "";
            }
        }

        /// <summary>
        /// 在交易台內執行外部執行路徑之 EXE
        /// </summary>
        /// <param name="exeFileName">EXE 名稱, 必須為可執向檔</param>
        /// <param name="callerWindow">呼叫視窗</param>
        /// <param name="jObject">參數</param>
        /// <param name="processPosition">在程式視窗內的相對位置</param>
        /// <param name="processWindowHeight">佔用程式視窗大小的比例</param>
        /// <returns></returns>
        public static Process ExecExternalExe(string exeFileName, Window callerWindow = null, JObject jObject = null, Defines.ProcessWindowPosition processPosition = Defines.ProcessWindowPosition.None, Defines.ProcessWindowHeight processWindowHeight = Defines.ProcessWindowHeight.None)
        {
            try
            {
                // The JSON in the log has its double quotes replaced with single quotes, just as
                // in the argument built below.
                Func.SystemLogger(LogStatus.LV4, Application.Current, new string[] { "[ExecExternalExe] exeFileName=" + exeFileName + " jObject=" + (jObject != null ? jObject.ToString(Formatting.None).Replace('"', '\'') : "") + " processPosition=" + processPosition.ToString() + " processWindowHeight=" + processWindowHeight.ToString() });

                // A relative path is checked against the process's current directory. A missing
                // file returns null without starting anything.
                if (!File.Exists(exeFileName))
                {
                    Func.SystemLogger(LogStatus.LV4, Application.Current, new string[] { exeFileName + " not found!!" });

                    return null;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                // FileInfo is used only to get the executable's directory, which becomes the
                // child's working directory.
                FileInfo fileInfo = new FileInfo(exeFileName);
                int pid = Process.GetCurrentProcess().Id;

                //準備傳遞給子行程參數
                JObject newJObject;
                if (jObject != null)
                {
                    // The caller's JObject is used as it is, so the PID and window keys below are
                    // added to the caller's object too.
                    newJObject = jObject;
                }
                else
                {
                    newJObject = new JObject();
                }

                // Sends this process's ID, and the caller window's bounds when a window is given,
                // so the child can place itself relative to the caller.
                newJObject["PID"] = pid.ToString();
                if (callerWindow != null)
                {
                    // The window keys are sent only when a caller window is given. WID is the
                    // window's GetHashCode as text, and the numbers are formatted in the current
                    // culture.
                    newJObject["WID"] = callerWindow.GetHashCode().ToString();
                    newJObject["LEFT"] = callerWindow.Left.ToString();
                    newJObject["TOP"] = callerWindow.Top.ToString();
                    newJObject["WIDTH"] = callerWindow.Width.ToString();
                    newJObject["HEIGHT"] = callerWindow.Height.ToString();
                    newJObject["PROCPOSITION"] = processPosition.ToString();
                    newJObject["PROCHEIGHT"] = processWindowHeight.ToString();
                }


                // The child receives "RunApp " followed by the JSON with every double quote turned
                // into a single quote. That includes any double quotes inside the values.
                startInfo.Arguments = "RunApp " + newJObject.ToString(Formatting.None).Replace('"', '\'');
                startInfo.WorkingDirectory = fileInfo.DirectoryName;
                startInfo.FileName = exeFileName;

                #region 以系統管理者執行
                // With shell execute on, CreateNoWindow has no effect. The hidden window style is
                // handed to the shell instead.
                startInfo.UseShellExecute = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;

                var identity = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(identity);
                // The "runas" verb is set only when already an administrator on Windows 6 or
                // later. UseShellExecute must stay true for a verb to take effect.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        startInfo.Verb = @"runas";
                    }
                }
                #endregion

                // With shell execute, Process.Start can return null. The next line then throws,
                // and the catch returns null.
                Process retProc = Process.Start(startInfo);
                // EnableRaisingEvents is needed for the returned process to raise Exited.
                retProc.EnableRaisingEvents = true;
                return retProc;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return null;
            }
        }

        /// <summary>
        /// Messages to a child go through the topic "App_ExternalExe_" + the child's process ID. A
        /// null process sends nothing.
        /// </summary>
        public static void SendMessageToExternalExe(Process process, string param)
        {
            try
            {
                if (process != null)
                {
                    // The param text is published as given, with null rather than "" as the last
                    // argument.
                    ConnectChecker.QuoteAPI.TopicPublish("App_ExternalExe_" + process.Id, 0, param, null);
                    Func.SystemLogger(LogStatus.LV4, null, new string[] { "[SendMessageToExternalExe] TopicPublish topic = App_ExternalExe_" + process.Id });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The rate is cached even when the service returns "". Only message type 2 with code 4
        /// clears this cache.
        /// </summary>
        public static string GetCurrencyExchangeRate(string currency)
        {
            string retString = "";
            try
            {
                // This checks the key list, which gives the same answer as ContainsKey but scans
                // every key.
                if (dict_currency_rate.Keys.ToList().Contains(currency))
                {
                    retString = dict_currency_rate[currency];
                }
                else
                {
                    // When the service call throws, nothing is cached and "" is returned. A later
                    // call will ask the service again.
                    retString = ConnectChecker.QuoteAPI.GetCurrencyExchangeRate(currency);
                    dict_currency_rate[currency] = retString;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }


            return retString;
        }

        /// <summary>
        /// Looks up report error text for an error code string under "TCoreAPI.Report.ErrorCode.k".
        /// A missing key, or any exception, gives "".
        /// </summary>
        public static string GetErrorCodeString(string errorCode)
        {
            string retString = "";
            try
            {
                retString = Func.GetResource("TCoreAPI.Report.ErrorCode.k" + errorCode, "").ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return retString;
        }

        /// <summary>
        /// 轉出的交易回報訊息為 執行異常[CODE=-200] 將其轉換提取訊息文字
        /// </summary>
        /// <param name="ExecTypeText">xxxx [xxx]</param>
        /// <returns></returns>
        public static string ExecTypeTextToErrorMessage(string ExecTypeText, int ErrorCode)
        {
            string retString = "";
            try
            {

                string errorText = "";

                if (ErrorCode < 0 && ErrorCode != -777) //需為 負數, -777 則為交易逾時或無法處理
                {
                    // Only negative codes other than -777 are looked up. Zero, positive codes and
                    // -777 go straight to the bracket parsing below.
                    errorText = GetErrorCodeString(ErrorCode.ToString());
                }

                if (errorText != "")
                {
                    // For example, code -200 with the resource text T gives "T(-200)".
                    errorText = errorText + "(" + ErrorCode + ")";
                    retString = errorText;
                }
                else
                {
                    if (ExecTypeText.Contains("["))
                    {
                        // For example, "Rejected [no margin]" gives "no margin", and "a [b] [c]"
                        // gives "b".
                        string[] spl = ExecTypeText.Split(new char[] { '[' });
                        if (spl.Length > 1)
                        {
                            // Only the text after the first '[' is kept, and one trailing ']' is
                            // removed.
                            retString = spl[1].Trim();
                            if (retString.EndsWith("]"))
                            {
                                retString = retString.Substring(0, retString.Length - 1);
                            }
                        }
                    }
                    else
                    {
                        // Text with no '[' gives "". A null ExecTypeText makes Contains throw, and
                        // the catch also leaves "".
                        retString = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return retString;
        }

        /// <summary>
        /// 取得經紀商 ID 的顯示名稱
        /// </summary>
        /// <param name="brokerID"></param>
        /// <returns></returns>
        public static string GetBrokerName(string brokerID)
        {
            // The ID itself is returned when the file is missing, the ID is not listed, or an
            // error occurs.
            string retString = brokerID;
            try
            {
                DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);

                // The broker file sits in the parent folder of the users root path, and it is read
                // again on every call.
                string brokerNameFile = di.Parent.FullName + "\\broker_name.txt";
                Trace.WriteLine("file = " + brokerNameFile);
                if (File.Exists(brokerNameFile))
                {
                    StreamReader sr = new StreamReader(brokerNameFile);
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Each line is "id,name", and any fields after the second are ignored.
                        // Later lines with the same ID overwrite earlier ones, and the name is not
                        // trimmed.
                        string[] spl = line.Split(new char[] { ',' });
                        if (spl.Length > 1)
                        {
                            dict_brokerName[spl[0]] = spl[1];
                        }
                    }
                    sr.Close();
                }

                if (dict_brokerName.ContainsKey(brokerID))
                {
                    retString = dict_brokerName[brokerID];
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return retString;
        }

        /// <summary>
        /// 開啟警告訊息視窗
        /// </summary>
        public static Window ShowDialogMessage(int MsgType, string Param = "", Window ParentWindow = null)
        {
            // The dialog is created before the try, so a failure in its constructor reaches the
            // caller instead of being logged.
            DialogWindow w = new DialogWindow(false);
            try
            {
                if (ParentWindow != null)
                {
                    // If the given parent cannot be set as owner, the main window is used instead.
                    try
                    {
                        w.Owner = ParentWindow;
                    }
                    catch (Exception)
                    {
                        w.Owner = Application.Current.MainWindow;
                    }
                }
                else
                {
                    w.Owner = Application.Current.MainWindow;
                }


                // Only type 1 sets the text and the button captions. Any other type shows the
                // window with whatever the window itself sets.
                if (MsgType == 1)
                {
                    w.Width = 330;
                    w.txtBlock1.Text = Func.GetResource("TCoreAPI.DialogWindow.k003", "").ToString();
                    w.btn_ok.Content = Func.GetResource("TCoreAPI.DialogWindow.k004", "Yes").ToString();
                    w.btn_no.Content = Func.GetResource("TCoreAPI.DialogWindow.k005", "No").ToString();
                    if (Param != "")
                    {
                        // The caller's text goes in front of the resource question text, separated
                        // by a space.
                        w.txtBlock1.Text = Param + " " + w.txtBlock1.Text;
                    }
                }

                // ShowDialog blocks until the user closes the window. The returned window is
                // already closed, and callers can read its state afterwards.
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return w;
        }

        /// <summary>
        /// 下單確認[影響交易]視窗
        /// </summary>
        /// <param name="param">參數值包含手數及各項設定以利呈現</param>
        /// <returns></returns>
        public static Window ShowOrderCheckBox(string param)
        {
            // The window is created before the try and returned without being shown. A parse
            // failure is logged and the window is still returned.
            OrderCheckBox w = new OrderCheckBox();
            try
            {
                object o = JsonConvert.DeserializeObject(param);
                if (o != null)
                {
                    JObject jonResult = o as JObject;

                    if (jonResult["BrokerName"] != null)
                    {
                        string _Broker = jonResult["BrokerName"].ToString();
                    }

                    if (jonResult["AccountName"] != null)
                    {
                        string _Account = jonResult["AccountName"].ToString();
                    }

                    if (jonResult["Symbol"] != null)
                    {
                        string _Symbol = jonResult["Symbol"].ToString();
                    }

                    if (jonResult["Side"] != null)
                    {
                        string _Side = jonResult["Side"].ToString();
                    }

                    if (jonResult["Price"] != null)
                    {
                        string _Price = jonResult["Price"].ToString();
                    }

                    if (jonResult["StopPrice"] != null)
                    {
                        string _StopPrice = jonResult["StopPrice"].ToString();
                    }

                    if (jonResult["OrderType"] != null)
                    {
                        string _OrderType = jonResult["OrderType"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return w;
        }

        /// <summary>
        /// Scans the whole SymbolSearch table and returns the matching rows. Columns 0 to 12 are
        /// joined by ',' and rows by '|'. Column 0 must be a key in the type dictionary. An empty
        /// searchsymbolkey matches nothing and "*" matches everything. searchtype is a
        /// '~'-separated list, and "All" matches any type. Errors return "".
        /// </summary>
        public static string SymbolSearch(int searchcolumn, string searchsymbolkey, string searchexchange, string searchtype, string category = "")  //第1個參數輸入要搜尋商品的是第幾欄，第二個要輸入搜尋Symbol的關鍵字，第三個輸入商品所屬交易所(若不篩選則輸"")，第四個參數要輸入商品類別(ex.外匯，外匯(NDF)，股票，股票(CDR)，ETF，ETD，KBF...)
        {
            // This is the same local database file that GetCategory, GetTypeDictionary and
            // GetExchangeList open.
            string filepath = @"C:\ProgramData\TCore\API\DataBase\IceCream_AlgoUAT.db";
            SQLiteConnection m_dbconn;
            SQLiteDataReader sqlite_datareader;
            StringBuilder result = new StringBuilder();

            string returnvalue = "";
            string positioncheck;
            bool symbolcheck = false, typecheck = false, excahngecheck = false, categorycheck = true;
            StringBuilder categorystring = new StringBuilder();

            try
            {
                m_dbconn = new SQLiteConnection("Data Source=" + filepath);
                m_dbconn.Open();

                // Every row is read and all filtering is done in code. A search therefore always
                // walks the whole table.
                sqlite_datareader = new SQLiteCommand("select * from SymbolSearch", m_dbconn).ExecuteReader();

                // The type map is built first, and it opens its own connection to the same file.
                Dictionary<string, string[]> cs = GetTypeDictionary();
                string[] seaechtypearr = searchtype.Split(new char[] { '~' });

                while (sqlite_datareader.Read())     //檢視從資料庫讀取出來的list 是否符合user搜尋條件
                {
                    categorystring.Clear();
                    symbolcheck = false;
                    typecheck = false;
                    excahngecheck = false;
                    // categorycheck starts true but is reset for every row, so each row is judged
                    // only on its own fields.
                    categorycheck = false;

                    // Column 0 is the key into the type map. A row whose key is missing from the
                    // map never matches.
                    positioncheck = sqlite_datareader[0].ToString(); ///取出list Symbol字串

                    if (cs.ContainsKey(positioncheck))
                    {
                        string[] searchtypestring = cs[positioncheck];
                        string[] dbnetstring = searchtypestring[0].Split(new char[] { '|' });

                        if (searchsymbolkey != "")  ///判斷Symbol符合
                        {
                            if (searchsymbolkey == "*")
                            {
                                symbolcheck = true;
                            }
                            else
                            {
                                // searchcolumn picks the column to search, and the match is a
                                // case-sensitive substring test. An index past the last column
                                // throws, and the whole search returns "".
                                if (sqlite_datareader[searchcolumn].ToString().Contains(searchsymbolkey))
                                {
                                    symbolcheck = true;
                                }
                            }
                        }

                        if (category == "") ///類別符合條件
                        {
                            categorycheck = true;
                        }
                        else
                        {
                            // The category must exactly equal one of the row's '|'-joined
                            // categories.
                            string[] categoryname = searchtypestring[1].Split(new char[] { '|' });
                            for (int i = 0; i < categoryname.Length; i++)
                            {
                                if (category == categoryname[i])
                                {
                                    categorycheck = true;
                                    break;
                                }
                            }
                        }

                        // An empty searchtype leaves typecheck false, so no row can match.
                        if (searchtype != "") ///判斷類別符合
                        {
                            if (searchtype == "All")
                            {
                                typecheck = true;
                            }
                            else
                            {
                                // Any requested type that matches any of the row's types passes.
                                // The break leaves only the inner loop, but typecheck stays true.
                                for (int c = 0; c < seaechtypearr.Length; c++)
                                {
                                    for (int i = 0; i < dbnetstring.Length; i++)
                                    {
                                        if (dbnetstring[i] == seaechtypearr[c])
                                        {
                                            typecheck = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }


                        if (searchexchange == "") ///判斷交易所符合
                        {
                            excahngecheck = true;
                        }
                        else
                        {
                            // Column 4 holds the exchange, and it must equal searchexchange
                            // exactly.
                            if (sqlite_datareader[4].ToString() == searchexchange)
                            {
                                excahngecheck = true;
                            }
                        }

                        if (symbolcheck && typecheck && excahngecheck && categorycheck) ///輸出商品list及資訊
                        {
                            // Thirteen columns, 0 to 12, are written in table order. A table with
                            // fewer columns throws, and the result is "".
                            result = result.Append(sqlite_datareader[0].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[1].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[2].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[3].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[4].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[5].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[6].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[7].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[8].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[9].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[10].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[11].ToString());
                            result = result.Append(',');
                            result = result.Append(sqlite_datareader[12].ToString());
                            result = result.Append('|');
                        }
                    }
                }

                m_dbconn.Close();

                returnvalue = result.ToString();
                // The trailing '|' is removed, and no matches give "".
                returnvalue = returnvalue.TrimEnd(new char[] { '|' });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                returnvalue = "";
            }

            return returnvalue;
        }

        /// <summary>
        /// Returns the distinct categories for Fund, Bond or Options, '|'-joined in the order first
        /// seen. Any other searchtype matches no rows.
        /// </summary>
        public static string GetCategory(string searchtype)
        {
            string filepath = @"C:\ProgramData\TCore\API\DataBase\IceCream_AlgoUAT.db";
            SQLiteConnection m_dbconn;
            SQLiteDataReader sqlite_datareader;
            List<string> list = new List<string>();
            StringBuilder result = new StringBuilder();
            string Typename = "";
            string returnvalue = "";

            try
            {
                m_dbconn = new SQLiteConnection("Data Source=" + filepath);
                m_dbconn.Open();

                sqlite_datareader = new SQLiteCommand("select * from ContractList", m_dbconn).ExecuteReader();

                if (searchtype == "Fund")
                {
                    Typename = "基金";
                }
                else if (searchtype == "Bond")
                {
                    Typename = "债劵";
                }
                else if (searchtype == "Options")
                {
                    Typename = "Options";
                }

                while (sqlite_datareader.Read())
                {
                    bool checkrepeat = false;

                    // Column 2 is read as "SYMBOL SEARCH.<type>.<category>". Rows with any other
                    // first part are skipped.
                    string[] checktype = sqlite_datareader[2].ToString().Split(new char[] { '.' });
                    if (checktype[0] != "SYMBOL SEARCH")
                    {
                        continue;
                    }
                    else
                    {
                        if (Typename != checktype[1])
                        {
                            continue;
                        }
                        else
                        {
                            // This is a linear duplicate check over the categories already added.
                            // The order of first appearance is kept.
                            for (int c = 0; c < list.Count; c++)
                            {
                                if (list[c] == checktype[2].ToString())
                                {
                                    checkrepeat = true;

                                }
                            }

                            if (!checkrepeat)
                            {
                                list.Add(checktype[2].ToString());
                                result = result.Append(checktype[2].ToString());
                                result = result.Append("|");
                            }
                        }
                    }
                }

                m_dbconn.Close();

                returnvalue = result.ToString();
                returnvalue = returnvalue.TrimEnd(new char[] { '|' });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return returnvalue;
        }

        /// <summary>
        /// Maps each column 1 symbol from ContractList rows of the form "SYMBOL
        /// SEARCH.&lt;type&gt;.&lt;category&gt;" to two '|'-joined strings, [0] holding types and
        /// [1] holding categories. Types outside the mapped set are stored as "". A symbol listed
        /// more than once gets its types and categories appended together.
        /// </summary>
        public static Dictionary<string, string[]> GetTypeDictionary()
        {
            string filepath = @"C:\ProgramData\TCore\API\DataBase\IceCream_AlgoUAT.db";
            SQLiteConnection m_dbconn;
            SQLiteDataReader sqlite_datareader;
            Dictionary<string, string[]> ret = new Dictionary<string, string[]>();

            try
            {
                m_dbconn = new SQLiteConnection("Data Source=" + filepath);
                m_dbconn.Open();

                sqlite_datareader = new SQLiteCommand("select * from ContractList", m_dbconn).ExecuteReader();

                while (sqlite_datareader.Read())
                {
                    string returnstring = "";
                    // The key is column 1 of ContractList, while SymbolSearch and GetExchangeList
                    // look it up with column 0 of SymbolSearch.
                    string[] typesplit = sqlite_datareader[2].ToString().Split(new char[] { '.' });
                    if (typesplit[0] == "SYMBOL SEARCH")
                    {

                        // The first three labels are stored in the table as non-English text and
                        // mapped to Fund, Bond and Index. Stock, Futures and Options pass through
                        // as they are.
                        if (typesplit[1] == "基金")
                        {
                            returnstring = "Fund";
                        }
                        else if (typesplit[1] == "债劵")
                        {
                            returnstring = "Bond";
                        }
                        else if (typesplit[1] == "指数")
                        {
                            returnstring = "Index";
                        }
                        else if (typesplit[1] == "Stock")
                        {
                            returnstring = "Stock";
                        }
                        else if (typesplit[1] == "Futures")
                        {
                            returnstring = "Futures";
                        }
                        else if (typesplit[1] == "Options")
                        {
                            returnstring = "Options";
                        }
                        returnstring = returnstring.TrimEnd(new char[] { '|' });

                        if (ret.ContainsKey(sqlite_datareader[1].ToString()))
                        {
                            string[] checkbuffer = ret[sqlite_datareader[1].ToString()];
                            // For example, a symbol listed first as Fund with category A and then
                            // as Bond with category B ends up as ["Fund|Bond", "A|B"].
                            checkbuffer[0] = checkbuffer[0] + "|" + returnstring;
                            checkbuffer[1] = checkbuffer[1] + "|" + typesplit[2];
                            ret[sqlite_datareader[1].ToString()] = checkbuffer;
                        }
                        else
                        {
                            string[] typeturn = new string[2];
                            typeturn[0] = returnstring;
                            typeturn[1] = typesplit[2];
                            ret.Add(sqlite_datareader[1].ToString(), typeturn);
                        }
                    }
                }
                m_dbconn.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // After an error, the entries built before the failure are still returned, because ret
            // was created before the try.
            return ret;
        }

        /// <summary>
        /// Returns the distinct exchanges from column 4, '|'-joined. A symbol counts only if every
        /// one of its types equals searchtype, unless searchtype is "All".
        /// </summary>
        public static string GetExchangeList(string searchtype)
        {
            string filepath = @"C:\ProgramData\TCore\API\DataBase\IceCream_AlgoUAT.db";
            SQLiteConnection m_dbconn;
            SQLiteDataReader sqlite_datareader;
            List<string> list = new List<string>();
            Dictionary<string, string[]> types = new Dictionary<string, string[]>();
            string returnvalue = "";

            try
            {
                // The type map is built before this method opens its own connection.
                types = GetTypeDictionary();
                m_dbconn = new SQLiteConnection("Data Source=" + filepath);
                m_dbconn.Open();

                sqlite_datareader = new SQLiteCommand("select * from SymbolSearch", m_dbconn).ExecuteReader();

                while (sqlite_datareader.Read())
                {
                    bool checkrepeat = false;
                    bool checktype = true;
                    string check = sqlite_datareader[0].ToString();

                    if (types.ContainsKey(check))
                    {
                        // For example, with "Fund|Bond" the search type "Fund" excludes the
                        // symbol. An unmapped type stored as "" also fails any search type other
                        // than "All".
                        string[] checktypearr = types[check][0].Split(new char[] { '|' });
                        foreach (string item in checktypearr)
                        {
                            if (item != searchtype && searchtype != "All")
                            {
                                checktype = false;
                            }
                        }
                        if (checktype)
                        {
                            for (int c = 0; c < list.Count; c++)
                            {
                                // Column 4 holds the exchange. Each exchange is added once, in the
                                // order first seen.
                                if (list[c] == sqlite_datareader[4].ToString())
                                {
                                    checkrepeat = true;
                                }
                            }

                            if (!checkrepeat)
                            {
                                list.Add(sqlite_datareader[4].ToString());
                                returnvalue = returnvalue + sqlite_datareader[4].ToString() + "|";
                            }
                        }
                    }
                }
                // Removes the trailing '|'. With no matching exchanges the result is "".
                returnvalue = returnvalue.TrimEnd(new char[] { '|' });

                m_dbconn.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV1, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return returnvalue;
        }

    }
}
