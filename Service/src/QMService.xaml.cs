/*
 * Keeps the trading accounts in memory and opens order, quote and browser windows when the
 * framework sends messages. I4EventInitialize creates one instance once the main window has
 * loaded. The constructor starts a background thread that gets and connects the trade API, then
 * registers for messages from the framework. Account updates from the trade API refill two static
 * lists, one of plain accounts and one of account groups, and pick a default account.
 * OnFrameworkMessageEx reads those lists to fill order boxes and quote windows, and to change the
 * chosen account.
 */
using System.Windows;
using System.Windows.Controls;
using I4Framework.Define;
using I4Framework;
using TCTradeWrapperAPILib;
using TCoreAPI;
using System;
using System.Threading;
using NewOrderBox;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using DataObject = TCoreAPI.DataObject;

namespace Service
{
    public partial class QMService : UserControl
    {
        /// <summary>
        /// Holds the instance made by I4EventInitialize so it stays referenced after creation.
        /// </summary>
        static QMService self = null;
        public static OrderBoxWindow orderBoxWin = null;
        public static OrderBox orderBox = null;
        public static CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// Plain accounts that are left after the ExceptAccountType filter, rebuilt on each account
        /// update.
        /// </summary>
        static List<ADIAccount> AccountList = new List<ADIAccount>();
        /// <summary>
        /// Account groups, rebuilt on each group update without any type filter.
        /// </summary>
        static List<ADIAccount> accountGroupMap = new List<ADIAccount>();
        /// <summary>
        /// The chosen account. It is set to the first kept account when none is chosen yet, or set
        /// by a SetAccount_QuoteMonitor message.
        /// </summary>
        static ADIAccount NewUseAccount = null;
        /// <summary>
        /// The last opened quote window, which receives fresh account lists on each account update.
        /// </summary>
        static QuoteOrder_Window Qwin = null;
        public QMService()
        {
            InitializeComponent();
            StartAcccount();
            Func.RegisterMessage(this, "ChangeComponent", false);
            Func.RegisterMessage(this, "AlertSetting", false);
            Func.RegisterMessage(this, "OrderBox_PlaceOrder", false);
            Func.RegisterMessage(this, "OrderBox_QuoteMonitor", false);
            Func.RegisterMessage(this, "WebBrowser_QuoteMonitor", false);
            Func.RegisterMessage(this, "SetAccount_QuoteMonitor", false);
        }
        private void StartAcccount()
        {
            // TradeAPI is static, so later instances reuse the existing connection instead of
            // opening another.
            if (TradeAPI == null)
            {
                Thread th = new Thread(delegate ()
                {
                    TradeAPI = TCoreAPI.Trade.GetTradeAPI();
                    if (TradeAPI != null)
                    {
                        // The handler is attached before Connect so that account updates raised
                        // during the connection are not missed.
                        TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                        TCoreAPI.Trade.Connect(TradeAPI);
                    }
                });
                th.Start();
            }
        }
        public static void I4EventInitialize(I4EventArgs i4e)
        {
            // Statuses other than MainLoaded are ignored.
            if (i4e.Status == Define.Status.MainLoaded)
            {
                self = new QMService();
            }
        }
        /// <summary>
        /// Branches only on the Group string and ignores MsgType. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string g = Group as String;
                if (g == "OrderBox_PlaceOrder")
                {
                    var order = MsgData as DataObject;
                    var symbol = order.Symbol;
                    // A quantity of "0" or none becomes 1. Any other non-numeric text throws and is
                    // logged by the catch below.
                    var qty = (order.Qty == "0" || string.IsNullOrWhiteSpace(order.Qty)) ? 1 : Convert.ToInt32(order.Qty);
                    // An empty side becomes 1. Any other value is parsed as an integer.
                    var side = string.IsNullOrWhiteSpace(order.Side) ? 1 : Convert.ToInt32(order.Side);
                    // Side "0" forces price "0", and so does an empty price. For example, Side "1"
                    // with Price "" gives "0", and the order box then gets order type 0 instead of
                    // 2.
                    var price = (order.Side == "0") ? "0" : (string.IsNullOrWhiteSpace(order.Price) ? "0" : order.Price);
                    // Groups come first, then plain accounts, each written as "BrokerID,Account".
                    var accList = accountGroupMap.Select(x => x.BrokerID + "," + x.Account).Concat(AccountList.Select(x => x.BrokerID + "," + x.Account)).ToList();
                    // With no account chosen, the order box gets empty account and broker strings.
                    var useAccount = NewUseAccount == null ? "" : NewUseAccount.Account;
                    var useBroker = NewUseAccount == null ? "" : NewUseAccount.BrokerID;
                    // No underlying is passed (the exchange is none): the box takes an option's
                    // underlying from its first quote.
                    NewOrderBox.MutilControl.ShowOrderBox(0, useAccount, useBroker, symbol, qty, side, "", accList, price == "0" ? 0 : 2, price);
                }
                else if (g == "OrderBox_QuoteMonitor")
                {
                    // Qwin is kept so that TradeAPI_OnAccountUpdate can refresh it. ShowDialog
                    // blocks until the window closes.
                    Qwin = new QuoteOrder_Window(MsgData as DataObject, AccountList, accountGroupMap, NewUseAccount);
                    Qwin.Owner = Application.Current.MainWindow;
                    Qwin.ShowDialog();
                }
                else if (g == "WebBrowser_QuoteMonitor")
                {
                    string url = MsgData as string;
                    // Appends the text after the last dot in the message to the WebUri base. For
                    // example, "X.2330" gives base + "2330". If the message has no dot, the whole
                    // text is appended.
                    string _url = Func.GetAppProperty("WebUri", "https://quotes.example/mall/views/stock/index.html?stockCode=").ToString() + url.Substring(url.LastIndexOf(".") + 1);
                    if (string.IsNullOrWhiteSpace(_url))
                        return;
                    new WebBrowser_QuoteMonitor(_url) { Owner = Application.Current.MainWindow }.Show();
                }
                else if (g == "SetAccount_QuoteMonitor")
                {
                    string Acc = MsgData as string;
                    // Text with a parenthesis names a plain account, for example "12345(Name)"
                    // becomes "12345". If no plain account matches, the chosen account becomes
                    // null.
                    if (Acc.Contains("("))
                    {
                        Acc = Acc.Substring(0, Acc.IndexOf('('));
                        NewUseAccount = AccountList.FirstOrDefault(x => x.Account == Acc);
                    }
                    else
                    {
                        // An unknown group leaves the chosen account as it was.
                        NewUseAccount = accountGroupMap.FirstOrDefault(x => x.Account == Acc) ?? NewUseAccount;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the line number of the top stack frame together with the message.
                var st = new StackTrace(ex, true);
                var frame = st.GetFrame(0);
                var line = frame.GetFileLineNumber();
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + "  " + line + Environment.NewLine + ex.StackTrace);
            }
        }

