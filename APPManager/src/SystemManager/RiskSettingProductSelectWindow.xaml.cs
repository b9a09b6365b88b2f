/*
 * Lets the user pick one product, either by browsing a tree of symbol classifications loaded level
 * by level from the quote API or by typing into an auto-complete box, and posts the chosen key and
 * name to the parent window. The window is reused: closing, cancelling and confirming only hide
 * it. On load, the shared quote API is connected on a background thread if it is absent, and its
 * update event builds the root level through GetSymbolClassification. Selecting or expanding a
 * node calls GetChildItem, which splits the node's Tag path into up to five parameters and
 * requests the next level. The fields select_key and select_name are set by tree leaves, the
 * drop-down or the lookup, and btn_ok_Click reads them to post a message chosen by m_type and save
 * the key-name pair to a text file.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using Quote;
using System.Diagnostics;

namespace APPManager.SystemManager
{
    public partial class RiskSettingProductSelectWindow : Window
    {

        /// <summary>
        /// Points to the most recently constructed instance; the constructor overwrites it each
        /// time.
        /// </summary>
        public static RiskSettingProductSelectWindow self;

        /// <summary>
        /// Static, so it is shared by every instance: once ConnectQuoteAPI assigns it, later Loaded
        /// events reuse the connection instead of connecting again.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        
        /// <summary>
        /// Items shown by the auto-complete box. DoSymbolLookup clears and refills it, and Enter
        /// confirms its first entry.
        /// </summary>
        ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        /// <summary>
        /// Current choice. OK is enabled, and a message is posted, only when both select_key and
        /// select_name are non-empty. Choosing a branch node resets both to empty.
        /// </summary>
        public string select_key = "";
        public string select_name = "";
        /// <summary>
        /// Written when an item is picked from the drop-down. DoSymbolLookup declares a local of
        /// the same name, which hides this field there.
        /// </summary>
        private string strSymbolName = "";
        /// <summary>
        /// Caps how many raw lookup entries are examined, not how many are shown. For example, with
        /// 30 results of which 3 among the first 20 start with "TC.F2", only 17 items appear.
        /// </summary>
        int listResultCount = 20;

        /// <summary>
        /// Must be set before the window is shown or closed: positioning and every hide path
        /// dereference it.
        /// </summary>
        public Window parent_win;

        /// <summary>
        /// Values other than 0, 1 and 2 make btn_ok_Click post no message, but it still saves the
        /// name.
        /// </summary>
        public int m_type;//0-risk product select(k3747),1-sliced product select(k3812),2-iceberg product select(k3851)

        //----Tab TreeView
        private TreeViewItem m_treeViewItem;//--Current selected item
        /// <summary>
        /// Becomes true on the first classification update. Later Loaded events use it to know the
        /// API can already answer the root request.
        /// </summary>
        private static bool symbolClassisifationsReady;

        /// <summary>
        /// Builds the window once; callers hide and re-show this same instance rather than creating
        /// new ones.
        /// </summary>
        public RiskSettingProductSelectWindow() 
        {
            InitializeComponent();
            self = this;

            // Binds the auto-complete box to symbolList, so refilling the collection refreshes the
            // drop-down.
            Text_Contract.DataContext = symbolList;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            // Called explicitly after the style may have changed, so the PART_Close button of the
            // applied template gets its click handler.
            this.OnApplyTemplate();

            this.Loaded += new RoutedEventHandler(RiskSettingProductSelectWindow_Loaded);
            this.treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            this.btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            // The Closing handler cancels the close, which keeps the instance and its loaded tree
            // alive between uses.
            this.Closing += new System.ComponentModel.CancelEventHandler(RiskSettingProductSelectWindow_Closing);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(RiskSettingProductSelectWindow_IsVisibleChanged);

            // Path of the loading animation that GetSymbolClassification shows while a level is
            // being built.
            this.DownloadIndicator1.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
        }

        /// <summary>
        /// Fires both when the window is shown and when it is hidden. It aligns the top with the
        /// parent and centres the window horizontally, so a parent at Left 100 and width 800 with
        /// this window 400 wide gives Left 100 + 400 - 200 = 300. Because the selection survives
        /// hiding, OK is re-enabled if a choice is still held.
        /// </summary>
        private void RiskSettingProductSelectWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                this.Top = parent_win.Top;
                this.Left = parent_win.Left + parent_win.ActualWidth / 2 - this.ActualWidth / 2;

                if (select_key != "" && select_name != "")
                {
                    btn_ok.IsEnabled = true;
                }
                else
                {
                    btn_ok.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Looks up the template's PART_Close button; a template without it leaves the close button
        /// unhooked.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }
        }
        /// <summary>
        /// Closing hides the window and hands activation back to the parent.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            parent_win.Activate();
        }
        private void RiskSettingProductSelectWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            parent_win.Activate();
            // Cancelling the close is what makes Hide the only way out, so the same instance can
            // be shown again.
            e.Cancel = true;
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            parent_win.Activate();
        }
        /// <summary>
        /// Also called with null arguments by a double-click, by closing the drop-down, by Enter
        /// and by a ".HOT" lookup. It posts "key,name", so key "A.B" and name "Alpha" post
        /// "A.B,Alpha". Whether or not a choice exists, it clears the box and hides. select_key and
        /// select_name are not reset here, so a reopened window keeps OK enabled.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (select_key != "" && select_name != "")
            {
                if(m_type == 0)
                {
                    //--Risk product select
                    Func.SendMessage(this, Define.MessageType.Post, select_key + "," + select_name, "APPM_AddRiskProduct");
                }
                else if (m_type == 1)
                {
                    //--Sliced product select(k3812)
                    Func.SendMessage(this, Define.MessageType.Post, select_key + "," + select_name, "APPM_AddSlicedProduct");
                }
                else if (m_type == 2)
                {
                    //--Iceberg product select(k3851)
                    Func.SendMessage(this, Define.MessageType.Post, select_key + "," + select_name, "APPM_AddIcebergProduct");
                }
                // Saving runs after the post, whichever m_type was used.
                SaveProductName(select_key, select_name);
            }
            // Clearing SelectedItem before Text keeps the box from showing the confirmed item the
            // next time the window opens.
            Text_Contract.SelectedItem = null;
            Text_Contract.Text = "";
            Hide();
            parent_win.Activate();
        }

        /// <summary>
        /// Puts the pair into the shared Common.dict_product_name, then rewrites the whole
        /// product_key_name.txt in the parent folder of AppUsersRootPath. It writes one "key;name"
        /// line per entry, so key "A" and name "Alpha" become "A;Alpha". A failure is only logged.
        /// </summary>
        private void SaveProductName(string select_key, string select_name)
        {
            try
            {
                Common.dict_product_name[select_key] = select_name;
                var dir = new DirectoryInfo(Prop.AppUsersRootPath);
                StreamWriter sw = new StreamWriter(dir.Parent.FullName + @"\product_key_name.txt");
                // Iterates over a copy of the keys taken with ToList rather than over the live key
                // collection.
                foreach (string search_key in Common.dict_product_name.Keys.ToList())
                {
                    string content = search_key + ";" + Common.dict_product_name[search_key];
                    sw.WriteLine(content);
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region TreeView Function

        /// <summary>
        /// If no API exists yet, it connects in the background, and the update event then builds
        /// the root. If an API exists and classifications are ready, it reloads the root directly.
        /// If an API exists but is not ready, it does nothing and waits for the pending update
        /// event.
        /// </summary>
        void RiskSettingProductSelectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //--Handler get symbol lookup.
                if (QuoteAPI == null)
                {
                    // Runs on a separate thread so connecting does not block the UI.
                    // GetSymbolClassification moves all tree changes onto the Dispatcher.
                    new System.Threading.Thread(ConnectQuoteAPI).Start();
                }
                else
                {
                    if (symbolClassisifationsReady)
                    {
                        //--Get symbol classfication
                        GetSymbolClassification("", "", "", "", "");
                    }
                }

                this.Top = parent_win.Top;
                this.Left = parent_win.Left + parent_win.ActualWidth / 2 - this.ActualWidth / 2;

                if (select_key != "" && select_name != "")
                {
                    btn_ok.IsEnabled = true;
                }
                else
                {
                    btn_ok.IsEnabled = false;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Every update event rebuilds the tree from the root, clearing any expanded levels.
        /// </summary>
        void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.COMMAND, this, new string[] { "[QuoteAPI_OnSymbolClassificationsUpdate]" });
                //--Called when the classifaction request is completed
                symbolClassisifationsReady = true;
                //--Get symbol classfication
                GetSymbolClassification("", "", "", "", "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only logs API command messages; they do not change the window's state.
        /// </summary>
        void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(Define.LogStatus.COMMAND, this, new string[] { "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString });
        }

        /// <summary>
        /// Gets and connects the quote API, hooks this window's handlers and asks for the root
        /// classifications; a reply already there builds the tree at once.
        /// </summary>
        void ConnectQuoteAPI()
        {
            try
            {
                TCQuoteWrapperAPILib.TCQuoteAPIEx api = TCoreAPI.Quote.GetQuoteAPI();
                // The handlers are attached before Connect, so an update raised during the
                // connection still reaches this window.
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                TCoreAPI.Quote.Connect(api, 0);
                // Assigned only after Connect returns. If Connect throws, QuoteAPI stays null and
                // the next Loaded event tries again.
                QuoteAPI = api;
                if (QuoteAPI.GetSymbolClassifications("", "", "", "", "") != "") QuoteAPI_OnSymbolClassificationsUpdate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds a loading GifImage in myGrid spanning 3 rows and 2 columns from column 0. The
        /// second SetRow call moves it to row 2, replacing row 0.
        /// </summary>
        private GifImage GenerateGif()
        {
            GifImage gifimg = new GifImage();
            try
            {
                Grid.SetRow(gifimg, 0);
                Grid.SetColumn(gifimg, 0);
                Grid.SetRowSpan(gifimg, 3);
                Grid.SetColumnSpan(gifimg, 2);
                gifimg.Style = (Style)Func.GetResource("LoadingIndicator");
                string path = Prop.AppDictionariesRPath;
                // A siteoforigin pack URI resolves relative to the folder the application was
                // launched from, not to embedded resources.
                gifimg.GifSource = "pack://siteoforigin:,,,/" + path + @"Images/loading.gif";

                Grid.SetRow(gifimg, 2);
                myGrid.Children.Add(gifimg);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return gifimg;
        }

        /// <summary>
        /// Queries the API synchronously on the calling thread, which can be the connect thread,
        /// then queues two Dispatcher operations. The Normal-priority one clears the tree for a
        /// root request, shows the indicator and disables the tree. The ContextIdle one has lower
        /// priority, so it runs afterwards; it parses the reply and adds nodes. The reply is
        /// pipe-separated "id,name" pairs, so "A,Alpha|B,Beta" yields the ids A and B.
        /// </summary>
        private void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            try
            {
                string return_values = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                Trace.WriteLine(return_values);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // An empty param1 means a root request, which replaces the whole tree.
                    if (param1 == "")
                    {
                        treeView.Items.Clear();
                        // Clearing the current node makes root children get their bare id as their
                        // Tag path.
                        m_treeViewItem = null;
                    }

                    DownloadIndicator1.Visibility = System.Windows.Visibility.Visible;
                    treeView.IsEnabled = false;
                }));
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        // An empty reply adds no nodes but still hides the indicator and
                        // re-enables the tree.
                        if (return_values != "")
                        {
                            string[] pairs = return_values.Split('|');
                            for (int i = 0; i < pairs.Length; i++)
                            {
                                // Each pair must contain a comma. Otherwise the catch below logs
                                // the exception, and the rest of the pairs, the indicator reset
                                // and the re-enabling of the tree are skipped.
                                string childId = pairs[i].Split(',')[0];
                                string childName = pairs[i].Split(',')[1];

                                //---檢查父層
                                string request_string = "";
                                if (m_treeViewItem != null)
                                {
                                    // The Tag accumulates the comma-joined path from the root. For
                                    // example, parent Tag "FUT,TC" plus childId "X" gives "FUT,TC,X".
                                    // GetChildItem splits this path back into params.
                                    request_string = m_treeViewItem.Tag.ToString() + "," + childId;
                                }
                                else { request_string = childId; }

                                // Each root child gets a placeholder child, so it shows an
                                // expander before its own children are fetched.
                                if (param1 == "")
                                {
                                    #region TreeView Function

                                    TreeViewItem new_item = new TreeViewItem();
                                    new_item.Header = childName;
                                    new_item.Tag = request_string;
                                    // A child with an empty Tag marks the level as not yet
                                    // fetched; GetChildItem tests Items[0].Tag for "" to decide
                                    // whether to request it.
                                    TreeViewItem placeholderItem = new TreeViewItem();
                                    placeholderItem.Tag = "";
                                    placeholderItem.Header = "";
                                    new_item.Items.Add(placeholderItem);
                                    treeView.Items.Add(new_item);
                                    #endregion
                                }
                                else
                                {
                                    // bfounditem true makes a branch that gets a placeholder.
                                    // False makes a leaf whose Tag becomes the bare childId, which
                                    // is the key returned when it is selected. bshowallvalue adds
                                    // one extra "ALL" node to the parent.
                                    bool bfounditem = true;
                                    bool bshowallvalue = false;
                                    // The tests match substrings of the whole path and run in this
                                    // order: OPT, then FUT, then STK. An OPT path becomes a leaf
                                    // at the fifth parameter and a FUT path at the third. Under
                                    // STK, only ids containing "TC.S." become leaves.
                                    if (request_string.ToUpper().Contains("OPT"))
                                    {
                                        if (param5 != "")
                                        {
                                            //----Opt item                               
                                            bfounditem = false;
                                            // Only for the first child (i == 0), and only when the
                                            // path is not under a ",HOT" node, so each non-HOT
                                            // level gets at most one ALL entry.
                                            if (!request_string.ToUpper().Contains(",HOT") && i == 0)
                                            {
                                                bshowallvalue = true;
                                            }
                                            request_string = childId;
                                        }
                                    }
                                    else if (request_string.ToUpper().Contains("FUT"))
                                    {
                                        if (param3 != "")
                                        {
                                            //--Fut与Opt状态相同
                                            bfounditem = false;
                                            if (!request_string.ToUpper().Contains(",HOT") && i == 0)
                                            {
                                                bshowallvalue = true;
                                            }
                                            request_string = childId;
                                        }
                                    }
                                    else if (request_string.ToUpper().Contains("STK"))
                                    {
                                        if (childId.ToUpper().Contains("TC.S."))
                                        {
                                            bfounditem = false;
                                            request_string = childId;
                                        }
                                        else { bfounditem = true; }
                                    }
                                    if (bshowallvalue)
                                    {
                                        TreeViewItem new_item = new TreeViewItem();
                                        if (m_treeViewItem != null)
                                        {
                                            // For a "C" or "P" node, the label joins the headers
                                            // of the grandparent, the parent and the node. For
                                            // example, "AB", "12" and "C" give "AB12C", and with
                                            // the default resource text this becomes "AB12C ALL".
                                            if (m_treeViewItem.Header.ToString().ToUpper() == "C" || m_treeViewItem.Header.ToString().ToUpper() == "P")
                                            {
                                                string name = "";
                                                name = m_treeViewItem.Header.ToString();
                                                TreeViewItem parent_item2 = m_treeViewItem.Parent as TreeViewItem;
                                                if (parent_item2 != null)
                                                {
                                                    name = parent_item2.Header.ToString() + name;
                                                    TreeViewItem parent_item1 = parent_item2.Parent as TreeViewItem;
                                                    if (parent_item1 != null)
                                                    {
                                                        name = parent_item1.Header.ToString() + name;
                                                    }
                                                }

                                                new_item.Header = Func.GetResource("APPM.k3704", "[NAME] ALL").ToString().Replace("[NAME]", name);
                                            }
                                            else
                                            {
                                                new_item.Header = Func.GetResource("APPM.k3704", "[NAME] ALL").ToString().Replace("[NAME]", m_treeViewItem.Header.ToString());
                                            }
                                            // The ALL node's Tag is childId without its last dot
                                            // segment, so "A.B.C" gives "A.B". An id with no dot
                                            // gives an empty Tag, and that ALL node cannot then be
                                            // confirmed.
                                            string return_string = "";
                                            string[] strs = childId.Split('.');
                                            for (int k = 0; k < strs.Length - 1; k++)
                                            {
                                                if (return_string != "") { return_string += "."; }
                                                return_string += strs[k];
                                            }
                                            new_item.Tag = return_string;
                                            // The ALL node has no children, so GetChildItem treats
                                            // it as a leaf and takes its Tag as the key.
                                            m_treeViewItem.Items.Add(new_item);
                                        }
                                    }
                                    TreeViewItem item = new TreeViewItem();
                                    item.Header = childName;
                                    item.Tag = request_string;
                                    // Only nodes below the root get this handler. A double-click
                                    // confirms the selection that the preceding click already set.
                                    item.MouseDoubleClick += item_MouseDoubleClick;
                                    if (bfounditem)
                                    {
                                        TreeViewItem placeholderItem = new TreeViewItem();
                                        placeholderItem.Tag = "";
                                        placeholderItem.Header = "";
                                        item.Items.Add(placeholderItem);
                                    }
                                    // Non-root replies require m_treeViewItem, which the selection
                                    // handler or Expander_Click sets just before GetChildItem
                                    // runs.
                                    m_treeViewItem.Items.Add(item);
                                }
                            }
                        }

                        // Reached after all pairs are added, ending the loading state that the
                        // Normal-priority operation started.
                        DownloadIndicator1.Visibility = System.Windows.Visibility.Hidden;
                        treeView.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// A double-click on a branch does nothing, because selecting the branch cleared select_key
        /// and select_name in GetChildItem.
        /// </summary>
        void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (select_key != "" && select_name != "")
                {
                    btn_ok_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// The handler detaches itself while GetChildItem removes placeholder children, so
        /// selection changes raised by that rebuild do not re-enter it. It attaches itself again at
        /// the end.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                m_treeViewItem = null;
                treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
                TreeViewItem item = treeView.SelectedItem as TreeViewItem;
                if (item != null)
                {
                    m_treeViewItem = item;
                    if (item.Tag != null)
                    {
                        GetChildItem(item);
                    }
                }
                treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles three cases. A node whose first child is a placeholder has it removed, clears
        /// the selection and fetches its children. A node whose children are already loaded only
        /// clears the selection. A node with no children is a leaf: its Tag and Header become
        /// select_key and select_name, for example Tag "A.B" and Header "Alpha".
        /// </summary>
        void GetChildItem(TreeViewItem tvItem)
        {
            try
            {
                if (tvItem != null)
                {
                    if (tvItem.Tag != null)
                    {
                        string request_string = tvItem.Tag.ToString();
                        bool genrateitem = true;
                        // 1. If not double clicked previously : Lazy Load
                        if (tvItem.Items.Count > 0)
                        {
                            //----判斷item內子字串是否為""
                            if ((tvItem.Items[0] as TreeViewItem).Tag.ToString() != "")
                            {
                                genrateitem = false;
                            }
                            else
                            {
                                tvItem.Items.Clear();
                            }


                            // Choosing any branch drops the previous choice, which disables OK
                            // below.
                            select_key = "";
                            select_name = "";
                        }
                        else
                        {
                            genrateitem = false;
                            //--Return symbol and product name.
                            select_key = tvItem.Tag.ToString();
                            select_name = tvItem.Header.ToString();
                        }

                        if (select_key != "" && select_name != "")
                        {
                            btn_ok.IsEnabled = true;
                        }
                        else
                        {
                            btn_ok.IsEnabled = false;
                        }

                        // Leaves never fetch, because genrateitem is false. Empty Tags, as on a
                        // placeholder or a dotless ALL node, are skipped as well.
                        if (request_string != null && request_string != "")
                        {
                            //--Get symbol classfication
                            if (genrateitem)
                            {
                                // The path is split into parameters in order, so "A,B,C" gives
                                // param1 "A", param2 "B" and param3 "C", with the rest left empty.
                                // A path of six or more parts matches no branch, so every
                                // parameter stays "" and the call reloads the whole root.
                                string[] strs = request_string.Split(',');
                                string param1 = "";
                                string param2 = "";
                                string param3 = "";
                                string param4 = "";
                                string param5 = "";
                                if (strs.Length <= 1)
                                {
                                    param1 = strs[0];
                                }
                                else if (strs.Length <= 2)
                                {
                                    param1 = strs[0];
                                    param2 = strs[1];
                                }
                                else if (strs.Length <= 3)
                                {
                                    param1 = strs[0];
                                    param2 = strs[1];
                                    param3 = strs[2];
                                }
                                else if (strs.Length <= 4)
                                {
                                    param1 = strs[0];
                                    param2 = strs[1];
                                    param3 = strs[2];
                                    param4 = strs[3];
                                }
                                else if (strs.Length <= 5)
                                {
                                    param1 = strs[0];
                                    param2 = strs[1];
                                    param3 = strs[2];
                                    param4 = strs[3];
                                    param5 = strs[4];
                                }
                                GetSymbolClassification(param1, param2, param3, param4, param5);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles the expander toggle inside a node's template, where TemplatedParent is the
        /// owning TreeViewItem. Expanding loads that node's children and selects it. Collapsing
        /// makes the tree's current selection the target node again.
        /// </summary>
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_treeViewItem = null;
                ToggleButton btn = sender as ToggleButton;
                treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
                if (btn.IsChecked == true)
                {
                    TreeViewItem item_tmp = btn.TemplatedParent as TreeViewItem;
                    if (item_tmp != null)
                    {
                        //--Selected item
                        m_treeViewItem = item_tmp;
                        if (item_tmp.Tag != null)
                        {
                            GetChildItem(item_tmp);
                        }
                        // Selection is set while the change handler is detached, so GetChildItem
                        // is not run a second time for the same node.
                        m_treeViewItem.IsSelected = true;
                    }
                }
                else
                {
                    //--Selected item
                    m_treeViewItem = treeView.SelectedItem as TreeViewItem;
                    m_treeViewItem.IsSelected = true;
                }
                treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.StackTrace });
            }
        }

        #endregion

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = new Nullable<bool>(false);
            }
        }

        #region AutoComplete Box
        /// <summary>
        /// Selects all text in the box's inner TextBox named "Text", so the next keystrokes replace
        /// the previous search.
        /// </summary>
        private void Text_Contract_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AutoCompleteBox autoCompleteBox = sender as AutoCompleteBox;
                if (autoCompleteBox != null)
                {
                    TextBox autoCompleteBoxTextBox = FindVisualChildNamed<TextBox>(autoCompleteBox, "Text");
                    if (autoCompleteBoxTextBox != null)
                    {
                        autoCompleteBoxTextBox.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void Text_Contract_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                AutoCompleteBox autoCompleteBox = sender as AutoCompleteBox;
                if (autoCompleteBox != null)
                {
                    TextBox autoCompleteBoxTextBox = FindVisualChildNamed<TextBox>(autoCompleteBox, "Text");
                    if (autoCompleteBoxTextBox != null)
                    {
                        autoCompleteBoxTextBox.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows the textEmpty placeholder only while the box is empty.
        /// </summary>
        private void Text_Contract_TextChanged(object sender, RoutedEventArgs e)
        {
            if (Text_Contract.Text == string.Empty)
            {
                textEmpty.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                textEmpty.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Fills symbolList synchronously from the API for the typed text.
        /// </summary>
        private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {
            this.DoSymbolLookup(Text_Contract.Text);
        }

        /// <summary>
        /// Picking an item from the drop-down confirms it at once. Closing with no item selected
        /// leaves the current choice untouched.
        /// </summary>
        private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            try
            {
                if (Text_Contract.SelectedItem == null)
                    return;

                SymbolLookupData symbolData = Text_Contract.SelectedItem as SymbolLookupData;
                strSymbolName = symbolData.Name;

                select_key = symbolData.ID;
                select_name = symbolData.Name;

                btn_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Text_Contract_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void Text_Contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter runs a fresh lookup and confirms the first result. For ".HOT" text,
                // DoSymbolLookup has already confirmed, so the check below skips a second post.
                // When the lookup finds nothing, the clear is queued on the Dispatcher, so the
                // count can still hold the earlier results.
                if (e.Key == Key.Return)
                {
                    string strText = Text_Contract.Text;
                    symbolList.Clear();
                    this.DoSymbolLookup(strText);

                    //--修正輸入關鍵字模式以Enter鍵選取預設的第一筆商品
                    if (symbolList.Count > 0 && !strText.Contains(".HOT"))
                    {
                        select_key = symbolList[0].ID;
                        select_name = symbolList[0].Name;

                        btn_ok_Click(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void Text_Contract_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Registers a handler for one outside click each time the box is pressed; the
                // handler removes itself when it runs.
                Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, OnMouseDownOutsideElement);
                AutoCompleteBox autoCompleteBox = sender as AutoCompleteBox;
                if (autoCompleteBox != null)
                {
                    TextBox autoCompleteBoxTextBox = FindVisualChildNamed<TextBox>(autoCompleteBox, "Text");
                    if (autoCompleteBoxTextBox != null)
                    {
                        autoCompleteBoxTextBox.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Text containing ".HOT" is taken as an exact symbol. Its name comes from
        /// Util.GetSymbolName, or the text itself if that is empty, and it is confirmed at once
        /// unless it starts with "TC.F2", which leaves the list empty. Other non-empty text is sent
        /// to SymbolLookup. Each result is "id,name"; entries without a comma, and ids starting
        /// with "TC.F2", are skipped. Empty text never queries and just clears the list.
        /// </summary>
        public void DoSymbolLookup(string symbol)
        {
            try
            {
                if (symbol.Contains(".HOT"))
                {
                    symbolList.Clear();
                    // This local hides the strSymbolName field, so the field is not changed here.
                    string strSymbolName = TCoreAPI.Util.GetSymbolName(symbol);
                    if (strSymbolName == string.Empty)
                        strSymbolName = symbol;

                    //--Exclude F2-TC.23*
                    if (symbol.StartsWith("TC.F2"))
                    {
                        return;
                    }

                    SymbolLookupData data = new SymbolLookupData(symbol, strSymbolName);
                    symbolList.Add(data);

                    //--保存選取資料 , 並回傳
                    select_key = data.ID;
                    select_name = data.Name;
                    btn_ok_Click(null, null);
                }
                else
                {
                    List<string> list = null;
                    if (symbol != "")
                    {
                        list = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol);
                    }

                    // reset symbol list
                    if (list == null || list.Count() == 0 || (list[0]).ToLower().Contains("(null)"))
                    {
                        //--Marshal the list update on the UI thread
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                symbolList.Clear();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                    }
                    else
                    {
                        try
                        {
                            // reset symbol list
                            symbolList.Clear();
                            // The list is refilled synchronously, so callers such as the Enter
                            // handler see the new items right after this call returns.
                            for (int i = 0; i < list.Count && i < listResultCount; i++)
                            {
                                if (list[i].Split(',').Length > 1)
                                {
                                    string[] ss = list[i].Split(',');
                                    string sym = ss[0];
                                    string name = ss[1];
                                    //--Exclude F2-TC.23*
                                    if (!sym.StartsWith("TC.F2"))
                                    {
                                        SymbolLookupData data = new SymbolLookupData(sym, name);
                                        symbolList.Add(data);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A depth-first search of the visual tree that returns the first descendant of the
        /// requested type with the given Name. Any exception during the search makes it return
        /// null.
        /// </summary>
        private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName)
           where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if ((child != null) && (child is childItem) && (((TextBox)child).Name == theName))
                    {
                        return (childItem)child;
                    }
                    else
                    {
                        childItem childOfChild = FindVisualChildNamed<childItem>(child, theName);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// On the first mouse press outside the captured element, it removes itself and moves
        /// logical focus to the nearest focusable ancestor of Text_Contract, taking focus out of
        /// the box. If no ancestor is focusable, focusableParent ends as null and the scope's
        /// focused element is cleared.
        /// </summary>
        private void OnMouseDownOutsideElement(object sender, MouseButtonEventArgs e)
        {
            Trace.WriteLine("OnMouseDownOutsideElement");
            try
            {
                Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(this, OnMouseDownOutsideElement);
                FrameworkElement focusableParent = (FrameworkElement)Text_Contract.Parent;

                while (focusableParent != null)
                {
                    if ((focusableParent != null) && (focusableParent.Focusable)) break;
                    focusableParent = (FrameworkElement)focusableParent.Parent;
                }
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(Text_Contract), focusableParent);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion
    }
}
