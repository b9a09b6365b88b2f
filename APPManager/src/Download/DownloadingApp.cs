/*
 * Runs the download of one app as a chain of three stages on worker threads: app info, then icon
 * image, then the binary package, where each stage's completion handler creates and starts the
 * next. Before the binary stage, the existing install folder can be zipped into a ".bak.zip"
 * beside it. On failure paths the folder is deleted, that backup is extracted with an external
 * 7z.exe, and AppInfo.xml is rewritten with the earlier version. Progress and errors arrive as
 * framework messages registered in the constructor and unregistered in CloseWindow, which the
 * ending paths call. Cancelling sets an instance flag and a shared static flag and aborts
 * whichever stage request exists, while a finished install pushes the new version into the list
 * items of the active manager layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using System.Net;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SevenZip;
using System.Threading;
using APPManager;
using I4Framework.Serializable;

namespace APPManager.Download
{
    /// <summary>
    /// App下載視窗
    /// 負責創建AppInfo、AppImg、AppBinary類物件，下載App的Info、圖片、Binary
    /// </summary>
    public partial class DownloadingApp : Window
    {
        /// <summary>
        /// Raised from the info, image and binary failure handlers and after a failed close once
        /// installed; these calls have no null check, so a listener has to be attached before the
        /// download starts.
        /// </summary>
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;

        /// <summary>
        /// Raised when the binary stage reports its package downloaded, on the thread that reported
        /// it rather than the UI thread.
        /// </summary>
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;

        /// <summary>
        /// Raised after the status messages are sent and the app is dropped from hash_update_app,
        /// before the list items receive the new version.
        /// </summary>
        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;

        /// <summary>
        /// Keys the per-app progress message groups, the install folder under AppFilesPath and the
        /// list items that get updated.
        /// </summary>
        public string appId;                    //DownloadManager中宣告為public
        public string appName;                  //DownloadManager中宣告為public
        /// <summary>
        /// Version recorded before this update; when it is empty, the restore paths write
        /// newAppVersion into AppInfo.xml instead.
        /// </summary>
        public string appVersion;               //DownloadManager中宣告為public
        /// <summary>
        /// Taken from the downloaded app info, passed to the binary stage and written into the list
        /// items after install.
        /// </summary>
        public string newAppVersion;            //DownloadManager中宣告為public
        public string statusCode;               //DownloadManager中宣告為public
        public string timeStamp;                //DownloadManager中宣告為public
        public UserControl BackContent;			//DownloadManager中宣告為public
        /// <summary>
        /// Decoded from the image stage's stream, then handed to the binary stage and to
        /// UpdateAppInfo on restore.
        /// </summary>
        public System.Drawing.Image IconImage;
        public bool isInstalled;

        /// <summary>
        /// The backup archive is this path with trailing backslashes removed plus ".bak.zip", so a
        /// folder ending in "A1\" gets the archive "A1.bak.zip" next to it.
        /// </summary>
        public string appInstallPath;
        public string exeFileName;
        public string appRemoveExe;
        public string appDIR;
        /// <summary>
        /// Archive encoding name from the downloaded info; an empty value means the binary download
        /// is never started.
        /// </summary>
        public string zipEncodeName;
        /// <summary>
        /// Set only when a local AppInfo.xml is read in StartDownload; while it is null the backup
        /// step is skipped, so a first install produces no .bak.zip.
        /// </summary>
        public Encoding appBinaryEncoding = null;

        public Frame BackFrame = null;
        /// <summary>
        /// Starts as the constructor argument, is replaced by a non-empty CATE from a local
        /// AppInfo.xml, and is then given to the binary stage and to UpdateAppInfo.
        /// </summary>
        public string cate;
        public bool isExternalApp;
        public static bool cancelDownload = false;
        private bool isCancelled = false;       //this window's own cancel, which no other window resets

        /// <summary>
        /// Copied from the downloaded info and forwarded to the binary stage and to the AppInfo.xml
        /// rewrite on restore.
        /// </summary>
        public string sid;                      //SERVICEID

        /// <summary>
        /// Decided once in the constructor and passed unchanged to every stage's Download.
        /// </summary>
        private bool isReview;      //已安裝的App版本若高於Server開放給一般使用者的版本，為了區分兩者版本，則以此來判斷
        private bool needUnzipFile = true;  //下載App後是否要解壓縮

        /// <summary>
        /// One object per stage, each created only when the previous stage completes;
        /// CancelDownloadApp aborts the webReq of whichever are non-null.
        /// </summary>
        private AppInfo appInfo;
        private AppImage appImg;
        private AppBinary appBinary;

        /// <summary>
        /// 建構子，宣告App下載物件
        /// </summary>
        /// <param name="appid">AppID</param>
        /// <param name="appname">AppName</param>
        /// <param name="oldVersion">舊版本</param>
        public DownloadingApp(string appid, string appname, string oldVersion, string timestamp, string status_code, string appcate = "", bool showCancelButton = false, bool needUnzipFile = true)
        {
            // Must run before the named controls such as txt_name and btn_cancel are touched
            // below.
            InitializeComponent();

            Func.SystemLogger(I4Framework.Define.LogStatus.System, this, new string[] {
                "[DownloadingApp] appid="+ appid +" appname=" + appname + " oldVersion=" + oldVersion
            });

            // The flag is static, so creating any new window clears it for every window; the
            // steps of this class read isCancelled instead, and only AppBinary reads this flag.
            cancelDownload = false;

            appId = appid;
            appName = appname;
            appVersion = oldVersion;
            cate = appcate;
            timeStamp = timestamp;
            statusCode = status_code;
            this.needUnzipFile = needUnzipFile;

            // UpdateBeta "2" always selects review builds, and "1" does so only when the
            // OnlyRelease common property reads "0"; for example, UpdateBeta "1" with OnlyRelease
            // "1" gives false, as does any other UpdateBeta value.
            if (MainContent.UpdateBeta == "2")
                isReview = true;
            else if (MainContent.UpdateBeta == "1" && ((String)Func.GetAppCommonProperty("OnlyRelease", "1")).ToString() == "0")
                isReview = true;
            else
                isReview = false;

            // Joined with no separator, as are the AppInfo.xml paths below, so the folder path
            // relies on AppFilesPath ending in one.
            appInstallPath = MainContent.AppFilesPath + appId;

            txt_name.Text = appname;
            txt_info.Text = ((String)Func.GetResource("APPM.k908", "App Downloading...")).ToString();

            // The "Dark" resource set picks the second loading animation; every other value picks
            // the first.
            String rpath = Prop.AppDictionariesRPath;
            if (MainContent.AppExtendedResources != "Dark")
                DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + rpath + "Images/loading.gif";
            else
                DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + rpath + "Images/loading2.gif";

            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);

            // The progress group names carry appId so that each window receives only its own app's
            // progress; the WebException group has no appId, so it is not tied to this app.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId, false);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId, false);

            Func.RegisterMessage(this, "WebException", false);
        }

        /// <summary>
        /// Reads an existing AppInfo.xml, if there is one, for category and archive encoding, then
        /// starts the info stage on a new STA thread; the later stages are started from that
        /// stage's callbacks.
        /// </summary>
        public void StartDownload()
        {
            try
            {
                //第一次下載App時，找不到app的info會跳出例外直接往下走
                Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true);

                // A null map leaves cate and appBinaryEncoding as they were, which also disables
                // the backup later.
                if (appInfoMap != null)
                {
                    if (appInfoMap["CATE"] != "")
                        cate = appInfoMap["CATE"];

                    // ZIPENCODE from the file wins; otherwise the AppBinaryEncoding property is
                    // used, defaulting to UTF8. Encoding.GetEncoding throws for an unknown name,
                    // which jumps to the catch below before the info thread is started.
                    String binaryZipEncode = appInfoMap.ContainsKey("ZIPENCODE") ? appInfoMap["ZIPENCODE"] : ((String)Func.GetAppProperty("AppBinaryEncoding", "UTF8")).ToString() ;

                    appBinaryEncoding = Encoding.GetEncoding(binaryZipEncode);
                }

                /*從App資料夾讀取AppInfo來下載主程式*/
                /*注意多執行緒下的存取*/
                Thread DlBinaryThr = new Thread(new ThreadStart(delegate()
                {
                    appInfo = new AppInfo();
                    // Handlers are attached before Download so that its completion or failure
                    // reaches this window; they run on whatever thread AppInfo raises them from.
                    appInfo.OnCompletedEvent += new AppInfo.DownloadCompletedDelegate(appInfo_OnCompletedEvent);
                    appInfo.OnFailedEvent += new AppInfo.DownloadFailedDelegate(appInfo_OnFailedEvent);
                    appInfo.Download(appId, isReview);
                }));
                DlBinaryThr.SetApartmentState(ApartmentState.STA);   //for Object get null reference exception
                DlBinaryThr.Start();
            }
            catch (Exception e1)
            {
                // Only logged; the info thread is not started, so no stage event follows.
                Func.SystemLogger( I4Framework.Define.LogStatus.Error, this, new string[] { (e1.Message + Environment.NewLine + e1.StackTrace) });
            }
        }

        /// <summary>
        /// Starting from Loaded means the window and its Dispatcher exist before any stage queues
        /// UI updates onto it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with GrayWindow(false) in the cancel path, the WebException path and the
            // dialogs shown after a failed binary stage.
            MainContent.GrayWindow( true );

            StartDownload();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelDownloadApp();
        }

        /// <summary>
        /// Aborts each stage that exists and closes the window. isCancelled also stops this
        /// window's backup, download and restore steps, and "CancelUpdateAll" is broadcast to other
        /// listeners.
        /// </summary>
        public bool CancelDownloadApp()
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.System, this, new string[] {
                "[CancelDownloadApp] " + appId
            });

            try
            {
                // Both flags are set before the aborts, so failure callbacks triggered by an abort
                // already see the cancel and appBinary_OnFailedEvent skips the restore.
                cancelDownload = true;
                isCancelled = true;
                Func.SendMessage(this, I4Framework.Define.MessageType.CustomMessage, null, "CancelUpdateAll");

                // Because each stage object is created only after the previous one completes, any
                // of these may still be null here.
                if (this.appInfo != null && this.appInfo.webReq != null)
                    this.appInfo.webReq.AbortDownloading();

                if (this.appImg != null && this.appImg.webReq != null)
                    this.appImg.webReq.AbortDownloading();

                if (this.appBinary != null && this.appBinary.webReq != null)
                    this.appBinary.webReq.AbortDownloading();

                MainContent.GrayWindow(false);
                CloseWindow();
                return true;
            }
            catch(Exception e)
            {
                // If an abort throws, the flags stay set, the window stays open and false is
                // returned.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { (e.Message + Environment.NewLine + e.StackTrace) });
                return false;
            }
        }

        /// <summary>
        /// appInfo 下載失敗事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void appInfo_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                // Listeners are told first; CloseWindow only queues the close onto the UI thread,
                // so calling it from the stage's thread is allowed.
                this.OnFailedEvent( this, null );
                CloseWindow();
            }
            catch (Exception e1)
            {
                Func.SystemLogger( I4Framework.Define.LogStatus.Error, this, new string[] { ( e1.Message + Environment.NewLine + e1.StackTrace ) } );
            }
        }


        /// <summary>
        /// appInfo 下載完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void appInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                // A sender that is not an AppInfo ends the chain here without raising an event or
                // closing the window.
                AppInfo data = sender as AppInfo;

                if (data != null)
                {
                    // These values are stored before the image stage starts because the binary
                    // stage, which is launched from the image handler, reads them.
                    sid = data.serviceid;
                    zipEncodeName = data.zipEncodeName;
                    newAppVersion = data.appVersion;
                    appImg = new AppImage();
                    appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                    appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);
                    appImg.Download(appId, isReview);
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }


        /// <summary>
        /// appimg 下載失敗事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                // Same ending as an info failure: listeners are told, then the window closes.
                this.OnFailedEvent( this, null );
                CloseWindow();
            }
            catch (Exception e1)
            {
                Func.SystemLogger( I4Framework.Define.LogStatus.Error, this, new string[] { ( e1.Message + Environment.NewLine + e1.StackTrace ) } );
            }
        }


        /// <summary>
        /// appimage 下載完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void appImg_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppImage data = sender as AppImage;

                if (data == null)
                    return;

                // Image.FromStream needs its stream for the whole lifetime of the image, so
                // ImageMemStream must stay open while IconImage is in use.
                this.IconImage = System.Drawing.Image.FromStream(data.ImageMemStream);

                /*備份輸出App資料夾*/
                try
                {
                    // Backs up only when a local AppInfo.xml supplied an encoding, the window is
                    // not cancelled and no backup exists yet, so an existing .bak.zip is kept as
                    // it is. Compression runs on the thread that raised the image event and blocks
                    // it until done.
                    if (appBinaryEncoding != null && !isCancelled && !File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip"))
                    {
                        Trace.WriteLine("-------開始備份App " + appInstallPath.TrimEnd('\\') + ".bak.zip " + DateTime.Now.ToString("HH:mm:ss"));

                        // The backup uses the SevenZipSharp wrapper over 7z.dll in the app root,
                        // whereas the restores below run 7z\7z.exe from the same root and are
                        // skipped when that executable is absent.
                        SevenZipCompressor.SetLibraryPath(Prop.AppRootPath + "7z.dll");
                        SevenZipCompressor compressor = new SevenZipCompressor();
                        compressor.CompressionLevel = CompressionLevel.Fast;

                        // The archive is written beside the folder, not inside it, so the folder
                        // being compressed is not changed by its own backup.
                        compressor.CompressDirectory(appInstallPath, appInstallPath.TrimEnd('\\') + ".bak.zip");

                        Trace.WriteLine("-------備份App成功 " + appInstallPath.TrimEnd('\\') + ".bak.zip " + DateTime.Now.ToString("HH:mm:ss"));
                    }

                    // Checked again after the backup, which can take a while, so a cancel made
                    // during compression stops before the binary stage begins.
                    if (isCancelled == true)
                        return;

                    /*從Server下載主程式*/
                    Thread DlBinaryThr = new Thread(new ThreadStart(delegate()
                    {
                        try
                        {
                            appBinary = new AppBinary();
                            appBinary.appCate = cate;
                            appBinary.statusCode = statusCode;
                            appBinary.OnDownloadCompletedEvent += new AppBinary.DownloadCompletedDelegate(appBinary_OnCompletedEvent);
                            appBinary.OnInstalledCompletedEvent += new AppBinary.InstalledCompletedDelegate(appBinary_OnInstalledCompletedEvent);
                            appBinary.OnFailedEvent += new AppBinary.DownloadFailedDelegate(appBinary_OnFailedEvent);

                            // With an empty zipEncodeName, Download is never called and the thread
                            // ends without raising any event. An unknown encoding name makes
                            // Encoding.GetEncoding throw and leads into the restore.
                            if (zipEncodeName != "")
                                appBinary.Download(appId, appName, newAppVersion, timeStamp, this.IconImage, "UPD", "", sid, isReview, Encoding.GetEncoding(zipEncodeName), needUnzipFile);
                        }
                        catch (Exception e2)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e2.Message + Environment.NewLine + e2.StackTrace });

                            try
                            {
                                // A cancelled window keeps the folder as it is; the finally block
                                // below still shows the dialog and closes.
                                if (isCancelled == false)
                                {
                                    FileInfo info = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");

                                    // File.Exists runs first through &&, because reading
                                    // FileInfo.Length on a missing file throws; a zero-length
                                    // archive counts as no backup.
                                    if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && info.Length > 0)
                                    {
                                        // Label changes are queued to the UI thread because this
                                        // code runs on the worker thread.
                                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                        {
                                            txt_info.Text = ((String)Func.GetResource("APPM.k913")).ToString();
                                            // Only these layouts have AppListItemSmall rows in
                                            // AppManagement to relabel.
                                            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                            {
                                                /* New APP Manager Split Pane Updating */
                                                foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                                {
                                                    if (item != null && item.appId == appId)
                                                    {
                                                        item.btn_cancel.Content = ((String)Func.GetResource("APPM.k961", "Restoring")).ToString();
                                                    }
                                                }
                                            }
                                        }));

                                        /* 先移除App */
                                        Func.SystemLogger(I4Framework.Define.LogStatus.System, this, new string[] {
                                        "[appImg_OnCompletedEvent] 1 App更新失敗回復備份，先移除App " + appId
                                        });

                                        // The folder is removed before extraction so that files
                                        // left by the failed update do not remain next to the
                                        // restored ones.
                                        if (Directory.Exists(appInstallPath))
                                        {
                                            MainContent.DeleteDirectory(appInstallPath, this);
                                        }

                                        Func.SystemLogger(I4Framework.Define.LogStatus.System, this, new string[] {
                                        "[appImg_OnCompletedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip"
                                        });

                                        /*回復App資料夾*/
                                        string tbOutput = appInstallPath;
                                        string tbInput = appInstallPath.TrimEnd('\\') + ".bak.zip";

                                        string sevenZipPath = Prop.AppRootPath + @"7z\7z.exe";
                                        if (File.Exists(sevenZipPath))
                                        {
                                            System.Diagnostics.Process proc = new System.Diagnostics.Process();
                                            proc.StartInfo.FileName = sevenZipPath;
                                            // "x" keeps the archive's folder structure, -o sets
                                            // the target folder, -y answers every overwrite
                                            // prompt, and -bsp1 sends progress to stdout. Stdout
                                            // and stderr are redirected and drained
                                            // asynchronously while WaitForExit waits.
                                            proc.StartInfo.Arguments = "x \"" + tbInput + "\"" + " -o\"" + tbOutput + "\"" + " -y" + " -bsp1"; 
                                            proc.StartInfo.UseShellExecute = false;
                                            proc.StartInfo.RedirectStandardOutput = true;
                                            proc.StartInfo.RedirectStandardError = true;
                                            proc.StartInfo.CreateNoWindow = true;
                                            proc.Start();
                                            proc.BeginOutputReadLine();
                                            proc.BeginErrorReadLine();
                                            // WaitForExit blocks this worker thread until
                                            // extraction ends, so the AppInfo.xml written next is
                                            // not overwritten by the copy inside the archive.
                                            proc.WaitForExit();

                                            String appInfoFile = MainContent.AppFilesPath + appId + @"\AppInfo.xml";
                                            // With no earlier version recorded, the new one is
                                            // written instead; for example, appVersion "" and
                                            // newAppVersion "2.1" store "2.1".
                                            if (appVersion == "")
                                                appVersion = newAppVersion;
                                            AppBinary.UpdateAppInfo(appInfoFile, appId, appName, appVersion, cate, timeStamp, "", statusCode, sid, this.IconImage);
                                        }
                                    }
                                }
                            }
                            catch (Exception e3)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e3.Message + Environment.NewLine + e3.StackTrace });
                            }
                            finally
                            {
                                // This finally belongs to the try inside the catch, so the dialog
                                // appears only after the binary thread threw, whether or not a
                                // restore happened.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    DialogWindow window = new DialogWindow(29, true, appName); // 結束下載App
                                    try
                                    {
                                        // If setting Owner throws, the dialog stands alone:
                                        // centered, shown in the taskbar and titled with the app
                                        // name plus the culture postfix.
                                        window.Owner = Application.Current.MainWindow;
                                    }
                                    catch (Exception)
                                    {
                                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        window.ShowInTaskbar = true;
                                        window.Title = ((String)Func.GetResource("App.LoginWindowTitle", ((String)Func.GetResource("App.Name", "")).ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString(); 
                                    }
                                    // ShowDialog blocks this delegate until the user dismisses the
                                    // dialog; only then does it ungray the main window and queue
                                    // the close.
                                    window.ShowDialog();

                                    MainContent.GrayWindow(false);

                                    CloseWindow();
                                }));
                            }
                        }
                    }));
                    DlBinaryThr.SetApartmentState(ApartmentState.STA);  //for Object get null reference exception
                    DlBinaryThr.Start();
                }
                catch (Exception e2)
                {
                    // Reached when the backup compression or creating the binary thread throws on
                    // the image thread; the restore that follows mirrors the one inside the binary
                    // thread.
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e2.Message + Environment.NewLine + e2.StackTrace });

                    try
                    {
                        if (isCancelled == false)
                        {
                            FileInfo info = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");

                            if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && info.Length > 0)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    txt_info.Text = ((String)Func.GetResource("APPM.k913")).ToString();
                                    if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                    {
                                        /* New APP Manager Split Pane Updating */
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                item.btn_cancel.Content = ((String)Func.GetResource("APPM.k961", "Restoring")).ToString();
                                            }
                                        }
                                    }
                                }));

                                /* 先移除App */
                                Func.SystemLogger( I4Framework.Define.LogStatus.System, this, new string[] {
                                "[appImg_OnCompletedEvent] 2 App更新失敗回復備份，先移除App " + appId
                            } );

                                // Same order as the restore inside the binary thread: delete the
                                // folder, extract the backup, then rewrite AppInfo.xml.
                                if (Directory.Exists(appInstallPath))
                                {
                                    MainContent.DeleteDirectory(appInstallPath, this);
                                }

                                Func.SystemLogger( I4Framework.Define.LogStatus.System, this, new string[] {
                                "[appImg_OnCompletedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip"
                            } );

                                /*回復App資料夾*/
                                string tbOutput = appInstallPath;
                                string tbInput = appInstallPath.TrimEnd('\\') + ".bak.zip";

                                string sevenZipPath = Prop.AppRootPath + @"7z\7z.exe";
                                if (File.Exists(sevenZipPath))
                                {
                                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                                    proc.StartInfo.FileName = sevenZipPath;
                                    proc.StartInfo.Arguments = "x \"" + tbInput + "\"" + " -o\"" + tbOutput + "\"" + " -y" + " -bsp1"; 
                                    proc.StartInfo.UseShellExecute = false;
                                    proc.StartInfo.RedirectStandardOutput = true;
                                    proc.StartInfo.RedirectStandardError = true;
                                    proc.StartInfo.CreateNoWindow = true;
                                    proc.Start();
                                    proc.BeginOutputReadLine();
                                    proc.BeginErrorReadLine();
                                    proc.WaitForExit();


                                    String appInfoFile = MainContent.AppFilesPath + appId + @"\AppInfo.xml";
                                    if (appVersion == "")
                                        appVersion = newAppVersion;
                                    AppBinary.UpdateAppInfo(appInfoFile, appId, appName, appVersion, cate, timeStamp, "", statusCode, sid, this.IconImage);
                                }
                            }
                        }
                    }
                    catch (Exception e3)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e3.Message + Environment.NewLine + e3.StackTrace });
                    }
                    finally
                    {
                        // Same dialog, ungray and close as the binary thread's finally, shown here
                        // when the backup or the thread start failed.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                        {
                            DialogWindow window = new DialogWindow(29, true, appName); // 結束下載App
                            try
                            {
                                window.Owner = Application.Current.MainWindow;
                            }
                            catch (Exception)
                            {
                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                window.ShowInTaskbar = true;
                                window.Title = ((String)Func.GetResource("App.LoginWindowTitle", ((String)Func.GetResource("App.Name", "")).ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString(); 
                            }
                            window.ShowDialog();

                            MainContent.GrayWindow(false);

                            CloseWindow();
                        }));
                    }
                }
            }
            catch (Exception e1)
            {
                // Reached mainly when Image.FromStream cannot decode the stream; only the log
                // records it.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }


        /// <summary>
        /// appBinary 下載失敗事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void appBinary_OnFailedEvent(object sender, EventArgs e)
        {
            // Runs on whatever thread AppBinary raises failures from. The backup check is the same
            // as in the image handler, but a failed delete changes the list instead of extracting.
            try
            {
                if (isCancelled == false)
                {
                    FileInfo info = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");

                    if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && info.Length > 0)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                        {
                            txt_info.Text = ((String)Func.GetResource("APPM.k913")).ToString();
                            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                            {
                                /* New APP Manager Split Pane Updating */
                                foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                {
                                    if (item != null && item.appId == appId)
                                    {
                                        item.btn_cancel.Content = ((String)Func.GetResource("APPM.k961", "Restoring")).ToString();
                                    }
                                }
                            }
                        }));

                        /* 先移除App */
                        Func.SystemLogger( I4Framework.Define.LogStatus.System, this, new string[] {
                            "[appBinary_OnFailedEvent] 3 App更新失敗回復備份，先移除App " + appId
                        } );

                        if (Directory.Exists(appInstallPath))
                        {
                            // When the folder cannot be fully removed, extraction over it is
                            // skipped and the app is shown as not installed instead.
                            if (MainContent.DeleteDirectory(appInstallPath, this) == false)
                            {
                                Func.SystemLogger( I4Framework.Define.LogStatus.System, this, new string[] { "[appBinary_OnFailedEvent] 移除App失敗，將App顯示為未安裝 " + appId } );

                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate() {
                                    // Layout "1" shows the install button on the small row and
                                    // removes the big item, while layout "2" or postfix "4"
                                    // removes the small row and shows install on the big item.
                                    if (MainContent.NewAppManager == "1")
                                    {
                                        // ToList copies the children, so the loop never iterates
                                        // the live collection.
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                item.btn_install.Visibility = Visibility.Visible;
                                                item.btn_update.Visibility = Visibility.Collapsed;
                                                item.btn_delete.Visibility = Visibility.Collapsed;
                                                item.btn_cancel.Visibility = Visibility.Collapsed;
                                                break;
                                            }
                                        }

                                        // Iterating the copied list lets Remove change
                                        // wrapPanel.Children inside the loop; break follows at
                                        // once.
                                        foreach (AppListItemBig item in AppList2.self.wrapPanel.Children.Cast<AppListItemBig>().ToList())
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                AppList2.self.wrapPanel.Children.Remove(item);
                                                break;
                                            }
                                        }
                                    }
                                    else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                    {
                                        /* New APP Manager Split Pane Updating */
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                AppManagement.self.stackPanel.Children.Remove(item);
                                                break;
                                            }
                                        }

                                        foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                item.btn_install.Visibility = Visibility.Visible;
                                                item.btn_execute.Visibility = Visibility.Collapsed;
                                                item.btn_comingSoon.Visibility = Visibility.Collapsed;
                                                break;
                                            }
                                        }
                                    }
                                }));
                            }
                            else
                            {
                                Func.SystemLogger( I4Framework.Define.LogStatus.System, this, new string[] {
                                    "[appBinary_OnFailedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip"
                                } );

                                /*回復App資料夾*/
                                string tbOutput = appInstallPath;
                                string tbInput = appInstallPath.TrimEnd('\\') + ".bak.zip";

                                string sevenZipPath = Prop.AppRootPath + @"7z\7z.exe";
                                if (File.Exists(sevenZipPath))
                                {
                                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                                    proc.StartInfo.FileName = sevenZipPath;
                                    proc.StartInfo.Arguments = "x \"" + tbInput + "\"" + " -o\"" + tbOutput + "\"" + " -y" + " -bsp1"; 
                                    proc.StartInfo.UseShellExecute = false;
                                    proc.StartInfo.RedirectStandardOutput = true;
                                    proc.StartInfo.RedirectStandardError = true;
                                    proc.StartInfo.CreateNoWindow = true;
                                    proc.Start();
                                    proc.BeginOutputReadLine();
                                    proc.BeginErrorReadLine();
                                    proc.WaitForExit();

                                    String appInfoFile = MainContent.AppFilesPath + appId + @"\AppInfo.xml";
                                    if (appVersion == "")
                                        appVersion = newAppVersion;
                                    AppBinary.UpdateAppInfo(appInfoFile, appId, appName, appVersion, cate, timeStamp, "", statusCode, sid, this.IconImage);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger( I4Framework.Define.LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace } );
            }
            finally
            {
                // Runs whether or not a restore happened, including after a cancel, and queues the
                // dialog onto the UI thread.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    DialogWindow window = new DialogWindow(29, true, appName); // 結束下載App
                    try
                    {
                        window.Owner = Application.Current.MainWindow;
                    }
                    catch (Exception)
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        window.ShowInTaskbar = true;
                        window.Title = ((String)Func.GetResource("App.LoginWindowTitle", ((String)Func.GetResource("App.Name", "")).ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString(); 
                    }
                    window.ShowDialog();
                }));

                // Raised on the calling thread right after the dialog is only queued, so listeners
                // run before the dialog is shown.
                this.OnFailedEvent(this, null);
            }

            CloseWindow();
        }


        /// <summary>
        /// appBinary 下載完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void appBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            // The cancel button is disabled once the package is down, so the steps after the
            // download cannot be cancelled from this window.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                try
                {
                    btn_cancel.IsEnabled = false;
                    txt_name.Text = appName;
                    txt_info.Text = ((String)Func.GetResource("APPM.k909")).ToString();
                }
                catch (Exception e1)
                {
                    Func.SystemLogger( I4Framework.Define.LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace } );
                }
            }));

            // Raised straight away on the reporting thread, without waiting for the queued label
            // changes.
            this.OnDownloadCompletedEvent( this, null );
        }


        /// <summary>
        /// 下載安裝完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void appBinary_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                //更新「升級中」狀態
                string[] updterStat = new string[] { "update", "0" };
                // Two UpdateStatus messages for this appId: first the update value "0", then the
                // version set to newAppVersion.
                Func.SendMessage(this, I4Framework.Define.MessageType.UpdateStatus, updterStat, this.appId);
                string[] appStat = new string[] { "version", this.newAppVersion };
                Func.SendMessage(this, I4Framework.Define.MessageType.UpdateStatus, appStat, this.appId);

                if (MainContent.self.hash_update_app.ContainsKey(appId))
                    MainContent.self.hash_update_app.Remove(appId);

                MainContent.self.ChangeSystemTrayIcon(false);

                // exeFileName is assigned later on the UI thread, so it may still hold its earlier
                // value while the OnInstalledCompletedEvent listeners run just below.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    AppBinary data = sender as AppBinary;

                    if (data != null)
                    {
                        this.exeFileName = data.exeFileName;
                    }
                }));

                this.OnInstalledCompletedEvent(this, null);

                // Each layout keeps its own item collections; the first item matching appId gets
                // both version fields set to newAppVersion, so the two fields hold the same value.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    if (MainContent.NewAppManager == "1")
                    {
                        /* New APP Manager AppListItemBig */
                        foreach (AppListItemBig sitem in MainContent.list_appListItemBig)
                        {
                            if (sitem.appId == appId)
                            {
                                sitem.appVersion = newAppVersion;
                                sitem.appNewVersion = newAppVersion;
                                break;
                            }
                        }

                        /* New APP Manager AppListItemSmall */
                        foreach (AppListItemSmall sitem in AppManagement.self.stackPanel.Children)
                        {
                            if (sitem.appId == appId)
                            {
                                sitem.appVersion = newAppVersion;
                                sitem.appNewVersion = newAppVersion;
                                break;
                            }
                        }
                    }
                    else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    {
                        /* New APP Manager AppListItemBig */
                        foreach (AppListItemBig2 sitem in MainContent.list_appListItemBig2)
                        {
                            if (sitem.appId == appId)
                            {
                                sitem.appVersion = newAppVersion;
                                sitem.appNewVersion = newAppVersion;
                                break;
                            }
                        }

                        /* New APP Manager AppListItemSmall */
                        foreach (AppListItemSmall sitem in AppManagement.self.stackPanel.Children)
                        {
                            if (sitem.appId == appId)
                            {
                                sitem.appVersion = newAppVersion;
                                sitem.appNewVersion = newAppVersion;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The as cast skips children that are not AppListItem, whereas the typed
                        // foreach loops above cast every child.
                        foreach (object obj in AppList.self.stackPanel1.Children)
                        {
                            AppListItem app = obj as AppListItem;

                            if (app != null && app.appId == appId)
                            {
                                app.appVersion = newAppVersion;
                                app.appNewVersion = newAppVersion;
                                break;
                            }
                        }
                    }
                }));

                // CloseWindow only queues work, so this catch covers a failure to queue. In that
                // case the backup is extracted over the existing folder without deleting it first,
                // and OnFailedEvent follows the installed event already raised.
                try
                {
                    CloseWindow();
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });

                    try
                    {
                        /*回復App資料夾*/
                        string tbOutput = appInstallPath;
                        string tbInput = appInstallPath.TrimEnd('\\') + ".bak.zip";

                        string sevenZipPath = Prop.AppRootPath + @"7z\7z.exe";
                        if (File.Exists(sevenZipPath))
                        {
                            System.Diagnostics.Process proc = new System.Diagnostics.Process();
                            proc.StartInfo.FileName = sevenZipPath;
                            proc.StartInfo.Arguments = "x \"" + tbInput + "\"" + " -o\"" + tbOutput + "\"" + " -y" + " -bsp1"; 
                            proc.StartInfo.UseShellExecute = false;
                            proc.StartInfo.RedirectStandardOutput = true;
                            proc.StartInfo.RedirectStandardError = true;
                            proc.StartInfo.CreateNoWindow = true;
                            proc.Start();
                            proc.BeginOutputReadLine();
                            proc.BeginErrorReadLine();
                            proc.WaitForExit();
                        }
                    }
                    catch (Exception e2)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e2.Message + Environment.NewLine + e2.StackTrace });
                    }

                    this.OnFailedEvent( this, null );
                    CloseWindow();
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }

        /// <summary>
        /// Handles the groups registered in the constructor, matching them by string; the two
        /// progress groups match only when their suffix equals this window's appId.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
            {
                /*將下載進度設定為50%*/
                double newValue = (double.Parse(MsgData.ToString())) / 2d;

                progress.Value = newValue;
            }
            else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
            {
                /*將解壓縮進度設定為50%~100%*/
                double newValue = (double.Parse(MsgData.ToString())) / 2d + 50;

                progress.Value = newValue;
            }
            else if (Group.ToString() == "WebException")
            {
                // The tray message is shown only when SystemAlertMessage is "1"; an empty
                // APPM.k944 resource falls back to the exception's own message.
                if (((String)Func.GetAppCommonProperty("SystemAlertMessage", "1")).ToString() == "1")
                {
                    WebException sbody = MsgData as WebException;

                    String failedmsg = ((String)Func.GetResource("APPM.k944", "")).ToString();
                    if (failedmsg == "")
                        failedmsg = sbody.Message;

                    MainContent.self.ShowSystemTrayMessage(((String)Func.GetResource("App.Name", "APP Manager")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), failedmsg);
                }

                // Since the WebException group has no appId, any such message ungrays the main
                // window and closes this window.
                MainContent.GrayWindow(false);
                CloseWindow();
            }
        }

        /// <summary>
        /// Loads the picture and writes an icon of 96 pixels made by MakeIcon to iconfile; any
        /// failure, such as a missing or unreadable picture, is logged and not rethrown.
        /// </summary>
        public void PictureToIcon(string picturefile, string iconfile, int iconsize)
        {
            try
            {
                // The true argument makes GDI+ apply the color management embedded in the picture.
                System.Drawing.Image img = System.Drawing.Image.FromFile(picturefile, true);
                Bitmap bit = new Bitmap(iconsize, iconsize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Icon icon2 = this.MakeIcon(img, 96, true);

                FileStream fs2 =
                File.Create(iconfile);
                // Icon.Save writes the icon in ICO format into the stream, which is then closed.
                icon2.Save(fs2);
                fs2.Close();
                icon2.Dispose();
                bit.Dispose();
            }
            catch (Exception e1)
            {
                Func.SystemLogger( I4Framework.Define.LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace } );
            }

        }

        /// <summary>
        /// Draws img scaled into a square bitmap of side size that starts transparent; with
        /// keepAspectRatio set and a non-square image, it centers the image along the shorter side.
        /// </summary>
        private Icon MakeIcon(System.Drawing.Image img, int size, bool keepAspectRatio)
        {
            Bitmap square = new Bitmap(size, size);
            Graphics g = Graphics.FromImage(square);
            int x, y, w, h;

            // A square image, or keepAspectRatio false, fills the whole square, stretching a
            // non-square image to fit.
            if (!keepAspectRatio || img.Height == img.Width)
            {
                // 长宽相同
                x = y = 0;
                w = h = size;
            }
            else
            {
                // 长宽不同，则缩放至指定大小,空白部分保持透明
                float wh = (float)img.Width / img.Height;
                if (wh > 1)
                {
                    w = size;
                    h = (int)(size / wh);
                    x = 0;
                    y = (size - h) / 2;
                }
                else
                {
                    w = (int)(size * wh);
                    h = size;
                    y = 0;
                    x = (size - w) / 2;
                }
            }

            // Bicubic interpolation is set before drawing so that downscaling is smoothed; pixels
            // outside the drawn rectangle stay transparent.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, x, y, w, h);
            g.Flush();

            // GetHicon creates a GDI icon handle that Icon.FromHandle does not take ownership of,
            // so disposing the returned Icon does not release that handle.
            return System.Drawing.Icon.FromHandle(square.GetHicon());
        }

        /// <summary>
        /// Queues unregistration and Close onto the UI thread, so any stage thread can call it;
        /// unregistering before Close keeps progress and error messages from reaching a closed
        /// window.
        /// </summary>
        private void CloseWindow()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                Func.UnRegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
                Func.UnRegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
                Func.UnRegisterMessage(this, "WebException");
                this.Close();
            }));
        }
    }
}
