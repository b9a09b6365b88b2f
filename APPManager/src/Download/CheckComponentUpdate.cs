/*
 * Downloads one system package in the background and raises its update alert. The three subclasses
 * each choose, through the protected constructor, the update.xml key prefix, the alert id and the
 * alert name, and each has a static self field. DownloadBinary stores the id and versions in the
 * public fields and starts an AppManagerBinary download on a new thread. The completion event
 * leads to ShowUpdateAlert, which checks MainContent.alertAppid and then queues all tray and
 * button work onto the main window's dispatcher.
 */
using I4Framework;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace APPManager.Download
{
    /// <summary>
    /// The background download of one more system package, the same flow as
    /// CheckPermanentDataUpdate.DownloadBinary: with AutoDownloadSystemUpdate "0" only the update alert is
    /// shown; otherwise AppManagerBinary saves Update\&lt;id&gt;.&lt;ver&gt;.zip, records &lt;kind&gt;NewVer in
    /// update.xml, and the alert follows. alertId null means the package raises no alert and is always
    /// downloaded (the update manager, which the user never applies by hand).
    /// </summary>
    class CheckComponentUpdate
    {
        /// <summary>
        /// Set only on the download path; the alert-only path leaves it as it was.
        /// </summary>
        public string component_id = "";
        public string component_new_ver = "";
        /// <summary>
        /// Set on both paths, because the alert compares and reports this version.
        /// </summary>
        public string component_server_ver = "";

        /// <summary>
        /// Example: kind "TCore" gives "TCoreNewVer", the update.xml key passed to
        /// AppManagerBinary.Download.
        /// </summary>
        private readonly string verKey;
        /// <summary>
        /// Also the key looked up in MainContent.alertAppid and the id passed to the tray message.
        /// </summary>
        private readonly string alertId;
        private readonly string alertName;

        protected CheckComponentUpdate(string kind, string alertId, string alertName)
        {
            this.verKey = kind + "NewVer";
            this.alertId = alertId;
            this.alertName = alertName;
        }

        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // The setting defaults to "1" when it is absent, so only an explicit "0" skips the
                // download.
                if (alertId != null && Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1", false).ToString() == "0")
                {
                    component_server_ver = version;
                    ShowUpdateAlert();
                }
                else
                {
                    component_id = id;
                    component_server_ver = version;
                    // Holds the caller's curr_version, which is passed on as Download's last
                    // argument.
                    component_new_ver = curr_version;

                    // The thread catches and logs its own exceptions, because an unhandled
                    // exception on a worker thread would end the process.
                    Thread target = new Thread(delegate()
                    {
                        try
                        {
                            AppManagerBinary appBinary = new AppManagerBinary();
                            appBinary.OnDownloadCompletedEvent += componentBinary_OnCompletedEvent;
                            appBinary.OnFailedEvent += componentBinary_OnFailedEvent;
                            appBinary.Download(id, component_server_ver, verKey, component_new_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });

                    target.SetApartmentState(ApartmentState.MTA);
                    target.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void componentBinary_OnFailedEvent(object sender, EventArgs e)
        {
            // A failure is only logged: no alert is raised, and the fields keep the values set
            // before the thread started.
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "componentBinary_OnFailedEvent " + verKey);
        }

        private void componentBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            if (alertId != null)
            {
                ShowUpdateAlert();
            }
        }

        private void ShowUpdateAlert()
        {
            try
            {
                // Example: if alertAppid["TCore"] is already "2.1" and the server version is
                // "2.1", nothing is shown, so a version recorded there is not announced again.
                if (!MainContent.alertAppid.ContainsKey(alertId) ||
                    MainContent.alertAppid[alertId].ToString() != component_server_ver)
                {
                    // The UI is changed through the dispatcher because this method can be reached
                    // from the download thread.
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        try
                        {
                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager")
                                + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture),
                                alertName + " " + Func.GetResource("APPM.k915"),
                                "",
                                alertId, component_server_ver, false, 0, 0, "", "", "", "", true);

                            MainContent.self.ChangeSystemTrayIcon(true);

                            // btn4 is changed only while it is disabled: it is enabled again and
                            // hidden, and btn3 is shown.
                            if (MainContent.self.btn4 != null && !MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = Visibility.Collapsed;
                            }

                            if (MainContent.self.btn3 != null)
                                MainContent.self.btn3.Visibility = Visibility.Visible;
                            if (MenuBar.btn4 != null)
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                            {
                                MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                // The tooltip is cleared first because
                                // Common.ShowUpdateButtonToolTip returns early when the joined
                                // update text is empty, and an old tip would otherwise stay.
                                MenuBar2.self.btn4.ToolTip = null;

                                // The menu item is shown only for main-window postfix "4", and its
                                // tip is cleared for the same reason.
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    MainContent.self.menu_systemUpdate.Visibility = Visibility.Visible;
                                    MainContent.self.menu_systemUpdate.ToolTip = null;
                                }

                                Common.ShowUpdateButtonToolTip();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>The trading core's package (update.xml TCore* keys).</summary>
    class CheckTCoreUpdate : CheckComponentUpdate
    {
        public static CheckTCoreUpdate self;

        /// <summary>
        /// All three arguments are "TCore", so the key is "TCoreNewVer" and the alert is keyed
        /// "TCore".
        /// </summary>
        public CheckTCoreUpdate() : base("TCore", "TCore", "TCore")
        {
        }
    }

    /// <summary>The "&lt;AppManagerKey&gt;.Files" package (update.xml Files* keys), alerted as a setting file.</summary>
    class CheckFilesUpdate : CheckComponentUpdate
    {
        public static CheckFilesUpdate self;

        /// <summary>
        /// The alert name is looked up once, when the object is constructed.
        /// </summary>
        public CheckFilesUpdate() : base("Files", "SettingFile", Func.GetResource("APPM.k942", "Setting File").ToString())
        {
        }
    }

    /// <summary>The update manager's own package (update.xml UpdateManager* keys).</summary>
    class CheckUpdateManagerUpdate : CheckComponentUpdate
    {
        public static CheckUpdateManagerUpdate self;

        /// <summary>
        /// With no alert id the package is downloaded even when AutoDownloadSystemUpdate is "0",
        /// and completion shows nothing.
        /// </summary>
        public CheckUpdateManagerUpdate() : base("UpdateManager", null, null)
        {
        }
    }
}
