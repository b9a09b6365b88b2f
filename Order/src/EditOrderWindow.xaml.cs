/*
 * Shows a dialog that edits an existing order taken from a ReportData and sends a replace request
 * when the user confirms. The constructor copies the report's fields into an EditOrderData that is
 * bound as the DataContext. It also sets quantity stepping, shows or hides the price, stop price
 * and strike rows by order type, and works out the tick size used by the spinners. The spin
 * handlers move Price or StopPrice by one tick through the trade-integer format. The edit button
 * compares the edited values with the report and passes a change kind to the static
 * ChangeOrderPriceVolume, which calls the trade API.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace Order
{
    /// <summary>
    /// EditOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class EditOrderWindow : Window
    {
        /// <summary>
        /// Bound view model; the XAML controls read and write Price, StopPrice and Qty here, and
        /// btn_edit_Click compares them with the original report.
        /// </summary>
        private EditOrderData editData = new EditOrderData();
        /// <summary>
        /// Order being edited; kept so the edit button can diff against the original values and
        /// reuse its Symbol and ReportID.
        /// </summary>
        private ReportData report;
        /// <summary>
        /// Tick size used by both spinners; it stays 0 when no tick can be parsed, and then
        /// spinning does nothing.
        /// </summary>
        private decimal m_priceInterval;

        public EditOrderWindow(ReportData rd)
        {
            InitializeComponent();

            this.KeyDown += new KeyEventHandler(EditOrderWindow_KeyDown);
            // Must run before the report fields are copied below so the bindings pick up the
            // values.
            this.DataContext = editData;
            this.Icon = Prop.MainWindow.Icon;

            // A null report leaves every field at its default and skips all layout setup, but the
            // edit and spin handlers still read report, so callers are expected to pass one.
            report = rd;
            if (report != null)
            {
                editData.StrikePrice    = report.StrikePrice;
                editData.Contract       = report.Product;
                editData.OrderType      = report.OrderType;
                editData.OrderTypeString = report.OrderTypeString;
                editData.TimeInForce    = report.TimeInForce;
                editData.TimeInForceString = report.TimeInForceString;
                editData.StopPrice      = report.StopPrice;
                editData.Price          = report.OrderPrice;
                // The editor starts from the unfilled quantity, not the original order size, so
                // deleteQty in btn_edit_Click measures the reduction from what is still working.
                editData.Qty            = report.LeavesQty;

                // For symbols with this prefix, orders of 100 or more step in lots of 100; smaller
                // orders keep the control's existing Minimum as their step.
                if (rd.Symbol.StartsWith("TC.S."))      // Stocks && Options
                {
                    if (editData.Qty >= 100)
                        intUpDown_qty.Minimum = 100;

                    // When Increment is left at 1, intUpDown_qty_ValueChanged returns at once and
                    // no lot rounding happens.
                    intUpDown_qty.Increment = intUpDown_qty.Minimum;
                }
                else
                {
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = intUpDown_qty.Minimum;
                }

                // A market order has no editable limit price; the price row is also collapsed
                // further down, because market is not one of the limit types.
                if (editData.OrderType == QuantityOrder.ORDTYPE_MARKET)
                {
                    // Market order 時，不可修改 Price 欄位
                    this.buttonSpinner_price.IsEnabled = false;
                    this.text_price.IsEnabled = false;
                }

                // The strike row is shown only when the report carries a strike price.
                if (editData.StrikePrice == "")
                {
                    title_strikeprice.Visibility = Visibility.Collapsed;
                    text_strikeprice.Visibility = Visibility.Collapsed;
                }
                else
                {
                    title_strikeprice.Visibility = Visibility.Visible;
                    text_strikeprice.Visibility = Visibility.Visible;
                }

                // priceInterval
                if ((report.SymbolA == "") && (report.SymbolB == ""))
                {
                    // Single-leg order: the tick comes straight from the instrument info; if
                    // TickSize does not parse, TryParse leaves m_priceInterval at 0.
                    TCoreAPI.Util.InstrumentInfo contract_info = Util.GetInstrumentInfo(report.Symbol);
                    string interval = contract_info.TickSize;

                    Decimal.TryParse(interval, out m_priceInterval);
                }
                else
                {
                    // Spread order: each leg's tick is looked up only if that leg symbol is set.
                    string intervalA = "";
                    string intervalB = "";

                    if (report.SymbolA != "")
                    {
                        TCoreAPI.Util.InstrumentInfo contract_infoA = Util.GetInstrumentInfo(report.SymbolA);
                        intervalA = contract_infoA.TickSize;
                    }
                    if (report.SymbolB != "")
                    {
                        TCoreAPI.Util.InstrumentInfo contract_infoB = Util.GetInstrumentInfo(report.SymbolB);
                        intervalB = contract_infoB.TickSize;
                    }

                    Decimal intervalA_Value = 0;
                    Decimal intervalB_Value = 0;

                    Decimal.TryParse(intervalA, out intervalA_Value);
                    Decimal.TryParse(intervalB, out intervalB_Value);
                    // Picks the finer of the positive leg ticks so that either leg's grid can be
                    // reached; for example, ticks 0.25 and 0.5 give 0.25. If neither parses to a
                    // positive value, m_priceInterval stays 0.
                    if (intervalA_Value > 0 && intervalB_Value > 0)
                    {
                        m_priceInterval = Math.Min(intervalA_Value, intervalB_Value);
                    }
                    else if (intervalA_Value > 0)
                    {
                        m_priceInterval = intervalA_Value;
                    }
                    else if (intervalB_Value > 0)
                    {
                        m_priceInterval = intervalB_Value;
                    }
                }


                // Stop and touch orders both carry a trigger price, so they share the stop price
                // row; only the caption differs.
                if (report.OrderType == QuantityOrder.ORDTYPE_STOPMARKET || report.OrderType == QuantityOrder.ORDTYPE_STOPLIMIT ||
                   report.OrderType == QuantityOrder.ORDTYPE_MARKETTOUCH || report.OrderType == QuantityOrder.ORDTYPE_LIMITTOUCH)
                {
                    title_stopPrice.Visibility = Visibility.Visible;
                    this.buttonSpinner_stopPrice.Visibility = Visibility.Visible;

                    if (report.OrderType == QuantityOrder.ORDTYPE_STOPLIMIT || report.OrderType == QuantityOrder.ORDTYPE_STOPMARKET)
                    {
                        title_stopPrice.Text = Func.GetResource("EditOrder.k10", "Stop Price").ToString();
                    }
                    else
                    {
                        title_stopPrice.Text = Func.GetResource("EditOrder.k11", "Touch Price").ToString();
                    }
                }
                else
                {
                    title_stopPrice.Visibility = Visibility.Collapsed;
                    this.buttonSpinner_stopPrice.Visibility = Visibility.Collapsed;
                }

                // Only limit-style orders carry a limit price that can be edited.
                if (report.OrderType == QuantityOrder.ORDTYPE_LIMIT || report.OrderType == QuantityOrder.ORDTYPE_STOPLIMIT ||
                    report.OrderType == QuantityOrder.ORDTYPE_LIMITTOUCH)
                {
                    title_price.Visibility = Visibility.Visible;
                    this.buttonSpinner_price.Visibility = Visibility.Visible;
                }
                else
                {
                    title_price.Visibility = Visibility.Collapsed;
                    this.buttonSpinner_price.Visibility = Visibility.Collapsed;
                }
            }

            // Attached after the constructor's setup, so the initial Minimum and Increment changes
            // do not trigger lot rounding.
            intUpDown_qty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_qty_ValueChanged);
         
            btn_edit.Click += new RoutedEventHandler(btn_edit_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            this.buttonSpinner_price.Spin += new EventHandler<SpinEventArgs>(buttonSpinner_price_Spin);
            this.buttonSpinner_stopPrice.Spin += new EventHandler<SpinEventArgs>(buttonSpinner_stopPrice_Spin);

            //Dark Mode
            if (Common.AppExtendedResources == "Dark")
            {
                // Dark theme swaps the window style and shows the separator line.
                this.Style = Func.GetResource("BlackWindow", null) as Style;
                line.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Escape closes the dialog without sending anything.
        /// </summary>
        void EditOrderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                    this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Snaps the typed quantity to the nearest multiple of Increment, rounding halves up, and
        /// never below one Increment. With Increment 100, 250 becomes 2.5, rounds to 3 and gives
        /// 300. A value of 40 gives 0.4, which rounds to 0 and is then raised to 100.
        /// </summary>
        private void intUpDown_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (intUpDown_qty.Increment == 1)
                return;

            // detach event handler
            intUpDown_qty.ValueChanged -= new RoutedPropertyChangedEventHandler<object>(intUpDown_qty_ValueChanged);

            try
            {
                // A null Value throws here; the exception is caught and logged, and the quantity
                // is left unrounded.
                int intValue = intUpDown_qty.Value.Value;
                double qty = (double)intValue / intUpDown_qty.Increment.Value;
                qty = Math.Round(qty, 0, MidpointRounding.AwayFromZero);
                int calc_Value = (int)qty * intUpDown_qty.Increment.Value;
                // This also catches a result of 0 when the value is under half an Increment, so
                // the quantity cannot be rounded down to nothing.
                if (calc_Value <= intUpDown_qty.Increment)
                    calc_Value = intUpDown_qty.Increment.Value;

                intUpDown_qty.Value = calc_Value;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // reattach event handler
            intUpDown_qty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_qty_ValueChanged);
        }

        /// <summary>
        /// Moves StopPrice by one tick up or down. The displayed string is converted to the trade
        /// integer for report.Symbol, the scaled tick is added, and the sum is converted back for
        /// display.
        /// </summary>
        void buttonSpinner_stopPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int increaseRatio = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    increaseRatio = 1;
                }
                else//Decrease
                {
                    increaseRatio = -1;
                }

                // No usable tick, so the spin is ignored.
                if (m_priceInterval == 0M)
                {
                    return;
                }

                if (m_priceInterval > 0M)
                {
                    try
                    {
                        long tradePrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);

                        // The tick is multiplied by 10^10 and added directly to the ConvertToTrade
                        // result, so both are treated as the same integer scale. For example, a
                        // tick of 0.25 becomes 2,500,000,000.
                        long oneUnitInterval = (long)(m_priceInterval * 10000000000.0M);

                        // increaseRatio is +1 or -1, so each spin moves exactly one tick; nothing
                        // here stops the price from going to zero or below.
                        tradePrice = tradePrice + increaseRatio * oneUnitInterval;
                        string stopPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, tradePrice);
                        editData.StopPrice = stopPrice;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Same one-tick stepping as the stop price spinner, applied to the limit price.
        /// </summary>
        void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int increaseRatio = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    increaseRatio = 1;
                }
                else//Decrease
                {
                    increaseRatio = -1;
                }

                if (m_priceInterval == 0M)
                {
                    return;
                }

                if (m_priceInterval > 0M)
                {
                    try
                    {
                        long tradePrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                        
                        long oneUnitInterval = (long)(m_priceInterval * 10000000000.0M);

                        tradePrice = tradePrice + increaseRatio * oneUnitInterval;

                        string price = TCoreAPI.Util.ConvertToDisplay(report.Symbol, tradePrice);

                        editData.Price = price;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes without sending a replace request.
        /// </summary>
        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Works out which fields changed against the report, converts the prices to trade integers
        /// and sends one replace request. If nothing changed, or the order type is not handled,
        /// ReplaceExecType stays -1 and the window just closes.
        /// </summary>
        void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ReplaceExecType = -1;   //-1:錯誤, 0:價格修改, 1:數量修改, 2:價格數量都改

                // The quantity sent is the amount to remove, not the new total; for example, 5
                // left and an edited Qty of 3 gives 2.
                int deleteQty = report.LeavesQty - editData.Qty;
                long iPrice = 0, iStopPrice = 0;

                // Prices are compared as the displayed values, so only a change in the shown value
                // counts as a price change.
                switch (report.OrderType)
                {
                    // A market order has no price to edit, so only a quantity change can produce a
                    // request.
                    case QuantityOrder.ORDTYPE_MARKET:
                        if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = 1;
                        break;
                    case QuantityOrder.ORDTYPE_LIMIT:
                        iPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);

                        if ((report.OrderPrice != editData.Price) && (report.LeavesQty != editData.Qty))
                            ReplaceExecType = 2;
                        else if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = 1;
                        else if (report.OrderPrice != editData.Price)
                            ReplaceExecType = 0;

                        break;
                    case QuantityOrder.ORDTYPE_STOPMARKET:
                    case QuantityOrder.ORDTYPE_MARKETTOUCH:
                        // For stop-market and market-touch orders, the stop or touch price plays
                        // the role of the price when choosing the change kind.
                        iStopPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);

                        if ((report.StopPrice != editData.StopPrice) && (report.LeavesQty != editData.Qty))
                            ReplaceExecType = 2;
                        else if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = 1;
                        else if (report.StopPrice != editData.StopPrice)
                            ReplaceExecType = 0;

                        break;
                    case QuantityOrder.ORDTYPE_STOPLIMIT:
                    case QuantityOrder.ORDTYPE_LIMITTOUCH:
                        iPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                        iStopPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);

                        // For these types, a change to either the limit price or the stop price
                        // counts as a price change.
                        if (((report.OrderPrice != editData.Price) || (report.StopPrice != editData.StopPrice)) && (report.LeavesQty != editData.Qty))
                            ReplaceExecType = 2;
                        else if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = 1;
                        else if ((report.OrderPrice != editData.Price) || (report.StopPrice != editData.StopPrice))
                            ReplaceExecType = 0;

                        break;
                }

                if (ReplaceExecType >= 0)
                {
                    ChangeOrderPriceVolume(ReplaceExecType, report.ReportID, deleteQty, iPrice, iStopPrice);
                }
                
                // Only reached when no exception is thrown; if ChangeOrderPriceVolume rethrows,
                // the error is logged below and the window stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds an NOPReplaceOrder and passes it to the shared trade API. Quantity is filled only
        /// for change kinds 1 and 2, price only for 0 and 2, and stop price whenever it is nonzero.
        /// Any return code other than 1 shows an error dialog.
        /// </summary>
        public static void ChangeOrderPriceVolume(int ReplaceExecType, string report_id, int qty, long price, long stop_price)
        {
            try
            {
                TCTradeWrapperAPILib.NOPReplaceOrder NOPReplaceOrder = new TCTradeWrapperAPILib.NOPReplaceOrder();
                NOPReplaceOrder.ReplaceExecType = ReplaceExecType;
                NOPReplaceOrder.ReportID = report_id;

                if (ReplaceExecType == 1 || ReplaceExecType == 2)
                    NOPReplaceOrder.OrderQty = qty;
                if (ReplaceExecType == 0 || ReplaceExecType == 2)
                    NOPReplaceOrder.Price = price;

                // A zero stop price means btn_edit_Click did not convert one, because the order
                // type has no stop price, so the field is left unset.
                if (stop_price != 0)
                    NOPReplaceOrder.StopPrice = stop_price;

                int retcode = ToggleButtons.TradeAPI.ReplaceOrder(NOPReplaceOrder);
                // Logs the request as sent, so fields that were not set appear with whatever
                // values the request object holds.
                Func.SystemLogger(Define.LogStatus.INFO, Application.Current,
                    new string[] { "[ChangeOrderPriceVolume] ReportID=" + NOPReplaceOrder.ReportID + 
                                    " ReplaceExecType=" + NOPReplaceOrder.ReplaceExecType +
                                    " OrderQty=" + NOPReplaceOrder.OrderQty +
                                    " Price=" + NOPReplaceOrder.Price + 
                                    " StopPrice=" +NOPReplaceOrder.StopPrice });

                if (retcode != 1)
                {
                    // Modal error dialog owned by the main window, because this method is static
                    // and may run without an owning edit window.
                    DialogWindow dialog = new DialogWindow(3, true, "", "");

                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                DialogWindow dialog = new DialogWindow(3, true, "", "");
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                // Rethrown after the dialog so the caller's handler can log it and skip closing.
                throw;
            }
        }

        #region 產生Button 的控制碼 OnApplyTemplate()
        /// <summary>
        /// 當建立 ControlTemplate時
        /// 把 ControlTemplate上的Button Event 掛上對話窗的 btn_close_Click 事件
        /// 把 Border Event 掛上對話窗的bdr_MouseLeftButtonDown 事件
        /// 這樣對話窗 才能用滑鼠操控
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Wires the templated close button and title bar by part name; each part is optional,
            // and a missing one is simply skipped.
            try
            {
                Button btnClose = GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                    btnClose.Click += new RoutedEventHandler(btn_close_Click);

                Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by its custom title bar.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text that IsTextAllowed_PosInt rejects, so the quantity box only
            // takes what that check allows.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same filter for price boxes, using the positive-number check.
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy, cut and paste are blocked, so text can only arrive through typed input that
            // the PreviewTextInput filters check.
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
    }
}
