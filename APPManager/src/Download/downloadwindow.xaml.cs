/*
 * Shows a window that downloads one update package and closes itself with the outcome. The caller
 * fills the id, server-version and current-version fields for a package before the window loads.
 * On Loaded, a background thread creates AppManagerBinary and downloads the first package whose id
 * and server version are both set, checked in the order TCore, AppManager, PermanentData, Files.
 * Progress arrives as framework messages that set the progress bar, and the completion and failure
 * events are moved onto the UI thread, where they set DialogResult to true or false. The cancel
 * button aborts the request in flight.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using I4Framework;

namespace APPManager.Download
{
    /// <summary>
    /// DownloadWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadWindow : Window
    {
        /// <summary>
        /// There are four field groups, one per package kind; an empty id or server version makes
        /// Loaded skip that group, and the current version is passed to Download and written to the
        /// failure log.
        /// </summary>
        public String tcore_id = "";
        public String tcore_server_ver = "";
        public String tcore_curr_ver = "";

        public String appm_id = "";
        public String appm_server_ver = "";
        public String appm_curr_ver = "";

        public String pdata_id = "";
        public String pdata_server_ver = "";
        public String pdata_curr_ver = "";

        public String files_id = "";
        public String files_server_ver = "";
        public String files_curr_ver = "";

        /// <summary>
        /// Assigned on the background thread in Loaded, so a cancel click before then finds null
        /// and does nothing.
        /// </summary>
        private AppManagerBinary appManagerBinary = null;

        /// <summary>
        /// Passing false for showButtons collapses the button panel, which hides the cancel button.
        /// </summary>
        public DownloadWindow(String name, String ver, String info, bool showButtons = true)
        {
            InitializeComponent();

            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[DownloadWindow] name=" + name + " ver=" + ver + " info=" + info);

            String appLibRPath = Prop.AppDictionariesRPath;

            // The Dark theme picks a different loading animation and, further down, square window
            // corners.
            if (MainContent.AppExtendedResources != "Dark")
            {
                DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + appLibRPath + "Images/loading.gif";
            }
            else
            {
                DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + appLibRPath + "Images/loading2.gif";
            }
            txt_name.Text = name;
            txt_ver.Text = ver;
            txt_info.Text = info;
            if (showButtons)
            {
                stackPanel_buttons.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                stackPanel_buttons.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.Loaded += DownloadWindow_Loaded;
            btn_cancel.Click += btn_cancel_Click;

            // The group name registered here must match the case in OnFrameworkMessageEx; change
            // both together.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue");

            Uri iconURI = new Uri("pack://siteoforigin:,,,/" + appLibRPath + "Images/AppLogo.ico");
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconURI);
            this.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
            // Topmost stays on only until Loaded, which switches it off through the dispatcher.
            this.Topmost = true;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.border.CornerRadius = new CornerRadius(0);
            }

        }

        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (appManagerBinary != null && appManagerBinary.webReq != null)
            {
                appManagerBinary.webReq.AbortDownloading();
            }
        }

        private void DownloadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Thread bThread = new Thread(new ThreadStart(
                () =>
                {
                    // The background thread does not own the window, so UI properties are set
                    // through the Dispatcher; BeginInvoke queues the change without waiting for
                    // it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        () =>
                        {
                            Topmost = false;
                        }));

                    appManagerBinary = new AppManagerBinary();
                    appManagerBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(TCBinary_OnCompletedEvent);
                    appManagerBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(TCBinary_OnFailedEvent);

                    // Only the first matching group is downloaded, and if no group has both values
                    // set, no download is started.
                    if (tcore_id != "" && tcore_server_ver != "")
                        appManagerBinary.Download(tcore_id, tcore_server_ver, "TCoreNewVer", tcore_curr_ver);
                    else if (appm_id != "" && appm_server_ver != "")
                        appManagerBinary.Download(appm_id, appm_server_ver, "AppManagerNewVer", appm_curr_ver);
                    else if (pdata_id != "" && pdata_server_ver != "")
                        appManagerBinary.Download(pdata_id, pdata_server_ver, "PermanentDataNewVer", pdata_curr_ver);
                    else if (files_id != "" && files_server_ver != "")
                        appManagerBinary.Download(files_id, files_server_ver, "FilesNewVer", files_curr_ver);

                }));
            bThread.SetApartmentState(ApartmentState.MTA);
            bThread.Start();
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "UpdateDownloadProgressBarValue":
                        // Double.Parse uses the current culture; an unparsable value or null
                        // MsgData throws, is only logged, and leaves the bar unchanged.
                        Double value = Double.Parse(MsgData.ToString());
                        this.progress.Value = value;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TCBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            // The event may arrive off the UI thread, so the result is set through the Dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                () =>
                {
                    try
                    {
                        // Setting DialogResult closes the window; WPF throws if the window was not
                        // opened with ShowDialog, and that exception is logged here.
                        DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
        }

        private void TCBinary_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                () =>
                {
                    try
                    {
                        // The checks follow the same order as Loaded, so the log names the package
                        // that was attempted.
                        if (tcore_id != "" && tcore_server_ver != "")
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCBinary_OnFailedEvent] " + "TCoreNewVer " + tcore_curr_ver);
                        else if (appm_id != "" && appm_server_ver != "")
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCBinary_OnFailedEvent] " + "AppManagerNewVer " + appm_curr_ver);
                        else if (pdata_id != "" && pdata_server_ver != "")
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCBinary_OnFailedEvent] " + "PermanentDataNewVer " + pdata_curr_ver);
                        else if (files_id != "" && files_server_ver != "")
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCBinary_OnFailedEvent] " + "FilesNewVer " + files_curr_ver);

                        // The static flag is set before DialogResult closes the window, so code
                        // reading it after ShowDialog returns sees the failure.
                        CheckSystemUpdateSync.downloadError = true;
                        MainContent.GrayWindow(false);
                        DialogResult = false;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
        }
    }
}
