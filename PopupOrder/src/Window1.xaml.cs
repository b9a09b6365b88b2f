/*
 * Popup order ticket. A PlaceOrder framework event passes a string array; SetOrderData turns it
 * into a dot-joined contract key in orderID, subscribes real-time quotes for it and fills the
 * form, and the window is shown modally. Quote callbacks rewrite the five list rows with limit,
 * ask, last and bid prices, and picking a row copies its price into the price box. Trade callbacks
 * track the link and rebuild accountMap and the account combo box. The order button builds a stock
 * or futures order from orderID, the form and the chosen account, sends it and closes; closing
 * hides the window, drops the subscription and clears the ticket state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace PopupOrder
{
    /// <summary>
    /// Window1.xaml 的互動邏輯
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Keyed by position 0..n-1 in the trade API's account list. The combo box is filled in the
        /// same order, so its SelectedIndex is used directly as a key here.
        /// </summary>
        private Dictionary<int, ADIAccount> accountMap = new Dictionary<int, ADIAccount>();
        /// <summary>
        /// Five rows bound to listBox1: upper limit, ask, last trade, bid and lower limit, in that
        /// order. UpdateQuote and SetOrderData write them by index.
        /// </summary>
        private ObservableCollection<ListBox1Data> _DataList1 = new ObservableCollection<ListBox1Data>();
        /// <summary>
        /// While false, OnClosing cancels the close and only hides the window, so the next
        /// PlaceOrder message can show it again.
        /// </summary>
        public bool bClosing = false;
        private TCQuoteAPIEx QuoteAPI;
        private CTCTradeAPIEx TradeAPI;

        /// <summary>
        /// Bit flags for Connect: QUOTE and TRADE combine, and ALL (3) connects both.
        /// </summary>
        private const Int32 QUOTE = 1;
        private const Int32 TRADE = 2;
        private const Int32 ALL = QUOTE | TRADE;
        /// <summary>
        /// Prices travel as integers scaled by 10^10; dividing or multiplying by this converts to
        /// and from the decimal shown in the form.
        /// </summary>
        private const double factor = 10000000000.0;

        /// <summary>
        /// Dot-joined contract key of the open ticket, empty when there is none. SubQuote reads it
        /// as the contract to drop, and OrderButton_Click splits it back into its parts.
        /// </summary>
        private string orderID = "";
        /// <summary>
        /// Security type of the open ticket: 1 stock, 2 future, 3 option, matching the quote
        /// handler's cases.
        /// </summary>
        private Int32 nSecurityType = -1;

        /// <summary>
        /// Changed only by the command-message callbacks; SetOrderData and OrderButton_Click start
        /// a connect while these are false.
        /// </summary>
        private Boolean isQuoteConnected = false;
        private Boolean isTradeConnected = false;

        public Window1()
        {
            this.InitializeComponent();
            // Needs the host's main window to exist, since the popup copies its icon.
            this.Icon = Application.Current.MainWindow.Icon; //同步 Icon

            // The rows are created once here; later code only replaces their ListItem text.
            for (Int32 i = 0; i < 5; i++)
            {
                this._DataList1.Add(new ListBox1Data());
            }

            this._DataList1[0].ListItem = I4Framework.Func.GetResource("Popup.order01").ToString();
            this._DataList1[1].ListItem = I4Framework.Func.GetResource("Popup.order02").ToString();
            this._DataList1[2].ListItem = I4Framework.Func.GetResource("Popup.order03").ToString();
            this._DataList1[3].ListItem = I4Framework.Func.GetResource("Popup.order04").ToString();
            this._DataList1[4].ListItem = I4Framework.Func.GetResource("Popup.order05").ToString();
            this.listBox1.ItemsSource = this._DataList1;

            // After registering, PlaceOrder messages reach OnFrameworkMessageEx.
            I4Framework.Func.RegisterMessage(this, Defines.GROUP_PLACE_ORDER, false);
        }

        /// <summary>
        /// The host calls this at each start-up status. Both windows are made, hidden, before the
        /// page exists: their constructors register the message groups they answer.
        /// </summary>
        public static void I4EventInitialize(I4Framework.I4EventArgs i4e)
        {
            if (i4e.Status == Define.Status.ComponentsReady)
            {
                new Window1();
                new Window2();
            }
        }

        /// <summary>
        /// The APIs are made on the first show; the connect then subscribes the requested contract
        /// and fills the accounts.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached before Connect runs, so the connected message (code 1) reaches
            // QuoteAPI_OnCommandMsg, which then subscribes any contract SetOrderData already
            // stored.
            this.QuoteAPI = Quote.GetQuoteAPI();
            this.QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            this.QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            this.TradeAPI = TCoreAPI.Trade.GetTradeAPI();
            this.TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
            this.TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            Connect(ALL);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Unless bClosing is set the close is cancelled. Either way the window is hidden, the
            // subscription for orderID is dropped (the empty symbol subscribes nothing), and the
            // ticket state is cleared.
            e.Cancel = !this.bClosing;
            this.Hide();
            this.SubQuote(0, "", "", true);

            this.orderID = "";
            // Reset to 0 rather than the initial -1; OrderButton_Click builds no order for either.
            this.nSecurityType = 0;
        }

        private void Connect(Int32 connectType)
        {
            try
            {
                // connectType != TRADE holds for QUOTE and ALL. The null checks make this a no-op
                // until Window_Loaded has created the APIs, and any exception is swallowed, so
                // connection state changes only through the callbacks.
                if (connectType != TRADE && this.QuoteAPI != null)
                {
                    Quote.Connect(this.QuoteAPI, 0);
                }

                if (connectType != QUOTE && this.TradeAPI != null)
                {
                    this.TradeAPI.SetAccountSubscriptionLevel(3);
                    TCoreAPI.Trade.Connect(this.TradeAPI, 0);
                }
            }
            catch (Exception)
            {
            }
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Only EVENT messages of the PlaceOrder group open the ticket. A payload that is not a
            // string array still opens it, with the rows reset and the form left as it was.
            if ((Group as string) == Defines.GROUP_PLACE_ORDER && (MsgType == I4Framework.Define.MessageType.EVENT))
            {
                SetOrderData(MsgData as string[]);
                ShowDialog();
            }

        }
        #region 

        /// <summary>
        /// Reads the PlaceOrder array: [0] security type, [1] and [2] the key parts
        /// OrderButton_Click uses as exchange and security, [3] passed to SubQuote as the name, [4]
        /// a third part (the futures month), [5] and [6] two more parts for type 3, [7] side text,
        /// [8] scaled price, optional [9] quantity and [10] account text. Fewer than nine entries,
        /// another type or a missing part returns with only the rows reset.
        /// </summary>
        public void SetOrderData(string[] myData)
        {
            //重設提示功能
            _DataList1[0].ListItem = I4Framework.Func.GetResource("Popup.order01").ToString();
            _DataList1[1].ListItem = I4Framework.Func.GetResource("Popup.order02").ToString();
            _DataList1[2].ListItem = I4Framework.Func.GetResource("Popup.order03").ToString();
            _DataList1[3].ListItem = I4Framework.Func.GetResource("Popup.order04").ToString();
            _DataList1[4].ListItem = I4Framework.Func.GetResource("Popup.order05").ToString();

            // The rows were reset above, so even a rejected payload clears the previous contract's
            // prices.
            if (myData == null || myData.GetLength(0) < 9) { return; }

            var ContractStr = string.Empty;
            var bQuoteExchange_Before20160118 = myData[3];

            // This local hides the field until it is copied at the end of the method.
            var nSecurityType = Convert.ToInt32(myData[0]);
            if ((nSecurityType == 1) &&
                (myData[1] != null) && (myData[2] != null))
            {
                // Type 1 joins two parts, e.g. [1]="X", [2]="Y" gives "X.Y"; type 2 adds [4] for
                // three parts and type 3 adds [4], [5] and [6] for five.
                ContractStr = $"{myData[1]}.{myData[2]}";
            }
            else if ((nSecurityType == 2) &&
                (myData[1] != null) && (myData[2] != null) && (myData[4] != null))
            {
                ContractStr = $"{myData[1]}.{myData[2]}.{myData[4]}";
            }
            else if ((nSecurityType == 3) && (myData[1] != null) && (myData[2] != null)
                && (myData[4] != null) && (myData[5] != null) && (myData[6] != null))
            {
                ContractStr = $"{myData[1]}.{myData[2]}.{myData[4]}.{myData[5]}.{myData[6]}";
            }
            else { return; }

            // With quotes up the subscription is switched now; otherwise a connect is started and
            // QuoteAPI_OnCommandMsg subscribes orderID once code 1 arrives. Before Window_Loaded
            // has run QuoteAPI is null and both paths do nothing.
            if (this.isQuoteConnected)
            {
                SubQuote((int)nSecurityType, ContractStr, bQuoteExchange_Before20160118, true);
            }
            else
            {
                Connect(QUOTE);
            }

            // Stored only after SubQuote, which needs orderID to still hold the previous key so it
            // can unsubscribe it.
            this.orderID = ContractStr;
            this.nSecurityType = nSecurityType;

            // Queued on the window's dispatcher so the controls are set on the UI thread, whatever
            // thread delivered the message.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                 {
                     this.ContractText.Text = this.orderID;

                     if (myData[8] != null)
                     {
                         // The incoming price is scaled by 10^10, so "123450000000" fills in 12.345.
                         var price = Convert.ToDouble(myData[8]) / factor;
                         this.PriceBox.Text = $"{price:0.##########}";
                     }

                     // A quantity of 0 leaves the box as it was; the text is checked as an Int16
                     // but written as given.
                     if ((myData.GetLength(0) >= 10) && (myData[9] != null) &&(Convert.ToInt16(myData[9])!=0))
                     {
                         this.QtyBox.Text = myData[9];
                     }

                     if ((myData.GetLength(0) >= 11) && (myData[10] != null))
                     {
                         // [10] must equal a combo item's text, "BrokerID Account AccountName". No
                         // match gives -1, which clears the selection, so OrderButton_Click sends
                         // nothing until an account is picked.
                         var index = this.AccountComboBox.Items.IndexOf(myData[10]);
                         this.AccountComboBox.SelectedIndex = index;
                     }

                     // The side is set opposite to [7]: "Buy" checks Sell and "Sell" checks Buy;
                     // any other text leaves both radios unchanged.
                     if (myData[7] != null)
                     {
                         if (myData[7] == "Buy")
                         {
                             this.RadioBuy.IsChecked = false;
                             this.RadioSell.IsChecked = true;
                         }
                         else if (myData[7] == "Sell")
                         {
                             this.RadioBuy.IsChecked = true;
                             this.RadioSell.IsChecked = false;
                         }
                     }
                 }));
        }
        #endregion

        private void TradeAPI_OnCommandMsg(Int32 MsgType, Int32 MsgCode, String MsgString)
        {
            // Only type 2 messages count; code 0 marks the trade link down, code 1 up, and other
            // codes change nothing.
            if (MsgType != TRADE)
            {
                return;
            }

            switch (MsgCode)
            {
                case 0:
                    this.isTradeConnected = false;
                    break;
                case 1:
                    this.isTradeConnected = true;
                    break;
                default:
                    break;
            }

        }

        private void TradeAPI_OnAccountUpdate(Int32 dataType, String AccMask,Int32 itemCount)
        {
            if (dataType != 1) //DTA_CompleteData = 1, //常數表
                return;

            try
            {
                // Each complete update replaces the whole map with keys 0..itemCount-1, so the
                // keys follow the API's account order.
                this.accountMap.Clear();

                for (Int32 index = 0; index < itemCount; index++)
                {
                    var account = new ADIAccount();
                    this.TradeAPI.GetAccountData(1, index, "", account);
                    this.accountMap.Add(index, account);
                }

                // The combo box is rebuilt from the map in key order, so item i is account i.
                this.Dispatcher.BeginInvoke(
                 System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                 {
                     try
                     {
                         this.AccountComboBox.Items.Clear();
                         for (Int32 index = 0; index < this.accountMap.Count; index++)
                         {
                             if (this.accountMap.ContainsKey(index))
                             {
                                 var account = this.accountMap[index];
                                 var item = $"{account.BrokerID} {account.Account} {account.AccountName}";
                                 this.AccountComboBox.Items.Add(item);
                             }

                         }
                         // Selecting the first account replaces any account chosen earlier by
                         // SetOrderData's [10].
                         if (this.AccountComboBox.Items.Count > 0)
                             this.AccountComboBox.SelectedIndex = 0;
                     }
                     catch (Exception)
                     {
                     }
                 }));

            }
            catch (Exception)
            {
            }
        }

        #region API
        private void QuoteAPI_OnCommandMsg(Int32 MsgType, Int32 MsgCode, String MsgString)
        {
           
            try
            {

                // Quote connection state comes from type 2 messages: code 0 down, code 1 up.
                if (MsgType == 2)
                {

                    switch (MsgCode)
                    {
                        case 0: //0:	斷線
                            this.isQuoteConnected = false;
                            break;
                        case 1: //1:	已經連線
                            this.isQuoteConnected = true;
                            // A contract stored while disconnected is subscribed now with bUnSub
                            // false, so nothing is dropped first.
                            if (this.orderID != String.Empty)
                            {
                                SubQuote(this.nSecurityType, this.orderID, " ", false);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void QuoteAPI_OnQuoteData(Int32 SecurityType, Int32 DataType, Object QuoteData)
        {
            // Only data type 1 is handled. No check compares the quote's Security with orderID, so
            // any quote this API instance delivers rewrites the rows.
            if (!(DataType == 1))
            {
                return;
            }
            // The security type picks the class to cast to: 1 stock, 3 option, 2 future; all three
            // pass the same fields to UpdateQuote, and other types are ignored.
            if (SecurityType == 1)
            {
                var stock = (QuoteDataStock)QuoteData;
                this.UpdateQuote(stock.Security, stock.ReferencePrice, stock.TradingPrice, stock.Bid, stock.BidVolume, stock.Ask, stock.AskVolume, stock.UpperLimitPrice, stock.LowerLimitPrice);

            }
            else if (SecurityType == 3)
            {
                var option = (QuoteDataOption)QuoteData;
                this.UpdateQuote(option.Security, option.ReferencePrice, option.TradingPrice, option.Bid, option.BidVolume, option.Ask, option.AskVolume, option.UpperLimitPrice, option.LowerLimitPrice);

            }
            else if (SecurityType == 2)
            {
                var future = (QuoteDataFuture)QuoteData;
                this.UpdateQuote(future.Security, future.ReferencePrice, future.TradingPrice, future.Bid, future.BidVolume, future.Ask, future.AskVolume, future.UpperLimitPrice, future.LowerLimitPrice);

            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Rewrites the five rows on the dispatcher as "label price", with " / volume" after ask
        /// and bid. A price of zero or less leaves its row as the bare label, which
        /// ListBox1_SelectionChanged then skips. E.g. Ask 123450000000 with AskVolume 10 gives
        /// "label 12.345 / 10".
        /// </summary>
        private void UpdateQuote(String Security, Int64 ReferencePrice, Int64 TradingPrice, Int64 Bid, Int32 BidVolume, Int64 Ask, Int32 AskVolume, Int64 UpperLimitPrice, Int64 LowerLimitPrice)
        {
            this.Dispatcher.BeginInvoke(
                 System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                 {
                     try
                     {
                         // The 0.########## format drops trailing zeros, so 123450000000 / 10^10
                         // prints 12.345.
                         var referencePriceStr = $"{ReferencePrice / factor:0.##########}";
                         var upperPriceStr = $"{UpperLimitPrice / factor:0.##########}";
                         var lowerPriceStr = $"{LowerLimitPrice / factor:0.##########}";
                         var tradePriceStr = $"{TradingPrice / factor:0.##########}";
                         var askPriceStr = $"{Ask / factor:0.##########}";
                         var bidPriceStr = $"{Bid / factor:0.##########}";

                         if (UpperLimitPrice <= 0)
                         {
                             this._DataList1[0].ListItem = I4Framework.Func.GetResource("Popup.order01").ToString();
                         }
                         else
                         {
                             this._DataList1[0].ListItem = $"{I4Framework.Func.GetResource("Popup.order01").ToString()} {upperPriceStr}";
                         }

                         if (Ask <= 0)
                         {
                             this._DataList1[1].ListItem = I4Framework.Func.GetResource("Popup.order02").ToString();
                         }
                         else
                         {
                             this._DataList1[1].ListItem = $"{I4Framework.Func.GetResource("Popup.order02").ToString()} {askPriceStr} / {AskVolume}";
                         }

                         if (TradingPrice <= 0)
                         {
                             this._DataList1[2].ListItem = I4Framework.Func.GetResource("Popup.order03").ToString();
                         }
                         else
                         {
                             this._DataList1[2].ListItem = $"{I4Framework.Func.GetResource("Popup.order03").ToString()} {tradePriceStr}";
                         }

                         if (Bid <= 0)
                         {
                             this._DataList1[3].ListItem = I4Framework.Func.GetResource("Popup.order04").ToString();
                         }
                         else
                         {
                             this._DataList1[3].ListItem = $"{I4Framework.Func.GetResource("Popup.order04").ToString()} {bidPriceStr} / {BidVolume}";
                         }

                         if (LowerLimitPrice <= 0)
                         {
                             this._DataList1[4].ListItem = I4Framework.Func.GetResource("Popup.order05").ToString();
                         }
                         else
                         {
                             this._DataList1[4].ListItem = $"{I4Framework.Func.GetResource("Popup.order05").ToString()} {lowerPriceStr}";
                         }

                     }
                     catch (Exception)
                     {
                     }
                 }));
                


        }

        #endregion

        #region 讀取資料

        private void OrderButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.isTradeConnected)
            {
                Connect(TRADE);
            }

            // For both order kinds objects[0] is the exchange and objects[1] the security; futures
            // also read objects[2] as the month.
            var objects = this.orderID.Split('.');

            // Without a complete account list or a selected account no order is sent; the connect
            // started above has not delivered accounts yet.
            if (!this.accountMap.ContainsKey(this.AccountComboBox.SelectedIndex))
                return;

            var account = this.accountMap[this.AccountComboBox.SelectedIndex];

            // An empty or unreadable price or quantity sends nothing either.
            if (!double.TryParse(this.PriceBox.Text, out double price) || !Int32.TryParse(this.QtyBox.Text, out Int32 qty))
                return;

            // Stock order: time in force 0 and order type 2. With neither side checked nothing is
            // sent and the window stays open.
            if (this.nSecurityType == 1)
            {
                var nop = new NOPStock();
                nop.Exchange = objects[0];
                nop.Security = objects[1];
                nop.BrokerID = account.BrokerID;
                nop.Account = account.Account;
                // The price box value is scaled by 10^10 and rounded, e.g. 12.345 becomes
                // "123450000000".
                nop.Price = ((Int64)Math.Round(price * factor)).ToString();
                nop.OrderQty = qty;
                if ((bool)this.RadioBuy.IsChecked)
                {
                    nop.Side = 1;
                }
                else if ((bool)this.RadioSell.IsChecked)
                {
                    nop.Side = 2;
                }
                else
                {
                    return;
                }

                nop.TimeInForce = 0;
                nop.OrderType = 2;
                nop.Strategy = I4Framework.Func.GetResource("Popup.Order.Strategy").ToString();
                var timestamp = DateTime.Now;
                var seed = new Random();
                // The key is the current tick count followed by a number from 10 to 98, since
                // Random.Next excludes its upper bound.
                nop.UserKey1 = $"Quote.Popup.Order [Key={timestamp.Ticks}{seed.Next(10, 99).ToString()}] [Order=]";
                nop.UserKey2 = I4Framework.Func.GetResource("App.Name").ToString();

                // Sent as kind 1 for stocks; Close then runs OnClosing, which hides the window and
                // drops the quote subscription.
                this.TradeAPI.NewOrder(1, nop);
                this.Close();
            }
            else if (nSecurityType == 2)
            {
                // Futures order: adds the month from the key's third part and uses time in force
                // 1.
                var nop = new NOPFutOpt();
                nop.Exchange = objects[0];
                nop.Security = objects[1];
                nop.BrokerID = account.BrokerID;
                nop.Account = account.Account;
                nop.Month = objects[2];
                nop.Price = ((Int64)Math.Round(price * factor)).ToString();
                nop.OrderQty = qty;
                if ((bool)this.RadioBuy.IsChecked)
                {
                    nop.Side = 1;
                }
                else if ((bool)this.RadioSell.IsChecked)
                {
                    nop.Side = 2;
                }
                else
                {
                    return;
                }

                nop.TimeInForce = 1;
                nop.OrderType = 2;
                // PositionEffect stays 0 unless one of the two close radios is checked.
                nop.PositionEffect = 0; //開倉
                if ((bool)this.RadioCloseToday.IsChecked)
                {
                    nop.PositionEffect = 3;//當沖
                }
                else if ((bool)this.RadioCloseYesterday.IsChecked)
                {
                    nop.PositionEffect = 1;//平倉
                }

                nop.Strategy = I4Framework.Func.GetResource("Popup.Order.Strategy").ToString();
                var datetime1970 = DateTime.Now;
                var seed = new Random();
                // This UserKey1 also records the order's fields, with Price and Qty as typed in
                // the boxes rather than the scaled values.
                nop.UserKey1 = $"Quote.Popup.Order [Key={datetime1970.Ticks}{seed.Next(10, 99).ToString()}] [Broker={nop.BrokerID};Account={nop.Account};Symbol={this.orderID};Price={this.PriceBox.Text};Qty={this.QtyBox.Text};BuySell={nop.Side};TimeInForce={nop.TimeInForce};OrderType={nop.OrderType};PositionEffect={nop.PositionEffect};]";
                nop.UserKey2 = I4Framework.Func.GetResource("App.Name").ToString();

                // Sent as kind 2 for futures, then the window closes the same way as for stocks.
                this.TradeAPI.NewOrder(2, nop);
                this.Close();
            }
        }
        #endregion

        /// <summary>
        /// As Window2's: drops the current contract (orderID) when bUnSub is set and subscribes
        /// strSymbol; the contract already current is left as it is.
        /// </summary>
        private void SubQuote(int nType, string strSymbol, string strName, bool bUnSub)
        {
            // Nothing happens before Window_Loaded has created QuoteAPI.
            if (this.QuoteAPI == null) return;

            // With bUnSub set, asking for the contract already held returns here, so it is neither
            // dropped nor subscribed again. With bUnSub clear, as on reconnect, the same symbol is
            // subscribed anew.
            if (bUnSub && !string.IsNullOrEmpty(this.orderID) && this.orderID == strSymbol)
                return;

            try
            {
                // The old contract is dropped before the new one is added; an exception skips the
                // remaining call silently.
                if (bUnSub && !string.IsNullOrEmpty(this.orderID))
                    Quote.UnSubSymbol(this.QuoteAPI, (int)Quote.DataType.RealTime, this.orderID);

                // An empty symbol only unsubscribes, which is how closing clears the feed.
                if (strSymbol != string.Empty)
                    Quote.SubSymbol(this.QuoteAPI, (int)Quote.DataType.RealTime, strSymbol);
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Same steps as OnClosing, but the close is cancelled regardless of bClosing.
            e.Cancel = true;
            this.Hide();
            this.SubQuote(0, "", "", true);
            orderID = "";
            nSecurityType = 0;
        }

        private void ListBox1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Picking a row that is already selected raises no SelectionChanged, so it does not
            // fill the box again.
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as ListBox1Data;
                if (item != null)
                {
                    // The row text is split on spaces and the second token taken, so "label 12.345
                    // / 10" fills 12.345. This relies on the label holding no space; a bare label
                    // gives one token and fills nothing.
                    var data = item.ListItem.Split(' ');
                    if (data.Count() < 2) return; //沒價格不做填入動作
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            PriceBox.Text = data[1];
                        }
                        catch (Exception)
                        {
                        }
                    }));
                }
            }
        }
    }
}
