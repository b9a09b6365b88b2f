/*
 * Shows one quote-service group as a table and, for the "Greeks" group, controls the Greeks
 * computing engine. One shared page instance is kept in the static self. The header control sets
 * group before placing the page, and each Loaded event then sets up the grid columns for that
 * group, rebuilds the rows from QuoteAccountEX.dict_quoteHeader and reads the engine status. Row
 * buttons open modal login or setting windows for the row's group item, and the back controls put
 * MainContent.page4 back into whichever host the current window mode uses. quoteTableItem is the
 * row model, and its derived texts follow Status and MemoCode through change notifications.
 */
using I4Framework;
using I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteInfoPageEX.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteInfoPageEX : UserControl
    {
        /// <summary>
        /// Shared instance, set by the constructor, so the last page built is the one other
        /// controls reach through it.
        /// </summary>
        public static QuoteInfoPageEX self;

        /// <summary>
        /// Group key shown by this page; QuoteListHeader assigns it before showing the page, and
        /// the value "Greeks" switches the layout in UserControl_Loaded.
        /// </summary>
        public string group = "";

        /// <summary>
        /// Last value read from QuoteAdvAPI.GreekEngineStatus; the values 0 and 1 decide which
        /// engine button is visible.
        /// </summary>
        public int GreekEngineStatus=0;

        public string greeksID = "";

        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor, so Clear and Add in
        /// UpdateAccountInfo update the grid directly.
        /// </summary>
        public ObservableCollection<quoteTableItem> tableItems = new ObservableCollection<quoteTableItem>();

        public QuoteInfoPageEX()
        {
            InitializeComponent();

            self = this;

            dataGrid_account.ItemsSource = tableItems;

            // In these window modes the page shows its own title and back image instead of the
            // group box, and the first grid row shrinks to fit its content.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2"  || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Hidden;

                scrollViewer.Margin = new Thickness(0);
                text_title.Visibility = Visibility.Visible;
                image_back.Visibility = Visibility.Visible;
                btn_back.Margin = new Thickness(0,12,20,-10);

                grid.RowDefinitions[0].Height = new GridLength(1,GridUnitType.Auto);
            }

            // The mode "4" layout lets row 3 take the remaining height and sizes row 4 to its
            // content.
            if (MainContent.MainWindowPostfix == "4")
            {
                grid.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Star);
                grid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Auto);
            }

            image_back.MouseLeftButtonUp += image_back_MouseLeftButtonUp;

            btn_back.Click += btn_back_Click;
            btn_enableGreeks.Click += btn_enableGreeks_Click;
            btn_disableGreeks.Click += btn_disableGreeks_Click;
            btn_settingGreeks.Click += btn_settingGreeks_Click;


            // The dark theme uses the white back-arrow image so it stays visible.
            if (MainContent.AppExtendedResources == "Dark")
            {
                image_back.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/previous_page_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
            }
        }

        /// <summary>
        /// Opens the Greeks settings window with an empty name, so it is not tied to any row, as a
        /// modal dialog owned by the main window; any failure is logged.
        /// </summary>
        private void btn_settingGreeks_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                object tag = button.Tag;

                GreeksSettingWindow GreeksSettingWin = new GreeksSettingWindow("");
                GreeksSettingWin.Owner = App.Current.MainWindow;
                GreeksSettingWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Starts the engine through the shared QuoteAccountEX instance, then reads the status
        /// again so the enable and disable buttons swap.
        /// </summary>
        private void btn_enableGreeks_Click(object sender, RoutedEventArgs e)
        {
            QuoteAccountEX.self.StartGreeksEngine();
            GetGreeksStatus();
        }

        /// <summary>
        /// Works like enabling, but stops the engine before refreshing the buttons.
        /// </summary>
        private void btn_disableGreeks_Click(object sender, RoutedEventArgs e)
        {
            QuoteAccountEX.self.StopGreeksEngine();
            GetGreeksStatus();
        }

        private void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();

        }

        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        /// <summary>
        /// Returns to MainContent.page4 in the host that matches the window mode, checked in the
        /// same order QuoteListHeader uses to show this page: the quote window's border in mode
        /// "4", the SystemSettingPage context for NewAppManager "1" or "2", and otherwise the main
        /// content area.
        /// </summary>
        void GoPreviousPage()
        {
            try
            {
             
                if (MainContent.MainWindowPostfix == "4")
                {
                    MainContent.quoteWin.border.Child = MainContent.page4;
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = MainContent.page4;
                }
                else
                {
                    MainContent.self.Context.Content = MainContent.page4;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            GoPreviousPage();
        }

        /// <summary>
        /// Runs whenever the page enters the visual tree, so reusing the shared instance with a new
        /// group applies the column setup again each time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // In these modes the main window's back button takes the place of this page's own
                // one.
                if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    btn_back.Visibility = Visibility.Hidden;

                    MainContent.self.EnableBackButton(true);
                }

                // In the Greeks layout only column 2 (renamed) and column 5 stay visible, plus the
                // engine control panel; the other layout shows columns 0, 2, 3 and 4 and hides the
                // panel. Columns are addressed by index, so reordering them in XAML changes what
                // gets hidden.
                if (this.group == "Greeks")
                {
                    dataGrid_account.Columns[0].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[1].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[2].Header = Func.GetResource("APPM.k2418", "Greeks Computing Service").ToString();
                    dataGrid_account.Columns[3].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[4].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[5].Visibility = Visibility.Visible;

                    stackPanel_greeks.Visibility = Visibility.Visible;
                }
                else
                {
                    dataGrid_account.Columns[0].Visibility = Visibility.Visible;
                    dataGrid_account.Columns[1].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[2].Header = Func.GetResource("APPM.k2404", "Quote Service").ToString();
                    dataGrid_account.Columns[3].Visibility = Visibility.Visible;
                    dataGrid_account.Columns[4].Visibility = Visibility.Visible;
                    dataGrid_account.Columns[5].Visibility = Visibility.Hidden;


                    stackPanel_greeks.Visibility = Visibility.Hidden;
                }

                // The rows are rebuilt first, then the engine buttons are synced.
                UpdateAccountInfo();
                GetGreeksStatus();
            }

            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }

        /// <summary>
        /// Queries the engine state and shows only the button for the opposite action: status 0
        /// shows Enable and 1 shows Disable. Any other value leaves both buttons as they were.
        /// </summary>
        void GetGreeksStatus()
        {
            try
            {
                GreekEngineStatus = MainContent.QuoteAdvAPI.GreekEngineStatus();

                Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAdvAPI.GreekEngineStatus = " + GreekEngineStatus);

                if (GreekEngineStatus == 0)
                {
                    btn_enableGreeks.Visibility = Visibility.Visible;
                    btn_disableGreeks.Visibility = Visibility.Hidden;
                }
                else if (GreekEngineStatus == 1)
                {
                    btn_enableGreeks.Visibility = Visibility.Hidden;
                    btn_disableGreeks.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the table for the current group, one row per broker group under
        /// QuoteAccountEX.dict_quoteHeader[group]; a group missing from that dictionary leaves the
        /// table empty.
        /// </summary>
        public void UpdateAccountInfo()
        {
            try
            {
                
                    
                // The header reads as the localized section name, " > ", and the raw group key;
                // the title text copies it for the modes where the group box is hidden.
                groupBox.Header = Func.GetResource("SM.k002", "").ToString() + " > " + group;
                text_title.Text = groupBox.Header.ToString();

                tableItems.Clear();


                if (QuoteAccountEX.dict_quoteHeader.ContainsKey(group))
                {
                    foreach (QuoteListGroupItemEX item in QuoteAccountEX.dict_quoteHeader[group].dict_quoteListGroupItem.Values)
                    {
                        int isDefault = 0;
                        int isBackup = 0;
                        int status = 0;
                        int memoCode = 0;
                        string greeksID = "";

                        // Row values come from the first item with status 1. If none is connected
                        // they come from the last item enumerated, and a group with no items gives
                        // zeros and an empty ID. For example, items with status 0, 1, 0 give the
                        // second item's values.
                        foreach (QuoteListItemEX itemex in item.dict_quoteListItem.Values)
                        {
                            isDefault = itemex.isDefault;
                            isBackup = itemex.isBackup;
                            status = itemex.status;
                            memoCode = itemex.memoCode;
                            greeksID = itemex.greeksID;

                            if (status == 1)
                            {
                                break;
                            }
                        }

                        // The broker group name becomes QuoteName, and the group item is kept on
                        // the row for the row buttons; both remarks start empty.
                        tableItems.Add(new quoteTableItem(isBackup, isDefault, item.brokerGroupName, "", status, "",memoCode,item, greeksID));
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        void DoLogInOut()
        {
        }

        /// <summary>
        /// Opens the modal login window for the group item carried in the button's Tag; nothing
        /// happens when there is no Tag.
        /// </summary>
        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                if (button != null)
                {
                    if (button.Tag != null)
                    {
                        QuoteListGroupItemEX item = button.Tag as QuoteListGroupItemEX;

                        QuoteLoginWindowEX QuoteLoginWin = new QuoteLoginWindowEX(item);

                        // In mode "4" the dialog is owned by the quote window when it exists, and
                        // otherwise by the main window.
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            if (MainContent.quoteWin != null)
                            {
                                QuoteLoginWin.Owner = MainContent.quoteWin;
                            }
                            else
                            {
                                QuoteLoginWin.Owner = App.Current.MainWindow;
                            }
                        }
                        else
                        {
                            QuoteLoginWin.Owner = App.Current.MainWindow;
                        }

                        QuoteLoginWin.ShowDialog();
                    }
                    

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        /// <summary>
        /// Starts the engine directly through QuoteAdvAPI; the button status is not refreshed here.
        /// </summary>
        private void checkbox_enable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.QuoteAdvAPI.StartGreekEngine();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the Greeks settings window for the row's broker group. If the Tag is not a
        /// QuoteListGroupItemEX, the cast gives null and reading brokerGroupName throws, which the
        /// catch logs.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                if (button != null)
                {
                    if (button.Tag != null)
                    {
                        QuoteListGroupItemEX item = button.Tag as QuoteListGroupItemEX;

                        GreeksSettingWindow GreeksSettingWin = new GreeksSettingWindow(item.brokerGroupName);
                        GreeksSettingWin.Owner = App.Current.MainWindow;
                        GreeksSettingWin.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Row model for the grid; it raises PropertyChanged so bound cells refresh when a value
    /// changes.
    /// </summary>
    public class quoteTableItem : INotifyPropertyChanged
    {
        int _IsBackup = 0;
        int _IsDefault = 0;
        int _IsEnable = 0;
        string _QuoteName = "";
        string _Remark1 = "";
        int _Status = 0;
        string _Remark2 = "";
        int _MemoCode = 0;
        string _GreeksID = "";

        QuoteListGroupItemEX _QuoteGroupItem;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Always reads as an empty string and ignores assignments.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
                return;
            }
        }

        public int IsBackup
        {
            get
            {
                return _IsBackup;
            }

            set
            {
                _IsBackup = value;
                Notify("IsBackup");
            }
        }

        public int IsDefault
        {
            get
            {
                return _IsDefault;
            }

            set
            {
                _IsDefault = value;
                Notify("IsDefault");
            }
        }

        public int IsEnable
        {
            get
            {
                return _IsEnable;
            }

            set
            {
                _IsEnable = value;
                Notify("IsEnable");
            }
        }

        public string QuoteName
        {
            get
            {
                return _QuoteName;
            }

            set
            {
                _QuoteName = value;
                Notify("QuoteName");
            }
        }

        public string Remark1
        {
            get
            {
                return _Remark1;
            }

            set
            {
                _Remark1 = value;
                Notify("Remark1");
            }
        }

        /// <summary>
        /// Recomputed on each read from IsBackup and MemoCode, replacing any stored or constructor
        /// value. The result is the backup text when IsBackup is 1, then a space if needed,
        /// "(code)", and a text for codes -1 and -2. For example, IsBackup 1 and MemoCode -2 give
        /// the backup text, " (-2)", then the password-error text, while MemoCode 7 alone gives
        /// "(7)".
        /// </summary>
        public string Remark2
        {
            get
            {
                if (_IsBackup == 1)
                {
                    _Remark2 = Func.GetResource("APPM.k2417", "Backup").ToString();
                }
                else
                {
                    _Remark2 = "";
                }

                if (MemoCode != 0)
                {
                    if (_Remark2.Length > 0)
                    {
                        _Remark2 += " ";
                    }

                    _Remark2 += "(" + MemoCode + ")";

                    switch (MemoCode)
                    {
                        case -1:
                            _Remark2 += Func.GetResource("APPM.k2601", "Connect fail");
                            break;
                        case -2:
                            _Remark2 += Func.GetResource("APPM.k2602", "Password error");
                            break;
                        default:
                            break;
                    }
                }

                return _Remark2;
            }

            set
            {
                _Remark2 = value;
                Notify("Remark2");
            }
        }

        public int Status
        {
            get
            {
                return _Status;
            }

            // StatusString and ConnectButtonEnabled are derived from Status, so their
            // notifications are raised here too.
            set
            {
                _Status = value;
                Notify("Status");
                Notify("StatusString");
                Notify("ConnectButtonEnabled");
            }
        }

        public int MemoCode
        {
            get
            {
                return _MemoCode;
            }

            // Remark2 includes the code, so it is notified as well.
            set
            {
                _MemoCode = value;
                Notify("MemoCode");
                Notify("Remark2");
            }
        }

        /// <summary>
        /// Status 1 shows the connected text, and every other value shows the connect prompt;
        /// assignments are ignored.
        /// </summary>
        public string StatusString
        {
            get
            {
                if (_Status == 1)
                {
                    return Func.GetResource("APPM.k2408", "Connected").ToString();
                }
                else
                {
                    return Func.GetResource("APPM.k2409", "Connect").ToString();
                }
            }

            set
            {
                return;
            }
        }

        /// <summary>
        /// The connect button is enabled for any status except 1; assignments are ignored.
        /// </summary>
        public bool ConnectButtonEnabled
        {
            get
            {
                if (_Status == 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                return;
            }
        }

        public string GreeksID
        {
            get
            {
                return _GreeksID;
            }

            set
            {
                _GreeksID = value;
                Notify("GreeksID");
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so no change notifications are raised during
        /// construction.
        /// </summary>
        public quoteTableItem(int isbackup, int isdefault, string quotename, string remark1, int status, string remark2, int memocode, QuoteListGroupItemEX quotegroupitem,string greeksID)
        {
            this._IsBackup = isbackup;
            this._IsDefault = isdefault;
            this._QuoteName = quotename;
            this._Remark1 = remark1;
            this._Status = status;
            this._Remark2 = remark2;
            this._MemoCode = memocode;
            this._QuoteGroupItem = quotegroupitem;
            this._GreeksID = greeksID;
        }

        public QuoteListGroupItemEX QuoteGroupItem
        {
            get
            {
                return _QuoteGroupItem;
            }

            set
            {
                _QuoteGroupItem = value;
                Notify("QuoteGroupItem");
            }
        }
    }
}
