/*
 * Loads the system message log file into a list of SystemMessageLogItem cards and lets the user
 * filter them by type. The constructor reads the file once through ReadMessageLog, which parses
 * each line and passes the fields to AddLogItem. AddLogItem is public, so later messages can be
 * added the same way. Each card is inserted at the top and hidden at once if it does not match the
 * filter held in m_type. The filter buttons restyle themselves to mark the selection and call
 * ChangeType, which walks every card and sets its visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Func = I4Framework.Func;
using Prop = I4Framework.Prop;
using System.IO;
using System.Diagnostics; 

namespace APPManager
{
    public partial class SystemMessageLogViewer : UserControl
    {
        /// <summary>
        /// Current filter: 0 shows all cards, and any other value shows only cards whose type
        /// equals it. AddLogItem reads it so that cards added after a filter change obey that
        /// filter too.
        /// </summary>
        private int m_type = 0;
        public SystemMessageLogViewer()
        {
            InitializeComponent();
            ReadMessageLog();
            if (MainContent.AppExtendedResources == "Dark") // Dark
            {
                border.Background = 
                    new System.Windows.Media.BrushConverter().ConvertFromString("#252525") as System.Windows.Media.Brush;
                grid.Background =  
                    new System.Windows.Media.BrushConverter().ConvertFromString("#2D2D30") as System.Windows.Media.Brush;

                // In dark mode btn1 starts with the selected style, matching the initial m_type of
                // 0, because btn_Click maps Tag "0" to btn1.
                btn1.Style = Func.GetResource("APPM.SystemSettingItemSmall2_Selected") as System.Windows.Style;
                btn2.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                btn3.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                btn4.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                btn5.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                btn6.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                btn7.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                btn8.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
            }

            // The last filter button is offered only when at least one of the two executable paths
            // is non-empty.
            if (MainContent.mc_exe32 != "" || MainContent.mc_exe64 != "")
            { 
                btn8.Visibility = Visibility.Visible;
            }
            else
            { 
                btn8.Visibility = Visibility.Collapsed;
            }
        }

        public void ChangeType(int type)
        {
            try
            {
                m_type = type;
                foreach (SystemMessageLogItem item in stackPanel.Children )
                {
                    // Type 0 makes every card visible, including cards hidden by an earlier
                    // filter.
                    if (type == 0) // 全部
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Example: with type 3, a card of type 3 stays visible, and cards of type
                        // 0 or 1 are collapsed.
                        if (item.type == type)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                // A click that leaves the button unchecked changes nothing. The Tag must hold an
                // integer; a bad value is caught and logged.
                if (rb.IsChecked == true)
                {
                    int type = int.Parse(rb.Tag.ToString());
                    ChangeType(type);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void ReadMessageLog()
        {
            try
            {
                var logFilePath = Prop.AppGlobalRootPath + @"\Logs\SystemMessageLog.txt";
                if (System.IO.File.Exists(logFilePath))
                {
                    List<string> lines = new List<string>();
                    System.IO.StreamReader sr = new System.IO.StreamReader(logFilePath);
                    string l = null;
                    while ((l = sr.ReadLine()) != null)
                    {
                        // Each stored message occupies one physical line, with "{,}" standing for
                        // a line break inside it. The marker is turned back into a newline before
                        // parsing.
                        l = l.Replace("{,}", Environment.NewLine);
                        lines.Add(l);
                    }
                    // All lines are read and the reader is closed before any card is built.
                    sr.Close();

                    foreach (var text in lines)
                    {
                        try
                        {
                            // Fields are bracketed and separated by ']', so the number of pieces
                            // tells the format. Seven or more pieces add type, code and URL; six
                            // add type and code; five add type only; four carry just app id, title
                            // and message. Example: "[X][1][7][id][T][hello" splits into 6 pieces,
                            // giving type "1", code "7", appId "id", title "T" and msg "hello"
                            // once the leading '[' is removed. A trailing ']' adds an empty last
                            // piece and moves a line into the next larger format.
                            string[] strs = text.Split(new Char[] { ']' });
                            string time = "";
                            string date = "";
                            string appId = "";
                            string title = "";
                            string msg = "";
                            // The defaults of "0" keep int.Parse working for the shorter formats,
                            // which carry no type or code.
                            string type = "0";
                            string code = "0";
                            string url = "";
                            if (strs.Length > 6) // v3 (with URL)
                            {
                                time = strs[0];
                                date = strs[0];
                                type = strs[1];
                                code = strs[2];
                                appId = strs[3];
                                title = strs[4];
                                url = strs[5];
                                msg = strs[6];
                            }
                            else  if (strs.Length > 5) // v2
                            {
                                time = strs[0];
                                date = strs[0];
                                type = strs[1];
                                code = strs[2];
                                appId = strs[3];
                                title = strs[4];
                                msg = strs[5];
                            }
                            else if (strs.Length > 4)
                            {
                                time = strs[0];
                                date = strs[0];
                                type = strs[1];
                                appId = strs[2];
                                title = strs[3];
                                msg = strs[4];
                            }
                            else if (strs.Length > 3)
                            {
                                time = strs[0];
                                date = strs[0];
                                appId = strs[1];
                                title = strs[2];
                                msg = strs[3];
                            }
                            else
                            {
                                // Lines with fewer than 4 pieces are skipped without logging.
                                continue; // e.g. 無效值
                            }

                            // Splitting on ']' leaves each piece starting with '[', which these
                            // checks strip. A piece without one is kept as it is.
                            if (time.StartsWith("["))
                            {
                                time = time.Substring(1);
                            }

                            if (date.StartsWith("["))
                            {
                                date = date.Substring(1);
                            }

                            if (appId.StartsWith("["))
                            {
                                appId = appId.Substring(1);
                            }

                            if (title.StartsWith("["))
                            {
                                title = title.Substring(1);
                            }

                            if (msg.StartsWith("["))
                            {
                                msg = msg.Substring(1);
                            }

                            if (type.StartsWith("["))
                            {
                                type = type.Substring(1);
                            }

                            if (code.StartsWith("["))
                            {
                                code = code.Substring(1);
                            }

                            if (url.StartsWith("["))
                            {
                                url = url.Substring(1);
                            }

                            // Both values come from the first field: its first 5 characters, and 8
                            // characters starting at index 6. A first field shorter than 14
                            // characters throws here, and the per-line catch logs it, skipping
                            // only that line.
                            time = time.Substring(0, 5);
                            date = date.Substring(6, 8);

                            AddLogItem(title, msg, date, time, appId, int.Parse(type), int.Parse(code), url);
                        }
                        catch (Exception ex)
                        {
                            // A bad line is logged and the loop moves on to the next one. The
                            // outer catch covers failures in opening or reading the file.
                            Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds one card from parsed fields and chooses between HTML and plain-text display. It
        /// then applies the current filter, looks up an icon for appid and puts the card at the top
        /// of the list. Any exception before the final insert is logged, and the card is not added.
        /// </summary>
        public void AddLogItem(string title, string msg, string time, string date, string appid, int type, int code, string url)
        {
            try
            {
                SystemMessageLogItem lItem = new SystemMessageLogItem();
                lItem.txt_appname.Text = title;
                // Any of these tag or entity fragments sends the message to the web browser. This
                // is a plain substring test, so text that merely contains them is rendered as HTML
                // too.
                if (msg.Contains("<br") ||
                    msg.Contains("&nbsp") ||
                    msg.Contains("<p") ||
                    msg.Contains("<a") ||
                    msg.Contains("<img"))
                {
                    lItem.webBrowser.Visibility = Visibility.Visible;

                    // The message is wrapped in a minimal page that declares UTF-8, turns
                    // scrolling off and uses theme-matching colors. The card resizes itself when
                    // this page finishes loading.
                    string html = "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>";
                    if (MainContent.AppExtendedResources == "Dark") // Dark
                    {
                        html += "<body bgcolor='#333337' scroll='no'>";
                        html += "<font size='2' color='#D1D1D1'>";
                    }
                    else
                    {
                        html += "<body scroll='no'>";
                        html += "<font size='2'>";
                    }
                    html += msg;
                    html += "</font>";
                    html += "</body>";

                    lItem.webBrowser.NavigateToString(html);
                }
                else
                {
                    lItem.txt_info.Visibility = Visibility.Visible;
                    lItem.txt_info.Text = msg;
                }

                lItem.txt_time.Text = time;
                lItem.txt_date.Text = date;
                lItem.type = type;
                // Stored as text; the card shows it only in its Loaded handler, which runs after
                // the card is inserted below.
                lItem.msgCode = code.ToString();
                lItem.txt_url.Text = url;
                // The link line appears only when a URL was parsed, which only the longest log
                // format supplies.
                if (lItem.txt_url.Text != null && lItem.txt_url.Text != "")
                {
                    lItem.txt_url.Visibility = Visibility.Visible;
                }

                // 顯示過慮
                if (m_type != 0 && m_type != type) //不處理lvl=0: 系統(正常)泡泡
                {
                    // Example: with m_type 2, a new card of type 5 is collapsed and one of type 2
                    // is shown. Every card is shown while m_type is 0.
                    lItem.Visibility = Visibility.Collapsed;
                }

                //取得App圖示
                bool bFind = false;
                try
                {
                    #region 寫入AppImage(優化讀取)
                    // The list that holds the app icons depends on the product version and on the
                    // NewAppManager or MainWindowPostfix setting. Each branch copies the image of
                    // the first matching item that has one.
                    if (Common.version_type == Common.VersionType.EvviViaOEM ||
                        Common.version_type == Common.VersionType.SolviTec)
                    {
                        foreach (UIElement ui in AppList.self.stackPanel1.Children)
                        {
                            var adi = ui as AppListItem;
                            if (adi != null && (adi).appId == appid)
                            {
                                if (adi.image.Source != null)
                                {
                                    lItem.image.Source = adi.image.Source;
                                    bFind = true;
                                    break;
                                }
                            }
                        }
                        // break only leaves the first loop, so the second panel is still searched,
                        // and a match there replaces the icon taken from the first.
                        foreach (UIElement ui in AppList.self.stackPanel2.Children)
                        {
                            var adi = ui as AppListItem;
                            if (adi != null && (adi).appId == appid)
                            {
                                if (adi.image.Source != null)
                                {
                                    lItem.image.Source = adi.image.Source;
                                    bFind = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (MainContent.NewAppManager == "1")
                        {
                            foreach (UIElement ui in AppManagement.self.stackPanel.Children)
                            {
                                var adi = ui as AppListItemSmall;
                                if (adi.appId == appid)
                                {
                                    if (adi.image.Source != null)
                                    {
                                        lItem.image.Source = adi.image.Source;
                                        bFind = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (MainContent.NewAppManager == "2" ||
                            MainContent.MainWindowPostfix == "4") // 與v1相同樣式的V3程式
                        {
                            foreach (UIElement ui in AppList3.self.wrapPanel.Children)
                            {
                                var adi = ui as  AppListItemBig2;
                                if (adi.appId == appid)
                                {
                                    if (adi.image.Source != null)
                                    {
                                        lItem.image.Source = adi.image.Source;
                                        bFind = true;
                                        break;
                                    }
                                }
                            }
                        } 
                    }
                    #endregion 寫入AppImage
                }
                catch (Exception ex)
                {
                    // Any failure during the lookup resets bFind, even one after an icon was
                    // copied, so the main window icon is used instead.
                    bFind = false;
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                } 
                if (!bFind) // 找不到圖示的話則用主程式
                {
                    lItem.image.Source = Prop.MainWindow.Icon ;
                }

                // Because every card goes to index 0, lines read later from the file end up above
                // earlier ones.
                stackPanel.Children.Insert(0,lItem); //新的放在最上面
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
         
        /// <summary>
        /// Shared handler for the eight filter buttons. Each Tag from "0" to "7" selects btn1 to
        /// btn8, and the same Tag is the type passed to ChangeType.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        { 
            try
            {
                // Every button is first reset to the unselected style of the current theme, so
                // only the clicked one ends up with the selected look.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    btn1.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                    btn2.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                    btn3.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                    btn4.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                    btn5.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                    btn6.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                    btn7.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                    btn8.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as System.Windows.Style;
                }
                else
                {
                    btn1.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                    btn2.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                    btn3.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                    btn4.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                    btn5.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                    btn6.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                    btn7.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                    btn8.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                }
                 
                var style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                if (MainContent.AppExtendedResources == "Dark")
                {
                    style = Func.GetResource("APPM.SystemSettingItemSmall2_Selected") as System.Windows.Style;
                }

                var t = (sender as Button).Tag.ToString() ;
                switch (t)
                {
                    case "0":
                        btn1.Style = style; 
                        break;
                    case "1":
                        btn2.Style = style; 
                        break;
                    case "2":
                        btn3.Style = style; 
                        break;
                    case "3":
                        btn4.Style = style; 
                        break;
                    case "4":
                        btn5.Style = style; 
                        break;
                    case "5":
                        btn6.Style = style; 
                        break;
                    case "6":
                        btn7.Style = style; 
                        break;
                    case "7":
                        btn8.Style = style; 
                        break;
                }

                // A numeric Tag outside "0" to "7" highlights no button but still becomes the
                // filter. A non-numeric Tag throws and is logged.
                int type = int.Parse(t.ToString());
                ChangeType(type);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            } 
        }
    }
}
