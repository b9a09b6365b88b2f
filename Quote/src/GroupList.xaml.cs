/*
 * Shows the quote API's symbol classifications as a combo box of top-level groups and, below it, a
 * tree filled one level at a time; when a leaf is reached, its list goes to
 * UserControl1.self.SubList, or its call/put path goes out as a QuoteMoniterMessage demand. On
 * load, a worker thread connects the API. GetSymbolClassification then fills the combo box on the
 * UI thread, and each combo selection starts GetGroupList on another thread to rebuild the root
 * level. Every tree node keeps its comma-joined classification path in Tag. Each selection or
 * expansion runs GetChildItem to query that path, and while a restore is running, SelectLastSymbol
 * selects the child matching the saved DefaultClassID or the group's entry in dict_classID, so one
 * selection cascades down level by level. A SearchedSymbol message instead builds the tree eagerly
 * down to the searched contract, and QuoteCustomChangeSymbol stores a symbol that travels with the
 * next leaf list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Threading;
using I4Framework;
using System.Data;


namespace Quote
{
    /// <summary>
    /// GroupList.xaml 的互動邏輯
    /// </summary>
    public partial class GroupList : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in ConnectQuoteAPI from the core; GetGroupList and GetNoDefaultShow check it for
        /// null before querying, the other queries call it directly.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Connection state taken from QuoteAPI_OnCommandMsg: true after status code 1, false after
        /// code 0.
        /// </summary>
        private bool tcoreIsConnected;
        /// <summary>
        /// While true, every tree selection that loads a level also calls SelectLastSymbol, so a
        /// restore keeps walking down; GetGroupList sets it before restoring, and SelectLastSymbol
        /// clears it at some matched levels so the walk stops there.
        /// </summary>
        private bool isGetLastSymbol = false;
        /// <summary>
        /// Category handed to SubList together with the last leaf list; static, so one value is
        /// shared by every instance.
        /// </summary>
        public static string Category;
        /// <summary>
        /// Reset to 0 at the start of each GetGroupList.
        /// </summary>
        private int m_index;
        /// <summary>
        /// Loading animation shown while GetGroupList rebuilds the roots; null whenever none is on
        /// screen.
        /// </summary>
        private GifImage LoadingIndicator;
        private Timer groupListTimer;
        const int GetGroupListTimeInterval = 3000;
        private System.Data.DataView _rootNodes;
        private Grid borderGrid;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on this instance only, for bindings on the color properties
        /// below.
        /// </summary>
        public void onPropertyChanged(string str) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(str));
            }
        }

        /// <summary>
        /// Most recently constructed instance; each constructor call overwrites it.
        /// </summary>
        public static GroupList self = null;
        /// <summary>
        /// The three colors are static, so every instance reads the same values while a setter
        /// notifies only the instance it is called on. UserControl_Loaded switches them for the
        /// dark theme by writing these fields directly, which raises no PropertyChanged.
        /// </summary>
        private static string textcolor = "Black";
        
        private static string selectfcolor = "#FFDCEBFC";
        private static string selectbcolor = "#FFC1DBFC";

        public string TextColor
        {
            get { return textcolor; }
            set {
                textcolor = value;
                this.onPropertyChanged("TextColor");
            }
        }

        public string SelectFColor
        {
            get { return selectfcolor; }
            set {
                selectfcolor = value;
                this.onPropertyChanged("SelectFColor");
            }
        }

        public string SelectBColor
        {
            get { return selectbcolor; }
            set {
                selectbcolor = value;
                this.onPropertyChanged("SelectBColor");
            }
        }

        public System.Data.DataView RootNodes
        {
            get { return _rootNodes; }
        }

        /// <summary>
        /// True until the first combo selection. While it holds, a classification update keeps the
        /// constructor's DefaultSymbolClassType instead of rereading it and empties m_key so the
        /// first restore uses DefaultClassID.
        /// </summary>
        private bool isFirst = true;
        /// <summary>
        /// Cleared by the first connected status message.
        /// </summary>
        private bool isFirstTime = true;
        private System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// While true, a combo selection rebuilds the tree without saving DefaultSymbolClassType
        /// and DefaultClassID; the selection handler clears it and each later classification update
        /// sets it again.
        /// </summary>
        private bool IsFirstDC = true;
        
        /// <summary>
        /// Saved classification path, comma-joined from the group tag downward, e.g. "A,B,C"; read
        /// at construction and reread before every restore in GetGroupList.
        /// </summary>
        private string defaultClassID = "";
        /// <summary>
        /// Symbol from a QuoteCustomChangeSymbol message; it rides with the next leaf list
        /// GetChildItem hands to SubList and is then emptied.
        /// </summary>
        private string targetSymbol = "";
        List<string> list_class = new List<string>();
        /// <summary>
        /// Last leaf path reached in each top-level group, keyed by the combo item's Content text
        /// (m_classID); used for the restore when no DefaultClassID is saved.
        /// </summary>
        Dictionary<string, string> dict_classID = new Dictionary<string, string>();
        /// <summary>
        /// Tag or Content of the combo item to preselect: the first comma part of DefaultClassID at
        /// construction, later the DefaultSymbolClassType app property.
        /// </summary>
        private string DefaultSymbolClassType = "";
        /// <summary>
        /// Tag of the selected combo item; it is the first part of every root node's Tag path.
        /// </summary>
        private string m_classification = "";
        /// <summary>
        /// Path of the node being restored or last reached. Every TryGetValue(..., out m_key) below
        /// writes it, and a miss leaves it null rather than empty, which sends SelectLastSymbol to
        /// its dict_classID branch.
        /// </summary>
        private string m_key = "";
        private string m_classID = "";

        private List<TreeViewItem> treeViewItemList = new List<TreeViewItem>();

        /// <summary>
        /// UserControl 的初始化, 添加一個 ComboBox.SelectionChanged 事件
        /// </summary>
        public GroupList()
		{
			this.InitializeComponent();
			self = this;
            this.AllowDrop = false;
            
            // Only the first comma part is kept here, e.g. "A,B,C" gives the preselected group
            // "A"; the full path is reread in GetGroupList.
            this.defaultClassID = Func.GetAppProperty("DefaultClassID", "").ToString();
            if (this.defaultClassID != "") {
                string[] tempdefaultid = this.defaultClassID.Split(',');
                this.DefaultSymbolClassType = tempdefaultid[0];
            }

            comboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.comboBox_SelectionChanged);

            // Both registrations arrive at OnFrameworkMessageEx, which tells them apart by the
            // group string.
            Func.RegisterMessage(this, "QuoteCustomChangeSymbol");
            Func.RegisterMessage(this, "SearchedSymbol");
        }

        /// <summary>
        /// Gets the tree's quote API, hooks the classification updates and the login message, connects, and
        /// loads the categories the core already holds.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
            if (QuoteAPI == null)
                return;
            QuoteAPI.OnSymbolClassificationsUpdate += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler(QuoteAPI_OnSymbolClassificationsUpdate);
            QuoteAPI.OnCommandMsg += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
            // Both handlers are attached before Connect, so events raised once connected reach
            // them.
            TCoreAPI.Quote.Connect(QuoteAPI, 0);
            QuoteAPI_OnSymbolClassificationsUpdate();
        }

        /// <summary>
        /// Runs once directly from ConnectQuoteAPI and again on every classification update event.
        /// The first time it keeps the constructor's preselection and empties m_key, so
        /// SelectLastSymbol restores from DefaultClassID; later calls reread DefaultSymbolClassType
        /// and set IsFirstDC, so the selection that follows rebuilds the tree without saving
        /// anything. GetSymbolClassification only posts its work, so these field writes happen
        /// before the combo box is refilled.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");

            if (isFirst) {
                GetSymbolClassification(null, false);
                m_key = "";
            } else {
                GetSymbolClassification(null);
                IsFirstDC = true;
                //值改變
            }
        }

        /// <summary>
        /// Fires on every selection change, including the one GetSymbolClassification causes by
        /// setting SelectedIndex, and ignores the empty selection that clearing produces. It stores
        /// the item's Content as m_classID and Tag as m_classification, then rebuilds the tree on a
        /// new thread running GetGroupList, which posts its UI work back to the Dispatcher.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try {
                System.Windows.Controls.ComboBoxItem item = comboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item == null)
                    return;

                this.m_classID = item.Content.ToString();
                this.m_classification = item.Tag.ToString();
                // Saving is skipped on the first selection after a classification load. Both
                // properties receive only the group tag, so DefaultClassID shrinks to one part and
                // the next GetGroupList walks down through GetDefaultDetail by first children.
                if (!IsFirstDC) {
                    Func.SetAppProperty("DefaultSymbolClassType", item.Tag.ToString(), false);
                    Func.SetAppProperty("DefaultClassID", item.Tag.ToString(), false);
                }
                // Both flags start true, are cleared together here, and isFirst is never set back,
                // so this test passes on every call.
                if (!this.isFirst || IsFirstDC) {
                    this.isFirst = false;
                    IsFirstDC = false;
                    System.Threading.Thread t = new System.Threading.Thread(() =>
                    {
                        GetGroupList();
                    });
                    // GetGroupList reaches UI objects from this thread only through
                    // Dispatcher.BeginInvoke, so the apartment state does not matter for them.
                    t.SetApartmentState(ApartmentState.MTA);
                    t.Start();
                }
                
                // A tag containing "OPT" anywhere hides "u1", empties its list through SubList and
                // shows "tq"; any other group shows "u1" and hides "tq".
                if (m_classification.Contains("OPT")) {
                    (Prop.MainPage.FindName("u1") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Collapsed;
                    UserControl1.self.SubList(new List<string>(), "", true, "");
                    (Prop.MainPage.FindName("tq") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Visible;
                } else {
                    (Prop.MainPage.FindName("u1") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Visible;
                    (Prop.MainPage.FindName("tq") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Collapsed;
                }
            } catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes this control its own binding source, applies dark colors when the common
        /// AppExtendedResources property is "Dark", and starts the API connect on a new thread so
        /// loading does not wait on it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark") {
                textcolor = "White";
                selectfcolor = "Black";
                selectbcolor = "Black";
            }

            // An empty demand on the QuoteMoniterMessage channel, the same channel that later
            // receives call/put paths.
            Func.SendMessage(this, Define.MessageType.Demand, "", "QuoteMoniterMessage");
            new Thread(new ThreadStart(this.ConnectQuoteAPI)).Start();
        }

        #region groups window resizing and moving

        /// <summary>
        /// A double-click toggles the main window between Normal and Maximized; single clicks and a
        /// minimized window are left alone.
        /// </summary>
        private void borderGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (Application.Current.MainWindow.WindowState == System.Windows.WindowState.Normal)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Maximized;
                }
                else if (Application.Current.MainWindow.WindowState == System.Windows.WindowState.Maximized)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads the level below tvItem from its Tag path and returns false only for an empty reply
        /// or a caught exception. A reply starting with "TC." or equal to a call/put pair ends the
        /// descent: the path is remembered and sent onward instead of adding nodes. Any other reply
        /// adds one child per "key,name" entry. An item with a null or empty Tag, or one already
        /// loaded, is left unchanged and reported as true.
        /// </summary>
        private bool GetChildItem(TreeViewItem tvItem)
        {
            bool result = true;
            try
            {
                if (tvItem != null && tvItem.Tag != null)
                {
                    string tagString = tvItem.Tag.ToString();
                    bool flag = true;
                    // Placeholders have Tag "", so a real first child means this level was fetched
                    // before; nothing is queried again and the result stays true.
                    if (tvItem.Items.Count > 0)
                    {
                        if ((tvItem.Items[0] as TreeViewItem).Tag.ToString() != "")
                        {
                            flag = false;
                        }
                        else
                        {
                            // Drops the blank placeholder before the real children are added.
                            tvItem.Items.Clear();
                        }
                    }
                    
                    if (tagString != null && tagString != "")
                    {
                        if (flag)
                        {
                            // The path is spread over the API's five filter slots in order, unused
                            // slots staying empty, e.g. "A,B" queries ("A","B","","","").
                            string[] filter = tagString.Split(',');
                            string filter1 = "";
                            string filter2 = "";
                            string filter3 = "";
                            string filter4 = "";
                            string filter5 = "";
                            if (filter.Length <= 1)
                            {
                                filter1 = filter[0];
                            }
                            else if (filter.Length <= 2)
                            {
                                filter1 = filter[0];
                                filter2 = filter[1];
                            }
                            else if (filter.Length <= 3)
                            {
                                filter1 = filter[0];
                                filter2 = filter[1];
                                filter3 = filter[2];
                            }
                            else if (filter.Length <= 4)
                            {
                                filter1 = filter[0];
                                filter2 = filter[1];
                                filter3 = filter[2];
                                filter4 = filter[3];
                            }
                            else if (filter.Length <= 5)
                            {
                                filter1 = filter[0];
                                filter2 = filter[1];
                                filter3 = filter[2];
                                filter4 = filter[3];
                                filter5 = filter[4];
                                
                                // A five-part path is the deepest level: it becomes m_key and the
                                // saved DefaultClassID, and the method returns true without adding
                                // children.
                                m_key = tagString;

                                Func.SetAppProperty("DefaultClassID", tagString, false);

                                string[] symbolClassificationtemp;
                                symbolClassificationtemp = QuoteAPI.GetSymbolClassifications(filter1, filter2, filter3, filter4, filter5).Split(new char[] { '|' });
                                List<string> classIDList5 = new List<string>();
                                for (int i = 0; i < symbolClassificationtemp.Length; i++)
                                {
                                    classIDList5.Add(symbolClassificationtemp[i]);
                                }
                                
                                return result;
                            }

                            
                            string symbolClassification = "";
                            symbolClassification = QuoteAPI.GetSymbolClassifications(filter1, filter2, filter3, filter4, filter5);
                            // Logging and returning false here keeps treeView_SelectedItemChanged
                            // from calling SelectLastSymbol for this node.
                            if (symbolClassification == "")
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this,
                                    "[GetChildItem] 取得的分類表為空 GetSymbolClassifications" +
                                    "(" + filter1 + "," + filter2 + "," + filter3 + "," + filter4 + "," + filter5 + ")" +
                                    " -> " + symbolClassification + ",id=" + tagString);
                                return false;
                            }

#region TC 分類
                            // A "TC." reply is the leaf list. Its path is stored for the current
                            // group in dict_classID and saved as DefaultClassID, and every entry
                            // goes unchanged to SubList with the third path part as category.
                            if (symbolClassification.StartsWith("TC."))
                            {
                                // TryGetValue writes m_key even on a miss; on a hit, m_key and the
                                // stored value are both overwritten with this path, and on a miss
                                // the path is added.
                                if (dict_classID.TryGetValue(this.m_classID, out m_key)) {
                                    m_key = tagString;
                                    dict_classID[this.m_classID] = m_key;
                                } else {
                                    dict_classID.Add(this.m_classID, tagString);
                                }

                                Func.SetAppProperty("DefaultClassID", tagString, false);

                                string[] symbolClassificationtemp;
                                symbolClassificationtemp = symbolClassification.Split(new char[] { '|' });
                                List<string> classIDList5 = new List<string>();
                                for (int i = 0; i < symbolClassificationtemp.Length; i++)
                                {
                                    classIDList5.Add(symbolClassificationtemp[i]);
                                }

                                // A pending target symbol goes with this one list and is then
                                // cleared, even when UserControl1.self is null.
                                if (this.targetSymbol != "") {
                                    if (UserControl1.self != null) {
                                        GroupList.Category = filter3;
                                        UserControl1.self.SubList(classIDList5, filter3, true, targetSymbol);
                                    }
                                    this.targetSymbol = "";
                                }else if (UserControl1.self != null) {
                                    GroupList.Category = filter3;
                                    UserControl1.self.SubList(classIDList5, filter3, true, "");
                                }
                                return result;
                            }
#endregion
#region DC 分類
                            // A call/put pair marks an option series. The first four slots plus
                            // "Call" are saved and sent as a QuoteMoniterMessage demand: "A,B,C,D"
                            // gives "A,B,C,D,Call", while "A,B,C" gives "A,B,C,,Call" because the
                            // empty slot is kept.
                            if (symbolClassification == "Call,C|Put,P" || symbolClassification == "Call,Call|Put,Put")
                            {
                                if (dict_classID.TryGetValue(this.m_classID, out m_key)) {
                                    m_key = tagString;
                                    dict_classID[this.m_classID] = m_key;
                                } else {
                                    dict_classID.Add(this.m_classID, tagString);
                                }
                                string SaveSelectClassID = filter1 + "," + filter2 + "," + filter3 + "," + filter4 + ",Call";
                                Func.SetAppProperty("DefaultClassID", SaveSelectClassID, false);
                                Func.SendMessage(this, Define.MessageType.Demand, SaveSelectClassID, "QuoteMoniterMessage");

                                string[] symbolClassificationtemp;
                                symbolClassificationtemp = QuoteAPI.GetSymbolClassifications(filter1, filter2, filter3, filter4, filter5).Split(new char[] { '|' });
                                List<string> classIDList5 = new List<string>();
                                for (int i = 0; i < symbolClassificationtemp.Length; i++)
                                {
                                    classIDList5.Add(symbolClassificationtemp[i]);
                                }
                                return result;
                            }
                            #endregion
                            
                            // Each child's Tag is the non-empty filters joined by commas plus the
                            // entry's key: under "A,B", entry "k,Name" gives Tag "A,B,k" and
                            // header "Name". An entry without a comma throws on array[1] and is
                            // logged and skipped, and the others are still added.
                            string[] symbolClassificationarr = symbolClassification.Split(new char[] { '|' });
                            for (int i = 0; i < symbolClassificationarr.Length; i++)
                            {
                                try
                                {
                                    string[] array = symbolClassificationarr[i].Split(',');
                                    string itemKey = array[0];
                                    string itemName = array[1];
                                    TreeViewItem item = new TreeViewItem();
                                    string itemTag = "";
                                    if (filter1 != "")
                                    {
                                        itemTag += filter1;
                                    }
                                    if (filter2 != "")
                                    {
                                        itemTag += "," + filter2;
                                    }
                                    if (filter3 != "")
                                    {
                                        itemTag += "," + filter3;
                                    }
                                    if (filter4 != "")
                                    {
                                        itemTag += "," + filter4;
                                    }
                                    if (filter5 != "")
                                    {
                                        itemTag += "," + filter5;
                                    }
                                    itemTag += "," + itemKey;
                                    item.Tag = itemTag;
                                    item.Header = itemName;

                                    int number;
                                    // Only children whose path contains "option" in any case and
                                    // whose key is not an integer get a blank placeholder child,
                                    // so they can be expanded to load more. The others get none,
                                    // though selecting one still loads its level.
                                    if (itemTag.ToLower().Contains("option") && !int.TryParse(itemKey, out number))
                                    {
                                        TreeViewItem preitem = new TreeViewItem();
                                        preitem.Tag = "";
                                        preitem.Header = "";
                                        item.Items.Add(preitem);
                                    }
                                    tvItem.Items.Add(item);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, symbolClassificationarr[i]);
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-entry loop is logged and reported as false.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// TreeViewItem 選擇最客戶上次選的項目
        /// </summary>
        /// <param name="tvItem"></param>
        private void SelectLastSymbol(TreeViewItem tvItem)
        {
            // Posted at ContextIdle, so it runs after the new children are in and after
            // higher-priority dispatcher work such as layout. It selects the first child of tvItem
            // whose Tag equals the first three, four or five parts of the target path. That
            // selection fires treeView_SelectedItemChanged, which loads the child and comes back
            // here while isGetLastSymbol holds, one level per pass.
            this.treeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() => {
                try {
                    // DefaultClassID is used only while m_key is exactly empty, as the first
                    // classification update leaves it; otherwise the current group's path in
                    // dict_classID is used. Example: DefaultClassID "A,B,C,D" under node "A,B"
                    // selects "A,B,C", and that node's pass then selects "A,B,C,D".
                    if (defaultClassID != "" && this.m_key == "") {
                        string[] defaultclassID = defaultClassID.Split(',');
                        foreach (TreeViewItem item in tvItem.Items) {
                            if (defaultclassID.Length > 2 && defaultclassID[0] + "," + defaultclassID[1] + "," + defaultclassID[2] == item.Tag.ToString()) {
                                item.IsSelected = true;
                                item.BringIntoView();
                                break;
                            } else if (defaultclassID.Length > 3 && defaultclassID[0] + "," + defaultclassID[1] + "," + defaultclassID[2] + "," + defaultclassID[3] == item.Tag.ToString()) {
                                item.IsSelected = true;
                                item.BringIntoView();
                                break;
                            } else if (defaultclassID.Length > 4 && defaultclassID[0] + "," + defaultclassID[1] + "," + defaultclassID[2] + "," + defaultclassID[3] + "," + defaultclassID[4] == item.Tag.ToString()) {
                                item.IsSelected = true;
                                item.BringIntoView();
                                break;
                            }
                        }
                    } else {
                        // This TryGetValue also overwrites m_key, with null on a miss, in which
                        // case nothing is selected.
                        if (this.dict_classID.TryGetValue(this.m_classID, out m_key)) {
                            string[] temp = this.m_key.Split(',');
                            foreach (TreeViewItem item in tvItem.Items) {
                                if (temp.Length > 2 && temp[0] + "," + temp[1] + "," + temp[2] == item.Tag.ToString()) {
                                    // isGetLastSymbol is cleared after a three-part match outside
                                    // option groups and after any four-part match. It is cleared
                                    // before IsSelected is set, so the selected child still loads
                                    // its level, but nothing below it is selected.
                                    if (!temp[0].Contains("OPT")) {
                                        isGetLastSymbol = false;
                                    }
                                    
                                    item.IsSelected = true;
                                    item.BringIntoView();
                                    break;
                                } else if (temp.Length > 3 && temp[0] + "," + temp[1] + "," + temp[2] + "," + temp[3] == item.Tag.ToString()) {
                                    isGetLastSymbol = false;
                                    item.IsSelected = true;
                                    item.BringIntoView();
                                    break;
                                } else if (temp.Length > 4 && temp[0] + "," + temp[1] + "," + temp[2] + "," + temp[3] + "," + temp[4] == item.Tag.ToString()) {
                                    item.IsSelected = true;
                                    item.BringIntoView();
                                    break;
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    // On failure the SelectClassID property is emptied and the m_key in use is
                    // logged.
                    Func.SetAppProperty("SelectClassID", "", false);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "SelectClassID = " + m_key);
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Every selection change loads the selected node's level, and only during a restore does
        /// it also select the saved child below it. GetChildItem returns true for a null selection,
        /// for example right after the tree is cleared.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            try {
                TreeViewItem tvItem = this.treeView.SelectedItem as TreeViewItem;
                if (this.GetChildItem(tvItem) && isGetLastSymbol) {
                    SelectLastSymbol(tvItem);
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 區分出自己的 Tab 分類
        /// </summary>
        private void GetSymbolClassification(object state, bool IsReset = true)
        {
            // Everything is posted to the Dispatcher at ContextIdle because ConnectQuoteAPI calls
            // this from a worker thread. The unfiltered query returns the top-level groups as
            // "tag,content" entries joined by "|"; an empty reply leaves the combo box unchanged.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() => {
                try {
                    string symbolClassifications = this.QuoteAPI.GetSymbolClassifications("", "", "", "", "");
                    // With IsReset, the preselection is reread from the DefaultSymbolClassType
                    // property, which comboBox_SelectionChanged and OnFrameworkMessageEx write.
                    if (IsReset) {
                        DefaultSymbolClassType = Func.GetAppProperty("DefaultSymbolClassType", "").ToString();
                    }
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "GetSymbolClassifications return = " + symbolClassifications);
                    if (symbolClassifications == "")
                        return;
                    string[] array = symbolClassifications.Split(new char[] { '|' });

                    int activeIndex = 0;

                    // Clearing sets the selection to -1 and raises SelectionChanged with no item,
                    // which the handler ignores. Assigning activeIndex after the loop therefore always
                    // raises it again, even for index 0.
                    comboBox.Items.Clear();
                    for (int i = 0; i < array.Length; i++) {
                        string item = array[i];
                        string[] itemarr = item.Split(',');
                        if (item == "")
                            continue;

                        string tagValue = "";
                        string contentValue = "";
                        // An entry without a comma uses its whole text as both tag and content;
                        // empty entries, such as one after a trailing "|", are skipped earlier.
                        if(itemarr.Length > 1) {
                            tagValue = itemarr[0];
                            contentValue = itemarr[1];
                        } else {
                            tagValue = item;
                            contentValue = item;
                        }

                        // When tags repeat, only the first item is kept.
                        bool issame = false;
                        foreach (System.Windows.Controls.ComboBoxItem ComboBoxitem in comboBox.Items)
                        {
                            if (ComboBoxitem.Tag.ToString() == tagValue)
                            {
                                issame = true;
                            }
                        }
                        if (!issame)//若還沒加入項目
                        {
                            // activeIndex takes the index the new item is about to receive: with
                            // reply "A,Alpha|B,Beta" and preselection "B" or "Beta" it becomes 1.
                            // With no match it stays 0, and the first group is selected.
                            if (this.DefaultSymbolClassType == tagValue || this.DefaultSymbolClassType == contentValue)
                            {
                                activeIndex = comboBox.Items.Count;
                                m_classification = tagValue;
                            }
                            System.Windows.Controls.ComboBoxItem comboItem = new System.Windows.Controls.ComboBoxItem();
                            comboItem.Tag = tagValue;
                            comboItem.Content = contentValue;
                            comboBox.Items.Add(comboItem);
                        }

                    }
                    
                    comboBox.SelectedIndex = activeIndex; //呼叫 comboBox_SelectionChanged
                }
                catch (Exception ex) {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        
        /// <summary>
        /// Status messages of type 2 carry the connection state: code 0 clears tcoreIsConnected,
        /// and code 1 sets it and clears isFirstTime. Other types and codes are ignored.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2) {
                if (MsgCode == 0) {
                    this.tcoreIsConnected = false;
                } else if (MsgCode == 1) {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CONNECT_STATUS_CONNECTED]");
                    this.tcoreIsConnected = true;

                    if (this.isFirstTime)
                    {
                        this.isFirstTime = false;
                    }
                }
            }
        }
        /// <summary>
        /// 從Server撈Group (取得商品分類)
        /// </summary>
        private void GetGroupList()
        {
            // Rebuilds the root level for m_classification and then restores the last selection.
            // It is called off the UI thread, so only the field resets and the DefaultClassID read run here.
            // Everything else is posted to the Dispatcher.
            try {
                // The two Normal-priority posts run in the order queued, so the indicator made
                // here exists before the later post removes it, and the ContextIdle restore below
                // runs after both.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    LoadingIndicator = GenerateGif();
                    LoadingIndicator.Visibility = System.Windows.Visibility.Visible;
                    comboBox.IsEnabled = false;
                }));

                // These resets run on the worker thread, before the posted rebuild.
                this.list_class.Clear();
                this.treeViewItemList = new List<TreeViewItem>();
                this.m_index = 0;

                string firstitem = "";

#region
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // The handler is detached while the roots are cleared and re-added, so
                        // those changes do not start lazy loads; it is attached again once they are added,
                        // before the ContextIdle restore below runs, so selecting the saved root
                        // does load its children.
                        treeView.SelectedItemChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
                        this.treeView.Items.Clear();
                        if (this.QuoteAPI != null)
                        {
                            // Roots are the children of the selected group: entry "k,Name" becomes
                            // a node with Tag "group,k" and header "Name". Each root gets a blank
                            // placeholder, so it can be expanded and so GetChildItem treats it as
                            // not yet loaded. An entry without a comma throws and is logged and
                            // skipped.
                            string rootClassifications = this.QuoteAPI.GetSymbolClassifications(m_classification, "", "", "", "");
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "s = " + rootClassifications);
                            string[] array = rootClassifications.Split(new char[] { '|' });
                            for (int i = 0; i < array.Length; i++)
                            {
                                try
                                {
                                    string[] fields = array[i].Split(new char[] { ',' });
                                    string itemKey = fields[0];
                                    string itemName = fields[1];
                                    TreeViewItem item = new TreeViewItem();
                                    item.Tag = m_classification + "," + itemKey;
                                    item.Header = itemName;

                                    if (string.IsNullOrWhiteSpace(firstitem))
                                    {
                                        firstitem = itemKey;
                                    }
                                    TreeViewItem preitem = new TreeViewItem();
                                    preitem.Tag = "";
                                    preitem.Header = "";
                                    item.Items.Add(preitem);
                                    treeView.Items.Add(item);
                                    
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, array[i]);
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                        treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);

                        // The indicator is taken out of myGrid with its source cleared, and the
                        // combo box is enabled again.
                        if(LoadingIndicator != null) {
                            LoadingIndicator.Visibility = System.Windows.Visibility.Collapsed;
                            LoadingIndicator.GifSource = "";
                            myGrid.Children.Remove(LoadingIndicator);
                            LoadingIndicator = null;
                            comboBox.IsEnabled = true;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
#endregion
                // Reread here, so the restore uses any path saved by GetChildItem or
                // comboBox_SelectionChanged since construction.
                this.defaultClassID = Func.GetAppProperty("DefaultClassID", "").ToString();
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "DefaultClassID = " + defaultClassID);

                // isGetLastSymbol is set first, so the root selection continues down through
                // SelectLastSymbol. A one-part saved path, only a group tag, is walked by
                // GetDefaultDetail without touching the tree; a longer path selects the root equal
                // to its first two parts. With nothing saved, the group's dict_classID entry picks
                // the root; without that entry, GetDefaultDetail walks from the group tag.
                treeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() => {
                    isGetLastSymbol = true;

                    if (this.defaultClassID != "") {
                        try {
                            string[] defaultclassID = this.defaultClassID.Split(',');

                            if (defaultclassID.Count() == 1) {
                                GetDefaultDetail(defaultClassID);
                            } else {
                            
                                foreach (TreeViewItem item in treeView.Items) {
                                    // Example: saved "A,B,C" selects root "A,B", and
                                    // SelectLastSymbol then selects "A,B,C" beneath it once that
                                    // root has loaded.
                                    if(defaultclassID.Length > 1 && defaultclassID[0] + "," + defaultclassID[1] == item.Tag.ToString()){
                                        item.IsSelected = true;
                                        item.BringIntoView();
                                        break;
                                    }
                                }
                            }
                        }catch(Exception ex) {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, "defaultClassID = " + defaultClassID);
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    } else if(dict_classID.TryGetValue(this.m_classID, out m_key)) {
                        try {
                            string[] temp = m_key.Split(',');
                            foreach (TreeViewItem item in treeView.Items) {
                                if (temp[0] + ","+ temp[1] == item.Tag.ToString()) {
                                    item.IsSelected = true;
                                    item.BringIntoView();
                                    break;
                                }
                            }
                        }catch(Exception ex) {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, "SelectClassID = " + m_key);
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }else{
                        GetDefaultDetail(this.m_classification);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Walks down from id by appending the first child key at each level until the reply is a
        /// leaf list ("TC.") or a call/put pair, then shows it through TransToQuote. For example,
        /// "A" queries ("A"), then "A,k", and so on. An id with more than five parts makes no query
        /// and returns. This bounds the recursion.
        /// </summary>
        private void GetDefaultDetail(string id){
            try
            {
                // Runs inside GetGroupList's ContextIdle post, so it queries the API on the UI
                // thread and changes no tree node; it only sends the reached leaf onward.
                string[] filter = id.Split(',');
                string filter1 = "";
                string filter2 = "";
                string filter3 = "";
                string filter4 = "";
                string filter5 = "";
                string symbolClassification = "";
                if (filter.Length <= 1)
                {
                    filter1 = filter[0];
                    symbolClassification = QuoteAPI.GetSymbolClassifications(filter1, "", "", "", "");
                }
                else if (filter.Length <= 2)
                {
                    filter1 = filter[0];
                    filter2 = filter[1];
                    symbolClassification = QuoteAPI.GetSymbolClassifications(filter1, filter2, "", "", "");
                }
                else if (filter.Length <= 3)
                {
                    filter1 = filter[0];
                    filter2 = filter[1];
                    filter3 = filter[2];
                    symbolClassification = QuoteAPI.GetSymbolClassifications(filter1, filter2, filter3, "", "");
                }
                else if (filter.Length <= 4)
                {
                    filter1 = filter[0];
                    filter2 = filter[1];
                    filter3 = filter[2];
                    filter4 = filter[3];
                    symbolClassification = QuoteAPI.GetSymbolClassifications(filter1, filter2, filter3, filter4, "");
                }
                else if (filter.Length <= 5)
                {
                    filter1 = filter[0];
                    filter2 = filter[1];
                    filter3 = filter[2];
                    filter4 = filter[3];
                    filter5 = filter[4];
                    symbolClassification = QuoteAPI.GetSymbolClassifications(filter1, filter2, filter3, filter4, filter5);
                }
                if (symbolClassification == "")
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                        "[GetChildItem] 取得的分類表為空 GetSymbolClassifications" +
                        "(" + filter1 + "," + filter2 + "," + filter3 + "," + filter4 + "," + filter5 + ")" +
                        " -> " + symbolClassification);
                    return;
                }
                string[] symbolClassificationarr = symbolClassification.Split(new char[] { '|' });
                if (symbolClassificationarr.Count() > 0)
                {
                    string[] temp = symbolClassificationarr[0].Split(new char[] { ',' });
                    // A "TC." reply goes to SubList with the path plus the first entry's key as
                    // category. A call/put pair sends the path plus "Call", e.g. "A,B,C,D" gives
                    // "A,B,C,D,Call", as a QuoteMoniterMessage demand. Any other reply recurses
                    // into its first entry.
                    if (symbolClassification.StartsWith("TC.") || symbolClassification == "Call,C|Put,P" || symbolClassification == "Call,Call|Put,Put")
                    {
                        TransToQuote(symbolClassification, id + "," + temp[0]);
                    }
                    else
                    {
                        GetDefaultDetail(id + "," + temp[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, "ClassID = " + id);
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts at the group's root key firstitem and follows the first entry down at most two
        /// more levels, passing the first leaf it meets to TransToQuote. Only the "Call,C|Put,P"
        /// form counts as a call/put pair here. An empty first reply, or no leaf within those
        /// levels, ends the method with no action.
        /// </summary>
        private void GetNoDefaultShow(string firstitem)
        {
            try
            {
                string tmptag1 = "";
                string tmptag2 = "";
                if (QuoteAPI != null)
                {
                    string symbolClassification = QuoteAPI.GetSymbolClassifications(m_classification, firstitem, "", "", "");
                    if (symbolClassification == "")
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this,
                                "[GetChildItem] 取得的分類表為空 GetSymbolClassifications" +
                                "(" + m_classification + "," + firstitem + ") -> " + symbolClassification);
                        return;
                    }
                    string[] symbolClassificationarr = symbolClassification.Split(new char[] { '|' });
                    if (symbolClassificationarr.Count() > 0)
                    {
                        tmptag1 = symbolClassificationarr[0].Split(new char[] { ',' })[0];
                        string symbolClassification1 = QuoteAPI.GetSymbolClassifications(m_classification, firstitem, tmptag1, "", "");
                        string[] symbolClassificationarr1 = symbolClassification1.Split(new char[] { '|' });
                        if (symbolClassificationarr1.Count() > 0)
                        {
                            // A leaf one level down goes to TransToQuote with the bare key tmptag1
                            // as class name.
                            if (symbolClassification1.StartsWith("TC.") || symbolClassification1 == "Call,C|Put,P")
                            {
                                TransToQuote(symbolClassification1, tmptag1);
                                return;
                            }
                            else
                            {
                                tmptag2 = symbolClassificationarr1[0].Split(new char[] { ',' })[0];
                                string symbolClassification2 = QuoteAPI.GetSymbolClassifications(m_classification, firstitem, tmptag1, tmptag2, "");
                                string[] symbolClassificationarr2 = symbolClassification2.Split(new char[] { '|' });
                                if (symbolClassification2.StartsWith("TC.") || symbolClassification2 == "Call,C|Put,P")
                                {
                                    if (symbolClassification2 == "Call,C|Put,P")
                                    {
                                        // For a call/put pair the class name becomes the full path
                                        // ending in "Call": group G, root R and keys k1, k2 give
                                        // "G,R,k1,k2,Call". For a "TC." reply it stays the bare
                                        // key tmptag2.
                                        tmptag2 = m_classification + "," + firstitem + "," + tmptag1 + "," + tmptag2 + "," + "Call";
                                    }
                                    TransToQuote(symbolClassification, tmptag2);
                                    return;
                                }
                            }
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A "TC." reply is split on "|" and every whole entry goes to SubList, with classname
        /// stored in Category first; nothing happens if UserControl1.self is null. Any other reply
        /// sends classname as a QuoteMoniterMessage demand, and the reply text itself is not used.
        /// </summary>
        private void TransToQuote(string symbol, string classname) {
            if (symbol.StartsWith("TC.")){
                string[] symbolClassificationarr1 = symbol.Split(new char[] { '|' });
                List<string> classIDList5 = new List<string>();
                for (int i = 0; i < symbolClassificationarr1.Length; i++)
                {
                    classIDList5.Add(symbolClassificationarr1[i]);
                }

                if (UserControl1.self != null)
                {
                    GroupList.Category = classname;
                    UserControl1.self.SubList(classIDList5, classname, true, "");
                    return;
                }
            }else{
                Func.SendMessage(this, Define.MessageType.Demand, classname, "QuoteMoniterMessage");
                return;
            }
        }

        /// <summary>
        /// Handles the two registered groups, and any other group returns at once. SearchedSymbol
        /// runs on the calling thread and changes the combo box and tree directly.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string group = Group.ToString();
            if (group == "QuoteCustomChangeSymbol") {//接收搜尋快速索引傳來的訊息，前往指定合約
                TCoreAPI.DataObject dataObj = MsgData as TCoreAPI.DataObject;
                // Only stored; it is used when GetChildItem next reaches a "TC." leaf list.
                this.targetSymbol = dataObj.Symbol;
                return;
            } else if (group != "SearchedSymbol") {
                return;
            }
            
            // Both selection handlers are detached, so the combo and tree changes below start
            // neither GetGroupList nor lazy loads; the finally block attaches each exactly once.
            treeView.SelectedItemChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
            comboBox.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.comboBox_SelectionChanged);
            try {
            string result = MsgData as string;
            // MsgData is "code|market", with the code's parts joined by dots: "A.B.C|M" gives
            // codes A, B, C and cls "A,B", the root path of the searched contract.
            string[] codes = result.Split(new char[] { '|' })[0].Split(new char[] { '.' });
            string market = result.Split(new char[] { '|' })[1];
            string cls = codes[0] + "," + codes[1];

            System.Windows.Controls.ComboBoxItem item = null;
            // Selects the combo item whose tag equals the first code part. Because the handler is
            // detached, m_classID and m_classification are set here, with the same save rule as
            // comboBox_SelectionChanged.
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                item = comboBox.Items[i] as System.Windows.Controls.ComboBoxItem;
                if (item.Tag.ToString() == codes[0])//tagValue
                {
                    comboBox.SelectedItem = item;
                    this.m_classID = item.Content.ToString();
                    this.m_classification = item.Tag.ToString();
                    if (!IsFirstDC) {
                        Func.SetAppProperty("DefaultSymbolClassType", item.Tag.ToString(), false);
                        Func.SetAppProperty("DefaultClassID", item.Tag.ToString(), false);
                    }
                    break;
                }
            }

            // The tree is rebuilt eagerly from the group tag key1 down to the searched node,
            // without placeholders and without going through GetGroupList.
            treeView.Items.Clear();
            string key1 = "";
            string key2 = "";
            string key3 = "";
            TreeViewItem treeitem = new TreeViewItem();
            key1 = (this.comboBox.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag.ToString();
            string symbolclassification = this.QuoteAPI.GetSymbolClassifications(key1, "", "", "", "");
            // An "OPT" anywhere in the first two code parts builds three levels and shows "tq";
            // other codes build two levels and show "u1".
            if (cls.Contains("OPT")) {
                string cls2 = cls + "," + codes[2];

                (Prop.MainPage.FindName("u1") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Collapsed;
                UserControl1.self.SubList(new List<string>(), "", true, "");
                (Prop.MainPage.FindName("tq") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Visible;

                if (symbolclassification != "") {
                    string[] symbolclassificationarr = symbolclassification.Split(new char[] { '|' });
                    for (int i = 0; i < symbolclassificationarr.Length; i++) {
                        TreeViewItem item2 = new TreeViewItem();
                        item2.Header = symbolclassificationarr[i].Split(',')[1];
                        item2.Tag = key1 + "," + symbolclassificationarr[i].Split(',')[0];
                        treeitem = item2;
                        treeView.Items.Add(treeitem);
                    }
                    // Every root is filled with its children, not only the searched one. The root
                    // whose Tag equals cls is expanded, and cls then grows by the third code part
                    // for the match one level down.
                    for (int i = 0; i < symbolclassificationarr.Length; i++) {
                        TreeViewItem treeitem2 = treeView.Items[i] as TreeViewItem;
                        if (treeitem2.Tag.ToString() == cls) {
                            treeitem2.IsExpanded = true;
                            cls = cls + "," + codes[2];
                        }
                        key2 = treeitem2.Tag.ToString().Split(',')[1];
                        symbolclassification = this.QuoteAPI.GetSymbolClassifications(key1, key2, "", "", "");
                        if (symbolclassification != "") {
                            string[] symbolclassificationarr2 = symbolclassification.Split(new char[] { '|' });
                            for (int j = 0; j < symbolclassificationarr2.Length; j++) {
                                TreeViewItem item2 = new TreeViewItem();
                                item2.Header = symbolclassificationarr2[j].Split(',')[1];
                                item2.Tag = key1 + "," + key2 + "," + symbolclassificationarr2[j].Split(',')[0];
                                treeitem = item2;
                                treeitem2.Items.Add(treeitem);
                            }
                            // At the second level, the node equal to cls2, e.g. "A,B,C", is
                            // expanded, and cls2 grows by the fourth code part to "A,B,C,D", which
                            // the third level is matched against.
                            for (int j = 0; j < symbolclassificationarr2.Length; j++) {
                                TreeViewItem treeitem3 = (treeView.Items[i] as TreeViewItem).Items[j] as TreeViewItem;
                                if (treeitem3.Tag.ToString() == cls2) {
                                    treeitem3.IsExpanded = true;
                                    cls2 = cls2 + "," + codes[3];
                                }
                                key3 = treeitem3.Tag.ToString().Split(',')[2];
                                string symbolclassification3 = this.QuoteAPI.GetSymbolClassifications(key1, key2, key3, "", "");
                                if (symbolclassification3 != "") {
                                    string[] symbolclassificationarr3 = symbolclassification3.Split(new char[] { '|' });
                                    for (int k = 0; k < symbolclassificationarr3.Length; k++) {
                                        TreeViewItem item2 = new TreeViewItem();
                                        item2.Header = symbolclassificationarr3[k].Split(',')[1];
                                        item2.Tag = key1 + "," + key2 + "," + key3 + "," + symbolclassificationarr3[k].Split(',')[0];
                                        treeitem = item2;
                                        treeitem3.Items.Add(treeitem);

                                        TreeViewItem treeitem4 = treeitem3.Items[k] as TreeViewItem;
                                        if (treeitem4.Tag.ToString() == cls2) {
                                            // The tree handler is attached only around this
                                            // selection, so the searched option node loads its own
                                            // level through GetChildItem; it is detached again so
                                            // the rest of the build loads nothing.
                                            treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
                                            treeitem4.IsSelected = true;
                                            treeView.SelectedItemChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
                                            treeitem4.BringIntoView();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
            }
            else
            {
                (Prop.MainPage.FindName("u1") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Visible;
                (Prop.MainPage.FindName("tq") as System.Windows.Controls.UserControl).Visibility = System.Windows.Visibility.Collapsed;
                if (symbolclassification != "") {
                    string[] symbolclassificationarr = symbolclassification.Split(new char[] { '|' });
                    for (int i = 0; i < symbolclassificationarr.Length; i++) {
                        TreeViewItem item2 = new TreeViewItem();
                        item2.Header = symbolclassificationarr[i].Split(',')[1];
                        item2.Tag = key1 + "," + symbolclassificationarr[i].Split(',')[0];
                        treeitem = item2;
                        treeView.Items.Add(treeitem);
                    }
                    for (int i = 0; i < symbolclassificationarr.Length; i++) {
                        TreeViewItem treeitem2 = treeView.Items[i] as TreeViewItem;
                        if (treeitem2.Tag.ToString() == cls) {
                            treeitem2.IsExpanded = true;
                            cls = cls + "," + codes[2];
                        }
                        key2 = treeitem2.Tag.ToString().Split(',')[1];
                        symbolclassification = this.QuoteAPI.GetSymbolClassifications(key1, key2, "", "", "");
                        if (symbolclassification != "") {
                            string[] symbolclassificationarr2 = symbolclassification.Split(new char[] { '|' });
                            for (int j = 0; j < symbolclassificationarr2.Length; j++) {
                                TreeViewItem item2 = new TreeViewItem();
                                item2.Header = symbolclassificationarr2[j].Split(',')[1];
                                item2.Tag = key1 + "," + key2 + "," + symbolclassificationarr2[j].Split(',')[0];
                                treeitem = item2;
                                treeitem2.Items.Add(treeitem);
                                TreeViewItem treeitem3 = treeitem2.Items[j] as TreeViewItem;
                                // Outside options the matched second-level node is selected while
                                // the tree handler is detached, so selecting it here loads nothing
                                // below it.
                                if (treeitem3.Tag.ToString() == cls) {
                                    treeitem3.IsSelected = true;
                                    treeitem3.BringIntoView();
                                }
                            }
                        }
                    }
                }
                treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
            }
            comboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.comboBox_SelectionChanged);
            } finally {
                // Also runs when a short search result throws above; the -= first keeps a handler
                // that was already attached again from being attached twice.
                treeView.SelectedItemChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
                treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
                comboBox.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.comboBox_SelectionChanged);
                comboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.comboBox_SelectionChanged);
            }
        }

        /// <summary>
        /// Builds the loading animation over the control in column 0, spanning three rows and two
        /// columns, styled by the LoadingIndicator resource and added to myGrid.
        /// </summary>
        private GifImage GenerateGif()
        {
            GifImage indicator = new GifImage();
            Grid.SetRow(indicator, 0);
            Grid.SetColumn(indicator, 0);
            Grid.SetRowSpan(indicator, 3);
            Grid.SetColumnSpan(indicator, 2);
            indicator.Style = (Style)Func.GetResource("LoadingIndicator", null);
            // A siteoforigin pack URI resolves relative to the application's launch location.
            indicator.GifSource = "pack://siteoforigin:,,,/" + Prop.AppDictionariesRPath + @"Images/loading.gif";
            // This second SetRow overrides the first, so the indicator sits in row 1.
            Grid.SetRow(indicator, 1);
            this.myGrid.Children.Add(indicator);
            return indicator;
        }


        #region
        /// <summary>
        /// Depth-first search for the first item whose Tag equals Value, checking an item's
        /// children before its later siblings. The match is selected, and on the way back each
        /// ancestor is expanded and brought into view. Returns null for a null collection or no
        /// match; the foreach cast throws if an item is not a TreeViewItem.
        /// </summary>
        private TreeViewItem SelectTreeViewItem(ItemCollection Collection, string Value)
        {
            if (Collection == null)
            {
                return null;
            }
            foreach (TreeViewItem item in Collection)
            {
                if (item.Tag != null && item.Tag.ToString().Equals(Value)) {
                    item.IsSelected = true;
                    return item;
                }
                if (item.Items != null)
                {
                    TreeViewItem foundItem = SelectTreeViewItem(item.Items, Value);
                    if (foundItem != null)
                    {
                        item.IsExpanded = true; // if this item contains the TreeViewItem you search expend it
                        item.BringIntoView();   // and Focus it
                        return foundItem;
                    }
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Handles the toggle button in a tree item's template: when it is checked, the templated
        /// TreeViewItem loads its level and SelectLastSymbol is posted for it, even while
        /// isGetLastSymbol is false. The tree handler is detached only around these synchronous
        /// calls. SelectLastSymbol's selection runs later at ContextIdle, after the handler is
        /// back, so a restore can still cascade from there.
        /// </summary>
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            treeView.SelectedItemChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
            if (toggleButton.IsChecked == true)
            {
                TreeViewItem item = toggleButton.TemplatedParent as TreeViewItem;
                if(item != null && item.Tag != null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, item.Tag.ToString());
                    GetChildItem(item);
                    SelectLastSymbol(item);
                }
            }
            treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.treeView_SelectedItemChanged);
        }

    }
}
