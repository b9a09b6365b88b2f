/*
 * Builds an error-report package for a chosen app and uploads it to the server from a modal
 * window. The constructor embeds an ErrorReport control and decides whether its app combo box can
 * be changed. Pressing OK reads the selected item's comma-separated tag on the UI thread. A worker
 * thread then writes a summary text, file and process listings, and copies logs, user data and an
 * optional attachment into Logs\ReportFiles, packs that folder into a .7z and deletes it. A second
 * thread posts the summary .txt and then the .7z as multipart uploads; only the archive upload
 * shows the result dialog, which can resend or close. The loading window, m_appid and the upload
 * result fields are shared between these threads, and all UI work goes through the Dispatcher.
 */
using System;
using System.IO;
using System.Management;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using APPManager;

using I4Framework;
using I4Framework.Define;
using I4Framework.Serializable;
using APPManager.Download;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// DialogWindow_ErrorReport.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow_ErrorReport : Window
    {
        /// <summary>
        /// Set by the worker thread from the first tag column; it names the report files and is
        /// sent as the APPID query parameter by UploadFile, including on resends.
        /// </summary>
        private string m_appid = "";
        /// <summary>
        /// Progress window opened on OK and kept open across the packing and the uploads; every
        /// path that ends a submit closes it and sets it to null, which UploadFile checks before
        /// closing it or opening a new one for a resend.
        /// </summary>
        private DialogWindow loading_win;
        ErrorReport errorReport;
        /// <summary>
        /// Set to true before each upload batch and each resend, and set to false by any failed
        /// upload; it picks the text of the final dialog and whether the window closes with
        /// DialogResult true or is re-enabled.
        /// </summary>
        bool upload_result_ok = true;
        /// <summary>
        /// Failure text of the most recent failed upload, shown in place of the server reply when
        /// upload_result_ok is false.
        /// </summary>
        string upload_error_msg = "";
        /// <summary>
        /// Copied from the ErrorReport control when OK is pressed; both GenerateErrorReport and the
        /// packing step read it from here.
        /// </summary>
        string attach_file = "";
        private List<FileInfo> files = new List<FileInfo>(); 
        /// <summary>
        /// FullDirList appends every subdirectory it meets to this list, skipped ones included, and
        /// the shown code never clears it.
        /// </summary>
        private List<DirectoryInfo> folders = new List<DirectoryInfo>();  
        /// <summary>
        /// type 0 hides the info panel and lets the user pick the app; type 1 shows the panel and
        /// locks the combo box to the app preselected from appid. Any other value leaves both at
        /// their XAML defaults.
        /// </summary>
        public DialogWindow_ErrorReport(int type, string appid="", string msg="")
        {
            InitializeComponent();
            if (type == 0)
            {
                info_stackPanel.Visibility = Visibility.Collapsed;
            }
            else if (type == 1)
            {
                info_stackPanel.Visibility = Visibility.Visible;
            }
            btn_ok.Click              += new RoutedEventHandler(btn_ok_Click);
            btn_no.Click              += new RoutedEventHandler(btn_no_Click);
            text_click.MouseLeftButtonUp += new MouseButtonEventHandler(text_click_MouseLeftButtonUp);
            // The report control is placed in column 0, row 1 of the window grid before it is
            // added to it.
            if (errorReport == null)
            {
                errorReport = new ErrorReport(appid, msg);
                Grid.SetColumn(errorReport, 0);
                Grid.SetRow(errorReport, 1);
            }
            if (type == 0)
            { 
                errorReport.combobox_app.IsEnabled = true;
            }
            else if(type == 1)
            { 
                errorReport.combobox_app.IsEnabled = false;
            }            
            this.grid.Children.Add(errorReport);
            this.Loaded += new RoutedEventHandler(DialogWindow_ErrorReport_Loaded);
            // Only the dark theme makes the border brush follow window activation; other themes
            // keep the XAML brush.
            if (MainContent.AppExtendedResources == "Dark")
            {
                Activated += new EventHandler(DialogWindow_ErrorReport_Activated);
                Deactivated += new EventHandler(DialogWindow_ErrorReport_Deactivated);
            }
            // Other themes get the alternate title style unless the configured system name starts
            // with the given prefix.
            if (MainContent.AppExtendedResources != "Dark" && !Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO"))
            {
                PART_Title.Style = Func.GetResource("DialogWindowGrid_2", null) as Style;
            }
        }

        private void DialogWindow_ErrorReport_Deactivated(object sender, EventArgs e)
        {
            this.border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush", null) as SolidColorBrush;
        }

        private void DialogWindow_ErrorReport_Activated(object sender, EventArgs e)
        {
            this.border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush", null) as SolidColorBrush;
        }

        private void text_click_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the core log folder in the shell, which happens only when it exists; otherwise
            // the click does nothing.
            string log_path = Prop.AppRootPath + "TCoreRelease\\Logs";
            if (Directory.Exists(log_path))
            {
                System.Diagnostics.Process.Start(log_path);
            }
        }

        void DialogWindow_ErrorReport_Loaded(object sender, RoutedEventArgs e)
        {
            // Grays the main window while this dialog is up; the No button and a successful upload
            // undo it.
            MainContent.GrayWindow(true); 
        }
        void btn_no_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and returns false to the caller of
            // ShowDialog.
            this.DialogResult = false;
            MainContent.GrayWindow(false); 
        }
        /// <summary>
        /// Collects and submits the report. Validation and the reading of controls happen here on
        /// the UI thread, and the slow file and upload work happens on worker threads.
        /// </summary>
        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copied on the UI thread, since the worker threads later read attach_file but
                // must not touch WPF controls.
                attach_file = errorReport.attach_file_path;
                // Clears leftovers of an earlier submit first, so the package holds only files
                // from this run.
                if (Directory.Exists(Prop.AppRootPath + "Logs\\ReportFiles\\") == true)
                {
                    MainContent.DeleteDirectory(Prop.AppRootPath + "Logs\\ReportFiles\\", this);
                }
                // Index -1 (nothing selected) and index 0 are both rejected silently; the window
                // stays enabled and no loading window is shown.
                if (errorReport.combobox_app.SelectedIndex == -1 || errorReport.combobox_app.SelectedIndex == 0)
                {
                    return;
                }
                // The tag and description are read before the worker starts, because WPF controls
                // may only be accessed from their own thread.
                string tab = (errorReport.combobox_app.SelectedItem as ComboBoxItem).Tag.ToString();
                string description = errorReport.text_description.Text;
                // Disabling the window blocks a second submit while work runs; each failure path
                // and a failed upload enable it again.
                this.IsEnabled = false;
                loading_win = new DialogWindow(15, true, "", "", true);
                // If assigning the owner throws, the exception is ignored and the loading window
                // is shown without an owner.
                try
                {
                    loading_win.Owner = this;
                }
                catch (Exception ex)
                {
                }
                loading_win.Show();
                loading_win.Activate();

                // Collecting and packing run off the UI thread to keep the loading window
                // responsive; the dialogs of the error paths below are shown on the UI thread.
                Thread thread = new Thread(new ThreadStart(delegate()
                {
                    try
                    {
             
                        // The tag holds appid, a name and a report flag separated by commas. For
                        // example "Foo,Bar,1" gives m_appid "Foo", app_createby "Bar" and
                        // canReport "1". A tag with fewer than three parts throws, and the catch
                        // below shows the failure dialog.
                        string[] cols   = tab.Split(',');
                        m_appid         = cols[0];
                        string app_createby = cols[1];
                        string canReport = cols[2];
                        Property<string, string> appinfo = null;
                        // The manager itself is matched case-insensitively and needs no
                        // AppInfo.xml. Any other app must have a readable AppInfo map; if it does
                        // not, the failure dialog is shown and the worker returns before anything
                        // is written.
                        if (m_appid.ToLower() != "appmanager")
                        {
                            appinfo = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + m_appid + "\\AppInfo.xml", this, true);
                            if (appinfo == null)
                            {
                                this.Dispatcher.Invoke(new Action(() => {
                                DialogWindow win_msg = new DialogWindow(14, true, "", "", true);
                                win_msg.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                                try
                                {
                                    win_msg.Owner = this;
                                }
                                catch (Exception ex)
                                {
                                    win_msg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    win_msg.ShowInTaskbar = true;
                                    win_msg.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                }
                                win_msg.ShowDialog();
                                loading_win.Close();
                                loading_win = null;
                                this.IsEnabled = true;
                                }));
                                return;                                
                            }    
                        }
                        // The second tag column is passed as the app name, and that is what
                        // selects the update.xml version lookup inside GenerateErrorReport. An
                        // empty return means the summary could not be written.
                        string path = GenerateErrorReport(cols[1], cols[0], description);
                        // A flag of "0" skips the listing of the app's own folder; any other value
                        // writes FilesList_<appid>.txt.
                        if (canReport != "0")
                        {
                            List<string> todoList = new List<string>();
                            DirectoryInfo dir = new DirectoryInfo(Prop.AppRootPath + "AppFiles\\" + m_appid);
                            FullDirList(dir, 0, todoList);
                            string list_path = GenerateFileList(todoList, m_appid);                    
                        }
                      
                        // The process list is always written. Its copy in Logs is later picked up
                        // by the Logs copy step.
                        string list_path2 = GenerateProcessList();

                        #region tcore log output 
                        // Copies core log files whose names contain a date in yyyyMMdd form for
                        // today or one of the four days before (i runs from 0 to 4). Files without
                        // a date in their name are left out.
                        if (Directory.Exists(Prop.AppRootPath + "TCoreRelease\\Logs") == true)
                        {
                            DirectoryInfo tcoreLogsDir = new DirectoryInfo(Prop.AppRootPath + "TCoreRelease\\Logs");
                            FileInfo[] logFiles = tcoreLogsDir.GetFiles();

                            foreach (FileInfo fl in logFiles)
                            {
                                DateTime dtNow = System.DateTime.Now;
                                for (int i = 0; i < 5; i++)
                                {
                                    string strDtFormat = dtNow.AddDays(-i).ToString("yyyyMMdd");
                                    if (fl.Name.Contains(strDtFormat))
                                    {
                                        if (!Directory.Exists(Prop.AppRootPath + "Logs\\ReportFiles\\TCore\\"))
                                            Directory.CreateDirectory(Prop.AppRootPath + "Logs\\ReportFiles\\TCore\\");
                                        File.Copy(fl.FullName, Prop.AppRootPath + "Logs\\ReportFiles\\TCore\\" + fl.Name);
                                    }
                                }
                            }
                        }
                        #endregion
                        // Lists the whole root tree except the folders that FullDirList skips,
                        // into FilesList_APPManager.txt.
                        List<string> todoList3 = new List<string>();
                        DirectoryInfo dir3 = new DirectoryInfo(Prop.AppRootPath);
                        FullDirList(dir3, 0, todoList3); 
                        string list_path3 = GenerateFileList(todoList3, "APPManager");
                                      
                        // A non-empty path means the summary was written; otherwise the else
                        // branch shows the failure dialog and nothing is packed or uploaded.
                        if (path != "")
                        {
                            if (File.Exists(attach_file))
                            {
                                FileInfo fi = new FileInfo(attach_file);
                                // 3145728 bytes is 3 × 1024 × 1024, i.e. 3 MiB. A larger
                                // attachment is still named with its size in the summary but is
                                // not copied.
                                if (fi.Length <= 3145728)
                                {
                                    File.Copy(fi.FullName, Prop.AppRootPath + "Logs\\ReportFiles\\" + fi.Name);
                                }
                            }

                            // FEEDBACKPATH names a folder and FEEDBACKFILE names a file, both
                            // relative to AppFiles\<appid>\<APPDIR>. Either one alone triggers its
                            // copy; appinfo is non-null whenever either is set.
                            string ext_path = "";
                            string ext_filename = "";
                            if (appinfo != null)
                            {
                                if (appinfo.ContainsKey("FEEDBACKPATH"))
                                    ext_path = appinfo["FEEDBACKPATH"];
                                if (appinfo.ContainsKey("FEEDBACKFILE"))
                                    ext_filename = appinfo["FEEDBACKFILE"];
                            }
                            if (ext_filename != "" || ext_path != "")
                            {
                                string appdir = appinfo["APPDIR"];
                                if (ext_path != "")
                                {
                                    ext_path = Prop.AppRootPath + "AppFiles\\" + m_appid + "\\" + appdir + "\\" + ext_path;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FEEDBACKPATH=" + ext_path);
                                    if (Directory.Exists(ext_path))
                                    {
                                        DirectoryInfo dirInfo = new DirectoryInfo(ext_path);
                                        // The feedback folder keeps its own name inside
                                        // ReportFiles, and CopyTo applies its size and CEF_Cache
                                        // filters to it.
                                        CopyTo(new DirectoryInfo(ext_path), Prop.AppRootPath + "\\Logs\\ReportFiles\\" + dirInfo.Name, true);
                                    }
                                }
                                if (ext_filename != "")
                                {
                                    ext_filename = Prop.AppRootPath + "AppFiles\\" + m_appid + "\\" + appdir + "\\" + ext_filename;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FEEDBACKFILE=" + ext_filename);
                                    if (File.Exists(ext_filename))
                                    {
                                        FileInfo fileInfo = new FileInfo(ext_filename);
                                        File.Copy(ext_filename, Prop.AppRootPath + "Logs\\ReportFiles\\" + fileInfo.Name);
                                    }
                                }
                            }

                            // Copies the Users tree recursively, with CopyTo's filters; a missing
                            // Users folder is skipped silently.
                            CopyTo(new DirectoryInfo(Prop.AppRootPath + "Users"), Prop.AppRootPath + "Logs\\ReportFiles\\Users", true);

                            // Only the top-level files of Logs are copied, such as the summary and
                            // ProcessList copies written there earlier in this run; its subfolders
                            // are not copied.
                            string[] filePaths = Directory.GetFiles(Prop.AppRootPath + "Logs");
                            if (!Directory.Exists(Prop.AppRootPath + "Logs\\ReportFiles\\Logs"))
                            {
                                Directory.CreateDirectory(Prop.AppRootPath + "Logs\\ReportFiles\\Logs");
                            }
                            for (int i = 0; i < filePaths.Length; i++)
                            {
                                FileInfo fileInfo = new FileInfo(filePaths[i]);
                                File.Copy(filePaths[i], Prop.AppRootPath + "Logs\\ReportFiles\\Logs\\" +fileInfo.Name);
                            }                            
                            // The app's Release\Logs tree is merged into the same Logs folder with
                            // overwrite, so a file with the same name replaces the one copied from
                            // the root Logs.
                            CopyTo(new DirectoryInfo(Prop.AppRootPath + "AppFiles\\" + m_appid + "\\Release\\Logs"), 
                                   Prop.AppRootPath + "Logs\\ReportFiles\\Logs", true);

                            string zip_source = Prop.AppRootPath + "Logs\\ReportFiles";
                            string zip_destdir = Prop.AppRootPath + "Logs";
                            // The base name is <TCSystemName>_<login_id>_<appid>, with _SIM_ in
                            // place of the first underscore in SIM sessions. It matches the
                            // summary's name, so the .txt and the .7z share one base name.
                            string zip_filename_only = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + m_appid;
                            if (MainContent.SessionType=="SIM")
                            {
                                zip_filename_only = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_SIM_"+MainContent.login_id + "_"+m_appid;
                            }
                            // The archive is then expected at Logs\<base name>.7z, the path that
                            // zipFile rebuilds below.
                            Common.PackFiles(zip_source, zip_destdir, zip_filename_only);//package files
                            MainContent.DeleteDirectory(zip_source, this);//刪除 source目錄
                            
                            // This is the copy of the summary that GenerateErrorReport left in
                            // Logs; the copy in ReportFiles was just deleted along with its
                            // folder.
                            string txtFile = zip_destdir + "\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + m_appid + ".txt";
                            if (MainContent.SessionType == "SIM")
                            {
                                txtFile = zip_destdir + "\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_SIM_" + MainContent.login_id + "_" + m_appid + ".txt";
                            }
                            string zipFile = zip_destdir + "\\" + zip_filename_only + ".7z";
                            // Reading Length throws if packing produced no archive; the outer
                            // catch then logs it and shows the failure dialog.
                            FileInfo zipFileInfo = new FileInfo(zipFile);

                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "start upload log file (size=" + (zipFileInfo.Length / 1024f) + "KB) "+ zipFile);
                            // Uploads run on a further thread, so this worker ends at once while
                            // the loading window stays open. The .txt is sent first without a
                            // dialog, then the .7z with showMsg true, which shows the single
                            // result dialog.
                            Thread upload_thread = new Thread(new ThreadStart(delegate()
                            {
                                string sss = MainContent.ServerURL + "ReceiveFile";
                                upload_result_ok = true; 
                                UploadFile(sss, txtFile);
                                UploadFile(sss, zipFile, true);
                            }));
                            // The upload thread runs in the multithreaded apartment.
                            upload_thread.SetApartmentState(System.Threading.ApartmentState.MTA);
                            upload_thread.Start();
                                                    
                        }
                        else
                        {
                            // Reached when the summary could not be written: the failure dialog,
                            // then the loading window is closed and the window re-enabled, all on
                            // the UI thread.
                            this.Dispatcher.Invoke(new Action(() => {
                            DialogWindow win = new DialogWindow(14, true, "", "", true);
                            win.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                            try
                            {
                                win.Owner = this;
                            }
                            catch (Exception ex)
                            {
                                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                                win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            win.ShowDialog();
                            loading_win.Close();
                            loading_win = null;
                            this.IsEnabled = true;
                            }));
                        }
                    }
                    catch(Exception ex)
                    {
                        // Any exception in collecting or packing lands here. It is logged, and the
                        // same failure dialog and cleanup run on the UI thread.
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        this.Dispatcher.Invoke(new Action(() => {
                        DialogWindow win = new DialogWindow(14, true, "", "", true);
                        win.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                        try
                        {
                            win.Owner = this;
                        }
                        catch (Exception ex2)
                        {
                            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            win.ShowInTaskbar = true;
                            win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                        }
                        win.ShowDialog();
                        loading_win.Close();
                        loading_win = null;
                        this.IsEnabled = true;
                        }));
                    }
                }));
                thread.Start();
            }
            catch(Exception ex)
            {
                // Catches exceptions raised on the UI thread before the worker starts, such as a
                // combo box item without a tag.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                DialogWindow win = new DialogWindow(14, true, "", "", true);
                win.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                try
                {
                    win.Owner = this;
                }
                catch (Exception ex2)
                {
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }
                win.ShowDialog();
                loading_win.Close();
                loading_win = null;
                this.IsEnabled = true;
            }
        }
       
        /// <summary>
        /// Joins the running processes with WMI Win32_Process rows on process id and writes one
        /// executable path per line. WMI reports ProcessId as uint, so it is cast to int to match
        /// Process.Id. A null path, for example where WMI cannot read it, is written as an empty
        /// line. The caller must already have created ReportFiles.
        /// </summary>
        string GenerateProcessList()
        {
            string path = Prop.AppRootPath + "Logs\\ReportFiles\\ProcessList.txt";
            StreamWriter sw = new StreamWriter(path);  

            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
            using (ManagementObjectCollection moc = mos.Get())
            {
                var processes =  Process.GetProcesses().Join(moc.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"],
                                                             (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] });

                foreach (var x in processes)
                {
                    try
                    {
                        sw.WriteLine(x.Path);
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }

            sw.Close();

            // File.Copy does not overwrite, so an earlier Logs\ProcessList.txt is deleted first.
            // The returned path is the one in ReportFiles.
            string mainPath = Prop.AppRootPath + "Logs\\ProcessList.txt";
            if (File.Exists(mainPath))
                File.Delete(mainPath);
            File.Copy(path, Prop.AppRootPath + "Logs\\ProcessList.txt");

            return path;
        }
     
        /// <summary>
        /// Writes the summary as one "[TAG] value" line per item, then the free-text description,
        /// and leaves a copy of the same file in Logs. Any exception is logged and gives "", which
        /// the caller treats as failure.
        /// </summary>
        string GenerateErrorReport(string appname, string appid, string description)
        {
            try
            {
                if (Directory.Exists(Prop.AppRootPath + "Logs\\ReportFiles") == false)
                    Directory.CreateDirectory(Prop.AppRootPath + "Logs\\ReportFiles");

                // The name follows the same <TCSystemName>_<login_id>_<appid>.txt pattern, with
                // _SIM_, as the archive, so the caller can rebuild the path of the Logs copy.
                string path = Prop.AppRootPath + "Logs\\ReportFiles\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + appid + ".txt";
                if (MainContent.SessionType == "SIM")
                {
                    path = Prop.AppRootPath + "Logs\\ReportFiles\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString()+"_SIM_" + MainContent.login_id + "_" + appid + ".txt";
                }
                StreamWriter sw = new StreamWriter(path);
                string line = "[APPID] " + appid;
                sw.WriteLine(line);
                line = "[APP NAME] " + appname;
                sw.WriteLine(line);

                string appVersion = "";
                // The version comes from AppManagerCurrVer in update.xml when appname is exactly
                // "APPManager", and from APPVER in the app's AppInfo.xml otherwise. If the file is
                // missing the version line stays empty.
                if (appname == "APPManager")
                {
                    string xmlPath = Prop.AppRootPath + "update.xml";
                    if (File.Exists(xmlPath))
                    {
                        Property<string, string> up = new Property<string, string>();
                        System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(xmlPath);
                        up.ReadXml(xtr);
                        xtr.Close();
                        appVersion = up["AppManagerCurrVer"];
                    }
                }
                else
                {
                    if (File.Exists(Prop.AppRootPath + "AppFiles\\" + appid + "\\AppInfo.xml"))
                    {
                        Property<string, string> appinfo = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);
                        if (appinfo != null)
                        {
                            appVersion = appinfo["APPVER"];
                        }
                    }
                }
                line = "[APP VERSION] " + appVersion;
                sw.WriteLine(line);

                line = "[AppCulture] " + Func.GetAppGlobalPermanentData("AppCulture", "", false).ToString();
                sw.WriteLine(line);
                line = "[TCHostAddress] " + Func.GetAppGlobalPermanentData("TCHostAddress", "", false).ToString();
                sw.WriteLine(line);
                line = "[TCSystemName] " + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                if (MainContent.SessionType == "SIM")
                {
                    // In SIM sessions the reported system name gets a "_SIM" suffix, matching the
                    // file names.
                    line = "[TCSystemName] " + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString()+"_SIM";
                }
                sw.WriteLine(line);
                line = "[REGIONS] " + Func.GetAppGlobalPermanentData("REGIONS", "", false).ToString(); ;
                sw.WriteLine(line);
                line = "[AppManagerServer] " + Func.GetAppGlobalPermanentData("AppManagerServer", "", false).ToString(); ;
                sw.WriteLine(line);
                line = "[UpdateReview] " + Func.GetAppGlobalPermanentData("UpdateReview", "0", false).ToString(); ;
                sw.WriteLine(line);
                line = "[OS] " + GetOS();
                sw.WriteLine(line);

                // Writes every address the resolver returns for the local host name, numbered from
                // 1, e.g. "[IP #1] ..." and "[IP #2] ...".
                IPHostEntry GetIPHost = Dns.GetHostByName(Dns.GetHostName());
                int cnt = 1;
                foreach (IPAddress ipaddress in GetIPHost.AddressList)
                {
                    sw.WriteLine("[IP #" + cnt + "] " + ipaddress.ToString());
                    cnt++;
                }

                line = "[MAC] " + GetMAC();
                sw.WriteLine(line);

                // The attachment is recorded as "name,length in bytes", or left empty when no file
                // exists at attach_file.
                string attach_file_info = "";
                if (File.Exists(attach_file))
                {
                    FileInfo fi = new FileInfo(attach_file);
                    attach_file_info = fi.Name + "," + fi.Length.ToString();
                }
                line = "[ATTACHMENT] " + attach_file_info;
                sw.WriteLine(line);

                // The description follows its header on separate lines, written unchanged, so it
                // may span several lines at the end of the file.
                line = "[DESCRIPTION] ";
                sw.WriteLine(line);
                line = description;
                sw.WriteLine(line);

                sw.Close();

                // The Logs copy survives the deletion of ReportFiles after packing and is the .txt
                // that UploadFile later sends and deletes. The old copy is deleted first because
                // File.Copy does not overwrite.
                string mainPath = Prop.AppRootPath + "Logs\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + appid + ".txt";
                if (MainContent.SessionType == "SIM")
                {
                    mainPath = Prop.AppRootPath + "Logs\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString()+"_SIM_"  + MainContent.login_id + "_" + appid + ".txt";
                }
                if (File.Exists(mainPath))
                    File.Delete(mainPath);
                File.Copy(path, mainPath);

                return path;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Joins Environment.OSVersion.VersionString with the ProductName and
        /// CurrentMajorVersionNumber registry values into "&lt;version&gt; ProductName:&lt;name&gt;
        /// CurrentMajorVersionNumber:&lt;n&gt;". A missing key makes GetValue return null, which is
        /// treated as an empty string; a missing value yields the "" default. If anything throws,
        /// the exception is logged and "" is returned, because osInfo is assigned only at the end.
        /// </summary>
        string GetOS()
        {
            string osInfo = "";
            try
            {
                string majorNumber = "";
                Object registryKeyMajor = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", "");
                if (registryKeyMajor != null)
                {
                    majorNumber = registryKeyMajor.ToString();
                }

                string productName = "";
                Object registryProductName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "");
                if (registryProductName != null)
                {
                    productName = registryProductName.ToString();
                }

                OperatingSystem os = Environment.OSVersion;
                osInfo = os.VersionString.ToString() + " ProductName:" + productName + " CurrentMajorVersionNumber:" + majorNumber;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return osInfo;
        }

        /// <summary>
        /// Picks the physical address of the fastest interface. PhysicalAddress.ToString gives hex
        /// digits without separators, so at least 12 characters means at least 6 bytes. With a
        /// starting speed of -1, even a speed-0 interface qualifies; on equal speeds the first
        /// interface wins, and "" is returned if none qualifies.
        /// </summary>
        string GetMAC()
        {
            string str = string.Empty;
            long maxSpeed = -1;
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                string currentAddress = networkInterface.GetPhysicalAddress().ToString();

                if (networkInterface.Speed > maxSpeed &&
                !string.IsNullOrEmpty(currentAddress) && currentAddress.Length >= 12)
                {
                    maxSpeed = networkInterface.Speed;
                    str = currentAddress;
                }
            }
            return str;
        }

        /// <summary>
        /// Writes one entry per line to FilesList_&lt;postfix&gt;.txt, replacing any file of that
        /// name. Missing ReportFiles is created first. A failure is logged and returns "", which
        /// the callers ignore.
        /// </summary>
        string GenerateFileList(List<string> list_file, string postfix)
        {
            try
            {
                if (Directory.Exists(Prop.AppRootPath + "Logs\\ReportFiles") == false)
                    Directory.CreateDirectory(Prop.AppRootPath + "Logs\\ReportFiles");

                string path = Prop.AppRootPath + "Logs\\ReportFiles\\FilesList_" + postfix + ".txt";
                StreamWriter sw = new StreamWriter(path);
                foreach (string file in list_file)
                {
                    sw.WriteLine(file);
                }
                sw.Close();
                return path;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Depth-first listing. Each file line is tab indents for the depth, then the name, a tab
        /// and its FileVersion, which is empty for files without version data. Each directory adds
        /// "[name]", and its contents follow one tab deeper. For example, a root holding a.dll and
        /// Bin\b.exe gives "a.dll&lt;TAB&gt;ver", "[Bin]" and "&lt;TAB&gt;b.exe&lt;TAB&gt;ver".
        /// </summary>
        void FullDirList(DirectoryInfo dir, int tab, List<string> list_file)
        {
            try
            {
                foreach (FileInfo f in dir.GetFiles())
                {
                    FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(f.FullName);
                    string line = "";
                    for (int i = 0; i < tab; i++)
                        line += "\t";

                    list_file.Add(line + f.Name + "\t" + fileVersionInfo.FileVersion);
                }
            }
            catch
            {
                return;
            }
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                folders.Add(d);
                // These five names are skipped at any depth: they are neither listed nor descended
                // into, though they are still added to folders.
                if (d.Name == "AppFiles" || d.Name == "Logs" || d.Name == "TCoreRelease" || d.Name == "Users" || d.Name=="VC")
                {
                    continue;
                }
                else
                {
                    string line = "";
                    for (int i = 0; i < tab; i++)
                        line += "\t";

                    list_file.Add(line + "[" + d.Name + "]");
                    FullDirList(d, tab + 1, list_file);
                }
            }
        }

        /// <summary>
        /// Copies the files of source into destDirectory, overwriting existing ones, and with
        /// recursive descends into subfolders except CEF_Cache. A missing source returns at once.
        /// Each file's or folder's error is logged and the loop goes on with the next.
        /// </summary>
        public void CopyTo(DirectoryInfo source, string destDirectory, bool recursive)
        {
            try
            {
                if (!source.Exists)
                {
                    return;
                }
                DirectoryInfo destDirectoryInfo = new DirectoryInfo(destDirectory);
                if (!destDirectoryInfo.Exists)
                {
                    destDirectoryInfo.Create();
                }

                foreach (FileInfo fileInfo in source.GetFiles())
                {
                    try
                    {
                        // Files over 1 MiB are skipped unless their extension is exactly ".txt";
                        // the comparison is case-sensitive, so ".TXT" counts as another extension.
                        // For example, a 2 MiB .log is skipped and a 5 MiB .txt is copied.
                        if (fileInfo.Extension != ".txt" && fileInfo.Length > 1024 * 1024)
                        {
                            continue;
                        }
                        fileInfo.CopyTo(destDirectoryInfo.FullName + @"\" + fileInfo.Name, true);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                if (!recursive)
                {
                    return;
                }
                foreach (DirectoryInfo di in source.GetDirectories())
                {
                    try
                    {
                        if (di.Name == "CEF_Cache")
                        {
                            continue;
                        }
                        CopyTo(di, destDirectoryInfo.FullName + @"\" + di.Name, recursive);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
 
        /// <summary>
        /// Posts one file with the APPID query parameter, and treats only an exact "OK" reply as
        /// success. With showMsg it shows the result on the UI thread and waits for the user.
        /// Choosing resend starts this method again on a new thread; cancelling closes the window.
        /// Without a resend the local file is deleted, so the .txt, which never shows a dialog, is
        /// deleted after its single attempt whatever the result.
        /// </summary>
        public void UploadFile(string url, string file, bool showMsg = false)
        {
            bool needResend = false;
            bool cancelSend = false;
            try
            {
                 NameValueCollection nc = new NameValueCollection();
                 nc["APPID"] = this.m_appid;
     
                 string result = UploadFileEx(file, url, "file", null, nc,null);
                 if (result == "OK")
                 {
                     result = Func.GetResource("APPM.k705", "Submit success").ToString();
                 }
                 else
                 {
                     Func.SystemLogger(Define.LogStatus.DEBUG, this, "[UploadFile] upload failed msg=" + result);
                     result = Func.GetResource("APPM.k706", "Submit fail").ToString()  + Environment.NewLine + result;
                     // upload_result_ok is shared by both uploads of one submit; a failure of the
                     // .txt upload stays false, so the later .7z message shows the failure text
                     // even if the archive succeeded. A retry sets it true again before it resends.
                     upload_result_ok = false;
                     upload_error_msg = result;
                 }
                 if (showMsg)
                 {
                     // Wait blocks this upload thread until the dialog has closed, so needResend
                     // and cancelSend are set before they are read below.
                     this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                     {
                         if (loading_win != null)
                         {
                             loading_win.Close();
                             loading_win = null;
                         }
                         DialogWindow win = new DialogWindow(14, true, "", "", true);

                         // On success only the cancel button stays, restyled as an OK button. On
                         // failure the dialog shows the stored upload_error_msg.
                         if (upload_result_ok)
                         {
                             win.text3.Text = result;
                             win.btn_ok.Visibility = System.Windows.Visibility.Collapsed;
                             win.btn_cancel.Style  = Func.GetResource("RedButtonSquare", null) as Style;
                             win.btn_cancel.Content = Func.GetResource("APPM.k933", "OK").ToString();
                         }
                         else
                         {
                             win.text3.Text = upload_error_msg;
                         }

                         try
                         {
                             win.Owner = this;
                         }
                         catch (Exception ex)
                         {
                             win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                             win.ShowInTaskbar = true;
                             win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                         }
                         win.ShowDialog();
                         if (win.DialogResult.HasValue == true)
                         {
                             if (win.DialogResult.GetValueOrDefault() == true)
                             {
                                 needResend = true;
                             }
                             else if (win.DialogResult.GetValueOrDefault() == false)
                             {
                                 cancelSend = true; 
                             }
                         }
     
                     })).Wait();
                 }
                 if (needResend)
                 {
                     // A new loading window is opened only when the old one was closed. The
                     // BeginInvoke is not awaited, so the resend thread may start before that
                     // window appears.
                     if (loading_win == null || loading_win.IsLoaded == false)
                     {
                         this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                         {
                             loading_win = new DialogWindow(15, true, "", "", true);
                             try
                             {
                                 loading_win.Owner = this;
                             }
                             catch (Exception ex)
                             {
                             }
                             loading_win.Show();
                             loading_win.Activate();
                         }));
                         
                     }
                     // The retry resets upload_result_ok and sends the same file with the same
                     // showMsg. The file is kept for it, because deletion happens only in the
                     // branch without a resend.
                     Thread thread = new Thread(new ThreadStart(delegate()
                     {
                         upload_result_ok = true;
                         UploadFile(url, file, showMsg);                    
                     }));
                     thread.SetApartmentState(System.Threading.ApartmentState.MTA);
                     thread.Start();
                 }
                 else
                 {
                     if (File.Exists(file))
                         File.Delete(file);
                 }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // Runs only when no resend follows. With showMsg, success closes the window with
                // DialogResult true and ungrays the main window; failure only re-enables it so the
                // user can try again.
                if (needResend == false)
                {
                    if (showMsg)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (upload_result_ok)
                            {
                                this.DialogResult = true;
                                MainContent.GrayWindow(false);
                            }
                            else
                            {
                                this.IsEnabled = true;
                            }
                        }));
                    }
                    if(cancelSend)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            this.Close();
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a multipart/form-data POST by hand: one header part, the raw file bytes, then the
        /// closing boundary. It returns the server's reply body, or an error text that the caller
        /// treats as failure. Empty or null form name and content type fall back to "file" and
        /// application/octet-stream.
        /// </summary>
        public string UploadFileEx(string uploadfile, string url, string fileFormName, string contenttype, NameValueCollection querystring, CookieContainer cookies)
        {
            try
            {
                if ((fileFormName == null) ||(fileFormName.Length == 0))
                {
                    fileFormName = "file";
                }
                if (( contenttype == null) ||  (contenttype.Length == 0))
                {
                    contenttype = "application/octet-stream";
                }

                // Joins the pairs as key=value with "&", without URL-encoding. For example
                // APPID=Foo gives "ReceiveFile?APPID=Foo". A null collection still leaves a
                // trailing "?".
                string querystringForm = "";
                if (querystring != null)
                {
                    foreach (string key in querystring.Keys)
                    {
                        if (querystringForm != "")
                            querystringForm += "&";
                        querystringForm += (key + "=" + querystring.Get(key));
                    }
                }
                Uri post_uri = new Uri(url + "?" + querystringForm);

                // The boundary is ten dashes followed by the current tick count in hex, so each
                // request gets a different one.
                string boundary = "----------" + System.DateTime.Now.Ticks.ToString("x");
                HttpWebRequest httpWebRequest2 = (HttpWebRequest)WebRequest.Create(post_uri);
                if (MainContent.m_proxy != null)
                {
                    httpWebRequest2.Proxy = MainContent.m_proxy;
                }

                // The request is never served from or stored in the local cache.
                RequestCachePolicy noCachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                httpWebRequest2.CachePolicy = noCachePolicy;

                httpWebRequest2.ContentType = "multipart/form-data; boundary=" + boundary;
                httpWebRequest2.Method      = "POST";
                httpWebRequest2.KeepAlive   = false;

                CredentialCache mycache = new CredentialCache();
                // The Basic credential is registered for url without the query string; the cache
                // matches by URI prefix, so it also applies to post_uri.
                mycache.Add(new Uri(url), "Basic", new NetworkCredential("servlet", "PASSWORD_PLACEHOLDER"));
                httpWebRequest2.Credentials = mycache;

                // HTTP/1.0 without Expect: 100-continue sends the body at once. Connecting and
                // getting the response have 60 s each, and each stream read or write has 5
                // minutes.
                httpWebRequest2.ProtocolVersion = HttpVersion.Version10;
                httpWebRequest2.ServicePoint.Expect100Continue = false;
                httpWebRequest2.ServicePoint.MaxIdleTime = 60 * 1000;
                httpWebRequest2.Timeout = 60 * 1000;
                httpWebRequest2.ReadWriteTimeout = 60 * 1000 * 5;
                
                StringBuilder sb = new StringBuilder();
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(fileFormName);
                sb.Append("\"; filename=\"");
                sb.Append(Path.GetFileName(uploadfile));
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(contenttype);
                sb.Append("\r\n");
                sb.Append("\r\n");
                 
                string formitem = sb.ToString();
                byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                // The trailer ends the file bytes with CRLF and closes the body with the boundary
                // followed by "--".
                byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                FileStream fileStream1 = new FileStream(uploadfile, FileMode.Open, FileAccess.Read);
                // The length is computed exactly before sending, so the three writes below must
                // add up to it. For example, a 300-byte header, a 1000-byte file and a 30-byte
                // trailer give 1330.
                long l = formitembytes.Length + fileStream1.Length + trailer.Length;
                httpWebRequest2.ContentLength = l;

                Stream stream2 = httpWebRequest2.GetRequestStream();
                stream2.Write(formitembytes, 0, formitembytes.Length);

                // Buffer is the smaller of 4096 and the file length, so a zero-length file gives a
                // zero-size buffer, Read returns 0 at once and only the header and trailer are
                // sent.
                byte[] buffer = new byte[Math.Min(4096,(int)fileStream1.Length)];
                int bytesRead;
                while ((bytesRead = fileStream1.Read(buffer, 0, buffer.Length)) != 0)
                {
                    stream2.Write(buffer, 0, bytesRead);
                }

                stream2.Write(trailer, 0, trailer.Length);
                stream2.Close();
                fileStream1.Close();

                string result = "";
                // A status outside the success range makes GetResponse throw a WebException, which
                // comes back as "(Status) message".
                StreamReader sr0 = new StreamReader(httpWebRequest2.GetResponse().GetResponseStream());
                result = sr0.ReadToEnd();
                sr0.Close();

                return result;
            }
            catch (WebException ex)
            {
                // Network errors come back as text instead of being thrown, so UploadFile shows
                // them after the failure message.
                return "(" + ex.Status + ") " + ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

    }
}
