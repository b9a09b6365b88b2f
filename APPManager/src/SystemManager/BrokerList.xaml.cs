/*
 * Shows a searchable, category-filtered panel of brokers downloaded as JSON from a web service.
 * GetBrokerList clears the four static dictionaries, shows a loading animation and starts a worker
 * thread. That thread fills the dictionaries from the response, then queues two dispatcher
 * callbacks: one rebuilds the category combo box and the other fills the wrap panel with one
 * BrokerListItem per broker. FilterBroker runs when the search text or the selected category
 * changes, and shows or hides those items using the category Tag and dict_cate_broker. The
 * dictionaries are static, so BrokerListItem reads dict_permission and BrokerListWindow clears all
 * four.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using I4Framework;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager.SystemManager
{
    /// <summary>
    /// BrokerList.xaml 的互動邏輯
    /// </summary>
    public partial class BrokerList : UserControl
    {
        /// <summary>
        /// Category id to display name in the current culture; its keys are enumerated to build the
        /// combo box entries after the "All" entry.
        /// </summary>
        public static Dictionary<int,string> dict_category = new Dictionary<int, string>();
        /// <summary>
        /// Broker id to the broker's raw JSON object; a later broker with the same id replaces the
        /// earlier one.
        /// </summary>
        public static Dictionary<int, JObject> dict_broker = new Dictionary<int, JObject>();
        /// <summary>
        /// Category id to the ids of brokers in it; keys exist only for entries of the "categories"
        /// array, so a broker's category id with no matching category is ignored.
        /// </summary>
        public static Dictionary<int, List<int>> dict_cate_broker = new Dictionary<int, List<int>>();
        /// <summary>
        /// Service id to permission string, taken from the top-level "touServices" object;
        /// BrokerListItem resolves its service ids here when clicked.
        /// </summary>
        public static Dictionary<int, string> dict_permission = new Dictionary<int, string>();
        /// <summary>
        /// Handed to each created BrokerListItem so the item can disable this window while its
        /// login window is open.
        /// </summary>
        public Window parent_win = null;

        public BrokerList()
        {
            this.InitializeComponent();

            // Every keystroke in the search box re-runs the filter over the current items.
            textBox_search.TextChanged += textBox_search_TextChanged;

            // The tooltip text holds literal backslash-n sequences, which become real line breaks
            // here.
            text_notFind.ToolTip = text_notFind.ToolTip.ToString().Replace(@"\n", Environment.NewLine);
            Loaded += BrokerList_Loaded;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as Brush;

                img_search.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/search_white.png", ImageFormat.Png, true);
            }
        }

        /// <summary>
        /// The error banner is set visible after a failed download, so it is hidden again each time
        /// the control loads.
        /// </summary>
        private void BrokerList_Loaded(object sender, RoutedEventArgs e)
        {
            border_error.Visibility = Visibility.Collapsed;
            textBox_search.Focus();
        }

        private void textBox_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                FilterBroker();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }            
        }

        /// <summary>
        /// Resets the search text and all shared dictionaries on the UI thread, then loads the list
        /// on a worker thread; results reach the controls only through Dispatcher.BeginInvoke,
        /// since the worker may not touch them directly.
        /// </summary>
        public void GetBrokerList()
        {
            try
            {
                textBox_search.Text = "";

                // Cleared before the worker starts, so the worker always fills empty dictionaries
                // and no broker from an earlier load survives.
                dict_category.Clear();
                dict_broker.Clear();
                dict_cate_broker.Clear();
                dict_permission.Clear();

                DownloadInfoIndicator2.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
                DownloadInfoIndicator2.Visibility = Visibility.Visible;

                Thread thd = new Thread(new ThreadStart(delegate()
                {
                    try
                    {
                        // The region comes from the TCORE key by default and from the MCPRO key
                        // when Common.LoginMCPRO is 1; the same string later picks each broker's
                        // service list.
                        string str_region = Func.GetAppGlobalPermanentData("TACRegion", "TCORE");
                        if (Common.LoginMCPRO == 1)
                            str_region = Func.GetAppGlobalPermanentData("TACRegion", "MCPRO");

                        // The code is the MD5 hash of the date as eight digits (year, month, day)
                        // followed by the region and Common.pass_code, so it changes each day.
                        string str_code = Common.CreateMD5Hash(DateTime.Now.ToString("yyyyMMdd") + str_region + Common.pass_code);

                        // The URL template's [REGION] and [CODE] placeholders are replaced; an
                        // empty template skips the request and queues no UI callbacks.
                        string reqUri = Func.GetAppGlobalPermanentData("BrokerListUrl", "").Replace("[REGION]", str_region).Replace("[CODE]", str_code);
                        if (reqUri != "")
                        {
                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(reqUri);

                            if (MainContent.m_proxy != null)
                                request.Proxy = MainContent.m_proxy;

                            request.Method = "GET";
                            // No keep-alive and no 100-continue handshake: each load opens its own
                            // connection and sends the GET at once.
                            request.KeepAlive = false;
                            request.ServicePoint.Expect100Continue = false;
                            request.ContentType = "text/plain"; 

                            using (Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
                            {
                                if (stream == null)
                                {
                                    stream.Close();
                                    return;
                                }

                                Encoding encoding = Encoding.GetEncoding("utf-8");   // 不能使用 ASCII
                                StreamReader streamReader = new StreamReader(stream, encoding);
                                string str = streamReader.ReadToEnd();
                                streamReader.Close();
                                stream.Close();

                                if (str != null)
                                {                                    
                                    // The cast with as yields null when the text parses to an
                                    // array or a scalar instead of an object, and then nothing is
                                    // filled.
                                    JObject json = JsonConvert.DeserializeObject(str) as JObject;

                                    if (json != null)
                                    {
                                        if (json["categories"] != null)
                                        {
                                            // Each category needs id, orderIndex and isVisible; a
                                            // missing one makes its cast throw, which ends the
                                            // load in the general catch. Only the id and a name
                                            // are kept.
                                            foreach (JObject obj in json["categories"] as JArray)
                                            {
                                                int id = (int)obj["id"];
                                                string nameChs = obj["nameChs"].ToString();
                                                string nameCht = obj["nameCht"].ToString();
                                                int orderIndex = (int)obj["orderIndex"];
                                                bool isVisible = (bool)obj["isVisible"];

                                                // zh-cht selects the traditional name; every other
                                                // culture, zh-chs included, gets the simplified
                                                // name.
                                                if (Prop.AppCulture.ToLower() == "zh-cht")
                                                    dict_category[id] = nameCht;
                                                else if (Prop.AppCulture.ToLower() == "zh-chs")
                                                    dict_category[id] = nameChs;
                                                else
                                                    dict_category[id] = nameChs;

                                                // An empty list is made for each category so the
                                                // broker pass below can add to it; a repeated
                                                // category id replaces its list.
                                                List<int> list_broker_id = new List<int>();
                                                dict_cate_broker[id] = list_broker_id;                                                
                                            }
                                        }

                                        if (json["brokers"] != null)
                                        {
                                            foreach (JObject obj in json["brokers"] as JArray)
                                            {
                                                // A broker with no id is skipped entirely and
                                                // appears nowhere.
                                                int broker_id = 0;
                                                if (obj["id"] != null)
                                                {
                                                    broker_id = (int)obj["id"];                                                    
                                                    dict_broker[broker_id] = obj;

                                                    if (obj["cat"] != null)
                                                    {
                                                        // The "cat" array holds category ids; a broker
                                                        // listed under two categories is added to both
                                                        // lists.
                                                        foreach (JToken t in obj["cat"].ToArray())
                                                        {
                                                            int cat_id = (int)t;

                                                            if (dict_cate_broker.ContainsKey(cat_id))
                                                            {
                                                                dict_cate_broker[cat_id].Add(broker_id);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (json["touServices"] != null)
                                        {
                                            // Replaces the dictionary with a new instance whose
                                            // JSON property names are converted to int keys.
                                            dict_permission = (json["touServices"] as JObject).ToObject<Dictionary<int, string>>();
                                        }
                                    }
                                }                                
                            }

                            // Both callbacks run on the UI thread at ContextIdle priority in the
                            // order queued, so the combo box is rebuilt before the broker tiles.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                            {  
                                DownloadInfoIndicator2.Visibility = Visibility.Hidden;

                                // The handler is detached while items are cleared and the
                                // selection is set, so FilterBroker does not run against a
                                // half-built list; it is reattached at the end.
                                comboBox_type.SelectionChanged -= comboBox_type_SelectionChanged;
                                comboBox_type.Items.Clear();

                                ComboBoxItem item_all = new ComboBoxItem();
                                item_all.Content = Func.GetResource("SM.k402", "All").ToString();
                                // Tag -1 marks "All", which FilterBroker treats as no category
                                // filter.
                                item_all.Tag = -1;
                                comboBox_type.Items.Add(item_all);
                                comboBox_type.SelectedIndex = 0;

                                foreach (int key in dict_category.Keys)
                                {
                                    string value = dict_category[key];

                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Content = value;
                                    // The category id in Tag is the key FilterBroker uses in
                                    // dict_cate_broker.
                                    item.Tag = key;

                                    comboBox_type.Items.Add(item);
                                }

                                comboBox_type.SelectionChanged += comboBox_type_SelectionChanged;
                            }
                            ));

                            // Rebuilds the tiles from dict_broker; new tiles start visible,
                            // matching the "All" selection and the empty search set earlier.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                            {                                
                                wrapPanel.Children.Clear();

                                foreach (int broker_id in dict_broker.Keys)
                                {
                                    JObject obj = dict_broker[broker_id];

                                    string name = "";
                                    if (obj["name"] != null)
                                        name = obj["name"].ToString();

                                    List<int> list_service_id = new List<int>();

                                    if (obj["touServices"] != null)
                                    {
                                        JObject obj_tour_service = obj["touServices"] as JObject;

                                        // Only the list under the current region is used. Example:
                                        // touServices {"R1":[3,5],"R2":[7]} with region "R1" gives
                                        // service ids 3 and 5.
                                        if (obj_tour_service[str_region] != null)
                                        {
                                            foreach (JToken token in obj_tour_service[str_region].ToArray())
                                            {
                                                int service_id = (int)token;
                                                list_service_id.Add(service_id);
                                            }
                                        }                                            
                                    }

                                    BrokerListItem item = new BrokerListItem();
                                    item.parent_win = parent_win;

                                    item.text_name.Text = name;
                                    item.list_service_id = list_service_id;
                                    // The broker id in Tag lets FilterBroker test membership in a
                                    // category's list.
                                    item.Tag = broker_id;

                                    this.wrapPanel.Children.Add(item);
                                }
                            }
                            ));
                        }
                    }
                    catch (WebException webEx)
                    {
                        // Network failures log the WebException status and show the error banner
                        // in place of the loading animation; any other exception is only logged.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "WebException " + webEx.Message + Environment.NewLine + webEx.StackTrace + Environment.NewLine + webEx.Status });

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                        {                            
                            DownloadInfoIndicator2.Visibility = Visibility.Hidden;
                            border_error.Visibility = Visibility.Visible;
                        }
                        ));
                    }
                    catch (Exception ex)
                    {                                                
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
                // The worker runs in the multithreaded apartment; it reaches controls only through
                // the dispatcher.
                thd.SetApartmentState(ApartmentState.MTA);
                thd.Start();                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Changing category re-filters with the current search text.
        /// </summary>
        private void comboBox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {                
                FilterBroker();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }            
        }

        /// <summary>
        /// An item is visible when the category is "All" or its broker id is in that category's
        /// list, and its name contains the search text case-insensitively. Example: category 2 and
        /// search "AB" show an item named "Xab" only if its id is in dict_cate_broker[2]. Empty
        /// search text matches every name.
        /// </summary>
        private void FilterBroker()
        {
            try
            {                
                ComboBoxItem cboItem = comboBox_type.SelectedItem as ComboBoxItem;
                // The selection is null while the combo box is empty, such as before the first
                // load finishes, and then no item changes.
                if (cboItem == null)
                    return;

                int index = (int)cboItem.Tag;
                // Both the search text and each name are lowercased, which makes the substring
                // match case-insensitive.
                string search = textBox_search.Text.ToLower();
                
                if (index == -1)
                {
                    foreach(BrokerListItem item in wrapPanel.Children)
                    {
                        if (search == "")
                            item.Visibility = Visibility.Visible;
                        else
                        {
                            if (item.text_name.Text.ToLower().Contains(search))
                                item.Visibility = Visibility.Visible;
                            else
                                item.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    foreach (BrokerListItem item in wrapPanel.Children)
                    {
                        int broker_id = (int)item.Tag;

                        if (dict_cate_broker[index].Contains(broker_id))
                        {
                            if (search == "")
                                item.Visibility = Visibility.Visible;
                            else
                            {
                                if (item.text_name.Text.ToLower().Contains(search))
                                    item.Visibility = Visibility.Visible;
                                else
                                    item.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                            item.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
