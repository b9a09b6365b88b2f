/*
 * Shows one symbol's live quote inside a tile of a custom quote panel and lets the user pick,
 * trade, move or drop that symbol. A symbol arrives through AddIdFromOther, which clears the tile,
 * stores m_symbol and m_name, and then subscribes at once; if the API is not yet connected it
 * connects first, and QuoteAPI_OnCommandMsg subscribes when the connection message arrives. Quote
 * callbacks format stock, future and option data into a Data row, which SetData and ChangeBgColor
 * paint through the dispatcher. Dragging one tile onto another swaps their symbols through keys
 * that both tiles write into the same drag data object, while a drag that ends with no target
 * empties the tile and removes it from UserControl5's saved list. The static FocusedUserControl is
 * shared by all tiles so that focusing one restyles the previous one, and alert_symbol, fed by
 * framework messages, decides whether the alert icon shows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework.Utilities;
using I4Framework.Define;
using TCQuoteWrapperAPILib;
using System.Threading;
using I4Framework;
using System.Windows.Threading;
using TCoreAPI;
using System.Windows.Resources;

namespace Quote
{
    /// <summary>
    /// UserControl3.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl3 : UserControl
    {
        /// <summary>
        /// Quote connection obtained in the constructor; it may be null, and every use of it checks
        /// for that first.
        /// </summary>
        TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Screen position where the left button went down, used by UserControl3_MouseMove to
        /// measure whether the pointer has moved far enough to start a drag.
        /// </summary>
        public Point startPoint;
        /// <summary>
        /// Set by a left-button press and cleared when a move is seen without the button held or
        /// when a drag finishes; a drag can start only while it is set.
        /// </summary>
        public bool isDragging = false;
        string groupID = "";
        /// <summary>
        /// Display name, kept from the caller of AddIdFromOther or, when empty, filled from the
        /// security name in the first quote.
        /// </summary>
        public string m_name = "";
        /// <summary>
        /// Symbol shown by the tile; the empty string marks an empty tile, for which clicks send
        /// nothing, drags never start and ClearData does nothing.
        /// </summary>
        public string m_symbol = "";
        /// <summary>
        /// Set only by QuoteAPI_OnCommandMsg; until then AddIdFromOther connects instead of
        /// subscribing.
        /// </summary>
        bool isConnected = false;
        /// <summary>
        /// Position of this tile in UserControl5's list, passed to AddIdIntoList and
        /// RemoveIdIntoList; it stays -1 until set from outside this class.
        /// </summary>
        public int children_index = -1;
        /// <summary>
        /// Snapshot cursor of this tile, rebuilt at the start of each drag and shown while the drop
        /// would be accepted.
        /// </summary>
        Cursor Cursor_self;
        /// <summary>
        /// Trash cursor shared by all tiles, built once by the first constructor and shown while
        /// the drag has no accepting target.
        /// </summary>
        static Cursor Cursor_Trash;
        /// <summary>
        /// True while the pointer is over numberBox, so that using the number box does not start a
        /// drag of the tile.
        /// </summary>
        bool doNotMove = false;
        /// <summary>
        /// Tile currently drawn with the focused border, shared across all instances so that
        /// focusing one tile can restyle the previous one.
        /// </summary>
        public static UserControl3 FocusedUserControl = null;
        /// <summary>
        /// Reset by SubQuote before subscribing and set on the dispatcher when the tile has been
        /// recorded in UserControl5's list.
        /// </summary>
        bool isAdded = false;

        /// <summary>
        /// Symbols with an enabled alert, as reported by UpdateAlertStatus messages; each tile
        /// keeps its own list and shows alertImage only when its own symbol is in it.
        /// </summary>
        List<string> alert_symbol = new List<string>();

        /// <summary>
        /// Wires the tile's buttons, mouse and drag handlers, makes the shared trash cursor, registers the tile's
        /// messages and gets its quote API with the quote and login handlers; AddIdFromOther connects it.
        /// </summary>
        public UserControl3()
        {
            try
            {
                InitializeComponent();
                buyButton.Click += buyButton_Click;
                sellButton.Click += sellButton_Click;
                MouseLeftButtonDown += UserControl3_MouseLeftButtonDown;
                MouseLeftButtonUp += UserControl3_MouseLeftButtonUp;
                MouseMove += UserControl3_MouseMove;
                DragOver += UserControl3_DragOver;
                DragEnter += UserControl3_DragEnter;
                DragLeave += UserControl3_DragLeave;
                numberBox.MouseEnter += numberBox_MouseEnter;
                numberBox.MouseLeave += numberBox_MouseLeave;

                // The trash cursor is static, so only the first tile builds it and later tiles
                // reuse it.
                if (Cursor_Trash == null)
                    Cursor_Trash = CursorHelper.CreateCursor(new Image() { Source = Func.GetBitmapImage(this, "trash_can.png", true, true), Height = 72 }, 0, 0, 96, 96);

                Func.RegisterMessage(this, "QuoteCustomClearBorder", false);
                Func.RegisterMessage(this, "UpdateAlertStatus", false);

                // Quote and command events are attached only when an API instance exists; without
                // one the tile can still take symbols but gets no quote callbacks.
                QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
                if (QuoteAPI != null)
                {
                    QuoteAPI.OnQuoteData += new _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData);
                    QuoteAPI.OnCommandMsg += new _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focuses the tile and sends its symbol, name, shown sell price, quantity and side "2" to
        /// the framework under QuoteCustomChangeSymbol; buyButton_Click does the same with side
        /// "1".
        /// </summary>
        private void sellButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the routed Click as handled so that containers above the tile listening
                // for Click do not process it again.
                e.Handled = true;

                MakeThisFocused();

                // An empty tile still takes focus but sends nothing.
                if (m_symbol == "")
                    return;

                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                data.Symbol = m_symbol;
                data.SecurityName = nameLabel.Content.ToString();
                // The price sent is the text currently on the button, as last set by SetData, so
                // it is empty until a quote arrives and again after ClearData.
                data.Price = sellButton.Content.ToString();
                data.Qty = numberBox.Value.ToString();
                data.Side = "2";

                Func.SendMessage(this, MessageType.CtmChgSymbol, data, "QuoteCustomChangeSymbol");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void buyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                // Same focus switch as MakeThisFocused, written out in place.
                if (FocusedUserControl != null)
                    FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused", null) as Style;
                FocusedUserControl = this;
                FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_Focused", null) as Style;

                if (m_symbol == "")
                    return;

                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                data.Symbol = m_symbol;
                data.SecurityName = nameLabel.Content.ToString();
                // Side "1" here and "2" in sellButton_Click tell the two buttons apart in the
                // message; the price also comes from the pressed button.
                data.Price = buyButton.Content.ToString();
                data.Qty = numberBox.Value.ToString();
                data.Side = "1";

                Func.SendMessage(this, MessageType.CtmChgSymbol, data, "QuoteCustomChangeSymbol");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A plain click on the tile focuses it and, unlike the button handlers, sends a message
        /// with only Symbol filled in.
        /// </summary>
        private void UserControl3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (FocusedUserControl != null)
                    FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused", null) as Style;
                FocusedUserControl = this;
                FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_Focused", null) as Style;

                if (m_symbol == "")
                    return;

                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                data.Symbol = m_symbol;
                Func.SendMessage(this, MessageType.CtmChgSymbol, data, "QuoteCustomChangeSymbol");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Entering the number box blocks drag start in UserControl3_MouseMove, and leaving it
        /// lifts the block.
        /// </summary>
        private void numberBox_MouseLeave(object sender, MouseEventArgs e)
        {
            doNotMove = false;
        }
        private void numberBox_MouseEnter(object sender, MouseEventArgs e)
        {
            doNotMove = true;
        }
        /// <summary>
        /// Clicking the alert icon asks the framework to switch to the page named AlertLog.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Func.SendMessage(this, MessageType.SwitchPage, null, "AlertLog");
        }
        /// <summary>
        /// Records where the press happened and arms dragging; the drag itself starts in
        /// UserControl3_MouseMove.
        /// </summary>
        private void UserControl3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
            isDragging = true;
        }

        /// <summary>
        /// Starts a drag once the pointer has moved past the system drag threshold with the left
        /// button held, then acts on the result. No drop target empties the tile, and a move onto
        /// another tile takes over that tile's symbol.
        /// </summary>
        private void UserControl3_MouseMove(object sender, MouseEventArgs e)
        {
            if (doNotMove)
                return;

            // Any move without the left button disarms dragging, so every drag needs a fresh press
            // on the tile.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                isDragging = false;
                return;
            }

            Point p = e.GetPosition(null);
            // Distance from the press point; if the horizontal threshold were 4, a move of 5
            // pixels left gives diff.X = 5 and starts the drag, while 3 pixels does not.
            Vector diff = startPoint - p;

            if (isDragging && m_symbol != "")
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    try
                    {
                        // RemoveFromPanel marks the data as coming from a tile, and the DragOver,
                        // DragEnter and DragLeave handlers check for that key; the a_ keys carry
                        // this tile's symbol, name and quantity to the drop target.
                        System.Windows.DataObject data = new System.Windows.DataObject();
                        data.SetData("RemoveFromPanel", this.GetHashCode());
                        data.SetData("a_symbol", m_symbol);
                        data.SetData("a_name", m_name);
                        data.SetData("a_num", numberBox.Value);

                        // The tile's own appearance becomes the cursor shown while a drop is
                        // possible.
                        Cursor_self = CursorHelper.CreateCursor(this, 0, 0, 96, 96);

                        // The feedback handler is attached only while DoDragDrop runs, which
                        // blocks until the drop ends, and is removed right after so it cannot
                        // affect later drags.
                        GiveFeedbackEventHandler feedbackHandler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                        this.GiveFeedback += feedbackHandler;
                        DragDropEffects de = DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                        this.GiveFeedback -= feedbackHandler;

                        isDragging = false;
                        // No accepted drop means the tile was released over nothing that takes
                        // tile data, so its slot is removed from UserControl5's list, the tile is
                        // emptied and the layout is saved.
                        if (de == DragDropEffects.None)
                        {
                            UserControl5.self.RemoveIdIntoList(this.children_index);
                            ClearData();
                            UserControl5.self.SaveCustom();
                        }
                        else if (de == DragDropEffects.Move && data.GetDataPresent("b_symbol") && data.GetData("b_symbol").ToString() != m_symbol)
                        {
                            this.AddIdFromOther(data.GetData("b_symbol").ToString(), data.GetData("b_name").ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
        }
        /// <summary>
        /// Shows the trash cursor while the current position would drop nothing and the tile
        /// snapshot otherwise, replacing the default drag cursors.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                Cursor cur;
                if (e.Effects == DragDropEffects.None)
                    cur = Cursor_Trash;
                else
                    cur = Cursor_self;

                System.Windows.Input.Mouse.SetCursor(cur);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Asks the API to connect; isConnected becomes true only when QuoteAPI_OnCommandMsg
        /// receives the connection message, which then subscribes the current symbol.
        /// </summary>
        void Connect()
        {
            if (QuoteAPI != null)
                TCoreAPI.Quote.Connect(QuoteAPI, 0);
        }
        /// <summary>
        /// Only drags carrying the RemoveFromPanel key are accepted, and only as a move.
        /// </summary>
        private void UserControl3_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("RemoveFromPanel"))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Besides accepting the drag, writes this tile's symbol, name and quantity under b_ keys
        /// into the shared drag data, which the source tile reads after DoDragDrop returns.
        /// </summary>
        private void UserControl3_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("RemoveFromPanel"))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;

                // The write is skipped when the event comes from the tile element itself rather
                // than from one of its children.
                if (sender != e.OriginalSource)
                {
                    e.Data.SetData("b_symbol", m_symbol);
                    e.Data.SetData("b_name", m_name);
                    e.Data.SetData("b_num", numberBox.Value);
                }
            }
        }
        /// <summary>
        /// Resetting the effect to None when the pointer leaves a tile makes the source show the
        /// trash cursor until another tile accepts the drag.
        /// </summary>
        private void UserControl3_DragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("RemoveFromPanel"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Handles two kinds of drop: a Data row under AddToPanel, whose Symbol and C1 become the
        /// symbol and name, and another tile's a_ keys under RemoveFromPanel. Dropping a tile onto
        /// itself, or onto a tile that already shows that symbol, adds nothing. The target takes
        /// focus either way.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToPanel"))
            {
                Data data = e.Data.GetData("AddToPanel") as Data;
                this.AddIdFromOther(data.Symbol, data.C1);
            }
            else if (e.Data.GetDataPresent("RemoveFromPanel"))
            {
                if (e.Data.GetDataPresent("a_symbol") && e.Data.GetData("a_symbol").ToString() != m_symbol)
                {
                    this.AddIdFromOther(e.Data.GetData("a_symbol").ToString(), e.Data.GetData("a_name").ToString());
                }
            }
            MakeThisFocused();
        }
        /// <summary>
        /// Restyles the previously focused tile, which may be this one, as not focused, then styles
        /// this tile as focused.
        /// </summary>
        private void MakeThisFocused()
        {
            if (FocusedUserControl != null)
                FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused", null) as Style;
            FocusedUserControl = this;
            FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_Focused", null) as Style;
        }

        /// <summary>
        /// Unsubscribes and forgets the current symbol at once, then queues the visual reset to the
        /// dispatcher so that the method can be called from any thread. An already empty tile
        /// returns before the reset, so its visuals stay as they are.
        /// </summary>
        public void ClearData()
        {
            if (m_symbol == "")
                return;

            if (QuoteAPI != null)
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_symbol);

            m_name = "";
            m_symbol = "";

            // Shows the placeholder rectangle, label and sample picture, hides the quote grid and
            // blanks every label and both button prices.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                tempRec.Visibility = Visibility.Visible;
                tempLabel.Visibility = Visibility.Visible;
                infoGrid.Visibility = Visibility.Hidden;
                samplePic.Visibility = Visibility.Visible;

                BrushConverter bc = new BrushConverter();
                tempRec.Fill = (Brush)bc.ConvertFrom("#D3D3D3");

                backBorder.Background = Brushes.Transparent;

                nameLabel.Content = "";
                timeLabel.Content = "";
                tradeLabel.Content = "";
                changeLabel.Content = "";
                buyButton.Content = "";
                sellButton.Content = "";
            }));
        }
        /// <summary>
        /// Copies a formatted quote into the labels and buttons through the dispatcher, which lets
        /// the quote callbacks call it. The change text is C5 followed by C6 in brackets, such as
        /// "▲1.5 (1.50%)", and ChangeBgColor picks the background from that text.
        /// </summary>
        void SetData(Data myData)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                tempRec.Visibility = Visibility.Hidden;
                tempLabel.Visibility = Visibility.Hidden;
                infoGrid.Visibility = Visibility.Visible;
                samplePic.Visibility = Visibility.Hidden;

                idLabel.Content = myData.C0;
                nameLabel.Content = myData.C1;
                timeLabel.Content = myData.C9;
                tradeLabel.Content = myData.C4;
                changeLabel.Content = string.Format("{0} ({1})", myData.C5, myData.C6);
                buyButton.Content = myData.C2;
                sellButton.Content = myData.C3;

                ChangeBgColor(changeLabel.Content.ToString());
            }));
        }

        /// <summary>
        /// Chooses the tile background from the change text: "NO_DATA" gives white to light gray, a
        /// ▲ gives red, a ▼ gives green, and anything else, including an unchanged price, gives
        /// silver to gray. Text from SetData always contains " (", so the NO_DATA look comes only
        /// from AddIdFromOther.
        /// </summary>
        void ChangeBgColor(string value)
        {
            if (value == "NO_DATA")
            {
                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
                myLinearGradientBrush.StartPoint = new Point(0, 0);
                myLinearGradientBrush.EndPoint = new Point(0, 1);
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.White, 0.3));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.LightGray, 1.0));

                backBorder.Background = myLinearGradientBrush;
            }
            else if (value.IndexOf("▲") >= 0)
            {
                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
                myLinearGradientBrush.StartPoint = new Point(0, 0);
                myLinearGradientBrush.EndPoint = new Point(0, 1);
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.Red, 0.3));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.DarkRed, 1.0));

                backBorder.Background = myLinearGradientBrush;
            }
            else if (value.IndexOf("▼") >= 0)
            {
                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
                myLinearGradientBrush.StartPoint = new Point(0, 0);
                myLinearGradientBrush.EndPoint = new Point(0, 1);
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.LimeGreen, 0.3));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.DarkGreen, 1.0));

                backBorder.Background = myLinearGradientBrush;
            }
            else
            {
                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
                myLinearGradientBrush.StartPoint = new Point(0, 0);
                myLinearGradientBrush.EndPoint = new Point(0, 1);
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.Silver, 0.3));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.Gray, 1.0));

                backBorder.Background = myLinearGradientBrush;
            }
        }

        /// <summary>
        /// Puts a new symbol in the tile: it clears the old one, shows the name on the neutral
        /// NO_DATA background until quotes arrive, then subscribes or connects. An empty symbol
        /// leaves the tile cleared and records an empty slot in UserControl5's list instead.
        /// </summary>
        public void AddIdFromOther(string symbol, string name)
        {
            // ClearData queues its reset before the fill queued below; both use Normal priority,
            // so the dispatcher runs them in that order and the fill is not overwritten.
            ClearData();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // An empty name keeps the empty look even when a symbol is given; the subscription
                // below still takes place.
                if (name != "" && symbol != "")
                {
                    tempRec.Visibility = Visibility.Hidden;
                    tempLabel.Visibility = Visibility.Hidden;
                    infoGrid.Visibility = Visibility.Visible;
                    samplePic.Visibility = Visibility.Hidden;
                    nameLabel.Content = name;
                    ChangeBgColor("NO_DATA");
                    buyButton.IsEnabled = true;
                    sellButton.IsEnabled = true;
                    numberBox.IsEnabled = true;
                }
            }));

            // The fields are set after ClearData, which empties them, and before Connect, so the
            // connection callback finds the new symbol.
            m_symbol = symbol;
            m_name = name;

            if (symbol == "")
            {
                UserControl5.self.AddIdIntoList(children_index, "", "");
                return;
            }

            if (isConnected)
            {
                // The subscription runs on a separate STA thread, so the caller does not wait for
                // SubSymbol.
                Thread th = new Thread(delegate () { SubQuote(symbol); });
                th.SetApartmentState(ApartmentState.STA);
                th.Start();
            }
            else
                Connect();
        }

        /// <summary>
        /// Subscribes the symbol, then through the dispatcher records it in UserControl5's list at
        /// children_index with the current m_name and saves the layout.
        /// </summary>
        private void SubQuote(string symbol)
        {
            try
            {
                isAdded = false;

                if (QuoteAPI == null)
                    return;

                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);

                if(!isAdded)
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        isAdded = true;
                        // m_name is read when the callback runs, so a name filled in by a quote
                        // that arrived earlier is the one saved.
                        UserControl5.self.AddIdIntoList(children_index, symbol, m_name);
                        UserControl5.self.SaveCustom();
                    }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Only message type 2 with code 1 is acted on: it marks the API connected and subscribes
        /// any symbol set while connecting; other messages are ignored.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                if (MsgCode == 1)
                {
                    isConnected = true;

                    if (m_symbol != "")
                        SubQuote(m_symbol);
                }
            }
        }
        /// <summary>
        /// Turns each quote callback into a Data row for the tile with the same steps for stocks,
        /// futures and options: build the trade time, format the change and percent, fill in the
        /// name, paint through SetData, then refresh the alert icon and the trade controls. Other
        /// data or security types are ignored, and any failure, such as a cast or parse error, is
        /// logged.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)EnumQuote.EnumDataType.eDataQuote)
                {
                    switch (SecurityType)
                    {
                        case (int)EnumQuote.EnumSecurityType.eSTOCK:
                            {
                                QuoteDataStock qd = ((QuoteDataStock)QuoteData);
                                string symbol = qd.Security;

                                string strDate = qd.TradeDate.ToString();
                                // The TradeDate digits are split into four, two and two characters
                                // and joined with slashes, which needs at least eight digits.
                                strDate = string.Format("{0}/{1}/{2}", strDate.Substring(0, 4), strDate.Substring(4, 2), strDate.Substring(6, 2));
                                // FilledTime holds hours, minutes and seconds as decimal digits:
                                // 93015 gives 93015/10000%100 = 9, 93015/100%100 = 30 and
                                // 93015%100 = 15, so "09:30:15".
                                string strTime = string.Format("{0:00}:{1:00}:{2:00}", qd.FilledTime / 10000 % 100, qd.FilledTime / 100 % 100, qd.FilledTime % 100);

                                // The feed time is taken as UTC and shown in local time; only the
                                // time part is kept, as hh:mm:ss from TimeOfDay.
                                DateTime dtGMT = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);
                                DateTime dt = dtGMT.ToLocalTime();
                                strDate = dt.ToShortDateString();
                                strTime = dt.TimeOfDay.ToString();

                                string strExchange = qd.Exchange;
                                string secName = qd.SecurityName;
                                string strChange = "";
                                // long.MinValue marks a missing change and leaves the text empty;
                                // a negative change shows ▼ with its absolute value, a positive
                                // one ▲, and zero also stays empty.
                                if (qd.Change != long.MinValue)
                                {
                                    if (qd.Change < 0)
                                        strChange = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.Change)));
                                    else if (qd.Change > 0)
                                        strChange = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Change));
                                    else
                                        strChange = "";
                                }
                                string strChangePer = "0.00%";
                                // The percent uses the raw change and reference price, so 150 over
                                // 10000 gives 1.50%; it stays 0.00% when either value is missing.
                                if (qd.Change != long.MinValue && qd.ReferencePrice != long.MinValue)
                                {
                                    strChangePer = string.Format("{0:0.00}%", ((double)qd.Change / qd.ReferencePrice) * 100.0);
                                }

                                // A name given by AddIdFromOther is kept, and the feed's name is
                                // used only for an unnamed tile.
                                if (m_name == "")
                                    m_name = secName;

                                // Bid, ask and trade prices of zero or long.MinValue become empty
                                // text instead of being converted.
                                Data data = new Data(
                                        symbol,
                                        m_name,
                                        qd.Bid == 0 || qd.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid),
                                        qd.Ask == 0 || qd.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask),
                                        qd.TradingPrice == 0 || qd.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.TradingPrice),
                                        strChange,
                                        strChangePer,
                                        qd.TradeQuantity.ToString(),
                                        qd.TradeVolume.ToString(),
                                        strTime,
                                        -1,
                                        strExchange);

                                SetData(data);

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    if(alert_symbol.Contains(m_symbol))
                                        alertImage.Visibility = System.Windows.Visibility.Visible;
                                    else
                                        alertImage.Visibility = System.Windows.Visibility.Collapsed;
                                }));

                                buyButton.IsEnabled = true;
                                sellButton.IsEnabled = true;
                                numberBox.IsEnabled = true;
                            }
                            break;
                        // Futures follow the stock steps but read BestBid and BestAsk, and the
                        // trade controls depend on the contract month.
                        case (int)EnumQuote.EnumSecurityType.eFUTURE:
                            {
                                QuoteDataFuture qd = ((QuoteDataFuture)QuoteData);
                                string symbol = qd.Security;

                                string strDate = qd.TradeDate.ToString();
                                strDate = string.Format("{0}/{1}/{2}", strDate.Substring(0, 4), strDate.Substring(4, 2), strDate.Substring(6, 2));
                                string strTime = string.Format("{0:00}:{1:00}:{2:00}", qd.FilledTime / 10000 % 100, qd.FilledTime / 100 % 100, qd.FilledTime % 100);

                                DateTime dtGMT = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);
                                DateTime dt = dtGMT.ToLocalTime();
                                strDate = dt.ToShortDateString();
                                strTime = dt.TimeOfDay.ToString();

                                string strExchange = qd.Exchange;
                                string name = qd.SecurityName;
                                string strChange = "";
                                if (qd.Change != long.MinValue)
                                {
                                    if (qd.Change < 0)
                                        strChange = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.Change)));
                                    else if (qd.Change > 0)
                                        strChange = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Change));
                                    else
                                        strChange = "";
                                }
                                string strChangePer = "0.00%";
                                if (qd.Change != long.MinValue && qd.ReferencePrice != long.MinValue)
                                {
                                    strChangePer = string.Format("{0:0.00}%", ((double)qd.Change / qd.ReferencePrice) * 100.0);
                                }

                                if (m_name == "")
                                    m_name = name;

                                Data data = new Data(
                                        symbol,
                                        m_name,
                                        qd.BestBid == 0 || qd.BestBid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.BestBid),
                                        qd.BestAsk == 0 || qd.BestAsk == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.BestAsk),
                                        qd.TradingPrice == 0 || qd.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.TradingPrice),
                                        strChange,
                                        strChangePer,
                                        qd.TradeQuantity.ToString(),
                                        qd.TradeVolume.ToString(),
                                        strTime,
                                        -1,
                                        strExchange);

                                SetData(data);

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    if (alert_symbol.Contains(m_symbol))
                                        alertImage.Visibility = System.Windows.Visibility.Visible;
                                    else
                                        alertImage.Visibility = System.Windows.Visibility.Collapsed;

                                    // Buy, sell and quantity are disabled when Month is "0" or
                                    // empty and enabled otherwise.
                                    if (qd.Month == "0" || qd.Month == "")
                                    {
                                        buyButton.IsEnabled = false;
                                        sellButton.IsEnabled = false;
                                        numberBox.IsEnabled = false;
                                    }
                                    else
                                    {
                                        buyButton.IsEnabled = true;
                                        sellButton.IsEnabled = true;
                                        numberBox.IsEnabled = true;
                                    }
                                }));
                            }
                            break;
                        // Options follow the same steps and also set C10 to CallPut and C11 to the
                        // converted strike price, which is empty when zero or missing.
                        case (int)EnumQuote.EnumSecurityType.eOPTION:
                            {
                                QuoteDataOption qd = ((QuoteDataOption)QuoteData);
                                string symbol = qd.Security;

                                string strDate = qd.TradeDate.ToString();
                                strDate = string.Format("{0}/{1}/{2}", strDate.Substring(0, 4), strDate.Substring(4, 2), strDate.Substring(6, 2));
                                string strTime = string.Format("{0:00}:{1:00}:{2:00}", qd.FilledTime / 10000 % 100, qd.FilledTime / 100 % 100, qd.FilledTime % 100);

                                DateTime dtGMT = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);
                                DateTime dt = dtGMT.ToLocalTime();
                                strDate = dt.ToShortDateString();
                                strTime = dt.TimeOfDay.ToString();

                                string strExchange = qd.Exchange;
                                string name = qd.SecurityName;
                                string strChange = "";
                                if (qd.Change != long.MinValue)
                                {
                                    if (qd.Change < 0)
                                        strChange = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol ,Math.Abs(qd.Change)));
                                    else if (qd.Change > 0)
                                        strChange = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol ,qd.Change));
                                    else
                                        strChange = "";
                                }
                                string strChangePer = "0.00%";
                                if (qd.Change != long.MinValue && qd.ReferencePrice != long.MinValue)
                                {
                                    strChangePer = string.Format("{0:0.00}%", ((double)qd.Change / qd.ReferencePrice) * 100.0);
                                }

                                if (m_name == "")
                                    m_name = name;

                                Data data = new Data(
                                        symbol,
                                        m_name,
                                        qd.BestBid == 0 || qd.BestBid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol ,qd.BestBid),
                                        qd.BestAsk == 0 || qd.BestAsk == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.BestAsk),
                                        qd.TradingPrice == 0 || qd.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol ,qd.TradingPrice),
                                        strChange,
                                        strChangePer,
                                        qd.TradeQuantity.ToString(),
                                        qd.TradeVolume.ToString(),
                                        strTime,
                                        -1,
                                        strExchange);
                                data.C10 = qd.CallPut;
                                data.C11 = qd.StrikePrice == 0 || qd.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol , qd.StrikePrice);

                                SetData(data);

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    if (alert_symbol.Contains(m_symbol))
                                        alertImage.Visibility = System.Windows.Visibility.Visible;
                                    else
                                        alertImage.Visibility = System.Windows.Visibility.Collapsed;

                                    buyButton.IsEnabled = true;
                                    sellButton.IsEnabled = true;
                                    numberBox.IsEnabled = true;
                                }));
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the two framework groups registered in the constructor. QuoteCustomClearBorder
        /// unfocuses whichever tile is focused and clears the shared reference. UpdateAlertStatus
        /// replies carry a string array whose entry 2 is the symbol and entry 3 the alert status.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string group = Group.ToString();
            switch (group) 
            {
                case "QuoteCustomClearBorder":
                    if(FocusedUserControl != null)
                    {
                        FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused", null) as Style;
                        FocusedUserControl = null;
                    }
                    break;
                case "UpdateAlertStatus":
                    if (MsgType == MessageType.ReplyMessage)
                    {
                        string[] data = MsgData as string[];

                        // Missing arrays and arrays shorter than four entries are ignored.
                        if (data == null || data.GetLength(0) < 4)
                            return;

                        string symbol = data[2];

                        // An enabled status adds the symbol only if it is not already listed, and
                        // any other status removes it, so repeated messages leave at most one
                        // entry.
                        if (Convert.ToInt32(data[3]) == (int)ProductAlert.OrderStatus.Enabled)
                        {
                            if(!alert_symbol.Contains(symbol))
                                alert_symbol.Add(symbol);
                        }
                        else
                        {
                            if (alert_symbol.Contains(symbol))
                                alert_symbol.Remove(symbol);
                        }

                        // The icon is refreshed even when the message was about another symbol,
                        // since it depends only on whether this tile's symbol is listed.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            if (alert_symbol.Contains(m_symbol))
                                alertImage.Visibility = System.Windows.Visibility.Visible;
                            else
                                alertImage.Visibility = System.Windows.Visibility.Collapsed;
                        }));
                    }
                    break;
            }
        }
    }
}