        //更新一般帳號
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                // Account and group updates each rebuild their own list. Other data types do
                // nothing.
                switch (dataType)
                {
                    case (int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                        {
                            // The list is cleared first, then itemCount entries are fetched by
                            // index from 0 to itemCount-1.
                            AccountList.Clear();
                            Func.SystemLogger(LogStatus.INFO, this, $"[TradeAPI_OnAccountUpdate] itemCount={itemCount}");
                            var accTypes = Func.GetAppCommonProperty("ExceptAccountType", "").ToString();
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIAccount acc = new ADIAccount();

                                if (TradeAPI != null)
                                {
                                    TradeAPI.GetAccountData(dataType, i, "", acc);
                                }
                                // The setting is tested as a substring. With "F,O", accounts of
                                // type "F" or "O" are skipped.
                                if (!accTypes.Contains(acc.AccountType))
                                {
                                    // Only the first kept account becomes the default, and only
                                    // while none is chosen.
                                    if (NewUseAccount == null)
                                        NewUseAccount = acc;
                                    AccountList.Add(acc);
                                    Func.SystemLogger(LogStatus.INFO, this,
                                                      $"[TradeAPI_OnAccountUpdate] BrokerID={acc.BrokerID} Account={acc.Account} Status={acc.Status}");
                                }
                            }
                            // Lets an open quote window show the rebuilt list at once.
                            if (Qwin != null)
                                Qwin.ReSetAcc(AccountList, accountGroupMap, NewUseAccount);
                        }
                        break;
                    case (int)Define.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNTGROUP:
                        {
                            // Cleared before refilling, so groups that were removed disappear.
                            accountGroupMap.Clear();
                            Func.SystemLogger(LogStatus.INFO, this, $"[TradeAPI_OnAccountUpdate] (Group) itemCount={itemCount}");
                            var accTypes = Func.GetAppCommonProperty("ExceptAccountType", "").ToString();
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIAccount acc = new ADIAccount();
                                if (TradeAPI != null)
                                {
                                    TradeAPI.GetAccountData(dataType, i, "", acc);
                                }
                                accountGroupMap.Add(acc);
                                Func.SystemLogger(LogStatus.INFO, this,
                                    $"[TradeAPI_OnAccountUpdate] (Group) Account={acc.Account} Status={acc.Status} AccountType={acc.AccountType}" +
                                    $" BrokerID={acc.BrokerID}");
                            }
                            if (Qwin != null)
                                Qwin.ReSetAcc(AccountList, accountGroupMap, NewUseAccount);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Unload does nothing. The static state and the TradeAPI connection remain.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
