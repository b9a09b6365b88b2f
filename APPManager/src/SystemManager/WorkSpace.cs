// The app layouts (AppLayout_<name>.txt in the program folder, one line per app:
// "appId,x,y,right,bottom,showCmd"): loading one fills MainContent.layout_list_app and
// hash_layout_appid, lets the old layout's app list update the layout's apps first, and then starts
// each app where the layout put its window. The apps keep their own state of the layout under
// WorkSpace\<name> (the layout name is their last argument).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using APPManager.Download;
using I4Framework;

namespace APPManager.SystemManager
{
    public class WorkSpace
    {
        public static WorkSpace self = new WorkSpace();

        public static string LayoutFile(string name)
        {
            return Prop.AppRootPath + "AppLayout_" + name + ".txt";
        }

        public static List<string> LayoutNames()
        {
            return Directory.GetFiles(Prop.AppRootPath, "AppLayout_*.txt").Select(f => Path.GetFileNameWithoutExtension(f).Substring(10)).ToList();
        }

        public void LoadLayout(string name)
        {
            MainContent.hash_layout_appid.Clear();
            MainContent.layout_list_app.Clear();
            if (!File.Exists(LayoutFile(name)))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(LayoutFile(name)))
            {
                string[] f = line.Split(',');
                int[] v = f.Skip(1).Select(s => { int i; return int.TryParse(s, out i) ? i : int.MinValue; }).ToArray();
                if (f[0] == "" || MainContent.layout_list_app.Contains(f[0]))
                {
                    continue;
                }
                MainContent.layout_list_app.Add(f[0]);
                MainContent.hash_layout_appid[f[0]] = v.Length >= 5 && !v.Take(5).Contains(int.MinValue) ? new MainContent.layout_appid { x = v[0], y = v[1], width = v[2], height = v[3], status = v[4] } : null;
            }
            if (AppList.self != null)
            {
                AppList.self.CheckIfAppNeedUpdate2(name);
            }
            else
            {
                ExecuteLayoutApps(null, name);
            }
        }

        /// <summary>Starts the layout's apps; an app whose AppInfo.xml does not read is downloaded again.</summary>
        public void ExecuteLayoutApps(object sender, string name)
        {
            MainContent.self.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (string appId in MainContent.layout_list_app.ToList())
                {
                    I4Framework.Serializable.Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
                    if (info == null)
                    {
                        MainContent.self.ReDownloadErrorApp(appId);
                        continue;
                    }
                    string exe = MainContent.AppFilesPath + appId + "\\" + info["APPDIR"] + "\\" + info["APPEXE"];
                    MainContent.self.ExecuteApp(exe, appId, info.ContainsKey("CATE") ? info["CATE"] : "", "", info["APPNAME"], false, info.ContainsKey("FORCE") ? info["FORCE"] : "0", false,
                        MainContent.hash_layout_appid[appId] as MainContent.layout_appid, null, "", "", true, true, name);
                }
            }));
        }

        /// <summary>Saves the running apps and their windows as the layout.</summary>
        public void SaveLayout(string name)
        {
            List<string> lines = new List<string>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    string path = process.MainModule.FileName;
                    if (path.StartsWith(MainContent.AppFilesPath))
                    {
                        lines.Add(path.Substring(MainContent.AppFilesPath.Length).Split('\\')[0] + "," + MainContent.GetAppWindowPlacement(process.Id));
                    }
                }
                catch (Exception)
                {
                }
            }
            File.WriteAllLines(LayoutFile(name), lines.Distinct());
        }
    }
}
