/*
 * Runs the same check, download and alert sequence as the AppManager update check, but for the
 * PermanentData package, whose id is the AppManagerKey from update.xml with ".PermanentData"
 * appended. CheckAvailablePermanentData reads the local versions on a worker thread and starts an
 * AppManagerInfo lookup. Its completion handler compares the server version with the recorded new
 * version, then downloads, deletes a stale zip or alerts. Finished downloads also end in the
 * alert, which runs on the UI dispatcher, and shared fields carry the id and versions between
 * these asynchronous steps.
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
    class CheckPermanentDataUpdate
    {
        /// <summary>
        /// A static handle to an instance; nothing in this class assigns it.
        /// </summary>
        public static CheckPermanentDataUpdate self;

        /// <summary>
        /// permanent_data_ver and permanent_data_new_ver come from update.xml and default to
        /// "0.0.0" when absent. permanent_data_server_ver is set from the server reply and again by
        /// DownloadBinary.
        /// </summary>
        public string permanent_data_id = "";
        public string permanent_data_ver = "";
        public string permanent_data_new_ver = "";
        public string permanent_data_server_ver = "";

        public CheckPermanentDataUpdate()
        {
        }

        /// <summary>
        /// Returns at once; the work runs on a new MTA thread and stops silently when update.xml is
        /// missing.
        /// </summary>
        public void CheckAvailablePermanentData()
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

                    // For example, AppManagerKey "AppX" gives the id "AppX.PermanentData", the
                    // same name AppManagerInfoSync looks up for its PermanentData title.
                    permanent_data_id = prop["AppManagerKey"] + ".PermanentData";
                    // Missing version keys default to "0.0.0". On a first run with neither key,
                    // the current and new versions are equal, so only the server comparison can
                    // start a download.
                    if (!prop.ContainsKey("PermanentDataCurrVer"))
                        permanent_data_ver = "0.0.0";
                    else
                        permanent_data_ver = prop["PermanentDataCurrVer"];

                    if (!prop.ContainsKey("PermanentDataNewVer"))
                        permanent_data_new_ver = "0.0.0";
                    else
                        permanent_data_new_ver = prop["PermanentDataNewVer"];

                    // The handlers are attached before Download so the result reaches this object;
                    // the completion handler takes the server version from the sender.
                    AppManagerInfo appInfo = new AppManagerInfo();
                    appInfo.OnCompletedEvent += permanentDataInfo_OnCompletedEvent;
                    appInfo.OnFailedEvent += permanentDataInfo_OnFailedEvent;
                    appInfo.Download(permanent_data_id);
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
        /// Stores the server version and the passed current version before starting the download
        /// thread, so a later alert checks alertAppid against this server version.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // AUTO DOWNLOAD = 0 이면 업데이트 알림창만 팝업 시켜준다. 0은 default : "1"
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1", false).ToString() == "0")
                {
                    // With AutoDownloadSystemUpdate "0", no download starts and only the alert is
                    // raised.
                    ShowUpdateAlert();
                }
                else
                {
                    permanent_data_server_ver = version;
                    permanent_data_new_ver = curr_version;

                    Thread target = new Thread(delegate()
                    {
                        try
                        {
                            AppManagerBinary appBinary = new AppManagerBinary();
                            appBinary.OnDownloadCompletedEvent += permanentDataBinary_OnCompletedEvent;
                            appBinary.OnFailedEvent += permanentDataBinary_OnFailedEvent;
                            appBinary.Download(id, permanent_data_server_ver,
                                "PermanentDataNewVer", permanent_data_new_ver);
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
        
        private void permanentDataInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "permanentDataInfo_OnFailedEvent");
        }

        /// <summary>
        /// The order matters. A positive CompareVersion(server, new) always triggers DownloadBinary
        /// first; only when it is false is an existing zip inspected or the recorded version
        /// fetched again.
        /// </summary>
        private void permanentDataInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                // SERVER VER
                var info = sender as AppManagerInfo;
                // sender must be an AppManagerInfo; any other sender leaves info null, and the
                // exception is only logged.
                permanent_data_server_ver = info.version;

                if (MainContent.CompareVersion(permanent_data_server_ver, permanent_data_new_ver))
                {
                    DownloadBinary(permanent_data_id, permanent_data_server_ver, permanent_data_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + "Update\\" + permanent_data_id + "." + permanent_data_new_ver + ".zip"))
                {
                    // Example: new and current both 1.0.3, the comparison false, and
                    // Update\AppX.PermanentData.1.0.3.zip present, so DeleteZipFile is called for
                    // this id instead of alerting.
                    if (permanent_data_new_ver == permanent_data_ver)
                    {
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + "Update", permanent_data_id);

                    }
                    else
                    {
                        ShowUpdateAlert();
                    }
                }
                else
                {
                    // A recorded new version with no zip is downloaded again without consulting
                    // AutoDownloadSystemUpdate. The current version is passed where DownloadBinary
                    // passes the recorded new one.
                    if (permanent_data_new_ver != permanent_data_ver)
                    {
                        Thread target = new Thread(delegate()
                        {
                            try
                            {
                                AppManagerBinary appBinary = new AppManagerBinary();
                                appBinary.OnDownloadCompletedEvent += permanentDataBinary_OnCompletedEvent;
                                appBinary.OnFailedEvent += permanentDataBinary_OnFailedEvent;
                                appBinary.Download(permanent_data_id, permanent_data_new_ver,
                                    "PermanentDataNewVer", permanent_data_ver);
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

        private void permanentDataBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "permanentDataBinary_OnFailedEvent");
        }

        private void permanentDataBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        /// <summary>
        /// The alert is skipped when alertAppid holds the current server version under
        /// "PermanentData". Otherwise the tray message, icon and buttons are updated on the UI
        /// thread, and the caller does not wait.
        /// </summary>
        private void ShowUpdateAlert()
        {
            try
            {
                if (!MainContent.alertAppid.ContainsKey("PermanentData") ||
                    MainContent.alertAppid["PermanentData"].ToString() != permanent_data_server_ver)
                {
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        try
                        {
                            // The message text is resource APPM.k942 (default "Setting File")
                            // followed by a space and APPM.k915, the text the AppManager alert
                            // shows on its own.
                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager")
                                + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture),
                                Func.GetResource("APPM.k942", "Setting File") + " " + Func.GetResource("APPM.k915"), 
                                "", 
                                "PermanentData", permanent_data_server_ver, false, 0, 0, "", "", "", "", true);         

                            MainContent.self.ChangeSystemTrayIcon(true);

                            // Each control is null-checked before use. A disabled btn4 is
                            // re-enabled but kept collapsed, and btn3 is made visible.
                            if (MainContent.self.btn4 != null && !MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = Visibility.Collapsed;
                            }

                            if (MainContent.self.btn3 != null)
                                MainContent.self.btn3.Visibility = Visibility.Visible;
                            if (MenuBar.btn4 != null)
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            // The tooltip refresh and the menu_systemUpdate change need MenuBar2
                            // with a btn4. The menu item is shown only when MainWindowPostfix is
                            // "4".
                            if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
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
