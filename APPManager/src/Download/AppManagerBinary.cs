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
using I4Framework.Serializable;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace APPManager.Download
{
    class AppManagerBinary
    {
        /// <summary>
        /// Keys of the form "name-version" for downloads in progress, shared across instances. The
        /// same keys index dict_webreq.
        /// </summary>
        public static List<String> list_downloading_key = new List<String>();
        public static Dictionary<String,WebRequestHelper> dict_webreq = new Dictionary<String,WebRequestHelper>();
        
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;

        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;

        String name="" ;
        /// <summary>
        /// Key in update.xml that receives the new version. Replacing "NewVer" with "CurrVer" gives
        /// the matching current-version key.
        /// </summary>
        String verkey = "";
        String server_ver = "";
        String curr_ver = "";
        private Encoding encoding;
        public WebRequestHelper webReq = null;

        public void Download(String Name,String Version,String VerKey,String CurrVersion)
        {

            Func.SystemLogger(Define.LogStatus.INFO, this, new String[] 
            { "[Download] Name="+Name + " Version="+Version + " CurrVersion=" + CurrVersion +
              " userAppManagerBinaryEx=" + MainContent.userAppManagerBinaryEx.ToString()
            });

            // Without update.xml the call returns silently and raises neither event.
            String updatefilename = Prop.AppRootPath + "update.xml";
            if (!File.Exists(updatefilename))
            {
                return;
            }
            name = Name;
            server_ver = Version;
            curr_ver = CurrVersion;
            verkey = VerKey;

            encoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF8").ToString());

            string strmainpath = "";
            strmainpath = Prop.AppRootPath + "Update\\";

            // Example: name "Core" and version "1.2.3" give Update\Core.1.2.3.zip.
            String filename = strmainpath + name + "." + server_ver + ".zip";

            if (File.Exists(filename))
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, new String[] { "[Download] File already downloaded!! (" + filename + ") Skip downloading..." });
                if (File.Exists(updatefilename))
                {
                    Property<String, String> ProperID = new Property<String, String>();

                    XmlTextReader xmltextReader = new XmlTextReader(updatefilename);
                    ProperID.ReadXml(xmltextReader);
                    xmltextReader.Close();

                    // Seeds the current-version key with "0.0.0" if it is absent, so verkey
                    // "CoreNewVer" also creates "CoreCurrVer", and then records the new version.
                    if (!ProperID.ContainsKey(verkey.Replace("NewVer", "CurrVer")))
                        ProperID[verkey.Replace("NewVer", "CurrVer")] = "0.0.0";

                    ProperID[verkey] = server_ver;

                    XmlTextWriter writer = new XmlTextWriter(updatefilename, Encoding.UTF8);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    ProperID.WriteXml(writer);
                    writer.Close();
                }
                // Completion fires with no network traffic when the zip is already present.
                OnDownloadCompletedEvent(this, null);
                return;
            }

            // If the same name and version is already downloading, this returns without events and
            // leaves the running request to report.
            if (list_downloading_key.Contains(name + "-" + server_ver))
            {
                return;
            }
            else 
            {
                // ToList takes a snapshot because entries are removed inside the loop. Downloads
                // of the same name at another version are aborted, so only the one requested now
                // continues.
                foreach (String s in list_downloading_key.ToList())
                {
                    if (s.StartsWith(name + "-"))
                    {
                        dict_webreq[s].AbortDownloading();
                        dict_webreq.Remove(s);
                        list_downloading_key.Remove(s);
                    }
                }
            }

            try
            {
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                // The Ex servlet is used only when userAppManagerBinaryEx is set, which
                // AppManagerInfo can do, and a current version is known.
                if (MainContent.userAppManagerBinaryEx && curr_ver != "")
                {
                    Dictionary<String, Object> para = new Dictionary<String, Object>();
                    para["NAME"] = Name;
                    para["SVERSION"] = server_ver;
                    para["CVERSION"] = curr_ver;
                    // An empty server version returns before the key is registered and raises no
                    // event.
                    if (server_ver == "")
                    {
                        return;
                    }
                    // Registered before Servlet is called, so a second Download of the same key
                    // returns early.
                    list_downloading_key.Add(Name + "-" + server_ver);
                    dict_webreq[Name + "-" + server_ver] = webReq;
                    String jsonString = JsonConvert.SerializeObject(para);

                    webReq.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(webReq_OnRequestFailedEvent);
                    webReq.Servlet(jsonString, "AppManagerBinaryEx", AppManagerBinaryFileFinishWebRequest);
                }
                else
                {
                    Dictionary<String, Object> para = new Dictionary<String, Object>();
                    para["NAME"] = Name;
                    para["VERSION"] = server_ver;
                    if (server_ver == "")
                    {
                        return;
                    }
                    list_downloading_key.Add(Name + "-" + server_ver);
                    dict_webreq[Name + "-" + server_ver] = webReq;
                    String jsonString = JsonConvert.SerializeObject(para);

                    webReq.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(webReq_OnRequestFailedEvent);
                    webReq.Servlet(jsonString, "AppManagerBinary", AppManagerBinaryFileFinishWebRequest);
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                OnFailedEvent(this, null);
            }
        }

        /// <summary>
        /// Flags a download error on CheckSystemUpdateSync and drops this instance's key from both
        /// shared collections. It then raises OnFailedEvent with null args.
        /// </summary>
        void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            try
            {
                CheckSystemUpdateSync.downloadError = true;
                if (list_downloading_key.Contains(name + "-" + server_ver))
                { 
                    list_downloading_key.Remove(name + "-" + server_ver);
                }
                if (dict_webreq.ContainsKey(name + "-" + server_ver))
                {
                    dict_webreq.Remove(name + "-" + server_ver);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            OnFailedEvent(this, null);
        }

        private void AppManagerBinaryFileFinishWebRequest(IAsyncResult result)
        {
            try
            {
                // The key is released before the response is read, so a later Download of the same
                // version can start again even if this one fails.
                if (list_downloading_key.Contains(name + "-" + server_ver))
                {
                    list_downloading_key.Remove(name + "-" + server_ver);
                }
                if (dict_webreq.ContainsKey(name + "-" + server_ver))
                {
                    dict_webreq.Remove(name + "-" + server_ver);
                }

                string strmainpath = "";
                strmainpath = Prop.AppRootPath + "Update\\";

                WebRequestState state = ((WebRequestState)result.AsyncState);
                WebRequest req = state.request;
                String resp_info_desc = "";
                String resp_info_cont_size = "";


                // 請求回應
                using (HttpWebResponse response = (HttpWebResponse)req.EndGetResponse(result))
                {
                    // The response details are stored on the state so the progress math has the
                    // total size. respInfoCB gets the status description and content length as
                    // text.
                    state.response = response;
                    resp_info_desc = response.StatusDescription;
                    state.totalBytes = state.response.ContentLength;
                    resp_info_cont_size = state.response.ContentLength.ToString();
                    if (resp_info_desc != "")
                    {
                        state.respInfoCB(resp_info_desc, resp_info_cont_size);
                    }
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Get the stream containing content returned by the server.
                        using (Stream dataStream = response.GetResponseStream())
                        {
                            // Data goes to a temp file first, so a partial download never appears
                            // under the zip's name in the Update folder.
                            string TempFileName = System.IO.Path.GetTempFileName();
                            FileStream fsOutput = System.IO.File.Create(TempFileName);

                            try
                            {
                                int totalBytesRead = 0;
                                int bytesRead = 0;
                                int chunkSize = 8192; //2^13
                                Byte[] read = new Byte[chunkSize];
                                while ((bytesRead = dataStream.Read(read, 0, chunkSize)) > 0)
                                {
                                    fsOutput.Write(read, 0, bytesRead);
                                    totalBytesRead += bytesRead;

                                    state.bytesRead = totalBytesRead;
                                    // The percentage is based on ContentLength. If the server
                                    // sends no length (-1), the value comes out negative.
                                    double percentComplete = (double)state.bytesRead / (double)state.totalBytes * 100;
                                    TimeSpan diff = DateTime.Now - state.transferStart;
                                    // Computed as bytes × 100 over elapsed milliseconds × 1024.
                                    // For example, 1,048,576 bytes after 2000 ms gives 51.2.
                                    double fKBps_r = state.bytesRead * 100f / (diff.TotalMilliseconds * 1024);
                                    state.progCB(state.bytesRead, percentComplete, fKBps_r);

                                }

                                fsOutput.Close();
                                dataStream.Close();
                                // Release the HttpWebResponse.
                                response.Close();

                                LogMemberAction logMemberAction = new LogMemberAction();
                                // Records an "UPD" action for the logged-in user before the file
                                // is moved.
                                logMemberAction.LogAction(MainContent.login_id, name, server_ver, MainContent.AppRegions, "UPD");

                                if (!Directory.Exists(strmainpath))
                                {
                                    Directory.CreateDirectory(strmainpath);
                                }

                                string SourcePath = strmainpath + name + "." + server_ver + ".zip";
                                // The move happens only when no zip of that name exists yet.
                                // Otherwise the existing zip is kept and the temp file is deleted
                                // in finally.
                                if (SourcePath != "" && !File.Exists(SourcePath))
                                {
                                    if (File.Exists(SourcePath))
                                    {
                                        File.Delete(SourcePath);
                                    }
                                    File.Move(TempFileName, SourcePath);
                                }


                                String updatefilename = Prop.AppRootPath + "update.xml";
                                if (File.Exists(updatefilename))
                                {
                                    Property<String, String> ProperID = new Property<String, String>();

                                    XmlTextReader xmltextReader = new XmlTextReader(updatefilename);
                                    ProperID.ReadXml(xmltextReader);
                                    xmltextReader.Close();

                                    if (!ProperID.ContainsKey(verkey.Replace("NewVer", "CurrVer")))
                                        ProperID[verkey.Replace("NewVer", "CurrVer")] = "0.0.0";

                                    ProperID[verkey] = server_ver;

                                    XmlTextWriter writer = new XmlTextWriter(updatefilename, Encoding.UTF8);
                                    writer.Formatting = System.Xml.Formatting.Indented;
                                    ProperID.WriteXml(writer);
                                    writer.Close();

                                    // Completion is raised only when update.xml still exists.
                                    // Otherwise neither event fires.
                                    OnDownloadCompletedEvent(this, null);
                                }

                            }
                            catch (Exception ex)
                            {
                                OnFailedEvent(this, new I4EventArgs(Define.Status.EXCEPTION, ex.StackTrace));
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                            finally
                            {
                                // Closes the output and deletes the temp file. After a successful
                                // move there is nothing at that path to delete.
                                try
                                {
                                    fsOutput.Close();
                                    System.IO.File.Delete(TempFileName);
                                }
                                catch (Exception exx)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { exx.Message + Environment.NewLine + exx.StackTrace });
                                }                                
                            }
                        }
                    }
                    else
                    {
                        // A non-OK response that did not throw is reported as a failure with null
                        // args.
                        OnFailedEvent(this, null);
                        response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                OnFailedEvent(this, null);
            }
        }
    }
}
