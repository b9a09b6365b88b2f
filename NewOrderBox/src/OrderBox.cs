/*
 * Fills and drives an order-entry control: SetData resets the form for one account, broker id,
 * symbol, quantity and side, and also requests position data and rebuilds the account drop-down.
 * It reads per-account settings from SlicedSetting.ini and IcebergSetting.ini and chooses which
 * price rows show from the type value. The stop-profit and stop-loss check box handlers share one
 * "don't show again" app property and the same confirmation dialog. The three spinner handlers
 * move a price text box by one tick through Util conversions at a 10^10 scale, using m_symbol,
 * which SetData sets. SlicedSetting and IcebergSetting store nowenable and now_iceberg_enable, and
 * ShowHideIceberg reads them, so SetData runs the two readers before calling ShowHideIceberg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using TCoreAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using Xceed.Wpf.Toolkit;
using System.Timers;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Keeps the stop-profit tick box enabled only while the check box is ticked. When the box
        /// is ticked, it fills in the default tick count, first asking for confirmation unless the
        /// shared alert property has been switched off.
        /// </summary>
        private void checkBox_stopProfit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so .Value throws if the box is ever in the
                // indeterminate state. The catch at the end logs that exception.
                intUpDown_stopProfit.IsEnabled = checkBox_stopProfit.IsChecked.Value;

                if (checkBox_stopProfit.IsChecked == true)
                {
                    // The fallback "0" means the dialog appears whenever the property has never
                    // been written. Any other stored value skips straight to the default tick
                    // below.
                    if (Func.GetAppCommonProperty("DontShowStopLossProfitOrderAlert", "0").ToString() == "0")
                    {
                        DialogWindow dw = new DialogWindow(false);
                        dw.Width = 450;
                        dw.Height = 250;
                        // The cast only works when the control's direct parent is a Window. Any
                        // other parent type throws here, and the catch logs it, so no dialog is
                        // shown.
                        dw.Owner = (Window)this.Parent;
                        // The resource text holds line breaks as a literal backslash followed by
                        // n. These are turned into CRLF so the text block really breaks lines.
                        dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "").ToString().Replace("\\n", "\r\n");
                        dw.checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();
                        dw.checkBox.Visibility = System.Windows.Visibility.Visible;
                        dw.checkBox.Margin = new System.Windows.Thickness(22, -5, 0, 20);
                        dw.ShowDialog();
                        // Only an accepted dialog applies the default tick. The "don't show"
                        // choice is saved only on acceptance, so ticking it and then cancelling
                        // still shows the alert next time.
                        if (dw.DialogResult == true)
                        {
                            intUpDown_stopProfit.Value = GetDefaultTick();
                            if (dw.checkBox.IsChecked == true)
                            {
                                Func.SetAppCommonProperty("DontShowStopLossProfitOrderAlert", "1");
                            }
                        }
                        else
                        {
                            // Cancelling rolls the form back to the unchecked state: box cleared,
                            // editor disabled and value zero. This is the same state SetData
                            // resets to.
                            intUpDown_stopProfit.IsEnabled = false;
                            checkBox_stopProfit.IsChecked = false;
                            intUpDown_stopProfit.Value = 0;
                        }
                    }
                    else
                    {
                        // The alert has been turned off, so the default tick is applied without
                        // asking.
                        intUpDown_stopProfit.Value = GetDefaultTick();
                    }

                    
                }
                else
                {
                    // Unticking zeroes the value, so a cleared box never keeps a stale tick count.
                    intUpDown_stopProfit.Value = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors the stop-profit handler for stop-loss and uses the same
        /// "DontShowStopLossProfitOrderAlert" property. Saving "don't show" from either dialog
        /// therefore silences both.
        /// </summary>
        private void checkBox_stopLoss_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                intUpDown_stopLoss.IsEnabled = checkBox_stopLoss.IsChecked.Value;

                if (checkBox_stopLoss.IsChecked == true)
                {
                    if (Func.GetAppCommonProperty("DontShowStopLossProfitOrderAlert", "0").ToString() == "0")
                    {
                        DialogWindow dw = new DialogWindow(false);
                        dw.Width = 450;
                        dw.Height = 250;
                        dw.Owner = (Window)this.Parent;
                        dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "").ToString().Replace("\\n", "\r\n");
                        dw.checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();
                        dw.checkBox.Visibility = System.Windows.Visibility.Visible;
                        dw.checkBox.Margin = new System.Windows.Thickness(22, -5, 0, 20);
                        dw.ShowDialog();
                        if (dw.DialogResult == true)
                        {
                            intUpDown_stopLoss.Value = GetDefaultTick();
                            if (dw.checkBox.IsChecked == true)
                            {
                                Func.SetAppCommonProperty("DontShowStopLossProfitOrderAlert", "1");
                            }
                        }
                        else
                        {
                            intUpDown_stopLoss.IsEnabled = false;
                            checkBox_stopLoss.IsChecked = false;
                            intUpDown_stopLoss.Value = 0;
                        }
                    }
                    else
                    {
                        intUpDown_stopLoss.Value = GetDefaultTick();
                    }
                }
                else
                {
                    intUpDown_stopLoss.Value = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps the limit price by one tick. The text becomes a scaled long through
        /// Util.ConvertToTrade, is divided by 10^10 into a decimal, and moves one tick through
        /// Util.GetPriceByTick. It is then scaled back and formatted. For example, if "123.45"
        /// converts to 1234500000000, oldprice is 123.45. If GetPriceByTick returns 123.50, lPrice
        /// becomes 1235000000000 before display.
        /// </summary>
        private void buttonSpinner_limitPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int tick = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    tick = 1;
                }
                else
                {
                    tick = -1;
                }
                decimal oldprice = 0;
                long lPrice = Util.ConvertToTrade(m_symbol, textBox_limitPrice.Text);
                // The scaled long passes through a double and its string form before decimal
                // parsing. If that parse fails, oldprice stays 0 and the tick step starts from
                // zero.
                decimal.TryParse((lPrice / 10000000000d).ToString(), out oldprice);
                // The cast to long drops any fraction smaller than the 10^-10 scale unit.
                lPrice = (long)(Util.GetPriceByTick(m_symbol, oldprice, tick) * 10000000000m);
                textBox_limitPrice.Text = Util.ConvertToDisplay(m_symbol, lPrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same one-tick step as the limit price handler, applied to the stop price text box.
        /// </summary>
        private void buttonSpinner_stopPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int tick = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    tick = 1;
                }
                else
                {
                    tick = -1;
                }
                decimal oldprice = 0;
                long lPrice = Util.ConvertToTrade(m_symbol, textBox_stopPrice.Text);
                decimal.TryParse((lPrice / 10000000000d).ToString(), out oldprice);
                lPrice = (long)(Util.GetPriceByTick(m_symbol, oldprice, tick) * 10000000000m);
                textBox_stopPrice.Text = Util.ConvertToDisplay(m_symbol, lPrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same one-tick step again, applied to the main price text box that order types 0 and 2
        /// show.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int tick = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    tick = 1;
                }
                else
                {
                    tick = -1;
                }
                decimal oldprice = 0;
                long lPrice = Util.ConvertToTrade(m_symbol, textBox_price.Text);
                decimal.TryParse((lPrice / 10000000000d).ToString(), out oldprice);
                lPrice = (long)(Util.GetPriceByTick(m_symbol, oldprice, tick) * 10000000000m);
                textBox_price.Text = Util.ConvertToDisplay(m_symbol, lPrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the tick editor into m_tick only when it holds a number, so a cleared editor
        /// keeps the previous value. SetData writes m_tick back into the editor, so the choice
        /// carries over between SetData calls.
        /// </summary>
        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (intUpDown_tick.Value.HasValue)
                {
                    m_tick = intUpDown_tick.Value.Value;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Picks one line from IcebergSetting.ini in Prop.AppManagerPath and stores its four
        /// fields. Lookup order: a section whose name contains "brokerid-account", using the key
        /// equal to the symbol or else that section's "ALL" key. Otherwise it uses the "ALL"
        /// section's symbol key, and finally "ALL"/"ALL". If the file is missing, every iceberg
        /// field keeps its earlier value.
        /// </summary>
        private void IcebergSetting(string brokerid, string account, string symbol)
        {
            string iceberg_path = Prop.AppManagerPath + "IcebergSetting.ini";
            if (File.Exists(iceberg_path))
            {
                string[] sections = ReadSections(iceberg_path);  //取得有幾個Section
                // Empty broker id and account give "-", which the next test treats as having no
                // account. Lookup then goes straight to the "ALL" section.
                string brokerid_and_account = brokerid + "-" + account;
                string iceberggetvalue = "";
                if (!(brokerid_and_account == null || brokerid_and_account == "-"))
                {

                    // This is a substring test on section names, so any section whose name
                    // includes the combined text matches.
                    if (sections.Any(s => s.Contains(brokerid_and_account)))
                    {
                        // The symbol key must match exactly; otherwise the section's "ALL" key is
                        // used.
                        if (ReadKeys(brokerid_and_account, iceberg_path).Any(s => s == symbol))
                        {
                            iceberggetvalue = ReadValue(brokerid_and_account, symbol, iceberg_path);
                        }
                        else
                        {
                            iceberggetvalue = ReadValue(brokerid_and_account, "ALL", iceberg_path);
                        }
                    }
                    else if (ReadKeys("ALL", iceberg_path).Any(s => s == symbol))
                    {
                        iceberggetvalue = ReadValue("ALL", symbol, iceberg_path);
                    }
                    else
                    {
                        iceberggetvalue = ReadValue("ALL", "ALL", iceberg_path);
                    }
                }
                else if (ReadKeys("ALL", iceberg_path).Any(s => s == symbol))
                {
                    iceberggetvalue = ReadValue("ALL", symbol, iceberg_path);
                }
                else
                {
                    iceberggetvalue = ReadValue("ALL", "ALL", iceberg_path);
                }
                

                // The value is read by position as comma-separated name:number pairs, taking the
                // text after the first colon. For example "e:1,t:0,q:5,r:10" gives enable 1, type
                // 0, qty 5 and ratio 10. Fewer than four pairs, a pair without a colon, or a
                // non-number throws. SetData's catch then logs it and the rest of SetData is
                // skipped.
                string[] Iceberg_setting_list = iceberggetvalue.Split(',');

                now_iceberg_enable = Convert.ToInt32(Iceberg_setting_list[0].Split(':')[1]);
                now_iceberg_type = Convert.ToInt32(Iceberg_setting_list[1].Split(':')[1]);
                now_iceberg_qty = Convert.ToInt32(Iceberg_setting_list[2].Split(':')[1]);
                now_iceberg_ratio = Convert.ToInt32(Iceberg_setting_list[3].Split(':')[1]);
                // The ratio read from the file becomes the starting value of the variance editor.
                intUpDown_Variance.Value = now_iceberg_ratio;
            }
        }

        /// <summary>
        /// Uses the same section and key lookup as IcebergSetting, but against SlicedSetting.ini.
        /// It reads three fields (enable, type and disclose quantity) and applies them to the
        /// iceberg panel and its editors. If the file is missing, nothing changes, so the disclose
        /// value stays at the 1 set by SetData.
        /// </summary>
        private void SlicedSetting(string brokerid, string account, string symbol)
        {
            string sliced_path = Prop.AppManagerPath + "SlicedSetting.ini";
            if (File.Exists(sliced_path))
            {
                string[] sections = ReadSections(sliced_path);  //取得有幾個Section
                string brokerid_and_account = brokerid + "-" + account;
                string slicedgetvalue = "";
                if (!(brokerid_and_account == null || brokerid_and_account == "-"))
                {

                    if (sections.Any(s => s.Contains(brokerid_and_account)))
                    {
                        if (ReadKeys(brokerid_and_account, sliced_path).Any(s => s == symbol))
                        {
                            slicedgetvalue = ReadValue(brokerid_and_account, symbol, sliced_path);
                        }
                        else
                        {
                            slicedgetvalue = ReadValue(brokerid_and_account, "ALL", sliced_path);
                        }
                    }
                    else if (ReadKeys("ALL", sliced_path).Any(s => s == symbol))
                    {
                        slicedgetvalue = ReadValue("ALL", symbol, sliced_path);
                    }
                    else
                    {
                        slicedgetvalue = ReadValue("ALL", "ALL", sliced_path);
                    }
                }
                else if (ReadKeys("ALL", sliced_path).Any(s => s == symbol))
                {
                        slicedgetvalue = ReadValue("ALL", symbol, sliced_path);
                }
                else
                {
                    slicedgetvalue = ReadValue("ALL", "ALL", sliced_path);
                }
                // Fields are read by position as name:number pairs, as in the iceberg file. Here
                // only the first three are used.
                string[] Sliced_setting_list = slicedgetvalue.Split(',');

                nowenable = Convert.ToInt32(Sliced_setting_list[0].Split(':')[1]);
                nowtype = Convert.ToInt32(Sliced_setting_list[1].Split(':')[1]);
                nowqty = Convert.ToInt32(Sliced_setting_list[2].Split(':')[1]);

                // An enable flag of 1 shows the iceberg panel. Any other number collapses it, and
                // ShowHideIceberg later only ever re-shows it.
                if (nowenable == 1)
                {
                    stackPanel_iceberg.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    stackPanel_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The disclose and slice editors follow the current state of the iceberg check
                // box, which this method does not change.
                if (checkBox_iceberg.IsChecked == true)
                {
                    intUpDown_disclose.IsEnabled = true;
                    ComboBox_slice.IsEnabled = true;
                }
                else
                {
                    intUpDown_disclose.IsEnabled = false;
                    ComboBox_slice.IsEnabled = false;
                }
                intUpDown_disclose.Value = nowqty;
                // The type number from the file is used directly as the slice combo box index.
                ComboBox_slice.SelectedIndex = nowtype;
                
            }
        }

        /// <summary>
        /// Resets the whole form for a new account, broker id, symbol, quantity and side; the steps
        /// depend on one another's order. An OrderTypes value of 2 keeps the passed Price and order
        /// type. Any other value resets them to "0" and 0 and selects the first order type. Every
        /// exception is logged, and the steps after the failing one are skipped.
        /// </summary>
        public void SetData(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null, int OrderTypes = 0, string Price = "0")
        {
            try
            {
                // textprice keeps the caller's Price whatever the order type, while price is kept
                // only for type 2.
                textprice = Price;
                if (OrderTypes == 2)
                {
                    ordertype = OrderTypes;
                    price = Price;
                }
                else
                {
                    price = "0";
                    ordertype = 0;
                    // Guards against an order type combo box that is not yet created or filled,
                    // because SelectedIndex 0 needs at least one item.
                    if (combobox_OrderType != null && combobox_OrderType.Items.Count != 0)
                    {
                        combobox_OrderType.SelectedIndex = 0;
                    }
                }
                if (list_account != null)
                {
                    m_list_account = list_account;
                }
                // The disclose quantity starts at 1 unless the sliced settings give one.
                intUpDown_disclose.Value = 1;
                // Sliced settings are read before iceberg settings, and both are read before
                // ShowHideIceberg, which uses the enable flags they store.
                SlicedSetting(brokerid, account, symbol);
                IcebergSetting(brokerid, account, symbol);
                ClearFiveData();
                dict_orderTypeMatrix.Clear();

                // While acclock is set, m_account and m_brokerid keep their earlier values. Blank
                // arguments never overwrite them either way. OrderBoxData below still receives the
                // passed account and broker id.
                if (!acclock)
                {
                    if (!String.IsNullOrWhiteSpace(account))
                    {
                        m_account = account;
                    }

                    if (!String.IsNullOrWhiteSpace(brokerid))
                    {
                        m_brokerid = brokerid;
                    }
                }

                m_symbol = symbol;
                symbolData.Symbol = m_symbol;

                // For symbols starting with "TC.S.", quantity moves in steps of 100. A quantity
                // under 100 is read as a count of 100s, so 5 becomes 500, while 150 stays 150.
                if (symbol.StartsWith("TC.S."))
                {
                    // Negative input also passes through here, for example -3 becomes -300. The
                    // check below then flips it to 300.
                    if (qty < 100)
                    { qty = qty * 100; }
                    intUpDown_qty.Increment = 100;
                    intUpDown_qty.Minimum = 100;
                    text_qty.Text = Func.GetResource("NewOrderBox.k161", "Qty").ToString();
                }
                else
                {
                    intUpDown_qty.Increment = 1;
                    intUpDown_qty.Minimum = 1;
                    text_qty.Text = Func.GetResource("NewOrderBox.k16", "Qty").ToString();
                }

                // A zero quantity becomes one step: 100 for "TC.S." symbols and 1 otherwise. A
                // negative quantity is made positive.
                if (qty <= 0)
                {
                    if (qty == 0)
                    {
                        qty = intUpDown_qty.Increment.Value;
                    }
                    else
                    {
                        qty = -qty;
                    }
                }
                m_type = type;

                if (symbol.StartsWith("TC.S."))
                {
                    // "TC.S." symbols hide position effect, the position grid and
                    // stop-loss/profit. Other symbols show them, with stop-loss/profit also
                    // controlled by the "EnableStopLossProfit" property.
                    text_PositionEffect.Visibility = System.Windows.Visibility.Collapsed;
                    combobox_PositionEffect.Visibility = System.Windows.Visibility.Collapsed;
                    grid_position.Visibility = System.Windows.Visibility.Collapsed;
                    grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    text_PositionEffect.Visibility = System.Windows.Visibility.Visible;
                    combobox_PositionEffect.Visibility = System.Windows.Visibility.Visible;
                    grid_position.Visibility = System.Windows.Visibility.Visible;

                    if (Func.GetAppCommonProperty("EnableStopLossProfit", "1").ToString() == "1")
                    {
                        grid_stopLossProfit.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                    }
 
                }

                // Existing subscriptions are dropped before the new symbol is set up. Connect
                // further down then sets up data for the new symbol.
                UnSubProduct();
                UnSubAll();

                symbol_underlying = underlying;

                String tickSize = Util.GetInstrumentInfo(symbol).TickSize;
                // decimal.TryParse sets m_priceInterval to 0 when the tick size text is not a
                // number. The failure is logged with NOTSEND status, and SetData carries on.
                if (Decimal.TryParse(tickSize, out m_priceInterval))
                {
                    Decimal.TryParse(tickSize, out m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.NOTSEND, this, "TickSize error!! symbol=" + symbol);
                }

                // Each call binds a new OrderBoxData, built from the passed account and broker id,
                // as DataContext. Bindings then show the new order's values rather than the
                // previous one.
                orderData = new OrderBoxData(account, "", brokerid, symbol, side, qty);
                this.DataContext = orderData;
                ShowHideIceberg();//隱藏 iceberg選項
                textBox_contract.DataContext = symbolData;
                symbolData.Symbol = orderData.Symbol;
                symbolData.Product = orderData.Product;

                // Setting IsChecked in code does not raise Click, so both stop handlers stay quiet
                // during this reset. No alert appears.
                checkBox_stopProfit.IsChecked = false;
                intUpDown_stopProfit.IsEnabled = false;
                intUpDown_stopProfit.Value = 0;

                checkBox_stopLoss.IsChecked = false;
                intUpDown_stopLoss.IsEnabled = false;
                intUpDown_stopLoss.Value = 0;

                intUpDown_tick.Value = m_tick;

                // Position quantities start at zero. They are then taken from the first cached
                // position with the same symbol under the "brokerid-account" key.
                orderData.TQty = 0;
                orderData.YQty = 0;

                if (dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                {
                    // ToList walks a copy of the cached list rather than the stored list itself.
                    foreach (PositionData p in dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                    {
                        if (p.Symbol == orderData.Symbol)
                        {
                            orderData.TQty = p.TQty;
                            orderData.YQty = p.YQty;
                            break;
                        }
                    }
                }

                textBox_price.Text = "";
                textBox_stopPrice.Text = "";
                textBox_limitPrice.Text = "";
				// Types 0 and 2 show the editable price box, the spinner and the tick row. Type 1
				// shows fixed "Market" text instead. Any other value leaves the previous layout.
				// All three collapse the stop, market and limit price rows to zero height.
				if (m_type == 0)
                {
                    needSetPrice = true;
                    m_side = side;
                    intUpDown_qty.Value = qty;
         
                    textBox_price_market.Visibility = System.Windows.Visibility.Collapsed;
                    textBox_price.Visibility = System.Windows.Visibility.Visible;
                    buttonSpinner_price.IsEnabled = true;
                    grid_tick.Visibility = System.Windows.Visibility.Visible;
                    grid_stopPrice.Height = new System.Windows.GridLength(0);
                    grid_marketPrice.Height = new System.Windows.GridLength(0);
                    grid_limitPrice.Height = new System.Windows.GridLength(0);
                }
                else if (m_type == 1)
                {
                    needSetPrice = true;
                    // For type 1, the quantity comes from orderData, built from the passed qty,
                    // and m_side is not updated. m_side therefore keeps the side from an earlier
                    // call.
                    intUpDown_qty.Value = orderData.Qty;

                    textBox_price_market.Visibility = System.Windows.Visibility.Visible;
                    textBox_price.Visibility = System.Windows.Visibility.Collapsed;
                    textBox_price_market.Text = Func.GetResource("NewOrderBox.k09", "Market").ToString();
                    buttonSpinner_price.IsEnabled = false;
                    grid_tick.Visibility = System.Windows.Visibility.Collapsed;
                    grid_stopPrice.Height = new System.Windows.GridLength(0);
                    grid_marketPrice.Height = new System.Windows.GridLength(0);
                    grid_limitPrice.Height = new System.Windows.GridLength(0);
                }
                else if (m_type == 2)
                {
                    needSetPrice = true;
                    m_side = side;
                    intUpDown_qty.Value = qty;

                    textBox_price_market.Visibility = System.Windows.Visibility.Collapsed;
                    textBox_price.Visibility = System.Windows.Visibility.Visible;
                    buttonSpinner_price.IsEnabled = true;
                    grid_tick.Visibility = System.Windows.Visibility.Visible;
                    grid_stopPrice.Height = new System.Windows.GridLength(0);
                    grid_marketPrice.Height = new System.Windows.GridLength(0);
                    grid_limitPrice.Height = new System.Windows.GridLength(0);
                }

                // Receives m_side, which for type 1 is the side left over from an earlier SetData
                // call.
                ChangeCoverSetting(symbol, m_side);

                // The account's positions are asked for; the answer fills dict_position.
                if (TradeAPI != null) TradeAPI.QueryAccountData((int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_SYMBOL_POSITION, brokerid, account);
                // Updates the quantities right away from whatever dict_position already holds for
                // the account key.
                UpdatePositionQty(brokerid + "-" + account);

                Connect();

                // The order-type matrix is reloaded after being cleared above. The saved
                // order-type option is restored only after that.
                GetOrderTypeMatrix();
                RestoreOrderTypeOption();

                // account
                combobox_account.Items.Clear();
                if (m_list_account != null)
                {
                    foreach (string acc in m_list_account)
                    {
                        string[] tmpAry = acc.Split(',');
                        if (tmpAry.Length > 1)
                        {
                            String brokerId = tmpAry[0];
                            String account2 = tmpAry[1];

                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            String acctFullName = brokerId + "-" + account2;
                            String accountDisplayName = acctFullName;
                            // A group map entry overrides the plain "brokerid-account" text. A
                            // full account map entry overrides both.
                            if (accountGroupMap.ContainsKey(acctFullName)) { accountDisplayName = accountGroupMap[acctFullName].Account; }
                            if (accountMap.ContainsKey(acctFullName))
                            {
                                // AccountType letters are split by slashes and swapped for
                                // resource names. For example "FOS" becomes "F/O/S/", then "F/O/S"
                                // once the last character is cut, then the three type names.
                                string type_str = Regex.Replace(accountMap[acctFullName].AccountType, ".{1}", "$0/"); //把AccountType 每個字母中間插入斜線ex: F/O/S/
                                type_str = type_str.Trim();
                                type_str = type_str.Substring(0, type_str.Length - 1);
                                type_str = type_str.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());//股票
                                type_str = type_str.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());//期貨
                                type_str = type_str.Replace("O", Func.GetResource("AccountType.O", "Option").ToString()); //選擇權
                                
                                // Accounts starting with "1999_" or "1998_" show in full. Others
                                // show only the text after the first hyphen, so "AB-12345" shows
                                // "12345". An account without a hyphen shows whole, since IndexOf
                                // gives -1.
                                if (accountMap[acctFullName].Account.StartsWith("1999_") || accountMap[acctFullName].Account.StartsWith("1998_"))
                                {
                                    accountDisplayName = accountMap[acctFullName].Account + " (" + accountMap[acctFullName].AccountName + ") (" + type_str + ")";
                                }
                                else
                                {
                                    accountDisplayName = accountMap[acctFullName].Account.Substring(accountMap[acctFullName].Account.IndexOf("-") + 1)//只控示帳號後面的數字
                               + " (" + accountMap[acctFullName].AccountName + ") (" + type_str + ")";//股票/期貨/選擇權
                              
                                }
                               

                            }
                            comboBoxItem.Content = accountDisplayName;
                            // The Tag holds the "brokerid-account" key, the same key format used
                            // for dict_position and both account maps.
                            comboBoxItem.Tag = brokerId + "-" + account2;
                            combobox_account.Items.Add(comboBoxItem);

                            // Selects the item whose broker id and account equal m_brokerid and
                            // m_account, which can be values kept from an earlier call while
                            // acclock is set.
                            if (m_brokerid == brokerId && m_account == account2)
                            {
                                combobox_account.SelectedItem = comboBoxItem;                                
                            }
                        }
                    }
                }

                // With no accounts in the list, a read-only name box replaces the combo box and
                // the bound account fields are blanked.
                if (combobox_account.Items.Count > 0)
                {
                    combobox_account.Visibility = System.Windows.Visibility.Visible;
                    textBox_accountname.Visibility = Visibility.Collapsed;
                }
                else
                {
                    combobox_account.Visibility = System.Windows.Visibility.Collapsed;
                    textBox_accountname.Visibility = Visibility.Visible;

                    orderData.Account = "";
                    orderData.AccountName = "";
                }

                // The contract box shows symbolData's SymbolName for the symbol set above.
                textBox_contract.Text = symbolData.SymbolName;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides or shows the iceberg panels and the time-in-force item tagged "Iceberg". "TC.S."
        /// symbols always hide them. Other symbols hide the item unless RODVisibility is Visible
        /// and now_iceberg_enable is not 0. Whenever the item is hidden while selected, the
        /// selection falls back to index 0.
        /// </summary>
        private void ShowHideIceberg()
        {

            try
            { 
                if (orderData.Symbol.StartsWith("TC.S."))
                {
                    stackPanel_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanel_Variance.Visibility = System.Windows.Visibility.Collapsed;
                    foreach (ComboBoxItem g_TimeInForce in combobox_TimeInForce.Items)
                    {
                        if (g_TimeInForce.Tag.ToString() == "Iceberg")
                        {
                            g_TimeInForce.Visibility = System.Windows.Visibility.Collapsed;
                            // Resets the selection so a hidden time-in-force item cannot stay
                            // selected.
                            if (combobox_TimeInForce.SelectedItem == g_TimeInForce)
                            { combobox_TimeInForce.SelectedIndex = 0; }
                        }
                    }
                }
                else
                {
                    // This only shows the panel. SlicedSetting collapses it when the enable flag
                    // is not 1.
                    if (nowenable == 1)//如果有訂冰塊單 就 visible  冰山顯督
                    {
                        stackPanel_iceberg.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (orderData.RODVisibility == System.Windows.Visibility.Visible)//如果rod是visible的
                    {

                        // When iceberg is allowed, the Iceberg item becomes visible, but the
                        // variance panel's visibility is left unchanged.
                        if (now_iceberg_enable == 0)//如果冰山顯督不能下單
                        {
                            foreach (ComboBoxItem g_TimeInForce in combobox_TimeInForce.Items)
                            {
                                if (g_TimeInForce.Tag.ToString() == "Iceberg")
                                {
                                    stackPanel_Variance.Visibility = System.Windows.Visibility.Collapsed;
                                    g_TimeInForce.Visibility = System.Windows.Visibility.Collapsed;
                                    if (combobox_TimeInForce.SelectedItem == g_TimeInForce)
                                    { combobox_TimeInForce.SelectedIndex = 0; }
                                }
                            }
                        }
                        else
                        {
                            foreach (ComboBoxItem g_TimeInForce in combobox_TimeInForce.Items)
                            {
                                if (g_TimeInForce.Tag.ToString() == "Iceberg")
                                {
                                    g_TimeInForce.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                    else//如果rod不是visible的
                    {
                        foreach (ComboBoxItem g_TimeInForce in combobox_TimeInForce.Items)
                        {
                            if (g_TimeInForce.Tag.ToString() == "Iceberg")
                            {
                                    stackPanel_Variance.Visibility = System.Windows.Visibility.Collapsed;
                                    g_TimeInForce.Visibility = System.Windows.Visibility.Collapsed;
                                    if (combobox_TimeInForce.SelectedItem == g_TimeInForce)
                                    { combobox_TimeInForce.SelectedIndex = 0; }
                                
                            }
                        }

                    }
                   

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Presets position effect and order type for types 1 and 2. Type 1 takes position effect
        /// index 0. Type 2 tests index 4 and then index 3, so 3 wins when both are visible; the
        /// combo box needs at least five items. Both types then pick the first visible order type.
        /// Clearing the selection first means no visible order type leaves nothing selected.
        /// </summary>
        private void SetOrderTypeAndTimeInForce()
        {
            if (m_type == 1)
            {
                combobox_PositionEffect.SelectedIndex = 0;

                combobox_OrderType.SelectedIndex = -1;
                foreach (ComboBoxItem c in combobox_OrderType.Items)
                {
                    if (c.Visibility == System.Windows.Visibility.Visible)
                    {
                        combobox_OrderType.SelectedItem = c;
                        break;
                    }
                }
            }
            else if (m_type == 2)
            {
                if ((combobox_PositionEffect.Items[4] as ComboBoxItem).Visibility == System.Windows.Visibility.Visible)
                { combobox_PositionEffect.SelectedIndex = 4; }
                if ((combobox_PositionEffect.Items[3] as ComboBoxItem).Visibility == System.Windows.Visibility.Visible)
                { combobox_PositionEffect.SelectedIndex = 3; }

                combobox_OrderType.SelectedIndex = -1;
                foreach (ComboBoxItem c in combobox_OrderType.Items)
                {
                    if (c.Visibility == System.Windows.Visibility.Visible)
                    {
                        combobox_OrderType.SelectedItem = c;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters this control from the "NewOrderBox_ChangeSymbol" and
        /// "NewOrderBox_ChangeAccount" messages when the control is unloaded.
        /// </summary>
        private void OrderBox_Unloaded(object sender, RoutedEventArgs e)
        {
            Func.UnRegisterMessage(this, "NewOrderBox_ChangeSymbol");
            Func.UnRegisterMessage(this, "NewOrderBox_ChangeAccount");
        }
    }
}
