/*
 * Displays one entry of the system message log as a card, with dark-theme colors applied in the
 * constructor. The viewer creates the card, fills its text blocks, type and msgCode, and then adds
 * it to a panel. The code caption is written only when Loaded fires, after those fields have been
 * set. Clicking the URL text passes it to Process.Start. An HTML message shown in the embedded
 * browser resizes the card to its content once loading finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Func = I4Framework.Func;
using Prop = I4Framework.Prop;

namespace APPManager
{
    public partial class SystemMessageLogItem : UserControl
    {
        /// <summary>
        /// Filter category compared against the viewer's selected type. Cards of type 0 are shown
        /// only while the filter itself is 0.
        /// </summary>
        public int type = 0;
        public string msgCode = "";

        public SystemMessageLogItem()
        {
            InitializeComponent();
            this.Loaded += SystemMessageLogItem_Loaded;
            if (MainContent.AppExtendedResources == "Dark") // Dark
            {
                main_border.Background =
                    new System.Windows.Media.BrushConverter().ConvertFromString("#333337") as System.Windows.Media.Brush;
                txt_appname.Foreground =
                    System.Windows.Media.Brushes.White;
                txt_msgcode.Foreground =
                    System.Windows.Media.Brushes.LightGray;
                txt_date.Foreground =
                    System.Windows.Media.Brushes.LightGray;
                txt_time.Foreground =
                    System.Windows.Media.Brushes.LightGray;
                txt_info.Foreground =
                    System.Windows.Media.Brushes.LightGray;
            }
        }

        /// <summary>
        /// Runs after the card enters the visual tree, which is after the viewer has assigned
        /// msgCode, so the caption reflects the final value.
        /// </summary>
        void SystemMessageLogItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Code "0" is the viewer's default when a log line has no code, so it produces no
            // caption.
            if (this.msgCode != "" && this.msgCode != "0")
            {
                this.txt_msgcode.Text = "(" + msgCode + ")";
            }
        }

        private void txt_url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (txt_url.Text != null && txt_url.Text != "")
                {
                    // Any failure to launch is logged instead of reaching the UI.
                    Process.Start(new ProcessStartInfo(txt_url.Text));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, MainContent.loginWin, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            { 
                if (webBrowser.Visibility == Visibility.Visible)
                {
                    // The document is reached through dynamic, and scrollHeight is the full
                    // content height. The browser is sized to show all of it without scrolling,
                    // and the card gets 50 more pixels for the rest of its layout.
                    webBrowser.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight; 
                    this.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight + 50; //添加50像素的修正值  

                    //修改CSS属性overflow（溢出） 
                      string exec = "document.documentElement.style.overflow ='hidden'";
                      ((WebBrowser)sender).InvokeScript("execScript", new Object[] { exec, "JavaScript" });  
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, MainContent.loginWin, new string[] { ex.Message + Environment.NewLine + ex.StackTrace }); 
            }
        }
    }
}
