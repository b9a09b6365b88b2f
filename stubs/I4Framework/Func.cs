// Stand-in for the maker's application framework I4Framework: Func, the framework's functions
// (logger, properties kept in memory and in files, resources, images, the message bus).
// What touches WPF sits in Wpf.cs, so calls from code without WPF (the tests under Mono) load no WPF type.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using I4Framework.Define;
using Microsoft.Win32;

namespace I4Framework
{
    public static class Func
    {
        private static readonly object fileLock = new object();
        private static readonly Dictionary<string, List<object>> receivers = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> appProperties = new Dictionary<string, object>();
        private static Dictionary<string, string> appPermanentData;
        private static Dictionary<string, string> globalPermanentData;
        private static Dictionary<string, string> commonProperties;

        /// <summary>Writes "time level source text" to Logs\System.log under the app's user folder.</summary>
        public static void SystemLogger(LogStatus status, object sender, params string[] messages)
        {
            try
            {
                string source = sender == null ? "" : (sender as string ?? sender.GetType().FullName);
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + status + " " + source + " " + string.Join(" ", messages ?? new string[0]);
                string folder = Path.Combine(Prop.AppUsersRootPath, "Logs");
                lock (fileLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "System.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void SystemLogger(object sender, string message, LogStatus status)
        {
            SystemLogger(status, sender, message);
        }

        /// <summary>
        /// The resource under the key, from the application's resources and the dictionaries loaded by
        /// LoadResourceDictionary; else the default; else, with no default, the key itself, so that callers
        /// that take the text get one.
        /// </summary>
        public static object GetResource(string key, object defaultValue = null)
        {
            object value = Wpf.Available ? Wpf.FindResource(key) : null;
            return value ?? defaultValue ?? key;
        }

        /// <summary>Adds the XAML resource dictionary in the file to the application's resources.</summary>
        public static void LoadResourceDictionary(string path)
        {
            try
            {
                Wpf.LoadResourceDictionary(Path.GetFullPath(path));
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, "I4Framework.Func", "[LoadResourceDictionary] " + path + " " + ex.Message);
            }
        }

        public static object GetAppProperty(string key, object defaultValue)
        {
            return Get(appProperties, key, defaultValue);
        }

        public static void SetAppProperty(string key, object value, bool notify = false)
        {
            lock (appProperties)
            {
                appProperties[key] = value;
            }
        }

        /// <summary>A property shared by the apps, kept in I4Framework.AppCommonProperty.xml in the user's folder shared by the apps.</summary>
        public static object GetAppCommonProperty(string key, object defaultValue)
        {
            Dictionary<string, string> data = CommonProperties();
            lock (data)
            {
                string value;
                return data.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetAppCommonProperty(string key, object value, bool notify = false, object sender = null)
        {
            Set(CommonProperties(), key, value?.ToString(), Prop.AppGlobalRootPath, "I4Framework.AppCommonProperty.xml");
        }

        private static object Get(Dictionary<string, object> properties, string key, object defaultValue)
        {
            lock (properties)
            {
                object value;
                return properties.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>A setting of this app, kept in I4Framework.AppPermanentData.xml under the app's user folder.</summary>
        public static string GetAppPermanentData(string key, string defaultValue)
        {
            return Get(AppPermanentData(), key, defaultValue);
        }

        public static void SetAppPermanentData(string key, string value)
        {
            Set(AppPermanentData(), key, value, Prop.AppUsersRootPath, "I4Framework.AppPermanentData.xml");
        }

        /// <summary>
        /// A setting shared by the apps: the user's value, kept in I4Framework.PermanentData.xml in the
        /// user's folder shared by the apps, else the value in I4Framework.PermanentData.xml in the program folder (the file the
        /// updater merges new settings into), else the default.
        /// </summary>
        public static string GetAppGlobalPermanentData(string key, string defaultValue = "", bool encrypted = false)
        {
            return Get(GlobalPermanentData(), key, defaultValue);
        }

        public static void SetAppGlobalPermanentData(string key, string value, bool encrypted = false, object sender = null)
        {
            Set(GlobalPermanentData(), key, value, Prop.AppGlobalRootPath, "I4Framework.PermanentData.xml");
        }

        private static Dictionary<string, string> AppPermanentData()
        {
            lock (fileLock)
            {
                return appPermanentData ?? (appPermanentData = LoadData(Prop.AppUsersRootPath + "I4Framework.AppPermanentData.xml"));
            }
        }

        private static Dictionary<string, string> CommonProperties()
        {
            lock (fileLock)
            {
                return commonProperties ?? (commonProperties = LoadData(Prop.AppGlobalRootPath + "I4Framework.AppCommonProperty.xml"));
            }
        }

        private static Dictionary<string, string> GlobalPermanentData()
        {
            lock (fileLock)
            {
                if (globalPermanentData == null)
                {
                    globalPermanentData = LoadData(Prop.AppRootPath + "I4Framework.PermanentData.xml");
                    foreach (KeyValuePair<string, string> pair in LoadData(Prop.AppGlobalRootPath + "I4Framework.PermanentData.xml"))
                    {
                        globalPermanentData[pair.Key] = pair.Value;
                    }
                }
                return globalPermanentData;
            }
        }

        private static string Get(Dictionary<string, string> data, string key, string defaultValue)
        {
            lock (data)
            {
                string value;
                return data.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>Sets the value and saves it to the file of the user's values in the folder.</summary>
        private static void Set(Dictionary<string, string> data, string key, string value, string folder, string fileName)
        {
            lock (data)
            {
                data[key] = value;
                string file = folder + fileName;
                Dictionary<string, string> saved = LoadData(file);
                saved[key] = value;
                Directory.CreateDirectory(folder);
                new XElement("root", saved.Select(p => new XElement("property", new XAttribute("key", p.Key), new XAttribute("value", p.Value ?? "")))).Save(file);
            }
        }

        /// <summary>Reads the framework's property files: &lt;root&gt;&lt;property key=".." value=".."/&gt;...; a missing file gives none.</summary>
        private static Dictionary<string, string> LoadData(string file)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            try
            {
                if (File.Exists(file))
                {
                    foreach (XElement property in XDocument.Load(file).Descendants("property"))
                    {
                        data[(string)property.Attribute("key")] = (string)property.Attribute("value");
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, "I4Framework.Func", "[LoadData] " + file + " " + ex.Message);
            }
            return data;
        }

        /// <summary>A value of the framework's configuration, from the [section] of I4Framework.ini in the program folder; "" when unset.</summary>
        public static string GetSystemConfig(string section, string key)
        {
            string file = Prop.AppRootPath + "I4Framework.ini";
            string current = null;
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = line.Substring(1, line.Length - 2);
                    }
                    else if (current == section && line.StartsWith(key + "="))
                    {
                        return line.Substring(key.Length + 1);
                    }
                }
            }
            return "";
        }

        /// <summary>Records the program that an app's uid runs, under HKEY_CURRENT_USER\Software\I4Framework\AppUID.</summary>
        public static void WriteRegistry(string uid, string value)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\I4Framework\AppUID", uid, value);
        }

        /// <summary>Creates the class, named by full or plain name, from the assembly file; null when that fails.</summary>
        public static object LoadAssemblyClass(string assemblyFile, string className)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyFile);
                Type type = assembly.GetType(className) ?? assembly.GetTypes().FirstOrDefault(t => t.Name == className);
                return type == null ? null : Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, "I4Framework.Func", "[LoadAssemblyClass] " + assemblyFile + " " + className + " " + ex.Message);
                return null;
            }
        }

