/*
 * Asks the server for the latest version of a named manager component and publishes the result to
 * this object and to shared MainContent settings. Download derives the REL flag from the
 * update-beta settings and sends NAME and REL to the "AppManagerInfo" servlet. The callback
 * decodes the body, either gzip or plain, and reads the "INFO" array: it stores VER in version,
 * may switch MainContent.userAppManagerBinaryEx on based on SVER, and records UPDINFO per name. It
 * then raises OnCompletedEvent.
 */
using System.Diagnostics;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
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
    class AppManagerInfo
    {
        public String version = "";
        String name = "";
        //宣告自訂的事件
        public delegate void DownloadCompletedDelegate(object sender,EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;

        public delegate void DownloadFailedDelegate(object sender,EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;
        
        public void Download(String Name)
        {
            name = Name;
            try
            {
                // UpdateBeta "2" gives "0". UpdateBeta "1" gives "0" only when OnlyRelease is "0",
                // where OnlyRelease defaults to "1". Every other case gives "1".
                string rel = "1";

                if (MainContent.UpdateBeta == "2")
                {
                    rel = "0";
                }
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    rel = "0";
                }else{
                    rel = "1";
                }

                WebRequestHelper webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                Dictionary<String, Object> para = new Dictionary<string, object>();
                para["NAME"] = name;
                para["REL"] = rel;
                String jsonString = JsonConvert.SerializeObject(para);
                webReq.Servlet(jsonString, "AppManagerInfo", AppInfoListFinishWebRequest, true);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                OnFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION,ex.StackTrace));
            }
        }

        /// <summary>
        /// Completion callback. AsyncState must be a WebRequestState, and errors from
        /// EndGetResponse land in the outer catch.
        /// </summary>
        private void AppInfoListFinishWebRequest(IAsyncResult result)
        {
            try
            {
                // 請求回應
                using (HttpWebResponse response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Get the stream containing content returned by the server.
                        using (Stream dataStream = response.GetResponseStream())
                        {
                            String responsefromServer = null;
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
                            // A null or empty body skips parsing but still raises
                            // OnCompletedEvent, leaving version unchanged.
                            if (responsefromServer != null && responsefromServer != "")
                            {
                                Dictionary<String, JArray> json = JsonConvert.DeserializeObject<Dictionary<String, JArray>>(responsefromServer);

                                // With several entries, the values of the last one remain.
                                foreach (var value in json["INFO"])
                                {
                                    Dictionary<String, String> dict = ((JObject)value).Properties().ToDictionary(p => p.Name, p => (String)p.Value);
                                    this.version = dict["VER"];

                                    if (dict.ContainsKey("SVER"))
                                    {
                                        String sver = dict["SVER"];
                                        Trace.WriteLine("sver = " + sver);
                                        if (!MainContent.CompareVersion2("17.11.15.0", sver))
                                        {
                                            MainContent.userAppManagerBinaryEx = true;
                                        }
                                    }
                                    if (dict.ContainsKey("UPDINFO"))
                                    {
                                        // Keyed by the name passed to Download, overwriting any
                                        // earlier entry for that name.
                                        MainContent.manager_update_info[name] = dict["UPDINFO"];
                                    }
                                }
                            }

                            OnCompletedEvent(this, null);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { response.ToString() });
                        OnFailedEvent(this, null);
                        response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Exceptions, including WebExceptions from EndGetResponse, are logged and reported
                // with null args.
                OnFailedEvent(this, null);
            }

        }
    }
}
