/*
 * ConnectionData is the bindable row model for one trade account connection. It keeps the broker
 * and account fields and raises PropertyChanged for each change, and also for the display
 * properties derived from them: status text, status colour, button visibility and the login
 * button's enabled state and text. These derived values come from Status, AccountStatus,
 * BrokerType and AccountType, plus global settings and version checks. The Status setter is the
 * main path: it notifies every dependent property, handles quote-account switching when a
 * connection drops from 2 to 0, and then calls the static ConnectionWindow.UpdateDataStatus and
 * RefreshView. The constructor chooses SelectBrokerID from a possibly comma-separated BrokerID,
 * preferring the last broker used for the account.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;
using System.Windows.Media;

using System.Management;
using Newtonsoft.Json;
using I4Framework;

namespace APPManager.SystemManager
{
    //資料繫結層
    public class ConnectionData : INotifyPropertyChanged
    {
        #region 介面成員


        /// <summary>
        /// Backing fields are normally written through their properties so that bindings get
        /// notified, but the constructor writes some of them directly and so raises no
        /// notifications.
        /// </summary>
        private string _BrokerName = "";
        private string _Password = "";

        /// <summary>
        /// Holds one broker id chosen from _BrokerID, which may list several ids separated by
        /// commas; the constructor sets it and the Status setter uses it to find the quote item.
        /// </summary>
        private string _SelectBrokerID = "";
        private string _BrokerID = "";
        private int _BrokerType;

        private string _InventorID = "";
        private string _InventorName = "";
        /// <summary>
        /// The getters read 0, 1 and 2 as offline, disconnecting and connected (see the ColorStatus
        /// branches); any other value falls through to their fallback branches.
        /// </summary>
        private int _Status;
        /// <summary>
        /// Read by LoginEnabled, LoginButtonContent and InfoVisibility: 1 allows login, 0 shows the
        /// review info and text, 2 shows the suspended text.
        /// </summary>
        private int _AccountStatus;
        private int _AutoLogin;
        private int _AutoCheckSettlement;


        private string _Type = "";
        private string _AccountType = "";

        private bool _CanDelete = true;
        private bool _QuoteEnable = true;
        private bool _QuoteChecked = false;

        /// <summary>
        /// The constructor points this at the instance itself.
        /// </summary>
        private object _dataobj;


        #endregion

        public event PropertyChangedEventHandler PropertyChanged; // declare event


        /// <summary>
        /// Property names are passed as string literals throughout, so renaming a bound property
        /// means updating every Notify call that names it; with no subscribers the null check turns
        /// the call into a no-op.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// Always returns an empty string, and the setter discards its value; like the other empty
        /// setters below, it only lets a two-way binding write without an error.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }


        /// <summary>
        /// 使用狀態 (模擬/開發/實盤)
        /// </summary>
        public string AccountType
        {
            get { return _AccountType; }
            set
            {
                // Returning on an equal value avoids raising notifications, or running any side
                // effects, when nothing changed; every setter here follows this pattern.
                if (_AccountType == value)
                    return;

                _AccountType = value;
                Notify("AccountType");
                // VisibilityAutoSettlement reads AccountType (an "S" type hides it), so it must be
                // refreshed as well.
                Notify("VisibilityAutoSettlement");
            }
        }


        /// <summary>
        /// 使用狀態 (新增/審核中/停用)
        /// </summary>
        public int AccountStatus
        {
            get { return _AccountStatus; }
            set
            {
                if (_AccountStatus == value)
                    return;

                _AccountStatus = value;
                Notify("AccountStatus");
                // These three getters branch on AccountStatus, so each must be notified here or
                // the login button and review marker go stale.
                Notify("LoginEnabled");
                Notify("LoginButtonContent");

                Notify("InfoVisibility");
            }
        }

        /// <summary>
        /// 交易帳號類型(ALL/FUT/BID)
        /// </summary>
        public string Type
        {
            get { return _Type; }
            set
            {
                if (_Type == value)
                    return;

                _Type = value;
                Notify("Type");
            }
        }

        /// <summary>
        /// 期貨商
        /// </summary>
        public string BrokerName
        {
            get { return _BrokerName; }
            set
            {
                if (_BrokerName == value)
                    return;

                _BrokerName = value;
                Notify("BrokerName");
            }
        }

        /// <summary>
        /// 交易商類型
        /// </summary>
        public int BrokerType
        {
            get { return _BrokerType; }
            set
            {
                if (_BrokerType == value)
                    return;

                _BrokerType = value;
                Notify("BrokerType");
                // VisibilityAutoSettlement shows only for BrokerType 1, so a type change must
                // refresh it.
                Notify("VisibilityAutoSettlement");
            }
        }

        /// <summary>
        /// 交易商代號
        /// </summary>
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                    return;

                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        /// <summary>
        /// 選擇內的交易商代號
        /// </summary>
        public string SelectBrokerID
        {
            get { return _SelectBrokerID; }
            set
            {
                if (_SelectBrokerID == value)
                    return;

                _SelectBrokerID = value;
                Notify("SelectBrokerID");
            }
        }

        /// <summary>
        /// 交易密碼
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set
            {
                if (_Password == value)
                    return;

                _Password = value;
                Notify("Password");
            }
        }

        /// <summary>
        /// Inventor ID
        /// </summary>
        public string InventorID
        {
            get { return _InventorID; }
            set
            {
                if (_InventorID == value)
                    return;

                _InventorID = value;
                Notify("InventorID");
            }
        }

        /// <summary>
        /// 交易帳號
        /// </summary>
        public string InventorName
        {
            get { return _InventorName; }
            set
            {
                if (_InventorName == value)
                    return;

                _InventorName = value;
                Notify("InventorName");
            }
        }

        /// <summary>
        /// 連線狀態
        /// </summary>
        public int Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value)
                    return;

                // The logoff flag is computed before _Status is overwritten because it compares
                // the old value with the new one; only 2 to 0 sets it, so 2 to 1 or 1 to 0 does
                // not.
                bool isAccLogoff = false;
                if (_Status == 2 && value == 0)
                {
                    isAccLogoff = true;
                }

                _Status = value;
                Notify("Status");
                // Every property whose getter reads Status must be notified here, or bound
                // controls keep the old value. VisibilityChangePwd and VisibilityAutoSettlement
                // also read Status and are notified from this setter.
                Notify("StatusString");
                Notify("VisibilityChangePwd");
                Notify("VisibilityAutoSettlement");
                Notify("ColorStatus");
                Notify("VisibilityConnect");
                Notify("VisibilityDisconnect");
                // 還原刪除按鈕的狀態
                Notify("VisibilityDelete");

                if (isAccLogoff)
                {
                    // The lookup uses the selected single broker id, not the full comma-separated
                    // BrokerID.
                    string quote_bid = this.SelectBrokerID;
                    string quote_group_id = "";
                    TCQuoteAccountAPILib.QuoteItem quoteItem = null;
                    // Scans the groups in a snapshot of the keys for the first inner dictionary
                    // keyed by this broker id; the first match wins and records the group.
                    foreach (string group_key in QuoteAccountEX.dict_quote_group_id.Keys.ToList())
                    {
                        var dict2 = QuoteAccountEX.dict_quote_group_id[group_key];

                        if (dict2.ContainsKey(quote_bid))
                        {
                            quoteItem = dict2[quote_bid];
                            quote_group_id = group_key;
                            break;
                        }
                    }
                    // A logout is issued only for a matched quote item whose Status is 1;
                    // otherwise nothing quote-related happens.
                    if (quoteItem != null && quoteItem.Status == 1)
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "QuoteAccountAPI.Logout QuoteID=" + quoteItem.QuoteID);
                        MainContent.QuoteAccountAPI.Logout(quoteItem.QuoteID);
                        if (quote_group_id != "")
                        {
                            quoteItem = null;
                            // After the logout, the first item in the same group with IsDefault ==
                            // 1 is logged in through LoginEX with empty strings and 1. This can be
                            // the item just logged out if that item is marked default.
                            foreach (var qitem in QuoteAccountEX.dict_quote_group_id[quote_group_id].Values.ToList())
                            {
                                if (qitem.IsDefault == 1)
                                {
                                    quoteItem = qitem;
                                    break;
                                }
                            }
                            if (quoteItem != null)
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "QuoteAccountAPI.LoginEX QuoteID=" + quoteItem.QuoteID);
                                MainContent.QuoteAccountAPI.LoginEX(quoteItem.QuoteID, "", "", 1);
                            }
                        }
                    }

                }

                // These static window calls run on every Status change through this setter, after
                // the notifications and any quote switching; constructor assignments skip them.
                ConnectionWindow.UpdateDataStatus();
                ConnectionWindow.RefreshView();

            }
        }

        /// <summary>
        /// 連線狀態(String)
        /// </summary>
        public string StatusString
        {
            get
            {
                // Each known status maps to a resource string; any other value is shown as its
                // number, so a Status of 5 displays "5".
                if (Status == 2)
                    return Func.GetResource("SM.k1191").ToString();
                else if (Status == 0)
                    return Func.GetResource("SM.k1192").ToString();
                else if (Status == 1)
                    return Func.GetResource("SM.k1193").ToString();
                else
                    return Status.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// 登入後如果斷線後重連,自動簽到
        /// </summary>
        public int AutoLogin
        {
            get { return _AutoLogin; }
            set
            {
                if (_AutoLogin == value)
                    return;

                _AutoLogin = value;
                Notify("AutoLogin");
            }
        }

        /// <summary>
        /// 自動進行結算檢查
        /// </summary>
        public int AutoCheckSettlement
        {
            get { return _AutoCheckSettlement; }
            set
            {
                if (_AutoCheckSettlement == value)
                    return;

                _AutoCheckSettlement = value;
                Notify("AutoCheckSettlement");
            }
        }

        /// <summary>
        /// 連線狀態色號
        /// </summary>
        public SolidColorBrush ColorStatus
        {
            get
            {
                // A new brush is converted from the hex string on every read, since nothing is
                // cached.
                if (Status == 2)    //連線
                    return new BrushConverter().ConvertFromString("#15C23C") as SolidColorBrush;
                else if (Status == 0)   //離線
                    return new BrushConverter().ConvertFromString("#ED5050") as SolidColorBrush;
                else if (Status == 1)   //斷線中
                    return new BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
                else    //未知
                    return Brushes.LightGray;
            }
            set
            {
            }
        }

        /// <summary>
        /// 允許用戶刪除
        /// </summary>
        public bool CanDelete
        {
            get { return _CanDelete; }
            set
            {
                if (_CanDelete == value)
                {
                    return;
                }

                _CanDelete = value;
                Notify("CanDelete");
                Notify("VisibilityDelete");
            }
        }

        /// <summary>
        /// 改密按鈕可視化控制
        /// </summary>
        public Visibility VisibilityChangePwd
        {
            get
            {
                // Shown only while connected and when dict_broker_canChangePwd holds 1 for the
                // full BrokerID key; a missing key collapses it. Collapsed frees the layout space,
                // whereas Hidden keeps it.
                if (Status == 2 && TradeAccount.dict_broker_canChangePwd.ContainsKey(BrokerID) && TradeAccount.dict_broker_canChangePwd[BrokerID] == 1)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// 連線按鈕可視化控制
        /// </summary>
        public Visibility VisibilityConnect
        {
            get
            {
                // Hidden keeps the space reserved; with Status 1 both the connect and disconnect
                // buttons are hidden.
                if (Status == 0)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {
            }
        }

        /// <summary>
        /// 刪除按鈕可視化控制
        /// </summary>
        public Visibility VisibilityDelete
        {
            get
            {
                // The SolviTec version never shows the delete button, whatever CanDelete or the
                // stored setting says.
                if (Common.version_type == Common.VersionType.SolviTec)
                    return Visibility.Hidden;

                // The global CanDeleteTradeAccount setting defaults to "1"; any other stored value
                // hides the button whatever CanDelete says.
                if (Func.GetAppGlobalPermanentData("CanDeleteTradeAccount", "1", false) == "1")
                {
                    // Deleting is offered only for an offline row that allows it, which is why the
                    // Status and CanDelete setters both notify VisibilityDelete.
                    if (CanDelete && Status == 0)
                        return Visibility.Visible;
                    else
                        return Visibility.Hidden;
                }
                else
                    return Visibility.Hidden;

            }
            set
            {
            }
        }

        /// <summary>
        /// 斷線按鈕可視化控制
        /// </summary>
        public Visibility VisibilityDisconnect
        {
            get
            {
                if (Status == 2)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {
            }
        }

        /// <summary>
        /// 自動簽到按鈕可視化控制
        /// </summary>
        public Visibility VisibilityAutoSettlement
        {
            get
            {
                // ToUpper makes "s" and "S" both hide the auto-settlement control before
                // BrokerType and Status are checked.
                if (this.AccountType.ToUpper() == "S")
                    return Visibility.Collapsed;

                // Requires BrokerType 1 and a connected Status; for example, type 1 at Status 1
                // stays collapsed.
                if (BrokerType == 1 && Status == 2)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set
            {
            }
        }

        /// <summary>
        /// 審核狀態顯示
        /// </summary>
        public Visibility InfoVisibility
        {
            get
            {
                // GALAXY systems and the SolviTec version skip the review display, and
                // LoginEnabled and LoginButtonContent skip the review gating as well.
                if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("GALAXY"))
                {
                    return Visibility.Collapsed;
                }
                if (Common.version_type == Common.VersionType.SolviTec)
                    return Visibility.Collapsed;

                // The review marker shows only for AccountStatus 0; 1 and 2 collapse it.
                if (AccountStatus == 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set
            {
            }
        }

        /// <summary>
        /// 使用狀態提示
        /// </summary>
        public string InfoToolTip
        {
            get
            {
                // The resource text holds literal backslash-n sequences, which are replaced with
                // real line breaks for the tooltip.
                return Func.GetResource("APPM.k3310", "").ToString().Replace("\\n", Environment.NewLine);
            }
            set
            {
            }
        }

        /// <summary>
        /// 支援報價功能
        /// </summary>
        public bool QuoteEnable
        {
            get { return _QuoteEnable; }
            set
            {
                if (_QuoteEnable == value)
                {
                    return;
                }

                _QuoteEnable = value;
                // Unlike the derived properties, QuoteEnable and QuoteChecked only store and
                // notify, with no side effects.
                Notify("QuoteEnable");
            }
        }
        /// <summary>
        /// 啟用報價功能
        /// </summary>
        public bool QuoteChecked
        {
            get { return _QuoteChecked; }
            set
            {
                if (_QuoteChecked == value)
                {
                    return;
                }

                _QuoteChecked = value;
                Notify("QuoteChecked");
            }
        }

        /// <summary>
        /// 連線按鈕啟用
        /// </summary>
        public bool LoginEnabled
        {
            get
            {
                if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("GALAXY"))
                {
                    return true;
                }
                // The system-name prefix check and the version check come first, so in those cases
                // AccountStatus is never consulted.
                if (Common.version_type == Common.VersionType.SolviTec)
                    return true;

                // Outside GALAXY and SolviTec, connecting is allowed only when AccountStatus is 1.
                // States 0 and 2 disable the button.
                if (AccountStatus == 1)
                    return true;
                else
                    return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// 連線按鈕內容
        /// </summary>
        public String LoginButtonContent
        {
            get
            {
                if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("GALAXY"))
                {
                    return Func.GetResource("APPM.k3306", "Connect").ToString();
                }
                if (Common.version_type == Common.VersionType.SolviTec)
                    return Func.GetResource("APPM.k3306", "Connect").ToString();

                // Status 0 gives the not-reviewed text followed by a full-width space, 2 gives the
                // suspended text, and 1 or any other value gives the connect text.
                if (AccountStatus == 0)
                    return Func.GetResource("SM.k152", "Not reviewed").ToString() + "　";
                else if (AccountStatus == 2)
                    return Func.GetResource("SM.k153", "Suspended").ToString();
                else
                    return Func.GetResource("APPM.k3306", "Connect").ToString();
            }

            set
            {
            }
        }

        /// <summary>
        /// Fields are assigned directly, so building a row raises no notifications, runs no quote
        /// logout and does not refresh ConnectionWindow, even for an initial status of 2 or 0.
        /// </summary>
        public ConnectionData(string brokerId, string inventorId, string inventorName, int status)
        {
            this.dataobj = this;
            _BrokerID = brokerId;
            _InventorID = inventorId;
            _InventorName = inventorName;
            _Status = status;

            string select_bid = _BrokerID;
            // IndexOf > 0 splits only when a comma follows at least one character; for example,
            // "F001,F002" selects "F001", while a string with a leading comma is kept whole.
            if (_BrokerID.IndexOf(",") > 0)
            {
                select_bid = _BrokerID.Split(',')[0];
            }
            string last_select_bid = "";
            // The last broker recorded for this inventor replaces the default when it is non-empty
            // and found in _BrokerID by substring match; for example, a stored "F002" with
            // "F001,F002" selects "F002".
            if (TradeAccount.dict_last_acc_broker.TryGetValue(_InventorID, out last_select_bid) && last_select_bid != "" && _BrokerID.Contains(last_select_bid))
            {
                select_bid = last_select_bid;
            }
            _SelectBrokerID = select_bid;
        }

        /// <summary>
        /// Plain storage with no notification, so a change to dataobj does not reach the bindings.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }
    }
}
