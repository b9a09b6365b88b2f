/*
 * Handles account, account-group and position callbacks from the trading API for the order box,
 * and releases quote subscriptions when the order box is done with a symbol. Account and group
 * updates rebuild accountMap, accountGroupMap and accountGroupDetail from the API. They then
 * mirror the records into combobox_account on the UI thread through Dispatcher and finish by
 * calling UpdateComboboxAccount. Position updates rebuild dict_position, keyed by
 * "BrokerID-Account", and copy the matching today and yesterday quantities into orderData.
 * UnSubAll and UnSubProduct remove symbols from m_list_subSymbol and cancel their quote
 * subscriptions on a worker thread that the caller waits for, while the remaining handlers drive
 * the price list popup and track the quote login state in Bconn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Concurrent;
using I4Framework;
using Newtonsoft.Json;
using TCoreAPI;
using System.Text.RegularExpressions;
namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Called with the kind of data that changed, the account mask (used only for positions)
        /// and the number of records to read; each record is pulled by index through
        /// TradeAPI.GetAccountData. The outer catch logs any exception that reaches it, so a
        /// failure partway through leaves the maps holding only the records processed before it.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                switch (dataType)
                {
                    case ((int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT):
                        {
                            // The map is rebuilt from scratch on each account update, but combobox
                            // items from earlier updates are kept; below they are relabelled in
                            // place, added, or collapsed when no accounts remain.
                            accountMap.Clear();
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();
                                TradeAPI.GetAccountData(dataType, i, "", account);
                                // Keys take the form BrokerID-Account, e.g. broker "B1" and
                                // account "123" give "B1-123"; the combobox Tag uses the same
                                // string, which is how items are matched later. A repeated key
                                // overwrites the earlier record.
                                accountMap[account.BrokerID + "-" + account.Account] = account;
                                I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] BrokerID=" + account.BrokerID + " Account=" + account.Account + " AccountName=" + account.AccountName);
                                // Refreshes the display name of the account the order is currently
                                // set to, without changing the selection.
                                if (orderData.BrokerID == account.BrokerID && orderData.Account == account.Account)
                                {
                                    orderData.AccountName = account.AccountName;
                                }
                                bool bexist = false;
                                // Dispatcher.Invoke blocks this callback thread until the UI
                                // thread has run the delegate, so each record's combobox change is
                                // done before the next record is read.
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    try
                                    {
                                        foreach (ComboBoxItem cbItem in combobox_account.Items)
                                        {

                                            // Every item whose Tag equals this record's key gets
                                            // its Content rewritten, and bexist then stops a
                                            // second item from being added for the same key.
                                            if (cbItem.Tag.ToString() == account.BrokerID + "-" + account.Account)
                                            {
                                                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, this, "[ACCOUNT_DATA_TYPE_ACCOUNT] cbItem.Tag.ToString()=" + cbItem.Tag.ToString());
                                                // Inserts a slash after each character of
                                                // AccountType, and the next line drops the trailing
                                                // one: "SF" becomes "S/F/" and then "S/F", which the
                                                // replacements turn into "Stock/Future" with the
                                                // default resource texts.
                                                string at = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                                                // If AccountType is empty, Substring(0, -1) throws
                                                // and the catch below logs it, so this record's item
                                                // is neither relabelled nor added.
                                                at = at.Substring(0, at.Length - 1);
                                                // Replacements run over the whole string in the
                                                // order S, F, O, so each later step also sees text
                                                // inserted by the earlier ones; the default texts
                                                // "Stock" and "Future" contain no uppercase F or O.
                                                at = at.Replace("S", I4Framework.Func.GetResource("AccountType.S", "Stock").ToString());
                                                at = at.Replace("F", I4Framework.Func.GetResource("AccountType.F", "Future").ToString());
                                                at = at.Replace("O", I4Framework.Func.GetResource("AccountType.O", "Option").ToString());
                                                // Accounts starting with these prefixes are shown in
                                                // full; all others are shown from after their first
                                                // hyphen.
                                                if (account.Account.StartsWith("1999_")||account.Account.StartsWith("1998_"))
                                                {
                                                    cbItem.Content = account.Account + " (" + account.AccountName + ")" + " (" + at + ")";
                                                }
                                                else
                                                {
                                                    // For "ABC-123" this shows "123"; with no hyphen
                                                    // IndexOf returns -1, so Substring(0) keeps the
                                                    // whole account.
                                                    cbItem.Content = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ")" + " (" + at + ")";
                                                }
                                                bexist = true;
                                            }
                                        }
                                        // No existing item carried this key, so a new one is built
                                        // with the same label rules as the branch above and
                                        // appended at the end.
                                        if (!bexist)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.INFO, this, "bexist");
                                            ComboBoxItem cbItem = new ComboBoxItem();
                                            cbItem.Tag = account.BrokerID + "-" + account.Account;
                                            string at = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                                            at = at.Substring(0, at.Length - 1);
                                            at = at.Replace("S", I4Framework.Func.GetResource("AccountType.S", "Stock").ToString());
                                            at = at.Replace("F", I4Framework.Func.GetResource("AccountType.F", "Future").ToString());
                                            at = at.Replace("O", I4Framework.Func.GetResource("AccountType.O", "Option").ToString());
                                            if (account.Account.StartsWith("1999_") || account.Account.StartsWith("1998_"))
                                            {
                                                cbItem.Content = account.Account + " (" + account.AccountName + ")" + " (" + at + ")";
                                            }
                                            else
                                            {
                                                cbItem.Content = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ")" + " (" + at + ")";
                                            }
                                            combobox_account.Items.Add(cbItem);
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                            // Every record read adds a key, so the map is empty only when
                            // itemCount was zero or less; the current account and broker are then
                            // cleared and existing items are hidden rather than removed.
                            if (accountMap.Count == 0)
                            {
                                m_account = "";
                                m_brokerid = "";
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    try
                                    {
                                        combobox_account.SelectedIndex = -1;
                                        foreach (var cbItem in combobox_account.Items)
                                        {
                                            ((ComboBoxItem)cbItem).Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                            else
                            {
                                // With at least one account, the combobox replaces the name text
                                // box as the account selector.
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    combobox_account.Visibility = System.Windows.Visibility.Visible;
                                    textBox_accountname.Visibility = System.Windows.Visibility.Collapsed;
                                }));
                            }
                            // BeginInvoke queues UpdateComboboxAccount without waiting, so it runs
                            // on the UI thread after the items above are in place; the group
                            // branch below uses a blocking Invoke for the same call.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                            delegate
                            {
                                UpdateComboboxAccount("");
                            }));
                        }
                        break;
                    case ((int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNTGROUP):
                        {
                            // Both group maps are rebuilt together: accountGroupMap holds each
                            // group record and accountGroupDetail the member keys of each group,
                            // both under the group's BrokerID-Account key.
                            accountGroupMap.Clear();
                            accountGroupDetail.Clear();
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();
                                TradeAPI.GetAccountData(dataType, i, "", account);
                                accountGroupMap[account.BrokerID + "-" + account.Account] = account;
                                I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] (Group) BrokerID=" + account.BrokerID + " Account=" + account.Account + " AccountName=" + account.AccountName);
                                if (orderData.BrokerID == account.BrokerID && orderData.Account == account.Account)
                                {
                                    orderData.AccountName = account.AccountName;
                                }

                                bool bexist = false;
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                                    {
                                        if (cbItem.Tag.ToString() == account.BrokerID + "-" + account.Account)
                                        {
                                            // A group item shows only the group's Account, without
                                            // the type label used for single accounts.
                                            cbItem.Content = account.Account;
                                            bexist = true;
                                        }
                                    }
                                    if (!bexist)
                                    {
                                        ComboBoxItem cbItem = new ComboBoxItem();
                                        string key = account.BrokerID + "-" + account.Account;
                                        string value = key;
                                        // The key was stored in accountGroupMap just before this
                                        // delegate ran, so the label ends up as the group's
                                        // Account.
                                        if(accountGroupMap.ContainsKey(key))
                                        {
                                            value = accountGroupMap[key].Account;     
                                        }
                                        cbItem.Content = value;
                                        cbItem.Tag = account.BrokerID + "-" + account.Account;
                                        combobox_account.Items.Add(cbItem);
                                    }
                                }));

                                int count = account.GetSubAccountCount();
                                List<string> list = new List<string>();
                                for (int z = 0; z < count; z++)
                                {
                                    // Each sub-account entry is read as broker and account
                                    // separated by a colon; for example "B1:123" becomes the key
                                    // "B1-123", the same form used for accountMap. An entry
                                    // without a colon makes tmp[1] throw, and the outer catch then
                                    // ends the whole update.
                                    string[] tmp = account.GetSubAccountData(z).Split(':');
                                     string bid = tmp[0];
                                    string acc = tmp[1];

                                    list.Add(bid + "-" + acc);


                                }
                                // Replaces any member list stored earlier in this update for the
                                // same group key.
                                accountGroupDetail[account.BrokerID + "-" + account.Account] = list;
                            }
                            // This Invoke waits until the UI thread has refreshed the combobox
                            // before the callback returns.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate
                            {
                                UpdateComboboxAccount("");
                            }));
                        }
                        break;
                    case ((int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_SYMBOL_POSITION):
                        {
                            // Store in Position
                            // Reset
                            if (dict_position.ContainsKey(accMask))
                            {
                                // Only the list stored under accMask is reset; positions below are
                                // stored under each record's own BrokerID-Account key, so lists of
                                // other accounts stay as they were.
                                dict_position.Remove(accMask);
                            }
                            for (int i = 0; i < itemCount; i++)
                            {
                                // Each record has its own try/catch, so one unreadable position is
                                // logged and skipped while the rest are still stored.
                                try
                                {
                                    if (accMask == "")//帳號為空白不處理
                                    {
                                        // With an empty mask every iteration skips, so only the
                                        // reset above takes effect.
                                        continue;
                                    }
                                    TCTradeWrapperAPILib.ADIPosition position = new TCTradeWrapperAPILib.ADIPosition();
                                    TradeAPI.GetAccountData(dataType, i, accMask, position);
                                    //Symbol为空白不处理
                                    if (position.Symbol == "")
                                    {
                                        continue;
                                    }

                                    PositionData pd = new PositionData();

                                    pd.BrokerID = position.BrokerID; // BrokerID
                                    pd.Account = position.Account;// 帳號
                                    pd.Symbol = position.Symbol; // 商品

                                    // Side 1 keeps the quantity positive and any other side makes
                                    // it negative: a Quantity of 5 is stored as 5 for side 1 and
                                    // -5 otherwise.
                                    pd.Qty = (position.Side == 1) ? position.Quantity : -position.Quantity; // 數量
                                    // Net of long minus short: today's long 3 and short 1 give
                                    // TQty 2; YQty is worked out the same way from yesterday's
                                    // quantities.
                                    pd.TQty = (position.TodayLongQty - position.TodayShortQty); // 當沖可成交量
                                    pd.YQty = (position.YdLongQty - position.YdShortQty); //昨倉可成交量
                                    // Available copies only the long-side figure.
                                    pd.Available = position.LongAvailable; //開倉可成交量

                                    //Add to Dictionary
                                    if (!dict_position.ContainsKey(pd.BrokerID + "-" + pd.Account))
                                    {
                                        // The first position seen for an account creates its list;
                                        // later ones with the same key are appended.
                                        List<PositionData> t = new List<PositionData>();
                                        dict_position[pd.BrokerID + "-" + pd.Account] = t;
                                    }
                                    dict_position[pd.BrokerID + "-" + pd.Account].Add(pd);
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                            // Check this product in position dict
                            if (dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                            {
                                // Iterates a copy of the list and stops at the first position with
                                // the order's symbol; if none matches, orderData keeps its
                                // previous TQty and YQty.
                                foreach (PositionData pd in (dict_position[orderData.BrokerID + "-" + orderData.Account].ToList()))
                                {
                                    if (pd.Symbol == orderData.Symbol)
                                    {
                                        orderData.TQty = pd.TQty;
                                        orderData.YQty = pd.YQty;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // With no positions stored for the order's account, every position
                                // quantity on the order is reset to zero.
                                orderData.SumBuyQty = 0;
                                orderData.SumSellQty = 0;
                                orderData.Qty = 0;
                                orderData.TQty = 0;
                                orderData.YQty = 0;
                            }

                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs on the finalizer thread when the control is collected and blocks there until
        /// UnSubAll's worker thread has finished.
        /// </summary>
        ~OrderBox()
        {
            UnSubAll();
        }
        public void UnSubAll()
        {
            // The unsubscribe calls run on a new thread, and Join below makes the caller wait for
            // it, so the method returns only after all calls have been made or one has thrown.
            Thread workThread = new Thread(() =>
            {
                try
                {

                    // Each subscribed symbol is cancelled for all price types and for greeks.
                    foreach (string s in m_list_subSymbol)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubSymbol:" + s);
                        I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubGreeks:" + s);
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.PRICE_TYPE.PRICE_ALL, s);
                        TCoreAPI.Quote.UnSubGreeks(QuoteAPI, s, "");
                    }
                    // The list is cleared only after the loop, so if any call throws, the catch
                    // logs it and every symbol stays in the list.
                    m_list_subSymbol.Clear();
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            workThread.Start();
            workThread.Join();
        }

        /// <summary>
        /// Unsubscribes the order's current symbol and its underlying, then calls ClearData;
        /// nothing happens when orderData is null.
        /// </summary>
        public void UnSubProduct()
        {
            try
            {
                if (orderData != null)
                {
                    // A symbol is unsubscribed only if it is non-empty and listed in
                    // m_list_subSymbol, and it is removed from the list before the calls are made.
                    if (orderData.Symbol != "" && m_list_subSymbol.Contains(orderData.Symbol))
                    {
                        m_list_subSymbol.Remove(orderData.Symbol);
                        // Join blocks until both calls have returned, so the underlying and
                        // ClearData below are handled only afterwards.
                        Thread workThread = new Thread(delegate()
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubSymbol:" + orderData.Symbol);
                            I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubGreeks:" + orderData.Symbol);
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.PRICE_TYPE.PRICE_ALL, orderData.Symbol);
                            TCoreAPI.Quote.UnSubGreeks(QuoteAPI, orderData.Symbol, "");
                        });
                        workThread.Start();
                        workThread.Join();
                    }
                    // The underlying is cancelled for prices only; no greeks unsubscribe is made
                    // for it.
                    if (symbol_underlying != "" && m_list_subSymbol.Contains(symbol_underlying))
                    {
                        m_list_subSymbol.Remove(symbol_underlying);
                        Thread workThread2 = new Thread(delegate()
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubSymbol:" + symbol_underlying);
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.PRICE_TYPE.PRICE_ALL, symbol_underlying);
                        });
                        workThread2.Start();
                        workThread2.Join();
                    }
                    // ClearData runs even when neither symbol was in the subscription list.
                    ClearData();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes the price list popup as soon as the pointer leaves it.
        /// </summary>
        private void floatingTip_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTip.IsOpen = false;
        }

        /// <summary>
        /// All three price list buttons anchor the popup to btn_priceList1 and differ only in the
        /// value they store in price_list_flag; a popup that is already open stays open with the
        /// new flag.
        /// </summary>
        private void btn_priceList3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            floatingTip.PlacementTarget = btn_priceList1;
            price_list_flag = 3;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }

        }

        private void btn_priceList2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            floatingTip.PlacementTarget = btn_priceList1;
            price_list_flag = 2;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        private void btn_priceList1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            floatingTip.PlacementTarget = btn_priceList1;
            price_list_flag = 1;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        /// <summary>
        /// Only COMMSG_ARG2 messages are examined, and within them only the login fail and success
        /// codes change Bconn; every other message leaves it unchanged.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if ((int)Define.COMMANDMSG_TYPE.COMMSG_ARG2 == MsgType)//公告訊息
            {
                switch (MsgCode)
                {
                    case (int)Define.COMMANDMSG_ARG2.EV_QUOTE_LOGIN_FAIL:			//行情登入失敗
                        Bconn = false;
                        break;
                    case (int)Define.COMMANDMSG_ARG2.EV_QUOTE_LOGIN_SUCCESS:			//行情登入成功
                        Bconn = true;
                        break;
                }
            }
        }


    }
}
