/*
 * Keeps the quote-account list panel and shared quote state up to date from two quote APIs, each
 * connected on its own background thread. Every quote status callback re-reads the whole quote
 * list from QuoteAccountAPI and stores each item by quote ID and by group. On the UI dispatcher it
 * then creates or reuses rows keyed by quote ID, headers keyed by group, and group items keyed by
 * group plus broker name, with each header placed under a category separator for its group. A
 * greeks list from QuoteAdvAPI adds a Greeks category at the top of the panel, with one group per
 * broker. A "ClearQuoteList" framework message empties the header and group caches and the panel,
 * while the row and quote-item dictionaries keep their entries, so later callbacks reuse those
 * rows under fresh headers.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteAccountEX.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAccountEX : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; each constructor call overwrites it.
        /// </summary>
        public static QuoteAccountEX self = null;

        /// <summary>
        /// Headers keyed by trimmed group name; shared by the status and greeks paths and emptied
        /// by the "ClearQuoteList" message.
        /// </summary>
        public static Dictionary<string, QuoteListHeader> dict_quoteHeader = new Dictionary<string, QuoteListHeader>();
        /// <summary>
        /// Group items keyed by group, "_" and broker group name; for example group "G" with broker
        /// "B" gives "G_B", and greeks brokers give "Greeks_" plus the broker name.
        /// </summary>
        public static Dictionary<string, QuoteListGroupItemEX> dict_quoteGroupItem = new Dictionary<string, QuoteListGroupItemEX>();
        /// <summary>
        /// Row controls keyed by quote ID, or by "Greeks_" plus broker name for greeks rows; not
        /// cleared by "ClearQuoteList", so the same row objects are put back into the panel after a
        /// clear.
        /// </summary>
        private static Dictionary<string, QuoteListItemEX> dict_quoteListItem = new Dictionary<string, QuoteListItemEX>();
        /// <summary>
        /// Latest QuoteItem for each quote ID read from QuoteAccountAPI.GetList;
        /// UpdateConnectQuoteStatus derives the connection flags from these values.
        /// </summary>
        private static Dictionary<string, TCQuoteAccountAPILib.QuoteItem> dict_quoteItem = new Dictionary<string, TCQuoteAccountAPILib.QuoteItem>();
        /// <summary>
        /// Quote items indexed first by their untrimmed QuoteGroup, then by QuoteID; entries are
        /// added or overwritten here and never removed.
        /// </summary>
        public static Dictionary<string, Dictionary<string, TCQuoteAccountAPILib.QuoteItem>> dict_quote_group_id = new Dictionary<string, Dictionary<string, TCQuoteAccountAPILib.QuoteItem>>();
        
        /// <summary>
        /// A quote ID is removed from this list when a status callback arrives for it; this code
        /// never adds to it.
        /// </summary>
        public static List<string> list_waiting_connect_quoteid = new List<string>();
        /// <summary>
        /// Greeks ID of the first entry in the most recent greeks list.
        /// </summary>
        public static string default_greeksID = "";
        /// <summary>
        /// Greeks ID to broker name, rebuilt from each greeks list.
        /// </summary>
        public static Dictionary<string, string> dict_greeks_id = new Dictionary<string, string>();

        /// <summary>
        /// Loads the XAML, publishes the instance through self, and registers for the
        /// "ClearQuoteList" message so that OnFrameworkMessageEx receives it.
        /// </summary>
        public QuoteAccountEX()
        {
            InitializeComponent();
            self = this;

            // In these main-window modes the group box frame is collapsed and the scroll viewer
            // margin is removed, so the list fills the space it is given.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }
            Func.RegisterMessage(this, "ClearQuoteList", false);
        }

        /// <summary>
        /// Acts only on the "ClearQuoteList" group. Clearing the header and group caches means the
        /// next status or greeks callback builds new headers and groups, and rows are inserted
        /// again because the panel no longer contains them.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A null Group throws here; the exception is caught and logged.
                if (Group.ToString() == "ClearQuoteList")
                {
                    dict_quoteHeader.Clear();
                    dict_quoteGroupItem.Clear();
                    stackPanel1.Children.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Connects QuoteAccountAPI on a new thread so that Connect does not block the caller. The
        /// API object is created only once and kept in MainContent, and its status and command
        /// callbacks drive the rest of this class.
        /// </summary>
        public void QuoteAccountAPIConnect()
        {
            Func.SystemLogger(LogStatus.TRACE, this, new string[] { "[QuoteAccountAPIConnect]" });

            new Thread(new ThreadStart(() =>
            {
                try
                {
                    // System name is the stored "TCSystemName" value, with "_SIM" appended in a
                    // SIM session; for example "ABC" becomes "ABC_SIM".
                    string systemName = Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR") + (MainContent.SessionType == "SIM" ? "_SIM" : "");
                    if (MainContent.QuoteAccountAPI == null) MainContent.QuoteAccountAPI = new TCQuoteAccountAPILib.QuoteAccountAPI();
                    // Removing each handler before adding it keeps exactly one subscription when
                    // this method runs again on the same API object, so callbacks are not
                    // delivered twice.
                    MainContent.QuoteAccountAPI.OnQuoteStatus -= quoteAcc_OnQuoteStatus;
                    MainContent.QuoteAccountAPI.OnQuoteStatus += quoteAcc_OnQuoteStatus;
                    MainContent.QuoteAccountAPI.OnCommandMsg -= quoteAcc_OnCommandMsg;
                    MainContent.QuoteAccountAPI.OnCommandMsg += quoteAcc_OnCommandMsg;
                    // Host comes from "TCHostAddress" and defaults to "."; the return code is only
                    // logged and does not change the flow.
                    int ret = MainContent.QuoteAccountAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), systemName);
                    Func.SystemLogger(LogStatus.TRACE, this, new string[] { "QuoteAccountAPI.Connect " + systemName + " ret=" + ret });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

            })).Start();
        }

        /// <summary>
        /// Same connect pattern for QuoteAdvAPI, whose greeks-list callback feeds
        /// AddGreeksQuoteItem.
        /// </summary>
        public void QuoteAdvAPIConnect()
        {
            Func.SystemLogger(LogStatus.TRACE, this, new string[] { "[QuoteAdvAPIConnect]" });

            new Thread(new ThreadStart(() =>
            {
                try
                {
                    string systemName = Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR") + (MainContent.SessionType == "SIM" ? "_SIM" : "");
                    if (MainContent.QuoteAdvAPI == null) MainContent.QuoteAdvAPI = new TCQuoteAdvAPILib.QuoteAdvAPI();
                    MainContent.QuoteAdvAPI.OnCommandMsg -= quoteAdv_OnCommandMsg;
                    MainContent.QuoteAdvAPI.OnCommandMsg += quoteAdv_OnCommandMsg;
                    MainContent.QuoteAdvAPI.OnGreeksListUpadte -= quoteAdv_OnGreeksListUpadte;
                    MainContent.QuoteAdvAPI.OnGreeksListUpadte += quoteAdv_OnGreeksListUpadte;
                    int ret = MainContent.QuoteAdvAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), systemName);
                    Func.SystemLogger(LogStatus.TRACE, this, new string[] { "QuoteAdvAPI.Connect " + systemName + " ret=" + ret });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

            })).Start();
        }

        /// <summary>
        /// Does nothing until QuoteAdvAPI has been created by QuoteAdvAPIConnect; it runs on the
        /// calling thread.
        /// </summary>
        public void StartGreeksEngine()
        {
            try
            {
                if (MainContent.QuoteAdvAPI != null)
                {
                    Func.SystemLogger(LogStatus.TRACE, this, new string[] { "QuoteAdvAPI.StartGreekEngine" });
                    MainContent.QuoteAdvAPI.StartGreekEngine();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Mirrors StartGreeksEngine: a no-op while QuoteAdvAPI is null, and errors are logged
        /// rather than thrown.
        /// </summary>
        public void StopGreeksEngine()
        {
            try
            {
                if (MainContent.QuoteAdvAPI != null)
                {
                    Func.SystemLogger(LogStatus.TRACE, this, new string[] { "QuoteAdvAPI.StopGreekEngine" });
                    MainContent.QuoteAdvAPI.StopGreekEngine();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region 事件處理

        /// <summary>
        /// Handled on the UI dispatcher. Only MsgType 2 with MsgCode 1 does anything: it asks for
        /// instrument info type "2" of one fixed quote ID and writes the answer to the trace
        /// output, while all other messages are ignored.
        /// </summary>
        private void quoteAdv_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (MsgType == 2)
                    {
                        switch (MsgCode)//訊息代碼
                        {
                            case 1:
                                string quoteid = "TC.F.CFFEX.IF.HOT";

                                string tickSize = MainContent.QuoteAdvAPI.GetInstrumentInfo("2", quoteid);
                                Trace.WriteLine("[quoteAdv_OnCommandMsg] " + quoteid + " TickSize =" + tickSize);

                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

            }));
        }

        /// <summary>
        /// Logs the raw list and hands it to AddGreeksQuoteItem; a parse error inside the
        /// dispatched work is logged there, not here.
        /// </summary>
        private void quoteAdv_OnGreeksListUpadte(string GreeksList)
        {
            try
            {
                Func.SystemLogger(LogStatus.TRACE, this, new string[] { "GreeksList=" + GreeksList });

                AddGreeksQuoteItem(GreeksList);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only MsgType 1 shows anything: a tray message with a "Quote Error" title and Msg as its
        /// text, shown only when the "SystemAlertMessage" property is "1" (its default). The tray
        /// call is marshalled to the dispatcher.
        /// </summary>
        private void quoteAcc_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
            try
            {
                Func.SystemLogger(LogStatus.TRACE, this, new string[] { "[quoteAcc_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " Msg=" + Msg });

                if (MsgType == 1)
                {
                    // The property is read on the callback thread, so a change to it applies from
                    // the next message on.
                    if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                MainContent.self.ShowSystemTrayMessage(Func.GetResource("APPM.k918", "Quote Error").ToString(), Msg, "", "", "", false, 0, 0, "", "", "", "", true);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Parses a list of "greeksID,brokerName" entries separated by ';'. For example
        /// "G1,BA;G2,BB" sets default_greeksID to "G1", maps G1 to BA and G2 to BB, and creates the
        /// rows "Greeks_BA" and "Greeks_BB" with groups "Greeks_BA" and "Greeks_BB" under a single
        /// "Greeks" header.
        /// </summary>
        private void AddGreeksQuoteItem(string GreeksList)
        {
            Func.SystemLogger(LogStatus.TRACE, this, new string[] { "[AddGreeksQuoteItem] GreeksList=" + GreeksList });

            // Cleared on the calling thread, while the refill happens later inside the dispatched
            // work, so readers can briefly see the map empty.
            dict_greeks_id.Clear();

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // An empty string still splits into one element, so the category is always
                    // added; that lone entry has no comma, so fields[1] throws and the loop
                    // stops after the category.
                    string[] list = GreeksList.Split(';');
                    if (list.Length > 0)
                    {
                        //扮演品牌分隔線功能
                        QuoteListCategoryItemEX category = stackPanel1.Children.OfType<QuoteListCategoryItemEX>().FirstOrDefault(c => c.cate == "Greeks") ?? new QuoteListCategoryItemEX();
                        category.cate = "Greeks";
                        category.text.Text = Func.GetResource("SM.k148", "Greeks Quote Service").ToString();
                        // Inserted once at index 0, so the Greeks category stays at the top of the
                        // list.
                        if (!stackPanel1.Children.Contains(category)) stackPanel1.Children.Insert(0, category);//置頂

                        for (int i = 0; i < list.Length; i++)
                        {
                            string[] fields = list[i].Split(',');
                            string greeksid = fields[0];
                            string brokername = fields[1];

                            // Only the first entry sets the default, so list order decides it.
                            if (i == 0)//預設項目
                            {
                                default_greeksID = greeksid;
                            }

                            // A repeated greeks ID keeps the broker from its last entry.
                            dict_greeks_id[greeksid] = brokername;

                            // Each broker has its own "Greeks_" plus broker name row, like its
                            // group; a later entry for the same broker overwrites its greeks ID.
                            QuoteListItemEX quoteitem = null;
                            if (dict_quoteListItem.ContainsKey("Greeks_" + brokername))
                                quoteitem = dict_quoteListItem["Greeks_" + brokername];

                            if (quoteitem == null)
                            {
                                quoteitem = new QuoteListItemEX();
                                quoteitem.quoteid = "Greeks_" + brokername;
                                dict_quoteListItem[quoteitem.quoteid] = quoteitem;
                            }
                            quoteitem.greeksID = greeksid;
                            // Every greeks row gets the same fixed quotename, which is the key
                            // used in its group's row dictionary.
                            quoteitem.quotename = "Greeks_ICE";
                            quoteitem.group = "Greeks";
                            quoteitem.brokerGroupName = brokername;

                            // The stored "Greeks" header is reused, so it keeps the groups attached
                            // to it by earlier lists.
                            QuoteListHeader header = dict_quoteHeader.ContainsKey(quoteitem.group) ? dict_quoteHeader[quoteitem.group] : new QuoteListHeader(quoteitem.group);
                            dict_quoteHeader[quoteitem.group] = header;


                            // When the Greeks header is not yet in the panel, it is inserted right
                            // after the Greeks category as soon as the loop meets any category,
                            // and the loop stops after that single insert.
                            if (!stackPanel1.Children.Contains(header))
                            {
                                foreach (object obj in stackPanel1.Children)
                                {
                                    QuoteListCategoryItemEX listcategory = obj as QuoteListCategoryItemEX;
                                    if (listcategory != null && category.cate == "Greeks")
                                    {
                                        stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(category) + 1, header);//置入品牌分隔線之後
                                        break;
                                    }
                                }
                            }

                            // A group is built only the first time a broker is seen; the row is
                            // attached to it and the group is passed to the header just then.
                            // Greeks rows are not added to stackPanel1 here; only the group is
                            // handed to header.AddItem.
                            QuoteListGroupItemEX group = null;
                            if (!dict_quoteGroupItem.ContainsKey("Greeks" + "_" + brokername))
                            {
                                group = new QuoteListGroupItemEX("Greeks", brokername);
                                dict_quoteGroupItem["Greeks" + "_" + brokername] = group;
                                if (!group.dict_quoteListItem.ContainsKey(quoteitem.quotename))
                                    group.dict_quoteListItem[quoteitem.quotename] = quoteitem;

                                header.AddItem(group);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

            }));
        }

        /// <summary>
        /// Reads the full quote list on the thread that raises the callback, whichever QuoteID
        /// changed, and then schedules the panel update on the dispatcher.
        /// </summary>
        private void quoteAcc_OnQuoteStatus(string QuoteID, int Status)
        {
            Func.SystemLogger(LogStatus.TRACE, this, new string[] { "======================" });
            Func.SystemLogger(LogStatus.TRACE, this, new string[] { "[quoteAcc_OnQuoteStatus] QuoteID=" + QuoteID + " Status=" + Status});

            try
            {
                if (list_waiting_connect_quoteid.Contains(QuoteID))
                {
                    list_waiting_connect_quoteid.Remove(QuoteID);
                }

                List<TCQuoteAccountAPILib.QuoteItem> quotelist = new List<TCQuoteAccountAPILib.QuoteItem>();

                // GetList(-1, null) returns the count; each index is then filled into a new item,
                // and an index whose call returns 0 or less is skipped.
                int quoteCount = MainContent.QuoteAccountAPI.GetList(-1, null);
                Func.SystemLogger(LogStatus.TRACE, this, new string[] { "[quoteAcc_OnQuoteStatus] quoteCount=" + quoteCount });
                for (int i = 0; i < quoteCount; i++)
                {
                    TCQuoteAccountAPILib.QuoteItem item = new TCQuoteAccountAPILib.QuoteItem();
                    if (MainContent.QuoteAccountAPI.GetList(i, item) > 0)
                    {
                        quotelist.Add(item);
                        // Stored before the UI work is queued, so UpdateConnectQuoteStatus below
                        // already sees these values.
                        dict_quoteItem[item.QuoteID] = item;

                        Func.SystemLogger(LogStatus.TRACE, this, new string[] { "[quoteAcc_OnQuoteStatus] QuoteItem LoginID=" + item.LoginID + " QuoteGroup=" + item.QuoteGroup + " QuoteID=" + item.QuoteID + " QuoteName=" + item.QuoteName + " Status=" + item.Status});
                        
                        if (!dict_quote_group_id.ContainsKey(item.QuoteGroup))
                        {
                            Dictionary<string, TCQuoteAccountAPILib.QuoteItem> dictQuote = new Dictionary<string, TCQuoteAccountAPILib.QuoteItem>();
                            dict_quote_group_id[item.QuoteGroup] = dictQuote;
                        }
                        dict_quote_group_id[item.QuoteGroup][item.QuoteID] = item;
                    }
                }

                // Queued at Background priority, so the panel rebuild runs after normal-priority
                // dispatcher work. It uses the captured quotelist and not the shared dictionaries.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            //update quote item
                            foreach (TCQuoteAccountAPILib.QuoteItem item in quotelist)
                            {
                                // Reusing the row by quote ID updates the control already on
                                // screen instead of adding a duplicate.
                                QuoteListItemEX quoteitem = null;
                                if (dict_quoteListItem.ContainsKey(item.QuoteID))
                                    quoteitem = dict_quoteListItem[item.QuoteID];

                                if (quoteitem == null)
                                {
                                    quoteitem = new QuoteListItemEX();
                                    quoteitem.quoteid = item.QuoteID;
                                    dict_quoteListItem[quoteitem.quoteid] = quoteitem;
                                }
                                quoteitem.quotename = item.QuoteName;
                                quoteitem.loginid = item.LoginID;
                                // Group and broker names are trimmed for display keys, so " A" and
                                // "A" share one header, while dict_quote_group_id above keeps the
                                // untrimmed QuoteGroup.
                                quoteitem.group = item.QuoteGroup.Trim();
                                quoteitem.brokerGroupName = item.BrokerGroupName.Trim();
                                quoteitem.isBackup = item.IsBackup;
                                quoteitem.isDefault = item.IsDefault;
                                quoteitem.needpassword = item.NeedPassword;
                                quoteitem.status = item.Status;
                                quoteitem.memoCode = item.MemoCode;

                                QuoteListHeader header = null;
                                if (!dict_quoteHeader.ContainsKey(quoteitem.group))
                                {
                                    header = new QuoteListHeader(quoteitem.group);
                                    dict_quoteHeader[quoteitem.group] = header;
                                }
                                else
                                {
                                    header = dict_quoteHeader[quoteitem.group];
                                }

                                QuoteListGroupItemEX group = null;
                                if (!dict_quoteGroupItem.ContainsKey(quoteitem.group + "_" + quoteitem.brokerGroupName))
                                {
                                    group = new QuoteListGroupItemEX(quoteitem.group, quoteitem.brokerGroupName);
                                    dict_quoteGroupItem[quoteitem.group + "_" + quoteitem.brokerGroupName] = group;
                                }
                                else
                                {
                                    group = dict_quoteGroupItem[quoteitem.group + "_" + quoteitem.brokerGroupName];
                                }

                                // The first row stored under a quotename in a group stays there; a
                                // later row with the same name is not swapped in.
                                if (!group.dict_quoteListItem.ContainsKey(quoteitem.quotename))
                                    group.dict_quoteListItem[quoteitem.quotename] = quoteitem;

                                header.AddItem(group);

                                //扮演品牌分隔線功能
                                bool bExist = false;
                                foreach (object obj in stackPanel1.Children)
                                {
                                    QuoteListCategoryItemEX category = obj as QuoteListCategoryItemEX;
                                    if (category != null && category.cate == quoteitem.group)
                                    {
                                        bExist = true;
                                        break;
                                    }
                                }
                                if (!bExist)
                                {
                                    QuoteListCategoryItemEX category = new QuoteListCategoryItemEX();
                                    category.cate = quoteitem.group;
                                    category.text.Text = quoteitem.group;
                                    stackPanel1.Children.Add(category);
                                }

                                // The header goes directly after its group's category. The row
                                // that follows is inserted at the header index plus one, so the
                                // newest row appears first under the header.
                                if (!stackPanel1.Children.Contains(header))
                                {
                                    foreach (object obj in stackPanel1.Children)
                                    {
                                        QuoteListCategoryItemEX category = obj as QuoteListCategoryItemEX;
                                        if (category != null && category.cate == quoteitem.group)
                                        {
                                            stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(category) + 1, header);//置入品牌分隔線之後
                                            break;
                                        }
                                    }
                                }
                                // The row goes under its header.
                                if (!stackPanel1.Children.Contains(quoteitem)) stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(header) + 1, quoteitem);

                                // Refreshes the account info page only when it is showing this
                                // row's group.
                                if (QuoteInfoPageEX.self != null)
                                {
                                    if (QuoteInfoPageEX.self.group == quoteitem.group)
                                    {
                                        QuoteInfoPageEX.self.UpdateAccountInfo();
                                    }
                                }

                            }

                            //設定品牌分隔線底下沒item時就隱藏
                            List<QuoteListCategoryItemEX> hideCategoryList = new List<QuoteListCategoryItemEX>();
                            foreach (object obj in stackPanel1.Children)
                            {
                                QuoteListCategoryItemEX category = obj as QuoteListCategoryItemEX;
                                if (category != null && category.cate != "Greeks")
                                {
                                    if (stackPanel1.Children.IndexOf(category) == stackPanel1.Children.Count - 1)
                                    {
                                        category.Visibility = Visibility.Collapsed;//category 底下一定要有東西，沒有就不顯示 category
                                    }
                                    else
                                    {
                                        int idx = stackPanel1.Children.IndexOf(category);
                                        QuoteListCategoryItemEX nextCategory = stackPanel1.Children[idx + 1] as QuoteListCategoryItemEX;
                                        if (nextCategory != null)
                                        {
                                            category.Visibility = Visibility.Collapsed;//category 底下一定要有東西，沒有就不顯示 category
                                        }
                                        else
                                        {
                                            category.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));

                // Runs on the callback thread and may finish before the queued panel update runs;
                // it uses dict_quoteItem, which was already filled above.
                if (MainContent.MainWindowPostfix == "4")
                {
                    UpdateConnectQuoteStatus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets the quote flags of every entry in ConnectionWindow.connDatas and connDatas_login.
        /// When Status is not 2 (login success), both flags become false. Otherwise, the first
        /// stored quote whose ID equals SelectBrokerID or is contained in BrokerID decides: Status
        /// 1 gives checked and enabled, 0 gives checked but not enabled, and any other value gives
        /// enabled but not checked. When no quote matches, both flags become false.
        /// </summary>
        static public void UpdateConnectQuoteStatus()
        {

            try
            {
                foreach (ConnectionData connData in ConnectionWindow.connDatas)
                {
                    bool hasData = false;
                    if (connData.Status != 2)//Login_Success
                    {
                        connData.QuoteEnable = false;
                        connData.QuoteChecked = false;
                    }
                    else
                    {

                        // Iterates a copied list of the stored items, and every matching branch
                        // breaks, so only the first match in dictionary order counts.
                        foreach (TCQuoteAccountAPILib.QuoteItem item in dict_quoteItem.Values.ToList())
                        {
                            if (connData.SelectBrokerID == item.QuoteID || connData.BrokerID.Contains(item.QuoteID))
                            {
                                hasData = true;

                                if (item.Status == 1)
                                {
                                    connData.QuoteChecked = true;
                                    if (connData.Status == 2)//Login_Success
                                        connData.QuoteEnable = true;
                                    else
                                        connData.QuoteEnable = false;

                                    break;
                                }
                                else if (item.Status == 0)
                                {
                                    connData.QuoteChecked = true;
                                    connData.QuoteEnable = false;
                                    break;
                                }
                                else
                                {
                                    connData.QuoteChecked = false;
                                    if (connData.Status == 2)//Login_Success
                                        connData.QuoteEnable = true;
                                    else
                                        connData.QuoteEnable = false;

                                    break;
                                }

                            }
                        }
                        //如果quoteitem的BrokerID不存在connData中，則不能控制
                        if (!hasData)
                        {
                            connData.QuoteChecked = false;
                            connData.QuoteEnable = false;
                        }
                    }
                }
                // The same rules are applied to the login connection list.
                foreach (ConnectionData connData in ConnectionWindow.connDatas_login)
                {
                    bool hasData = false;
                    if (connData.Status != 2)//Login_Success
                    {
                        connData.QuoteEnable = false;
                        connData.QuoteChecked = false;
                    }
                    else
                    {
                        foreach (TCQuoteAccountAPILib.QuoteItem item in dict_quoteItem.Values.ToList())
                        {
                            if (connData.SelectBrokerID == item.QuoteID || connData.BrokerID.Contains(item.QuoteID))
                            {
                                hasData = true;

                                if (item.Status == 1)
                                {
                                    connData.QuoteChecked = true;
                                    if (connData.Status == 2)//Login_Success
                                        connData.QuoteEnable = true;
                                    else
                                        connData.QuoteEnable = false;

                                    break;
                                }
                                else if (item.Status == 0)
                                {
                                    connData.QuoteChecked = true;
                                    connData.QuoteEnable = false;
                                    break;
                                }
                                else
                                {
                                    connData.QuoteChecked = false;
                                    if (connData.Status == 2)//Login_Success
                                        connData.QuoteEnable = true;
                                    else
                                        connData.QuoteEnable = false;

                                    break;
                                }

                            }
                        }
                        //如果quoteitem的BrokerID不存在connData中，則不能控制
                        if (!hasData)
                        {
                            connData.QuoteChecked = false;
                            connData.QuoteEnable = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Being static, the method logs against Application.Current instead of an
                // instance.
                Func.SystemLogger(LogStatus.NORMAL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion
    }
}
