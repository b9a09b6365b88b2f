/*
 * Edits per-account, per-product order settings for one of two modes and keeps them in an INI
 * file, where each section is an account tag, each key a product symbol and each value a string
 * such as "ENABLE:1,TYPE:0,QTY:10". Choosing an account rebuilds the product list from the
 * in-memory copy of that file, and choosing a product fills the edit controls. Each edit is
 * written to disk at once by ConfirmChange, which then rereads the files. Loading code detaches
 * the edit handlers while it fills the controls, so that loading never writes back. New products
 * arrive as framework messages and new accounts come from a picker dialog; both are saved right
 * away with the default values from a separate *_default.ini file.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for SlicedSettingWindow.xaml
    /// </summary>
    public partial class SlicedSettingWindow : Window
    {
        /// <summary>
        /// Only the value 2 switches to the Iceberg file names and adds RATIO; any other value uses
        /// the SlicedSetting files, and values other than 1 or 2 register no message and leave the
        /// title as it is.
        /// </summary>
        private int m_type; //1:Sliced order, 2:Iceberg order

        /// <summary>
        /// Tag of the selected product item; "" means nothing is chosen yet, and "ALL" is the row
        /// that covers every product of the account.
        /// </summary>
        private string select_symbol = "";
        /// <summary>
        /// Tag of the selected account item; "+" is the entry that opens the add-account dialog
        /// instead of naming an account.
        /// </summary>
        private string select_broker_acc = "";
        /// <summary>
        /// Mirror of the main INI file: section (account tag) to key (product symbol) to raw value
        /// string; ReadINI only adds or overwrites sections, so removals must also be made here
        /// directly.
        /// </summary>
        private Dictionary<string, Dictionary<string,string>> dict_acc_setting = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Same shape, read from the *_default.ini file; only the ["ALL"]["ALL"] entry is used, by
        /// LoadDefaultSetting.
        /// </summary>
        private Dictionary<string, Dictionary<string,string>> dict_acc_setting_default = new Dictionary<string, Dictionary<string, string>>();
        public SlicedSettingWindow(int type)
        {
            InitializeComponent();

            m_type = type;
            Icon = I4Framework.Prop.MainWindow.Icon;

            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow") as Style;

            // Called here so the template's close button and title bar get their handlers; each
            // part is hooked only if GetTemplateChild finds it.
            OnApplyTemplate();
            // Closing is cancelled and the window is only hidden, so the same instance and its
            // loaded dictionaries stay in use.
            Closing += SlicedSettingWindow_Closing;
            Loaded += SlicedSettingWindow_Loaded;
            btn_delete.Click += btn_delete_Click;
            listBox_product.SelectionChanged += listBox_product_SelectionChanged;
            comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
            checkBox_enable.Click += CheckBox_enable_Click;
            intUpDown_qty.ValueChanged += IntUpDown_qty_ValueChanged;
            intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;
            combobox_type.SelectionChanged += Combobox_type_SelectionChanged;

            // The group name must match the one OnFrameworkMessageEx checks, so that product-add
            // messages for this mode reach this window.
            if (m_type == 1)
                Func.RegisterMessage(this, "APPM_AddSlicedProduct");
            else if (m_type == 2)
                Func.RegisterMessage(this, "APPM_AddIcebergProduct");


            // The product name map is filled before any product list is built, because the account
            // handler uses it for display text.
            ReadProductKeyName();
            try
            {
                // Extra styling for one theme variant; the empty catch keeps a missing style
                // resource from stopping construction.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);

                    btn_add.Style = Func.GetResource("BlueButtonSquare") as Style;
                    btn_remove.Style = Func.GetResource("RedButtonSquare") as Style;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Sets the title for the mode, then Reload builds the account list; for mode 1 stackPanel2
        /// is hidden, and only mode 2 writes RATIO.
        /// </summary>
        private void SlicedSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 1)
                {
                    Title = Func.GetResource("APPM.k3202.16", "Sliced Order Setting").ToString() + " - " + Func.GetResource("APPM.k3202.16.1","Sliced").ToString();
                    stackPanel2.Visibility = Visibility.Collapsed;
                }
                else if (m_type == 2)
                {
                    Title = Func.GetResource("APPM.k3202.16", "Sliced Order Setting").ToString() + " - " + Func.GetResource("APPM.k3202.16.2", "Sliced").ToString();
                }

                this.Reload();
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Cancelling the close keeps the window object alive; only the finalizer unregisters the
        /// message groups.
        /// </summary>
        private void SlicedSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }
        /// <summary>
        /// This handler and the three below save each control change at once; LoadSetting and
        /// LoadDefaultSetting take them off while they set the controls.
        /// </summary>
        private void Combobox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ConfirmChange();
        }
        private void IntUpDown_ratio_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.ConfirmChange();
        }
        private void IntUpDown_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.ConfirmChange();
        }
        private void CheckBox_enable_Click(object sender, RoutedEventArgs e)
        {
            this.ConfirmChange();
        }
        /// <summary>
        /// Reads product_key_name.txt from the parent of the users root folder, one "symbol;name"
        /// per line, into the shared name map; a later duplicate symbol overwrites an earlier one.
        /// </summary>
        private void ReadProductKeyName()
        {
            try
            {
                // The map is cleared first, so entries from a file that has since been removed do
                // not linger.
                Common.dict_product_name.Clear();
                var dir_info = new System.IO.DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
                string path = dir_info.Parent.FullName + @"\" + "product_key_name.txt";
                if (System.IO.File.Exists(path))
                {
                    System.IO.StreamReader file = new System.IO.StreamReader(path);
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        // "ABC;Name A" maps ABC to "Name A"; parts after a second ';' are ignored,
                        // and a line without ';' throws, which is logged and ends reading at that
                        // line.
                        var str_arr = line.Split(new char[] { ';' });

                        Common.dict_product_name[str_arr[0]] = str_arr[1];
                    }
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Tracks the chosen product and shows its stored setting.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selection is null while the list is cleared or rebuilt, so nothing is loaded
                // then.
                if (listBox_product.SelectedItem == null)
                    return;

                ListBoxItem select_item = listBox_product.SelectedItem as ListBoxItem;

                // An item with no Tag leaves select_symbol at its previous value.
                if (select_item != null && select_item.Tag != null)
                {
                    select_symbol = select_item.Tag.ToString();
                }

                LoadSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Unregisters both groups whatever the mode, since only one of them was registered.
        /// </summary>
        ~SlicedSettingWindow()
        {
            Func.UnRegisterMessage(this, "APPM_AddSlicedProduct");
            Func.UnRegisterMessage(this, "APPM_AddIcebergProduct");
        }
        /// <summary>
        /// Deletes the whole section of the selected account from the INI file and from the
        /// dictionary, then removes its item and selects the first item.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object select_item = comboBox_account.SelectedItem;
                ComboBoxItem item = select_item as ComboBoxItem;

                if (item != null)
                {
                    string acc_broker = item.Tag.ToString();
                    string ini_path = I4Framework.Prop.AppRootPath + @"SlicedSetting.ini";
                    if (m_type == 2)
                        ini_path = I4Framework.Prop.AppRootPath + @"IcebergSetting.ini";

                    // WritePrivateProfileString with a null key removes the entire section.
                    Common.WritePrivateProfileString(acc_broker, null, null, ini_path);

                    if (dict_acc_setting.ContainsKey(acc_broker))
                    {
                        dict_acc_setting.Remove(acc_broker);
                    }

                    comboBox_account.Items.Remove(select_item);
                    // Setting the index raises the account handler again, which rebuilds the
                    // product list for the newly chosen account.
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hide();
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Writes the controls' current values for the selected account and product. Example in
        /// mode 2: checked, type index 1, quantity 100, ratio 20 gives
        /// "ENABLE:1,TYPE:1,QTY:100,RATIO:20".
        /// </summary>
        private void ConfirmChange()
        {
            try
            {
                // With no account or no product selected there is no section or key to write, so
                // nothing is saved.
                if (select_broker_acc == "" || select_symbol == "")
                    return;

                var ini_path = I4Framework.Prop.AppRootPath + @"SlicedSetting.ini";
                if (m_type == 2)
                    ini_path = I4Framework.Prop.AppRootPath + @"IcebergSetting.ini";

                string value = "";

                if (checkBox_enable.IsChecked == true)
                    value += "ENABLE:1";
                else
                    value += "ENABLE:0";

                // No type selected gives "TYPE:-1"; an empty up-down gives "QTY:", which reads
                // back as 0.
                value += ",TYPE:" + combobox_type.SelectedIndex;
                value += ",QTY:" + intUpDown_qty.Value;

                if (m_type == 2)
                    value += ",RATIO:" + intUpDown_ratio.Value;

                Common.WritePrivateProfileString(select_broker_acc, select_symbol, value, ini_path);

                // Both files are reread so the dictionaries match the disk after the write.
                ReadDefaultINI(); //修改後讀取
                ReadINI();
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Fills the controls from the ["ALL"]["ALL"] entry of the defaults file; without that
        /// entry the controls keep their current values, and the ConfirmChange that follows saves
        /// those instead.
        /// </summary>
        private void LoadDefaultSetting()
        {
            try
            {
                ReadDefaultINI();

                checkBox_enable.Click -= CheckBox_enable_Click;
                intUpDown_qty.ValueChanged -= IntUpDown_qty_ValueChanged;
                intUpDown_ratio.ValueChanged -= IntUpDown_ratio_ValueChanged;
                combobox_type.SelectionChanged -= Combobox_type_SelectionChanged;

                if (dict_acc_setting_default.ContainsKey("ALL") && dict_acc_setting_default["ALL"].ContainsKey("ALL"))
                {
                    foreach (var pair_arr in dict_acc_setting_default["ALL"]["ALL"].Split(new char[] { ',' }))
                    {
                        string[] arr = pair_arr.Split(new char[] { ':' });
                        string key = arr[0];
                        string value = arr[1];

                        int recsize = 0;
                        // A value that is not a number parses to 0; ENABLE is compared as text, so
                        // only "1" checks the box.
                        int.TryParse(value, out recsize);

                        switch (key)
                        {
                            case "ENABLE":
                                checkBox_enable.IsChecked = (value == "1" ? true : false);
                                break;
                            case "TYPE":
                                combobox_type.SelectedIndex = recsize;
                                break;
                            case "QTY":
                                intUpDown_qty.Value = recsize;
                                break;
                            case "RATIO":
                                intUpDown_ratio.Value = recsize;
                                break;
                            default:
                                break;
                        }
                    }
                }

                checkBox_enable.Click += CheckBox_enable_Click;
                intUpDown_qty.ValueChanged += IntUpDown_qty_ValueChanged;
                intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;
                combobox_type.SelectionChanged += Combobox_type_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Shows the stored setting for the selected account and product and sets which buttons
        /// apply.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                checkBox_enable.Click -= CheckBox_enable_Click;
                intUpDown_qty.ValueChanged -= IntUpDown_qty_ValueChanged;
                intUpDown_ratio.ValueChanged -= IntUpDown_ratio_ValueChanged;
                combobox_type.SelectionChanged -= Combobox_type_SelectionChanged;

                // The "ALL" account hides the button row, and the "ALL" product cannot be removed.
                if (select_broker_acc == "ALL")
                    grid_buttons.Visibility = Visibility.Collapsed;
                else
                    grid_buttons.Visibility = Visibility.Visible;

                if (select_symbol == "ALL")
                    btn_remove.IsEnabled = false;
                else
                    btn_remove.IsEnabled = true;

                // With no stored entry for the pair, the controls keep whatever values they had
                // before.
                if (dict_acc_setting.ContainsKey(select_broker_acc) && dict_acc_setting[select_broker_acc].ContainsKey(select_symbol))
                {
                    foreach (var pair_arr in dict_acc_setting[select_broker_acc][select_symbol].Split(new char[] { ',' }))
                    {
                        string[] arr = pair_arr.Split(new char[] { ':' });
                        string key = arr[0];
                        string value = arr[1];

                        int recsize = 0;
                        int.TryParse(value, out recsize);

                        switch (key)
                        {
                            case "ENABLE":
                                checkBox_enable.IsChecked = (value == "1" ? true : false);
                                break;
                            case "TYPE":
                                combobox_type.SelectedIndex = recsize;
                                break;
                            case "QTY":
                                intUpDown_qty.Value = recsize;
                                break;
                            case "RATIO":
                                intUpDown_ratio.Value = recsize;
                                break;
                            default:
                                break;
                        }
                    }
                }

                checkBox_enable.Click += CheckBox_enable_Click;
                intUpDown_qty.ValueChanged += IntUpDown_qty_ValueChanged;
                intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;
                combobox_type.SelectionChanged += Combobox_type_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Either opens the add-account dialog for "+" or rebuilds the product list for the chosen
        /// account.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_account.SelectedItem == null)
                    return;

                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem broker_select = comboBox_account.SelectedItem as ComboBoxItem;
                    if (broker_select != null && broker_select.Tag != null)
                    {
                        select_broker_acc = broker_select.Tag.ToString();
                    }

                    // The "+" entry is a command, not an account, so it leads to the picker
                    // dialog.
                    if (select_broker_acc == "+")
                    {
                        SystemManager.SelectTradeAlertAccountWindow twindow = new SystemManager.SelectTradeAlertAccountWindow();
                        twindow.Owner = this;
                        twindow.ShowDialog();

                        if (twindow.DialogResult.HasValue)
                        {
                            if (twindow.DialogResult.Value == true)
                            {
                                if (!string.IsNullOrEmpty(twindow.select_broker_acc))
                                {

                                    int last_index = -1;
                                    //由新增視窗過去
                                    foreach (object n in comboBox_account.Items)
                                    {
                                        ComboBoxItem combobox_item = n as ComboBoxItem;
                                        if (combobox_item != null && combobox_item.Tag.ToString() == twindow.select_broker_acc)
                                        {
                                            last_index = comboBox_account.Items.IndexOf(n);
                                            break;
                                        }
                                    }

                                    // A new account is inserted before the last item. Setting
                                    // SelectedIndex raises this handler again at once, which
                                    // rebuilds the products and selects index 0. The defaults are
                                    // then saved for whatever product that selection set.
                                    if (last_index < 0)
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Content = twindow.select_account_name;
                                        item.Tag = twindow.select_broker_acc;

                                        last_index = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(last_index, item);
                                        comboBox_account.SelectedIndex = last_index;

                                        //讀取帳號預設
                                        this.LoadDefaultSetting();
                                        //儲存
                                        this.ConfirmChange();
                                    }
                                    else
                                        comboBox_account.SelectedIndex = last_index;
                                }
                                else
                                    comboBox_account.SelectedIndex = 0;
                            }
                            else
                                comboBox_account.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // Clearing the selection first lets the handler above return early while
                        // items are removed.
                        listBox_product.SelectedIndex = -1;

                        foreach (ListBoxItem item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                        {
                            // Only rows tagged "ALL" are kept; every product row is rebuilt from
                            // the dictionary.
                            if (item.Tag.ToString() != "ALL")
                                listBox_product.Items.Remove(item);
                        }

                        // Selecting index 0 here runs the product handler, which sets
                        // select_symbol before the rows are added.
                        listBox_product.SelectedIndex = 0;

                        if (dict_acc_setting.ContainsKey(select_broker_acc))
                        {
                            foreach (var n in dict_acc_setting[select_broker_acc].Keys.ToList())
                            {
                                if (n != "ALL")
                                {
                                    ListBoxItem nitem = new ListBoxItem();
                                    nitem.Content = n;
                                    // The display name comes from the product name map when there
                                    // is one, otherwise the symbol itself is shown.
                                    if (Common.dict_product_name.ContainsKey(n))
                                    {
                                        nitem.Content = Common.dict_product_name[n];
                                    }
                                    nitem.Tag = n;
                                    listBox_product.Items.Add(nitem);
                                }
                            }
                        }

                        LoadSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }
        /// <summary>
        /// Loads every section of the defaults file into dict_acc_setting_default, splitting each
        /// "key=value" entry at '='.
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                var ini_path = I4Framework.Prop.AppRootPath + @"SlicedSetting_default.ini";
                if (m_type == 2)
                    ini_path = I4Framework.Prop.AppRootPath + @"IcebergSetting_default.ini";

                if (System.IO.File.Exists(ini_path))
                {
                    //讀取
                    foreach (var n in Common.ReadSections(ini_path))
                    {
                        var sect = new Dictionary<string, string>();
                        foreach (var n2 in Common.ReadKeyValuePairs(n, ini_path))
                        {
                            // Values that ConfirmChange writes contain no '='; a value with a
                            // further '=' keeps only its part up to that sign.
                            string[] key_value = n2.Split(new char[] { '=' });
                            string key = key_value[0];
                            string value = key_value[1];

                            sect[key] = value;
                        }
                        dict_acc_setting_default[n] = sect;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same loading as ReadDefaultINI, for the main file of the mode into dict_acc_setting.
        /// </summary>
        private void ReadINI()
        {
            try
            {
                var ini_path = I4Framework.Prop.AppRootPath + @"SlicedSetting.ini";
                if (m_type == 2)
                    ini_path = I4Framework.Prop.AppRootPath + @"IcebergSetting.ini";

                // A missing file leaves the dictionary as it is.
                if (System.IO.File.Exists(ini_path))
                {
                    //讀取
                    foreach (var n in Common.ReadSections(ini_path))
                    {
                        var sect = new Dictionary<string, string>();
                        foreach (var n2 in Common.ReadKeyValuePairs(n, ini_path))
                        {
                            string[] key_value = n2.Split(new char[] { '=' });
                            string key = key_value[0];
                            string value = key_value[1];

                            sect[key] = value;
                        }
                        dict_acc_setting[n] = sect;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the account list from the main INI file, keeping only the items tagged "ALL"
        /// and "+".
        /// </summary>
        public void Reload()
        {
            try
            {
                // Clearing the selection first makes the account handler return early while items
                // are removed.
                comboBox_account.SelectedIndex = -1;
                foreach (ComboBoxItem n in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (n.Tag.ToString() != "ALL" && n.Tag.ToString() != "+")
                        comboBox_account.Items.Remove(n);
                }
                this.ReadINI();

                foreach (var n in dict_acc_setting.Keys.ToList())
                {
                    // The "ALL" section already has its own fixed item.
                    if (n == "ALL")
                        continue;

                    ComboBoxItem item = new ComboBoxItem();
                    item.Tag = n;

                    // Uses the account's show name when one is known, else the raw section name.
                    if (SystemManager.TradeAccount.dict_showName.ContainsKey(n))
                        item.Content = SystemManager.TradeAccount.dict_showName[n];
                    else
                        item.Content = n;

                    // Each account goes in at index 1, so accounts appear in reverse dictionary
                    // order after the first item.
                    comboBox_account.Items.Insert(
                        1, item);
                }

                // Selecting index 0 runs the account handler, which fills the product list.
                comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Hooks the custom template's close button and title bar; the window has its own title
        /// bar, so dragging and closing are wired here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
                btn_close.Click += btn_close_Click;

            Border bdr_title = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_title != null)
                bdr_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }
        /// <summary>
        /// Hides the window instead of closing it, like the Closing handler.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
        /// <summary>
        /// The window has its own title bar, so DragMove is called here to let the user move it.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// Opens the product picker modally, reusing its existing instance when self is set; the
        /// picked product arrives later through OnFrameworkMessageEx.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SystemManager.RiskSettingProductSelectWindow twindow = null;
                if (SystemManager.RiskSettingProductSelectWindow.self == null)
                    twindow = new SystemManager.RiskSettingProductSelectWindow();
                else
                    twindow = SystemManager.RiskSettingProductSelectWindow.self;

                // The picker gets the mode so it can match this window's mode.
                twindow.m_type = this.m_type;

                Window parent_win = Window.GetWindow(this);
                twindow.parent_win = parent_win;
                twindow.Owner = parent_win;
                twindow.ShowDialog();
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Removes the selected product from the list, the INI file and the dictionary, then
        /// selects the row above it.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The "ALL" row and an empty selection cannot be removed.
                if (select_symbol == "" || select_symbol == "ALL")
                    return;

                int last_index = 0;

                foreach (ListBoxItem n in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (n.Tag.ToString() == select_symbol)
                    {
                        // Example: removing the row at index 3 then selects index 2; removing
                        // index 0 gives -1, which falls back to index 0.
                        last_index = listBox_product.Items.IndexOf(n) - 1;
                        listBox_product.Items.Remove(n);
                    }
                }

                var ini_path = I4Framework.Prop.AppRootPath + @"SlicedSetting.ini";
                if (m_type == 2)
                    ini_path = I4Framework.Prop.AppRootPath + @"IcebergSetting.ini";

                // A null value with a key deletes only that key from the account's section.
                Common.WritePrivateProfileString(select_broker_acc, select_symbol, null, ini_path);

                if (dict_acc_setting.ContainsKey(select_broker_acc) && dict_acc_setting[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting[select_broker_acc].Remove(select_symbol);
                }

                if (last_index >= 0)
                    listBox_product.SelectedIndex = last_index;
                else
                    listBox_product.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles a "symbol,name" message: adds the product to the list if it is not there,
        /// selects it, then saves default values for it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddSlicedProduct" || Group.ToString() == "APPM_AddIcebergProduct")
                {
                    // info[0] is the symbol used as the key and tag, and info[1] is the text
                    // shown.
                    string[] info = MsgData.ToString().Split(new char[] { ',' });
                    int last_index = -1;
                    foreach (ListBoxItem n in listBox_product.Items)
                    {
                        if (n.Tag.ToString() == info[0])
                        {
                            last_index = listBox_product.Items.IndexOf(n);
                            break;
                        }
                    }

                    // Selecting an existing product first loads its stored setting, but
                    // LoadDefaultSetting and ConfirmChange below then overwrite it with the
                    // defaults.
                    if (last_index >= 0)
                        listBox_product.SelectedIndex = last_index;
                    else
                    {
                        ListBoxItem item = new ListBoxItem();
                        item.Content = info[1];
                        item.Tag = info[0];
                        listBox_product.Items.Add(item);

                        listBox_product.SelectedItem = item;
                    }

                    this.LoadDefaultSetting();
                    // Nothing is saved if no account is selected.
                    this.ConfirmChange();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape hides the window, the same as the close button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