        /// <summary>Closes the splash window the host shows while it starts.</summary>
        public static void CloseSplashScreen()
        {
            if (Prop.SplashScreen != null)
            {
                Wpf.Close(Prop.SplashScreen);
                Prop.SplashScreen = null;
            }
        }

        /// <summary>The image in the file (a relative path is taken from the program folder); null when there is none.</summary>
        public static BitmapImage GetImageFromFile(object owner, string path, ImageFormat format = null, bool freeze = false)
        {
            try
            {
                string file = Path.IsPathRooted(path) ? path : Prop.AppRootPath + path;
                return File.Exists(file) ? Wpf.Image(File.ReadAllBytes(file)) : null;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, owner, "[GetImageFromFile] " + path + " " + ex.Message);
                return null;
            }
        }

        /// <summary>The image of that name in the Images folder of the dictionaries.</summary>
        public static BitmapImage GetBitmapImage(object owner, string name, bool cache, bool freeze)
        {
            return GetImageFromFile(owner, Path.IsPathRooted(name) ? name : Prop.AppDictionariesAPath + "Images" + Path.DirectorySeparatorChar + name);
        }

        public static BitmapImage ImageFromBuffer(byte[] buffer)
        {
            return Wpf.Image(buffer);
        }

        /// <summary>
        /// Registers the receiver for a message group; SendMessage calls its OnFrameworkMessageEx. With
        /// global false the receiver takes the group's messages from its own app only (its callers register
        /// groups that their own app sends, e.g. results and refreshes); the host runs one app, so every
        /// registered receiver gets every message of its group.
        /// </summary>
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

        /// <summary>Whether a receiver is registered for the group; the host asks it before it takes another start's arguments.</summary>
        internal static bool IsRegistered(string group)
        {
            lock (receivers)
            {
                List<object> list;
                return receivers.TryGetValue(group, out list) && list.Count > 0;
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

        /// <summary>
        /// Calls OnFrameworkMessageEx(sender, type, data, group) on each receiver registered for the group
        /// and returns when they are done. A receiver that belongs to a dispatcher (a WPF control or window)
        /// is called on that dispatcher's thread.
        /// </summary>
        public static void SendMessage(object sender, MessageType type, object data, string group)
        {
            Send(sender, type, data, group, null);
        }

        /// <summary>Queues the call at the priority on the dispatcher of each receiver that has one, and returns.</summary>
        public static void SendMessage(object sender, MessageType type, object data, DispatcherPriority priority, string group)
        {
            Send(sender, type, data, group, priority);
        }

        private static void Send(object sender, MessageType type, object data, string group, object priority)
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
            object[] args = { sender, type, data, group };
            foreach (object receiver in list)
            {
                MethodInfo method = receiver.GetType().GetMethod("OnFrameworkMessageEx");
                if (method == null)
                {
                    continue;
                }
                Action call = () =>
                {
                    try
                    {
                        method.Invoke(receiver, args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        SystemLogger(LogStatus.ERROR, receiver, "[OnFrameworkMessageEx] " + group + " " + ex.InnerException);
                    }
                };
                if (Wpf.IsDispatcherObject(receiver))
                {
                    Wpf.Call(receiver, call, priority);
                }
                else
                {
                    call();
                }
            }
        }
    }
}
