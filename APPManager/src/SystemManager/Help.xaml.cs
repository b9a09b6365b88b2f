/*
 * Drives the Help panel: the constructor reads global settings and the edition and window flags
 * held by MainContent and Common, then shows or collapses each help entry, fills its texts,
 * applies dark colors and wires every click handler in code. Most handlers open a configured URL,
 * a web page through MainContent.self.ShowWebPage, or a dialog for error reports, password change
 * or registration. The remote-desktop entry looks for a helper executable under AppRootPath; when
 * it is missing, it downloads one asynchronously, reporting progress through data.Ratio to the
 * progress bar, then moves the file into place and either launches it or offers the multi-login
 * settings window. The isDownloading flag is shared across these handlers to stop a second
 * download while one runs. When loaded, the control builds version texts and tooltips from
 * update.xml and MainContent.manager_update_info, then restarts the update timers.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.IO;
using Serializable = I4Framework.Serializable;

using System.Diagnostics;

using System.Xml;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new Help overwrites it in its
        /// constructor.
        /// </summary>
        public static Help self = null;
        /// <summary>
        /// Data context of progress_bar; Client_DownloadProgressChanged writes the percentage into
        /// Ratio, and Client_DownloadFileCompleted resets it to 0.
        /// </summary>
        public MyData data = new MyData();
        /// <summary>
        /// Set true right after an async download starts and cleared when it completes;
        /// grid_remoteDesktop_MouseLeftButtonUp returns early while it is true, so repeated clicks
        /// do not start parallel downloads.
        /// </summary>
        private bool isDownloading = false;
        /// <summary>
        /// Window whose title browser_LoadCompleted sets and which browser_MessageHook closes when
        /// the hosted window is destroyed.
        /// </summary>
        Window WebWin;

        public Help()
        {
            InitializeComponent();
            self = this;

            // A stored value of exactly "1" hides the entry and its separator line; any other
            // value, including the default "0", leaves the visibility set in XAML.
            if (I4Framework.Func.GetAppGlobalPermanentData(@"DisableWebSite", @"0", false) == "1")
            {
                border_website.Visibility = Visibility.Collapsed;
                line_website.Visibility = Visibility.Collapsed;
            }

            if (I4Framework.Func.GetAppGlobalPermanentData(@"DisableManual", @"0", false) == "1")
            {
                border_manual.Visibility = Visibility.Collapsed;
                line_manual.Visibility = Visibility.Collapsed;
            }

            //顯示下載進度條
            this.progress_bar.DataContext = this.data;

            // The loop body always runs exactly once because of the unconditional break at its
            // end; it hides groupBox and removes the scrollViewer margin for the new app-manager
            // layouts (NewAppManager "1" or "2") or window postfix "4".
            for (;;)
            {
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    groupBox.Visibility = Visibility.Collapsed;
                    scrollViewer.Margin = new Thickness(0,0,0,0);
                }
                break;
            }

            //Online-Service
            if (I4Framework.Func.GetAppGlobalPermanentData("OnlineServiceUrl", "", false).ToString() == "")
            {
                // An empty OnlineServiceUrl hides the online-service entry;
                // grid_onlineService_MouseLeftButtonUp reads the same key again on click and does
                // nothing if it is empty.
                border_onlineService.Visibility = Visibility.Collapsed;
                line_online.Visibility = Visibility.Collapsed;
            }
            else
            {
                border_onlineService.Visibility = Visibility.Visible;
                line_online.Visibility = Visibility.Visible;
            }

            //成交歷史
            if (Common.version_type == Common.VersionType.MCTrader)
            {
                // In the MCTrader edition the history entry appears only when all three URLs are
                // non-empty, the same keys grid_SIMPerformanceCenter_MouseLeftButtonUp needs to
                // build its token login; in every other edition it is collapsed.
                string _SIMPerformanceCenterUrl = I4Framework.Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "", false).ToString();
                string _GetTokenUrl = I4Framework.Func.GetAppGlobalPermanentData("GetTokenUrl", "", false).ToString();
                string _tokenLoginUrl = I4Framework.Func.GetAppGlobalPermanentData("TokenLoginUrl", "", false).ToString();
                if (_SIMPerformanceCenterUrl == "" || _GetTokenUrl =="" || _tokenLoginUrl == "")
                {
                    border_SIMPerformanceCenter.Visibility = Visibility.Collapsed;
                    line_history.Visibility = Visibility.Collapsed;
                }
                else
                {
                    border_SIMPerformanceCenter.Visibility = Visibility.Visible;
                    line_history.Visibility = Visibility.Visible;
                }
            }
            else
            {
                border_SIMPerformanceCenter.Visibility = Visibility.Collapsed;
                line_history.Visibility = Visibility.Collapsed;
            }

            //教學中心 For REGULAR
            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                // The school entry needs both the newer layout (NewAppManager "2" or postfix "4")
                // and a non-empty SchoolUrl; missing either collapses it and its line.
                if (I4Framework.Func.GetAppGlobalPermanentData("SchoolUrl", "", false).ToString() == "")
                {
                    border_school.Visibility = Visibility.Collapsed;
                    line_school.Visibility = Visibility.Collapsed;
                }
                else
                {
                    border_school.Visibility = Visibility.Visible;
                    line_school.Visibility = Visibility.Visible;
                }
            }
            else
            {
                border_school.Visibility = Visibility.Collapsed;
                line_school.Visibility = Visibility.Collapsed;
            }

            

            // Resource strings store line breaks as a literal backslash followed by n, so Replace
            // turns text like "a\nb" into two lines joined by CRLF.
            this.text1.Text = I4Framework.Func.GetResource("SM.k301", "").ToString().Replace("\\n", "\r\n");
            this.text4.Text = I4Framework.Func.GetResource("SM.k303", "").ToString().Replace("\\n", "\r\n");
            this.text5.Text = I4Framework.Func.GetResource("SM.k304", "").ToString().Replace("\\n", "\r\n");

            // Handlers are attached here in code, so every click target needs a matching handler
            // below.
            this.grid1.MouseLeftButtonUp += new MouseButtonEventHandler(grid1_MouseLeftButtonUp);
            this.grid2.MouseLeftButtonUp += new MouseButtonEventHandler(grid2_MouseLeftButtonUp);
            this.grid3.MouseLeftButtonUp += new MouseButtonEventHandler(grid3_MouseLeftButtonUp);
            this.grid4.MouseLeftButtonUp += new MouseButtonEventHandler(grid4_MouseLeftButtonUp);
            this.grid_remoteDesktop.MouseLeftButtonUp += new MouseButtonEventHandler(grid_remoteDesktop_MouseLeftButtonUp);
            this.grid_onlineService.MouseLeftButtonUp += new MouseButtonEventHandler(grid_onlineService_MouseLeftButtonUp);
            this.grid_SIMPerformanceCenter.MouseLeftButtonUp += new MouseButtonEventHandler(grid_SIMPerformanceCenter_MouseLeftButtonUp);
            this.grid_school.MouseLeftButtonUp += new MouseButtonEventHandler(grid_school_MouseLeftButtonUp);

            this.grid_MCDRM.MouseLeftButtonUp += Grid_MCDRM_MouseLeftButtonUp;

            this.btn_showTCore.Click += new RoutedEventHandler(btn_showTCore_Click);
            this.btn_showDebugInfo.Click += new RoutedEventHandler(btn_showDebugInfo_Click);

            this.text2.MouseLeftButtonUp += new MouseButtonEventHandler(text2_MouseLeftButtonUp);
            this.text2_1.MouseLeftButtonUp += new MouseButtonEventHandler(text2_1_MouseLeftButtonUp);

            // Sets the remote-desktop caption or collapses the entry from the local file and
            // configured download URL; it runs before the SolviTec check so that check can still
            // collapse the entry afterwards.
            ShowRemoteDesktopItem();

            string loginWindowKey = I4Framework.Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
     
            //SolviTec不出現「傳送錯誤報告」、「遠端桌面協助」
            if (Common.version_type == Common.VersionType.SolviTec)
            {
                // Runs after ShowRemoteDesktopItem, so in the SolviTec edition these two entries
                // stay collapsed whatever that method decided.
                this.border_errorReport.Visibility = Visibility.Collapsed;
                this.border_remoteDesktop.Visibility = Visibility.Collapsed;
            }

            if (Common.version_type == Common.VersionType.MCTrader)
            {
                // The MCDRM entry is only ever made visible here, for MCTrader when at least one
                // of the 32- or 64-bit roots is set; otherwise its XAML visibility stands.
                if (MainContent.mc_root32 != "" || MainContent.mc_root64 != "")
                {
                    this.border_MCDRM.Visibility = Visibility.Visible;
                }
            }

            // In the Dark resource set, body texts switch to light gray #D1D1D1 and the clickable
            // entry captions switch to white.
            if (MainContent.AppExtendedResources == "Dark")
            {
                //Control List
                text1.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);
                text2.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);
                text2_1.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);
                text2_2.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);
                text3.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);
                text4.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);
                text5.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);
                text_net_ver.Foreground = (new BrushConverter().ConvertFromString("#D1D1D1") as Brush);

                text_item1.Foreground = (Brushes.White);
                text_item2.Foreground = (Brushes.White);
                text_item3.Foreground = (Brushes.White);
                text_item4.Foreground = (Brushes.White);
                text_remoteDesktop.Foreground = (Brushes.White);
                text_onlineService.Foreground = (Brushes.White);
                text_SIMPerformanceCenter.Foreground = (Brushes.White);
                text_school.Foreground = (Brushes.White);
                text_MCDRM.Foreground = (Brushes.White);
            }
        }

        //啟動TeamViewerQS,檔案不存在時回傳false
        private bool StartRemoteDesktop()
        {
            // Prefers the culture-suffixed executable in the helper folder; for AppCulture "en" it
            // looks for the name ending in "_en.exe" and only falls back to the unsuffixed name
            // when that file is absent.
            string teamViewerQsFile = I4Framework.Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + I4Framework.Prop.AppCulture + ".exe";
            if (!System.IO.File.Exists(teamViewerQsFile))
            {
                teamViewerQsFile = I4Framework.Prop.AppRootPath + "TeamViewer\\TeamViewerQS.exe";
            }

            // Returns false when neither file exists; grid_remoteDesktop_MouseLeftButtonUp treats
            // that as the signal to download the helper.
            if (System.IO.File.Exists(teamViewerQsFile))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(teamViewerQsFile);
                FileInfo fileInfo = new FileInfo(teamViewerQsFile);
                // Starts the process in its own folder so files next to the executable resolve
                // relative to it.
                startInfo.WorkingDirectory = fileInfo.DirectoryName;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                // The runas verb is set only when the app runs as administrator on an OS whose
                // major version is 6 or higher.
                if (MainContent.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                {
                    startInfo.Verb = "runas";
                }

                // A loading dialog is shown while the helper starts; it is owned by the main
                // window and centered on screen for postfix "4", or whenever assigning the owner
                // throws.
                DialogWindow loadingDialog = new DialogWindow(4, false, I4Framework.Func.GetResource("APPM.k012", "Remote Desktop").ToString(), "", true);
                try
                {
                    loadingDialog.Owner = Application.Current.MainWindow;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                loadingDialog.Show();
                loadingDialog.Activate();

                Process eprocess = Process.Start(startInfo);
                eprocess.EnableRaisingEvents = true;
                if (eprocess == null)
                {
                    MainContent.GrayWindow(false);
                    if (loadingDialog != null)
                    {
                        loadingDialog.Close();
                        loadingDialog = null;
                    }
                }

                //等待視窗出現後關閉讀取畫面
                IntPtr hwnd = IntPtr.Zero;
                // Background thread that polls every 100 ms, refreshing and re-fetching the
                // process by id until it reports a main window handle; any exception, such as the
                // process having exited so GetProcessById throws, ends the polling early.
                Thread waitThread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        hwnd = eprocess.MainWindowHandle;
                        while (hwnd == IntPtr.Zero)
                        {
                            try
                            {
                                Thread.Sleep(100);
                                eprocess.Refresh();
                                eprocess = Process.GetProcessById(eprocess.Id);
                                hwnd = eprocess.MainWindowHandle;
                            }
                            catch (Exception)
                            {
                                break;
                            }
                        }

                        // WPF windows may only be touched on the UI thread, so un-graying the main
                        // window and closing the loading dialog are posted through the Dispatcher.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                MainContent.GrayWindow(false);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                if (loadingDialog != null)
                                {
                                    loadingDialog.Close();
                                    loadingDialog = null;
                                }
                            }
                        }));
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // The finally block posts a second cleanup; both lambdas share the
                        // captured loadingDialog, and since the first posted call sets it to null
                        // after closing, this one usually only repeats GrayWindow(false).
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            MainContent.GrayWindow(false);
                            if (loadingDialog != null)
                            {
                                loadingDialog.Close();
                                loadingDialog = null;
                            }
                        }));
                    }
                }));
                // MTA suffices because the thread touches UI objects only through
                // Dispatcher.BeginInvoke.
                waitThread.SetApartmentState(ApartmentState.MTA);
                waitThread.Start();
                // Returns true as soon as the start is requested; it does not wait for the
                // helper's window to appear.
                return true;
            }

            return false;
        }

        private void Grid_MCDRM_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the registration window without blocking, owned by helpWin when that
                // window exists and by the main window otherwise.
                MCRegisterInfo joinWin = new MCRegisterInfo();
                if (null != MainContent.helpWin)
                { joinWin.Owner = MainContent.helpWin; }
                else
                { joinWin.Owner = Application.Current.MainWindow; }
                joinWin.Show();
                joinWin.Activate();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        //教學中心
        private void grid_school_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Under .NET Framework a ProcessStartInfo built from a URL uses shell execute by
                // default, so the URL opens in the system's default handler; an empty setting does
                // nothing.
                string url = I4Framework.Func.GetAppGlobalPermanentData("SchoolUrl", "", false).ToString();
                if (url != "")
                { 
                    System.Diagnostics.Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        //SIM績效中心
        private void grid_SIMPerformanceCenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The URL templates carry a [QUERYADDRESS] placeholder, so nothing is opened until
                // the query address is known; the early return is only logged at DEBUG level.
                if (MainContent.QueryAddress == "")
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { @"尚未取得 QueryAddress" });
                    return;
                }

                string _SIMPerformanceCenterUrl = I4Framework.Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "", false).Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                string _GetTokenUrl = I4Framework.Func.GetAppGlobalPermanentData("GetTokenUrl", "", false).Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                if (_GetTokenUrl != "")
                {
                    string username = "";
                    string password = "";
                    // The username is the InventorID of the first login connection whose broker
                    // matches sim_broker; if none matches, connDatas is searched the same way, and
                    // if both fail, the token request is sent with an empty "l=" value.
                    foreach (ConnectionData cdata in ConnectionWindow.connDatas_login)
                    {
                        if (cdata.SelectBrokerID == MainContent.sim_broker)
                        {
                            username = cdata.InventorID;
                            password = MainContent.TradeAccountAPI.GetAccountPassword(cdata.SelectBrokerID, cdata.InventorID);
                            break;
                        }
                    }
                    if (username == "")
                    {
                        foreach (ConnectionData cdata in ConnectionWindow.connDatas)
                        {
                            if (cdata.SelectBrokerID == MainContent.sim_broker)
                            {
                                username = cdata.InventorID;
                                password = MainContent.TradeAccountAPI.GetAccountPassword(cdata.SelectBrokerID, cdata.InventorID);
                                break;
                            }
                        }
                    }

                    //生成 Token
                    string param = "l=" + username;
                    // Requests a one-time token with GET on GetTokenUrl?l=username, through
                    // MainContent.m_proxy when one is set; the whole response body, read as UTF-8,
                    // becomes the token t.
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(_GetTokenUrl + "?" + param);
                    if (MainContent.m_proxy != null)
                    { req.Proxy = MainContent.m_proxy; }
                    req.Method = "GET";
                    string t = "";
                    using (Stream stream = req.GetResponse().GetResponseStream())
                    {
                        if (stream == null)
                        {
                            stream.Close();
                        }
                        else
                        {
                            Encoding encoding = Encoding.GetEncoding("utf-8");
                            StreamReader sr = new StreamReader(stream, encoding);
                            String result = sr.ReadToEnd();
                            sr.Close();
                            stream.Close();

                            if (result != null)
                            { t = result; }
                        }
                    }
                    // An empty token opens nothing; the click is then silently dropped.
                    if (t != "")
                    {
                        // The password is not sent as is: Common.CreateMD5Hash is applied to it,
                        // the token is appended, and the result is hashed again, so h changes with
                        // every token.
                        string h = Common.CreateMD5Hash(Common.CreateMD5Hash(password) + t);
                        // The target URL is escaped so its own ?, = and & stay inside the re_dir
                        // value, e.g. "a?b=1&c=2" becomes "a%3Fb%3D1%26c%3D2".
                        string r = Uri.EscapeDataString(_SIMPerformanceCenterUrl);
                        string param2 = "k=" + h + "&re_dir=" + r;

                        string _tokenLoginUrl = I4Framework.Func.GetAppGlobalPermanentData("TokenLoginUrl", "", false).Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                        if (_tokenLoginUrl != "")
                        {
                            System.Diagnostics.Process.Start(new ProcessStartInfo(_tokenLoginUrl + "?" + param2));
                        }
                    }
                }
                else if(_SIMPerformanceCenterUrl != "")
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(_SIMPerformanceCenterUrl));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        //線上客服
        private void grid_onlineService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string url = I4Framework.Func.GetAppGlobalPermanentData("OnlineServiceUrl", "", false).ToString();
                if (url != "")
                {
                    // Opened through the shell like the school URL; any launch error is logged by
                    // the catch below.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        //開啟遠端協助工具
        private void grid_remoteDesktop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A download is needed when the helper folder is missing or StartRemoteDesktop
                // finds neither executable in it; otherwise the helper has already been launched.
                bool downloadDesktop = false;

                if (System.IO.Directory.Exists(I4Framework.Prop.AppRootPath + "TeamViewer"))
                {
                    //比對檔案存在與否
                    if (!StartRemoteDesktop())
                    {
                        downloadDesktop = true;
                    }
                }    
                else
                {
                    downloadDesktop = true;
                }

                if (downloadDesktop)
                {
                    // A download already in progress makes further clicks no-ops until
                    // Client_DownloadFileCompleted clears the flag.
                    if (isDownloading)
                    {
                        return;
                    }
                    using (WebClient Client = new WebClient())
                    {
                        //檔案下載來源地址
                        if (I4Framework.Func.GetAppGlobalPermanentData("TeamViewerUrl_" + I4Framework.Prop.AppCulture, "", false) == "")
                        {
                            return;
                        }

                        // The download lands in AppRootPath itself, not in the helper folder; the
                        // completion handler copies it into the folder, and any leftover from an
                        // earlier download is deleted first.
                        string updateFile = I4Framework.Prop.AppRootPath + "TeamViewerQS_" + I4Framework.Prop.AppCulture + ".exe";
                        //刪除已下載過的檔案
                        if (System.IO.File.Exists(updateFile))
                        {
                            System.IO.File.Delete(updateFile);
                        }

                        // Both handlers are attached before DownloadFileAsync so no progress or
                        // completion event is missed.
                        Client.DownloadProgressChanged += Client_DownloadProgressChanged;
                        Client.DownloadFileCompleted += Client_DownloadFileCompleted;
                        Client.DownloadFileAsync(new Uri(I4Framework.Func.GetAppGlobalPermanentData("TeamViewerUrl_" + I4Framework.Prop.AppCulture, "", false)), updateFile);
                        isDownloading = true;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Clears the download flag and resets the progress bar; whether the file actually
                // arrived is judged only by File.Exists below.
                isDownloading = false;
                data.Ratio = 0;

                //搬移
                string updateFile = I4Framework.Prop.AppRootPath + "TeamViewerQS_" + I4Framework.Prop.AppCulture + ".exe";
                string updateFile2 = I4Framework.Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + I4Framework.Prop.AppCulture + ".exe";
                if (System.IO.File.Exists(updateFile))
                {
                    if (!System.IO.Directory.Exists(I4Framework.Prop.AppRootPath + "TeamViewer"))
                    { System.IO.Directory.CreateDirectory(I4Framework.Prop.AppRootPath + "TeamViewer"); }

                    // Copying with overwrite and then deleting acts as a move that also replaces
                    // an older copy already in the helper folder.
                    System.IO.File.Copy(updateFile, updateFile2, true);
                    System.IO.File.Delete(updateFile);
                }

                // Re-run now that the local file may exist, so the caption switches from the
                // install text to the launch text.
                ShowRemoteDesktopItem();

                //如果是 MC2000i 則顯示是否啟用多版登入的 Dialog
                if (Common.version_type == Common.VersionType.MCTrader && Common.install_teamviewer_enable_mcgo && MainContent.MainWindowPostfix == "4")
                {
                    Common.install_teamviewer_enable_mcgo = false;
                    var confirmWin = new DialogWindow(52, true, "", "");
                    try
                    {
                        // If helpWin cannot be the owner, the dialog is centered, shown in the
                        // taskbar and titled from App.LoginWindowTitle (falling back to App.Name)
                        // plus the culture postfix.
                        confirmWin.Owner = MainContent.helpWin;
                    }
                    catch (Exception ee)
                    {
                        confirmWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        confirmWin.ShowInTaskbar = true;
                        confirmWin.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                    }
                    confirmWin.ShowDialog();

                    //Confirm 投資人開啟多版登入
                    if (confirmWin.DialogResult != null && confirmWin.DialogResult == true)
                    {
                        // On confirmation the help window is hidden and the multi-login settings
                        // window is shown; a new one is created if none exists or the old one is
                        // no longer loaded, otherwise the existing one is reloaded.
                        MainContent.helpWin.Hide();

                        //載入多版登入
                        if (null == MainContent.mcgoWin || !MainContent.mcgoWin.IsLoaded)
                        {
                            MainContent.mcgoWin = new MCgoSettingWindow();
                        }
                        else
                        {
                            MainContent.mcgoWin.Reload();
                        }
                        MainContent.mcgoWin.Show();
                        MainContent.mcgoWin.Activate();
                    }

                }
                else
                {
                    StartRemoteDesktop();
                }

                
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Converts the byte counts to a percentage rounded to two places, e.g. 1,234,567 of
            // 5,000,000 bytes gives 24.69134, shown as 24.69.
            double bytesIn = double.Parse(e.BytesReceived.ToString());
            double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
            double ratio = Math.Round((bytesIn / totalBytes) * 100, 2, MidpointRounding.AwayFromZero);

            this.data.Ratio = ratio;
        }

        //顯示TeamViewerQS功能項目
        private void ShowRemoteDesktopItem()
        {
            try
            {
                //比對檔案存在與否
                if (System.IO.File.Exists(I4Framework.Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + I4Framework.Prop.AppCulture + ".exe"))
                {
                    //本地檔案存在
                    this.text_remoteDesktop.Text = I4Framework.Func.GetResource("APPM.k012", "Remote Desktop Help").ToString();
                }
                else
                {
                    // Without a local file, an empty download URL for the culture collapses the
                    // entry; a configured URL keeps it and shows the install caption.
                    if (I4Framework.Func.GetAppGlobalPermanentData("TeamViewerUrl_" + I4Framework.Prop.AppCulture, "", false) == "")
                    {
                        //不顯示結構項目
                        this.border_remoteDesktop.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        //本地檔案不存在
                        this.text_remoteDesktop.Text = I4Framework.Func.GetResource("APPM.k014", "Install Remote Desktop Help").ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void text2_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void text2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void btn_showDebugInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes one DEBUG log line per alertAppid entry, formatted as the key, a space,
                // then the value's ToString.
                foreach (string k in MainContent.alertAppid.Keys)
                {
                    string show = k + " " + MainContent.alertAppid[k].ToString();
                    I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { show });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_showTCore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only when Control is the sole modifier held, since the comparison is exact;
                // Ctrl+Shift or a plain click does nothing.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    object result = null;
                    MainContent.memberAPI.DoSomething(32, 1, "", ref result);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void grid4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any non-empty LoginWindowKey other than "Algo" uses the in-app dialog; an empty
                // key or "Algo" opens the ChangePwdUrl page instead.
                string login_key = I4Framework.Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                if (login_key != "Algo" && login_key != "")
                {
                    // The main window is grayed before the modal dialog and un-grayed once the
                    // dialog returns with any result.
                    MainContent.GrayWindow(true);

                    DialogWindow_ChangePassword changePWDWin = 
                        new DialogWindow_ChangePassword(1);

                    // The account is the broker id and login id joined by a hyphen, e.g. broker
                    // "B1" and id "u2" give "B1-u2"; loginType 0 takes the id from
                    // MainContent.login_id, other types from Common.id.
                    if (Common.loginType == 0)
                    {
                        changePWDWin.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id; 
                    }
                    else
                    {
                        changePWDWin.m_broker_account = Common.TradeBrokerID + "-" + Common.id; ;
                    }
                    

                    changePWDWin.Title = I4Framework.Func.GetResource("APPM.k1910", "Change Password").ToString();
                    changePWDWin.text_title.Text = changePWDWin.Title;
                    changePWDWin.ShowDialog();

                    if (changePWDWin.DialogResult != null)
                    {
                        MainContent.GrayWindow(false);
                    }
                }
                else
                {
                    MainContent.self.ShowWebPage(Application.Current.MainWindow
                       , I4Framework.Func.GetAppGlobalPermanentData("ChangePwdUrl", "", false), true);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                WebBrowser view = sender as WebBrowser;
                if (null != view)
                {
                    // Document is a COM object, so it is read through dynamic to reach its Title,
                    // which then becomes the window title.
                    dynamic doc = view.Document;
                    WebWin.Title = doc.Title;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam,
            IntPtr lParam, ref bool handled)
        {
            // WM_NCDESTROY is the last message a Win32 window receives while it is destroyed; when
            // the hosted browser window goes away, WebWin is closed with it.
            const int WM_NCDESTROY = 0x0082;

            if (msg == WM_NCDESTROY)
            {
                WebWin.Close();

            }

            // Returns zero without setting handled, so the message still continues through normal
            // processing.
            return IntPtr.Zero;
        }

        #region "傳送錯誤回報"

        /// <summary>
        /// 開啟錯誤回報視窗
        /// </summary>
        private void grid3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The error report opens modally; for postfix "4" it is owned by helpWin and
                // centered on screen, otherwise owned by the main window, and a failed owner
                // assignment just centers it.
                DialogWindow_ErrorReport errorReportWin = new DialogWindow_ErrorReport(0, "", "");
                try
                {
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        errorReportWin.Owner = MainContent.helpWin;
                        errorReportWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        errorReportWin.Owner = Application.Current.MainWindow;
                    }
                }
                catch (Exception err)
                {
                    errorReportWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }

                errorReportWin.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion

        #region "PLUGS"

        private void grid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Uses HelpSite2 from the global settings, falling back to the app property HelpSite
            // when that setting is not stored.
            string url = I4Framework.Func.GetAppGlobalPermanentData("HelpSite2", I4Framework.Func.GetAppProperty("HelpSite", "").ToString(), false).ToString();
            try
            {
                // The prefix check ignores case, so "EX:page" is kept as is while "page" becomes
                // "ex:page" before it is passed to ShowWebPage.
                if (!url.ToLower().StartsWith("ex:"))
                {
                    url = "ex:" + url;
                }
                MainContent.self.ShowWebPage(Application.Current.MainWindow
                    , url, false);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // When showing the page fails, the error is logged and url is handed to iexplore
                // instead.
                System.Diagnostics.Process.Start("iexplore", url);
            }
        }

        #endregion

        #region "WEBSITE"

        private void grid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same flow as grid2_MouseLeftButtonUp, but with HelpSite1, which falls back to the
            // app property WebSite.
            string url = I4Framework.Func.GetAppGlobalPermanentData("HelpSite1", I4Framework.Func.GetAppProperty("WebSite", "").ToString(), false).ToString();
            try
            {
                if (!url.ToLower().StartsWith("ex:"))
                {
                    url = "ex:" + url;
                }
                MainContent.self.ShowWebPage(Application.Current.MainWindow
                    , url, false);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                System.Diagnostics.Process.Start("iexplore", url);
            }
        }

        #endregion

        #region "UserControl"

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //檢查目前是否為release版本
                string versionStatus = "1";
                if (MainContent.UpdateBeta == "2")
                {
                    versionStatus = "0";
                }
                else if (MainContent.UpdateBeta == "1" && I4Framework.Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    versionStatus = "0";
                }
                else
                {
                    versionStatus = "1";
                }
                if (versionStatus == "0")
                {
                    // Non-release builds also show the app-store server in the tooltip; release
                    // builds show only the region.
                    this.text2.ToolTip = "Server: " + MainContent.AppStore_URL + Environment.NewLine + "Region: " + MainContent.region;
                }
                else
                {
                    this.text2.ToolTip = "Region: " + MainContent.region;
                }

                //取得app管理器目前的版號
                string updateXmlFile = I4Framework.Prop.AppRootPath + "update.xml";
                string appManagerKey = "";
                string appManagerCurrVer = "";
                string tCoreKey = "";
                string tCoreCurrVer = "";
                if (System.IO.File.Exists(updateXmlFile))
                {
                    I4Framework.Serializable.Property<string, string> settingsProp = new I4Framework.Serializable.Property<string, string>();
                    XmlTextReader reader = new XmlTextReader(updateXmlFile);
                    // A null XmlResolver keeps the reader from fetching external resources
                    // referenced by the file.
                    reader.XmlResolver = null;
                    settingsProp.ReadXml(reader);
                    reader.Close();

                    appManagerKey = settingsProp["AppManagerKey"];
                    appManagerCurrVer = settingsProp["AppManagerCurrVer"];
                    tCoreKey = settingsProp["TCoreKey"];
                    tCoreCurrVer = settingsProp["TCoreCurrVer"];

                    // The keys from update.xml pick the release notes in manager_update_info to
                    // append after a blank line; failures here are swallowed so the version labels
                    // below are still set.
                    try
                    {
                        if (MainContent.manager_update_info.ContainsKey(appManagerKey)
                           && MainContent.manager_update_info[appManagerKey].Trim() != "")
                        {
                            this.text2.ToolTip += Environment.NewLine;
                            this.text2.ToolTip += Environment.NewLine;
                            this.text2.ToolTip += MainContent.manager_update_info[appManagerKey];
                        }

                        // The core tooltip is reset to an empty string before appending, so
                        // ToString on it cannot hit null.
                        this.text2_1.ToolTip = "";
                        if (MainContent.manager_update_info.ContainsKey(tCoreKey)
                            && MainContent.manager_update_info[tCoreKey].Trim() != "")
                        {
                            if (this.text2_1.ToolTip.ToString().Trim() != "")
                            { this.text2_1.ToolTip += Environment.NewLine; }
                            this.text2_1.ToolTip += MainContent.manager_update_info[tCoreKey];
                        }
                    }
                    catch (Exception) { }
                }

                this.text_net_ver.Text = ".Net Framework: " + MainContent.netVersion + " (" + MainContent.netRelease + ")";
                // The manager label combines the App.Name resource, the culture postfix setting
                // and the current version, e.g. "APP Manager: 1.2.3" when no postfix is set.
                this.text2.Text = I4Framework.Func.GetResource("App.Name", "APP Manager").ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false) + ": " + appManagerCurrVer;
                this.text2_1.Text = "Core: " + tCoreCurrVer;

                // The CEF line only ever becomes visible here, and only when a CEF version is
                // known.
                if(MainContent.CEFVersion != "")
                {
                    this.text2_2.Text = "CEF: " + MainContent.CEFVersion;
                    this.text2_2.Visibility = Visibility.Visible;
                }


                // The login-id line follows the same loginType rule as the password dialog: type 0
                // shows MainContent.login_id, others show Common.id.
                if (Common.loginType == 0)
                {
                    text3.Text = I4Framework.Func.GetResource("SM.k302", "").ToString().Replace("\\n", "\r\n") + MainContent.login_id;
                }
                else
                {
                    text3.Text = I4Framework.Func.GetResource("SM.k302", "").ToString().Replace("\\n", "\r\n") + Common.id;
                }

                // The star image marks non-release builds; Hidden keeps its layout space while it
                // is not shown.
                if (versionStatus == "0")
                {
                    img_star.Visibility = Visibility.Visible;
                }
                else if (versionStatus == "1")
                {
                    img_star.Visibility = Visibility.Hidden;
                }

                //start check update timer
                MainContent.self.updateTimer.Change(1000, MainContent.self.timerStartTime);
                MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }



        #endregion
    }
}
