/*
 * Applies downloaded update packages to an installed application and then starts that application
 * again. The constructor reads update.xml from the application root. It ends the process at once
 * unless NeedUpdate is "1". On Loaded, a worker thread runs DoUpdate, which applies four stages in
 * a fixed order: permanent data, parameter files, TCore and AppManager. Each stage unpacks
 * Update\<key>.<version>.zip into Update\Unzip with 7z.exe, stops the related processes and copies
 * the files over the root, recording the applied version in the shared XmlDocument. The static
 * copyFileFlag carries failures from CopyTo and the INI write to the final step, which either
 * relaunches the main executable and kills this process or shows an error panel. UI text and
 * progress flow through the MyClass DataContext, and direct control changes go through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using SevenZip;

namespace UpdateAppManager {

    /// <summary>
    /// UserControl1
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl {

        /// <summary>
        /// Win32 profile API, used only by WriteINISetting to set one key in one section of an INI
        /// file. The Unicode charset passes names and values as wide strings.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// Shared result flag for the copy stages: 1 means the last copy went through and 0 means a
        /// failure. Each stage sets it back to 1 just before its own CopyTo. CopyTo,
        /// WriteINISetting and a failed save of update.xml set it to 0. DoUpdate reads it at the
        /// end to choose between relaunching and showing the failure panel. It is static so the
        /// static WriteINISetting can clear it.
        /// </summary>
        private static int copyFileFlag = 1;
        /// <summary>
        /// Evaluated once, when the type is first used. DoUpdate combines it with the OS major
        /// version to decide whether to set the "runas" verb when it starts the main executable
        /// again.
        /// </summary>
        public static bool IsInRole_Administrator = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        /// <summary>
        /// Becomes true in UserControl_Loaded only when the second command-line argument yields a
        /// non-empty id and password. extern_args then keeps that whole argument, and DoUpdate
        /// hands it unchanged to the relaunched executable when no layout apps were found.
        /// </summary>
        public static bool extern_login = false;
        public static string extern_id = "";
        public static string extern_pwd = "";
        public static string extern_broker = "";
        public static string extern_account = "";
        public static string extern_args = "";

        /// <summary>
        /// Read from the AppBinaryEncoding app property in the constructor, with "UTF8" as the
        /// default, and passed to every UnZip call.
        /// </summary>
        private Encoding encoding;
        /// <summary>
        /// Copy progress counter. Each stage sets it to the number of files found at any depth
        /// under the unzip folder before calling CopyTo, and the same value becomes myClass.Total.
        /// </summary>
        private double total_file_count;
        /// <summary>
        /// Reset to 0 by each stage and raised by one per file inside CopyTo, where it is mirrored
        /// into myClass.Current.
        /// </summary>
        private double current_file_count;
        /// <summary>
        /// Cleared at the start of every UnZip. Set to 1 by the standard-error handler when 7z.exe
        /// writes any non-blank line. UnZip reports failure whenever it is 1 after the process
        /// exits.
        /// </summary>
        private int error_flag;

        /// <summary>
        /// Full path of update.xml in the root. The constructor reads it, DoUpdate loads it again,
        /// and each successful stage saves it after recording its new current version.
        /// </summary>
        private string updateInfoFileName = "";
        /// <summary>
        /// The key and version fields below are filled from update.xml. A stage runs only when its
        /// key and new version are non-empty, its zip exists, its current version differs from the
        /// new one and the zip is not empty.
        /// </summary>
        private string app_manager_key = "";
        private string app_manager_curr_ver = "";
        private string app_manager_new_ver = "";
        private string permanent_data_key = "";
        private string permanent_data_curr_ver = "";
        private string permanent_data_new_ver = "";
        private string files_key = "";
        private string files_curr_ver = "";
        private string files_new_ver = "";
        private string tcore_key = "";
        private string tcore_curr_ver = "";
        private string tcore_new_ver = "";
        /// <summary>
        /// Built by plain concatenation onto AppRootPath, as are all other root-relative paths in
        /// this class, so that path must end with a separator. For example "C:\App\" gives
        /// "C:\App\Update" and "C:\App\Update\Unzip".
        /// </summary>
        private string rootDir = "";
        private string updateDir = "";
        private string unzipDir = "";
        /// <summary>
        /// Optional display name taken from update.xml. When it is empty, UpdateAppManager shows a
        /// localized resource text instead.
        /// </summary>
        private string app_manager_name = "";
        /// <summary>
        /// Release notes from the [AppManager] section of UpdateInfo.txt. UpdateAppManager shows
        /// them as the tooltip of image_updateInfo, and UpdateTCore does the same with
        /// UpdateInfoTCore.
        /// </summary>
        private string UpdateInfoAppManager = "";
        private string UpdateInfoTCore = "";
        /// <summary>
        /// Binding source assigned as DataContext. The stages write progress, package name, version
        /// and status text into it from the worker thread.
        /// </summary>
        public MyClass myClass = new MyClass();
        /// <summary>
        /// Last non-blank trimmed line of SessionType.ini. When it equals "SIM", the TCore system
        /// name, the TCore.exe description and the shortcut name each get a simulation suffix.
        /// </summary>
        private string SessionType = "";

        /// <summary>
        /// Reads the configuration and decides whether an update is due before the control is
        /// shown. A missing update.xml, or a NeedUpdate value other than exactly "1", ends the
        /// process with exit code 0. In that case the window never appears and UserControl_Loaded
        /// never runs.
        /// </summary>
        public UserControl1() {
            InitializeComponent();
            string needUpdate;
            // Each non-blank line overwrites SessionType, so the last one wins: lines "REAL" then
            // "SIM" give "SIM". Any read error is swallowed and leaves the value "".
            try {
                string sessionTypeFile = I4Framework.Prop.AppRootPath + "SessionType.ini";
                if (File.Exists(sessionTypeFile)) {
                    foreach (string line in File.ReadAllLines(sessionTypeFile)) {
                        if (line.Trim() != "") {
                            SessionType = line.Trim();
                        }
                    }
                }
            } catch (Exception) {
            }
            // Only the value "Dark" replaces the border and text brushes with fixed colors. Any
            // other value keeps what InitializeComponent set up.
            if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark") {
                border.BorderThickness = new Thickness(1d);
                border.CornerRadius = new CornerRadius(0d);
                border.BorderBrush = new BrushConverter().ConvertFromString("#575757") as Brush;
                border.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
                text_appname.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text_version.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text_info.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
            }
            // The DataContext is assigned before the initial values, so each of these assignments
            // already raises PropertyChanged to the bindings.
            this.DataContext = myClass;
            myClass.Current = 0d;
            myClass.Total = 100d;
            myClass.Name = "";
            myClass.Version = "";
            myClass.Message = "";
            myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k011", null).ToString();
            // This line sits outside any try block, so an encoding name that Encoding.GetEncoding
            // does not know throws out of the constructor.
            encoding = Encoding.GetEncoding(I4Framework.Func.GetAppProperty("AppBinaryEncoding", "UTF8").ToString());
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            rootDir = I4Framework.Prop.AppRootPath;
            updateDir = I4Framework.Prop.AppRootPath + "Update";
            unzipDir = I4Framework.Prop.AppRootPath + "Update\\Unzip";
            // Starts at "0", so an update.xml with no NeedUpdate entry leads to the exit below.
            needUpdate = "0";
            updateInfoFileName = rootDir + "update.xml";
            if (File.Exists(updateInfoFileName)) {
                // Every element at any depth is checked for key and value attributes, whatever its
                // name. An element without a key attribute gives null, which matches no case. A
                // repeated key keeps its last value. With XmlResolver set to null, external
                // references in the file are not resolved.
                XmlTextReader reader = new XmlTextReader(updateInfoFileName);
                reader.XmlResolver = null;
                while (reader.Read()) {
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element) {
                        string key = reader["key"];
                        string value = reader["value"];
                        switch (key) {
                        // The other two package keys are derived from this one. For example "Pkg"
                        // gives "Pkg.PermanentData" and "Pkg.Files". They become the prefixes of
                        // the zip names that UpdatePermanentData and UpdateFiles look for.
                        case "AppManagerKey":
                            app_manager_key = value;
                            permanent_data_key = value + ".PermanentData";
                            files_key = value + ".Files";
                            break;
                        case "AppManagerCurrVer":
                            app_manager_curr_ver = value;
                            break;
                        case "AppManagerNewVer":
                            app_manager_new_ver = value;
                            break;
                        case "PermanentDataCurrVer":
                            permanent_data_curr_ver = value;
                            break;
                        case "PermanentDataNewVer":
                            permanent_data_new_ver = value;
                            break;
                        case "FilesCurrVer":
                            files_curr_ver = value;
                            break;
                        case "FilesNewVer":
                            files_new_ver = value;
                            break;
                        case "TCoreKey":
                            tcore_key = value;
                            break;
                        case "TCoreCurrVer":
                            tcore_curr_ver = value;
                            break;
                        case "TCoreNewVer":
                            tcore_new_ver = value;
                            break;
                        case "NeedUpdate":
                            needUpdate = value;
                            break;
                        case "AppManagerName":
                            app_manager_name = value;
                            break;
                        }
                    }
                }
                reader.Close();
                // Keys that were missing from update.xml are logged with an empty value.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "AppManagerKey = " + app_manager_key });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "AppManagerCurrVer = " + app_manager_curr_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "AppManagerNewVer = " + app_manager_new_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "PermanentDataCurrVer = " + permanent_data_curr_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "PermanentDataNewVer = " + permanent_data_new_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "FilesCurrVer = " + files_curr_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "FilesNewVer = " + files_new_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCoreKey = " + tcore_key });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCoreCurrVer = " + tcore_curr_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCoreNewVer = " + tcore_new_ver });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "NeedUpdate = " + needUpdate });
                try {
                    // UpdateInfo.txt is optional. Its notes feed only the tooltips; the update
                    // decision does not depend on them.
                    string updateInfoText = I4Framework.Prop.AppRootPath + "UpdateInfo.txt";
                    if (File.Exists(updateInfoText)) {
                        using (StreamReader sr = new StreamReader(updateInfoText)) {
                            string line = null;
                            int section = 0;
                            // Lines before the first header are ignored, because section 0 matches
                            // no branch. Headers must match exactly, with no trimming. For the
                            // lines "[AppManager]", "a", "b", "[TCore]", "c", the AppManager text
                            // becomes "a", a newline and "b", and the TCore text becomes "c".
                            while ((line = sr.ReadLine()) != null) {
                                if (line == "[AppManager]") {
                                    section = 1;
                                } else if (line == "[TCore]") {
                                    section = 2;
                                } else if (section == 1) {
                                    // A separator is added only before the second and later lines,
                                    // so the text has no leading or trailing line break.
                                    if (UpdateInfoAppManager.Length > 0) {
                                        UpdateInfoAppManager += Environment.NewLine;
                                    }
                                    UpdateInfoAppManager += line;
                                } else if (section == 2) {
                                    if (UpdateInfoTCore.Length > 0) {
                                        UpdateInfoTCore += Environment.NewLine;
                                    }
                                    UpdateInfoTCore += line;
                                }
                            }
                        }
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "UpdateInfoAppManager = " + UpdateInfoAppManager });
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "UpdateInfoTCore = " + UpdateInfoTCore });
                    }
                } catch (Exception ex) {
                    // A read failure discards both texts completely, so no partial notes are ever
                    // shown.
                    UpdateInfoAppManager = "";
                    UpdateInfoTCore = "";
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
                // Any value other than exactly "1" means nothing is pending, and the process ends
                // before the window is displayed.
                if (needUpdate != "1") {
                    Environment.Exit(0);
                    return;
                }
            } else {
                // Without update.xml there is nothing to apply, so the process ends.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Reads RemoveFileList.txt from the root and deletes each listed path relative to rootDir.
        /// Folders go through DeleteDirectory and files through File.Delete. UpdateFiles calls it
        /// at its end whenever the files key and new version are set.
        /// </summary>
        private void DeleteFilesRemoveFiles() {
            try {
                string listFile = rootDir + "RemoveFileList.txt";
                if (File.Exists(listFile)) {
                    StreamReader sr = new StreamReader(listFile);
                    string line = null;
                    while ((line = sr.ReadLine()) != null) {
                        try {
                            // Blank entries and a lone slash or backslash are skipped. Otherwise
                            // rootDir + line would name the root folder itself, and
                            // DeleteDirectory would empty the whole installation.
                            if (line.Trim() == "" || line.Trim() == "\\" || line.Trim() == "/") {
                                continue;
                            }
                            // The line is appended untrimmed, so spaces around it become part of
                            // the path. A path that is neither a folder nor a file is ignored
                            // without a log entry.
                            string target = rootDir + line;
                            if (Directory.Exists(target)) {
                                DeleteDirectory(target);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            } else if (File.Exists(target)) {
                                File.Delete(target);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            }
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    sr.Close();
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same procedure as DeleteFilesRemoveFiles, but reads RemoveFileListAPPM.txt.
        /// UpdateAppManager calls it at its end.
        /// </summary>
        private void DeleteAPPMRemoveFiles() {
            try {
                string listFile = rootDir + "RemoveFileListAPPM.txt";
                if (File.Exists(listFile)) {
                    StreamReader sr = new StreamReader(listFile);
                    string line = null;
                    while ((line = sr.ReadLine()) != null) {
                        try {
                            if (line.Trim() == "" || line.Trim() == "\\" || line.Trim() == "/") {
                                continue;
                            }
                            string target = rootDir + line;
                            if (Directory.Exists(target)) {
                                DeleteDirectory(target);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            } else if (File.Exists(target)) {
                                File.Delete(target);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            }
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    sr.Close();
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Reads the list inside TCoreRelease and resolves each entry relative to that folder, not
        /// the root. For example "Plugins\old.dll" targets rootDir +
        /// "TCoreRelease\Plugins\old.dll". UpdateTCore calls it at its end.
        /// </summary>
        private void DeleteTCoreRemoveFiles() {
            try {
                string listFile = rootDir + "TCoreRelease\\RemoveFileList.txt";
                if (File.Exists(listFile)) {
                    StreamReader sr = new StreamReader(listFile);
                    string line = null;
                    while ((line = sr.ReadLine()) != null) {
                        try {
                            if (line.Trim() == "" || line.Trim() == "\\" || line.Trim() == "/") {
                                continue;
                            }
                            string target = rootDir + "TCoreRelease\\" + line;
                            if (Directory.Exists(target)) {
                                DeleteDirectory(target);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[DeleteTCoreRemoveFiles] delete " + target });
                            } else if (File.Exists(target)) {
                                File.Delete(target);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[DeleteTCoreRemoveFiles] delete " + target });
                            }
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    sr.Close();
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// DoUpdate makes the button panel visible only when the update cannot finish. This handler
        /// then ends the process.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e) {
            Environment.Exit(0);
        }

        /// <summary>
        /// Sets the window icon and title and captures the login arguments. It then starts the
        /// update on a separate thread so the UI thread stays free to render progress while files
        /// are unpacked and copied.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                // The logo is copied from the current culture's dictionary into the
                // UpdateAppManager folder, where the siteoforigin pack URI below loads it. If the
                // source is missing, the copy throws and the rest of this block is skipped (title,
                // login arguments, logo image). The update thread still starts.
                string logoSource = I4Framework.Prop.AppRootPath + I4Framework.Prop.AppCulture + "\\Dictionaries\\Images\\AppLogo.ico";
                string logoTarget = I4Framework.Prop.AppRootPath + "UpdateAppManager\\AppLogo.ico";
                File.Copy(logoSource, logoTarget, true);
                Uri iconUri = new Uri("pack://siteoforigin:,,,/UpdateAppManager\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                Application.Current.MainWindow.Icon = BitmapFrame.Create(iconUri);
                string[] args = Environment.GetCommandLineArgs();
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "start args count = " + args.Length });
                // The first argument after the program path becomes the window title, with each
                // "[]" replaced by a space. For example "System[]Update" gives "System Update".
                if (args.Length > 1) {
                    Application.Current.MainWindow.Title = args[1].Replace("[]", " ");
                } else {
                    Application.Current.MainWindow.Title = I4Framework.Func.GetResource("UpdateAppManager.k09", "System Update").ToString();
                }
                // Login data is taken only when CommandLineArguments has exactly two entries. The
                // second entry has "[,]" turned into spaces and is then split on spaces, so
                // "id[,]pwd[,]broker" yields id, pwd and broker. A value that itself contains
                // spaces is split there too.
                if (I4Framework.Prop.CommandLineArguments.Length == 2) {
                    string[] loginArgs = I4Framework.Prop.CommandLineArguments[1].Replace("[,]", " ").Split(new char[] { ' ' });
                    if (loginArgs.Length >= 2) {
                        extern_id = loginArgs[0];
                        extern_pwd = loginArgs[1];
                        if (loginArgs.Length >= 3) {
                            extern_broker = loginArgs[2];
                        }
                        if (loginArgs.Length >= 4) {
                            extern_account = loginArgs[3];
                        }
                        // Login is flagged only when both id and password are non-empty.
                        // extern_args keeps the original, unsplit argument, including its "[,]"
                        // separators.
                        if (extern_id != "" && extern_pwd != "") {
                            extern_login = true;
                            extern_args = I4Framework.Prop.CommandLineArguments[1];
                        }
                    }
                }
                image_logo.Source = Application.Current.MainWindow.Icon;
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            // The worker is a foreground thread that is never joined. The process ends through
            // Kill after a relaunch, or through Environment.Exit when OK is pressed.
            Thread updateThread = new Thread(new ThreadStart(() => {
                DoUpdate();
            }));
            updateThread.SetApartmentState(ApartmentState.MTA);
            updateThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. The stages always run in the order below, and each one checks
        /// its own preconditions, so any subset can apply in one run. After them, the desktop
        /// shortcut is refreshed and NeedUpdate is cleared. Then, depending on copyFileFlag, either
        /// the main executable starts and this process kills itself, or the failure panel is shown.
        /// </summary>
        private void DoUpdate() {
            try {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "DoUpdate()" });
                // Loaded once and handed to every stage. Each successful stage changes its
                // *CurrVer node in this same instance and saves it, so each save keeps the changes
                // made by earlier stages.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(updateInfoFileName);
                XmlNodeList nodes = doc.SelectNodes("//property");
                UpdatePermanentData(doc, nodes);
                UpdateFiles(doc, nodes);
                UpdateTCore(doc, nodes);
                this.UpdateAppManager(doc, nodes);
                CreateAPPMShortCut();
                try {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "更新update.xml (NeedUpdate=0)" });
                    // Nodes are matched by attribute position: the first attribute is read as the
                    // key and the second as the value. Every property element in update.xml must
                    // therefore list key before value.
                    foreach (XmlNode node in nodes) {
                        XmlAttributeCollection attrs = node.Attributes;
                        if (attrs[0].Value == "NeedUpdate") {
                            attrs[1].Value = "0";
                        }
                    }
                    // If this save fails, the flag is cleared and no relaunch happens, even when
                    // every stage succeeded.
                    doc.Save(updateInfoFileName);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "更新update.xml 完成" });
                } catch (Exception ex) {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    copyFileFlag = 0;
                }
                Thread.Sleep(2000);
                // The flag reflects the last stage that reached CopyTo, because each stage resets
                // it to 1 first. It also reflects a later failure in the TCore INI write or in the
                // save above. Stages that were skipped leave it unchanged.
                if (copyFileFlag == 1) {
                    List<string> layoutApps = new List<string>();
                    try {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "取得DefaultLayout" });
                        // Layout apps are collected only when NewAppManager is not "2" and a
                        // DefaultLayout name is set. AppLayout_<name>.txt lists one app per line,
                        // and only the text before the first comma is kept. For example the line
                        // "Chart,10,20" adds "Chart".
                        if (I4Framework.Func.GetAppGlobalPermanentData("NewAppManager", "0", false).ToString() != "2") {
                            string defaultLayout = I4Framework.Func.GetAppGlobalPermanentData("DefaultLayout", "", false).ToString();
                            if (defaultLayout != "") {
                                string layoutFile = I4Framework.Prop.AppRootPath + "AppLayout_" + defaultLayout + ".txt";
                                if (File.Exists(layoutFile)) {
                                    StreamReader sr = new StreamReader(layoutFile);
                                    string line = null;
                                    while ((line = sr.ReadLine()) != null) {
                                        layoutApps.Add(line.Split(new char[] { ',' })[0]);
                                    }
                                    sr.Close();
                                }
                            }
                        }
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "取得DefaultLayout 完成" });
                    } catch (Exception ex) {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                    // When FinalExeName is set, its comma-separated names are tried in order and
                    // the first existing file wins; if none exists, the path stays empty.
                    // Otherwise AppManager.exe is the default, and each later name in the fixed
                    // chain replaces it when that file exists, so the last existing one wins.
                    string app_manager_exe = "";
                    string finalExeName = I4Framework.Prop.FinalExeName;
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "取得 FinalExeName=" + finalExeName });
                    if (finalExeName != "") {
                        string[] exeNames = finalExeName.Split(new char[] { ',' });
                        for (int i = 0; i < exeNames.Length; i++) {
                            if (File.Exists(rootDir + exeNames[i])) {
                                app_manager_exe = rootDir + exeNames[i];
                                break;
                            }
                        }
                    } else {
                        app_manager_exe = rootDir + "AppManager.exe";
                        if (File.Exists(rootDir + "AlgoStars.exe")) {
                            app_manager_exe = rootDir + "AlgoStars.exe";
                        }
                        if (File.Exists(rootDir + "MCTrader.exe")) {
                            app_manager_exe = rootDir + "MCTrader.exe";
                        }
                        if (File.Exists(rootDir + "JALRELOR.exe")) {
                            app_manager_exe = rootDir + "JALRELOR.exe";
                        }
                    }
                    // When the chosen executable is one of these two names and Launcher.exe exists
                    // in the root, the launcher is started instead. CreateAPPMShortCut applies the
                    // same substitution to the shortcut target.
                    if (app_manager_exe.Contains("MCTrader.exe") && File.Exists(rootDir + "Launcher.exe")) {
                        app_manager_exe = rootDir + "Launcher.exe";
                    }
                    if (app_manager_exe.Contains("JALRELOR.exe") && File.Exists(rootDir + "Launcher.exe")) {
                        app_manager_exe = rootDir + "Launcher.exe";
                    }
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "執行AppManager app_manager_exe=" + app_manager_exe });
                    // With no executable, or a path that does not exist, the failure panel is
                    // shown on the UI thread. In the localized text, [path] is replaced by the
                    // path and literal "\n" sequences by line breaks. The process stays open until
                    // OK is clicked.
                    if (app_manager_exe == "" || !File.Exists(app_manager_exe)) {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                            try {
                                // These layout changes match the update-failed branch further
                                // down; only the message differs.
                                stackPanel.Margin = new Thickness(0d, 28d, 0d, 0d);
                                stackPanel_buttons.Visibility = Visibility.Visible;
                                viewBox.Visibility = Visibility.Collapsed;
                                viewBox2.Margin = new Thickness(2d, 20d, 2d, 0d);
                                myClass.Name = "";
                                myClass.Version = "";
                                progress.Visibility = Visibility.Collapsed;
                                myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k10", "AppManager execute fail!\n[path] not exist!").ToString().Replace("\\n", "\r\n").Replace("[path]", app_manager_exe);
                            } catch (Exception ex) {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                    } else {
                        try {
                            // The working directory is the executable's own folder, and the window
                            // style is hidden. "runas" is set only for an administrator on an OS
                            // whose major version is 6 or higher.
                            ProcessStartInfo startInfo = new ProcessStartInfo(app_manager_exe);
                            FileInfo exeInfo = new FileInfo(app_manager_exe);
                            startInfo.WorkingDirectory = exeInfo.DirectoryName;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.UseShellExecute = false;
                            startInfo.CreateNoWindow = true;
                            if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6) {
                                startInfo.Verb = "runas";
                            }
                            // Layout apps take precedence. The process gets "run " followed by the
                            // comma-joined names, for example "run Chart,Quote". The external
                            // login argument is passed only when no layout app was collected.
                            if (layoutApps.Count > 0) {
                                string apps = string.Join(",", layoutApps);
                                if (apps != "") {
                                    startInfo.Arguments = "run " + apps;
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "args = " + startInfo.Arguments });
                                }
                            } else if (extern_args != "") {
                                startInfo.Arguments = extern_args;
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "args = (external login arguments)" });
                            }
                            Process.Start(startInfo);
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        // The updater kills its own process after the start attempt, whether or
                        // not Process.Start succeeded.
                        Process.GetCurrentProcess().Kill();
                    }
                } else {
                    // The copy failed or update.xml could not be saved. Instead of relaunching,
                    // the localized update-failed message and the OK button are shown.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        try {
                            stackPanel.Margin = new Thickness(0d, 28d, 0d, 0d);
                            stackPanel_buttons.Visibility = Visibility.Visible;
                            viewBox.Visibility = Visibility.Collapsed;
                            viewBox2.Margin = new Thickness(2d, 20d, 2d, 0d);
                            myClass.Name = "";
                            myClass.Version = "";
                            progress.Visibility = Visibility.Collapsed;
                            myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k05", "Update failed! Please check your network or reboot and update again.").ToString().Replace("\\n", "\r\n");
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the settings package. Its I4Framework.PermanentData.xml is merged into the root
        /// copy property by property, and all other unpacked files are then copied over the root. A
        /// zip that is empty, or whose version equals the current one, is only deleted. When no zip
        /// exists, nothing happens.
        /// </summary>
        private void UpdatePermanentData(XmlDocument xd, XmlNodeList nodelist) {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[UpdatePermanentData]" });
            try {
                if (permanent_data_key != "" && permanent_data_new_ver != "") {
                    // For example key "Pkg.PermanentData" and new version "2.1" give updateDir +
                    // "\Pkg.PermanentData.2.1.zip".
                    string zipFile = updateDir + "\\" + permanent_data_key + "." + permanent_data_new_ver + ".zip";
                    if (File.Exists(zipFile)) {
                        FileInfo zipInfo = new FileInfo(zipFile);
                        if (permanent_data_curr_ver != permanent_data_new_ver) {
                            if (zipInfo.Length > 0L) {
                                // KillProcess returns true whenever it finishes. This condition
                                // therefore passes unless it throws, and then the outer catch ends
                                // the stage.
                                if (KillProcess("AppManager") && KillProcess("Apps")) {
                                    myClass.Name = I4Framework.Func.GetResource("UpdateAppManager.k07", "Setting File").ToString();
                                    myClass.Version = permanent_data_new_ver;
                                    // The unzip folder is emptied first, so files left by an
                                    // earlier stage or an earlier run are not copied again.
                                    if (Directory.Exists(unzipDir)) {
                                        DeleteDirectory(unzipDir);
                                    }
                                    Directory.CreateDirectory(unzipDir);
                                    if (UnZip(zipFile, unzipDir, encoding)) {
                                        try {
                                            XmlDocument currentDoc = new XmlDocument();
                                            currentDoc.XmlResolver = null;
                                            string currentFile = rootDir + "I4Framework.PermanentData.xml";
                                            currentDoc.Load(currentFile);
                                            XmlDocument newDoc = new XmlDocument();
                                            newDoc.XmlResolver = null;
                                            string newFile = unzipDir + "\\I4Framework.PermanentData.xml";
                                            newDoc.Load(newFile);
                                            // Merge rules. AppCulture and UpdateBeta from the
                                            // package are never applied. Existing keys take the
                                            // package value, except UpdateReview and
                                            // StartAutoRunMC, which keep their local value. Keys
                                            // absent locally are appended with the package value.
                                            foreach (XmlNode newNode in newDoc.SelectNodes("//property")) {
                                                XmlAttributeCollection newAttrs = newNode.Attributes;
                                                if (newAttrs[0].Value == "AppCulture" || newAttrs[0].Value == "UpdateBeta") {
                                                    continue;
                                                }
                                                bool found = false;
                                                foreach (XmlNode currentNode in currentDoc.SelectNodes("//property")) {
                                                    try {
                                                        XmlAttributeCollection currentAttrs = currentNode.Attributes;
                                                        if (currentAttrs[0].Value == newAttrs[0].Value) {
                                                            found = true;
                                                            // The two protected keys still count as found, so
                                                            // they are neither overwritten nor added a second
                                                            // time.
                                                            if (currentAttrs[0].Value != "UpdateReview" && currentAttrs[0].Value != "StartAutoRunMC") {
                                                                currentAttrs[1].Value = newAttrs[1].Value;
                                                            }
                                                            // The TCSystemName value was already overwritten
                                                            // above, so the registry key name uses the new
                                                            // system name. Registry.GetValue returns null when
                                                            // that key is missing and "" when only the value is
                                                            // missing, and both cases lead to a write. The TCore
                                                            // path is written only when TCore.exe exists and
                                                            // differs from the stored value. A failure is caught
                                                            // for this node alone.
                                                            if (currentAttrs[0].Value == "TCSystemName") {
                                                                string tcorePath = I4Framework.Prop.AppRootPath + "TCoreRelease\\TCore.exe";
                                                                if (File.Exists(tcorePath)) {
                                                                    object oldValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + currentAttrs[1].Value, "TCore", "");
                                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCore path old register Key=" + Convert.ToString(oldValue) });
                                                                    if (oldValue == null || oldValue.ToString() != tcorePath) {
                                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCore path new register Key=" + currentAttrs[1].Value + " Value=" + tcorePath });
                                                                        Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + currentAttrs[1].Value, "TCore", tcorePath);
                                                                    }
                                                                } else {
                                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCore.exe not exist " + tcorePath });
                                                                }
                                                            }
                                                            break;
                                                        }
                                                    } catch (Exception ex) {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                    }
                                                }
                                                if (!found) {
                                                    XmlAttribute keyAttr = currentDoc.CreateAttribute("key");
                                                    keyAttr.Value = newAttrs[0].Value;
                                                    XmlAttribute valueAttr = currentDoc.CreateAttribute("value");
                                                    valueAttr.Value = newAttrs[1].Value;
                                                    // New properties go under the first element named
                                                    // root, so the local file must contain such an
                                                    // element for keys to be added.
                                                    XmlNode root = currentDoc.SelectSingleNode("//root");
                                                    XmlNode property = currentDoc.CreateNode(XmlNodeType.Element, "property", null);
                                                    property.Attributes.Append(keyAttr);
                                                    property.Attributes.Append(valueAttr);
                                                    root.AppendChild(property);
                                                }
                                            }
                                            // The merged file is saved before the copy. The
                                            // package's own copy is then deleted from the unzip
                                            // folder so that CopyTo cannot overwrite the merged
                                            // result with it.
                                            currentDoc.Save(currentFile);
                                            if (File.Exists(unzipDir + "\\I4Framework.PermanentData.xml")) {
                                                File.Delete(unzipDir + "\\I4Framework.PermanentData.xml");
                                            }
                                            copyFileFlag = 1;
                                            DirectoryInfo source = new DirectoryInfo(unzipDir);
                                            total_file_count = Directory.GetFiles(unzipDir, "*", SearchOption.AllDirectories).Length;
                                            current_file_count = 0d;
                                            myClass.Total = total_file_count;
                                            myClass.Current = current_file_count;
                                            myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k012", null).ToString();
                                            // Filtering is on, so Thumbs.db and any *.exe.config
                                            // in the package are not copied.
                                            CopyTo(source, rootDir, true, true);
                                            // On a copy failure, the version is not recorded and
                                            // the zip stays in Update. On success,
                                            // PermanentDataCurrVer is set and saved, and the zips
                                            // and the unzip folder are removed.
                                            if (copyFileFlag == 0) {
                                                if (Directory.Exists(unzipDir)) {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            } else {
                                                foreach (XmlNode node in nodelist) {
                                                    XmlAttributeCollection attrs = node.Attributes;
                                                    if (attrs[0].Value == "PermanentDataCurrVer") {
                                                        attrs[1].Value = permanent_data_new_ver;
                                                    }
                                                }
                                                xd.Save(updateInfoFileName);
                                                // DeleteZipFile matches by substring, so this
                                                // removes every file in Update whose path contains
                                                // the permanent-data key.
                                                DeleteZipFile(updateDir, permanent_data_key);
                                                if (Directory.Exists(unzipDir)) {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            }
                                        } catch (Exception ex) {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                            DeleteZipFile(updateDir, permanent_data_key);
                                            if (Directory.Exists(unzipDir)) {
                                                DeleteDirectory(unzipDir);
                                            }
                                        }
                                    } else {
                                        DeleteZipFile(updateDir, permanent_data_key);
                                        if (Directory.Exists(unzipDir)) {
                                            DeleteDirectory(unzipDir);
                                        }
                                    }
                                }
                            } else {
                                DeleteZipFile(updateDir, permanent_data_key);
                            }
                        } else {
                            DeleteZipFile(updateDir, permanent_data_key);
                        }
                    }
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the parameter-files package with the same checks and cleanup as
        /// UpdatePermanentData, but without any merge step. All unpacked files are copied over the
        /// root.
        /// </summary>
        private void UpdateFiles(XmlDocument xd, XmlNodeList nodelist) {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[UpdateFiles]" });
            try {
                if (files_key != "" && files_new_ver != "") {
                    string zipFile = updateDir + "\\" + files_key + "." + files_new_ver + ".zip";
                    if (File.Exists(zipFile)) {
                        FileInfo zipInfo = new FileInfo(zipFile);
                        if (files_curr_ver != files_new_ver) {
                            if (zipInfo.Length > 0L) {
                                // TCore processes are stopped here as well, unlike in
                                // UpdatePermanentData, along with the main application and its
                                // apps.
                                if (KillProcess("TCore") && KillProcess("AppManager") && KillProcess("Apps")) {
                                    myClass.Name = I4Framework.Func.GetResource("UpdateAppManager.k08", "Parameter Files").ToString();
                                    myClass.Version = files_new_ver;
                                    if (Directory.Exists(unzipDir)) {
                                        DeleteDirectory(unzipDir);
                                    }
                                    Directory.CreateDirectory(unzipDir);
                                    if (UnZip(zipFile, unzipDir, encoding)) {
                                        try {
                                            copyFileFlag = 1;
                                            DirectoryInfo source = new DirectoryInfo(unzipDir);
                                            total_file_count = Directory.GetFiles(unzipDir, "*", SearchOption.AllDirectories).Length;
                                            current_file_count = 0d;
                                            myClass.Total = total_file_count;
                                            myClass.Current = current_file_count;
                                            myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k012", null).ToString();
                                            // Filtering is off for this package, so every file
                                            // overwrites the root copy, including *.exe.config and
                                            // Thumbs.db.
                                            CopyTo(source, rootDir, true, false);
                                            if (copyFileFlag == 0) {
                                                if (Directory.Exists(unzipDir)) {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            } else {
                                                foreach (XmlNode node in nodelist) {
                                                    XmlAttributeCollection attrs = node.Attributes;
                                                    if (attrs[0].Value == "FilesCurrVer") {
                                                        attrs[1].Value = files_new_ver;
                                                    }
                                                }
                                                xd.Save(updateInfoFileName);
                                                DeleteZipFile(updateDir, files_key);
                                                if (Directory.Exists(unzipDir)) {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            }
                                        } catch (Exception) {
                                            DeleteZipFile(updateDir, files_key);
                                            if (Directory.Exists(unzipDir)) {
                                                DeleteDirectory(unzipDir);
                                            }
                                        }
                                    } else {
                                        DeleteZipFile(updateDir, files_key);
                                        if (Directory.Exists(unzipDir)) {
                                            DeleteDirectory(unzipDir);
                                        }
                                    }
                                }
                            } else {
                                DeleteZipFile(updateDir, files_key);
                            }
                        } else {
                            DeleteZipFile(updateDir, files_key);
                        }
                    }
                    // The remove list runs whenever the files key and new version are set, whether
                    // or not a zip was found or applied.
                    DeleteFilesRemoveFiles();
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the TCore package with backup and rollback. Before copying, every *.dll and
        /// *.exe under TCoreRelease is zipped into two backup archives in the root. After copying,
        /// SystemSettings.ini in TCoreRelease\ComShared gets the system name and version. If the
        /// copy or the INI step failed, the backups are unpacked back over TCoreRelease.
        /// </summary>
        private void UpdateTCore(XmlDocument xd, XmlNodeList nodelist) {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[UpdateTCore]" });
            try {
                if (tcore_key != "" && tcore_new_ver != "") {
                    string zipFile = updateDir + "\\" + tcore_key + "." + tcore_new_ver + ".zip";
                    if (File.Exists(zipFile)) {
                        FileInfo zipInfo = new FileInfo(zipFile);
                        if (tcore_curr_ver != tcore_new_ver) {
                            if (zipInfo.Length > 0L) {
                                if (KillProcess("TCore") && KillProcess("AppManager") && KillProcess("Apps")) {
                                    // The tooltip is set through the Dispatcher because controls
                                    // may only be changed on the UI thread. The info icon is
                                    // hidden when there are no TCore notes.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                        try {
                                            image_updateInfo.ToolTip = UpdateInfoTCore;
                                            if (UpdateInfoTCore != "") {
                                                image_updateInfo.Visibility = Visibility.Visible;
                                            } else {
                                                image_updateInfo.Visibility = Visibility.Collapsed;
                                            }
                                        } catch (Exception ex) {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                    }));
                                    // The display name comes from the TCoreName permanent value,
                                    // with "TCore" used when it is unset.
                                    string tcoreName = I4Framework.Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
                                    myClass.Name = tcoreName;
                                    myClass.Version = tcore_new_ver;
                                    if (Directory.Exists(unzipDir)) {
                                        DeleteDirectory(unzipDir);
                                    }
                                    Directory.CreateDirectory(unzipDir);
                                    if (UnZip(zipFile, unzipDir, encoding)) {
                                        try {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "備份 TCoreRelease" });
                                            // For example rootDir + "TCoreRelease_dll.bak.zip"
                                            // holds every DLL under TCoreRelease, subfolders
                                            // included. ZipBakFile first deletes any older archive
                                            // with the same name.
                                            ZipBakFile("TCoreRelease", "*.dll", "TCoreRelease_dll.bak.zip");
                                            ZipBakFile("TCoreRelease", "*.exe", "TCoreRelease_exe.bak.zip");
                                            // ComShared is created before the copy.
                                            // SystemSettings.ini itself must come from the package
                                            // or already exist there; otherwise the stage is
                                            // treated as failed.
                                            if (!Directory.Exists(rootDir + "TCoreRelease\\ComShared")) {
                                                Directory.CreateDirectory(rootDir + "TCoreRelease\\ComShared");
                                            }
                                            copyFileFlag = 1;
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "複製 TCore Files" });
                                            DirectoryInfo source = new DirectoryInfo(unzipDir);
                                            total_file_count = Directory.GetFiles(unzipDir, "*", SearchOption.AllDirectories).Length;
                                            current_file_count = 0d;
                                            myClass.Total = total_file_count;
                                            myClass.Current = current_file_count;
                                            myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k012", null).ToString();
                                            CopyTo(source, rootDir, true, true);
                                            // SystemName is TCSystemName, with "_SIM" appended in
                                            // a SIM session, so "ABC" becomes "ABC_SIM". Version
                                            // is the new TCore version. Both keys go into the
                                            // SYSTEM section.
                                            string settingsFile = I4Framework.Prop.AppRootPath + "TCoreRelease\\ComShared\\SystemSettings.ini";
                                            if (File.Exists(settingsFile)) {
                                                if (SessionType == "SIM") {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { settingsFile + " set SystemName = " + I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM" });
                                                    WriteINISetting(settingsFile, "SYSTEM", "SystemName", I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM");
                                                } else {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { settingsFile + " set SystemName = " + I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) });
                                                    WriteINISetting(settingsFile, "SYSTEM", "SystemName", I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false));
                                                }
                                                WriteINISetting(settingsFile, "SYSTEM", "Version", tcore_new_ver);
                                            } else {
                                                // A missing INI marks the stage failed and shows a
                                                // message box from the worker thread. The message
                                                // box is modal, so the stage waits until it is
                                                // closed.
                                                copyFileFlag = 0;
                                                MessageBox.Show("TCore SystemSettings.ini not exist!! (" + settingsFile + ")");
                                            }
                                            // Rollback extracts each backup over TCoreRelease and
                                            // overwrites files. Files the package added that are
                                            // not in the backups stay in place. Each backup
                                            // archive is deleted only when its restore succeeded.
                                            if (copyFileFlag == 0) {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCore 更新失敗 回復備份檔" });
                                                myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k04", "更新失敗 檔案回復中...").ToString();
                                                if (File.Exists(rootDir + "TCoreRelease_dll.bak.zip") && RestoreBakZipFile("TCoreRelease", rootDir + "TCoreRelease_dll.bak.zip")) {
                                                    File.Delete(rootDir + "TCoreRelease_dll.bak.zip");
                                                }
                                                if (File.Exists(rootDir + "TCoreRelease_exe.bak.zip") && RestoreBakZipFile("TCoreRelease", rootDir + "TCoreRelease_exe.bak.zip")) {
                                                    File.Delete(rootDir + "TCoreRelease_exe.bak.zip");
                                                }
                                                if (Directory.Exists(unzipDir)) {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            } else {
                                                // On success, TCoreCurrVer is recorded and saved.
                                                // Cleanup errors are swallowed so they cannot affect
                                                // the recorded version. The Configs and Plugins
                                                // folders are then created if missing.
                                                foreach (XmlNode node in nodelist) {
                                                    XmlAttributeCollection attrs = node.Attributes;
                                                    if (attrs[0].Value == "TCoreCurrVer") {
                                                        attrs[1].Value = tcore_new_ver;
                                                    }
                                                }
                                                xd.Save(updateInfoFileName);
                                                try {
                                                    if (File.Exists(rootDir + "TCoreRelease_dll.bak.zip")) {
                                                        File.Delete(rootDir + "TCoreRelease_dll.bak.zip");
                                                    }
                                                    if (File.Exists(rootDir + "TCoreRelease_exe.bak.zip")) {
                                                        File.Delete(rootDir + "TCoreRelease_exe.bak.zip");
                                                    }
                                                    DeleteZipFile(updateDir, tcore_key);
                                                    if (Directory.Exists(unzipDir)) {
                                                        DeleteDirectory(unzipDir);
                                                    }
                                                } catch (Exception) {
                                                }
                                                if (!Directory.Exists(rootDir + "TCoreRelease\\Configs")) {
                                                    Directory.CreateDirectory(rootDir + "TCoreRelease\\Configs");
                                                }
                                                if (!Directory.Exists(rootDir + "TCoreRelease\\Plugins")) {
                                                    Directory.CreateDirectory(rootDir + "TCoreRelease\\Plugins");
                                                }
                                            }
                                        } catch (Exception) {
                                            DeleteZipFile(updateDir, tcore_key);
                                            if (Directory.Exists(unzipDir)) {
                                                DeleteDirectory(unzipDir);
                                            }
                                        }
                                    } else {
                                        DeleteZipFile(updateDir, tcore_key);
                                        if (Directory.Exists(unzipDir)) {
                                            DeleteDirectory(unzipDir);
                                        }
                                    }
                                    // Both steps run whenever the process check passed, including
                                    // after a failed unpack or a rollback.
                                    UpdateTCoreDescription();
                                    CopyMCDlls();
                                }
                            } else {
                                DeleteZipFile(updateDir, tcore_key);
                            }
                        } else {
                            DeleteZipFile(updateDir, tcore_key);
                        }
                    }
                    // The TCore remove list runs whenever the TCore key and new version are set.
                    DeleteTCoreRemoveFiles();
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies every top-level DLL from the ExtendDll folder under TCoreRelease into up to two
        /// install folders read from the registry. A destination is used only when its folder value
        /// was found. Does nothing when the ExtendDll folder is missing.
        /// </summary>
        private void CopyMCDlls() {
            try {
                string extendDllDir = I4Framework.Prop.AppRootPath + "TCoreRelease\\MultiCharts\\ExtendDll";
                if (Directory.Exists(extendDllDir)) {
                    string mc64Dir = "";
                    string mc32Dir = "";
                    RegistryKey baseKey;
                    // On 64-bit Windows the 64-bit registry view is opened explicitly, so the
                    // lookup is not redirected to WOW6432Node when this process runs as 32-bit.
                    if (Environment.Is64BitOperatingSystem) {
                        baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    } else {
                        baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    }
                    // OpenSubKey returns null when the key is missing. The folder then stays
                    // empty, and that destination is skipped. A trailing backslash is added so
                    // file names can be appended directly.
                    RegistryKey mc64Key = baseKey.OpenSubKey("Software\\TS Support\\MultiCharts64", false);
                    object regValue;
                    if (mc64Key != null) {
                        object directory = mc64Key.GetValue("Directory", null);
                        if (directory != null) {
                            mc64Dir = directory.ToString();
                        }
                        if (mc64Dir != "" && !mc64Dir.EndsWith("\\")) {
                            mc64Dir += "\\";
                        }
                    }
                    // The 32-bit folder is looked up under WOW6432Node first, and under the plain
                    // SOFTWARE path only if that gave nothing. Registry.GetValue returns null when
                    // the key does not exist.
                    regValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TS Support\\MultiCharts\\", "Directory", null);
                    if (regValue != null) {
                        mc32Dir = regValue.ToString();
                    }
                    if (mc32Dir != "" && !mc32Dir.EndsWith("\\")) {
                        mc32Dir += "\\";
                    }
                    if (mc32Dir == "") {
                        regValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\TS Support\\MultiCharts\\", "Directory", null);
                        if (regValue != null) {
                            mc32Dir = regValue.ToString();
                        }
                        if (mc32Dir != "" && !mc32Dir.EndsWith("\\")) {
                            mc32Dir += "\\";
                        }
                    }
                    DirectoryInfo sourceDir = new DirectoryInfo(extendDllDir);
                    // Each destination has its own try block, so a locked file in one folder does
                    // not stop the copy into the other.
                    foreach (FileInfo dll in sourceDir.GetFiles("*.dll")) {
                        try {
                            if (mc64Dir != "") {
                                bool needCopy = true;
                                string target = mc64Dir + dll.Name;
                                if (File.Exists(target)) {
                                    FileVersionInfo sourceVersion = FileVersionInfo.GetVersionInfo(dll.FullName);
                                    FileVersionInfo targetVersion = FileVersionInfo.GetVersionInfo(target);
                                    if (sourceVersion.FileVersion == targetVersion.FileVersion) {
                                        needCopy = false;
                                    }
                                }
                                if (needCopy) {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CopyMCDlls] " + dll.Name + " --> " + mc64Dir });
                                    dll.CopyTo(target, true);
                                } else {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CopyMCDlls] " + dll.Name + " --> " + mc64Dir + " SKIP!! (version no change)" });
                                }
                            }
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        try {
                            if (mc32Dir != "") {
                                bool needCopy = true;
                                string target = mc32Dir + dll.Name;
                                if (File.Exists(target)) {
                                    FileVersionInfo sourceVersion = FileVersionInfo.GetVersionInfo(dll.FullName);
                                    FileVersionInfo targetVersion = FileVersionInfo.GetVersionInfo(target);
                                    if (sourceVersion.FileVersion == targetVersion.FileVersion) {
                                        needCopy = false;
                                    }
                                }
                                if (needCopy) {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CopyMCDlls] " + dll.Name + " --> " + mc32Dir });
                                    dll.CopyTo(target, true);
                                } else {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CopyMCDlls] " + dll.Name + " --> " + mc32Dir + " SKIP!! (version no change)" });
                                }
                            }
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Runs the tool at verpatchPath on TCoreRelease\TCore.exe to set its description and
        /// ProductName strings, and waits for the tool to finish. A missing tool or a missing
        /// TCore.exe is only logged.
        /// </summary>
        private void UpdateTCoreDescription() {
            try {
                string verpatchPath = I4Framework.Prop.AppRootPath + "verpatch.exe";
                string tcorePath = I4Framework.Prop.AppRootPath + "TCoreRelease\\TCore.exe";
                // For example TCSystemName "ABC" gives "ABC TCore", or "ABC_SIM TCore" when
                // SessionType is "SIM".
                string description = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + " TCore";
                if (SessionType == "SIM") {
                    description = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM TCore";
                }
                if (File.Exists(verpatchPath)) {
                    if (File.Exists(tcorePath)) {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "change TCore.exe description to " + description });
                        FileInfo verpatchInfo = new FileInfo(verpatchPath);
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = verpatchPath;
                        startInfo.WorkingDirectory = verpatchInfo.DirectoryName;
                        // Double quotes are removed so the text cannot close its quoted argument.
                        // The command line becomes "<TCore.exe path>" /s description "<text>" /s
                        // ProductName "<text>".
                        string safeDescription = description.Replace("\"", "");
                        string arguments = "\"" + tcorePath + "\" /s description \"" + safeDescription + "\" /s ProductName \"" + safeDescription + "\"";
                        startInfo.Arguments = arguments;
                        startInfo.UseShellExecute = false;
                        startInfo.CreateNoWindow = true;
                        Process process = Process.Start(startInfo);
                        // Blocks the worker thread until the tool exits, so later steps see the
                        // patched file.
                        process.WaitForExit();
                        process.Close();
                    } else {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "TCore.exe not exist!! " + tcorePath });
                    }
                } else {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "verpatch.exe not exist!! " + verpatchPath });
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the main package last. It backs up five component folders, rolls them back on a
        /// copy failure, and on success writes the new version into the AppVersion setting of the
        /// chosen .exe.config. The remove list and the config copying run whenever the key and new
        /// version are set.
        /// </summary>
        private void UpdateAppManager(XmlDocument xd, XmlNodeList nodelist) {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[UpdateAppManager]" });
            try {
                if (app_manager_key != "" && app_manager_new_ver != "") {
                    string zipFile = updateDir + "\\" + app_manager_key + "." + app_manager_new_ver + ".zip";
                    if (File.Exists(zipFile)) {
                        FileInfo zipInfo = new FileInfo(zipFile);
                        if (app_manager_curr_ver != app_manager_new_ver) {
                            if (zipInfo.Length > 0L) {
                                if (KillProcess("AppManager") && KillProcess("Apps")) {
                                    // The tooltip shows the AppManager notes. It is set on the UI
                                    // thread, as in UpdateTCore.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                        try {
                                            image_updateInfo.ToolTip = UpdateInfoAppManager;
                                            if (UpdateInfoAppManager != "") {
                                                image_updateInfo.Visibility = Visibility.Visible;
                                            } else {
                                                image_updateInfo.Visibility = Visibility.Collapsed;
                                            }
                                        } catch (Exception ex) {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                    }));
                                    if (app_manager_name != "") {
                                        myClass.Name = app_manager_name;
                                    } else {
                                        myClass.Name = I4Framework.Func.GetResource("UpdateAppManager.k001", "TC Manager").ToString();
                                    }
                                    myClass.Version = app_manager_new_ver;
                                    myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k011", null).ToString();
                                    if (Directory.Exists(unzipDir)) {
                                        DeleteDirectory(unzipDir);
                                    }
                                    Directory.CreateDirectory(unzipDir);
                                    if (UnZip(zipFile, unzipDir, encoding)) {
                                        try {
                                            // ZipBakFile skips folders that are missing or hold no
                                            // files. A later rollback then finds no archive for
                                            // them and leaves them as they are. The folders are
                                            // created afterwards if missing.
                                            ZipBakFile("Components", "", "");
                                            ZipBakFile("Services", "", "");
                                            ZipBakFile("Shared Components", "", "");
                                            ZipBakFile("Shared Services", "", "");
                                            ZipBakFile("Common Components", "", "");
                                            Directory.CreateDirectory(rootDir + "Components");
                                            Directory.CreateDirectory(rootDir + "Services");
                                            Directory.CreateDirectory(rootDir + "Shared Components");
                                            Directory.CreateDirectory(rootDir + "Shared Services");
                                            Directory.CreateDirectory(rootDir + "Common Components");
                                            copyFileFlag = 1;
                                            DirectoryInfo source = new DirectoryInfo(unzipDir);
                                            total_file_count = Directory.GetFiles(unzipDir, "*", SearchOption.AllDirectories).Length;
                                            current_file_count = 0d;
                                            myClass.Total = total_file_count;
                                            myClass.Current = current_file_count;
                                            myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k012", null).ToString();
                                            // Filtering is on, so package *.exe.config files are
                                            // not copied. The version in the chosen config is
                                            // patched further down instead.
                                            CopyTo(source, rootDir, true, true);
                                            // Rollback calls RestoreBakZipFile with the default
                                            // archive name rootDir + folder + ".bak.zip" and
                                            // extracts over the folder. Each archive is deleted
                                            // only after a successful restore.
                                            if (copyFileFlag == 0) {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "AppManager 更新失敗 回復備份檔" });
                                                myClass.Message = I4Framework.Func.GetResource("UpdateAppManager.k04", "更新失敗 檔案回復中...").ToString();
                                                if (File.Exists(rootDir + "Components.bak.zip") && RestoreBakZipFile("Components", "")) {
                                                    File.Delete(rootDir + "Components.bak.zip");
                                                }
                                                if (File.Exists(rootDir + "Services.bak.zip") && RestoreBakZipFile("Services", "")) {
                                                    File.Delete(rootDir + "Services.bak.zip");
                                                }
                                                if (File.Exists(rootDir + "Shared Components.bak.zip") && RestoreBakZipFile("Shared Components", "")) {
                                                    File.Delete(rootDir + "Shared Components.bak.zip");
                                                }
                                                if (File.Exists(rootDir + "Shared Services.bak.zip") && RestoreBakZipFile("Shared Services", "")) {
                                                    File.Delete(rootDir + "Shared Services.bak.zip");
                                                }
                                                if (File.Exists(rootDir + "Common Components.bak.zip") && RestoreBakZipFile("Common Components", "")) {
                                                    File.Delete(rootDir + "Common Components.bak.zip");
                                                }
                                                if (Directory.Exists(unzipDir)) {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            } else {
                                                foreach (XmlNode node in nodelist) {
                                                    XmlAttributeCollection attrs = node.Attributes;
                                                    if (attrs[0].Value == "AppManagerCurrVer") {
                                                        attrs[1].Value = app_manager_new_ver;
                                                    }
                                                }
                                                // update.xml is saved before cleanup, so the
                                                // recorded version holds even if deleting the
                                                // backups or zips fails.
                                                xd.Save(updateInfoFileName);
                                                try {
                                                    if (File.Exists(rootDir + "Components.bak.zip")) {
                                                        File.Delete(rootDir + "Components.bak.zip");
                                                    }
                                                    if (File.Exists(rootDir + "Services.bak.zip")) {
                                                        File.Delete(rootDir + "Services.bak.zip");
                                                    }
                                                    if (File.Exists(rootDir + "Shared Components.bak.zip")) {
                                                        File.Delete(rootDir + "Shared Components.bak.zip");
                                                    }
                                                    if (File.Exists(rootDir + "Shared Services.bak.zip")) {
                                                        File.Delete(rootDir + "Shared Services.bak.zip");
                                                    }
                                                    if (File.Exists(rootDir + "Common Components.bak.zip")) {
                                                        File.Delete(rootDir + "Common Components.bak.zip");
                                                    }
                                                    // The AppManager key is a substring of the
                                                    // permanent-data and files keys, so this call also
                                                    // removes any remaining zips of those two packages.
                                                    DeleteZipFile(updateDir, app_manager_key);
                                                    if (Directory.Exists(unzipDir)) {
                                                        DeleteDirectory(unzipDir);
                                                    }
                                                } catch (Exception) {
                                                }
                                                // Config selection mirrors the executable chain in
                                                // DoUpdate, but without the launcher substitution.
                                                // It takes the first existing "<name>.config" from
                                                // FinalExeName; otherwise the last existing file in
                                                // the fixed chain, defaulting to
                                                // AppManager.exe.config.
                                                string configFile = "";
                                                string finalExeName = I4Framework.Prop.FinalExeName;
                                                if (finalExeName != "") {
                                                    string[] exeNames = finalExeName.Split(new char[] { ',' });
                                                    for (int i = 0; i < exeNames.Length; i++) {
                                                        if (File.Exists(rootDir + exeNames[i] + ".config")) {
                                                            configFile = rootDir + exeNames[i] + ".config";
                                                            break;
                                                        }
                                                    }
                                                } else {
                                                    configFile = rootDir + "AppManager.exe.config";
                                                    if (File.Exists(rootDir + "AlgoStars.exe.config")) {
                                                        configFile = rootDir + "AlgoStars.exe.config";
                                                    }
                                                    if (File.Exists(rootDir + "MCTrader.exe.config")) {
                                                        configFile = rootDir + "MCTrader.exe.config";
                                                    }
                                                    if (File.Exists(rootDir + "JALRELOR.exe.config")) {
                                                        configFile = rootDir + "JALRELOR.exe.config";
                                                    }
                                                }
                                                if (File.Exists(configFile)) {
                                                    try {
                                                        // Takes the first setting element whose name
                                                        // attribute is AppVersion and replaces the text of
                                                        // its value child. For example <setting
                                                        // name="AppVersion"><value>1.0</value></setting>
                                                        // gets the new version. Without such a setting, the
                                                        // file is left unsaved. A setting without a value
                                                        // child throws into the catch.
                                                        XDocument config = XDocument.Load(configFile);
                                                        XElement versionSetting = config.Descendants("setting")
                                                            .Where(element => (string)element.Attribute("name") == "AppVersion")
                                                            .FirstOrDefault();
                                                        if (versionSetting != null) {
                                                            versionSetting.Element("value").Value = app_manager_new_ver;
                                                            config.Save(configFile);
                                                        }
                                                    } catch (Exception ex) {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                    }
                                                }
                                            }
                                        } catch (Exception ex) {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                            DeleteZipFile(updateDir, app_manager_key);
                                            if (Directory.Exists(unzipDir)) {
                                                DeleteDirectory(unzipDir);
                                            }
                                        }
                                    } else {
                                        DeleteZipFile(updateDir, app_manager_key);
                                        if (Directory.Exists(unzipDir)) {
                                            DeleteDirectory(unzipDir);
                                        }
                                    }
                                }
                            } else {
                                DeleteZipFile(updateDir, app_manager_key);
                            }
                        } else {
                            DeleteZipFile(updateDir, app_manager_key);
                        }
                    }
                    // Both calls run after a successful or a failed stage, and also when no zip
                    // existed.
                    DeleteAPPMRemoveFiles();
                    AdditionalProcess();
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Returns the top-level files of dir whose names equal name once every space is removed
        /// from both, compared case-sensitively. For example "My App.lnk" matches "MyApp.lnk" but
        /// not "myapp.lnk". A missing folder gives an empty list.
        /// </summary>
        private List<string> SearchFile(string dir, string name) {
            List<string> result = new List<string>();
            try {
                if (Directory.Exists(dir)) {
                    foreach (string file in Directory.GetFiles(dir)) {
                        try {
                            if (new FileInfo(file).Name.Replace(" ", "") == name.Replace(" ", "")) {
                                result.Add(file);
                            }
                        } catch (Exception ex) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return result;
        }

        /// <summary>
        /// Keeps one desktop shortcut to the main executable. Runs only when ShowApps is "1", which
        /// is also the default. Same-named shortcuts on the all-users and current-user desktops are
        /// deleted when their target, arguments or icon differ. A new one is saved on the all-users
        /// desktop only when no existing one matched.
        /// </summary>
        private void CreateAPPMShortCut() {
            try {
                if (I4Framework.Func.GetAppGlobalPermanentData("ShowApps", "1", false) == "1") {
                    FileVersionInfo versionInfo = null;
                    // The version source is the first existing FinalExeName entry. Otherwise it is
                    // the last existing file of the fixed chain, where Launcher.exe wins whenever
                    // present.
                    string finalExeName = I4Framework.Prop.FinalExeName;
                    if (finalExeName != "") {
                        string[] exeNames = finalExeName.Split(new char[] { ',' });
                        for (int i = 0; i < exeNames.Length; i++) {
                            if (File.Exists(I4Framework.Prop.AppRootPath + exeNames[i])) {
                                versionInfo = FileVersionInfo.GetVersionInfo(I4Framework.Prop.AppRootPath + exeNames[i]);
                                break;
                            }
                        }
                    } else {
                        if (File.Exists(I4Framework.Prop.AppRootPath + "AppManager.exe")) {
                            versionInfo = FileVersionInfo.GetVersionInfo(I4Framework.Prop.AppRootPath + "AppManager.exe");
                        }
                        if (File.Exists(I4Framework.Prop.AppRootPath + "AlgoStars.exe")) {
                            versionInfo = FileVersionInfo.GetVersionInfo(I4Framework.Prop.AppRootPath + "AlgoStars.exe");
                        }
                        if (File.Exists(I4Framework.Prop.AppRootPath + "MCTrader.exe")) {
                            versionInfo = FileVersionInfo.GetVersionInfo(I4Framework.Prop.AppRootPath + "MCTrader.exe");
                        }
                        if (File.Exists(I4Framework.Prop.AppRootPath + "JALRELOR.exe")) {
                            versionInfo = FileVersionInfo.GetVersionInfo(I4Framework.Prop.AppRootPath + "JALRELOR.exe");
                        }
                        if (File.Exists(I4Framework.Prop.AppRootPath + "Launcher.exe")) {
                            versionInfo = FileVersionInfo.GetVersionInfo(I4Framework.Prop.AppRootPath + "Launcher.exe");
                        }
                    }
                    string description = versionInfo.FileDescription;
                    // For example FileDescription "Trader", a SIM session with the resource
                    // default "(SIM)", and an empty postfix give "Trader(SIM).lnk". The postfix
                    // key includes the current culture.
                    string linkName = description + (SessionType == "SIM" ? I4Framework.Func.GetResource("UpdateAppManager.k11", "(SIM)").ToString() : "") + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false) + ".lnk";
                    string linkFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) + "\\" + linkName;
                    List<string> commonLinks = SearchFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), linkName);
                    List<string> userLinks = SearchFile(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), linkName);
                    ShellLink link = new ShellLink();
                    // The target order differs from the version source above. FinalExeName's first
                    // existing entry wins; otherwise the first existing name in this else-if
                    // order, with AppManager.exe as the default. Then the launcher substitution
                    // applies, as in DoUpdate.
                    if (finalExeName != "") {
                        string[] exeNames = finalExeName.Split(new char[] { ',' });
                        for (int i = 0; i < exeNames.Length; i++) {
                            if (File.Exists(I4Framework.Prop.AppRootPath + exeNames[i])) {
                                link.Target = I4Framework.Prop.AppRootPath + exeNames[i];
                                break;
                            }
                        }
                    } else if (File.Exists(I4Framework.Prop.AppRootPath + "AlgoStars.exe")) {
                        link.Target = I4Framework.Prop.AppRootPath + "AlgoStars.exe";
                    } else if (File.Exists(I4Framework.Prop.AppRootPath + "MCTrader.exe")) {
                        link.Target = I4Framework.Prop.AppRootPath + "MCTrader.exe";
                    } else if (File.Exists(I4Framework.Prop.AppRootPath + "JALRELOR.exe")) {
                        link.Target = I4Framework.Prop.AppRootPath + "JALRELOR.exe";
                    } else {
                        link.Target = I4Framework.Prop.AppRootPath + "AppManager.exe";
                    }
                    if (link.Target.Contains("MCTrader.exe") && File.Exists(I4Framework.Prop.AppRootPath + "Launcher.exe")) {
                        link.Target = I4Framework.Prop.AppRootPath + "Launcher.exe";
                    }
                    if (link.Target.Contains("JALRELOR.exe") && File.Exists(I4Framework.Prop.AppRootPath + "Launcher.exe")) {
                        link.Target = I4Framework.Prop.AppRootPath + "Launcher.exe";
                    }
                    // The icon always comes from the zh-CHT dictionary folder, whatever the
                    // current culture, with ShortCut.AppLogo as the file name when set. It is
                    // stored with forward slashes, and existing links are compared against that
                    // form.
                    string iconPath = I4Framework.Prop.AppRootPath + "zh-CHT\\Dictionaries\\Images\\AppLogo.ico";
                    string shortcutLogo = I4Framework.Func.GetAppCommonProperty("ShortCut.AppLogo", "").ToString();
                    if (shortcutLogo != "") {
                        iconPath = I4Framework.Prop.AppRootPath + "zh-CHT\\Dictionaries\\Images\\" + shortcutLogo;
                    }
                    if (File.Exists(iconPath)) {
                        link.IconPath = iconPath.Replace('\\', '/');
                    }
                    // The first line of AppLayout_layout1.txt is used whole, so "Chart,10,20"
                    // gives the arguments "run Chart,10,20". DoUpdate, by contrast, keeps only the
                    // first field of each line.
                    string layoutFile = I4Framework.Prop.AppRootPath + "AppLayout_layout1.txt";
                    if (File.Exists(layoutFile)) {
                        StreamReader sr = new StreamReader(layoutFile);
                        string firstLine = sr.ReadLine();
                        sr.Close();
                        if (firstLine.Trim() != "") {
                            link.Arguments = "run " + firstLine;
                        }
                    }
                    // Every mismatching shortcut is deleted, but a match on either desktop
                    // prevents a new one from being created. WorkingDirectory and display mode are
                    // not part of the comparison.
                    bool linkExists = false;
                    foreach (string existing in commonLinks) {
                        ShellLink oldLink = new ShellLink(existing);
                        string oldTarget = oldLink.Target;
                        string oldArguments = oldLink.Arguments;
                        string oldIconPath = oldLink.IconPath;
                        if (oldTarget == link.Target && oldArguments == link.Arguments && oldIconPath == link.IconPath) {
                            linkExists = true;
                        } else {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CreateAPPMShortCut] delete old shorcut " + linkName });
                            File.Delete(existing);
                        }
                    }
                    foreach (string existing in userLinks) {
                        ShellLink oldLink = new ShellLink(existing);
                        string oldTarget = oldLink.Target;
                        string oldArguments = oldLink.Arguments;
                        string oldIconPath = oldLink.IconPath;
                        if (oldTarget == link.Target && oldArguments == link.Arguments && oldIconPath == link.IconPath) {
                            linkExists = true;
                        } else {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CreateAPPMShortCut] delete old shorcut " + linkName });
                            File.Delete(existing);
                        }
                    }
                    if (!linkExists) {
                        // Working folder and display mode are set only on a shortcut that is about
                        // to be saved.
                        link.WorkingDirectory = I4Framework.Prop.AppRootPath;
                        link.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CreateAPPMShortCut] linkFile=" + linkFile });
                        link.Save(linkFile);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CreateAPPMShortCut] create new shortcut " + linkName });
                    }
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// For each of the three alternative executables that exists without its own .exe.config,
        /// copies AppManager.exe.config under that name. An existing config is never replaced,
        /// because the exists check guards each File.Copy.
        /// </summary>
        private void AdditionalProcess() {
            try {
                if (File.Exists(I4Framework.Prop.AppRootPath + "AlgoStars.exe") && !File.Exists(I4Framework.Prop.AppRootPath + "AlgoStars.exe.config") && File.Exists(I4Framework.Prop.AppRootPath + "AppManager.exe.config")) {
                    File.Copy(I4Framework.Prop.AppRootPath + "AppManager.exe.config", I4Framework.Prop.AppRootPath + "AlgoStars.exe.config");
                }
                if (File.Exists(I4Framework.Prop.AppRootPath + "MCTrader.exe") && !File.Exists(I4Framework.Prop.AppRootPath + "MCTrader.exe.config") && File.Exists(I4Framework.Prop.AppRootPath + "AppManager.exe.config")) {
                    File.Copy(I4Framework.Prop.AppRootPath + "AppManager.exe.config", I4Framework.Prop.AppRootPath + "MCTrader.exe.config");
                }
                if (File.Exists(I4Framework.Prop.AppRootPath + "JALRELOR.exe") && !File.Exists(I4Framework.Prop.AppRootPath + "JALRELOR.exe.config") && File.Exists(I4Framework.Prop.AppRootPath + "AppManager.exe.config")) {
                    File.Copy(I4Framework.Prop.AppRootPath + "AppManager.exe.config", I4Framework.Prop.AppRootPath + "JALRELOR.exe.config");
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Archives rootDir + directory with the SevenZip compressor at fast level, and does
        /// nothing when the folder is missing. Without outFileName the archive is rootDir +
        /// directory + ".bak.zip"; otherwise outFileName is taken relative to rootDir. Any existing
        /// archive with that name is deleted first.
        /// </summary>
        private void ZipBakFile(string directory, string searchPattern = "", string outFileName = "") {
            try {
                if (!Directory.Exists(rootDir + directory)) {
                    return;
                }
                if (outFileName == "") {
                    outFileName = rootDir + directory + ".bak.zip";
                } else {
                    outFileName = rootDir + outFileName;
                }
                if (File.Exists(outFileName)) {
                    File.Delete(outFileName);
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "ZipBakFile " + outFileName + "....start" });
                SevenZipCompressor compressor = new SevenZipCompressor();
                compressor.CompressionLevel = CompressionLevel.Fast;
                DirectoryInfo dirInfo = new DirectoryInfo(rootDir + directory);
                // When the folder holds no file at any depth, nothing is written, and no archive
                // exists afterwards.
                if (dirInfo.GetFiles("*", SearchOption.AllDirectories).Length != 0) {
                    // With a pattern, only matching files at every depth are added and empty
                    // folders are left out. Without one, the whole folder is compressed.
                    if (searchPattern != "") {
                        compressor.IncludeEmptyDirectories = false;
                        compressor.CompressDirectory(rootDir + directory, outFileName, searchPattern, true);
                    } else {
                        compressor.CompressDirectory(rootDir + directory, outFileName);
                    }
                } else {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "fInfos length = 0" });
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "ZipBakFile " + outFileName + "....end" });
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Unpacks a backup archive into rootDir + directory through UnZip, so 7z.exe overwrites
        /// existing files. The default archive is rootDir + directory + ".bak.zip". Callers delete
        /// the archive only when this returns true.
        /// </summary>
        private bool RestoreBakZipFile(string directory, string zipFileName = "") {
            if (zipFileName == "") {
                zipFileName = rootDir + directory + ".bak.zip";
            }
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "RestoreBakZipFile " + zipFileName + " to " + rootDir + directory });
            bool result = UnZip(zipFileName, rootDir + directory, encoding);
            if (!result) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "RestoreBakZipFile " + directory + " 回復失敗!!!!" });
            }
            return result;
        }

        /// <summary>
        /// Copies source's files into destDirectory, creating it if needed, and recurses into
        /// subfolders when recursive is true. Each file advances the counter, filtered ones
        /// included, so Current ends at the Total counted with AllDirectories. For example 3
        /// top-level files and 2 in a subfolder give 5 of 5. Failures never stop the copy; they
        /// clear copyFileFlag.
        /// </summary>
        public void CopyTo(DirectoryInfo source, string destDirectory, bool recursive, bool enableFilter = true) {
            try {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[CopyTo] " + source + " --> " + destDirectory });
                DirectoryInfo target = new DirectoryInfo(destDirectory);
                if (!target.Exists) {
                    target.Create();
                }
                foreach (FileInfo file in source.GetFiles()) {
                    try {
                        current_file_count++;
                        myClass.Current = current_file_count;
                        if (enableFilter) {
                            // With filtering on, Thumbs.db and any file whose name contains
                            // ".exe.config" are skipped, so installed configs keep their local
                            // content. Other existing files are overwritten.
                            if (file.Name != "Thumbs.db" && !file.Name.Contains(".exe.config")) {
                                file.CopyTo(target.FullName + "\\" + file.Name, true);
                            }
                        } else {
                            file.CopyTo(target.FullName + "\\" + file.Name, true);
                        }
                    } catch (Exception ex) {
                        // A copy failure for one of these listed names is logged but does not mark
                        // the stage failed. A failure for any other file sets copyFileFlag to 0.
                        if (file.Name != "WPFToolkit.Extended.dll" && file.Name != "SevenZipSharp.dll" && file.Name != "WebModules.dll" && file.Name != "Microsoft.Windows.Shell.dll" && file.Name != "MouseKeyboardActivityMonitor.dll" && file.Name != "pdf.dll" && file.Name != "verpatch.exe") {
                            copyFileFlag = 0;
                        }
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
                // With recursive false, only the top-level files are copied.
                if (!recursive) {
                    return;
                }
                foreach (DirectoryInfo subDir in source.GetDirectories()) {
                    try {
                        // DirectoryInfo.FullName has no trailing separator except at a drive root,
                        // so the second branch normally applies and inserts a backslash. For
                        // example "C:\App" and "Sub" give "C:\App\Sub". Both branches recurse with
                        // recursive set to true.
                        if (target.FullName.EndsWith("\\") || subDir.Name.StartsWith("\\")) {
                            CopyTo(subDir, target.FullName + subDir.Name, true, enableFilter);
                        } else {
                            CopyTo(subDir, target.FullName + "\\" + subDir.Name, recursive, enableFilter);
                        }
                    } catch (Exception ex) {
                        copyFileFlag = 0;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            } catch (Exception ex) {
                copyFileFlag = 0;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Kills processes that belong to the installation and waits for each to exit. The mode
        /// depends on name. "Apps" matches executables under root\AppFiles. "AppManager" matches
        /// four process-name prefixes with an executable under the root. "TCore" matches
        /// executables under root\TCoreRelease. Any other name is used as a process-name prefix
        /// with an executable under the root. Returns true whenever it finishes.
        /// </summary>
        private bool KillProcess(string name) {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[KillProcess] name=" + name });
            // WMI supplies each process's executable path, which is joined to the Process object
            // by id. WMI reports ProcessId as an unsigned 32-bit value, hence the double cast. A
            // process that exists in only one of the two snapshots has no join partner and is not
            // considered.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process")) {
                using (ManagementObjectCollection results = searcher.Get()) {
                    var processes = Process.GetProcesses().Join(
                        results.Cast<ManagementObject>(),
                        p => p.Id,
                        mo => (int)(uint)mo["ProcessId"],
                        (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] });
                    foreach (var item in processes) {
                        // Processes whose path WMI cannot read have a null Path, so StartsWith
                        // throws. The empty catch skips them, together with any kill that is
                        // refused.
                        try {
                            if (name == "Apps") {
                                if (item.Path.StartsWith(I4Framework.Prop.AppRootPath + "AppFiles")) {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[KillProcess] " + item.Path });
                                    item.Process.Kill();
                                    // Waits until the process has ended, so its file handles are
                                    // released before the stage copies over its files.
                                    item.Process.WaitForExit();
                                }
                            } else if (name == "AppManager") {
                                if ((item.Process.ProcessName.StartsWith("AppManager") || item.Process.ProcessName.StartsWith("AlgoStars") || item.Process.ProcessName.StartsWith("MCTrader") || item.Process.ProcessName.StartsWith("Launcher")) && item.Path.StartsWith(I4Framework.Prop.AppRootPath)) {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[KillProcess] " + item.Path });
                                    item.Process.Kill();
                                    item.Process.WaitForExit();
                                }
                            } else if (name == "TCore") {
                                if (item.Path.StartsWith(I4Framework.Prop.AppRootPath + "TCoreRelease")) {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[KillProcess] " + item.Path });
                                    item.Process.Kill();
                                    item.Process.WaitForExit();
                                }
                            } else if (item.Process.ProcessName.StartsWith(name) && item.Path.StartsWith(I4Framework.Prop.AppRootPath)) {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[KillProcess] " + item.Path });
                                item.Process.Kill();
                                item.Process.WaitForExit();
                            }
                        } catch (Exception) {
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Extracts zipFilePath into destinationPath with 7z.exe from
        /// UpdateAppManager\Components\7z, creating the destination first. Returns false for an
        /// empty path, a missing 7z.exe, a failure to start the process, or any non-blank
        /// standard-error output. Returns true otherwise.
        /// </summary>
        private bool UnZip(string zipFilePath, string destinationPath, Encoding encoding) {
            error_flag = 0;
            if (zipFilePath == string.Empty) {
                return false;
            }
            try {
                string outputDir = destinationPath;
                if (!Directory.Exists(outputDir)) {
                    Directory.CreateDirectory(outputDir);
                }
                try {
                    string sevenZipExe = I4Framework.Prop.AppRootPath + "UpdateAppManager\\Components\\7z\\7z.exe";
                    if (File.Exists(sevenZipExe)) {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "UnZip by 7z.exe" });
                        // Progress switches to a 0 to 100 scale for the extraction. The stages
                        // later reset Total to the file count before copying.
                        myClass.Total = 100d;
                        Process process7z = new Process();
                        process7z.StartInfo.FileName = sevenZipExe;
                        // "x" extracts with full paths. -o sets the output folder, written with no
                        // space after it. -y answers yes to every prompt, so existing files are
                        // overwritten. -bsp1 sends progress to standard output for the handler
                        // below.
                        process7z.StartInfo.Arguments = "x \"" + zipFilePath + "\" -o\"" + outputDir + "\" -y -bsp1";
                        process7z.StartInfo.UseShellExecute = false;
                        process7z.StartInfo.RedirectStandardOutput = true;
                        process7z.StartInfo.RedirectStandardError = true;
                        process7z.StartInfo.CreateNoWindow = true;
                        process7z.OutputDataReceived += new DataReceivedEventHandler(process7z_OutputDataReceived);
                        process7z.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);
                        process7z.Start();
                        // Both streams are read asynchronously through the handlers, while
                        // WaitForExit blocks the worker thread until 7z.exe exits.
                        process7z.BeginOutputReadLine();
                        process7z.BeginErrorReadLine();
                        process7z.WaitForExit();
                        myClass.Current = 100d;
                        Thread.Sleep(300);
                    } else {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "解壓縮失敗 7z.exe 不存在" });
                        return false;
                    }
                } catch (Exception ex) {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { "解壓縮失敗" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace });
                    return false;
                }
                // The result depends on error_flag, which only the standard-error handler sets.
                if (error_flag == 1) {
                    return false;
                }
                return true;
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return false;
            }
        }

        /// <summary>
        /// Any non-blank line on standard error marks the extraction as failed. A null line, which
        /// ends the stream, and blank lines do not.
        /// </summary>
        private void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
            try {
                Trace.WriteLine("[process7z_ErrorDataReceived] " + e.Data);
                if (e.Data != null && e.Data.Trim().Length > 0) {
                    error_flag = 1;
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Progress lines carry a percentage. The text before the first '%' is parsed, so " 45% 12
        /// - file.dll" sets Current to 45. Lines whose prefix is not a number leave Current
        /// unchanged.
        /// </summary>
        private void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e) {
            try {
                if (e.Data != null && e.Data.Length > 0 && e.Data.IndexOf("%") >= 0) {
                    string[] parts = e.Data.Split(new char[] { '%' });
                    double percent = 0d;
                    if (double.TryParse(parts[0], out percent)) {
                        myClass.Current = percent;
                    }
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes a folder depth-first. Attributes are reset to Normal first so read-only files
        /// can be removed. Each failure is logged and skipped. The final non-recursive
        /// Directory.Delete works only when everything inside was removed; otherwise the remaining
        /// content stays in place.
        /// </summary>
        private void DeleteDirectory(string target_dir) {
            try {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);
                foreach (string file in files) {
                    try {
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    } catch (Exception ex) {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
                foreach (string dir in dirs) {
                    try {
                        DeleteDirectory(dir);
                    } catch (Exception ex) {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
                try {
                    Directory.Delete(target_dir, false);
                } catch (Exception ex) {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes the top-level files of target_dir except those whose exact names are in
        /// exclude_files, and leaves subfolders alone. Attributes are reset on every file, excluded
        /// ones too, because the reset comes before the check.
        /// </summary>
        private void ClearTCoreDirectory(string target_dir, List<string> exclude_files) {
            try {
                string[] files = Directory.GetFiles(target_dir);
                foreach (string file in files) {
                    try {
                        File.SetAttributes(file, FileAttributes.Normal);
                        FileInfo info = new FileInfo(file);
                        if (exclude_files.Contains(info.Name)) {
                            continue;
                        }
                        File.Delete(file);
                    } catch (Exception ex) {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            } catch (Exception ex) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes every top-level file in path whose full path contains filename, ignoring case
        /// and whatever the extension. For example "Pkg" removes both "Pkg.2.0.zip" and
        /// "Pkg.Files.1.3.zip". Nothing is caught here, so a failure goes to the calling stage's
        /// catch.
        /// </summary>
        private void DeleteZipFile(string path, string filename) {
            foreach (string file in Directory.GetFiles(path)) {
                if (file.ToUpper().Contains(filename.ToUpper())) {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Writes one key in one section of an INI file. An exception clears copyFileFlag, which
        /// makes UpdateTCore roll back, and shows a message box.
        /// </summary>
        private static void WriteINISetting(string iniFilePath, string section, string key, string value) {
            try {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, new string[] { iniFilePath + " set " + key + " = " + value });
                WritePrivateProfileString(section, key, value, iniFilePath);
            } catch (Exception) {
                copyFileFlag = 0;
                MessageBox.Show("Update TCore SystemSettings.ini error!!");
            }
        }

        /// <summary>
        /// Binding source for the control. Every setter stores its value and raises PropertyChanged
        /// with its own property name, even when the value did not change. The setters are called
        /// from the worker thread, and WPF bindings on plain properties accept change notifications
        /// raised from another thread.
        /// </summary>
        public class MyClass : INotifyPropertyChanged {
            private double current;
            private double total;
            private string name;
            private string version;
            private string message;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Does nothing when no handler is attached.
            /// </summary>
            protected void Notify(string propertyName) {
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Progress position. During extraction it runs from 0 to 100; during copying it counts
            /// files up to Total.
            /// </summary>
            public double Current {
                get { return current; }
                set {
                    current = value;
                    Notify("Current");
                }
            }

            /// <summary>
            /// Progress maximum: 100 while 7z.exe extracts, and the unpacked file count while
            /// CopyTo runs.
            /// </summary>
            public double Total {
                get { return total; }
                set {
                    total = value;
                    Notify("Total");
                }
            }

            /// <summary>
            /// Name of the package being applied. It is cleared when the failure panel is shown.
            /// </summary>
            public string Name {
                get { return name; }
                set {
                    name = value;
                    Notify("Name");
                }
            }

            /// <summary>
            /// New version of the package being applied, taken from update.xml.
            /// </summary>
            public string Version {
                get { return version; }
                set {
                    version = value;
                    Notify("Version");
                }
            }

            /// <summary>
            /// Status text. Callers turn literal "\n" in resource strings into line breaks before
            /// assigning it.
            /// </summary>
            public string Message {
                get { return message; }
                set {
                    message = value;
                    Notify("Message");
                }
            }
        }
    }
}
