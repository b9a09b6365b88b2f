/*
 * Shows position rows from the shared Common.list_all_position in a DataGrid through the
 * Common.positionDatas collection, keeps quote subscriptions in step with those rows, and places
 * close, new-order and self-close requests. SetFilter is the hub: button clicks, framework
 * messages, the refresh timer and the first Loaded event all call it to insert, subscribe, filter
 * and remove rows. Quotes and Greeks from the shared QuoteAPI go through QuoteAPI_OnQuoteData into
 * OnQuote and OnQuoteGreeks. These write display text, colour codes and P/L into matching rows and
 * push per-account totals through SendTotalPLToMargin. Header filter popups edit three key lists,
 * each with a _temp copy for Cancel, and the lists take effect only when SetFilter runs. Static
 * fields such as self, QuoteAPI, m_subSymbolList and orderBoxWin are shared by every instance, and
 * only the first instance wires itself up.
 */
namespace Order
{
    using I4Framework;
    using NewOrderBox;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Order.Converter;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Log levels passed as the first argument of Func.SystemLogger. LogError is used in every
        /// catch block, and LogInfo is used for trace lines such as subscriptions, order sends, the
        /// reload start and the reload timeout.
        /// </summary>
        private const Define.LogStatus LogError = (Define.LogStatus)0;
        private const Define.LogStatus LogInfo = (Define.LogStatus)4;
        /// <summary>
        /// Message kinds for Func.SendMessage. MessageSend carries analysis, freeze-column,
        /// close-order and menu requests. MessageBroadcast carries the reload request and the
        /// per-account P/L totals, which other panels can pick up.
        /// </summary>
        private const Define.MessageType MessageSend = (Define.MessageType)3;
        private const Define.MessageType MessageBroadcast = (Define.MessageType)5;

        /// <summary>
        /// The first constructed instance. Because it is static it is shared by the whole process.
        /// Every later UserControl4 leaves it pointing at the first one and skips all wiring.
        /// </summary>
        public static UserControl4 self;
        /// <summary>
        /// The shared quote connection. ConnectQuoteAPI assigns it on a worker thread, and it is
        /// null until that thread runs. SetFilter, btn_reload_Click and the chart menu item pass it
        /// to the subscribe, unsubscribe and publish calls.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Guards UserControl_Loaded so that the first filter pass, the Tag layout, the context
        /// menu and the column restore run on the first Loaded event only. WPF raises Loaded again
        /// whenever the control re-enters a visual tree.
        /// </summary>
        private bool isFirstLoad = true;
        private bool isConnected;
        /// <summary>
        /// Symbols subscribed for quotes, including futures picked up from option quotes. It is
        /// static, so each symbol is subscribed once for the whole process. SetFilter adds and
        /// removes entries, OnQuote adds futures, and btn_reload_Click empties it after
        /// unsubscribing every entry.
        /// </summary>
        public static List<string> m_subSymbolList = new List<string>();
        /// <summary>
        /// The default view of Common.positionDatas. The grid's ItemsSource is that same
        /// collection, so grouping this view groups the grid. It stays null in any instance after
        /// the first, because the constructor returns before it is set.
        /// </summary>
        private ListCollectionView view;
        /// <summary>
        /// One order box window for the process. ShowOrderBox creates it on first use and
        /// afterwards only refills its OrderBox content before showing it again.
        /// </summary>
        public static OrderBoxWindow orderBoxWin;
        /// <summary>
        /// Non-null while a reload is waiting for OrderManager_PositionReloadOK. Either that
        /// message or ReloadTimeOut disposes it and sets it back to null. btn_reload_Click arms a
        /// new one only when it is null.
        /// </summary>
        private Timer reloadTimer;
        /// <summary>
        /// Non-null while a delayed SetFilter pass is pending. RefreshView clears it when it fires,
        /// and StartRefreshTimer arms a new one only when it is null.
        /// </summary>
        private Timer refreshTimer;
        private GroupPLConverter groupPLConverter;
        /// <summary>
        /// Labels of the active grouping, rebuilt by SetGroup. It is emptied when SetGroup gets no
        /// labels, and btn_group_clear_Click leaves it unchanged.
        /// </summary>
        public List<string> group_list = new List<string>();
        /// <summary>
        /// The row under the last right-click on a cell. It is reset to null on each right-click,
        /// so a right-click on a header or on empty space leaves the Flash and chart menu items
        /// without a row.
        /// </summary>
        private PositionData temp_position_data;
        /// <summary>
        /// The control's DataContext. Its EnableAnalysisAll and IsAnalysisAll drive the header
        /// analysis box, and the row checkbox handler and the refresh messages recompute
        /// IsAnalysisAll from the rows.
        /// </summary>
        private SOData sodata = new SOData();
        /// <summary>
        /// The first quote object seen per symbol, read back by UseQuoteData for rows that join the
        /// grid after that quote arrived. The Greeks dictionary below does the same for
        /// UseQuoteDataGreeks. Reload leaves both dictionaries as they are.
        /// </summary>
        private ConcurrentDictionary<string, object> dict_quoteData = new ConcurrentDictionary<string, object>();
        private ConcurrentDictionary<string, object> dict_quoteDataGreeks = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Symbols whose first quote has already been logged, so OnQuote writes one log line per
        /// symbol and not one per tick. Removing a symbol here makes its next quote log again.
        /// </summary>
        private List<string> list_log_quote_symbol = new List<string>();
        /// <summary>
        /// Display index of the column under the last right-click, and -1 until then. The freeze
        /// menu item sets FrozenColumnCount to this value plus one, so -1 releases all columns.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// The active filter keys per column: symbols here, "BrokerID-Account" pairs for accounts,
        /// and currency codes for currency. An empty list means that column does not filter. Each
        /// _temp partner is scratch space while the popup is built, and later holds the snapshot
        /// that Cancel restores.
        /// </summary>
        private List<string> list_filter_symbol = new List<string>();
        private List<string> list_filter_symbol_temp = new List<string>();
        private List<string> list_filter_brokerAcc = new List<string>();
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        private List<string> list_filter_currency = new List<string>();
        private List<string> list_filter_currency_temp = new List<string>();
        /// <summary>
        /// Which list the popup edits: "product", "account" or "currency", copied from the Tag of
        /// the header icon clicked last. With any other value, the popup handlers change no list.
        /// </summary>
        private string filter_type = "";

