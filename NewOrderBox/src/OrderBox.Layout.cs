/*
 * Builds the order box's whole WPF tree in code and wires its handlers, then supplies the contract
 * lookup, input filters, INI readers, quote subscriptions, message-panel toggles and the price
 * prefill used by the rest of the class. InitializeComponent creates each control once and binds
 * quote cells, list rows and labels to DataContext paths, so whatever data object is set as
 * DataContext fills them. Typing in the contract box goes through DoSymbolLookup, which rebuilds
 * symbolList and makes it the box's DataContext; Enter then hands the first hit to SetData. The
 * INI readers share the static capacity, which the shown code only doubles. The message grid stays
 * visible while either of its two rows is visible.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using TCoreAPI;
using Quote;
using System.Runtime.InteropServices;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        #region 界面控件
        internal TextBox textBox_accountname;
        internal ComboBox combobox_account;
        internal System.Windows.Controls.Image acclockimage;
        internal Border border;
        internal AutoCompleteBox textBox_contract;
        internal System.Windows.Controls.Image symbolockimage;
        internal Grid grid_quote;
        internal Button btn_buyMarket;
        internal Button btn_sellMarket;
        /// <summary>
        /// First depth row of grid_quote (row 5); rows 6-8 repeat the pattern, and ShowCell binds
        /// each cell's text and Tag to BidVolumeN, BidN, AskN and AskVolumeN for its row number N.
        /// </summary>
        internal Border border_bidVolume1;
        internal Border border_bid1;
        internal Border border_ask1;
        internal Border border_askVolume1;
        internal Border border_bidVolume2;
        internal Border border_bid2;
        internal Border border_ask2;
        internal Border border_askVolume2;
        internal Border border_bidVolume3;
        internal Border border_bid3;
        internal Border border_ask3;
        internal Border border_askVolume3;
        internal Border border_bidVolume4;
        internal Border border_bid4;
        internal Border border_ask4;
        internal Border border_askVolume4;
        /// <summary>
        /// Added to the root with no rows, columns or children here.
        /// </summary>
        internal Grid grid_lastFive;
        /// <summary>
        /// Rows 0-3 of the price grid in order: price with tick, stop price, market price, limit
        /// price, as placed by InitializeComponent.
        /// </summary>
        internal RowDefinition grid_price;
        internal RowDefinition grid_stopPrice;
        internal RowDefinition grid_marketPrice;
        internal RowDefinition grid_limitPrice;
        internal TextBlock text_PositionEffect;
        /// <summary>
        /// Each item's Tag holds a code string; "Close" and "Close yesterday" both carry "1", so
        /// only the index tells them apart.
        /// </summary>
        internal ComboBox combobox_PositionEffect;
        internal Grid grid_position;
        internal ComboBox combobox_OrderType;
        /// <summary>
        /// Each item's Tag equals its text; TFXQ and Iceberg are always collapsed, the others bind
        /// Visibility to the DataContext path named after them, e.g. "IOCVisibility".
        /// </summary>
        internal ComboBox combobox_TimeInForce;
        /// <summary>
        /// Its content is a panel of btn_priceList1, the read-only textBox_price_market and
        /// textBox_price.
        /// </summary>
        internal Xceed.Wpf.Toolkit.ButtonSpinner buttonSpinner_price;
        internal Button btn_priceList1;
        internal TextBox textBox_price_market;
        internal TextBox textBox_price;
        internal Grid grid_tick;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_tick;
        internal TextBlock text_stopPrice;
        internal Xceed.Wpf.Toolkit.ButtonSpinner buttonSpinner_stopPrice;
        internal Button btn_priceList2;
        internal TextBox textBox_stopPrice;
        internal Xceed.Wpf.Toolkit.ButtonSpinner buttonSpinner_marketPrice;
        internal TextBox textBox_marketPrice;
        internal Xceed.Wpf.Toolkit.ButtonSpinner buttonSpinner_limitPrice;
        internal Button btn_priceList3;
        internal TextBox textBox_limitPrice;
        internal TextBlock text_qty;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_qty;
        internal StackPanel stackPanel_iceberg;
        internal CheckBox checkBox_iceberg;
        internal TextBlock labelqty;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_disclose;
        /// <summary>
        /// Holds "Lots" at index 0 and "%" at index 1; InitializeComponent selects index 0.
        /// </summary>
        internal ComboBox ComboBox_slice;
        internal StackPanel stackPanel_Variance;
        internal TextBlock labelVariance;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_Variance;
        internal TextBlock labelpercent;
        internal Grid grid_stopLossProfit;
        internal CheckBox checkBox_stopLoss;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_stopLoss;
        internal CheckBox checkBox_stopProfit;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_stopProfit;
        internal Button btn_buy;
        internal Button btn_sell;
        internal Grid grid_msg;
        internal StackPanel stackPanel_msg1;
        internal TextBlock text_context;
        internal TextBlock text_endDate;
        internal TextBlock text_leftday;
        internal StackPanel stackPanel_msg2;
        internal TextBlock text_delta;
        /// <summary>
        /// Popup of five rows bound to UpperLimitPrice, Ask, TradingPrice, Bid and LowerLimitPrice,
        /// tagged "1" to "5" from top to bottom.
        /// </summary>
        internal Popup floatingTip;
        internal Border border_price1;
        internal TextBlock text_price1;
        internal Border border_price2;
        internal TextBlock text_price2;
        internal Border border_price3;
        internal TextBlock text_price3;
        internal Border border_price4;
        internal TextBlock text_price4;
        internal Border border_price5;
        internal TextBlock text_price5;

        /// <summary>
        /// Set by the first InitializeComponent call so any later call returns at once instead of
        /// building a second tree and rebinding every handler.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// 建立界面
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            StackPanel root = new StackPanel();

            // 账户
            StackPanel panel_account = new StackPanel { Orientation = Orientation.Horizontal };
            this.textBox_accountname = new TextBox();
            this.combobox_account = new ComboBox();
            this.acclockimage = new System.Windows.Controls.Image();
            panel_account.Children.Add(this.textBox_accountname);
            panel_account.Children.Add(this.combobox_account);
            panel_account.Children.Add(this.acclockimage);
            this.acclockimage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/NewOrderBox;component/src/Images/unlock.png"));
            this.acclockimage.MouseLeftButtonDown += new MouseButtonEventHandler(acclockimage_MouseLeftButtonDown);
            this.textBox_accountname.IsReadOnly = true;
            this.textBox_accountname.SetBinding(TextBox.TextProperty, new Binding("AccountName") { Mode = BindingMode.OneWay });
            root.Children.Add(panel_account);

            // 合约
            this.border = new Border();
            StackPanel panel_contract = new StackPanel { Orientation = Orientation.Horizontal };
            this.textBox_contract = new AutoCompleteBox();
            this.symbolockimage = new System.Windows.Controls.Image();
            panel_contract.Children.Add(this.textBox_contract);
            panel_contract.Children.Add(this.symbolockimage);
            this.symbolockimage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/NewOrderBox;component/src/Images/unlock.png"));
            this.symbolockimage.MouseLeftButtonDown += new MouseButtonEventHandler(symbolockimage_MouseLeftButtonDown);
            // The search results (DoSymbolLookup makes the list the box's DataContext) show symbol and
            // product; a pick puts the symbol in the box.
            FrameworkElementFactory lookupRow = new FrameworkElementFactory(typeof(StackPanel));
            lookupRow.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (string path in new[] { "ID", "Name" })
            {
                FrameworkElementFactory lookupText = new FrameworkElementFactory(typeof(TextBlock));
                lookupText.SetBinding(TextBlock.TextProperty, new Binding(path));
                lookupText.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
                lookupRow.AppendChild(lookupText);
            }
            this.textBox_contract.ItemTemplate = new DataTemplate { VisualTree = lookupRow };
            this.textBox_contract.ValueMemberPath = "ID";
            this.textBox_contract.SetBinding(AutoCompleteBox.ItemsSourceProperty, new Binding());
            this.border.Child = panel_contract;
            root.Children.Add(this.border);

            // 报价
            this.grid_quote = new Grid();
            for (int i = 0; i < 4; i++)
            {
                this.grid_quote.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int i = 0; i < 9; i++)
            {
                this.grid_quote.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            Border border_volume_a = new Border();
            border_volume_a.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, border_volume_a, 0, 0);
            Border border_price_a = new Border();
            border_price_a.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, border_price_a, 0, 1);
            Border border_price_b = new Border();
            border_price_b.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, border_price_b, 0, 2);
            Border border_volume_b = new Border();
            border_volume_b.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, border_volume_b, 0, 3);

            this.btn_buyMarket = new Button();
            AddToGrid(this.grid_quote, this.btn_buyMarket, 1, 0);
            Border border_price_c = new Border();
            border_price_c.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, border_price_c, 1, 1);
            this.btn_sellMarket = new Button();
            AddToGrid(this.grid_quote, this.btn_sellMarket, 1, 3);

            this.border_bidVolume1 = new Border();
            this.border_bidVolume1.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bidVolume1, 5, 0);
            this.border_bid1 = new Border();
            this.border_bid1.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bid1, 5, 1);
            this.border_ask1 = new Border();
            this.border_ask1.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_ask1, 5, 2);
            this.border_askVolume1 = new Border();
            this.border_askVolume1.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_askVolume1, 5, 3);

            this.border_bidVolume2 = new Border();
            this.border_bidVolume2.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bidVolume2, 6, 0);
            this.border_bid2 = new Border();
            this.border_bid2.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bid2, 6, 1);
            this.border_ask2 = new Border();
            this.border_ask2.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_ask2, 6, 2);
            this.border_askVolume2 = new Border();
            this.border_askVolume2.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_askVolume2, 6, 3);

            this.border_bidVolume3 = new Border();
            this.border_bidVolume3.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bidVolume3, 7, 0);
            this.border_bid3 = new Border();
            this.border_bid3.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bid3, 7, 1);
            this.border_ask3 = new Border();
            this.border_ask3.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_ask3, 7, 2);
            this.border_askVolume3 = new Border();
            this.border_askVolume3.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_askVolume3, 7, 3);

            this.border_bidVolume4 = new Border();
            this.border_bidVolume4.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bidVolume4, 8, 0);
            this.border_bid4 = new Border();
            this.border_bid4.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_bid4, 8, 1);
            this.border_ask4 = new Border();
            this.border_ask4.MouseLeftButtonDown += new MouseButtonEventHandler(border_price_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_ask4, 8, 2);
            this.border_askVolume4 = new Border();
            this.border_askVolume4.MouseLeftButtonDown += new MouseButtonEventHandler(border_volume_MouseLeftButtonDown);
            AddToGrid(this.grid_quote, this.border_askVolume4, 8, 3);
            // Rows 2-4: open, high, low, volume; name, change, change %.
            string[] info = { "Open", "High", "Low", "Volume", "SymbolName", "Change", "ChangePercent" };
            for (int i = 0; i < info.Length; i++)
            {
                TextBlock text = new TextBlock { Margin = new Thickness(4, 1, 4, 1) };
                text.SetBinding(TextBlock.TextProperty, info[i]);
                if (info[i].StartsWith("Change"))
                {
                    text.SetBinding(TextBlock.ForegroundProperty, new Binding("Color_Change") { TargetNullValue = System.Windows.SystemColors.ControlTextBrush });
                }
                AddToGrid(this.grid_quote, text, 2 + i / 4, i % 4);
            }
            Border[] cells = { border_volume_a, border_price_a, border_price_b, border_volume_b, border_price_c,
                border_bidVolume1, border_bid1, border_ask1, border_askVolume1, border_bidVolume2, border_bid2, border_ask2, border_askVolume2,
                border_bidVolume3, border_bid3, border_ask3, border_askVolume3, border_bidVolume4, border_bid4, border_ask4, border_askVolume4 };
            string[] paths = { "BidVolume", "Bid", "Ask", "AskVolume", "Mid",
                "BidVolume1", "Bid1", "Ask1", "AskVolume1", "BidVolume2", "Bid2", "Ask2", "AskVolume2",
                "BidVolume3", "Bid3", "Ask3", "AskVolume3", "BidVolume4", "Bid4", "Ask4", "AskVolume4" };
            for (int i = 0; i < cells.Length; i++)
            {
                ShowCell(cells[i], paths[i]);
            }
            this.btn_buyMarket.Content = "Buy MKT";
            this.btn_sellMarket.Content = "Sell MKT";
            root.Children.Add(this.grid_quote);

            this.grid_lastFive = new Grid();
            root.Children.Add(this.grid_lastFive);

            // 下单参数
            StackPanel panel_orderParam = new StackPanel();
            this.text_PositionEffect = new TextBlock();
            this.combobox_PositionEffect = new ComboBox();
            this.combobox_PositionEffect.PreviewKeyDown += new KeyEventHandler(ComboBox_PreviewKeyDown);
            this.combobox_PositionEffect.PreviewMouseWheel += new MouseWheelEventHandler(ComboBox_PreviewMouseWheel);
            this.grid_position = new Grid();
            this.combobox_OrderType = new ComboBox();
            this.combobox_OrderType.PreviewMouseWheel += new MouseWheelEventHandler(combobox_OrderType_PreviewMouseWheel);
            this.combobox_OrderType.PreviewKeyDown += new KeyEventHandler(ComboBox_PreviewKeyDown);
            this.combobox_TimeInForce = new ComboBox();
            this.combobox_TimeInForce.PreviewMouseWheel += new MouseWheelEventHandler(combobox_TimeInForce_PreviewMouseWheel);
            this.combobox_TimeInForce.PreviewKeyDown += new KeyEventHandler(ComboBox_PreviewKeyDown);
            panel_orderParam.Children.Add(this.text_PositionEffect);
            panel_orderParam.Children.Add(this.combobox_PositionEffect);
            panel_orderParam.Children.Add(this.grid_position);
            panel_orderParam.Children.Add(this.combobox_OrderType);
            panel_orderParam.Children.Add(this.combobox_TimeInForce);
            root.Children.Add(panel_orderParam);
            // Position effects by index: 3/4 are the covered (sell-only "10", buy-only "11") items of
            // SSE call options, 5/6 the close-today/close-yesterday items of SHFE and INE.
            this.text_PositionEffect.Text = "Position";
            string[,] effects = { { "Auto", "4" }, { "Open", "0" }, { "Close", "1" }, { "Covered open", "10" }, { "Covered close", "11" }, { "Close today", "3" }, { "Close yesterday", "1" } };
            for (int i = 0; i < effects.GetLength(0); i++)
            {
                this.combobox_PositionEffect.Items.Add(new ComboBoxItem { Content = effects[i, 0], Tag = effects[i, 1] });
            }
            this.combobox_PositionEffect.SelectedIndex = 0;
            TextBlock text_tqty = new TextBlock { Margin = new Thickness(0, 0, 8, 0) };
            text_tqty.SetBinding(TextBlock.TextProperty, new Binding("TQty") { StringFormat = "T: {0}" });
            TextBlock text_yqty = new TextBlock { Margin = new Thickness(0, 0, 8, 0) };
            text_yqty.SetBinding(TextBlock.TextProperty, new Binding("YQty") { StringFormat = "Y: {0}" });
            this.grid_position.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { text_tqty, text_yqty } });
            // The "+" button shows the local stop types 300/400 of the order-type list.
            Button btn_more = new Button { Content = "+", HorizontalAlignment = HorizontalAlignment.Left };
            btn_more.Click += new RoutedEventHandler(Button_Click);
            panel_orderParam.Children.Insert(panel_orderParam.Children.IndexOf(this.combobox_OrderType) + 1, btn_more);
            // Time in force: ROD, IOC and FOK at indexes 0-2; each is shown as the order-type matrix allows.
            foreach (string tif in new[] { "ROD", "IOC", "FOK", "GTC", "GTD", "OPG", "TFXQ", "Iceberg" })
            {
                ComboBoxItem item = new ComboBoxItem { Content = tif, Tag = tif };
                if (tif == "TFXQ" || tif == "Iceberg")
                {
                    item.Visibility = Visibility.Collapsed;
                }
                else
                {
                    item.SetBinding(UIElement.VisibilityProperty, tif + "Visibility");
                }
                this.combobox_TimeInForce.Items.Add(item);
            }
            this.combobox_TimeInForce.SelectedIndex = 0;

            // 价格
            Grid grid_orderPrice = new Grid();
            this.grid_price = new RowDefinition { Height = GridLength.Auto };
            this.grid_stopPrice = new RowDefinition { Height = GridLength.Auto };
            this.grid_marketPrice = new RowDefinition { Height = GridLength.Auto };
            this.grid_limitPrice = new RowDefinition { Height = GridLength.Auto };
            grid_orderPrice.RowDefinitions.Add(this.grid_price);
            grid_orderPrice.RowDefinitions.Add(this.grid_stopPrice);
            grid_orderPrice.RowDefinitions.Add(this.grid_marketPrice);
            grid_orderPrice.RowDefinitions.Add(this.grid_limitPrice);
            grid_orderPrice.ColumnDefinitions.Add(new ColumnDefinition());
            grid_orderPrice.ColumnDefinitions.Add(new ColumnDefinition());

            this.buttonSpinner_price = new Xceed.Wpf.Toolkit.ButtonSpinner();
            StackPanel panel_price = new StackPanel { Orientation = Orientation.Horizontal };
            this.btn_priceList1 = new Button();
            this.textBox_price_market = new TextBox();
            this.textBox_price = new TextBox();
            this.textBox_price.PreviewTextInput += new TextCompositionEventHandler(textBox_price_PreviewTextInput);
            this.textBox_price.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(textBox_PreviewExecuted));
            panel_price.Children.Add(this.btn_priceList1);
            panel_price.Children.Add(this.textBox_price_market);
            panel_price.Children.Add(this.textBox_price);
            this.buttonSpinner_price.Content = panel_price;
            AddToGrid(grid_orderPrice, this.buttonSpinner_price, 0, 0);

            this.grid_tick = new Grid();
            this.intUpDown_tick = new Xceed.Wpf.Toolkit.IntegerUpDown();
            this.intUpDown_tick.PreviewTextInput += new TextCompositionEventHandler(intUpDown_tick_PreviewTextInput);
            this.intUpDown_tick.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(textBox_PreviewExecuted));
            this.grid_tick.Children.Add(this.intUpDown_tick);
            AddToGrid(grid_orderPrice, this.grid_tick, 0, 1);

            this.text_stopPrice = new TextBlock();
            AddToGrid(grid_orderPrice, this.text_stopPrice, 1, 0);
            this.buttonSpinner_stopPrice = new Xceed.Wpf.Toolkit.ButtonSpinner();
            StackPanel panel_stopPrice = new StackPanel { Orientation = Orientation.Horizontal };
            this.btn_priceList2 = new Button();
            this.textBox_stopPrice = new TextBox();
            this.textBox_stopPrice.PreviewTextInput += new TextCompositionEventHandler(textBox_stopPrice_PreviewTextInput);
            this.textBox_stopPrice.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(textBox_PreviewExecuted));
            panel_stopPrice.Children.Add(this.btn_priceList2);
            panel_stopPrice.Children.Add(this.textBox_stopPrice);
            this.buttonSpinner_stopPrice.Content = panel_stopPrice;
            AddToGrid(grid_orderPrice, this.buttonSpinner_stopPrice, 1, 1);

            this.buttonSpinner_marketPrice = new Xceed.Wpf.Toolkit.ButtonSpinner();
            this.textBox_marketPrice = new TextBox();
            this.buttonSpinner_marketPrice.Content = this.textBox_marketPrice;
            AddToGrid(grid_orderPrice, this.buttonSpinner_marketPrice, 2, 1);

            this.buttonSpinner_limitPrice = new Xceed.Wpf.Toolkit.ButtonSpinner();
            StackPanel panel_limitPrice = new StackPanel { Orientation = Orientation.Horizontal };
            this.btn_priceList3 = new Button();
            this.textBox_limitPrice = new TextBox();
            this.textBox_limitPrice.PreviewTextInput += new TextCompositionEventHandler(textBox_limitPrice_PreviewTextInput);
            this.textBox_limitPrice.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(textBox_PreviewExecuted));
            panel_limitPrice.Children.Add(this.btn_priceList3);
            panel_limitPrice.Children.Add(this.textBox_limitPrice);
            this.buttonSpinner_limitPrice.Content = panel_limitPrice;
            AddToGrid(grid_orderPrice, this.buttonSpinner_limitPrice, 3, 1);
            root.Children.Add(grid_orderPrice);
            this.btn_priceList1.Content = this.btn_priceList2.Content = this.btn_priceList3.Content = "…";
            this.textBox_price_market.IsReadOnly = this.textBox_marketPrice.IsReadOnly = true;

            // 数量
            StackPanel panel_qty = new StackPanel { Orientation = Orientation.Horizontal };
            this.text_qty = new TextBlock();
            this.intUpDown_qty = new Xceed.Wpf.Toolkit.IntegerUpDown();
            this.intUpDown_qty.PreviewTextInput += new TextCompositionEventHandler(intUpDown_qty_PreviewTextInput);
            this.intUpDown_qty.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(textBox_PreviewExecuted));
            panel_qty.Children.Add(this.text_qty);
            panel_qty.Children.Add(this.intUpDown_qty);
            root.Children.Add(panel_qty);

            // 冰山单
            this.stackPanel_iceberg = new StackPanel { Orientation = Orientation.Horizontal };
            this.checkBox_iceberg = new CheckBox();
            this.labelqty = new TextBlock();
            this.intUpDown_disclose = new Xceed.Wpf.Toolkit.IntegerUpDown();
            this.ComboBox_slice = new ComboBox();
            this.stackPanel_iceberg.Children.Add(this.checkBox_iceberg);
            this.stackPanel_iceberg.Children.Add(this.labelqty);
            this.stackPanel_iceberg.Children.Add(this.intUpDown_disclose);
            this.stackPanel_iceberg.Children.Add(this.ComboBox_slice);
            root.Children.Add(this.stackPanel_iceberg);

            this.stackPanel_Variance = new StackPanel { Orientation = Orientation.Horizontal };
            this.labelVariance = new TextBlock();
            this.intUpDown_Variance = new Xceed.Wpf.Toolkit.IntegerUpDown();
            this.labelpercent = new TextBlock();
            this.stackPanel_Variance.Children.Add(this.labelVariance);
            this.stackPanel_Variance.Children.Add(this.intUpDown_Variance);
            this.stackPanel_Variance.Children.Add(this.labelpercent);
            root.Children.Add(this.stackPanel_Variance);
            this.checkBox_iceberg.Content = "Iceberg";
            this.labelqty.Text = "Disclose";
            this.ComboBox_slice.Items.Add("Lots");
            this.ComboBox_slice.Items.Add("%");
            // Until the INI files give them, slicing counts lots and the variance is 0 (NewOrder reads both).
            this.ComboBox_slice.SelectedIndex = 0;
            this.intUpDown_Variance.Value = 0;
            this.labelVariance.Text = "Variance";
            this.labelpercent.Text = "%";

            // 止损止盈
            this.grid_stopLossProfit = new Grid();
            for (int i = 0; i < 4; i++)
            {
                this.grid_stopLossProfit.ColumnDefinitions.Add(new ColumnDefinition());
            }
            this.checkBox_stopLoss = new CheckBox();
            AddToGrid(this.grid_stopLossProfit, this.checkBox_stopLoss, 0, 0);
            this.intUpDown_stopLoss = new Xceed.Wpf.Toolkit.IntegerUpDown();
            this.intUpDown_stopLoss.PreviewTextInput += new TextCompositionEventHandler(intUpDown_stopLoss_PreviewTextInput);
            this.intUpDown_stopLoss.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(textBox_PreviewExecuted));
            AddToGrid(this.grid_stopLossProfit, this.intUpDown_stopLoss, 0, 1);
            this.checkBox_stopProfit = new CheckBox();
            AddToGrid(this.grid_stopLossProfit, this.checkBox_stopProfit, 0, 2);
            this.intUpDown_stopProfit = new Xceed.Wpf.Toolkit.IntegerUpDown();
            this.intUpDown_stopProfit.PreviewTextInput += new TextCompositionEventHandler(intUpDown_stopProfit_PreviewTextInput);
            this.intUpDown_stopProfit.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(textBox_PreviewExecuted));
            AddToGrid(this.grid_stopLossProfit, this.intUpDown_stopProfit, 0, 3);
            root.Children.Add(this.grid_stopLossProfit);
            this.checkBox_stopLoss.Content = "Stop loss";
            this.checkBox_stopProfit.Content = "Stop profit";

            // 买卖
            StackPanel panel_buySell = new StackPanel { Orientation = Orientation.Horizontal };
            this.btn_buy = new Button();
            this.btn_sell = new Button();
            panel_buySell.Children.Add(this.btn_buy);
            panel_buySell.Children.Add(this.btn_sell);
            this.btn_buy.Content = "Buy";
            this.btn_sell.Content = "Sell";
            Button btn_cancel = new Button { Content = "Cancel" };
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            panel_buySell.Children.Add(btn_cancel);
            root.Children.Add(panel_buySell);

            // 提示信息
            this.grid_msg = new Grid();
            StackPanel panel_msg = new StackPanel();
            this.stackPanel_msg1 = new StackPanel { Orientation = Orientation.Horizontal };
            this.text_context = new TextBlock();
            this.text_endDate = new TextBlock();
            this.text_leftday = new TextBlock();
            this.stackPanel_msg1.Children.Add(this.text_context);
            this.stackPanel_msg1.Children.Add(this.text_endDate);
            this.stackPanel_msg1.Children.Add(this.text_leftday);
            this.text_context.Text = Func.GetResource("NewOrderBox.k67", "期权合约临近到期日").ToString();
            this.stackPanel_msg2 = new StackPanel { Orientation = Orientation.Horizontal };
            this.text_delta = new TextBlock();
            this.stackPanel_msg2.Children.Add(this.text_delta);
            panel_msg.Children.Add(this.stackPanel_msg1);
            panel_msg.Children.Add(this.stackPanel_msg2);
            this.grid_msg.Children.Add(panel_msg);
            root.Children.Add(this.grid_msg);

            // 价格列表
            this.floatingTip = new Popup();
            StackPanel panel_priceList = new StackPanel();
            this.text_price1 = new TextBlock();
            this.border_price1 = new Border { Child = this.text_price1 };
            this.border_price1.MouseLeftButtonUp += new MouseButtonEventHandler(border_price_MouseLeftButtonUp);
            this.text_price2 = new TextBlock();
            this.border_price2 = new Border { Child = this.text_price2 };
            this.border_price2.MouseLeftButtonUp += new MouseButtonEventHandler(border_price_MouseLeftButtonUp);
            this.text_price3 = new TextBlock();
            this.border_price3 = new Border { Child = this.text_price3 };
            this.border_price3.MouseLeftButtonUp += new MouseButtonEventHandler(border_price_MouseLeftButtonUp);
            this.text_price4 = new TextBlock();
            this.border_price4 = new Border { Child = this.text_price4 };
            this.border_price4.MouseLeftButtonUp += new MouseButtonEventHandler(border_price_MouseLeftButtonUp);
            this.text_price5 = new TextBlock();
            this.border_price5 = new Border { Child = this.text_price5 };
            this.border_price5.MouseLeftButtonUp += new MouseButtonEventHandler(border_price_MouseLeftButtonUp);
            panel_priceList.Children.Add(this.border_price1);
            panel_priceList.Children.Add(this.border_price2);
            panel_priceList.Children.Add(this.border_price3);
            panel_priceList.Children.Add(this.border_price4);
            panel_priceList.Children.Add(this.border_price5);
            this.floatingTip.Child = panel_priceList;
            string[] listPaths = { "UpperLimitPrice", "Ask", "TradingPrice", "Bid", "LowerLimitPrice" };
            TextBlock[] listTexts = { text_price1, text_price2, text_price3, text_price4, text_price5 };
            Border[] listBorders = { border_price1, border_price2, border_price3, border_price4, border_price5 };
            for (int i = 0; i < listTexts.Length; i++)
            {
                listTexts[i].SetBinding(TextBlock.TextProperty, listPaths[i]);
                listBorders[i].Tag = (i + 1).ToString();
                listBorders[i].Background = System.Windows.Media.Brushes.White;
                listBorders[i].Padding = new Thickness(8, 2, 8, 2);
            }
            root.Children.Add(this.floatingTip);

            foreach (FrameworkElement box in new FrameworkElement[] { combobox_account, textBox_accountname, textBox_contract, textBox_price, textBox_price_market, textBox_stopPrice, textBox_marketPrice, textBox_limitPrice, intUpDown_qty, intUpDown_tick, intUpDown_disclose, intUpDown_Variance, intUpDown_stopLoss, intUpDown_stopProfit })
            {
                box.MinWidth = 60;
            }
            this.Content = root;
        }

        /// <summary>
        /// Sets the attached row and column before adding; the grid must already define them, or
        /// WPF places the element in its last row or column. grid_quote has 9 rows, so row 8 is the
        /// last depth row.
        /// </summary>
        private static void AddToGrid(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }
        /// <summary>
        /// A quote cell shows the symbolData value of the path and carries it in its Tag, which the
        /// click handlers read as a price or a quantity.
        /// </summary>
        private static void ShowCell(Border border, string path)
        {
            // A transparent background rather than none makes the whole cell hit-testable, so a
            // click anywhere in it, not only on the text, reaches the MouseLeftButtonDown
            // handlers.
            border.Background = System.Windows.Media.Brushes.Transparent;
            // Tag gets the same bound value as the text, e.g. path "Bid1" puts the first bid in
            // both, so handlers need no lookup of their own.
            border.SetBinding(FrameworkElement.TagProperty, path);
            TextBlock text = new TextBlock { Margin = new Thickness(4, 1, 4, 1) };
            text.SetBinding(TextBlock.TextProperty, path);
            border.Child = text;
        }
        #endregion

        #region 合约键入
        /// <summary>
        /// textbox合约搜索
        /// </summary>
        private void textBox_contract_Populating(object sender, PopulatingEventArgs e)
        {
            // The box's current text is the query; an exception is logged and not rethrown, so the
            // box keeps running.
            try
            {
                string symbol = this.textBox_contract.Text;
                this.DoSymbolLookup(symbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// textbox_contract的回车事件
        /// </summary>
        private void textBox_contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter clears the list and looks up the typed text; the non-empty path fills
                // symbolList before DoSymbolLookup returns, so the Count check sees the new hits.
                // The first entry in reply order is loaded; with no hit nothing is loaded.
                if (e.Key == Key.Return)
                {
                    this.symbolList.Clear();
                    this.DoSymbolLookup(this.textBox_contract.Text);
                    if (this.symbolList.Count > 0)
                    {
                        SymbolLookupData data = this.symbolList[0];
                        this.SetData(1, this.m_account, this.m_brokerid, data.ID, 1, Convert.ToInt32(this.OrderType), "", this.m_list_account, 0, "0");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 整数过滤器
        /// </summary>
        private static bool IsTextAllowed_Int(string text)
        {
            // Digits and the minus sign pass; e.g. "-3" is allowed, "3.5" fails at the dot. A new
            // Regex is built on each call.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9-]+");
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// 数字过滤，检查输入的字符串
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed_Num(string text)
        {
            // Adds the dot, so "1.5" and "-2" pass while "e" fails.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            //验证用户输入的字符串
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// 检查输入的字符串
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed_PosNum(string text)
        {
            // Digits and the dot only, so the price boxes refuse a minus sign.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }
        private static bool IsTextAllowed_PosInt(string text)
        {
            // Digits only, so the quantity box refuses both "-" and ".".
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Setting Handled on PreviewTextInput stops the typed text before it reaches the box;
        /// quantity takes digits only and the three price boxes digits and dots.
        /// </summary>
        private void intUpDown_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }
        private void textBox_limitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosNum(e.Text);
        }
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosNum(e.Text);
        }
        private void textBox_stopPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosNum(e.Text);
        }
        /// <summary>
        /// Stop loss, stop profit and tick use the signed filter, so a minus sign can be typed into
        /// them.
        /// </summary>
        private void intUpDown_stopLoss_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }
        private void intUpDown_stopProfit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }
        private void intUpDown_tick_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }
        /// <summary>
        /// Change event handler to disallow copy and paste
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste does not raise PreviewTextInput in WPF, so blocking Copy, Cut and Paste here
            // keeps text from entering without passing the filters above.
            if (e.Command == ApplicationCommands.Copy
                        || e.Command == ApplicationCommands.Cut
                        || e.Command == ApplicationCommands.Paste
                        )
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Swallows every key for the three combo boxes it is attached to, so their selection
        /// changes only through the mouse drop-down.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Attached only to combobox_PositionEffect; the order-type and time-in-force boxes have
        /// wheel handlers of their own.
        /// </summary>
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        public void DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> symbols = null;
                // An empty argument skips the API call and leaves symbols null, so the clear
                // branch runs; the query itself reads textBox_contract.Text, which both callers
                // also pass as the argument.
                if (symbol != "")
                {
                    symbols = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, this.textBox_contract.Text);
                }
                // A null or empty reply, or a first entry that contains "(null)" in any letter
                // case, counts as no match.
                if (symbols == null || symbols.Count() == 0 || symbols[0].ToLower().Contains("(null)"))
                {
                    // In this branch the clear is posted at ContextIdle and runs later, so code
                    // reading symbolList right after the call can still see the old entries.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(
                  delegate
                  {
                      try
                      {
                          symbolList.Clear();
                      }
                      catch (Exception ex)
                      {
                          Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                      }
                      return;
                  }));

                }
                else
                {
                    symbolList.Clear();


                    for (int i = 0; i < symbols.Count; i++)
                    {
                        // Each reply line splits on commas into symbol and product; e.g. "A,B"
                        // gives ID "A" and Name "B", while a line with no comma adds nothing.
                        string[] symbollist = symbols[i].Split(',');
                        // check it's not one of the known junk result
                        if (symbollist.Length > 1)
                        {
                            string symboltemp = symbollist[0];
                            string product = symbollist[1];
                            if (!symboltemp.StartsWith("TC.F2"))
                            {
                                SymbolLookupData slData = new SymbolLookupData(symboltemp, product);
                                symbolList.Add(slData);

                            }
                        }
                    }
                }
                // Set on both paths; ItemsSource is bound with an empty path in
                // InitializeComponent, so it resolves to this list object.
                textBox_contract.DataContext = symbolList;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ConfigFile
        /// <summary>
        /// Buffer size in chars shared by all INI readers; being static, a doubling in one reader
        /// stays in effect for later calls from every OrderBox.
        /// </summary>
        public static int capacity = 512;

        /// <summary>
        /// 读取Ini文件中的section
        /// </summary>
        /// <param name="filePath">Ini文件路径</param>
        /// <returns>Ini文件中的section</returns>
        public static string[] ReadSections(string filePath)
        {
            // Null section and key ask for all section names, NUL-separated. The loop retries with
            // twice the buffer until the count is below capacity - 2, which marks the list as
            // complete; e.g. with 512 a count of 510 causes a retry with 1024.
            while (true)
            {
                char[] chars = new char[capacity];
                int size = GetPrivateProfileString(null, null, "", chars, capacity, filePath);
                //如果没有数据  
                if (size == 0)
                {
                    // Zero means no sections or no readable file, and callers get null, not an
                    // empty array.
                    return null;
                }
                //判断缓存是否满了  
                if (size < capacity - 2)
                {
                    string title = new string(chars, 0, size);
                    // RemoveEmptyEntries drops the empty pieces left by NULs at the end of the
                    // list.
                    return title.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                //扩大缓存大小后继续读取数据  
                capacity *= 2;
            }
        }
        /// <summary>
        /// 读取Ini文件中的键值  
        /// </summary>
        /// <param name="section">指定的section</param>
        /// <param name="key">指定的key</param>
        /// <param name="filePath">Ini文件路径</param>
        /// <param name="defaultValue">指定的key无法读取时返回的默认值</param>
        /// <returns>键值</returns>
        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            // One read at the current capacity, with no retry; a missing section or key yields
            // defaultValue.
            StringBuilder str = new StringBuilder(capacity);
            //将Ini文件中key对应的键值读入str中  
            GetPrivateProfileString(section, key, defaultValue, str, str.Capacity, filePath);
            return str.ToString();
        }

        /// <summary>
        /// 读取INI文件中指定section下所有的key  
        /// </summary>
        /// <param name="section">指定的section</param>
        /// <param name="filePath">Ini文件路径</param>
        /// <returns>指定section下所有的key</returns>
        public static string[] ReadKeys(string section, string filePath)
        {
            // Same grow-and-retry as ReadSections, but with the section given and a null key, so
            // the call lists that section's key names.
            while (true)
            {
                char[] chars = new char[capacity];
                int size = GetPrivateProfileString(section, null, "", chars, capacity, filePath);
                //如果没有数据  
                if (size == 0)
                {
                    return null;
                }
                //判断缓存是否满了  
                if (size < capacity - 2)
                {
                    string keys = new string(chars, 0, size);
                    return keys.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                //扩大缓存大小后继续读取数据  
                capacity *= 2;
            }
        }
        /// <summary>
        /// 读取INI文件中指定section下所有的key及value
        /// </summary>
        /// <param name="section">指定的section</param>
        /// <param name="filePath">Ini文件路径</param>
        /// <returns>指定section下所有的key及value</returns>
        public static string[] ReadKeyValuePairs(string section, string filePath)
        {
            while (true)
            {
                // An unmanaged buffer is used for the NUL-separated section text; every exit frees
                // it: the empty case, the complete case after copying, and each pass before
                // retrying.
                IntPtr returnStr = Marshal.AllocCoTaskMem(capacity * sizeof(char));
                int size = GetPrivateProfileSection(section, returnStr, capacity, filePath);
                //如果没有数据  
                if (size == 0)
                {
                    Marshal.FreeCoTaskMem(returnStr);
                    return null;
                }
                //判断缓存是否满了  
                if (size < capacity - 2)
                {
                    // size - 1 leaves out the NUL after the last pair, so the split ends without
                    // an empty entry; e.g. "a=1\0b=2\0" with size 8 becomes "a=1\0b=2" and yields
                    // two "key=value" strings, not split further.
                    string keyValuePairs = Marshal.PtrToStringAuto(returnStr, size - 1);
                    Marshal.FreeCoTaskMem(returnStr);
                    return keyValuePairs.Split('\0');
                }
                Marshal.FreeCoTaskMem(returnStr);
                //扩大缓存大小后继续读取数据  
                capacity *= 2;
            }
        }
        #endregion

        /// <summary>
        /// These four fields are static, so every OrderBox in the process reads and writes the same
        /// values.
        /// </summary>
        private static int m_tick = 0;
        public static int diff_servertime = 0;
        public static string server_date = "";
        public static Dictionary<string, List<PositionData>> dict_position = new Dictionary<string, List<PositionData>>(); // 资金账户 仓位

        private void SubSymbolAndGreeks()
        {
            // Logs both requests, then subscribes the quote under orderData.MarketID and the
            // greeks with an empty second argument; UnSubSymbolAndGreeks drops both for
            // orderData.Symbol, so that field must still hold the subscribed symbol when it is
            // called.
            Func.SystemLogger(Define.LogStatus.SYS, this, "SubSymbol:" + this.orderData.Symbol);
            Func.SystemLogger(Define.LogStatus.SYS, this, "SubGreeks:" + this.orderData.Symbol);
            TCoreAPI.Quote.SubSymbol(this.QuoteAPI, orderData.MarketID, this.orderData.Symbol);
            TCoreAPI.Quote.SubGreeks(this.QuoteAPI, this.orderData.Symbol, "");
        }

        private void SubUnderlying()
        {
            // The underlying is subscribed under orderData.MarketID, the market of the current
            // order.
            Func.SystemLogger(Define.LogStatus.SYS, this, "SubSymbol:" + this.symbol_underlying);
            TCoreAPI.Quote.SubSymbol(this.QuoteAPI, orderData.MarketID, this.symbol_underlying);
        }

        private void ShowExpiryNotice()
        {
            // Shows the message grid and the expiry row. text_context is replaced only for symbols
            // starting "TC.F."; otherwise it keeps what it held, e.g. the text set in
            // InitializeComponent.
            this.grid_msg.Visibility = Visibility.Visible;
            this.stackPanel_msg1.Visibility = Visibility.Visible;
            this.text_endDate.Text = m_end_date;
            if (m_symbol.StartsWith("TC.F."))
            {
                this.text_context.Text = Func.GetResource("NewOrderBox.k67", "期权合约临近到期日").ToString();
            }
            // m_left_day is joined as is, e.g. 3 with the fallback resource text gives "(3day to
            // end)".
            this.text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
        }

        private void HideExpiryNotice()
        {
            // The grid collapses only when the delta row is already collapsed, so hiding the
            // expiry row never hides a shown delta.
            if (this.stackPanel_msg2.Visibility == Visibility.Collapsed)
            {
                this.grid_msg.Visibility = Visibility.Collapsed;
            }
            this.stackPanel_msg1.Visibility = Visibility.Collapsed;
        }

        private void ClearExpiryNotice()
        {
            // This does the same as HideExpiryNotice.
            if (this.stackPanel_msg2.Visibility == Visibility.Collapsed)
            {
                this.grid_msg.Visibility = Visibility.Collapsed;
            }
            this.stackPanel_msg1.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 尝试取消订阅，先缓存序列
        /// </summary>
        private void UnSubListedSymbols()
        {
            try
            {
                // Drops quote and greeks for each cached symbol, then empties the cache; an
                // exception partway skips the Clear, so the whole list stays cached.
                foreach (string item in this.m_list_subSymbol)
                {
                    Func.SystemLogger(Define.LogStatus.SYS, this, "UnSubSymbol:" + item);
                    Func.SystemLogger(Define.LogStatus.SYS, this, "UnSubGreeks:" + item);
                    TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, orderData.MarketID, item);
                    TCoreAPI.Quote.UnSubGreeks(this.QuoteAPI, item, "");
                }
                this.m_list_subSymbol.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void UnSubSymbolAndGreeks()
        {
            Func.SystemLogger(Define.LogStatus.SYS, this, "UnSubSymbol:" + this.orderData.Symbol);
            Func.SystemLogger(Define.LogStatus.SYS, this, "UnSubGreeks:" + this.orderData.Symbol);
            // Symbol and greeks are unsubscribed as a pair to match the paired subscribe in SubSymbolAndGreeks.
            TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, orderData.MarketID, this.orderData.Symbol);
            TCoreAPI.Quote.UnSubGreeks(this.QuoteAPI, this.orderData.Symbol, "");
        }

        private void UnSubUnderlying()
        {
            Func.SystemLogger(Define.LogStatus.SYS, this, "UnSubSymbol:" + this.symbol_underlying);
            // Only the quote is dropped for the underlying, since SubUnderlying subscribes to no greeks for
            // it.
            TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, orderData.MarketID, this.symbol_underlying);
        }
        /// <summary>
        /// 显示greeks数值
        /// </summary>
        private void ShowDelta()
        {
            // Unlike HideDelta, this makes the grid visible unconditionally, since a shown row
            // needs its container shown.
            this.grid_msg.Visibility = Visibility.Visible;
            this.stackPanel_msg2.Visibility = Visibility.Visible;
            this.text_delta.Text = this.m_delta;
        }

        private void HideDelta()
        {
            // This is the mirror of HideExpiryNotice: grid_msg collapses only when the expiry notice is also
            // collapsed.
            if (stackPanel_msg1.Visibility == Visibility.Collapsed)
            {
                this.grid_msg.Visibility = Visibility.Collapsed;
            }
            this.stackPanel_msg2.Visibility = Visibility.Collapsed;
            this.text_delta.Text = this.m_delta;
        }

        private void FillPriceFromQuote()
        {
            // OrderType "1" leaves prices alone, "2" fills textBox_price, "3" the stop price, "4"
            // both stop and limit price; any other value changes nothing. In each case m_side 2
            // takes Bid, 1 takes Ask and any other value the trading price.
            switch (OrderType)
            {
                case "1":
                    break;//market
                case "2":
                    if (m_side == 2)
                    {
                        textBox_price.Text = this.orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_price.Text = this.orderData.Ask;
                    }
                    else
                    {
                        // Only the limit case tests TradingPrice: if it does not parse as a
                        // decimal, e.g. when empty, symbolData.Mid is used instead, while the stop
                        // cases copy TradingPrice as is.
                        decimal tprice = 0.0M;
                        if (decimal.TryParse(this.orderData.TradingPrice, out tprice))
                        {
                            textBox_price.Text = this.orderData.TradingPrice;
                        }
                        else
                        {
                            textBox_price.Text = this.symbolData.Mid;
                        }
                    }
                    break;//limit
                case "3":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = this.orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = this.orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = this.orderData.TradingPrice;
                    }
                    break;//stop
                case "4":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = this.orderData.Bid;
                        textBox_limitPrice.Text = this.orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = this.orderData.Ask;
                        textBox_limitPrice.Text = this.orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = this.orderData.TradingPrice;
                        textBox_limitPrice.Text = this.orderData.TradingPrice;
                    }
                    break;//stoplimit
            }
        }
    }
}
