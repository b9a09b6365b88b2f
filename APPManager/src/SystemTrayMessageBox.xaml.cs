/*
 * A notification box shown inside a StackPanel of the tray popup; its creator fills the public
 * fields before the box loads. Clicking it first removes it through HideSelf, then routes by
 * msgType to the main window's pages, the message log, the update dialog or the login window.
 * StartHideTimer lets the box remove itself after a delay. HideSelf, called by that timer or by a
 * click, disposes any pending timer and closes the popup once the panel holds no boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Effects;
using I4Framework;
using System.Windows.Input;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Threading;

namespace APPManager
{
    /// <summary>
    /// SystemTrayMessageBox.xaml 的互動邏輯
    /// </summary>
    public partial class SystemTrayMessageBox : UserControl
    {
        public string appid = ""; //系統公告 AppID
        public string ver = ""; //系統公告 Ver
        public string msgType = "0"; //訊息類型
        public string msgCode = "0"; //通知代碼
        public string brokerName = "";  //公司別
        public string account = "";  //帳號
        public DateTime dateTime;
        /// <summary>
        /// One-shot timer created by StartHideTimer; it is null when no auto-hide is pending, and
        /// HideSelf sets it back to null.
        /// </summary>
        private Timer hideTimer = null;

        public SystemTrayMessageBox()
        {
            InitializeComponent();
            this.MouseLeftButtonUp += new MouseButtonEventHandler(SystemTrayMessageBox_MouseLeftButtonUp);
            this.Loaded += new RoutedEventHandler(SystemTrayMessageBox_Loaded);
        }

        private void SystemTrayMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            // msgCode starts as "0", so "(0)" is displayed unless the creator sets it to an empty
            // string before the box loads.
            if (msgCode != "")
                txt_msgcode.Text = "(" + msgCode + ")";
        }

        private void SystemTrayMessageBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The box removes itself before anything else, so it disappears on every branch
                // below, including when nobody is logged in.
                HideSelf(null);
                // An empty login_id means no user is logged in, so only the login window is
                // restored and no message page is opened.
                if (MainContent.login_id == "")
                {
                    MainContent.loginWin.WindowState = WindowState.Normal;
                    MainContent.loginWin.Show();
                    return;
                }

                if (msgType == "1")//交易公告
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    MainContent.self.ShowPage(3, 2);
                    // When MainWindowPostfix is "4", the page is switched and the window state is
                    // restored, but the window is not shown or activated.
                    if (MainContent.MainWindowPostfix != "4")
                    {
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                    }
                }
                else if (msgType == "2")//系統警示
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    MainContent.self.ShowPage(3, 1, brokerName, account);
                    if (MainContent.MainWindowPostfix != "4")
                    {
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                    }
                }
                else if (msgType == "5")//更新記錄
                {
                    MainContent.self.ShowSystemMessageLog();
                    MainContent.systemMessageLogViewer.ChangeType(5);
                }
                else if (msgType == "6")//tips
                {
                    //no need to click
                }
                else if ((ver != "") && ((appid.ToLower() == "appmanager") || (appid.ToLower() == "tcore") || (appid.ToLower() == "settingfile")))
                {
                    // Reached for any type other than 1, 2, 5 and 6 when ver is set and appid is
                    // appmanager, tcore or settingfile in any letter case. The counter is raised
                    // before ShowDialog, which blocks until the dialog closes.
                    MainContent.self.UpdateConfirmDialogCount++;
                    DialogWindow win = new DialogWindow(1, true);
                    win.Owner = Application.Current.MainWindow;
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowDialog();
                }
                else
                {
                    #region
                    // Any other message opens the app store tab when ShowApps is "1". Otherwise it
                    // only restores the main window and brings it forward.
                    if (MainContent.ShowApps == "1")
                    {
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                        MainContent.self.ShowPage(Define.TabPage.GOAPPSTORE, 1);
                        if (MainContent.MainWindowPostfix != "4")
                        {
                            Application.Current.MainWindow.Show();
                            Application.Current.MainWindow.Activate();
                        }
                    }
                    else
                    {
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// time is the delay in milliseconds. A period of 0 makes the timer fire HideSelf once, on
        /// a thread-pool thread rather than the UI thread.
        /// </summary>
        public void StartHideTimer(int time)
        {
            hideTimer = new Timer(HideSelf, null, time, 0);
        }

        /// <summary>
        /// Runs on either the timer thread or the UI thread; state is ignored.
        /// </summary>
        public void HideSelf(object state)
        {
            // Disposing the timer here cancels a pending auto-hide when a click hides the box
            // first.
            if (hideTimer != null)
            {
                hideTimer.Dispose();
                hideTimer = null;
            }

            // Removing children touches WPF elements, so the work is posted to the control's
            // dispatcher instead of running on the calling thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    StackPanel panel = this.Parent as StackPanel;

                    // Parent becomes null once the box has been removed, so a repeated HideSelf
                    // call does nothing here.
                    if (panel != null)
                    {
                        try
                        {
                            this.MouseLeftButtonUp -= new MouseButtonEventHandler(SystemTrayMessageBox_MouseLeftButtonUp);
                            panel.Children.Remove(this);
                            image.Source = null;

                            // When the last box leaves the panel, StaysOpen is cleared and then
                            // IsOpen is set to false, closing the popup.
                            if (panel.Children.Count == 0)
                            {
                                MainContent.notifyWin.StaysOpen = false;
                                MainContent.notifyWin.IsOpen = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
    }
}
