// Stand-in for the trading core's trade-account COM library TCTradeAccountAPILib (TradeAccountAPI and
// its items). The core's brokers and the broker sign-in are not rebuilt: the stand-in holds no broker,
// investor or account, so a login reaches nothing and reports the investor offline, and it grants no
// account permission. It keeps what it is given: saved passwords, auto-login flags and trade alerts.
using System.Collections.Generic;
using System.Linq;

namespace TCTradeAccountAPILib
{
    public delegate void _ITradeAccountAPIEvents_OnAccountUpdateEventHandler(int lCount);

    public delegate void _ITradeAccountAPIEvents_OnGroupAccountUpdateEventHandler(int lCount);

    public delegate void _ITradeAccountAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string Msg);

    public delegate void _ITradeAccountAPIEvents_OnTradeStatusEventHandler(string BrokerID, string InventorID, string InventorName, int Status);

    public class InvestorItem
    {
        public string BrokerID, Adapter;
    }

    public class AccountItem
    {
        public string BrokerID, Account, AccountName, AccountType, InvestorID, InvestorName;
        public int Status, BrokerType, Mulitple;
        public Dictionary<string, string> ItemData = new Dictionary<string, string>();

        public string GetItemData(string Key)
        {
            string value;
            return Key != null && ItemData.TryGetValue(Key, out value) ? value : "";
        }
    }

    public class GroupAccountItem
    {
        public string GroupName;
        public int UserAdd;
        public List<AccountItem> SubAccounts = new List<AccountItem>();

        public string GetGroupName() { return GroupName; }

        public int GetSubAccountCount() { return SubAccounts.Count; }

        /// <summary>Copies sub-account Index into Item; 1 when there is one.</summary>
        public int GetSubAccountItem(int Index, AccountItem Item)
        {
            if (Index < 0 || Index >= SubAccounts.Count) return 0;
            foreach (var field in typeof(AccountItem).GetFields()) field.SetValue(Item, field.GetValue(SubAccounts[Index]));
            return 1;
        }
    }

    public class BrokerItem
    {
        public string BrokerID, BrokerName;
        public int CanChangePassword;
    }

    public class TradeAlertItem
    {
        public string AlertID, Account, Symbol, Exchange, SymbolType, Frequency, UserKey;
        public int Action, Status, Side, ConditionType, Trades, Interval;
    }

    public class TradeAccountAPI
    {
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, int> autoLogin = new Dictionary<string, int>();
        private readonly List<TradeAlertItem> tradeAlerts = new List<TradeAlertItem>();
        private int lastID;

        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        public event _ITradeAccountAPIEvents_OnAccountUpdateEventHandler OnAccountUpdate;

        public event _ITradeAccountAPIEvents_OnGroupAccountUpdateEventHandler OnGroupAccountUpdate;

        public event _ITradeAccountAPIEvents_OnCommandMsgEventHandler OnCommandMsg;

        public event _ITradeAccountAPIEvents_OnTradeStatusEventHandler OnTradeStatus;

        /// <summary>
        /// Records the host and system and reports the broker list ready (OnCommandMsg 3, with the
        /// number of brokers held, none, as the code) before it returns; 1 means the request was taken.
        /// </summary>
        public int Connect(string HostAddress, string SystemName)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            if (OnCommandMsg != null) OnCommandMsg(3, 0, "");
            return 1;
        }

        public void Disconnect()
        {
        }

        /// <summary>Keeps the password; no broker is reached, so the investor is reported offline (status 0).</summary>
        public void Login(string BrokerID, string InvestorID, string Password, int Type)
        {
            passwords[BrokerID + "-" + InvestorID] = Password;
            if (OnTradeStatus != null) OnTradeStatus(BrokerID, InvestorID, "", 0);
        }

        public void Logout(string BrokerID, string InvestorID)
        {
            if (OnTradeStatus != null) OnTradeStatus(BrokerID, InvestorID, "", 0);
        }

        /// <summary>The password kept from the last login, else "".</summary>
        public string GetAccountPassword(string BrokerID, string InvestorID)
        {
            string password;
            return passwords.TryGetValue(BrokerID + "-" + InvestorID, out password) ? password : "";
        }

        public void ResetAccountPassword(string BrokerID, string InvestorID)
        {
            passwords.Remove(BrokerID + "-" + InvestorID);
        }

        public void SetAutoLogin(string BrokerID, string InvestorID, int AutoLogin)
        {
            autoLogin[BrokerID + "-" + InvestorID] = AutoLogin;
        }

        public int GetAutoLogin(string BrokerID, string InvestorID)
        {
            int value;
            return autoLogin.TryGetValue(BrokerID + "-" + InvestorID, out value) ? value : 0;
        }

        /// <summary>No investor is ever signed in: 0 (offline).</summary>
        public int GetAccountStatus(string BrokerID, string InvestorID)
        {
            return 0;
        }

        /// <summary>No broker is held, so none has a group: "".</summary>
        public string GetBrokerGroup(string BrokerID)
        {
            return "";
        }

        /// <summary>Grants no permission: no account ("").</summary>
        public string AddAccountPermission(string Permission)
        {
            return "";
        }

        /// <summary>No investor, group, account or broker is held: nothing is copied and 0 is returned
        /// (GetAccount with Index -1 gives the count, 0).</summary>
        public int GetInvestor(int Index, InvestorItem Item)
        {
            return 0;
        }

        public int GetGroupAccount(int Index, GroupAccountItem Item)
        {
            return 0;
        }

        public int GetAccount(string BrokerID, string InvestorID, int Index, AccountItem Item)
        {
            return 0;
        }

        public int GetBroker(int Index, BrokerItem Item)
        {
            return 0;
        }

        /// <summary>Action 1 adds the alert under a new AlertID (set on the item), 2 replaces it, 3 deletes it.</summary>
        public void SetTradeAlert(TradeAlertItem Item)
        {
            if (Item.Action == 1) Item.AlertID = (++lastID).ToString();
            tradeAlerts.RemoveAll(alert => alert.AlertID == Item.AlertID);
            if (Item.Action != 3) tradeAlerts.Add(Item);
        }

        /// <summary>The symbols of the alerts kept, joined by ';'.</summary>
        public string GetTradeAlertSymbolList()
        {
            return string.Join(";", tradeAlerts.Select(alert => alert.Symbol).Distinct());
        }

        public int GetTradeAlertItemCount(string Account, string Symbol)
        {
            return Alerts(Account, Symbol).Count;
        }

        /// <summary>Copies alert Index of the account and symbol into Item.</summary>
        public void GetTradeAlert(string Account, string Symbol, int Index, TradeAlertItem Item)
        {
            TradeAlertItem alert = Alerts(Account, Symbol)[Index];
            foreach (var field in typeof(TradeAlertItem).GetFields()) field.SetValue(Item, field.GetValue(alert));
        }

        private List<TradeAlertItem> Alerts(string Account, string Symbol)
        {
            return tradeAlerts.Where(alert => alert.Account == Account && alert.Symbol == Symbol).ToList();
        }
    }
}
