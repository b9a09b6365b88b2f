/*
 * Lets the user keep one alert condition per security against live quotes, and logs each alert
 * when the quote server fires it. A framework "AlertSetting" request shows the window for one
 * security. It subscribes to that security's quotes and places an editable copy of the stored
 * alert from mapSymbol2Alert in the grid. The Add and Delete buttons copy that row back and
 * register or remove a server computation through IAlgoCompute. Each change is saved to an XML
 * file and its status is broadcast as "UpdateAlertStatus". Quote events fill the seven price rows
 * of ListBox1. Trigger events find the alert whose AlertID matches, append a log entry and mark
 * the alert Alerted. Saved alerts are reloaded and re-registered once the quote connection first
 * succeeds or when the window is first opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Text;

using System.Threading;

using TCoreAPI;
using I4Framework;

using PriceConverter;

namespace PopupOrder
{
    /// <summary>
    /// Window2.xaml 的互動邏輯
    /// </summary>
    public partial class Window2 : Window
    {
        #region Declare variables
        /// <summary>
        /// Quote connection shared by all quote and trigger handlers. It is also cast to
        /// IAlgoCompute whenever an alert is registered or deleted on the server.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Grid source holding the editable copy of the current security's alert. SetOrderData
        /// clears it and adds one copy, and the button and list handlers only read index 0.
        /// </summary>
        private ObservableCollection<AlertData> _AlertData;
        /// <summary>
        /// Alert log shared across the application. Entries are added only through the dispatcher
        /// in QuoteAPI_OnQuoteTrigger.
        /// </summary>
        public static ObservableCollection<AlertLogData> _AlertLogData = new ObservableCollection<AlertLogData>();
        /// <summary>
        /// Seven quote rows, filled by UpdateQuote in this order: last price, bid, ask, trade
        /// quantity, trade volume, high and low. Both SetOrderData and UpdateQuote index 0 to 6
        /// directly, so the constructor must create all seven.
        /// </summary>
        private ObservableCollection<W2_ListBoxData> _DataList1;
        /// <summary>
        /// Stored alerts keyed by symbol, at most one alert per symbol. These are the objects that
        /// are registered, saved and broadcast. The grid only ever holds a copy. LoadAlertFile
        /// replaces this dictionary instance.
        /// </summary>
        private Dictionary<string, AlertData> mapSymbol2Alert;
        public static PriceConverter.Converter priceConverter = new PriceConverter.Converter();
        public const double factor = 1e+10;

        /// <summary>
        /// Security currently shown in the window, set together with strSecurity and
        /// strSecurityName at the end of SetOrderData and reset when the window closes. An empty
        /// strSecurity means no security is selected.
        /// </summary>
        private int nSecurityType;
        private string strSecurity = "";
        private string strSecurityName;
        /// <summary>
        /// Set only by the connect notifications in QuoteAPI_OnCommandMsg. SetOrderData uses it to
        /// choose between subscribing now and reconnecting.
        /// </summary>
        private bool isQuoteConnected = false;
        /// <summary>
        /// Becomes true once LoadAlertFile reports success. After that, a successful reconnect
        /// saves the alerts instead of reloading them.
        /// </summary>
        private bool isAlertLoaded = false;
        #endregion

        #region definition
        public enum FieldTypes
        {
            Text = 0,
            Number = 1,
            Price = 2,
            Percentage = 3
        }

        /// <summary>
        /// Chooses the text of label1 in ShowLabel1. None clears the text.
        /// </summary>
        public enum SettingStatus
        {
            None = 0,
            AddSuccess = 1,
            AddFail = 2,
            DeleteSuccess = 3,
            DeleteFail = 4,
            Activated = 5,
            Alerted = 6
        }
        #endregion

        #region methods
        /// <summary>
        /// Made hidden at start-up (Window1.I4EventInitialize): registers the groups it answers and
        /// connects its quote API, whose first connect restores the saved alerts.
        /// </summary>
        public Window2()
        {
            InitializeComponent();

            _AlertData = new ObservableCollection<AlertData>();
            _DataList1 = new ObservableCollection<W2_ListBoxData>();
            // Placeholder rows, so that fixed indices 0 to 6 exist before any quote or resource
            // text arrives.
            for (int i = 0; i < 7; i++)
                _DataList1.Add(new W2_ListBoxData());
            mapSymbol2Alert = new Dictionary<string, AlertData>();
            SettingDataGrid.ItemsSource = _AlertData;
            ListBox1.ItemsSource = _DataList1;

            // The two groups handled in OnFrameworkMessageEx.
            Func.RegisterMessage(this, Defines.GROUP_ALERT_SETTING, false);
            Func.RegisterMessage(this, Defines.GROUP_REQUEST_ALERT_STATUS, false);

            QuoteAPI = Quote.GetQuoteAPI();
            // The handlers are attached before Connect, so the connect result reaches
            // QuoteAPI_OnCommandMsg. That result is what triggers the first load of saved alerts.
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI.OnQuoteTrigger += QuoteAPI_OnQuoteTrigger;
            Connect();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The Field and Condition columns choose from the static lists on AlertData. The
            // trigger handler and GetAlertStatus use the same lists to find display text.
            ColumnField.ItemsSource = AlertData.FieldList;
            ColumnCondition.ItemsSource = AlertData.ConditionList;
        }

        /// <summary>
        /// Wires the custom window template. PART_Close closes the window, which Window_Closing
        /// turns into a hide, and PART_TITLEBAR drags the window. Either part that is missing from
        /// the template is simply left unwired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button button1 = GetTemplateChild("PART_Close") as Button;
            if (button1 != null)
            {
                button1.Click += new RoutedEventHandler(this.btn_close_Click);
            }

            Border TitleBar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (TitleBar != null)
            {
                TitleBar.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles a fired server alert. strKey is the key under which the alert was registered, so
        /// it is matched against AlertID rather than against the dictionary key, which is a symbol.
        /// Only the first match is handled.
        /// </summary>
        private void QuoteAPI_OnQuoteTrigger(string strKey, string strParam, int lSymbolType, object QuoteData)
        {
            // An empty key cannot match, because fired or unregistered alerts have an empty
            // AlertID.
            if (strKey == string.Empty || QuoteData == null)
                return;

            try
            {
                foreach(var pairs in mapSymbol2Alert)
                {
                    AlertData objAlert = pairs.Value;
                    if (strKey == objAlert.AlertID)
                    {
                        string time = "";
                        string status = "";

                        //// lSymbolType: 1:STOCK  2:FUTURE   3:OPTION
                        if (lSymbolType == 1)
                        {
                            // The concrete quote class is chosen by lSymbolType. A type other than
                            // 1 to 3 leaves time and status empty, and the loop stops at the check
                            // below.
                            TCQuoteWrapperAPILib.QuoteDataStock qdStock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            var temp = qdStock.FilledTime.ToString();
                            // FilledTime is read as an HHMMSS digit string, padded with zeros
                            // when the hour is short or missing. For example, 93005 becomes
                            // "09:30:05", 143005 "14:30:05" and 4500 "00:45:00".
                            time = temp.PadLeft(6, '0').Insert(4, ":").Insert(2, ":");
                            //convert UTC time to local time
                            DateTime utc = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc);
                            // DateTime.Parse gives today's date at the parsed time. For example,
                            // "09:30:05" marked as UTC becomes 17:30:05 in a UTC+8 zone, and
                            // TimeOfDay.ToString yields "17:30:05".
                            DateTime local = utc.ToLocalTime();
                            time = local.TimeOfDay.ToString();
                            status = GetAlertStatus(objAlert.Field, qdStock.Symbol, qdStock.TradingPrice, qdStock.Bid, qdStock.Ask, qdStock.TradeQuantity, qdStock.TradeVolume, qdStock.HighPrice, qdStock.LowPrice);
                        }
                        else if (lSymbolType == 2)
                        {
                            // Same time conversion and status lookup as the stock branch, for
                            // futures.
                            TCQuoteWrapperAPILib.QuoteDataFuture qdFuture = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            var temp = qdFuture.FilledTime.ToString();
                            time = temp.PadLeft(6, '0').Insert(4, ":").Insert(2, ":");
                            //convert UTC time to local time
                            DateTime utc = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc);
                            DateTime local = utc.ToLocalTime();
                            time = local.TimeOfDay.ToString();
                            status = GetAlertStatus(objAlert.Field, qdFuture.Symbol, qdFuture.TradingPrice, qdFuture.Bid, qdFuture.Ask, qdFuture.TradeQuantity, qdFuture.TradeVolume, qdFuture.HighPrice, qdFuture.LowPrice);
                        }
                        else if (lSymbolType == 3)
                        {
                            // Same time conversion and status lookup as the stock branch, for
                            // options.
                            TCQuoteWrapperAPILib.QuoteDataOption qdOption = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            var temp = qdOption.FilledTime.ToString();
                            time = temp.PadLeft(6, '0').Insert(4, ":").Insert(2, ":");
                            //convert UTC time to local time
                            DateTime utc = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc);
                            DateTime local = utc.ToLocalTime();
                            time = local.TimeOfDay.ToString();
                            status = GetAlertStatus(objAlert.Field, qdOption.Symbol, qdOption.TradingPrice, qdOption.Bid, qdOption.Ask, qdOption.TradeQuantity, qdOption.TradeVolume, qdOption.HighPrice, qdOption.LowPrice);
                        }

                        // GetAlertStatus returns empty for an empty or unknown field. In that case
                        // the loop ends without logging, and the alert and its server registration
                        // are left as they are.
                        if (time == string.Empty || status == string.Empty)
                            break;

                        //show multi language in log
                        string logf = "";
                        // The log shows the localized Display text of the field and of the
                        // condition. It falls back to the raw stored value when no list entry
                        // matches.
                        ComboBoxItem logFieldItem = AlertData.FieldList.Find(cmbItem => cmbItem.Value == objAlert.Field);
                        if (logFieldItem == null)
                        {
                            logf = objAlert.Field;
                        }
                        else
                        {
                            logf = logFieldItem.Display;
                        }
                        string logc = "";
                        ComboBoxItem logConditionItem = AlertData.ConditionList.Find(cmbItem => cmbItem.Value == objAlert.Condition);
                        if (logConditionItem == null)
                        {
                            logc = objAlert.Condition;
                        }
                        else
                        {
                            logc = logConditionItem.Display;
                        }
                        // For example, field text "Bid", condition text ">=" and value "100" give
                        // "Bid >= 100".
                        var condition = string.Format("{0} {1} {2}", logf, logc, objAlert.Value);
                        
                        // The log is changed through the window's dispatcher. The delegate
                        // captures this iteration's local time, condition and status strings, and
                        // objAlert.SymbolName is read when the delegate runs.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                _AlertLogData.Add(new AlertLogData(time, objAlert.SymbolName, condition, status));

                            }
                            catch (Exception ex) { }
                        }));

                        // A fired alert is one-shot. It is marked Alerted, its server computation
                        // is deleted and its AlertID is cleared, so the same key can no longer
                        // match a later trigger.
                        objAlert.Status = (int)AlertData.AlertStatus.Alerted;

                        TCQuoteWrapperAPILib.IAlgoCompute objAlgoCompute = QuoteAPI as TCQuoteWrapperAPILib.IAlgoCompute;

                        if (objAlgoCompute != null)
                        {
                            objAlgoCompute.DelAlgoCompute(objAlert.AlertID);
                            objAlert.AlertID = string.Empty;
                        }

                        // Status message layout shared by every UpdateAlertStatus sender in this
                        // window: security type, exchange, symbol and status, each as a string.
                        string[] data = new string[4];
                        data[0] = Convert.ToString(objAlert.Security_Type);
                        data[1] = objAlert.Exchange;
                        data[2] = objAlert.Symbol;
                        data[3] = Convert.ToString(objAlert.Status);

                        Func.SendMessage(this, Define.MessageType.Response, data, "UpdateAlertStatus");
                        // Tells listeners the log has changed. No payload is sent, and readers use
                        // _AlertLogData.
                        Func.SendMessage(this, Define.MessageType.Notify, null, "AlertLog");
                        break;
                    }
                }

            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Returns the quote value for the alert's field as display text. The four price fields and
        /// the high and low prices go through priceConverter. The two count fields are shown as the
        /// security and the number, for example "S 5" for TradeQuantity 5. An empty or unrecognized
        /// field yields "".
        /// </summary>
        private string GetAlertStatus(string Field, string Security, long TradingPrice, long Bid, long Ask, int TradeQuantity, long TradeVolume, long HighPrice, long LowPrice)
        {
            string status = "";
            if (Field == string.Empty)
                return status;

            ComboBoxItem cmbItem = AlertData.FieldList.Find(item => item.Value == Field);
            string logField;
            if (cmbItem == null)
            {
                logField = Field;
            }
            else
            {
                logField = cmbItem.LogDisplay;
            }

            if (Field == "TradingPrice")
            {
                status = priceConverter.ConvertToDisplay(Security, TradingPrice);
            }
            else if (Field == "Bid")
            {
                status = priceConverter.ConvertToDisplay(Security, Bid);
            }
            else if(Field == "Ask")
            {
                status = priceConverter.ConvertToDisplay(Security, Ask);
            }
            else if (Field == "TradeQuantity")
            {
                status = string.Format("{0} {1}", Security, TradeQuantity);
            }
            else if (Field == "TradeVolume")
            {
                status = string.Format("{0} {1}", Security, TradeVolume);
            }
            else if (Field == "HighPrice")
            {
                status = priceConverter.ConvertToDisplay(Security, HighPrice);
            }
            else if (Field == "LowPrice")
            {
                status = priceConverter.ConvertToDisplay(Security, LowPrice);
            }
            return status;
        }

        /// <summary>
        /// Closing is cancelled and the window is hidden, so the instance and its quote handlers
        /// stay alive. SubQuote with an empty symbol only unsubscribes the current security. Stored
        /// alerts in mapSymbol2Alert and their server registrations are kept. Only the grid copy
        /// and the current selection are reset.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();

            SubQuote(0, "", "", true);
            strSecurity = "";
            strSecurityName = "";
            nSecurityType = 0;
            _AlertData.Clear();
            ShowLabel1(SettingStatus.None, false);
        }

        /// <summary>
        /// The connect result arrives later through QuoteAPI_OnCommandMsg. A thrown exception is
        /// written to the system log and leaves isQuoteConnected unchanged.
        /// </summary>
        private void Connect()
        {
            try
            {
                Quote.Connect(QuoteAPI, (int)Quote.ServerType.RealTime);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Enter, this, new string[1] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Only connect notifications are handled. On success the current security is resubscribed;
        /// bUnSub false skips the unsubscribe because the old subscription is gone. Alerts are then
        /// loaded if they have not been loaded yet, or saved otherwise. LoadAlertFile returns false
        /// when no alert was activated, so the load is retried on the next successful connect.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)Quote.NotifyStatus.Connect)
                {
                    switch (MsgCode)
                    {
                        case (int)Quote.ErrorStatus.Connect:
                            this.isQuoteConnected = false;
                            break;
                        case (int)Quote.ErrorStatus.Success:
                            this.isQuoteConnected = true;
                            if (strSecurity != string.Empty)
                                SubQuote(nSecurityType, strSecurity, strSecurityName, false);

                            if (!isAlertLoaded)
                                isAlertLoaded = LoadAlertFile();
                            else
                                SaveAlertFile();

                            break;
                    }
                }
                
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.Enter, this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace }); }

        }

        /// <summary>
        /// Handles the two registered groups. "AlertSetting" requests load a security and open the
        /// window modally, and ShowDialog returns when the window hides. "RequestAlertStatus" group
        /// messages carry symbols, and each symbol that has a stored alert is answered with its own
        /// UpdateAlertStatus response. Unknown symbols get no reply.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string group = Group as string;
            if (group == "AlertSetting" && MsgType == Define.MessageType.Request)
            {
                TCoreAPI.DataObject dataObj = MsgData as TCoreAPI.DataObject;
                SetOrderData(dataObj);

                this.ShowDialog();
            }
            else if(group == "RequestAlertStatus" && MsgType == Define.MessageType.Group)
            {
                var securitys = MsgData as string[];
                if (securitys == null || securitys.Length == 0)
                    return;

                try
                {
                    foreach(var security in securitys)
                    {
                        if (mapSymbol2Alert.ContainsKey(security))
                        {
                            var objAlert = mapSymbol2Alert[security];
                            if(objAlert != null)
                            {
                                string[] objData = new string[4] { Convert.ToString(objAlert.Security_Type), objAlert.Exchange, objAlert.Symbol, Convert.ToString(objAlert.Status) };

                                Func.SendMessage(this, Define.MessageType.Response, objData, "UpdateAlertStatus");
                            }
                        }
                    }
                }
                catch(Exception ex) { }
            }

        }

        /// <summary>
        /// Prepares the window for one security. Any reset of the grid and the quote rows happens
        /// before the input checks. A null object, an empty Month or an empty Exchange therefore
        /// shows empty rows while the previous strSecurity stays set.
        /// </summary>
        public void SetOrderData(TCoreAPI.DataObject dataObj)
        {
            if (!isAlertLoaded)
                isAlertLoaded = LoadAlertFile();

            _AlertData.Clear();
            _DataList1[0].ListItem = Func.GetResource("Popup.w2.quote01", null).ToString();
            _DataList1[1].ListItem = Func.GetResource("Popup.w2.quote02", null).ToString();
            _DataList1[2].ListItem = Func.GetResource("Popup.w2.quote03", null).ToString();
            _DataList1[3].ListItem = Func.GetResource("Popup.w2.quote04", null).ToString();
            _DataList1[4].ListItem = Func.GetResource("Popup.w2.quote05", null).ToString();
            _DataList1[5].ListItem = Func.GetResource("Popup.w2.quote07", null).ToString();
            _DataList1[6].ListItem = Func.GetResource("Popup.w2.quote08", null).ToString();

            if (dataObj == null)
                return;
            if (dataObj.Month == "" || dataObj.Exchange == string.Empty)
                return;

            string strID = dataObj.Symbol;
            string strDisplayID = dataObj.Security;
            string strName = dataObj.SecurityName;
            string strExchange = dataObj.Exchange;
            int nSectype = Convert.ToInt32(dataObj.SecurityType);

            //check symbol is exist
            if (!SymbolLookup(strID))
                return;


            // When connected, SubQuote switches the subscription from the old strSecurity to
            // strID. This is why the fields below are updated only after the call. When not
            // connected, the Success branch of QuoteAPI_OnCommandMsg subscribes whatever
            // strSecurity holds by then.
            if (this.isQuoteConnected)
                SubQuote(nSectype, strID, strName, true);
            else
                this.Connect();

            this.strSecurity = strID;
            this.strSecurityName = strName;
            this.nSecurityType = nSectype;
            // The stored alert is found or created and a copy goes into the grid, so grid edits
            // reach the stored alert only through AddButton_Click. The label shows whether the
            // stored alert is active or has already fired.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    AlertData objAlert;
                    if(!mapSymbol2Alert.TryGetValue(this.strSecurity, out objAlert))
                    {
                        objAlert = new AlertData(nSecurityType, strExchange, strSecurity, strDisplayID, strSecurityName, "");
                        mapSymbol2Alert.Add(this.strSecurity, objAlert);
                    }
                        

                    AlertData data = new AlertData();
                    data.Copy(objAlert);
                    _AlertData.Add(data);

                    if(objAlert.Status == (int)AlertData.AlertStatus.Activated)
                        ShowLabel1(SettingStatus.Activated, true);
                    else if(objAlert.Status == (int)AlertData.AlertStatus.Alerted)
                        ShowLabel1(SettingStatus.Alerted, true);

                }
                catch (Exception ex) { }
            }));
        }

        /// <summary>
        /// There are three cases, shown for a current strSecurity of "A". Calling ("B", true)
        /// unsubscribes A and subscribes B. Calling ("A", true) does nothing because A is already
        /// subscribed. Calling ("", true) only unsubscribes A. Callers must change strSecurity
        /// after the call, because the old value names the symbol to drop.
        /// </summary>
        private void SubQuote(int nType, string strSymbol, string strName, bool bUnSub)
        {
            if (this.QuoteAPI == null)
                return;

            if (bUnSub && strSecurity != string.Empty && strSecurity == strSymbol)
                return;

            try
            {
                if(bUnSub && strSecurity != string.Empty)
                    Quote.UnSubSymbol(QuoteAPI, (int)Quote.SymbolType.Stock, strSecurity);

                if(strSymbol != string.Empty)
                    Quote.SubSymbol(QuoteAPI, (int)Quote.SymbolType.Stock, strSymbol);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Runs on the dispatcher, so it can be called from quote callbacks. The text comes from
        /// the resource for the given status. Hidden keeps the label's layout space, while Visible
        /// shows it.
        /// </summary>
        private void ShowLabel1(SettingStatus status, bool bShow)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    switch(status)
                    {
                        case SettingStatus.AddSuccess:
                            label1.Content = Func.GetResource("Popup.w2.alertNote", null).ToString();
                            break;
                        case SettingStatus.AddFail:
                            label1.Content = Func.GetResource("Popup.w2.alertNoteFail", null).ToString();
                            break;
                        case SettingStatus.DeleteSuccess:
                            label1.Content = Func.GetResource("Popup.w2.alertNote1", null).ToString();
                            break;
                        case SettingStatus.DeleteFail:
                            label1.Content = Func.GetResource("Popup.w2.alertNote1Fail", null).ToString();
                            break;
                        case SettingStatus.Activated:
                            label1.Content = Func.GetResource("Popup.w2.alertNoteActivated", null).ToString();
                            break;
                        case SettingStatus.Alerted:
                            label1.Content = Func.GetResource("Popup.w2.alertNoteAlerted", null).ToString();
                            break;
                        default:
                            label1.Content = string.Empty;
                            break;
                    }

                    if(bShow)
                        label1.Visibility = System.Windows.Visibility.Visible;
                    else
                        label1.Visibility = System.Windows.Visibility.Hidden;
                }
                catch(Exception ex) { }
            }));
        }

        /// <summary>
        /// Replaces the alert for the current security. The grid row's settings are copied into the
        /// stored alert, any server alert it had is removed, and a new one is registered under a
        /// fresh key. If the server rejects it, the stored alert gets its settings back from a full
        /// backup, without the server alert that was removed.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier message before this attempt reports its own result.
            ShowLabel1(SettingStatus.None, false);

            AlertData objAlert;
            // The stored alert is created by SetOrderData, so it is missing when no security has
            // been loaded.
            if (!mapSymbol2Alert.TryGetValue(strSecurity, out objAlert))
            {
                ShowLabel1(SettingStatus.AddFail, true);
                return;
            }

            if (_AlertData.Count == 0)
                return;

            try
            {
                // An alert needs a value to compare against. The grid row is the only source of
                // the new settings.
                if (_AlertData[0].Value == string.Empty)
                {
                    MessageBox.Show("Value Cannot be Empty");
                    ShowLabel1(SettingStatus.AddFail, true);
                    return;
                }

                TCQuoteWrapperAPILib.IAlgoCompute objAlgoCompute = QuoteAPI as TCQuoteWrapperAPILib.IAlgoCompute;

                if (objAlgoCompute == null)
                {
                    ShowLabel1(SettingStatus.AddFail, true);
                    return;
                }

                //back up previous setting
                AlertData temp = new AlertData();
                // CopyAll keeps the AlertID and Status too, which Copy does not overwrite. That
                // lets a failed add put back the previous state, less a server alert removed below.
                temp.CopyAll(objAlert);

                // From here on, the stored alert carries the grid's field, condition and value.
                objAlert.Copy(_AlertData[0]);
                //must Delete old alert first cause server wasn't allow modify exist alert
                if(objAlert.AlertID != string.Empty)
                {
                    objAlert.Status = (int)AlertData.AlertStatus.Deactivated;
                    objAlgoCompute.DelAlgoCompute(objAlert.AlertID);
                }

                //Add alert
                string Key = objAlgoCompute.GetKey();
                // A null key is turned into an empty AlertID, which the next check treats as a
                // failed add.
                if (Key == null)
                    objAlert.AlertID = string.Empty;
                else
                    objAlert.AlertID = Key;

                if (objAlert.AlertID == string.Empty)
                {
                    ShowLabel1(SettingStatus.AddFail, true);
                    return;
                }

                // The server accepts the alert only when the result is positive. The whole
                // dictionary is then saved, and the new Activated status is broadcast.
                var result = objAlgoCompute.AddAlgoCompute(objAlert.ToAlertString());
                if (result > 0)
                {
                    objAlert.Status = (int)AlertData.AlertStatus.Activated;
                    ShowLabel1(SettingStatus.AddSuccess, true);

                    SaveAlertFile();

                    string[] data = new string[4] { Convert.ToString(objAlert.Security_Type), objAlert.Exchange, objAlert.Symbol, Convert.ToString(objAlert.Status) };

                    Func.SendMessage(this, Define.MessageType.Response, data, "UpdateAlertStatus");
                }
                else
                {
                    // A rejected add releases its key. The old server alert has already been
                    // deleted above, so the backup brings back its settings but not its
                    // registration: its AlertID is cleared and it stays deactivated.
                    objAlgoCompute.DelAlgoCompute(objAlert.AlertID);
                    objAlert.CopyAll(temp);
                    if (objAlert.AlertID != string.Empty)
                    {
                        objAlert.AlertID = string.Empty;
                        objAlert.Status = (int)AlertData.AlertStatus.Deactivated;
                    }

                    ShowLabel1(SettingStatus.AddFail, true);
                }
            }
            catch (Exception ex) { }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ShowLabel1(SettingStatus.None, false);
            // An empty grid means no security is loaded, so there is nothing to delete.
            if (_AlertData.Count == 0)
            {
                ShowLabel1(SettingStatus.DeleteFail, true);
                return;
            }

            // The grid copy is reset on the dispatcher, separately from the stored alert below.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    _AlertData[0].ResetCondition();
                }
                catch (Exception ex) { }
            }));

            AlertData objAlert;
            // The stored alert for the current security. Its condition is reset and it is marked
            // Deactivated even when it has no server registration.
            var bfind = mapSymbol2Alert.TryGetValue(strSecurity, out objAlert);

            if (!bfind)
            {
                ShowLabel1(SettingStatus.DeleteFail, true);
                return;
            }

            try
            {

                TCQuoteWrapperAPILib.IAlgoCompute objAlgoCompute = QuoteAPI as TCQuoteWrapperAPILib.IAlgoCompute;
                if (objAlgoCompute == null)
                {
                    ShowLabel1(SettingStatus.DeleteFail, true);
                }
                else
                {
                    if (objAlert.AlertID != string.Empty)
                        objAlgoCompute.DelAlgoCompute(objAlert.AlertID);
                }


                objAlert.ResetCondition();
                objAlert.Status = (int)AlertData.AlertStatus.Deactivated;


                ShowLabel1(SettingStatus.DeleteSuccess, true);

                // Saving and broadcasting happen after the reset, so the file and listeners both
                // see the Deactivated status.
                SaveAlertFile();

                string[] data = new string[4] { Convert.ToString(objAlert.Security_Type), objAlert.Exchange, objAlert.Symbol, Convert.ToString(objAlert.Status) };

                Func.SendMessage(this, Define.MessageType.Response, data, "UpdateAlertStatus");

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Clicking a quote row copies its value into the grid as the alert value. The row text is
        /// "label value", so the second space-separated token is taken and "%" and "," are
        /// stripped. For example, "L 1,234.50" gives "1234.50". A row that shows only its label,
        /// because the value was zero or negative, has fewer than two tokens and changes nothing.
        /// </summary>
        private void ListBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string strKey;

                if(e.AddedItems[0] is W2_ListBoxData)
                {
                    var addedItem = e.AddedItems[0] as W2_ListBoxData;
                    strKey = addedItem.ListItem;
                    var data = strKey.Split(' ');
                    if (data.Count() < 2)
                        return;

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            if (_AlertData.Count > 0)
                            {
                                //prevent not pass data correctly when set value int TextBox
                                var strValue = data[1];
                                strValue = strValue.Replace("%","");
                                strValue = strValue.Replace(",", "");
                                _AlertData[0].Value = strValue;
                            }
                        }
                        catch (Exception ex) { }
                    }));
                }

            }
        }

        /// <summary>
        /// Only real-time updates are used. The concrete quote class is chosen by security type
        /// before the fields are passed on, and other types are ignored.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            if (DataType == (int)Quote.DataType.RealTime)
            {
                switch (SecurityType)
                {
                    case (int)Quote.SymbolType.Stock:
                        {
                            TCQuoteWrapperAPILib.QuoteDataStock qd = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            this.UpdateQuote(qd.Symbol, qd.ReferencePrice, qd.TradingPrice, qd.Bid, qd.Ask, qd.TradeQuantity, qd.TradeVolume, qd.Change, qd.HighPrice, qd.LowPrice);

                            break;
                        }
                    case (int)Quote.SymbolType.Future:
                        {
                            TCQuoteWrapperAPILib.QuoteDataFuture qd = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            this.UpdateQuote(qd.Symbol, qd.ReferencePrice, qd.TradingPrice, qd.Bid, qd.Ask, qd.TradeQuantity, qd.TradeVolume, qd.Change, qd.HighPrice, qd.LowPrice);

                            break;
                        }
                    case (int)Quote.SymbolType.Option:
                        {
                            TCQuoteWrapperAPILib.QuoteDataOption qd = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            this.UpdateQuote(qd.Symbol, qd.ReferencePrice, qd.TradingPrice, qd.Bid, qd.Ask, qd.TradeQuantity, qd.TradeVolume, qd.Change, qd.HighPrice, qd.LowPrice);

                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Rebuilds the seven quote rows on the dispatcher. Prices are formatted by priceConverter
        /// for the symbol, and counts are shown as plain numbers. A value of zero or less shows the
        /// label alone, which ListBox1_SelectionChanged then ignores.
        /// </summary>
        private void UpdateQuote(string Security, long ReferencePrice, long TradingPrice, long Bid, long Ask, int TradeQuantity, long TradeVolume, long Change, long HighPrice, long LowPrice)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    //set last price
                    string lastprice = priceConverter.ConvertToDisplay(Security, TradingPrice);
                    string ask = priceConverter.ConvertToDisplay(Security, Ask);
                    string bid = priceConverter.ConvertToDisplay(Security, Bid);
                    string high = priceConverter.ConvertToDisplay(Security, HighPrice);
                    string low = priceConverter.ConvertToDisplay(Security, LowPrice);
                    string change = "";
                    if (ReferencePrice > 0)
                        change = priceConverter.ConvertToDisplay(Security, Change);

                    if (TradingPrice <= 0)
                        _DataList1[0].ListItem = Func.GetResource("Popup.w2.quote01", null).ToString();
                    else
                        _DataList1[0].ListItem = string.Format("{0} {1}", Func.GetResource("Popup.w2.quote01", null).ToString(), lastprice);

                    if (Bid <= 0)
                        _DataList1[1].ListItem = Func.GetResource("Popup.w2.quote02", null).ToString();
                    else
                        _DataList1[1].ListItem = string.Format("{0} {1}", Func.GetResource("Popup.w2.quote02", null).ToString(), bid);

                    if (Ask <= 0)
                        _DataList1[2].ListItem = Func.GetResource("Popup.w2.quote03", null).ToString();
                    else
                        _DataList1[2].ListItem = string.Format("{0} {1}", Func.GetResource("Popup.w2.quote03", null).ToString(), ask);

                    if (TradeQuantity <= 0)
                        _DataList1[3].ListItem = Func.GetResource("Popup.w2.quote04", null).ToString();
                    else
                        _DataList1[3].ListItem = string.Format("{0} {1}", Func.GetResource("Popup.w2.quote04", null).ToString(), TradeQuantity);

                    if (TradeVolume <= 0)
                        _DataList1[4].ListItem = Func.GetResource("Popup.w2.quote05", null).ToString();
                    else
                        _DataList1[4].ListItem = string.Format("{0} {1}", Func.GetResource("Popup.w2.quote05", null).ToString(), TradeVolume);

                    if (HighPrice <= 0)
                        _DataList1[5].ListItem = Func.GetResource("Popup.w2.quote07", null).ToString();
                    else
                        _DataList1[5].ListItem = string.Format("{0} {1}", Func.GetResource("Popup.w2.quote07", null).ToString(), high);

                    if (LowPrice <= 0)
                        _DataList1[6].ListItem = Func.GetResource("Popup.w2.quote08", null).ToString();
                    else
                        _DataList1[6].ListItem = string.Format("{0} {1}", Func.GetResource("Popup.w2.quote08", null).ToString(), low);

                }
                catch (Exception ex) { }

            }));
        }

        /// <summary>
        /// A symbol exists when the lookup returns at least one entry and the first entry does not
        /// contain "(null)", compared in lower case.
        /// </summary>
        private bool SymbolLookup(string strSymbol)
        {
            var data = Quote.SymbolLookup(QuoteAPI, Convert.ToInt32(Quote.SymbolType.All), strSymbol);
            if (data.Count() == 0 || data[0].ToLower().Contains("(null)"))
                return false;

            return true;
        }

        /// <summary>
        /// Restores saved alerts and registers them again on the server. A missing file returns
        /// true, so there is nothing to load and it counts as loaded. Otherwise the result is true
        /// only when at least one alert was activated. Duplicate symbols in the file make
        /// ToDictionary throw after the map has been cleared, which leaves the map empty and
        /// returns false.
        /// </summary>
        private bool LoadAlertFile()
        {
            bool bsuccess = false;
            string strRulePath = "";
            strRulePath = Prop.AppUsersRootPath + @"QuoteMonitor.AlertSetting.xml";

            if (strRulePath == "")
                return false;
            try
            {
                if (!File.Exists(strRulePath))
                    return true;

                // The root element name must match the one SaveAlertFile writes.
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "Data";

                XmlSerializer xs = new XmlSerializer(typeof(AlertData[]), xRoot);
                StreamReader read = new StreamReader(strRulePath, Encoding.UTF8);
                AlertData[] objs = xs.Deserialize(read) as AlertData[];

                if (read != null)
                {
                    read.Close();
                }

                TCQuoteWrapperAPILib.IAlgoCompute objAlgoCompute = QuoteAPI as TCQuoteWrapperAPILib.IAlgoCompute;
                if (objAlgoCompute == null)
                    return false;

                // Alerts are keyed by Symbol, the same key SetOrderData uses.
                this.mapSymbol2Alert.Clear();
                this.mapSymbol2Alert = objs.ToDictionary(x => x.Symbol, x => x);

                // Unknown symbols are collected and removed only after the loop, because a
                // dictionary cannot be changed while it is being enumerated.
                List<string> duplicate = new List<string>();
                foreach(var objAlert in mapSymbol2Alert)
                {
                    var alert = objAlert.Value;
                    //clear old info
                    alert.AlertID = string.Empty;
                    alert.Status = (int)AlertData.AlertStatus.Deactivated;

                    if(!SymbolLookup(alert.Symbol))
                    {
                        duplicate.Add(alert.Symbol);
                        continue;
                    }

                    // An alert without a value stays in the map, deactivated, so its settings can
                    // still be edited.
                    if (alert.Value == string.Empty)
                        continue;


                    //Add alert
                    string Key = objAlgoCompute.GetKey();
                    if (Key == null)
                        alert.AlertID = string.Empty;
                    else
                        alert.AlertID = Key;

                    if (alert.AlertID == string.Empty)
                        continue;

                    var result = objAlgoCompute.AddAlgoCompute(alert.ToAlertString());
                    if (result > 0)
                    {
                        alert.Status = (int)AlertData.AlertStatus.Activated;
                        bsuccess = true;
                    }
                    else
                    {
                        // The key is released when the server rejects the alert, and the alert is
                        // left deactivated without an AlertID.
                        objAlgoCompute.DelAlgoCompute(alert.AlertID);
                        alert.AlertID = string.Empty;
                    }
                    
                }

                foreach (var item in duplicate)
                {
                    this.mapSymbol2Alert.Remove(item);
                }

            }
            catch (Exception ex) { }

            return bsuccess;
        }

        /// <summary>
        /// Writes every stored alert, active or not, over the previous file contents. The AlertID
        /// and Status saved here are cleared again by LoadAlertFile.
        /// </summary>
        private void SaveAlertFile()
        {
            string strRulePath = "";
            strRulePath = Prop.AppUsersRootPath + @"QuoteMonitor.AlertSetting.xml";

            if (strRulePath == "")
                return;
            try
            {
                // Disposing the new file handle right away releases it before StreamWriter opens
                // the same path.
                if (!File.Exists(strRulePath))
                    File.Create(strRulePath).Dispose();

                AlertData[] alertList = this.mapSymbol2Alert.Values.ToArray();
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "Data";

                XmlSerializer xs = new XmlSerializer(typeof(AlertData[]), xRoot);
                StreamWriter write = new StreamWriter(strRulePath, false, Encoding.UTF8);
                xs.Serialize(write, alertList);

                if (write != null)
                {
                    write.Close();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Searches from the element itself up the visual tree. It returns null when it reaches the
        /// root or a parent that is not a UIElement.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        // Summary:
        //     Handles the PreviewMouseLeftButtonDown event on the data grid cell.
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridColumnFastEdit(sender as DataGridCell, e);
        }

        // Summary:
        //     Handles the PreviewTextInput event on the data grid cell.
        private void DataGridCell_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            GridColumnFastEdit(sender as DataGridCell, e);
        }

        // Summary:
        //     Initiates cell or row edit state base on its content.
        //
        // Parameters:
        //   cell:
        //     Target grid cell
        //
        //   e:
        //     Original input event
        private static void GridColumnFastEdit(DataGridCell cell, RoutedEventArgs e)
        {
            // Lets a single click or keystroke act on a cell that is not already editing and is
            // not read-only. Cells outside a DataGrid are ignored.
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid == null)
                {
                    return;
                }

                if (!cell.IsFocused)
                {
                    cell.Focus();
                }

                // A check-box cell is only selected, either the cell itself or its whole row
                // depending on the grid's SelectionUnit. The click then reaches the check box
                // directly.
                if (cell.Content is CheckBox)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                        {
                            cell.IsSelected = true;
                        }
                    }
                    else
                    {
                        DataGridRow dataGridRow = FindVisualParent<DataGridRow>(cell);
                        if (dataGridRow != null && !dataGridRow.IsSelected)
                        {
                            dataGridRow.IsSelected = true;
                        }
                    }
                }
                else if (cell.Content is ComboBox)
                {
                    // The synchronous call at Background priority returns only after the
                    // dispatcher has handled work queued at higher priority. This lets the edit
                    // state take effect before the drop-down is opened.
                    dataGrid.BeginEdit(e);
                    cell.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                    {
                    }));
                    ((ComboBox)cell.Content).IsDropDownOpen = true;
                }
            }
        }

        private void SettingDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        #endregion
    }
}
