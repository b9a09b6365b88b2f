/*
 * Runs the trade-account page: a WPF control that connects the trade-account and trade-adv APIs,
 * keeps static lookup tables of brokers, investor logins, sub-accounts, account groups and risk
 * alerts, and mirrors them into two account panels, or into the ConnectionWindow lists when
 * MainWindowPostfix is "4". API callbacks drive the work. OnAccountUpdate records broker adapters,
 * OnCommandMsg type 3 loads broker names (and, once, the stored trade alerts), type 8 reacts to an
 * alert ID, OnGroupAccountUpdate rebuilds the group panel, and OnTradeStatus creates, moves or
 * removes account entries and refreshes their sub-account lists. UI changes are queued onto the
 * Dispatcher, while the static tables are written both in the callbacks and inside those queued
 * actions. The Modify helpers reduce the live alert or order-security items for one account,
 * symbol and UserKey to one, and send each add, change or delete by setting Action before the
 * API's Set call.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TCMemberLoginAPILib;
using TCTradeAccountAPILib;

namespace APPManager.SystemManager
{
	/// <summary>
	/// TradeAccount.xaml 的互動邏輯
	/// </summary>
	public partial class TradeAccount : UserControl
	{
		/// <summary>
		/// Holds the first instance constructed; later instances leave it unchanged.
		/// SetTradeAlertItem and SetOrderSecurityItem route their Modify calls through it, so it
		/// must be set before those run.
		/// </summary>
		public static TradeAccount self = null;
		/// <summary>
		/// Broker ID to display name, filled from the broker list in OnCommandMsg type 3; an
		/// existing name is never overwritten there. SaveBrokerName writes it out, and every place
		/// that builds a combined broker name looks IDs up here.
		/// </summary>
		public static Dictionary<string, string> dict_broker_name = new Dictionary<string, string>();
		/// <summary>
		/// Investor ID to the broker ID seen in the last status 2 event for that investor. It is
		/// loaded from last_broker_id.txt in the constructor and saved again on each status 2
		/// event.
		/// </summary>
		public static Dictionary<string, string> dict_last_acc_broker = new Dictionary<string, string>();
		/// <summary>
		/// Keyed "BrokerID,InventorID". A combined broker ID such as "B1,B2" with investor "U1" is
		/// stored under "B1,B2,U1" and also under "B1,U1" and "B2,U1", all pointing to the same
		/// item, so a key lookup can return one item several times across the dictionary's values.
		/// </summary>
		public static Dictionary<string, AccountListItem> dict_account = new Dictionary<string, AccountListItem>();
		/// <summary>
		/// Same keys and aliasing as dict_account, but holding ConnectionData; OnTradeStatus fills
		/// it only when MainWindowPostfix is "4".
		/// </summary>
		public static Dictionary<string, ConnectionData> dict_conn = new Dictionary<string, ConnectionData>();
		/// <summary>
		/// "BrokerID,InventorID" to a List&lt;string&gt; of sub-accounts, each formatted
		/// "Account,AccountName,AccountType,Status,BrokerID". A status 0 event for a combined
		/// broker ID that isn't being bound resets the component entries to empty lists.
		/// </summary>
		public static Hashtable hash_trade_account = new Hashtable();
		/// <summary>
		/// Same content as hash_trade_account with ",InventorName" added to the key; both tables
		/// are given the same list object on each refresh.
		/// </summary>
		public static Hashtable hash_trade_account2 = new Hashtable();
		/// <summary>
		/// Group name to eight-field sub-account strings for groups whose UserAdd is not 1;
		/// hash_trade_group below holds the groups with UserAdd 1. Entries are overwritten per
		/// update and never removed here.
		/// </summary>
		public static Hashtable hash_trade_group_default = new Hashtable();
		public static Hashtable hash_trade_group = new Hashtable();
		/// <summary>
		/// Filled once per broker from the broker list; later broker lists do not change an
		/// existing entry.
		/// </summary>
		public static Dictionary<string, int> dict_broker_canChangePwd = new Dictionary<string, int>();	//broker,1
		/// <summary>
		/// Entries are created outside this class; OnTradeStatus updates them on status changes,
		/// raises BindingTradeAccountResult and removes them when the status reaches 0 or 2.
		/// </summary>
		public static Dictionary<string, int> dict_binding_account_status = new Dictionary<string, int>();	//broker-acc,status
		/// <summary>
		/// Account to its alert items. Items deleted through DeleteTradeAlertItem stay in these
		/// lists with Action set to Operator_Delete, which is why ModifyTradeAlertItem skips them.
		/// </summary>
		public static Dictionary<string, List<TradeAlertItem>> dict_tradeAlertItem = new Dictionary<string, List<TradeAlertItem>>();
		/// <summary>
		/// AlertID to alert item, filled when alerts are loaded or added; OnCommandMsg type 8 uses
		/// it to find the alert an ID refers to.
		/// </summary>
		public static Dictionary<string, TradeAlertItem> dict_tradeAlertID = new Dictionary<string, TradeAlertItem>();
		/// <summary>
		/// AlertID to order-security item, filled by AddOrderSecurity; OnCommandMsg type 8 checks
		/// it after dict_tradeAlertID.
		/// </summary>
		public static Dictionary<string, TCTradeAdvAPILib.OrderSecurityItem> dict_orderSecurityID = new Dictionary<string, TCTradeAdvAPILib.OrderSecurityItem>();
		/// <summary>
		/// Accounts that take trade alerts, each as "group-account" after the broker part has been
		/// replaced by its broker group; when MainWindowPostfix is "4" the list is rebuilt with
		/// "ALL" first.
		/// </summary>
		public static List<string> list_tradeAlertAccount = new List<string>();
		/// <summary>
		/// Account to the distinct non-empty symbols found on its loaded alert items.
		/// </summary>
		public static Dictionary<string, List<string>> dict_tradeAlertSymbolList = new Dictionary<string, List<string>>();
		/// <summary>
		/// Values take the form "Account (AccountName)"; for group "G1", account "A1" and name
		/// "Main" the entry is "G1-A1" mapped to "A1 (Main)".
		/// </summary>
		public static Dictionary<string, string> dict_showName = new Dictionary<string, string>();	//broker-acc,show name
		/// <summary>
		/// False while alerts are being reloaded and true once dict_tradeAlertItem is filled, just
		/// before the default alert values are pushed.
		/// </summary>
		public static bool tradeAlertItemReady = false;
		/// <summary>
		/// Written for every sub-account fetched in OnTradeStatus, from GetBrokerGroup on the
		/// sub-account's broker ID.
		/// </summary>
		public static Dictionary<string, string> dict_broker_group = new Dictionary<string, string>(); //broker,group
		/// <summary>
		/// Filled by OnAccountUpdate; OnTradeStatus tests its value's prefix to decide whether the
		/// account can be deleted.
		/// </summary>
		public static Dictionary<string, string> dict_broker_adapter = new Dictionary<string, string>(); //broker,adapter
		/// <summary>
		/// Set from each fetched sub-account's Status; forced to 0 for all recorded sub-accounts of
		/// a login that reports status 0 with no sub-accounts.
		/// </summary>
		public static Dictionary<string, int> dict_subBrokerAcc_status = new Dictionary<string, int>(); //sub_broker-acc,status
		/// <summary>
		/// Records the sub-accounts last returned for a login so that a later status 0 with an
		/// empty list can still reset their statuses.
		/// </summary>
		public static Dictionary<string, List<string>> dict_brokerAcc_subAcc = new Dictionary<string, List<string>>(); //broker-acc,sub_broker-acc

		/// <summary>
		/// One-shot guard so the alert reload in OnCommandMsg type 3 runs only for the first broker
		/// list this instance receives.
		/// </summary>
		private bool is_first_time_GetTradeAlertItemCount = true;

		private List<string> list_accLogined = new List<string>();
		/// <summary>
		/// Builds the page, ensures the group panel singleton exists, sets button and filter
		/// visibility from global settings, converts the stored alert accounts into group form, and
		/// loads the last broker per investor.
		/// </summary>
		public TradeAccount()
		{
			InitializeComponent();
			// Only the first instance becomes self; the static tables are shared by every
			// instance.
			if (self == null) self = this;
			// The group panel that OnGroupAccountUpdate fills; TradeAccountGroupWindow shows it.
			if (TradeAccountGroup.self == null) new TradeAccountGroup();

			// In these layout variants the group box is hidden and the grid's margin removed so
			// the list fills the control.
			if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
			{
				groupBox.Visibility = Visibility.Collapsed;
				grid.Margin = new Thickness(0);
			}

			btn_openAccount.Click += btn_openAccount_Click;
			btn_delete.Click += btn_delete_Click;
			btn_done.Click += btn_done_Click;

			string appid = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
			// The open-account button appears only with ShowOpenAccount set to "1"; the delete
			// button also needs the not-logged-in border to be visible at this point.
			if (Func.GetAppGlobalPermanentData("ShowOpenAccount", "0") == "1")
			{
				btn_openAccount.Visibility = Visibility.Visible;
				if (border_notlogin.Visibility == Visibility.Visible)
					btn_delete.Visibility = Visibility.Visible;
			}
			else
			{
				btn_openAccount.Visibility = Visibility.Collapsed;
				btn_delete.Visibility = Visibility.Collapsed;
			}

			try
			{
				// Rebuilt from the stored comma list. An entry "B1-U1" whose broker B1 maps to
				// group "G1" becomes "G1-U1"; with no TradeAccountAPI yet the broker part is kept
				// as is.
				list_tradeAlertAccount.Clear();
				string str_tradeAlertAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
				foreach (string str in str_tradeAlertAccount.Split(','))
				{
					// Empty entries, which a trailing comma or an empty setting produces, are
					// skipped.
					if (str != "" && !list_tradeAlertAccount.Contains(str))
					{
						string[] s = str.Split('-');

						string group = s[0];
						if (MainContent.TradeAccountAPI != null) group = MainContent.TradeAccountAPI.GetBrokerGroup(s[0]);

						string alertAccount = group;
						// Pieces after the first are rejoined with '-', so only the leading broker
						// part is replaced.
						for (int i = 1; i < s.Length; i++)
						{
							alertAccount += "-" + s[i];
						}

						list_tradeAlertAccount.Add(alertAccount);
					}
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}

			// Loads dict_last_acc_broker before any status events can arrive and overwrite
			// entries.
			GetLastBroker();

			// The account filter box is offered only when NewAppManager is "2".
			if (MainContent.NewAppManager == "2")
			{
				grid_filter_account.Visibility = Visibility.Visible;
			}
			else
			{
				grid_filter_account.Visibility = Visibility.Collapsed;
			}
		}


		/// <summary>
		/// Leaves delete mode: shows the open and delete buttons again and returns each list item
		/// to its clickable look with the arrow and highlight shown and the delete icon hidden.
		/// </summary>
		private void btn_done_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The guard makes the call a no-op outside delete mode, which is what lets
				// UserControl_Loaded call it unconditionally.
				if (btn_done.Visibility != Visibility.Visible) return;

				btn_openAccount.Visibility = Visibility.Visible;
				btn_delete.Visibility = Visibility.Visible;
				btn_done.Visibility = Visibility.Collapsed;

				// dict_account can hold the same item under several keys, so an item may be
				// visited more than once; the settings are idempotent.
				foreach (AccountListItem accItem in dict_account.Values)
				{
					accItem.grid.Cursor = Cursors.Hand;
					accItem.border_highlight.Visibility = Visibility.Visible;
					accItem.image_delete.Visibility = Visibility.Collapsed;
					accItem.image_arrow.Visibility = Visibility.Visible;
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Enters delete mode: swaps in the done button and strips the navigation look from the
		/// items of both panels.
		/// </summary>
		private void btn_delete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				btn_openAccount.Visibility = Visibility.Collapsed;
				btn_delete.Visibility = Visibility.Collapsed;
				btn_done.Visibility = Visibility.Visible;

				foreach (AccountListItem accItem in stackPanel1.Children)
				{
					accItem.grid.Cursor = Cursors.Arrow;
					accItem.border_highlight.Visibility = Visibility.Collapsed;
					accItem.image_arrow.Visibility = Visibility.Collapsed;
				}
				// Only stackPanel2 items can show the delete icon, and only when canDelete is
				// true; OnTradeStatus sets canDelete false for brokers whose adapter has the
				// prefix checked there.
				foreach (AccountListItem accItem in stackPanel2.Children)
				{
					accItem.grid.Cursor = Cursors.Arrow;
					accItem.border_highlight.Visibility = Visibility.Collapsed;
					if (accItem.canDelete) accItem.image_delete.Visibility = Visibility.Visible;
					accItem.image_arrow.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Connects on a new thread so the caller does not wait for the two API Connect calls.
		/// </summary>
		public void TradeAccountAPIConnect()
		{
			Func.SystemLogger(LogStatus.INFO, this, new string[] { "[TradeAccountAPIConnect]" });

			System.Threading.Thread thread_TradeAccountAPI_Connect = new System.Threading.Thread(start_connect);
			thread_TradeAccountAPI_Connect.Start();
		}

		/// <summary>
		/// Creates the trade-adv and trade-account APIs where the shell has none yet, hooks this
		/// page's handlers and connects them. The trade-adv API comes first, since the
		/// order-security items that the broker list (OnCommandMsg 3) brings go through it.
		/// </summary>
		private void start_connect()
		{
			try
			{
				string host = Func.GetAppGlobalPermanentData("TCHostAddress", ".");
				string systemName = Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR") + (MainContent.SessionType == "SIM" ? "_SIM" : "");
				if (MainContent.TradeAdvAPI == null) MainContent.TradeAdvAPI = new TCTradeAdvAPILib.TradeAdvAPI();
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[start_connect] TradeAdvAPI.Connect ret=" + MainContent.TradeAdvAPI.Connect(host, systemName) });
				Setting.GetOrderSecurity();

				if (MainContent.TradeAccountAPI == null) MainContent.TradeAccountAPI = new TradeAccountAPI();
				// Each handler is removed before being added, so calling TradeAccountAPIConnect
				// again does not attach it twice.
				MainContent.TradeAccountAPI.OnAccountUpdate -= TradeAccountAPI_OnAccountUpdate;
				MainContent.TradeAccountAPI.OnAccountUpdate += TradeAccountAPI_OnAccountUpdate;
				MainContent.TradeAccountAPI.OnGroupAccountUpdate -= TradeAccountAPI_OnGroupAccountUpdate;
				MainContent.TradeAccountAPI.OnGroupAccountUpdate += TradeAccountAPI_OnGroupAccountUpdate;
				MainContent.TradeAccountAPI.OnCommandMsg -= TradeAccountAPI_OnCommandMsg;
				MainContent.TradeAccountAPI.OnCommandMsg += TradeAccountAPI_OnCommandMsg;
				MainContent.TradeAccountAPI.OnTradeStatus -= TradeAccountAPI_OnTradeStatus;
				MainContent.TradeAccountAPI.OnTradeStatus += TradeAccountAPI_OnTradeStatus;
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[start_connect] TradeAccountAPI.Connect " + systemName + " ret=" + MainContent.TradeAccountAPI.Connect(host, systemName) });
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Records each investor's broker adapter, read by index through GetInvestor, for the
		/// adapter-prefix test in OnTradeStatus.
		/// </summary>
		private void TradeAccountAPI_OnAccountUpdate(int lCount)
		{
			try
			{
				for (int i = 0; i < lCount; i++)
				{
					InvestorItem item = new InvestorItem();
					MainContent.TradeAccountAPI.GetInvestor(i, item);
					dict_broker_adapter[item.BrokerID] = item.Adapter;
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		private void btn_openAccount_Click(object sender, RoutedEventArgs e)
		{
			MainContent.OpenTradeAccount();
		}

		/// <summary>
		/// Reads every group and its sub-accounts into hash_trade_group or
		/// hash_trade_group_default, then syncs TradeAccountGroup's panel with the names seen in
		/// this update.
		/// </summary>
		private void TradeAccountAPI_OnGroupAccountUpdate(int lCount)
		{
			try
			{
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[TradeAccountAPI_OnGroupAccountUpdate] lCount=" + lCount });

				List<string> list_groupName = new List<string>();
				List<string> list_groupName_default = new List<string>();
				List<string> list_groupName_all = new List<string>();

				for (int i = 0; i < lCount; i++)
				{
					GroupAccountItem item = new GroupAccountItem();
					// Groups for which GetGroupAccount does not return 1 are skipped and also left
					// out of list_groupName_all, so their panel items are removed below.
					if (MainContent.TradeAccountAPI.GetGroupAccount(i, item) == 1)
					{
						int userAdd = item.UserAdd;
						string groupName = item.GetGroupName();
						int count = item.GetSubAccountCount();
						list_groupName_all.Add(groupName);

						Func.SystemLogger(LogStatus.INFO, this, new string[] { groupName + " : UserAdd=" + userAdd + " GetSubAccountCount=" + count });

						List<string> list = new List<string>();
						for (int j = 0; j < count; j++)
						{
							AccountItem subItem = new AccountItem();
							if (item.GetSubAccountItem(j, subItem) == 1)
							{
								Func.SystemLogger(LogStatus.INFO, this, new string[] { groupName + " : Account=" + subItem.Account + " AccountName=" + subItem.AccountName + " AccountType=" + subItem.AccountType
									+ " Mulitple=" + subItem.Mulitple + " Status=" + subItem.Status + " BrokerID=" + subItem.BrokerID});

								// Eight fields joined by commas: Account, AccountName,
								// AccountType, Status, Mulitple, BrokerID, InvestorID,
								// InvestorName.
								list.Add(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", subItem.Account, subItem.AccountName, subItem.AccountType, subItem.Status, subItem.Mulitple, subItem.BrokerID, subItem.InvestorID, subItem.InvestorName));
							}
						}

						// UserAdd 1 marks groups kept in hash_trade_group, shown after the default
						// groups and given a delete icon in edit mode.
						if (userAdd == 1)
						{
							hash_trade_group[groupName] = list;
							list_groupName.Add(groupName);
						}
						else
						{
							hash_trade_group_default[groupName] = list;
							list_groupName_default.Add(groupName);
						}
					}
				}

				// Sorting here fixes the panel order, since the UI pass walks these lists in
				// order.
				list_groupName.Sort();
				list_groupName_default.Sort();

				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
				{
					try
					{
						// Default groups are each inserted at index 0, so sorted names end up
						// reversed at the top of the panel: "A" then "B" gives "B", "A".
						foreach (string key in list_groupName_default)
						{
							bool isExisted = false;
							foreach (TradeAccountGroupItem groupItem in TradeAccountGroup.self.stackPanel.Children)
							{
								if (groupItem.groupName == key)
								{
									isExisted = true;
									break;
								}
							}

							if (isExisted == false)
							{
								TradeAccountGroupItem groupItem = new TradeAccountGroupItem();
								groupItem.groupName = key;
								groupItem.userAdd = 0;
								if (groupItem.userAdd == 0) TradeAccountGroup.self.stackPanel.Children.Insert(0, groupItem);
								else TradeAccountGroup.self.stackPanel.Children.Add(groupItem);

								// A group added while the group panel is in edit mode gets the
								// edit look at once, with the delete icon only for user-added
								// groups.
								if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
								{
									groupItem.grid.Cursor = Cursors.Arrow;
									groupItem.image_arrow.Visibility = Visibility.Collapsed;
									if (groupItem.userAdd == 1)
										groupItem.image_delete.Visibility = Visibility.Visible;
								}
							}
						}

						// User-added groups are appended, so they follow existing items in sorted
						// order.
						foreach (string key in list_groupName)
						{
							bool isExisted = false;
							foreach (TradeAccountGroupItem groupItem in TradeAccountGroup.self.stackPanel.Children)
							{
								if (groupItem.groupName == key)
								{
									isExisted = true;
									break;
								}
							}

							if (isExisted == false)
							{
								TradeAccountGroupItem groupItem = new TradeAccountGroupItem();
								groupItem.groupName = key;
								groupItem.userAdd = 1;
								if (groupItem.userAdd == 0) TradeAccountGroup.self.stackPanel.Children.Insert(0, groupItem);
								else TradeAccountGroup.self.stackPanel.Children.Add(groupItem);

								if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
								{
									groupItem.grid.Cursor = Cursors.Arrow;
									groupItem.image_arrow.Visibility = Visibility.Collapsed;
									if (groupItem.userAdd == 1)
										groupItem.image_delete.Visibility = Visibility.Visible;
								}
							}
						}

						// The children are copied to a list first because items are removed from
						// the panel while iterating.
						List<TradeAccountGroupItem> list = TradeAccountGroup.self.stackPanel.Children.Cast<TradeAccountGroupItem>().ToList();
						foreach (TradeAccountGroupItem groupItem in list)
						{
							if (!list_groupName_all.Contains(groupItem.groupName)) TradeAccountGroup.self.stackPanel.Children.Remove(groupItem);
						}
					}
					catch (Exception exp)
					{
						Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
					}
				}));

				// Runs immediately, not inside the queued action, so it can run before the panel
				// update above has happened.
				if (TradeAccountGroupModify.self != null) TradeAccountGroupModify.self.UpdateAccountInfo();
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Resets the page to normal mode whenever it is loaded, in case it was left in delete
		/// mode.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			btn_done_Click(null, null);
		}

		/// <summary>
		/// Overwrites broker_name.txt in the parent folder of AppUsersRootPath with one
		/// "BrokerID,BrokerName" line per broker.
		/// </summary>
		private void SaveBrokerName()
		{
			try
			{
				DirectoryInfo dir = new DirectoryInfo(Prop.AppUsersRootPath);
				StreamWriter sw = new StreamWriter(dir.Parent.FullName + "\\broker_name.txt");
				// The keys are copied to a list before writing.
				foreach (string key in dict_broker_name.Keys.ToList<string>())
				{
					string str = key + "," + dict_broker_name[key];
					sw.WriteLine(str);
				}
				sw.Close();
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Overwrites last_broker_id.txt with one "InventorID,BrokerID" line per entry of
		/// dict_last_acc_broker.
		/// </summary>
		private void SaveLastBroker()
		{
			try
			{
				DirectoryInfo dir = new DirectoryInfo(Prop.AppUsersRootPath);
				StreamWriter sw = new StreamWriter(dir.Parent.FullName + "\\last_broker_id.txt");
				foreach (string key in dict_last_acc_broker.Keys.ToList<string>())
				{
					string val = dict_last_acc_broker[key];
					string str = key + "," + val;
					sw.WriteLine(str);
				}
				sw.Close();
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Reads last_broker_id.txt back into dict_last_acc_broker; a missing file leaves the table
		/// unchanged.
		/// </summary>
		private void GetLastBroker()
		{
			try
			{
				DirectoryInfo dir = new DirectoryInfo(Prop.AppUsersRootPath);
				string file = dir.Parent.FullName + "\\last_broker_id.txt";
				System.Diagnostics.Trace.WriteLine("file = " + file);
				if (File.Exists(file))
				{
					StreamReader sr = new StreamReader(file);
					string text;
					while ((text = sr.ReadLine()) != null)
					{
						string[] s = text.Split(',');
						// Lines with fewer than two comma fields are skipped, and only the first
						// two fields are used: "U1,B1" sets U1 to B1, and a line "U1,B1,B2" also
						// sets U1 to B1.
						if (s.Length > 1)
						{
							dict_last_acc_broker[s[0]] = s[1];
						}
					}
					sr.Close();
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}


		/// <summary>
		/// Handles command messages from the trade-account API. Type 3 carries the broker count in
		/// MsgCode and type 8 carries an alert ID in Msg; other types are only logged.
		/// </summary>
		private void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, string Msg)
		{
			try
			{
				// This combination returns before logging, so it does not reach the log.
				if (MsgType == 2 && MsgCode == -1) return;

				Func.SystemLogger(LogStatus.INFO, this, new string[] { string.Format("[TradeAccountAPI_OnCommandMsg] MsgType={0}, MsgCode={1}, Msg={2}", MsgType, MsgCode, Msg) });

				if (MsgType == 3)
				{
					// The alert reload below happens once per instance and only in the "4" layout;
					// the broker list after it runs on every type 3 message.
					if (MainContent.MainWindowPostfix == "4" && is_first_time_GetTradeAlertItemCount)
					{
						is_first_time_GetTradeAlertItemCount = false;

						try
						{
							list_tradeAlertAccount.Clear();
							// "ALL" goes in first so that alerts stored under "ALL" pass the
							// account check during the load below.
							list_tradeAlertAccount.Add("ALL");
							string str_tradeAlertAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
							foreach (string str in str_tradeAlertAccount.Split(','))
							{
								if (str != "" && !list_tradeAlertAccount.Contains(str))
								{
									string[] s = str.Split('-');

									string group = s[0];
									if (MainContent.TradeAccountAPI != null) group = MainContent.TradeAccountAPI.GetBrokerGroup(s[0]);

									string alertAccount = group;
									for (int i = 1; i < s.Length; i++)
									{
										alertAccount += "-" + s[i];
									}

									list_tradeAlertAccount.Add(alertAccount);
								}
							}
						}
						catch (Exception exp)
						{
							Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
						}

						dict_tradeAlertItem.Clear();
						dict_tradeAlertSymbolList.Clear();
						tradeAlertItemReady = false;

						// The symbol list is split on ';'. An empty result still yields one empty
						// symbol, which is the symbol used by the account-wide alerts that
						// SetTradeAlertItem creates.
						string str_symbolList = MainContent.TradeAccountAPI.GetTradeAlertSymbolList();
						Func.SystemLogger(LogStatus.INFO, this, new string[] { "GetTradeAlertSymbolList=" + str_symbolList });
						List<string> list_symbolList = str_symbolList.Split(';').ToList<string>();

						foreach (string broker_acc in list_tradeAlertAccount)
						{
							foreach (string symbol in list_symbolList)
							{
								// Alert items are read per account and symbol: the count first,
								// then each item by index into a fresh TradeAlertItem.
								int count = MainContent.TradeAccountAPI.GetTradeAlertItemCount(broker_acc, symbol);
								Func.SystemLogger(LogStatus.INFO, this, new string[] { "[GetTradeAlertItemCount] count=" + count + " broker_acc=" + broker_acc + " symbol=" + symbol });

								for (int i = 0; i < count; i++)
								{
									TradeAlertItem item = new TradeAlertItem();
									MainContent.TradeAccountAPI.GetTradeAlert(broker_acc, symbol, i, item);
									Func.SystemLogger(LogStatus.INFO, this, new string[] { "[GetTradeAlert] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType 
										+ " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol 
										+ " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey });

									// Every loaded item is indexed by ID, including those deleted
									// just below, so a later type 8 message can still find them.
									dict_tradeAlertID[item.AlertID] = item;

									// Items without a UserKey, and items for accounts outside
									// list_tradeAlertAccount other than "ALL", are deleted on the
									// server instead of being kept.
									if (item.UserKey == null || item.UserKey == "") DeleteTradeAlertItem(item);
									else if (item.Account != "ALL" && !list_tradeAlertAccount.Contains(item.Account)) DeleteTradeAlertItem(item);
									else if (item.Action != (int)Define.TRADE_ALERT.Operator_Delete)
									{
										// Items already marked deleted are not added; the rest are
										// grouped by account and their symbols collected.
										List<TradeAlertItem> list = null;
										if (dict_tradeAlertItem.ContainsKey(item.Account))
										{
											list = dict_tradeAlertItem[item.Account];
										}
										else
										{
											list = new List<TradeAlertItem>();
										}
										list.Add(item);
										dict_tradeAlertItem[item.Account] = list;

										if (item.Symbol != null && item.Symbol != "")
										{
											if (list_tradeAlertAccount.Contains(item.Account))
											{
												if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
												{
													dict_tradeAlertSymbolList[item.Account] = new List<string>();
												}
												if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
												{
													dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
												}
											}
											else
											{
												if (!dict_tradeAlertSymbolList.ContainsKey("ALL"))
												{
													dict_tradeAlertSymbolList["ALL"] = new List<string>();
												}
												if (!dict_tradeAlertSymbolList["ALL"].Contains(item.Symbol))
												{
													dict_tradeAlertSymbolList["ALL"].Add(item.Symbol);
												}
											}
										}
									}
								}
							}
						}

						// Marks the alerts ready and then pushes the configured defaults for "ALL"
						// through SetTradeAlertItem, which reuses the items just loaded rather
						// than adding duplicates.
						tradeAlertItemReady = true;
						SetTradeAlertItem("ALL");
						// Runs an order-security fetch that Setting has flagged as waiting, now
						// that the alert load has finished.
						if (Setting.waiting_get_orderSecurity) Setting.GetOrderSecurity();
					}

					// MsgCode is the number of brokers; GetBroker fills item and a result of 0 or
					// less skips that index.
					for (int i = 0; i < MsgCode; i++)
					{
						BrokerItem item = new BrokerItem();
						if (MainContent.TradeAccountAPI.GetBroker(i, item) > 0)
						{
							// A broker's name and password flag are recorded only the first time
							// its ID is seen.
							if (!dict_broker_name.ContainsKey(item.BrokerID))
							{
								Func.SystemLogger(LogStatus.INFO, this, new string[] { string.Format("[TradeAccountAPI_OnCommandMsg] BrokerID = {0}\tBrokerName = {1}\tCanChangePassword = {2}", item.BrokerID, item.BrokerName, item.CanChangePassword) });
								dict_broker_name[item.BrokerID] = item.BrokerName;
							}
							if (!dict_broker_canChangePwd.ContainsKey(item.BrokerID))
								dict_broker_canChangePwd[item.BrokerID] = item.CanChangePassword;
						}
					}

					// The file is rewritten on every type 3 message, even when no new broker was
					// added.
					SaveBrokerName();

					// Recomputes display names for entries that already exist, since they may have
					// been created before their broker names were known.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
					{
						try
						{
							if (MainContent.MainWindowPostfix == "4")
							{
								foreach (AccountListItem accItem in dict_account.Values)
								{
									string name = "";
									// Combined broker IDs are mapped piece by piece, with unknown
									// IDs kept as is: "B1,B2" with only B1 named "Alpha" gives
									// "Alpha,B2".
									string[] brokers = accItem.brokerID.Split(',');
									for (int i = 0; i < brokers.Length; i++)
									{
										if (dict_broker_name.ContainsKey(brokers[i]))
										{
											if (name.Length > 0) name += ",";
											name += dict_broker_name[brokers[i]];
										}
										else
										{
											if (name.Length > 0) name += ",";
											name += brokers[i];
										}
									}
									accItem.brokerName = name;
									accItem.text2.Text = name;
								}
							}
							else
							{
								foreach (ConnectionData connData in dict_conn.Values)
								{
									string name = "";
									string[] brokers = connData.BrokerID.Split(',');
									for (int i = 0; i < brokers.Length; i++)
									{
										if (dict_broker_name.ContainsKey(brokers[i]))
										{
											if (name.Length > 0) name += ",";
											name += dict_broker_name[brokers[i]];
										}
										else
										{
											if (name.Length > 0) name += ",";
											name += brokers[i];
										}
									}
									connData.BrokerName = name;
								}
							}
						}
						catch (Exception exp)
						{
							Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
						}
					}));
				}
				else if (MsgType == 8)
				{
					// For type 8, Msg is used as the alert ID and looked up first among trade
					// alerts, then among order-security items.
					string alertID = Msg;
					// For MsgCode -1 or -2 the matching item's Status is set to 1 and pushed back
					// through the matching Update call.
					if (MsgCode == -1 || MsgCode == -2)
					{
						if (dict_tradeAlertID.ContainsKey(alertID))
						{
							dict_tradeAlertID[alertID].Status = 1;
							UpdateTradeAlertItem(dict_tradeAlertID[alertID]);
						}
						else if (dict_orderSecurityID.ContainsKey(alertID))
						{
							dict_orderSecurityID[alertID].Status = 1;
							UpdateOrderSecurity(dict_orderSecurityID[alertID]);
						}
					}

					// The dialog is shown on the UI thread, and its variant and the value it shows
					// depend on the item's UserKey.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
					{
						if (dict_tradeAlertID.ContainsKey(alertID))
						{
							switch (dict_tradeAlertID[alertID].UserKey)
							{
								case "TradeAlert_Interval":
									{
										// If setting Owner throws, the dialog is made a
										// standalone, centred window with a taskbar entry and a
										// title built from resources.
										DialogWindow dialogWindow = new DialogWindow(45, true, "", "", true);
										try
										{
											dialogWindow.Owner = Application.Current.MainWindow;
											if (MainContent.MainWindowPostfix == "4")
											{
												dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											}
										}
										catch (Exception exp)
										{
											dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											dialogWindow.ShowInTaskbar = true;
											dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
										}

										string account = dict_tradeAlertID[alertID].Account;
										// The literal "ALL" in the account text is replaced by a
										// resource string before it is shown.
										account = account.Replace("ALL", Func.GetResource("APPM.k99001", "").ToString());
										// The dialog's text3 template has [ACCOUNT] and [VALUE]
										// placeholders, and this case fills [VALUE] with the
										// alert's Interval.
										dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[ACCOUNT]", account).Replace("[VALUE]", dict_tradeAlertID[alertID].Interval.ToString());

										if (MainContent.MainWindowPostfix == "4")
										{
											dialogWindow.Topmost = true;
										}
										else
										{
											// Outside the "4" layout, the main window is shown and
											// activated first; Topmost is set only briefly so the
											// window rises without staying on top.
											Prop.MainWindow.Topmost = true;
											Prop.MainWindow.Show();
											Prop.MainWindow.Activate();
											Prop.MainWindow.Topmost = false;
										}
										// ShowDialog blocks this queued action until the user
										// closes the dialog.
										dialogWindow.ShowDialog();
										break;
									}
								case "TradeAlert_Frequency":
									{
										DialogWindow dialogWindow = new DialogWindow(48, true, "", "", true);
										try
										{
											dialogWindow.Owner = Application.Current.MainWindow;
											if (MainContent.MainWindowPostfix == "4")
											{
												dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											}
										}
										catch (Exception exp)
										{
											dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											dialogWindow.ShowInTaskbar = true;
											dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
										}
										
										string frequency = dict_tradeAlertID[alertID].Frequency;
										// Only the part before '/' is shown: a Frequency of
										// "5/1000" displays as "5".
										frequency = frequency.Split('/')[0];
										string account = dict_tradeAlertID[alertID].Account;
										account = account.Replace("ALL", Func.GetResource("APPM.k99001", "").ToString());
										dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[ACCOUNT]", account).Replace("[VALUE]", frequency);

										if (MainContent.MainWindowPostfix == "4")
										{
											dialogWindow.Topmost = true;
										}
										else
										{
											Prop.MainWindow.Topmost = true;
											Prop.MainWindow.Show();
											Prop.MainWindow.Activate();
											Prop.MainWindow.Topmost = false;
										}
										dialogWindow.ShowDialog();
										break;
									}
								case "TradeAlert_TradesAlert":
									{
										DialogWindow dialogWindow = new DialogWindow(46, true, "", "", true);
										try
										{
											dialogWindow.Owner = Application.Current.MainWindow;
											if (MainContent.MainWindowPostfix == "4")
											{
												dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											}
										}
										catch (Exception exp)
										{
											dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											dialogWindow.ShowInTaskbar = true;
											dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
										}

										string account = dict_tradeAlertID[alertID].Account;
										account = account.Replace("ALL", Func.GetResource("APPM.k99001", "").ToString());
										// Both trade-count cases show the item's Trades value;
										// they differ only in the dialog variant.
										dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[ACCOUNT]", account).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());

										if (MainContent.MainWindowPostfix == "4")
										{
											dialogWindow.Topmost = true;
										}
										else
										{
											Prop.MainWindow.Topmost = true;
											Prop.MainWindow.Show();
											Prop.MainWindow.Activate();
											Prop.MainWindow.Topmost = false;
										}
										dialogWindow.ShowDialog();
										break;
									}
								case "TradeAlert_TradesBlock":
									{
										DialogWindow dialogWindow = new DialogWindow(47, true, "", "", true);
										try
										{
											dialogWindow.Owner = Application.Current.MainWindow;
											if (MainContent.MainWindowPostfix == "4")
											{
												dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											}
										}
										catch (Exception exp)
										{
											dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											dialogWindow.ShowInTaskbar = true;
											dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
										}

										string account = dict_tradeAlertID[alertID].Account;
										account = account.Replace("ALL", Func.GetResource("APPM.k99001", "").ToString());
										dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[ACCOUNT]", account).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());

										if (MainContent.MainWindowPostfix == "4")
										{
											dialogWindow.Topmost = true;
										}
										else
										{
											Prop.MainWindow.Topmost = true;
											Prop.MainWindow.Show();
											Prop.MainWindow.Activate();
											Prop.MainWindow.Topmost = false;
										}
										dialogWindow.ShowDialog();
										break;
									}
							}
						}
						else if (dict_orderSecurityID.ContainsKey(alertID))
						{
							// Order-security items come second, and only OpenLimit shows a dialog.
							switch (dict_orderSecurityID[alertID].UserKey)
							{
								case "TradeAlert_OpenLimit":
									{
										DialogWindow dialogWindow = new DialogWindow(44, true, "", "", true);
										try
										{
											dialogWindow.Owner = Application.Current.MainWindow;
											if (MainContent.MainWindowPostfix == "4")
											{
												dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											}
										}
										catch (Exception exp)
										{
											dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
											dialogWindow.ShowInTaskbar = true;
											dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
										}

										string account = dict_orderSecurityID[alertID].Account;
										account = account.Replace("ALL", Func.GetResource("APPM.k99001", "").ToString());
										dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[ACCOUNT]", account).Replace("[VALUE]", dict_orderSecurityID[alertID].OpenLimit.ToString());

										if (MainContent.MainWindowPostfix == "4")
										{
											dialogWindow.Topmost = true;
										}
										else
										{
											Prop.MainWindow.Topmost = true;
											Prop.MainWindow.Show();
											Prop.MainWindow.Activate();
											Prop.MainWindow.Topmost = false;
										}
										dialogWindow.ShowDialog();
										break;
									}
								// OcDelayTime messages show nothing beyond the Status update made
								// above.
								case "TradeAlert_OcDelayTime":
									break;
							}
						}

					}));
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Applies one login status event to the binding table, the account lists and the
		/// sub-account tables; BrokerID can be a comma-separated combination of broker IDs.
		/// </summary>
		private void TradeAccountAPI_OnTradeStatus(string BrokerID, string InventorID, string InventorName, int Status)
		{
			// Events with empty IDs and a status below -1 are dropped before logging.
			if (BrokerID == "" && InventorID == "" && InventorName == "" && Status < -1) return;

			Func.SystemLogger(LogStatus.INFO, this, new string[] { "[TradeAccountAPI_OnTradeStatus] BrokerID=" + BrokerID + " InventorID=" + InventorID + " InventorName=" + InventorName + " Status=" + Status });

			// For status 2, logins on the auto-check-settlement list publish an "OK" settlement
			// topic, and the broker is recorded as the investor's last broker and saved.
			if (Status == 2)
			{
				if (MainContent.list_autoCheckSettlement_account.Contains(BrokerID + "-" + InventorID))
				{
					Func.SystemLogger(LogStatus.INFO, this, new string[] { "send topic CTP_SETTLEMENT lParam=0 strParam=" + BrokerID + "-" + InventorID + ",OK" });
					MemberLoginAPI memberAPI = MainContent.memberAPI;
					object emsg = "";
					memberAPI.TopicPublish("CTP_SETTLEMENT", 0, BrokerID + "-" + InventorID + ",OK", ref emsg);
				}

				dict_last_acc_broker[InventorID] = BrokerID;
				SaveLastBroker();
			}

			this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
			{
				try
				{
					// With a combined ID such as "B1,B2", every binding check and key below is
					// repeated for each piece, e.g. "B1-U1" and "B2-U1".
					string[] aBrokerIDs = BrokerID.Split(',');
					if (aBrokerIDs.Length > 1)
					{
						// For status 2 the binding entries are removed and each removal sends
						// BindingTradeAccountResult, but processing then continues with the
						// account update.
						if (Status == 2)
						{
							foreach (string aBrokerID in aBrokerIDs)
							{
								if (dict_binding_account_status.ContainsKey(aBrokerID + "-" + InventorID))
								{
									dict_binding_account_status.Remove(aBrokerID + "-" + InventorID);
									Func.SendMessage(this, MessageType.SYSTEM, Status, "BindingTradeAccountResult");
								}
							}
						}
						else
						{
							// A login that is being bound only reports status changes and then
							// stops; a status 0 also ends the binding entry.
							bool doContinue = false;
							foreach (string aBrokerID in aBrokerIDs)
							{
								if (dict_binding_account_status.ContainsKey(aBrokerID + "-" + InventorID))
								{
									doContinue = true;

									if (dict_binding_account_status[aBrokerID + "-" + InventorID] != Status)
									{
										dict_binding_account_status[aBrokerID + "-" + InventorID] = Status;
										Func.SendMessage(this, MessageType.SYSTEM, Status, "BindingTradeAccountResult");
									}

									//binding finish
									if (Status == 0) dict_binding_account_status.Remove(aBrokerID + "-" + InventorID);
								}
							}

							if (doContinue) return;

							// A status 0 outside binding empties the sub-account lists stored
							// under each single-broker key, for combined IDs only.
							if (Status == 0)
							{
								foreach (string aBrokerID in aBrokerIDs)
								{
									foreach (string key in hash_trade_account.Keys.Cast<string>().ToList())
									{
										if (key == (aBrokerID + "," + InventorID))
										{
											List<string> list = new List<string>();
											hash_trade_account[key] = list;
										}
									}

									foreach (string key in hash_trade_account2.Keys.Cast<string>().ToList())
									{
										if (key == (aBrokerID + "," + InventorID + "," + InventorName))
										{
											List<string> list = new List<string>();
											hash_trade_account2[key] = list;
										}
									}
								}

							}
						}
					}
					else
					{
						if (Status == 2)
						{
							if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID))
							{
								dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
								Func.SendMessage(this, MessageType.SYSTEM, Status, "BindingTradeAccountResult");
							}
						}
						else
						{
							// Single-broker events follow the same binding rules; a status 2 entry
							// is removed and processing goes on.
							bool doContinue = false;
							if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID))
							{
								doContinue = true;

								if (dict_binding_account_status[BrokerID + "-" + InventorID] != Status)
								{
									dict_binding_account_status[BrokerID + "-" + InventorID] = Status;
									Func.SendMessage(this, MessageType.SYSTEM, Status, "BindingTradeAccountResult");
								}

								//binding finish
								if (Status == 0) dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
							}

							if (doContinue) return;
						}
					}

					// Status -1 removes the matching entries and stops. Matching uses
					// BrokerID.Contains, so an event for "B1,B2" removes entries whose broker ID
					// is "B1" as well as "B2".
					if (Status == -1)
					{
						if (MainContent.MainWindowPostfix == "4")
						{
							foreach (ConnectionData connData in ConnectionWindow.connDatas.ToList<ConnectionData>())
							{
								if (BrokerID.Contains(connData.BrokerID) && InventorID == connData.InventorID)
								{
									ConnectionWindow.connDatas.Remove(connData);
								}
							}

							foreach (ConnectionData connData in ConnectionWindow.connDatas_login.ToList<ConnectionData>())
							{
								if (BrokerID.Contains(connData.BrokerID) && InventorID == connData.InventorID)
								{
									ConnectionWindow.connDatas_login.Remove(connData);
								}
							}
						}
						else
						{
							foreach (AccountListItem accItem in stackPanel1.Children.Cast<AccountListItem>().ToList())
							{
								if (BrokerID.Contains(accItem.brokerID) && InventorID == accItem.account)
								{
									stackPanel1.Children.Remove(accItem);
								}
							}
							foreach (AccountListItem accItem in stackPanel2.Children.Cast<AccountListItem>().ToList())
							{
								if (BrokerID.Contains(accItem.brokerID) && InventorID == accItem.account)
								{
									stackPanel2.Children.Remove(accItem);
								}
							}
						}
						return;
					}

					AccountListItem accItemResult = null;
					ConnectionData connDataReult = null;
					// First case: the exact "BrokerID,InventorID" key is already known, so the
					// existing item is updated in place.
					if (dict_account.ContainsKey(BrokerID + "," + InventorID))
					{
						accItemResult = dict_account[BrokerID + "," + InventorID];
						accItemResult.brokerID = BrokerID;

						if (MainContent.MainWindowPostfix == "4")
						{
							// In the "4" layout a ConnectionData is expected under the same key,
							// since both tables are filled together.
							connDataReult = dict_conn[BrokerID + "," + InventorID];
							connDataReult.BrokerID = BrokerID;
						}

						// Brokers whose adapter name has this prefix set MainContent.sim_broker
						// and are marked as not deletable. When permission queries are on and
						// QueryAddress is empty, memberAPI.DoSomething is called with 2, 0 and the
						// broker ID.
						if (dict_broker_adapter.ContainsKey(accItemResult.brokerID) && dict_broker_adapter[accItemResult.brokerID].StartsWith("AlgoTradeSIM"))
						{
							MainContent.sim_broker = accItemResult.brokerID;
							if (MainContent.canQueryPermission)
							{
								if (MainContent.QueryAddress == "")
								{
									MemberLoginAPI memberAPI = MainContent.memberAPI;
									object emsg = "";

									memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref emsg);

									System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
								}
							}
							accItemResult.canDelete = false;
							if (MainContent.MainWindowPostfix == "4") connDataReult.CanDelete = false;
						}
						else
						{
							accItemResult.canDelete = true;
							if (MainContent.MainWindowPostfix == "4") connDataReult.CanDelete = true;
						}

						// The combined display name is built from each piece, using
						// dict_broker_name where known.
						string name = "";
						for (int i = 0; i < aBrokerIDs.Length; i++)
						{
							if (dict_broker_name.ContainsKey(aBrokerIDs[i]))
							{
								if (name.Length > 0) name += ",";
								name += dict_broker_name[aBrokerIDs[i]];
							}
							else
							{
								if (name.Length > 0) name += ",";
								name += aBrokerIDs[i];
							}
						}
						accItemResult.brokerName = name;


						if (MainContent.MainWindowPostfix == "4")
						{
							connDataReult.BrokerName = name;
							connDataReult.Status = Status;
							connDataReult.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(connDataReult.SelectBrokerID, connDataReult.InventorID);
							// A connection is added to a list only if it is in neither list:
							// statuses 1 and 2 go to connDatas_login, others to connDatas. An
							// entry already in one list stays there when its status changes.
							if (!ConnectionWindow.connDatas_login.Contains(connDataReult) && !ConnectionWindow.connDatas.Contains(connDataReult))
							{
								if (Status == 1 || Status == 2)
								{
									if (!ConnectionWindow.connDatas_login.Contains(connDataReult))
										ConnectionWindow.connDatas_login.Add(connDataReult);
								}
								else
								{
									if (!ConnectionWindow.connDatas.Contains(connDataReult))
										ConnectionWindow.connDatas.Add(connDataReult);
								}
							}

							if (MainContent.list_autoCheckSettlement_account.Contains(connDataReult.BrokerID + "-" + connDataReult.InventorID))
							{
								connDataReult.AutoCheckSettlement = 1;
							}
							else
							{
								connDataReult.AutoCheckSettlement = 0;
							}
						}
						else
						{
							accItemResult.status = Status;
							// Status 2 moves the item into stackPanel1, and 0 or 1 into
							// stackPanel2, each placed in sorted order by AddToAccountList; other
							// values leave it where it is.
							if (Status == 2)
							{
								if (stackPanel2.Children.Contains(accItemResult)) stackPanel2.Children.Remove(accItemResult);
								if (!stackPanel1.Children.Contains(accItemResult)) AddToAccountList(accItemResult);
							}
							else if (Status == 0 || Status == 1)
							{
								if (stackPanel1.Children.Contains(accItemResult)) stackPanel1.Children.Remove(accItemResult);
								if (!stackPanel2.Children.Contains(accItemResult)) AddToAccountList(accItemResult);
							}
						}

						List<string> list = new List<string>();
						AccountItem item = new AccountItem();
						// Calling GetAccount with index -1 and a null item returns the sub-account
						// count; each index is then read into the same AccountItem.
						int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);

						List<string> list_netAccounts = new List<string>();
						bool first = false;
						for (int i = 0; i < count; i++)
						{
							// The AccountItem is reused, so after the loop it holds the last
							// sub-account read; with no sub-accounts it keeps its initial values,
							// and AccountInfoPage below gets BrokerType from it.
							MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, item);
							accItemResult.BrokerType = item.BrokerType;
							list.Add(string.Format("{0},{1},{2},{3},{4}", item.Account, item.AccountName, item.AccountType, item.Status, item.BrokerID));

							Func.SystemLogger(LogStatus.INFO, this, new string[] { "Account=" + item.Account + " AccountName=" + item.AccountName + " AccountType=" + item.AccountType
									+ " Status=" + item.Status + " BrokerID=" + item.BrokerID + " BrokerType=" + item.BrokerType });

							// Only for system names with the prefix tested here and status 2, and
							// only for the first sub-account: when NeedTradePassword is "1" and no
							// trade password is stored, the password window opens for that
							// broker-account.
							if (Func.GetAppGlobalPermanentData("TCSystemName", "").StartsWith("TORTEZO") && Status == 2 && !first)
							{
								first = true;
								MainContent.NeedTradePassword = item.GetItemData("NeedTradePassword");
								if (MainContent.NeedTradePassword == "1")
								{
									MainContent.GetTradePassword();
									if (MainContent.TradePassword == "")
									{
										MainContent.NeedTradePassword_BrokerAcc = item.BrokerID + "-" + item.Account;
										MainContent.ShowTradePasswordWindow(item.BrokerID + "-" + item.Account, false);
									}
								}
							}

							if (MainContent.MainWindowPostfix == "4")
							{
								connDataReult.BrokerType = item.BrokerType;
								connDataReult.AccountType = item.AccountType;
							}

							// Sub-accounts are keyed by their own broker ID, which can differ from
							// the login's combined ID.
							list_netAccounts.Add(item.BrokerID + "-" + item.Account);

							{
								// Group-based keys let alert and status lookups use the broker
								// group instead of the broker ID: group "G1" and account "A1" give
								// "G1-A1".
								string group = MainContent.TradeAccountAPI.GetBrokerGroup(item.BrokerID);
								dict_broker_group[item.BrokerID] = group;
								dict_subBrokerAcc_status[group + "-" + item.Account] = item.Status;
								dict_showName[group + "-" + item.Account] = item.Account + " (" + item.AccountName + ")";
							}
						}
						// Both tables share the freshly built list, replacing any earlier one.
						hash_trade_account[BrokerID + "," + InventorID] = list;
						hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;

						// A non-empty list is remembered per login; an empty list with status 0
						// instead zeroes the statuses of the sub-accounts remembered earlier,
						// under each component key for combined IDs.
						if (list_netAccounts.Count > 0)
						{
							dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list_netAccounts;
						}
						else if (Status == 0)
						{
							if (aBrokerIDs.Length > 1)
							{
								foreach (string aBrokerID in aBrokerIDs)
								{
									if (dict_brokerAcc_subAcc.ContainsKey(aBrokerID + "-" + InventorID))
									{
										foreach (string subBrokerAcc in dict_brokerAcc_subAcc[aBrokerID + "-" + InventorID])
										{
											dict_subBrokerAcc_status[subBrokerAcc] = 0;
										}
									}
								}
							}
							else if (dict_brokerAcc_subAcc.ContainsKey(BrokerID + "-" + InventorID))
							{
								foreach (string subBrokerAcc in dict_brokerAcc_subAcc[BrokerID + "-" + InventorID])
								{
									dict_subBrokerAcc_status[subBrokerAcc] = 0;
								}
							}
						}

						// The account info page is refreshed only when it is showing this very
						// item.
						if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItemResult)
						{
							AccountInfoPage.self.status = Status;
							AccountInfoPage.self.brokerID = BrokerID;
							AccountInfoPage.self.brokerName = name;
							AccountInfoPage.self.BrokerType = item.BrokerType;
							AccountInfoPage.self.UpdateAccountInfo(false);
						}

						if (TradeAccountGroupModify.self != null) TradeAccountGroupModify.self.UpdateAccountInfo();
					}
					else
					{
						// Second case: for a combined ID, an item known under any single-broker
						// key is reused and registered under the full key and every missing
						// component key.
						if (aBrokerIDs.Length > 1)
						{
							for (int i = 0; i < aBrokerIDs.Length; i++)
							{
								if (dict_account.ContainsKey(aBrokerIDs[i] + "," + InventorID))
								{
									accItemResult = dict_account[aBrokerIDs[i] + "," + InventorID];
									dict_account[BrokerID + "," + InventorID] = accItemResult;

									if (MainContent.MainWindowPostfix == "4")
									{
										// In the "4" layout the matching ConnectionData is aliased
										// the same way, so both tables keep the same key set.
										connDataReult = dict_conn[aBrokerIDs[i] + "," + InventorID];
										dict_conn[BrokerID + "," + InventorID] = connDataReult;
									}

									for (int j = 0; j < aBrokerIDs.Length; j++)
									{
										if (!dict_account.ContainsKey(aBrokerIDs[j] + "," + InventorID))
										{
											dict_account[aBrokerIDs[j] + "," + InventorID] = accItemResult;
											if (MainContent.MainWindowPostfix == "4")
											{
												dict_conn[aBrokerIDs[j] + "," + InventorID] = connDataReult;
											}
										}
									}
									break;
								}
							}
						}

						string name = "";
						for (int i = 0; i < aBrokerIDs.Length; i++)
						{
							if (dict_broker_name.ContainsKey(aBrokerIDs[i]))
							{
								if (name.Length > 0) name += ",";
								name += dict_broker_name[aBrokerIDs[i]];
							}
							else
							{
								if (name.Length > 0) name += ",";
								name += aBrokerIDs[i];
							}
						}


						// No item was found under any key, so a new list item (and ConnectionData
						// in the "4" layout) is created for this login.
						if (accItemResult == null)
						{
							accItemResult = new AccountListItem();
							accItemResult.brokerID = BrokerID;
							accItemResult.brokerName = name;
							accItemResult.account = InventorID;
							accItemResult.accountName = InventorName;

							if (MainContent.MainWindowPostfix == "4")
							{
								connDataReult = new ConnectionData(BrokerID, InventorID, InventorName, Status);
								// New connections read AutoLogin and AccountStatus from the API
								// using SelectBrokerID, not the raw BrokerID.
								connDataReult.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(connDataReult.SelectBrokerID, connDataReult.InventorID);
								if (MainContent.list_autoCheckSettlement_account.Contains(connDataReult.BrokerID + "-" + connDataReult.InventorID))
								{
									connDataReult.AutoCheckSettlement = 1;
								}
								else
								{
									connDataReult.AutoCheckSettlement = 0;
								}
								connDataReult.BrokerName = name;

								connDataReult.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(connDataReult.SelectBrokerID, connDataReult.InventorID);
							}

							if (dict_broker_adapter.ContainsKey(accItemResult.brokerID) && dict_broker_adapter[accItemResult.brokerID].StartsWith("AlgoTradeSIM"))
							{
								MainContent.sim_broker = accItemResult.brokerID;
								if (MainContent.canQueryPermission)
								{
									if (MainContent.QueryAddress == "")
									{
										MemberLoginAPI memberAPI = MainContent.memberAPI;
										object emsg = "";

										memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref emsg);

										System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
									}
								}
								MainContent.sim_broker = accItemResult.brokerID;
								accItemResult.canDelete = false;
								if (MainContent.MainWindowPostfix == "4") connDataReult.CanDelete = false;
							}
							else
							{
								accItemResult.canDelete = true;
								if (MainContent.MainWindowPostfix == "4") connDataReult.CanDelete = true;
							}


							if (MainContent.MainWindowPostfix == "4")
							{
								connDataReult.Status = Status;
								connDataReult.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(connDataReult.SelectBrokerID, connDataReult.InventorID);
								if (!ConnectionWindow.connDatas_login.Contains(connDataReult) && !ConnectionWindow.connDatas.Contains(connDataReult))
								{
									if (Status == 1 || Status == 2)
									{
										if (!ConnectionWindow.connDatas_login.Contains(connDataReult))
											ConnectionWindow.connDatas_login.Add(connDataReult);
									}
									else
									{
										if (!ConnectionWindow.connDatas.Contains(connDataReult))
											ConnectionWindow.connDatas.Add(connDataReult);
									}
								}
							}
							else
							{
								// New items go straight into the panel for their status; items
								// with other status values are created but not shown.
								if (Status == 2)
								{
									accItemResult.status = Status;
									AddToAccountList(accItemResult);
								}
								else if (Status == 0 || Status == 1)
								{
									accItemResult.status = Status;
									AddToAccountList(accItemResult);
								}
							}


							// Same sub-account refresh as in the first case, for the new item.
							List<string> list = new List<string>();
							AccountItem item = new AccountItem();
							int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);

							List<string> list_netAccounts = new List<string>();
							bool first = false;
							for (int i = 0; i < count; i++)
							{
								MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, item);
								accItemResult.BrokerType = item.BrokerType;
								list.Add(string.Format("{0},{1},{2},{3},{4}", item.Account, item.AccountName, item.AccountType, item.Status, item.BrokerID, item.BrokerID));

								Func.SystemLogger(LogStatus.INFO, this, new string[] { "Account=" + item.Account + " AccountName=" + item.AccountName + " AccountType=" + item.AccountType
									+ " Status=" + item.Status + " BrokerID=" + item.BrokerID + " BrokerType=" + item.BrokerType});

								if (Func.GetAppGlobalPermanentData("TCSystemName", "").StartsWith("TORTEZO") && Status == 2 && !first)
								{
									first = true;
									MainContent.NeedTradePassword = item.GetItemData("NeedTradePassword");
									if (MainContent.NeedTradePassword == "1")
									{
										MainContent.GetTradePassword();
										if (MainContent.TradePassword == "")
										{
											MainContent.NeedTradePassword_BrokerAcc = item.BrokerID + "-" + item.Account;
											MainContent.ShowTradePasswordWindow(item.BrokerID + "-" + item.Account, false);
										}
									}
								}

								if (MainContent.MainWindowPostfix == "4")
								{
									connDataReult.BrokerType = item.BrokerType;
									connDataReult.AccountType = item.AccountType;
								}

								list_netAccounts.Add(item.BrokerID + "-" + item.Account);

								{
									string group = MainContent.TradeAccountAPI.GetBrokerGroup(item.BrokerID);
									dict_broker_group[item.BrokerID] = group;
									dict_subBrokerAcc_status[group + "-" + item.Account] = item.Status;
									dict_showName[group + "-" + item.Account] = item.Account + " (" + item.AccountName + ")";
								}
							}
							hash_trade_account[BrokerID + "," + InventorID] = list;
							hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;

							if (list_netAccounts.Count > 0)
							{
								dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list_netAccounts;
							}
							else if (Status == 0)
							{
								if (aBrokerIDs.Length > 1)
								{
									foreach (string aBrokerID in aBrokerIDs)
									{
										if (dict_brokerAcc_subAcc.ContainsKey(aBrokerID + "-" + InventorID))
										{
											foreach (string subBrokerAcc in dict_brokerAcc_subAcc[aBrokerID + "-" + InventorID])
											{
												dict_subBrokerAcc_status[subBrokerAcc] = 0;
											}
										}
									}
								}
								else if (dict_brokerAcc_subAcc.ContainsKey(BrokerID + "-" + InventorID))
								{
									foreach (string subBrokerAcc in dict_brokerAcc_subAcc[BrokerID + "-" + InventorID])
									{
										dict_subBrokerAcc_status[subBrokerAcc] = 0;
									}
								}
							}

							// The new item is registered only after its sub-accounts are read, so
							// a lookup by this key during the refresh above still misses.
							dict_account[BrokerID + "," + InventorID] = accItemResult;

							if (MainContent.MainWindowPostfix == "4")
							{
								dict_conn[BrokerID + "," + InventorID] = connDataReult;
							}
						}
						else
						{
							// The reused item takes the combined broker ID and name.
							accItemResult.brokerID = BrokerID;
							accItemResult.brokerName = name;
							if (MainContent.MainWindowPostfix == "4")
							{
								connDataReult.BrokerID = BrokerID;
								connDataReult.BrokerName = name;
							}

							if (dict_broker_adapter.ContainsKey(accItemResult.brokerID) && dict_broker_adapter[accItemResult.brokerID].StartsWith("AlgoTradeSIM"))
							{
								MainContent.sim_broker = accItemResult.brokerID;
								if (MainContent.canQueryPermission)
								{
									if (MainContent.QueryAddress == "")
									{
										MemberLoginAPI memberAPI = MainContent.memberAPI;
										object emsg = "";

										memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref emsg);

										System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
									}
								}
								MainContent.sim_broker = accItemResult.brokerID;
								accItemResult.canDelete = false;
								if (MainContent.MainWindowPostfix == "4") connDataReult.CanDelete = false;
							}
							else
							{
								accItemResult.canDelete = true;
								if (MainContent.MainWindowPostfix == "4") connDataReult.CanDelete = true;
							}


							if (MainContent.MainWindowPostfix == "4")
							{
								connDataReult.Status = Status;
								connDataReult.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(connDataReult.SelectBrokerID, connDataReult.InventorID);
								if (!ConnectionWindow.connDatas_login.Contains(connDataReult) && !ConnectionWindow.connDatas.Contains(connDataReult))
								{
									if (Status == 1 || Status == 2)
									{
										if (!ConnectionWindow.connDatas_login.Contains(connDataReult))
											ConnectionWindow.connDatas_login.Add(connDataReult);
									}
									else
									{
										if (!ConnectionWindow.connDatas.Contains(connDataReult))
											ConnectionWindow.connDatas.Add(connDataReult);
									}
								}
							}
							else
							{
								// Here an item moves only when it is found in the other panel; an
								// item in neither panel is not added.
								if (Status == 2)
								{
									accItemResult.status = Status;
									if (stackPanel2.Children.Contains(accItemResult))
									{
										stackPanel2.Children.Remove(accItemResult);
										AddToAccountList(accItemResult);
									}
								}
								else if (Status == 0 || Status == 1)
								{
									accItemResult.status = Status;
									if (stackPanel1.Children.Contains(accItemResult))
									{
										stackPanel1.Children.Remove(accItemResult);
										AddToAccountList(accItemResult);
									}
								}
							}


							// Same sub-account refresh without the trade-password check, which
							// only the first two cases perform.
							List<string> list = new List<string>();
							AccountItem item = new AccountItem();
							int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);

							List<string> list_netAccounts = new List<string>();
							for (int i = 0; i < count; i++)
							{
								MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, item);
								accItemResult.BrokerType = item.BrokerType;
								list.Add(string.Format("{0},{1},{2},{3},{4}", item.Account, item.AccountName, item.AccountType, item.Status, item.BrokerID));

								Func.SystemLogger(LogStatus.INFO, this, new string[] { "Account=" + item.Account + " AccountName=" + item.AccountName + " AccountType=" + item.AccountType
									+ " Status=" + item.Status + " BrokerID=" + item.BrokerID + " BrokerType=" + item.BrokerType });

								if (MainContent.MainWindowPostfix == "4")
								{
									connDataReult.BrokerType = item.BrokerType;
									connDataReult.AccountType = item.AccountType;
								}

								list_netAccounts.Add(item.BrokerID + "-" + item.Account);

								{
									string group = MainContent.TradeAccountAPI.GetBrokerGroup(item.BrokerID);
									dict_broker_group[item.BrokerID] = group;
									dict_subBrokerAcc_status[group + "-" + item.Account] = item.Status;
									dict_showName[group + "-" + item.Account] = item.Account + " (" + item.AccountName + ")";
								}
							}
							hash_trade_account[BrokerID + "," + InventorID] = list;
							hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;

							if (list_netAccounts.Count > 0)
							{
								dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list_netAccounts;
							}
							else if (Status == 0)
							{
								if (aBrokerIDs.Length > 1)
								{
									foreach (string aBrokerID in aBrokerIDs)
									{
										if (dict_brokerAcc_subAcc.ContainsKey(aBrokerID + "-" + InventorID))
										{
											foreach (string subBrokerAcc in dict_brokerAcc_subAcc[aBrokerID + "-" + InventorID])
											{
												dict_subBrokerAcc_status[subBrokerAcc] = 0;
											}
										}
									}
								}
								else if (dict_brokerAcc_subAcc.ContainsKey(BrokerID + "-" + InventorID))
								{
									foreach (string subBrokerAcc in dict_brokerAcc_subAcc[BrokerID + "-" + InventorID])
									{
										dict_subBrokerAcc_status[subBrokerAcc] = 0;
									}
								}
							}

							if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItemResult)
							{
								AccountInfoPage.self.status = Status;
								AccountInfoPage.self.brokerID = BrokerID;
								AccountInfoPage.self.brokerName = name;
								AccountInfoPage.self.BrokerType = item.BrokerType;
								AccountInfoPage.self.UpdateAccountInfo(false);
							}

							if (TradeAccountGroupModify.self != null) TradeAccountGroupModify.self.UpdateAccountInfo();
						}
					}

					// Makes sure every component key of a combined ID points to the resulting
					// item, including for newly created items.
					if (aBrokerIDs.Length > 1)
					{
						for (int i = 0; i < aBrokerIDs.Length; i++)
						{
							if (!dict_account.ContainsKey(aBrokerIDs[i] + "," + InventorID) && accItemResult != null)
							{
								dict_account[aBrokerIDs[i] + "," + InventorID] = accItemResult;

								if (MainContent.MainWindowPostfix == "4")
									dict_conn[aBrokerIDs[i] + "," + InventorID] = connDataReult;
							}
						}
					}

					if (MainContent.MainWindowPostfix == "4")
					{
						// In the "4" layout the quote connection status is refreshed after every
						// status event that gets this far.
						QuoteAccountEX.UpdateConnectQuoteStatus();
					}
				}
				catch (Exception exp)
				{
					Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
				}
			}));
		}

		/// <summary>
		/// Builds an unsaved alert for an account and symbol with every value cleared. A symbol
		/// split on '.' supplies SymbolType from the second part and Exchange from the third:
		/// "AAA.BB.CC" gives "BB" and "CC"; an empty symbol leaves both empty.
		/// </summary>
		public TradeAlertItem NewTradeAlertItem(string broker_acc, string symbol)
		{
			TradeAlertItem item = new TradeAlertItem();
			string exchangeCommodity = "";
			string exchangeID = "";
			if (symbol != "")
			{
				string[] ex = symbol.Split('.');
				if (ex.Length >= 2) exchangeCommodity = ex[1];
				if (ex.Length >= 3) exchangeID = ex[2];
			}

			item.Account = broker_acc;
			item.Action = 0;
			item.ConditionType = (int)Define.TRADE_ALERT.GUI_Normal;
			item.Exchange = exchangeID;
			item.Frequency = "";
			item.Interval = 0;
			item.Side = (int)Define.TRADE_ALERT.Side_All;
			item.Status = 0;
			item.Symbol = symbol;
			item.SymbolType = exchangeCommodity;
			item.Trades = 0;
			item.UserKey = "";
			return item;
		}

		/// <summary>
		/// Pushes the four account-wide trade alerts (symbol "") for one account from common
		/// properties, with defaults 200, "5/1000", 1800 and 2000. EnableRiskSetting "0" forces all
		/// four disabled but still sends the values.
		/// </summary>
		public void SetTradeAlertItem(string broker_acc)
		{
			Func.SystemLogger(LogStatus.INFO, this, new string[] { "[SetTradeAlertItem] broker_acc=" + broker_acc });
			try
			{
				string val_interval = Func.GetAppCommonProperty("TradeAlert_Interval", "200").ToString();
				string val_frequency = Func.GetAppCommonProperty("TradeAlert_Frequency", "5/1000").ToString();
				string val_tradesAlert = Func.GetAppCommonProperty("TradeAlert_TradesAlert", "1800").ToString();
				string val_tradesBlock = Func.GetAppCommonProperty("TradeAlert_TradesBlock", "2000").ToString();

				string enable_interval = Func.GetAppCommonProperty("TradeAlert_Interval_Enable", "0").ToString();
				string enable_frequency = Func.GetAppCommonProperty("TradeAlert_Frequency_Enable", "0").ToString();
				string enable_tradesAlert = Func.GetAppCommonProperty("TradeAlert_TradesAlert_Enable", "1").ToString();
				string enable_tradesBlock = Func.GetAppCommonProperty("TradeAlert_TradesBlock_Enable", "1").ToString();

				if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
				{
					enable_interval = "0";
					enable_frequency = "0";
					enable_tradesAlert = "0";
					enable_tradesBlock = "0";
				}

				// Makes sure the account has a list before the Modify calls search it.
				if (!TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
				{
					List<TradeAlertItem> list = new List<TradeAlertItem>();
					TradeAccount.dict_tradeAlertItem[broker_acc] = list;
				}

				// A non-numeric setting makes int.Parse throw, so that alert and the ones after it
				// are skipped and the error is logged.
				int value1_int = int.Parse(val_interval);
				string value2_empty = "";
				int value3_enable = enable_interval == "1" ? 1 : 0;
				string item_interval = "TradeAlert_Interval";
				TradeAccount.self.ModifyTradeAlertItem(broker_acc, value1_int, value2_empty, value3_enable, item_interval, "");

				int value1_empty = 0;
				string value2_frequency = val_frequency;
				int value3_enable2 = enable_frequency == "1" ? 1 : 0;
				string item_frequency = "TradeAlert_Frequency";
				TradeAccount.self.ModifyTradeAlertItem(broker_acc, value1_empty, value2_frequency, value3_enable2, item_frequency, "");

				int value1_Alert = int.Parse(val_tradesAlert);
				string value2_empty2 = "";
				int value3_enable3 = enable_tradesAlert == "1" ? 1 : 0;
				string item_tradesAlert = "TradeAlert_TradesAlert";
				TradeAccount.self.ModifyTradeAlertItem(broker_acc, value1_Alert, value2_empty2, value3_enable3, item_tradesAlert, "");

				int value1_Block = int.Parse(val_tradesBlock);
				string value2_empty3 = "";
				int value3_enable4 = enable_tradesBlock == "1" ? 1 : 0;
				string item_tradesBlock = "TradeAlert_TradesBlock";
				TradeAccount.self.ModifyTradeAlertItem(broker_acc, value1_Block, value2_empty3, value3_enable4, item_tradesBlock, "");
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Pushes the account-wide OpenLimit and OcDelayTime order-security items from common
		/// properties, with defaults 10 and 200, both disabled unless their enable property is "1".
		/// </summary>
		public void SetOrderSecurityItem(string broker_acc)
		{
			Func.SystemLogger(LogStatus.INFO, this, new string[] { "[SetOrderSecurityItem] broker_acc=" + broker_acc });
			try
			{
				string val_openLimit = Func.GetAppCommonProperty("TradeAlert_OpenLimit", "10").ToString();
				string val_ocDelayTime = Func.GetAppCommonProperty("TradeAlert_OcDelayTime", "200").ToString();

				string enable_openLimit = Func.GetAppCommonProperty("TradeAlert_OpenLimit_Enable", "0").ToString();
				string enable_ocDelayTime = Func.GetAppCommonProperty("TradeAlert_OcDelayTime_Enable", "0").ToString();

				if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
				{
					List<TCTradeAdvAPILib.OrderSecurityItem> list = new List<TCTradeAdvAPILib.OrderSecurityItem>();
					Setting.dict_orderSecurityItem[broker_acc] = list;
				}

				int value1_openLimit = int.Parse(val_openLimit);
				string value2_empty = "";
				int value3_enable = enable_openLimit == "1" ? 1 : 0;
				string item_openLimit = "TradeAlert_OpenLimit";
				TradeAccount.self.ModifyOrderSecurityItem(broker_acc, value1_openLimit, value2_empty, value3_enable, item_openLimit, "");

				int value1_ocDelayTime = int.Parse(val_ocDelayTime);
				string value2_empty2 = "";
				int value3_enable2 = enable_ocDelayTime == "1" ? 1 : 0;
				string item_ocDelayTime = "TradeAlert_OcDelayTime";
				TradeAccount.self.ModifyOrderSecurityItem(broker_acc, value1_ocDelayTime, value2_empty2, value3_enable2, item_ocDelayTime, "");
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Finds or creates the single live alert of type valueType for an account and symbol, then
		/// sends Add for a new item or Change only when the value or Status changed. value1 carries
		/// numeric values and value2 the frequency string.
		/// </summary>
		public void ModifyTradeAlertItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
		{
			try
			{
				if (!TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
				{
					List<TradeAlertItem> list = new List<TradeAlertItem>();
					TradeAccount.dict_tradeAlertItem[broker_acc] = list;
				}

				TradeAlertItem alertItem = null;
				foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[broker_acc])
				{
					// Deleted items stay in the list, so they are skipped instead of being treated
					// as live.
					if (item.Action == (int)Define.TRADE_ALERT.Operator_Delete) continue;

					if (item.Symbol != symbol) continue;

					// An item of this type that also holds another type's value is deleted.
					// Frequency counts as set unless it is "" or "/", so an Interval item with
					// Trades 1800 is deleted. A later duplicate with the same symbol and
					// SymbolType is deleted too, and the first one kept.
					switch (valueType)
					{
						case "TradeAlert_Interval":
							{
								if (item.UserKey != valueType) continue;
								if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0)
								{
									// DeleteTradeAlertItem only changes the item's Action and
									// calls the API; the list itself is not changed, so the loop
									// can go on.
									DeleteTradeAlertItem(item);
									continue;
								}
								else
								{
									if (alertItem != null && alertItem.Symbol == item.Symbol && alertItem.SymbolType == item.SymbolType)
										DeleteTradeAlertItem(item);
									else
										alertItem = item;
								}
							}
							break;
						case "TradeAlert_Frequency":
							{
								if (item.UserKey != valueType) continue;
								if (item.Interval != 0 || item.Trades != 0)
								{
									DeleteTradeAlertItem(item);
									continue;
								}
								else
								{
									if (alertItem != null && alertItem.Symbol == item.Symbol && alertItem.SymbolType == item.SymbolType)
										DeleteTradeAlertItem(item);
									else
										alertItem = item;
								}
							}
							break;
						case "TradeAlert_TradesAlert":
							{
								if (item.UserKey != valueType) continue;
								if (item.Interval != 0 || item.Frequency != "" && item.Frequency != "/")
								{
									DeleteTradeAlertItem(item);
									continue;
								}
								else
								{
									if (alertItem != null && alertItem.Symbol == item.Symbol && alertItem.SymbolType == item.SymbolType)
										DeleteTradeAlertItem(item);
									else
										alertItem = item;
								}
							}
							break;
						case "TradeAlert_TradesBlock":
							{
								if (item.UserKey == valueType)
								{
									if (item.Interval != 0 || item.Frequency != "" && item.Frequency != "/")
									{
										DeleteTradeAlertItem(item);
									}
									else
									{
										if (alertItem != null && alertItem.Symbol == item.Symbol && alertItem.SymbolType == item.SymbolType)
											DeleteTradeAlertItem(item);
										else
											alertItem = item;
									}
								}
							}
							break;
						default:
							break;
					}
				}

				// With no live match, a new item is built, the value and ConditionType set for its
				// type, added to the account's list and sent with Add.
				if (alertItem == null)
				{
					alertItem = NewTradeAlertItem(broker_acc, symbol);
					switch (valueType)
					{
						case "TradeAlert_Interval":
							alertItem.Interval = value1;
							alertItem.ConditionType = (int)Define.TRADE_ALERT.GUI_Interval;
							break;
						case "TradeAlert_Frequency":
							alertItem.Frequency = value2;
							alertItem.ConditionType = (int)Define.TRADE_ALERT.GUI_Interval;
							break;
						case "TradeAlert_TradesAlert":
							alertItem.Trades = value1;
							alertItem.ConditionType = (int)Define.TRADE_ALERT.GUI_Normal;
							break;
						case "TradeAlert_TradesBlock":
							alertItem.Trades = value1;
							alertItem.ConditionType = (int)Define.TRADE_ALERT.GUI_Interval;
							break;
						default:
							break;
					}
					alertItem.Status = enable;
					alertItem.UserKey = valueType;

					TradeAccount.dict_tradeAlertItem[broker_acc].Add(alertItem);
					AddTradeAlertItem(alertItem);
				}
				else
				{
					// Status is compared too, so turning an alert on or off alone also sends
					// Change.
					bool isChanged = false;
					switch (valueType)
					{
						case "TradeAlert_Interval":
							{
								if (alertItem.Interval != value1)
								{
									alertItem.Interval = value1;
									isChanged = true;
								}
							}
							break;
						case "TradeAlert_Frequency":
							{
								if (alertItem.Frequency != value2)
								{
									alertItem.Frequency = value2;
									isChanged = true;
								}
							}
							break;
						case "TradeAlert_TradesAlert":
							{
								if (alertItem.Trades != value1)
								{
									alertItem.Trades = value1;
									isChanged = true;
								}
							}
							break;
						case "TradeAlert_TradesBlock":
							{
								if (alertItem.Trades != value1)
								{
									alertItem.Trades = value1;
									isChanged = true;
								}
							}
							break;
						default:
							break;
					}
					if (alertItem.Status != enable)
					{
						alertItem.Status = enable;
						isChanged = true;
					}
					if (isChanged) UpdateTradeAlertItem(alertItem);
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Order-security version of ModifyTradeAlertItem: it keeps one live item per account,
		/// symbol and UserKey and deletes items carrying the other type's value.
		/// </summary>
		public void ModifyOrderSecurityItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
		{
			try
			{
				if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
				{
					List<TCTradeAdvAPILib.OrderSecurityItem> list = new List<TCTradeAdvAPILib.OrderSecurityItem>();
					Setting.dict_orderSecurityItem[broker_acc] = list;
				}

				TCTradeAdvAPILib.OrderSecurityItem securityItem = null;
				foreach (TCTradeAdvAPILib.OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
				{
					// 3 is the Action that DeleteOrderSecurity sets, so these are items already
					// deleted.
					if (item.Action == 3) continue;

					if (item.Symbol != symbol) continue;

					switch (valueType)
					{
						case "TradeAlert_OpenLimit":
							{
								if (item.UserKey != valueType) continue;
								if (item.OcDelayTime != 0)
								{
									DeleteOrderSecurity(item);
									continue;
								}
								else
								{
									if (securityItem != null && securityItem.Symbol == item.Symbol)
										DeleteOrderSecurity(item);
									else
										securityItem = item;
								}
							}
							break;
						case "TradeAlert_OcDelayTime":
							{
								if (item.UserKey != "TradeAlert_OcDelayTime") continue;
								if (item.OpenLimit != 0)
								{
									DeleteOrderSecurity(item);
									continue;
								}
								else
								{
									if (securityItem != null && securityItem.Symbol == item.Symbol)
										DeleteOrderSecurity(item);
									else
										securityItem = item;
								}
							}
							break;
						default:
							break;
					}
				}

				if (securityItem == null)
				{
					// Setting.NewOrderSecurityItem builds the base item; only the value for this
					// type is filled before adding.
					securityItem = Setting.NewOrderSecurityItem(broker_acc, symbol);
					switch (valueType)
					{
						case "TradeAlert_OpenLimit":
							securityItem.OpenLimit = value1;
							break;
						case "TradeAlert_OcDelayTime":
							securityItem.OcDelayTime = value1;
							break;
						default:
							break;
					}

					securityItem.Status = enable;
					securityItem.UserKey = valueType;

					Setting.dict_orderSecurityItem[broker_acc].Add(securityItem);
					TradeAccount.self.AddOrderSecurity(securityItem);
				}
				else
				{
					bool isChanged = false;
					switch (valueType)
					{
						case "TradeAlert_OpenLimit":
							{
								if (securityItem.OpenLimit != value1)
								{
									securityItem.OpenLimit = value1;
									isChanged = true;
								}
							}
							break;
						case "TradeAlert_OcDelayTime":
							{
								if (securityItem.OcDelayTime != value1)
								{
									securityItem.OcDelayTime = value1;
									isChanged = true;
								}
							}
							break;
						default:
							break;
					}

					if (securityItem.Status != enable)
					{
						securityItem.Status = enable;
						isChanged = true;
					}
					if (isChanged) TradeAccount.self.UpdateOrderSecurity(securityItem);
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Sends the item with Action 1, then indexes it by the AlertID read after the call so that
		/// type 8 messages can find it.
		/// </summary>
		public void AddOrderSecurity(TCTradeAdvAPILib.OrderSecurityItem item)
		{
			try
			{
				item.Action = 1;
				MainContent.TradeAdvAPI.SetOrderSecurity(item);
				dict_orderSecurityID[item.AlertID] = item;
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[AddOrderSecurity] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID 
					+ " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey });
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Sends the item with Action 2; the item is not re-indexed.
		/// </summary>
		public void UpdateOrderSecurity(TCTradeAdvAPILib.OrderSecurityItem item)
		{
			try
			{
				item.Action = 2;
				MainContent.TradeAdvAPI.SetOrderSecurity(item);
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[UpdateOrderSecurity] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID 
					+ " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey });
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Sends the item with Action 3; it stays in its list and in dict_orderSecurityID.
		/// </summary>
		public void DeleteOrderSecurity(TCTradeAdvAPILib.OrderSecurityItem item)
		{
			try
			{
				item.Action = 3;
				MainContent.TradeAdvAPI.SetOrderSecurity(item);
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[DeleteOrderSecurity] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID 
					+ " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey });
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Sends Add, then indexes the item by the AlertID read after the call, as AddOrderSecurity
		/// does.
		/// </summary>
		public void AddTradeAlertItem(TradeAlertItem item)
		{
			try
			{
				item.Action = (int)Define.TRADE_ALERT.Operator_Add;
				MainContent.TradeAccountAPI.SetTradeAlert(item);
				dict_tradeAlertID[item.AlertID] = item;
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[AddTradeAlertItem] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType 
					+ " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol 
					+ " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey });
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		public void UpdateTradeAlertItem(TradeAlertItem item)
		{
			try
			{
				item.Action = (int)Define.TRADE_ALERT.Operator_Change;
				MainContent.TradeAccountAPI.SetTradeAlert(item);
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[UpdateTradeAlertItem] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType
					+ " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol
					+ " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey });
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Marks the item deleted and sends it; callers rely on the Action value to skip it
		/// afterwards.
		/// </summary>
		public void DeleteTradeAlertItem(TradeAlertItem item)
		{
			try
			{
				item.Action = (int)Define.TRADE_ALERT.Operator_Delete;
				MainContent.TradeAccountAPI.SetTradeAlert(item);
				Func.SystemLogger(LogStatus.INFO, this, new string[] { "[DeleteTradeAlertItem] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType
					+ " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol
					+ " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey });
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Inserts an item into stackPanel1 for status 2 or stackPanel2 for 0 or 1, sorted by
		/// brokerName and then account; other statuses are not added.
		/// </summary>
		private void AddToAccountList(AccountListItem accItem)
		{
			try
			{
				if (accItem.status == 2)
				{
					// index ends before the first larger item or after the last smaller or equal
					// one. With brokers "A" and "C", inserting "B" gives 1 from "A", then 1 again
					// from "C", so it lands between them; an empty panel leaves -1 and the item is
					// appended.
					int index = -1;
					foreach (AccountListItem item in stackPanel1.Children.Cast<AccountListItem>().ToList())
					{
						int compare1 = String.Compare(item.brokerName, accItem.brokerName);
						if (compare1 > 0) { index = stackPanel1.Children.IndexOf(item); break; }
						else if (compare1 < 0) { index = stackPanel1.Children.IndexOf(item) + 1; continue; }
						else
						{
							int compare2 = String.Compare(item.account, accItem.account);
							if (compare2 > 0) { index = stackPanel1.Children.IndexOf(item); break; }
							else if (compare2 < 0) { index = stackPanel1.Children.IndexOf(item) + 1; continue; }

							index = stackPanel1.Children.IndexOf(item) + 1;
						}
					}
					if (index >= 0)
					{
						// An index past the end is appended, and an Insert that throws falls back
						// to appending.
						if (index > stackPanel1.Children.Count - 1)
							stackPanel1.Children.Add(accItem);
						else
						{
							try
							{
								stackPanel1.Children.Insert(index, accItem);
							}
							catch (Exception exp)
							{
								stackPanel1.Children.Add(accItem);
							}
						}
					}
					else
						stackPanel1.Children.Add(accItem);
				}
				else if (accItem.status == 1 || accItem.status == 0)
				{
					int index = -1;
					foreach (AccountListItem item in stackPanel2.Children.Cast<AccountListItem>().ToList())
					{
						int compare1 = String.Compare(item.brokerName, accItem.brokerName);
						if (compare1 > 0) { index = stackPanel2.Children.IndexOf(item); break; }
						else if (compare1 < 0) { index = stackPanel2.Children.IndexOf(item) + 1; continue; }
						else
						{
							int compare2 = String.Compare(item.account, accItem.account);
							if (compare2 > 0) { index = stackPanel2.Children.IndexOf(item); break; }
							else if (compare2 < 0) { index = stackPanel2.Children.IndexOf(item) + 1; continue; }

							index = stackPanel2.Children.IndexOf(item) + 1;
						}
					}
					if (index >= 0)
					{
						if (index > stackPanel2.Children.Count - 1)
							stackPanel2.Children.Add(accItem);
						else
						{
							try
							{
								stackPanel2.Children.Insert(index, accItem);
							}
							catch (Exception exp)
							{
								stackPanel2.Children.Add(accItem);
							}
						}
					}
					else
						stackPanel2.Children.Add(accItem);
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Toggles the filter box; hiding it also clears the text, which through TextChanged shows
		/// every item again.
		/// </summary>
		private void image_filter_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (textBox_filter_account.Visibility == Visibility.Visible)
				{
					textBox_filter_account.Visibility = Visibility.Collapsed;
					textBox_filter_account.Text = "";
				}
				else
				{
					textBox_filter_account.Visibility = Visibility.Visible;
					textBox_filter_account.Focus();
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		private void textBox_filter_account_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Case-insensitive substring match on account or accountName, applied to both
				// panels; empty text shows everything.
				string filterText = textBox_filter_account.Text.ToLower();
				if (filterText == "")
				{
					foreach (AccountListItem accItem in stackPanel1.Children)
					{
						accItem.Visibility = Visibility.Visible;
					}

					foreach (AccountListItem accItem in stackPanel2.Children)
					{
						accItem.Visibility = Visibility.Visible;
					}
				}
				else
				{
					foreach (AccountListItem accItem in stackPanel1.Children)
					{
						if (accItem.account.ToLower().Contains(filterText) || accItem.accountName.ToLower().Contains(filterText))
						{
							accItem.Visibility = Visibility.Visible;
						}
						else
						{
							accItem.Visibility = Visibility.Collapsed;
						}
					}

					foreach (AccountListItem accItem in stackPanel2.Children)
					{
						if (accItem.account.ToLower().Contains(filterText) || accItem.accountName.ToLower().Contains(filterText))
						{
							accItem.Visibility = Visibility.Visible;
						}
						else
						{
							accItem.Visibility = Visibility.Collapsed;
						}
					}
				}
			}
			catch (Exception exp)
			{
				Func.SystemLogger(LogStatus.FAIL, this, new string[] { exp.Message + Environment.NewLine + exp.StackTrace });
			}
		}

		/// <summary>
		/// Escape hides and clears the filter, which restores all items the same way as the filter
		/// icon.
		/// </summary>
		private void textBox_filter_account_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				textBox_filter_account.Visibility = Visibility.Collapsed;
				textBox_filter_account.Text = "";
			}
		}
	}
}
