/*
 * Connects the order box to quote and trade services and subscribes the current symbol and its
 * underlying for quotes. It also keeps an expiry countdown and warning banner in step with a
 * server-adjusted clock. Connect obtains the quote and trade handles, on background threads when
 * they are missing, then calls subsymbol and GetOrderTypeMatrix. GetOrderTypeMatrix parses the
 * broker's order-type string into dict_orderTypeMatrix and rebuilds the order-type combo box on
 * the dispatcher. Framework messages switch the symbol or account, after which position quantities
 * are recomputed from dict_position for a single account or summed over an account group. The
 * fields m_end_date, m_left_day and diff_servertime are shared between subsymbol and
 * OnServerTimeDiff, and UI changes made from worker threads go through the Dispatcher.
 */
namespace NewOrderBox
{
    using I4Framework;
    using I4Framework.Define;
    using I4Framework.Svc;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Threading;
    using TCoreAPI;
    using TCTradeWrapperAPILib;
    using TCTradeWrapperAPILib.Enum;
    using Newtonsoft.Json;
    using System.Windows.Markup;
    using TCQuoteWrapperAPILib;
    using Xceed.Wpf.Toolkit;


    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Subscribes quotes for the order's symbol and for symbol_underlying, each only when it is
        /// not yet in m_list_subSymbol. For symbols starting with "TC.F." it also refreshes the
        /// expiry date, days left and the warning banner. It can run on a worker thread (Connect
        /// calls it from one), so every UI change is posted through the Dispatcher, and any
        /// exception is logged and swallowed.
        /// </summary>
        private void subsymbol()
        {
            try
            {
                if (orderData != null)
                {

                    if (orderData.Symbol != "")
                    {
                        // m_list_subSymbol records what has been subscribed; the symbol is added
                        // before the subscribe calls run, so a repeat call for the same symbol
                        // skips this block.
                        if (m_list_subSymbol.Contains(orderData.Symbol) == false)
                        {
                            m_list_subSymbol.Add(orderData.Symbol);

                            // Start followed immediately by Join makes the caller wait until the
                            // logging and both subscribe calls return, so this method does not
                            // continue until the new thread has finished.
                            Thread bt = new Thread(() =>
                            {
                                Func.SystemLogger(this, "SubSymbol:" + orderData.Symbol, LogStatus.DEBUG);
                                Func.SystemLogger(this, "SubGreeks:" + orderData.Symbol, LogStatus.DEBUG);
                                Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
                                Quote.SubGreeks(QuoteAPI, orderData.Symbol, "");
                            });
                            bt.Start();
                            bt.Join();
                        }

                    }

                    // The underlying gets only a price subscription, without the greeks request
                    // made for the order's own symbol; an empty symbol_underlying, as ClearData
                    // leaves it, skips this step.
                    if (symbol_underlying != "")
                    {
                        if (m_list_subSymbol.Contains(symbol_underlying) == false)
                        {
                            m_list_subSymbol.Add(symbol_underlying);

                            Thread bu = new Thread(() =>
                            {
                                Func.SystemLogger(this, "SubSymbol:" + symbol_underlying, LogStatus.DEBUG);
                                Quote.SubSymbol(QuoteAPI, 1, symbol_underlying);
                            });
                            bu.Start();
                            bu.Join();
                        }

                    }

                    // Only symbols with this prefix get an expiry check; for any other symbol
                    // m_end_date, m_left_day and the banner are left as they were.
                    if (orderData.Symbol.StartsWith("TC.F."))
                    {
                        string enddate = QuoteAPI.GetExpirationDate(orderData.Symbol);
                        string show_date = "";
                        try
                        {
                            // With at least eight characters, characters 2-3, 4-5 and 6-7 are
                            // joined as "yy/MM/dd", and prefixing "20" later makes a four-digit
                            // year that Convert.ToDateTime can parse. Shorter values take the else
                            // branch and leave m_end_date unchanged.
                            if (enddate.Length >= 8)
                            {
                                show_date = enddate.Substring(2, 2) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);
                                // The countdown and banner are recomputed only when the formatted
                                // date differs from m_end_date, so repeated calls for the same
                                // contract do no extra work; changes of day are picked up by
                                // OnServerTimeDiff instead.
                                if (m_end_date != show_date)
                                {
                                    m_end_date = show_date;
                                    DateTime today;
                                    DateTime end;
                                    // Today comes from the local clock shifted by diff_servertime
                                    // seconds, then formatted and parsed back to drop the time of
                                    // day, so the subtraction below counts whole calendar days.
                                    // For example, an expiry three days after today gives
                                    // m_left_day = 3, and the expiry day itself gives 0.
                                    today = System.Convert.ToDateTime(System.DateTime.Now.AddSeconds(diff_servertime).ToString("yyyy/MM/dd"));

                                    end = System.Convert.ToDateTime("20" + show_date);
                                    m_left_day = (end.Subtract(today)).Days;
                                    // symbolData.LeftDay mirrors m_left_day for the quote grid
                                    // bound to symbolData.
                                    symbolData.LeftDay = m_left_day;
                                    // At or below mIn_left_day the banner shows the date and days
                                    // left. Above it, the expiry panel is hidden, and grid_msg
                                    // itself is collapsed only while stackPanel_msg2 is collapsed,
                                    // so another message stays visible.
                                    if (m_left_day <= mIn_left_day)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                        {
                                            grid_msg.Visibility = System.Windows.Visibility.Visible;
                                            stackPanel_msg1.Visibility = System.Windows.Visibility.Visible;
                                            text_endDate.Text = m_end_date;
                                            // The context text is replaced only for "TC.F."
                                            // symbols, and the check reads m_symbol rather than
                                            // orderData.Symbol.
                                            if (m_symbol.StartsWith("TC.F."))
                                            {
                                                text_context.Text = Func.GetResource("NewOrderBox.k67", "期权合约临近到期日").ToString();
                                            }
                                            text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                        {
                                            if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                            {
                                                grid_msg.Visibility = System.Windows.Visibility.Collapsed;
                                            }
                                            stackPanel_msg1.Visibility = System.Windows.Visibility.Collapsed;
                                        }));
                                    }
                                }
                            }
                            else
                            {
                                show_date = enddate;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse failure resets the expiry state to empty and zero, logs the
                            // symbol with the raw date string, and hides the expiry panel the same
                            // way as the above-threshold branch.
                            m_end_date = "";
                            m_left_day = 0;
                            symbolData.LeftDay = m_left_day;
                            Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
                            Func.SystemLogger(this, "quote.Symbol=" + orderData.Symbol + " quote.EndDate=" + enddate, LogStatus.ERROR);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                            {
                                                if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                                {
                                                    grid_msg.Visibility = System.Windows.Visibility.Collapsed;
                                                }
                                                stackPanel_msg1.Visibility = System.Windows.Visibility.Collapsed;
                                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Receives the server clock offset in seconds and stores it for subsymbol. Days left are
        /// recomputed only when the server-adjusted date changes, so the countdown advances at the
        /// server's midnight without needing a new quote. Exceptions are logged and swallowed.
        /// </summary>
        private void OnServerTimeDiff(int TimeDiff)
        {
            try
            {
                diff_servertime = TimeDiff;
                Trace.WriteLine("[memberAPI_OnServerTimeDiff] " + TimeDiff);
                DateTime today;
                today = System.Convert.ToDateTime(System.DateTime.Now.AddSeconds(TimeDiff).ToString("yyyy/MM/dd"));
                if (server_date != today.ToString("yyyy/MM/dd"))
                {
                    // server_date is updated before the length check below, so even when no expiry
                    // is known the day counts as handled; the next recount then waits for the
                    // following date change, or for subsymbol to set a new expiry.
                    server_date = today.ToString("yyyy/MM/dd");
                    // m_end_date holds "yy/MM/dd" (eight characters) when set; anything under six
                    // characters, such as the empty string ClearData leaves, means there is no
                    // expiry and the method stops here.
                    if (m_end_date.Length < 6)
                    {
                        return;
                    }
                    DateTime end;
                    end = System.Convert.ToDateTime("20" + m_end_date);
                    // This is the same whole-day count and threshold test as in subsymbol, using
                    // the freshly computed server date.
                    m_left_day = end.Subtract(today).Days;
                    symbolData.LeftDay = m_left_day;
                    if (m_left_day <= mIn_left_day)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            grid_msg.Visibility = System.Windows.Visibility.Visible;
                            stackPanel_msg1.Visibility = System.Windows.Visibility.Visible;
                            text_endDate.Text = m_end_date;
                            if (m_symbol.StartsWith("TC.F."))
                            {
                                text_context.Text = Func.GetResource("NewOrderBox.k67", "期权合约临近到期日").ToString();
                            }
                            text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                            {
                                grid_msg.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            stackPanel_msg1.Visibility = System.Windows.Visibility.Collapsed;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Makes sure both service handles exist and are wired up. A missing handle is fetched on a
        /// new background thread using the port from system config, so Connect returns before the
        /// fetch, the subscription or the order-type load has finished. An existing handle is used
        /// directly on the calling thread.
        /// </summary>
        private void Connect()
        {
            try
            {
                if (QuoteAPI == null)
                {
                    new System.Threading.Thread(() =>
                    {
                        // QuoteAPI is tested again inside the thread in case it was set between
                        // the outer check and this thread starting.
                        if (QuoteAPI == null)
                        {
                            Svc.GetQuoteApi(I4Framework.Func.GetSystemConfig("I4Framework", "DefaultQuoteSvcPort"), out QuoteAPI, "NewOrderBox");
                        }
                        if (QuoteAPI != null)
                        {
                            // topic is the same value QuoteAPI_OnSetTopic compares against; it is
                            // subscribed before subsymbol subscribes the symbols.
                            QuoteAPI.TopicSub(topic);
                            subsymbol();
                        }
                    }).Start();
                }
                else
                {
                    QuoteAPI.TopicSub(topic);
                    subsymbol();
                }

                if (TradeAPI == null)
                {
                    new System.Threading.Thread(() =>
                    {
                        // The order-type matrix is loaded only when a handle was obtained.
                        // GetOrderTypeMatrix marshals its UI work with Dispatcher.Invoke, so this
                        // thread blocks until the combo box has been rebuilt.
                        Svc.GetTradeApi(I4Framework.Func.GetSystemConfig("I4Framework", "DefaultTradeSvcPort"), out TradeAPI, "NewOrderBox");
                        if (TradeAPI != null)
                        {
                            GetOrderTypeMatrix();
                        }
                    }).Start();
                }
                else
                {
                    GetOrderTypeMatrix();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Handles topic notifications from the quote service and acts only on this control's own
        /// topic. The work is posted at Background priority: iceberg and sliced settings are
        /// reloaded for the current broker, account and symbol, and the iceberg options are shown
        /// or hidden.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                if (strTopic == topic)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        IcebergSetting(m_brokerid, m_account, m_symbol);
                        SlicedSetting(m_brokerid, m_account, m_symbol);
                        ShowHideIceberg();
                        // SelectedItem is never null here: the layout selects the first time-in-force
                        // item and nothing clears the selection. This runs on the dispatcher, outside
                        // the try below.
                        ComboBoxItem tic = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                        // When the visible "Iceberg" time-in-force item is selected, the separate
                        // iceberg check box is hidden, the disclose and slice controls are
                        // enabled, and the saved quantity and slice index are put back.
                        if (tic.Tag.ToString() == "Iceberg" && tic.Visibility == Visibility.Visible)
                        {
                            checkBox_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                            intUpDown_disclose.IsEnabled = true;
                            ComboBox_slice.IsEnabled = true;
                            stackPanel_Variance.Visibility = System.Windows.Visibility.Visible;
                            stackPanel_iceberg.Visibility = Visibility.Visible;
                            intUpDown_disclose.Value = now_iceberg_qty;
                            ComboBox_slice.SelectedIndex = now_iceberg_type;
                        }
                    }));

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }

        private void OrderBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Loads the order types and time-in-force lists the broker allows for the current account
        /// and symbol, then rebuilds combobox_OrderType. After upper-casing, the service result is
        /// split on ';' into entries of the form "TYPE:TIF,TIF,...". For example,
        /// "limit:day,ioc;market:ioc" gives LIMIT -&gt; [DAY, IOC] and MARKET -&gt; [IOC]. The
        /// method returns quietly when TradeAPI is null.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }
                // The dictionary is cleared first, so types the broker no longer returns
                // disappear; a repeated type name later in the string overwrites the earlier
                // entry.
                dict_orderTypeMatrix.Clear();
                string orderType = TradeAPI.GetOrderTypeMatrix(m_brokerid, m_account, orderData.Symbol, (int)OrderUseType.NEW);
                orderType = orderType.ToUpper();
                Func.SystemLogger(this, "[GetOrderTypeMatrix] brokerid=" + m_brokerid + " account=" + m_account + " symbol=" + orderData.Symbol + " result=" + orderType, LogStatus.DEBUG);
                 
                foreach (string itemList in orderType.Split(new char[] { ';' }))
                {
                    // Empty segments, such as the one after a trailing ';', are skipped. A segment
                    // without ':' throws on items[1]; the outer catch logs it, the dictionary is
                    // left partly filled and the combo box is not rebuilt.
                    if (itemList != "")
                    {
                        string[] items = itemList.Split(new char[] { ':' });
                        List<string> list_timeinforce = items[1].Split(new char[] { ',' }).ToList<string>();

                        dict_orderTypeMatrix[items[0]] = list_timeinforce;
                    }
                }
                // Invoke is synchronous, so when this runs on Connect's worker thread, that thread
                // waits for the UI rebuild to finish.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        // A non-empty price is copied into textprice before the order-type list is
                        // cleared and reselected.
                        if (textBox_price.Text != "")
                        {
                            this.textprice = textBox_price.Text;
                        }
                        combobox_OrderType.Items.Clear();
                        foreach (string key in dict_orderTypeMatrix.Keys)
                        {
                            var oItem = new ComboBoxItem();
                            // Each known broker type name maps to a numeric tag; a name not listed
                            // here leaves Tag null, and that type is not added to the list.
                            switch (key)
                            {
                                case "MARKET":
                                    oItem.Tag = "1";
                                    break;
                                case "LIMIT":
                                    oItem.Tag = "2";
                                    break;
                                case "STOP":
                                    oItem.Tag = "3";
                                    break;
                                case "STPLMT":
                                    oItem.Tag = "4";
                                    break;
                                case "TSTOP":
                                    oItem.Tag = "5";
                                    break;
                                case "TSTPLMT":
                                    oItem.Tag = "6";
                                    break;
                                case "MIT":
                                    oItem.Tag = "7";
                                    break;
                                case "LIT":
                                    oItem.Tag = "8";
                                    break;
                                case "TLMT":
                                    oItem.Tag = "9";
                                    break;
                                case "HIT":
                                    oItem.Tag = "10";
                                    break;
                                case "JOIN":
                                    oItem.Tag = "11";
                                    break;
                                case "DTS":
                                    oItem.Tag = "12";
                                    break;
                                case "DTSL":
                                    oItem.Tag = "13";
                                    break;
                                case "BST":
                                    oItem.Tag = "20";
                                    break;
                                case "BSTL":
                                    oItem.Tag = "21";
                                    break;
                                case "5LVLMKT":
                                    oItem.Tag = "22";
                                    break;
                                case "5LVLMTL":
                                    oItem.Tag = "23";
                                    break;
                                case "MTL":
                                    oItem.Tag = "24";
                                    break;
                            }
                            if (oItem.Tag != null)
                            {
                                // The display text comes from resource "NewOrderBox.k06." plus the
                                // tag and falls back to the broker's type name. Its tooltip (k62)
                                // differs from the one on the local STOP and STPLMT entries below
                                // (k63).
                                oItem.Content = Func.GetResource("NewOrderBox.k06." + oItem.Tag.ToString(), key).ToString();
                                System.Windows.Controls.ToolTip toolti2 = new System.Windows.Controls.ToolTip();
                                toolti2.Style = Func.GetResource("NewOrderBoxToolTip", null) as System.Windows.Style;
                                toolti2.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                oItem.ToolTip = toolti2;
                                combobox_OrderType.Items.Add(oItem);
                            }
                        }
                        // After the broker's types come two local entries tagged "300" and "400",
                        // drawn in red. They do not depend on the matrix, so they are added on
                        // every rebuild; RestoreOrderTypeOption hides them by these tags.
                        ComboBoxItem STOP = new ComboBoxItem();
                        STOP.Tag = "300";
                        STOP.Content = Func.GetResource("NewOrderBox.k06.3", "STOP").ToString();
                        STOP.Foreground = System.Windows.Media.Brushes.Red;

                        System.Windows.Controls.ToolTip toolti = new System.Windows.Controls.ToolTip();
                        toolti.Style = Func.GetResource("NewOrderBoxToolTip", null) as System.Windows.Style;
                        toolti.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                        STOP.ToolTip = toolti;
                        combobox_OrderType.Items.Add(STOP);

                        ComboBoxItem STPLMT = new ComboBoxItem();
                        STPLMT.Tag = "400";
                        STPLMT.Content = Func.GetResource("NewOrderBox.k06.4", "STPLMT").ToString();
                        STPLMT.Foreground = System.Windows.Media.Brushes.Red;
                        System.Windows.Controls.ToolTip toolti1 = new System.Windows.Controls.ToolTip();
                        toolti1.Style = Func.GetResource("NewOrderBoxToolTip", null) as System.Windows.Style;
                        toolti1.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                        STPLMT.ToolTip = toolti1;
                        combobox_OrderType.Items.Add(STPLMT);

                        // The "+" item reveals the local items; RestoreOrderTypeOption shows it again.
                        ComboBoxItem more = new ComboBoxItem { Tag = "+", Content = "+" };
                        more.PreviewMouseUp += ComboBoxItem_PreviewMouseUp;
                        combobox_OrderType.Items.Add(more);

                        // The local items make the count at least two, so this check always
                        // passes. When ordertype is 2, LIMIT (tag "2") is chosen if the broker
                        // offers it, else the first item.
                        if (combobox_OrderType.Items.Count > 0)
                        {
                            if (this.ordertype == 2)
                            {
                                combobox_OrderType.SelectedItem = combobox_OrderType.Items.Cast<ComboBoxItem>().FirstOrDefault(c => "2".Equals(c.Tag)) ?? combobox_OrderType.Items[0];
                            }
                            else
                            {
                                combobox_OrderType.SelectedIndex = 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
                    }
                    // This call sits outside the inner try, so the order-type and time-in-force
                    // setup still runs after a failure while filling the list.
                    SetOrderTypeAndTimeInForce();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Receives framework broadcasts and acts on two groups: "NewOrderBox_ChangeSymbol" carries
        /// a string array of symbol and side, and "NewOrderBox_ChangeAccount" carries a list of
        /// broker id and account. Other groups are ignored, and any exception, including a MsgData
        /// of the wrong type, is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "NewOrderBox_ChangeSymbol")
                {
                    string[] msg = ((string[])MsgData);
                    string symbol = msg[0];
                    int side = 1;
                    int.TryParse(msg[1], out side);

                    // Only a different symbol triggers unsubscribing and a new OrderBoxData that
                    // keeps account, account name, broker and quantity. Rebinding DataContext
                    // points the bindings at the new object before subsymbol subscribes it. Side
                    // and position quantities are refreshed even when the symbol is unchanged.
                    if (orderData.Symbol != symbol)
                    {
                        UnSubProduct();
                        UnSubAll();
                        orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, orderData.Qty);
                        this.DataContext = orderData;

                        subsymbol();

                        ShowHideIceberg();
                    }
                    m_side = side;
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                    // Positions are keyed "broker-account". The first entry with the order's
                    // symbol supplies TQty and YQty, otherwise both stay 0, and ToList makes the
                    // loop run over a snapshot of the list.
                    if (dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                    {
                        foreach (var item in dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                        {
                            if (item.Symbol == orderData.Symbol)
                            {
                                orderData.TQty = item.TQty;
                                orderData.YQty = item.YQty;
                                break;
                            }
                        }
                    }
                }
                else if (Group.ToString() == "NewOrderBox_ChangeAccount")
                {
                    // The account change is ignored only when both the account lock and the symbol
                    // lock are set; with just one set, it still applies.
                    if (acclock == true && symbollock == true)
                    {
                        return;
                    }
                    // list[0] and list[1] are taken as broker id and account. UpdatePositionQty
                    // then reloads the quantities, and UpdateComboboxAccount reselects the combo
                    // box.
                    List<string> list = MsgData as List<string>;
                    m_brokerid = list[0];
                    m_account = list[1];
                    UpdatePositionQty(m_brokerid + "-" + m_account);
                    UpdateComboboxAccount();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Points orderData at the account or account group named by broker_acc ("broker-account")
        /// and sets TQty and YQty for the current symbol. accountMap is checked first, so a key in
        /// both maps is treated as a single account, which takes the first matching position. A
        /// group sums every matching entry across the member accounts listed in accountGroupDetail;
        /// for example, members holding TQty 3 and 5 give 8. A key found in neither map leaves
        /// orderData unchanged.
        /// </summary>
        public void UpdatePositionQty(string broker_acc)
        {
            if (accountMap.ContainsKey(broker_acc))
            {
                orderData.Account = accountMap[broker_acc].Account;
                orderData.AccountName = accountMap[broker_acc].AccountName;
                orderData.BrokerID = accountMap[broker_acc].BrokerID;
                orderData.TQty = 0;
                orderData.YQty = 0;
                if (dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                {
                    foreach (var item in dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                    {
                        if (item.Symbol == orderData.Symbol)
                        {
                            orderData.TQty = item.TQty;
                            orderData.YQty = item.YQty;
                            return;
                        }
                    }
                }
            }
            else
            {
                if (accountGroupMap.ContainsKey(broker_acc))
                {
                    orderData.Account = accountGroupMap[broker_acc].Account;
                    orderData.AccountName = accountGroupMap[broker_acc].AccountName;
                    orderData.BrokerID = accountGroupMap[broker_acc].BrokerID;
                    int TQty = 0;
                    int YQty = 0;
                    if (accountGroupDetail.ContainsKey(broker_acc))
                    {
                        foreach (var item_acc in accountGroupDetail[broker_acc])
                        {
                            if (dict_position.ContainsKey(item_acc))
                            {
                                foreach (var item_sym in dict_position[item_acc].ToList())
                                {
                                    if (item_sym.Symbol == orderData.Symbol)
                                    {
                                        TQty += item_sym.TQty;
                                        YQty += item_sym.YQty;
                                    }
                                }
                            }
                        }
                    }
                    orderData.TQty = TQty;
                    orderData.YQty = YQty;
                }
            }
        }

        /// <summary>
        /// Returns the order-type list to its collapsed state: the "+" item is shown and the local
        /// entries tagged "300" and "400" are hidden, while broker-supplied items keep their
        /// current visibility. Every item needs a non-null Tag, which GetOrderTypeMatrix ensures by
        /// adding only tagged items.
        /// </summary>
        public void RestoreOrderTypeOption()
        {
            try
            {
                foreach (ComboBoxItem orderType in combobox_OrderType.Items)
                {
                    string type = orderType.Tag.ToString();
                    if (type == "+")
                    {
                        orderType.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        if (type == "300" || type == "400")
                        {
                            orderType.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }

        }

        /// <summary>
        /// Blanks bid and ask levels 1 to 4 of fiveData: prices become empty strings and volumes
        /// become zero.
        /// </summary>
        public void ClearFiveData()
        {
            fiveData.Bid1 = "";
            fiveData.Bid2 = "";
            fiveData.Bid3 = "";
            fiveData.Bid4 = "";
            fiveData.Ask1 = "";
            fiveData.Ask2 = "";
            fiveData.Ask3 = "";
            fiveData.Ask4 = "";
            fiveData.BidVolume1 = 0;
            fiveData.BidVolume2 = 0;
            fiveData.BidVolume3 = 0;
            fiveData.BidVolume4 = 0;
            fiveData.AskVolume1 = 0;
            fiveData.AskVolume2 = 0;
            fiveData.AskVolume3 = 0;
            fiveData.AskVolume4 = 0;
        }

        /// <summary>
        /// 清空下单数据
        /// </summary>
        public void ClearData()
        {
            try
            {
                // The quantity minimum goes back to 1, and a blank OrderBoxData with side 1 and
                // quantity 1 becomes the DataContext, so the bound fields empty out together.
                this.intUpDown_qty.Minimum = 1;
                orderData = new OrderBoxData("", "", "", "", 1, 1);
                this.DataContext = orderData;
                m_orderType = 0;
                m_side = 0;
                // A new SymbolData is bound to grid_quote, so the old quote object is no longer
                // shown; its text fields get a single space rather than empty text.
                symbolData = new SymbolData();
                symbolData.Open = " ";
                symbolData.High = " ";
                symbolData.Low = " ";
                symbolData.Volume = " ";
                symbolData.Change = " ";
                symbolData.ChangePercent = " ";
                symbolData.Bid = " ";
                symbolData.Ask = " ";
                symbolData.BidVolume = " ";
                symbolData.AskVolume = " ";
                symbolData.Mid = " ";
                // An empty m_end_date makes OnServerTimeDiff skip its recount until subsymbol sets
                // a new expiry, and collapsing all three panels hides the expiry banner and any
                // other message.
                m_end_date = "";
                m_left_day = 0;
                m_delta = "";
                symbolData.LeftDay = m_left_day;
                grid_msg.Visibility = System.Windows.Visibility.Collapsed;
                stackPanel_msg1.Visibility = System.Windows.Visibility.Collapsed;
                stackPanel_msg2.Visibility = System.Windows.Visibility.Collapsed;
                grid_quote.DataContext = symbolData;
                // An empty symbol_underlying makes subsymbol skip the underlying subscription
                // until a new value is set.
                symbol_underlying = "";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Filters combobox_account to the accounts and groups present in accountMap or
        /// accountGroupMap, then selects the item matching m_brokerid and m_account. The selection
        /// is cleared first unless a lock is set, and it is cleared anyway at the end when no
        /// visible item matches, including when m_account is empty.
        /// </summary>
        private void UpdateComboboxAccount(string type = "")
        {
            try
            {
                if (!acclock && !symbollock)
                {
                    combobox_account.SelectedIndex = -1;
                }
                foreach (var item in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    // Item tags use the same "broker-account" key as the maps; unknown items are
                    // collapsed rather than removed, so they reappear on a later call once the
                    // maps contain them.
                    if (!accountMap.ContainsKey(item.Tag.ToString()) && !accountGroupMap.ContainsKey(item.Tag.ToString()))
                    {
                        item.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        item.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                bool isempty = true;
                if (m_account != "")
                {
                    foreach (var item in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        // Only a visible item can be selected; if several items matched, the last
                        // one stays selected.
                        if (item.Tag.ToString() == m_brokerid + "-" + m_account && item.Visibility == Visibility.Visible)
                        {
                            combobox_account.SelectedItem = item;
                            isempty = false;
                        }
                    }
                }

                if (isempty)
                {
                    combobox_account.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace, LogStatus.ERROR);
            }
        }
    }
}
