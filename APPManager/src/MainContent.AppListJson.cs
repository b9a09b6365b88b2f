/*
 * Applies an app list, received as a JSON string, to the app manager's item lists and panels, and
 * drops items that the list no longer names. It handles two payload shapes. When NewAppManager is
 * "2", the string is a JSON array of app objects, filtered by review or release status. Otherwise
 * it is an object of arrays keyed CATE, DEL, HIDE and ADD; these update category names, delete
 * withdrawn apps, remove desktop shortcuts, and add or refresh apps and controllers. Parsing and
 * file work run on the calling thread, while most UI changes are queued to the Dispatcher, with
 * the shared Done event blocking after each per-app delegate. Kept ids gather in list_markeyToAdd,
 * which the final dispatcher passes use to reorder big items by AppItemOrder and to remove
 * unlisted ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.IO.Pipes;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Xml;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using I4Framework;
using I4Framework.Serializable;
using APPManager.Download;

using System.Windows.Forms.Integration;

namespace APPManager
{
	/// <summary>
	/// MainContent.xaml の相互作用ロジック
	/// </summary>
	public partial class MainContent : UserControl
	{
        /// <summary>
        /// Must run off the UI thread. It queues per-app delegates with Dispatcher.BeginInvoke and
        /// then blocks on Done.WaitOne, so a call on the dispatcher thread would wait on work that
        /// thread could no longer run. isCache is read only when refreshing an existing item in
        /// array mode, where it stops the tags from reloading. Any exception that escapes the inner
        /// handlers reaches the outer catch, which logs the current json_appIdList and skips every
        /// remaining step, including the isFirstLoad reset and the UpdateAppList and
        /// UpdateControllerList calls.
        /// </summary>
        private void UpdateAppListFromJsonString(string data, bool isCache)
        {
            try
            {
                // A new non-empty payload replaces json_appIdList and is stored through
                // Func.SetAppPermanentData under the AppIdList key. A payload equal to the stored
                // one causes no write, yet the code below still re-applies it to the UI. A null
                // data throws at Trim inside the try and is only logged.
                if (json_appIdList != data && data.Trim() != "")
                {
                    json_appIdList = data;
                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                }
                else if (data.Trim() == "")
                {
                    // A blank payload is reported, with a warning log and a tray message, but
                    // json_appIdList is left as it was. The code below therefore re-applies the
                    // previously stored list rather than clearing the UI.
                    Func.SystemLogger(Define.LogStatus.WARN, this, new string[] { "[UpdateAppListFromJsonString] app list data = " + data });
                    ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), Func.GetResource("APPM.k106", "App list error").ToString(), "", "", "", false, 0, 0, "", "", "", "", true);
                }
                else if (data.Trim() == "[]")
                {
                    Func.SystemLogger(Define.LogStatus.WARN, this, new string[] { "[UpdateAppListFromJsonString] app list data = " + data });
                    //'[]'代表已經確認沒有任何可用App
                    json_appIdList = data;
                    // In array mode, an empty array leaves list_markeyToAdd empty. The cleanup
                    // pass then removes every listed item except small items whose cancel button
                    // is visible.
                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                }

                // Holds the id of every app that should stay listed after this call. It is filled
                // on this thread and read by the dispatcher delegates, including the final cleanup
                // passes, which remove items whose id it lacks.
                List<string> list_markeyToAdd = new List<string>();
                if (NewAppManager == "2")
                {
                    // DeserializeObject without a type argument returns a JToken, and the as cast
                    // yields null for an object payload. In that case the block is skipped and
                    // list_markeyToAdd stays empty.
                    JArray jarray = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                    if (jarray != null)
                    {
                        // Each element is cast to JObject, and appid, appname, target_audience,
                        // force_update and category are read without null checks. A missing key or
                        // a non-object element throws to the outer catch and ends the whole
                        // update, because this loop has no per-item handler.
                        foreach (JObject jobj in jarray)
                        {
                            string appid = jobj["appid"].ToString();
                            string appname = jobj["appname"].ToString();
                            // A name held in dict_appName replaces the server's appname for this
                            // app's items and notifications.
                            if (dict_appName.ContainsKey(appid))
                                appname = dict_appName[appid];
                            string target_audience = jobj["target_audience"].ToString();
                            string force_update = jobj["force_update"].ToString();
                            string category = jobj["category"].ToString();
                            // These are the defaults used when the chosen version record lacks a
                            // field. status_code starts at "0", which neither filter below
                            // accepts, so a record without status_code is skipped.
                            string status_code = "0";
                            string version = "";
                            string description = "";
                            string updatedAt = "";
                            string update_info = "";
                            JArray jarray_tag = null;
                            // jarray_tag stays null when tags is absent or is not an array;
                            // StartLoadTag receives it either way.
                            if (jobj["tags"] != null)
                            {
                                jarray_tag = jobj["tags"] as JArray;
                            }
                            JObject review_obj = null;
                            bool tag_useReview = false;
                            // Chooses the version record. With isReviewVersion set and a review
                            // member present, review is used and tag_useReview is set; otherwise
                            // release is used. Example: isReviewVersion true but only release
                            // present means release is read, and the stricter release filter
                            // applies.
                            if (isReviewVersion && jobj["review"] != null)
                            {
                                review_obj = jobj["review"] as JObject;
                                tag_useReview = true;
                            }
                            if (review_obj == null && jobj["release"] != null)
                            {
                                review_obj = jobj["release"] as JObject;
                            }
                            // An entry with neither a review nor a release object never reaches
                            // list_markeyToAdd. Any existing item for that app is then removed by
                            // the cleanup pass.
                            if (review_obj != null)
                            {
                                // Values in the version record override the top-level force_update
                                // and the "0" status default.
                                if (review_obj["status_code"] != null)
                                    status_code = review_obj["status_code"].ToString();
                                if (review_obj["force_update"] != null)
                                    force_update = review_obj["force_update"].ToString();
                                if (tag_useReview)
                                {
                                    // Review mode keeps status codes "06", "08" and "12". For
                                    // example, "08" is kept and "03" is skipped through continue,
                                    // before any file or UI work.
                                    if (status_code != "06" && status_code != "08" && status_code != "12")
                                        continue;

                                    list_markeyToAdd.Add(appid);
                                }
                                else
                                {
                                    // Release mode keeps only status "12". Any other code skips
                                    // the app before its id is recorded.
                                    if (status_code != "12") //目前Big版只放正式發佈的App
                                        continue;
                                    list_markeyToAdd.Add(appid);
                                }
                                // These display fields are optional; absent ones stay empty
                                // strings, which the UI update writes as they are.
                                if (review_obj["version"] != null)
                                    version = review_obj["version"].ToString();
                                if (review_obj["description"] != null)
                                    description = review_obj["description"].ToString();
                                if (review_obj["updatedAt"] != null)
                                    updatedAt = review_obj["updatedAt"].ToString();
                                if (review_obj["update_info"] != null)
                                    update_info = review_obj["update_info"].ToString();
                                // The app counts as installed only if its AppInfo.xml exists and
                                // both the read and any rewrite succeed. A parse or write error
                                // leaves appIsInstalled false, so the UI step treats the app as
                                // not installed.
                                string infoPath = AppFilesPath + appid + @"\" + "AppInfo.xml";
                                bool appIsInstalled = false;
                                if (System.IO.File.Exists(infoPath))
                                {
                                    //更新FORCE
                                    try
                                    {
                                        Property<string, string> data_info = new Property<string, string>();
                                        using (XmlTextReader reader = new XmlTextReader(infoPath))
                                        {
                                            // With XmlResolver set to null, the reader does not
                                            // resolve external resources named in the file.
                                            reader.XmlResolver = null;
                                            data_info.ReadXml(reader);
                                            // The reader is closed before the writer opens the
                                            // same path, so the rewrite is not blocked by the
                                            // reader's open file handle.
                                            reader.Close();
                                            // AppInfo.xml is rewritten only when FORCE is missing
                                            // or differs from the server value. For example, a
                                            // stored "0" against a server "1" sets FORCE to "1"
                                            // and writes the whole property map back, indented, in
                                            // UTF-8.
                                            if (!data_info.ContainsKey("FORCE") || (data_info.ContainsKey("FORCE") && data_info["FORCE"] != force_update))
                                            {
                                                data_info["FORCE"] = force_update;
                                                using (XmlTextWriter writer = new XmlTextWriter(infoPath, System.Text.Encoding.UTF8))
                                                {
                                                    writer.Formatting = System.Xml.Formatting.Indented;
                                                    data_info.WriteXml(writer);
                                                    writer.Close();
                                                }
                                            }
                                        }
                                        appIsInstalled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }
                                // Done is reset before queuing, so WaitOne blocks until this app's
                                // delegate signals in its finally block. This applies UI updates
                                // one app at a time, and it keeps the delegate's reads of
                                // list_markeyToAdd from overlapping this thread's appends.
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                                {
                                    try
                                    {
                                        // appItemExist marks a match in either the big list or the
                                        // management panel. isChecking is set only by a big-list
                                        // match, so CheckVersion runs only for apps already in
                                        // list_appListItemBig2.
                                        bool appItemExist = false;

                                        bool isChecking = false;
                                        AppListItemBig2 appListItemBig = null;
                                        AppListItemSmall appListItemSmall = null;
                                        AppListItemSmall2 appListItemSmall2 = null;

                                        foreach (AppListItemBig2 item in list_appListItemBig2)
                                        {
                                            if (item != null && item.appId == appid)
                                            {
                                                appItemExist = true;
                                                isChecking = true;
                                                appListItemBig = item;
                                                break;
                                            }
                                        }
                                        // forceUpdate is refreshed on any match before the
                                        // new-or-existing branch runs, so it is current even if a
                                        // later step throws.
                                        if (appListItemBig != null)
                                            appListItemBig.forceUpdate = force_update;

                                        // Every child of the management panel is cast to
                                        // AppListItemSmall. Any other child type throws and is
                                        // caught below, which skips this app's UI update.
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                        {
                                            if (item.appId == appid)
                                            {
                                                appItemExist = true;
                                                appListItemSmall = item;
                                                break;
                                            }
                                        }
                                        if (appListItemSmall != null)
                                            appListItemSmall.forceUpdate = force_update;

                                        // For a new app, this builds a big item, a small item and,
                                        // when MainWindowPostfix is "4", a second small item,
                                        // registering each in its list. The big item goes straight
                                        // into AppList3 only when no saved AppItemOrder exists;
                                        // otherwise the ordering pass near the end adds it in
                                        // saved order.
                                        if (!appItemExist && list_markeyToAdd.Contains(appid))
                                        {
                                            appListItemBig = new AppListItemBig2(appid, appname, version, status_code, category, force_update, target_audience);
                                            list_appListItemBig2.Add(appListItemBig);
                                            appListItemBig.appTag.appid = appid;
                                            // The tag loader gets the app id before StartLoadTag
                                            // receives the tag array.
                                            appListItemBig.appTag.StartLoadTag(jarray_tag);
                                            if(AppItemOrder.Count == 0)
                                                AppList3.self.AddAppListItem(appListItemBig);
                                            appListItemSmall = new AppListItemSmall(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);
                                            list_appListItemSmall.Add(appListItemSmall);

                                            if (MainWindowPostfix == "4")
                                            {
                                                appListItemSmall2 = new AppListItemSmall2(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);
                                                list_appListItemSmall2.Add(appListItemSmall2);
                                            }

                                            // An installed app is added to the management panel,
                                            // and with postfix "4" also to the second panel and
                                            // the menu. An uninstalled app only triggers a new-app
                                            // tray message, and only when this is not the first
                                            // load, ShowApps is "1" and the NewAppAlertMessage
                                            // property is "1" (its default).
                                            if (appIsInstalled)
                                            {
                                                AppManagement.self.AddItem(appListItemSmall);
                                                if (MainWindowPostfix == "4")
                                                {
                                                    AppManagement2.self.AddItem(appid);
                                                    AddAppMenuItem(appid, appname);
                                                }
                                            }
                                            else if(!isFirstLoad && ShowApps == "1" && Func.GetAppCommonProperty("NewAppAlertMessage", "1").ToString() == "1")
                                            {
                                                ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), Func.GetResource("APPM.k916", null).ToString() + " - " + appname, "", appid, version, true, 0, 0, "", "", "", "", true);
                                            }
                                        }
                                        else
                                        {//如果已存在了，就做一些檢查工作吧
                                            if (appListItemBig != null)
                                            {
                                                // Tags are reloaded only for fresh data; a cached
                                                // payload keeps the tags already loaded.
                                                if (!isCache)
                                                {
                                                    appListItemBig.appTag.appid = appid;
                                                    appListItemBig.appTag.StartLoadTag(jarray_tag);
                                                }

                                                appListItemBig.appName = appname;
                                                appListItemBig.text.Text = appname;
                                                // The category label changes only when hash_cate_des
                                                // has an entry for the category plus the current
                                                // culture. In array mode, this method does not fill
                                                // that table.
                                                if (this.hash_cate_des.ContainsKey(category + Prop.AppCulture))
                                                    appListItemBig.text_category.Text = this.hash_cate_des[category + Prop.AppCulture].ToString();
                                                appListItemBig.statusCode = status_code;
                                                appListItemBig.appNewVersion = version;
                                                // text_targetAudience shows the raw target_audience
                                                // string from the payload.
                                                appListItemBig.text_targetAudience.Text = target_audience;
                                            }
                                            if (appListItemSmall != null)
                                            {
                                                appListItemSmall.appName = appname;
                                                appListItemSmall.text.Text = appname;
                                                appListItemSmall.statusCode = status_code;
                                                appListItemSmall.appNewVersion = version;
                                                appListItemSmall.description = description;
                                                appListItemSmall.text.Text = appListItemSmall.appName;
                                                appListItemSmall.text_newVersion.Text = appListItemSmall.appNewVersion;
                                                // Keeps the part before the first space and turns
                                                // dashes into slashes, so "YYYY-MM-DD hh:mm" becomes
                                                // "YYYY/MM/DD".
                                                appListItemSmall.text_updatedAt.Text = updatedAt.Split(new char[] { ' ' })[0].Replace("-", "/");
                                                // SetUpdateInfo receives the update notes together
                                                // with the description assigned just above.
                                                appListItemSmall.SetUpdateInfo(update_info, appListItemSmall.description);

                                                // Only an app found in the big list has its
                                                // installed version compared against the new one.
                                                if (isChecking)
                                                    appListItemSmall.CheckVersion(version);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    finally
                                    {
                                        // Signalling in finally lets the waiting thread resume
                                        // even when the update threw; without it, WaitOne would
                                        // never return.
                                        Done.Set();
                                    }
                                }));
                                Done.WaitOne();
                            }
                        }
                    }
                }
                else
                {
                    // In keyed mode, the payload is an object whose CATE, DEL, HIDE and ADD
                    // members are arrays of objects. DEL and ADD are indexed without a key check,
                    // so a payload missing either one throws to the outer catch after the earlier
                    // sections have run.
                    rootdict = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(json_appIdList);
                    if (hash_cate_des != null)
                    {
                        // The category table is cleared and rebuilt from CATE, so categories
                        // dropped from the payload lose their names. Without a CATE member, the
                        // table stays empty for the ADD step.
                        hash_cate_des.Clear();
                    }
                    if (rootdict.ContainsKey("CATE"))
                    {
                        foreach (JObject item in rootdict["CATE"])
                        {
                            // Each object's properties become a string map. CATE and DES must
                            // exist, or KeyNotFoundException aborts the whole update, because this
                            // loop has no per-item handler.
                            var dict = item.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                            string cate = dict["CATE"];
                            // DES holds names separated by '|' in the order English, traditional
                            // Chinese, simplified Chinese, and an empty Chinese part falls back to
                            // the English one. Example: "A|B|" gives en-US "A", zh-CHT "B" and
                            // zh-CHS "A". Fewer than three parts throws IndexOutOfRangeException
                            // to the outer catch.
                            string[] name_strs = dict["DES"].Split('|');
                            // A resource named AppCategory.k plus the category code takes
                            // precedence over DES and is stored under all three cultures.
                            string localized_cate_name = Func.GetResource("AppCategory.k" + cate, "").ToString();
                            if (localized_cate_name != "")
                            {
                                hash_cate_des[cate + "en-US"] = localized_cate_name;
                                hash_cate_des[cate + "zh-CHT"] = localized_cate_name;
                                hash_cate_des[cate + "zh-CHS"] = localized_cate_name;
                            }
                            else
                            {
                                hash_cate_des[cate + "en-US"] = name_strs[0];
                                hash_cate_des[cate + "zh-CHT"] = name_strs[1] == "" ? name_strs[0] : name_strs[1];
                                hash_cate_des[cate + "zh-CHS"] = name_strs[2] == "" ? name_strs[0] : name_strs[2];
                            }
                        }
                        //如果是Category，那就可能修改了CATE，需要檢查List中是否存在該CATE並修改語系
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                        {
                            try
                            {
                                if (NewAppManager == "0")
                                {
                                    foreach (var item in AppList.self.stackPanel1.Children)
                                    {
                                        AppListCategoryItem appListItem = item as AppListCategoryItem;
                                        if (appListItem != null)
                                        {
                                            // A header whose category has no entry for the current
                                            // culture throws here, and relabelling of the
                                            // remaining headers stops.
                                            appListItem.text.Text = hash_cate_des[appListItem.cate + Prop.AppCulture].ToString();
                                        }
                                    }
                                    foreach (var item in AppList.self.stackPanel2.Children)
                                    {
                                        AppListCategoryItem appListItem = item as AppListCategoryItem;
                                        if (appListItem != null)
                                        {
                                            appListItem.text.Text = hash_cate_des[appListItem.cate + Prop.AppCulture].ToString();
                                        }
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                    }
                    // Only entries with DELC set to "1" are acted on; the rest are ignored. Each
                    // entry has its own handler, so a bad entry is logged and the loop moves on.
                    foreach (JObject item in rootdict["DEL"])//設定要移除的App
                    {
                        try
                        {
                            var dict = item.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                            string appid = dict["ID"];
                            string remote_ver = dict["VER"];
                            if (dict["DELC"] == "1")//This tag will only be in json_delList but not in json_appIdList.
                            {
                                // appDir is checked against AppFilesPath before anything is
                                // deleted. An id that resolves outside that folder, such as "..",
                                // is logged and skipped.
                                string appDir = AppFilesPath + appid + @"\";
                                if (!IsPathInsideFolder(appDir, AppFilesPath))
                                {
                                    Func.SystemLogger(Define.LogStatus.WARN, this, new string[] { "[UpdateAppListFromJsonString] invalid app id " + appid });
                                    continue;
                                }
                                // Without a readable AppInfo.xml, nothing more happens for this
                                // id, and its folder is left on disk.
                                Property<string, string> data_info = APPManager.Download.AppInfo.GetAppInfoMap(appDir + "AppInfo.xml", this, true);
                                if (data_info != null)
                                {
                                    ///強制關閉App: UID Registry機制;EXE名稱檢查程序統一做法
                                    string exe = appDir + data_info["APPDIR"] + @"\" + data_info["APPEXE"];
                                    Encoding txt_encoding = Encoding.GetEncoding(data_info.ContainsKey("ZIPENCODE") ? data_info["ZIPENCODE"] : Func.GetAppProperty("AppBinaryEncoding", "UTF8").ToString());
                                    string name = (data_info["APPNAME"].ToString());
                                    if (dict_appName.ContainsKey(appid))
                                        name = dict_appName[appid];
                                    // ProcessRunning receives the executable, id and display name.
                                    // When it returns true, the app is left installed, and this
                                    // entry is retried on a later payload that still lists it.
                                    if (ProcessRunning(exe, appid, name, true, true))
                                        continue;
                                    try
                                    {
                                        // Func.WriteRegistry is called with the app's UID before
                                        // deletion. A failure is logged and does not stop the
                                        // removal.
                                        Func.WriteRegistry(data_info["UID"], "temp");
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    Func.SystemLogger(Define.LogStatus.WARN, this, new string[] { "App下架，並且設定強制移除App " + appid });
                                    //刪除目錄
                                    if (System.IO.Directory.Exists(appDir))
                                    {
                                        DeleteDirectory(appDir, this);
                                    }
                                    //Remove Appitem from AppList                                    
                                    if (NewAppManager == "2" || MainWindowPostfix == "4")
                                    {
                                        List<AppListItemSmall> removingquelist = new List<AppListItemSmall>();
                                        foreach (var item2 in AppManagement.self.stackPanel.Children)
                                        {
                                            AppListItemSmall appListItem = item2 as AppListItemSmall;
                                            if (appListItem != null && appListItem.appId == appid)
                                            {
                                                removingquelist.Add(appListItem);
                                            }
                                        }
                                        foreach (var item3 in removingquelist)
                                        {
                                            AppManagement.self.stackPanel.Children.Remove(item3);
                                        }
                                        // With postfix "4", the matching AppListItemSmall2 entries
                                        // are also removed from the second management panel, in
                                        // the same collect-then-remove way.
                                        if (MainWindowPostfix == "4")
                                        {
                                            List<AppListItemSmall2> removingquelist2 = new List<AppListItemSmall2>();
                                            foreach (var item2 in AppManagement2.self.stackPanel.Children)
                                            {
                                                AppListItemSmall2 appListItem = item2 as AppListItemSmall2;
                                                if (appListItem != null && appListItem.appId == appid)
                                                {
                                                    removingquelist2.Add(appListItem);
                                                }
                                            }
                                            foreach (var item3 in removingquelist2)
                                            {
                                                AppManagement2.self.stackPanel.Children.Remove(item3);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        List<AppListItem> removingquelist = new List<AppListItem>();
                                        foreach (var item2 in AppList.self.stackPanel1.Children)
                                        {
                                            AppListItem appListItem = item2 as AppListItem;
                                            if (appListItem != null && appListItem.appId == appid)
                                            {
                                                removingquelist.Add(appListItem);
                                            }
                                        }
                                        foreach (var item3 in removingquelist)
                                        {
                                            AppList.self.stackPanel1.Children.Remove(item3);
                                        }
                                    }
                                    // Each completed remote removal is logged through
                                    // LogMemberAction with the login id, app id, remote version
                                    // and regions, tagged "REMOTE DEL".
                                    LogMemberAction action_log = new LogMemberAction();
                                    action_log.LogAction(login_id, appid, remote_ver, AppRegions, "REMOTE DEL");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[UpdateAppListFromJsonString] 3 " + ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    // HIDE entries name desktop shortcuts to delete: NAME plus ".lnk" in the
                    // desktop folder. The file is deleted only if the resolved path stays inside
                    // the desktop folder and the file exists; for example, NAME "..\x" resolves to
                    // the desktop's parent and is rejected.
                    if (rootdict.ContainsKey("HIDE"))
                    {
                        foreach (JObject item in rootdict["HIDE"])
                        {
                            try
                            {
                                var dict = item.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                                if (dict.ContainsKey("NAME"))
                                {
                                    //找桌面捷徑
                                    string desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).ToString();
                                    string shortcut = desktop + @"\" + dict["NAME"] + @".lnk";
                                    if (IsPathInsideFolder(shortcut, desktop) && System.IO.File.Exists(shortcut))
                                        System.IO.File.Delete(shortcut);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }
                    }

                    // list_controller is emptied here and refilled by the controller delegates
                    // below, so after this pass it holds the controllers named in this ADD list.
                    list_controller.Clear();
                    foreach (JObject item in rootdict["ADD"])//新增或修改
                    {
                        try
                        {
                            // ID, NAME, VER, CATE, TIME and STATUS are read with no key check,
                            // while FORCE defaults to "0". A missing key or a non-numeric CATE is
                            // caught by this entry's handler, and the entry is skipped.
                            var dict = item.Properties().ToDictionary(p => p.Name, p => (string)p.Value);

                            // The id is recorded before the other keys are read. An entry that
                            // fails later therefore still keeps its existing item out of the
                            // cleanup removal.
                            list_markeyToAdd.Add(dict["ID"]);
                            string appid = dict["ID"];
                            string appname = dict["NAME"];
                            if (dict_appName.ContainsKey(appid))
                                appname = dict_appName[appid];
                            string appversion = dict["VER"];
                            string category = dict["CATE"];
                            string time = dict["TIME"];
                            string status = dict["STATUS"];
                            string force_update = dict.ContainsKey("FORCE") ? dict["FORCE"] : "0";
                            // A negative CATE marks a controller rather than an app. For example,
                            // "-1" takes the controller path and "3" takes the app path.
                            if (int.Parse(category) < 0)
                            {
                                //是控制程式，所以搜集起來單獨放在左邊欄位中
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                                {
                                    try
                                    {
                                        // These are updated on the dispatcher thread.
                                        // hash_controllerVersion keeps the remote version for each
                                        // controller id, and it is read back as remote_ver just
                                        // below.
                                        list_controller.Add(appid);
                                        hash_controllerVersion[appid] = appversion;
                                        //先檢查本機版本，若與遠端不同，則進行下載與更新
                                        bool needToDownload = false;
                                        bool isInstalled = true;
                                        string remote_ver = hash_controllerVersion[appid].ToString();
                                        string local_ver = "";
                                        string appDir = controllerPath + appid + @"\";
                                        // A controller folder that does not exist means a download
                                        // is needed. Otherwise the local VERSION from
                                        // SettingInfo.xml, left empty if unreadable, goes with the
                                        // remote version to CompareVersion, and a true result
                                        // starts a download with isInstalled false.
                                        if (!Directory.Exists(appDir))
                                        {
                                            needToDownload = true;
                                            isInstalled = true;
                                        }
                                        else
                                        {
                                            Property<string, string> data_info = APPManager.Download.AppInfo.GetAppInfoMap(appDir + "SettingInfo.xml", this, false);
                                            if (data_info != null)
                                            {
                                                local_ver = data_info["VERSION"];
                                            }
                                            if (CompareVersion(remote_ver, local_ver))
                                            {
                                                needToDownload = true;
                                                isInstalled = false;
                                            }
                                        }
                                        if (needToDownload)
                                        {
                                            // Opens a DownloadingApp window owned by the main
                                            // window and wires its failure, download-complete and
                                            // install-complete handlers. It then starts the
                                            // download, handing over the local version, time,
                                            // status and category.
                                            DownloadingApp downloadingWindow = new DownloadingApp(appid,
                                                                                                                            appname,
                                                                                                                            local_ver,
                                                                                                                            time,
                                                                                                                            status,
                                                                                                                            category,
                                                                                                                            false,
                                                                                                                            isInstalled);//有需要才下載檔案
                                            downloadingWindow.Owner = Application.Current.MainWindow;
                                            downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                                            downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                                            downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                                            downloadingWindow.StartDownload();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[UpdateAppListFromJsonString] 4 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    finally
                                    {
                                        Done.Set();
                                    }
                                }));
                            }
                            else
                            {
                                // The app path does the same FORCE sync as array mode. The
                                // resulting appIsInstalled decides which panel gets a new item and
                                // whether a tray message appears.
                                string infoPath = AppFilesPath + appid + @"\" + "AppInfo.xml";
                                bool appIsInstalled = false;
                                if (System.IO.File.Exists(infoPath))
                                {
                                    //更新FORCE
                                    try
                                    {
                                        Property<string, string> data_info = new Property<string, string>();
                                        using (XmlTextReader reader = new XmlTextReader(infoPath))
                                        {
                                            reader.XmlResolver = null;
                                            data_info.ReadXml(reader);
                                            reader.Close();
                                            if (!data_info.ContainsKey("FORCE") || (data_info.ContainsKey("FORCE") && data_info["FORCE"] != force_update))
                                            {
                                                data_info["FORCE"] = force_update;
                                                using (XmlTextWriter writer = new XmlTextWriter(infoPath, System.Text.Encoding.UTF8))
                                                {
                                                    writer.Formatting = System.Xml.Formatting.Indented;
                                                    data_info.WriteXml(writer);
                                                    writer.Close();
                                                }
                                            }
                                        }
                                        appIsInstalled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }
                                // Same per-app handshake as array mode: reset, queue, and wait at
                                // the end of this entry's body.
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                                {
                                    try
                                    {
                                        //check category
                                        //防呆機制，如果今天有新Category來，那就加入到Category
                                        if (AppList.self != null)
                                        {
                                            //檢查ItemCategory是否存在，若否則加入
                                            bool category_found_left = false;
                                            bool category_found_right = false;
                                            foreach (var item2 in AppList.self.stackPanel1.Children)
                                            {
                                                AppListCategoryItem appListItem = item2 as AppListCategoryItem;
                                                if (appListItem != null && appListItem.cate == category)
                                                {
                                                    category_found_left = true;
                                                    break;
                                                }
                                            }
                                            foreach (var item2 in AppList.self.stackPanel2.Children)
                                            {
                                                AppListCategoryItem appListItem = item2 as AppListCategoryItem;
                                                if (appListItem != null && appListItem.cate == category)
                                                {
                                                    category_found_right = true;
                                                    break;
                                                }
                                            }
                                            if (!category_found_left)//加入ItemCategory
                                            {
                                                AppListCategoryItem appListCategoryItem = new AppListCategoryItem() { };
                                                appListCategoryItem.cate = category;
                                                appListCategoryItem.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                if (AppCategoryOrder == "")
                                                    appListCategoryItem.Visibility = System.Windows.Visibility.Hidden;
                                                AppList.self.stackPanel1.Children.Add(appListCategoryItem);
                                            }
                                            if (!category_found_right)//加入ItemCategory
                                            {
                                                AppListCategoryItem appListCategoryItem = new AppListCategoryItem() { };
                                                appListCategoryItem.cate = category;
                                                appListCategoryItem.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                if (AppCategoryOrder == "")
                                                    appListCategoryItem.Visibility = System.Windows.Visibility.Hidden;
                                                AppList.self.stackPanel2.Children.Add(appListCategoryItem);
                                            }
                                        }
                                        //檢查Item是否存在，若否則加入
                                        bool itemExist = false;
                                        bool isChecking = false;
                                        AppListItem appListItem1 = null;
                                        AppListItemBig appListItemBig = null;
                                        AppListItemBig2 appListItemBig2 = null;
                                        AppListItemSmall appListItemSmall = null;
                                        AppListItemSmall2 appListItemSmall2 = null;
                                        // Mode "1" searches list_appListItemBig and
                                        // list_appListItemSmall. Mode "2" and postfix "4" search
                                        // list_appListItemBig2 and the live management panel
                                        // children instead.
                                        if (NewAppManager == "1")
                                        {
                                            foreach (AppListItemBig item2 in list_appListItemBig)
                                            {
                                                if (item2 != null && item2.appId == dict["ID"])
                                                {
                                                    itemExist = true;
                                                    isChecking = true;
                                                    appListItemBig = item2;
                                                    break;
                                                }
                                            }
                                            if (appListItemBig != null)
                                                appListItemBig.forceUpdate = force_update;

                                            foreach (AppListItemSmall item2 in list_appListItemSmall)
                                            {
                                                AppListItemSmall appListItem = item2;
                                                if (appListItem.appId == dict["ID"])
                                                {
                                                    itemExist = true;
                                                    appListItemSmall = appListItem;
                                                    break;
                                                }
                                            }
                                            if (appListItemSmall != null)
                                                appListItemSmall.forceUpdate = force_update;
                                        }
                                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                        {
                                            foreach (AppListItemBig2 item2 in list_appListItemBig2)
                                            {
                                                if (item2 != null && item2.appId == dict["ID"])
                                                {
                                                    itemExist = true;
                                                    isChecking = true;
                                                    appListItemBig2 = item2;
                                                    break;
                                                }
                                            }
                                            if (appListItemBig2 != null)
                                                appListItemBig2.forceUpdate = force_update;

                                            foreach (var item2 in AppManagement.self.stackPanel.Children)
                                            {
                                                AppListItemSmall appListItem = item2 as AppListItemSmall;
                                                if (appListItem.appId == dict["ID"])
                                                {
                                                    itemExist = true;
                                                    appListItemSmall = appListItem;
                                                    break;
                                                }
                                            }
                                            if (appListItemSmall != null)
                                                appListItemSmall.forceUpdate = force_update;

                                            // With postfix "4", the second management panel is
                                            // searched as well, and its match gets the new
                                            // forceUpdate.
                                            if (MainWindowPostfix == "4")
                                            {
                                                foreach (var item2 in AppManagement2.self.stackPanel.Children)
                                                {
                                                    AppListItemSmall2 appListItem = item2 as AppListItemSmall2;
                                                    if (appListItem.appId == dict["ID"])
                                                    {
                                                        itemExist = true;
                                                        appListItemSmall2 = appListItem;
                                                        break;
                                                    }
                                                }
                                                if (appListItemSmall2 != null)
                                                    appListItemSmall2.forceUpdate = force_update;
                                            }
                                        }

                                        // When AppList.self exists, the classic panels are
                                        // searched in every mode. A match there overrides
                                        // appListItem1 and also counts as existing.
                                        if (AppList.self != null)
                                        {
                                            foreach (var item1 in AppList.self.stackPanel1.Children)
                                            {
                                                AppListItem itemp = item1 as AppListItem;
                                                if (itemp != null && itemp.appId == dict["ID"])
                                                {
                                                    itemExist = true;
                                                    isChecking = true;
                                                    appListItem1 = itemp;
                                                    break;
                                                }
                                            }
                                            foreach (var item1 in AppList.self.stackPanel2.Children)
                                            {
                                                AppListItem itemp = item1 as AppListItem;
                                                if (itemp != null && itemp.appId == dict["ID"])
                                                {
                                                    itemExist = true;
                                                    appListItem1 = itemp;
                                                    break;
                                                }
                                            }
                                            if (appListItem1 != null)
                                                appListItem1.forceUpdate = force_update;

                                            if (MainWindowPostfix == "4")
                                            {
                                                foreach (var item1 in AppManagement2.self.stackPanel.Children)
                                                {
                                                    AppListItemSmall2 itemp = item1 as AppListItemSmall2;
                                                    if (itemp != null && itemp.appId == dict["ID"])
                                                    {
                                                        itemExist = true;
                                                        appListItemSmall2 = itemp;
                                                        break;
                                                    }
                                                }
                                                if (appListItemSmall2 != null)
                                                    appListItemSmall2.forceUpdate = force_update;
                                            }
                                        }


                                        // For a new app, mode "1" adds a big item only when
                                        // installed but always adds a small item to the management
                                        // panel. Mode "2" and postfix "4" always add a big item
                                        // and add the small one to the management panel only when
                                        // installed.
                                        if (!itemExist)//加入
                                        {
                                            string s = "12";
                                            if (dict.ContainsKey("STATUS"))
                                            {
                                                s = dict["STATUS"];
                                            }
                                            if (NewAppManager == "1")
                                            {
                                                //BIG圖標是根據AppOrder排序的，所以只放已安裝的即可(或是讀AppOrder.xml進行篩選)
                                                if (appIsInstalled)
                                                {
                                                    appListItemBig = new AppListItemBig(dict["ID"], dict["NAME"], dict["VER"], s, dict["CATE"], force_update);
                                                    list_appListItemBig.Add(appListItemBig);
                                                    if (AppItemOrder.Count == 0)
                                                        AppList2.self.AddAppListItem(appListItemBig);
                                                }
                                                appListItemSmall = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], s, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");
                                                list_appListItemSmall.Add(appListItemSmall);
                                                AppManagement.self.AddItem(appListItemSmall);

                                                if (MainWindowPostfix == "4")
                                                {
                                                    appListItemSmall2 = new AppListItemSmall2(dict["ID"], dict["NAME"], dict["VER"], s, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");
                                                    list_appListItemSmall2.Add(appListItemSmall2);
                                                    AppManagement2.self.AddItem(appid);
                                                    AddAppMenuItem(appid, appname);
                                                }
                                                // A tray notice for a new, uninstalled app, gated by
                                                // the same first-load, ShowApps and
                                                // NewAppAlertMessage checks used elsewhere.
                                                if (!appIsInstalled & !isFirstLoad && ShowApps == "1" && Func.GetAppCommonProperty("NewAppAlertMessage", "1").ToString() == "1")
                                                {
                                                    ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), Func.GetResource("APPM.k916", null).ToString() + " - " + dict["NAME"], "", dict["ID"], dict["VER"], true, 0, 0, "", "", "", "", true);
                                                }
                                            }
                                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                            {
                                                appListItemBig2 = new AppListItemBig2(dict["ID"], dict["NAME"], dict["VER"], s, dict["CATE"], force_update, "");
                                                list_appListItemBig2.Add(appListItemBig2);
                                                // When AppList3 has no instance, the item stays only
                                                // in list_appListItemBig2.
                                                if (AppItemOrder.Count == 0 && AppList3.self!=null)
                                                    AppList3.self.AddAppListItem(appListItemBig2);
                                                appListItemSmall = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], s, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                list_appListItemSmall.Add(appListItemSmall);

                                                if (MainWindowPostfix == "4")
                                                {
                                                    appListItemSmall2 = new AppListItemSmall2(dict["ID"], dict["NAME"], dict["VER"], s, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                    list_appListItemSmall2.Add(appListItemSmall2);
                                                }

                                                if (appIsInstalled)
                                                {
                                                    AppManagement.self.AddItem(appListItemSmall);
                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        AppManagement2.self.AddItem(appid);
                                                    }
                                                }
                                                else if (!isFirstLoad && ShowApps == "1" && Func.GetAppCommonProperty("NewAppAlertMessage", "1").ToString() == "1")
                                                {
                                                    ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), Func.GetResource("APPM.k916", null).ToString() + " - " + dict["NAME"], "", dict["ID"], dict["VER"], true, 0, 0, "", "", "", "", true);
                                                }
                                            }

                                            // A classic list item with status "06" or "08" gets
                                            // highlight style 2 and, when not installed, the beta
                                            // image; other codes get style 1. It goes into panel 1
                                            // if installed and panel 2 otherwise.
                                            if (AppList.self != null)
                                            {
                                                appListItem1 = new AppListItem(dict["ID"], dict["NAME"], dict["VER"], s, dict["CATE"], force_update) { };
                                                if (AppCategoryOrder == "")
                                                    appListItem1.rect.Visibility = System.Windows.Visibility.Hidden;
                                                if (s == "06" || s == "08")
                                                {
                                                    Style style = Func.GetResource("ItemHighLightBorderStyle2", null) as Style;
                                                    appListItem1.border_highlight.Style = style;
                                                }
                                                else
                                                {
                                                    Style style = Func.GetResource("ItemHighLightBorderStyle1", null) as Style;
                                                    appListItem1.border_highlight.Style = style;
                                                }
                                                if (appIsInstalled)
                                                {
                                                    foreach (var item1 in AppList.self.stackPanel1.Children)
                                                    {
                                                        AppListCategoryItem cate = item1 as AppListCategoryItem;
                                                        if (cate != null && cate.cate == category)
                                                        {
                                                            if (AppCategoryOrder != "")
                                                                cate.Visibility = Visibility.Visible;
                                                            // IndexOf(cate) + 1 places the new item directly
                                                            // under its header, so the most recently added app
                                                            // appears first. Example: header H above item A;
                                                            // adding B gives H, B, A. The header is made visible
                                                            // only when AppCategoryOrder is set.
                                                            AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(cate) + 1, appListItem1);//加入到此類別底下
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (var item1 in AppList.self.stackPanel2.Children)
                                                    {
                                                        AppListCategoryItem cate = item1 as AppListCategoryItem;
                                                        if (cate != null && cate.cate == category)
                                                        {
                                                            if (AppCategoryOrder != "")
                                                                cate.Visibility = Visibility.Visible;
                                                            AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(cate) + 1, appListItem1);//加入到此類別底下
                                                            break;
                                                        }
                                                    }
                                                    if (!isFirstLoad && ShowApps == "1" && Func.GetAppCommonProperty("NewAppAlertMessage", "1").ToString() == "1")
                                                    {
                                                        ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), Func.GetResource("APPM.k916", null).ToString() + " - " + dict["NAME"], "", dict["ID"], dict["VER"], true, 0, 0, "", "", "", "", true);
                                                    }
                                                    if (s == "06" || s == "08")
                                                    {
                                                        appListItem1.image_beta.Visibility = System.Windows.Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        appListItem1.image_beta.Visibility = System.Windows.Visibility.Hidden;
                                                    }
                                                }
                                            }
                                        }
                                        else//存在
                                        {
                                            if (NewAppManager == "1")
                                            {
                                                if (appListItemBig != null)
                                                {
                                                    appListItemBig.appName = dict["NAME"];
                                                    appListItemBig.text.Text = dict["NAME"];
                                                    string s = "12";
                                                    if (dict.ContainsKey("STATUS"))
                                                    {
                                                        s = dict["STATUS"];
                                                    }
                                                    appListItemBig.statusCode = s;
                                                    appListItemBig.appNewVersion = dict["VER"];
                                                    appListItemSmall.appName = dict["NAME"];
                                                    appListItemSmall.text.Text = dict["NAME"];
                                                    appListItemSmall.statusCode = s;
                                                    appListItemSmall.appNewVersion = dict["VER"];
                                                    appListItemSmall.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                    appListItemSmall.text.Text = appListItemSmall.appName;
                                                    appListItemSmall.text_newVersion.Text = appListItemSmall.appNewVersion;
                                                    appListItemSmall.text_updatedAt.Text = time.Split(new char[] { ' ' })[0].Replace("-", "/");
                                                    appListItemSmall.SetUpdateInfo("", appListItemSmall.description);

                                                    if (isChecking)
                                                        appListItemSmall.CheckVersion(dict["VER"]);
                                                }
                                            }
                                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                            {
                                                if (appListItemBig2 != null)
                                                {
                                                    appListItemBig2.appName = dict["NAME"];
                                                    appListItemBig2.text.Text = dict["NAME"];
                                                    // This lookup has no ContainsKey check, so a
                                                    // category missing from hash_cate_des throws, and
                                                    // the rest of this app's refresh is skipped.
                                                    appListItemBig2.text_category.Text = hash_cate_des[dict["CATE"] + Prop.AppCulture].ToString();
                                                    string s = "12";
                                                    if (dict.ContainsKey("STATUS"))
                                                    {
                                                        s = dict["STATUS"];
                                                    }
                                                    appListItemBig2.statusCode = s;
                                                    appListItemBig2.appNewVersion = dict["VER"];
                                                    if (appListItemSmall != null)
                                                    {
                                                        appListItemSmall.appName = dict["NAME"];
                                                        appListItemSmall.text.Text = dict["NAME"];
                                                        appListItemSmall.statusCode = s;
                                                        appListItemSmall.appNewVersion = dict["VER"];
                                                        appListItemSmall.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                        appListItemSmall.text.Text = appListItemSmall.appName;
                                                        appListItemSmall.text_newVersion.Text = appListItemSmall.appNewVersion;
                                                        appListItemSmall.text_updatedAt.Text = time.Split(new char[] { ' ' })[0].Replace("-", "/");
                                                        appListItemSmall.SetUpdateInfo("", appListItemSmall.description);

                                                        if (isChecking)
                                                            appListItemSmall.CheckVersion(dict["VER"]);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Classic refresh: the highlight style and the beta
                                                // image follow the same "06" or "08" rule used for
                                                // new items, and the beta image is set here
                                                // whichever panel holds the item.
                                                string s = "12";
                                                if (dict.ContainsKey("STATUS"))
                                                {
                                                    s = dict["STATUS"];
                                                }
                                                if (appListItem1 != null)
                                                {
                                                    appListItem1.appName = dict["NAME"];
                                                    appListItem1.text.Text = dict["NAME"];
                                                    appListItem1.statusCode = s;
                                                    appListItem1.appNewVersion = dict["VER"];
                                                    if (s == "06" || s == "08")
                                                    {
                                                        Style style = Func.GetResource("ItemHighLightBorderStyle2", null) as Style;
                                                        appListItem1.border_highlight.Style = style;
                                                        appListItem1.image_beta.Visibility = System.Windows.Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        Style style = Func.GetResource("ItemHighLightBorderStyle1", null) as Style;
                                                        appListItem1.border_highlight.Style = style;
                                                        appListItem1.image_beta.Visibility = System.Windows.Visibility.Hidden;
                                                    }
                                                    if (isChecking)
                                                        appListItem1.CheckVersion(dict["VER"]);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    finally
                                    {
                                        Done.Set();
                                    }
                                }));
                            }
                            // Waits for whichever delegate this entry queued. An exception earlier
                            // in the body jumps past this wait to the catch, so the loop never
                            // waits without a queued delegate.
                            Done.WaitOne();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
                // After all entries, a dispatcher pass rebuilds list_appListItemBig in
                // AppItemOrder order and re-adds each item to AppList2. Ids present in
                // AppItemOrder are insertion-sorted by their index there, and ids absent from it
                // follow in their existing order. Example: AppItemOrder C,A,B and list A,X,B,C. A
                // gives [A]; X is set aside; B (index 2) is not before A (index 1), giving [A,B];
                // C (index 0) goes before A, giving [C,A,B]; the result is C,A,B,X.
                if (NewAppManager == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            if (AppItemOrder.Count > 0)
                            {
                                List<AppListItemBig> ordered = new List<AppListItemBig>();
                                List<AppListItemBig> unordered = new List<AppListItemBig>();
                                foreach (AppListItemBig item2 in list_appListItemBig)
                                {
                                    if (AppItemOrder.IndexOf(item2.appId) >= 0)//存在Order紀錄的加入新List比較並排序
                                    {
                                        if (ordered.Count > 0)
                                        {
                                            bool added = false;
                                            foreach(AppListItemBig treeviewitem in ordered)
                                            {
                                                // Both indexes are looked up afresh for each
                                                // comparison. The new item is inserted before the
                                                // first ordered item with a larger saved index, or
                                                // appended if there is none.
                                                int index1 = AppItemOrder.IndexOf(item2.appId);
                                                int index2 = AppItemOrder.IndexOf(treeviewitem.appId);
                                                if(index1 < index2)
                                                {
                                                    ordered.Insert(ordered.IndexOf(treeviewitem), item2);
                                                    added = true;
                                                    break;
                                                }
                                            }
                                            if (!added)
                                            {
                                                ordered.Add(item2);                                                
                                            }
                                        }
                                        else
                                        {
                                            ordered.Add(item2);
                                        }
                                    }
                                    else//不保留Order Id的Appid先遠離這次最大一群緣分...
                                    {
                                        unordered.Add(item2);
                                    }
                                }
                                // Items with no saved position go after every ordered one.
                                ordered.AddRange(unordered);
                                // The field is replaced by the new list, so the same item objects
                                // stay in use in a new order.
                                list_appListItemBig = ordered;
                                foreach (AppListItemBig item2 in list_appListItemBig)
                                {
                                    AppList2.self.AddAppListItem(item2);
                                }
                            }
                            // SaveAppItemOrder runs even when AppItemOrder is empty.
                            SaveAppItemOrder();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // Same ordering pass for list_appListItemBig2. Items are re-added to AppList3
                    // only when that view exists, but the list is reordered either way.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            if (AppItemOrder.Count > 0)
                            {
                                List<AppListItemBig2> ordered = new List<AppListItemBig2>();
                                List<AppListItemBig2> unordered = new List<AppListItemBig2>();
                                foreach (AppListItemBig2 item2 in list_appListItemBig2)
                                {
                                    if (AppItemOrder.IndexOf(item2.appId) >= 0)//存在Order紀錄的加入新List比較並排序
                                    {
                                        if (ordered.Count > 0)
                                        {
                                            bool added = false;
                                            foreach (AppListItemBig2 treeviewitem in ordered)
                                            {
                                                int index1 = AppItemOrder.IndexOf(item2.appId);
                                                int index2 = AppItemOrder.IndexOf(treeviewitem.appId);
                                                if (index1 < index2)
                                                {
                                                    ordered.Insert(ordered.IndexOf(treeviewitem), item2);
                                                    added = true;
                                                    break;
                                                }
                                            }
                                            if (!added)
                                            {
                                                ordered.Add(item2);
                                            }
                                        }
                                        else
                                        {
                                            ordered.Add(item2);
                                        }
                                    }
                                    else//不保留Order Id的Appid先遠離這次最大一群緣分...
                                    {
                                        unordered.Add(item2);
                                    }
                                }
                                ordered.AddRange(unordered);
                                list_appListItemBig2 = ordered;
                                if (AppList3.self != null)
                                {
                                    foreach (AppListItemBig2 item2 in list_appListItemBig2)
                                    {
                                        AppList3.self.AddAppListItem(item2);
                                    }
                                }
                            }
                            SaveAppItemOrder();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }                
                //搜集要移除的drawing object
                if (NewAppManager == "1")
                {
                    // Cleanup pass: removes big items whose id is missing from list_markeyToAdd,
                    // and small items likewise. Both loops walk a ToList snapshot, so removal does
                    // not disturb enumeration. Every management panel child is cast to
                    // AppListItemSmall, so another child type throws and ends this pass.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            foreach (AppListItemBig bigItem in list_appListItemBig.Cast<AppListItemBig>().ToList())
                            {
                                if (!list_markeyToAdd.Contains(bigItem.appId))
                                {
                                    AppList2.self.RemoveAppListItem(bigItem.appId);
                                }
                            }
                            foreach (AppListItemSmall smallItem in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                            {
                                // A visible cancel button keeps a small item in place even when
                                // the server no longer lists its app.
                                if (!list_markeyToAdd.Contains(smallItem.appId) && smallItem.btn_cancel.Visibility != Visibility.Visible)
                                {
                                    AppManagement.self.RemoveItem(smallItem);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // Same cleanup for mode "2" and postfix "4", using AppList3 and
                    // list_appListItemBig2.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            foreach (AppListItemBig2 bigItem in list_appListItemBig2.Cast<AppListItemBig2>().ToList())
                            {
                                if (!list_markeyToAdd.Contains(bigItem.appId))
                                {
                                    AppList3.self.RemoveAppListItem(bigItem.appId);
                                }
                            }
                            foreach (AppListItemSmall smallItem in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                            {
                                if (!list_markeyToAdd.Contains(smallItem.appId) && smallItem.btn_cancel.Visibility != Visibility.Visible)
                                {
                                    AppManagement.self.RemoveItem(smallItem);
                                }
                            }
                            if (MainWindowPostfix == "4")
                            {
                                foreach (AppListItemSmall2 smallItem in AppManagement2.self.stackPanel.Children.Cast<AppListItemSmall2>().ToList())
                                {
                                    if (!list_markeyToAdd.Contains(smallItem.appId) && smallItem.btn_cancel.Visibility != Visibility.Visible)
                                    {
                                        AppManagement2.self.RemoveItem(smallItem.appId);
                                        // The menu entry added for the app is removed together
                                        // with its second-panel item.
                                        self.RemoveAppMenuItem(smallItem.appId);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                else
                {
                    // Classic mode uses two separate delegates, one per panel, to drop AppListItem
                    // entries whose id is not kept. Category headers are not AppListItem, so they
                    // stay even when they end up empty.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            List<AppListItem> removingque = new List<AppListItem>();
                            foreach (var item1 in AppList.self.stackPanel1.Children)
                            {
                                AppListItem itemp = item1 as AppListItem;
                                if (itemp != null && !list_markeyToAdd.Contains(itemp.appId))
                                {
                                    removingque.Add(itemp);
                                }
                            }
                            foreach (AppListItem item in removingque)
                            {
                                AppList.self.stackPanel1.Children.Remove(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            List<AppListItem> removingque = new List<AppListItem>();
                            foreach (var item1 in AppList.self.stackPanel2.Children)
                            {
                                AppListItem itemp = item1 as AppListItem;
                                if (itemp != null && !list_markeyToAdd.Contains(itemp.appId))
                                {
                                    removingque.Add(itemp);
                                }
                            }
                            foreach (AppListItem item in removingque)
                            {
                                AppList.self.stackPanel2.Children.Remove(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                // These run on this thread right after the last delegates are queued, not after
                // they finish. Setting isFirstLoad to false lets later calls show new-app tray
                // messages.
                isFirstLoad = false;
                // Set on every pass that reaches this point, including one whose payload listed no
                // apps.
                m_hasLoadedAppId = true;
                // 專案資料已經下載完畢，發送訊息Update UI
                Func.SendMessage(this, Define.MessageType.UPDATE_PROPERTY, "", "LoadAppsIdFromServerFinished");
                // UpdateAppList and UpdateControllerList follow the LoadAppsIdFromServerFinished
                // message and run whatever the mode.
                UpdateAppList();
                UpdateControllerList();
            }
            catch (Exception ex)
            {
                //just skip when it returns error
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + json_appIdList });
            }
        }

        /// <summary>
        /// Resolves both paths with Path.GetFullPath, which collapses "." and ".." segments. It
        /// then requires the path to start with the base plus a trailing separator, compared
        /// case-insensitively, and to be longer than the base. The separator stops a sibling such
        /// as C:\Apps2 from matching base C:\Apps, and the length test rejects the base itself.
        /// Example: base C:\Apps\ and path C:\Apps\..\ resolve to C:\Apps\ and C:\, giving false. A
        /// null or empty base stands for the current directory, and invalid path characters make
        /// GetFullPath throw to the caller.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string baseFolder)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                root += System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
