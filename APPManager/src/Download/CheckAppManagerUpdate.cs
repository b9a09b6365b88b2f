/*
 * Decides whether a new AppManager build should be fetched or announced by comparing the versions
 * recorded in update.xml with the version the server reports. CheckAvailableAppManager reads the
 * local key and versions on a worker thread and starts an AppManagerInfo lookup. Its completion
 * handler then downloads a binary, deletes a stale zip or raises the alert. Downloads run on more
 * worker threads through AppManagerBinary, a finished download also ends in the alert, and the
 * alert is marshalled to the UI dispatcher. The public fields carry the key and versions between
 * these steps, so each step depends on the earlier ones having filled them.
 */
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace APPManager.Download
{
    class CheckAppManagerUpdate
    {
        /// <summary>
        /// A static handle to an instance; nothing in this class assigns it.
        /// </summary>
        public static CheckAppManagerUpdate self;

        /// <summary>
        /// Filled from the update.xml keys AppManagerKey, AppManagerCurrVer and AppManagerNewVer,
        /// and from the server reply in the completion handler. These fields are written on worker
        /// threads and read later by the handlers and the alert.
        /// </summary>
        public string app_manager_id = "";
        public string app_manager_ver = "";
        public string app_manager_new_ver = "";
        public string app_manager_server_ver = "";

        public CheckAppManagerUpdate()
        {
        }

        /// <summary>
        /// Returns at once, and all work runs on a new MTA thread. Without update.xml the thread
        /// returns before any handler is attached, so nothing follows.
        /// </summary>
        public void CheckAvailableAppManager()
        {
            // LOCAL VER
            Thread target = new Thread(delegate()
            {
                try
                {
                    var fileName = Prop.AppRootPath + "update.xml";

                    if (!File.Exists(fileName))
                        return;

                    Property<string, string> prop = new Property<string, string>();
                    XmlTextReader xmlTextReader = new XmlTextReader(fileName);
                    prop.ReadXml(xmlTextReader);
                    xmlTextReader.Close();

                    app_manager_id = prop["AppManagerKey"];
                    app_manager_ver = prop["AppManagerCurrVer"];
                    app_manager_new_ver = prop["AppManagerNewVer"];

                    // The handlers are attached before Download so that completion or failure
                    // reaches this object; the completion handler reads the server version from
                    // the sender.
                    AppManagerInfo appInfo = new AppManagerInfo();
                    appInfo.OnCompletedEvent += appManagerInfo_OnCompletedEvent;
                    appInfo.OnFailedEvent += appManagerInfo_OnFailedEvent;
                    appInfo.Download(app_manager_id);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });

            target.SetApartmentState(ApartmentState.MTA);
            target.Start();
            
        }

        /// <summary>
        /// id is the download key, version is the server version to fetch, and curr_version is
        /// stored as the new version. Both versions are kept in fields before the thread starts, so
        /// the download and the later alert see the same values.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // AUTO DOWNLOAD = 0 이면 업데이트 알림창만 팝업 시켜준다. 0은 default : "1"
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1", false).ToString() == "0")
                {
                    // With auto-download off, only the alert is shown, using the server version
                    // the completion handler already stored.
                    ShowUpdateAlert();
                }
                else
                {
                    app_manager_server_ver = version;
                    app_manager_new_ver = curr_version;

                    Thread target = new Thread(delegate()
                    {
                        try
                        {
                            AppManagerBinary appBinary = new AppManagerBinary();
                            appBinary.OnDownloadCompletedEvent += appManagerBinary_OnCompletedEvent;
                            appBinary.OnFailedEvent += appManagerBinary_OnFailedEvent;
                            appBinary.Download(id, app_manager_server_ver,
                                "AppManagerNewVer", app_manager_new_ver);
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
        
        private void appManagerInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "appManagerInfo_OnFailedEvent");
        }

        /// <summary>
        /// Three outcomes, in order. When CompareVersion(server, new) holds, the server version is
        /// fetched; otherwise, if the zip for the recorded new version exists in Update, it is
        /// deleted when that version equals the current one, or the alert is shown. Otherwise the
        /// recorded new version is fetched if it differs. Example: current 1.1.0, new 1.2.0,
        /// Update\&lt;id&gt;.1.2.0.zip present and the comparison false leads to the alert.
        /// </summary>
        private void appManagerInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                // SERVER VER
                var info = sender as AppManagerInfo;
                // sender must be an AppManagerInfo; any other sender leaves info null, and the
                // resulting exception is only logged.
                app_manager_server_ver = info.version;

                if (MainContent.CompareVersion(app_manager_server_ver, app_manager_new_ver))
                {
                    DownloadBinary(app_manager_id, app_manager_server_ver, app_manager_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + "Update\\" + app_manager_id + "." + app_manager_new_ver + ".zip"))
                {
                    if (app_manager_new_ver == app_manager_ver)
                    {
                        // The recorded new version equals the current one, so DeleteZipFile is
                        // called for the Update folder and this id.
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + "Update", app_manager_id);
                    }
                    else
                    {
                        ShowUpdateAlert();
                    }
                }
                else
                {
                    // The recorded new version has no zip, so it is downloaded here without
                    // checking AutoDownloadSystemUpdate. The current version is passed where
                    // DownloadBinary passes the new one.
                    if (app_manager_new_ver != app_manager_ver)
                    {
                        Thread target = new Thread(delegate()
                        {
                            try
                            {
                                AppManagerBinary appBinary = new AppManagerBinary();
                                appBinary.OnDownloadCompletedEvent += appManagerBinary_OnCompletedEvent;
                                appBinary.OnFailedEvent += appManagerBinary_OnFailedEvent;
                                appBinary.Download(app_manager_id, app_manager_new_ver, "AppManagerNewVer", app_manager_ver);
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
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void appManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "appManagerBinary_OnFailedEvent");
        }

        private void appManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        /// <summary>
        /// The alert is skipped when alertAppid already holds the current server version under
        /// "AppManager". The check runs on the calling thread, and the UI work is queued with
        /// BeginInvoke, so the caller does not wait for it.
        /// </summary>
        private void ShowUpdateAlert()
        {
            try
            {
                if (!MainContent.alertAppid.ContainsKey("AppManager") ||
                    MainContent.alertAppid["AppManager"].ToString() != app_manager_server_ver)
                {
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        try
                        {
                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager")
                                + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture),
                                Func.GetResource("APPM.k915").ToString(), "", "AppManager", app_manager_server_ver, false, 0, 0, "", "", "", "", true);        

                            MainContent.self.ChangeSystemTrayIcon(true);

                            // A disabled btn4 is re-enabled but kept collapsed, and btn3 is made
                            // visible after it.
                            if (!MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = Visibility.Collapsed;
                            }

                            MainContent.self.btn3.Visibility = Visibility.Visible;
                            if (MenuBar.btn4 != null)
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            // The tooltip refresh and the menu_systemUpdate change happen only
                            // when MenuBar2 has a btn4. The menu item is shown only when
                            // MainWindowPostfix is "4".
                            if(MenuBar2.self != null && MenuBar2.self.btn4 != null)
                            {
                                MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                MenuBar2.self.btn4.ToolTip = null;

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
}