        /// <summary>
        /// Wires the panel once per process. The order matters: the saved column layout is restored
        /// before the handlers are attached, the grid is bound to Common.positionDatas before the
        /// view is fetched, and the header styles are set only after InitializeComponent has built
        /// the columns that ResetFilterStyle addresses by position.
        /// </summary>
        public UserControl4()
        {
            // Only the first instance becomes the shared self and gets wired up. Any later
            // instance returns right after InitializeComponent, with no DataContext, handlers,
            // message registrations or ItemsSource.
            this.InitializeComponent();
            if (self == null)
            {
                self = this;
            }
            else
            {
                return;
            }
            // Bindings in the XAML resolve against sodata. Analysis for all rows starts disabled
            // until an OrderManager_EnableAnalysisAll message with "1" arrives.
            base.DataContext = this.sodata;
            this.sodata.EnableAnalysisAll = false;
            // Restores the saved column layout before any handlers are attached, so the restore
            // itself does not fire ColumnDisplayIndexChanged and save the layout again.
            Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_PositionColumnIndex", this);
            // Close all asks for confirmation and closes every row. Self close sends a query for
            // the selected row. Reload asks for a fresh position load. Clear filter empties all
            // three column filters and re-applies SetFilter.
            this.btn_allclose.Click += new RoutedEventHandler(this.btn_allclose_Click);
            this.btn_selfclose.Click += new RoutedEventHandler(this.Btn_selfclose_Click);
            this.btn_reload.Click += new RoutedEventHandler(this.btn_reload_Click);
            this.btn_clearFilter.Click += new RoutedEventHandler(this.btn_clearFilter_Click);
            // A left-button release toggles IsFilter on the clicked row or clears the selection. A
            // right-button release records the column and row that the context menu acts on.
            this.myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(this.myDataGrid_MouseLeftButtonUp);
            this.myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(this.myDataGrid_MouseRightButtonUp);
            // Every column move saves the layout. Code that moves columns itself detaches this
            // handler first, as UserControl_Loaded and the OrderManager_PositionColumnIndex branch
            // do, so a restore is not saved back as if the user had made it.
            this.myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(this.myDataGrid_ColumnDisplayIndexChanged);
            // The selection decides whether the self-close button is enabled.
            this.myDataGrid.SelectionChanged += new SelectionChangedEventHandler(this.MyDataGrid_SelectionChanged);
            // A stored value of 0 means "use the default" and freezes the first four columns. A
            // negative value keeps the DataGrid's own default. Any other value is taken as the
            // frozen column count. int.Parse throws on a value that is not an integer.
            int frozenColumn = int.Parse(Func.GetAppCommonProperty("OrderManager_PositionFrozenColumn", "0").ToString());
            if (frozenColumn >= 0)
            {
                if (frozenColumn == 0)
                {
                    this.myDataGrid.FrozenColumnCount = 4;
                }
                else
                {
                    this.myDataGrid.FrozenColumnCount = frozenColumn;
                }
            }
            // The grid shows the shared Common.positionDatas collection. SetFilter inserts rows
            // into it and removes rows from it, so the visible rows are whatever that collection
            // holds.
            this.myDataGrid.ItemsSource = Common.positionDatas;
            // GetDefaultView returns the same view that a bound ItemsControl uses for this
            // collection, so this cast gets the grid's own view. Group descriptions added to it
            // later show up in the grid.
            this.view = (ListCollectionView) CollectionViewSource.GetDefaultView(Common.positionDatas);
            // Each name registered here has a branch in OnFrameworkMessageEx, which compares the
            // group name as a string. Payload types differ from branch to branch.
            Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll", false);
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData_Now", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn", false);
            Func.RegisterMessage(this, "OrderManager_PositionColumnIndex", false);
            Func.RegisterMessage(this, "OrderManager_ReCalcPL", false);
            Func.RegisterMessage(this, "OrderManager_AddAllPosition", false);
            Func.RegisterMessage(this, "OrderManager_PositionReloadOK", false);
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate", false);
            Func.RegisterMessage(this, "OrderManager_ShowLoadingPosition", false);
            Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            Func.RegisterMessage(this, "Order.UserControl4.CloseFutureOptionPosition");
            // The quote API is static and shared. The worker thread is started only while it is
            // still null, so it is set up once per process and not once per control.
            if (QuoteAPI == null)
            {
                // A foreground thread runs ConnectQuoteAPI. Code that reads QuoteAPI before that
                // thread assigns it sees null.
                new Thread(new ThreadStart(this.ConnectQuoteAPI)).Start();
            }
            // The popup is centred on its PlacementTarget, which image_filter_MouseLeftButtonDown
            // sets to the clicked header icon before the popup opens.
            this.floatingFilter.Placement = PlacementMode.Center;
            // The theme checks compare the resource name with "Dark". Any other theme keeps the
            // brushes defined in the XAML.
            if (Common.AppExtendedResources == "Dark")
            {
                this.border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }
            // This group style is added here as well as in SetGroup. SetGroup adds one only when
            // the collection is empty, so grouping never ends up with two styles.
            GroupStyle item = new GroupStyle
            {
                ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector2
            };
            this.myDataGrid.GroupStyle.Add(item);
            // The as-cast gives null when the resource is missing or has another type, and the
            // constructor goes on without an error.
            this.groupPLConverter = this.FindResource("groupPLConverter") as GroupPLConverter;
            // Puts the plain filter icons on the product, account and currency headers. This needs
            // the columns that InitializeComponent has already built.
            this.ResetFilterStyle();
            if (Common.AppExtendedResources == "Dark")
            {
                this.checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                this.boder_filter.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                this.border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as SolidColorBrush;
            }
            // The border brush of the popup's inner panel comes from resources under every theme,
            // not only the dark one.
            this.border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
            // Both grouping buttons use the same localized "Group" label, with A or B appended.
            this.btn_group1.Content = Func.GetResource("TradeReport.k25", "Group").ToString() + "A";
            this.btn_group2.Content = Func.GetResource("TradeReport.k25", "Group").ToString() + "B";
        }

        /// <summary>
        /// Asks for confirmation, warns if some shown row's account allows market orders under one
        /// setting but reports FALSE for another, then closes every row in the grid in parallel. A
        /// failure on one row is logged and does not stop the other rows.
        /// </summary>
        private void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation text is three localized lines joined with new lines. Owner is
                // the main window, so the dialog stays in front of it.
                TCoreAPI.DialogWindow window = new TCoreAPI.DialogWindow(false)
                {
                    Owner = Application.Current.MainWindow,
                    Width = 320.0,
                    Height = 180.0,
                    txtBlock1 = { Text = Func.GetResource("OrderManager.DialogWindow.k04", "").ToString() + Environment.NewLine + Func.GetResource("OrderManager.DialogWindow.k05", "").ToString() + Environment.NewLine + Func.GetResource("OrderManager.DialogWindow.k06", "").ToString() }
                };
                window.ShowDialog();
                bool? dialogResult = window.DialogResult;
                // A dialog result of null counts as cancel. Only an explicit true continues.
                if ((dialogResult.HasValue ? dialogResult.GetValueOrDefault() : false) && (dialogResult != null))
                {
                    // Set when at least one shown row lists MARKET among its order types while its
                    // column-6 value reads FALSE.
                    bool hasMarketOnly = false;
                    // Stops at the first shown row that matches, because a single match is enough
                    // to show the warning.
                    foreach (PositionData m in this.myDataGrid.Items.Cast<PositionData>().ToList<PositionData>())
                    {
                        // Hidden rows are skipped in this check, although the close loop below
                        // closes every item in the grid whether shown or not.
                        if (m.IsShow)
                        {
                            // Column 0 of the matrix is the list of supported order types. Column
                            // 6 is compared as the text FALSE after upper-casing.
                            string orderTypes = ToggleButtons.TradeAPI.GetOrderTypeMatrix(m.BrokerID, m.Account, m.Symbol, 0).ToUpper();
                            string str = ToggleButtons.TradeAPI.GetOrderTypeMatrix(m.BrokerID, m.Account, m.Symbol, 6).ToUpper();
                            orderTypes = orderTypes.ToUpper();
                            if (orderTypes.Contains("MARKET") && (str == "FALSE"))
                            {
                                hasMarketOnly = true;
                                break;
                            }
                        }
                    }
                    if (hasMarketOnly)
                    {
                        // The warning text comes from a resource with an English fallback.
                        // ShowDialogMessage returns the dialog, so its result can be read here.
                        string message = Func.GetResource("PositionReport.k95", "Some Products").ToString();
                        bool? nullable = TCoreAPI.Util.ShowDialogMessage(1, message, null).DialogResult;
                        // Stops only when the warning dialog returns an explicit false. A null
                        // result still continues to the close loop.
                        if ((nullable.HasValue && (nullable != null)) ? !nullable.GetValueOrDefault() : false)
                        {
                            return;
                        }
                    }
                    // Iterates over a snapshot taken with ToList, so rows added or removed by
                    // quote updates during the loop cannot break the enumeration.
                    Parallel.ForEach<PositionData>(this.myDataGrid.Items.Cast<PositionData>().ToList<PositionData>(), delegate (PositionData data) {
                        try
                        {
                            // Price type 0 lets ClosePosition pick the first supported
                            // market-style type, and tick 0 is not used by those types.
                            // Parallel.ForEach blocks this UI thread until every row is done, so
                            // any dialogs that ClosePosition queues through Dispatcher.BeginInvoke
                            // appear only after the loop returns.
                            this.ClosePosition(data, 0, 0);
                        }
                        catch (Exception exception)
                        {
                            Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Empties all three filter lists and their snapshots, resets the header icons, then reruns
        /// the OK path so that the Clear Filter button is hidden and the rows are filtered again.
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both the active lists and their _temp copies are emptied, so a later Cancel has
                // no old snapshot to restore.
                this.list_filter_symbol.Clear();
                this.list_filter_symbol_temp.Clear();
                this.list_filter_brokerAcc.Clear();
                this.list_filter_brokerAcc_temp.Clear();
                this.list_filter_currency.Clear();
                this.list_filter_currency_temp.Clear();
                this.ResetFilterStyle();
                // The OK handler reads neither sender nor args, so nulls are passed. It restyles
                // the header of whichever filter_type was used last, hides Clear Filter because
                // all lists are now empty, and calls SetFilter so that every row passing the
                // remaining rules comes back.
                this.btn_filter_ok_Click(null, null);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Shows ClosePositionWindow modally for the current selection and returns when it closes.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The close window receives the selected row, which is null when no row is
                // selected.
                ClosePositionWindow window = new ClosePositionWindow(this.myDataGrid.SelectedItem as PositionData);
                Window ownerWindow = Window.GetWindow(this);
                // Uses the window that hosts this control when there is one, so the dialog stays
                // in front of a floating panel. Otherwise it falls back to the main window.
                window.Owner = (ownerWindow == null) ? Application.Current.MainWindow : ownerWindow;
                window.ShowDialog();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Cancel puts back the filter list that was copied into the _temp list when the popup
        /// opened. This undoes every checkbox change made since then.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the list that matches filter_type is restored. The _temp list is not
                // cleared, so it still holds the snapshot until the popup opens again or OK runs.
                if (this.filter_type == "product")
                {
                    this.list_filter_symbol.Clear();
                    foreach (string symbol in this.list_filter_symbol_temp)
                    {
                        this.list_filter_symbol.Add(symbol);
                    }
                }
                else if (this.filter_type == "account")
                {
                    this.list_filter_brokerAcc.Clear();
                    foreach (string brokerAcc in this.list_filter_brokerAcc_temp)
                    {
                        this.list_filter_brokerAcc.Add(brokerAcc);
                    }
                }
                else if (this.filter_type == "currency")
                {
                    this.list_filter_currency.Clear();
                    foreach (string currency in this.list_filter_currency_temp)
                    {
                        this.list_filter_currency.Add(currency);
                    }
                }
                // Closing without calling SetFilter leaves the rows as they were. This matches the
                // restored list, because ticks in the popup never reached the rows.
                this.floatingFilter.IsOpen = false;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// OK keeps the edited filter list and clears its snapshot. It swaps the column header to
        /// the "filter on" icon when the list is not empty and to the plain icon when it is empty.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The popup closes first, so the header restyle and SetFilter below run while it
                // is already hidden.
                this.floatingFilter.IsOpen = false;
                if (this.filter_type == "product")
                {
                    // The snapshot is dropped because the edited list is now the accepted one. The
                    // account and currency branches below do the same with their own lists.
                    this.list_filter_symbol_temp.Clear();
                    if (this.list_filter_symbol.Count > 0)
                    {
                        // The _white variants are used under the Dark theme so the text and icon
                        // stay readable.
                        Style style = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle2_white"] as Style;
                        }
                        // Column 4 is the product column and column 3 is the account column. These
                        // positions follow the column order in the XAML, so reordering those
                        // columns there would restyle the wrong header.
                        this.myDataGrid.Columns[4].HeaderStyle = style;
                    }
                    else
                    {
                        Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        }
                        this.myDataGrid.Columns[4].HeaderStyle = style;
                    }
                }
                else if (this.filter_type == "account")
                {
                    this.list_filter_brokerAcc_temp.Clear();
                    if (this.list_filter_brokerAcc.Count > 0)
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }
                        this.myDataGrid.Columns[3].HeaderStyle = style;
                    }
                    else
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        this.myDataGrid.Columns[3].HeaderStyle = style;
                    }
                }
                else if (this.filter_type == "currency")
                {
                    this.list_filter_currency_temp.Clear();
                    if (this.list_filter_currency.Count > 0)
                    {
                        // The currency column is located by its localized header text, not by
                        // position, so it is still found after the column is moved.
                        foreach (object item in this.myDataGrid.Columns)
                        {
                            DataGridTextColumn column = item as DataGridTextColumn;
                            if ((column != null) && (column.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString()))
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                }
                                column.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (object item in this.myDataGrid.Columns)
                        {
                            DataGridTextColumn column = item as DataGridTextColumn;
                            if ((column != null) && (column.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString()))
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                }
                                column.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                }
                // Clear Filter is shown whenever at least one of the three filter lists is not
                // empty.
                if (((this.list_filter_currency.Count == 0) && (this.list_filter_symbol.Count == 0)) && (this.list_filter_brokerAcc.Count == 0))
                {
                    this.btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.btn_clearFilter.Visibility = Visibility.Visible;
                }
                // The filter lists are applied only here and in the other callers of SetFilter.
                // Ticking a box in the popup alone does not change the rows.
                this.SetFilter(null);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// The "all" box ticks or unticks every entry in the popup and updates only the list for
        /// the current filter type. Unticking empties that list, and an empty list means no filter
        /// on that column.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool. Comparing it with true sends both false and an
                // indeterminate null to the untick branch.
                bool? isChecked = this.checkBox_filterAll.IsChecked;
                if (isChecked == true)
                {
                    // Every child of stackPanel_product is a StackPanel built by the header icon
                    // handler, so the foreach cast holds. An entry whose first child is not a
                    // CheckBox is skipped.
                    foreach (StackPanel panel in this.stackPanel_product.Children)
                    {
                        CheckBox checkBox = panel.Children[0] as CheckBox;
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = true;
                            // The checkbox Tag holds the raw key: the symbol, the BrokerID-Account
                            // pair, or the currency code. The shown text can differ from it.
                            string tag = checkBox.Tag.ToString();
                            // Keys are added without duplicates. When filter_type is "product" and
                            // the key is already present, the chain stops there, and the account
                            // and currency branches are not reached.
                            if (this.filter_type == "product")
                            {
                                if (!this.list_filter_symbol.Contains(tag))
                                {
                                    this.list_filter_symbol.Add(tag);
                                }
                            }
                            else if ((this.filter_type == "account") && !this.list_filter_brokerAcc.Contains(tag))
                            {
                                this.list_filter_brokerAcc.Add(tag);
                            }
                            else if ((this.filter_type == "currency") && !this.list_filter_currency.Contains(tag))
                            {
                                this.list_filter_currency.Add(tag);
                            }
                        }
                    }
                }
                else
                {
                    // Unticking clears the whole list for the current type, including keys that
                    // were ticked before the popup opened. OK after this removes that column's
                    // filter.
                    if (this.filter_type == "product")
                    {
                        this.list_filter_symbol.Clear();
                    }
                    else if (this.filter_type == "account")
                    {
                        this.list_filter_brokerAcc.Clear();
                    }
                    else if (this.filter_type == "currency")
                    {
                        this.list_filter_currency.Clear();
                    }
                    foreach (StackPanel panel in this.stackPanel_product.Children)
                    {
                        CheckBox checkBox = panel.Children[0] as CheckBox;
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Clears only the group descriptions. The group label text and group_list keep their last
        /// values.
        /// </summary>
        private void btn_group_clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view is null only in an instance whose constructor returned early. The
                // GroupStyle added in the constructor stays, but with no group descriptions the
                // grid shows a flat list.
                if (this.view != null)
                {
                    this.view.GroupDescriptions.Clear();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Reuses the open SetGroupWindow when there is one and points it at this panel instead of
        /// a report.
        /// </summary>
        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SetGroupWindow keeps a static reference to its open instance. When there is
                // none, a new one is built with argument 2 and this panel as parent_position.
                if (SetGroupWindow.self == null)
                {
                    new SetGroupWindow(2) { 
                        Owner = Prop.MainWindow,
                        parent_position = this
                    }.ShowDialog();
                }
                else
                {
                    // parent_report is cleared so the reused window no longer points at a report
                    // it was last opened for, and parent_position now names this panel.
                    SetGroupWindow.self.parent_report = null;
                    SetGroupWindow.self.parent_position = this;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Drops every quote subscription and forgets which symbols were logged, then asks for a
        /// fresh position load. SetFilter subscribes the reloaded symbols again.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The start of a reload is logged so it can be matched against the later reload-OK
                // or timeout lines.
                Func.SystemLogger(LogInfo, this, new string[] { "[btn_reload_Click] start" });
                // Each subscribed symbol is dropped for both quotes and Greeks in parallel. The
                // list does not change while the loop runs, and it is cleared only after
                // Parallel.ForEach returns.
                Parallel.ForEach<string>(m_subSymbolList, delegate (string symbol) {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, "");
                });
                m_subSymbolList.Clear();
                // With the log list empty, each symbol's first quote after the reload is logged
                // again. The cached quote and Greeks dictionaries are left as they are.
                this.list_log_quote_symbol.Clear();
                // The reload request goes out as a broadcast with empty data. The reply is
                // expected as OrderManager_PositionReloadOK, which re-enables the button and hides
                // the loading overlay.
                Func.SendMessage(this, MessageBroadcast, "", "ReloadPositionData");
                // The button stays disabled until reload OK arrives, the timeout dialog closes, or
                // an OrderManager_EnableTradeButtons message arrives.
                this.btn_reload.IsEnabled = false;
                this.btn_reload.Content = Func.GetResource("PositionReport.k003", "Reloading...").ToString();
                // A 10-second one-shot timer. If OrderManager_PositionReloadOK does not arrive in
                // time, ReloadTimeOut shows the timeout dialog. A timer that is already pending is
                // left running.
                if (this.reloadTimer == null)
                {
                    this.reloadTimer = new Timer(new TimerCallback(this.ReloadTimeOut), null, 10000, 0);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Sends a SELFCLOSE general query for the selected row, using the volume and close flag
        /// chosen in SelfCloseWindow. The account key is "BrokerID-Account".
        /// </summary>
        private void Btn_selfclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a PositionData selection nothing happens. The selection handler also
                // keeps this button disabled for other symbols.
                if (this.myDataGrid.SelectedItem is PositionData)
                {
                    PositionData item = this.myDataGrid.SelectedItem as PositionData;
                    SelfCloseWindow window = new SelfCloseWindow(item) {
                        Owner = Application.Current.MainWindow
                    };
                    window.ShowDialog();
                    bool? dialogResult = window.DialogResult;
                    // A null or false dialog result skips the query.
                    if ((dialogResult.HasValue ? dialogResult.GetValueOrDefault() : false) && (dialogResult != null))
                    {
                        // The volume and close flag are read from SelfCloseWindow after it has
                        // closed.
                        int qty = window.qty;
                        int closeFlag = window.closeFlag;
                        // For example, symbol S, volume 3 and flag 1 give
                        // "SYMBOL=S&VOLUME=3&CLOSEFLAG=1".
                        string generalQueryParam = string.Concat(new object[] { "SYMBOL=", item.Symbol, "&VOLUME=", qty, "&CLOSEFLAG=", closeFlag });
                        string accountKey = item.BrokerID + "-" + item.Account;
                        // GeneralQuery receives 0, the SELFCLOSE command name, the query string, 1
                        // and the account key.
                        ToggleButtons.TradeAPI.GeneralQuery(0, "SELFCLOSE", generalQueryParam, 1, accountKey);
                        Func.SystemLogger(LogInfo, this, new string[] { "TradeAPI.GeneralQuery ExecEtfOptExercise " + generalQueryParam + " " + accountKey });
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Computes day and open P/L for one row and sets their values and colour codes. Colour
        /// codes are 0 for zero, 1 for positive and 2 for negative. long.MinValue is written as the
        /// "no value" marker when there is no price or no open cost.
        /// </summary>
        public void CalculatePL(PositionData data)
        {
            try
            {
                // Qty decides whether the flat-row formula or market value minus position cost is
                // used for day P/L.
                int qty = data.Qty;
                // Prices arrive as integers scaled by 10^10. For example, 1234500000000 becomes
                // 123.45.
                decimal avgPrice = ((decimal) data.AvgPrice) / 10000000000M;
                decimal marketValue = 0M;
                // A market value that cannot be parsed, such as "-" or text with group separators,
                // becomes 0.
                decimal.TryParse(data.MarketValue, out marketValue);
                // Position cost and open cost are text, like MarketValue. decimal.TryParse with
                // its default number style accepts a sign, decimals and the current culture's
                // group separators. Any other text leaves 0.
                decimal positionCost = 0M;
                decimal.TryParse(data.PositionCost, out positionCost);
                decimal openCost = 0M;
                decimal.TryParse(data.OpenCost, out openCost);
                decimal dayPL = 0M;
                decimal openPL = 0M;
                // Instrument info is read for every row, but only the flat-row branch uses its
                // point value.
                TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(data.Symbol);
                // For a flat row (Qty 0), day P/L is the stored average price multiplied by the
                // point value. The sign is negative when the long average price is above the short
                // average price. For example, avg 2.5 and point value 10 give -25 or +25.
                if (qty == 0)
                {
                    decimal longAvgPrice = ((decimal) data.LongAvgPrice) / 10000000000M;
                    decimal shortAvgPrice = ((decimal) data.ShortAvgPrice) / 10000000000M;
                    if (longAvgPrice > shortAvgPrice)
                    {
                        dayPL = avgPrice * -1M;
                    }
                    else
                    {
                        dayPL = avgPrice * 1M;
                    }
                    decimal result = 0M;
                    if (decimal.TryParse(instrumentInfo.PointValue, out result))
                    {
                        dayPL *= result;
                    }
                }
                else
                {
                    // For a held position, day P/L is market value minus position cost. For
                    // example, market value 1875 and position cost 1500 give 375.
                    dayPL = marketValue - positionCost;
                }
                // Zero open cost means there is no basis, so open P/L is shown as the "no value"
                // marker instead of 0.
                if (openCost == 0M)
                {
                    openPL = 0M;
                }
                else
                {
                    // For example, market value 1875 and open cost 2000 give an open P/L of -125,
                    // which gets colour 2 below.
                    openPL = marketValue - openCost;
                }
                int color = 0;
                // ColorOpenPL is not assigned in this branch, so it keeps the colour it had
                // before.
                if (openCost == 0M)
                {
                    data.OpenPL = long.MinValue;
                }
                else if (data.HasPrice)
                {
                    data.OpenPL = openPL;
                    if (openPL == 0M)
                    {
                        color = 0;
                    }
                    else if (openPL > 0M)
                    {
                        color = 1;
                    }
                    else if (openPL < 0M)
                    {
                        color = 2;
                    }
                    data.ColorOpenPL = color;
                }
                else
                {
                    data.OpenPL = long.MinValue;
                    color = 0;
                    data.ColorOpenPL = color;
                }
                // The colour is reset here so the day P/L colour starts from 0 and does not carry
                // over the open P/L colour.
                color = 0;
                // Day P/L is shown only when the row has a price. Otherwise it gets the marker and
                // colour 0, like open P/L.
                if (data.HasPrice)
                {
                    data.DayPL = dayPL;
                    if (dayPL == 0M)
                    {
                        color = 0;
                    }
                    else if (dayPL > 0M)
                    {
                        color = 1;
                    }
                    else if (dayPL < 0M)
                    {
                        color = 2;
                    }
                    data.ColorDayPL = color;
                }
                else
                {
                    data.DayPL = long.MinValue;
                    color = 0;
                    data.ColorDayPL = color;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Handles a single entry in the filter popup by adding its key to, or removing it from,
        /// the list for the current filter type. The "all" box ends up ticked only when every entry
        /// is ticked.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Entries without a Tag are ignored. An indeterminate IsChecked counts as unticked
                // in the tests below.
                CheckBox checkBox = sender as CheckBox;
                if ((checkBox != null) && (checkBox.Tag != null))
                {
                    bool? isChecked;
                    if (this.filter_type == "product")
                    {
                        string symbol = checkBox.Tag.ToString();
                        isChecked = checkBox.IsChecked;
                        if ((isChecked.HasValue ? isChecked.GetValueOrDefault() : false) && (isChecked != null))
                        {
                            if (!this.list_filter_symbol.Contains(symbol))
                            {
                                this.list_filter_symbol.Add(symbol);
                            }
                        }
                        else if (this.list_filter_symbol.Contains(symbol))
                        {
                            this.list_filter_symbol.Remove(symbol);
                        }
                    }
                    else if (this.filter_type == "account")
                    {
                        string brokerIDAccount = checkBox.Tag.ToString();
                        isChecked = checkBox.IsChecked;
                        if ((isChecked.HasValue ? isChecked.GetValueOrDefault() : false) && (isChecked != null))
                        {
                            if (!this.list_filter_brokerAcc.Contains(brokerIDAccount))
                            {
                                this.list_filter_brokerAcc.Add(brokerIDAccount);
                            }
                        }
                        else if (this.list_filter_brokerAcc.Contains(brokerIDAccount))
                        {
                            this.list_filter_brokerAcc.Remove(brokerIDAccount);
                        }
                    }
                    else if (this.filter_type == "currency")
                    {
                        string currency = checkBox.Tag.ToString();
                        isChecked = checkBox.IsChecked;
                        if ((isChecked.HasValue ? isChecked.GetValueOrDefault() : false) && (isChecked != null))
                        {
                            if (!this.list_filter_currency.Contains(currency))
                            {
                                this.list_filter_currency.Add(currency);
                            }
                        }
                        else if (this.list_filter_currency.Contains(currency))
                        {
                            this.list_filter_currency.Remove(currency);
                        }
                    }
                    // After the list change, the all box is recomputed from the ticked state of
                    // every entry. An empty popup leaves allChecked true, so the all box ends up
                    // ticked.
                    bool allChecked = true;
                    foreach (StackPanel panel in this.stackPanel_product.Children)
                    {
                        CheckBox itemCheckBox = panel.Children[0] as CheckBox;
                        // Each popup row is a StackPanel whose first child is the CheckBox. The
                        // image click handler builds this layout.
                        isChecked = itemCheckBox.IsChecked;
                        // Comparing with false lets an indeterminate null count as ticked here,
                        // unlike the list tests above.
                        if (isChecked == false)
                        {
                            allChecked = false;
                            break;
                        }
                    }
                    if (allChecked)
                    {
                        this.checkBox_filterAll.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_filterAll.IsChecked = false;
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Handles the per-row analysis checkbox. It sends the row to the analysis panel or removes
        /// it from there, then recomputes the header "all" box.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag of the row checkbox is sent unchanged as the message data, so the
                // analysis panel receives whatever object the XAML binds there.
                CheckBox checkBox = sender as CheckBox;
                if ((checkBox != null) && (checkBox.Tag != null))
                {
                    object tag = checkBox.Tag;
                    bool? isChecked = checkBox.IsChecked;
                    if ((isChecked.HasValue ? isChecked.GetValueOrDefault() : false) && (isChecked != null))
                    {
                        // Adding and removing use two separate message names, and both go out as
                        // MessageSend.
                        Func.SendMessage(this, MessageSend, tag, "OrderManager_PositionAddAnalysis");
                    }
                    else
                    {
                        Func.SendMessage(this, MessageSend, tag, "OrderManager_PositionRemoveAnalysis");
                    }
                    // The header box is ticked only if at least one row can be analysed and every
                    // such row is analysed. Rows that cannot be analysed are ignored. An empty
                    // grid leaves it unticked.
                    this.sodata.IsAnalysisAll = false;
                    if (this.myDataGrid.Items.Count > 0)
                    {
                        bool isAnalysis = true;
                        int enabledCount = 0;
                        foreach (PositionData data in this.myDataGrid.Items)
                        {
                            if (data.EnableAnalysis)
                            {
                                enabledCount++;
                                if (!data.IsAnalysis)
                                {
                                    isAnalysis = false;
                                    break;
                                }
                            }
                        }
                        if (enabledCount > 0)
                        {
                            this.sodata.IsAnalysisAll = isAnalysis;
                        }
                    }
                    // SetFilter runs after the message so the grid is brought back in step with
                    // the shared list and the column filters.
                    this.SetFilter(null);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Maps a row container back to its item index in the grid that owns it.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            // IndexFromContainer returns -1 for a row that is not one of the grid's generated
            // containers. The right-click caller then indexes Items with -1, which throws and is
            // logged there.
            return (ItemsControl.ItemsControlFromItemContainer(row) as DataGrid).ItemContainerGenerator.IndexFromContainer(row);
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Builds the filter popup for the header icon that was clicked. Entries already in the
        /// filter come first and are ticked. They are followed by unticked values from shown
        /// positions of accounts in the current group, sorted, with no duplicates.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked icon becomes the popup's anchor, and its Tag names the column to
                // filter.
                Image image = sender as Image;
                this.floatingFilter.PlacementTarget = image;
                // The popup content is rebuilt on every click, so every checkbox is new each time.
                this.stackPanel_product.Children.Clear();
                if (image.Tag != null)
                {
                    // filter_type is replaced before the popup is shown, so clicking a second
                    // header while the popup is open switches the popup to that column.
                    this.filter_type = image.Tag.ToString();
                    if (this.filter_type == "product")
                    {
                        // Sorting the active list makes the ticked entries appear in
                        // current-culture string order.
                        this.list_filter_symbol.Sort();
                        // The _temp list is emptied here to collect the unticked candidates. It
                        // becomes the Cancel snapshot only later, when the popup opens.
                        this.list_filter_symbol_temp.Clear();
                        foreach (string symbol in this.list_filter_symbol)
                        {
                            StackPanel panel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            CheckBox checkBox = new CheckBox {
                                Tag = symbol,
                                IsChecked = true,
                                VerticalAlignment = VerticalAlignment.Center
                            };
                            checkBox.Click += new RoutedEventHandler(this.checkBox_Click);
                            // The box shows the product display name, while its Tag keeps the
                            // symbol that the filter compares.
                            checkBox.Content = TCoreAPI.Util.GetProductShowName(symbol);
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            panel.Children.Add(checkBox);
                            this.stackPanel_product.Children.Add(panel);
                        }
                        // A copy of the shared list is walked, so changes to
                        // Common.list_all_position during the loop cannot break it.
                        foreach (PositionData data in Common.list_all_position.ToList<PositionData>())
                        {
                            // A candidate must be a shown row whose account is in the account list
                            // of the current group, and must not already be in the filter.
                            if ((data.IsShow && !this.list_filter_symbol.Contains(data.Symbol)) && (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account)) && !this.list_filter_symbol_temp.Contains(data.Symbol))
                            {
                                // For example, shown rows with symbols B, A and B, and a filter
                                // already holding C, give the candidates A and B after sorting.
                                // They are listed unticked below the ticked C.
                                this.list_filter_symbol_temp.Add(data.Symbol);
                            }
                        }
                        this.list_filter_symbol_temp.Sort();
                        foreach (string symbol in this.list_filter_symbol_temp)
                        {
                            StackPanel panel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            CheckBox checkBox = new CheckBox {
                                Tag = symbol,
                                VerticalAlignment = VerticalAlignment.Center
                            };
                            checkBox.Click += new RoutedEventHandler(this.checkBox_Click);
                            checkBox.Content = TCoreAPI.Util.GetProductShowName(symbol);
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            panel.Children.Add(checkBox);
                            this.stackPanel_product.Children.Add(panel);
                        }
                        // The snapshot used by Cancel is taken only when the popup opens. While
                        // the popup is open, the _temp list is first used to hold the unticked
                        // candidates.
                        if (!this.floatingFilter.IsOpen)
                        {
                            this.floatingFilter.IsOpen = true;
                            this.checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();
                            this.list_filter_symbol_temp.Clear();
                            foreach (string symbol in this.list_filter_symbol)
                            {
                                this.list_filter_symbol_temp.Add(symbol);
                            }
                        }
                    }
                    else if (this.filter_type == "account")
                    {
                        // Account keys are sorted and shown ticked first, the same as products.
                        this.list_filter_brokerAcc.Sort();
                        this.list_filter_brokerAcc_temp.Clear();
                        foreach (string brokerAcc in this.list_filter_brokerAcc)
                        {
                            StackPanel panel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            CheckBox checkBox = new CheckBox {
                                Tag = brokerAcc,
                                IsChecked = true,
                                VerticalAlignment = VerticalAlignment.Center
                            };
                            checkBox.Click += new RoutedEventHandler(this.checkBox_Click);
                            TextBlock block = new TextBlock();
                            // The key has the form "BrokerID-Account". The broker ID is replaced
                            // by the broker name and the other parts are kept. For example,
                            // "B1-ACC-01" becomes "<name of B1>-ACC-01". A key without '-' is
                            // shown unchanged.
                            string[] parts = brokerAcc.Split(new char[] { '-' });
                            if (parts.Length > 1)
                            {
                                string broker_id = parts[0];
                                string brokerName = TCoreAPI.Util.GetBrokerName(broker_id);
                                string displayName = brokerName;
                                for (int i = 1; i < parts.Length; i++)
                                {
                                    displayName = displayName + "-" + parts[i];
                                }
                                block.Text = displayName;
                            }
                            else
                            {
                                block.Text = brokerAcc;
                            }
                            checkBox.Content = block;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            panel.Children.Add(checkBox);
                            this.stackPanel_product.Children.Add(panel);
                        }
                        foreach (PositionData data in Common.list_all_position.ToList<PositionData>())
                        {
                            // The account key is BrokerID and Account joined with '-', the same
                            // form that dict_groupID_showAcc, checkBox_Click and SetFilter use.
                            string item = data.BrokerID + "-" + data.Account;
                            if ((data.IsShow && !this.list_filter_brokerAcc.Contains(item)) && (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(item)) && !this.list_filter_brokerAcc_temp.Contains(item))
                            {
                                this.list_filter_brokerAcc_temp.Add(item);
                            }
                        }
                        this.list_filter_brokerAcc_temp.Sort();
                        foreach (string brokerAcc in this.list_filter_brokerAcc_temp)
                        {
                            StackPanel panel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            CheckBox checkBox = new CheckBox {
                                Tag = brokerAcc,
                                VerticalAlignment = VerticalAlignment.Center
                            };
                            checkBox.Click += new RoutedEventHandler(this.checkBox_Click);
                            TextBlock block = new TextBlock();
                            string[] parts = brokerAcc.Split(new char[] { '-' });
                            if (parts.Length > 1)
                            {
                                string broker_id = parts[0];
                                string brokerName = TCoreAPI.Util.GetBrokerName(broker_id);
                                string displayName = brokerName;
                                for (int j = 1; j < parts.Length; j++)
                                {
                                    displayName = displayName + "-" + parts[j];
                                }
                                block.Text = displayName;
                            }
                            else
                            {
                                block.Text = brokerAcc;
                            }
                            checkBox.Content = block;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            panel.Children.Add(checkBox);
                            this.stackPanel_product.Children.Add(panel);
                        }
                        if (!this.floatingFilter.IsOpen)
                        {
                            this.floatingFilter.IsOpen = true;
                            this.checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();
                            this.list_filter_brokerAcc_temp.Clear();
                            foreach (string brokerAcc in this.list_filter_brokerAcc)
                            {
                                this.list_filter_brokerAcc_temp.Add(brokerAcc);
                            }
                        }
                    }
                    else if (this.filter_type == "currency")
                    {
                        this.list_filter_currency.Sort();
                        this.list_filter_currency_temp.Clear();
                        foreach (string currency in this.list_filter_currency)
                        {
                            StackPanel panel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            CheckBox checkBox = new CheckBox {
                                Tag = currency,
                                IsChecked = true,
                                VerticalAlignment = VerticalAlignment.Center
                            };
                            checkBox.Click += new RoutedEventHandler(this.checkBox_Click);
                            // Currency codes are shown as they are, with no display-name lookup.
                            checkBox.Content = currency;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            panel.Children.Add(checkBox);
                            this.stackPanel_product.Children.Add(panel);
                        }
                        foreach (PositionData data in Common.list_all_position.ToList<PositionData>())
                        {
                            // Currency candidates come from CurrencyToClient, the same field that
                            // SetFilter compares against the currency list.
                            string currencyToClient = data.CurrencyToClient;
                            if ((data.IsShow && !this.list_filter_currency.Contains(currencyToClient)) && (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account)) && !this.list_filter_currency_temp.Contains(currencyToClient))
                            {
                                this.list_filter_currency_temp.Add(currencyToClient);
                            }
                        }
                        this.list_filter_currency_temp.Sort();
                        foreach (string currency in this.list_filter_currency_temp)
                        {
                            StackPanel panel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal
                            };
                            CheckBox checkBox = new CheckBox {
                                Tag = currency,
                                VerticalAlignment = VerticalAlignment.Center
                            };
                            checkBox.Click += new RoutedEventHandler(this.checkBox_Click);
                            checkBox.Content = currency;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            panel.Children.Add(checkBox);
                            this.stackPanel_product.Children.Add(panel);
                        }
                        if (!this.floatingFilter.IsOpen)
                        {
                            this.floatingFilter.IsOpen = true;
                            // The all box label uses the currency header resource, the same key
                            // that locates the currency column.
                            this.checkBox_filterAll.Content = Func.GetResource("PositionReport.k42", "").ToString();
                            this.list_filter_currency_temp.Clear();
                            foreach (string currency in this.list_filter_currency)
                            {
                                this.list_filter_currency_temp.Add(currency);
                            }
                        }
                    }
                }
                // Marks the click as handled so the header does not also start a column sort.
                e.Handled = true;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// The greyed-out exercise icon only shows the message dialog with code 9.
        /// </summary>
        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DialogWindow window = new DialogWindow(9, true, "", "") {
                    Owner = Application.Current.MainWindow
                };
                window.ShowDialog();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Handles a click on the exercise icon, whose Tag carries the row.
        /// </summary>
        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Exercise needs a positive LongAvailable. Otherwise the message with code 10 is
                // shown and the attempt is logged.
                PositionData tag = (sender as Image).Tag as PositionData;
                if (tag.LongAvailable > 0)
                {
                    // ExerciseWindow is shown modally and no Owner is set for it here.
                    ExerciseWindow window = new ExerciseWindow(tag);
                    window.ShowDialog();
                }
                else
                {
                    Func.SystemLogger(LogInfo, this, new string[] { "可行权数量不足 Symbol=" + tag.Symbol + " LongAvailable=" + tag.LongAvailable });
                    DialogWindow dialog = new DialogWindow(10, true, "", "") {
                        Owner = Application.Current.MainWindow
                    };
                    dialog.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Self Close is enabled only for a selected row whose symbol starts with "TC.O.SHFE".
        /// </summary>
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.myDataGrid.SelectedItem != null)
                {
                    object selectedItem = this.myDataGrid.SelectedItem;
                    PositionData data = selectedItem as PositionData;
                    // A selected item that is not a PositionData leaves the button as it was.
                    if (data != null)
                    {
                        if (data.Symbol.StartsWith("TC.O.SHFE"))
                        {
                            this.btn_selfclose.IsEnabled = true;
                        }
                        else
                        {
                            this.btn_selfclose.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    this.btn_selfclose.IsEnabled = false;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Applies one quote to every row with that symbol, and to every row that uses it as its
        /// future, recomputing display prices, market value, P/L, change and colours. SecurityType
        /// 1 is stock, 2 is future and 3 is option. Any other type is ignored.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                // Every field starts empty or zero. If the cast in a case throws, symbol stays
                // empty and no row is touched. A failure after the symbol has been read still lets
                // the rows update with the fields read so far.
                string securityName = "";
                string month = "";
                string symbol = "";
                long tradingPrice = 0L;
                long referencePrice = 0L;
                long upperLimitPrice = 0L;
                long lowerLimitPrice = 0L;
                long settlementPrice = 0L;
                long prevSettlementPrice = 0L;
                long bid = 0L;
                long ask = 0L;
                long change = 0L;
                string callPut = "";
                string endDate = "";
                int bidVolume = 0;
                int askVolume = 0;
                string strikePrice = "";
                string future = "";
                string underlying = "";
                string optionStyle = "";
                // Today's local date is paired with the quote time so that the string parses as a
                // full date and time.
                string today = DateTime.Now.ToString("yyyy/MM/dd");
                string filledTime = "";
                switch (SecurityType)
                {
                    case 1:
                        try
                        {
                            // A QuoteData of another type makes this cast throw, and the catch for
                            // this case logs it.
                            TCQuoteWrapperAPILib.QuoteDataStock stock = (TCQuoteWrapperAPILib.QuoteDataStock) QuoteData;
                            // Each symbol's first quote is logged once. The list is cleared on
                            // reload and on unsubscribe, so the next first quote is logged again.
                            if (!this.list_log_quote_symbol.Contains(stock.Symbol))
                            {
                                this.list_log_quote_symbol.Add(stock.Symbol);
                                Func.SystemLogger(LogInfo, this, new string[] { string.Concat(new object[] { "[OnQuote] ", stock.Symbol, " TradingPrice=", stock.TradingPrice, " ReferencePrice=", stock.ReferencePrice, " YClosedPrice=", stock.YClosedPrice }) });
                            }
                            securityName = stock.SecurityName;
                            symbol = stock.Symbol;
                            tradingPrice = stock.TradingPrice;
                            // Falls back from the last trade price to the reference price and then
                            // to the previous close, so a symbol with no trade today still gets a
                            // price.
                            if (tradingPrice <= 0L)
                            {
                                tradingPrice = stock.ReferencePrice;
                            }
                            if (tradingPrice <= 0L)
                            {
                                tradingPrice = stock.YClosedPrice;
                            }
                            // The reference price is kept raw for the change percentage and for
                            // the colour comparisons below.
                            referencePrice = stock.ReferencePrice;
                            upperLimitPrice = stock.UpperLimitPrice;
                            lowerLimitPrice = stock.LowerLimitPrice;
                            bid = stock.Bid;
                            ask = stock.Ask;
                            // Change, bid and ask use long.MinValue as their "missing" marker,
                            // which the row update checks before using them.
                            change = stock.Change;
                            bidVolume = stock.BidVolume;
                            askVolume = stock.AskVolume;
                            try
                            {
                                // FilledTime is packed as HHMMSS and read as UTC. For example,
                                // 13015 becomes "01:30:15" UTC, which is then converted to local
                                // time. A bad value leaves the time empty.
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", (stock.FilledTime / 10000L) % 100L, (stock.FilledTime / 100L) % 100L, stock.FilledTime % 100L);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                filledTime = "";
                            }
                        }
                        catch (Exception exception)
                        {
                            Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                        }
                        break;

                    case 2:
                        try
                        {
                            // Futures add month and settlement fields. The previous settlement is
                            // taken from the reference price.
                            TCQuoteWrapperAPILib.QuoteDataFuture futureQuote = (TCQuoteWrapperAPILib.QuoteDataFuture) QuoteData;
                            if (!this.list_log_quote_symbol.Contains(futureQuote.Symbol))
                            {
                                this.list_log_quote_symbol.Add(futureQuote.Symbol);
                                Func.SystemLogger(LogInfo, this, new string[] { string.Concat(new object[] { "[OnQuote] ", futureQuote.Symbol, " TradingPrice=", futureQuote.TradingPrice, " ReferencePrice=", futureQuote.ReferencePrice, " YClosedPrice=", futureQuote.YClosedPrice }) });
                            }
                            securityName = futureQuote.SecurityName;
                            month = futureQuote.Month;
                            symbol = futureQuote.Symbol;
                            tradingPrice = futureQuote.TradingPrice;
                            if (tradingPrice <= 0L)
                            {
                                tradingPrice = futureQuote.ReferencePrice;
                            }
                            if (tradingPrice <= 0L)
                            {
                                tradingPrice = futureQuote.YClosedPrice;
                            }
                            referencePrice = futureQuote.ReferencePrice;
                            upperLimitPrice = futureQuote.UpperLimitPrice;
                            lowerLimitPrice = futureQuote.LowerLimitPrice;
                            bid = futureQuote.Bid;
                            ask = futureQuote.Ask;
                            change = futureQuote.Change;
                            bidVolume = futureQuote.BidVolume;
                            askVolume = futureQuote.AskVolume;
                            month = futureQuote.Month;
                            settlementPrice = futureQuote.SettlementPrice;
                            prevSettlementPrice = futureQuote.ReferencePrice;
                            try
                            {
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", (futureQuote.FilledTime / 10000L) % 100L, (futureQuote.FilledTime / 100L) % 100L, futureQuote.FilledTime % 100L);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                filledTime = "";
                            }
                        }
                        catch (Exception exception)
                        {
                            Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                        }
                        break;

                    case 3:
                        try
                        {
                            // Options add call or put, strike, expiry, underlying and the linked
                            // future.
                            TCQuoteWrapperAPILib.QuoteDataOption option = (TCQuoteWrapperAPILib.QuoteDataOption) QuoteData;
                            if (!this.list_log_quote_symbol.Contains(option.Symbol))
                            {
                                this.list_log_quote_symbol.Add(option.Symbol);
                                Func.SystemLogger(LogInfo, this, new string[] { string.Concat(new object[] { "[OnQuote] ", option.Symbol, " TradingPrice=", option.TradingPrice, " ReferencePrice=", option.ReferencePrice, " YClosedPrice=", option.YClosedPrice }) });
                            }
                            securityName = option.SecurityName;
                            month = option.Month;
                            symbol = option.Symbol;
                            tradingPrice = option.TradingPrice;
                            if (tradingPrice <= 0L)
                            {
                                tradingPrice = option.ReferencePrice;
                            }
                            if (tradingPrice <= 0L)
                            {
                                tradingPrice = option.YClosedPrice;
                            }
                            referencePrice = option.ReferencePrice;
                            upperLimitPrice = option.UpperLimitPrice;
                            lowerLimitPrice = option.LowerLimitPrice;
                            bid = option.Bid;
                            ask = option.Ask;
                            change = option.Change;
                            bidVolume = option.BidVolume;
                            askVolume = option.AskVolume;
                            if (TCoreAPI.Util.GetExpirationDate(option.Symbol) == "")
                            {
                                endDate = "";
                            }
                            else
                            {
                                string expirationDate = TCoreAPI.Util.GetExpirationDate(option.Symbol);
                                // The expiration date is expected as yyyyMMdd. For example,
                                // 20240621 becomes "2024/06/21". A shorter string throws, and the
                                // error is logged by the outer catch.
                                endDate = expirationDate.Substring(0, 4) + "/" + expirationDate.Substring(4, 2) + "/" + expirationDate.Substring(6, 2);
                            }
                            callPut = option.CallPut;
                            // A missing strike (long.MinValue) gives an empty string instead of a
                            // converted price.
                            strikePrice = (option.StrikePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(option.Symbol, option.StrikePrice);
                            month = option.Month;
                            settlementPrice = option.SettlementPrice;
                            prevSettlementPrice = option.ReferencePrice;
                            // Future and underlying stay empty for stock and future quotes, so
                            // rows of those types get an empty Future.
                            future = option.Future;
                            underlying = option.Underlying;
                            // An empty option style leaves optionStyle empty, and the row then
                            // keeps its earlier style.
                            if (option.OptionStyle != "")
                            {
                                optionStyle = option.OptionStyle;
                            }
                            try
                            {
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", (option.FilledTime / 10000L) % 100L, (option.FilledTime / 100L) % 100L, option.FilledTime % 100L);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                filledTime = "";
                            }
                        }
                        catch (Exception exception)
                        {
                            Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                        }
                        break;

                    default:
                        return;
                }
                // An empty symbol means the quote could not be read, so nothing is cached or
                // applied.
                if (symbol != "")
                {
                    // Keeps the first quote object seen for each symbol so that rows added later
                    // can be filled from it in UseQuoteData. Later quotes do not replace it.
                    if (!this.dict_quoteData.ContainsKey(symbol))
                    {
                        this.dict_quoteData[symbol] = QuoteData;
                    }
                    // With a non-null positionData only the cache above is updated and no row
                    // changes. Every call in this control passes null.
                    if (positionData == null)
                    {
                        // Only rows currently in the grid are updated. A row that was filtered out
                        // and later restored is refilled by UseQuoteData only if it still has no
                        // QuoteData.
                        for (int i = 0; i < Common.positionDatas.Count; i++)
                        {
                            try
                            {
                                PositionData data = Common.positionDatas[i];
                                // Skips rows whose account is not in Common.accountMap.
                                if (!Common.accountMap.Keys.ToList<string>().Contains(data.BrokerID + "-" + data.Account))
                                {
                                    continue;
                                }
                                if (data.Symbol == symbol)
                                {
                                    // A row's QuoteData is set once. UseQuoteData treats a null
                                    // value as "this row still needs a replay".
                                    if (data.QuoteData == null)
                                    {
                                        data.QuoteData = QuoteData;
                                    }
                                    // The time column changes only when FilledTime parsed, so a
                                    // bad time keeps the last good one.
                                    if (filledTime != "")
                                    {
                                        data.Time = filledTime;
                                    }
                                    // The underlying future is set only once per row. If it is
                                    // already subscribed, the row copies the future fields from a
                                    // row that already has them instead of waiting for the next
                                    // tick.
                                    if ((data.Future == null) || (data.Future == ""))
                                    {
                                        data.Future = future;
                                        if (data.Future != "")
                                        {
                                            // A future seen for the first time is subscribed and
                                            // added to the shared list. Its own quotes then fill
                                            // the future fields through the branch further down.
                                            if (!m_subSymbolList.Contains(data.Future))
                                            {
                                                Func.SystemLogger(LogInfo, this, new string[] { "訂閱future " + data.Future });
                                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Future);
                                                m_subSymbolList.Add(data.Future);
                                            }
                                            else
                                            {
                                                // The search stops at the first row that either
                                                // trades the future itself or shares it and already
                                                // has future fields. If none has them yet, the
                                                // fields stay empty until the future's next tick.
                                                foreach (PositionData p in Common.list_all_position.ToList<PositionData>())
                                                {
                                                    if (((p.Symbol == data.Future) && (p.Change != null)) && (p.ChangePercent != null))
                                                    {
                                                        data.FutureName = p.ProductName;
                                                        data.FutureTradingPrice = p.TradingPrice;
                                                        data.FutureSettlementPrice = p.SettlementPrice;
                                                        data.FuturePrevSettlementPrice = p.PrevSettlementPrice;
                                                        data.FutureChange = p.Change;
                                                        data.FutureChangePercent = p.ChangePercent;
                                                        data.ColorFuture = p.ColorTrade;
                                                        break;
                                                    }
                                                    if (((p.Future == data.Future) && (p.FutureChange != null)) && (p.FutureChangePercent != null))
                                                    {
                                                        data.FutureName = p.FutureName;
                                                        data.FutureTradingPrice = p.FutureTradingPrice;
                                                        data.FutureSettlementPrice = p.FutureSettlementPrice;
                                                        data.FuturePrevSettlementPrice = p.FuturePrevSettlementPrice;
                                                        data.FutureChange = p.FutureChange;
                                                        data.FutureChangePercent = p.FutureChangePercent;
                                                        data.ColorFuture = p.ColorFuture;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Underlying is overwritten on every quote, unlike Future and
                                    // EndDate.
                                    data.Underlying = underlying;
                                    // ConvertToDisplay turns each raw price into display text for
                                    // the symbol. The market value step below parses that text
                                    // back.
                                    data.TradingPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, tradingPrice);
                                    data.UpperLimitPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, upperLimitPrice);
                                    data.LowerLimitPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, lowerLimitPrice);
                                    data.ReferencePrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, referencePrice);
                                    data.SettlementPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, settlementPrice);
                                    data.PrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, prevSettlementPrice);
                                    // The point value is read from instrument info as text. A
                                    // missing or non-numeric value shows "-" as the market value.
                                    TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                                    decimal pointValue = 0M;
                                    decimal marketValue = 0M;
                                    if (decimal.TryParse(instrumentInfo.PointValue, out pointValue))
                                    {
                                        decimal price = 0M;
                                        decimal.TryParse(data.TradingPrice, out price);
                                        // A price of zero, or one that did not parse, falls back
                                        // to the reference price text.
                                        if (price <= 0M)
                                        {
                                            decimal.TryParse(data.ReferencePrice, out price);
                                        }
                                        // Market value is price × point value × Qty, with the sign
                                        // flipped for side 2. For example, 12.5 × 50 × 3 gives
                                        // 1875, which becomes -1875 for side 2. When the point
                                        // value cannot be parsed, "-" is shown and the colour
                                        // stays 0.
                                        marketValue = (price * pointValue) * ((decimal) data.Qty);
                                        if (data.Side == 2)
                                        {
                                            marketValue = -marketValue;
                                        }
                                        // The N format uses two decimals and the current culture's
                                        // group separator, so 1875 becomes "1,875.00" in an
                                        // English culture. CalculatePL parses it back with
                                        // decimal.TryParse, whose default style accepts that
                                        // separator.
                                        data.MarketValue = ((double) marketValue).ToString("N");
                                    }
                                    else
                                    {
                                        data.MarketValue = "-";
                                    }
                                    int colorValue = 0;
                                    if (marketValue > 0M)
                                    {
                                        colorValue = 1;
                                    }
                                    else if (marketValue < 0M)
                                    {
                                        colorValue = 2;
                                    }
                                    data.ColorValue = colorValue;
                                    // P/L uses the MarketValue string that was just set, so it
                                    // must come after the market value step.
                                    this.CalculatePL(data);
                                    // The account's P/L total is recalculated after each row
                                    // update. A quote that matches several rows therefore causes
                                    // one recalculation per row, but unchanged totals are not
                                    // broadcast.
                                    this.SendTotalPLToMargin(data.BrokerID + "-" + data.Account);
                                    // For example, change -25 gives "▼" followed by the display
                                    // form of 25, change 25 gives "▲" followed by it, and 0 gives
                                    // an empty string.
                                    string changeText = "";
                                    if (change != long.MinValue)
                                    {
                                        changeText = (change < 0L) ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(change))) : ((change > 0L) ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(symbol, change)) : "");
                                    }
                                    data.Change = changeText;
                                    string changePercent = "0.00%";
                                    // long.MinValue marks a missing field. A zero reference price
                                    // shows "－" instead of dividing by zero. For example, change
                                    // 150 against reference 10000 gives "1.50%".
                                    if ((change != long.MinValue) && (referencePrice != long.MinValue))
                                    {
                                        if (referencePrice == 0L)
                                        {
                                            changePercent = "－";
                                        }
                                        else
                                        {
                                            changePercent = string.Format("{0:0.00}%", (((double) change) / ((double) referencePrice)) * 100.0);
                                        }
                                    }
                                    data.ChangePercent = changePercent;
                                    // When bid is missing, the Bid text keeps its last value while
                                    // its colour drops to 0. Ask works the same way.
                                    int colorBid = 0;
                                    if (bid != long.MinValue)
                                    {
                                        data.Bid = TCoreAPI.Util.ConvertToDisplay(data.Symbol, bid);
                                        colorBid = Common.getColorType(1, bid, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    data.ColorBid = colorBid;
                                    int colorAsk = 0;
                                    if (ask != long.MinValue)
                                    {
                                        data.Ask = TCoreAPI.Util.ConvertToDisplay(data.Symbol, ask);
                                        colorAsk = Common.getColorType(1, ask, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    }
                                    data.ColorAsk = colorAsk;
                                    // Common.getColorType compares a price with the reference and
                                    // limit prices. Mode 1 is used for every colour in this
                                    // method.
                                    int colorTrade = Common.getColorType(1, tradingPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    data.ColorTrade = colorTrade;
                                    int colorSettlement = 0;
                                    // Settlement change is shown only when the settlement text is
                                    // present and is not "-".
                                    if (((data.SettlementPrice != null) && (data.SettlementPrice != "-")) && (data.SettlementPrice != ""))
                                    {
                                        colorSettlement = Common.getColorType(1, settlementPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                        string settlementPriceChange = "";
                                        // For example, settlement 10150 against reference 10000
                                        // gives 150, shown with ▲ and as 1.50%. A difference of 0
                                        // shows "-".
                                        long settlementDiff = settlementPrice - referencePrice;
                                        if (settlementDiff == 0L)
                                        {
                                            settlementPriceChange = "-";
                                        }
                                        else if (settlementDiff != long.MinValue)
                                        {
                                            settlementPriceChange = (settlementDiff < 0L) ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(settlementDiff))) : ((settlementDiff > 0L) ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(symbol, settlementDiff)) : "");
                                        }
                                        data.SettlementPriceChange = settlementPriceChange;
                                        string settlementPriceChangePercent = "0.00%";
                                        if (referencePrice == 0L)
                                        {
                                            settlementPriceChangePercent = "－";
                                        }
                                        else
                                        {
                                            settlementPriceChangePercent = string.Format("{0:0.00}%", (((double) settlementDiff) / ((double) referencePrice)) * 100.0);
                                        }
                                        data.SettlementPriceChangePercent = settlementPriceChangePercent;
                                    }
                                    data.ColorSettlementPrice = colorSettlement;
                                    // The upper and lower limit cells always get the fixed colour
                                    // codes 3 and 4.
                                    data.ColorUpper = 3;
                                    data.ColorLower = 4;
                                    long avgPrice = data.AvgPrice;
                                    int colorAvgPrice = Common.getColorType(1, avgPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    data.ColorAvgPrice = colorAvgPrice;
                                    data.CallPut = callPut;
                                    // EndDate is written only once per row. The UserControl5
                                    // refresh is queued on the dispatcher, so this method does not
                                    // wait for it.
                                    if ((data.EndDate == null) || (data.EndDate == ""))
                                    {
                                        data.EndDate = endDate;
                                        // A newly known end date can change how UserControl5
                                        // groups or filters its rows, so its view is refreshed at
                                        // background priority.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart) delegate {
                                            try
                                            {
                                                if (UserControl5.view != null)
                                                {
                                                    UserControl5.view.Refresh();
                                                }
                                            }
                                            catch (Exception exception)
                                            {
                                                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                                            }
                                        });
                                    }
                                    // The remaining fields are overwritten on every quote for the
                                    // symbol, including empty strike and month values.
                                    data.BidVolume = bidVolume;
                                    data.AskVolume = askVolume;
                                    data.StrikePrice = strikePrice;
                                    data.Month = month;
                                    data.SecurityName = securityName;
                                    if (optionStyle != "")
                                    {
                                        data.OptionStyle = optionStyle;
                                    }
                                }
                                else if ((data.Future != null) && (data.Future == symbol))
                                {
                                    // The future's display name is looked up by symbol, not read
                                    // from the quote.
                                    data.FutureName = TCoreAPI.Util.GetProductShowName(symbol);
                                    data.FutureTradingPrice = TCoreAPI.Util.ConvertToDisplay(symbol, tradingPrice);
                                    data.FutureSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, settlementPrice);
                                    data.FuturePrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(symbol, prevSettlementPrice);
                                    string futureChange = "";
                                    if (change != long.MinValue)
                                    {
                                        futureChange = (change < 0L) ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(symbol, Math.Abs(change))) : ((change > 0L) ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(symbol, change)) : "");
                                    }
                                    data.FutureChange = futureChange;
                                    string futureChangePercent = "0.00%";
                                    if ((change != long.MinValue) && (referencePrice != long.MinValue))
                                    {
                                        if (referencePrice == 0L)
                                        {
                                            futureChangePercent = "－";
                                        }
                                        else
                                        {
                                            futureChangePercent = string.Format("{0:0.00}%", (((double) change) / ((double) referencePrice)) * 100.0);
                                        }
                                    }
                                    data.FutureChangePercent = futureChangePercent;
                                    // The future's colour uses the same comparison as ColorTrade.
                                    int colorFuture = Common.getColorType(1, tradingPrice, referencePrice, upperLimitPrice, lowerLimitPrice);
                                    data.ColorFuture = colorFuture;
                                }
                            }
                            catch (Exception exception)
                            {
                                Func.SystemLogger(LogError, this, new string[] { "SecurityType=" + SecurityType + " " + exception.Message + Environment.NewLine + exception.StackTrace });
                            }
                        }
                    }
                }
            }
            catch (Exception exception2)
            {
                Func.SystemLogger(LogError, this, new string[] { exception2.Message + Environment.NewLine + exception2.StackTrace });
            }
        }

        /// <summary>
        /// Applies option Greeks to every row with the same symbol. Missing values (long.MinValue)
        /// become 0, or an empty string for the theoretical value. All values are scaled by 10^10,
        /// and delta has a further division by 100.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                // Volatility and rho text default to "0", and the theoretical value to an empty
                // string, when the field is missing.
                string hv20 = "";
                string iv = "";
                string biv = "";
                string siv = "";
                string piv = "";
                string rho = "";
                string theory = "";
                // QuoteData must be an OptionGreeks. Any other object throws here, and the whole
                // update is logged and skipped.
                TCQuoteWrapperAPILib.OptionGreeks greeks = (TCQuoteWrapperAPILib.OptionGreeks) QuoteData;
                // Only the first Greeks object for each non-empty symbol is kept, for
                // UseQuoteDataGreeks.
                if ((greeks.Symbol != "") && !this.dict_quoteDataGreeks.ContainsKey(greeks.Symbol))
                {
                    this.dict_quoteDataGreeks[greeks.Symbol] = QuoteData;
                }
                // For example, a raw value of 253000000000 is 25.3 after dividing by 10^10, and
                // with frac_IV 2 it shows as "25.30".
                hv20 = (greeks.HV_W4 == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal) (((decimal) greeks.HV_W4) / 10000000000M), Common.frac_IV));
                iv = (greeks.ImpVol == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal) (((decimal) greeks.ImpVol) / 10000000000M), Common.frac_IV));
                biv = (greeks.BIV == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal) (((decimal) greeks.BIV) / 10000000000M), Common.frac_IV));
                siv = (greeks.SIV == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal) (((decimal) greeks.SIV) / 10000000000M), Common.frac_IV));
                piv = (greeks.PreImpVol == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal) (((decimal) greeks.PreImpVol) / 10000000000M), Common.frac_IV));
                rho = (greeks.Rho == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_Rho + "}", Math.Round((decimal) (((decimal) greeks.Rho) / 10000000000M), Common.frac_Rho));
                // The theoretical value is left unrounded here and rounded to the tick size's
                // decimals below.
                theory = (greeks.TheoVal == long.MinValue) ? "" : ((((decimal) greeks.TheoVal) / 10000000000M)).ToString();
                // For example, a raw delta of 5000000000000 becomes 500 after dividing by 10^10,
                // and then 5 after the extra division by 100.
                decimal delta = (greeks.Delta == long.MinValue) ? 0M : Math.Round((decimal) ((((decimal) greeks.Delta) / 10000000000M) / 100M), Common.frac_Delta);
                decimal gamma = (greeks.Gamma == long.MinValue) ? 0M : Math.Round((decimal) (((decimal) greeks.Gamma) / 10000000000M), Common.frac_Gamma);
                decimal theta = (greeks.Theta == long.MinValue) ? 0M : Math.Round((decimal) (((decimal) greeks.Theta) / 10000000000M), Common.frac_Theta);
                decimal vega = (greeks.Vega == long.MinValue) ? 0M : Math.Round((decimal) (((decimal) greeks.Vega) / 10000000000M), Common.frac_Vega);
                if (theory != "")
                {
                    TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(greeks.Symbol);
                    double tickSize = 0.0;
                    int decimals = -1;
                    // A tick size that does not parse gives 0 decimals, so the theoretical value
                    // is shown as a whole number.
                    if (double.TryParse(instrumentInfo.TickSize, out tickSize))
                    {
                        // The number of decimals in the theoretical price is taken from the tick
                        // size. For example, "0.05" gives 2 and "1" gives 0, and the price is
                        // rounded with midpoints away from zero.
                        string s = tickSize.ToString();
                        // A tick size that double.ToString writes with an exponent, such as 1E-05,
                        // has no '.' and gives 0 decimals.
                        if (s.IndexOf('.') > 0)
                        {
                            decimals = (s.Length - s.IndexOf('.')) - 1;
                        }
                        else
                        {
                            decimals = 0;
                        }
                    }
                    else
                    {
                        decimals = 0;
                    }
                    // The text made by decimal.ToString is parsed back in the same culture and
                    // then rounded. For example, 12.3456 with 2 decimals gives "12.35".
                    theory = string.Format("{0:F" + decimals + "}", Math.Round(decimal.Parse(theory), decimals, MidpointRounding.AwayFromZero));
                }
                // Every matching grid row gets the same values. Rows that are not in the grid get
                // nothing.
                for (int i = 0; i < Common.positionDatas.Count; i++)
                {
                    try
                    {
                        PositionData data = Common.positionDatas[i];
                        if (data.Symbol == greeks.Symbol)
                        {
                            // QuoteDataGreeks is set once, and UseQuoteDataGreeks treats a
                            // non-null value as "already served".
                            if (data.QuoteDataGreeks == null)
                            {
                                data.QuoteDataGreeks = QuoteData;
                            }
                            // Delta, gamma, theta and vega are each formatted with their own
                            // decimal count from Common.
                            string deltaText = string.Format("{0:F" + Common.frac_Delta + "}", delta);
                            // Futures always show a delta of 1.
                            if (greeks.Symbol.StartsWith("TC.F."))
                            {
                                deltaText = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                            }
                            string gammaText = string.Format("{0:F" + Common.frac_Gamma + "}", gamma);
                            string thetaText = string.Format("{0:F" + Common.frac_Theta + "}", theta);
                            string vegaText = string.Format("{0:F" + Common.frac_Vega + "}", vega);
                            data.HV20 = hv20;
                            data.IV = iv;
                            data.BIV = biv;
                            data.SIV = siv;
                            data.PIV = piv;
                            data.Delta = deltaText;
                            data.Gamma = gammaText;
                            data.Theta = thetaText;
                            data.Vega = vegaText;
                            data.Rho = rho;
                            data.Theory = theory;
                        }
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                    }
                }
            }
            catch (Exception exception2)
            {
                Func.SystemLogger(LogError, this, new string[] { exception2.Message + Environment.NewLine + exception2.StackTrace });
            }
        }

        /// <summary>
        /// Dispatches the framework messages registered in the constructor, using the group name.
        /// Messages with a group name not listed here are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The group name picks the branch. MsgData carries the payload, and its type
                // depends on the branch.
                if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow")
                {
                    int result = 0;
                    // The payload must be an integer message code. Anything else is ignored.
                    // ReloadTimeOut sends code 8 through the same path.
                    if (int.TryParse(MsgData.ToString(), out result))
                    {
                        this.ShowQueryFaileMessageWindow(result);
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingPosition")
                {
                    // The overlay stays visible until OrderManager_PositionReloadOK arrives or the
                    // query-failure dialog closes.
                    this.border_loading.Visibility = Visibility.Visible;
                    string path = Prop.AppDictionariesRPath;
                    this.image_loading.GifSource = "pack://siteoforigin:,,,/" + path + "Images/loading.gif";
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // When symbol lookup data changes, rows with an empty product name get the
                    // looked-up name. Names that are already set are kept.
                    foreach (PositionData current in Common.list_all_position.ToList<PositionData>())
                    {
                        if (current.ProductName == "")
                        {
                            current.ProductName = TCoreAPI.Util.GetSymbolName(current.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_PositionReloadOK")
                {
                    // Disposing the timer stops the timeout dialog from appearing for this reload.
                    if (this.reloadTimer != null)
                    {
                        this.reloadTimer.Dispose();
                        this.reloadTimer = null;
                    }
                    this.btn_reload.IsEnabled = true;
                    this.btn_reload.Content = Func.GetResource("PositionReport.k002", "Reload").ToString();
                    this.border_loading.Visibility = Visibility.Collapsed;
                }
                else if (Group.ToString() == "OrderManager_PositionFreezeColumn")
                {
                    // The payload is the new frozen column count. A non-integer throws and is
                    // logged.
                    this.myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    string filter = MsgData.ToString();
                    if (filter == "")
                    {
                        this.SetFilter(null);
                    }
                    else
                    {
                        // For example, "A.B.C.D,A.B.C" gives two entries. SetFilter matches each
                        // one against a symbol's first four or first three dot-separated parts.
                        List<string> list_symbol = new List<string>(filter.Split(new char[] { ',' }));
                        this.SetFilter(list_symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    string enable = MsgData.ToString();
                    // "1" enables the header analysis box, and any other text disables it.
                    this.sodata.EnableAnalysisAll = enable == "1";
                }
                else if (((Group.ToString() == "OrderManager_RefreshPositionData") || (Group.ToString() == "OrderManager_RefreshPositionData_Now")) || (Group.ToString() == "OrderManager_RefreshData"))
                {
                    // When a group is active, refresh messages must carry the matching group ID.
                    // Messages with no group ID or another group's ID are dropped.
                    if (ToggleButtons.groupID != "")
                    {
                        if ((MsgData == null) || (MsgData.ToString() == ""))
                        {
                            return;
                        }
                        string groupID = MsgData.ToString();
                        if (groupID != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }
                    // IsAnalysisAll is recomputed the same way as in CheckBox_Click before the
                    // rows are re-synced.
                    this.sodata.IsAnalysisAll = false;
                    if (this.myDataGrid.Items.Count > 0)
                    {
                        bool isAnalysisAll = true;
                        int enabledCount = 0;
                        foreach (PositionData data in this.myDataGrid.Items)
                        {
                            if (data.EnableAnalysis)
                            {
                                enabledCount++;
                                if (!data.IsAnalysis)
                                {
                                    isAnalysisAll = false;
                                    break;
                                }
                            }
                        }
                        if (enabledCount > 0)
                        {
                            this.sodata.IsAnalysisAll = isAnalysisAll;
                        }
                    }
                    this.SetFilter(null);
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // Sets the shared product type that SetFilter reads. The rows do not change
                    // until SetFilter runs again.
                    int productType = int.Parse(MsgData.ToString());
                    ToggleButtons.productType = productType;
                }
                else if (Group.ToString() == "OrderManager_PositionColumnIndex")
                {
                    // Unhooks the save handler while the layout is restored, so the restore is not
                    // written back as a user change.
                    this.myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(this.myDataGrid_ColumnDisplayIndexChanged);
                    Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_PositionColumnIndex", this);
                    this.myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(this.myDataGrid_ColumnDisplayIndexChanged);
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    // The payload is a "BrokerID-Account" key. P/L is recomputed for every row of
                    // that account in the shared list, shown or not, and the total is then resent
                    // if it changed.
                    string broker_acc = MsgData.ToString();
                    foreach (PositionData data in Common.list_all_position.ToList<PositionData>())
                    {
                        if ((data.BrokerID + "-" + data.Account) == broker_acc)
                        {
                            this.CalculatePL(data);
                        }
                    }
                    this.SendTotalPLToMargin(broker_acc);
                }
                else if (Group.ToString() == "OrderManager_AddAllPosition")
                {
                    // Marks every row that can be analysed and is not yet analysed, then sends all
                    // of them in one message.
                    List<PositionData> val = new List<PositionData>();
                    foreach (PositionData data in this.myDataGrid.Items)
                    {
                        if (data.EnableAnalysis && !data.IsAnalysis)
                        {
                            data.IsAnalysis = true;
                            val.Add(data);
                        }
                    }
                    // One message carries all newly marked rows, whereas CheckBox_Click sends one
                    // row per message. The list may be empty.
                    Func.SendMessage(this, MessageSend, val, "OrderManager_PositionAddAnalysis");
                    // The header box is set to ticked even when no row could be analysed.
                    this.sodata.IsAnalysisAll = true;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // Enable and disable affect only the close-all and reload buttons.
                    this.btn_allclose.IsEnabled = true;
                    this.btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    this.btn_allclose.IsEnabled = false;
                    this.btn_reload.IsEnabled = false;
                }
                else if (Group.ToString() == "Order.UserControl4.CloseFutureOptionPosition")
                {
                    // An order box without a trade API of its own hands its futures/options order
                    // here, to be sent as CloseFutureOptionPosition sends its orders.
                    TCTradeWrapperAPILib.NOPFutOpt order = (TCTradeWrapperAPILib.NOPFutOpt) MsgData;
                    // Code 9 is the same NewOrder2 call code that CloseFutureOptionPosition uses.
                    // A negative return shows the API's error text together with the symbol name.
                    int result = ToggleButtons.TradeAPI.NewOrder2(9, order);
                    Func.SystemLogger(LogInfo, this, new string[] { "[New Order] ●[Symbol]" + order.Symbol + " ●[BrokerID]" + order.BrokerID + " ●[Account]" + order.Account + " ●[OrderQty]" + order.OrderQty + " ret=" + result });
                    if (result < 0)
                    {
                        DialogWindow window = new DialogWindow(6, true, "", "") {
                            Owner = Prop.MainWindow
                        };
                        window.text1.Text = TCoreAPI.Util.GetNewOrderErrorMsg(result) + Environment.NewLine + "(" + TCoreAPI.Util.GetSymbolName(order.Symbol) + ")";
                        window.ShowDialog();
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// The quote API thread: creates and connects the shared quote API and hooks its events.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                // The events are hooked to the instance that started this thread, so every quote
                // callback runs through that instance's handlers.
                QuoteAPI = TCoreAPI.Quote.NewQuote();
                // Quote data goes to QuoteAPI_OnQuoteData. Command messages go to a handler with
                // an empty body.
                QuoteAPI.OnQuoteData += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnQuoteDataEventHandler(this.QuoteAPI_OnQuoteData);
                QuoteAPI.OnCommandMsg += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnCommandMsgEventHandler(this.QuoteAPI_OnCommandMsg);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// DataType 6 carries Greeks and DataType 1 carries a quote. Other data types are ignored.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // SecurityType is passed on unchanged. OnQuote reads it, while OnQuoteGreeks does
                // not.
                if (DataType == 6)
                {
                    this.OnQuoteGreeks(QuoteData, SecurityType, null);
                }
                else if (DataType == 1)
                {
                    this.OnQuote(QuoteData, SecurityType, null);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// A one-shot timer callback. It disposes the timer so StartRefreshTimer can arm a new one,
        /// then reruns SetFilter on the UI thread.
        /// </summary>
        private void RefreshView(object state)
        {
            try
            {
                // The timer is disposed before the refresh is queued, so a StartRefreshTimer call
                // that arrives now arms a new timer instead of being merged into this one.
                if (this.refreshTimer != null)
                {
                    this.refreshTimer.Dispose();
                    this.refreshTimer = null;
                }
                // Background priority lets pending input and rendering run before the filter pass.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart) delegate {
                    this.SetFilter(null);
                });
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Records that the group named in the expander's Tag was collapsed. An expander without a
        /// Tag is ignored.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string key = expander.Tag.ToString();
                // Stores the expanded state of each group name so IsExpandConverter can restore it
                // when the groups are rebuilt.
                IsExpandConverter.dict[key] = false;
            }
        }

        /// <summary>
        /// Records the expanded state under the same key, the counterpart of Expander_Collapsed.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string key = expander.Tag.ToString();
                IsExpandConverter.dict[key] = true;
            }
        }

        /// <summary>
        /// The order of the menu items matters. Item 2 is the freeze item, which
        /// myDataGrid_ContextMenuOpening relabels by index. The Tag values select the action in
        /// subitem_Click.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            // The menu is created outside the try, so if building an item throws, the items added
            // so far are still returned.
            ContextMenu menu = new ContextMenu();
            try
            {
                // subitem_Click has no case for this item's Tag 0, so clicking it does nothing
                // beyond opening its submenu.
                MenuItem item = new MenuItem
                {
                    Header = Func.GetResource("PositionReport.Menu.k00", "Open...").ToString(),
                    Tag = 0,
                    FontSize = 14.0
                };
                item.Click += new RoutedEventHandler(this.subitem_Click);
                menu.Items.Add(item);
                // The chart entry is added only when the system name starts with "MCTrader".
                if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("MCTrader"))
                {
                    MenuItem chartItem = new MenuItem
                    {
                        Header = Func.GetResource("PositionReport.Menu.k02", "Open MC Chart").ToString(),
                        Tag = 6,
                        FontSize = 14.0,
                        Icon = new Image { Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/MultiCharts.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16.0, Width = 16.0 }
                    };
                    chartItem.Click += new RoutedEventHandler(this.subitem_Click);
                    item.Items.Add(chartItem);
                }
                // Flash (Tag 5) and Order Box (Tag 4) sit under Open, after the optional chart
                // item.
                MenuItem flashItem = new MenuItem
                {
                    Header = Func.GetResource("PositionReport.Menu.k01", "Flash").ToString(),
                    Tag = 5,
                    FontSize = 14.0,
                    Icon = new Image { Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16.0, Width = 16.0 }
                };
                flashItem.Click += new RoutedEventHandler(this.subitem_Click);
                item.Items.Add(flashItem);
                MenuItem orderBoxItem = new MenuItem
                {
                    Header = Func.GetResource("PositionReport.k88", "Order Box").ToString(),
                    Tag = 4,
                    FontSize = 14.0,
                    Icon = new Image { Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/order_box.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16.0, Width = 16.0 }
                };
                orderBoxItem.Click += new RoutedEventHandler(this.subitem_Click);
                item.Items.Add(orderBoxItem);
                // This separator is index 1, which keeps the freeze item at index 2 for
                // myDataGrid_ContextMenuOpening.
                menu.Items.Add(new Separator());
                MenuItem freezeItem = new MenuItem
                {
                    Header = Func.GetResource("TradeReport.k60", "").ToString(),
                    Tag = 1,
                    FontSize = 14.0,
                    Icon = new Image { Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16.0, Width = 16.0 }
                };
                freezeItem.Click += new RoutedEventHandler(this.subitem_Click);
                menu.Items.Add(freezeItem);
                // Tag 3 exports the grid to CSV in subitem_Click.
                MenuItem exportItem = new MenuItem
                {
                    Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString(),
                    Tag = 3,
                    FontSize = 14.0,
                    Icon = new Image { Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16.0, Width = 16.0 }
                };
                exportItem.Click += new RoutedEventHandler(this.subitem_Click);
                menu.Items.Add(exportItem);
                menu.Items.Add(new Separator());
                // Tag 2 opens the column settings window at the mouse position.
                MenuItem settingItem = new MenuItem
                {
                    Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString(),
                    Tag = 2,
                    FontSize = 14.0,
                    Icon = new Image { Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true), Height = 16.0, Width = 16.0 }
                };
                settingItem.Click += new RoutedEventHandler(this.subitem_Click);
                menu.Items.Add(settingItem);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
            return menu;
        }

        /// <summary>
        /// Runs on a timer thread. It disposes the timer, then shows the timeout message with code
        /// 8 through the dispatcher.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (this.reloadTimer != null)
                {
                    this.reloadTimer.Dispose();
                    this.reloadTimer = null;
                }
                Func.SystemLogger(LogInfo, this, new string[] { "重新查詢持倉超過 10000 ms -> 顯示查詢逾時" });
                // The dialog is marshalled to the UI thread. After it closes, reload is enabled
                // again and the overlay is hidden.
                this.ShowQueryFaileMessageWindow(8);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Puts the plain filter icon back on the product, account and currency headers.
        /// </summary>
        private void ResetFilterStyle()
        {
            try
            {
                Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                }
                // Columns 3 and 4 are addressed by position, the same as in the OK handler.
                this.myDataGrid.Columns[4].HeaderStyle = style;
                style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                }
                this.myDataGrid.Columns[3].HeaderStyle = style;
                foreach (object column in this.myDataGrid.Columns)
                {
                    DataGridTextColumn current = column as DataGridTextColumn;
                    // The currency column is found by its localized header text. A column with a
                    // null header is skipped.
                    if ((current != null) && ((current.Header != null) && (current.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())))
                    {
                        style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                        }
                        current.HeaderStyle = style;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Applies the saved visibility and order. Visibility is stored as one 0 or 1 per column,
        /// and order as each column's DisplayIndex, both comma-separated by column position.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                // These keys are separate from the OrderManager_PositionColumnIndex layout
                // restored in the constructor. SaveColumnSetting writes them.
                string input = Func.GetAppCommonProperty("OrderManager_PositionColumnVisibleNew", "").ToString();
                string indexSetting = Func.GetAppCommonProperty("OrderManager_PositionColumnIndexNew", "").ToString();
                if (input != "")
                {
                    string[] visibleValues = input.Split(new char[] { ',' });
                    List<string> list = new List<string>(visibleValues);
                    // When there are more columns than saved values, the extra columns are hidden
                    // and placed after the saved ones. For example, with 3 saved values and 5
                    // columns, "0" is added twice and indexes 3 and 4 are appended.
                    if (list.Count < this.myDataGrid.Columns.Count)
                    {
                        for (int j = 1; j <= (this.myDataGrid.Columns.Count - visibleValues.Length); j++)
                        {
                            list.Add("0");
                            indexSetting = indexSetting + "," + ((visibleValues.Length - 1) + j);
                        }
                    }
                    foreach (DataGridColumn current in this.myDataGrid.Columns)
                    {
                        DataGridTextColumn item = current as DataGridTextColumn;
                        if (item != null)
                        {
                            // index is the column's position in Columns, which is the position
                            // SaveColumnSetting wrote for it.
                            int index = this.myDataGrid.Columns.IndexOf(item);
                            // Only text columns take their visibility from the saved setting.
                            // Template columns keep their XAML visibility here.
                            if (list.Count > index)
                            {
                                if (list[index] == "0")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (indexSetting != "")
                {
                    string[] indexValues = indexSetting.Split(new char[] { ',' });
                    int[] columnOrder = new int[indexValues.Length];
                    for (int k = 0; k < indexValues.Length; k++)
                    {
                        // Inverts "display index of column k" into "column shown at position i".
                        // For example, "2,0,1" gives columnOrder [1,2,0], so column 1 is shown
                        // first, then column 2, then column 0. A malformed or out-of-range entry
                        // throws, and the error is logged.
                        columnOrder[int.Parse(indexValues[k])] = k;
                    }
                    for (int i = 0; i < columnOrder.Length; i++)
                    {
                        // Entries that point past the last column are skipped. Each remaining
                        // column gets the display index i, in increasing order.
                        if (this.myDataGrid.Columns.Count > columnOrder[i])
                        {
                            this.myDataGrid.Columns[columnOrder[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Applies the choices from ColumnSettingWindow by matching column headers. A column with
        /// an empty header follows the K-Bar entry. The result is then saved.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (object column in this.myDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = column as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        // Each column takes the Check of the first entry whose Name equals its
                        // header. A column with an empty header takes the K-Bar entry's Check. A
                        // column with no match keeps its visibility.
                        foreach (ColumnData columnData in ColumnSettingWindow.colDatas)
                        {
                            if (textColumn.Header.ToString() == columnData.Name)
                            {
                                textColumn.Visibility = columnData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            if ((textColumn.Header.ToString() == "") && (columnData.Name == Func.GetResource("Quote.k19", "K-Bar").ToString()))
                            {
                                textColumn.Visibility = columnData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                        // continue skips the template-column test for a text column.
                        continue;
                    }
                    DataGridTemplateColumn templateColumn = column as DataGridTemplateColumn;
                    if (templateColumn != null)
                    {
                        foreach (ColumnData columnData in ColumnSettingWindow.colDatas)
                        {
                            if (templateColumn.Header.ToString() == columnData.Name)
                            {
                                templateColumn.Visibility = columnData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            if ((templateColumn.Header.ToString() == "") && (columnData.Name == Func.GetResource("Quote.k19", "K-Bar").ToString()))
                            {
                                templateColumn.Visibility = columnData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                // Saving afterwards writes the new visibility under the same keys that
                // RestoreColumnSetting reads.
                this.SaveColumnSetting();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Writes one visibility flag and one display index per column, in column order.
        /// RestoreColumnSetting reads them back in the same layout.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> indexList = new List<int>();
                // Only text and template columns add an entry to the two lists.
                foreach (object item in this.myDataGrid.Columns)
                {
                    DataGridTextColumn column = item as DataGridTextColumn;
                    if (column != null)
                    {
                        int visible = (column.Visibility == Visibility.Visible) ? 1 : 0;
                        visibleList.Add(visible);
                        indexList.Add(column.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn templateColumn = item as DataGridTemplateColumn;
                        if (templateColumn != null)
                        {
                            int visible = (templateColumn.Visibility == Visibility.Visible) ? 1 : 0;
                            visibleList.Add(visible);
                            indexList.Add(templateColumn.DisplayIndex);
                        }
                    }
                }
                // Visibility and display index are saved as two comma-separated lists, for example
                // "1,0,1" and "0,2,1".
                Func.SetAppCommonProperty("OrderManager_PositionColumnVisibleNew", string.Join<int>(",", visibleList.ToArray()), false, null);
                Func.SetAppCommonProperty("OrderManager_PositionColumnIndexNew", string.Join<int>(",", indexList.ToArray()), false, null);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Sums the day P/L of shown positions with a non-zero quantity into the margin currency of
        /// the account, counting futures on their own as well. A total is broadcast only when it
        /// differs from the cached value, keyed "BrokerID-Account-currency".
        /// </summary>
        private void SendTotalPLToMargin(string broker_acc)
        {
            try
            {
                // Accounts that are not in Common.accountMap get no total.
                if (Common.accountMap.Keys.ToList<string>().Contains(broker_acc))
                {
                    int marginCount = 0;
                    // Counts this account's margin rows. The count decides between the single-row
                    // and the multi-row paths.
                    foreach (MarginData margin in Common.marginData)
                    {
                        if ((margin.BrokerID + "-" + margin.Account) == broker_acc)
                        {
                            marginCount++;
                        }
                    }
                    foreach (MarginData margin in Common.marginData)
                    {
                        if ((margin.BrokerID + "-" + margin.Account) == broker_acc)
                        {
                            decimal totalPL = 0M;
                            decimal futurePL = 0M;
                            // Totals are converted to CurrencyToSystem, or to CurrencyToClient
                            // when the system currency is empty.
                            string currencyToSystem = margin.CurrencyToSystem;
                            if (currencyToSystem == "")
                            {
                                currencyToSystem = margin.CurrencyToClient;
                            }
                            // When an account has more than one margin row, only the base-currency
                            // row gets the summed P/L. The other rows get 0.
                            if (marginCount > 1)
                            {
                                if (((margin.BrokerID + "-" + margin.Account) == broker_acc) && (margin.CurrencyToClient == Common.BaseCurrencyString))
                                {
                                    foreach (PositionData data in Common.list_all_position.ToList<PositionData>())
                                    {
                                        if ((data.BrokerID + "-" + data.Account) == broker_acc)
                                        {
                                            // Only rows with a non-zero long or short sum quantity
                                            // count, so flat rows add nothing.
                                            if ((data.SumLongQty != 0) || (data.SumShortQty != 0))
                                            {
                                                if (data.IsShow)
                                                {
                                                    // The "no value" marker counts as 0. A rate that
                                                    // cannot be parsed leaves the amount unconverted.
                                                    // For example, 100 at rate 7.2 adds 720.
                                                    decimal dayPL = (data.DayPL == long.MinValue) ? 0M : data.DayPL;
                                                    // The rate key is "client/system". For example,
                                                    // client currency A and system currency B give
                                                    // "A/B". The rate is looked up even when the two
                                                    // currencies match, but it is used only when they
                                                    // differ.
                                                    string currencyExchangeRate = TCoreAPI.Util.GetCurrencyExchangeRate(data.CurrencyToClient + "/" + currencyToSystem);
                                                    if (currencyToSystem != data.CurrencyToClient)
                                                    {
                                                        decimal rate = 0M;
                                                        if (decimal.TryParse(currencyExchangeRate, out rate))
                                                        {
                                                            dayPL *= rate;
                                                        }
                                                    }
                                                    totalPL += dayPL;
                                                    if (data.Symbol.StartsWith("TC.F."))
                                                    {
                                                        futurePL += dayPL;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if ((margin.BrokerID + "-" + margin.Account) == broker_acc)
                            {
                                // With one margin row, that row gets the total whatever its
                                // currency.
                                foreach (PositionData data in Common.list_all_position.ToList<PositionData>())
                                {
                                    if ((data.BrokerID + "-" + data.Account) == broker_acc)
                                    {
                                        if ((data.SumLongQty != 0) || (data.SumShortQty != 0))
                                        {
                                            if (data.IsShow)
                                            {
                                                decimal dayPL = (data.DayPL == long.MinValue) ? 0M : data.DayPL;
                                                string currencyExchangeRate = TCoreAPI.Util.GetCurrencyExchangeRate(data.CurrencyToClient + "/" + currencyToSystem);
                                                if (currencyToSystem != data.CurrencyToClient)
                                                {
                                                    decimal rate = 0M;
                                                    if (decimal.TryParse(currencyExchangeRate, out rate))
                                                    {
                                                        dayPL *= rate;
                                                    }
                                                }
                                                totalPL += dayPL;
                                                if (data.Symbol.StartsWith("TC.F."))
                                                {
                                                    futurePL += dayPL;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The cache key appends the currency, so one account can hold one
                            // total per margin currency.
                            bool plChanged = false;
                            if (Common.m_dict_AccPL.ContainsKey(broker_acc + "-" + currencyToSystem))
                            {
                                if (Common.m_dict_AccPL[broker_acc + "-" + currencyToSystem] != totalPL)
                                {
                                    plChanged = true;
                                }
                            }
                            else
                            {
                                plChanged = true;
                            }
                            if (plChanged)
                            {
                                Common.m_dict_AccPL[broker_acc + "-" + currencyToSystem] = totalPL;
                                // The broadcast carries three strings: the cache key, the total
                                // and the account key.
                                Func.SendMessage(this, MessageBroadcast, new List<string> { broker_acc + "-" + currencyToSystem, totalPL.ToString(), broker_acc }, "OrderManager_ChangeAccountPositionPL");
                            }
                            // The futures-only total goes through the same compare-then-broadcast
                            // steps, with its own cache and its own message name.
                            bool futurePLChanged = false;
                            if (Common.m_dict_AccPLFuture.ContainsKey(broker_acc + "-" + currencyToSystem))
                            {
                                if (Common.m_dict_AccPLFuture[broker_acc + "-" + currencyToSystem] != futurePL)
                                {
                                    futurePLChanged = true;
                                }
                            }
                            else
                            {
                                futurePLChanged = true;
                            }
                            if (futurePLChanged)
                            {
                                Common.m_dict_AccPLFuture[broker_acc + "-" + currencyToSystem] = futurePL;
                                Func.SendMessage(this, MessageBroadcast, new List<string> { broker_acc + "-" + currencyToSystem, futurePL.ToString(), broker_acc }, "OrderManager_ChangeAccountPositionPLFuture");
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// The Tag values map to order box calls. 0 is close with the side taken from Qty, 1 closes
        /// the long side, 2 closes the short side, and 3 is covered, which is type 2 with side 1.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if ((grid != null) && (grid.Tag != null))
                {
                    // The selected row is used, not the row under the clicked grid. With no
                    // selection, ShowOrderBox logs an error.
                    PositionData selectedItem = this.myDataGrid.SelectedItem as PositionData;
                    if (grid.Tag.ToString() == "0")
                    {
                        this.ShowOrderBox(selectedItem, 0, 1);
                    }
                    else if (grid.Tag.ToString() == "1")
                    {
                        this.ShowOrderBox(selectedItem, 1, 1);
                    }
                    else if (grid.Tag.ToString() == "2")
                    {
                        this.ShowOrderBox(selectedItem, 2, 1);
                    }
                    else if (grid.Tag.ToString() == "3")
                    {
                        this.ShowOrderBox(selectedItem, 1, 2);
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Tag 1 opens a new order on side 2 and Tag 2 opens one on side 1 for the selected row,
        /// the same as Button_Click.
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if ((grid != null) && (grid.Tag != null))
                {
                    PositionData selectedItem = this.myDataGrid.SelectedItem as PositionData;
                    if (grid.Tag.ToString() == "1")
                    {
                        this.ShowOrderBox(selectedItem, 2, 0);
                    }
                    else if (grid.Tag.ToString() == "2")
                    {
                        this.ShowOrderBox(selectedItem, 1, 0);
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Keeps Common.positionDatas in step with Common.list_all_position. It adds missing rows
        /// in sorted order, drops rows that are gone and unsubscribes quotes nobody else needs,
        /// subscribes new symbols, and removes rows that fail the column filters, the product type
        /// or the symbol list.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            // First pass: every position in the shared list that the grid lacks is inserted, even
            // if the second pass removes it again.
            foreach (PositionData data in Common.list_all_position.ToList<PositionData>())
            {
                if (!Common.positionDatas.Contains(data))
                {
                    bool inserted = false;
                    // For example, with the keys "A X" and "C Y" in the grid, a new "B Z" compares
                    // greater than "A X" and less than "C Y", so it is inserted at index 1.
                    for (int i = 0; i < Common.positionDatas.Count; i++)
                    {
                        // Rows are kept ordered by "Account Product". A row whose key equals an
                        // existing key is appended at the end instead of next to its match.
                        int compare = string.Compare(data.Account + " " + data.Product, Common.positionDatas[i].Account + " " + Common.positionDatas[i].Product);
                        if (compare < 0)
                        {
                            Common.positionDatas.Insert(i, data);
                            inserted = true;
                            break;
                        }
                        if (compare == 0)
                        {
                            Common.positionDatas.Add(data);
                            inserted = true;
                            break;
                        }
                        if (compare > 0)
                        {
                            if (i < (Common.positionDatas.Count - 1))
                            {
                                int nextCompare = string.Compare(data.Account + " " + data.Product, Common.positionDatas[i + 1].Account + " " + Common.positionDatas[i + 1].Product);
                                if (nextCompare >= 0)
                                {
                                    continue;
                                }
                                Common.positionDatas.Insert(i + 1, data);
                                inserted = true;
                                break;
                            }
                            Common.positionDatas.Add(data);
                            inserted = true;
                            break;
                        }
                    }
                    // An empty grid takes the row at the end.
                    if (!inserted)
                    {
                        Common.positionDatas.Add(data);
                    }
                }
            }
            // The second pass walks a copy, because rows are removed from the live collection
            // inside the loop.
            foreach (PositionData data in Common.positionDatas.ToList<PositionData>())
            {
                if (data != null)
                {
                    if (!Common.list_all_position.Contains(data))
                    {
                        // A symbol is unsubscribed only when no other shown row uses it. Its
                        // future is dropped only when no other shown row trades it or shares it as
                        // an underlying.
                        if (m_subSymbolList.Contains(data.Symbol))
                        {
                            bool unsubscribe = true;
                            // The check for other rows looks only at the grid, so rows hidden from
                            // the grid do not keep a subscription alive.
                            foreach (PositionData other in Common.positionDatas)
                            {
                                if (((other != data) && (data.Symbol == other.Symbol)) && other.IsShow)
                                {
                                    unsubscribe = false;
                                    break;
                                }
                            }
                            if (unsubscribe)
                            {
                                try
                                {
                                    Func.SystemLogger(LogInfo, this, new string[] { "取消訂閱 " + data.Symbol });
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, data.Symbol);
                                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, data.Symbol, "");
                                }
                                catch (Exception)
                                {
                                }
                                // The symbol leaves the list even if the unsubscribe call threw.
                                m_subSymbolList.Remove(data.Symbol);
                                if (this.list_log_quote_symbol.Contains(data.Symbol))
                                {
                                    this.list_log_quote_symbol.Remove(data.Symbol);
                                }
                                if (m_subSymbolList.Contains(data.Future))
                                {
                                    bool unsubscribeFuture = true;
                                    foreach (PositionData other in Common.positionDatas)
                                    {
                                        if (other != data)
                                        {
                                            if ((data.Future == other.Symbol) || (data.Future == other.Future))
                                            {
                                                if (other.IsShow)
                                                {
                                                    unsubscribeFuture = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (unsubscribeFuture)
                                    {
                                        try
                                        {
                                            Func.SystemLogger(LogInfo, this, new string[] { "取消訂閱future " + data.Future });
                                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, data.Future);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        m_subSymbolList.Remove(data.Future);
                                        if (this.list_log_quote_symbol.Contains(data.Future))
                                        {
                                            this.list_log_quote_symbol.Remove(data.Future);
                                        }
                                    }
                                }
                            }
                        }
                        // Rows that are no longer in the master list are always removed, whether
                        // or not a subscription was dropped.
                        Common.positionDatas.Remove(data);
                        continue;
                    }
                    // Rows of accounts outside the current group skip every test and reach the
                    // final Remove.
                    if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                    {
                        // A new symbol is subscribed once for quotes and Greeks. A symbol that is
                        // already subscribed is filled at once from the cached quote and Greeks.
                        if (!m_subSymbolList.Contains(data.Symbol))
                        {
                            // A failed subscription is ignored and the symbol is still recorded as
                            // subscribed, so later passes do not retry it.
                            try
                            {
                                Func.SystemLogger(LogInfo, this, new string[] { "訂閱 " + data.Symbol });
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Symbol);
                                TCoreAPI.Quote.SubGreeks(QuoteAPI, data.Symbol, "");
                            }
                            catch (Exception)
                            {
                            }
                            m_subSymbolList.Add(data.Symbol);
                            // A row that already knows its future subscribes it here too.
                            // Otherwise OnQuote subscribes the future when an option quote brings
                            // it.
                            if (((data.Future != null) && (data.Future != "")) && !m_subSymbolList.Contains(data.Future))
                            {
                                try
                                {
                                    Func.SystemLogger(LogInfo, this, new string[] { "訂閱future " + data.Future });
                                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Future);
                                }
                                catch (Exception)
                                {
                                }
                                m_subSymbolList.Add(data.Future);
                            }
                        }
                        else
                        {
                            // The replay runs OnQuote and OnQuoteGreeks with the cached objects.
                            // That updates every grid row with the symbol, not only this one.
                            this.UseQuoteData(data);
                            this.UseQuoteDataGreeks(data);
                        }
                        // The three column filters are checked in order: symbol, then account key,
                        // then currency.
                        if ((this.list_filter_symbol.Count > 0) && !this.list_filter_symbol.Contains(data.Symbol))
                        {
                            Common.positionDatas.Remove(data);
                            continue;
                        }
                        if ((this.list_filter_brokerAcc.Count > 0) && !this.list_filter_brokerAcc.Contains(data.BrokerID + "-" + data.Account))
                        {
                            Common.positionDatas.Remove(data);
                            continue;
                        }
                        if ((this.list_filter_currency.Count > 0) && !this.list_filter_currency.Contains(data.CurrencyToClient))
                        {
                            Common.positionDatas.Remove(data);
                            continue;
                        }
                        // Product types 0, 1 and 2 keep any shown row, stock rows (TC.S.) or
                        // future rows (TC.F.) respectively. A row that reaches the end of the loop
                        // is removed.
                        if (((ToggleButtons.productType == 0) && data.IsShow) || (((ToggleButtons.productType == 1) && data.Symbol.Contains("TC.S.")) && data.IsShow) || (((ToggleButtons.productType == 2) && data.Symbol.Contains("TC.F.")) && data.IsShow))
                        {
                            continue;
                        }
                        // Product type 3 without a symbol list keeps shown option and future rows.
                        if ((list_symbol == null) || (list_symbol.Count == 0))
                        {
                            if ((ToggleButtons.productType == 3) && (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F.")) && data.IsShow)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            string[] parts = data.Symbol.Split(new char[] { '.' });
                            if (parts.Length >= 4)
                            {
                                // For example, the symbol "A.B.C.D.E" gives product "A.B.C.D" and
                                // exchange "A.B.C". Either can match an entry in list_symbol.
                                string product = string.Format("{0}.{1}.{2}.{3}", new object[] { parts[0], parts[1], parts[2], parts[3] });
                                string exchange = string.Format("{0}.{1}.{2}", parts[0], parts[1], parts[2]);
                                // Hidden rows never pass. Product type 4 keeps rows only through a
                                // symbol list, so with no list every row under type 4 is removed.
                                if (data.IsShow)
                                {
                                    if (ToggleButtons.productType == 3)
                                    {
                                        if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(product) || list_symbol.Contains(exchange))
                                        {
                                            continue;
                                        }
                                    }
                                    else if ((ToggleButtons.productType == 4) && (list_symbol.Contains(product) || list_symbol.Contains(exchange)))
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached only by rows that no rule kept, so they are hidden from the grid. They
                // stay in list_all_position.
                Common.positionDatas.Remove(data);
            }
        }

        /// <summary>
        /// Opens the single shared order box, creating it the first time and refilling it on later
        /// calls. Type 0 is a new order with the product type. Type 1 closes the position, with
        /// side 0 inferring the direction from the sign of the quantity text. Type 2 is covered.
        /// </summary>
        private void ShowOrderBox(PositionData pdata, int side, int type)
        {
            try
            {
                // A null pdata throws on this first member access and the error is logged. This is
                // what happens when a row button is clicked with no selection.
                int newOrder_Trade_Product_Type = 1;
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    // Stock symbols (TC.S.) use product type 100. Everything else uses 1.
                    newOrder_Trade_Product_Type = 100;
                }
                // The account list joins the trading accounts and the group accounts as
                // "BrokerID,Account" strings with no duplicates.
                List<string> accounts = new List<string>();
                // Trading accounts are listed first, followed by group accounts that are not
                // already listed.
                foreach (TCTradeWrapperAPILib.ADIAccount account in Common.accountMap.Values.ToList<TCTradeWrapperAPILib.ADIAccount>())
                {
                    if (!accounts.Contains(account.BrokerID + "," + account.Account))
                    {
                        accounts.Add(account.BrokerID + "," + account.Account);
                    }
                }
                foreach (TCTradeWrapperAPILib.ADIAccount groupAccount in Common.accountGroupMap.Values.ToList<TCTradeWrapperAPILib.ADIAccount>())
                {
                    if (!accounts.Contains(groupAccount.BrokerID + "," + groupAccount.Account))
                    {
                        accounts.Add(groupAccount.BrokerID + "," + groupAccount.Account);
                    }
                }
                // The first call creates the window and an OrderBox. Later calls refill the
                // existing OrderBox with SetData, using the same argument layout.
                if (orderBoxWin == null)
                {
                    orderBoxWin = new OrderBoxWindow();
                    // For type 0 the fifth argument is the product type, 100 or 1. For the close
                    // and covered types it is a quantity.
                    if (type == 0)
                    {
                        if (side == 0)
                        {
                            orderBoxWin.Content = new OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, newOrder_Trade_Product_Type, side, "", accounts, 0, 0.0);
                        }
                        else if (side == 1)
                        {
                            orderBoxWin.Content = new OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, newOrder_Trade_Product_Type, side, "", accounts, 0, 0.0);
                        }
                        else
                        {
                            orderBoxWin.Content = new OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, newOrder_Trade_Product_Type, side, "", accounts, 0, 0.0);
                        }
                    }
                    else if (type == 1)
                    {
                        if (side == 0)
                        {
                            int qtyValue = 0;
                            int.TryParse(pdata.QtyString, out qtyValue);
                            // A positive quantity opens the box on side 2 and a negative one on
                            // side 1. A quantity of zero or text that cannot be parsed opens side
                            // 1 with a quantity of 1.
                            if (qtyValue > 0)
                            {
                                orderBoxWin.Content = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 2, "", accounts, 0, 0.0);
                            }
                            else if (qtyValue < 0)
                            {
                                orderBoxWin.Content = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 1, "", accounts, 0, 0.0);
                            }
                            else
                            {
                                orderBoxWin.Content = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, 1, 1, "", accounts, 0, 0.0);
                            }
                        }
                        else if (side == 1)
                        {
                            // Closing a given side passes that side's available quantity:
                            // LongAvailable for side 1 and ShortAvailable for side 2.
                            orderBoxWin.Content = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", accounts, 0, 0.0);
                        }
                        else
                        {
                            orderBoxWin.Content = new OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", accounts, 0, 0.0);
                        }
                    }
                    else if (type == 2)
                    {
                        if (side == 1)
                        {
                            // The covered type passes the row's Covered quantity with the side as
                            // given.
                            orderBoxWin.Content = new OrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", accounts, 0, 0.0);
                        }
                        else
                        {
                            orderBoxWin.Content = new OrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", accounts, 0, 0.0);
                        }
                    }
                    else if (type == 3)
                    {
                        int qtyValue = 0;
                        int.TryParse(pdata.QtyString, out qtyValue);
                        if ((qtyValue != 0) && (qtyValue > 0))
                        {
                            OrderBox orderBox = new OrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", accounts, 0, 0.0);
                        }
                    }
                    // These window settings are applied only when the window is created. The owner
                    // is the window that hosts this control.
                    orderBoxWin.ShowInTaskbar = true;
                    orderBoxWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Window window = Window.GetWindow(this);
                    orderBoxWin.Owner = window;
                }
                else
                {
                    // If the window's content is not an OrderBox, the window is shown without
                    // being refilled.
                    OrderBox content = orderBoxWin.Content as OrderBox;
                    if (content != null)
                    {
                        if (type == 0)
                        {
                            if (side == 0)
                            {
                                content.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, newOrder_Trade_Product_Type, side, "", accounts, 0, 0.0);
                            }
                            else if (side == 1)
                            {
                                content.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, newOrder_Trade_Product_Type, side, "", accounts, 0, 0.0);
                            }
                            else
                            {
                                content.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, newOrder_Trade_Product_Type, side, "", accounts, 0, 0.0);
                            }
                        }
                        else if (type == 1)
                        {
                            if (side == 0)
                            {
                                int qtyValue = 0;
                                int.TryParse(pdata.QtyString, out qtyValue);
                                if (qtyValue > 0)
                                {
                                    content.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 2, "", accounts, 0, 0.0);
                                }
                                else if (qtyValue < 0)
                                {
                                    content.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 1, "", accounts, 0, 0.0);
                                }
                                else
                                {
                                    content.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, 1, 1, "", accounts, 0, 0.0);
                                }
                            }
                            else if (side == 1)
                            {
                                content.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", accounts, 0, 0.0);
                            }
                            else
                            {
                                content.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", accounts, 0, 0.0);
                            }
                        }
                        else if (type == 2)
                        {
                            if (side == 1)
                            {
                                content.SetData(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", accounts, 0, 0.0);
                            }
                            else
                            {
                                content.SetData(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", accounts, 0, 0.0);
                            }
                        }
                    }
                }
                // Every call shows the window modally and blocks until it closes.
                orderBoxWin.ShowDialog();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Marshals to the UI thread, because the reload timeout calls this from a timer thread. It
        /// resets the reload button and the loading overlay after the dialog closes.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                try
                {
                    // The code passed to DialogWindow is 8 for the reload timeout, or the code
                    // carried by OrderManager_ShowQueryPositionFailMsgWindow.
                    DialogWindow window = new DialogWindow(msg_type, true, "", "") {
                        Owner = Application.Current.MainWindow
                    };
                    window.ShowDialog();
                    // These lines run after the user closes the dialog, because ShowDialog blocks.
                    // The reload label here comes from a different resource key than the one in
                    // the reload-OK branch.
                    this.btn_reload.IsEnabled = true;
                    this.btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    this.border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception exception)
                {
                    Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                }
            });
        }

        private void ShowSettingWindow(Point point)
        {
            try
            {
                // Opens the settings window up and to the left of the clicked point, offset by 100
                // and 70.
                ColumnSettingWindow window = new ColumnSettingWindow(this) {
                    Top = point.Y - 100.0,
                    Left = point.X - 70.0
                };
                window.ShowDialog();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// The S button (Tag 1) opens a new order on side 2 and the B button (Tag 2) opens one on
        /// side 1.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if ((button != null) && (button.Tag != null))
                {
                    // With no selected row, ShowOrderBox receives null and logs the error.
                    PositionData selectedItem = this.myDataGrid.SelectedItem as PositionData;
                    if (button.Tag.ToString() == "1")
                    {
                        this.ShowOrderBox(selectedItem, 2, 0);
                    }
                    else if (button.Tag.ToString() == "2")
                    {
                        this.ShowOrderBox(selectedItem, 1, 0);
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Groups the view by the given property paths in order. grouplist only supplies the labels
        /// in the breadcrumb. An empty label list shows the "no group" text instead.
        /// </summary>
        public void SetGroup(List<string> list, List<string> grouplist)
        {
            try
            {
                if (this.view != null)
                {
                    // Group descriptions are applied in list order, so the first property forms
                    // the outer groups. An empty list leaves the view ungrouped.
                    this.view.GroupDescriptions.Clear();
                    for (int i = 0; i < list.Count; i++)
                    {
                        PropertyGroupDescription newItem = new PropertyGroupDescription(list[i]);
                        this.view.GroupDescriptions.Add(newItem);
                    }
                    this.group_list.Clear();
                    if (grouplist.Count == 0)
                    {
                        // With no labels the no-group text is shown, even if the list added group
                        // descriptions.
                        this.txt_group.Text = Func.GetResource("TradeReport.k43", null).ToString();
                    }
                    else
                    {
                        if (this.myDataGrid.GroupStyle.Count == 0)
                        {
                            GroupStyle style = new GroupStyle
                            {
                                ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector2
                            };
                            this.myDataGrid.GroupStyle.Add(style);
                        }
                        // For example, the labels "Exchange" and "ProductType" give "（Exchange >
                        // ProductType）" with full-width brackets.
                        this.txt_group.Text = "（";
                        for (int j = 0; j < grouplist.Count; j++)
                        {
                            if (j > 0)
                            {
                                this.txt_group.Text = this.txt_group.Text + " > ";
                            }
                            this.txt_group.Text = this.txt_group.Text + grouplist[j];
                            this.group_list.Add(grouplist[j]);
                        }
                        this.txt_group.Text = this.txt_group.Text + "）";
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Arms a single refresh. Calls made while it is pending are merged into it, because the
        /// timer is replaced only after RefreshView has disposed it.
        /// </summary>
        private void StartRefreshTimer(int dueTime = 1000)
        {
            try
            {
                if (this.refreshTimer == null)
                {
                    // A period of 0 makes the timer fire once, after dueTime milliseconds, which
                    // is 1000 by default.
                    this.refreshTimer = new Timer(new TimerCallback(this.RefreshView), null, dueTime, 0);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                // A Tag that is not an integer throws and is logged.
                int tag = int.Parse(item.Tag.ToString());
                switch (tag)
                {
                    // Freezes the columns up to the right-clicked column, or releases them all
                    // when some are already frozen. For example, right-clicking display column 3
                    // freezes 4 columns.
                    case 1:
                        if (this.myDataGrid.FrozenColumnCount > 0)
                        {
                            this.frozenColumnIndex = -1;
                        }
                        // For example, with no columns frozen and the last right-click on display
                        // column 2, the count becomes 3. With columns already frozen, it becomes
                        // 0.
                        this.myDataGrid.FrozenColumnCount = this.frozenColumnIndex + 1;
                        // The count is saved for the constructor to read next time. It is also
                        // sent as OrderManager_PositionFreezeColumn, which this control handles by
                        // setting the count again.
                        Func.SetAppCommonProperty("OrderManager_PositionFrozenColumn", this.myDataGrid.FrozenColumnCount.ToString(), false, null);
                        Func.SendMessage(this, MessageSend, this.myDataGrid.FrozenColumnCount, "OrderManager_PositionFreezeColumn");
                        break;

                    case 2:
                        {
                            // The mouse position inside the menu item is converted to screen
                            // coordinates for the settings window.
                            Point position = Mouse.GetPosition(item);
                            Point screenPoint = item.PointToScreen(position);
                            this.ShowSettingWindow(screenPoint);
                            break;
                        }
                    case 3:
                        // Exports the grid under the localized "Position" title, with 2 as the
                        // last argument.
                        Common.ExportCsv(this.myDataGrid, Func.GetResource("TradeReport.k623", "Position").ToString(), 2);
                        break;

                    case 4:
                        {
                            PositionData selectedItem = this.myDataGrid.SelectedItem as PositionData;
                            if (selectedItem == null)
                            {
                                break;
                            }
                            // Order Box opens a close order for the long side with LongAvailable,
                            // and only when a row is selected.
                            this.ShowOrderBox(selectedItem, 1, 1);
                            break;
                        }
                    // Flash uses the row that was last right-clicked, not the selected row. With
                    // no such row, the app starts without a symbol.
                    case 5:
                        {
                            string symbol = "";
                            if (this.temp_position_data != null)
                            {
                                symbol = this.temp_position_data.Symbol;
                            }
                            if (symbol != "")
                            {
                                TCoreAPI.DataObject dataObject = new TCoreAPI.DataObject {
                                    Symbol = symbol
                                };
                                Func.SendMessage(this, MessageSend, dataObject, "I4_AddSymbol");
                            }
                            // The app is started with the symbol appended after '?', or with
                            // nothing after it when there is no row.
                            Func.SendMessage(Application.Current, MessageSend, "A00026?" + symbol, "I4_ExecApp");
                            break;
                        }
                    case 6:
                        if (this.temp_position_data != null)
                        {
                            object result = null;
                            // Publishes the row's symbol on the MCOPENCHART topic through the
                            // quote API. The ref result is not read.
                            QuoteAPI.TopicPublish("MCOPENCHART", 1, this.temp_position_data.Symbol, ref result);
                            Func.SystemLogger(LogInfo, this, new string[] { "TopicPublish MCOPENCHART " + this.temp_position_data.Symbol });
                        }
                        break;

                    case 7:
                        // Tags 7 to 9 reuse the grouping button handlers, passing null arguments.
                        this.btn_group_clear_Click(null, null);
                        break;

                    case 8:
                        this.btn_group1_Click(null, null);
                        break;

                    case 9:
                        this.btn_group2_Click(null, null);
                        break;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// When grouped, the group header toggles are shifted by the horizontal scroll offset so
        /// they stay visible while the columns scroll.
        /// </summary>
        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DataGrid grid = (DataGrid) sender;
            // Only horizontal movement matters, and only while the grid is grouped.
            if (grid.IsGrouping && (e.HorizontalChange != 0.0))
            {
                this.TraverseVisualTree(grid, e.HorizontalOffset);
            }
        }

        private void TraverseVisualTree(DependencyObject reference, double offset)
        {
            // The walk does not descend into a ToggleButton: it sets that button's left margin and
            // moves on. Every other element is searched recursively, so each horizontal scroll
            // visits the whole visual tree.
            int childrenCount = VisualTreeHelper.GetChildrenCount(reference);
            if (childrenCount != 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(reference, i);
                    if (child is ToggleButton)
                    {
                        // CheckBox derives from ToggleButton, so it is excluded to keep the
                        // checkboxes in the rows from being shifted.
                        if (!(child is CheckBox))
                        {
                            ToggleButton button = (ToggleButton) child;
                            button.Margin = new Thickness(offset, 0.0, 0.0, 0.0);
                        }
                    }
                    else
                    {
                        this.TraverseVisualTree(child, offset);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once. It applies the saved symbol list, the layout string in Tag, the context menu
        /// and the saved column layout.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.isFirstLoad)
                {
                    this.isFirstLoad = false;
                    // A saved comma-separated target symbol list narrows the first pass. An empty
                    // value runs SetFilter without one.
                    string targetSymbols = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (targetSymbols == "")
                    {
                        this.SetFilter(null);
                    }
                    else
                    {
                        List<string> list_symbol = new List<string>(targetSymbols.Split(new char[] { ',' }));
                        this.SetFilter(list_symbol);
                    }
                    try
                    {
                        // For example, the Tag "0:1,2,5" hides the button bar and shows only
                        // columns 1, 2 and 5. The Tag "1:" keeps the buttons and leaves the
                        // columns untouched.
                        if (base.Tag != null)
                        {
                            string tag = base.Tag.ToString();
                            string[] columns = new string[0];
                            // The Tag layout is "buttons:columns". A first field, or its first
                            // comma-separated part, equal to "0" hides the button bar. The columns
                            // are the indexes to show. Without ':' the whole Tag is read as the
                            // list of columns.
                            if (tag.IndexOf(":") > 0)
                            {
                                string[] sections = tag.Split(new char[] { ':' });
                                if (sections[0].Contains(','))
                                {
                                    string[] buttonSettings = sections[0].Split(new char[] { ',' });
                                    if (buttonSettings[0] == "0")
                                    {
                                        this.grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                }
                                else if (sections[0] == "0")
                                {
                                    this.grid_buttons.Visibility = Visibility.Collapsed;
                                }
                                if (sections[1].Trim() != "")
                                {
                                    columns = sections[1].Split(new char[] { ',' });
                                }
                            }
                            else
                            {
                                columns = tag.Split(new char[] { ',' });
                            }
                            if (columns.Length != 0)
                            {
                                // The numbers in the Tag are positions in Columns, not display
                                // indexes.
                                for (int i = 0; i < this.myDataGrid.Columns.Count; i++)
                                {
                                    if (columns.Contains<string>(i.ToString()))
                                    {
                                        this.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        this.myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                        this.myDataGrid.ContextMenu = this.CreateContentMenu();
                        this.myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(this.myDataGrid_ContextMenuOpening);
                        // RestoreColumnSetting runs after the Tag step, so when a saved visibility
                        // string exists, it overrides the Tag for text columns.
                        this.myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(this.myDataGrid_ColumnDisplayIndexChanged);
                        this.RestoreColumnSetting();
                        this.myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(this.myDataGrid_ColumnDisplayIndexChanged);
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                    }
                }
            }
            catch (Exception exception2)
            {
                Func.SystemLogger(LogError, this, new string[] { exception2.Message + Environment.NewLine + exception2.StackTrace });
            }
        }

        /// <summary>
        /// Replays a cached quote for a row that has not received one yet. The security type is
        /// taken from the symbol prefix, so any other prefix gets 0 and OnQuote ignores it.
        /// </summary>
        private void UseQuoteData(PositionData pd)
        {
            try
            {
                // A row that already has QuoteData, or a symbol with no cached quote, is left for
                // the live feed.
                if ((pd.QuoteData == null) && this.dict_quoteData.ContainsKey(pd.Symbol))
                {
                    int securityType = 0;
                    if (pd.Symbol.StartsWith("TC.S."))
                    {
                        securityType = 1;
                    }
                    else if (pd.Symbol.StartsWith("TC.F."))
                    {
                        securityType = 2;
                    }
                    else if (pd.Symbol.StartsWith("TC.O."))
                    {
                        securityType = 3;
                    }
                    this.OnQuote(this.dict_quoteData[pd.Symbol], securityType, null);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Replays cached Greeks for a row that has none yet. The security type is worked out as in
        /// UseQuoteData, though OnQuoteGreeks does not read it.
        /// </summary>
        private void UseQuoteDataGreeks(PositionData pd)
        {
            try
            {
                if ((pd.QuoteDataGreeks == null) && this.dict_quoteDataGreeks.ContainsKey(pd.Symbol))
                {
                    int securityType = 0;
                    if (pd.Symbol.StartsWith("TC.S."))
                    {
                        securityType = 1;
                    }
                    else if (pd.Symbol.StartsWith("TC.F."))
                    {
                        securityType = 2;
                    }
                    else if (pd.Symbol.StartsWith("TC.O."))
                    {
                        securityType = 3;
                    }
                    this.OnQuoteGreeks(this.dict_quoteDataGreeks[pd.Symbol], securityType, null);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Closes a row at the first supported price type, preferring MARKET, then 5LVLMKT, then
        /// BST. If none is supported, it reports that and stops. A stock closes only its long
        /// available quantity. Futures and options close the long and short sides as separate
        /// orders.
        /// </summary>
        internal void ClosePosition(PositionData pdata, int price_type = 0, int tick = 0)
        {
            try
            {
                // The order-type matrix call is logged before and after, so a call that never
                // returns shows up in the log as a start line with no result line.
                Func.SystemLogger(LogInfo, this, new string[] { "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start..." });
                string orderTypeMatrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper();
                Func.SystemLogger(LogInfo, this, new string[] { "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + orderTypeMatrix });
                orderTypeMatrix = orderTypeMatrix.ToUpper();
                int priceType = price_type;
                // Only price type 0 consults the matrix. Any other value passed in is used as it
                // is. The chosen values 0, 3 and 4 are the market, type-22 and type-20 cases of
                // the two close methods.
                if (price_type == 0)
                {
                    if (orderTypeMatrix.Contains("MARKET"))
                    {
                        priceType = 0;
                    }
                    else if (orderTypeMatrix.Contains("5LVLMKT"))
                    {
                        priceType = 3;
                    }
                    else if (orderTypeMatrix.Contains("BST"))
                    {
                        priceType = 4;
                    }
                    else
                    {
                        Func.SystemLogger(LogInfo, this, new string[] { pdata.Symbol + " 平倉支援單別找不到 OrderTypeMatrix=" + orderTypeMatrix });
                        string symbolName = TCoreAPI.Util.GetSymbolName(pdata.Symbol);
                        // Close-all runs this on worker threads, so the dialog is made on the UI
                        // thread.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                            DialogWindow window = new DialogWindow(6, true, "", "") {
                                Owner = Prop.MainWindow
                            };
                            window.text1.Text = Func.GetResource("CloseAllPosition.k11", "Order type not support").ToString() + Environment.NewLine + "(" + symbolName + ")";
                            window.ShowDialog();
                        });
                        return;
                    }
                }
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    // Stocks close only when Qty and LongAvailable are both positive. The row's
                    // Side is passed on and turned into the opposite order side.
                    if ((pdata.Qty > 0) && (pdata.LongAvailable > 0))
                    {
                        int longAvailable = pdata.LongAvailable;
                        int side = pdata.Side;
                        this.CloseStockPosition(pdata, Math.Abs(longAvailable), side, priceType, tick);
                    }
                    else
                    {
                        Func.SystemLogger(LogInfo, this, new string[] { pdata.Symbol + " 不可平倉 Qty=" + pdata.Qty + " LongAvailable=" + pdata.LongAvailable });
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))
                {
                    // Each side with an available quantity is closed by its own call, long side
                    // first.
                    if (pdata.LongAvailable > 0)
                    {
                        int qty = pdata.LongAvailable;
                        int longSide = 1;
                        this.CloseFutureOptionPosition(pdata, qty, longSide, priceType, tick);
                    }
                    if (pdata.ShortAvailable > 0)
                    {
                        int shortQty = pdata.ShortAvailable;
                        int shortSide = 2;
                        this.CloseFutureOptionPosition(pdata, shortQty, shortSide, priceType, tick);
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Sends one or two orders to close a futures or options position. The order is placed on
        /// the opposite side, and the JSON tag in UserKey2 carries the side and quantity.
        /// </summary>
        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            try
            {
                string account = pdata.Account;
                string brokerID = pdata.BrokerID;
                // Creates the order object through its COM class ID. One object is reused for
                // every order that this call sends.
                TCTradeWrapperAPILib.NOPFutOpt order = (TCTradeWrapperAPILib.NOPFutOpt) Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("FD1350F3-7D1B-4DAF-840F-B7BF6DE06607")));
                order.Symbol = pdata.Symbol;
                order.BrokerID = brokerID;
                order.Account = account;
                order.Strategy = Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                // UserKey1 holds the member ID, and UserKey3 holds the fixed "OrderTicket" tag.
                order.UserKey1 = TCoreAPI.Member.MemberID;
                order.UserKey3 = "OrderTicket";
                switch (price_type)
                {
                    // A market close uses order type 1 with price "0", and a time in force taken
                    // from the MARKET entry of the matrix.
                    case 0:
                        {
                            order.OrderType = 1;
                            Func.SystemLogger(LogInfo, this, new string[] { "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " GetOrderTypeMatrix start..." });
                            string orderTypeMatrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(brokerID, account, order.Symbol, 0);
                            Func.SystemLogger(LogInfo, this, new string[] { "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " GetOrderTypeMatrix=" + orderTypeMatrix });
                            // The matrix has the form "TYPE:TIF,TIF;…". Each entry overwrites the
                            // shared dict_orderTypeMatrix. Market time in force prefers ROD, then
                            // IOC, then FOK.
                            string[] entries = orderTypeMatrix.Split(new char[] { ';' });
                            foreach (string entry in entries)
                            {
                                if (entry != "")
                                {
                                    string[] pair = entry.Split(new char[] { ':' });
                                    // An entry without ':' throws here, and the method ends in the
                                    // outer catch with no order sent.
                                    List<string> list = new List<string>(pair[1].Split(new char[] { ',' }));
                                    ToggleButtons.dict_orderTypeMatrix[pair[0]] = list;
                                }
                            }
                            if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                            {
                                List<string> source = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                                if (source.Contains("ROD"))
                                {
                                    order.TimeInForce = 1;
                                }
                                else if (source.Contains("IOC"))
                                {
                                    order.TimeInForce = 2;
                                }
                                else if (source.Contains("FOK"))
                                {
                                    order.TimeInForce = 3;
                                }
                            }
                            order.Price = "0";
                            break;
                        }
                    // A limit close at the quote sells a long at the bid and buys back a short at
                    // the ask, both with time in force 1.
                    case 1:
                        order.OrderType = 2;
                        order.TimeInForce = 1;
                        if (side == 1)
                        {
                            order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        }
                        else
                        {
                            order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        }
                        break;

                    case 2:
                        {
                            order.OrderType = 2;
                            order.TimeInForce = 1;
                            decimal price = 0M;
                            decimal.TryParse(pdata.TradingPrice, out price);
                            if (side == 1)
                            {
                                // A long (side 1) is sold tick steps below the last price and a
                                // short is bought tick steps above it.
                                price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, -tick);
                            }
                            else
                            {
                                price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, tick);
                            }
                            order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, price.ToString()).ToString();
                            break;
                        }
                    // Types 3 and 4 send order types 22 and 20, with time in force 2 and price
                    // "0".
                    case 3:
                        order.OrderType = 22;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;

                    case 4:
                        order.OrderType = 20;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;
                }
                string message = "";
                // The order side is the opposite of the position side: closing a long (1) sells
                // (2), and closing a short buys (1).
                if (side == 1)
                {
                    order.Side = 2;
                    message = "Sell";
                }
                else if (side == 2)
                {
                    order.Side = 1;
                    message = "Buy";
                }
                message = message + " Qty=" + qty;
                // For example, closing a long of 3 gives UserKey2 {"MSG":"Sell Qty=3"}.
                JObject userKey = new JObject();
                userKey["MSG"] = message;
                order.UserKey2 = userKey.ToString(Formatting.None, null);
                int closableQty = 0;
                if (side == 1)
                {
                    closableQty = pdata.LongAvailable;
                }
                else
                {
                    // A short can close only the quantity not tied up as cover. For example,
                    // ShortAvailable 5 with Covered 2 leaves 3.
                    closableQty = pdata.ShortAvailable - pdata.Covered;
                }
                // When the request is larger than the closable quantity, the order is split. For
                // example, qty 8 with 5 closable sends 5 with PositionEffect 1, then the remaining
                // 3 with PositionEffect 11.
                if (qty > closableQty)
                {
                    order.PositionEffect = 1;
                    order.OrderQty = closableQty;
                    order.SlicedType = 0;
                    order.DiscloseQty = 0;
                    // TC.O.SSE orders are sliced. Limit prices (types 1 and 2) above 10 lots
                    // disclose 10 per slice, and other types above 5 lots disclose 5.
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if ((price_type == 1) || (price_type == 2))
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = 1;
                                order.DiscloseQty = 10;
                            }
                        }
                        else if (order.OrderQty > 5)
                        {
                            order.SlicedType = 1;
                            order.DiscloseQty = 5;
                        }
                    }
                    // Orders with zero quantity are never sent. A negative result shows the error
                    // text of the API together with the symbol name.
                    if ((ToggleButtons.TradeAPI != null) && (order.OrderQty > 0))
                    {
                        int result = ToggleButtons.TradeAPI.NewOrder2(9, order);
                        Func.SystemLogger(LogInfo, this, new string[] { string.Concat(new object[] { 
                            "[New Order] ●[Symbol]", order.Symbol, " ●[BrokerID]", order.BrokerID, " ●[Account]", order.Account, " ●[OrderQty]", order.OrderQty, " ●[UserKey1]", order.UserKey1, " ●[UserKey2]", order.UserKey2, 
                            " ●[UserKey3]", order.UserKey3, " ●[Side]", order.Side, " ●[OrderType]", order.OrderType, " ●[PositionEffect]", order.PositionEffect, 
                            " ●[TimeInForce]", order.TimeInForce, " ●[Price]", order.Price, " ●[ChasePrice]", order.ChasePrice, " ●[StopPrice]", order.StopPrice, 
                            " ●[TouchPrice]", order.TouchPrice, " ●[TouchField]", order.TouchField, " ●[TouchCondition]", order.TouchCondition, " ●[GroupType]", order.GroupType, 
                            " ●[GroupID]", order.GroupID, " ●[ExtCommands]", order.ExtCommands, " ●[Synthetic]", order.Synthetic
                         })});
                        if (result < 0)
                        {
                            string symbolName = TCoreAPI.Util.GetSymbolName(order.Symbol);
                            string errorMessage = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(LogInfo, this, new string[] { "[New Order] error message = " + errorMessage + " symbol = " + order.Symbol });
                            // Close-all runs this on worker threads, so the dialog is made on the
                            // UI thread.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                                DialogWindow window = new DialogWindow(6, true, "", "") {
                                    Owner = Prop.MainWindow
                                };
                                window.text1.Text = errorMessage + Environment.NewLine + "(" + symbolName + ")";
                                window.ShowDialog();
                            });
                        }
                    }
                    // The same order object is reused for the remainder. Quantity, effect and
                    // slicing are reset before the slicing rule is applied again.
                    order.PositionEffect = 11;
                    order.OrderQty = qty - closableQty;
                    order.SlicedType = 0;
                    order.DiscloseQty = 0;
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if ((price_type == 1) || (price_type == 2))
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = 1;
                                order.DiscloseQty = 10;
                            }
                        }
                        else if (order.OrderQty > 5)
                        {
                            order.SlicedType = 1;
                            order.DiscloseQty = 5;
                        }
                    }
                    if ((ToggleButtons.TradeAPI != null) && (order.OrderQty > 0))
                    {
                        int result = ToggleButtons.TradeAPI.NewOrder2(9, order);
                        Func.SystemLogger(LogInfo, this, new string[] { string.Concat(new object[] { 
                            "[New Order] ●[Symbol]", order.Symbol, " ●[BrokerID]", order.BrokerID, " ●[Account]", order.Account, " ●[OrderQty]", order.OrderQty, " ●[UserKey1]", order.UserKey1, " ●[UserKey2]", order.UserKey2, 
                            " ●[UserKey3]", order.UserKey3, " ●[Side]", order.Side, " ●[OrderType]", order.OrderType, " ●[PositionEffect]", order.PositionEffect, 
                            " ●[TimeInForce]", order.TimeInForce, " ●[Price]", order.Price, " ●[ChasePrice]", order.ChasePrice, " ●[StopPrice]", order.StopPrice, 
                            " ●[TouchPrice]", order.TouchPrice, " ●[TouchField]", order.TouchField, " ●[TouchCondition]", order.TouchCondition, " ●[GroupType]", order.GroupType, 
                            " ●[GroupID]", order.GroupID, " ●[ExtCommands]", order.ExtCommands, " ●[Synthetic]", order.Synthetic
                         })});
                        if (result < 0)
                        {
                            string symbolName = TCoreAPI.Util.GetSymbolName(order.Symbol);
                            string errorMessage = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(LogInfo, this, new string[] { "[New Order] error message = " + errorMessage + " symbol = " + order.Symbol });
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                                DialogWindow window = new DialogWindow(6, true, "", "") {
                                    Owner = Prop.MainWindow
                                };
                                window.text1.Text = errorMessage + Environment.NewLine + "(" + symbolName + ")";
                                window.ShowDialog();
                            });
                        }
                    }
                }
                else
                {
                    // When the request fits, a single order with PositionEffect 1 and the full
                    // quantity is sent.
                    order.PositionEffect = 1;
                    order.OrderQty = qty;
                    order.SlicedType = 0;
                    order.DiscloseQty = 0;
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if ((price_type == 1) || (price_type == 2))
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = 1;
                                order.DiscloseQty = 10;
                            }
                        }
                        else if (order.OrderQty > 5)
                        {
                            order.SlicedType = 1;
                            order.DiscloseQty = 5;
                        }
                    }
                    if ((ToggleButtons.TradeAPI != null) && (order.OrderQty > 0))
                    {
                        int result = ToggleButtons.TradeAPI.NewOrder2(9, order);
                        Func.SystemLogger(LogInfo, this, new string[] { string.Concat(new object[] { 
                            "[New Order] ●[Symbol]", order.Symbol, " ●[BrokerID]", order.BrokerID, " ●[Account]", order.Account, " ●[OrderQty]", order.OrderQty, " ●[UserKey1]", order.UserKey1, " ●[UserKey2]", order.UserKey2, 
                            " ●[UserKey3]", order.UserKey3, " ●[Side]", order.Side, " ●[OrderType]", order.OrderType, " ●[PositionEffect]", order.PositionEffect, 
                            " ●[TimeInForce]", order.TimeInForce, " ●[Price]", order.Price, " ●[ChasePrice]", order.ChasePrice, " ●[StopPrice]", order.StopPrice, 
                            " ●[TouchPrice]", order.TouchPrice, " ●[TouchField]", order.TouchField, " ●[TouchCondition]", order.TouchCondition, " ●[GroupType]", order.GroupType, 
                            " ●[GroupID]", order.GroupID, " ●[ExtCommands]", order.ExtCommands, " ●[Synthetic]", order.Synthetic
                         })});
                        if (result < 0)
                        {
                            string symbolName = TCoreAPI.Util.GetSymbolName(order.Symbol);
                            string errorMessage = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(LogInfo, this, new string[] { "[New Order] error message = " + errorMessage + " symbol = " + order.Symbol });
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                                DialogWindow window = new DialogWindow(6, true, "", "") {
                                    Owner = Prop.MainWindow
                                };
                                window.text1.Text = errorMessage + Environment.NewLine + "(" + symbolName + ")";
                                window.ShowDialog();
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Sends one stock order for the opposite side. Market orders use time in force 2. Without
        /// a trade API, the order is broadcast as a message instead.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            try
            {
                string account = pdata.Account;
                string brokerID = pdata.BrokerID;
                // The stock order object is also created by its COM class ID.
                TCTradeWrapperAPILib.NOPStock order = (TCTradeWrapperAPILib.NOPStock) Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("26A9FCF9-93E2-486F-8139-A3D2772957B9")));
                order.Symbol = pdata.Symbol;
                order.BrokerID = brokerID;
                order.Account = account;
                // The quantity is set before the price type, so every price type sends the
                // requested quantity.
                order.OrderQty = Convert.ToInt32(qty);
                order.Strategy = Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                order.UserKey1 = TCoreAPI.Member.MemberID;
                order.UserKey3 = "OrderTicket";
                switch (price_type)
                {
                    case 0:
                        order.OrderType = 1;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;

                    // Limit closes use the bid for side 1 and the ask otherwise, with time in
                    // force 1, as in the futures path.
                    case 1:
                        order.OrderType = 2;
                        order.TimeInForce = 1;
                        if (side == 1)
                        {
                            order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        }
                        else
                        {
                            order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        }
                        break;

                    case 2:
                        {
                            order.OrderType = 2;
                            order.TimeInForce = 1;
                            decimal price = 0M;
                            decimal.TryParse(pdata.TradingPrice, out price);
                            if (side == 1)
                            {
                                price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, -tick);
                            }
                            else
                            {
                                price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, tick);
                            }
                            order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, price.ToString()).ToString();
                            break;
                        }
                    case 3:
                        order.OrderType = 22;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;

                    case 4:
                        order.OrderType = 20;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;
                }
                string message = "";
                if (side == 1)
                {
                    order.Side = 2;
                    message = "Sell";
                }
                else if (side == 2)
                {
                    order.Side = 1;
                    message = "Buy";
                }
                message = message + " Qty=" + qty;
                JObject userKey = new JObject();
                userKey["MSG"] = message;
                order.UserKey2 = userKey.ToString(Formatting.None, null);
                if (ToggleButtons.TradeAPI != null)
                {
                    if (order.OrderQty > 0)
                    {
                        // Stock orders use call code 8, while futures and options use 9.
                        int result = ToggleButtons.TradeAPI.NewOrder2(8, order);
                        Func.SystemLogger(LogInfo, this, new string[] { string.Concat(new object[] { "[New Order][Exchange]", order.Exchange, "[Security]", order.Security, "[Symbol]", order.Symbol, "[BrokerID]", order.BrokerID, "[Account]", order.Account, "[OrderQty]", order.OrderQty, "[UserKey1]", order.UserKey1, "[UserKey2]", order.UserKey2, "[Side]", order.Side, "[OrderType]", order.OrderType, "[Price]", order.Price, "[StopPrice]", order.StopPrice, "[TimeInForce]", order.TimeInForce, 
                        "[ExtCommands]", order.ExtCommands })});
                        if (result < 0)
                        {
                            string symbolName = TCoreAPI.Util.GetSymbolName(order.Symbol);
                            string errorMessage = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(LogInfo, this, new string[] { "[New Order] error message = " + errorMessage + " symbol = " + order.Symbol });
                            // Close-all runs this on worker threads, so the dialog is made on the
                            // UI thread.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                                DialogWindow window = new DialogWindow(6, true, "", "") {
                                    Owner = Prop.MainWindow
                                };
                                window.text1.Text = errorMessage + Environment.NewLine + "(" + symbolName + ")";
                                window.ShowDialog();
                            });
                        }
                    }
                }
                else
                {
                    // Without a trade API, the finished order object is sent as an
                    // Order.UserControl4.ClosePosition message.
                    Func.SendMessage(this, MessageSend, order, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void btn_group1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Groups by ShowAccount, then by ProductType. The first label is the localized
                // account text and the second is the raw property name.
                List<string> list = new List<string> {
                    "ShowAccount",
                    "ProductType"
                };
                List<string> grouplist = new List<string> {
                    Func.GetResource("PositionReport.k03", null).ToString(),
                    "ProductType"
                };
                this.SetGroup(list, grouplist);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void btn_group3_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_group2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Groups by Exchange, ProductType and LeftDayString. The last label reads LeftDay.
                List<string> list = new List<string>();
                list.Add("Exchange");
                list.Add("ProductType");
                list.Add("LeftDayString");
                List<string> grouplist = new List<string>();
                grouplist.Add("Exchange");
                grouplist.Add("ProductType");
                grouplist.Add("LeftDay");
                this.SetGroup(list, grouplist);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// A click outside any cell or on a header clears the selection. A click on a cell flips
        /// IsFilter on the selected row.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up from the clicked element to the nearest cell or column header.
                DependencyObject source = (DependencyObject) e.OriginalSource;
                while ((source != null) && !(source is DataGridCell) && !(source is DataGridColumnHeader))
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                if (source == null)
                {
                    this.myDataGrid.SelectedIndex = -1;
                }
                else if (source is DataGridColumnHeader)
                {
                    this.myDataGrid.SelectedIndex = -1;
                }
                else if (source is DataGridCell)
                {
                    PositionData selectedItem = this.myDataGrid.SelectedItem as PositionData;
                    if (selectedItem != null)
                    {
                        // Every left click on a cell flips IsFilter on the selected row, so a
                        // second click restores it.
                        selectedItem.IsFilter = !selectedItem.IsFilter;
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Records the right-clicked column, which sets the freeze boundary, and the right-clicked
        /// row, which the Flash and chart menu items use. Both are reset on every right click.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The row is reset first, so a right-click outside any row leaves no row for Flash
                // or the chart item.
                this.temp_position_data = null;
                DependencyObject source = (DependencyObject) e.OriginalSource;
                while ((source != null) && !(source is DataGridCell) && !(source is DataGridColumnHeader))
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                if (source != null)
                {
                    if (source is DataGridColumnHeader)
                    {
                        DataGridColumnHeader header = source as DataGridColumnHeader;
                        // A header right-click sets the freeze boundary but records no row.
                        this.frozenColumnIndex = header.DisplayIndex;
                    }
                    else if (source is DataGridCell)
                    {
                        DataGridCell cell = source as DataGridCell;
                        this.frozenColumnIndex = cell.Column.DisplayIndex;
                        // From the cell, the walk continues up to its row to find the item.
                        while ((source != null) && !(source is DataGridRow))
                        {
                            source = VisualTreeHelper.GetParent(source);
                        }
                        DataGridRow row = source as DataGridRow;
                        if (row != null)
                        {
                            int index = this.FindRowIndex(row);
                            // The container index is used as an index into Items.
                            PositionData data = this.myDataGrid.Items[index] as PositionData;
                            if (data != null)
                            {
                                this.temp_position_data = data;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Saves the layout after every column move, under the keys that RestoreColumnSetting
        /// reads.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            this.SaveColumnSetting();
        }

        /// <summary>
        /// Item 2 is the freeze item built in CreateContentMenu. It is relabelled as Release when
        /// any column is frozen.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid grid = sender as DataGrid;
                if (grid != null)
                {
                    // Item 2 is relabelled every time the menu opens, so its text always matches
                    // the current frozen state.
                    if (this.myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem releaseItem = this.myDataGrid.ContextMenu.Items[2] as MenuItem;
                        releaseItem.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image image = new Image
                        {
                            Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true),
                            Height = 18.0,
                            Width = 18.0
                        };
                        releaseItem.Icon = image;
                    }
                    else
                    {
                        MenuItem freezeItem = this.myDataGrid.ContextMenu.Items[2] as MenuItem;
                        freezeItem.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image image = new Image
                        {
                            Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true),
                            Height = 18.0,
                            Width = 18.0
                        };
                        freezeItem.Icon = image;
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogError, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }
    }
}
