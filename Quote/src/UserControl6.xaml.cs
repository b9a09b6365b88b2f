/*
 * Shows a live order-book ladder and the latest trades for one symbol at a time, and turns clicks
 * on the ladder into order requests. A symbol arrives by framework message or drag-and-drop and is
 * joined into a dot-separated id. SubQuote, run on a worker thread, swaps the quote and
 * time-and-sales subscriptions. The quote API's event handlers then queue all changes to the bound
 * rows and labels through the Dispatcher. The fields strLastSubSymbol, nLastSymbolType and
 * bUpdateName carry the current subscription between these paths: data of another security type is
 * dropped, and the first quote after a change sets the name and recentres the grid. Connect must
 * have run, and the command event must have reported a connection, before a symbol change
 * subscribes anything; BoxItem is a separate display record for a symbol.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System;
using System.Linq;

using System.Threading;

using I4Framework;
using I4Framework.Define;
using I4Framework.Utilities;




namespace Quote
{
    /// <summary>
    /// Display record for one symbol; ShowName is the composed text, the other properties hold the
    /// constructor arguments unchanged.
    /// </summary>
    public class BoxItem
    {
        public BoxItem()
        {
        }
        /// <summary>
        /// Builds ShowName from key name and exchange, e.g. keyname "ABC" with exchange "X" gives
        /// "ABC (X)"; a symbol ending in ".HOT" gets a third bracket holding the Custom.k15
        /// resource text. symbol must not be null, since EndsWith is called on it.
        /// </summary>
        public BoxItem(string symbol, string security, string name, string exchange, string keyname)
        {
            Symbol = symbol;
            Security = security;
            Name = name;
            Exchange = exchange;
            KeyName = keyname;

            // 試算連續月
            if (symbol.EndsWith(".HOT"))
            {
                ShowName = string.Format("{0} ({1}) ({2})", keyname, exchange, Func.GetResource("Custom.k15", "HOT"));
            }
            else
            {
                ShowName = string.Format("{0} ({1})", keyname, exchange);
            }
        }
        /// <summary>
        /// Reads as an empty string in every case and discards any value assigned to it.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }
        public string Symbol { get; set; }
        public string Security { get; set; }
        public string Name { get; set; }
        public string Exchange { get; set; }
        public string KeyName { get; set; }
        public string ShowName { get; set; }
    }

    /// <summary>
    /// 五檔報價
    /// </summary>
    [System.ComponentModel.Description("五檔報價")]
    public partial class UserControl6 : UserControl
    {
        /// <summary>
        /// COM quote object, null until Connect's worker thread fetches it; SubQuote returns
        /// without doing anything while it is null.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;

        /// <summary>
        /// API prices are integers scaled by 1e10: dividing gives the display value, e.g.
        /// 1234500000000 / 1e10 = 123.45, and the order path multiplies back by the same factor.
        /// </summary>
        const double factor = 1e10;

        /// <summary>
        /// Security type of the current subscription; -1 matches no type, so QuoteAPI_OnQuoteData
        /// drops everything until the first subscription sets it.
        /// </summary>
        int nLastSymbolType = -1;
        /// <summary>
        /// Dot-joined id of the subscribed symbol, e.g. "EX.CODE" for a stock. It starts null
        /// rather than "", and SubQuote's comparison treats null as different from any new symbol,
        /// so the first subscription goes through.
        /// </summary>
        string strLastSubSymbol;
        /// <summary>
        /// Name sent as entry [3] of order requests; set from the caller's name on subscribe, then
        /// replaced by the API's SecurityName when the first quote arrives.
        /// </summary>
        string strLastSymbolName;
        /// <summary>
        /// Price levels shown per side; the ladder holds twice this many rows, and it stays 1
        /// unless the resource gives a value from 1 to 10.
        /// </summary>
        int nBidAskCount = 1;

        /// <summary>
        /// Written only by QuoteAPI_OnCommandMsg; while false, symbol changes start a connection
        /// instead of subscribing.
        /// </summary>
        bool isConnected = false;

        /// <summary>
        /// Ladder rows, built once in the constructor: the first nBidAskCount are ask rows and the
        /// rest bid rows. Later code only rewrites their contents, never their number or order.
        /// </summary>
        private ObservableCollection<BidAskData> _BidAskList = new ObservableCollection<BidAskData>();
        /// <summary>
        /// Trade rows, filled newest first by the time-and-sales branch of QuoteAPI_OnQuoteData.
        /// </summary>
        private ObservableCollection<QuoteMatchData> _QuoteMatch = new ObservableCollection<QuoteMatchData>();

        /// <summary>
        /// Set by SubQuote and cleared by the first quote of the subscribed type, so the name label
        /// update and grid recentring happen once per symbol change.
        /// </summary>
        bool bUpdateName = false;

        /// <summary>
        /// Sizes and styles the ladder from a resource and labels the five trade rows; the data
        /// itself arrives later through the quote events.
        /// </summary>
        public UserControl6()
        {
            InitializeComponent();


            // 五檔價格要顯示的個數
            var count = int.Parse((Func.GetResource("Quote.BidAskCount", null)).ToString());
            // Only 1 to 10 is accepted, e.g. 5 gives 10 ladder rows; the resource must parse as an
            // int, or int.Parse throws before the grids are bound.
            if (count > 0 && count <= 10) // 介於0~10才有效
            {
                nBidAskCount = count;
            }


            // 高亮顯示樣式
            #region "高亮顯示樣式"
            BidAskData quoteData;
            // Creates 2 × nBidAskCount rows so the ask half sits above the bid half;
            // UpdateBidAskData relies on this split at index nBidAskCount.
            for (int i = 0; i < (nBidAskCount * 2); i++)
            {
                quoteData = new BidAskData();

                // Upper rows are ask rows: their ask bar gets style "1" and the unused bid bar
                // "0"; lower bid rows get bid style "2" and ask style "0".
                if (i < nBidAskCount)
                {
                    quoteData.BidBarStyle = "0";
                    quoteData.AskBarStyle = "1";
                }
                else
                {
                    quoteData.BidBarStyle = "2";
                    quoteData.AskBarStyle = "0";
                }

                _BidAskList.Add(quoteData);
            }
            #endregion

            // Binding to the same collections that the update methods mutate, so later changes to
            // row properties show up without rebinding.
            BidAskDataGrid.ItemsSource = _BidAskList;
            MatchListDataGrid.ItemsSource = _QuoteMatch;

            // 五檔成交
            for (int i = 0; i < 5; i++)
            {
                QuoteMatchData matchData = new QuoteMatchData();
                // Each of the five trade rows gets its label from the resources Quote.match01
                // through Quote.match05 in order.
                switch (i)
                {
                    case 0:
                        matchData.Index = Func.GetResource("Quote.match01", null).ToString();
                        break;
                    case 1:
                        matchData.Index = Func.GetResource("Quote.match02", null).ToString();
                        break;
                    case 2:
                        matchData.Index = Func.GetResource("Quote.match03", null).ToString();
                        break;
                    case 3:
                        matchData.Index = Func.GetResource("Quote.match04", null).ToString();
                        break;
                    case 4:
                        matchData.Index = Func.GetResource("Quote.match05", null).ToString();
                        break;
                }
                _QuoteMatch.Add(matchData);
            }
        }


        /// <summary>
        /// 連線
        /// </summary>
        private void Connect()
        {
            // Starts only while no API object is held. The work runs on a new thread, so QuoteAPI
            // may still be null when Connect returns, and subscriptions wait until OnCommandMsg
            // reports a connection.
            if (QuoteAPI == null)
            {
                Thread thread = new Thread(() =>
                {
                    QuoteAPI = QuoteCOM.QuoteAPI;
                    if (QuoteAPI != null)
                    {
                        // Both handlers are attached before TCoreAPI.Quote.Connect is called, so
                        // events raised while connecting reach this control.
                        QuoteAPI.OnQuoteData += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData);
                        QuoteAPI.OnCommandMsg += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
                        TCoreAPI.Quote.Connect(QuoteAPI, 0);
                    }
                });
                thread.Start();
            }
        }

        /// <summary>
        /// Starts the connection and subscribes this control to the two framework message groups
        /// handled in OnFrameworkMessageEx.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Connect();

            // 註冊商品
            Func.RegisterMessage(this, "ChangeSymbol");

            // 註冊警示狀態更新
            Func.RegisterMessage(this, "UpdateAlertStatus");
        }

        /// <summary>
        /// Framework callback; only Notify messages in the ChangeSymbol and UpdateAlertStatus
        /// groups are acted on, all others fall through.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string strGroup = Group as String;

            // 商品連動
            if (strGroup == "ChangeSymbol" && MsgType == Define.MessageType.Notify)
            {
                string[] str = MsgData as string[];

                // Needs at least eight entries: [0] is parsed as the security type, [3] is the
                // name, and [1], [2], [4]–[6] form the id; a non-numeric [0] makes Convert.ToInt32
                // throw.
                if (str == null || str.GetLength(0) < 8)
                {
                    return;
                }


                string strId = string.Empty;
                string name = str[3];
                int nSecurityType = Convert.ToInt32(str[0]);
                // Id shapes: stock "[1].[2]", future "[1].[2].[4]", option "[1].[2].[4].[5].[6]";
                // any other type returns without change.
                if (nSecurityType == (int)I4Def.SecurityType.Stock)   // 現貨
                {
                    strId = string.Format("{0}.{1}", str[1], str[2]);
                }
                else if (nSecurityType == (int)I4Def.SecurityType.Future) // 期貨
                {
                    strId = string.Format("{0}.{1}.{2}", str[1], str[2], str[4]);
                }
                else if (nSecurityType == (int)I4Def.SecurityType.Option) // 選擇權
                {
                    strId = string.Format("{0}.{1}.{2}.{3}.{4}", str[1], str[2], str[4], str[5], str[6]);
                }
                else
                {
                    return;
                }


                if (isConnected)
                {
                    // SubQuote runs on its own STA thread so the message sender's thread is not
                    // held by the subscribe calls, which then queue their UI work back through the
                    // Dispatcher.
                    Thread thread = new Thread(() =>
                    {
                        SubQuote(nSecurityType, strId, name);
                    });

                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
                else
                {
                    // Not connected: only a connection is started. This symbol change is not
                    // stored, so it takes effect only if it is sent again after the connection is
                    // up.
                    Connect();
                }

                return;
            }

            // 警示狀態更新
            if (strGroup == "UpdateAlertStatus" && MsgType == Define.MessageType.Notify)
            {
                string[] strArray = MsgData as string[];

                if (strArray == null || strArray.GetLength(0) < 4)
                {
                    return;
                }


                // Acts only when entry [2] equals the subscribed id; entry [3] holds the numeric
                // status and must parse as an int.
                if (strLastSubSymbol != string.Empty && strArray[2] == strLastSubSymbol)
                {
                    var nStatus = Convert.ToInt32(strArray[3]);

                    // Hidden keeps the image's layout space, so the surrounding controls do not
                    // shift when the alert state flips.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        if (nStatus == (int)ProductAlert.OrderStatus.Enabled)
                        {
                            alertImage.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            alertImage.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }));

                }

                return;
            }
        }


        /// <summary>
        /// MsgType 2 carries connection state: code 1 sets connected, 0 sets disconnected, and
        /// other codes and types leave the flag alone; any exception is swallowed.
        /// </summary>
        void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 0:
                            isConnected = false;
                            break;
                        case 1:
                            isConnected = true;
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Accepts items dragged as "AddToPanel". Only stocks and futures are built into ids here,
        /// using C0 as the code and C1 as the name, in the same dot layout as the ChangeSymbol
        /// message.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToPanel")) //如果是拉視窗左側的商品
            {
                Data item = e.Data.GetData("AddToPanel") as Data;

                string strId = string.Empty;
                string name = item.C1;
                int nSecurityType = item.Security_Type;
                if (nSecurityType == (int)I4Def.SecurityType.Stock)   // 現貨
                {
                    strId = string.Format("{0}.{1}", item.Exchange, item.C0);
                }
                else if (nSecurityType == (int)I4Def.SecurityType.Future) // 期貨
                {
                    // Future id is exchange.code.month, e.g. "X.ABC.M" for exchange X, code ABC,
                    // month M.
                    strId = string.Format("{0}.{1}.{2}", item.Exchange, item.C0, item.Month);
                }
                else
                {
                    return;
                }

                // Same as the message path: subscribe on an STA worker when connected, otherwise
                // only start a connection and drop this drop.
                if (isConnected)
                {
                    Thread thread = new Thread(() =>
                    {
                        SubQuote(nSecurityType, strId, name);
                    });

                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
                else
                {
                    Connect();
                }
            }
        }

        /// <summary>
        /// Queued at Background so the grid has applied pending row changes; UpdateLayout then
        /// makes the rows measurable before ScrollIntoView.
        /// </summary>
        public void DataGridScrollToItem(DataGrid theGrid, object item)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                theGrid.UpdateLayout();
                theGrid.ScrollIntoView(item, null);
            }));
        }



        /// <summary>
        /// Quote event handler. It reshapes the API objects into arrays or trade rows and queues
        /// the UI updates; any exception is swallowed, so a bad packet is skipped silently.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {

                // Filters by security type only, not by symbol id.
                if (SecurityType != nLastSymbolType)
                {
                    return;
                }


                // 報價
                if (DataType == (int)I4Def.DataType.DATATYPE_QUOTE)
                {
                    switch (SecurityType)
                    {
                        case (int)I4Def.SecurityType.Stock: // 現貨
                            // The cast must match the security type, which is why the switch picks
                            // the concrete quote class per case.
                            TCQuoteWrapperAPILib.QuoteDataStock QuoteData_Stock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;

                            // 五檔
                            long[] AskPrice = { QuoteData_Stock.Ask, QuoteData_Stock.Ask1, QuoteData_Stock.Ask2, QuoteData_Stock.Ask3, QuoteData_Stock.Ask4 
                                              , QuoteData_Stock.Ask5, QuoteData_Stock.Ask6, QuoteData_Stock.Ask7, QuoteData_Stock.Ask8, QuoteData_Stock.Ask9 };
                            int[] AskVolume = { QuoteData_Stock.AskVolume, QuoteData_Stock.AskVolume1, QuoteData_Stock.AskVolume2, QuoteData_Stock.AskVolume3, QuoteData_Stock.AskVolume4
                                              , QuoteData_Stock.AskVolume5, QuoteData_Stock.AskVolume6, QuoteData_Stock.AskVolume7, QuoteData_Stock.AskVolume8, QuoteData_Stock.AskVolume9 };
                            long[] BidPrice = { QuoteData_Stock.Bid, QuoteData_Stock.Bid1, QuoteData_Stock.Bid2, QuoteData_Stock.Bid3, QuoteData_Stock.Bid4 
                                              , QuoteData_Stock.Bid5, QuoteData_Stock.Bid6, QuoteData_Stock.Bid7, QuoteData_Stock.Bid8, QuoteData_Stock.Bid9 };
                            int[] BidVolume = { QuoteData_Stock.BidVolume, QuoteData_Stock.BidVolume1, QuoteData_Stock.BidVolume2, QuoteData_Stock.BidVolume3, QuoteData_Stock.BidVolume4
                                              , QuoteData_Stock.BidVolume5, QuoteData_Stock.BidVolume6, QuoteData_Stock.BidVolume7, QuoteData_Stock.BidVolume8, QuoteData_Stock.BidVolume9 };

                            // Each array has ten levels, with the unsuffixed field at index 0;
                            // UpdateBidAskData reads only the first nBidAskCount, placing index 0
                            // next to the other side of the ladder.
                            UpdateBidAskData(QuoteData_Stock.Security,
                                 QuoteData_Stock.FilledTime,
                                 AskPrice,
                                 AskVolume,
                                 BidPrice,
                                 BidVolume,
                                 QuoteData_Stock.ReferencePrice,
                                 QuoteData_Stock.UpperLimitPrice,
                                 QuoteData_Stock.LowerLimitPrice);


                            // 商品名稱
                            if (bUpdateName)
                            {
                                // Cleared before the UI work is queued, so later quotes for the
                                // same subscription skip the name and scroll steps.
                                bUpdateName = false;

                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    strLastSymbolName = QuoteData_Stock.SecurityName;
                                    nameLabel.Content = QuoteData_Stock.SecurityName;
                                }));

                                // The middle index is the first bid row, e.g. nBidAskCount 5 gives
                                // 10 rows and index 5. The guard needs at least two levels per
                                // side.
                                if (_BidAskList.Count() > 2)
                                {
                                    var nScrollindex = _BidAskList.Count() / 2;

                                    DataGridScrollToItem(BidAskDataGrid, _BidAskList[nScrollindex]);
                                }
                            }

                            break;

                        // Same steps as the stock case, with the future quote class.
                        case (int)I4Def.SecurityType.Future: // 期貨
                            TCQuoteWrapperAPILib.QuoteDataFuture QuoteData_Future = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;

                            // 五檔
                            long[] AskPrice_F = { QuoteData_Future.Ask, QuoteData_Future.Ask1, QuoteData_Future.Ask2, QuoteData_Future.Ask3, QuoteData_Future.Ask4 
                                                , QuoteData_Future.Ask5, QuoteData_Future.Ask6, QuoteData_Future.Ask7, QuoteData_Future.Ask8, QuoteData_Future.Ask9 };
                            int[] AskVolume_F = { QuoteData_Future.AskVolume, QuoteData_Future.AskVolume1, QuoteData_Future.AskVolume2, QuoteData_Future.AskVolume3, QuoteData_Future.AskVolume4
                                                , QuoteData_Future.AskVolume5, QuoteData_Future.AskVolume6, QuoteData_Future.AskVolume7, QuoteData_Future.AskVolume8, QuoteData_Future.AskVolume9 };
                            long[] BidPrice_F = { QuoteData_Future.Bid, QuoteData_Future.Bid1, QuoteData_Future.Bid2, QuoteData_Future.Bid3, QuoteData_Future.Bid4 
                                                , QuoteData_Future.Bid5, QuoteData_Future.Bid6, QuoteData_Future.Bid7, QuoteData_Future.Bid8, QuoteData_Future.Bid9 };
                            int[] BidVolume_F = { QuoteData_Future.BidVolume, QuoteData_Future.BidVolume1, QuoteData_Future.BidVolume2, QuoteData_Future.BidVolume3, QuoteData_Future.BidVolume4
                                                , QuoteData_Future.BidVolume5, QuoteData_Future.BidVolume6, QuoteData_Future.BidVolume7, QuoteData_Future.BidVolume8, QuoteData_Future.BidVolume9 };
                            UpdateBidAskData(QuoteData_Future.Security,
                                 QuoteData_Future.FilledTime,
                                 AskPrice_F,
                                 AskVolume_F,
                                 BidPrice_F,
                                 BidVolume_F,
                                 QuoteData_Future.ReferencePrice,
                                 QuoteData_Future.UpperLimitPrice,
                                 QuoteData_Future.LowerLimitPrice);


                            // 商品名稱
                            if (bUpdateName)
                            {
                                bUpdateName = false;

                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                                {
                                    strLastSymbolName = QuoteData_Future.SecurityName;
                                    nameLabel.Content = QuoteData_Future.SecurityName;
                                }));

                                if (_BidAskList.Count() > 2)
                                {
                                    var nScrollindex = _BidAskList.Count() / 2;

                                    DataGridScrollToItem(BidAskDataGrid, _BidAskList[nScrollindex]);
                                }
                            }

                            break;

                        // Same steps again, with the option quote class.
                        case (int)I4Def.SecurityType.Option: // 選擇權
                            TCQuoteWrapperAPILib.QuoteDataOption QuoteData_Option = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;

                            // 五檔
                            long[] AskPrice_O = { QuoteData_Option.Ask, QuoteData_Option.Ask1, QuoteData_Option.Ask2, QuoteData_Option.Ask3, QuoteData_Option.Ask4 
                                                , QuoteData_Option.Ask5, QuoteData_Option.Ask6, QuoteData_Option.Ask7, QuoteData_Option.Ask8, QuoteData_Option.Ask9 };
                            int[] AskVolume_O = { QuoteData_Option.AskVolume, QuoteData_Option.AskVolume1, QuoteData_Option.AskVolume2, QuoteData_Option.AskVolume3, QuoteData_Option.AskVolume4
                                                , QuoteData_Option.AskVolume5, QuoteData_Option.AskVolume6, QuoteData_Option.AskVolume7, QuoteData_Option.AskVolume8, QuoteData_Option.AskVolume9 };
                            long[] BidPrice_O = { QuoteData_Option.Bid, QuoteData_Option.Bid1, QuoteData_Option.Bid2, QuoteData_Option.Bid3, QuoteData_Option.Bid4 
                                                , QuoteData_Option.Bid5, QuoteData_Option.Bid6, QuoteData_Option.Bid7, QuoteData_Option.Bid8, QuoteData_Option.Bid9 };
                            int[] BidVolume_O = { QuoteData_Option.BidVolume, QuoteData_Option.BidVolume1, QuoteData_Option.BidVolume2, QuoteData_Option.BidVolume3, QuoteData_Option.BidVolume4
                                                , QuoteData_Option.BidVolume5, QuoteData_Option.BidVolume6, QuoteData_Option.BidVolume7, QuoteData_Option.BidVolume8, QuoteData_Option.BidVolume9 };
                            UpdateBidAskData(QuoteData_Option.Security,
                                 QuoteData_Option.FilledTime,
                                 AskPrice_O,
                                 AskVolume_O,
                                 BidPrice_O,
                                 BidVolume_O,
                                 QuoteData_Option.ReferencePrice,
                                 QuoteData_Option.UpperLimitPrice,
                                 QuoteData_Option.LowerLimitPrice);


                            // 商品名稱
                            if (bUpdateName)
                            {
                                bUpdateName = false;

                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                                {
                                    strLastSymbolName = QuoteData_Option.SecurityName;
                                    nameLabel.Content = QuoteData_Option.SecurityName;
                                }));

                                // 滾動到中間行
                                if (_BidAskList.Count() > 2)
                                {
                                    var nScrollindex = _BidAskList.Count() / 2;

                                    DataGridScrollToItem(BidAskDataGrid, _BidAskList[nScrollindex]);
                                }
                            }

                            break;
                    }
                }
                else if (DataType == (int)I4Def.DataType.DATATYPE_TIMEANDSALES)
                {
                    // The packet holds several trades; GetItem copies one at a time into the item
                    // created below.
                    TCQuoteWrapperAPILib.TimeAndSales TimeAndSales = (TCQuoteWrapperAPILib.TimeAndSales)QuoteData;
                    // One item object is refilled by each GetItem call inside the loop, so its
                    // fields are read before the next call.
                    TCQuoteWrapperAPILib.TimeAndSalesItem item = new TCQuoteWrapperAPILib.TimeAndSalesItem();

                    // The loop runs later on the UI thread and reads TimeAndSales at that point.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // 成交明細
                        try
                        {
                            // Walks from the last item backwards, at most five: e.g. ItemCount 3
                            // fills rows 0–2 with items 2, 1, 0 and leaves rows 3–4 as they were.
                            for (int i = TimeAndSales.ItemCount - 1, j = 0; i >= 0 && j < 5; i--, j++)
                            {
                                QuoteMatchData qd;


                                // 買賣交叉顯示
                                if (j < _QuoteMatch.Count())
                                {
                                    qd = _QuoteMatch.ElementAt(j);
                                }
                                else
                                {
                                    qd = new QuoteMatchData();
                                    _QuoteMatch.Add(qd);
                                }

                                TimeAndSales.GetItem(i, item);

                                // A trade at the ask price fills SellPrice with colour 2, and one
                                // at the bid fills BuyPrice with colour 1. A trade matching
                                // neither leaves that row's previous text in place.
                                if (item.TradingPrice == item.Ask)
                                {
                                    qd.SellPrice = string.Format("{0:0.##########}", item.TradingPrice / factor);

                                    qd.BuyPrice = string.Empty;

                                    qd.Color_Price = 2;
                                }
                                else if (item.TradingPrice == item.Bid)
                                {
                                    qd.SellPrice = string.Empty;

                                    qd.BuyPrice = string.Format("{0:0.##########}", item.TradingPrice / factor);

                                    qd.Color_Price = 1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }));
                }

            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes one quote into the ladder rows and the time label, entirely on the UI thread at
        /// Background priority; the arrays are captured, so callers must not reuse them.
        /// </summary>
        private void UpdateBidAskData(string Security,
            int FilledTime,
            long[] AskPrice,
            int[] AskVolume,
            long[] BidPrice,
            int[] BidVolume,
            long ReferencePrice,
            long UpperLimitPrice,
            long LowerLimitPrice)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    // 最大量
                    int nAskVolMax = 1, nBidVolMax = 1;
                    // Maxima start at 1, so the bar denominators are at least 1; only the
                    // displayed levels count, e.g. ask volumes 30 and 60 give a maximum of 60.
                    for (int i = 0; i < nBidAskCount; i++)
                    {
                        nAskVolMax = Math.Max(nAskVolMax, AskVolume[i]);
                        nBidVolMax = Math.Max(nBidVolMax, BidVolume[i]);
                    }

                    // Converted to display strings in the same format as row prices so
                    // getColorType can parse both consistently, e.g. 1000000000000 becomes "100".
                    string strRefPrice = string.Format("{0:0.##########}", ReferencePrice / factor);
                    string strUpperPrice = string.Format("{0:0.##########}", UpperLimitPrice / factor);
                    string strLowerPrice = string.Format("{0:0.##########}", LowerLimitPrice / factor);



                    /// 改為以正序塞值, 以消除看盤畫面一定要先捲到靠近最上方的限制  
                    for (int i = 0, j = 0; i < _BidAskList.Count(); i++, j++)
                    {
                        // i and j advance together, so j always equals the row index.
                        var model = _BidAskList.ElementAt(i);

                        //高亮五檔報價行內容
                        #region "高亮五檔報價行內容處理"
                        if (i < nBidAskCount)  // 賣
                        {
                            // Ask rows run deepest first: with nBidAskCount 5, row 0 shows level 4
                            // and row 4 shows level 0, which sits just above the first bid row.
                            var levelIndex = nBidAskCount - j - 1;

                            // Skipped rows keep their previous values; with nBidAskCount at most
                            // 10 and ten-level arrays, every index falls within range.
                            if (levelIndex < 0 || levelIndex > AskPrice.GetUpperBound(0))
                            {
                                continue;
                            }

                            // 價
                            if (AskPrice[levelIndex] <= 0)
                            {
                                // An empty price makes getColorType return 0, so unused levels get
                                // no price colour.
                                model.Price = string.Empty;
                            }
                            else
                            {
                                model.Price = string.Format("{0:0.##########}", AskPrice[levelIndex] / factor);
                            }

                            // 委買量
                            model.BidVolume = string.Empty;
                            // Ask rows never show bid volume, so that side is blanked on every
                            // update.
                            model.BidBar = 0;

                            // 委賣量
                            if (AskVolume[levelIndex] <= 0)
                            {
                                model.AskVolume = string.Empty;
                            }
                            else
                            {
                                model.AskVolume = string.Format("{0}", AskVolume[levelIndex]);
                            }

                            // Bar length is the level's share of the largest displayed volume,
                            // e.g. 30 out of a maximum of 60 gives 0.5.
                            model.AskBar = nAskVolMax == 0 ? 0 : (double)AskVolume[levelIndex] / nAskVolMax;



                            // 色系
                            model.Color_Price = getColorType(1, model.Price, strRefPrice, strUpperPrice, strLowerPrice);
                        }
                        else // 買
                        {
                            // 新增報價個數五檔以上可以調整
                            var levelIndex = j - nBidAskCount;

                            // Bid rows run best first: with nBidAskCount 5, row 5 shows level 0
                            // and row 9 shows level 4.
                            if (levelIndex < 0 || levelIndex > BidPrice.GetUpperBound(0))
                            {
                                continue;
                            }

                            // 價
                            if (BidPrice[levelIndex] <= 0)
                            {
                                model.Price = string.Empty;
                            }
                            else
                            {
                                model.Price = string.Format("{0:0.##########}", BidPrice[levelIndex] / factor);
                            }

                            // 委賣量
                            model.AskVolume = string.Empty;
                            // Bid rows never show ask volume, so that side is blanked on every
                            // update.
                            model.AskBar = 0;

                            // 委買量
                            if (BidVolume[levelIndex] <= 0)
                            {
                                model.BidVolume = string.Empty;
                            }
                            else
                            {
                                model.BidVolume = string.Format("{0}", BidVolume[levelIndex]);
                            }

                            // Same ratio as the ask side, against the largest displayed bid
                            // volume.
                            model.BidBar = nBidVolMax == 0 ? 0 : (double)BidVolume[levelIndex] / nBidVolMax;


                            // 色系
                            model.Color_Price = getColorType(1, model.Price, strRefPrice, strUpperPrice, strLowerPrice);
                        }
                        #endregion
                    }

                    // 時間
                    var strTime = string.Format("{0:00}:{1:00}:{2:00}", FilledTime / 10000 % 100, FilledTime / 100 % 100, FilledTime % 100);
                    // FilledTime is read as HHMMSS, e.g. 13005 gives "01:30:05". That is taken as
                    // a UTC time today and shown in local time, e.g. "09:30:05" at UTC+8. A parse
                    // failure is caught after the rows were already updated, leaving the time
                    // label unchanged.
                    var PriceTime = DateTime.SpecifyKind(DateTime.Parse(strTime), DateTimeKind.Utc);
                    var localTime = PriceTime.ToLocalTime();
                    strTime = localTime.TimeOfDay.ToString();

                    timeLabel.Content = strTime;
                }
                catch (Exception ex)
                {
                }
            }));
        }

        /// <summary>
        /// Blanks every ladder and trade row and resets colours, queued at Normal priority.
        /// </summary>
        public void ClearData()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // 五檔
                for (int i = 0; i < _BidAskList.Count(); i++)
                {
                    BidAskData model = _BidAskList.ElementAt(i);
                    model.Price = string.Empty;
                    model.BidVolume = string.Empty;
                    model.BidBar = 0;
                    model.AskVolume = string.Empty;
                    model.AskBar = 0;
                    model.Color_Price = 0;
                }


                // 成交明細
                for (int i = 0; i < _QuoteMatch.Count(); i++)
                {
                    QuoteMatchData qd = _QuoteMatch.ElementAt(i);
                    qd.SellPrice = string.Empty;
                    qd.BuyPrice = string.Empty;
                    qd.Color_Price = 0;
                }
            }));
        }

        /// <summary>
        /// Switches the subscription to strSymbol: unsubscribes the old id, records the new one,
        /// clears the display, subscribes both data types and asks for the alert state. It runs on
        /// a worker thread.
        /// </summary>
        private void SubQuote(int nType, string strSymbol, string strName)
        {
            if (QuoteAPI == null)
            {
                return;
            }

            if (strSymbol == null || strSymbol == "")
            {
                return;
            }

            var strId = "";

            try
            {
                var status = true;

                // Goes on only when the new id differs from a non-empty current one, or when none
                // is held yet (null). The same id returns at once, and so does a current value of
                // "".
                if (strLastSubSymbol != "" && strLastSubSymbol != strSymbol)
                {
                    status = false;
                }

                if(status)
                {
                    return;
                }

                // The last symbol's quote and trades are dropped and the new symbol's taken; the
                // panel is cleared and shows the new symbol's name when its first quote comes.
                if (!string.IsNullOrEmpty(strLastSubSymbol))
                {
                    // Both data types are dropped for the old id before the fields change, so
                    // events for the old symbol's type stop reaching the handler.
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)I4Def.DataType.DATATYPE_QUOTE, strLastSubSymbol);
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)I4Def.DataType.DATATYPE_TIMEANDSALES, strLastSubSymbol);
                }
                strLastSubSymbol = strSymbol;
                strLastSymbolName = strName;
                nLastSymbolType = nType;
                bUpdateName = true;
                strId = strSymbol;
                // ClearData is queued at Normal priority before the subscribe calls, so the
                // blanking runs ahead of the new symbol's Background-priority ladder updates.
                ClearData();
                TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)I4Def.DataType.DATATYPE_QUOTE, strSymbol);
                TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)I4Def.DataType.DATATYPE_TIMEANDSALES, strSymbol);



                // 請求警示狀態
                string[] strArray = { strLastSubSymbol };
                // Sent as a Query in the RequestAlertStatus group with the new id as its only
                // entry.
                Func.SendMessage(this, Define.MessageType.Query, strArray, "RequestAlertStatus");
            }
            catch (Exception ex)
            {
            }


            // 更新中文名稱
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                // Reached only when the subscription changed, since the early returns skip it. It
                // also runs after a caught exception, and then shows an empty id if the failure
                // came before strId was set.
                nameLabel.Content = strName;
                idLabel.Content = strId;
            }));
        }

        /// <summary>
        /// Maps a price to a colour code. Type 0 compares only with the reference: 0 for equal or
        /// missing, 1 above, 2 below. Type 1 adds 3 at or over the upper limit and 4 at or under
        /// the lower. Empty strings parse as 0, and a value of 0 gives 0.
        /// </summary>
        private int getColorType(int type, string value, string reference, string upper, string lower)
        {
            double dValue = value == "" ? 0 : double.Parse(value);

            // 平盤
            double dReference = reference == "" ? 0 : double.Parse(reference);

            // 上限, 下限
            double dUpper = upper == "" ? 0 : double.Parse(upper);
            double dLower = lower == "" ? 0 : double.Parse(lower);

            switch (type)
            {
                case 0:
                    if (dValue == 0 || dReference == 0)
                        return 0;

                    if (dValue == dReference)
                        return 0;
                    else if (dValue > dReference)
                        return 1;
                    else if (dValue < dReference)
                        return 2;


                    return 0;
                // Limits are checked before up and down, e.g. reference 100 and upper 110: 110
                // gives 3, 105 gives 1, 100 gives 0. A limit of 0 is treated as absent.
                case 1:
                    if (dValue == 0 || dReference == 0)
                        return 0;

                    if (dValue == dReference)
                    {   // reference
                        return 0;
                    }
                    else if (dUpper > 0 && dValue >= dUpper)
                    {   // upper
                        return 3;
                    }
                    else if (dLower > 0 && dValue <= dLower)
                    {   // lower
                        return 4;
                    }
                    else if (dValue > dReference)
                    {   // up
                        return 1;
                    }
                    else if (dValue < dReference)
                    {   // down
                        return 2;
                    }


                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Re-centres on the first bid row whenever the grid is resized, using the same index rule
        /// as the first quote.
        /// </summary>
        private void BidAskDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_BidAskList.Count() > 2)
            {
                var nScrollindex = _BidAskList.Count() / 2;

                DataGridScrollToItem(BidAskDataGrid, _BidAskList[nScrollindex]);
            }
        }

        /// <summary>
        /// Turns a click on a ladder volume cell into a PlaceOrder request for the current symbol
        /// at that row's price.
        /// </summary>
        private void BidAskDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //是否沒有選取任何行
            int rowindex = BidAskDataGrid.SelectedIndex;
            if (rowindex < 0) //是否沒有選取任何行
                return;

            //取得滑鼠點選的行資料(整行)
            BidAskData row = BidAskDataGrid.Items[rowindex] as BidAskData;

            // Finds the cell under the mouse point, because the selected row alone does not tell
            // which column was clicked.
            var cell = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(BidAskDataGrid));
            if (cell == null)
            {
                return;
            }

            // The column header decides the side: the bid-volume column sends Buy and the
            // ask-volume column sends Sell, both at the row's price; the headerless price column sends nothing.
            var strOrderShipWay = Convert.ToString(cell.Column.Header);



            // Without a subscription there is no symbol to order, so the click is ignored.
            if (strLastSubSymbol == null || strLastSubSymbol == "")
            {
                return;
            }


            var strArray = strLastSubSymbol.Split('.');


            // Needs at least exchange and code in the id.
            if (strArray.Count() < 2)
            {
                return;
            }


            // Entries: [0] type, [1] exchange, [2] code, [3] name, [4]–[6] further id parts, [7]
            // side, [8] scaled price; [9] stays null.
            var orderRequest = new string[10];
            orderRequest[0] = Convert.ToString(nLastSymbolType);                                                             // 商品類型
            orderRequest[1] = strArray[0];                                                                                    // 交易所
            orderRequest[2] = strArray[1];                                                                                    // 商品代號
            orderRequest[3] = strLastSymbolName;                                                                              // 商品名稱
            // [4] is filled from the third id part; [5] and [6] are filled only when the id has
            // five parts, so a four-part id leaves both empty.
            orderRequest[4] = (strArray.Count() >= 3) ? strArray[2] : string.Empty;                                           // 商品月份/履約價格
            orderRequest[5] = (strArray.Count() >= 5) ? strArray[3] : string.Empty;
            orderRequest[6] = (strArray.Count() >= 5) ? strArray[4] : string.Empty;

            //交易面板
            if (strOrderShipWay == Func.GetResource("Quote.ba01", null).ToString())
            {
                if (row.Price == "")
                {
                    return;
                }

                orderRequest[7] = "Buy";
                // Scales back to API units, e.g. "123.45" becomes about 1234500000000.
                orderRequest[8] = Convert.ToString(double.Parse(row.Price == "" ? "0" : row.Price) * factor);
                Func.SendMessage(this, MessageType.Request, orderRequest, "PlaceOrder");
            }
            else if (strOrderShipWay == Func.GetResource("Quote.ba02", null).ToString())
            {
                if (row.Price == "")
                {
                    return;
                }

                orderRequest[7] = "Sell";
                orderRequest[8] = Convert.ToString(double.Parse(row.Price == "" ? "0" : row.Price) * factor);
                Func.SendMessage(this, MessageType.Request, orderRequest, "PlaceOrder");
            }
        }

        /// <summary>
        /// Opens the alert log by sending a Show message in the AlertLog group with no data.
        /// </summary>
        private void AlertImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 顯示警示記錄
            Func.SendMessage(this, MessageType.Show, null, "AlertLog");
        }

    }
}
