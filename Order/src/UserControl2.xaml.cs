/*
 * Displays order execution reports from Common.list_all_report in myDataGrid and lets the user
 * filter, inspect, cancel and amend them. The constructor wires events and registers message
 * names. The first Loaded event or first show then runs RegisterUC once, which reads the control's
 * Tag to choose the report type, status tab, buttons and columns. SetFilter reconciles the bound
 * reportDatas with the tab, product type, group accounts and popup filters. Messages, radio
 * buttons and the popup OK button rebuild it on the dispatcher. Clicking a filled row loads its
 * fills on a worker thread, and column layout is saved per status tab and broadcast.
 */
using I4Framework;
using I4Framework.Define;
using NewOrderBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Order
{
    /// <summary>
    /// UserControl2.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl2 : System.Windows.Controls.UserControl
    {
        public List<string> group_list = new List<string>();

        /// <summary>
        /// Set to true by TradeAPI_OnCommandMsg when a connection message reports success; that
        /// handler never sets it back to false.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Rows currently bound to myDataGrid, a subset of Common.list_all_report chosen by
        /// SetFilter. Several refresh paths replace this instance with a new empty collection
        /// instead of only clearing it, so each of them must reassign ItemsSource to the new
        /// instance afterwards, or the grid keeps showing the old, emptied collection.
        /// </summary>
        ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        /// <summary>
        /// Only read in RegisterUC, where its group descriptions are cleared if it has been set.
        /// </summary>
        private System.Windows.Data.ListCollectionView view;
        /// <summary>
        /// Guards RegisterUC so that its one-time setup runs once, whether the Loaded event or the
        /// first visibility change arrives first.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Status tab key, "0" to "9", that SetFilter matches rows against. It also chooses which
        /// saved column layout is used: "2" reads and writes the Cum property keys, and every other
        /// value uses the New keys.
        /// </summary>
        private string listType;
        /// <summary>
        /// Last visibility seen by UserControl2_IsVisibleChanged, so that only a real
        /// hidden-to-shown transition is acted on.
        /// </summary>
        private bool isVisible;
        /// <summary>
        /// Becomes true on the first hidden-to-shown transition and stays true.
        /// </summary>
        private bool havdSendReady = false;
        /// <summary>
        /// Parsed from the first Tag field in RegisterUC. A value of 0 reads reports from
        /// Common.reportMap and registers the non-group view messages; any other value reads from
        /// Common.groupReportMap, and only 1 registers the group messages.
        /// </summary>
        private int reportType;

        /// <summary>
        /// When true, and Common.list_filter_position_symbol is not empty, SetFilter drops every
        /// row whose Symbol is not in that shared list.
        /// </summary>
        public bool enablePositionFilter = false;//進階過濾的開關
        /// <summary>
        /// When non-empty, SetFilter drops rows whose Symbol is not listed here, before any other
        /// symbol or account test is applied.
        /// </summary>
        public List<string> list_extra_symbol_filter = new List<string>();//進階過濾的商品

        /// <summary>
        /// Display index of the column under the last right-click, or -1 before any right-click.
        /// The Freeze menu item freezes columns up to and including this one.
        /// </summary>
        private int frozenColumnIndex = -1;

        /// <summary>
        /// Registers the instance in Common.list_uc2, hooks all grid and button handlers, and
        /// subscribes to the named messages that OnFrameworkMessageEx later dispatches on. Layout
        /// that depends on the Tag is left to RegisterUC, because the Tag is read there and not
        /// here.
        /// </summary>
        public UserControl2()
        {
            InitializeComponent();
            Common.list_uc2.Add(this);
            // Restores the shared column order saved under this key. RestoreColumnSetting later
            // applies the per-tab layout on top of it.
            Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_ReportColumnIndex", this);
            btn_group.Click += new RoutedEventHandler(btn_group_Click);
       
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);

            this.radioBtn0.Checked += radioBtn_Checked;
            this.radioBtn1.Checked += radioBtn_Checked;
            this.radioBtn2.Checked += radioBtn_Checked;
            this.radioBtn3.Checked += radioBtn_Checked;
            this.radioBtn4.Checked += radioBtn_Checked;        
            this.btn_allcancel.Click += new RoutedEventHandler(btn_allcancel_Click);

            this.btn_test.Click += new RoutedEventHandler(btn_test_Click);
            this.btn_test2.Click += new RoutedEventHandler(btn_test2_Click);

            this.myDataGrid.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.myDataGrid_MouseRightButtonUp);


            // Binds the initial empty collection. Rows arrive later through SetFilter, when
            // RegisterUC runs or when a refresh message is received.
            this.myDataGrid.ItemsSource = reportDatas;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);

            // Each name registered here is delivered to OnFrameworkMessageEx, which compares the
            // Group argument with these strings. A name must be registered before that method can
            // receive it.
            Func.RegisterMessage(this, "OrderManager_RefreshReportData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshReportData_Now", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeProductType", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);            
   

            Func.RegisterMessage(this, "OrderManager_ReportFreezeColumn", false);
            Func.RegisterMessage(this, "OrderManager_ReportColumnIndex", false);
            Func.RegisterMessage(this, "OrderManager_BindingReportData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeDisplayIndex", false);


            Func.RegisterMessage(this, "OrderManager_FilterPositionSymbol", false);
            Func.RegisterMessage(this, "OrderManager_UpdateExtraSymbolFilter", false);
            Func.RegisterMessage(this, "OrderManager_ChangeToMarket", false);

            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);

            // Each drag that reorders columns saves the layout through SaveColumnSetting and may
            // broadcast it to the other instances.
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;

            // Restores the number of frozen columns saved by the Freeze menu item. When the
            // property is unset its default "0" freezes no columns.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_ReportFrozenColumn", "0").ToString());

            myDataGrid.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(myDataGrid_MouseDoubleClick);

            myDataGrid.SelectionChanged += new SelectionChangedEventHandler(myDataGrid_SelectionChanged);

            // The preview handler records the row under the pointer on press; MouseLeftButtonUp
            // then uses that row to expand or collapse its details.
            myDataGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(myDataGrid_PreviewMouseLeftButtonDown);
            myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);

            // Centers the filter popup on its PlacementTarget, which
            // image_filter_MouseLeftButtonDown sets to the clicked header icon.
            floatingFilter.Placement = PlacementMode.Center;
            // Runs after InitializeComponent, because it indexes into myDataGrid.Columns and reads
            // styles from the control's Resources.
            ResetFilterStyle();



            // The dark theme swaps in darker brushes for the filter popup and the loading overlay.
            // The popup border brush on the next line is set for every theme.
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as SolidColorBrush;
                border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
        }

        /// <summary>
        /// 重設搜尋列的背景&文字顏色
        /// </summary>
        private void ResetFilterStyle()
        {
            // Restores the unfiltered header styles: each column gets a base style, or its
            // "_white" variant under the dark theme. Columns[2] is taken to be the product column
            // and Columns[1] the account column, the same positions btn_filter_ok_Click restyles.
            try
            {
                //重設商品搜尋列
                var rs = Resources["ProductColumnHeaderStyle"] as Style;                
                if (Common.AppExtendedResources == "Dark")
                {
                    rs = Resources["ProductColumnHeaderStyle_white"] as Style;
                }
                myDataGrid.Columns[2].HeaderStyle = rs;

                //重設帳號搜尋列
                rs = Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    rs = Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                }
                myDataGrid.Columns[1].HeaderStyle = rs;

                //重設幣別搜尋列
                foreach (var column in myDataGrid.Columns)
                {
                    var column1 = column as DataGridTextColumn;
                    if (column1 != null)
                    {
                        // The currency column is found by matching its header text against a
                        // localized resource string, not by position. Only the first matching text
                        // column is restyled.
                        if (column1.Header != null && column1.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                        {
                            rs = Resources["CurrencyColumnHeaderStyle"] as Style;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                rs = Resources["CurrencyColumnHeaderStyle_white"] as Style;
                            }
                            column1.HeaderStyle = rs;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing style or a column index out of range ends up here. Any header styles
                // set before the failure keep their new values.
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // When the selection changes, every row except the newly selected one hides its
                // inline price and quantity editor, so at most the selected row keeps it open. A
                // cleared selection, where SelectedItem is null, leaves all rows unchanged.
                var tmpreportData = myDataGrid.SelectedItem as ReportData;
                if (tmpreportData != null)
                {
                    foreach (var reportData in reportDatas)
                    {
                        if (tmpreportData != reportData)
                        {
                            reportData.ChangePriceQtyVisibility = Visibility.Collapsed; 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Row under the pointer at the last left-button press, set by
        /// myDataGrid_PreviewMouseLeftButtonDown. It is null when the press did not land on a row.
        /// </summary>
        DataGridRow rowobj;
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element until it reaches a cell or a
                // column header, or runs out of parents, which means the click was on empty space.
                var element = (DependencyObject)e.OriginalSource;
                for (; element != null && !(element is DataGridCell) && !(element is DataGridColumnHeader); element = VisualTreeHelper.GetParent(element))
                {
                }

                // A click on empty space or on a header clears the selection, which also stops the
                // next SelectionChanged from leaving a stale editor open.
                if (element == null)//空白處
                {
                    this.myDataGrid.SelectedIndex = -1; 
                    return;
                }
                if (element is DataGridColumnHeader)//空白處
                {
                    this.myDataGrid.SelectedIndex = -1;
                    return;
                }
                else if(element is DataGridCell)
                {
                    var reportData = this.myDataGrid.SelectedItem as ReportData;
                    if (reportData != null)
                    {
                        // Only rows with a filled quantity above zero have fill details to show;
                        // other rows do not expand.
                        if (reportData.CumQty <= 0)
                        {
                            return;
                        }

                        if (rowobj == null)//空白處
                        {
                            return;
                        }

                        // A second click on an expanded row collapses it and returns without
                        // reloading. Expanding always reloads the fill list from the trade API.
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Collapsed;                           

                            return;
                        }
                        else
                        {
                            rowobj.DetailsVisibility = Visibility.Visible;                           
                        }

                        // The report must still exist in the map chosen by reportType; if it is
                        // gone the row is already expanded but stays empty.
                        if (reportType == 0 ? !Common.reportMap.ContainsKey(reportData.ReportID) :
                                              !Common.groupReportMap.ContainsKey(reportData.ReportID))
                        {
                            return;
                        }
                        TCTradeWrapperAPILib.RPTExecutionReport report;
                        if (reportType == 0)
                        {
                            report = Common.reportMap[reportData.ReportID];
                        }
                        else
                        {
                            report = Common.groupReportMap[reportData.ReportID];
                        }

                        // The fill count is read on the UI thread before the worker starts, so the
                        // loop bound cannot change while the worker runs.
                        int count = report.FilledOrdersCount;

                        Func.SystemLogger(LogStatus.DEBUG, this, "ReportID=" + report.ReportID + " FilledOrdersCount=" + count);

                        // Cleared on the UI thread before the worker queues any additions, so the
                        // fills from this click replace the ones from the previous expansion.
                        reportData.DetailData.Clear();

                        // Each fill is fetched through GetReportData on a separate thread so the
                        // UI thread does not wait on the trade API. Only a return value of 1
                        // produces a detail row; fills that return anything else are skipped
                        // without notice.
                        var thread = new Thread(() =>
                        {
                            try
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    TCTradeWrapperAPILib.RptFilledOrder rfo = new TCTradeWrapperAPILib.RptFilledOrder();
                                    string fill_reportid = report.GetFilledOrderReportID(i);
                                    int ret = ToggleButtons.TradeAPI.GetReportData(0, fill_reportid, rfo);
                                    if (ret == 1)
                                    {
                                        string time_date = "";
                                        string time_time = "";

                                        // A report date of 0 shows "-" as the date and only a time
                                        // converted from UTC. If parsing fails the time is left
                                        // empty.
                                        if (report.TransactDate == 0)
                                        {
                                            try
                                            {
                                                time_date = "-";
                                                // The fill's TransactTime is packed as HHMMSS, for
                                                // example 93005 gives "09:30:05". DateTime.Parse
                                                // yields an unspecified kind, which ToLocalTime
                                                // treats as UTC before converting to local time.
                                                time_time = string.Format("{0:00}:{1:00}:{2:00}", (rfo.TransactTime / 10000) % 100, (rfo.TransactTime / 100) % 100, (rfo.TransactTime) % 100);
                                                time_time = DateTime.Parse(time_time).ToLocalTime().ToString("HH:mm:ss");
                                            }
                                            catch (Exception)
                                            {
                                                time_time = "";
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // The fill carries no date of its own, so the
                                                // order's yyyyMMdd date is used.
                                                string date = Convert.ToString(report.TransactDate);
                                                // A yyyyMMdd number of eight or more digits is
                                                // turned into "yyyy/MM/dd" before parsing. The date
                                                // and the time are parsed together, so ToLocalTime
                                                // can move the displayed date when the time crosses
                                                // midnight.
                                                if (date.Length >= 8)
                                                {
                                                    date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                                                }
                                                time_time = string.Format("{0:00}:{1:00}:{2:00}", (rfo.TransactTime / 10000) % 100, (rfo.TransactTime / 100) % 100, (rfo.TransactTime) % 100);
                                                DateTime dt = DateTime.Parse(date + " " + time_time).ToLocalTime();
                                                time_date = dt.ToString("yyyy/MM/dd");
                                                time_time = dt.ToString("HH:mm:ss");
                                            }
                                            catch (Exception)
                                            {
                                                // After a failed parse the date column stays empty,
                                                // because time_date is only assigned once the parse
                                                // succeeds.
                                                time_time = "";
                                            }
                                        }

                                        string TrailingAmount = "";
                                        // The trailing amount is shown only for order types 5 and
                                        // 6; every other order type leaves it empty.
                                        if (report.OrderType == 5 || report.OrderType == 6)
                                        {
                                            if (TrailingAmount != "")
                                            {
                                                TrailingAmount += ",";
                                            }
                                            TrailingAmount += report.TrailingAmount.ToString();
                                        }
                                        //Slicing Type
                                        int sliced_type = 0;
                                        int _sliced_type = 0;
                                        // An empty or non-numeric SlicedType gives 0, because
                                        // TryParse leaves the out value at 0 when it fails.
                                        int.TryParse(report.GetItemData("SlicedType"), out _sliced_type);
                                        sliced_type = _sliced_type;

                                        var spreadType = report.GetItemData("SpreadType");
                                        // An empty SpreadType is stored as "0". This matters
                                        // because SetFilter builds product filter keys as
                                        // SpreadType + "," + Symbol.
                                        if (spreadType == "")
                                        {
                                            spreadType = "0";
                                        }


                                        TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(rfo.Symbol);

                                        // The price is shown with one decimal place more than the
                                        // tick size has. For example, TickSize "0.25" gives s =
                                        // "0.25", the dot at index 1, so dot = 4 - 1 - 1 = 2 and
                                        // three places are requested. A whole tick of "1" gives
                                        // dot = 0, so one place is requested.
                                        int dot = -1;
                                        decimal tick_size;
                                        string price_Fill = "";
                                        if (decimal.TryParse(info.TickSize, out tick_size))
                                        {
                                            string s = tick_size.ToString();
                                            if (s.IndexOf('.') > 0)
                                            {
                                                dot = s.Length - s.IndexOf('.') - 1;
                                            }
                                            else
                                            {
                                                dot = 0;
                                            }
                                            // long.MinValue marks a fill with no matched price,
                                            // which is shown as an empty string.
                                            price_Fill = rfo.MatchedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(rfo.Symbol, rfo.MatchedPrice,true,dot+1);
                                        }
                                        else
                                        {
                                            // If the tick size cannot be parsed, the default
                                            // display conversion is used with no forced precision.
                                            price_Fill = rfo.MatchedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(rfo.Symbol, rfo.MatchedPrice);
                                        }

                                        // Each detail row mixes fill fields (time, id, side,
                                        // quantity, price, symbol) with fields of the parent order
                                        // (broker, account, order type, time in force). Strike
                                        // price and call/put are filled only for symbols
                                        // containing "TC.O.".
                                        ReportData reportDetail = new ReportData(time_date, time_time, report.BrokerID, report.Account, rfo.ReportID,
                                            TCoreAPI.Util.GetProductShowName(rfo.Symbol),
                                            rfo.Side.ToString(), rfo.PositionEffect, "", 0, rfo.MatchedQty, "", "",
                                            price_Fill, "", "", rfo.UserKey1,
                                            report.OrderType, report.TimeInForce, rfo.OrderID, TrailingAmount, rfo.GetItemData("ItsOdSeq"), report.ExecType, 0,
                                            rfo.Symbol.Contains("TC.O.") ? (rfo.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(rfo.Symbol, report.StrikePrice)) : "",
                                            rfo.Symbol.Contains("TC.O.") ? rfo.CallPut : "",
                                            rfo.Symbol, rfo.SymbolA, rfo.SymbolB, "", report.TouchCondition, 0,
                                            report.ErrorCode, sliced_type, report.Strategy, report.UserKey1, spreadType);

                                        // DetailData is bound to the row details, so it is changed
                                        // on the UI thread. All additions are queued at the same
                                        // priority, so they are applied in the order the fills
                                        // were read.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                                        {
                                            try
                                            {
                                                reportData.DetailData.Add(reportDetail);
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }

                                        }));
                                    }                                
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            
                        });

                        thread.Start();
                    }

                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Captured in the preview (tunneling) phase so that the row under the press is known
            // before the button-up handler runs. The hit test uses the grid's coordinates.
            rowobj = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        private void myDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens the modal whole-order edit window for the selected row. Nothing opens when the
        /// row's change button is disabled or it has no leaves quantity left to change.
        /// </summary>
        private void ShowChangeQtyPriceWindow()
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    var reportData = myDataGrid.SelectedItem as ReportData;
                    if (reportData != null)
                    {
                        if (!reportData.ChangeBtnEnable || reportData.LeavesQty <= 0)
                        {
                            return;
                        }

                        EditOrderWindow EWindow = new EditOrderWindow(reportData);//此為整筆換單
                        // Owned by this control's window, so the dialog stays above it and is
                        // centered relative to it.
                        EWindow.Owner = Window.GetWindow(this);
                        EWindow.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // SaveColumnSetting returns false when two columns share a display index. In that
                // case nothing is broadcast and the other instances keep their layout.
                bool isChanged = SaveColumnSetting();
                if (isChanged)
                {
                    // Other instances receive OrderManager_ChangeDisplayIndex and reload the saved
                    // layout. This instance receives it too, and there RestoreColumnSetting
                    // reapplies the layout it has just saved.
                    Func.SendMessage(this, MessageType.Broadcast, null, "OrderManager_ChangeDisplayIndex");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 決定Freeze or Release 哪些欄
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Uses the same walk up the visual tree as the left-click handler. A right-click
                // on empty space leaves frozenColumnIndex unchanged.
                var element1 = (DependencyObject)e.OriginalSource;
                for (; element1 != null && !(element1 is DataGridCell) && !(element1 is DataGridColumnHeader); element1 = VisualTreeHelper.GetParent(element1))
                {
                }
                if (element1 == null)
                {
                    return;
                }
                if (element1 is DataGridColumnHeader)
                {
                    DataGridColumnHeader tmpHeader;
                    tmpHeader = element1 as DataGridColumnHeader;
                    // Display index is stored rather than the column's position in Columns,
                    // because FrozenColumnCount counts columns in display order.
                    frozenColumnIndex = tmpHeader.DisplayIndex;
                }
                else if (element1 is DataGridCell)
                {
                    DataGridCell cell = element1 as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_test2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends a fixed account string on the OrderManager_ChangeAccount message to every
                // listener.
                Func.SendMessage(this, MessageType.Broadcast, "1999_2-0000325", "OrderManager_ChangeAccount");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds an OrderReport for a fixed key and shows it in a new non-modal window
                // owned by the main window.
                OrderReport or = new OrderReport("1999_2-0001266");

                var w = new Window();
                w.Owner = Application.Current.MainWindow;
                w.Content = or;
                w.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only the hidden-to-shown transition calls RegisterUC, and RegisterUC only acts
                // the first time it is called. Hiding the control only records the new state.
                if (this.isVisible == false && ((Boolean)e.NewValue) == true)
                {
                    isVisible = true;
                    RegisterUC();


                    if (havdSendReady == false)
                    {
                        havdSendReady = true;
                    }
                    
                }
                else if (this.isVisible == true && ((Boolean)e.NewValue) == false)
                {
                    isVisible = false;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded and the first visibility change both call RegisterUC; isFirstLoad makes
                // sure its setup runs only once, whichever comes first.
                RegisterUC();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RegisterUC()
        {
            try
            {
                if (isFirstLoad == true)
                {
                    // Cleared before parsing, so if the Tag is malformed and an exception is
                    // logged, the setup is not retried on later calls.
                    isFirstLoad = false;

                    if (this.view != null)
                    {
                        this.view.GroupDescriptions.Clear();
                    }
   
                    string tag = "";
                    if (this.Tag != null)
                    {
                        tag = this.Tag.ToString();
                    }
                    else
                    {
                        // Tag format is "reportType,listType:buttons:columns". The default
                        // "0,0:1,1,0" gives reportType 0 and listType "0". Buttons "1,1,0" keep
                        // cancel-all, show the status radio panel, and hide the group button and
                        // its text. No column flags are given, so every column keeps its XAML
                        // visibility.
                        tag = "0,0:1,1,0";
                    }

                    var tagList = tag.Split(':');
                    var tagList_0 = tagList[0].Split(',');
                    // int.Parse throws when the first field is not numeric. The exception is
                    // caught below, and the rest of the setup is skipped.
                    this.reportType = int.Parse(tagList_0[0]);//0:ByOrder 1:ByAccount
                    this.listType = tagList_0[1];


                    // Only the messages that match the report type are registered, so a by-order
                    // view ignores view rebuilds for group reports and the reverse.
                    if (reportType == 0)//ByOrder
                    {
                        Func.RegisterMessage(this, "OrderManager_CreateView", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteView", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReport", false);
                    }
                    else if (reportType == 1)//ByAccount
                    {
                        Func.RegisterMessage(this, "OrderManager_CreateViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReportGroup", false);
                    }
  

                    // TargetSymbolList is a comma-separated list of symbol prefixes that SetFilter
                    // compares against for product types 3 and 4. When it is empty SetFilter is
                    // called with null.
                    var str = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (str == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        var list_filter = str.Split(',').ToList<string>();
                        SetFilter(list_filter); 
                    }


                    if (tagList.Count() > 2)//顯示欄位(2)
                    {
                        // Column flags are matched to myDataGrid.Columns by position, and "0"
                        // collapses that column. For example "1,0,1" collapses only Columns[1]. A
                        // "0" in the first position also hides cancel-all. Extra flags beyond the
                        // column count are ignored.
                        var filterList = tagList[2].Split(',');
                        for (int i = 0; i < filterList.Count(); i++)
                        {
                            if (filterList[i] == "0")//default是1
                            {
                                if (i < myDataGrid.Columns.Count)
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }

                                if (i == 0)//Account
                                {
                                    this.btn_allcancel.Visibility = Visibility.Collapsed;
                                }
                            }
                         }
                     }


                    if (tagList.Count() > 1)//寫死功能按鈕(1)
                    { 
                        // The button section holds either comma-separated flags or a single value.
                        // The single value "0" collapses the second row of myGrid entirely.
                        if (tagList[1].IndexOf(',') >= 0)
                        {
                            var filterList = tagList[1].Split(',');
                            if (filterList.Length > 0 && filterList[0] == "0")
                            {
                                this.btn_allcancel.Visibility = Visibility.Collapsed;
                            }
                            if (filterList.Length > 1 && filterList[1] == "1")
                            {
                                this.statkPanel_type.Visibility = Visibility.Visible;
                            }
                            if (filterList.Length > 1 && filterList[1] == "0")
                            {
                                this.statkPanel_type.Visibility = Visibility.Collapsed;
                            }
                            if (filterList.Length > 2 && filterList[2] == "0")
                            {
                                this.btn_group.Visibility = Visibility.Collapsed;
                                this.txt_group.Visibility = Visibility.Collapsed;
                            }
                        }
                        else//單值
                        {
                            if (tagList[1] == "0")
                            {
                                myGrid.RowDefinitions[1].Height = new GridLength(0);
                            }
                        }
                    }

                    // When the status radio panel is shown, the first radio's Tag replaces the
                    // listType taken from the Tag. Checking the radio also raises radioBtn_Checked
                    // if it was not already checked, which queues a second rebuild.
                    if (statkPanel_type.Visibility == Visibility.Visible)
                    {
                        radioBtn0.IsChecked = true;
                        listType = radioBtn0.Tag.ToString();
                        SetFilter(null);
                    }
                    

                    // The menu is built once. myDataGrid_ContextMenuOpening later relabels its
                    // first item in place.
                    myDataGrid.ContextMenu = CreateContentMenu();

                    myDataGrid.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.myDataGrid_ContextMenuOpening);

                    // Unhooked while the saved layout is applied, so the DisplayIndex changes made
                    // by RestoreColumnSetting are not saved back and broadcast as if the user had
                    // dragged a column.
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    RestoreColumnSetting();
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Per the inline notes, message type 2 is a connection message and code 1 means
                // connected. All other types and codes are ignored.
                if (MsgType == 2)//TS_CmdMsgType.TS_CMT_Connection
                {
                    if (MsgCode == 1)//C_Connected
                    {
                        this.isConnected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void radioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var rb = sender as RadioButton;
                // Tag holds the status key that SetFilter reads through listType. A radio without
                // a Tag throws here and the exception is logged.
                listType = rb.Tag.ToString();

                //click radio同時，最後一筆under mouse
                myDataGrid.SelectedIndex = -1;


                //隱藏就清除data，讓效能好些
                this.myDataGrid.ItemsSource = null;
                // The grid is detached and the collection replaced before the rebuild. This way
                // SetFilter fills a collection that no control is bound to, and the grid is bound
                // once the collection is full.
                reportDatas.Clear();
                reportDatas = new ObservableCollection<ReportData>();

                // The thread only queues the rebuild on the dispatcher at ContextIdle priority.
                // The rebuild runs after pending input and layout work, and ItemsSource is rebound
                // only after SetFilter finishes.
                var thread = new Thread(() =>
                {

                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                    {
                        // With isExecutionReport set to false, matching rows are appended, so the
                        // rebuilt grid follows the order of Common.list_all_report rather than
                        // newest-first insertion.
                        SetFilter(null, false);

                        this.myDataGrid.ItemsSource = reportDatas;

                    }));

                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定 listType,productType, list_filter_symbol 篩選的資料，ToggleButtons中亦有
        /// </summary>
        /// <param name="list_symbol"></param>
        public void SetFilter(List<string> list_symbol = null, bool isExecutionReport = true, ReportData reportData = null)
        {
            //參數是為了顯示某單一ReportData 時用
            List<ReportData> reportData_list = new List<ReportData>();
            // With a reportData argument only that row is re-evaluated; otherwise every row in a
            // snapshot of Common.list_all_report is. Each row is added to reportDatas only when it
            // passes and is absent, and removed when it fails and is present. Calling this
            // repeatedly never duplicates rows.
            if (reportData != null)
            {
                reportData_list.Add(reportData);
            }
            else
            {
                reportData_list = Common.list_all_report.ToList();
            }

            foreach (ReportData reportData1 in reportData_list)
            {
                // b records whether the row matches the status tab. "0" matches all rows; "1"
                // needs an exec type in list_execType1 and leaves quantity above zero; "2" needs a
                // filled quantity above zero; "6" needs BtnEnable. Any unknown listType leaves b
                // false, so in-scope rows are removed.
                bool b = false;
                if (listType == "0") //張數
                {
                    b = true;
                }
                else if (listType == "1" && ToggleButtons.list_execType1.Contains(reportData1.ExecType) && reportData1.LeavesQty > 0)//已受理
                {
                    b = true;
                }
                else if (listType == "2" && reportData1.CumQty > 0)//部成
                {
                    b = true;
                }
                else if (listType == "3" && ToggleButtons.list_execType3.Contains(reportData1.ExecType))//完整
                {
                    b = true;
                }
                else if (listType == "4" && ToggleButtons.list_execType4.Contains(reportData1.ExecType))
                {
                    b = true;
                }
                else if (listType == "5" && (reportData1.ExecType == 3 || reportData1.ExecType == 4 || reportData1.ExecType == 5 || reportData1.ExecType == 6 || reportData1.ExecType == 7)
                    && reportData1.CumQty > 0)
                {
                    b = true;
                }
                else if (listType == "6" && reportData1.BtnEnable)
                {
                    b = true;
                }
                else if (listType == "7" && ToggleButtons.list_execType7.Contains(reportData1.ExecType))
                {
                    b = true;
                }
                else if (listType == "8" && ToggleButtons.list_execType8.Contains(reportData1.ExecType))
                {
                    b = true;
                }
                else if (listType == "9" && ToggleButtons.list_execType9.Contains(reportData1.ExecType))
                {
                    b = true;
                }

                //進階過濾
                if (enablePositionFilter && Common.list_filter_position_symbol.Count > 0 && !Common.list_filter_position_symbol.Contains(reportData1.Symbol))
                {
                    if (reportDatas.Contains(reportData1))
                    {
                        reportDatas.Remove(reportData1);
                    }
                    continue;
                }

                if (list_extra_symbol_filter.Count > 0 && !list_extra_symbol_filter.Contains(reportData1.Symbol))
                {
                    if (reportDatas.Contains(reportData1))
                    {
                        reportDatas.Remove(reportData1);
                    }
                    continue;
                }


                // Product popup keys have the form SpreadType + "," + Symbol. For example,
                // SpreadType "0" and symbol S give "0,S", the same string that
                // image_filter_MouseLeftButtonDown stores in each checkbox Tag.
                if (list_filter_symbol.Count > 0 && !list_filter_symbol.Contains(reportData1.SpreadType + "," + reportData1.Symbol))
                {
                    if (reportDatas.Contains(reportData1))
                    {
                        reportDatas.Remove(reportData1);
                    }
                    continue;
                }


                // Account popup keys have the form BrokerID + "-" + Account, the same shape as the
                // entries in Common.dict_groupID_showAcc.
                if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(reportData1.BrokerID + "-" + reportData1.Account))
                {
                    if (reportDatas.Contains(reportData1))
                    {
                     reportDatas.Remove(reportData1);
                    }
                    continue;
                }


                //1223新增:執行失敗報告不需顯示
                if (reportData1.ExecType < 0)
                {
                    if (reportDatas.Contains(reportData1))
                    {
                        reportDatas.Remove(reportData1);
                    }
                    continue;
                }

                // Only accounts listed for the current ToggleButtons.groupID are considered. A row
                // from any other account, or any row when the group has no entry, falls through to
                // the removal at the end of the loop.
                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(reportData1.BrokerID + "-" + reportData1.Account))
                {
                    // Product type 0 accepts every symbol, so only the status match decides
                    // whether the row is kept.
                    if (ToggleButtons.productType == 0)
                    {
                        if (b == true)
                        {
                            if (reportDatas.Contains(reportData1))
                            {
                                continue;
                            }
                            if (isExecutionReport)
                            {
                                // Live updates insert at the top, so newly reported orders appear
                                // first.
                                reportDatas.Insert(0, reportData1);
                            }
                            else
                            {
                                reportDatas.Add(reportData1);
                            }
                        }
                        else
                        {
                            if (reportDatas.Contains(reportData1))
                            {
                                reportDatas.Remove(reportData1);
                            }

                        }
                        continue;
                    }
                    else if (ToggleButtons.productType == 1)
                    {
                        if (reportData1.Symbol.Contains("TC.S."))
                        {
                            if (b == true)
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    continue;
                                }
                                if (isExecutionReport)
                                {
                                    reportDatas.Insert(0, reportData1);
                                }
                                else
                                {
                                    reportDatas.Add(reportData1);
                                }
                            }
                            else
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    reportDatas.Remove(reportData1);
                                }

                            }
                            continue;
                        }
                    }
                    else if (ToggleButtons.productType == 2)
                    {
                        // Product type 2 accepts symbols containing "TC.F.", "TC.F2." or "TC.FO.";
                        // any other symbol ends up removed at the end of the loop.
                        if (reportData1.Symbol.Contains("TC.F.") || reportData1.Symbol.Contains("TC.F2.") || reportData1.Symbol.Contains("TC.FO."))
                        {
                            if (b == true)
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    continue;
                                }
                                if (isExecutionReport)
                                {
                                    reportDatas.Insert(0, reportData1);
                                }
                                else
                                {
                                    reportDatas.Add(reportData1);
                                }
                            }
                            else
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    reportDatas.Remove(reportData1);
                                }

                            }
                            continue;
                        }
                    }

                    // Without a symbol list, product type 3 accepts any of the six listed
                    // prefixes, and every other product type reaching this point is removed. For
                    // example, product type 4 with an empty TargetSymbolList shows no rows.
                    if (list_symbol == null || list_symbol.Count == 0)
                    {
                        if (ToggleButtons.productType == 3 && (reportData1.Symbol.Contains("TC.O.") || reportData1.Symbol.Contains("TC.F.") || reportData1.Symbol.Contains("TC.S.") || reportData1.Symbol.Contains("TC.F2.") || reportData1.Symbol.Contains("TC.O2.") || reportData1.Symbol.Contains("TC.FO.")))
                        {
                            if (b == true)
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    continue;
                                }
                                if (isExecutionReport)
                                {
                                    reportDatas.Insert(0, reportData1);
                                }
                                else
                                {
                                    reportDatas.Add(reportData1);
                                }
                            }
                            else
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    reportDatas.Remove(reportData1);
                                }

                            }
                        }
                        else
                        {
                            if (reportDatas.Contains(reportData1))
                            {
                              reportDatas.Remove(reportData1);
                            }
                                
                        }
                        continue;
                    }

                 
                    // With a symbol list, symbols with fewer than four dot-separated parts are
                    // removed. Otherwise the first four and the first three parts are rebuilt for
                    // matching. For example "A.B.C.D.E" is tested as "A.B.C.D" and as "A.B.C".
                    var string_format = reportData1.Symbol.Split('.');
                    if (string_format.Length < 4)
                    {
                        if (reportDatas.Contains(reportData1))
                        {
                            reportDatas.Remove(reportData1);
                        }
                        continue;
                    }
                    var Symbol_format = string.Format("{0}.{1}.{2}.{3}", string_format[0], string_format[1], string_format[2], string_format[3]);
                    var Symbol_format2 = string.Format("{0}.{1}.{2}", string_format[0], string_format[1], string_format[2]);

                    if (ToggleButtons.productType == 3)
                    {
                        // Product type 3 accepts "TC.O.", "TC.O2." and "TC.FO." symbols even when
                        // they are not in the list; it accepts other symbols only when their
                        // prefix is listed.
                        if (reportData1.Symbol.Contains("TC.O.") || reportData1.Symbol.Contains("TC.O2.") || reportData1.Symbol.Contains("TC.FO.") || list_symbol.Contains(Symbol_format) || list_symbol.Contains(Symbol_format2))
                        {
                            if (b == true)
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    continue;
                                }
                                if (isExecutionReport)
                                {
                                    reportDatas.Insert(0, reportData1);
                                }
                                else
                                {
                                    reportDatas.Add(reportData1);
                                }
                            }
                            else
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    reportDatas.Remove(reportData1);
                                }

                            }
                            continue;
                        }
                    }
                    else if (ToggleButtons.productType == 4)
                    {
                        // Product type 4 accepts only symbols whose three- or four-part prefix is
                        // in the list.
                        if (list_symbol.Contains(Symbol_format) || list_symbol.Contains(Symbol_format2))
                        {
                            if (b == true)
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    continue;
                                }
                                if (isExecutionReport)
                                {
                                    reportDatas.Insert(0, reportData1);
                                }
                                else
                                {
                                    reportDatas.Add(reportData1);
                                }
                            }
                            else
                            {
                                if (reportDatas.Contains(reportData1))
                                {
                                    reportDatas.Remove(reportData1);
                                }

                            }
                            continue;
                        }
                    }
                }

                // Every path that did not accept the row with a continue above reaches here, so
                // the row is removed if it is currently shown.
                if (reportDatas.Contains(reportData1))
                {
                    reportDatas.Remove(reportData1);
                }
                continue;
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Dispatches on the message name. A message received while the position filter is
                // off is ignored.
                if (Group.ToString() == "OrderManager_FilterPositionSymbol")
                {
                    if (this.enablePositionFilter == true)
                    {
                        //1.判斷Common.list_filter_position_symbol 有無在Position視窗中，有無isShow
                        var oriList = Common.list_filter_position_symbol.ToList();
                        foreach (var item in oriList)
                        {
                            var isExist = false;
                            foreach (PositionData PosData in UserControl4.self.myDataGrid.Items)
                            {
                                if (PosData.Symbol == item && PosData.IsShow == true)
                                {
                                    isExist = true;
                                    break;
                                }
                            }
                            if (isExist == false)
                            {
                                Common.list_filter_position_symbol.Remove(item);
                            }
                        }

                        // The same detach, replace and rebind rebuild used by radioBtn_Checked,
                        // run once the pruned position list is in place.
                        this.myDataGrid.ItemsSource = null;
                        reportDatas.Clear();
                        reportDatas = new ObservableCollection<ReportData>();

                        var thread = new Thread(() =>
                        {

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                            {
                                //2.單純處理顯示的報告
                                SetFilter(null, false);
                                this.myDataGrid.ItemsSource = reportDatas;
                            }));
                        });
                        thread.Start();
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingReport" ||
                         Group.ToString() == "OrderManager_ShowLoadingReportGroup")
                {
                    this.border_loading.Visibility = Visibility.Visible;


                    var rootpath = Prop.AppDictionariesRPath;
                    // The loading animation is loaded from a site-of-origin pack URI under the
                    // application's dictionary root path.
                    this.image_loading.GifSource = @"pack://siteoforigin:,,,/" + rootpath + "Images/loading.gif";


                }
                else if (Group.ToString() == "OrderManager_DeleteView" || 
                         Group.ToString() == "OrderManager_DeleteViewGroup")
                {
                    // Detaches the grid before a view rebuild. CreateView binds it again.
                    this.myDataGrid.ItemsSource = null;
                }
                else if (Group.ToString() == "OrderManager_CreateView" ||
                         Group.ToString() == "OrderManager_CreateViewGroup")
                {
                    // Rebuilds synchronously into the existing collection, so rows already shown
                    // stay in place and only the differences are added or removed. The grid is
                    // rebound only if a DeleteView left it detached.
                    var str = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (str == "")
                    {
                        SetFilter(null, false);
                    }
                    else
                    {
                        var list_filter = str.Split(',').ToList<string>();
                        SetFilter(list_filter,false); 
                    }

                    if (myDataGrid.ItemsSource == null)
                    {
                        myDataGrid.ItemsSource = reportDatas;
                    }



                    this.border_loading.Visibility = Visibility.Hidden;

                    Func.SystemLogger(LogStatus.DEBUG, this, "end view start");
                }
                else if (Group.ToString() == "OrderManager_ChangeDisplayIndex")
                {
                    //這裡不能有ModifyColumnSetting()，因為此時，已經在SaveColumnSetting()
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    // The handler is unhooked so that applying the layout broadcast by another
                    // instance does not save it again and start another round of broadcasts.
                    RestoreColumnSetting();
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_BindingReportData")
                {
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData carries the comma-separated symbol prefixes for SetFilter. An empty
                    // string means no list. Null MsgData throws and the exception is logged.
                    var tmp_str = MsgData.ToString();
                    if (tmp_str == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        var list_filter = tmp_str.Split(',').ToList<string>();
                        SetFilter(list_filter);
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshReportDataByGroupType")
                {
                    // Refreshes only when listType appears in the comma-separated list of status
                    // keys. CommitEdit first finishes any open cell edit before rows may be
                    // removed.
                    var tmp_str = MsgData.ToString().Split(',');
                    if (tmp_str.Contains(listType))
                    {
                        this.myDataGrid.CommitEdit();
                        SetFilter(null);
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshReportData" ||
                         Group.ToString() == "OrderManager_RefreshReportData_Now" ||
                         Group.ToString() == "OrderManager_RefreshData"||
                         Group.ToString() == "OrderManager_UpdateExtraSymbolFilter")
                {
                    // While a group is selected, a refresh whose MsgData is empty or names a
                    // different group is ignored. With no group selected, every refresh proceeds.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        var groupID = MsgData.ToString();
                        if (groupID != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }

                    //隱藏就清除data，讓效能好些
                    this.myDataGrid.ItemsSource = null;
                    reportDatas.Clear();
                    reportDatas = new ObservableCollection<ReportData>();

                    var thread = new Thread(() =>
                    {

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                        {
                            SetFilter(null, false);
                        
                            this.myDataGrid.ItemsSource = reportDatas;
                     
                        }));

                    });

                    thread.Start();
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    int tmpProductType = int.Parse(MsgData.ToString());
                    // productType is a static on ToggleButtons, so the change affects every report
                    // view. This handler does not rebuild the rows; a refresh message is needed to
                    // apply it.
                    ToggleButtons.productType = tmpProductType;
                }
                
                else if (Group.ToString() == "OrderManager_ReportFreezeColumn")
                {
                    // Applies the frozen column count that subitem_Click broadcasts; the sending
                    // instance applies it here as well.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ReportColumnIndex")
                {
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    // The restore is done with the handler unhooked so that it does not trigger
                    // SaveColumnSetting and another broadcast.
                    Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_ReportColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    this.btn_allcancel.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    this.btn_allcancel.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            { 
                // Collects the report ids of rows the grid shows with BtnEnable set, skipping ids
                // already collected. Sliced orders with SlicedType above zero go to the front of
                // the list.
                List<string> l_reportID = new List<string>();
                List<string> l_reportID_slice = new List<string>();
                foreach (ReportData reportData in myDataGrid.Items)
                {
                    if (reportData.BtnEnable && !(l_reportID.Contains(reportData.ReportID)))
                    {
                        if (reportData.SlicedType > 0) //大單先取消
                        {
                            l_reportID.Insert(0, reportData.ReportID);
                        }
                        else
                        {
                            l_reportID.Add(reportData.ReportID);
                        }
                    }
                }

                // CancelReport runs on thread-pool threads here, which is why CancelReport shows
                // its error dialog through the dispatcher.
                Parallel.ForEach(l_reportID, (reportID) =>
                {
                    CancelReport(reportID);
                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn.Tag != null)
                {
                    // The cancel button's Tag carries the row's ReportID.
                    string reportID = btn.Tag.ToString(); //reportID

                    CancelReport(reportID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;

                if (btn.Tag != null)
                {
                    string reportID = btn.Tag.ToString(); //reportID
                    
                    // Only reports in Common.reportMap are handled here; a report that is not in
                    // that map, or has no leaves quantity, is left unchanged.
                    if (Common.reportMap.ContainsKey(reportID))
                    {
                        TCTradeWrapperAPILib.RPTExecutionReport report = Common.reportMap[reportID];

                        if (report.LeavesQty > 0)
                        {
                            TCTradeWrapperAPILib.NOPReplaceOrder nop = new TCTradeWrapperAPILib.NOPReplaceOrder();
                            // Replaces the remaining order using ReplaceExecType 6, with a time in
                            // force chosen from what the order type matrix allows for market
                            // orders.
                            nop.ReplaceExecType = 6;
                            nop.ReportID = report.ReportID;

                            int TimeInForce = 0;
                            Dictionary<string, List<string>> dict_enum_valueList = new Dictionary<string, List<string>>();
                            Func.SystemLogger(LogStatus.DEBUG, this, "[btn_market_Click] brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " GetOrderTypeMatrix start...");
                            var orderTypeMatrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(report.BrokerID, report.Account, report.Symbol, 0);
                            Func.SystemLogger(LogStatus.DEBUG, this, "[btn_market_Click] brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " GetOrderTypeMatrix=" + orderTypeMatrix);

                            // The matrix is parsed as "TYPE:TIF,TIF;TYPE:...", skipping empty
                            // segments, and a repeated type keeps its last list. For example
                            // "MARKET:IOC,FOK;" maps MARKET to ["IOC","FOK"]. A segment without
                            // ':' throws and the exception is logged.
                            var orderTypeMatrix1 = orderTypeMatrix.Split(';');
                            foreach (string str in orderTypeMatrix1)
                            {
                                if (str == "")
                                {
                                    continue;
                                }

                                var str1 = str.Split(':');

                                var List111 = str1[1].Split(',').ToList<string>();

                                dict_enum_valueList[str1[0]] = List111;
                            }

                            if (dict_enum_valueList.ContainsKey("MARKET"))
                            {
                                // ROD is preferred, then IOC, then FOK, giving 1, 2 or 3. Without
                                // a MARKET entry 2 is used. A MARKET entry that lists none of the
                                // three leaves TimeInForce at 0.
                                var tmpList = dict_enum_valueList["MARKET"];
                                if (tmpList.Contains("ROD"))
                                {
                                    TimeInForce = 1;
                                }
                                else if (tmpList.Contains("IOC"))
                                {
                                    TimeInForce = 2;
                                }
                                else if (tmpList.Contains("FOK"))
                                {
                                    TimeInForce = 3;
                                }
                            }
                            else
                            {
                                TimeInForce = 2;
                            }

                            nop.TimeInForce = TimeInForce;

                            var ret_trade = ToggleButtons.TradeAPI.ReplaceOrder(nop);
                            Func.SystemLogger(LogStatus.DEBUG, System.Windows.Application.Current, "ReplaceOrder ReportID=" + nop.ReportID + " ReplaceExecType=" + nop.ReplaceExecType + " TimeInForce=" + nop.TimeInForce + " ret=" + ret_trade);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only one group window instance is kept. It is pointed at this report and its
                // position parent is cleared, so group changes apply to this report view.
                if (SetGroupWindow.self == null)
                {
                    var win2 = new SetGroupWindow(1);
                    win2.Owner = I4Framework.Prop.MainWindow;
                    win2.parent_report = this;
                    win2.ShowDialog();
                }
                else
                {
                    SetGroupWindow.self.parent_report = this;
                    SetGroupWindow.self.parent_position = null;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取消單子
        /// </summary>
        private void CancelReport(string reportID)
        {
            try
            {
                // ret stays 0 when there is no trade API and the cancel is broadcast as a message
                // instead, so no error dialog can follow in that case.
                int ret = 0;

                if (ToggleButtons.TradeAPI != null)
                {
                    ret = ToggleButtons.TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(LogStatus.DEBUG, this, "[CancelReport] reportID=" + reportID + " return=" + ret);
                }
                else
                {
                    Func.SendMessage(this, MessageType.Broadcast, reportID, "Order.UserControl2.CancelReport");
                }
                if (ret < 0)
                {
                    //說明CancelOrder失敗原因
                    var tmpString = Func.GetResource("CancelOrder.k" + ret, "").ToString();
                    if (tmpString != "")
                    {
                        // Cancel-all calls this from worker threads, so the dialog is made on the
                        // UI thread.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                        {
                            TCoreAPI.DialogWindow alertWindow = new TCoreAPI.DialogWindow(false);
                            alertWindow.Owner = Application.Current.MainWindow;
                            alertWindow.txtBlock1.Text = tmpString;
                            alertWindow.btn_no.Visibility = Visibility.Collapsed;
                            alertWindow.btn_ok.Margin = new Thickness(0);
                            alertWindow.ShowDialog();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        public ContextMenu CreateContentMenu()
        {
            // Builds three items: Tag 1 freezes or releases columns, Tag 3 exports CSV and Tag 2
            // opens column settings. The freeze item must stay first, because
            // myDataGrid_ContextMenuOpening relabels Items[0].
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                var menuItem = new MenuItem();
                menuItem.Header = Func.GetResource("TradeReport.k60", "").ToString();
                menuItem.Tag = 1;//1:Freeze Column 2:Column Setting 3:Export
                menuItem.FontSize = 14;
                menuItem.Click += new RoutedEventHandler(subitem_Click);
          
                var image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                menuItem.Icon = image;
                contextMenu.Items.Add(menuItem);

                //新增匯出功能 TD3474
                var menuItem_03 = new MenuItem();
                menuItem_03.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                menuItem_03.Tag = 3;
                menuItem_03.FontSize = 14;
                menuItem_03.Click += new RoutedEventHandler(subitem_Click);
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                menuItem_03.Icon = image;
                contextMenu.Items.Add(menuItem_03);


                contextMenu.Items.Add(new Separator());


                menuItem = new MenuItem();
                menuItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                menuItem.Tag = 2;
                menuItem.FontSize = 14;
                menuItem.Click += new RoutedEventHandler(subitem_Click);
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                menuItem.Icon = image;
                contextMenu.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // A failure part-way through returns a menu holding only the items added before it.
            return contextMenu;
        }

        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                int type = int.Parse(menuItem.Tag.ToString());
                switch (type)
                {
                    case 1:
                        {
                            // Toggles freezing: if any columns are frozen, the index is reset so
                            // the count becomes 0. Otherwise columns up to the last right-clicked
                            // one are frozen; display index 3 gives 4 frozen columns, and no
                            // earlier right-click gives 0.
                            if (myDataGrid.FrozenColumnCount > 0)
                            {
                                frozenColumnIndex = -1;
                            }

                            myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                            // Saved for the next start, where the constructor reads it, and
                            // broadcast to the other report instances.
                            Func.SetAppCommonProperty("OrderManager_ReportFrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                            Func.SendMessage(this, MessageType.Broadcast, myDataGrid.FrozenColumnCount, "OrderManager_ReportFreezeColumn");
                            break;

                        }
                    case 2:
                        {
                            // Converts the pointer position to screen coordinates for
                            // ShowSettingWindow, which places the dialog 100 pixels above and 70
                            // to the left of it.
                            Point relativePoint = Mouse.GetPosition(menuItem);
                            Point pt = menuItem.PointToScreen(relativePoint);
                            ShowSettingWindow(pt);
                            break;
                        }
                    //匯出
                    case 3:
                        {
                            Common.ExportCsv(this.myDataGrid, Func.GetResource("TradeReport.k622", "Report").ToString(), 1);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow ColumnSettingWindow = new ColumnSettingWindow(this);
                ColumnSettingWindow.Top = point.Y - 100;
                ColumnSettingWindow.Left = point.X - 70;
                ColumnSettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ModifyColumnSetting()
        {
            try
            {
                // Applies the checked state of each ColumnSettingWindow entry to the column whose
                // header text matches its name, then saves the layout. A text column with an empty
                // header matches the localized K-Bar entry. Columns with no matching entry keep
                // their visibility.
                foreach (var column in myDataGrid.Columns)
                {
                    var column1 = column as DataGridTextColumn;
                    if (column1 != null)
                    {
                        if (column1.Header != null)
                        {
                            foreach (var column2 in ColumnSettingWindow.colDatas)
                            {

                                if (column1.Header.ToString() == column2.Name)
                                {
                                    if (column2.Check == true)
                                    {
                                        column1.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        column1.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                                else if (column1.Header.ToString() == "" && column2.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    if (column2.Check == true)
                                    {
                                        column1.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        column1.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        var column3 = column as DataGridTemplateColumn;
                        if (column3 != null)
                        {
                            if (column3.Header != null)
                            {
                                foreach (var column2 in ColumnSettingWindow.colDatas)
                                {
                                    if (column3.Header.ToString() == column2.Name)
                                    {
                                        if (column2.Check == true)
                                        {
                                            column3.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            column3.Visibility = Visibility.Collapsed;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 儲存設定(1.column 的 index 不可重複 2.列出 現在 columns 的 index 如 2,3,1,4,0 (0~length-1),)
        /// </summary>
        /// <returns>index有否發生變動</returns>
        private bool SaveColumnSetting()
        {
            try
            {
                // Builds two lists in Columns order: a 1 or 0 visibility flag and the display
                // index. For example, visible, hidden and visible columns at display 2, 0, 1 are
                // saved as "1,0,1" and "2,0,1". Columns that are neither text nor template columns
                // are left out of both lists.
                List<int> list = new List<int>();
                List<int> list_index = new List<int>();
                foreach (var column in myDataGrid.Columns)
                {
                    var column1 = column as DataGridTextColumn;
                    if (column1 != null)
                    {
                        list.Add(column1.Visibility == Visibility.Visible ? 1 : 0);
                        if (list_index.Contains(column1.DisplayIndex))
                        {
                            // A duplicated display index aborts without saving anything, and the
                            // caller skips the broadcast.
                            return false;//index重複
                        }
                        else
                        {
                            list_index.Add(column1.DisplayIndex);
                        }
                        continue;
                    }

                    else
                    {
                        var column2 = column as DataGridTemplateColumn;
                        if (column2 != null)
                        {
                            list.Add(column2.Visibility == Visibility.Visible ? 1 : 0);
                            if (list_index.Contains(column2.DisplayIndex))
                            {
                                return false;//index重複
                            }
                            else
                            {
                                list_index.Add(column2.DisplayIndex);
                            }
                            continue;
                        }
                    }
                }

                // The "2" status tab keeps its own saved layout (the Cum keys); all other tabs
                // share the New keys.
                if (this.listType == "2")
                {
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleCum", string.Join(",", list.ToArray()));
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexCum", string.Join(",", list_index.ToArray()));
                }
                else
                {
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleNew", string.Join(",", list.ToArray()));
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexNew", string.Join(",", list_index.ToArray()));
                }
                return true;


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // An exception also reports true, so the caller still broadcasts even though the save
            // may not have completed.
            return true;
        }
        private void RestoreColumnSetting()
        {
            // Unhooked for the whole restore so that each DisplayIndex assignment below does not
            // save the layout again.
            myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;

            try
            {
                var str_visible = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleNew", "").ToString();
                var str_index = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexNew", "").ToString();

                if (this.listType == "2")
                {
                    str_visible = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleCum", "").ToString();
                    str_index = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexCum", "").ToString();
                }

                if (str_visible != "")
                {
                    var list_visible = str_visible.Split(',');

                    List<string> list_visible2 = new List<string>(list_visible);

                    //新增報表欄位時，先前設定不到新欄位
                    if (list_visible2.Count < myDataGrid.Columns.Count)
                    {
                        for (var i = 1; i <= myDataGrid.Columns.Count - list_visible.Length; i++)
                        {
                            list_visible2.Add("0");
                            str_index = str_index + "," + (list_visible.Length - 1 + i);
                        }
                    }

                    foreach (var column in myDataGrid.Columns)
                    {
                        var column1 = column as DataGridTextColumn;
                        if (column1 != null)
                        {
                            // Visibility flags are matched to columns by position in Columns, not
                            // by display index.
                            var ii = myDataGrid.Columns.IndexOf(column1);
                            if (list_visible2.Count > ii)
                            {
                                if (list_visible2[ii] == "0")
                                {
                                    column1.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    column1.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            var column2 = column as DataGridTemplateColumn;
                            if (column2 != null)
                            {
                                var ii = myDataGrid.Columns.IndexOf(column2);
                                if (list_visible2.Count > ii)
                                {
                                    if (list_visible2[ii] == "0")
                                    {
                                        column2.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        column2.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                }

                if (str_index != "")
                {
                    var list_index = str_index.Split(',');
                    // The saved list gives each column's display index, and it is inverted into a
                    // list of columns by display position. For "2,0,1": restored[2]=0,
                    // restored[0]=1, restored[1]=2. The second loop then gives column 1 position
                    // 0, column 2 position 1 and column 0 position 2.
                    int[] restoredColumnDisplayIndex = new int[list_index.Length];
                    for (int i = 0; i < list_index.Length; i++)
                    {
                        restoredColumnDisplayIndex[int.Parse(list_index[i])] = i;
                    }
                    // Positions are assigned in ascending display order, so each assignment only
                    // shifts columns that have not been placed yet. A saved index that is out of
                    // range throws here and the exception is logged.
                    for (int i = 0; i < restoredColumnDisplayIndex.Length; i++)
                    {
                        myDataGrid.Columns[restoredColumnDisplayIndex[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // The handler is reattached even after a failure, because this line is outside the
            // try.
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;           
        }

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                var dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    // The first menu item is relabeled each time the menu opens: it shows Release
                    // with an unlock icon while any column is frozen, and Freeze otherwise,
                    // matching the toggle in subitem_Click.
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        var menuItem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        menuItem.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();

                        var image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        menuItem.Icon = image;
                    }
                    else
                    {

                        var menuItem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        menuItem.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();

                        var image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        menuItem.Icon = image;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Orders reports newest first by comparing y to x: first by Date, then by Time, then by
        /// ReportID. Arguments that are not ReportData become null and throw on the first
        /// CompareTo.
        /// </summary>
        public class CustomerSorter : System.Collections.IComparer
        {
            public int Compare(Object x, Object y)
            {
                ReportData a;
                a = x as ReportData;
                ReportData b;
                b = y as ReportData;
                int byDate = b.Date.CompareTo(a.Date);
             
                int byTime = b.Time.CompareTo(a.Time);       
                    
                int byReportID = b.ReportID.CompareTo(a.ReportID);
          
                if (byDate == 0)
                {
                    if (byTime == 0)
                    {
                        return byReportID;
                    }
                    return byTime;
                }
                return byDate;
            }
        }

        /// <summary>
        /// Shared across instances: map a symbol to its two leg symbols, filled when the product
        /// popup collects symbols and read when it builds spread labels.
        /// </summary>
        private static Dictionary<string, string> dict_symbolA = new Dictionary<string, string>();
        private static Dictionary<string, string> dict_symbolB = new Dictionary<string, string>();

        /// <summary>
        /// Maps ReportID to a non-empty, non-"0" SpreadType. It is filled by the product popup and
        /// keeps the first value written for each id.
        /// </summary>
        private static Dictionary<string, string> dict_spreadType = new Dictionary<string, string>();


        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marks the double-click as handled so it does not bubble up to the grid's
            // double-click handler.
            e.Handled = true;
        }

        /// <summary>
        /// Change 數量&價格
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ShowChangeQtyPriceWindow();
        }
        /// <summary>
        /// 委託詳細
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                ReportData RD = null;
                // The row is found by the ReportID in the button's Tag, searching only rows
                // currently shown. A hidden button, or an id not shown, makes the handler return
                // without doing anything.
                if (button.Visibility == Visibility.Visible)
                {
                    string tmpString = button.Tag.ToString();
                    foreach (ReportData data in reportDatas)
                    {
                        if (data.ReportID == tmpString)
                        {
                            RD = data;
                            break;
                        }
                    }
                }

                if (RD == null)
                {
                    return;
                }

                int openClose = -1;

                // Passed as changeQuantity: for example, leaves 10 and an edited quantity of 7
                // give 3.
                int changeQuantity = RD.LeavesQty - RD.OrderQty_Change;

                long newPrice = 0;
                long newTriggerPrice = 0;
                // openClose is 0 when only the price changed, 1 when only the quantity changed and
                // 2 when both changed. It stays -1 when nothing changed or the order type is not
                // handled, and then no change request is sent. Prices are converted to trade units
                // with ConvertToTrade.
                switch (RD.OrderType)
                {
                    //市價
                    case 1:
                        {
                            // For order type 1 only the quantity can change, so any edit gives 1.
                            if (RD.LeavesQty != RD.OrderQty_Change)
                            {
                                openClose = 1;
                            }

                            break;
                        }
                    //限價
                    case 2:
                        {
                            newPrice = TCoreAPI.Util.ConvertToTrade(RD.Symbol, RD.OrderPrice_Change);

                            if ((RD.OrderPrice != RD.OrderPrice_Change)
                                && (RD.LeavesQty != RD.OrderQty_Change))
                            {
                                openClose = 2;
                            }
                            else if (RD.LeavesQty != RD.OrderQty_Change)
                            {
                                openClose = 1;
                            }
                            else if (RD.OrderPrice != RD.OrderPrice_Change)
                            {
                                openClose = 0;
                            }

                            break;
                        }

                    //觸發市價
                    case 3:
                    case 7:
                        {
                            // Order types 3 and 7 compare the stop price instead of the order
                            // price.
                            newTriggerPrice = TCoreAPI.Util.ConvertToTrade(RD.Symbol, RD.StopPrice_Change);

                            if ((RD.StopPrice != RD.StopPrice_Change)
                                && (RD.LeavesQty != RD.OrderQty_Change))
                            {
                                openClose = 2;
                            }
                            else if (RD.LeavesQty != RD.OrderQty_Change)
                            {
                                openClose = 1;
                            }
                            else if (RD.StopPrice != RD.StopPrice_Change)
                            {
                                openClose = 0;
                            }
                            break;
                        }
                    //觸發限價
                    case 4:
                    case 8:
                        {
                            newPrice = TCoreAPI.Util.ConvertToTrade(RD.Symbol, RD.OrderPrice_Change);
                            newTriggerPrice = TCoreAPI.Util.ConvertToTrade(RD.Symbol, RD.StopPrice_Change);

                            // Order types 4 and 8 count a change in either the order price or the
                            // stop price as a price change.
                            if ((RD.OrderPrice != RD.OrderPrice_Change
                                || RD.StopPrice != RD.StopPrice_Change) && RD.LeavesQty != RD.OrderQty_Change)
                            {
                                openClose = 2;
                            }
                            else if (RD.LeavesQty != RD.OrderQty_Change)
                            {
                                openClose = 1;
                            }
                            else if (RD.OrderPrice != RD.OrderPrice_Change
                                || RD.StopPrice != RD.StopPrice_Change)
                            {
                                openClose = 0;
                            }
                            break;
                        }
                }
                if (openClose >= 0)
                {
                    EditOrderWindow.ChangeOrderPriceVolume(openClose, RD.ReportID, changeQuantity, newPrice, newTriggerPrice);
                }

                // The inline editor is closed even when no change was sent.
                RD.ChangePriceQtyVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region filter
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var image = sender as Image;
                // Anchors the popup on the clicked header icon. Its Tag, "product" or "account",
                // picks which filter list the popup edits until the popup is next opened.
                this.floatingFilter.PlacementTarget = image;

                this.stackPanel_product.Children.Clear();
                if (image.Tag != null)
                {                   
                    filter_type = image.Tag.ToString();
                    if (filter_type == "product")
                    {
                        // Entries already in the filter are listed first and checked. After them
                        // come unchecked entries for products seen in Common.list_all_report for
                        // the current group's accounts.
                        list_filter_symbol.Sort();
                        list_filter_symbol_temp.Clear();

                        foreach (var str in list_filter_symbol)
                        {
                            var stackpanel = new System.Windows.Controls.StackPanel();
                            stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            // Each key is "SpreadType,Symbol", so index 0 is the spread type and
                            // index 1 is the symbol.
                            var tmpString = str.Split(',');
                            var tmPre = tmpString[0];
                            var tmPost = tmpString[1];
                            var check = new CheckBox();
                            check.FontSize = 14;
                            check.Tag = str;
                            check.IsChecked = true;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += new RoutedEventHandler(checkBox_Click);

                            string showName = "";
                            // Spread symbols are labeled with a localized spread name plus both
                            // leg names. The name is first looked up by spread type and the third
                            // symbol part, then by spread type alone. A symbol missing from
                            // dict_symbolA or dict_symbolB throws and the popup is not opened.
                            if (tmPost.StartsWith("TC.F2") || tmPost.StartsWith("TC.O2") || tmPost.StartsWith("TC.FO"))
                            {
                                string spreadName = "";
                                var cutString = tmPost.Split('.');
                                if (cutString.Length >= 3)
                                {
                                    spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + tmPre + "." + cutString[2], "").ToString();
                                }
                                if (spreadName == "")
                                {
                                    spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + tmPre, "").ToString();
                                }
                                var nameA = TCoreAPI.Util.GetProductShowName(dict_symbolA[tmPost]);
                                var nameB = TCoreAPI.Util.GetProductShowName(dict_symbolB[tmPost]);
                                showName = (spreadName == "" ? "" : spreadName + " ") + nameA + " " + nameB;
                            }
                            else
                            {
                                showName = TCoreAPI.Util.GetProductShowName(tmPost);
                            }
                            check.Content = showName;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            
                            stackpanel.Children.Add(check);
                            stackPanel_product.Children.Add(stackpanel);
                        }

                        // Candidates come from all reports, not just shown rows. Leg symbols are
                        // cached here before the labels below are built.
                        foreach (var report in Common.list_all_report)
                        {
                            if (!list_filter_symbol.Contains(report.SpreadType + "," + report.Symbol) &&
                                  Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(report.BrokerID + "-" + report.Account))
                            {
                                if (!list_filter_symbol_temp.Contains(report.SpreadType + "," + report.Symbol))
                                {
                                    list_filter_symbol_temp.Add(report.SpreadType + "," + report.Symbol);

                                    dict_symbolA[report.Symbol] = report.SymbolA;
                                    dict_symbolB[report.Symbol] = report.SymbolB;
                                }

                                if (report.SpreadType != "" && report.SpreadType != "0")
                                {
                                    if (!dict_spreadType.ContainsKey(report.ReportID))
                                    {
                                        dict_spreadType[report.ReportID] = report.SpreadType;
                                    }
                                }
                            }
                        }
                        Func.SystemLogger(LogStatus.DEBUG,this,"list_filter_symbol.Count.........." + list_filter_symbol.Count);
                        foreach (var str in list_filter_symbol)
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, "list_filter_symbol.........." + str);
                        }

                        list_filter_symbol_temp.Sort();
                        Func.SystemLogger(LogStatus.DEBUG, this, "list_filter_symbol.Count.........." + list_filter_symbol_temp.Count);
                        foreach (var str in list_filter_symbol_temp)
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, "list_filter_symbol_temp.........." + str);
                        }

                        foreach (var str in list_filter_symbol_temp)
                        {                           
                            var stackpanel = new System.Windows.Controls.StackPanel();
                            stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            var tmpString1 = str.Split(',');
                            var tmPre = tmpString1[0];
                            var tmPost = tmpString1[1];
                            var check = new CheckBox();
                            check.FontSize = 14;
                            check.Tag = str;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += new RoutedEventHandler(checkBox_Click);

                            string showName = "";
                            if (tmPost.StartsWith("TC.F2") || tmPost.StartsWith("TC.O2") || tmPost.StartsWith("TC.FO"))
                            {
                                string spreadName = "";
                                var cutString = tmPost.Split('.');
                                if (cutString.Length >= 3)
                                {
                                    spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + tmPre + "." + cutString[2], "").ToString();
                                }
                                if (spreadName == "")
                                {
                                    spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + tmPre, "").ToString();
                                }
                                var nameA = TCoreAPI.Util.GetProductShowName(dict_symbolA[tmPost]);
                                var nameB = TCoreAPI.Util.GetProductShowName(dict_symbolB[tmPost]);
                                showName = (spreadName == "" ? "" : spreadName + " ") + nameA + " " + nameB;
                            }
                            else
                            {
                                showName = TCoreAPI.Util.GetProductShowName(tmPost);
                            }
                            check.Content = showName;
                            
                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }

                            stackpanel.Children.Add(check);
                            stackPanel_product.Children.Add(stackpanel);
                        }

                        // The snapshot for Cancel is taken only when the popup opens, after the
                        // candidate list is no longer needed, so it replaces those candidates with
                        // the current selection.
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();
                            list_filter_symbol_temp.Clear();
                            foreach (var str in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(str);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        // The account filter follows the same pattern as the product filter:
                        // selected accounts first and checked, then unchecked candidates.
                        list_filter_brokerAcc.Sort();
                        list_filter_brokerAcc_temp.Clear();

                        foreach (var str in list_filter_brokerAcc)
                        {
                            var stackpanel = new System.Windows.Controls.StackPanel();
                            stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            var check = new CheckBox();
                            check.FontSize = 14;
                            check.Tag = str;
                            check.IsChecked = true;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += new RoutedEventHandler(checkBox_Click);
                            var textblock = new TextBlock();
                            // "Broker-Account" is shown with the broker id replaced by its name.
                            // Any further dash-separated parts are joined back with "-". A key
                            // without a dash is shown unchanged.
                            var strr = str.Split('-');
                            if (strr.Length > 1)
                            {
                                var itemm = strr[0];
                                var brokerName = TCoreAPI.Util.GetBrokerName(itemm);
                                var cstrr = brokerName;
                                for (int ii = 1; ii < strr.Length; ii++)
                                {
                                    cstrr = cstrr + "-" + strr[ii];
                                }
                                textblock.Text = cstrr;                         
                            }
                            else
                            {
                                textblock.Text = str;  
                            }
                            check.Content = textblock;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }

                            stackpanel.Children.Add(check);
                            stackPanel_product.Children.Add(stackpanel);
                        }

                        // Unlike the product popup, account candidates are taken from the rows
                        // currently shown in reportDatas, not from all reports.
                        foreach (ReportData reportData1 in this.reportDatas)
                        {
                            if (!list_filter_brokerAcc.Contains(reportData1.BrokerID + "-" + reportData1.Account) &&
                              Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(reportData1.BrokerID + "-" + reportData1.Account))
                            {
                                if (!list_filter_brokerAcc_temp.Contains(reportData1.BrokerID + "-" + reportData1.Account))
                                {
                                    list_filter_brokerAcc_temp.Add(reportData1.BrokerID + "-" + reportData1.Account);
                                }
                            }
                        }

                        list_filter_brokerAcc_temp.Sort();

                        foreach (var str in list_filter_brokerAcc_temp)
                        {
                            var stackpanel = new System.Windows.Controls.StackPanel();
                            stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            var check = new CheckBox();
                            check.FontSize = 14;
                            check.Tag = str;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += new RoutedEventHandler(checkBox_Click);
                            var textblock = new TextBlock();
                            var strr = str.Split('-');
                            if (strr.Length > 1)
                            {
                                var itemm = strr[0];
                                var brokerName = TCoreAPI.Util.GetBrokerName(itemm);
                                var cstrr = brokerName;
                                for (int ii = 1; ii < strr.Length; ii++)
                                {
                                    cstrr = cstrr + "-" + strr[ii];
                                }
                                textblock.Text = cstrr;
                            }
                            else
                            {
                                textblock.Text = str;
                            }
                            check.Content = textblock;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }

                            stackpanel.Children.Add(check);
                            stackPanel_product.Children.Add(stackpanel);
                        }

                       

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();
                            list_filter_brokerAcc_temp.Clear();
                            foreach (var str in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(str);
                            }
                        }
                    }
                }
                // Marks the click handled so it stops at the header icon instead of bubbling
                // further.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                var checkBox = sender as CheckBox;
                if (checkBox.Tag != null)
                {
                    // Checking or unchecking updates the filter list at once. Cancel restores the
                    // snapshot taken when the popup opened; OK only rebuilds from what is already
                    // in the list.
                    if (filter_type == "product")
                    {
                        var tmpString = checkBox.Tag.ToString();
                        if (checkBox.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(tmpString))
                            {
                                list_filter_symbol.Add(tmpString);
                            }
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(tmpString))
                            {
                                list_filter_symbol.Remove(tmpString);
                            }
                        }
                        
                    }
                    else if (filter_type == "account")
                    {
                        var tmpString = checkBox.Tag.ToString();
                        if (checkBox.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(tmpString))
                            {
                                list_filter_brokerAcc.Add(tmpString);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(tmpString))
                            {
                                list_filter_brokerAcc.Remove(tmpString);
                            }
                        }
                    }
                        // The select-all box is checked only when every checkbox in the popup is
                        // checked, after this click.
                        var isAllChecked = true;

                        foreach (StackPanel sp in stackPanel_product.Children)
                        {
                            var checkBox_t = sp.Children[0] as CheckBox;
                            if (checkBox_t.IsChecked == false)
                            {
                                isAllChecked = false;
                                break;
                            }
                        }
                        if (isAllChecked == true)
                        {
                            checkBox_filterAll.IsChecked = true;
                        }
                        else
                        {
                            checkBox_filterAll.IsChecked = false;
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the popup and drops the snapshot, so Cancel can no longer undo this edit.
                this.floatingFilter.IsOpen = false;

                if (filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();
                    // A non-empty filter switches the column header to its "2" style to show that
                    // a filter is active; an empty one restores the base style.
                    if (list_filter_symbol.Count > 0)
                    {
                        var sb = Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            sb = Resources["ProductColumnHeaderStyle2_white"] as Style;
                        }
                        myDataGrid.Columns[2].HeaderStyle = sb;
                    }
                    else
                    {
                        var sb = Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            sb = Resources["ProductColumnHeaderStyle_white"] as Style;
                        }
                            myDataGrid.Columns[2].HeaderStyle = sb;
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        var sb = Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            sb = Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }

                        myDataGrid.Columns[1].HeaderStyle = sb;
                    }
                    else
                    {
                        var sb = Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            sb = Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        myDataGrid.Columns[1].HeaderStyle = sb;
                    }
                }


                //隱藏就清除data，讓效能好些
                this.myDataGrid.ItemsSource = null;
                reportDatas.Clear();
                reportDatas = new ObservableCollection<ReportData>();

                var thread = new Thread(() =>
                {

                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                    {

                        SetFilter(null, false);
                        this.myDataGrid.ItemsSource = reportDatas;

                    }));

                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Select-all adds every listed key to the filter. Clearing it empties the whole
                // filter list, not just the keys listed in the popup, which leaves that filter
                // with no entries, so it is not applied.
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        var checkBox = sp.Children[0] as CheckBox;
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = true;
                            var tmpString = checkBox.Tag.ToString();
                            if (filter_type == "product")
                            {
                                if (!list_filter_symbol.Contains(tmpString))
                                {
                                    list_filter_symbol.Add(tmpString);
                                }
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(tmpString))
                                {
                                    list_filter_brokerAcc.Add(tmpString);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }

                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        var checkBox = sp.Children[0] as CheckBox;
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void StartRefreshTimer(int dueTime = 100)
        {
            try
            {
                // Creates a one-shot timer (period 0) only when none is pending. Calls made before
                // it fires are merged into a single RefreshView.
                if (refreshTimer == null)
                {
                    refreshTimer = new System.Threading.Timer(new TimerCallback(RefreshView), null, dueTime, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RefreshView(object state)
        {
            try
            {
                // The timer is disposed and cleared before the refresh, so a later
                // StartRefreshTimer call can schedule a new one.
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }
                SetFilter(null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private System.Threading.Timer refreshTimer;

        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Puts back the selection saved when the popup opened, then closes the popup
                // without rebuilding rows.
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (var item in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(item);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (var item in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(item);
                    }
                }
                this.floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selected product keys "SpreadType,Symbol". While empty, SetFilter applies no product
        /// filter. The temp list first collects popup candidates, then holds the snapshot used by
        /// Cancel.
        /// </summary>
        private List<string> list_filter_symbol = new List<string>();
        private List<string> list_filter_symbol_temp = new List<string>();

        /// <summary>
        /// Selected "BrokerID-Account" keys. While empty, no account filter is applied. The temp
        /// list has the same two roles as the product temp list.
        /// </summary>
        private List<string> list_filter_brokerAcc = new List<string>();
        private List<string> list_filter_brokerAcc_temp = new List<string>();

        /// <summary>
        /// Set from the clicked filter icon's Tag ("product" or "account"); the popup handlers read
        /// it to know which list to change.
        /// </summary>
        private string filter_type = "";

        #endregion

    }//end main class
}
