/*
 * Shows one app as a compact WPF list row: its name, installed and store versions, release notes
 * and icon, with Install, Update, Delete and Cancel buttons whose visibility depends on whether
 * AppInfo.xml exists under the app's folder. An empty appVersion means "not installed", and
 * isUpdateing marks a running download; CheckVersion, DoUpdate and the event handlers read these
 * two fields to decide which buttons show. DoUpdate creates a DownloadingApp, and progress arrives
 * as framework messages handled in OnFrameworkMessageEx. The DownloadingApp events are marshalled
 * to the UI thread through the Dispatcher, where they reset or finish this row and the matching
 * AppListItemBig, AppListItemBig2 and AppInfoPage2 views. Icons come from AppImg.png on disk or
 * are fetched by AppImage on worker threads, and dragging a row onto another reorders
 * AppManagement2.self.stackPanel and saves the order.
 */
using I4Framework;
using I4Framework.Serializable;
using I4Framework.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.ComponentModel;

using APPManager.Download;

namespace APPManager
{
    /// <summary>
    /// AppListItemSmall2.xaml 的互動邏輯
    /// </summary>
    public partial class AppListItemSmall2 : System.Windows.Controls.UserControl
    {
        #region [Var - APP]
        /// <summary>
        /// appVersion holds the installed version read from AppInfo.xml, and the empty string means
        /// the app is not installed; CheckVersion and btn_delete_Click depend on that.
        /// appNewVersion is the store's version and replaces appVersion after an install.
        /// appTimeStamp comes from the optional TIMESTAMP key and is handed to DownloadingApp.
        /// </summary>
        public string appId = "", appName = "", appVersion = "", appNewVersion = "", cate = "", appTimeStamp = "";

        /// <summary>
        /// Passed unchanged to DownloadingApp and copied onto the matching big tile after an
        /// install; this control does not branch on it.
        /// </summary>
        public string statusCode;

        /// <summary>
        /// Decided once in the constructor from MainContent.UpdateBeta and the OnlyRelease setting.
        /// </summary>
        public bool isReview;

        /// <summary>
        /// Recomputed by every CheckVersion call. It is false whenever appVersion is empty, so an
        /// app that is not installed never counts as needing an update.
        /// </summary>
        public bool needUpdate;

        //exe filename
        public string ExeFileName = "";

        //working path of the application
        public string appWorkingPath = "";

        /// <summary>
        /// Path of AppImg.ico in the app folder, set when AppInfo.xml is read in the constructor or
        /// in AfterInstalled.
        /// </summary>
        public string IconFileName = "";

        /// <summary>
        /// Kept as text; this control only copies it onto the big tiles after an install.
        /// </summary>
        public string forceUpdate = "";

        /// <summary>
        /// System.Drawing copy of the downloaded icon, decoded in appImg_OnCompletedEvent; it stays
        /// null when the icon was loaded from AppImg.png on disk.
        /// </summary>
        public Image IconImage;

        /// <summary>
        /// Shown under the title, and used by SetUpdateInfo as the fallback text when the update
        /// notes are empty.
        /// </summary>
        public string description = "";

        /// <summary>
        /// Binding source of progress_bar. Ratio runs from 0 to 100: the download phase fills 0 to
        /// 50 and unzipping fills 50 to 100 (see OnFrameworkMessageEx). Both end handlers set it
        /// back to 0.
        /// </summary>
        public AppListItemData data = new AppListItemData();

        /// <summary>
        /// True when AppInfo.xml has TSR = "1". Each handler here that re-enables btn_delete checks
        /// it first, so such an app cannot be deleted from this row.
        /// </summary>
        public bool TSR = false;
        #endregion


        /// <summary>
        /// Set by DoUpdate before the download starts and cleared by the failed or installed
        /// handler. While it is true, DoUpdate returns at once, CheckVersion leaves button
        /// visibility alone, and btn_cancel_Click is allowed to cancel.
        /// </summary>
        public bool isUpdateing = false;
        /// <summary>
        /// The DownloadingApp of the latest DoUpdate call; btn_cancel_Click cancels through it. It
        /// is not cleared when the download ends.
        /// </summary>
        protected internal DownloadingApp downloadingWindow = null;

        /// <summary>
        /// Set by SetUpdateInfo: it becomes true once a second note line has been appended.
        /// </summary>
        public bool multiLine;


        /// <summary>
        /// 拖動修改顯示的位置
        /// </summary>
        #region [Var]
        Cursor Cursor_self = null;

        /// <summary>
        /// Pointer position at the left press, relative to the window (GetPosition(null)), so
        /// MouseMove can measure the travelled distance in the same coordinates.
        /// </summary>
        public System.Windows.Point startPoint;

        /// <summary>
        /// Armed by a left press on this row, and cleared when the button is seen released or when
        /// DoDragDrop returns; MouseMove starts a drag only while it is set.
        /// </summary>
        public bool isDragging = false;

