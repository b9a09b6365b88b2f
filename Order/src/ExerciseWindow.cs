/*
 * Lets the user pick an account and one of its long option positions, then sends an
 * ExecEtfOptExercise request through ToggleButtons.TradeAPI.GeneralQuery. On load, broker/account
 * pairs from Common.list_all_position fill the account combobox. Choosing an account rebuilds the
 * position combobox, and choosing a position subscribes to its quote on the static QuoteAPI. When
 * a matching option quote arrives, its OptionStyle is stored on the position through the
 * dispatcher and the button state is recomputed. The static openWindows registry lets a window
 * drop stray subscriptions only when no other open window still watches that symbol.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Threading;


namespace Order
{
    /// <summary>
    /// ExerciseWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ExerciseWindow : Window
    {
        /// <summary>
        /// The position that both action buttons act on. It starts as the constructor argument and
        /// is replaced on each position selection. The account handler compares it by reference to
        /// preselect the matching combobox entry.
        /// </summary>
        private PositionData data;
        /// <summary>
        /// This is static and shared by every ExerciseWindow. Only a constructor that finds it null
        /// creates it; every window attaches its own handlers.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Registry of live windows. It is locked on every access because the quote callback reads
        /// it, and that callback may run off the UI thread. It is consulted before unsubscribing a
        /// symbol this window does not own.
        /// </summary>
        private static readonly List<ExerciseWindow> openWindows = new List<ExerciseWindow>();
        /// <summary>
        /// Symbol this window currently holds a quote subscription for; empty means none yet. It is
        /// replaced on each position selection, compared against incoming quotes, and unsubscribed
        /// on close.
        /// </summary>
        private string sub_symbol = "";

        public ExerciseWindow(PositionData pd)
        {
            // Events are attached in code after InitializeComponent, so the named controls already
            // exist when they are referenced here.
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            data = pd;
            this.Loaded += ExerciseWindow_Loaded;
            this.Closing += ExerciseWindow_Closing;
            this.btn_ok.Click += btn_ok_Click;
            this.btn_giveUp.Click += btn_giveUp_Click;
            this.btn_cancel.Click += btn_cancel_Click;
            this.combobox_position.SelectionChanged += combobox_position_SelectionChanged;
            this.combobox_account.SelectionChanged += combobox_account_SelectionChanged;
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
            }

            // Registration happens before the quote handlers are attached, so any quote this
            // window can receive already finds it in the registry.
            lock (openWindows)
            {
                openWindows.Add(this);
            }
            if (QuoteAPI != null)
            {
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            }
            else
            {
                // When no API exists yet, it is created on a background thread and this window's
                // handlers are attached there. Until that thread assigns QuoteAPI, the field is
                // null, so a position chosen in the meantime gets no subscription (see the null
                // check in the position handler).
                new System.Threading.Thread(() =>
                {
                    QuoteAPI = TCoreAPI.Quote.NewQuote();
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                    QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                }).Start();
            }
        }

        /// <summary>
        /// Runs for every way of closing: Cancel, the title-bar button, Escape, and the finally
        /// blocks of the action buttons. Leaving the registry first means other windows' quote
        /// callbacks stop counting this window's symbol as in use.
        /// </summary>
        private void ExerciseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                lock (openWindows)
                {
                    openWindows.Remove(this);
                }
                if (QuoteAPI != null)
                {
                    // The static API's event holds delegates to this instance, so the handlers
                    // must be detached or this window would keep receiving quotes after closing.
                    QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
                    QuoteAPI.OnCommandMsg -= QuoteAPI_OnCommandMsg;
                    if (sub_symbol != "")
                    {
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, sub_symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures during cleanup are only logged; closing is not cancelled.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles quotes for every subscribed symbol on the shared API, including symbols
        /// subscribed by other windows. The quote for this window's symbol goes to the UI, and any
        /// other symbol is considered for unsubscription.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                // Only this exact pair of type codes is processed; every other combination falls
                // through untouched.
                if (DataType == 1 && SymbolType == 3)
                {
                    // A payload of any other type throws here and is logged by the outer catch.
                    TCQuoteWrapperAPILib.QuoteDataOption quote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;

                    if (quote.Symbol == sub_symbol)
                    {
                        // Combobox and button access must happen on the UI thread, so the update
                        // is queued through the window's Dispatcher.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                        {
                            try
                            {

                                // The position is read from the combobox when the queued delegate
                                // runs, not when the quote arrived.
                                var item = combobox_position.SelectedItem as ComboBoxItem;
                                if (item != null && item.Tag != null)
                                {
                                    var pd = item.Tag as PositionData;

                                    // An empty OptionStyle keeps the subscription open so that a
                                    // later quote can supply it. Once a value arrives, it is
                                    // stored on the position and the symbol is unsubscribed,
                                    // because the quote is needed only for this field.
                                    if (quote.OptionStyle != "")
                                    {
                                        pd.OptionStyle = quote.OptionStyle;
                                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                                        // A leading "-" marks an entry whose SumLongQty is not
                                        // positive (for example "-0 P"). The selection handler has
                                        // already disabled both buttons for it, and they must stay
                                        // disabled.
                                        if (!item.Content.ToString().StartsWith("-"))
                                        {
                                            UpdatePositionCanExerciseStatus(pd);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        })
                        );
                    }
                    else
                    {
                        // Quotes for any symbol other than the current one are unsubscribed as
                        // soon as they are seen, unless another open window uses that symbol.
                        bool inUse;
                        // The lock is needed because registration and removal happen on the UI
                        // thread while this callback may run elsewhere.
                        lock (openWindows)
                        {
                            inUse = openWindows.Any(w => w.sub_symbol == quote.Symbol);
                        }
                        if (!inUse)
                        {
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Command messages from the quote API are accepted and ignored. This handler is attached
        /// and detached together with OnQuoteData.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {

        }

        /// <summary>
        /// Sends the give-up request using the quantity from the up-down control. Because Close
        /// sits in finally, the window closes on every path, including a declined confirmation and
        /// a caught exception.
        /// </summary>
        private void btn_giveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (data.ValueType == 1)
                {
                    TCoreAPI.DialogWindow custom_diag = new TCoreAPI.DialogWindow(false);
                    custom_diag.Owner = Application.Current.MainWindow;
                    custom_diag.txtBlock1.Text = I4Framework.Func.GetResource("ExerciseWindow.k09", "").ToString();
                    custom_diag.ShowDialog();

                    // The action is cancelled only when the dialog returns an explicit non-true
                    // result. A null DialogResult lets it proceed.
                    if (custom_diag.DialogResult.HasValue && custom_diag.DialogResult != true)
                    {
                        return;
                    }
                }


                // If the up-down control has no value, .Value throws. The exception is logged, no
                // request is sent, and the window still closes.
                int qty = intUpDown_qty.Value.Value;

                // With no TradeAPI, nothing is sent and the user gets no message.
                if (ToggleButtons.TradeAPI != null)
                {
                    // Example: symbol S, qty 3, SumLongQty 5 gives
                    // "SYMBOL=S&VOLUME=3&ACTIONTYPE=2&LONGQTY=5", keyed by "BrokerID-Account".
                    string sSendData = "SYMBOL=" + data.Symbol + "&VOLUME=" + qty + "&ACTIONTYPE=2&LONGQTY=" + data.SumLongQty;
                    string sSendKey = data.BrokerID + "-" + data.Account;
                    ToggleButtons.TradeAPI.GeneralQuery(0, "ExecEtfOptExercise", sSendData, 1, sSendKey);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + sSendData + " " + sSendKey);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// 下拉選單選擇倉位
        /// </summary>
        private void combobox_position_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var item = combobox_position.SelectedItem as ComboBoxItem;
                // A null selection occurs when the account handler clears the list. The view is
                // then reset and both buttons are disabled until a position is chosen.
                if (item == null || item.Tag == null)
                {
                    this.DataContext = null;
                    btn_ok.IsEnabled = false;
                    btn_giveUp.IsEnabled = false;
                    text_msg.Visibility = Visibility.Collapsed;
                    text_msg2.Visibility = Visibility.Collapsed;
                    return;
                }
                var pd = item.Tag as PositionData;
                // Replacing data here is what makes the OK and give-up buttons act on the newly
                // chosen position.
                data = pd;

                if (QuoteAPI != null)
                {
                    // The previous symbol is dropped before the new one is subscribed, so
                    // sub_symbol tracks at most one subscription per window.
                    if (sub_symbol != "")
                    {
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, sub_symbol);
                    }

                    sub_symbol = pd.Symbol;
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, sub_symbol);
                }


                this.DataContext = data;
                // The close-flag panel appears only for this symbol prefix. btn_ok reads its
                // visibility to decide whether CLOSEFLAG comes from comboBox_closeflag or is fixed
                // at "1".
                if (data.Symbol.StartsWith("TC.O.SHFE"))
                {
                    stackPanel_closeflag.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_closeflag.Visibility = Visibility.Collapsed;
                }
                // Defaults the quantity to everything available. The KeyUp handler later caps
                // typed values at this same LongAvailable.
                intUpDown_qty.Value = data.LongAvailable;

                // Entries built with a "-" prefix have no positive long quantity. They get both
                // buttons disabled and text_msg2 shown, and the per-style checks below are
                // skipped.
                if (item.Content.ToString().StartsWith("-"))
                {
                    btn_ok.IsEnabled = false;
                    btn_giveUp.IsEnabled = false;
                    text_msg.Visibility = Visibility.Collapsed;
                    text_msg2.Visibility = Visibility.Visible;
                }
                else
                {
                    UpdatePositionCanExerciseStatus(pd);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called from the position selection and again from the quote callback once OptionStyle is
        /// known. Button enablement depends on OptionStyle and LeftDay, then symbol prefixes decide
        /// which extra controls show and the minimum quantity.
        /// </summary>
        private void UpdatePositionCanExerciseStatus(PositionData pd)
        {
            try
            {
                // With OptionStyle "0", the buttons are enabled only when LeftDay is 0. For
                // example, LeftDay 3 disables both buttons and shows text_msg. Any other
                // OptionStyle, empty included, enables them.
                if (pd.OptionStyle == "0")
                {
                    if (pd.LeftDay == 0)
                    {
                        btn_ok.IsEnabled = true;
                        btn_giveUp.IsEnabled = true;
                        text_msg.Visibility = Visibility.Collapsed;
                        text_msg2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btn_ok.IsEnabled = false;
                        btn_giveUp.IsEnabled = false;
                        text_msg.Visibility = Visibility.Visible;
                        text_msg2.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    btn_ok.IsEnabled = true;
                    btn_giveUp.IsEnabled = true;
                    text_msg.Visibility = Visibility.Collapsed;
                    text_msg2.Visibility = Visibility.Collapsed;
                }


                // The prefix checks run after the enablement block, so they override give-up
                // visibility regardless of the branch taken above.
                if (pd.Symbol.Contains(".DCE."))
                {
                    btn_giveUp.Visibility = Visibility.Collapsed;
                    text_msg3.Visibility = Visibility.Visible;
                    text_msg4.Visibility = Visibility.Collapsed;
                    // A minimum of 0 lets the quantity reach 0, which btn_ok treats as its
                    // separate zero-quantity request path.
                    intUpDown_qty.Minimum = 0;
                }
                else
                {

                    if (pd.Symbol.StartsWith("TC.O.SSE"))
                    {
                        btn_giveUp.Visibility = Visibility.Collapsed;
                        text_msg4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btn_giveUp.Visibility = Visibility.Visible;
                        text_msg4.Visibility = Visibility.Visible;
                    }
                    text_msg3.Visibility = Visibility.Collapsed;
                    // Outside ".DCE.", the minimum stays 1, so the zero-quantity path in btn_ok is
                    // not reachable through KeyUp clamping.
                    intUpDown_qty.Minimum = 1;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the account combobox with the distinct broker/account pairs that own at least one
        /// shown position with ExerciseVisibility1 or ExerciseVisibility3 visible. It then
        /// preselects the pair of the position the window was opened with.
        /// </summary>
        private void ExerciseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> brokerid_account_all = new List<string>();  //登入帳號清單
                int? combobox_account_selectedIndex = -1;   //預設選擇的帳號

                // Iterates a copy of the shared list, so the loop never enumerates the live
                // collection.
                foreach (var item in Common.list_all_position.ToList())
                {
                    if (item.IsShow)
                    {
                        if (item.ExerciseVisibility1 == Visibility.Visible || item.ExerciseVisibility3 == Visibility.Visible)
                        {
                            // The comma-joined pair serves as the dedupe key, and sorting these
                            // strings orders the combobox by broker ID first.
                            var brokerid_account = item.BrokerID + "," + item.Account;
                            if (!brokerid_account_all.Contains(brokerid_account))
                            {
                                brokerid_account_all.Add(brokerid_account);
                            }
                        }
                    }
                }

                if (combobox_account_selectedIndex >= 0)
                {
                    combobox_position.SelectedIndex = (int)combobox_account_selectedIndex;
                }

                //排序
                brokerid_account_all.Sort();
                foreach (var item in brokerid_account_all)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    var splits = item.Split(',');
                    string strBrokerID = splits[0];
                    string strAccount = splits[1];
                    // The Tag uses "BrokerID-Account", the same format the account handler builds
                    // from each position when filtering.
                    cbi.Tag = strBrokerID + "-" + strAccount;
                    if (strAccount.StartsWith("1998_") || strAccount.StartsWith("1999_"))
                    {
                        cbi.Content = strAccount;
                    }
                    else
                    {
                        // Other accounts display only the second dash-separated piece. For
                        // example, "AB-123" shows "123" and "A-B-C" shows "B"; an account with no
                        // dash is shown whole.
                        var AccountSplits = strAccount.Split('-');
                        if (AccountSplits.Length > 1)
                        {
                            cbi.Content = AccountSplits[1];
                        }
                        else
                        {
                            cbi.Content = strAccount;
                        }
                    }

                    combobox_account.Items.Add(cbi);
                    // Setting SelectedItem fires combobox_account_SelectionChanged, which builds
                    // the position list. If no pair matches data, nothing is selected and the
                    // position list stays empty.
                    if (data.BrokerID == strBrokerID && data.Account == strAccount)
                    {
                        combobox_account.SelectedItem = cbi;
                    }
                }

                // The main window's icon is reused so the dialog shows the same icon.
                Icon = Application.Current.MainWindow.Icon;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the position combobox for the chosen account. Combined, the nested filters keep
        /// only shown positions whose ExerciseVisibility1 or ExerciseVisibility3 is visible.
        /// </summary>
        private void combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem select_item = combobox_account.SelectedItem as ComboBoxItem;
                int? combobox_position_selectedIndex = -1;

                // Clearing fires the position SelectionChanged with no selection, which disables
                // the buttons until a new entry is chosen below.
                combobox_position.Items.Clear();
                if (select_item != null)
                {
                    foreach (var item in Common.list_all_position.ToList())
                    {
                        if (select_item.Tag.ToString() == item.BrokerID + "-" + item.Account)
                        {
                            if (item.ExerciseVisibility1 == Visibility.Visible || item.ExerciseVisibility2 == Visibility.Visible || item.ExerciseVisibility3 == Visibility.Visible || item.ExerciseVisibility4 == Visibility.Visible)  //只選擇可以行權的商品
                            {
                                if (item.IsShow)
                                {
                                    if (item.ExerciseVisibility1 == Visibility.Visible || item.ExerciseVisibility3 == Visibility.Visible)  //只選擇可以行權的商品
                                    {
                                        ComboBoxItem cbi = new ComboBoxItem();

                                        cbi.Tag = item;
                                        // The sign is derived from SumLongQty. For example, 5
                                        // gives "+5 P", 0 gives "-0 P", and -2 gives "--2 P". This
                                        // leading "-" is what the other handlers test to block the
                                        // action.
                                        cbi.Content = (item.SumLongQty > 0 ? "+" : "-") + item.SumLongQty + " " + item.Product;
                                        combobox_position.Items.Add(cbi);

                                        // This is a reference comparison, so only the exact
                                        // PositionData instance held in data is preselected.
                                        if (item == data)
                                        {
                                            combobox_position_selectedIndex = combobox_position.Items.Count - 1;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // Prefers the entry for data, otherwise the first entry. An empty list leaves
                // nothing selected.
                if (combobox_position_selectedIndex >= 0)
                {
                    combobox_position.SelectedIndex = (int)combobox_position_selectedIndex;
                }
                else if (combobox_position.Items.Count > 0)
                {
                    combobox_position.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Close raises Closing, which removes the window from the registry and releases its
        /// subscription.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sends the exercise or zero-quantity request for data. closeEnable is set only when
        /// LongAvailable is not positive; in that case the window stays open after the notice
        /// dialog, and every other path closes it in finally.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            bool closeEnable = false;
            try
            {
                if (data.LongAvailable <= 0)
                {
                    closeEnable = true;
                    DialogWindow custom_diag;
                    // This notice dialog is owned by this window rather than the main window, so
                    // it stays on top of the exercise dialog.
                    custom_diag = new DialogWindow(Common.WindowType.OutsideOfHourOrder, true, "", "");
                    custom_diag.Owner = this;
                    custom_diag.ShowDialog();
                    return;
                }

                int qty = intUpDown_qty.Value.Value;
                // A quantity of 0 sends an ACTIONTYPE=2 request whose VOLUME is the whole
                // SumLongQty rather than the typed quantity.
                if (qty == 0)
                {
                    if (data.ValueType == 1)
                    {
                        TCoreAPI.DialogWindow custom_diag = new TCoreAPI.DialogWindow(false);
                        custom_diag.Owner = Application.Current.MainWindow;
                        custom_diag.txtBlock1.Text = I4Framework.Func.GetResource("ExerciseWindow.k09", "").ToString();
                        custom_diag.ShowDialog();

                        if (custom_diag.DialogResult.HasValue && custom_diag.DialogResult != true)
                        {
                            return;
                        }
                    }

                    if (ToggleButtons.TradeAPI != null)
                    {
                        string sSendData = "SYMBOL=" + data.Symbol + "&VOLUME=" + data.SumLongQty + "&ACTIONTYPE=2&LONGQTY=" + data.SumLongQty;
                        string sSendKey = data.BrokerID + "-" + data.Account;
                        ToggleButtons.TradeAPI.GeneralQuery(0, "ExecEtfOptExercise", sSendData, 1, sSendKey);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + sSendData + " " + sSendKey);
                    }
                }
                else
                {
                    // For a positive quantity, the confirmation uses resource k08 and is shown
                    // only when ValueType is 2. A declined answer still closes the window through
                    // finally.
                    if (data.ValueType == 2)
                    {
                        TCoreAPI.DialogWindow custom_diag = new TCoreAPI.DialogWindow(false);
                        custom_diag.Owner = Application.Current.MainWindow;
                        custom_diag.txtBlock1.Text = I4Framework.Func.GetResource("ExerciseWindow.k08", "").ToString();
                        custom_diag.ShowDialog();

                        if (custom_diag.DialogResult.HasValue && custom_diag.DialogResult != true)
                        {
                            return;
                        }
                    }

                    if (checkBox_autoExercise.IsChecked == true)
                    {
                        if (ToggleButtons.TradeAPI != null)
                        {
                            // Example: a symbol outside TC.O.SHFE with qty 2 and SumLongQty 4
                            // sends "SYMBOL=S&VOLUME=2&ACTIONTYPE=1&LONGQTY=4&CLOSEFLAG=1".
                            string sSendData = "SYMBOL=" + data.Symbol + "&VOLUME=" + qty + "&ACTIONTYPE=1&LONGQTY=" + data.SumLongQty;
                            if (stackPanel_closeflag.Visibility == Visibility.Visible)
                            {
                                // When the close-flag panel is visible but nothing is selected in
                                // it, the request is sent without any CLOSEFLAG field.
                                ComboBoxItem closeflag_item = comboBox_closeflag.SelectedItem as ComboBoxItem;
                                if (closeflag_item != null)
                                {
                                    sSendData += "&CLOSEFLAG=" + closeflag_item.Tag.ToString();
                                }
                            }
                            else
                            {
                                sSendData += "&CLOSEFLAG=" + "1";
                            }
                            string sSendKey = data.BrokerID + "-" + data.Account;
                            ToggleButtons.TradeAPI.GeneralQuery(0, "ExecEtfOptExercise", sSendData, 1, sSendKey);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + sSendData + " " + sSendKey);
                        }
                    }
                    else
                    {

                        // Builds the request with the same fields and close-flag rule as the
                        // checked branch above.
                        if (ToggleButtons.TradeAPI != null)
                        {
                            string sSendData = "SYMBOL=" + data.Symbol + "&VOLUME=" + qty + "&ACTIONTYPE=1&LONGQTY=" + data.SumLongQty;
                            if (stackPanel_closeflag.Visibility == Visibility.Visible)
                            {
                                ComboBoxItem closeflag_item = comboBox_closeflag.SelectedItem as ComboBoxItem;
                                if (closeflag_item != null)
                                {
                                    sSendData += "&CLOSEFLAG=" + closeflag_item.Tag.ToString();
                                }
                            }
                            else
                            {
                                sSendData += "&CLOSEFLAG=" + "1";
                            }
                            string sSendKey = data.BrokerID + "-" + data.Account;
                            ToggleButtons.TradeAPI.GeneralQuery(0, "ExecEtfOptExercise", sSendData, 1, sSendKey);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + sSendData + " " + sSendKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                if (closeEnable == false)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Hooks the custom window template's close button and title bar. A template without these
        /// named parts simply gets no hooks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                //視窗表頭關閉按鈕
                var btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                    btnClose.Click += new RoutedEventHandler(btn_close_Click);
                //視窗表頭控制項
                var bdr = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
                if (bdr != null)
                    bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this event guarantees. It lets the
            // borderless title bar move the window.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clamps the typed quantity to the range from Minimum up to LongAvailable. With
        /// LongAvailable 5, typing 9 resets the value to 5. Text that fails to parse counts as 0,
        /// so with Minimum 1 it becomes 1.
        /// </summary>
        private void intUpDown_qty_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                int nowValue = 0;
                int.TryParse(intUpDown_qty.Text, out nowValue);

                if (nowValue > data.LongAvailable)
                {
                    nowValue = data.LongAvailable;
                    // Value and Text are both set so that the displayed text matches the bound
                    // value immediately.
                    intUpDown_qty.Value = nowValue;
                    intUpDown_qty.Text = nowValue.ToString();
                    e.Handled = true;
                }
                else if (nowValue < intUpDown_qty.Minimum.Value)
                {
                    nowValue = intUpDown_qty.Minimum.Value;
                    intUpDown_qty.Value = nowValue;
                    intUpDown_qty.Text = nowValue.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Esc鍵關閉surface
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through Close, so the Closing cleanup still runs.
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
