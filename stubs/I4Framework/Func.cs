// Stand-in for the maker's application framework I4Framework: Func, the framework's functions
// (logger, settings kept in memory and in files, resources, the message bus).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using I4Framework.Define;

namespace I4Framework
{
    public static class Func
    {
        private static readonly object logLock = new object();
        private static readonly Dictionary<string, List<object>> receivers = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> commonProperties = new Dictionary<string, object>();
        private static Dictionary<string, string> globalPermanentData;

        /// <summary>Writes "time level source text" to Logs\System.log under the app's user folder.</summary>
        public static void SystemLogger(LogStatus status, object sender, params string[] messages)
        {
            try
            {
                string source = sender == null ? "" : (sender as string ?? sender.GetType().FullName);
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + status + " " + source + " " + string.Join(" ", messages ?? new string[0]);
                string folder = Path.Combine(Prop.AppUsersRootPath, "Logs");
                lock (logLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "System.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The resource under the key, else the default.</summary>
        public static object GetResource(string key, object defaultValue)
        {
            return defaultValue;
        }

        public static object GetAppCommonProperty(string key, object defaultValue)
        {
            lock (commonProperties)
            {
                object value;
                return commonProperties.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetAppCommonProperty(string key, object value)
        {
            lock (commonProperties)
            {
                commonProperties[key] = value;
            }
        }

        /// <summary>A setting shared by every app, kept in GlobalPermanentData.txt under the user folder.</summary>
        public static string GetAppGlobalPermanentData(string key, string defaultValue, bool encrypted = false)
        {
            Dictionary<string, string> data = GlobalPermanentData();
            lock (data)
            {
                string value;
                return data.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetAppGlobalPermanentData(string key, string value, bool encrypted = false)
        {
            Dictionary<string, string> data = GlobalPermanentData();
            lock (data)
            {
                data[key] = value;
                SaveData(Path.Combine(Prop.AppUsersRootPath, "GlobalPermanentData.txt"), data);
            }
        }

        private static Dictionary<string, string> GlobalPermanentData()
        {
            if (globalPermanentData == null)
            {
                globalPermanentData = LoadData(Path.Combine(Prop.AppUsersRootPath, "GlobalPermanentData.txt"));
            }
            return globalPermanentData;
        }

        /// <summary>Reads key=value lines; a missing file gives an empty set.</summary>
        private static Dictionary<string, string> LoadData(string file)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                    {
                        data[line.Substring(0, i)] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                }
            }
            return data;
        }

        private static void SaveData(string file, Dictionary<string, string> data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in data)
            {
                lines.Add(pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? ""));
            }
            File.WriteAllLines(file, lines);
        }

        /// <summary>Registers the receiver for a message group; SendMessage calls its OnFrameworkMessageEx.</summary>
        public static void RegisterMessage(object receiver, string group, bool global = true)
        {
            lock (receivers)
            {
                List<object> list;
                if (!receivers.TryGetValue(group, out list))
                {
                    receivers[group] = list = new List<object>();
                }
                if (!list.Contains(receiver))
                {
                    list.Add(receiver);
                }
            }
        }

        public static void UnRegisterMessage(object receiver, string group)
        {
            lock (receivers)
            {
                List<object> list;
                if (receivers.TryGetValue(group, out list))
                {
                    list.Remove(receiver);
                }
            }
        }

        /// <summary>Calls OnFrameworkMessageEx(sender, type, data, group) on each receiver registered for the group.</summary>
        public static void SendMessage(object sender, MessageType type, object data, string group)
        {
            List<object> list;
            lock (receivers)
            {
                if (group == null || !receivers.TryGetValue(group, out list))
                {
                    return;
                }
                list = new List<object>(list);
            }
            foreach (object receiver in list)
            {
                MethodInfo method = receiver.GetType().GetMethod("OnFrameworkMessageEx");
                if (method != null)
                {
                    method.Invoke(receiver, new object[] { sender, type, data, group });
                }
            }
        }
    }
}
