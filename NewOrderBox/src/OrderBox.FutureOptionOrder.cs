/*
 * Builds one future/option order from this box's inputs and sends it, and handles the box's price,
 * quantity, order-type and lock controls. NewOrderFutureOption resolves the broker and account,
 * checks the stop and limit boxes against m_ask and m_bid, and fills an NOPFutOpt according to the
 * order type. It then stores a compact JSON summary in UserKey2. When TradeAPI is present the
 * order goes out through NewOrder2, and a successful send may be followed by stop-loss and
 * stop-profit orders built on the same object; otherwise the order is handed off by message. The
 * mouse handlers fill textBox_price, textBox_stopPrice, textBox_limitPrice and intUpDown_qty,
 * which feed the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TCTradeWrapperAPILib;
using TCoreAPI;
using Quote;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using I4Framework;
using Newtonsoft.Json.Linq;

namespace NewOrderBox
{
    /// <summary>
    /// Interaction logic for OrderBox.xaml
    /// </summary>
    public partial class OrderBox : UserControl
    {
        #region 0920 trade
        /// <summary>
        /// Every early return leaves without sending anything, and every rejected price check first
        /// shows a one-button dialog and clears auto_close_order_window. side 1 is buy and 2 is
        /// sell, as the code's own note says. tick only affects type 2, and Variance is copied only
        /// when it is at least 1. Any exception, such as a selected account item with a null Tag,
        /// is logged and swallowed.
        /// </summary>
        private void NewOrderFutureOption(int qty, int side, int PositionEffect, int OrderType, int TimeInForce, int tick, int slicedType, int discloseQty, int Variance = 0)//9 = futopt
        {
            try
            {
                // These orderData values are kept when no account is selected but
                // textBox_accountname has text.
                string brokerid = orderData.BrokerID;
                string acct = orderData.Account;

                if (combobox_account.Items.Count > 0 && combobox_account.SelectedItem != null)//下單人帳號
                {
                    string temp = (combobox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                    if (accountGroupMap.ContainsKey(temp))
                    {
                        brokerid = accountGroupMap[temp].BrokerID;
                        acct = accountGroupMap[temp].Account;
                    }
                    // accountMap is checked after accountGroupMap, so when a tag is in both maps
                    // the accountMap entry wins.
                    if (accountMap.ContainsKey(temp))
                    {
                        brokerid = accountMap[temp].BrokerID;
                        acct = accountMap[temp].Account;
                    }
                }
                else if (textBox_accountname.Text == "")
                {
                    // With no selected account and an empty name box, nothing is sent and no
                    // message is shown.
                    return;
                }

                // This is also a silent exit, reached for example when orderData or the chosen map
                // entry carries an empty account or broker.
                if (acct == "" || brokerid == "")
                {
                    return;
                }

                NOPFutOpt order = new NOPFutOpt();
                order.Symbol = orderData.Symbol;
                order.BrokerID = brokerid;
                order.Account = acct;
                order.OrderQty = qty;
                // UserKey1 carries the member ID and UserKey3 the fixed text OrderTicket; UserKey2
                // is filled later with the JSON summary.
                order.UserKey1 = Member.MemberID;
                order.UserKey3 = "OrderTicket";
                order.TimeInForce = TimeInForce;
                order.PositionEffect = PositionEffect;
                order.OrderType = OrderType;
                order.SlicedType = slicedType;
                order.DiscloseQty = discloseQty;
                order.Side = side;

                // A Variance of 0 or less leaves the order's own value untouched.
                if (Variance >= 1)
                {
                    order.Variance = Variance;
                }
                // priceUnits is reused as scratch by the checks and by several switch cases below.
                long priceUnits;

                #region 觸發價
                long price = 0;

                // The trigger checks run only when both quotes are positive. Before an ask and bid
                // arrive (0), every stop and limit relation below is skipped and the order goes
                // on.
                if (m_ask > 0 && m_bid > 0)
                {
                    // For the stop-style types, a buy trigger may not be below the ask and a sell
                    // trigger may not be above the bid. For example, with ask 105 and bid 104 in
                    // trade units, a buy stop of 103 fails (103 < 105) and a sell stop of 106
                    // fails (106 > 104).
                    if (new int[] { 3, 4, 5, 6, 12, 13, 300, 400 }.Contains(OrderType))
                    {
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        if (order.Side == 1) //買賣別:1.買,2.賣
                        {
                            if (priceUnits < m_ask)
                            {
                                // The dialog shows only its confirm button; the resource text has
                                // literal \n sequences turned into line breaks.
                                new DialogWindow(false) { Owner = (Window)this.Parent, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k53").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (order.Side == 2)
                        {
                            if (priceUnits > m_bid)
                            {
                                new DialogWindow(false) { Owner = (Window)this.Parent, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k54").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }

                    // Types 7 and 8 check the other way round: a buy trigger may not exceed the
                    // ask and a sell trigger may not be under the bid. For example, with ask 105,
                    // a buy at 106 fails and a buy at 105 passes.
                    if (new int[] { 7, 8 }.Contains(OrderType))
                    {
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        if (order.Side == 1)
                        {
                            if (priceUnits > m_ask)
                            {
                                new DialogWindow(false) { Owner = (Window)this.Parent, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k55").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (order.Side == 2)
                        {
                            if (priceUnits < m_bid)
                            {
                                new DialogWindow(false) { Owner = (Window)this.Parent, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k56").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }

                    // This check runs after the stop checks above, so it is reached only once the
                    // stop price has passed them. A buy limit may not be below its stop and a sell
                    // limit may not be above it. Types 4 and 400 show their own messages; types 6,
                    // 8 and 13 share the other pair.
                    if (new int[] { 4, 6, 8, 13, 400 }.Contains(OrderType))
                    {
                        // Both boxes go through the same symbol conversion, so the comparison is
                        // made in one unit. For example, a type 4 buy with stop 100 and limit 99
                        // is rejected with the first message.
                        long tmp_price = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        long limit_price = Util.ConvertToTrade(orderData.Symbol, this.textBox_limitPrice.Text);

                        if (order.Side == 1)
                        {
                            if (limit_price < tmp_price)
                            {
                                DialogWindow dlgWindow = new DialogWindow(false);
                                dlgWindow.Owner = (Window)this.Parent;
                                if (OrderType == 4 || OrderType == 400)
                                {
                                    dlgWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k57").ToString().Replace("\\n", "\r\n");
                                }
                                else
                                {
                                    dlgWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k59").ToString().Replace("\\n", "\r\n");
                                }
                                dlgWindow.btn_no.Visibility = Visibility.Collapsed;
                                dlgWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (order.Side == 2)
                        {
                            if (limit_price > tmp_price)
                            {
                                DialogWindow dlgWindow = new DialogWindow(false);
                                dlgWindow.Owner = (Window)this.Parent;
                                if (OrderType == 4 || OrderType == 400)
                                {
                                    dlgWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k58").ToString().Replace("\\n", "\r\n");                                   
                                }
                                else
                                {
                                    dlgWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k60").ToString().Replace("\\n", "\r\n");
                                }
                                dlgWindow.btn_no.Visibility = Visibility.Collapsed;
                                dlgWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }

                    }
                }

                // Fills the price fields for each type. Only cases 300 and 400 change OrderType;
                // types with empty cases go out with just the fields set above.
                switch (OrderType)
                {
                    case 1://市價單 Market
                        order.Price = "0";
                        // GetOrderTypeMatrix is queried with 6 for this broker, account and
                        // symbol. The answer is upper-cased, so any spelling of FALSE triggers the
                        // prompt.
                        string orderTypeAnswer = TradeAPI.GetOrderTypeMatrix(order.BrokerID, order.Account, order.Symbol, 6);

                        if (orderTypeAnswer.ToUpper().ToUpper() == "FALSE")
                        {
                            string show_string = Util.GetSymbolName(order.Symbol);
                            Window dialogWindow = Util.ShowDialogMessage(1, show_string, Window.GetWindow(this));
                            // Only an explicit false result stops the order; a null result lets it
                            // be sent.
                            if (dialogWindow.DialogResult.HasValue && dialogWindow.DialogResult == false)
                            {
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        break;
                    case 2://限價單 Limit
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_price.Text);
                        // tick shifts the limit price by whole tick sizes. A TickSize of 0.5 gives
                        // 5,000,000,000 units per tick, so tick = -2 lowers priceUnits by
                        // 10,000,000,000. An unparsable TickSize leaves 0, so there is no shift.
                        if (tick != 0)
                        {
                            decimal decimal_ticksize = 0;
                            decimal.TryParse(Util.GetInstrumentInfo(orderData.Symbol).TickSize, out decimal_ticksize);
                            long longtick = (long)(decimal_ticksize * 10000000000);
                            priceUnits = priceUnits + (tick * longtick);
                        }
                        order.Price = priceUnits.ToString();
                        break;
                    case 3://停損單 SL
                        // Synthetic is what separates types 3 and 4 (0) from 300 and 400 (1). All
                        // four take StopPrice from the stop box and set TouchField 1.
                        order.Synthetic = 0;
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        order.StopPrice = priceUnits.ToString();
                        // A stop-market order sends Price as 0.
                        order.Price = 0.ToString();
                        order.TouchField = 1;
                        break;
                    case 4://停損限價 SLL
                        order.Synthetic = 0;
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        order.StopPrice = priceUnits.ToString();
                        // For stop-limit orders the limit box supplies Price, after the checks
                        // above have already compared it with the stop.
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_limitPrice.Text);
                        order.Price = priceUnits.ToString();

                        order.TouchField = 1;
                        break;
                    case 300://內盤停損市價
                        // 300 goes out as OrderType 3 with Synthetic 1. Only the order object
                        // changes; the local OrderType stays 300.
                        order.OrderType = 3;
                        order.Synthetic = 1;
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        order.StopPrice = priceUnits.ToString();
                        order.Price = 0.ToString();
                        order.TouchField = 1;
                        break;
                    case 400://內盤停損限價
                        // 400 goes out as OrderType 4 with Synthetic 1 and the same stop and limit
                        // fields as case 4.
                        order.OrderType = 4;
                        order.Synthetic = 1;
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        order.StopPrice = priceUnits.ToString();
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_limitPrice.Text);
                        order.Price = priceUnits.ToString();

                        order.TouchField = 1;
                        break;
                    case 5://追價市價單 MIT
                        // Types 5, 6, 12 and 13 only set TouchField here; this switch reads no box
                        // for them, although the checks above used the stop box.
                        order.TouchField = 1;
                        break;
                    case 6://追價限價單 MITL
                        order.TouchField = 1;
                        break;
                    case 7://雙向市價 MPB
                        // TouchPrice comes from the stop box. TouchCondition is 4 for side 1 and 2
                        // for any other side, the same codes described in the stop-profit notes
                        // below.
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        order.TouchPrice = priceUnits.ToString();
                        order.TouchField = 1;
                        if (side == 1)
                        {
                            order.TouchCondition = 4;
                        }
                        else
                        {
                            order.TouchCondition = 2;
                        }
                        break;
                    case 8://雙向限價 MPBL
                        priceUnits = Util.ConvertToTrade(orderData.Symbol, this.textBox_stopPrice.Text);
                        order.TouchPrice = priceUnits.ToString();
                        // MPBL also takes Price from the limit box, alongside the touch fields set
                        // as in case 7.
                        long limit_price = Util.ConvertToTrade(orderData.Symbol, this.textBox_limitPrice.Text);
                        order.Price = limit_price.ToString();
                        order.TouchField = 1;
                        if (side == 1)
                        {
                            order.TouchCondition = 4;
                        }
                        else
                        {
                            order.TouchCondition = 2;
                        }
                        break;
                    case 12://預約停損市價
                        order.TouchField = 1;
                        break;
                    case 13://預約停損限價
                        order.TouchField = 1;
                        break;
                    case 20://IOC 市價
                        // Types 20 to 24 all send Price 0 whatever the boxes hold.
                        order.Price = 0.ToString();
                        break;
                    case 21://IOC 限價
                        order.Price = 0.ToString();
                        break;
                    case 22://FOK 市價
                        order.Price = 0.ToString();
                        break;
                    case 23://FOK 限價
                        order.Price = 0.ToString();
                        break;
                    case 24://MTL 限價
                        order.Price = 0.ToString();
                        break;
                    // These types set nothing extra and keep only the fields set before the
                    // switch.
                    case 9://預約市價單 MOO
                        break;
                    case 10://收盤市價單 MOC
                        break;
                    case 11://收盤競價單 MTC
                        break;
                    case 14://收盤停市價MOC SL
                        break;
                    case 15://台指內盤停損市價 I_SL
                        break;
                    case 16://長天期權選擇權內盤停損市價 I_SL
                        break;
                    case 17://台指內盤停損限價 I_SLL
                        break;
                    case 18://長天期權選擇權內盤停損限價 I_SLL
                        break;
                    case 19://盤後零股交易 Odd
                        break;
                    default:
                        break;
                }
                #endregion

                string logMsg = "";
                // A side other than 1 or 2 leaves just the quantity text. For example, side 1, qty
                // 3, stop-loss 5 and stop-profit 8 give {"MSG":"Buy
                // Qty=3","STOP_LOSS":"5","STOP_PROFIT":"8","COND":"STOP_LOSS=5,STOP_PROFIT=8"}.
                if (side == 1) logMsg = "Buy";
                else if (side == 2) logMsg = "Sell";
                logMsg += " Qty=" + qty;

                JObject OrdCondJson = new JObject();
                OrdCondJson["MSG"] = logMsg;
                string GroupID = "";
                List<String> list = new List<String>();
                int stop_loss = 0;
                int stop_profit = 0;

                if (checkBox_stopLoss.IsChecked == true)
                {
                    // A ticked box with a null value or a value of 0 or less adds nothing, because
                    // a null Value fails the > 0 test. stop_loss then stays 0, so no follow-up
                    // order is made.
                    if (intUpDown_stopLoss.Value > 0)
                    {
                        OrdCondJson["STOP_LOSS"] = intUpDown_stopLoss.Value.ToString();
                        list.Add("STOP_LOSS=" + intUpDown_stopLoss.Value.ToString());
                        stop_loss = intUpDown_stopLoss.Value.Value;
                    }
                }
                if (checkBox_stopProfit.IsChecked == true)
                {
                    if (intUpDown_stopProfit.Value > 0)
                    {
                        OrdCondJson["STOP_PROFIT"] = intUpDown_stopProfit.Value.ToString();
                        list.Add("STOP_PROFIT=" + intUpDown_stopProfit.Value.ToString());
                        stop_profit = intUpDown_stopProfit.Value.Value;
                    }
                }


                // The list holds at most two entries, and its count decides the grouping below.
                if (list.Count > 0)
                {
                    // GroupID starts empty, so a fresh GUID is made whenever at least one
                    // condition was added.
                    if (GroupID == "")
                    {
                        GroupID = GetGUID();
                    }
                    OrdCondJson["COND"] = string.Join(",", list.ToArray());
                }

                // UserKey2 is set before the TradeAPI check, so the message hand-off below also
                // carries it.
                order.UserKey2 = OrdCondJson.ToString(Newtonsoft.Json.Formatting.None, null);
                if (TradeAPI != null)
                {
                    if (GroupID != "")
                    {
                        // One condition links the order as OTOID with GroupType 3, and two link it
                        // as OTOCOID with GroupType 4. The same GroupID stays on the object for
                        // the follow-up orders.
                        if (list.Count == 1)
                        {
                            order.GroupID = "OTOID=" + GroupID;
                            order.GroupType = 3;
                        }
                        else if (list.Count == 2)
                        {
                            order.GroupID = "OTOCOID=" + GroupID;
                            order.GroupType = 4;
                        }
                    }

                    // The first argument 9 matches the futopt note on the method line. The full
                    // order is logged whatever ret is, before the error check.
                    int ret = TradeAPI.NewOrder2(9, order);//委託新單
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] ret=" + ret + " ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString()
                                   + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString()
                                   + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString()
                                   + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString()
                                   + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString()
                                   + " ●[Synthetic]" + order.Synthetic.ToString() + " ●[SlicedType]" + order.SlicedType.ToString() + " ●[DiscloseQty]" + order.DiscloseQty.ToString());
                    // A negative ret shows and logs the text from GetNewOrderErrorMsg, and no stop
                    // orders follow.
                    if (ret < 0)
                    {
                        string show_string = Util.GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] error message = " + show_string);
                        new DialogWindow(false) { Owner = (Window)this.Parent, txtBlock1 = { Text = show_string }, checkBox = { Visibility = Visibility.Collapsed }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                    }
                    else
                    {
                        // Reuses the sent object. The side is flipped, OrderType becomes 3 with
                        // Synthetic 1 and TimeInForce 1, and StopPrice becomes a fill-relative
                        // text. For example, a buy with stop_loss 5 gives a sell with FILLED-5T,
                        // and a sell gives a buy with FILLED+5T. Quantity, GroupID, TouchField and
                        // TouchCondition are not reassigned and carry over from the parent.
                        if (stop_loss != 0)
                        {
                            order.Synthetic = 1;
                            order.OrderType = 3;
                            order.TimeInForce = 1;
                            string StopPrice = "";
                            if (side == 1)
                            {
                                order.Side = 2;
                                StopPrice = "FILLED-" + stop_loss + "T";
                            }
                            else
                            {
                                order.Side = 1;
                                StopPrice = "FILLED+" + stop_loss + "T";
                            }
                            order.Price = "";
                            order.StopPrice = StopPrice;
                            order.TouchPrice = "";
                            // This ret is only logged; no dialog is shown, and the stop-profit
                            // order below does not depend on it.
                            ret = TradeAPI.NewOrder2(9, order);//委託新單
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order - StopLoss] ret=" + ret + " ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString()
                                   + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString()
                                   + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString()
                                   + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString()
                                   + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString()
                                   + " ●[Synthetic]" + order.Synthetic.ToString());
                        }

                        // Built on the same object after any stop-loss changes. OrderType becomes
                        // 8, Price and TouchPrice both get the fill-relative text, and StopPrice
                        // is cleared. For example, a buy with stop_profit 8 gives a sell at
                        // FILLED+8T with TouchCondition 2, and a sell parent gives a buy at
                        // FILLED-8T with TouchCondition 4.
                        if (stop_profit != 0)
                        {
                            order.Synthetic = 1;
                            order.OrderType = 8;
                            order.TimeInForce = 1;
                            string Price = "";
                            if (side == 1)
                            {
                                order.Side = 2;
                                Price = "FILLED+" + stop_profit + "T";
                            }
                            else
                            {
                                order.Side = 1;
                                Price = "FILLED-" + stop_profit + "T";
                            }
                            order.Price = Price;
                            order.StopPrice = "";
                            order.TouchPrice = Price;
                            order.TouchField = 1;
                            if (order.Side == 2)
                            {
                                //滿足條件: 筆委託在MTPRICE抽盤價行情 <= TouchPrice(觸價)。
                                order.TouchCondition = 2;                                
                            }
                            else
                            {
                                //滿足條件:筆委託在MTPRICE抽盤價行情 >= TouchPrice(觸價)。
                                order.TouchCondition = 4;                                
                            }
                            // As with the stop-loss order, the result is only logged.
                            ret = TradeAPI.NewOrder2(9, order);//委託新單
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order - StopProfit] ret=" + ret + " ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString()
                                   + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString()
                                   + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString()
                                   + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString()
                                   + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString()
                                   + " ●[Synthetic]" + order.Synthetic.ToString());
                        }
                    }
                }
                else
                {
                    // Without TradeAPI the order is passed by message to the named target. GroupID
                    // and GroupType are not set in this branch, and no stop-loss or stop-profit
                    // orders are made.
                    Func.SendMessage(this, Define.MessageType.Transfer_To_Trade, order, "Order.UserControl4.CloseFutureOptionPosition");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees nothing.
                Func.SystemLogger(Define.LogStatus.FAILED, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void border_price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border sendBorder = sender as Border;
                string valStr = "";
                // The border's Tag picks one of five price cells. An unknown Tag leaves valStr
                // empty, and that empty text is still written to the target box.
                switch (sendBorder.Tag.ToString())
                {
                    case "1":
                        valStr = text_price1.Text;
                        break;
                    case "2":
                        valStr = text_price2.Text;
                        break;
                    case "3":
                        valStr = text_price3.Text;
                        break;
                    case "4":
                        valStr = text_price4.Text;
                        break;
                    case "5":
                        valStr = text_price5.Text;
                        break;
                    default:
                        break;
                }

                // price_list_flag picks the target box: 1 for price, 2 for stop and 3 for limit.
                // For example, Tag "3" with flag 2 copies text_price3 into textBox_stopPrice; any
                // other flag writes nothing.
                if (price_list_flag == 1)
                {
                    textBox_price.Text = valStr;
                }
                else if (price_list_flag == 2)
                {
                    textBox_stopPrice.Text = valStr;
                }
                else if (price_list_flag == 3)
                {
                    textBox_limitPrice.Text = valStr;
                }
                // The flag is reset and the tip closed after every click, so each pick needs the
                // flag set again.
                price_list_flag = 0;
                floatingTip.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAILED, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reveals order types 300 and 400 and hides items tagged "+", then opens the
                // dropdown. Entries that are not ComboBoxItem are skipped.
                foreach (object objItem in combobox_OrderType.Items)
                {
                    ComboBoxItem cbi_item = objItem as ComboBoxItem;
                    if (cbi_item != null)
                    {
                        string tagstr = cbi_item.Tag.ToString();
                        if (tagstr == "+")
                        {
                            cbi_item.Visibility = Visibility.Collapsed;
                        }
                        else if (tagstr == "300" || tagstr == "400")
                        {
                            cbi_item.Visibility = Visibility.Visible;
                        }
                    }
                }
                combobox_OrderType.IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAILED, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ComboBoxItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (sender as ComboBoxItem).Visibility = Visibility.Collapsed;
                // The loop casts every item to ComboBoxItem; an item of another type throws, and
                // the catch logs it.
                foreach (ComboBoxItem item in combobox_OrderType.Items)
                {
                    if (item.Tag != null)
                    {
                        string tagstr = item.Tag.ToString();
                        if (tagstr == "300" || tagstr == "400")
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }
                }
                // Marking the event handled stops it from routing further, so the combo box's own
                // handling of this mouse-up does not run.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAILED, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void combobox_OrderType_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Swallowing the preview wheel event keeps it from reaching the combo box, so
            // scrolling over it cannot change the chosen order type.
            e.Handled = true;
        }
        private void combobox_TimeInForce_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The same applies to the time-in-force choice.
            e.Handled = true;
        }

        private void border_price_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border sendBorder = sender as Border;
                // Here the border's Tag holds the price itself, not a cell index.
                string valStr = sendBorder.Tag.ToString();

                string orderTag = (combobox_OrderType.SelectedItem as ComboBoxItem).Tag.ToString();

                // For the stop-style types 3, 4, 300, 400, 7 and 8 the price goes to the stop box;
                // otherwise it goes to the price box. The limit box is never filled here. With no
                // order type selected, the cast gives null and the exception is logged.
                if (orderTag == "3" || orderTag == "4" || orderTag == "300" || orderTag == "400" || orderTag == "7" || orderTag == "8")
                {
                    textBox_stopPrice.Text = valStr;
                }
                else
                {
                    textBox_price.Text = valStr;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAILED, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void border_volume_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border sendBorder = sender as Border;
                string valStr = sendBorder.Tag.ToString();
                int val = 0;
                // A non-numeric Tag leaves the quantity unchanged.
                bool success = int.TryParse(valStr, out val);

                if (success)
                {
                    intUpDown_qty.Value = val;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAILED, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Locks or unlocks the box's account: while locked, new order values keep its account,
        /// and a new order opens a new box when no open box is unlocked.
        /// </summary>
        private void acclockimage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            acclock = !acclock;
            acclockimage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/NewOrderBox;component/src/Images/" + (acclock ? "lock.png" : "unlock.png")));
            // ChangeStateWin gets true while either lock is on; it gets false only when both locks
            // are off.
            MutilControl.ChangeStateWin(this, acclock || symbollock);
        }

        /// <summary>
        /// Locks or unlocks the box's symbol: while locked, the contract box is disabled, so new
        /// order values are not put into this box.
        /// </summary>
        private void symbolockimage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            symbollock = !symbollock;
            // The contract box is re-enabled exactly when the symbol lock turns off.
            textBox_contract.IsEnabled = !symbollock;
            symbolockimage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/NewOrderBox;component/src/Images/" + (symbollock ? "lock.png" : "unlock.png")));
            MutilControl.ChangeStateWin(this, acclock || symbollock);
        }

        private void textBox_contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            // Closing the dropdown without a lookup pick leaves the box as it is.
            if(textBox_contract.SelectedItem == null)
            {
                return;
            }

            SymbolLookupData data = textBox_contract.SelectedItem as SymbolLookupData;
            string txt_name = data.ID;
            string txt_date = data.Name;
            // Clearing the selection first means that the next close without a new pick returns at
            // the check above.
            textBox_contract.SelectedItem = null;
            // Reloads the box for the picked ID with the stored account, broker and account list,
            // passing the current OrderType converted to an int.
            SetData(1, m_account, m_brokerid, data.ID, 1, Convert.ToInt32(this.OrderType), "", m_list_account, 0, "0");
        }

        #endregion
    }
}
