// Stand-in for the trading core's advanced-trade COM library TCTradeAdvAPILib (TradeAdvAPI,
// OrderSecurityItem): the order-security settings. The core's risk engine is not rebuilt: the
// stand-in keeps the settings it is given, as the core would.
using System.Collections.Generic;

namespace TCTradeAdvAPILib
{
    public class OrderSecurityItem
    {
        public string AlertID, Account, Symbol, UserKey;
        public int Action, Status, OpenLimit, OcDelayTime;
    }

    public class TradeAdvAPI
    {
        private int lastID;

        /// <summary>The settings kept, by AlertID.</summary>
        public readonly Dictionary<string, OrderSecurityItem> OrderSecurity = new Dictionary<string, OrderSecurityItem>();

        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        /// <summary>Records the host and system; 1 means the request was taken.</summary>
        public int Connect(string HostAddress, string SystemName)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            return 1;
        }

        public void Disconnect()
        {
        }

        /// <summary>Action 1 adds the setting under a new AlertID (set on the item), 2 replaces it, 3 deletes it.</summary>
        public void SetOrderSecurity(OrderSecurityItem Item)
        {
            if (Item.Action == 1) Item.AlertID = (++lastID).ToString();
            if (Item.Action == 3) OrderSecurity.Remove(Item.AlertID ?? "");
            else OrderSecurity[Item.AlertID ?? ""] = Item;
        }
    }
}
