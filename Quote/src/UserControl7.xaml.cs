/*
 * Drives one quote tile in a custom watch panel: the tile holds one symbol, shows its latest
 * trade, change, bid and ask through the bound CustomData object CD, passes buy and sell data on
 * as OrderBox_QuoteMonitor messages, keeps a lot count, and can be dragged to swap with another
 * tile or removed. A symbol arrives through AddIdFromOther, either from a drop or from another
 * tile. It clears the old symbol, sets the lot step from the symbol's second dot segment, and then
 * subscribes right away or starts a background connect whose connected message subscribes later.
 * Quote callbacks from QuoteAPI turn each update into display strings and background colours.
 * Changes of symbol, name and lot count are reported to UserControl5.self under children_index so
 * the panel can save its list. The static FocusedUserControl and the static trash cursor are
 * shared by all tiles, so only one tile shows the focused border at a time.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Interop;
using TCoreAPI;
using TQuote;
using TCQuoteWrapperAPILib;
using MessageType = I4Framework.Define.MessageType;

namespace Quote {
    public partial class UserControl7 : UserControl
    {
        /// <summary>
        /// Set as the DataContext in the constructor. Prices, volumes, id, time, colours and
        /// visibilities are written into its properties instead of into controls, and the bindings
        /// show them.
        /// </summary>
        public CustomData CD = new CustomData();
        /// <summary>
        /// Assigned on the background thread that Connect starts, and null until then. While it is
        /// null, Connect will start a new connection attempt and ClearData skips unsubscribing.
        /// </summary>
        private TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Last lot count reported through UserControl5.self.ChangeNum. MouseMove and
        /// numberBox_ValueChanged compare against it, so a count is reported only when it differs
        /// from the previous one.
        /// </summary>
        private int num = 1;

        /// <summary>
        /// Window-relative point where the left button went down. MouseMove measures the drag
        /// distance from this point.
        /// </summary>
        public Point startPoint;
        /// <summary>
        /// Set on left-button down and cleared when the button is found released or a drag ends. A
        /// drag can start only while it is true.
        /// </summary>
        public bool isDragging;
        public bool isRemoving = false;
        /// <summary>
        /// Becomes true only on the connected command message. After that, AddIdFromOther
        /// subscribes new symbols directly instead of calling Connect.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// Slot of this tile in the panel. Every UserControl5.self call here that adds, removes or
        /// changes a list entry is keyed by it.
        /// </summary>
        public int children_index = 0;
        private string groupID = string.Empty;
        /// <summary>
        /// Snapshot of this tile, built when a drag starts and shown while the drag effect is Move.
        /// </summary>
        Cursor Cursor_self;
        /// <summary>
        /// Shared by all tiles and built once, by the first tile created without isDragImage. It is
        /// shown while a drag has no accepting target, which is the case that clears the tile when
        /// the drop ends.
        /// </summary>
        static Cursor Cursor_Trash;
        /// <summary>
        /// Display name of the held symbol. It is replaced by the lookup name when SymbolCheck or
        /// SubQuote finds a row.
        /// </summary>
        public string m_name = "";
        /// <summary>
        /// Empty string means the tile holds no symbol. Most handlers return early on it, and
        /// ClearData resets it.
        /// </summary>
        public string m_symbol = "";
        /// <summary>
        /// The one tile currently drawn with the focused border, shared across instances. It is set
        /// by MakeThisFocused and the click handlers, and cleared by the QuoteCustomClearBorder
        /// message.
        /// </summary>
        public static UserControl7 FocusedUserControl;
        private bool AfterDisconnected;
        /// <summary>
        /// Turned on by the first symbol lookup update. From then on, AddIdFromOther validates each
        /// new symbol at once through SymbolCheck.
        /// </summary>
        private bool bSymbolCheck;
        /// <summary>
        /// Symbols with an enabled alert, kept up to date from UpdateAlertStatus messages. Each
        /// tile keeps its own list and shows the alert mark when its own symbol is in it.
        /// </summary>
        private List<string> alert_symbol = new List<string>();
        /// <summary>
        /// With isDragImage set, the tile only hides the content bound to TempVisibility and wires
        /// no handlers or messages, so it reacts to no input. Otherwise it wires the mouse, drag,
        /// button and lot box handlers and registers the two message groups that
        /// OnFrameworkMessageEx checks for.
        /// </summary>
        public UserControl7(bool isDragImage = false)
        {
            try
            {
                InitializeComponent();
                AllowDrop = true;
                DataContext = CD;

                if (isDragImage)
                {
                    CD.TempVisibility = Visibility.Hidden;
                }
                else
                {
                    buyButton.Click += buyButton_Click;
                    sellButton.Click += sellButton_Click;

                    MouseLeftButtonDown += UserControl7_MouseLeftButtonDown;
                    MouseMove += UserControl7_MouseMove;
                    MouseLeave += UserControl7_MouseLeave;
                    DragOver += UserControl7_DragOver;
                    DragEnter += UserControl7_DragEnter;
                    DragLeave += UserControl7_DragLeave;
                    
                    numberBox.MouseEnter += numberBox_MouseEnter;
                    numberBox.MouseLeave += numberBox_MouseLeave;

                    MouseLeftButtonUp += UserControl7_MouseLeftButtonUp;

                    numberBox.GotFocus += NumberBox_GotFocus;
                    numberBox.LostFocus += NumberBox_LostFocus;

                    // The trash cursor is static, so only the first tile builds it and later tiles
                    // reuse it.
                    if (Cursor_Trash == null)
                    {
                        Cursor_Trash = I4Framework.Utilities.CursorHelper.CreateCursor(new Image() { Source = Func.GetBitmapImage(this, "trash_can.png", true, true), Height = 72 }, 0, 0, 96, 96);
                    }

                    Func.RegisterMessage(this, "QuoteCustomClearBorder", false);
                    Func.RegisterMessage(this, "UpdateAlertStatus", false);
                }

                
            }
            catch (Exception exp)
            {
                // Setup failures are logged and not rethrown, so the tile can exist with only part
                // of its handlers wired.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }

        }
        /// <summary>
        /// Sends isEditFocused with false when the lot box loses focus. Together with
        /// NumberBox_GotFocus it brackets the time the box is being edited.
        /// </summary>
        private void NumberBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(this, MessageType.Request, false, "isEditFocused");
        }

        /// <summary>
        /// Sends isEditFocused with true as a request when the lot box gains focus.
        /// </summary>
        private void NumberBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(this, MessageType.Request, true, "isEditFocused");
        }

        /// <summary>
        /// Hides the message overlay when the pointer leaves. MouseMove shows it again while no
        /// button is pressed and text_msg has text.
        /// </summary>
        private void UserControl7_MouseLeave(object sender, MouseEventArgs e)
        {
            canvas_msg.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Validates m_symbol with a synchronous lookup. An empty result, or a first row containing
        /// "(null)" in any letter case, queues removal of the slot, a clear and a save. Otherwise
        /// the first row is split on commas: field 1 becomes the name, field 0 is stored in the
        /// panel list, and the chart menu is attached. List and menu work goes through
        /// Dispatcher.BeginInvoke so it runs on the tile's dispatcher whichever thread calls this.
        /// </summary>
        private void SymbolCheck()
        {
            try
            {
                if (m_symbol == "") return;
                List<string> results = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, m_symbol);
                string checkmsg = "SymbolCheck " + m_symbol + ":";
                // The first row is appended to the log line only when one exists, so an empty
                // lookup logs just the prefix.
                if (results.Count() > 0)
                {
                    checkmsg += results[0];
                }
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { checkmsg });
                if (results.Count == 0 || results[0].ToLower().Contains("(null)"))
                {
                    try
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            // The slot is dropped from the panel list, the tile is emptied, and
                            // the panel is saved after both.
                            UserControl5.self.RemoveIdIntoList(children_index);
                            ClearData();
                            UserControl5.self.SaveCustom();

                            isRemoving = false;
                        }));
                    }
                    catch (Exception exp)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
                    }
                    return;
                }

                // A row with fewer than two comma fields throws here and is only logged, leaving
                // the name and list unchanged.
                string[] fields = results[0].Split(',');
                m_name = fields[1];
                CD.Name = m_name;
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // The chart menu is attached only after a symbol passes validation.
                        // AddIdFromOther removes it again when the tile is emptied.
                        MyGrid.ContextMenu = this.CreateContentMenu();
                        UserControl5.self.AddIdIntoList(children_index, fields[0], m_name);
                        UserControl5.self.SaveCustom();
                    }));
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }
        /// <summary>
        /// Runs when the quote API reports a lookup update. It enables validation for later symbol
        /// changes and validates the current symbol right away, skipping an empty tile.
        /// </summary>
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            try
            {
                if (m_symbol != "")
                {
                    bSymbolCheck = true;
                    SymbolCheck();
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Focuses the tile first, even when it is empty. If it holds a symbol, the handler packs
        /// the symbol, displayed name, ask price and lot count into a DataObject with Side "1" and
        /// sends it as a Request to OrderBox_QuoteMonitor. Marking the click handled stops it from
        /// routing further up.
        /// </summary>
        private void sellButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                MakeThisFocused();
                if (m_symbol == "") return;
                TCoreAPI.DataObject DO = new TCoreAPI.DataObject();
                DO.Symbol = m_symbol;
                DO.SecurityName = nameLabel.Text;
                // A fractional part, when present, is joined to the whole part with a space. For
                // example, "101" and "3/8" give "101 3/8"; with no fraction only the whole part is
                // sent.
                DO.Price = CD.AskPrice1 + (CD.AskPrice2 != "" ? " " + CD.AskPrice2 : "");
                DO.Qty = numberBox.Value.ToString();
                DO.Side = "1";

                Func.SendMessage(this, MessageType.Request, DO, "OrderBox_QuoteMonitor");
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Works like sellButton_Click but uses the bid prices, Side "2" and a Command message. The
        /// focus change is done inline with the same two styles that MakeThisFocused uses.
        /// </summary>
        private void buyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (FocusedUserControl != null) FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused") as Style;
                FocusedUserControl = this;
                FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_Focused") as Style;
                if (m_symbol == "") return;
                TCoreAPI.DataObject DO = new TCoreAPI.DataObject();
                DO.Symbol = m_symbol;
                DO.SecurityName = nameLabel.Text;
                DO.Price = CD.BidPrice1 + (CD.BidPrice2 != "" ? " " + CD.BidPrice2 : "");
                DO.Qty = numberBox.Value.ToString();
                DO.Side = "2";

                Func.SendMessage(this, MessageType.Command, DO, "OrderBox_QuoteMonitor");
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Releasing the left button over the tile focuses it. If the tile holds a symbol, its
        /// symbol and name are also sent in two requests, QuoteCustomChangeSymbol and
        /// I4_ChangeSymbol.
        /// </summary>
        private void UserControl7_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (FocusedUserControl != null) FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused") as Style;
                FocusedUserControl = this;
                FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_Focused") as Style;
                if (m_symbol == "") return;
                TCoreAPI.DataObject DO = new TCoreAPI.DataObject();
                DO.Symbol = m_symbol;
                DO.SecurityName = m_name;
                Func.SendMessage(this, MessageType.Request, DO, "QuoteCustomChangeSymbol");
                Func.SendMessage(this, MessageType.Request, DO, "I4_ChangeSymbol");
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// True while the pointer is over the lot box. MouseMove then skips drag handling, so
        /// spinning or selecting in the box does not start a drag of the tile.
        /// </summary>
        bool doNotMove = false;
        private void numberBox_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                doNotMove = false;
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }
        private void numberBox_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                doNotMove = true;
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Reports a click on the alert image as a Response on AlertLog that carries no data.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Func.SendMessage(this, MessageType.Response, null, "AlertLog");
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Only records where a possible drag begins. The drag itself starts in MouseMove once the
        /// pointer has travelled far enough.
        /// </summary>
        private void UserControl7_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                startPoint = e.GetPosition(null);
                isDragging = true;
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Does two jobs on every move. First it syncs a typed lot count from the box text; then,
        /// unless the pointer is over the box, it runs the drag logic. A drag needs the left button
        /// held, isDragging set, a symbol present and movement past the system drag distance.
        /// DoDragDrop blocks until the drop ends, and its result decides whether the tile is
        /// cleared or takes over the target tile's symbol.
        /// </summary>
        private void UserControl7_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                int newnum;
                // Text of 0 or less is rewritten to "0" and text above 99999 to "99999", leaving
                // num unchanged. For example, typing 150 while num is 100 stores 150, sets the box
                // value and queues ChangeNum with 150.
                if (int.TryParse(numberBox.Text, out newnum) && num != newnum)
                {
                    if (newnum <= 0)
                        numberBox.Text = "0";
                    else if (newnum > 99999)
                        numberBox.Text = "99999";
                    else
                    {
                        num = newnum;
                        numberBox.Value = num;

                        // Queued at Background priority, so the panel update runs after pending
                        // input and rendering work.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            UserControl5.self.ChangeNum(children_index, newnum);
                        }));
                    }
                }

                // The count sync above still runs while the pointer is over the box; only the drag
                // part is skipped.
                if (doNotMove) return;

                // With the button up, any pending drag is cancelled and the message overlay is
                // shown when text_msg has text.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    if (text_msg.Text != "") canvas_msg.Visibility = System.Windows.Visibility.Visible;
                    isDragging = false;
                    return;
                }

                // Get the current mouse position
                Point mousePos = e.GetPosition(null);
                Vector diff = startPoint - mousePos;

                if (isDragging && m_symbol != "")
                {
                    // Movement past the system minimum on either axis starts the drag. For
                    // instance, a 5 pixel horizontal move starts it when the horizontal minimum is
                    // 4, whatever the vertical move.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        try
                        {
                            canvas_msg.Visibility = System.Windows.Visibility.Collapsed;
                            // Initialize the drag & drop operation
                            System.Windows.DataObject dragData = new System.Windows.DataObject();
                            // RemoveFromPanel marks the payload as coming from a tile, and the
                            // drag and drop handlers check for it. The a_ keys carry this tile's
                            // symbol, name and lot count to the target.
                            dragData.SetData("RemoveFromPanel", this.GetHashCode());
                            dragData.SetData("a_symbol", m_symbol);
                            dragData.SetData("a_name", m_name);
                            dragData.SetData("a_num", numberBox.Value);

                            Cursor_self = I4Framework.Utilities.CursorHelper.CreateCursor(this, 0, 0, 96, 96);

                            GiveFeedbackEventHandler gfe = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            // The feedback handler is attached only for this drag and detached
                            // right after DoDragDrop returns, so repeated drags do not stack
                            // handlers.
                            this.GiveFeedback += gfe;

                            DragDropEffects de = DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                            this.GiveFeedback -= gfe;
                            isDragging = false;
                            // None means no target accepted the drop, and that counts as a
                            // removal: the slot leaves the list, the tile is cleared and the panel
                            // is saved.
                            if (de == DragDropEffects.None)
                            {
                                UserControl5.self.RemoveIdIntoList(children_index);
                                ClearData();
                                UserControl5.self.SaveCustom();
                                isRemoving = false;
                            }
                            else if (de == DragDropEffects.Move)
                            {
                                // The b_ keys are present when a target tile wrote its own data in
                                // DragEnter. When that symbol differs, this tile takes the
                                // target's symbol, name and count, which is this side of the swap
                                // that the target's Drop handler completes.
                                if (dragData.GetDataPresent("b_symbol"))
                                {
                                    if (dragData.GetData("b_symbol").ToString() != m_symbol)
                                    {
                                        AddIdFromOther(dragData.GetData("b_symbol").ToString(), dragData.GetData("b_name").ToString(),
                                            Convert.ToInt32(dragData.GetData("b_num").ToString()));
                                        // If the target was empty, this tile is now empty too, and
                                        // its slot is removed from the list.
                                        if(m_symbol == "") UserControl5.self.RemoveIdIntoList(children_index);
                                    }
                                }
                            }

                        }
                        catch (Exception exp)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Replaces the system drag cursors with the tile snapshot while the target accepts a Move,
        /// and with the trash cursor otherwise. The trash cursor matches the None result that
        /// clears the tile.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                if (e.Effects == DragDropEffects.Move)
                {
                    Mouse.SetCursor(Cursor_self);
                }
                else
                {
                    Mouse.SetCursor(Cursor_Trash);
                }

                e.UseDefaultCursors = false;
                e.Handled = true;
                
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Starts ConnectQuoteAPI on a new thread only while QuoteAPI is null. Subscription then
        /// waits for the connected message in QuoteAPI_OnCommandMsg.
        /// </summary>
        private void Connect()
        {
            if(QuoteAPI == null)
            {
                Thread t = new Thread(new ThreadStart(ConnectQuoteAPI));
                t.Start();
                
            }
        }

        /// <summary>
        /// Gets the tile's quote API, hooks its quotes, login message and symbol updates, and connects; the login
        /// message subscribes the tile's symbol.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            // A null API leaves QuoteAPI null and isConnected false, so the next AddIdFromOther
            // for a non-empty symbol tries again through Connect.
            QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
            if (QuoteAPI == null)
                return;
            // The three handlers are hooked before Connect, so the connected message that triggers
            // the first subscription has a handler to reach.
            QuoteAPI.OnQuoteData += new _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData);
            QuoteAPI.OnCommandMsg += new _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
            QuoteAPI.OnSymbolLookupUpdate += new _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler(QuoteAPI_OnSymbolLookupUpdate);
            TCoreAPI.Quote.Connect(QuoteAPI, 0);
        }

        /// <summary>
        /// Answers payloads marked RemoveFromPanel with a Move effect. Effect and handled flag are
        /// set inside a dispatcher callback queued for later.
        /// </summary>
        private void UserControl7_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (e.Data.GetDataPresent("RemoveFromPanel"))
                    {
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;

                    }
                }));
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }
        /// <summary>
        /// Besides accepting tile payloads, writes this tile's symbol, name and lot count under the
        /// b_ keys into the shared drag data. The source tile reads them after DoDragDrop returns.
        /// </summary>
        private void UserControl7_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (e.Data.GetDataPresent("RemoveFromPanel"))
                    {
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;

                        // The data is written only when the event came from a child element, not
                        // from the tile element itself.
                        if (sender != e.OriginalSource)
                        {   //決定 drop 到的 UserControl7
                            e.Data.SetData("b_symbol", m_symbol);
                            e.Data.SetData("b_name", m_name);
                            e.Data.SetData("b_num", numberBox.Value);
                        }
                    }
                }));
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }
        /// <summary>
        /// Sets the effect to None for tile payloads when the pointer leaves, using the same queued
        /// callback pattern as DragOver.
        /// </summary>
        private void UserControl7_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (e.Data.GetDataPresent("RemoveFromPanel"))
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                    }
                }));
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Checks three payload kinds in order: AddToPanel, AddToPanelT, and another tile's
        /// RemoveFromPanel data. Each kind ends in AddIdFromOther, and the tile is focused
        /// afterwards whatever the payload was.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (e.Data.GetDataPresent("AddToPanel"))
                    {   //目標 gridlist or sql
                        symbolandname item = e.Data.GetData("AddToPanel") as symbolandname;
                        // A symbol with at least three dot segments and "S" as the second starts
                        // at 100 units; every other symbol starts at 1. For example, "X.S.Y" gives
                        // 100, while "X.F.Y" or "X.S" gives 1.
                        int num = 1;
                        if (item.Symbol != "")
                        {
                            string[] parts = item.Symbol.Split('.');
                            if (parts.Length > 2)
                            {
                                if (parts[1] == "S")
                                {
                                    num = 100;
                                }
                                else
                                {
                                    num = 1;
                                }
                            }
                        }
                        AddIdFromOther(item.Symbol, item.Name, num);
                    }
                    else if (e.Data.GetDataPresent("AddToPanelT"))
                    {   //目標 tquote
                        TQuoteMouseEvents item = e.Data.GetData("AddToPanelT") as TQuoteMouseEvents;

                        // Items of this kind always start with a lot count of 1, and
                        // AddIdFromOther still applies the stock step of 100 when the symbol
                        // matches.
                        AddIdFromOther(item.strSymbol, item.strName,1);
                    }
                    else if (e.Data.GetDataPresent("RemoveFromPanel"))
                    {   //目標 自定義 UserControl7
                        // Dropping a tile onto one with the same symbol changes nothing. Otherwise
                        // this tile takes the source's symbol, name and count, the half of the
                        // swap that mirrors the one in MouseMove.
                        if (e.Data.GetDataPresent("a_symbol"))
                        {
                            if (e.Data.GetData("a_symbol").ToString() != m_symbol)
                            {
                                AddIdFromOther(e.Data.GetData("a_symbol").ToString(), e.Data.GetData("a_name").ToString(),
                                    Convert.ToInt32(e.Data.GetData("a_num").ToString()));
                            }
                        }
                    }
                    MakeThisFocused();
                }));
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }
        /// <summary>
        /// Moves the focused border. The previous tile gets the not-focused style before the static
        /// field points at this tile, so a tile re-focusing itself ends up focused.
        /// </summary>
        private void MakeThisFocused()
        {
            try
            {
                if (FocusedUserControl != null) FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused") as Style;
                FocusedUserControl = this;
                FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_Focused") as Style;
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Builds a one-item menu whose header joins a fixed prefix with the Quote.k48 resource
        /// text, with a 16 by 16 icon. If building fails, the menu is still returned, possibly
        /// without its item.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                MenuItem item1 = new MenuItem();
                item1.Header = "开启" + Func.GetResource("Quote.k48").ToString();
                Image image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/MultiCharts.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 16;
                image.Width = 16;
                item1.Icon = image;
                item1.Tag = "1";
                item1.FontSize = 14;
                item1.Click += item1_Click;

                menu.Items.Add(item1);

            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
            return menu;
        }
        /// <summary>
        /// Publishes the MCOPENCHART topic with the symbol rewritten by GetRealSymbolString. The
        /// call takes param by reference, and it is not read afterwards.
        /// </summary>
        private void item1_Click(object sender, RoutedEventArgs e)
        {
            object param = null;
            QuoteAPI.TopicPublish("MCOPENCHART", 1, GetRealSymbolString(m_symbol), ref param);
        }
        /// <summary>
        /// Empties the tile: it unsubscribes the old symbol when the API exists, resets the names
        /// and every quote field, restores lot defaults of 1 and shows the content bound to
        /// TempVisibility. A tile that already holds no symbol returns at once, so its display is
        /// left as it was.
        /// </summary>
        public void ClearData()
        {
            try
            {
                if (m_symbol == "")
                {
                    return;
                }
                if (QuoteAPI != null)
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_symbol);
                }
                m_name = "";
                m_symbol = "";
                // The dark theme gets darkcolor and any other theme a transparent background.
                // ChangeBgColor uses a white brush for the light no-data case instead.
                CD.BgColor = (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark") ? darkcolor : Brushes.Transparent;
                CD.Id = "";
                CD.Name = "";
                CD.Time = "";
                CD.Price = "";
                CD.Percent = "";
                CD.Change = "";
                CD.Volume = "";

                CD.BidPrice1 = "";
                CD.BidPrice2 = "";
                CD.BidVolume = "";

                CD.AskPrice1 = "";
                CD.AskPrice2 = "";
                CD.AskVolume = "";

                // Lot defaults go back to 1. AddIdFromOther raises them to 100 again for stock
                // symbols.
                CD.DefaultValue = 1;
                CD.IncrementValue = 1;
                CD.TempVisibility = Visibility.Visible;
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }

        }
        /// <summary>
        /// Background for the dark theme, used when a tile is cleared and when a new symbol has no
        /// quote yet.
        /// </summary>
        SolidColorBrush darkcolor = (SolidColorBrush)new BrushConverter().ConvertFromString("#1d1d1d");
        /// <summary>
        /// Picks the tile background from the change text built in QuoteAPI_OnQuoteData. A ▲ gives
        /// the red brush, a ▼ the green one, and empty or other text the gray one. The marker
        /// NO_DATA gives the theme's neutral colour.
        /// </summary>
        private void ChangeBgColor(string value)
        {
            try
            {
                if (value == "NO_DATA")
                {
                    CD.BgColor = (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark") ? darkcolor : (Func.GetResource("CustomBorderBackgroundWhiteBrush") as SolidColorBrush);
                }
                else if (value.IndexOf("▲") >= 0)
                {
                    CD.BgColor = Func.GetResource("CustomBorderBackgroundRedBrush") as SolidColorBrush;
                }
                else if (value.IndexOf("▼") >= 0)
                {
                    CD.BgColor = Func.GetResource("CustomBorderBackgroundGreenBrush") as SolidColorBrush;
                }
                else
                {
                    CD.BgColor = Func.GetResource("CustomBorderBackgroundGrayBrush") as SolidColorBrush;
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }
        /// <summary>
        /// Loads a symbol into the tile, or empties it when symbol is empty. It clears the previous
        /// symbol first, sets the name, lot count and lot step, validates through SymbolCheck once
        /// lookups are enabled, and queues the subscription at ContextIdle priority so it runs
        /// after pending UI work.
        /// </summary>
        public void AddIdFromOther(string symbol, string name, int num)
        {
            try
            {
                ClearData();

                if (symbol != "")
                {
                    CD.TempVisibility = Visibility.Hidden;

                    CD.Name = name;

                    ChangeBgColor("NO_DATA");

                    // This value is replaced below for symbols with three or more segments;
                    // shorter symbols keep it.
                    numberBox.Value = num;

                    CD.BuySellEnable = true;
                }

                m_symbol = symbol;
                if (symbol != "")
                {
                    // With three or more dot segments, "S" in the second gives a step and minimum
                    // of 100, and anything else gives 1; the passed count becomes the default and
                    // the box value in both cases. For example, "A.S.B" with num 300 yields step
                    // 100 and value 300. With fewer segments, the step stays as ClearData left it.
                    string[] parts = symbol.Split('.');
                    if (parts.Length > 2)
                    {
                        if (parts[1] == "S")
                        {
                            if (num != 100)
                                CD.DefaultValue = num;
                            else
                                CD.DefaultValue = 100;

                            
                            CD.IncrementValue = 100;
                            numberBox.Minimum = CD.IncrementValue;
                            numberBox.Increment = CD.IncrementValue;
                            numberBox.Value = CD.DefaultValue;
                        }
                        else
                        {
                            if (num != 1)
                                CD.DefaultValue = num;
                            else
                                CD.DefaultValue = 1;
                            
                            CD.IncrementValue = 1;
                            numberBox.Minimum = CD.IncrementValue;
                            numberBox.Increment = CD.IncrementValue;
                            numberBox.Value = CD.DefaultValue;
                        }
                    }
                }

                // Set after m_symbol, so SymbolCheck and SubQuote can still replace it with the
                // lookup name.
                m_name = name;

                if (bSymbolCheck)
                {
                    SymbolCheck();
                }
                
                // For an empty symbol, drops the menu and stores an empty slot. Otherwise it
                // subscribes now if connected, or starts a connect whose connected message
                // subscribes m_symbol.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    if (symbol == "")
                    {
                        MyGrid.ContextMenu = null;
                        UserControl5.self.AddIdIntoList(children_index, "", "");
                    }
                    else
                    {
                        if (isConnected)
                        {
                            SubQuote(symbol);
                        }
                        else
                        {
                            Connect();
                        }
                    }


                }));
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Looks the symbol up and subscribes it in both outcomes. A found row supplies the name
        /// from its second comma field, while a missing or "(null)" row stores the slot with an
        /// empty name. The list update and the save are queued on the dispatcher in both cases.
        /// </summary>
        private void SubQuote(string symbol)
        {
            try
            {
                if (QuoteAPI == null) return;
                List<string> results = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol);
                if (results.Count() == 0 || results[0].ToLower().Contains("(null)"))
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        UserControl5.self.AddIdIntoList(children_index, symbol, "");
                        UserControl5.self.SaveCustom();
                    }));
                    return;
                }
                string[] fields = results[0].Split(',');
                m_name = fields[1];
                CD.Name = m_name;
                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    UserControl5.self.AddIdIntoList(children_index, symbol, m_name);
                    UserControl5.self.SaveCustom();
                }));
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Only MsgType 2 is handled. Code 0 marks a break while the tile holds a symbol. Code 1
        /// marks the connection up and subscribes the current symbol, which is how a symbol set
        /// before connecting gets its first quotes.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                if (MsgCode == 0)
                {   //EMsg_Break
                    if (m_symbol != "")
                    {   
                        AfterDisconnected = true;
                    }
                }
                else if (MsgCode == 1)
                {   //EMsg_Connected
                    isConnected = true;
                    SubQuote(m_symbol);
                }
            }
        }
        /// <summary>
        /// Turns a quote update into display strings. Only eDataQuote data for stock, future and
        /// option types is handled, and each branch first checks that the symbol's second dot
        /// segment matches its type. Each branch also unsubscribes and stops when the tile's name
        /// is empty. The three branches then share the same steps: time conversion, change and
        /// percentage, bid and ask splitting, writing CD, background colour, alert mark and hiding
        /// the content bound to TempVisibility.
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
                            try
                            {
                                QuoteDataStock Quote = (QuoteDataStock)QuoteData;
                                string[] symbolParts = Quote.Symbol.Split('.');
                                // This break leaves the switch, so a stock quote whose second
                                // segment is not "S" is ignored.
                                if (symbolParts[1] != "S") break;
                                // An empty name means the tile was cleared after subscribing, so
                                // the symbol is unsubscribed instead of shown.
                                if (CD.Name == "")
                                {
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, Quote.Symbol);
                                    return;
                                }
                                #region 日期和時間
                                String day = Quote.TradeDate.ToString();
                                String time = "";
                                try
                                {
                                    // TradeDate is read as yyyyMMdd digits and FilledTime as
                                    // HHmmss; for example, FilledTime 93015 gives 09:30:15. The
                                    // pair is parsed as UTC and shown as local time of day, and a
                                    // parse failure leaves the time empty.
                                    if (day.Length >= 8)
                                    {
                                        day = day.Substring(0, 4) + "/" + day.Substring(4, 2) + "/" + day.Substring(6, 2);
                                    }

                                    time = String.Format("{0:00}:{1:00}:{2:00}",
                                        Quote.FilledTime / 10000 % 100, Quote.FilledTime / 100 % 100, Quote.FilledTime % 100);

                                    DateTime mdt = DateTime.SpecifyKind(DateTime.Parse(day + " " + time), DateTimeKind.Utc);
                                    DateTime localDateTime = mdt.ToLocalTime();

                                    day = localDateTime.ToShortDateString();
                                    time = localDateTime.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    time = "";
                                }
                                #endregion
                                #region 現價、漲幅、漲跌
                                string change = "";
                                // long.MinValue marks a missing value. A positive change gets ▲, a
                                // negative one gets ▼ with its absolute value, and zero gives an
                                // empty string, which ChangeBgColor turns gray.
                                if (Quote.Change != long.MinValue)
                                {
                                    change = Quote.Change < 0 ?
                                        string.Format("▼{0}", Util.ConvertToDisplay(Quote.Symbol, Math.Abs(Quote.Change))) :
                                        Quote.Change > 0 ?
                                        string.Format("▲{0}", Util.ConvertToDisplay(Quote.Symbol, Quote.Change)) : "";
                                }

                                string percentage = "0.00%";
                                // For example, Change 150 over ReferencePrice 10000 gives
                                // "(1.50%)". A zero reference price shows "-", and a missing
                                // change or reference keeps "0.00%" without parentheses.
                                if (Quote.Change != long.MinValue && Quote.ReferencePrice != long.MinValue)
                                {
                                    if (Quote.ReferencePrice == 0)
                                    {
                                        percentage = "-";
                                    }
                                    else
                                    {
                                        percentage = string.Format("({0:0.00}%)", (Quote.Change / (double)Quote.ReferencePrice) * 100);
                                    }
                                }
                                #endregion
                                #region 判斷Id
                                string[] symbolArray = Quote.Symbol.Split('.');
                                // The fourth dot segment is shown as the id. A symbol with fewer
                                // than four segments throws here, and the update is only logged.
                                string ProdId = symbolArray[3];
                                #endregion
                                #region Bid, Ask VB

                                // Both 0 and long.MinValue mean no price, and either shows as
                                // empty.
                                string bPrice = Quote.Bid == 0 || Quote.Bid == long.MinValue ? 
                                    "" : Util.ConvertToDisplay(Quote.Symbol, Quote.Bid);
                                string bPrice2 = "";

                                string aPrice = Quote.Ask == 0 || Quote.Ask == long.MinValue ?
                                    "" : Util.ConvertToDisplay(Quote.Symbol, Quote.Ask);
                                string aPrice2 = "";

                                //Convert Bid and Ask
                                try {
                                    // A display such as "101 3/8" is split at the space into "101"
                                    // and "3/8". If the split has no second part, it throws and
                                    // both bid and ask are blanked.
                                    if(bPrice.Contains("/")) {           
                                            String[] convertedBid = bPrice.Split(' ');
                                            bPrice = convertedBid[0];
                                            bPrice2 = convertedBid[1];      
                                }
                                if(aPrice.Contains("/")) {
                                            String[] convertedAsk = aPrice.Split(' ');
                                            aPrice = convertedAsk[0];
                                            aPrice2 = convertedAsk[1];      //small number
                                        
                                }
                                }
                                catch(Exception)
                                {
                                    aPrice = "";
                                    bPrice = "";
                                }
                                #endregion

                                CD.Id = ProdId;
                                CD.Time = time;
                                CD.Price = Quote.TradingPrice == 0 ||
                                    Quote.TradingPrice == long.MinValue ? "" :
                                     Util.ConvertToDisplay(Quote.Symbol, Quote.TradingPrice);
                                CD.Percent = percentage;
                                CD.Change = change;
                                // Volumes are shown with a "Vol: " prefix and the raw quantity.
                                CD.Volume = "Vol: " + Quote.TradeQuantity;

                                CD.BidPrice1 = bPrice;
                                CD.AskPrice1 = aPrice;
                                CD.BidPrice2 = bPrice2;
                                CD.AskPrice2 = aPrice2;
                                CD.BidVolume = "Vol: " + Quote.BidVolume;
                                CD.AskVolume = "Vol: " + Quote.AskVolume;

                                // The alert mark is recomputed on every quote, so it follows
                                // alert_symbol even without an UpdateAlertStatus message.
                                ChangeBgColor(change);
                                if (alert_symbol.Contains(m_symbol))
                                {
                                    CD.AlertVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    CD.AlertVisibility = Visibility.Collapsed;
                                }
                                CD.TempVisibility = Visibility.Hidden;
                            }
                            catch (Exception exp)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
                            }
                            break;
                        case (int)EnumQuote.EnumSecurityType.eFUTURE:
                            try
                            {
                                QuoteDataFuture Quote = (QuoteDataFuture)QuoteData;

                                string[] symbolArray = Quote.Symbol.Split('.');
                                string ProdId = symbolArray[3];
                                // The fourth segment is read before this check, so a short symbol
                                // throws first. Unlike the stock and option branches, a wrong
                                // second segment here is logged before leaving the switch.
                                if (symbolArray[1] != "F")
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "symboltype !=  F"}); break;
                                }
                                // The unsubscribe here is also logged, unlike in the other two
                                // branches.
                                if (CD.Name == "")
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "CD.Name == "});
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, Quote.Symbol);
                                    return;
                                }
                                
                                #region 日期和時間
                                String day = Quote.TradeDate.ToString();
                                String time = "";
                                try
                                {
                                    if (day.Length >= 8)
                                    {
                                        day = day.Substring(0, 4) + "/" + day.Substring(4, 2) + "/" + day.Substring(6, 2);
                                    }

                                    time = String.Format("{0:00}:{1:00}:{2:00}",
                                        Quote.FilledTime / 10000 % 100, Quote.FilledTime / 100 % 100, Quote.FilledTime % 100);
                                    DateTime mdt = DateTime.SpecifyKind(DateTime.Parse(day + " " + time), DateTimeKind.Utc);
                                    DateTime localDateTime = mdt.ToLocalTime();

                                    day = localDateTime.ToShortDateString();
                                    time = localDateTime.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    time = "";
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "time空白" });
                                }
                                #endregion
                                #region 現價、漲幅、漲跌
                                string change = "";
                                if (Quote.Change != long.MinValue)
                                {
                                    change = Quote.Change < 0 ?
                                        string.Format("▼{0}", Util.ConvertToDisplay(Quote.Symbol, Math.Abs(Quote.Change))) :
                                        Quote.Change > 0 ?
                                        string.Format("▲{0}", Util.ConvertToDisplay(Quote.Symbol, Quote.Change)) : "";
                                }

                                string percentage = "0.00%";
                                if (Quote.Change != long.MinValue && Quote.ReferencePrice != long.MinValue)
                                {
                                    if (Quote.ReferencePrice == 0)
                                    {
                                        percentage = "-";
                                    }
                                    else
                                    {
                                        percentage = string.Format("({0:0.00}%)", (Quote.Change / (double)Quote.ReferencePrice) * 100);
                                    }
                                }
                                #endregion
                                #region 判斷Id
                                // The fifth segment, when present, is appended to the id after a
                                // space; for example, id "P" and segment "Q" give "P Q".
                                String strYear = "";
                                if (symbolArray.Length >= 5)
                                    strYear = symbolArray[4];
                                #endregion

                                #region Bid, Ask VB

                                string bPrice = Quote.Bid == 0 || Quote.Bid == long.MinValue ?
                                    "" : Util.ConvertToDisplay(Quote.Symbol, Quote.Bid);
                                string bPrice2 = "";

                                string aPrice = Quote.Ask == 0 || Quote.Ask == long.MinValue ?
                                    "" : Util.ConvertToDisplay(Quote.Symbol, Quote.Ask);
                                string aPrice2 = "";

                                //Convert Bid and Ask
                                try
                                {
                                    if (bPrice.Contains("/"))
                                    {
                                        String[] convertedBid = bPrice.Split(' ');
                                        bPrice = convertedBid[0];
                                        bPrice2 = convertedBid[1];
                                    }
                                    if (aPrice.Contains("/"))
                                    {
                                        String[] convertedAsk = aPrice.Split(' ');
                                        aPrice = convertedAsk[0];
                                        aPrice2 = convertedAsk[1];
                                    }
                                }
                                catch (Exception)
                                {
                                    aPrice = "";
                                    bPrice = "";
                                }
                                #endregion


                                CD.Id = ProdId + " " + strYear;
                                CD.Time = time;
                                CD.Price = Quote.TradingPrice == 0 ||
                                    Quote.TradingPrice == long.MinValue ? "" :
                                     Util.ConvertToDisplay(Quote.Symbol, Quote.TradingPrice);

                                CD.Percent = percentage;
                                CD.Change = change;
                                CD.Volume = "Vol: " + Quote.TradeQuantity;

                                CD.BidPrice1 = bPrice;
                                CD.AskPrice1 = aPrice;
                                CD.BidPrice2 = bPrice2;
                                CD.AskPrice2 = aPrice2;
                                CD.BidVolume = "Vol: " + Quote.BidVolume;
                                CD.AskVolume = "Vol: " + Quote.AskVolume;

                                ChangeBgColor(change);
                                if (alert_symbol.Contains(m_symbol))
                                {
                                    CD.AlertVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    CD.AlertVisibility = Visibility.Collapsed;
                                }
                                CD.TempVisibility = Visibility.Hidden;
                            }
                            catch (Exception exp)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
                            }
                            break;
                        case (int)EnumQuote.EnumSecurityType.eOPTION:
                            try
                            {
                                QuoteDataOption Quote = (QuoteDataOption)QuoteData;
                                string[] symbolParts = Quote.Symbol.Split('.');
                                // This break leaves the switch, so an option quote whose second
                                // segment is not "O" is ignored.
                                if (symbolParts[1] != "O") break;
                                if (CD.Name == "")
                                {
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, Quote.Symbol);
                                    return;
                                }
                                #region 日期和時間
                                String day = Quote.TradeDate.ToString();
                                String time = "";
                                try
                                {
                                    if (day.Length >= 8)
                                    {
                                        day = day.Substring(0, 4) + "/" + day.Substring(4, 2) + "/" + day.Substring(6, 2);
                                    }

                                    time = String.Format("{0:00}:{1:00}:{2:00}",
                                        Quote.FilledTime / 10000 % 100, Quote.FilledTime / 100 % 100, Quote.FilledTime % 100);
                                    DateTime mdt = DateTime.SpecifyKind(DateTime.Parse(day + " " + time), DateTimeKind.Utc);
                                    DateTime localDateTime = mdt.ToLocalTime();

                                    day = localDateTime.ToShortDateString();
                                    time = localDateTime.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    time = "";
                                }
                                #endregion
                                #region 現價、漲幅、漲跌

                                string change = "";
                                if (Quote.Change != long.MinValue)
                                {
                                    change = Quote.Change < 0 ?
                                        string.Format("▼{0}", Util.ConvertToDisplay(Quote.Symbol, Math.Abs(Quote.Change))) :
                                        Quote.Change > 0 ?
                                        string.Format("▲{0}", Util.ConvertToDisplay(Quote.Symbol, Quote.Change)) : "";
                                }

                                string percentage = "0.00%";
                                if (Quote.Change != long.MinValue && Quote.ReferencePrice != long.MinValue)
                                {
                                    if (Quote.ReferencePrice == 0)
                                    {
                                        percentage = "-";
                                    }
                                    else
                                    {
                                        percentage = string.Format("({0:0.00}%)", (Quote.Change / (double)Quote.ReferencePrice) * 100);
                                    }
                                }
                                #endregion
                                #region 判斷Id
                                string[] symbolArray = Quote.Symbol.Split('.');
                                string ProdId = symbolArray[3];
                                String strYear = "";
                                if (symbolArray.Length >= 5)
                                    strYear = symbolArray[4];
                                #endregion
                                #region Bid, Ask VB

                                string bPrice = Quote.Bid == 0 || Quote.Bid == long.MinValue ?
                                    "" : Util.ConvertToDisplay(Quote.Symbol, Quote.Bid);
                                string bPrice2 = "";

                                string aPrice = Quote.Ask == 0 || Quote.Ask == long.MinValue ?
                                    "" : Util.ConvertToDisplay(Quote.Symbol, Quote.Ask);
                                string aPrice2 = "";

                                //Convert Bid and Ask
                                try
                                {
                                    if (bPrice.Contains("/"))
                                    {
                                        String[] convertedBid = bPrice.Split(' ');
                                        bPrice = convertedBid[0];
                                        bPrice2 = convertedBid[1];
                                    }
                                    if (aPrice.Contains("/"))
                                    {
                                        String[] convertedAsk = aPrice.Split(' ');
                                        aPrice = convertedAsk[0];
                                        aPrice2 = convertedAsk[1];      //small number

                                    }
                                }
                                catch (Exception)
                                {
                                    aPrice = "";
                                    bPrice = "";
                                }
                                #endregion

                                // The option id adds the strike, converted by the same display
                                // rule as prices, with CallPut appended directly after it.
                                CD.Id = ProdId + " " + strYear + " " +
                                    Util.ConvertToDisplay(Quote.Symbol, Quote.StrikePrice)
                                    + Quote.CallPut;
                                CD.Time = time;
                                CD.Price = Quote.TradingPrice == 0 ||
                                    Quote.TradingPrice == long.MinValue ? "" :
                                     Util.ConvertToDisplay(Quote.Symbol, Quote.TradingPrice);
                                CD.Percent = percentage;
                                CD.Change = change;
                                CD.Volume = "Vol: " + Quote.TradeQuantity;

                                CD.BidPrice1 = bPrice;
                                CD.AskPrice1 = aPrice;
                                CD.BidPrice2 = bPrice2;
                                CD.AskPrice2 = aPrice2;
                                CD.BidVolume = "Vol: " + Quote.BidVolume;
                                CD.AskVolume = "Vol: " + Quote.AskVolume;

                                ChangeBgColor(change);
                                if (alert_symbol.Contains(m_symbol))
                                {
                                    CD.AlertVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    CD.AlertVisibility = Visibility.Collapsed;
                                }
                                CD.TempVisibility = Visibility.Hidden;
                            }
                            catch (Exception exp)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
                            }
                            break;
                    }
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }
        /// <summary>
        /// Rebuilds the dot-separated symbol, cutting the first two characters from each segment
        /// longer than five characters unless the symbol contains "TC.S". For example,
        /// "A.B.XXCODE1" becomes "A.B.CODE1". On an exception, the part built so far is returned.
        /// </summary>
        private string GetRealSymbolString(string symbol)
        {
        var result = "";
            try {
                string[] arrSymbol = symbol.Split('.');
                for(int i=0; i<arrSymbol.Count(); i++)
                {
                   if(arrSymbol[i].Length > 5 && symbol.Contains("TC.S")==false)
                   {
                       arrSymbol[i] = arrSymbol[i].Substring(2);
                   }
                   result += (i==0?"":".") + arrSymbol[i];   
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
            return result;
        }
        /// <summary>
        /// Handles the two registered groups. QuoteCustomClearBorder removes the focused border
        /// from whichever tile has it and leaves no tile focused. UpdateAlertStatus requests update
        /// this tile's alert list and alert mark.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string sGroup = Group.ToString();
            if (sGroup == "QuoteCustomClearBorder")
            {
                if (FocusedUserControl != null)
                {
                    FocusedUserControl.backBorder.Style = Func.GetResource("CustomPanelBorderStyle_NotFocused") as Style;
                    FocusedUserControl = null;
                }
            }
            else if(sGroup == "UpdateAlertStatus")
            {
                if (MsgType == MessageType.Request)
                {
                    string[] aryMsg = MsgData as string[];
                    // The message must carry at least four strings: index 2 is the symbol, and
                    // index 3 is the status code compared with ProductAlert.OrderStatus.Enabled.
                    if (aryMsg == null || aryMsg.GetLength(0) < 4) return;
                    string symbol = aryMsg[2];
                    if (Convert.ToInt32(aryMsg[3]) == (int)ProductAlert.OrderStatus.Enabled)
                    {   //alert run
                        // Duplicates are not added and absent symbols are not removed, so the list
                        // holds each symbol at most once.
                        if (!alert_symbol.Contains(symbol))
                        {
                            alert_symbol.Add(symbol);
                        }
                    }
                    else
                    {   //alert stop
                        if (alert_symbol.Contains(symbol))
                        {
                            alert_symbol.Remove(symbol);
                        }
                    }
                    // The mark is refreshed at once, without waiting for the next quote.
                    if (alert_symbol.Contains(m_symbol))
                    {   //alert run
                        CD.AlertVisibility = Visibility.Visible;
                    }
                    else
                    {   //alert stop
                        CD.AlertVisibility = Visibility.Collapsed;
                    }
                    
                }
            }
        }
        /// <summary>
        /// Reports a lot count change from the box value, for example after spin clicks. A value
        /// that fails to parse counts as 0. The num guard makes a second report of the same value a
        /// no-op, such as the one MouseMove causes by setting Value itself.
        /// </summary>
        private void numberBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                #region node
                int newnum = 0;
                int.TryParse(numberBox.Value.ToString(), out newnum);
                if (num == newnum) return;
                num = newnum;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    UserControl5.self.ChangeNum(children_index, newnum);
                }));
                #endregion
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }


    }
}
