/*
 * Turns the order-ticket controls into a new order. The buy and sell buttons set the shared side
 * (m_side) and, for market buttons, a temporary m_orderType of 1, then all go through
 * btn_ok_Click. btn_ok_Click checks the account and the price step before calling NewOrder.
 * NewOrder reads quantity, position effect, order type, time-in-force and iceberg settings from
 * the controls and sends stock symbols to NewOrderStock and futures or options symbols to
 * NewOrderFutureOption. NewOrder and NewOrderStock set auto_close_order_window, and btn_ok_Click
 * reads it afterwards to decide whether to close the hosting window.
 */
namespace NewOrderBox
{
    using I4Framework;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using TCoreAPI;
    using TCTradeWrapperAPILib;

    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Sets which position-effect items are visible for a symbol. Items 3 and 4 appear only for
        /// symbols starting "TC.O.SSE." that contain ".C.". Items 5 and 6 appear only for ".SHFE."
        /// or ".INE." symbols whose account has an empty SubjoinType. If the selection is now
        /// hidden, it falls back to index 0.
        /// </summary>
        private void ChangeCoverSetting(string symbol, int side)
        {
            try
            {
                ComboBoxItem item = null;
                // Items 3 and 4 are collapsed first, so each call starts from the same state. The
                // combo box needs at least seven items; a missing index throws, and the catch
                // below logs it.
                item = this.combobox_PositionEffect.Items[3] as ComboBoxItem;
                item.Visibility = Visibility.Collapsed;
                item = this.combobox_PositionEffect.Items[4] as ComboBoxItem;
                item.Visibility = Visibility.Collapsed;
                if (symbol.StartsWith("TC.O.SSE.") && symbol.Contains(".C."))
                {
                    (this.combobox_PositionEffect.Items[4] as ComboBoxItem).Visibility = Visibility.Visible;
                    (this.combobox_PositionEffect.Items[3] as ComboBoxItem).Visibility = Visibility.Visible;
                }
                if (symbol.Contains(".SHFE.") || symbol.Contains(".INE."))
                {
                    string subjoinType = "";
                    // The key is "broker-account". A plain account entry is read before a group
                    // entry with the same key. If neither map holds the key, subjoinType stays
                    // empty and items 5 and 6 are shown.
                    if (this.accountMap.ContainsKey(this.m_brokerid + "-" + this.m_account))
                    {
                        subjoinType = this.accountMap[this.m_brokerid + "-" + this.m_account].GetStringItem("SubjoinType");
                    }
                    else if (this.accountGroupMap.ContainsKey(this.m_brokerid + "-" + this.m_account))
                    {
                        subjoinType = this.accountGroupMap[this.m_brokerid + "-" + this.m_account].GetStringItem("SubjoinType");
                    }
                    if (subjoinType == "")
                    {
                        ComboBoxItem fifthItem = this.combobox_PositionEffect.Items[5] as ComboBoxItem;
                        ComboBoxItem sixthItem = this.combobox_PositionEffect.Items[6] as ComboBoxItem;
                        fifthItem.Visibility = Visibility.Visible;
                        sixthItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ComboBoxItem fifthItem = this.combobox_PositionEffect.Items[5] as ComboBoxItem;
                        ComboBoxItem sixthItem = this.combobox_PositionEffect.Items[6] as ComboBoxItem;
                        fifthItem.Visibility = Visibility.Collapsed;
                        sixthItem.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ComboBoxItem fifthItem = this.combobox_PositionEffect.Items[5] as ComboBoxItem;
                    ComboBoxItem sixthItem = this.combobox_PositionEffect.Items[6] as ComboBoxItem;
                    fifthItem.Visibility = Visibility.Collapsed;
                    sixthItem.Visibility = Visibility.Collapsed;
                }
                // Keeps a hidden item from staying selected. For example, if item 3 was chosen for
                // an SSE ".C." option and the symbol changes to a futures symbol, item 3 is
                // collapsed and the selection moves to index 0.
                item = this.combobox_PositionEffect.SelectedItem as ComboBoxItem;
                if ((item != null) && (item.Visibility == Visibility.Collapsed))
                {
                    this.combobox_PositionEffect.SelectedIndex = 0;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Limit buy: sets side 1, refreshes the position-effect items for the current symbol, then
        /// submits through the OK handler. The OK handler never reads its sender or arguments, so
        /// passing nulls is fine.
        /// </summary>
        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.m_side = 1;
                this.ChangeCoverSetting(this.orderData.Symbol, this.m_side);
                this.btn_ok_Click(null, null);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Market buy. m_orderType 1 makes NewOrder take the order type and time-in-force from the
        /// broker's order-type matrix instead of the combo boxes. The reset to 0 always runs,
        /// because btn_ok_Click catches its own exceptions. Unlike the limit buttons, this one does
        /// not refresh the position-effect items.
        /// </summary>
        private void btn_buyMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.m_side = 1;
                this.m_orderType = 1;
                this.btn_ok_Click(null, null);
                this.m_orderType = 0;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Acts only when the control sits directly inside an OrderBoxWindow; in any other host the
        /// click does nothing. Subscriptions are dropped before the window closes.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            OrderBoxWindow parent = this.Parent as OrderBoxWindow;
            if (parent != null)
            {
                this.UnSubProduct();
                this.UnSubAll();
                parent.WindowClose();
                if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                {
                    // When the main window is visible, a short pause comes before it is activated
                    // again, so focus goes back to it after the ticket closes.
                    Thread.Sleep(10);
                    Application.Current.MainWindow.Activate();
                }
            }
        }

        /// <summary>
        /// Shared submit path for every button. It first checks for a logged-in account, then
        /// checks that the price is a multiple of the price interval, and only then calls NewOrder.
        /// Afterwards it may close the window.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            decimal price;
            // A parse failure leaves price at 0, and 0 passes the multiple check below. So an
            // empty or non-numeric price box still reaches NewOrder, as market orders need.
            decimal.TryParse(this.textBox_price.Text, out price);
            try
            {
                // Fails when the order has no account, or when no account is picked in the combo
                // box and the account-name box is empty.
                if ((this.orderData.Account == "") || ((this.combobox_account.SelectedItem == null) && (this.textBox_accountname.Text == "")))
                {
                    DialogWindow dialog = new DialogWindow(false);
                    dialog.SizeToContent = SizeToContent.Manual;
                    dialog.Height = 150.0;
                    dialog.Width = 300.0;
                    dialog.checkBox.Visibility = Visibility.Collapsed;
                    OrderBoxWindow parent = this.Parent as OrderBoxWindow;
                    if (parent != null)
                    {
                        dialog.Owner = parent;
                    }
                    else
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k36", "Please login account.").ToString();
                    dialog.ShowDialog();
                    // After the message, a hosted ticket is unsubscribed and closed. The return
                    // skips NewOrder and the auto-close step.
                    if (parent != null)
                    {
                        this.UnSubAll();
                        parent.WindowClose();
                    }
                    return;
                }
                else if ((price % this.m_priceInterval) != 0M)
                {
                    DialogWindow dialog = new DialogWindow(false);
                    dialog.SizeToContent = SizeToContent.Manual;
                    dialog.Height = 150.0;
                    dialog.Width = 300.0;
                    dialog.checkBox.Visibility = Visibility.Collapsed;
                    Window parent = this.Parent as Window;
                    if (parent != null)
                    {
                        dialog.Owner = parent;
                    }
                    else
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k68", "输入价格不是最小变动价位的倍数").ToString();
                    dialog.ShowDialog();
                }
                else
                {
                    this.NewOrder();
                }
                // Closes the ticket only when AutoHide is on and auto_close_order_window is true.
                // NewOrder sets that flag to true at the start of a submit, and NewOrderStock
                // clears it whenever one of its checks rejects the order.
                if (this.AutoHide && this.auto_close_order_window)
                {
                    OrderBoxWindow parent = this.Parent as OrderBoxWindow;
                    if (parent != null)
                    {
                        this.UnSubAll();
                        parent.WindowClose();
                        if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                        {
                            Thread.Sleep(10);
                            Application.Current.MainWindow.Activate();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Limit sell: the same flow as btn_buy_Click, with side 2.
        /// </summary>
        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.m_side = 2;
                this.ChangeCoverSetting(this.orderData.Symbol, this.m_side);
                this.btn_ok_Click(null, null);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Market sell: the same flow as btn_buyMarket_Click, with side 2. m_orderType returns to 0
        /// afterwards.
        /// </summary>
        private void btn_sellMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.m_side = 2;
                this.m_orderType = 1;
                this.btn_ok_Click(null, null);
                this.m_orderType = 0;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Format "N" gives 32 lowercase hex digits with no hyphens or braces.
        /// </summary>
        private string GetGUID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Gathers the order fields from the controls and works out the order type, time-in-force
        /// and iceberg parameters. It then sends the order by symbol prefix. Any exception, such as
        /// an empty numeric control or a non-numeric Tag, is logged and no order is sent.
        /// </summary>
        private void NewOrder()
        {
            try
            {
                // Set to true before anything else, so only a rejection further down (inside
                // NewOrderStock) can keep the window open.
                this.auto_close_order_window = true;
                // Value.Value throws when the up-down control holds no value. The catch then logs
                // it and nothing is sent.
                int qty = this.intUpDown_qty.Value.Value;
                // The position effect is the integer Tag of the selected item. A null selection or
                // a non-integer Tag throws before any order is built.
                int positionEffect = int.Parse((this.combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());
                int orderType = this.m_orderType;
                int icebergType = 0;
                int disclose = 0;
                int timeInForce = 0;
                string timeInForceTag = "";
                int tick = this.intUpDown_tick.Value.Value;
                int variance = this.intUpDown_Variance.Value.Value;
                timeInForceTag = (this.combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                // For order type 0, the combo box supplies the order type, and the time-in-force
                // tag maps as follows: ROD 1, IOC 2, FOK 3, GTC 4, GTD 5, OPG 6, TFXQ 8. Any other
                // tag, including "Iceberg", leaves timeInForce at 0 at this point.
                if (orderType == 0)
                {
                    orderType = int.Parse((this.combobox_OrderType.SelectedItem as ComboBoxItem).Tag.ToString());
                    if (timeInForceTag == "ROD")
                    {
                        timeInForce = 1;
                    }
                    else if (timeInForceTag == "IOC")
                    {
                        timeInForce = 2;
                    }
                    else if (timeInForceTag == "FOK")
                    {
                        timeInForce = 3;
                    }
                    else if (timeInForceTag == "GTC")
                    {
                        timeInForce = 4;
                    }
                    else if (timeInForceTag == "GTD")
                    {
                        timeInForce = 5;
                    }
                    else if (timeInForceTag == "OPG")
                    {
                        timeInForce = 6;
                    }
                    else if (timeInForceTag == "TFXQ")
                    {
                        timeInForce = 8;
                    }
                }
                else if (orderType == 1)
                {
                    // The matrix string is parsed as "TYPE:TIF,TIF;TYPE:..." entries. An entry
                    // without a colon would throw on parts[1]. dict_orderTypeMatrix is cleared
                    // first, so only the current symbol's types are in the map.
                    this.dict_orderTypeMatrix.Clear();
                    // The last argument passed to the matrix query is 0. For example, the string
                    // "MARKET:IOC,FOK;BST:ROD" yields two entries, MARKET with IOC and FOK, and
                    // BST with ROD. Empty entries left by a trailing ';' are skipped.
                    foreach (string entry in this.TradeAPI.GetOrderTypeMatrix(this.orderData.BrokerID, this.orderData.Account, this.orderData.Symbol, 0).Split(new char[] { ';' }))
                    {
                        if (entry != "")
                        {
                            string[] parts = entry.Split(new char[] { ':' });
                            this.dict_orderTypeMatrix[parts[0]] = parts[1].Split(new char[] { ',' }).ToList<string>();
                        }
                    }
                    // Order types are tried in this order: MARKET keeps order type 1, then 5LVLMKT
                    // becomes 22, then BST becomes 20. Within the chosen type, the first of ROD,
                    // IOC and FOK present gives the time-in-force 1, 2 or 3. Example:
                    // "MARKET:IOC,FOK" gives type 1 with time-in-force 2. If none of the three
                    // keys exists, the type stays 1 and the time-in-force stays 0.
                    if (this.dict_orderTypeMatrix.ContainsKey("MARKET"))
                    {
                        List<string> tifList = this.dict_orderTypeMatrix["MARKET"];
                        if (tifList.Contains("ROD"))
                        {
                            timeInForce = 1;
                        }
                        else if (tifList.Contains("IOC"))
                        {
                            timeInForce = 2;
                        }
                        else if (tifList.Contains("FOK"))
                        {
                            timeInForce = 3;
                        }
                    }
                    else if (this.dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                    {
                        orderType = 22;
                        List<string> tifList = this.dict_orderTypeMatrix["5LVLMKT"];
                        if (tifList.Contains("ROD"))
                        {
                            timeInForce = 1;
                        }
                        else if (tifList.Contains("IOC"))
                        {
                            timeInForce = 2;
                        }
                        else if (tifList.Contains("FOK"))
                        {
                            timeInForce = 3;
                        }
                    }
                    else if (this.dict_orderTypeMatrix.ContainsKey("BST"))
                    {
                        orderType = 20;
                        List<string> tifList = this.dict_orderTypeMatrix["BST"];
                        if (tifList.Contains("ROD"))
                        {
                            timeInForce = 1;
                        }
                        else if (tifList.Contains("IOC"))
                        {
                            timeInForce = 2;
                        }
                        else if (tifList.Contains("FOK"))
                        {
                            timeInForce = 3;
                        }
                    }
                }
                // The "Iceberg" tag gives iceberg type 1 and forces time-in-force 1, overriding
                // any value set above. Otherwise the checkbox gives iceberg type 4, but only while
                // the iceberg panel is visible, and the time-in-force is kept. In both cases the
                // disclose value comes from the disclose control.
                if (timeInForceTag == "Iceberg")
                {
                    icebergType = 1;
                    disclose = this.intUpDown_disclose.Value.Value;
                    timeInForce = 1;
                }
                else
                {
                    if ((this.checkBox_iceberg.IsChecked == true) && (this.stackPanel_iceberg.Visibility == Visibility.Visible))
                    {
                        icebergType = 4;
                        disclose = this.intUpDown_disclose.Value.Value;
                    }
                }
                // A quantity of 0 or less sends nothing and shows no message. So do symbols that
                // start with none of "TC.S.", "TC.F." or "TC.O.".
                if (qty > 0)
                {
                    if (this.orderData.Symbol.StartsWith("TC.S."))
                    {
                        // The stock path receives no position effect, iceberg type, disclose value
                        // or variance.
                        this.NewOrderStock(qty, this.m_side, orderType, timeInForce, tick);
                    }
                    else if (this.orderData.Symbol.StartsWith("TC.F.") || this.orderData.Symbol.StartsWith("TC.O."))
                    {
                        if (icebergType == 4)
                        {
                            // Slice index 0 passes disclose as a plain quantity. Slice index 1
                            // treats disclose as a percentage of qty, rounded up. Neither index
                            // passes variance for iceberg type 4; iceberg type 1 below does. Any
                            // other slice index sends nothing.
                            if (this.ComboBox_slice.SelectedIndex == 0)
                            {
                                this.NewOrderFutureOption(qty, this.m_side, positionEffect, orderType, timeInForce, tick, icebergType, disclose, 0);
                            }
                            else if (this.ComboBox_slice.SelectedIndex == 1)
                            {
                                int sliceQty = 0;
                                // This is a ceiling division. Example: qty 7 with disclose 30
                                // gives 210, which is not a multiple of 100, so sliceQty = 2 + 1 =
                                // 3. Qty 10 with disclose 50 gives exactly 5.
                                if (((qty * disclose) % 100) != 0)
                                {
                                    sliceQty = ((qty * disclose) / 100) + 1;
                                }
                                else
                                {
                                    sliceQty = (qty * disclose) / 100;
                                }
                                this.NewOrderFutureOption(qty, this.m_side, positionEffect, orderType, timeInForce, tick, icebergType, sliceQty, 0);
                            }
                        }
                        else if (icebergType == 1)
                        {
                            if (this.ComboBox_slice.SelectedIndex == 0)
                            {
                                // Iceberg type 1 is the only case that passes the variance
                                // control's value.
                                this.NewOrderFutureOption(qty, this.m_side, positionEffect, orderType, timeInForce, tick, icebergType, disclose, variance);
                            }
                            else if (this.ComboBox_slice.SelectedIndex == 1)
                            {
                                int sliceQty = 0;
                                if (((qty * disclose) % 100) != 0)
                                {
                                    sliceQty = ((qty * disclose) / 100) + 1;
                                }
                                else
                                {
                                    sliceQty = (qty * disclose) / 100;
                                }
                                this.NewOrderFutureOption(qty, this.m_side, positionEffect, orderType, timeInForce, tick, icebergType, sliceQty, variance);
                            }
                        }
                        else
                        {
                            // Orders without iceberg pass the disclose value as it stands (0
                            // unless set above) and variance 0.
                            this.NewOrderFutureOption(qty, this.m_side, positionEffect, orderType, timeInForce, tick, icebergType, disclose, 0);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Places a stock order. It resolves the broker and account, checks the available position
        /// on sells, and checks stop, touch and limit prices against the quote. It then fills the
        /// price fields by order type and sends the order. Every rejection shows a dialog, sets
        /// auto_close_order_window to false and returns before sending anything.
        /// </summary>
        private void NewOrderStock(int qty, int side, int OrderType, int TimeInForce, int tick)
        {
            try
            {
                this.auto_close_order_window = true;
                string brokerid = this.orderData.BrokerID;
                string account = this.orderData.Account;
                // Starts from orderData's broker and account, then overrides them with the
                // selected item's Tag key. The group map is checked first and the account map
                // second, so when both hold the key, the plain account wins.
                if ((this.combobox_account.Items.Count > 0) && (this.combobox_account.SelectedItem != null))
                {
                    string key = (this.combobox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                    if (this.accountGroupMap.ContainsKey(key))
                    {
                        brokerid = this.accountGroupMap[key].BrokerID;
                        account = this.accountGroupMap[key].Account;
                    }
                    if (this.accountMap.ContainsKey(key))
                    {
                        brokerid = this.accountMap[key].BrokerID;
                        account = this.accountMap[key].Account;
                    }
                }
                else if (this.textBox_accountname.Text == "")
                {
                    // With nothing selected, an empty account-name box stops here. A non-empty box
                    // keeps orderData's broker and account.
                    return;
                }
                // An empty broker or account after resolution returns without a dialog and leaves
                // auto_close_order_window true.
                if ((account == "") || (brokerid == ""))
                {
                    return;
                }
                // Only sells are checked against holdings; buys skip this block.
                if (side == 2)
                {
                    int positionQty = 0;
                    int availableQty = 0;
                    if (this.accountGroupDetail.ContainsKey(brokerid + "-" + account))
                    {
                        // For a group, each member account adds its first position that matches
                        // the symbol. Example: two members holding 300 and 200 available give
                        // availableQty 500, so a sell of 600 is rejected. ToList copies the list
                        // before iterating.
                        foreach (string groupAccount in this.accountGroupDetail[brokerid + "-" + account])
                        {
                            if (dict_position.ContainsKey(groupAccount))
                            {
                                foreach (PositionData position in dict_position[groupAccount].ToList<PositionData>())
                                {
                                    if (position.Symbol == this.orderData.Symbol)
                                    {
                                        positionQty += position.Qty;
                                        availableQty += position.Available;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (dict_position.ContainsKey(brokerid + "-" + account))
                    {
                        // A single account takes only its first matching position.
                        foreach (PositionData position in dict_position[brokerid + "-" + account].ToList<PositionData>())
                        {
                            if (position.Symbol == this.orderData.Symbol)
                            {
                                positionQty = position.Qty;
                                availableQty = position.Available;
                                break;
                            }
                        }
                    }
                    // Rejects when nothing is held or the available quantity is below the order
                    // quantity. A symbol with no position leaves both totals at 0, so any sell is
                    // rejected.
                    if ((positionQty <= 0) || (availableQty < qty))
                    {
                        DialogWindow dialog = new DialogWindow(false);
                        dialog.SizeToContent = SizeToContent.Manual;
                        dialog.Height = 150.0;
                        dialog.Width = 300.0;
                        dialog.checkBox.Visibility = Visibility.Collapsed;
                        OrderBoxWindow parent = this.Parent as OrderBoxWindow;
                        if (parent != null)
                        {
                            dialog.Owner = parent;
                        }
                        else
                        {
                            dialog.Owner = Application.Current.MainWindow;
                        }
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                        dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k35", "Available position not enough.").ToString();
                        dialog.ShowDialog();
                        this.auto_close_order_window = false;
                        return;
                    }
                }
                // UserKey1 carries the member ID and UserKey3 the fixed tag "OrderTicket". Price,
                // stop and touch fields are filled later by the switch on order type.
                NOPStock stock = new NOPStock {
                    Symbol = this.orderData.Symbol,
                    BrokerID = brokerid,
                    Account = account,
                    OrderQty = qty,
                    UserKey1 = Member.MemberID,
                    UserKey3 = "OrderTicket",
                    TimeInForce = TimeInForce,
                    OrderType = OrderType,
                    Side = side
                };
                // The quote checks run only when both ask and bid are positive. Without a
                // two-sided quote they are skipped and the order goes ahead.
                if ((this.m_ask > 0L) && (this.m_bid > 0L))
                {
                    DialogWindow warning;
                    // For these order types, a buy stop below the ask is rejected, and so is a
                    // sell stop above the bid. Example: with the ask at 100, a buy stop of 99 is
                    // refused. The stop text goes through Util.ConvertToTrade before the
                    // comparison.
                    if ((((OrderType == 3) || (OrderType == 4)) || ((OrderType == 5) || (OrderType == 6))) || (((OrderType == 12) || (OrderType == 13)) || ((OrderType == 300) || (OrderType == 400))))
                    {
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        if (stock.Side == 1)
                        {
                            if (stopPrice < this.m_ask)
                            {
                                warning = new DialogWindow(false);
                                warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k53", "").ToString().Replace("\\n", "\r\n");
                                warning.Owner = (Window)this.Parent;
                                warning.btn_no.Visibility = Visibility.Collapsed;
                                warning.ShowDialog();
                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                        else if ((stock.Side == 2) && (stopPrice > this.m_bid))
                        {
                            warning = new DialogWindow(false);
                            warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k54", "").ToString().Replace("\\n", "\r\n");
                            warning.Owner = (Window)this.Parent;
                            warning.btn_no.Visibility = Visibility.Collapsed;
                            warning.ShowDialog();
                            this.auto_close_order_window = false;
                            return;
                        }
                    }
                    // Types 7 and 8 use the reverse test: a buy trigger above the ask is rejected,
                    // and so is a sell trigger below the bid.
                    if ((OrderType == 7) || (OrderType == 8))
                    {
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        if (stock.Side == 1)
                        {
                            if (stopPrice > this.m_ask)
                            {
                                warning = new DialogWindow(false);
                                warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k55", "").ToString().Replace("\\n", "\r\n");
                                warning.Owner = (Window)this.Parent;
                                warning.btn_no.Visibility = Visibility.Collapsed;
                                warning.ShowDialog();
                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                        else if ((stock.Side == 2) && (stopPrice < this.m_bid))
                        {
                            warning = new DialogWindow(false);
                            warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k56", "").ToString().Replace("\\n", "\r\n");
                            warning.Owner = (Window)this.Parent;
                            warning.btn_no.Visibility = Visibility.Collapsed;
                            warning.ShowDialog();
                            this.auto_close_order_window = false;
                            return;
                        }
                    }
                    // For orders carrying both a stop and a limit price, a buy limit below the
                    // stop is rejected, and so is a sell limit above the stop. Types 4 and 400 use
                    // messages k57 and k58; types 6, 8 and 13 use k59 and k60.
                    if (((OrderType == 4) || (OrderType == 6)) || ((OrderType == 8) || (OrderType == 13)) || (OrderType == 400))
                    {
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        long limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text);
                        if (stock.Side == 1)
                        {
                            if (limitPrice < stopPrice)
                            {
                                warning = new DialogWindow(false);
                                warning.Owner = (Window)this.Parent;
                                if ((OrderType == 4) || (OrderType == 400))
                                {
                                    warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k57", "").ToString().Replace("\\n", "\r\n");
                                }
                                else
                                {
                                    warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k59", "").ToString().Replace("\\n", "\r\n");
                                }
                                warning.btn_no.Visibility = Visibility.Collapsed;
                                warning.ShowDialog();
                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                        else if ((stock.Side == 2) && (limitPrice > stopPrice))
                        {
                            warning = new DialogWindow(false);
                            warning.Owner = (Window)this.Parent;
                            if ((OrderType == 4) || (OrderType == 400))
                            {
                                warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k58", "").ToString().Replace("\\n", "\r\n");
                            }
                            else
                            {
                                warning.txtBlock1.Text = Func.GetResource("NewOrderBox.k60", "").ToString().Replace("\\n", "\r\n");
                            }
                            warning.btn_no.Visibility = Visibility.Collapsed;
                            warning.ShowDialog();
                            this.auto_close_order_window = false;
                            return;
                        }
                    }
                }
                // The switch uses the order type as passed in. Types 9 to 11, 14 to 19 and any
                // unlisted value leave the price fields as the object set them.
                switch (OrderType)
                {
                    case 1:
                        stock.Price = "0";
                        // Order type 1 sends price "0". The matrix query with argument 6 returning
                        // "FALSE" triggers a confirmation dialog. Only an explicit false result
                        // cancels; a null or true result continues.
                        if (this.TradeAPI.GetOrderTypeMatrix(stock.BrokerID, stock.Account, stock.Symbol, 6).ToUpper().ToUpper() == "FALSE")
                        {
                            string symbolName = Util.GetSymbolName(stock.Symbol);
                            Window confirm = Util.ShowDialogMessage(1, symbolName, Window.GetWindow(this));
                            if ((confirm.DialogResult != null) && (confirm.DialogResult == false))
                            {
                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                        break;

                    case 2:
                    {
                        // Adds a tick offset to the typed price, scaled by 10^10. Example: tick
                        // size 0.01 gives a tickValue of 100000000, so tick 2 adds 200000000. If
                        // the tick size does not parse, it stays 0 and no offset is added.
                        long price = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_price.Text);
                        decimal tickSize = 0M;
                        decimal.TryParse(Util.GetInstrumentInfo(this.orderData.Symbol).TickSize, out tickSize);
                        long tickValue = (long) (tickSize * 10000000000M);
                        price += tick * tickValue;
                        stock.Price = price.ToString();
                        break;
                    }
                    case 3:
                    {
                        // Types 3 and 4 are sent with Synthetic 0. Types 300 and 400 below become
                        // 3 and 4 with Synthetic 1.
                        stock.Synthetic = 0;
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        stock.StopPrice = stopPrice.ToString();
                        stock.Price = "0";
                        stock.TouchField = 1;
                        break;
                    }
                    case 4:
                    {
                        stock.Synthetic = 0;
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        stock.StopPrice = stopPrice.ToString();
                        long limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text);
                        stock.Price = limitPrice.ToString();
                        stock.TouchField = 1;
                        break;
                    }
                    case 5:
                        stock.TouchField = 1;
                        break;

                    case 6:
                        stock.TouchField = 1;
                        break;

                    case 7:
                    {
                        long touchPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        stock.TouchPrice = touchPrice.ToString();
                        stock.TouchField = 1;
                        // A buy gets touch condition 4; any other side gets 2.
                        stock.TouchCondition = (side == 1) ? 4 : 2;
                        break;
                    }
                    case 8:
                    {
                        long touchPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        stock.TouchPrice = touchPrice.ToString();
                        long limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text);
                        stock.Price = limitPrice.ToString();
                        stock.TouchField = 1;
                        stock.TouchCondition = (side == 1) ? 4 : 2;
                        break;
                    }
                    case 9:
                    case 10:
                    case 11:
                        break;

                    case 12:
                        stock.TouchField = 1;
                        break;

                    case 13:
                        stock.TouchField = 1;
                        break;

                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                        break;

                    case 20:
                        stock.Price = "0";
                        break;

                    case 21:
                        stock.Price = "0";
                        break;

                    case 22:
                        stock.Price = "0";
                        break;

                    case 23:
                        stock.Price = "0";
                        break;

                    case 24:
                        stock.Price = "0";
                        break;

                    case 300:
                    {
                        // The object's OrderType is rewritten to 3, while the checks above used
                        // the value 300 as passed in. Case 400 does the same with 4.
                        stock.OrderType = 3;
                        stock.Synthetic = 1;
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        stock.StopPrice = stopPrice.ToString();
                        stock.Price = "0";
                        stock.TouchField = 1;
                        break;
                    }
                    case 400:
                    {
                        stock.OrderType = 4;
                        stock.Synthetic = 1;
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        stock.StopPrice = stopPrice.ToString();
                        long limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text);
                        stock.Price = limitPrice.ToString();
                        stock.TouchField = 1;
                        break;
                    }
                }
                string message = "";
                if (side == 1)
                {
                    message = "Buy";
                }
                else if (side == 2)
                {
                    message = "Sell";
                }
                // Example: a sell of 5 gives UserKey2 the compact JSON {"MSG":"Sell Qty=5"}.
                message = message + " Qty=" + qty;
                JObject userKey = new JObject();
                userKey["MSG"] = message;
                stock.UserKey2 = userKey.ToString(Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonConverter[0]);
                // With no TradeAPI, nothing is sent and no message is shown.
                if (this.TradeAPI != null)
                {
                    // The request is logged with its return code whether it succeeded or not.
                    int ret = this.TradeAPI.NewOrder2(8, stock);
                    Func.SystemLogger(Define.LogStatus.Info, this, new string[] { string.Concat(new object[] { "[New Order] ret=", ret, " ●[Symbol]", stock.Symbol.ToString(), " ●[BrokerID]", stock.BrokerID.ToString(), " ●[Account]", stock.Account.ToString(), " ●[OrderQty]", stock.OrderQty.ToString(), " ●[UserKey1]", stock.UserKey1.ToString(), " ●[UserKey2]", stock.UserKey2.ToString(), " ●[UserKey3]", stock.UserKey3.ToString(), " ●[Side]", stock.Side.ToString(), " ●[OrderType]", stock.OrderType.ToString(), " ●[TimeInForce]", stock.TimeInForce.ToString(), " ●[Price]", stock.Price.ToString(), " ●[StopPrice]", stock.StopPrice.ToString(), " ●[ExtCommands]", stock.ExtCommands.ToString(), " ●[Synthetic]", stock.Synthetic.ToString() }) });
                    // A negative return code is turned into text by Util.GetNewOrderErrorMsg,
                    // logged, and shown in a dialog. auto_close_order_window stays true in this
                    // case.
                    if (ret < 0)
                    {
                        string newOrderErrorMsg = Util.GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(Define.LogStatus.Info, this, new string[] { "[New Order] error message = " + newOrderErrorMsg });
                        DialogWindow dialog = new DialogWindow(false);
                        dialog.txtBlock1.Text = newOrderErrorMsg;
                        dialog.Owner = (Window)this.Parent;
                        dialog.checkBox.Visibility = Visibility.Collapsed;
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                        dialog.ShowDialog();
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }
    }
}
