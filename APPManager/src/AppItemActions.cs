using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    /// <summary>
    /// What the app tiles, rows and info pages share: running an installed app, deleting one, finding the
    /// item that installs and updates an app in the current layout, and loading an app's icon.
    /// </summary>
    static class AppItemActions
    {
        /// <summary>Runs the installed app through MainContent.ExecuteApp (which keeps the service-key and
        /// update checks); an app whose AppInfo.xml is missing or fails its check is downloaded again.</summary>
        public static void Execute(string appId, string exec_param, bool askUpdate, bool restoreOpenApp, bool setOwner)
        {
            string path = MainContent.AppFilesPath + appId + "\\";
            Property<string, string> info = AppInfo.GetAppInfoMap(path + "AppInfo.xml", MainContent.self, true);
            if (info == null)
            {
                MainContent.self.ReDownloadErrorApp(appId);
                return;
            }
            string name = MainContent.dict_appName.ContainsKey(appId) ? MainContent.dict_appName[appId] : info["APPNAME"];
            string cate = info.ContainsKey("CATE") ? info["CATE"] : "";
            string force = info.ContainsKey("FORCE") ? info["FORCE"] : "0";
            string timeStamp = info.ContainsKey("TIMESTAMP") ? info["TIMESTAMP"] : "";
            MainContent.self.ExecuteApp(info["FULLEXENAME"], appId, cate, timeStamp, name, restoreOpenApp, force, askUpdate, null, null, "", exec_param, setOwner);
        }

        /// <summary>
        /// Removes an app: its folder under AppFiles, its user data folder, the desktop shortcuts that run it,
        /// and logs the deletion. Returns false, deleting nothing, while the app runs and the user keeps it.
        /// </summary>
        public static bool Delete(string appId, string appName, string appVersion, string exeFileName)
        {
            if (MainContent.ProcessRunning(exeFileName, appId, appName, true))
            {
                return false;
            }
            try
            {
                if (Directory.Exists(MainContent.AppFilesPath + appId))
                {
                    MainContent.DeleteDirectory(MainContent.AppFilesPath + appId, MainContent.self);
                }
                DirectoryInfo userDirectory = new DirectoryInfo(new DirectoryInfo(Prop.AppUsersRootPath).Parent.FullName + "\\" + appId);
                if (userDirectory.Exists)
                {
                    MainContent.DeleteDirectory(userDirectory.FullName, MainContent.self);
                }
                new LogMemberAction().LogAction(MainContent.login_id, appId, appVersion, MainContent.AppRegions, "DEL");

                List<string> shortcuts = new List<string>();
                foreach (FileInfo file in new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)).GetFiles("*.lnk"))
                {
                    try
                    {
                        ShellLink link = new ShellLink(file.FullName);
                        if (link.Arguments.Contains("run") && link.Arguments.Contains(appId))
                        {
                            shortcuts.Add(file.FullName);
                        }
                    }
                    catch (Exception)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, "Detect Desktop Shortcut Error: " + file.FullName);
                    }
                }
                foreach (string shortcut in shortcuts)
                {
                    File.Delete(shortcut);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, MainContent.self, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            MainContent.self.UpdateAppList();
            return true;
        }

        /// <summary>The item whose DownloadingApp installs and updates the app: the toolbar item in layout
        /// "4", else the app management row.</summary>
        public static AppListItemSmall2 Installer(string appId)
        {
            if (MainContent.MainWindowPostfix == "4")
            {
                foreach (AppListItemSmall2 item in MainContent.list_appListItemSmall2)
                {
                    if (item.appId == appId)
                        return item;
                }
            }
            foreach (AppListItemSmall item in MainContent.list_appListItemSmall)
            {
                if (item.appId == appId)
                    return item;
            }
            return null;
        }

        /// <summary>Shows the installed AppImg.png, else downloads the icon from the store and shows that.</summary>
        public static void LoadIcon(Image image, string appId)
        {
            string png = MainContent.AppFilesPath + appId + "\\AppImg.png";
            if (File.Exists(png))
            {
                image.Source = Func.GetImageFromFile(image, png, System.Drawing.Imaging.ImageFormat.Png);
                return;
            }
            Dispatcher dispatcher = image.Dispatcher;
            Thread thread = new Thread(() =>
            {
                AppImage appImage = new AppImage();
                appImage.OnCompletedEvent += (s, e) => dispatcher.BeginInvoke(new Action(() => image.Source = Func.ImageFromBuffer(appImage.ImageMemStream.ToArray())));
                appImage.OnFailedEvent += (s, e) => Func.SystemLogger(Define.LogStatus.ERROR, image, "[LoadIcon] " + appId);
                appImage.Download(appId, MainContent.isReviewVersion);
            });
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }
    }

    /// <summary>The tags of an app tile: each tag of the store's list as a small label.</summary>
    public class AppTag : WrapPanel
    {
        public string appid = "";

        public void StartLoadTag(JArray tags)
        {
            Children.Clear();
            if (tags == null)
                return;
            foreach (JToken tag in tags)
            {
                string name = tag.Type == JTokenType.Object ? (string)tag["name"] : tag.ToString();
                if (!string.IsNullOrEmpty(name))
                {
                    Children.Add(new Border() { Margin = new System.Windows.Thickness(0, 0, 4, 2), Padding = new System.Windows.Thickness(3, 0, 3, 0), BorderThickness = new System.Windows.Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Child = new TextBlock() { Text = name, FontSize = 10 } });
                }
            }
        }
    }
}
