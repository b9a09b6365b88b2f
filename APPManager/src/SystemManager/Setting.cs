using System.Collections.Generic;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The order-security items (open limit, open/close delay) kept per "broker-account" key; they
    /// reach the core through TradeAccount's Add/Update/DeleteOrderSecurity and the trade-adv API.
    /// </summary>
    public static class Setting
    {
        public static Dictionary<string, List<OrderSecurityItem>> dict_orderSecurityItem = new Dictionary<string, List<OrderSecurityItem>>();

        /// <summary>
        /// Set while a request waits for the trade alerts; TradeAccount calls GetOrderSecurity
        /// again once they are loaded.
        /// </summary>
        public static bool waiting_get_orderSecurity = false;

        /// <summary>
        /// Applies the saved ALL defaults (TradeAlert_OpenLimit, TradeAlert_OcDelayTime) to the
        /// "ALL" items, as TradeAccount does for the trade alerts, once those alerts are loaded.
        /// </summary>
        public static void GetOrderSecurity()
        {
            waiting_get_orderSecurity = !TradeAccount.tradeAlertItemReady || TradeAccount.self == null;
            if (!waiting_get_orderSecurity) TradeAccount.self.SetOrderSecurityItem("ALL");
        }

        /// <summary>A new item for the account and symbol with no limit set and off (Status 0).</summary>
        public static OrderSecurityItem NewOrderSecurityItem(string broker_acc, string symbol)
        {
            OrderSecurityItem item = new OrderSecurityItem();
            item.Account = broker_acc;
            item.Symbol = symbol;
            item.Action = 0;
            item.Status = 0;
            item.OpenLimit = 0;
            item.OcDelayTime = 0;
            item.UserKey = "";
            return item;
        }
    }
}
