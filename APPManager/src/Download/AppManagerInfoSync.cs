/*
 * Queries the server for the latest versions of a named set of components, records them in shared
 * MainContent state and builds the release notes shown for system updates. CheckAndDownload posts
 * a gzip-compressed JSON body and reads a JSON reply whose "INFO" array holds NAME/VER pairs, some
 * with UPDINFO text. Each pair is compared with the installed versions held by
 * CheckSystemUpdateSync.self and with the keys stored in update.xml. Results leave three ways: the
 * returned NAME-to-VER map, the MainContent update dictionaries, and an UpdateInfo.txt file under
 * the app root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using I4Framework;
using I4Framework.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Threading;
using System.IO.Compression;
using System.Windows;

namespace APPManager.Download
{
    /// <summary>
    /// One instance keeps the requested name in a field between the start of a call and the request
    /// body that uses it, and each CheckAndDownload call overwrites that field.
    /// </summary>
    class AppManagerInfoSync
    {
        /// <summary>
        /// Set from the argument at the start of each call and sent as the NAME field of the
        /// request body.
        /// </summary>
        private string name = "";
        public string version = "";

        /// <summary>
        /// Returns a map from every NAME in the server's INFO array to its VER. It returns an empty
        /// map on any failure, including a reply that lacks the entries looked up near the end, so
        /// a caller sees no difference between a failed call and an empty one.
        /// </summary>
        public Dictionary<string, string> CheckAndDownload(string Name)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CheckAndDownload] start");
            
            name = Name;

            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "memory usage = " + Common.GetMemoryUsage().ToString("#,0") + " KB");

                // The endpoint name is appended directly, so ServerURL must already end with a
                // path separator for the URL to be well formed.
                var request = (HttpWebRequest)WebRequest.Create(MainContent.ServerURL + "AppManagerInfoMulti");
                // A configured proxy replaces the default one only when it is set; otherwise the
                // request keeps the default proxy.
                if (MainContent.m_proxy != null)
                    request.Proxy = MainContent.m_proxy;

                // The credentials are registered for Basic authentication under the ServerURL
                // prefix, so they are offered only to URIs beneath it.
                CredentialCache credentialCache = new CredentialCache();
                credentialCache.Add(new Uri(MainContent.ServerURL), "Basic", new NetworkCredential("servlet", "PASSWORD_PLACEHOLDER"));
                request.Credentials = credentialCache;

                request.Method = "POST";
                // Turning off keep-alive and the 100-continue handshake makes each call one
                // self-contained exchange, with no extra round trip before the body is sent.
                request.KeepAlive = false;
                // The timeout is in milliseconds and defaults to 5000. A non-numeric property
                // value makes Convert.ToInt32 throw, which lands in the general catch and yields
                // an empty map.
                request.Timeout = Convert.ToInt32(Func.GetAppCommonProperty("WebRequestHelper_TimeOut2", "5000"));
                request.ServicePoint.Expect100Continue = false;

                // NoCacheNoStore keeps the version list from ever being answered from, or written
                // to, a local cache.
                System.Net.Cache.RequestCachePolicy policy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.CachePolicy = policy;

                // REL flag: UpdateBeta "2" gives "0", and UpdateBeta "1" gives "0" only while
                // OnlyRelease is "0". Every other value, including "0", gives "1"; for example,
                // UpdateBeta "1" with OnlyRelease "1" sends REL "1".
                string UserBeta = "1";
                if (MainContent.UpdateBeta == "2")
                {
                    UserBeta = "0";
                }
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    UserBeta = "0";
                }
                else
                {
                    UserBeta = "1";
                }

                // This runs after REL is chosen, so it affects only later calls. Choosing
                // UpdateBeta "0" stores OnlyRelease as "1", so a later switch to UpdateBeta "1"
                // keeps sending REL "1" until OnlyRelease is set back to "0".
                if (MainContent.UpdateBeta == "0")
                {
                    Func.SetAppCommonProperty("OnlyRelease", "1", false, null);
                }

                var data = new Dictionary<string, object>();
                data["NAME"] = this.name;
                data["REL"] = UserBeta;

                // The body is the object {"NAME": name, "REL": flag}, compressed before sending.
                var jsonString = JsonConvert.SerializeObject(data);

                Dictionary<string, string> dict = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(jsonString))
                {
                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(jsonString);
                    // The body is gzip-compressed UTF-8 JSON, and Content-Encoding announces that
                    // compression. Accept-Encoding invites a gzip reply, which is unpacked by hand
                    // below because this request does not enable automatic decompression.
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.Headers.Add("Content-Encoding", "gzip");
                    request.Headers.Add("Accept-Encoding", "gzip");

                    using (var requestStream = request.GetRequestStream())
                    {
                        if (requestStream != null)
                        {
                            // Closing the GZipStream writes the gzip trailer, so it must come
                            // before the body ends or the server gets a truncated stream. It also
                            // closes requestStream, which makes the next Close a no-op.
                            GZipStream compressionStream = new GZipStream(requestStream, CompressionMode.Compress);
                            compressionStream.Write(buffer, 0, buffer.Length);
                            compressionStream.Close();

                            requestStream.Close();
                        }
                        else
                        {
                            requestStream.Close();
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "request.GetRequestStream() is null");
                        }
                    }

                    // GetResponse raises HTTP error statuses as WebException, so those reach the
                    // WebException handler rather than the else branch below.
                    using (var respond = (HttpWebResponse)request.GetResponse())
                    {
                        if (respond.StatusCode == HttpStatusCode.OK)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CheckAndDownload] get response ok");

                            using (Stream stream = respond.GetResponseStream())
                            {
                                String result = null;

                                // Decompression is chosen by the reply's Content-Encoding, and
                                // text decoding in both branches uses the charset the server
                                // declared.
                                if (respond.ContentEncoding == "gzip")
                                {
                                    StreamReader streamReader = new StreamReader(new GZipStream(stream, CompressionMode.Decompress), Encoding.GetEncoding(respond.CharacterSet));
                                    result = streamReader.ReadToEnd();
                                    streamReader.Close();
                                }
                                else
                                {
                                    StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding(respond.CharacterSet));
                                    result = streamReader.ReadToEnd();
                                    streamReader.Close();
                                }
                                stream.Close();
                                respond.Close();

                                if(result != null)
                                {
                                    // SERVER VER
                                    var jObject = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(result);
                                    // The reply must be a JSON object whose values are arrays. An
                                    // "INFO" key is required below; if it is missing, the lookup
                                    // throws into the general catch.
                                    if (jObject != null)
                                    {
                                        // update.xml supplies the local AppManager and TCore keys.
                                        // Without the file both keys stay empty, so no entry
                                        // matches them, and the key lookups after the loop throw
                                        // unless the server returned an entry with an empty NAME.
                                        var fileName = Prop.AppRootPath + "update.xml";
                                        string app_key = "";
                                        string tcore_key = "";

                                        var permanent_key = "PermanentData";
                                        var files_key = "Files";

                                        if (File.Exists(fileName))
                                        {
                                            Property<string, string> prop = new Property<string, string>();
                                            XmlTextReader xmlTextReader = new XmlTextReader(fileName);
                                            prop.ReadXml(xmlTextReader);
                                            xmlTextReader.Close();

                                            app_key = prop["AppManagerKey"];
                                            tcore_key = prop["TCoreKey"];
                                        }

                                        // manager_update_info is emptied on every call.
                                        // manager_update_ver and the dictionaries filled at the
                                        // end only have entries overwritten, never removed.
                                        MainContent.manager_update_info.Clear();

                                        // total_update_info gathers every changed section under a
                                        // bracketed placeholder header. Each of the four
                                        // per-component strings gathers only its own notes, and
                                        // each note is prefixed with a line break.
                                        string total_update_info = "";
                                        string app_manager_update_info = "";
                                        string tcore_update_info = "";
                                        string permanent_data_update_info = "";
                                        string files_update_info = "";
                                        string app_manager_total_ver = "";
                                        string tcore_total_ver = "";
                                        string permanent_total_ver = "";
                                        string file_total_ver = "";

                                        foreach (var item in jObject["INFO"])
                                        {
                                            // Each INFO element must be a JSON object; its
                                            // property values are cast to string. A missing NAME
                                            // or VER throws into the general catch.
                                            Dictionary<string, string> dic = ((JObject)item).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                                            string jsonValue = dic["NAME"];
                                            string versionValue = dic["VER"];

                                            MainContent.manager_update_ver[jsonValue] = versionValue;

                                            // The SVER entry carries no notes. Its version is
                                            // compared with a fixed version string, and
                                            // userAppManagerBinaryEx is set when CompareVersion2
                                            // returns false; nothing here resets it.
                                            if (jsonValue == "SVER")
                                            {
                                                string server_version = versionValue;
                                                System.Diagnostics.Trace.WriteLine("sver = " + server_version);

                                                if (!MainContent.CompareVersion2("17.11.15.0", server_version))
                                                    MainContent.userAppManagerBinaryEx = true;
                                            }
                                            else if (dic.ContainsKey("UPDINFO"))
                                            {
                                                // The literal "NULL" means there are no notes, so it
                                                // becomes an empty string.
                                                var updateInfoValue = dic["UPDINFO"];
                                                if (updateInfoValue == "NULL")
                                                    updateInfoValue = "";

                                                MainContent.manager_update_info[jsonValue] = updateInfoValue;

                                                // A section is added only when the NAME matches and
                                                // its version differs from the installed one. The
                                                // branches run in order, exact matches for app_key
                                                // and tcore_key before the substring tests, so one
                                                // entry adds to at most one section.
                                                if (jsonValue == app_key && CheckSystemUpdateSync.self.appm_ver != versionValue)
                                                {
                                                    // Sections are separated by one blank line. For
                                                    // example, AppManager notes "a" followed by TCore
                                                    // notes "b" give "[AppManager]", "a", an empty line,
                                                    // "[TCore]", "b" on separate lines.
                                                    if (total_update_info.Length > 0)
                                                    {
                                                        total_update_info += Environment.NewLine;
                                                        total_update_info += Environment.NewLine;
                                                    }

                                                    total_update_info += "[AppManager]";
                                                    total_update_info += Environment.NewLine;
                                                    total_update_info += updateInfoValue;

                                                    // Even empty notes leave this string as a single
                                                    // line break, so a changed version with "NULL" notes
                                                    // still publishes a title and an info entry below.
                                                    app_manager_update_info += Environment.NewLine;
                                                    app_manager_update_info += updateInfoValue;
                                                }
                                                else if (jsonValue == tcore_key && CheckSystemUpdateSync.self.tcore_ver != versionValue)
                                                {
                                                    if (total_update_info.Length > 0)
                                                    {
                                                        total_update_info += Environment.NewLine;
                                                        total_update_info += Environment.NewLine;
                                                    }

                                                    total_update_info += "[TCore]";
                                                    total_update_info += Environment.NewLine;
                                                    total_update_info += updateInfoValue;

                                                    tcore_update_info += Environment.NewLine;
                                                    tcore_update_info += updateInfoValue;
                                                }
                                                else if (jsonValue.Contains(permanent_key) && CheckSystemUpdateSync.self.PermanentDataCurrVer != versionValue)
                                                {
                                                    if (total_update_info.Length > 0)
                                                    {
                                                        total_update_info += Environment.NewLine;
                                                        total_update_info += Environment.NewLine;
                                                    }

                                                    total_update_info += "[PermanentData]";
                                                    total_update_info += Environment.NewLine;
                                                    total_update_info += updateInfoValue;
                                                    
                                                    permanent_data_update_info += Environment.NewLine;
                                                    permanent_data_update_info += updateInfoValue;
                                                }
                                                else if (jsonValue.Contains(files_key) && CheckSystemUpdateSync.self.FilesCurrVer != versionValue)
                                                {
                                                    if (total_update_info.Length > 0)
                                                    {
                                                        total_update_info += Environment.NewLine;
                                                        total_update_info += Environment.NewLine;
                                                    }

                                                    total_update_info += "[Files]";
                                                    total_update_info += Environment.NewLine;
                                                    total_update_info += updateInfoValue;

                                                    files_update_info += Environment.NewLine;
                                                    files_update_info += updateInfoValue;
                                                }
                                            }

                                            // Every entry, SVER included, goes into the result
                                            // whichever branch it took; a repeated NAME keeps its
                                            // last VER.
                                            dict[jsonValue] = versionValue;
                                        }

                                        // The file is overwritten with the text before the
                                        // placeholders are replaced, so it holds the bracketed
                                        // headers. A write failure is only logged and does not
                                        // stop the steps after it.
                                        try
                                        {
                                            using (StreamWriter writer = new StreamWriter(Prop.AppRootPath + "UpdateInfo.txt"))
                                            {
                                                writer.WriteLine(total_update_info);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                        }

                                        // Placeholders become "key version", for example "[TCore]"
                                        // becomes "TCoreX 1.2.3" when tcore_key is "TCoreX". These
                                        // lookups throw if the server did not return the app,
                                        // tcore or ".PermanentData" entries; ".Files" is optional.
                                        total_update_info = total_update_info.Replace("[AppManager]", app_key + " " + dict[app_key]);
                                        total_update_info = total_update_info.Replace("[TCore]", tcore_key + " " + dict[tcore_key]);
                                        total_update_info = total_update_info.Replace("[PermanentData]", app_key + ".PermanentData " + dict[app_key + ".PermanentData"]);
                                        total_update_info = total_update_info.Replace("[Files]", app_key + ".Files " + (dict.ContainsKey(app_key + ".Files") ? dict[app_key + ".Files"] : ""));

                                        // These titles are "key version" strings taken from the
                                        // final result map, built whether or not any section
                                        // changed.
                                        app_manager_total_ver = app_key + " " + dict[app_key];
                                        tcore_total_ver = tcore_key + " " + dict[tcore_key];
                                        permanent_total_ver = app_key + ".PermanentData " + dict[app_key + ".PermanentData"];
                                        file_total_ver = app_key + ".Files " + (dict.ContainsKey(app_key + ".Files") ? dict[app_key + ".Files"] : "");

                                        // Each section's title and notes are published under a
                                        // short key only when that section had a changed version.
                                        // Keys set by earlier calls are not cleared here.
                                        if (app_manager_update_info != "")
                                        {
                                            MainContent.dict_system_update_title["appm"] = app_manager_total_ver;
                                            MainContent.dict_system_update_info["appm"] = app_manager_update_info;
                                        }

                                        if (tcore_update_info != "")
                                        {
                                            MainContent.dict_system_update_title["tcore"] = tcore_total_ver;
                                            MainContent.dict_system_update_info["tcore"] = tcore_update_info;
                                        }

                                        if (permanent_data_update_info != "")
                                        {
                                            MainContent.dict_system_update_title["pdata"] = permanent_total_ver;
                                            MainContent.dict_system_update_info["pdata"] = permanent_data_update_info;
                                        }

                                        if (files_update_info != "")
                                        {
                                            MainContent.dict_system_update_title["files"] = file_total_ver;
                                            MainContent.dict_system_update_info["files"] = files_update_info;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Only non-OK statuses that GetResponse does not raise as exceptions
                            // reach this branch. dict is still empty here and is returned after
                            // the abort below.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, respond.ToString());
                            respond.Close();
                        }
                    }
                }

                // Aborting after the response has been disposed releases any connection the
                // request still holds.
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }

                return dict;
            }
            catch (WebException webEx)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "WebException " + webEx.Message + Environment.NewLine + webEx.StackTrace);

                // SwitchAppStoreServerUrl is called on every WebException, timeouts included,
                // before any message is shown.
                MainContent.SwitchAppStoreServerUrl();

                try
                {
                    // The tray message appears only when the main window object exists and
                    // SystemAlertMessage is "1". The text comes from resource APPM.k944, or from
                    // the exception message when that resource is empty; any failure while showing
                    // it is swallowed so the caller still gets an empty map.
                    if (MainContent.self != null && Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                    {
                        var errorMsg = Func.GetResource("APPM.k944", "").ToString();
                        if (errorMsg == "")
                            errorMsg = webEx.Message;

                        MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString()
                            + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture), errorMsg, "", "", "", false, 0, 0, "", "", "", "", true);
                    }
                }
                catch (Exception)
                {
                }

                return new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                // Every other failure, such as malformed JSON, a missing key or a bad charset
                // name, is logged and likewise returns an empty map.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return new Dictionary<string, string>();
            }            
        }        
    }
}
