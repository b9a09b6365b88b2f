/*
 * Dialog for choosing one quote source from a group and logging in to it with an account and
 * password. On Loaded it adds one combobox item per entry in the group's dict_quoteListItem, tags
 * each item with its QuoteListItemEX, and selects the first one. The selection handler then copies
 * that entry's login id, shows or hides the credential fields by needpassword, and mirrors
 * isDefault into the checkbox. OK sends the entered values to QuoteAccountAPI.LoginEX with the
 * selected quoteid and a 0/1 default flag, and Cancel closes with DialogResult false. Each handler
 * logs its exceptions and does not rethrow them.
 */
using System;
using System.Windows;
using I4Framework;
using I4Framework.Define;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    public partial class QuoteLoginWindowEX : Window
    {
        public string brokerID = "";
        /// <summary>
        /// Public so the caller can read what was entered after the dialog closes.
        /// </summary>
        public string account = "";
        public string password = "";
        private QuoteListGroupItemEX groupItem;
        /// <summary>
        /// Entry behind the current combobox choice; null until an item tagged with a
        /// QuoteListItemEX is selected.
        /// </summary>
        private QuoteListItemEX select_quoteItem;
        public QuoteLoginWindowEX(QuoteListGroupItemEX item)
        {
            InitializeComponent();

            groupItem = item;
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            border.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(border_MouseLeftButtonDown);
            combobox_server.SelectionChanged += new SelectionChangedEventHandler(combobox_server_SelectionChanged);
            this.Loaded += new RoutedEventHandler(QuoteLoginWindowEX_Loaded);
        }

        private void combobox_server_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = combobox_server.SelectedItem as ComboBoxItem;
                // An item with no tag, or a tag of another type, leaves the previous entry and the
                // field states unchanged.
                if (item != null&&item.Tag!=null)
                {
                    select_quoteItem = item.Tag as QuoteListItemEX;
                    if (select_quoteItem != null)
                    {
                        text_id.Text = select_quoteItem.loginid;
                        // With needpassword 0, the id and password boxes collapse, but OK still
                        // reads them, so the copied loginid and any earlier typed password are
                        // still sent.
                        if (select_quoteItem.needpassword == 1)
                        {
                            text_password.IsEnabled = true;
                            text4.Visibility = Visibility.Visible;
                            text5.Visibility = Visibility.Visible;
                            text_id.Visibility = Visibility.Visible;
                            text_password.Visibility = Visibility.Visible;

                        }
                        else
                        {
                            text_password.IsEnabled = false;

                            text4.Visibility = Visibility.Collapsed;
                            text5.Visibility = Visibility.Collapsed;
                            text_id.Visibility = Visibility.Collapsed;
                            text_password.Visibility = Visibility.Collapsed;
                        }
                        // Only the value 1 ticks the box; every other value clears it.
                        if (select_quoteItem.isDefault == 1)
                        {
                            this.checkbox_default.IsChecked = true;
                        }
                        else
                        {
                            this.checkbox_default.IsChecked = false;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteLoginWindowEX_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (groupItem != null)
                {
                    // Combobox order follows the dictionary's enumeration order.
                    foreach (QuoteListItemEX item in groupItem.dict_quoteListItem.Values)
                    {
                        ComboBoxItem i = new ComboBoxItem();
                        i.Content = item.quotename;
                        i.Tag = item;
                        combobox_server.Items.Add(i);
                    }
                    if (combobox_server.Items.Count > 0)
                    {
                        // Moving from no selection to index 0 raises SelectionChanged, so the
                        // first entry's id and field states are shown before the user does
                        // anything.
                        combobox_server.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this,ex.Message+Environment.NewLine+ex.StackTrace);
            }
        }

        private void border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging the border, which is needed because the
            // call is made while the left button is down.
            this.DragMove();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog and makes ShowDialog return false.
            this.DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                account = this.text_id.Text;
                password = this.text_password.Password;
                int isDefault = 0;
                // IsChecked is a nullable bool, so an unchecked or indeterminate box both give 0.
                if (this.checkbox_default.IsChecked == true)
                {
                    isDefault = 1;
                }
                // If nothing was selected, select_quoteItem is null, reading quoteid throws, and
                // the catch logs it without calling LoginEX.
                Func.SystemLogger(Define.LogStatus.INFO, this, "QuoteAccountAPI.LoginEX QuoteID=" + this.select_quoteItem.quoteid);
                MainContent.QuoteAccountAPI.LoginEX(this.select_quoteItem.quoteid, account, password, isDefault);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // This runs after the try/catch, so the dialog reports true even when the login call
            // threw.
            this.DialogResult = true;
        }


    }
}
