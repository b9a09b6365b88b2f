/*
 * Edits one investment group stored as a section of InvestGroupSetting.ini under the app root,
 * with a Description, a ';'-terminated list of account keys and a ';'-terminated list of product
 * paths. Reload reads the section named by group_name (empty means a new group) into accountlist
 * and productlist. The two loaders then build check-box trees from those lists: accounts come from
 * the trade-account table, products from up to three levels of quote classifications. The product
 * tree is built only after the shared static QuoteAPI, connected on a worker thread at first load,
 * reports its classifications ready. Btn_ok_Click turns the checked nodes back into strings and
 * writes the section, and OK, Cancel, the close button and Escape all reset group_name and hide
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using I4Framework;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Data;




using ICSharpCode.AvalonEdit;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Web;
using System.Security.Cryptography;
using LogStatus = I4Framework.Define.LogStatus;

namespace APPManager
{
    public partial class InvestGroupModifyWindow : Window
    {
        /// <summary>
        /// Shared by every instance of the window. ConnectQuoteAPI assigns it once Connect has
        /// returned, and load_product reads it.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Static, so once any instance has seen the classifications update, later windows build
        /// the product tree straight away instead of waiting for the event.
        /// </summary>
        private static bool symbolClassisifationsReady;
        /// <summary>
        /// Name of the INI section being edited; empty means a new group. The caller sets it before
        /// the window loads, and it is cleared whenever the window is left through OK, Cancel, the
        /// close button or Escape.
        /// </summary>
        public string group_name = "";
        private string SymbolClassifications = "";
        /// <summary>
        /// Product paths of the loaded group as 'level1,level2,level3', with empty trailing levels
        /// for shallower nodes, e.g. 'A,B,' for a second-level node without children. They
        /// pre-check the product tree.
        /// </summary>
        private List<string> productlist = new List<string>();
        /// <summary>
        /// Account keys of the loaded group in the form 'brokerName-account'. They are matched
        /// against the Ids of the account tree nodes.
        /// </summary>
        private List<string> accountlist = new List<string>();
        /// <summary>
        /// Section names found in the INI file. Btn_ok_Click uses them to refuse a key that already
        /// names another group.
        /// </summary>
        private List<string> sectionlist = new List<string>();
        /// <summary>
        /// tvm1 backs the product tab and tvm2 the account tab, through the DataContext assignments
        /// below.
        /// </summary>
        private TreeViewerModel tvm1 = new TreeViewerModel();
        private TreeViewerModel tvm2 = new TreeViewerModel();
        /// <summary>
        /// Top-level classification passed as the first argument of every GetSymbolClassifications
        /// call.
        /// </summary>
        string param1 = "Portfolio";
        public InvestGroupModifyWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }
            tab_product.DataContext = tvm1;
            tab_account.DataContext = tvm2;
            // Hooks the custom close button and title-bar drag; each part is hooked only if the
            // current template supplies it.
            OnApplyTemplate();
            Loaded += InvestGroupModifyWindow_Loaded;
            Closing += InvestGroupModifyWindow_Closing;
            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;
            // treeView2 takes its item container style from the 'tvistyletrue' resource it can
            // reach.
            var style = treeView2.FindResource("tvistyletrue") as Style;
            treeView2.ItemContainerStyle = style;
        }


        /// <summary>
        /// Cancels the close and hides instead, so the window object and its trees survive the
        /// system close. group_name is not reset on this path.
        /// </summary>
        private void InvestGroupModifyWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }
        private void InvestGroupModifyWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // A connection thread is started only while the shared API is still null, so the UI
            // does not wait on Connect. Reload runs at once, so the product tree stays empty until
            // the classification update arrives.
            if (QuoteAPI == null)
            {
                var thread = new Thread(new ThreadStart(ConnectQuoteAPI));
                thread.Start();
            }
            Reload();
        }
        public void Reload()
        {
            var myIniFile = Prop.AppRootPath + "InvestGroupSetting.ini";
            // Section names are collected before the branch, so the duplicate-name check in
            // Btn_ok_Click sees every existing group. A null result leaves the list unchanged.
            string[] myini_all_sections = Common.ReadSections(myIniFile);
            if (myini_all_sections != null)
            {
                for (int i = 0; i < myini_all_sections.Length; i++)
                {
                    sectionlist.Add(myini_all_sections[i]);
                }
            }
            // A new group starts with nothing checked, so both lists are only emptied before the
            // trees are built.
            if (group_name == "")
            {
                accountlist.Clear();
                productlist.Clear();

                load_trade_account();
                load_product();
            }
            else
            {
                accountlist.Clear();
                productlist.Clear();

                textbox_key.Text = group_name;
                if (File.Exists(myIniFile))
                {
                    textbox_description.Text = Common.ReadValue(group_name, "Description", myIniFile, "");
                    // Values are stored as 'k1;k2;', which splits into 'k1', 'k2' and ''. The loop
                    // therefore stops one short to skip the piece after the last ';', and empty
                    // pieces between separators are dropped.
                    var accounts = Common.ReadValue(group_name, "Account", myIniFile, "").Split(';');
                    for (int i = 0; i < accounts.Length - 1; i++)
                    {
                        if (accounts[i] != "")
                            accountlist.Add(accounts[i]);
                    }
                    // Products use the same ';'-terminated form; e.g. 'A,B,C;A,D,;' yields 'A,B,C'
                    // and 'A,D,'.
                    var products = Common.ReadValue(group_name, "Product", myIniFile, "").Split(';');
                    for (int i = 0; i < products.Length - 1; i++)
                    {
                        if (products[i] != "")
                            productlist.Add(products[i]);
                    }
                }
                // The trees are built after the lists are filled because each node takes its
                // initial check state from them.
                load_trade_account();
                load_product();
            }
        }
        /// <summary>
        /// Rebuilds the account tree from SystemManager.TradeAccount.hash_trade_account, whose
        /// values are lists of comma-separated records read as account, name, exchangeNo, except1
        /// and brokerId. A record with fewer than five fields throws here.
        /// </summary>
        private void load_trade_account()
        {
            List<string> comborecordBrokergroup = new List<string>();
            tvm2.Trees.Clear();
            foreach (string barkerid in APPManager.SystemManager.TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
            {
                foreach (string tradeaccountstr in ((List<string>)SystemManager.TradeAccount.hash_trade_account[barkerid]).ToList())
                {
                    string[] tradeaccountstrs = tradeaccountstr.Split(',');
                    string account = tradeaccountstrs[0];
                    string name = tradeaccountstrs[1];
                    string exchangeNo =
                    tradeaccountstrs[2];
                    string except1 =
                    tradeaccountstrs[3];
                    string brokerId =
                    tradeaccountstrs[4];
                    // The broker id is mapped to its broker group name, which forms the node Id
                    // 'brokerName-account' stored in the Account key. E.g. group 'G1', account
                    // '123' and name 'N' give a node shown as '123 (N)' with Id 'G1-123'.
                    string brokerName = MainContent.TradeAccountAPI.GetBrokerGroup(brokerId);
                    var tkey = brokerName + "-" + account;
                    // A key reached from several outer entries or records is added only once, and
                    // the first record's name is the one shown.
                    if (!comborecordBrokergroup.Contains(tkey))
                    {
                        comborecordBrokergroup.Add(tkey);
                        var treenotes = new Treenotes();
                        treenotes.Id = brokerName + "-" + account;
                        treenotes.Name = account + " (" + name + ")";
                        if (accountlist.Contains(brokerName + "-" + account))
                        {
                            treenotes.IsChecked = true;
                        }
                        tvm2.Trees.Add(treenotes);
                    }
                }
                tab_account.Content = treeView;
            }
           
        }

        /// <summary>
        /// Builds the product tree from up to three levels of classifications under param1; each
        /// reply is a '|'-separated list of 'id,name' entries. It does nothing until
        /// symbolClassisifationsReady is set. The build is posted to this window's dispatcher
        /// because the method is also reached from the quote callback and from ConnectQuoteAPI's
        /// worker thread, while tvm1.Trees is bound to the UI.
        /// </summary>
        void load_product()
        {
            if (symbolClassisifationsReady)
            {
                string topLevelReply = "";
                // The tree is cleared inside the posted work, so each call replaces the nodes
                // instead of appending to them.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                {tvm1.Trees.Clear();
                    topLevelReply = QuoteAPI.GetSymbolClassifications(param1, "", "", "", "");
                    // An empty top-level reply leaves the tree empty.
                    if (topLevelReply != "")
                    {

                        var L2 = topLevelReply.Split('|');
                        for (int i = 0; i < L2.Length; i++)
                        {
                            // Every entry must contain a comma, with field 0 as the Id and field 1
                            // as the Name; e.g. 'X,Foo' makes a node with Id X shown as Foo.
                            Treenotes treenotes = new Treenotes() { Name = L2[i].Split(',')[1], Id = L2[i].Split(',')[0] };
                            tvm1.Trees.Add(treenotes);
                            {
                                bool ischeckchild = true;
                                // Asks for the children of this top-level Id. An empty reply makes
                                // the node a leaf, checked when productlist holds 'id,,'.
                                var res = QuoteAPI.GetSymbolClassifications(param1, L2[i].Split(',')[0], "", "", "");
                                if (res == "")
                                {
                                    if (productlist.Contains(L2[i].Split(',')[0] + ",,"))
                                    {
                                        treenotes.IsChecked = true;
                                    }
                                }
                                else
                                {
                                    var L3 = res.Split('|');
                                    for (int j = 0; j < L3.Length; j++)
                                    {
                                        Treenotes tn1 = new Treenotes() { Name = L3[j].Split(',')[1], Id = L3[j].Split(',')[0] };
                                        tn1.Parent = treenotes;
                                        treenotes.Children.Add(tn1);
                                        {
                                            bool ischeckchild2 = true;
                                            // The third level is requested with both parent Ids. A
                                            // second-level node without children is checked when
                                            // productlist holds 'top,second,'.
                                            var res2 = QuoteAPI.GetSymbolClassifications(param1, L2[i].Split(',')[0], L3[j].Split(',')[0], "", "");
                                            if (res2 == "")
                                            {
                                                if (productlist.Contains(L2[i].Split(',')[0] + "," + L3[j].Split(',')[0] + ","))
                                                {
                                                    tn1.IsChecked = true;
                                                }
                                            }
                                            else
                                            {
                                                var L4 = res2.Split('|');
                                                for (int k = 0; k < L4.Length; k++)
                                                {
                                                    Treenotes tn2 = new Treenotes() { Name = L4[k].Split(',')[1], Id = L4[k].Split(',')[0] };
                                                    // Parent is set before IsChecked so that the
                                                    // setter's upward check can run. A checked leaf also
                                                    // expands both ancestors so it is visible. E.g.
                                                    // productlist entry 'A,B,C' checks leaf C under B
                                                    // under A.
                                                    tn2.Parent = tn1;
                                                    if (productlist.Contains(L2[i].Split(',')[0] + "," + L3[j].Split(',')[0] + "," + L4[k].Split(',')[0]))
                                                    {
                                                        tn2.IsChecked = true;
                                                        treenotes.IsExpanded = true;
                                                        tn1.IsExpanded = true;
                                                    }
                                                    // ischeckchild2 stays true only if every leaf of tn1
                                                    // is checked.
                                                    ischeckchild2 = ischeckchild2 && tn2.IsChecked;
                                                    tn1.Children.Add(tn2);
                                                }
                                                // Sets tn1 from its leaves once all of them are
                                                // added. While they were being added, the setter's
                                                // upward propagation saw only a partial child list,
                                                // so tn1's earlier state is overridden here.
                                                tn1.IsChecked = ischeckchild2;
                                            }
                                        }
                                        treenotes.IsExpanded = tn1.IsChecked;
                                        ischeckchild = ischeckchild && tn1.IsChecked;
                                    }
                                    // A top node is checked only when each of its second-level
                                    // nodes is; e.g. children checked and unchecked give false.
                                    treenotes.IsChecked = ischeckchild;
                                }
                            }
                        }
                    }

                 }));
            }

           
        }


        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < treeView2.Items.Count; ++i)
            {
                var treeview1 = treeView2.Items[i] as TreeViewItem;
                var checkBox_parent = treeview1.Header as CheckBox;
                for (int j = 0; j < treeview1.Items.Count; ++j)
                {
                    var treeview2 = treeview1.Items[j] as TreeViewItem;
                    var checkBox_parent2 = treeview1.Header as CheckBox;
                    if (checkBox_parent.IsChecked == true)
                    {
                        checkBox_parent2.IsChecked = true;
                    }
                    if (checkBox_parent2.IsChecked == true)
                    {
                        for (int k = 0; k < treeview2.Items.Count; ++k)
                        {
                            var item = treeview2.Items[k];
                            var header = treeview2.Header;
                        }
                    }
                }
            }
        }

        private void checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            

        }
        /// <summary>
        /// Sets the shared ready flag and rebuilds the product tree. Any exception is logged rather
        /// than passed back to the caller, which may be the quote API's event or the connection
        /// thread.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
                symbolClassisifationsReady = true;
                load_product();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);
        }
        /// <summary>
        /// Gets and connects the quote API of the product tree, hooks this window's handlers and
        /// asks for the portfolio classifications; a reply already there marks them ready at once.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                TCQuoteAPIEx api = TCoreAPI.Quote.GetQuoteAPI();
                // The handlers are attached before Connect, so an update raised during or right
                // after connecting reaches this window.
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                TCoreAPI.Quote.Connect(api, 0);
                // QuoteAPI is assigned only after Connect returns. If anything throws, it stays
                // null and a later Loaded starts another attempt.
                QuoteAPI = api;
                if (QuoteAPI.GetSymbolClassifications(param1, "", "", "", "") != "") QuoteAPI_OnSymbolClassificationsUpdate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Leaves the INI file untouched.
        /// </summary>
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            group_name = "";
            Hide();
        }
        /// <summary>
        /// Validates the key, then writes Description, Account and Product under it, moving the
        /// section when the name changed.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // The lists are cleared because from here on only the trees' check states count;
            // Reload fills them again.
            productlist.Clear();
            accountlist.Clear();

            var myIniFile = Prop.AppRootPath + "InvestGroupSetting.ini";
            var key = textbox_key.Text;
            // A blank or whitespace key shows dialog 58 and returns without writing.
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrEmpty(key))
            {
                var dw = new DialogWindow(58, true, "", "", true);
                // If setting the owner throws, the dialog is shown on its own: centered, in the
                // taskbar, topmost and titled with the login-window title plus the culture
                // postfix. Otherwise it is centered only when MainWindowPostfix is '4'.
                try
                {
                    dw.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                catch (Exception ex)
                {
                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dw.ShowInTaskbar = true;
                    dw.Title = (Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                    dw.Topmost = true;
                }
                dw.ShowDialog();
                return;
            }
            // A key that names another existing section is refused with dialog 59. Keeping the
            // same name while editing passes.
            if (sectionlist.Contains(key) && group_name != key)
            {
                var dw = new DialogWindow(59, true, "", "", true);
                try
                {
                    dw.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                catch (Exception ex)
                {
                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dw.ShowInTaskbar = true;
                    dw.Title = (Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                    dw.Topmost = true;
                }
                dw.ShowDialog();
                return;
            }
            var savedProduct = group_name != "" ? Common.ReadValue(group_name, "Product", myIniFile, "") : "";
            // When the key differs from the loaded group, the old section is written with a null
            // key and value, which in the Win32 profile API removes the whole section. The group
            // is then rewritten under the new key.
            if (group_name!=key)
                Common.WritePrivateProfileString(group_name, null, null, myIniFile);

            // Each checked account node adds its Id and ';', e.g. 'G1-123;G2-456;'.
            var Account = "";
            for (int i = 0; i < tvm2.Trees.Count; ++i)
            {
                var trades1 = tvm2.Trees[i];
                if (trades1.IsChecked)
                {
                    Account += trades1.Id + ";";
                }
            }
            // Each checked leaf adds 'top,second,leaf;'. E.g. A > B > C checked gives 'A,B,C;',
            // which matches the form Reload and load_product read back.
            var Product = "";
            for (int i = 0; i < tvm1.Trees.Count; ++i)
            {
                var trades1 = tvm1.Trees[i];
                for (int j = 0; j < trades1.Children.Count; ++j)
                {
                    var trades2 = trades1.Children[j];
                    for (int k = 0; k < trades2.Children.Count; ++k)
                    {
                        var trades3 = trades2.Children[k];
                        if (trades3.IsChecked)
                        {
                            Product += trades1.Id + "," + trades2.Id + "," + trades3.Id + ";";
                        }
                    }
                    // A second-level node with no leaves is written by itself as 'top,second,;'.
                    if (trades2.Children.Count == 0 && trades2.IsChecked)
                    {
                        Product += trades1.Id + "," + trades2.Id + ",;";
                    }

                }
                // A top-level node with no children is written as 'top,,;'.
                if (trades1.Children.Count == 0 && trades1.IsChecked)
                {
                    Product += trades1.Id + ",,;";
                }
            }
            // When no product tree exists, for example because the classifications were not ready,
            // the saved value is kept rather than cleared.
            if (tvm1.Trees.Count == 0)
                Product = savedProduct;
            // Written under the new key; a section that did not exist is created.
            Common.WritePrivateProfileString(key, "Description", textbox_description.Text, myIniFile);
            Common.WritePrivateProfileString(key, "Account", Account, myIniFile);
            Common.WritePrivateProfileString(key, "Product", Product, myIniFile);
            group_name = "";
            Hide();

        }
        #region 自定義視窗邊框
        /// <summary>
        /// Hooks the custom chrome: PART_Close hides the window and PART_TITLEBAR drags it. A part
        /// the template lacks is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button closebtn = GetTemplateChild("PART_Close") as Button;
            if (closebtn != null)
                closebtn.Click += new RoutedEventHandler(btn_close_Click);

            Border border = GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
                border.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }


        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            group_name = "";
            Hide();
        }
        // 拖曳視窗
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }



        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                group_name = "";
                Hide();
            }
        }
        #endregion
    }

    /// <summary>
    /// Node of a check-box tree, used by both tabs. Its IsChecked setter keeps parents and children
    /// consistent, which requires Parent to be set for propagation upward.
    /// </summary>
    public class Treenotes : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<Treenotes> _children = new ObservableCollection<Treenotes>();
        private string _id;
        private string _name;
        private bool _isChecked;
        private bool _IsExpanded;
        private Treenotes _parent;

        public string Id { get { return _id; } set { _id = value; NotifyPropertyChanged("ID"); } }
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name") ; } }
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Assigning the current value does nothing, which ends the mutual recursion
                // between parent and child setters.
                if (value != _isChecked)
                {
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");
                    if (_isChecked)
                    {
                        // Checking cascades down through each child's own setter, so the whole
                        // subtree becomes checked.
                        foreach (var child in Children)
                        {
                            child.IsChecked = true;
                        }
                        // If every sibling is now checked, the parent is checked too, and this
                        // repeats upward as far as it holds.
                        if (Parent != null)
                        {
                            bool pcheck = true;
                            foreach (var child in Parent.Children)
                            {
                                pcheck = pcheck && child.IsChecked;
                            }
                            if (pcheck)
                            {
                                Parent.IsChecked = true;
                            }
                        }
                    }
                    else
                    {
                        // Unchecking always unchecks the parent, whose own setter then finds that
                        // not all its children are checked and leaves the siblings alone. E.g.
                        // with P over checked a and b, unchecking a clears P while b stays
                        // checked.
                        if (Parent != null)
                        {
                            Parent.IsChecked = false;
                        }
                        // Children are cleared only if all of them are still checked, as when a
                        // fully checked node is unchecked. A node unchecked because one of its
                        // children was cleared keeps its other children.
                        bool check = true;
                        foreach (var child in Children)
                        {
                            check = check && child.IsChecked;
                        }
                        if (check)
                        {
                            foreach (var child in Children)
                            {
                                child.IsChecked = false;
                            }

                        }
                    }
                }
            }
        }

        public Treenotes Parent { get { return _parent; } set { _parent = value; } }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }
        /// <summary>
        /// Returns this node, if checked, followed by every checked descendant in depth-first
        /// order.
        /// </summary>
        public ObservableCollection<Treenotes> GetCheckedNote()
        {
            ObservableCollection<Treenotes> Checked = new ObservableCollection<Treenotes>();
            if (IsChecked)
            {
                Checked.Add(this);
            }
            foreach (Treenotes child in Children)
            {
                foreach (Treenotes c in child.GetCheckedNote())
                {
                    Checked.Add(c);
                }
            }
            return Checked;
        }

        public ObservableCollection<Treenotes> Children { get { return _children; } set { _children = value; } }

        public void SetChildrenChecked(bool isChecked)
        {
            foreach (var child in Children)
            {
                child.IsChecked = IsChecked;
                child.SetChildrenChecked(IsChecked);
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


    }

    /// <summary>
    /// Root collection of a tree bound to a tab, with a master check and a flat list of checked
    /// nodes.
    /// </summary>
    public class TreeViewerModel : INotifyPropertyChanged

    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Treenotes> Trees
        {
            get { return _Trees; }
            set
            {
                _Trees = value;
                onPropertyChanged("Trees");
            }
        }
        private ObservableCollection<Treenotes> _Trees = new ObservableCollection<Treenotes>();

        public string TreeName
        {
            get { return _TreeName; }
            set
            {
                _TreeName = value;
                onPropertyChanged("TreeName");
            }
        }
        private string _TreeName;
        public string TreeID
        {
            get { return _TreeID; }
            set
            {
                _TreeID = value;
                onPropertyChanged("TreeID");
            }
        }
        private string _TreeID;
        public bool AllChecked
        {
            get { return _AllChecked; }
            set
            {
                // Sets every top-level node, and each node's setter then cascades through its
                // whole subtree.
                _AllChecked = value;
                if (_AllChecked)
                {
                    if (_Trees != null)
                    {
                        foreach (var tree in Trees)
                        {
                            tree.IsChecked = true;
                        }
                    }
                }
                else
                {
                    if (_Trees != null)
                    {
                        foreach (var tree in Trees)
                        {
                            tree.IsChecked = false;
                        }
                    }
                }
                onPropertyChanged("AllChecked");
            }
        }
        private bool _AllChecked;

        public TreeViewerModel() { }

        /// <summary>
        /// Flattens the checked nodes of all top-level trees, each tree in GetCheckedNote order.
        /// </summary>
        public ObservableCollection<Treenotes> GetCheckNotes()
        {
            var tagviews = new ObservableCollection<Treenotes>();
            foreach (var tree in _Trees)
            {
                foreach (var t in tree.GetCheckedNote())
                {
                    tagviews.Add(t);
                }
            }
            return tagviews;
        }

        private void onPropertyChanged(string str)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(str));
            }
        }
    }


}
