/*
 * Refreshes the app catalogue and drives automatic app updates. LoadAppsIdFromServer first shows
 * any cached list and picks the region setting. A background thread then either fetches a JSON
 * list with a GET to a configured URL, or scans locally installed app folders and posts their IDs
 * and versions to the servlet, whose reply arrives in FinishWebRequest. Both replies go through
 * UpdateAppListFromJsonString and CheckFavoriteApps. SetAutoUpdateTimer may then arm a one-shot
 * timer whose callback, AutoUpdateApp, collects apps needing updates into the shared static
 * update_queue, drops running ones, marks the rest as waiting in the UI and lets CheckUpdateQueue
 * start them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using I4Framework;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using APPManager.Download;
using System.Threading;
using System.Windows.Threading;
using TCoreAPI;
namespace APPManager {
    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : UserControl {

        /// <summary>
        /// key is sent only in the servlet request as "KEY"; the URL branch ignores it. The method
        /// returns as soon as the worker thread is started, so the list may not be refreshed when
        /// it returns.
        /// </summary>
        public void LoadAppsIdFromServer(string key = "") {
            try {
                // Category loading runs on the calling thread, before any list work, and only in
                // manager mode "2" or window postfix "4".
                if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                    LoadCatetory();
                }
                // The cached list is read only while json_appIdList is empty. Once a cached value
                // has been loaded into the field, later calls skip this step and rely on the
                // network refresh alone.
                if (json_appIdList == "") {
                    try {
                        json_appIdList = Func.GetAppPermanentData("AppIdList", "").ToString();
                    } catch (Exception ex) {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        // After a read failure the field is reset to "", so the cached list is not
                        // shown now and the next call tries the cache again.
                        json_appIdList = "";
                    }
                    if (!String.IsNullOrEmpty(json_appIdList)) {
                        UpdateAppListFromJsonString(json_appIdList, true);
                    }
                }
                
                #region Check Market Selection For MC
                // TCSystemName is read once here and captured by the worker thread for the TOUCAN
                // check in the servlet branch.
                string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                // MC systems not listed in all_mc_system_name take regions from MCPROREGIONS when
                // Common.LoginMCPRO is 1. Every other case, including listed MC names, uses
                // REGIONS. An unset value defaults to "0".
                if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName))
                {
                    if (Common.LoginMCPRO == 1)
                    {
                        MainContent.AppRegions = Func.GetAppGlobalPermanentData("MCPROREGIONS", "0", false).ToString();
                    }
                    else
                    {
                        MainContent.AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                    }
                }
                else
                {
                    MainContent.AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                }
                #endregion

                // Network and disk work run off the caller's thread. The lambda needs its own
                // try/catch because an exception thrown there would not reach the outer catch, and
                // an unhandled exception on a thread ends the process.
                Thread thr = new Thread(new ThreadStart(() => { //Begin thr() block
                    try {
                    // Mode "2" fetches the whole list from a URL template. Every other mode
                    // reports the installed versions to the servlet.
                    if (MainContent.NewAppManager == "2") {
                        string json_url = Func.GetAppGlobalPermanentData("AppListURL", "", false);

                        // When AppListURL is unset nothing is fetched, but SetAutoUpdateTimer
                        // below still runs.
                        if (json_url != "") {
                            #region SET_Region
                            string LANG = "en_us";
                            // Only the traditional and simplified Chinese cultures map to other
                            // codes; any other culture falls back to en_us.
                            if (Prop.AppCulture.ToLower() == "zh-cht") {
                                LANG = "zh_tw";
                            } else if (Prop.AppCulture.ToLower() == "zh-chs") {
                                LANG = "zh_cn";
                            }
                            string regionValue = "";
                            string[] regions = MainContent.AppRegions.Split(',');
                            // The first region fills the [REGION] placeholder and each further one
                            // is appended as "&r=value". For example, AppRegions "1,3,5" gives
                            // "1&r=3&r=5". A single value, including the default "0", is used as
                            // is.
                            if (regions.Length > 1) {
                                foreach (string region in regions) {
                                    if (regionValue == "") {
                                        regionValue += region;
                                    } else {
                                        regionValue = regionValue + "&r=" + region;
                                    }
                                }
                            } else {
                                regionValue = MainContent.AppRegions;
                            }
                            
                            json_url = json_url.Replace("[REGION]", regionValue).Replace("[LANG]", LANG);
                            #endregion

                            #region API_GetAppJSON
                            // Synchronous GET with a 10 second timeout, with keep-alive and
                            // Expect: 100-continue turned off. A timeout or an HTTP error status
                            // throws WebException. The thread's catch logs it, which also skips
                            // SetAutoUpdateTimer.
                            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(json_url);
                            if (MainContent.m_proxy != null) {
                                req.Proxy = MainContent.m_proxy;
                            }
                            req.Method = "GET";
                            req.KeepAlive = false;
                            req.ServicePoint.Expect100Continue = false;
                            req.ContentType = "text/plain";
                            req.Timeout = 10000; //mil seconds

                            using (HttpWebResponse httpres = (HttpWebResponse)req.GetResponse()) {
                                using (Stream sm = httpres.GetResponseStream()) {
                                    if (sm == null) {
                                    }
                                    else {
                                        // The body is decoded as UTF-8 whatever charset the
                                        // response declares.
                                        Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                                        StreamReader reader = new StreamReader(sm, encoding);
                                        String sResult = reader.ReadToEnd();
                                        reader.Close();
                                        sm.Close();
                                        if (sResult != null) {
                                            // The parsed object is discarded. Parsing first makes
                                            // malformed JSON throw here, before the app list is
                                            // touched, and the thread's catch then logs it.
                                            JsonConvert.DeserializeObject(sResult);
                                            UpdateAppListFromJsonString(sResult, false);
                                            CheckFavoriteApps();
                                        }
                                    }
                                }
                            }

                            if (req != null) {
                                req.Abort();
                                req = null;
                            }
                            #endregion
                        }
                    } else {
                        #region OldAppManager
                        // Each subfolder of AppFilesPath is treated as one installed app whose
                        // folder name is its app ID.
                        string[] apps = Directory.GetDirectories(MainContent.AppFilesPath);
                        List<Dictionary<string, string>> AppIDs = new List<Dictionary<string, string>>();
                        foreach (string filename in apps) {
                            try {
                                DirectoryInfo subdir = new DirectoryInfo(filename);
                                
                                //Check App Conflict
                                string subdirname = subdir.Name;
                                // Folders with a dot after the first character are skipped (for
                                // example "12345.bak", but not "12345"). So is any folder without
                                // AppInfo.xml or an APPVER entry. None of these are reported to
                                // the server.
                                if (subdirname.IndexOf('.') > 0) {
                                    continue;
                                }

                                string fname2 = filename + @"\AppInfo.xml";
                                if (!File.Exists(fname2)) {
                                    continue;
                                }
                                I4Framework.Serializable.Property<string, string> prop = APPManager.Download.AppInfo.GetAppInfoMap(fname2, this, true);
                                if (prop == null) {
                                    continue;
                                }
                                if (!prop.ContainsKey("APPVER")) {
                                    continue;
                                }
                                // Each entry serialises as {"ID": folder name, "VER": APPVER}
                                // inside the IDS array.
                                Dictionary<string, string> AppVer = new Dictionary<string, string>();
                                AppVer["ID"] = subdirname;
                                AppVer["VER"] = prop["APPVER"];
                                AppIDs.Add(AppVer);
                            } catch (Exception ex) {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadAppsIdFromServer] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                        WebRequestHelper klingonWebRequest = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");

                        // The request body carries the installed IDs plus fixed values: IDX 0, CNT
                        // 150, ALL true, CATETYPE "1" and an empty CATE. RV, REG and KEY come from
                        // shared state and the method argument.
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic["IDS"] = AppIDs;
                        dic["IDX"] = 0;
                        dic["CNT"] = 150;
                        dic["RV"] = MainContent.isReviewVersion;
                        dic["ALL"] = true;
                        dic["REG"] = MainContent.AppRegions;
                        dic["KEY"] = key;
                        dic["CATETYPE"] = "1";
                        dic["CATE"] = "";

                        // The culture name is lowercased and '-' becomes '_', so "zh-CHT" becomes
                        // "zh_cht". Unlike the URL branch, there is no zh_tw/zh_cn mapping, and
                        // en_us is expressed by leaving LANG out.
                        string LANG = Prop.AppCulture.ToLower().Replace('-', '_');
                        if (LANG != "en_us") {
                            dic["LANG"] = LANG;
                        }

                        //Toucan
                        if (TCSystemName.StartsWith("TOUCAN")) {
                            dic["SIDLIST"] = AppServiceKeyList;
                        }

                        string jsonstr = JsonConvert.SerializeObject(dic);
                        // The failure handler only logs, so a failed servlet call leaves the
                        // displayed list as it was.
                        klingonWebRequest.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(webReq_OnRequestFailedEvent);
                        // The reply is handled in FinishWebRequest through the AsyncCallback, not
                        // on this thread.
                        klingonWebRequest.Servlet(jsonstr, "AppIdList", new AsyncCallback(FinishWebRequest), true);
                        #endregion
                    }
                        // Reached only if the branch above did not throw. In the servlet branch it
                        // runs without waiting for the reply.
                        SetAutoUpdateTimer();
                    } catch (Exception ex) {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadAppsIdFromServer] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                })); //End thr() block
                // The apartment state must be set before Start; setting it on a started thread
                // throws.
                thr.SetApartmentState(ApartmentState.STA);
                thr.Start();
            } catch (Exception e) {
                // This catch covers only work done on the calling thread, before and while
                // starting the worker.
                Func.SystemLogger(Define.LogStatus.ERROR, "[LoadAppsIdFromServer] 3 " + this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Only logs the failure; no retry and no change to the list.
        /// </summary>
        private void webReq_OnRequestFailedEvent(object sender, EventArgs e) {
            Func.SystemLogger(Define.LogStatus.FAIL_MSG, this, "webReq_OnRequestFailedEvent");
        }

        private void SetAutoUpdateTimer() {
            try {
                // AlgoStarsOEM builds auto-update only when the global EnableAutoUpdateApp flag is
                // set to something other than "0"; an unset flag counts as "0".
                if (Common.version_type == Common.VersionType.AlgoStarsOEM && Func.GetAppGlobalPermanentData("EnableAutoUpdateApp", "0", false) == "0") {
                    return;
                }

                // The per-user AutoUpdateApp property must be "1". The timer is one-shot (period
                // 0): a new timer fires after 3 seconds, while an existing one is rescheduled to 1
                // second. AutoUpdateApp disposes and clears the timer once it finishes, so the 1
                // second path applies only when a previous timer has not fired or its run threw
                // before disposal.
                if (Func.GetAppCommonProperty("AutoUpdateApp", "0").ToString() == "1") {
                    if (autoUpdateTimer == null) {
                        autoUpdateTimer = new Timer(AutoUpdateApp, null, 3000, 0);
                    } else {
                        autoUpdateTimer.Change(1000, 0);
                    }
                }
            } catch (Exception e) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// The callback runs on a thread-pool thread, so every access to list items goes through
        /// Dispatcher.Invoke. Each Invoke blocks until its UI work is done, which keeps the phases
        /// in order: collect, prune running apps, then mark and start.
        /// </summary>
        private void AutoUpdateApp(object state) {
            try {
                DownloadingApp.cancelDownload = false;
                // Modes "1", "2" and postfix "4" use AppListItemSmall rows, while mode "0" uses
                // AppListItem.hasNewVersion. Any other mode queues nothing but still disposes the
                // timer.
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") { //oldApp = 0 newApp = 1

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        try {
                            foreach (AppListItemSmall i in AppManagement.self.stackPanel.Children) {
                                // A visible update button marks an app as outdated. The Contains
                                // check keeps each ID once, even if it was queued earlier and not
                                // yet processed.
                                if (i.btn_update.Visibility == Visibility.Visible && !MainContent.update_queue.Contains(i.appId)) {
                                    MainContent.update_queue.Add(i.appId);
                                }
                            }
                        } catch (Exception ex) {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    ));

                    // Runs outside the Dispatcher so the process scan does not hold the UI thread.
                    RemoveFromUpdateQueue();

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        try {
                            foreach (AppListItemSmall i in AppManagement.self.stackPanel.Children) {
                                if (MainContent.update_queue.Contains(i.appId)) {
                                    i.btn_update.IsEnabled = false;
                                    i.btn_delete.IsEnabled = false;
                                    // The label changes only while it still shows the localised
                                    // "Update" text, so a button showing any other text keeps it.
                                    if (i.btn_update.Content.ToString() == Func.GetResource("APPM.k1804", "Update").ToString()) {
                                        i.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                    }
                                }
                            }

                            // Large cards switch from the execute button to a disabled install
                            // button. "Waiting" is written only when the execute button showed Go
                            // or Execute.
                            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                                foreach (AppListItemBig2 i in MainContent.list_appListItemBig2) {
                                    if (MainContent.update_queue.Contains(i.appId)) {
                                        i.btn_execute.Visibility = Visibility.Collapsed;
                                        i.btn_install.Visibility = Visibility.Visible;
                                        i.btn_install.IsEnabled = false;
                                        if (i.btn_execute.Content.ToString() == Func.GetResource("APPM.k2005", "Go").ToString() || i.btn_execute.Content.ToString() == Func.GetResource("APPM.k2001", "Execute").ToString()) {
                                            i.btn_install.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                        }
                                    }
                                }
                            }

                            // These builds also show the waiting state on AppList rows, hiding the
                            // highlight and resetting the cursor to an arrow.
                            if (Common.version_type == Common.VersionType.AlgoStarsOEM || Common.version_type == Common.VersionType.MasterLink) {
                                foreach (var o in AppList.self.stackPanel1.Children) {
                                    if (o as AppListItem != null) {
                                        AppListItem i = o as AppListItem;
                                        if (MainContent.update_queue.Contains(i.appId)) {
                                            i.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString();
                                            i.text_status.Visibility = Visibility.Visible;
                                            i.border_highlight.Visibility = Visibility.Collapsed;
                                            i.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                                        }
                                    }
                                }
                            }

                            // Called inside the same Dispatcher call, so the first queued update
                            // starts on the UI thread right after the rows are marked.
                            CheckUpdateQueue();
                        } catch (Exception ex) {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    ));

                } else if (MainContent.NewAppManager == "0") {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        try {
                            foreach (var o in AppList.self.stackPanel1.Children) {
                                if (o as AppListItem != null) {
                                    AppListItem i = o as AppListItem;
                                    if (i.hasNewVersion && !MainContent.update_queue.Contains(i.appId)) {
                                        MainContent.update_queue.Add(i.appId);
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    ));

                    RemoveFromUpdateQueue();

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        try {
                            foreach (var o in AppList.self.stackPanel1.Children) {
                                if (o as AppListItem != null) {
                                    AppListItem i = o as AppListItem;
                                    if (MainContent.update_queue.Contains(i.appId)) {
                                        i.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString();
                                        i.text_status.Visibility = Visibility.Visible;
                                        i.border_highlight.Visibility = Visibility.Collapsed;
                                        i.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                                    }
                                }
                            }

                            CheckUpdateQueue();
                        } catch (Exception ex) {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    ));

                }

                // Disposing and clearing the timer makes the next SetAutoUpdateTimer create a
                // fresh timer with a 3 second delay. If an exception escapes earlier, this is
                // skipped and the timer is kept.
                if (autoUpdateTimer != null) {
                    autoUpdateTimer.Dispose();
                    autoUpdateTimer = null;
                }

            } catch (Exception e) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Drops from update_queue every app whose process runs from its folder, so running apps
        /// are not updated. A process matches when its main module path starts with AppRootPath +
        /// "AppFiles\" + the ID.
        /// </summary>
        private void RemoveFromUpdateQueue() {
            foreach (Process p in Process.GetProcesses()) {
                // Reading MainModule throws for processes that cannot be inspected; the empty
                // catch skips just that process. Iterating a ToList copy lets IDs be removed
                // inside the loop.
                try {
                    if (MainContent.update_queue != null) {
                        foreach (string id in MainContent.update_queue.ToList()) {
                            if (p.MainModule.FileName.StartsWith(Prop.AppRootPath + @"AppFiles\" + id)) {
                                MainContent.update_queue.Remove(id);
                            }
                        }
                    }
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Starts at most one update per call, and none while any list item reports isUpdateing. It
        /// takes the first queued ID, in queue order, that has a matching item, calls DoUpdate and
        /// removes the ID. IDs without an item stay queued. For example, with queue [A, B] and no
        /// item for A, B is updated and the queue becomes [A].
        /// </summary>
        public void CheckUpdateQueue() {
            try {
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {

                    foreach (var i in MainContent.list_appListItemSmall) {
                        if (i.isUpdateing) {
                            return;
                        }
                    }

                    string targetappid = "";
                    foreach (string id in MainContent.update_queue.ToList()) {
                        foreach (var i in MainContent.list_appListItemSmall) {
                            if (i.appId == id) {
                                targetappid = id;
                                var needOverWrite = true;
                                if (MainContent.update_queue.Contains(id)) {
                                    needOverWrite = false;
                                }
                                i.DoUpdate(false, false, false, needOverWrite);

                                MainContent.update_queue.Remove(targetappid);

                                return;
                            }
                        }

                    }
                } else if (MainContent.NewAppManager == "0") {
                    // Mode "0" follows the same rule over AppList rows, ignoring children that are
                    // not AppListItem.
                    foreach (var o in AppList.self.stackPanel1.Children) {
                        AppListItem i = o as AppListItem;
                        if (i != null) {
                            if (i.isUpdateing) {
                                return;
                            }
                        }
                    }

                    string targetappid = "";
                    foreach (string id in MainContent.update_queue.ToList()) {
                        foreach (var o in AppList.self.stackPanel1.Children) {
                            AppListItem i = o as AppListItem;
                            if (i != null) {
                                if (i.appId == id) {
                                    targetappid = id;
                                    i.DoUpdate(false, false);

                                    MainContent.update_queue.Remove(targetappid);

                                    return;
                                }
                            }
                        }
                    }
                }



            } catch (Exception e) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Completion callback for the servlet request. AsyncState must be the WebRequestState
        /// holding the original request. EndGetResponse throws on an HTTP error or timeout, and the
        /// catch only logs it.
        /// </summary>
        private void FinishWebRequest(IAsyncResult result) {

            try {
                using (HttpWebResponse httpres = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result)) {
                    // Only a 200 OK reply is read; any other status completes silently.
                    if (httpres.StatusCode == HttpStatusCode.OK) {
                        using (Stream sm = httpres.GetResponseStream()) {
                            string sResult = null;
                            // The reply is decompressed by hand when Content-Encoding is gzip.
                            // Text is decoded with the response's declared character set in both
                            // cases.
                            if (httpres.ContentEncoding == "gzip") {
                                //读压缩返回数据
                                StreamReader reader = new StreamReader(new System.IO.Compression.GZipStream(sm, System.IO.Compression.CompressionMode.Decompress), Encoding.GetEncoding(httpres.CharacterSet));
                                sResult = reader.ReadToEnd();
                                reader.Close();
                            } else {
                                StreamReader reader = new StreamReader(sm, Encoding.GetEncoding(httpres.CharacterSet));
                                sResult = reader.ReadToEnd();
                                reader.Close();
                            }

                            sm.Close();
                            httpres.Close();
                            if (sResult != null) {
                                // Handled like the URL branch, but without the prior JSON parse
                                // check. It runs on the callback thread rather than the UI thread.
                                UpdateAppListFromJsonString(sResult, false);
                                CheckFavoriteApps();
                            }
                        }//using (Stream sm = response.GetResponseStream())
                    }//if (httpres.StatusCode == HttpStatusCode.OK) {
                }
            } catch (Exception e) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

    } //public partial class MainContent : UserControl 
}
