/*
 * Downloads an application package from the server, saves it to a temporary file, and installs it
 * either by unpacking it with 7-Zip into a per-app folder or by staging the zip until a restart.
 * Download stores the app's details in instance fields and posts a JSON request. The asynchronous
 * callback AppBinaryFileFinishWebRequest then streams the response to disk, reports progress
 * through the request state's callbacks, and runs the unpack, backup, process shutdown, folder
 * replacement and metadata steps in order. Results reach callers through three events and through
 * UI messages keyed by the app id. UpdateAppInfo rewrites the app's AppInfo.xml with version,
 * hashes and keys, patches settings in its .config files and saves its icon, while packages with a
 * negative category only get a version stamp in SettingInfo.xml.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using I4Framework.Serializable;
using System.Runtime.InteropServices;
using Image = System.Drawing.Image;

namespace APPManager.Download
{
    /// <summary>
    /// Download stores its arguments in instance fields that the completion callback reads later on
    /// another call path, so a second Download on the same instance overwrites the values the first
    /// callback will use.
    /// </summary>
    class AppBinary
    {
        public bool IsReview = false;
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        /// <summary>
        /// Raised once the whole response body is in the temporary file, before unpacking or
        /// installing starts, so a handler cannot treat it as a finished install; the event
        /// argument is null.
        /// </summary>
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;

        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);
        /// <summary>
        /// Raised only on the AppInfo.xml path after UpdateAppInfo returns true; packages with a
        /// negative category update SettingInfo.xml instead and never raise it.
        /// </summary>
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;

        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        /// <summary>
        /// Raised from many points: request failure, exceptions, a non-zero 7-Zip exit code, each
        /// non-blank 7-Zip error line, a failed copy or a missing AppInfo.xml, so one download can
        /// raise it more than once; the argument is null or an I4EventArgs carrying a stack trace.
        /// </summary>
        public event DownloadFailedDelegate OnFailedEvent;
        public string appSid = "";
        public string appUid = "";
        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        public string exeFileName = "";
        /// <summary>
        /// Parsed as an integer by the completion handler and BackupAppLog: a negative value routes
        /// files to controllerPath and SettingInfo.xml, anything else, including text TryParse
        /// rejects, to AppFilesPath and AppInfo.xml. Download does not set it, so it must be
        /// assigned before the callback runs.
        /// </summary>
        public string appCate = "0";
        public string timeStamp = "";
        Image appImage;
        public Encoding appEncoding;

        string action;
        private bool needUnzipFile = true;
        /// <summary>
        /// Passed to UpdateAppInfo, where codes 06 and 08 store 1 under one key of the saved file
        /// and every other code stores 0.
        /// </summary>
        public string statusCode = "";

        public bool isController = false;

        /// <summary>
        /// Created anew on each Download call; its failure event is wired to this instance before
        /// the request is sent.
        /// </summary>
        public WebRequestHelper webReq;

        /// <summary>
        /// Stores the app's details, picks the text encoding and posts a JSON body to the server's
        /// AppBinary servlet; it returns once the request is handed off, and the rest of the work
        /// happens in AppBinaryFileFinishWebRequest. Passing needUnzipFile as false selects the
        /// staged-zip path instead of unpacking.
        /// </summary>
        public void Download(string AppId, string AppName, string AppVersion, string TimeStamp, Image AppImage, string act, string uid, string sid, bool isReview,Encoding encode=null,  bool needUnzipFile = true)
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "[Download] AppId=" + appId + " AppName=" + AppName + " AppVersion=" + AppVersion + " TimeStamp=" + TimeStamp + " act=" + act + " uid=" + uid + " isReview=" + isReview);
            appId = AppId;
            appName = AppName;
            appVersion = AppVersion;
            appImage = AppImage;
            action = act;
            appUid = uid;
            appSid = sid;
            this.timeStamp = TimeStamp;
            this.needUnzipFile = needUnzipFile; 
            this.IsReview = isReview;

            // Without an explicit encoding, the AppBinaryEncoding app property is used, with UTF8
            // as its default name; a name GetEncoding does not recognise throws before the try
            // below, so that exception reaches the caller instead of OnFailedEvent.
            if (encode == null)
            {
                appEncoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF8").ToString());
            }
            else
            {
                appEncoding = encode;
            }

            try
            {
              webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
              webReq.appid = appId;

              // The body carries the app id, the RV flag and the requested version, serialised by
              // Json.NET into an object such as {"ID":"42","RV":false,"VER":"1.3"}.
              Dictionary<string, object> da = new Dictionary<string, object>() {
                {"ID",AppId},
                {"RV",isReview},
                {"VER",AppVersion}
              };
              string json_body = JsonConvert.SerializeObject(da);
              // The failure handler is attached before Servlet is called, so a failure raised
              // while sending still reaches OnFailedEvent; success continues in
              // AppBinaryFileFinishWebRequest.
              webReq.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(webReq_OnRequestFailedEvent);
              webReq.Servlet(json_body, "AppBinary", new AsyncCallback(AppBinaryFileFinishWebRequest), false);
            }
            catch (Exception ex)
            {
                // Any exception while building or sending the request is logged and reported
                // through OnFailedEvent rather than thrown to the caller.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                OnFailedEvent(this, null);
            }
        }

        /// <summary>
        /// Forwards the helper's failure with this instance as sender and a null argument.
        /// </summary>
        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            OnFailedEvent(this, null);
        }

      
        /// <summary>
        /// Completion callback for the request: it ends the response, streams the body to a temp
        /// file, then either unpacks and installs it or stages the zip, and finally updates the
        /// app's metadata file. UI changes go through Func.SendMessage or the main window's
        /// Dispatcher, except the message box for a missing AppInfo.xml.
        /// </summary>
        void AppBinaryFileFinishWebRequest(IAsyncResult result)
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "[AppBinaryFileFinishWebRequest] start " + appId);


            try
            {


                string dir_path = "";

                // The target folder depends on the category sign: appCate "-1" gives
                // controllerPath + appId + "\", while "3" or text such as "abc" (TryParse leaves
                // 0) gives AppFilesPath + appId + "\". The trailing backslash matters later, when
                // running processes are matched by path prefix.
                int cateint = 0;
                int.TryParse(this.appCate, out cateint);
                if (cateint < 0)
                {
                    dir_path = MainContent.controllerPath + appId + @"\";
                }
                else
                {
                    dir_path = MainContent.AppFilesPath + appId + @"\";
                }

                // The state object carries the request together with the progress and
                // response-info callbacks used below.
                WebRequestState wrs = (WebRequestState)result.AsyncState;
                WebRequest req = wrs.request;

                string statusDescription = "";
                string val = "";

                bool isAppInstalled = false;

                // EndGetResponse throws for HTTP error statuses and network failures; those land
                // in the outer catch and raise OnFailedEvent.
                using (HttpWebResponse response = (HttpWebResponse)req.EndGetResponse(result))
                {

                    wrs.response = response;

                    statusDescription = response.StatusDescription;
                    // The declared body length becomes the denominator of the percentage computed
                    // in the read loop.
                    wrs.totalBytes = wrs.response.ContentLength;
                    val = wrs.response.ContentLength.ToString();

                    // Status text and length are passed to the response-info callback only when
                    // the server sent a non-empty description.
                    if (statusDescription != "")
                    {
                        wrs.respInfoCB(statusDescription, val);
                    }
                    // save binary response stream to file

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream streamResponse = response.GetResponseStream())
                        {
                            wrs.streamResponse = streamResponse;

                            // GetTempFileName creates an empty, uniquely named file in the user's
                            // temp folder and returns its path; the download overwrites it, and
                            // the same path then serves as the 7-Zip input, the .bak.zip source or
                            // the staged zip.
                            string tempFile = Path.GetTempFileName();

                            FileStream fs = File.Create(tempFile);


                            try
                            {

                                // Reads in 8 KB chunks and appends each to the temp file, keeping
                                // a running total for progress.
                                int totalBytes = 0;
                                int bytesRead = 0;
                                byte[] Buffer = new byte[8192];

                                while ((bytesRead = streamResponse.Read(Buffer, 0, Buffer.Length)) > 0)
                                {
                                    // Compute how much of the file has been downloaded so far
                                    fs.Write(Buffer, 0, bytesRead);

                                    totalBytes += bytesRead;
                                    wrs.bytesRead = totalBytes;
                                    // For example, after 4,096 of 16,384 bytes the percentage is
                                    // 4096 / 16384 * 100 = 25. The speed figure uses the elapsed
                                    // time since wrs.transferStart, which this method reads but
                                    // does not set.
                                    double pctComplete = ((double)wrs.bytesRead / (double)wrs.totalBytes) * 100;

                                    TimeSpan timeToReceive;
                                    timeToReceive = DateTime.Now - wrs.transferStart;
                                    double bytesPerSecond = wrs.bytesRead * 100.0f / (timeToReceive.TotalMilliseconds * 1024);
                                    wrs.progCB(wrs.bytesRead, pctComplete, bytesPerSecond);

                                }

                                // The file and streams are closed before anything reads the temp
                                // file, so 7-Zip and File.Copy see the complete content.
                                fs.Close();
                                streamResponse.Close();
                                response.Close();

                                // write log
                                LogMemberAction logMemberAction = new LogMemberAction();
                                // The download is recorded against the logged-in user, app,
                                // version, regions and the action string passed to Download,
                                // before any install step can fail.
                                logMemberAction.LogAction(MainContent.login_id, appId, appVersion, MainContent.AppRegions, action);

                                Func.SystemLogger(Define.LogStatus.Debug, this, "[AppBinaryFileFinishWebRequest] OnDownloadCompletedEvent " + appId);
                                // Only the transfer is finished here; unpacking, copying and
                                // metadata still follow and may still fail.
                                OnDownloadCompletedEvent(this, null);

                                // 需要先解壓縮
                                if (this.needUnzipFile)
                                {
                                    // With the shared cancel flag set, unpacking and moving are
                                    // skipped; the metadata step checks the same flag and also
                                    // does nothing, so the installed folder stays as it was.
                                    if (!DownloadingApp.cancelDownload)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "App下載完成，開始解壓縮到 Temp 目錄 " + appId);

                                        // Temp\appId under the application root is emptied by
                                        // deleting and recreating it, so files from an earlier
                                        // attempt cannot mix into this package.
                                        string app_temp_dir = Prop.AppRootPath + @"Temp";
                                        if (!Directory.Exists(app_temp_dir))
                                        {
                                            Directory.CreateDirectory(app_temp_dir);
                                        }

                                        app_temp_dir = app_temp_dir + @"\" + appId;
                                        if (!Directory.Exists(app_temp_dir))
                                        {
                                            Directory.CreateDirectory(app_temp_dir);
                                        }
                                        else
                                        {
                                            MainContent.DeleteDirectory(app_temp_dir, this);
                                            Directory.CreateDirectory(app_temp_dir);
                                        }

                                        try
                                        {
                                            string output_dir = app_temp_dir;

                                            string app_zip_path = tempFile;

                                            // 7-Zip runs as a child process: x extracts with
                                            // folder structure, -o sets the output folder, -y
                                            // answers yes to every prompt and -bsp1 sends progress
                                            // percentages to standard output, which
                                            // process7z_OutputDataReceived turns into progress
                                            // messages.
                                            string path_7z = Prop.AppRootPath + @"7z\7z.exe";
                                            if (File.Exists(path_7z))
                                            {
                                                // Progress starts at 0 under the key
                                                // UpdateUnzipProgressBarValue plus the app id, the
                                                // same key the output handler uses, and is set to
                                                // 100 after a clean exit.
                                                Func.SendMessage(this, Define.MessageType.UpdateUI, 0, "UpdateUnzipProgressBarValue" + appId);

                                                Process proc_7z = new Process();

                                                proc_7z.StartInfo.FileName = path_7z;
                                                proc_7z.StartInfo.Arguments = "x \"" + app_zip_path + "\" -o\"" + output_dir + "\" -y -bsp1";
                                                proc_7z.StartInfo.UseShellExecute = false;
                                                proc_7z.StartInfo.RedirectStandardOutput = true;
                                                proc_7z.StartInfo.RedirectStandardError = true;
                                                proc_7z.StartInfo.CreateNoWindow = true;
                                                proc_7z.OutputDataReceived += new DataReceivedEventHandler(process7z_OutputDataReceived);
                                                proc_7z.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);

                                                proc_7z.Start();

                                                // Asynchronous reading of both streams starts after
                                                // Start and before WaitForExit; redirected output
                                                // that nobody reads can fill the pipe and stall the
                                                // child process.
                                                proc_7z.BeginOutputReadLine();
                                                proc_7z.BeginErrorReadLine();

                                                proc_7z.WaitForExit();

                                                // A non-zero exit code stops the install before the
                                                // backup is made or the existing app folder is
                                                // touched.
                                                if (proc_7z.ExitCode != 0)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.Error, this, "解壓縮失敗 ExitCode=" + proc_7z.ExitCode);
                                                    OnFailedEvent(this, null);
                                                    return;
                                                }

                                                Func.SendMessage(this, Define.MessageType.UpdateUI, 100, "UpdateUnzipProgressBarValue" + appId);
                                                Thread.Sleep(300);
                                            }
                                            else
                                            {
                                                // Without 7z.exe under the application root the
                                                // package cannot be unpacked, and the install fails
                                                // at this point.
                                                Func.SystemLogger(Define.LogStatus.Debug, this, "解壓縮失敗 7z.exe 不存在");
                                                OnFailedEvent(this, null);
                                                return;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Unpacking exceptions are reported with their stack
                                            // trace and end the callback before the existing
                                            // install is changed.
                                            Func.SystemLogger(Define.LogStatus.Error, this, "解壓縮失敗" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                                            OnFailedEvent(this, new I4EventArgs(Define.Status.Error, ex.StackTrace));
                                            response.Close();

                                            return;

                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "App解壓縮成功 " + appId);

                                        // 備份 
                                        try
                                        {
                                            // A copy of the downloaded zip is kept as AppFilesPath
                                            // + appId + ".bak.zip", also for packages with a
                                            // negative category; a failure here is only logged and
                                            // the install continues.
                                            if (File.Exists(MainContent.AppFilesPath + appId + ".bak.zip"))
                                            {
                                                File.Delete(MainContent.AppFilesPath + appId + ".bak.zip");
                                            }
                                            File.Copy(tempFile, MainContent.AppFilesPath + appId + ".bak.zip", true);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.Debug, this, "App備份失敗 " + MainContent.AppFilesPath + appId + ".bak.zip");
                                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                          }


                                        // 從 Temp 將檔案搬移到 AppFiles
                                        if (Directory.Exists(dir_path))
                                        {
                                            CheckAppProcessAndKill(dir_path);
                                            BackupAppLog();
                                            MainContent.DeleteDirectory(dir_path, this);
                                        }
                                        else
                                        {
                                            isAppInstalled = true;
                                        }

                                        Func.SystemLogger(Define.LogStatus.Debug, this, "從Temp將檔案搬移到AppFiles " + appId);
                                        // A CopyTo result of zero or below counts as failure; the
                                        // temp folder is deleted before that check either way.
                                        int ret2 = MainContent.CopyTo(new DirectoryInfo(app_temp_dir), dir_path, true);
                                        MainContent.DeleteDirectory(app_temp_dir, this);

                                        if (ret2 <= 0) // copy file error
                                        {
                                            Trace.WriteLine("copy file error!! CopyTo ret2=" + ret2);
                                            OnFailedEvent(this, null);
                                            return;
                                        }
                                    }
                                }
                                else
                                {

                                    // Without unpacking, the zip is staged in the category's
                                    // folder as appId_version.zip, for example "42_1.3.zip", after
                                    // deleting every .zip there whose name starts with the app id.
                                    // int.Parse throws on non-numeric appCate; the catch below
                                    // turns that into OnFailedEvent.
                                    string copydir = "";

                                    if (int.Parse(this.appCate) < 0)
                                    {
                                        copydir = MainContent.controllerPath;
                                    }
                                    else
                                    {
                                        copydir = MainContent.AppFilesPath;
                                    }

                                    DirectoryInfo di_re = new DirectoryInfo(copydir);
                                    foreach (System.IO.FileInfo f_re in di_re.GetFiles())
                                    {
                                        if (f_re.Extension.ToLower() == ".zip")
                                        {
                                            if (f_re.Name.StartsWith(appId))
                                            {
                                                File.Delete(f_re.FullName);
                                            }
                                        }
                                    }

                                    File.Copy(tempFile, copydir + appId + "_" + appVersion + ".zip", true);

                                    // UI changes run on the main window's Dispatcher: each tab in
                                    // page8 whose Tag hashtable has this APPID and holds a
                                    // UserControl under UC gets a "Need update" suffix, and if any
                                    // tab's APPID matched, a tray message asks for a restart.
                                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                  (ThreadStart)delegate()
                                  {
                                      try
                                      {
                                          bool notifyFound = false;

                                          foreach (System.Windows.Controls.TabItem row in MainContent.page8.tabControl.Items)
                                          {

                                              System.Collections.Hashtable hashtableData2 = row.Tag as System.Collections.Hashtable;
                                              if (hashtableData2 != null)
                                              {
                                                  if (hashtableData2["APPID"].ToString() == appId)
                                                  {
                                                      notifyFound = true;

                                                      if (hashtableData2.ContainsKey("UC") && hashtableData2["UC"] is UserControl)
                                                      {
                                                          row.Header = hashtableData2["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update") + ")";
                                                      }
                                                  }
                                              }
                                          }

                                          if (notifyFound)
                                          {
                                              MainContent.self.ShowSystemTrayMessage(appName, Func.GetResource("APPM.k1301", "Please restart system to update").ToString(), "", appId, appVersion, false, 0, 0, "", "", "", "",true);
                                          }
                                      }
                                      catch (Exception ex)
                                      {
                                          // Errors here occur later on the Dispatcher, after the
                                          // callback has continued, so they are reported from
                                          // inside the delegate.
                                          Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                          OnFailedEvent(this, new I4EventArgs(Define.Status.Error, ex.StackTrace));
                                      }
                                  });

                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from writing, logging, unpacking setup, copying or
                                // staging end the callback here, before the metadata step.
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                OnFailedEvent(this, new I4EventArgs(Define.Status.Error, ex.StackTrace));
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Any status other than 200, such as 204, ends the download as a failure
                        // without reading the body.
                        OnFailedEvent(this, null);
                        response.Close();
                        return;
                    }
                }


                // ======================================
                //  產生設定檔 AppInfo.xml ======================
                // ======================================

                try
                {
                    // Metadata is written only when no cancellation was requested; packages with a
                    // negative category just have VERSION rewritten in SettingInfo.xml when that
                    // file exists.
                    if (!DownloadingApp.cancelDownload)
                    {


                        int cateint2 = 0;
                        int.TryParse(this.appCate, out cateint2);
                        if (cateint2 < 0)
                        {
                            string infopath = dir_path + "SettingInfo.xml";
                            if (File.Exists(infopath))
                            {
                                I4Framework.Serializable.Property<string, string> newprop = new I4Framework.Serializable.Property<string, string>();
                                XmlTextReader _xtr = new XmlTextReader(infopath);
                                newprop.ReadXml(_xtr);
                                _xtr.Close();
                                newprop["VERSION"] = appVersion;
                                // The file is rewritten as indented UTF-8 from the property set
                                // read above, so all of its content is replaced.
                                XmlTextWriter _xtw = new XmlTextWriter(infopath, Encoding.UTF8);
                                _xtw.Formatting = System.Xml.Formatting.Indented;
                                newprop.WriteXml(_xtw);
                                _xtw.Close();
                            }
                        }
                        else
                        {
                            string appinfo = dir_path + "AppInfo.xml";
                            Func.SystemLogger(Define.LogStatus.Debug, this, "[AppBinaryFileFinishWebRequest] write AppInfo.xml " + appinfo);
                            if (File.Exists(appinfo))
                            {
                                // UpdateAppInfo also runs on the staged-zip path, against the
                                // folder already installed; UpdateXPL is called whether or not it
                                // succeeded.
                                bool updated = AppBinary.UpdateAppInfo(appinfo, appId, appName, appVersion, appCate, timeStamp, appUid, statusCode, appSid, appImage);
                                MainContent.self.UpdateXPL(appId);
                                if (updated)
                                {
                                    OnInstalledCompletedEvent(this, null);

                                    // isAppInstalled is set only when the app folder did not exist
                                    // before the copy, so favourites are added only on a first
                                    // install.
                                    if (isAppInstalled)
                                    { 
                                        MainContent.self.AddToFavorite(appId, true);
                                   
                                    }
                                }
                                else
                                {
                                    OnFailedEvent(this, null);
                                }
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, this, "[AppBinaryFileFinishWebRequest] AppInfo.xml not exist " + appinfo);
                                // The cancel flag is cleared before the message box, and the box
                                // blocks this call until the user closes it.
                                DownloadingApp.cancelDownload = false;
                                MessageBox.Show(Func.GetResource("APPM.k911").ToString());
                                OnFailedEvent(this, null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Metadata failures are logged and reported through OnFailedEvent after the
                    // files have already been copied.
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    OnFailedEvent(this, null);
                }
            }
            catch (Exception ex)
            {
                // Catches anything outside the inner handlers, including EndGetResponse errors and
                // non-numeric category parsing in the unzip branch.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                OnFailedEvent(this, null);
            }


        }

        /// <summary>
        /// Any non-blank line on 7-Zip's error stream counts as a failure and raises OnFailedEvent
        /// at once, even though the exit code is checked afterwards; a null line marks the end of
        /// the stream and is only traced.
        /// </summary>
        void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Trace.WriteLine("[process7z_ErrorDataReceived] " + e.Data);
                if (e.Data != null && e.Data.Trim().Length > 0)
                {
                    OnFailedEvent(this, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With -bsp1, 7-Zip prints progress such as "30% 12 - file.dll"; the text before the first
        /// % is parsed, giving 30, and sent as the unzip progress value. Lines whose leading part
        /// is not a number are ignored.
        /// </summary>
        void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                //'30%'
                if (e.Data != null && e.Data.Length > 0 && e.Data.IndexOf("%") >= 0)
                {
                    string[] strAry = e.Data.Split('%');
                    double prog = 0;
                    if (double.TryParse(strAry[0], out prog))
                    {
                        Func.SendMessage(this, Define.MessageType.UpdateUI, prog, "UpdateUnzipProgressBarValue" + appId);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Draws the image onto a size by size transparent canvas, centring it with padding when
        /// keepAspectRatio is set and it is not square, and returns an Icon built from that
        /// bitmap's icon handle.
        /// </summary>
        public static Icon MakeIcon(Image img, int size, bool keepAspectRatio)
        {
            Bitmap square = new Bitmap(size, size);
            Graphics g = Graphics.FromImage(square);
            int width, height, x, y;

            // Square images, or any image when keepAspectRatio is false, are stretched over the
            // whole canvas.
            if (!keepAspectRatio || img.Height == img.Width)
            {
                // This image is already square -- no need to create padding
                x = y = 0;
                width = height = size;
            }
            else
            {
                // We need to create transparent padding around the image to make it square

                // Compute resizing factor based on the longest edge
                float ar = (float)img.Width / (float)img.Height;

                // For a 200x100 image at size 96, ar = 2, so width is 96, height 48, x 0 and y =
                // (96 - 48) / 2 = 24.
                if (ar > 1f)
                {
                    width = size;
                    height = (int)(size / ar);
                    x = 0;
                    y = (size - height) / 2;
                }
                else
                {
                    // Height is longer than width
                    width = (int)(size * ar);
                    // For a 100x200 image at size 96, ar = 0.5, so width is 48, height 96, y 0 and
                    // x = (96 - 48) / 2 = 24.
                    height = size;
                    y = 0;
                    x = (size - width) / 2;
                }
            }

            // The padding stays transparent because a new Bitmap starts with every pixel at zero
            // alpha and only the target rectangle is drawn on.
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, x, y, width, height);
            g.Flush();

            return System.Drawing.Icon.FromHandle(square.GetHicon());
        }

        /// <summary>
        /// Loads the picture, builds an icon from it through MakeIcon with a size of 96 and aspect
        /// ratio kept, and writes it to iconfile; any failure is only logged.
        /// </summary>
        public static void PictureToIcon(string picturefile, string iconfile, int iconsize)
        {
            try
            {
                // 讀取圖片
                Image tImg = Image.FromFile(picturefile, true);

                // 重新繪製圖片
                Bitmap ResImg = new Bitmap(iconsize, iconsize,
                       System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Icon res = MakeIcon(tImg, 96, true);

                // 建立檔案 另存圖片
                FileStream fs = File.Create(iconfile);
                res.Save(fs);
                fs.Close();

                // 釋放資源
                res.Dispose();
                ResImg.Dispose();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void LogFinishWebRequest(IAsyncResult result)
        {
        }
       
        
        /// <summary>
        /// WMI's Win32_Process supplies each process's executable path, which is joined to
        /// Process.GetProcesses by process id, and every process whose path starts with app_path is
        /// killed. Because app_path ends with a backslash, a folder such as ...\42\ does not match
        /// programs in ...\420\.
        /// </summary>
        void CheckAppProcessAndKill(string app_path)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {

                    // ProcessId arrives as a boxed uint, so it is unboxed as uint before
                    // converting to int for the join.
                    var query = from p in Process.GetProcesses()
                                join mo in results.Cast<ManagementObject>()
                                on p.Id equals (int)(uint)mo["ProcessId"]
                                select new
                                {
                                    Process = p,
                                    Path = (string)mo["ExecutablePath"],
                                    CommandLine = (string)mo["CommandLine"],
                                };
                    foreach (var item in query)
                    {
                        // Errors for a single process, such as one with no readable path or one
                        // that already exited, are ignored so the remaining processes are still
                        // checked.
                        try
                        {
                            if (item.Path.StartsWith(app_path))
                            {
                                item.Process.Kill();
                                Func.SystemLogger(Define.LogStatus.Debug, this, "[CheckAppProcessAndKill] kill process " + item.Path);

                            }
                        }
                        catch (Exception)
                        {

                        }


                        
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Archives the installed app's Logs folder before the app folder is deleted: APPDIR from
        /// its AppInfo.xml names the subfolder, and the archive goes to AppFilesPath + appId +
        /// "_Logs\", named with the id and a yyyyMMdd_HHmmss timestamp. Errors are logged and do
        /// not stop the install.
        /// </summary>
        void BackupAppLog()
        {
            try
            {
                string dir_path;

                int cateint = 0;
                int.TryParse(this.appCate, out cateint);
                if (cateint < 0)
                {
                    dir_path = MainContent.controllerPath + appId + @"\";
                }
                else
                {
                    dir_path = MainContent.AppFilesPath + appId + @"\";
                }
                string appinfo = dir_path + "AppInfo.xml";

                // Without AppInfo.xml, or without a Logs folder under APPDIR, nothing is archived.
                if (File.Exists(appinfo))
                {
                    I4Framework.Serializable.Property<string, string> prop = new I4Framework.Serializable.Property<string, string>();
                    XmlTextReader reader = new XmlTextReader(appinfo);
                    prop.ReadXml(reader);
                    reader.Close();

                    string logDir = dir_path +  prop["APPDIR"] + @"\Logs";

                    if (Directory.Exists(logDir))
                    {
                        string backupDir =   MainContent.AppFilesPath + appId + "_Logs" + @"\";
                        if (!Directory.Exists(backupDir))
                        {
                            Directory.CreateDirectory(backupDir);
                        }
                        Common.PackFiles(logDir, backupDir, appId + "_Logs_ " + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                        Func.SystemLogger(Define.LogStatus.Debug, this, "[BackupAppLog] app 舊 log 備份成功");
                    }


                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rewrites an app's AppInfo.xml with the values passed in plus derived hashes, registers
        /// the executable, patches settings in the main and extra executables' .config files and
        /// saves the app image. It returns true on success and false when the file or the main
        /// executable is missing or an exception occurs.
        /// </summary>
        public static bool UpdateAppInfo(string appinfoFileName, string appId, string appName, string appVersion, string appCate, string timeStamp, string appUid, string statusCode, string appSid, Image appImage)
        {
            try
            {
                if (File.Exists(appinfoFileName))
                {
                    I4Framework.Serializable.Property<string, string> newprop = new I4Framework.Serializable.Property<string, string>();
                    XmlTextReader _xtr = new XmlTextReader(appinfoFileName);
                    newprop.ReadXml(_xtr);
                    _xtr.Close();
                    newprop["APPNAME"] = appName;
                    newprop["APPVER"] = appVersion;
                    // DATE uses the current culture's default date format, so its text depends on
                    // machine settings.
                    newprop["DATE"] = DateTime.Now.ToString();
                    newprop["CATE"] = appCate;
                    newprop["TIMESTAMP"] = timeStamp;

                    // An empty uid keeps whatever UID the file already had.
                    if (appUid != "")
                    {
                        newprop["UID"] = appUid;
                    }

                    // The executable path is built from the file's APPDIR and APPEXE keys under
                    // AppFilesPath + appId, whatever folder the AppInfo.xml itself came from.
                    string path = MainContent.AppFilesPath + appId + @"\";
                    string cmdPath = path + newprop["APPDIR"] + @"\" + newprop["APPEXE"];

                    // Codes 06 and 08 store 1 under this key and every other code, including an
                    // empty one, stores 0.
                    if (statusCode == "06" || statusCode == "08")
                    {
                        newprop["ReviewVer"] = "1";
                    }
                    else
                    {
                        newprop["ReviewVer"] = "0";
                    }

                    newprop["StatusCode"] = statusCode;

                    FileInfo fi = new FileInfo(cmdPath);
                    // This check comes before anything is written, so a missing executable leaves
                    // AppInfo.xml unchanged and only shows a message.
                    if (!fi.Exists)
                    {
                        Func.SystemLogger(Define.LogStatus.Debug, null, newprop["APPEXE"] + " not exist");
                        MessageBox.Show(newprop["APPEXE"] + Func.GetResource("APPM.k910"));
                        return false;
                    }

                    // SIGN hashes the executable path without its first AppRootPath.Length
                    // characters, then the version, then the file length in bytes: with
                    // AppRootPath "C:\AM\", cmdPath "C:\AM\AppFiles\42\bin\app.exe", version "1.3"
                    // and length 5120, the hashed text is "AppFiles\42\bin\app.exe1.35120".
                    StringBuilder sb = new StringBuilder();
                    sb.Append(cmdPath.Substring(Prop.AppRootPath.Length)).Append(appVersion);
                    sb.Append(fi.Length.ToString());

                    // Both values are MD5 digests of UTF-8 text stored as Base64; RUNKEY hashes
                    // the app id followed by the service id.
                    MD5 md5 = MD5.Create();
                    byte[] bs = Encoding.UTF8.GetBytes(sb.ToString());
                    newprop["SIGN"] = Convert.ToBase64String(md5.ComputeHash(bs));

                    byte[] bs2 = Encoding.UTF8.GetBytes(appId + appSid);
                    newprop["RUNKEY"] = Convert.ToBase64String(md5.ComputeHash(bs2));
                    newprop["APPID"] = appId;
                    newprop["ServiceKey"] = appSid;

                    // EXELIST is a comma-separated list of extra executable names inside APPDIR;
                    // blank entries are skipped, so "a.exe,,b.exe" yields two paths.
                    List<string> appExeList = new List<string>();
                    if (newprop.ContainsKey("EXELIST"))
                    {

                        var split = newprop["EXELIST"].Split(',');
                        for (int i = 0; i < split.Length; i++)
                        {
                            var item = split[i];
                            if (item.Trim().Length > 0)
                            {
                                appExeList.Add(path + newprop["APPDIR"] + @"\" + item);
                            }
                        }
                    }

                    // The XML is saved before the registry and config steps, so later failures
                    // there do not undo it.
                    XmlTextWriter _xtw = new XmlTextWriter(appinfoFileName, Encoding.UTF8);
                    _xtw.Formatting = System.Xml.Formatting.Indented;
                    newprop.WriteXml(_xtw);
                    _xtw.Close();
                    try
                    {
                        // Registry failures are logged and shown but do not change the true
                        // result.
                        Func.WriteRegistry(appUid, cmdPath);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                        MessageBox.Show(ex.ToString());
                    }

                    // Each known setting in the main executable's .config is overwritten only if
                    // present, and the file is saved after each change; an error partway leaves
                    // earlier edits saved and is only logged.
                    string configPath = cmdPath + ".config";
                    if (File.Exists(configPath))
                    {
                        try
                        {
                            XDocument doc = XDocument.Load(configPath);
                            XElement appname = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManager").FirstOrDefault();
                            if (appname != null)
                            {
                                appname.Element("value").Value = Prop.AppRootPath;
                                doc.Save(configPath);
                            }
                            XElement appmanagerRegister = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManagerRegister").FirstOrDefault();
                            if (appmanagerRegister != null)
                            {
                                appmanagerRegister.Element("value").Value = Prop.AppID;
                                doc.Save(configPath);
                            }
                            XElement appmanagerRegion = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManagerRegion").FirstOrDefault();
                            if (appmanagerRegion != null)
                            {
                                appmanagerRegion.Element("value").Value = Func.GetAppGlobalPermanentData("REGIONS", "", false).ToString();
                                doc.Save(configPath);
                            }

                            XElement appid = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppID").FirstOrDefault();
                            if (appid != null)
                            {
                                appid.Element("value").Value = appId;
                                doc.Save(configPath);
                            }

                            XElement appver = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppVersion").FirstOrDefault();
                            if (appver != null)
                            {
                                appver.Element("value").Value = appVersion;
                                doc.Save(configPath);
                            }


                            XElement serviceKey = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "ServiceKey").FirstOrDefault();
                            if (serviceKey != null)
                            {
                                serviceKey.Element("value").Value = appSid;
                                doc.Save(configPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }

                    // Extra executables get a smaller set: the root path, an AppID of appId plus
                    // "." plus the file name, for example "42.b.exe", and the service key.
                    foreach (var item in appExeList)
                    {
                        configPath = item + ".config";
                        if (File.Exists(configPath))
                        {
                            string filename = new FileInfo(item).Name;

                            try
                            {
                                XDocument doc = XDocument.Load(configPath);
                                XElement appManagerSetting = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManager").FirstOrDefault();
                                if (appManagerSetting != null)
                                {
                                    appManagerSetting.Element("value").Value = Prop.AppRootPath;
                                    doc.Save(configPath);
                                }

                                XElement appid = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppID").FirstOrDefault();
                                if (appid != null)
                                {
                                    appid.Element("value").Value = appId + "." + filename;
                                    doc.Save(configPath);
                                }
                                XElement serviceKey = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "ServiceKey").FirstOrDefault();
                                if (serviceKey != null)
                                {
                                    serviceKey.Element("value").Value = appSid;
                                    doc.Save(configPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                        }
                    }

                    // save app icon

                    string appPicPath = path + @"AppImg.png";
                    // The PNG is saved whenever an image is passed; an .ico is generated from it
                    // only when AppInfo.xml names no APPICO and AppImg.ico does not exist yet, so
                    // an existing icon is kept across updates.
                    if (appImage != null)
                    {
                        appImage.Save(appPicPath, ImageFormat.Png);
                    }

                    if (!newprop.ContainsKey("APPICO") && appImage != null)
                    {
                        // 以 temp.png 產生 temp.ico 檔案
                        bool modFileLock = false;
                        string appIconPath = path + @"AppImg.ico";
                        if (!File.Exists(appIconPath) && !modFileLock)
                        {
                            AppBinary.PictureToIcon(appPicPath, appIconPath, appImage.Size.Width);
                        }
                    }

                    return true;
                }
                // A missing AppInfo.xml returns false without showing any message.
                return false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }
    }


}
