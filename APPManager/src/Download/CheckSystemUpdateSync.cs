using I4Framework;
using I4Framework.Serializable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace APPManager.Download
{
    /// <summary>
    /// The system update check made once at start, before the sign-in: it reads the installed versions from
    /// update.xml, asks the server for the current ones (AppManagerInfoSync, which also fills the update notes),
    /// and offers each package that is newer on the server in a DownloadWindow, in the order core, app manager,
    /// setting data, files. Cancel, or a failed download (downloadError), skips the rest; when every offered
    /// package came down, the updater is started (MainContent.DoSystemUpdate).
    /// </summary>
    class CheckSystemUpdateSync
    {
        public static CheckSystemUpdateSync self;
        public static bool downloadError = false;

        public string appm_ver = "";
        public string tcore_ver = "";
        public string PermanentDataCurrVer = "";
        public string FilesCurrVer = "";

        public void CheckAvailableUpdate()
        {
            try
            {
                string fileName = Prop.AppRootPath + "update.xml";
                if (!File.Exists(fileName))
                    return;

                Property<string, string> prop = new Property<string, string>();
                using (XmlTextReader xmlTextReader = new XmlTextReader(fileName))
                {
                    prop.ReadXml(xmlTextReader);
                }
                string appm_id = prop["AppManagerKey"];
                string tcore_id = prop["TCoreKey"];
                appm_ver = Value(prop, "AppManagerCurrVer");
                tcore_ver = Value(prop, "TCoreCurrVer");
                PermanentDataCurrVer = Value(prop, "PermanentDataCurrVer");
                FilesCurrVer = Value(prop, "FilesCurrVer");

                Dictionary<string, string> server = new AppManagerInfoSync().CheckAndDownload(
                    tcore_id + "," + appm_id + "," + appm_id + ".PermanentData," + appm_id + ".Files");

                downloadError = false;
                int offered = 0;
                offered += Offer(server, "tcore", tcore_id, tcore_ver);
                offered += Offer(server, "appm", appm_id, appm_ver);
                offered += Offer(server, "pdata", appm_id + ".PermanentData", PermanentDataCurrVer);
                offered += Offer(server, "files", appm_id + ".Files", FilesCurrVer);

                if (offered > 0 && !downloadError)
                {
                    MainContent.DoSystemUpdate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static string Value(Property<string, string> prop, string key)
        {
            return prop.ContainsKey(key) ? prop[key] : "";
        }

        /// <summary>Shows the download of one package when the server has another version of it; returns 1
        /// when it was offered.</summary>
        private int Offer(Dictionary<string, string> server, string kind, string id, string curr_ver)
        {
            string server_ver;
            if (downloadError || !server.TryGetValue(id, out server_ver) || server_ver == "" || !MainContent.CompareVersion(server_ver, curr_ver))
                return 0;

            string info = MainContent.dict_system_update_info.ContainsKey(kind) ? MainContent.dict_system_update_info[kind].ToString() : "";
            DownloadWindow win = new DownloadWindow(id, server_ver, info);
            switch (kind)
            {
                case "tcore":
                    win.tcore_id = id; win.tcore_server_ver = server_ver; win.tcore_curr_ver = curr_ver;
                    break;
                case "appm":
                    win.appm_id = id; win.appm_server_ver = server_ver; win.appm_curr_ver = curr_ver;
                    break;
                case "pdata":
                    win.pdata_id = id; win.pdata_server_ver = server_ver; win.pdata_curr_ver = curr_ver;
                    break;
                default:
                    win.files_id = id; win.files_server_ver = server_ver; win.files_curr_ver = curr_ver;
                    break;
            }
            if (win.ShowDialog() != true)
            {
                downloadError = true;
            }
            return 1;
        }
    }
}
