/*
 * Drives three cascading combo boxes (exchange, product, month) that narrow the quote API's symbol
 * classifications down to one option series, then fills the shared strike and call/put data that
 * the quote board's grids show. The constructor reads saved defaults and remembered choices, and
 * on load a worker thread gets and connects the quote API. GetData then runs on the dispatcher: it
 * drops the old subscriptions, works out the classification tags from DefaultKey and the boxes,
 * and calls GetSymbolClassification. That call fills the first unresolved box and sets its index
 * with the handler attached, so the handler calls GetData again one level down until the month is
 * set. After that each side is queried and its option symbols become strike rows and
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading;
using TCoreAPI;
using I4Framework;


using TQuoteAPIEx = TCQuoteWrapperAPILib.TCQuoteAPIEx;

namespace TQuote
{
    public partial class OptionSelector : UserControl
    {
        /// <summary>
        /// Set on the worker thread in Initialize; while it is null, OptionSelector_Loaded starts
        /// initialisation.
        /// </summary>
        private TQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Comma-separated leading tags of the classification path. GetData uses any position it
        /// fills as fixed, and takes only the empty positions from the boxes.
        /// </summary>
        private string DefaultKey = "";
        /// <summary>
        /// Fallback tags, used only when neither the remembered choice nor the per-level map
        /// matches an item in the freshly filled box.
        /// </summary>
        private string DefaultExchange = "";
        private string DefaultProduct = "";
        private string DefaultMonth = "";
        /// <summary>
        /// Remembered choices restored on the next fill of each box. The fallback to a default
        /// clears them, and so does a user change once the month box has items, so later fills use
        /// the maps instead.
        /// </summary>
        private string SelectExchange = "";
        private string SelectProduct = "";
        private string SelectMonth = "";
        /// <summary>
        /// Last product chosen per exchange tag, so switching back to an exchange reselects its
        /// product; persisted as "exchange:product" pairs.
        /// </summary>
        private Dictionary<string, string> dict_exchange = new Dictionary<string, string>();
        /// <summary>
        /// Last month chosen per product tag; persisted as "product:month" pairs.
        /// </summary>
        private Dictionary<string, string> dict_product = new Dictionary<string, string>();
        /// <summary>
        /// Last top-level classification string seen by the update handler, compared to skip
        /// notifications that change nothing.
        /// </summary>
        private string lastTopLevel = "";

        public OptionSelector()
        {
            InitializeComponent();

            // Initialisation waits for Loaded rather than running here.
            this.Loaded += new RoutedEventHandler(OptionSelector_Loaded);
            combobox_month.SelectionChanged += new SelectionChangedEventHandler(combobox_month_SelectionChanged);

            combobox_product.SelectionChanged += new SelectionChangedEventHandler(combobox_product_SelectionChanged);
            combobox_exchange.SelectionChanged += new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);


            // Each property is read with an empty default, so a missing setting leaves the
            // matching field empty and that fallback or fixed tag is skipped.
            DefaultKey = Func.GetAppCommonProperty("DefaultKey","").ToString();
            DefaultExchange = Func.GetAppCommonProperty("DefaultExchange","").ToString();
            DefaultProduct = Func.GetAppCommonProperty("DefaultProduct", "").ToString();
            DefaultMonth = Func.GetAppCommonProperty("DefaultMonth", "").ToString();
            SelectExchange = Func.GetAppCommonProperty("SelectExchange", "").ToString();
            SelectProduct = Func.GetAppCommonProperty("SelectProduct", "").ToString();
            SelectMonth = Func.GetAppCommonProperty("SelectMonth", "").ToString();
            // Fills the two maps before any box is populated, so the first cascade can already use
            // them.
            LoadSelectExchangeProductMonthHash();

        }

        /// <summary>
        /// Parses "key:value,key:value" strings into dict_exchange and dict_product; a repeated key
        /// keeps its last value.
        /// </summary>
        private void LoadSelectExchangeProductMonthHash()
        {
            try
            {
                string exchange_hash_str = Func.GetAppCommonProperty("SelectExchangeProductHash", "").ToString();
                string product_hash_str = Func.GetAppCommonProperty("SelectProductMonthHash", "").ToString();
                if (exchange_hash_str != "")
                {
                    // An entry without ':' throws at pair[1]. The catch then logs it, and the
                    // entries read before it stay in the map.
                    string[] entries = exchange_hash_str.Split(',');
                    for (int i = 0; i < entries.Length; i++)
                    {
                        string[] pair = entries[i].Split(':');
                        dict_exchange[pair[0]] = pair[1];
                    }
                }
                if (product_hash_str != "")
                {
                    string[] entries = product_hash_str.Split(',');
                    for (int i = 0; i < entries.Length; i++)
                    {
                        string[] pair = entries[i].Split(':');
                        dict_product[pair[0]] = pair[1];
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void OptionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // Guards against starting a second initialisation when Loaded fires again after the
            // API is set.
            if (QuoteAPI == null)
            {
                // The API lookup and connect run off the UI thread; Initialize ends in GetData,
                // which returns to the dispatcher itself.
                new Thread(new ThreadStart(Initialize)).Start();

                // Any value other than "1" leaves the exchange box with its markup visibility.
                if (Func.GetAppCommonProperty("ShowExchange", "0").ToString() == "1")
                    combobox_exchange.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the selector's quote API, hooks the classification updates and, when the board has none yet,
        /// makes it the board's API with the board's quote handler; then connects and loads the selection.
        /// </summary>
        private void Initialize()
        {
            // A null API ends initialisation here, so no handler is hooked and no boxes are
            // filled.
            QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
            if (QuoteAPI == null)
                return;
            QuoteAPI.OnSymbolClassificationsUpdate += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler(QuoteAPI_OnSymbolClassificationsUpdate);
            if (TQuoteUC.self != null && TQuoteUC.QuoteAPI == null)
            {
                TQuoteUC.QuoteAPI = QuoteAPI;
                QuoteAPI.OnQuoteData += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnQuoteDataEventHandler(TQuoteUC.self.QuoteAPI_OnQuoteData);
            }
            // Connect comes before GetData, whose queued work queries classifications through this
            // same API object.
            TCoreAPI.Quote.Connect(QuoteAPI, 0);
            // Safe to call from this worker thread because GetData only queues a delegate on the
            // dispatcher.
            GetData();
        }

        /// <summary>
        /// Shows the series of a classification path "tag0,exchange,product,month[,side]" chosen elsewhere (the
        /// quote page's category tree): tag0 becomes the fixed key and the others the remembered choices, and
        /// the boxes load again from the first level. Shorter paths are ignored.
        /// </summary>
        public void SelectSeries(string path)
        {
            // Example: "A,B,C,D" sets DefaultKey to "A" and the three remembered choices to B, C
            // and D, so the boxes themselves resolve those levels.
            string[] split = path.Split(',');
            if (split.Length < 4)
                return;
            DefaultKey = split[0];
            SelectExchange = split[1];
            SelectProduct = split[2];
            SelectMonth = split[3];
            // Handlers come off before Clear because clearing a box with a selection raises
            // SelectionChanged, which would start its own GetData. A fresh delegate removes the
            // earlier one because delegates compare by target and method.
            combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
            combobox_exchange.Items.Clear();
            combobox_product.SelectionChanged -= new SelectionChangedEventHandler(combobox_product_SelectionChanged);
            combobox_product.Items.Clear();
            combobox_month.SelectionChanged -= new SelectionChangedEventHandler(combobox_month_SelectionChanged);
            combobox_month.Items.Clear();
            // With all boxes empty, GetData queries from the exchange level, and each fill picks
            // the remembered choice if that tag is present.
            GetData();
        }

        private void combobox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Notifies listeners that the product is changing before the strike data is rebuilt.
            Func.SendMessage(this, Define.MessageType.MESSAGE_OBJECT, null, "OptionTrader_ChangeProduct");
            // Product and month are cleared without their handlers, so only this handler's GetData
            // runs and it resolves the product level next.
            combobox_product.SelectionChanged -= new SelectionChangedEventHandler(combobox_product_SelectionChanged);
            combobox_product.Items.Clear();
            // Items in the month box mean a full chain was already loaded, so this is a user
            // change. The remembered choices are dropped so the per-exchange map decides instead.
            // During the first cascade the month box is still empty, so restored choices survive.
            if (combobox_month.Items.Count > 0)
            {
                SelectProduct = "";
                SelectMonth = "";
            }
            combobox_month.SelectionChanged -= new SelectionChangedEventHandler(combobox_month_SelectionChanged);
            combobox_month.Items.Clear();
            GetData();
        }

        private void combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.MESSAGE_OBJECT, null, "OptionTrader_ChangeProduct");
            // Same rule as the exchange handler, one level down; only the month box is cleared.
            if (combobox_month.Items.Count > 0)
            {
                SelectProduct = "";
                SelectMonth = "";
            }
            combobox_month.SelectionChanged -= new SelectionChangedEventHandler(combobox_month_SelectionChanged);
            combobox_month.Items.Clear();
            GetData();
        }

        private void combobox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.MESSAGE_OBJECT, null, "OptionTrader_ChangeProduct");
            // The month box keeps its items, so GetData reads all four tags and goes straight to
            // the series query.
            GetData();
        }

        private void GetData()
        {
            // Queued on the dispatcher because it touches the boxes and grids and is also called
            // from the worker thread. It is deferred, so a SelectionChanged handler returns before
            // the next level is loaded.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
            {
                try
                {
                    // Copied because Common.list_sub_symbols is cleared below, after UnSubQuote
                    // has been given the symbols to drop.
                    List<string> list_unsubs = new List<string>();
                    foreach (string sub_symbol in Common.list_sub_symbols)
                    {
                        list_unsubs.Add(sub_symbol);
                    }

                    if (TargetQuote.self != null)
                    {
                        // The hot-contract subscription is released only when the current
                        // underlying starts with "TC.F."; the future and underlying subscriptions
                        // are always released when TargetQuote.self exists.
                        if (Common.target_symbol_underlying.StartsWith("TC.F."))
                            TargetQuote.self.UnSubHot();

                        TargetQuote.self.UnSubFuture();
                        TargetQuote.self.UnSubUnderlying();
                        TargetQuote.target.LookUpName = "";
                        TargetQuote.target.LookUpName_Future = ""; 
                        TargetQuote.target.LookUpName_Underlying = "";
                        TargetQuote.target.BidAskVisibility_Underlying = Visibility.Collapsed;
                    }
                    if (TQuoteUC.self != null)
                        TQuoteUC.self.UnSubQuote(list_unsubs);

                    // Clearing the shared lists and detaching the grids before any new
                    // classification is loaded keeps strikes from the old series out of the new
                    // one.
                    Common.list_sub_symbols.Clear();
                    Common.ClearData();
                    if (TQuoteUC.self != null)
                    {
                    TQuoteUC.self.dataGrid_Call.ItemsSource = null;

                    TQuoteUC.self.dataGrid_Put.ItemsSource = null;
                    TQuoteUC.self.dataGrid_Price.ItemsSource = null;
                    }


                    // Positions DefaultKey does not supply stay empty. For example, "A" gives tag0
                    // "A" and four empty tags.
                    string[] split = DefaultKey.Split(',');
                    string tag0 = "";
                    string tag1 = "";
                    string tag2 = "";
                    string tag3 = "";
                    string tag4 = "";
                    if (split.Length > 0)
                        tag0 = split[0];
                    if (split.Length > 1)
                        tag1 = split[1];
                    if (split.Length > 2)
                        tag2 = split[2];
                    if (split.Length > 3)
                        tag3 = split[3];
                    if (split.Length > 4)
                        tag4 = split[4];

                    // A box fills a tag only where DefaultKey left it empty and the box has a
                    // selection. For example, with exchange "X" selected and the product box just
                    // cleared, tag1 is "X" and tag2 stays empty, so the query lists products.
                    if (tag1 == "" && combobox_exchange.SelectedIndex >= 0)
                    {
                        ComboBoxItem cmb_item = combobox_exchange.SelectedItem as ComboBoxItem;
                        tag1 = cmb_item.Tag.ToString();
                        Func.SetAppCommonProperty("SelectExchange", tag1, false, null);
                    }

                    if (tag2 == "" && combobox_product.SelectedIndex >= 0)
                    {
                        ComboBoxItem cmb_item = combobox_product.SelectedItem as ComboBoxItem;
                        tag2 = cmb_item.Tag.ToString();
                        Func.SetAppCommonProperty("SelectProduct", tag2, false, null);
                        // Records the product chosen for this exchange. This runs only when the
                        // product box has a selection, so a cleared box leaves the map as it was.
                        dict_exchange[tag1] = tag2;
                    }
                    if (tag3 == "" && combobox_month.SelectedIndex >= 0)
                    {
                        ComboBoxItem cmb_item = combobox_month.SelectedItem as ComboBoxItem;
                        tag3 = cmb_item.Tag.ToString();
                        Func.SetAppCommonProperty("SelectMonth", tag3, false, null);
                        dict_product[tag2] = tag3;
                    }

                    // The maps are saved on every pass, even when nothing in them changed.
                    SaveSelectExchangeProductMonthHash();                   

                    // The first empty tag among tag1 to tag4 decides which box
                    // GetSymbolClassification fills next.
                    GetSymbolClassification(tag0,tag1,tag2,tag3,tag4);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Writes both maps back in the format LoadSelectExchangeProductMonthHash reads. A key or
        /// value containing ',' or ':' would not read back the same way.
        /// </summary>
        private void SaveSelectExchangeProductMonthHash()
        {
            string exchange_product = "";
            foreach (string exchange in dict_exchange.Keys)
            {
                if (exchange_product.Length > 0)
                    exchange_product += ",";

                exchange_product += exchange + ":" + dict_exchange[exchange];
            }
            Func.SetAppCommonProperty("SelectExchangeProductHash", exchange_product, false, null);

            string product_month = "";
            foreach (string product in dict_product.Keys)
            {
                if (product_month.Length > 0)
                    product_month += ",";

                product_month += product + ":" + dict_product[product];
            }
            Func.SetAppCommonProperty("SelectProductMonthHash", product_month, false, null);
        }

        /// <summary>
        /// Queries the API with the tags so far and acts on the first empty one. param2 to param4
        /// fill the exchange, product or month box, and param5 fans out into one query per returned
        /// entry. Results beginning "TC.O." are option symbols and are turned into strike rows. An
        /// empty result does nothing.
        /// </summary>
        private void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            try
            {
                string classifications = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);

                if (classifications != "")
                {
                    // Option symbol lists are recognised by this prefix whatever level was
                    // queried; every other result is a list of next-level choices.
                    if (!classifications.StartsWith("TC.O."))
                    {
                        if (param2 == "")
                        {
                            // The handler stays detached while the box is rebuilt, so Clear and
                            // Add start no GetData.
                            combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                        
                            combobox_exchange.Items.Clear();
                            // Entries are separated by '|' and each holds "tag,display text"; an
                            // entry without a comma throws at [1], and the catch below logs it.
                            string[] split = classifications.Split('|');
                            int selected = -1;
                            for (int i = 0; i < split.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = split[i].Split(',')[0];
                                item.Content = split[i].Split(',')[1];
                                combobox_exchange.Items.Add(item);
                                // Only the first item whose tag equals SelectExchange is taken.
                                if (selected < 0)
                                {
                                    if (SelectExchange != "")
                                    {
                                        if (item.Tag.ToString() == SelectExchange)
                                            selected = i;
                                    }
                                }
                            }

                            // When the remembered exchange is absent, all three remembered choices
                            // are cleared, so lower levels fall back to the maps and defaults.
                            // This happens only if DefaultExchange is set.
                            if (selected < 0 && DefaultExchange != "")
                            {
                                SelectExchange = "";
                                SelectProduct = "";
                                SelectMonth = "";
                                foreach(ComboBoxItem cmb_item in combobox_exchange.Items)
                                {
                                    if (cmb_item.Tag.ToString() == DefaultExchange)
                                    {
                                        selected = combobox_exchange.Items.IndexOf(cmb_item);
                                        break;
                                    }
                                }
                            }

                            // Reattached before SelectedIndex is set, because that assignment must
                            // raise SelectionChanged to run GetData for the next level. The box
                            // was cleared to index -1, so even index 0 counts as a change. With no
                            // items the chain stops here.
                            combobox_exchange.SelectionChanged += new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                            if (combobox_exchange.Items.Count > 0)
                            {
                                if (selected >= 0)
                                    combobox_exchange.SelectedIndex = selected;
                                else
                                    combobox_exchange.SelectedIndex = 0;
                            }
                        }
                        else if (param3 == "")
                        {
                            combobox_product.SelectionChanged -= new SelectionChangedEventHandler(combobox_product_SelectionChanged);
                       
                            combobox_product.Items.Clear();
                            string[] split = classifications.Split('|');
                            int selected = -1;
                            for (int i = 0; i < split.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = split[i].Split(',')[0];
                                item.Content = split[i].Split(',')[1];
                                combobox_product.Items.Add(item);

                                // Precedence: a tag equal to SelectProduct; if SelectProduct is
                                // empty, the product remembered for this exchange; then
                                // DefaultProduct; then the first item.
                                if (selected < 0)
                                {
                                    if (SelectProduct != "")
                                    {
                                        if (item.Tag.ToString() == SelectProduct)
                                            selected = i;
                                    }
                                    else
                                    {
                                        // The exchange is param2, whether DefaultKey fixes it or
                                        // the exchange box chose it.
                                        if (dict_exchange.ContainsKey(param2))
                                        {
                                            string select_product = dict_exchange[param2];
                                            if (item.Tag.ToString() == select_product)
                                            {
                                                selected = i;
                                            }
                                        }
                                    }
                                }
                            }

                            // SelectExchange is kept, so only the lower remembered choices are
                            // dropped when falling back to the default product.
                            if (selected < 0 && DefaultProduct != "")
                            {
                                SelectProduct = "";
                                SelectMonth = "";
                                foreach (ComboBoxItem cmb_item in combobox_product.Items)
                                {
                                    if (cmb_item.Tag.ToString() == DefaultProduct)
                                    {
                                        selected = combobox_product.Items.IndexOf(cmb_item);
                                        break;
                                    }
                                }
                            }

                            combobox_product.SelectionChanged += new SelectionChangedEventHandler(combobox_product_SelectionChanged);
                            if (combobox_product.Items.Count > 0)
                            {
                                if (selected >= 0)
                                    combobox_product.SelectedIndex = selected;
                                else
                                    combobox_product.SelectedIndex = 0;
                            }
                        }
                        else if (param4 == "")
                        {
                            combobox_month.SelectionChanged -= new SelectionChangedEventHandler(combobox_month_SelectionChanged);
                       
                            combobox_month.Items.Clear();
                            // Same fill and precedence as the product box, using SelectMonth, then
                            // the month remembered for this product, then DefaultMonth, then index
                            // 0.
                            string[] split = classifications.Split('|');
                            int selected = -1;
                            for (int i = 0; i < split.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = split[i].Split(',')[0];
                                item.Content = split[i].Split(',')[1];
                                combobox_month.Items.Add(item);

                                if (selected < 0)
                                {
                                    if (SelectMonth != "")
                                    {
                                        if (item.Tag.ToString() == SelectMonth)
                                            selected = i;
                                    }
                                    else
                                    {
                                        // param3 is the product, whether DefaultKey fixes it or
                                        // the product box chose it.
                                        if (dict_product.ContainsKey(param3))
                                        {
                                            string select_month = dict_product[param3];
                                            if (item.Tag.ToString() == select_month)
                                            {
                                                selected = i;
                                            }
                                        }
                                    }
                                }
                            }

                            if (selected < 0 && DefaultMonth != "")
                            {
                                SelectMonth = "";
                                foreach (ComboBoxItem cmb_item in combobox_month.Items)
                                {
                                    if (cmb_item.Tag.ToString() == DefaultMonth)
                                    {
                                        selected = combobox_month.Items.IndexOf(cmb_item);
                                        break;
                                    }
                                }
                            }

                            // Setting the month index raises the month handler, whose GetData has
                            // all four tags and reaches the param5 branch below.
                            combobox_month.SelectionChanged += new SelectionChangedEventHandler(combobox_month_SelectionChanged);
                            if (combobox_month.Items.Count > 0)
                            {
                                if (selected >= 0)
                                {
                                    combobox_month.SelectedIndex = selected;

                                }
                                else
                                    combobox_month.SelectedIndex = 0;
                            }
                        }
                        else if (param5 == "")
                        {
                            // Each returned entry's first field becomes param5 of a further query.
                            // The "CALL" check below shows such a value, and option symbols
                            // returned there are handled by the else branch.
                            string[] split = classifications.Split('|');
                            for (int i = 0; i < split.Length; i++)
                            {
                                string symbol = split[i].Split(',')[0];
                                GetSymbolClassification(param1, param2, param3, param4, symbol);
                            }
                        }

                    }
                    else
                    {
                        // Each entry is "symbol,code". The strike is the last dot segment of the
                        // symbol: a symbol ending ".2500" gives 2500, and a segment that is not a
                        // number throws to the catch.
                        string[] split = classifications.Split('|');
                        for (int i = 0; i < split.Length; i++)
                        {
                            string symbol = split[i].Split(',')[0];
                            string code = split[i].Split(',')[1];
                            string[] split1 = symbol.Split('.');
                            decimal price = decimal.Parse(split1[split1.Length - 1]);
                            // A strike is added once. Call and put rows are both built from the
                            // first symbol seen, by swapping ".P." and ".C.", so the other side's
                            // pass finds the strike already listed and adds no rows.
                            if (!Common.list_price.Contains(price))
                            {
                                Common.list_price.Add(price);
                                PriceData pricedata = new PriceData(price, TQuoteUC.fontsize);
                                Common.priceDatas.Add(pricedata);
                                Common.dict_priceDatas[price] = pricedata;

                                if (!Common.dict_optionDatas_call.ContainsKey(price))
                                {
                                    string callSymbol = symbol.Replace(".P.", ".C.");
                                    OptionData data = new OptionData(callSymbol, price);
                                    Common.dict_optionDatas_call[price] = data;
                                    Common.optionDatasCall.Add(data);
                                }
                                if (!Common.dict_optionDatas_put.ContainsKey(price))
                                {
                                    string putSymbol = symbol.Replace(".C.", ".P.");
                                    OptionData data = new OptionData(putSymbol, price);
                                    Common.dict_optionDatas_put[price] = data;
                                    Common.optionDatasPut.Add(data);
                                }
                            }

                            // Both legs are queued for subscription, but only while the board has
                            // a quote API; without one the list stays empty.
                            if (!Common.list_sub_symbols.Contains(symbol))
                            {
                                string putSymbol = symbol.Replace(".C.", ".P.");
                                if (!Common.list_sub_symbols.Contains(putSymbol) && TQuoteUC.QuoteAPI != null)
                                {
                                    Common.list_sub_symbols.Add(putSymbol);
                                }

                                string callSymbol = symbol.Replace(".P.", ".C.");
                                if (!Common.list_sub_symbols.Contains(callSymbol) && TQuoteUC.QuoteAPI != null)
                                {
                                    Common.list_sub_symbols.Add(callSymbol);
                                }
                            }
                        }


                        // The ATM strike is recomputed after every pass, from the strikes gathered
                        // so far.
                        TQuoteUC.self.SetATM();
                        // Listeners get the shared strike list itself, and it is sorted right
                        // after this call.
                        Func.SendMessage(this, Define.MessageType.MESSAGE_OBJECT, Common.list_price, "OptionTrader_ChangeStrikePrices");

                        // Subscriptions start only on the pass whose param5 is "CALL". At that
                        // point list_sub_symbols holds the legs of every strike loaded so far. The
                        // subscribe calls run on a separate thread, off the dispatcher, over a copy
                        // taken here, as later passes and selections change the list.
                        if (param5.ToUpper() == "CALL")
                        {
                            string[] sub_symbols = Common.list_sub_symbols.ToArray();
                            new Thread(new ThreadStart(delegate() { 
                                foreach(string symbol in sub_symbols)
                                {
                                    Quote.SubSymbol(TQuoteUC.QuoteAPI, 1, symbol);
                                    Quote.SubGreeks(TQuoteUC.QuoteAPI, symbol,"");
                                }
                            })).Start(); 
                        }
                        // Keeps the shared strike list ascending whatever the display sort chosen
                        // below.
                        Common.list_price.Sort();
                        // The grids are reattached after GetData detached them; the views show the
                        // shared option and price collections.
                        TQuoteUC.self.dataGrid_Call.ItemsSource = TQuoteUC.view2;
                        TQuoteUC.self.dataGrid_Put.ItemsSource = TQuoteUC.view3;
                        TQuoteUC.self.dataGrid_Price.ItemsSource = TQuoteUC.view1;


                        // "1" sorts all three views ascending and "2" descending; any other value
                        // leaves their current sort descriptions in place.
                        string sortType = Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString();
                        if (sortType == "1")
                        {
                            TQuoteUC.view1.SortDescriptions.Clear();
                            TQuoteUC.view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Ascending));
                            TQuoteUC.view2.SortDescriptions.Clear();
                            TQuoteUC.view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                            TQuoteUC.view3.SortDescriptions.Clear();
                            TQuoteUC.view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                        }
                        else if (sortType == "2")
                        {
                            TQuoteUC.view1.SortDescriptions.Clear();
                            TQuoteUC.view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Descending));
                            TQuoteUC.view2.SortDescriptions.Clear();
                            TQuoteUC.view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                            TQuoteUC.view3.SortDescriptions.Clear();
                            TQuoteUC.view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

       
        /// <summary>
        /// Rebuilds the selectors only when the top-level list for tag0 has changed. lastTopLevel
        /// holds the last list seen, so repeated notifications with the same content do nothing.
        /// Nothing happens when DefaultKey is empty.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            // Marshalled to the dispatcher because it queries the API and rebuilds the boxes;
            // GetData then queues its own work again.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate()
            {
                try
                {                   
                    if (DefaultKey != "")
                    {
                        string[] split = DefaultKey.Split(',');
                        string tag0 = "";
                        if (split.Length > 0)
                            tag0 = split[0];
                        // Only the top level for tag0 is compared; changes deeper in the tree do
                        // not rebuild the boxes while this string stays the same.
                        string classifications = QuoteAPI.GetSymbolClassifications(tag0, "", "", "", "");
                        if (lastTopLevel == classifications)
                            return;
                        lastTopLevel = classifications;
                        // All three handlers come off before the clears so only the single GetData
                        // below rebuilds the chain, reusing the remembered choices and maps.
                        combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                        combobox_exchange.Items.Clear();

                        combobox_product.SelectionChanged -= new SelectionChangedEventHandler(combobox_product_SelectionChanged);
                        combobox_product.Items.Clear();

                        combobox_month.SelectionChanged -= new SelectionChangedEventHandler(combobox_month_SelectionChanged);
                        combobox_month.Items.Clear();

                        GetData();

                    }
                    
                }
                catch(Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

}
}