        /// <summary>
        /// Set to Copy once AppInfo.xml has been read; the drag in MouseMove always offers Move.
        /// </summary>
        [DefaultValue(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }
        #endregion

        /// <summary>
        /// 初始化元件
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="appname"></param>
        /// <param name="appnewversion"></param>
        public AppListItemSmall2(string appid, string appname, string appnewversion, string status_code, string cate, string force_update, string descrip, string updatedAt, string updateInfo)
        {
            // Must run first, because it creates the named XAML elements (progress_bar, text and
            // the buttons) that every line below uses.
            InitializeComponent();

            // With the bar bound to data, OnFrameworkMessageEx only has to change data.Ratio for
            // the bar to move.
            progress_bar.DataContext = data;

            //設定拖動的屬性
            this.MouseMove += new MouseEventHandler(AppListItemSmall2_MouseMove);
            // The press records the start point, and MouseMove turns a long enough move into a
            // drag. DragEnter and DragOver make each row a drop target that reacts only to rows of
            // this list.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(AppListItemSmall2_MouseLeftButtonDown);
            this.DragEnter += new DragEventHandler(AppListItemSmall2_DragEnter);
            this.DragOver += new DragEventHandler(AppListItemSmall2_DragOver);
            //設定拖動的屬性 end

            appId = appid;
            appName = appname;
            appNewVersion = appnewversion;

            statusCode = status_code;

            this.cate = cate;

            this.forceUpdate = force_update;

            this.description = descrip;


            // Detail lines are two units smaller than the title, which already has its size from
            // XAML; a title size of 14 gives 12 for the version, date and notes lines.
            text_version.FontSize = text.FontSize - 2;
            text_newVersion_title.FontSize = text.FontSize - 2;
            text_updatedAt_title.FontSize = text.FontSize - 2;
            text_newVersion.FontSize = text.FontSize - 2;
            text_updatedAt.FontSize = text.FontSize - 2;
            text_updateInfo.FontSize = text.FontSize - 2;

            text_newVersion.Text = appNewVersion;
            // Keeps the text before the first space and swaps hyphens for slashes, so a value
            // shaped yyyy-MM-dd HH:mm:ss is shown as yyyy/MM/dd.
            text_updatedAt.Text = updatedAt.Split(' ')[0].Replace("-", "/");

            //設定更新通知訊息
            SetUpdateInfo(updateInfo, description);

            // isReview is true for UpdateBeta "2". For "1" it is true only when the OnlyRelease
            // setting is "0", and that setting defaults to "1" when unset. Any other UpdateBeta
            // value gives false.
            if (MainContent.UpdateBeta == "2")
            {
                this.isReview = true;
            }
            else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
            {
                this.isReview = true;
            }
            else {
                this.isReview = false;
            }

            this.text.Text = this.appName;//設定顯示標題名稱

            text_description.Text = description;//設定 App 的介紹

            this.image.ToolTip = appName;//設定顯示工具提示


            // Each group name ends with the appId, so a message reaches only the row for that app.
            // For appId "A7" the download progress group is "UpdateDownloadProgressBarValueA7",
            // and OnFrameworkMessageEx matches the same four names.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);//註冊下載進度的接收
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);//註冊解壓縮進度的接收
            Func.RegisterMessage(this, "DisableAppListItem" + appId);//註冊忙碌訊息的接收
            Func.RegisterMessage(this, "EnableAppListItem" + appId);//註冊忙碌訊息的接收

            // When the row is shown and still has no icon, another icon download is started.
            this.Loaded += new RoutedEventHandler(AppListItemSmall2_Loaded);

            //判斷 App 是否已被安裝過，如果安裝過就會顯示執行按鈕，反之則顯示安裝按鈕
            if (System.IO.File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                // Any exception in this block is dropped by the empty catch. The fields assigned
                // so far keep their values, and CheckVersion is skipped.
                try
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[AppListItemSmall2] GetAppInfoMap 1 " + appId);
                    // A null map leaves the row as the XAML built it, with appVersion still empty.
                    Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this);
                    if (appInfoMap != null)
                    {
                        appVersion = appInfoMap["APPVER"];
                        this.text_version.Text = "V" + appVersion;

                        if (appInfoMap.ContainsKey("TIMESTAMP"))
                        {
                            appTimeStamp = appInfoMap["TIMESTAMP"];
                        }
                        else {
                            appTimeStamp = "";
                        }

                        // The paths are plain string concatenation, so MainContent.AppFilesPath
                        // must end with a backslash. For appid "A7", APPDIR "bin" and APPEXE
                        // "run.exe" the result is <AppFilesPath>A7\bin\run.exe, and the working
                        // path is the same folder with a trailing backslash.
                        ExeFileName = MainContent.AppFilesPath + appid + "\\" + appInfoMap["APPDIR"] + "\\" + appInfoMap["APPEXE"];
                        appWorkingPath = MainContent.AppFilesPath + appid + "\\" + appInfoMap["APPDIR"] + "\\";
                        IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                        this.dragDropEffect = DragDropEffects.Copy;

                        // Uses AppImg.png from the app folder when it is present; otherwise an
                        // icon download is started.
                        LoadExistImage();

                        // Only installed rows make the icon clickable; image_MouseLeftButtonUp
                        // then launches the app.
                        image.Cursor = System.Windows.Input.Cursors.Hand;
                        image.IsHitTestVisible = true;

                        //If this APP is System-App
                        if(appInfoMap.ContainsKey("TSR") && appInfoMap["TSR"] == "1")
                        {
                            TSR = true;
                            btn_delete.IsEnabled = false;
                        }
                        // Runs after appVersion is known, so the choice between Install, Update
                        // and Delete uses the installed version.
                        CheckVersion(appNewVersion);
                    }
                }
                catch (Exception) { }
            }
            else {
                // Not installed: the row shows the store version, and appVersion stays empty,
                // which CheckVersion reads as "not installed".
                text_version.Text = "V" + appNewVersion;
                appVersion = "";
                appTimeStamp = "";
                //下載 App 的 Icon
                StartDownloadImage();
            }
        }
            
        /// <summary>
        /// Keeps the Move effect while data from another row (the "AppListItem" format) is over
        /// this row; any other data is left unhandled.
        /// </summary>
        private void AppListItemSmall2_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AppListItem"))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        private void AppListItemSmall2_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("AppListItem"))
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;

                    // sender is this row and OriginalSource is the element under the pointer. Only
                    // when they differ is this row's appId written as b_appId into the shared
                    // DataObject. The row entered last overwrites it, and the dragging row reads
                    // it after DoDragDrop returns.
                    if (sender != e.OriginalSource)
                    {
                        e.Data.SetData("b_appId", appId);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AppListItemSmall2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                startPoint = e.GetPosition(null);
                isDragging = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AppListItemSmall2_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // A move without the left button means the press has ended, so any armed drag is
                // dropped.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    isDragging = false;
                    return;
                }

                System.Windows.Point mousePos = e.GetPosition(null);
                Vector diff = startPoint - mousePos;

                if (isDragging)
                {
                    // A drag starts only after the pointer leaves the system's minimum drag
                    // distance on either axis, so a plain click on the row never starts one.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        try
                        {
                            DataObject dragObj = new DataObject();
                            // The "AppListItem" format marks data from a row of this list, and it
                            // is what DragEnter and DragOver test for; a_appId carries the source
                            // row's id.
                            dragObj.SetData("AppListItem", this.GetHashCode());
                            dragObj.SetData("a_appId", this.appId);
                            // The drag cursor is this row rendered at 96 by 96 pixels;
                            // DragSource_GiveFeedback shows it.
                            Cursor_self = CursorHelper.CreateCursor(this, 0, 0, 96, 96);
                            GiveFeedbackEventHandler feedbackhandler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            // DoDragDrop blocks until the drop or cancel. The feedback handler is
                            // attached only around this one call and removed right after, so it
                            // applies only to this drag.
                            GiveFeedback += feedbackhandler;
                            DragDropEffects Effect = DragDrop.DoDragDrop(this, dragObj, DragDropEffects.Move);
                            GiveFeedback -= feedbackhandler;
                            isDragging = false;

                            // Reordering needs a Move result plus a b_appId that names another
                            // row; dropping the row on itself or cancelling changes nothing.
                            if (Effect == DragDropEffects.Move)
                            {
                                if (dragObj.GetDataPresent("b_appId"))
                                {
                                    if (dragObj.GetData("b_appId").ToString() != this.appId)
                                    {
                                        string i_appId = this.appId;
                                        string j_appId = dragObj.GetData("b_appId").ToString();

                                        int i_index = -1;
                                        int j_index = -1;

                                        // The first pass records both rows' positions before
                                        // anything moves; i_index is needed below to know the
                                        // direction of the drag.
                                        foreach (object child in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                                        {
                                            AppListItemSmall2 item = child as AppListItemSmall2;
                                            if (item == null) { continue; }

                                            if (item.appId == i_appId)
                                            {
                                                i_index = AppManagement2.self.stackPanel.Children.IndexOf(item);

                                                continue;
                                            }
                                            if (item.appId == j_appId)
                                            {
                                                j_index = AppManagement2.self.stackPanel.Children.IndexOf(item);

                                                continue;
                                            }
                                        }

                                        // The row is removed and the target's index is found again
                                        // in the shortened list. The row is inserted after the
                                        // target when it came from above, and before it when it
                                        // came from below. For [A,B,C,D], dragging A (0) onto C
                                        // (2) gives [B,C,A,D], and dragging D (3) onto B (1) gives
                                        // [A,D,B,C].
                                        if (AppManagement2.self.stackPanel.Children.Contains(this))
                                        {
                                            AppManagement2.self.stackPanel.Children.Remove(this);

                                            int n_index = -1;
                                            foreach (object child in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                                            {
                                                AppListItemSmall2 item = child as AppListItemSmall2;
                                                if (item != null && item.appId == j_appId)
                                                {
                                                    if (i_index < j_index) { n_index = AppManagement2.self.stackPanel.Children.IndexOf(item) + 1; }
                                                    else { n_index = AppManagement2.self.stackPanel.Children.IndexOf(item); }

                                                    break;
                                                }
                                            }

                                            // If the target row is no longer found, n_index stays
                                            // -1 and the row goes to the top.
                                            if (n_index < 0) { n_index = 0; }

                                            AppManagement2.self.stackPanel.Children.Insert(n_index, this);

                                            // The saved order lists the appIds of every row of
                                            // this type from top to bottom, comma separated, such
                                            // as "B,C,A,D"; children of other types are skipped.
                                            string property_string = "";
                                            foreach (object child in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                                            {
                                                AppListItemSmall2 item = child as AppListItemSmall2;
                                                if (item == null) { continue; }

                                                if (property_string.Length > 0) { property_string += ","; }
                                                property_string += item.appId;
                                            }
                                            Func.SetAppGlobalPermanentData("AppItemOrder", property_string);
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "set AppItemOrder = " + property_string);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                // Replaces the default drag cursors with the rendered row image for the whole
                // drag.
                Mouse.SetCursor(Cursor_self);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void AppListItemSmall2_Loaded(object sender, RoutedEventArgs e)
        {
            if (image.Source == null)
            {
                StartDownloadImage();
            }
        }


        /// <summary>
        /// Shows the notes of the first version block of msg, or msg2 when msg is empty. msg is
        /// split on CRLF only, and blank lines are skipped. A trimmed line that starts with
        /// "version:" (with an ASCII or full-width colon, in any case) opens the block, and a
        /// second such line ends it; other lines are trimmed and joined with newlines. For
        /// "Version: 2.0\r\nFix A\r\nFix B\r\nVersion: 1.9\r\nOld" the text becomes "Fix A" and
        /// "Fix B" on two lines, and multiLine becomes true.
        /// </summary>
        public void SetUpdateInfo(string msg, string msg2)
        {
            try
            {
                // Only the empty string takes this path. A null msg fails at Split, the catch logs
                // it, and the text stays unchanged.
                if (msg == "")
                {
                    //添加描述信息
                    this.text_updateInfo.Text = msg2;
                    return;
                }

                string[] splitArray = new string[] { "\r\n" };
                string[] updateArray = msg.Split(splitArray, StringSplitOptions.None);
                string versionHeader = "";
                string updateNotes = "";
                multiLine = false;
                foreach (string i in updateArray)
                {
                    if (i.Length == 0)
                    {
                        continue;
                    }

                    if (i.Trim().ToLower().StartsWith("version:") || i.Trim().ToLower().StartsWith("version："))
                    {
                        // A second version header ends parsing, so notes for older versions are
                        // not shown.
                        if (versionHeader != "") { break; }

                        // versionHeader records only that a version header was seen. Its text never
                        // reaches the UI, since only updateNotes is displayed.
                        versionHeader = i.ToLower().Trim().Replace("version:", "").Replace("version：", "").Replace("update:", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim()).Replace("update：", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim());
                        continue;
                    }
                    else
                    {
                        if (updateNotes != "")
                        {
                            updateNotes += Environment.NewLine;
                            multiLine = true;
                        }
                        updateNotes += i.Trim();

                        if (updateArray.Last() == i) { break; }

                        continue;
                    }
                }

                // When msg holds only headers or blank lines, this sets an empty text, not msg2.
                text_updateInfo.Text = updateNotes;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses AppImg.png in the app folder as the row icon and makes Delete visible. Every custom
        /// menu item tagged with this appId that still lacks an icon gets a 16 by 16 copy of it,
        /// plus appName as its header. Only top-level menu items and their direct children are
        /// searched. Without the png, it falls back to StartDownloadImage.
        /// </summary>
        public void LoadExistImage()
        {
            try
            {
                string appdir = MainContent.AppFilesPath + appId + "\\";
                if (System.IO.File.Exists(appdir + "AppImg.png"))
                {
                    this.image.Source = Func.GetImageFromFile(this, appdir + "AppImg.png", System.Drawing.Imaging.ImageFormat.Png);
                    btn_delete.Visibility = Visibility.Visible;

                    foreach (string menuKey in MainContent.dict_custom_menu.Keys.ToList())
                    {
                        foreach (System.Windows.Controls.MenuItem mi in MainContent.dict_custom_menu[menuKey])
                        {
                            if (mi.Tag != null && mi.Tag.ToString() == appId && mi.Icon == null)
                            {
                                System.Windows.Controls.Image iii = new System.Windows.Controls.Image();
                                iii.Source = this.image.Source;
                                iii.Height = 16;
                                iii.Width = 16;
                                mi.Icon = iii;
                                mi.Header = appName;
                            }

                            // The foreach casts each child to MenuItem. Any other kind of child
                            // throws, and the outer catch logs it and skips the rest of the menus.
                            foreach (System.Windows.Controls.MenuItem mi_sub in mi.Items)
                            {
                                if (mi_sub.Tag != null && mi_sub.Tag.ToString() == appId && mi_sub.Icon == null)
                                {
                                    System.Windows.Controls.Image iii = new System.Windows.Controls.Image();
                                    iii.Source = this.image.Source;
                                    iii.Height = 16;
                                    iii.Width = 16;
                                    mi_sub.Icon = iii;
                                    mi_sub.Header = appName;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //找不到icon就下載
                    StartDownloadImage();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //啟動非同步的下載或讀取 APP 內容
        public void StartDownloadImage(bool showLoading = true)
        {
            try
            {
                // Shows the loading animation unless showLoading is false. The result comes back
                // through appImg_OnCompletedEvent or appImg_OnFailedEvent, and the completed
                // handler hops to the UI thread before it touches any control.
                if (showLoading)
                {
                    DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
                    DownloadInfoIndicator.Visibility = Visibility.Visible;
                }

                // AppImage.Download runs on a new thread, so the UI thread never waits for the
                // network.
                System.Threading.Thread appImgThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        AppImage appImg = new AppImage();
                        appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                        appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);
                        appImg.Download(this.appId, MainContent.isReviewVersion);
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                // The worker calls only AppImage and never a WPF control, so it runs as a plain
                // MTA thread.
                appImgThread.SetApartmentState(ApartmentState.MTA);
                appImgThread.Start();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //加載 Image 失敗
        void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            // Logs the failure and tries again on a new thread after 10 seconds, with both
            // handlers attached again. Each further failure schedules one more attempt. Events
            // whose args are not I4EventArgs end the retries.
            try
            {
                I4Framework.I4EventArgs ie = e as I4Framework.I4EventArgs;
                if (ie == null) { return; }

                Func.SystemLogger(Define.LogStatus.ERROR, this, ie.Data.ToString());

                //重新再讀取一次
                System.Threading.Thread appImgThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    // Sleeping on the worker thread keeps the UI thread free during the 10-second
                    // wait.
                    System.Threading.Thread.Sleep(10000);

                    AppImage appImg = new AppImage();
                    appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                    appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);
                    appImg.Download(this.appId, MainContent.isReviewVersion);

                }));
                appImgThread.SetApartmentState(ApartmentState.MTA);
                appImgThread.Start();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //加載 Image 成功
        void appImg_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                // The sender must be the AppImage that finished, because its ImageMemStream holds
                // the picture.
                AppImage appImg = sender as AppImage;
                if (appImg == null) { return; }

                // Controls may only be touched on the UI thread, so the work is queued through the
                // Dispatcher.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)(() =>
                {
                    try
                    {
                        // The same stream feeds both the System.Drawing copy kept in IconImage and
                        // the WPF source shown in the row.
                        this.IconImage = System.Drawing.Image.FromStream(appImg.ImageMemStream);
                        this.image.Source = Func.ImageFromBuffer(appImg.ImageMemStream.GetBuffer());
                        DownloadInfoIndicator.Visibility = Visibility.Hidden;

                        // The same menu icon fill as in LoadExistImage, for rows whose icon had to
                        // be downloaded.
                        foreach (string menuKey in MainContent.dict_custom_menu.Keys.ToList())
                        {
                            foreach (System.Windows.Controls.MenuItem mi in MainContent.dict_custom_menu[menuKey])
                            {
                                if (mi.Tag != null && mi.Tag.ToString() == appId && mi.Icon == null)
                                {
                                    System.Windows.Controls.Image iii = new System.Windows.Controls.Image();
                                    iii.Source = this.image.Source;
                                    iii.Height = 16;
                                    iii.Width = 16;
                                    mi.Icon = iii;
                                    mi.Header = appName;
                                }

                                foreach (System.Windows.Controls.MenuItem mi_sub in mi.Items)
                                {
                                    if (mi_sub.Tag != null && mi_sub.Tag.ToString() == appId && mi_sub.Icon == null)
                                    {
                                        System.Windows.Controls.Image iii = new System.Windows.Controls.Image();
                                        iii.Source = this.image.Source;
                                        iii.Height = 16;
                                        iii.Width = 16;
                                        mi_sub.Icon = iii;
                                        mi_sub.Header = appName;
                                    }
                                }
                            }
                        }

                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //接收安裝時的遠程訊息
        void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            // Ends a failed or cancelled download. It restores this row's buttons to their state
            // before the download and re-enables the matching AppListItemBig icon. It resets the
            // matching AppListItemBig2 tile and the open AppInfoPage2 for this app, showing
            // Execute if a readable AppInfo.xml is still on disk. Finally it lets the next queued
            // update run.
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[downloadingWindow_OnFailedEvent] appid=" + appId);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)(() =>
                {
                    try
                    {
                        // Removes the gray overlay from the main window.
                        MainContent.GrayWindow(false);

                        DownloadInfoIndicator2.Visibility = Visibility.Hidden;

                        // Cleared on the UI thread, so DoUpdate keeps refusing to start until this
                        // queued work runs.
                        isUpdateing = false;

                        foreach (AppListItemBig item in MainContent.list_appListItemBig)
                        {
                            if (item.appId == appId)
                            {
                                item.image.IsEnabled = true;
                                item.image.Opacity = 1;
                                break;
                            }
                        }

                        data.Ratio = 0;
                        btn_install.Content = I4Framework.Func.GetResource("APPM.k1803", "Install").ToString();
                        btn_update.Content = I4Framework.Func.GetResource("APPM.k1804", "Update").ToString();
                        btn_install.IsEnabled = true;
                        btn_update.IsEnabled = true;

                        if (TSR)
                        {
                            btn_delete.IsEnabled = false;
                        }else{
                            btn_delete.IsEnabled = true;
                        }

                        btn_update.Visibility = Visibility.Visible;
                        btn_delete.Visibility = Visibility.Visible;
                        btn_cancel.Visibility = Visibility.Collapsed;

                        foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                        {
                            if (item.appId == appId)
                            {
                                item.data.Ratio = 0;

                                // A copy installed before the update still counts as installed, so
                                // the tile offers Execute; otherwise only the labels are reset.
                                if (System.IO.File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml") && AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this) != null)
                                {
                                    item.btn_install.Content = I4Framework.Func.GetResource("APPM.k2002", "Install").ToString();
                                    item.btn_install.IsEnabled = true;
                                    item.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2001", "Execute").ToString();
                                    item.btn_execute.IsEnabled = true;

                                    item.btn_install.Visibility = Visibility.Collapsed;
                                    item.btn_execute.Visibility = Visibility.Visible;

                                    if(AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && appId == AppInfoPage2.self.appId)
                                    {
                                        AppInfoPage2.self.btn_install.Content = I4Framework.Func.GetResource("APPM.k2002", "Install").ToString();
                                        AppInfoPage2.self.btn_install.IsEnabled = true;
                                        AppInfoPage2.self.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2001", "Execute").ToString();
                                        AppInfoPage2.self.btn_execute.IsEnabled = true;

                                        AppInfoPage2.self.btn_install.Visibility = Visibility.Collapsed;
                                        AppInfoPage2.self.btn_execute.Visibility = Visibility.Visible;
                                    }
                                }
                                else
                                {
                                    item.btn_install.Content = I4Framework.Func.GetResource("APPM.k2002", "Install").ToString();
                                    item.btn_install.IsEnabled = true;
                                    item.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2001", "Execute").ToString();
                                    item.btn_execute.IsEnabled = true;

                                    if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && appId == AppInfoPage2.self.appId)
                                    {
                                        AppInfoPage2.self.btn_install.Content = I4Framework.Func.GetResource("APPM.k2002", "Install").ToString();
                                        AppInfoPage2.self.btn_install.IsEnabled = true;
                                        AppInfoPage2.self.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2001", "Execute").ToString();
                                        AppInfoPage2.self.btn_execute.IsEnabled = true;
                                    }
                                }

                                break;
                            }
                        }

                        DownloadInfoIndicator.Visibility = Visibility.Hidden;
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }


                }));

                // Sent outside the queued work, so the next update is requested right away, even
                // if the reset above throws.
                Func.SendMessage(this, Define.MessageType.TO_B, null, "PleaseDoNextAppUpdate");
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //安裝完成後更新畫面與相關的 App 列表
        void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            // Finishes an install once DownloadingApp reports success. With a readable
            // AppInfo.xml, it records the new version and refreshes the big tile of the active
            // layout, creating an AppListItemBig if none exists. It also adds the menu and
            // management entries, and launches the app if it was queued to run. Without a readable
            // AppInfo.xml, it asks MainContent to download the app again.
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[downloadingWindow_OnInstalledCompletedEvent] start");

                // Cleared at once on the event's thread, before the UI work below is queued.
                isUpdateing = false;

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)(() =>
                {
                    try
                    {
                        //取得安裝後的資訊
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[AppListItemSmall2] GetAppInfoMap 2 " + appId);
                        Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
                        if (appInfoMap != null)
                        {
                            //TSR
                            //If this APP is System-App
                            if (appInfoMap.ContainsKey("TSR"))
                            {
                                if (appInfoMap["TSR"] == "1"){
                                    
                                    TSR = true;
                                    btn_delete.IsEnabled = false;
                                }
                                else
                                {
                                    TSR = false;
                                }
                            }
                            else {
                                TSR = false;
                            }

                            //通知下一個 APP 訊息更新完畢
                            Func.SendMessage(this, Define.MessageType.TO_B, null, "PleaseDoNextAppUpdate");

                            //發送訊息，重新刷新寫在窗體上面的更新數量
                            Func.SendMessage(this, Define.MessageType.TO_B, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");

                            if (MainContent.hash_layout_appid.ContainsKey(appId))
                            {
                                MainContent.hash_layout_appid.Remove(appId);
                            }

                            // Asks AppManagement2 to add an item for this appId, but only when
                            // this row is not yet in its stackPanel.
                            if (AppManagement2.self != null && !AppManagement2.self.stackPanel.Children.Contains(this))
                            {
                                AppManagement2.self.AddItem(this.appId);
                            }

                            MainContent.self.AddAppMenuItem(appId, appName);

                            // The installed version becomes the store version that was just
                            // downloaded, not the APPVER value read from the file.
                            appVersion = appNewVersion;
                            // NewAppManager "1" uses AppListItemBig tiles, while "2", or
                            // MainWindowPostfix "4", uses AppListItemBig2 tiles; with any other
                            // setting neither is touched.
                            if (MainContent.NewAppManager == "1")
                            {
                                AppListItemBig item = null;

                                foreach (AppListItemBig bigItem in MainContent.list_appListItemBig)
                                {
                                    if (bigItem.appId == appId)
                                    {
                                        item = bigItem;
                                        item.appName = appName;
                                        item.image.ToolTip = appName;
                                        item.appNewVersion = appNewVersion;
                                        item.appVersion = appNewVersion;
                                        item.statusCode = statusCode;
                                        item.cate = cate;
                                        item.forceUpdate = forceUpdate;

                                        item.image.Source = this.image.Source;//套用圖片
                                        break;
                                    }
                                }
                                // No tile exists yet for this app, so one is created and added to
                                // the list and to AppList2, and the tile order is saved.
                                if (item == null)
                                {
                                    //new一個
                                    item = new AppListItemBig(appId, appName, appNewVersion, statusCode, cate, forceUpdate);
                                    MainContent.list_appListItemBig.Add(item);
                                    AppList2.self.AddAppListItem(item);
                                    MainContent.SaveAppItemOrder();
                                }
                                else
                                {
                                    item.image.IsEnabled = true;
                                    item.image.Opacity = 1;
                                }

                                MainContent.self.UpdateAppList();

                            }
                            else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                            {
                                foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                                {
                                    if (item.appId == appId)
                                    {
                                        item.btn_install.Visibility = Visibility.Collapsed;

                                        item.image_star.IsEnabled = true;

                                        item.appName = appName;
                                        item.image.ToolTip = appName;
                                        item.appNewVersion = appNewVersion;
                                        item.appVersion = appNewVersion;
                                        item.statusCode = statusCode;
                                        item.cate = cate;
                                        item.forceUpdate = forceUpdate;

                                        if(image.Source != null)
                                        {
                                            item.image.Source = this.image.Source;//套用圖片
                                        }

                                        if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && appId == AppInfoPage2.self.appId)
                                        {
                                            AppInfoPage2.self.btn_install.Visibility = Visibility.Collapsed;
                                        }

                                        item.data.Ratio = 0;
                                        item.btn_install.Content = I4Framework.Func.GetResource("APPM.k2002", "Install").ToString();
                                        item.btn_install.IsEnabled = true;
                                        item.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2001", "Execute").ToString();
                                        item.btn_execute.IsEnabled = true;

                                        if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && appId == AppInfoPage2.self.appId)
                                        {
                                            AppInfoPage2.self.btn_install.Content = I4Framework.Func.GetResource("APPM.k2002", "Install").ToString();
                                            AppInfoPage2.self.btn_install.IsEnabled = true;
                                            AppInfoPage2.self.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2001", "Execute").ToString();
                                            AppInfoPage2.self.btn_execute.IsEnabled = true;
                                        }

                                        // Exceptions while choosing between Execute and Coming
                                        // Soon are dropped, leaving the tile's buttons as they
                                        // were set above.
                                        try
                                        {
                                            string comingSoon = "";
                                            if (appInfoMap.ContainsKey("COMINGSOON"))
                                            {
                                                comingSoon = appInfoMap["COMINGSOON"];
                                            }

                                            // COMINGSOON = "1" swaps Execute for a Coming Soon
                                            // button; any other value, or a missing key, shows
                                            // Execute.
                                            if (comingSoon == "1")
                                            {
                                                item.btn_execute.Visibility = Visibility.Collapsed;
                                                item.btn_comingSoon.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                item.btn_execute.Visibility = Visibility.Visible;
                                                item.btn_comingSoon.Visibility = Visibility.Collapsed;

                                                //URL file 的情況
                                                if (appInfoMap.ContainsKey("APPEXE") && appInfoMap["APPEXE"].ToLower().EndsWith(".url"))
                                                {
                                                    item.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2005", "Go").ToString();
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }

                                        break;
                                    }
                                }
                            }

                            // This row now shows only Delete, which stays disabled for TSR apps,
                            // and its labels and progress are reset for the next download.
                            btn_install.Visibility = Visibility.Collapsed;
                            btn_update.Visibility = Visibility.Collapsed;
                            btn_delete.Visibility = Visibility.Visible;
                            btn_install.IsEnabled = true;
                            btn_update.IsEnabled = true;

                            if (TSR)
                            {
                                btn_delete.IsEnabled = false;
                            }
                            else
                            {
                                btn_delete.IsEnabled = true;
                            }

                            btn_cancel.Visibility = Visibility.Collapsed;

                            border_new.Visibility = Visibility.Collapsed;
                            this.text_version.Text = "V" + appNewVersion;
                            data.Ratio = 0;

                            btn_install.Content = I4Framework.Func.GetResource("APPM.k1803", "Install").ToString();
                            btn_update.Content = I4Framework.Func.GetResource("APPM.k1804", "Update").ToString();

                            DownloadInfoIndicator2.Visibility = Visibility.Hidden;

                            image.Cursor = System.Windows.Input.Cursors.Hand;
                            image.IsHitTestVisible = true;

                            // An app the user asked to open before it was installed is launched
                            // now, through its big tile, or through a LoadApp message when neither
                            // tile layout is active. The main window is un-grayed here only when
                            // nothing is waiting to run.
                            if (MainContent.self.hash_waitToExec_app.ContainsKey(appId))
                            {
                                //如果有在等下載完執行的APP,立即執行
                                if (MainContent.NewAppManager == "1")
                                {
                                    foreach (AppListItemBig item in MainContent.list_appListItemBig)
                                    {
                                        if (item.appId == appId)
                                        {
                                            item.ExecuteApp("", true, false, true);
                                            break;
                                        }
                                    }
                                }
                                else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                {
                                    foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                                    {
                                        if (item.appId == appId)
                                        {
                                            item.ExecuteApp("", true, false, true);
                                            break;
                                        }
                                    }
                                }
                                else { Func.SendMessage(this, Define.MessageType.TO_B, appId, "LoadApp"); }
                            }
                            else
                            {
                                MainContent.GrayWindow(false);
                            }

                        }
                        else{
                            //尚未安裝完成時才執行 (如果取消了要執行此處)
                            if (btn_cancel.Visibility != Visibility.Visible)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[downloadingWindow_OnInstalledCompletedEvent] info is null -> ReDownloadErrorApp " + appId);
                                MainContent.self.ReDownloadErrorApp(appId);
                            }
                        }

                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }


                }));

            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
            // Runs once the files are downloaded and installing begins. All labels read Installing
            // and Cancel is disabled, so an install cannot be interrupted from this row. The
            // matching AppListItemBig2 tile and the open AppInfoPage2 get the same labels.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)(() =>
            {
                try
                {
                    btn_install.Content = I4Framework.Func.GetResource("APPM.k948", "Installing").ToString();
                    btn_update.Content = I4Framework.Func.GetResource("APPM.k948", "Installing").ToString();
                    btn_cancel.Content = I4Framework.Func.GetResource("APPM.k948", "Installing").ToString();
                    btn_cancel.IsEnabled = false;

                    foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                    {
                        if (item.appId == appId)
                        {
                            item.btn_install.Content = I4Framework.Func.GetResource("APPM.k2003", "Installing").ToString();
                            item.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2003", "Installing").ToString();

                            if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && appId == AppInfoPage2.self.appId)
                            {
                                AppInfoPage2.self.btn_install.Content = I4Framework.Func.GetResource("APPM.k2003", "Installing").ToString();
                                AppInfoPage2.self.btn_execute.Content = I4Framework.Func.GetResource("APPM.k2003", "Installing").ToString();
                            }

                            break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        //UpdateDownloadProgressBarValue
        //UpdateUnzipProgressBarValue
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Dispatches the four groups registered in the constructor. Download percentages fill
            // the first half of the bar and unzip percentages the second half: a download value of
            // 60 gives Ratio 30, and an unzip value of 60 gives 80. MsgData must parse as a
            // double; otherwise the exception is logged and Ratio keeps its value. The other two
            // groups disable or enable the whole row.
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + this.appId)
                {
                    double ratio = double.Parse(MsgData.ToString()) / 2;
                    data.Ratio = ratio;
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + this.appId)
                {
                    double ratio = double.Parse(MsgData.ToString()) / 2 + 50;
                    data.Ratio = ratio;
                }
                else if (Group.ToString() == "DisableAppListItem" + this.appId)
                {
                    this.IsEnabled = false;
                }
                else if (Group.ToString() == "EnableAppListItem" + this.appId)
                {
                    this.IsEnabled = true;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Notes the store's version: an installed app shows Delete, and Update when the store has another
        /// version; an app not installed shows Install.
        /// </summary>
        public void CheckVersion(string version)
        {
            // appNewVersion is replaced even while a download runs; only the button visibility
            // waits for the download to end.
            appNewVersion = version;
            text_newVersion.Text = version;
            // For an installed app, needUpdate takes the result of
            // MainContent.CompareVersion(store, installed); for an app that is not installed it is
            // false.
            needUpdate = appVersion != "" && MainContent.CompareVersion(version, appVersion);
            // During a download, DoUpdate and the event handlers own the buttons, so only the
            // version fields change here.
            if (!isUpdateing)
            {
                // Not installed: Install only. Installed: Delete, plus Update when needUpdate is
                // true.
                btn_install.Visibility = appVersion == "" ? Visibility.Visible : Visibility.Collapsed;
                btn_update.Visibility = needUpdate ? Visibility.Visible : Visibility.Collapsed;
                btn_delete.Visibility = appVersion == "" ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>Switches the item to the app installed since it was made: version, program, icon, buttons.</summary>
        public void AfterInstalled()
        {
            Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
            // Returns with nothing changed when AppInfo.xml cannot be read.
            if (appInfoMap == null)
                return;
            appVersion = appInfoMap["APPVER"];
            text_version.Text = "V" + appVersion;
            appTimeStamp = appInfoMap.ContainsKey("TIMESTAMP") ? appInfoMap["TIMESTAMP"] : "";
            ExeFileName = MainContent.AppFilesPath + appId + "\\" + appInfoMap["APPDIR"] + "\\" + appInfoMap["APPEXE"];
            appWorkingPath = MainContent.AppFilesPath + appId + "\\" + appInfoMap["APPDIR"] + "\\";
            IconFileName = MainContent.AppFilesPath + appId + "\\AppImg.ico";
            dragDropEffect = DragDropEffects.Copy;
            // Unlike the constructor, this also sets TSR back to false, and re-enables Delete,
            // when the key is missing or not "1".
            TSR = appInfoMap.ContainsKey("TSR") && appInfoMap["TSR"] == "1";
            btn_delete.IsEnabled = !TSR;
            image.Cursor = System.Windows.Input.Cursors.Hand;
            image.IsHitTestVisible = true;
            // LoadExistImage may make Delete visible. CheckVersion runs last and settles Install,
            // Update and Delete from the new appVersion.
            LoadExistImage();
            CheckVersion(appNewVersion);
        }

        /// <summary>
        /// Downloads and installs the store's version of the app in a DownloadingApp, whose progress this
        /// item and the app's tile show and whose three events end it here. isInstall is a first install,
        /// which clears a leftover folder first; for an update a running copy of the app is closed first:
        /// forced (isForce), after asking (isAlert), else the update is not started. needOverWrite is the
        /// callers' "replace the installed files", which every download does.
        /// </summary>
        public virtual void DoUpdate(bool isAlert, bool isForce, bool isInstall = false, bool needOverWrite = false)
        {
            try
            {
                // A second call while a download runs does nothing.
                if (isUpdateing)
                    return;
                if (isInstall)
                {
                    // A first install starts from an empty folder, so any existing folder for the
                    // app is deleted first.
                    if (System.IO.Directory.Exists(MainContent.AppFilesPath + appId))
                        MainContent.DeleteDirectory(MainContent.AppFilesPath + appId, this);
                }
                else if (MainContent.ProcessRunning(ExeFileName, appId, appName, isAlert, isForce))
                {
                    return;
                }
                isUpdateing = true;
                // cancelDownload is a static flag on DownloadingApp. It is cleared before the new
                // DownloadingApp starts, and because it is shared, its value applies to every
                // download.
                DownloadingApp.cancelDownload = false;

                string downloading = Func.GetResource("APPM.k947", "Downloading").ToString();
                // All three buttons are disabled for the download. Only Cancel stays usable, until
                // OnDownloadCompletedEvent disables it too.
                btn_install.IsEnabled = false;
                btn_update.IsEnabled = false;
                btn_delete.IsEnabled = false;
                btn_install.Content = downloading;
                btn_update.Content = downloading;
                btn_cancel.Content = "Cancel";
                btn_cancel.IsEnabled = true;
                btn_cancel.Visibility = Visibility.Visible;
                DownloadInfoIndicator2.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
                DownloadInfoIndicator2.Visibility = Visibility.Visible;
                // Big tiles for the same app are dimmed, and AppListItemBig2 tiles swap Execute
                // for a disabled Downloading button, until one of the end handlers restores them.
                foreach (AppListItemBig item in MainContent.list_appListItemBig)
                {
                    if (item.appId == appId)
                    {
                        item.image.IsEnabled = false;
                        item.image.Opacity = 0.5;
                    }
                }
                foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                {
                    if (item.appId == appId)
                    {
                        item.btn_execute.Visibility = Visibility.Collapsed;
                        item.btn_comingSoon.Visibility = Visibility.Collapsed;
                        item.btn_install.Visibility = Visibility.Visible;
                        item.btn_install.IsEnabled = false;
                        item.btn_install.Content = downloading;
                    }
                }

                // The three handlers are attached before StartDownload, so no event from the
                // download can fire before they are in place. The installed appVersion, empty for
                // a first install, and appTimeStamp go to DownloadingApp along with the other
                // details.
                downloadingWindow = new DownloadingApp(appId, appName, appVersion, appTimeStamp, statusCode, cate, false, true);
                downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                downloadingWindow.StartDownload();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            // Install: ask before closing, don't force, and clear the folder first. Because
            // isInstall skips the running-process check, the alert flag has no effect on this
            // path.
            DoUpdate(true, false, true);
        }

        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            // Update: a running copy of the app is closed only if the user agrees.
            DoUpdate(true, false);
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // Only a true result from AppItemActions.Delete resets the row. appVersion then
            // becomes empty, the store version is shown, and CheckVersion leaves Install as the
            // only button.
            if (AppItemActions.Delete(appId, appName, appVersion, ExeFileName))
            {
                appVersion = "";
                text_version.Text = "V" + appNewVersion;
                CheckVersion(appNewVersion);
            }
        }

        /// <summary>Stops the download; the item is reset as after a failed one.</summary>
        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only a download started by DoUpdate that is still running can be cancelled.
            if (downloadingWindow != null && isUpdateing)
            {
                downloadingWindow.CancelDownloadApp();
                // The failed handler is called directly, so cancelling takes the same path as a
                // real failure: it resets this row and the tiles, and moves on to the next queued
                // update.
                downloadingWindow_OnFailedEvent(this, EventArgs.Empty);
            }
        }

        public void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicks on the icon are ignored while Cancel is showing or Update is disabled,
                // and both hold during a download.
                if (btn_cancel.Visibility == Visibility.Visible)
                    return;
                if (btn_update.IsEnabled == false)
                    return;

                // The app is launched through every big tile with this appId: AppListItemBig tiles
                // for NewAppManager "1", and AppListItemBig2 tiles for any other setting.
                if (MainContent.NewAppManager == "1")
                {
                    foreach (AppListItemBig item in MainContent.list_appListItemBig)
                    {
                        if (item.appId == appId)
                        {
                            item.ExecuteApp("",true, false, true);
                        }
                    }
                }
                else
                {
                    foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                    {
                        if (item.appId == appId)
                        {
                            item.ExecuteApp("", true, false, true);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
