/*
 * Loads an application's metadata from the server into public fields and reads locally stored app
 * information files. Download sends the app id as a one-element "IDS" list, the review flag and
 * the culture to the "AppInfoList" servlet. The response handler decodes the body, either gzip or
 * plain, copies the "INFO" entries into the fields, syncs FORCE into the app's local AppInfo.xml
 * and raises OnCompletedEvent. The static GetAppInfoMap works on its own: it validates and reads
 * an AppInfo.xml, derives the executable path and, when run keys are enabled, checks a stored
 * MD5-based signature before returning the properties.
 */
using System.Diagnostics;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Resources;
using System.IO.Compression;
using I4Framework.Serializable;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace APPManager.Download
{
    class AppInfo
    {
        public String appId = "";
        public String appDescription = "";
        public String appOwner = "";
        public String appCompany = "";
        public String appURL = "";
        public String appMail = "";
        /// <summary>
        /// Encoding name for the app's zip, taken from the server's ZE value. When ZE is empty it
        /// falls back to the AppBinaryEncoding property, which defaults to UTF8.
        /// </summary>
        public String zipEncodeName = "";
        public String appVersion = "";
        public String appUpdateInfo = "";
        public String appDeveloper = "";
        public String serviceid = "";
        public String statusCode = "";
        /// <summary>
        /// Starts at "0" until a response supplies the server's FORCE value.
        /// </summary>
        public String force_update = "0";
        public String appCate = "";
        //宣告自訂的事件
        public delegate void DownloadCompletedDelegate(object sender,EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;

        public delegate void DownloadFailedDelegate(object sender,EventArgs e); 
        public event DownloadFailedDelegate OnFailedEvent;
        
        public WebRequestHelper webReq = null;
        
        public void Download(String AppId,Boolean isReview)
        {
            this.appId = AppId;
            try
            {
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                webReq.appid = appId;

                List<String> list = new List<String>();
                list.Add(AppId);

                Dictionary<String, Object> para = new Dictionary<String, Object>();
                para["IDS"] = list;
                para["RV"] = isReview;
                // Hyphens become underscores, so "zh-TW" is sent as "zh_TW". An unset AppCulture
                // sends an empty string.
                para["LANG"] = Func.GetAppGlobalPermanentData("AppCulture", "").ToString().Replace('-', '_');

                String jsonString = JsonConvert.SerializeObject(para);
                // The callback here receives the HttpWebResponse itself rather than an
                // IAsyncResult.
                webReq.Servlet( jsonString,"AppInfoList", webReq_OnResponseEvent, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Unlike AppImage, the failure carries only the stack trace string.
                OnFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION, ex.StackTrace));
            }
        }

        /// <summary>
        /// Has no try/catch of its own, so a bad charset or a missing JSON key throws out to
        /// whoever invoked the handler, and no event is raised.
        /// </summary>
        private void webReq_OnResponseEvent(HttpWebResponse response)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Get the stream containing content returned by the server.
                using (Stream dataStream = response.GetResponseStream())
                {
                    String responsefromServer = null;
                    // A gzip body is decompressed before it is decoded with the response's
                    // declared character set.
                    if (response.ContentEncoding == "gzip")
                    {
                        StreamReader reader = new StreamReader(new GZipStream(dataStream, CompressionMode.Decompress), Encoding.GetEncoding(response.CharacterSet));
                        responsefromServer = reader.ReadToEnd();
                        reader.Close();
                    }
                    else
                    {
                        // Open the stream using a StreamReader for easy access.
                        StreamReader reader = new StreamReader(dataStream, Encoding.GetEncoding(response.CharacterSet));
                        // Read the content.
                        responsefromServer = reader.ReadToEnd();
                        // Clean up the streams and the response.
                        reader.Close();
                    }
                    dataStream.Close();
                    response.Close();

                    if (responsefromServer != null)
                    {
                        // The body must be a JSON object whose values are arrays and which
                        // includes an "INFO" key. Each element of that array is an object of
                        // string fields.
                        Dictionary<String, JArray> json = JsonConvert.DeserializeObject<Dictionary<String, JArray>>(responsefromServer);
                        // Fields are assigned once per element, so with several elements the last
                        // one wins. An empty array leaves the fields at their earlier values.
                        foreach (var value in json["INFO"])
                        {
                            // Every value is cast to string. The lookups below throw
                            // KeyNotFoundException if the server omits any of these keys,
                            // including ZE.
                            Dictionary<String, String> dict = ((JObject)value).Properties().ToDictionary(p => p.Name, p => (String)p.Value);
                            this.appDescription = dict["DES"];
                            this.appOwner = dict["OWN"];
                            this.appCompany = dict["COM"];
                            this.appURL = dict["URL"];
                            this.appMail = dict["MAIL"];
                            this.appVersion = dict["VER"];
                            this.appUpdateInfo = dict["UPD"];
                            this.appDeveloper = dict["RNAME"];
                            this.serviceid = dict["SID"];
                            this.force_update = dict["FORCE"];
                            this.appCate = dict["CATE"];

                            this.statusCode = dict["COD"];

                            // The path is built by plain concatenation, so AppFilesPath must
                            // already end with a separator.
                            String filename = MainContent.AppFilesPath + appId + "\\AppInfo.xml";
                            if (File.Exists(filename))
                            {
                                Property<String, String> ProperID = new Property<String, String>();

                                XmlTextReader xmltextReader = new XmlTextReader(filename);
                                ProperID.ReadXml(xmltextReader);
                                xmltextReader.Close();

                                // The file is rewritten only when FORCE is absent or differs from
                                // the server's value, which keeps the local flag in step without
                                // needless writes.
                                if (!ProperID.ContainsKey("FORCE")||ProperID["FORCE"] != force_update)
                                {
                                    ProperID["FORCE"] = force_update;
                                    using (XmlTextWriter writer = new XmlTextWriter(filename, Encoding.UTF8))
                                    {
                                        writer.Formatting = System.Xml.Formatting.Indented;
                                        ProperID.WriteXml(writer);
                                        writer.Close();
                                    }
                                }
                            }

                            // Example: a ZE of "" with no AppBinaryEncoding property set gives
                            // "UTF8".
                            if (String.IsNullOrEmpty(dict["ZE"]))
                            {
                                this.zipEncodeName = Func.GetAppProperty("AppBinaryEncoding", "UTF8").ToString();
                            }
                            else
                            {
                                this.zipEncodeName = dict["ZE"];
                            }
                        }
                    }

                    // Raised even when the body was null, after any fields have been updated.
                    OnCompletedEvent(this, null);
                }
            }
            else
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { response.ToString()});
                OnFailedEvent(this, null);
                response.Close();
            }
            
        }

        //在GetAppInfoMap前先ParseXml，如果解析失敗，代表xml檔產生時可能有問題，需檢測解決
        private static bool IsValidXml(string xmlFile)
        {
            // Reads the whole file only to see whether it parses. Any exception during reading
            // yields false.
            using (XmlTextReader reader = new XmlTextReader(xmlFile))
            {
                try
                {
                    while (reader.Read())
                    {
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Serialises all GetAppInfoMap calls, so validating and reading AppInfo files never
        /// overlaps across threads.
        /// </summary>
        private static object appinfolock = new object();
        /// <summary>
        /// Returns null when the file is missing, is not well-formed XML, its executable is missing
        /// or fails the signature check, or an exception occurs. Otherwise it returns the
        /// properties with FULLEXENAME added.
        /// </summary>
        public static Property<String, String> GetAppInfoMap(String AppInfoFileName, Object caller,Boolean NeedSign = true)
        {
            FileInfo AppInfoFile = new FileInfo(AppInfoFileName);
            if (!AppInfoFile.Exists)
            {
                return null;
            }
            lock (appinfolock)
            {
                try
                {
                    if (IsValidXml(AppInfoFile.FullName) == false)
                    {
                        return null;
                    }
                    Property<String, String> AppProperty = new Property<String, String>();
                    using (XmlTextReader xmltextReader = new XmlTextReader(AppInfoFile.FullName))
                    {
                        AppProperty.ReadXml(xmltextReader);
                        xmltextReader.Close();
                    }
                    // Example: C:\Apps\X\AppInfo.xml with APPDIR "bin" and APPEXE "x.exe" gives
                    // C:\Apps\X\bin\x.exe.
                    String FullEXEName = AppInfoFile.DirectoryName+"\\" + AppProperty["APPDIR"] + "\\" + AppProperty["APPEXE"];

                    AppProperty["FULLEXENAME"] = FullEXEName;


                    // The signature is checked only when the caller asks for it and the UseRunKey
                    // setting is "1".
                    if (NeedSign && MainContent.UseRunKey == "1")
                    {
                        FileInfo EXEFile = new FileInfo(FullEXEName);
                        if (!EXEFile.Exists)
                        {
                            return null;
                        }
                        StringBuilder strbuilder = new StringBuilder();
                        // The signed text is the executable path relative to AppRootPath, then
                        // APPVER, then the file size in bytes, for example
                        // "X\bin\x.exe1.2.040960". Substring throws if the path is shorter than
                        // AppRootPath.
                        strbuilder.Append(FullEXEName.Substring(Prop.AppRootPath.Length)).Append(AppProperty["APPVER"]);
                        strbuilder.Append(EXEFile.Length);


                        MD5 md5Hasher = MD5.Create();
                        byte[] sourceBytes = Encoding.UTF8.GetBytes(strbuilder.ToString());
                        // Base64 of the MD5 digest of the UTF-8 bytes, compared with the SIGN
                        // property. A change to APPVER or to the file's size or relative path
                        // therefore makes the check fail.
                        string Sign = Convert.ToBase64String(md5Hasher.ComputeHash(sourceBytes));

                        // If DebugMode.txt exists in AppRootPath, the entry is accepted whatever
                        // its signature.
                        if (AppProperty["SIGN"] == Sign || File.Exists(Prop.AppRootPath+"DebugMode.txt"))
                        {
                            return AppProperty;
                        }
                        else
                        {
                            // A mismatch is logged at INFO and falls through to the final return
                            // null.
                            Func.SystemLogger(Define.LogStatus.INFO, caller, new String[] { "[GetAppInfoMap] 1 " + Func.GetResource("APPM.k912").ToString(), AppProperty["APPEXE"] + "(" + AppInfoFile.DirectoryName + ")" });
                        }
                    }
                    else
                    {
                        return AppProperty;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.INFO, caller, new String[] { "[GetAppInfoMap] 2 " + AppInfoFileName });
                    Func.SystemLogger(Define.LogStatus.DEBUG, caller, new String[] { "[GetAppInfoMap] 2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
            return null;
        }

        
    }

}
