/*
 * Shows live quotes for the symbols of one category. On load a background thread gets a quote API,
 * hooks its login message and quote events, and connects. SubList replaces the rows: it
 * unsubscribes the old symbols first, then subscribes the new ones either at once or when the
 * login message later reports success, using the isSub flag shared between the two paths. Quote
 * events are routed by security type into SetQuote, which updates the matching row on the UI
 * thread. Mouse handlers drag the row under the pointer, and a selection sends that row's fields
 * to the depth panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TCQuoteWrapperAPILib;

namespace Quote
{
    /// <summary>
    /// The quote list of the quote page's "u1" slot: the symbols of the category chosen in GroupList, with their
    /// live quotes. A row dragged onto a tile or the depth panel carries its Data ("AddToPanel"); a selected row
    /// goes to the depth panel ("ChangeSymbol").
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Points at the most recently constructed list, because every construction overwrites it.
        /// </summary>
        public static UserControl1 self = null;

        /// <summary>
        /// Stays null until Connect's thread sets it, so SubList skips unsubscribing while no API
        /// exists.
        /// </summary>
        private TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Set only by the login message (MsgType 2), and true only for MsgCode 1.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// The last SubList request, read again when login succeeds so that a list shown before the
        /// connection is subscribed then.
        /// </summary>
        private bool isSub = false;
        private ObservableCollection<Data> list = new ObservableCollection<Data>();
        /// <summary>
        /// Where the left button went down, taken relative to the root element (GetPosition(null))
        /// so it compares with the positions in MouseMove.
        /// </summary>
        private Point startPoint;

        public UserControl1()
        {
            InitializeComponent();
            self = this;
            dataGrid.ItemsSource = list;
            Loaded += UserControl1_Loaded;
        }

        private void UserControl1_Loaded(object sender, RoutedEventArgs e)
        {
            // Getting and connecting the API runs off the UI thread. Once QuoteAPI is set, later
            // Loaded events start no new connect.
            if (QuoteAPI == null)
                new Thread(new ThreadStart(Connect)).Start();
        }

        /// <summary>
        /// Gets the list's quote API, hooks its login message and quotes, and connects.
        /// </summary>
        private void Connect()
        {
            QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
            if (QuoteAPI == null)
                return;
            // The handlers are attached before Connect is called, so a login message raised while
            // connecting finds them in place.
            QuoteAPI.OnCommandMsg += new _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
            QuoteAPI.OnQuoteData += new _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData);
            TCoreAPI.Quote.Connect(QuoteAPI, 0);
        }

        /// <summary>
        /// Shows the symbols of a category ("symbol,name" entries) in place of the last ones, subscribing them when
        /// isSub is set (now, or once the quote API connects), and selects targetSymbol when it is among them.
        /// </summary>
        public void SubList(List<string> symbols, string category, bool isSub, string targetSymbol)
        {
            try
            {
                // The previous category's symbols are unsubscribed before Clear, because after
                // Clear they are no longer reachable.
                if (QuoteAPI != null)
                    foreach (Data data in list)
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, data.Symbol);
                list.Clear();
                this.isSub = isSub;
                foreach (string entry in symbols)
                {
                    // For example, "ABC,Alpha" gives symbol ABC with name Alpha, "ABC" uses ABC
                    // for both, and "" or ",x" is skipped because parts[0] is empty.
                    string[] parts = entry.Split(',');
                    if (parts[0] != "")
                        list.Add(Data.FromSymbol(parts[0], parts.Length > 1 ? parts[1] : parts[0]));
                }
                // When not yet connected, the stored isSub makes OnCommandMsg subscribe the list
                // after login.
                if (isSub && isConnected)
                    SubAll();
                // Setting SelectedItem raises SelectionChanged, which sends ChangeSymbol for this
                // row. A null or absent targetSymbol leaves the selection as Clear left it.
                Data target = list.FirstOrDefault(d => d.Symbol == targetSymbol);
                if (target != null)
                {
                    dataGrid.SelectedItem = target;
                    dataGrid.ScrollIntoView(target);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SubAll()
        {
            foreach (Data data in list)
                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Symbol);
        }

        /// <summary>
        /// Any MsgCode other than 1 sets isConnected back to false. The subscription is posted to
        /// the dispatcher and reads isSub when it runs.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                isConnected = MsgCode == 1;
                if (isConnected)
                    Dispatcher.BeginInvoke(new Action(() => { if (isSub) SubAll(); }));
            }
        }

        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only real-time quotes (data type 1) are used; a security type other than 1 to 3
                // is ignored as well.
                if (DataType != (int)EnumQuote.EnumDataType.eDataQuote)
                    return;
                if (SecurityType == (int)EnumQuote.EnumSecurityType.eSTOCK)
                {
                    QuoteDataStock quote = (QuoteDataStock)QuoteData;
                    SetQuote(quote.Symbol, quote.Bid, quote.Ask, quote.TradingPrice, quote.Change, quote.ReferencePrice, quote.TradeQuantity, quote.TradeVolume, quote.TradeDate, quote.FilledTime);
                }
                else if (SecurityType == (int)EnumQuote.EnumSecurityType.eFUTURE)
                {
                    QuoteDataFuture quote = (QuoteDataFuture)QuoteData;
                    SetQuote(quote.Symbol, quote.Bid, quote.Ask, quote.TradingPrice, quote.Change, quote.ReferencePrice, quote.TradeQuantity, quote.TradeVolume, quote.TradeDate, quote.FilledTime);
                }
                else if (SecurityType == (int)EnumQuote.EnumSecurityType.eOPTION)
                {
                    QuoteDataOption quote = (QuoteDataOption)QuoteData;
                    SetQuote(quote.Symbol, quote.Bid, quote.Ask, quote.TradingPrice, quote.Change, quote.ReferencePrice, quote.TradeQuantity, quote.TradeVolume, quote.TradeDate, quote.FilledTime);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Posts the lookup to the dispatcher, so the list is touched only on the UI thread.
        /// </summary>
        private void SetQuote(string symbol, long bid, long ask, long trade, long change, long reference, int quantity, long volume, int date, int time)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The row is found when the post runs, so a quote queued before a category switch
                // finds no row and is dropped.
                Data data = list.FirstOrDefault(d => d.Symbol == symbol);
                if (data != null)
                    data.SetQuote(bid, ask, trade, change, reference, quantity, volume, date, time);
            }));
        }

        private void dataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        private void dataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            Data data = element != null ? element.DataContext as Data : null;
            Vector diff = startPoint - e.GetPosition(null);
            // A drag needs the left button held, a Data row under the pointer, and movement beyond
            // the system minimum on at least one axis. For example, with a minimum of 4 on both
            // axes, a move of (3, 5) starts a drag and (3, 2) does not.
            if (e.LeftButton != MouseButtonState.Pressed || data == null
                || (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance))
                return;
            // DoDragDrop returns only when the drop or cancel ends the drag.
            DragDrop.DoDragDrop(dataGrid, new System.Windows.DataObject("AddToPanel", data), DragDropEffects.Copy);
        }

        /// <summary>
        /// The depth panel takes the selected row: [0] security type, [1] exchange, [2] code, [3] name, [4] month,
        /// [5] call/put, [6] strike, [7] the full symbol.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Data data = dataGrid.SelectedItem as Data;
            // A null selection, such as the one left after SubList clears the list, sends nothing.
            if (data != null)
                Func.SendMessage(this, Define.MessageType.Notify, new string[] { data.Security_Type.ToString(), data.Exchange, data.C0, data.C1, data.Month, data.C10, data.C11, data.Symbol }, "ChangeSymbol");
        }
    }
}
