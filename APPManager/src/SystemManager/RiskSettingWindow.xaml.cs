/*
 * Edits per-account, per-product risk limits in a WPF window. There are six numeric limits
 * (interval, frequency, trades alert, trades block, open limit, open/close delay time), and each
 * has an enable check box. Picking an account in comboBox_account rebuilds listBox_product from
 * the saved symbol list. Picking a product sets select_symbol and calls LoadSetting, which fills
 * the controls from stored trade-alert and order-security items or from common properties, then
 * writes them back through ConfirmChange. Check box clicks and value changes also go through
 * ConfirmChange, which updates static collections on TradeAccount and Setting and calls the
 * TradeAccount.self Modify methods. The two selection fields carry state between all these
 * handlers, new products arrive as APPM_AddRiskProduct framework messages, and closing only hides
 * the window.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Input;
using System.IO;
using System.Resources;
using I4Framework;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using System.Diagnostics;
using System.Windows.Controls;
using System.Management;
using TCoreAPI;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSettingWindow : Window
    {
        /// <summary>
        /// Tag of the selected product entry. The empty string stands for the "ALL" product entry,
        /// the account-wide settings. ConfirmChange and LoadSetting both branch on it being empty,
        /// and btn_remove_Click refuses to act while it is empty.
        /// </summary>
        string select_symbol = "";
        /// <summary>
        /// Tag of the selected account entry: "ALL", "+", or an account key. While the account
        /// picker is open it holds "+". It is overwritten when the selection handler runs again for
        /// the item the picker's result selects.
        /// </summary>
        string select_broker_acc = "";
        /// <summary>
        /// Every handler attached here for the six check boxes and six value controls is also
        /// detached and reattached by LoadSetting. Adding or renaming a control handler means
        /// changing both places, or LoadSetting's writes will fire it.
        /// </summary>
        public RiskSettingWindow()
        {
            InitializeComponent();

            

            //给窗体添加ICON
            this.Icon = I4Framework.Prop.MainWindow.Icon;

            //皮肤处理
            if (MainContent.AppExtendedResources == "Dark")
            {
                // The style is set before OnApplyTemplate is called below, and that method looks
                // up the close button and title bar by their part names in the window's template.
                this.Style = (System.Windows.Style)I4Framework.Func.GetResource("BlackWindow", null);
            }
            //关闭 拖动标题栏事件
            this.OnApplyTemplate();
            //窗体关闭事件
            this.Closing += new CancelEventHandler(RiskSettingWindow_Closing);

            // Reload fills the account combo box when the window is loaded, and its selection of
            // "ALL" starts the first product-list rebuild.
            this.Loaded += new RoutedEventHandler(RiskSettingWindow_Loaded);
            btn_delete.Click += new RoutedEventHandler(btn_delete_Click);
            // A product selection sets select_symbol and then reloads all twelve controls through
            // LoadSetting.
            listBox_product.SelectionChanged += new SelectionChangedEventHandler(listBox_product_SelectionChanged);
            // An account selection sets select_broker_acc. It opens the account picker for "+", or
            // rebuilds the product list for any other entry.
            comboBox_account.SelectionChanged += new SelectionChangedEventHandler(comboBox_account_SelectionChanged);


            // Each check box maps to one "_Enable" key in ConfirmChange. For example,
            // checkBox_frequency maps to "TradeAlert_Frequency_Enable".
            checkBox_open_limit.Click += new RoutedEventHandler(checkBox_open_limit_Click);
            checkBox_interval.Click += new RoutedEventHandler(checkBox_interval_Click);
            checkBox_frequency.Click += new RoutedEventHandler(checkBox_frequency_Click);
            checkBox_oc_delay_time.Click += new RoutedEventHandler(checkBox_oc_delay_time_Click);
            checkBox_trades_alert.Click += new RoutedEventHandler(checkBox_trades_alert_Click);
            checkBox_trades_block.Click += new RoutedEventHandler(checkBox_trades_block_Click);


            // Each value control maps to the plain key of the same limit. For example,
            // intUpDown_frequency maps to "TradeAlert_Frequency". ConfirmChange handles the plain
            // and "_Enable" forms of a key in the same case.
            intUpDown_open_limit.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_open_limit_ValueChanged);
            intUpDown_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_interval_ValueChanged);
            intUpDown_frequency.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_frequency_ValueChanged);
            intUpDown_oc_delay_time.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_oc_delay_time_ValueChanged);
            intUpDown_trades_alert.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_alert_ValueChanged);
            intUpDown_trades_block.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_block_ValueChanged);


            // Lets this window receive APPM_AddRiskProduct messages, which OnFrameworkMessageEx
            // handles.
            Func.RegisterMessage(this, "APPM_AddRiskProduct");

            // This runs in the constructor, before Loaded triggers Reload. So
            // Common.dict_product_name is filled by the time the product list is first rebuilt and
            // looks up display names in it.
            ReadProductKeyName();


            try
            {
                // These light-theme styles are applied only for main window postfix "4" and are
                // skipped under the dark skin. Any exception from the style lookup is ignored.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    // This BrushConverter parses a "#RRGGBB" string into a grey border brush. The
                    // as-cast gives null if the converter returns another brush type.
                    border_right.Background = Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);

                    // Both lookups go through I4Framework resources. A missing key or a result
                    // that is not a Style ends in the empty catch below.
                    btn_add.Style = (Style)I4Framework.Func.GetResource("BlueButtonSquare", null);
                    btn_remove.Style = (Style)I4Framework.Func.GetResource("RedButtonSquare", null);
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// The check box handlers pass only a key. ConfirmChange reads IsChecked itself, so
        /// whatever state the box has when it runs is what gets saved.
        /// </summary>
        private void checkBox_interval_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Interval_Enable");
        }

        private void checkBox_frequency_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Frequency_Enable");
        }

        private void checkBox_trades_alert_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesAlert_Enable");
        }

        private void checkBox_trades_block_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesBlock_Enable");
        }

        private void checkBox_open_limit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_OpenLimit_Enable");
        }
        private void checkBox_oc_delay_time_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_OcDelayTime_Enable");
        }
        /// <summary>
        /// Each line of product_key_name.txt, in the parent folder of the users root, is read as
        /// "symbol;display name". Lines with fewer than two fields are skipped, and a later line
        /// for the same symbol overwrites an earlier one.
        /// </summary>
        private void ReadProductKeyName()
        {
            try
            {
                // The dictionary is shared through Common and cleared first, so each new window
                // reloads names from scratch. If the file is missing, the dictionary stays empty
                // and products show their raw symbols.
                Common.dict_product_name.Clear();

                // The file is looked up beside the users root folder. A root of D:\Data\Users
                // gives D:\Data\product_key_name.txt. If the root is a drive root, Parent is null,
                // and the resulting exception is only logged.
                DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);
                string path = di.Parent.FullName + @"\product_key_name.txt";

                if (File.Exists(path))
                {
                    // StreamReader with no encoding argument reads the file as UTF-8 unless a
                    // byte-order mark says otherwise.
                    StreamReader sr = new StreamReader(path);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Only the first two fields are used. "AB;Alpha;x" maps AB to Alpha and
                        // drops "x". A line such as "AB" with no ';' is skipped.
                        string[] ls = line.Split(';');
                        if (ls.Length < 2)
                        {
                            continue;
                        }
                        Common.dict_product_name[ls[0]] = ls[1];
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The product list uses ListBoxItem entries whose Tag is the symbol, with "" for the "ALL"
        /// entry.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selection becomes null when comboBox_account_SelectionChanged sets
                // SelectedIndex to -1 before rebuilding the list. Returning here keeps LoadSetting
                // from running against a half-cleared list.
                if (listBox_product.SelectedItem == null)
                {
                    return;
                }

                // An item with no Tag leaves select_symbol at its previous value, and LoadSetting
                // still runs with that older symbol.
                ListBoxItem lbi = listBox_product.SelectedItem as ListBoxItem;
                if (lbi != null && lbi.Tag != null)
                {
                    select_symbol = lbi.Tag.ToString();
                }

                LoadSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The message registration is removed only when the finalizer runs, so a hidden window
        /// still receives APPM_AddRiskProduct.
        /// </summary>
        ~RiskSettingWindow()
        {
            Func.UnRegisterMessage(this, "APPM_AddRiskProduct");
        }
        /// <summary>
        /// Removes the selected account completely: its name is taken out of the saved account
        /// list, its trade-alert and order-security items are deleted one by one, and its product
        /// list is dropped. The combo box then returns to "ALL". The button is hidden while "ALL"
        /// is selected.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // The selected account is deleted from three stores, in this order: the saved account
            // list, the trade-alert and order-security items through the API, and the symbol list.
            try
            {
                // An item that is not a ComboBoxItem makes cbi null, and the whole delete is
                // skipped.
                var v = comboBox_account.SelectedItem;
                ComboBoxItem cbi = v as ComboBoxItem;
                if (cbi != null)
                {
                    // Tag.ToString() throws on an item without a Tag; the catch only logs it.
                    string broker_acc = cbi.Tag.ToString();
                    // The permanent "TradeAlertAccount" value is rewritten from the remaining
                    // list. If A1, A2 and A3 were saved and A2 is deleted, it becomes "A1,A3".
                    if (TradeAccount.list_tradeAlertAccount.Contains(broker_acc))
                    {
                        TradeAccount.list_tradeAlertAccount.Remove(broker_acc);
                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                    }
                    // Each stored item is passed to DeleteTradeAlertItem before the local list is
                    // cleared and its key removed.
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAccountAPILib.TradeAlertItem ta in TradeAccount.dict_tradeAlertItem[broker_acc])
                        {
                            TradeAccount.self.DeleteTradeAlertItem(ta);
                        }
                        TradeAccount.dict_tradeAlertItem[broker_acc].Clear();
                        TradeAccount.dict_tradeAlertItem.Remove(broker_acc);
                    }

                    // Order-security items (open limit and delay time) live in
                    // Setting.dict_orderSecurityItem and are deleted through DeleteOrderSecurity
                    // on TradeAccount.self, not through Setting.
                    if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAdvAPILib.OrderSecurityItem ta in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            TradeAccount.self.DeleteOrderSecurity(ta);
                        }
                        Setting.dict_orderSecurityItem[broker_acc].Clear();
                        Setting.dict_orderSecurityItem.Remove(broker_acc);
                    }

                    // Dropping the symbol list means that re-adding the same account later starts
                    // with only the "ALL" product.
                    if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc))
                    {
                        TradeAccount.dict_tradeAlertSymbolList.Remove(broker_acc);
                    }

                    // Index 0 is the "ALL" entry that Reload keeps. Selecting it fires the combo
                    // box handler, which rebuilds the product list and reloads the common
                    // settings.
                    comboBox_account.Items.Remove(v);
                    comboBox_account.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }




        /// <summary>
        /// Cancel only hides the window. Every change was already written by ConfirmChange as it
        /// happened, so nothing is rolled back here.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Hide();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Persists one setting named by value_key. The "_Enable" keys come from check box clicks
        /// and the plain keys from value changes, but the second switch treats both forms of a key
        /// alike and always sends the current value and the current check state together.
        /// </summary>
        private void ConfirmChange(string value_key)
        {
            // Every path ends in the shared catch, which only logs. A failure part-way can leave
            // the symbol list updated while the Modify call never ran.
            try
            {
                // When a product is selected, its symbol is recorded in the product list, either
                // under the account or under "ALL" when the account is not yet in
                // list_tradeAlertAccount. This happens before the account is added further down,
                // so a first change for a new account files the symbol under "ALL".
                if (select_symbol != "")
                {
                    // For a registered account A1 and symbol AB, dict_tradeAlertSymbolList["A1"]
                    // gains "AB" once. The combo box handler later rebuilds A1's product list from
                    // this list.
                    if (TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            // The list is created on first use, so the Contains check that follows
                            // always finds the key.
                            List<string> list = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc] = list;
                        }
                        // The Contains check keeps each symbol at most once per account, however
                        // many settings change for it.
                        if (!TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Add(select_symbol);
                        }
                    }
                    else
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey("ALL"))
                        {
                            List<string> list = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList["ALL"] = list;
                        }
                        if (!TradeAccount.dict_tradeAlertSymbolList["ALL"].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList["ALL"].Add(select_symbol);
                        }
                    }
                }

                // Shared defaults are written only for "ALL" with no product selected; this is the
                // only path that changes the common properties that LoadSetting falls back to.
                if (select_broker_acc == "ALL")
                {
                    // With a product selected under "ALL", nothing is written to the common
                    // properties. Only the second switch records the value for that symbol.
                    if (select_symbol == "")
                    {
                        int value = 0;
                        // Each case reads only its own control, so the key alone decides what is
                        // saved. An unknown key falls to default and writes nothing.
                        switch (value_key)
                        {
                            case "TradeAlert_Interval":
                                // Casting a null Value throws here as well, before anything is
                                // written, and the outer catch only logs it.
                                value = (int)intUpDown_interval.Value;
                                Func.SetAppCommonProperty("TradeAlert_Interval", value.ToString(), false, null);
                                break;
                            case "TradeAlert_Frequency":
                                // The count saved here is the same number that LoadSetting reads
                                // back from the part before '/'.
                                value = (int)intUpDown_frequency.Value;
                                // Frequency is stored as "<count>/1000", for example 5 orders per
                                // 1000 ms becomes "5/1000", and LoadSetting splits it on '/' when
                                // reading it back.
                                Func.SetAppCommonProperty("TradeAlert_Frequency", value.ToString() + "/1000", false, null);
                                break;
                            case "TradeAlert_TradesAlert":
                                value = (int)intUpDown_trades_alert.Value;
                                Func.SetAppCommonProperty("TradeAlert_TradesAlert", value.ToString(), false, null);
                                break;
                            case "TradeAlert_TradesBlock":
                                value = (int)intUpDown_trades_block.Value;
                                Func.SetAppCommonProperty("TradeAlert_TradesBlock", value.ToString(), false, null);
                                break;
                            case "TradeAlert_OpenLimit":
                                value = (int)intUpDown_open_limit.Value;
                                Func.SetAppCommonProperty("TradeAlert_OpenLimit", value.ToString(), false, null);
                                break;
                            case "TradeAlert_OcDelayTime":
                                value = (int)intUpDown_oc_delay_time.Value;
                                Func.SetAppCommonProperty("TradeAlert_OcDelayTime", value.ToString(), false, null);
                                break;
                            case "TradeAlert_Interval_Enable":
                                // Enable flags are stored as "1" or "0". A null IsChecked
                                // (indeterminate) is saved as "0", and LoadSetting treats anything
                                // other than "1" as unchecked.
                                value = checkBox_interval.IsChecked == true ? 1 : 0;
                                Func.SetAppCommonProperty("TradeAlert_Interval_Enable", value.ToString(), false, null);
                                break;
                            case "TradeAlert_Frequency_Enable":
                                value = checkBox_frequency.IsChecked == true ? 1 : 0;
                                Func.SetAppCommonProperty("TradeAlert_Frequency_Enable", value.ToString(), false, null);
                                break;
                            case "TradeAlert_TradesAlert_Enable":
                                value = checkBox_trades_alert.IsChecked == true ? 1 : 0;
                                Func.SetAppCommonProperty("TradeAlert_TradesAlert_Enable", value.ToString(), false, null);
                                break;
                            case "TradeAlert_TradesBlock_Enable":
                                value = checkBox_trades_block.IsChecked == true ? 1 : 0;
                                Func.SetAppCommonProperty("TradeAlert_TradesBlock_Enable", value.ToString(), false, null);
                                break;
                            case "TradeAlert_OpenLimit_Enable":
                                value = checkBox_open_limit.IsChecked == true ? 1 : 0;
                                Func.SetAppCommonProperty("TradeAlert_OpenLimit_Enable", value.ToString(), false, null);
                                break;
                            case "TradeAlert_OcDelayTime_Enable":
                                value = checkBox_oc_delay_time.IsChecked == true ? 1 : 0;
                                Func.SetAppCommonProperty("TradeAlert_OcDelayTime_Enable", value.ToString(), false, null);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // For a specific account, the account is registered, its name list is saved as
                    // a comma-joined string, and empty item lists are created before the Modify
                    // calls below.
                    if (!TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                    {
                        // New accounts are added at the end of the list. Reload inserts each at
                        // index 1, so the combo box shows them newest first.
                        TradeAccount.list_tradeAlertAccount.Add(select_broker_acc);
                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                    }
                    if (!TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                    {
                        List<TCTradeAccountAPILib.TradeAlertItem> list = new List<TCTradeAccountAPILib.TradeAlertItem>();
                        TradeAccount.dict_tradeAlertItem[select_broker_acc] = list;
                    }
                    if (!Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                    {
                        List<TCTradeAdvAPILib.OrderSecurityItem> list = new List<TCTradeAdvAPILib.OrderSecurityItem>();
                        Setting.dict_orderSecurityItem[select_broker_acc] = list;
                    }
                }
                // This runs for every account, including "ALL". The first four limits go to
                // trade-alert items and the last two go to order-security items. A null Value in
                // an IntegerUpDown makes the (int) cast throw, and the catch only logs it.
                switch (value_key)
                {
                    case "TradeAlert_Interval":
                    case "TradeAlert_Interval_Enable":
                        // The arguments are: account, numeric value, text value, status 1 or 0
                        // from the check box, the key name and the symbol. The symbol is empty for
                        // the account-wide entry.
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, (int)intUpDown_interval.Value, "", checkBox_interval.IsChecked == true ? 1 : 0, "TradeAlert_Interval", select_symbol);
                        break;
                    case "TradeAlert_Frequency":
                    case "TradeAlert_Frequency_Enable":
                        // The frequency item carries 0 as its numeric value and the count in the
                        // "<count>/1000" text form.
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, 0, (int)intUpDown_frequency.Value + "/1000", checkBox_frequency.IsChecked == true ? 1 : 0, "TradeAlert_Frequency", select_symbol);
                        break;
                    case "TradeAlert_TradesAlert":
                    case "TradeAlert_TradesAlert_Enable":
                        // Trades alert and trades block are both sent as trade-alert items, and
                        // each carries its own key name. LoadSetting tells them apart by that key,
                        // or by ConditionType 0 or 1.
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, (int)intUpDown_trades_alert.Value, "", checkBox_trades_alert.IsChecked == true ? 1 : 0, "TradeAlert_TradesAlert", select_symbol);
                        break;
                    case "TradeAlert_TradesBlock":
                    case "TradeAlert_TradesBlock_Enable":
                        // The block limit has its own check box, so alert and block can be enabled
                        // separately for the same symbol.
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, (int)intUpDown_trades_block.Value, "", checkBox_trades_block.IsChecked == true ? 1 : 0, "TradeAlert_TradesBlock", select_symbol);
                        break;
                    case "TradeAlert_OpenLimit":
                    case "TradeAlert_OpenLimit_Enable":
                        // Open limit and delay time go through ModifyOrderSecurityItem. These are
                        // the items LoadSetting later reads from Setting.dict_orderSecurityItem.
                        TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, (int)intUpDown_open_limit.Value, "", checkBox_open_limit.IsChecked == true ? 1 : 0, "TradeAlert_OpenLimit", select_symbol);
                        break;
                    case "TradeAlert_OcDelayTime":
                    case "TradeAlert_OcDelayTime_Enable":
                        TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, (int)intUpDown_oc_delay_time.Value, "", checkBox_oc_delay_time.IsChecked == true ? 1 : 0, "TradeAlert_OcDelayTime", select_symbol);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Fills the six values and six check boxes for select_broker_acc and select_symbol, then
        /// writes them all back. Both fields must be set before it is called.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                // Handlers are detached while controls are filled from stored settings, so setting
                // IsChecked or Value here does not fire ConfirmChange for every field; they are
                // attached again at the end of the try block. If an exception is thrown before
                // that point, the catch only logs it and the handlers stay detached until the next
                // successful LoadSetting.
                checkBox_open_limit.Click -= checkBox_open_limit_Click;
                checkBox_interval.Click -= checkBox_interval_Click;
                checkBox_frequency.Click -= checkBox_frequency_Click;
                checkBox_oc_delay_time.Click -= checkBox_oc_delay_time_Click;
                checkBox_trades_alert.Click -= checkBox_trades_alert_Click;
                checkBox_trades_block.Click -= checkBox_trades_block_Click;


                intUpDown_open_limit.ValueChanged -= intUpDown_open_limit_ValueChanged;
                intUpDown_interval.ValueChanged -= intUpDown_interval_ValueChanged;
                intUpDown_frequency.ValueChanged -= intUpDown_frequency_ValueChanged;
                intUpDown_oc_delay_time.ValueChanged -= intUpDown_oc_delay_time_ValueChanged;
                intUpDown_trades_alert.ValueChanged -= intUpDown_trades_alert_ValueChanged;
                intUpDown_trades_block.ValueChanged -= intUpDown_trades_block_ValueChanged;


                // Controls are filled from the common properties unless a trade-alert item for
                // this account and symbol exists. For "ALL" the overall product entry (empty
                // symbol) always falls back to the common properties.
                bool set_common = true;
                // Button visibility is set before any setting is read, so the buttons still match
                // the account even when a later step throws.
                if (select_broker_acc == "ALL")
                {
                    grid_buttons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_buttons.Visibility = Visibility.Visible;
                }
                // Only dict_tradeAlertItem is checked here; stored order-security items for the
                // account and symbol are loaded over the common properties further down.
                if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                {
                    if (select_broker_acc == "ALL")
                    {
                        foreach (TCTradeAccountAPILib.TradeAlertItem ta in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                        {
                            if (select_symbol != "" && ta.Symbol == select_symbol)
                            {
                                set_common = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // For a real account, an item with an empty Symbol counts too. The
                        // account-wide entry therefore shows stored values once any account-wide
                        // item exists, unlike "ALL".
                        foreach (TCTradeAccountAPILib.TradeAlertItem ta in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                        {
                            if (ta.Symbol == select_symbol)
                            {
                                set_common = false;
                                break;
                            }
                        }
                    }
                }
                // For account A1 with product AB and no item whose Symbol is AB, set_common stays
                // true. A1's view then shows the common values, and the ConfirmChange calls at the
                // end store them as A1's items for AB.
                if (set_common)
                {
                    // These defaults use the same text forms that ConfirmChange's first switch
                    // writes, including "count/1000" for frequency.
                    string interval = Func.GetAppCommonProperty("TradeAlert_Interval", "200").ToString();
                    string frequency = Func.GetAppCommonProperty("TradeAlert_Frequency", "5/1000").ToString();
                    string trades_alert = Func.GetAppCommonProperty("TradeAlert_TradesAlert", "1800").ToString();
                    string trades_block = Func.GetAppCommonProperty("TradeAlert_TradesBlock", "2000").ToString();
                    string open_limit = Func.GetAppCommonProperty("TradeAlert_OpenLimit", "10").ToString();
                    string oc_delay_time = Func.GetAppCommonProperty("TradeAlert_OcDelayTime", "200").ToString();


                    // By default only trades alert and trades block are enabled; the other four
                    // flags default to "0".
                    string interval_enable = Func.GetAppCommonProperty("TradeAlert_Interval_Enable", "0").ToString(); ;
                    string frequency_enable = Func.GetAppCommonProperty("TradeAlert_Frequency_Enable", "0").ToString(); ;
                    string trades_alert_enable = Func.GetAppCommonProperty("TradeAlert_TradesAlert_Enable", "1").ToString(); ;
                    string trades_block_enable = Func.GetAppCommonProperty("TradeAlert_TradesBlock_Enable", "1").ToString(); ;
                    string open_limit_enable = Func.GetAppCommonProperty("TradeAlert_OpenLimit_Enable", "0").ToString(); ;
                    string oc_delay_time_enable = Func.GetAppCommonProperty("TradeAlert_OcDelayTime_Enable", "0").ToString(); ;


                    // A global "EnableRiskSetting" of "0" shows every check box unchecked,
                    // whatever the stored flags are.
                    if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                    {
                        interval_enable = "0";
                        frequency_enable = "0";
                        trades_alert_enable = "0";
                        trades_block_enable = "0";
                        open_limit_enable = "0";
                        oc_delay_time_enable = "0";
                    }

                    // Only the exact text "1" checks a box. Values such as "true" or "" leave it
                    // unchecked.
                    if (interval_enable == "1")
                    {
                        checkBox_interval.IsChecked = true;
                    }
                    else
                    {
                        checkBox_interval.IsChecked = false;
                    }
                    if (frequency_enable == "1")
                    {
                        checkBox_frequency.IsChecked = true;
                    }
                    else
                    {
                        checkBox_frequency.IsChecked = false;
                    }
                    if (trades_alert_enable == "1")
                    {
                        checkBox_trades_alert.IsChecked = true;
                    }
                    else
                    {
                        checkBox_trades_alert.IsChecked = false;
                    }
                    if (trades_block_enable == "1")
                    {
                        checkBox_trades_block.IsChecked = true;
                    }
                    else
                    {
                        checkBox_trades_block.IsChecked = false;
                    }
                    if (open_limit_enable == "1")
                    {
                        checkBox_open_limit.IsChecked = true;
                    }
                    else
                    {
                        checkBox_open_limit.IsChecked = false;
                    }
                    if (oc_delay_time_enable == "1")
                    {
                        checkBox_oc_delay_time.IsChecked = true;
                    }
                    else
                    {
                        checkBox_oc_delay_time.IsChecked = false;
                    }


                    int value = 0;
                    // A value that is not numeric shows as 0. Frequency is left unchanged unless
                    // the stored text has exactly one '/'.
                    if (int.TryParse(interval, out value))
                    {
                        intUpDown_interval.Value = value;
                    }
                    else
                    {
                        intUpDown_interval.Value = 0;
                    }

                    // For "5/1000", farr is ["5","1000"] and the control shows 5. The part after
                    // '/' is never read, so a stored "5/500" also shows 5.
                    string[] farr = frequency.Split('/');
                    if (farr.Length == 2)
                    {
                        if (int.TryParse(farr[0], out value))
                        {
                            intUpDown_frequency.Value = value;
                        }
                        else
                        {
                            intUpDown_frequency.Value = 0;
                        }
                    }
                    if (int.TryParse(trades_alert, out value))
                    {
                        intUpDown_trades_alert.Value = value;
                    }
                    else
                    {
                        intUpDown_trades_alert.Value = 0;
                    }
                    if (int.TryParse(trades_block, out value))
                    {
                        intUpDown_trades_block.Value = value;
                    }
                    else
                    {
                        intUpDown_trades_block.Value = 0;
                    }
                    if (int.TryParse(open_limit, out value))
                    {
                        intUpDown_open_limit.Value = value;
                    }
                    else
                    {
                        intUpDown_open_limit.Value = 0;
                    }
                    if (int.TryParse(oc_delay_time, out value))
                    {
                        intUpDown_oc_delay_time.Value = value;
                    }
                    else
                    {
                        intUpDown_oc_delay_time.Value = 0;
                    }
                }
                else
                {
                    // This test always holds. set_common becomes false only inside the same
                    // ContainsKey branch above.
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                    {
                        foreach (TCTradeAccountAPILib.TradeAlertItem ta in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                        {
                            if (ta.Symbol == select_symbol)
                            {
                                // An item is matched by its UserKey or by a non-zero field.
                                // "continue" stops a single item from filling more than one
                                // control. Items with Action 3 are skipped and fall through to the
                                // next test.
                                if (ta.UserKey == "TradeAlert_Interval" || ta.Interval > 0)
                                {
                                    if (ta.Action != (int)Define.TRADE_ALERT.Operator_Delete)
                                    {
                                        // A Status of 1 checks the box, and any other status
                                        // clears it. The loop goes on to later items, so a later
                                        // matching item for the same symbol overwrites these
                                        // values.
                                        intUpDown_interval.Value = ta.Interval;
                                        checkBox_interval.IsChecked = ta.Status == 1 ? true : false;
                                        continue;
                                    }
                                }
                                // The Frequency null check guards only the second half of this
                                // test. A matching UserKey with a null Frequency reaches Split and
                                // throws, and the catch only logs it.
                                if (ta.UserKey == "TradeAlert_Frequency" || (ta.Frequency != null && ta.Frequency != "" && ta.Frequency != "/"))
                                {
                                    if (ta.Action != (int)Define.TRADE_ALERT.Operator_Delete)
                                    {
                                        // For "10/1000", frq[0] is "10" and the control shows 10.
                                        // Text without '/' changes neither control, but continue
                                        // still stops this item from matching the later tests.
                                        string[] frq = ta.Frequency.Split('/');
                                        if (frq.Length > 1)
                                        {
                                            int value = 0;
                                            if (int.TryParse(frq[0], out value))
                                            {
                                                // An unparsable count leaves the previous value in
                                                // the control. The common-property path shows 0 in
                                                // the same case.
                                                intUpDown_frequency.Value = value;
                                            }
                                            checkBox_frequency.IsChecked = ta.Status == 1 ? true : false;
                                        }
                                        continue;
                                    }
                                }
                                // ConditionType tells the two trade-count items apart: 0 fills the
                                // alert field and 1 fills the block field.
                                if (ta.UserKey == "TradeAlert_TradesAlert" || (ta.Trades > 0 && ta.ConditionType == 0))
                                {
                                    if (ta.Action != (int)Define.TRADE_ALERT.Operator_Delete)
                                    {
                                        intUpDown_trades_alert.Value = ta.Trades;
                                        checkBox_trades_alert.IsChecked = ta.Status == 1 ? true : false;
                                        continue;
                                    }
                                }
                                // The block test comes last. An item with Trades above 0 and
                                // ConditionType 1 reaches it only after failing the alert test,
                                // which needs ConditionType 0.
                                if (ta.UserKey == "TradeAlert_TradesBlock" || (ta.Trades > 0 && ta.ConditionType == 1))
                                {
                                    if (ta.Action != (int)Define.TRADE_ALERT.Operator_Delete)
                                    {
                                        intUpDown_trades_block.Value = ta.Trades;
                                        checkBox_trades_block.IsChecked = ta.Status == 1 ? true : false;
                                    }
                                }

                            }
                        }
                    }
                }
                    // This runs after either branch. The condition skips it only for "ALL" with
                    // the account-wide product, so that view always keeps the common open-limit
                    // and delay values.
                    if (Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc) && (select_broker_acc != "ALL" || select_symbol != ""))
                    {
                        foreach (TCTradeAdvAPILib.OrderSecurityItem ta in Setting.dict_orderSecurityItem[select_broker_acc])
                        {
                            if (ta.Symbol == select_symbol)
                            {
                                // An item can match by its UserKey even when OpenLimit is 0. In
                                // that case 0 is shown and saved back by the ConfirmChange calls
                                // below.
                                if (ta.UserKey == "TradeAlert_OpenLimit" || ta.OpenLimit > 0)
                                {
                                    if (ta.Action != 3)
                                    {
                                        intUpDown_open_limit.Value = ta.OpenLimit;
                                        checkBox_open_limit.IsChecked = ta.Status == 1 ? true : false;
                                        continue;
                                    }
                                }
                                // The delay-time test comes second. An item with both OpenLimit
                                // and OcDelayTime above 0 fills only the open-limit controls,
                                // because of the continue.
                                if (ta.UserKey == "TradeAlert_OcDelayTime" || ta.OcDelayTime > 0)
                                {
                                    if (ta.Action != 3)
                                    {
                                        intUpDown_oc_delay_time.Value = ta.OcDelayTime;
                                        checkBox_oc_delay_time.IsChecked = ta.Status == 1 ? true : false;
                                    }
                                }

                            }
                        }
                    }

                // These six calls write the values just loaded back through ConfirmChange, one per
                // value key. For a specific account this creates or updates that account's items
                // for the selected symbol, so picking an account or product with no stored items
                // writes items holding the shared defaults shown in the controls.
                ConfirmChange("TradeAlert_Interval");
                ConfirmChange("TradeAlert_Frequency");
                ConfirmChange("TradeAlert_TradesAlert");
                ConfirmChange("TradeAlert_TradesBlock");
                ConfirmChange("TradeAlert_OpenLimit");
                ConfirmChange("TradeAlert_OcDelayTime");




                // Reattaching comes after the six ConfirmChange calls, so those writes are not
                // repeated through the handlers.
                checkBox_open_limit.Click += new RoutedEventHandler(checkBox_open_limit_Click);
                checkBox_interval.Click += new RoutedEventHandler(checkBox_interval_Click);
                checkBox_frequency.Click += new RoutedEventHandler(checkBox_frequency_Click);
                checkBox_oc_delay_time.Click += new RoutedEventHandler(checkBox_oc_delay_time_Click);
                checkBox_trades_alert.Click += new RoutedEventHandler(checkBox_trades_alert_Click);
                checkBox_trades_block.Click += new RoutedEventHandler(checkBox_trades_block_Click);


                intUpDown_open_limit.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_open_limit_ValueChanged);
                intUpDown_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_interval_ValueChanged);
                intUpDown_frequency.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_frequency_ValueChanged);
                intUpDown_oc_delay_time.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_oc_delay_time_ValueChanged);
                intUpDown_trades_alert.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_alert_ValueChanged);
                intUpDown_trades_block.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_block_ValueChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selecting "+" opens the account picker. A chosen account is inserted just before "+" (or
        /// selected if it is already listed); a cancelled or empty choice goes back to "ALL".
        /// Changing SelectedIndex here starts this handler again for the new item.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box holds ComboBoxItem entries tagged "ALL", account keys, and "+" as the
            // last entry.
            try
            {
                if (comboBox_account.SelectedItem == null)
                {
                    return;
                }

                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem value = comboBox_account.SelectedItem as ComboBoxItem;
                    // An item without a Tag keeps the previous select_broker_acc, and the branch
                    // below is chosen by that older value.
                    if (value != null && value.Tag != null)
                    {
                        select_broker_acc = value.Tag.ToString();
                    }

                    if (select_broker_acc == "+")
                    {
                        SelectTradeAlertAccountWindow win = new SelectTradeAlertAccountWindow();
                        win.Owner = this;
                        // ShowDialog blocks until the picker closes, and its DialogResult and
                        // selection fields are read afterwards.
                        win.ShowDialog();

                        // When DialogResult is null, nothing is reselected. The combo box stays on
                        // "+" and select_broker_acc stays "+".
                        if (win.DialogResult != null)
                        {
                            if (win.DialogResult == true)
                            {
                                if (!String.IsNullOrEmpty(win.select_broker_acc))
                                {
                                    int index = -1;
                                    // Entries are matched by Tag, so an account that is already
                                    // listed is selected rather than added a second time.
                                    foreach (var v in comboBox_account.Items)
                                    {
                                        ComboBoxItem cbi = v as ComboBoxItem;
                                        if (cbi != null && cbi.Tag.ToString() == win.select_broker_acc)
                                        {
                                            index = comboBox_account.Items.IndexOf(v);
                                            break;
                                        }
                                    }
                                    if (index < 0)
                                    {
                                        ComboBoxItem lbi = new ComboBoxItem();
                                        lbi.Content = win.select_account_name;
                                        lbi.Tag = win.select_broker_acc;
                                        // Count - 1 is the index of "+", so inserting there places
                                        // the new entry just before it. With ALL, A1 and + (Count
                                        // 3), the new entry goes to index 2.
                                        index = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(index, lbi);
                                        comboBox_account.SelectedIndex = index;
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = index;
                                    }
                                }
                                else
                                {
                                    // An empty account key from the picker is treated like a
                                    // cancel and returns to "ALL".
                                    comboBox_account.SelectedIndex = 0;
                                }
                            }
                            else
                            {
                                comboBox_account.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        // The product list is rebuilt: every entry but "ALL" is removed, then the
                        // symbols saved for this account are added, each shown by the name from
                        // product_key_name.txt when one exists.
                        listBox_product.SelectedIndex = -1;
                        // The loop runs over a ToList copy so entries can be removed from Items
                        // during it. Only the entry with an empty Tag, "ALL", is kept.
                        foreach (ListBoxItem lbi in listBox_product.Items.Cast<ListBoxItem>().ToList())
                        {
                            if (lbi.Tag.ToString() != "")
                            {
                                listBox_product.Items.Remove(lbi);
                            }
                        }
                        // Selecting index 0 fires listBox_product_SelectionChanged, which calls
                        // LoadSetting once; LoadSetting is called again below after the list has
                        // been rebuilt.
                        listBox_product.SelectedIndex = 0;

                        // When the account has no saved symbol list, only the "ALL" product entry
                        // remains.
                        if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            foreach (string s in TradeAccount.dict_tradeAlertSymbolList[select_broker_acc])
                            {
                                int index = -1;
                                foreach (ListBoxItem lbi in listBox_product.Items)
                                {
                                    // A symbol already present is not added twice, even if the
                                    // saved list contains duplicates.
                                    if (lbi.Tag.ToString() == s)
                                    {
                                        index = listBox_product.Items.IndexOf(lbi);
                                        break;
                                    }
                                }
                                if (index < 0)
                                {
                                    ListBoxItem lbi = new ListBoxItem();
                                    lbi.Content = s;
                                    // The display name comes from product_key_name.txt through
                                    // Common.dict_product_name, and the Tag always stays the raw
                                    // symbol.
                                    if (Common.dict_product_name.ContainsKey(s))
                                    {
                                        lbi.Content = Common.dict_product_name[s];
                                    }
                                    lbi.Tag = s;
                                    listBox_product.Items.Add(lbi);
                                }
                            }
                        }

                        LoadSetting();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Rebuilds the account entries between "ALL" and "+" from list_tradeAlertAccount. Each
        /// entry is inserted at index 1, so the accounts appear in reverse order. Blank names and
        /// accounts with no display name in dict_showName are left out.
        /// </summary>
        public void Reload()
        {
            // Accounts come from TradeAccount.list_tradeAlertAccount and names from
            // TradeAccount.dict_showName, both shared static state.
            try
            {
                // Setting -1 and then 0 makes SelectionChanged fire for "ALL" even when "ALL" was
                // already selected, so the product list and controls are refreshed.
                comboBox_account.SelectedIndex = -1;
                comboBox_account.SelectedIndex = 0;
                // The loop runs over a ToList copy so entries can be removed during it. Only the
                // "ALL" and "+" entries survive.
                foreach (ComboBoxItem cbi in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (cbi.Tag.ToString() != "ALL" && cbi.Tag.ToString() != "+")
                    {
                        comboBox_account.Items.Remove(cbi);
                    }
                }
                // The entries are removed after "ALL" has been selected, so no account entry is
                // selected while it is being removed.
                foreach (string broker_acc in TradeAccount.list_tradeAlertAccount)
                {
                    if (broker_acc.Trim() != "")
                    {
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Tag = broker_acc;
                        if (TradeAccount.dict_showName.ContainsKey(broker_acc))
                        {
                            cbi.Content = TradeAccount.dict_showName[broker_acc];
                            // Inserting at index 1 reverses the order. Accounts [A1, A2] give ALL,
                            // A2, A1, +.
                            comboBox_account.Items.Insert(1, cbi);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loaded runs Reload, so the account list shows the accounts saved at that moment.
        /// </summary>
        private void RiskSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }


        /// <summary>
        /// Closing only hides the window, so the same instance and its selection stay in use for
        /// the next time it is shown.
        /// </summary>
        private void RiskSettingWindow_Closing(object sender, CancelEventArgs e)
        {

            // Hide comes before the cancel, and the window stays open but invisible, ready to be
            // shown again.
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// 窗体控件模版中，获取窗体按钮事件
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Parts are found by name in the applied template. If a style lacks PART_Close or
            // PART_TITLEBAR, that button or drag is simply not wired.
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }

            // The title bar Border takes the left-button handler that lets the borderless window
            // be dragged.
            Border bdr_titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_titlebar != null)
            {
                bdr_titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// 鼠标左键按下拖动标题栏
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left mouse button is down, which holds inside this
            // MouseLeftButtonDown handler.
            this.DragMove();
        }

        /// <summary>
        /// The value handlers pass only a key. ConfirmChange reads the control's current Value
        /// itself, so the new value in e is not used.
        /// </summary>
        private void intUpDown_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ConfirmChange("TradeAlert_Interval");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_frequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ConfirmChange("TradeAlert_Frequency");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_trades_alert_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ConfirmChange("TradeAlert_TradesAlert");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_trades_block_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ConfirmChange("TradeAlert_TradesBlock");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_open_limit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ConfirmChange("TradeAlert_OpenLimit");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_oc_delay_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // This handler has no try/catch of its own; ConfirmChange catches and logs its own
            // exceptions.
            ConfirmChange("TradeAlert_OcDelayTime");
        }

        /// <summary>
        /// Opens the product picker modally. This window learns of a chosen product only through
        /// OnFrameworkMessageEx.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A single shared picker instance is reused when one exists. m_type 0 selects its
                // mode for this window.
                RiskSettingProductSelectWindow win = null;
                // RiskSettingProductSelectWindow.self is read here but not set here, so reuse
                // depends on the picker keeping it.
                if (RiskSettingProductSelectWindow.self == null)
                {
                    win = new RiskSettingProductSelectWindow();
                }
                else
                {
                    win = RiskSettingProductSelectWindow.self;
                }

                // The picker's mode and parent window are set on every open, because a reused
                // instance may carry values from a previous caller.
                win.m_type = 0;
                // Called with a Window, GetWindow returns that same window, so the picker's owner
                // and parent_win are this window.
                Window owner = Window.GetWindow(this);
                win.parent_win = owner;
                win.Owner = owner;
                win.ShowDialog();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the selected product, meaning its list entry, its items for this account and its
        /// entry in the symbol list, then selects the entry above it. The "ALL" entry (empty tag)
        /// cannot be removed.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The "ALL" entry has an empty tag, and returning here stops it from being
                // removed.
                if (select_symbol == "")
                {
                    return;
                }

                int index = 0;
                // The loop runs over a ToList copy so the matching entry can be removed during the
                // loop. If the symbol appears more than once, index comes from the last match.
                foreach (ListBoxItem lbi in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (lbi.Tag.ToString() == select_symbol)
                    {
                        // If the removed entry was at index 1, this gives 0, the "ALL" entry. The
                        // fallback below covers a result below 0.
                        index = listBox_product.Items.IndexOf(lbi) - 1;
                        listBox_product.Items.Remove(lbi);
                    }
                }

                // Items are deleted through the API while the dictionary lists are being
                // enumerated. If a delete call changes the same list, the foreach throws, and the
                // catch only logs it.
                if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                {
                    // Deletion is by symbol for the current account only. The same symbol under
                    // other accounts or under "ALL" keeps its items.
                    foreach (TCTradeAccountAPILib.TradeAlertItem ta in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                    {
                        if (ta.Symbol == select_symbol)
                        {
                            TradeAccount.self.DeleteTradeAlertItem(ta);
                        }
                    }
                }
                if (Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                {
                    foreach (TCTradeAdvAPILib.OrderSecurityItem ta in Setting.dict_orderSecurityItem[select_broker_acc])
                    {
                        if (ta.Symbol == select_symbol)
                        {
                            TradeAccount.self.DeleteOrderSecurity(ta);
                        }
                    }
                }

                // Removing the symbol from the saved list keeps the next rebuild of this account's
                // product list from bringing it back.
                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                {
                    if (TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Contains(select_symbol))
                    {
                        TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Remove(select_symbol);
                    }
                }

                // Setting SelectedIndex fires the product SelectionChanged handler, which sets
                // select_symbol to the entry above and reloads its settings.
                if (index >= 0)
                {
                    listBox_product.SelectedIndex = index;
                }
                else
                {
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Message data arrives as "symbol,display name". An existing entry is selected, otherwise
        /// a new entry is added and selected. The new selection triggers LoadSetting, which writes
        /// the settings for the new product through ConfirmChange.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Messages for other groups fall through untouched, and any exception here is only
            // logged.
            try
            {
                // Group.ToString throws on a null Group, and the catch only logs it.
                if (Group.ToString() == "APPM_AddRiskProduct")
                {
                    // Data "AB,Alpha" gives tag AB and content Alpha. "AB,Al,pha" shows only "Al".
                    // Data with no comma makes arr[1] throw when the entry is new.
                    string[] arr = MsgData.ToString().Split(',');

                    // An existing entry is found by Tag, so a product already in the list is
                    // selected rather than added again.
                    int index = -1;
                    foreach (ListBoxItem lbi in listBox_product.Items)
                    {
                        if (lbi.Tag.ToString() == arr[0])
                        {
                            index = listBox_product.Items.IndexOf(lbi);
                            break;
                        }
                    }
                    // Reselecting the index that is already selected raises no SelectionChanged,
                    // so no reload happens.
                    if (index >= 0)
                    {
                        listBox_product.SelectedIndex = index;
                    }
                    else
                    {
                        // The symbol enters the saved symbol list only later, when LoadSetting's
                        // ConfirmChange calls run for the new selection.
                        ListBoxItem lbi = new ListBoxItem();
                        lbi.Content = arr[1];
                        lbi.Tag = arr[0];
                        listBox_product.Items.Add(lbi);
                        listBox_product.SelectedItem = lbi;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape hides the window the same way the close button does, keeping its selection
            // for the next show.
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
