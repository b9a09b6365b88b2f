/*
 * Shows the main page's app grid with a web banner, a fetched list of class links and text links
 * that open configured URLs. The constructor adapts the layout for the postfix "4" and dark-style
 * modes and wires the handlers. Loaded adds the banner once and, outside postfix "4", fetches
 * classes on a worker thread and fills the panel on the dispatcher. Dragging an app runs across
 * three handlers that share obj, startPoint, my_cursor and isDragging: the press picks the item
 * and builds a cursor card, the move writes a temporary shortcut and runs the drag, and the
 * feedback handler draws the card.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SevenZip;
using TCoreAPI;
using I4Framework.Define;
namespace APPManager
{
    /// <summary>
    /// Interaction logic for AppList3.xaml
    /// </summary>
    public partial class AppList3 : UserControl
    {
        /// <summary>
        /// Points at the most recently constructed instance, set in the constructor, so other code
        /// can reach the control without holding a reference.
        /// </summary>
        public static AppList3 self;
        /// <summary>
        /// Cleared on the first Loaded event so the banner is added only once; Loaded fires again
        /// each time the control re-enters the visual tree.
        /// </summary>
        bool isFirstLoad = true;
        public AppList3()
        {
            InitializeComponent();
            AppList3.self = this;
            // In the postfix "4" layout the right column and top row shrink to zero width and
            // height, and the app panel is centred without outer margin, so only the app list
            // remains.
            if (MainContent.MainWindowPostfix == "4")
            {
                main_grid.ColumnDefinitions[1].Width = new GridLength(0);
                grid_right.Visibility = Visibility.Collapsed;
                grid.RowDefinitions[0].Height = new GridLength(0);
                scrollViewer_applist.Margin = new Thickness(0, 0, 0, 0);
                wrapPanel.Margin = new Thickness(0, 20, 0, 20);
                wrapPanel.HorizontalAlignment = HorizontalAlignment.Center;
            }
            //201912_v3.0.1: 深色風格
            if (MainContent.AppExtendedResources == "Dark")
            {
                // The wrap panel and the outer grid both get the same dark brush in the dark
                // style, so no lighter area shows between the items.
                wrapPanel.Background = new BrushConverter().ConvertFromString("#2D2D30") as SolidColorBrush;
                main_grid.Background = new BrushConverter().ConvertFromString("#2D2D30") as SolidColorBrush;
            }
            // Banner and class loading wait for Loaded instead of running here; the four link text
            // blocks share one handler that tells them apart by Tag.
            this.Loaded += AppList3_Loaded;           
            text_link1.MouseLeftButtonUp += text_link_MouseLeftButtonUp;
            text_link2.MouseLeftButtonUp += text_link_MouseLeftButtonUp;
            text_link3.MouseLeftButtonUp += text_link_MouseLeftButtonUp;
            text_link4.MouseLeftButtonUp += text_link_MouseLeftButtonUp;
            wrapPanel.PreviewMouseMove += wrapPanel_PreviewMouseMove;
            wrapPanel.PreviewMouseLeftButtonDown += wrapPanel_PreviewMouseLeftButtonDown;
            btn_applyAccount.Click += btn_applyAccount_Click;
            btn_manageAccount.Click += btn_manageAccount_Click;
            //201911
            if (Common.version_type == Common.VersionType.EvviViaOEM)
            {
                // Under this version type the items are stacked in columns instead of rows.
                wrapPanel.Orientation = Orientation.Vertical;
            }
        }
        public void SetBanner()
        {
            // Adds a 680-by-135 WebBrowser to the grid when a banner URL is configured; an empty
            // setting or the postfix "4" layout adds nothing, and a malformed URL throws in the
            // Uri constructor and is only logged.
            try
            {
                //v3.0: banner區塊取消
                if (MainContent.MainWindowPostfix == "4")
                {
                    return;
                }
                // Every [LOCALE] token in the configured URL is replaced by MainContent.url_locale
                // before the empty check.
                string url = Func.GetAppGlobalPermanentData("MainPageBannerUrl", "", false).Replace("[LOCALE]",MainContent.url_locale);
                if (url != "")
                {
                    Func.SystemLogger(Define.LogStatus.NORMAL, this, "[SetBanner] use WebBrowser to show banner");
                    WebBrowser webBrowser = new WebBrowser();
                    webBrowser.Source = new Uri(url);
                    webBrowser.Height = 135;
                    webBrowser.Width = 680;
                    webBrowser.Margin = new Thickness(0, 18, 0, 25);
                    webBrowser.HorizontalAlignment = HorizontalAlignment.Center;
                    // Each call appends another browser to the grid, which is why Loaded guards
                    // this call with isFirstLoad.
                    grid.Children.Add(webBrowser);
                }               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drag state shared by the mouse handlers: the press position in window coordinates, the
        /// item that was pressed, and the card used as the drag cursor.
        /// </summary>
        Point startPoint;
        AppListItemBig2 obj;
        Border my_cursor;
        private void wrapPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Recorded relative to the window (null) so it can be compared with positions
                // taken in the same coordinate space in PreviewMouseMove.
                startPoint = e.GetPosition(null);
                // Hit-tests the wrap panel at the press point for an app item; a press on empty
                // space leaves obj null, so no drag can start from it.
                obj = TreeHelper.TryFindFromPoint<AppListItemBig2>((UIElement)sender, e.GetPosition(wrapPanel));
                if (obj == null)
                {
                    return;
                }
                // No drag cursor card is built for an item whose install button is showing.
                if (obj.btn_install.Visibility == Visibility.Visible)
                {
                    return;
                }

                // The cursor card mirrors the item: its icon at 48 by 48 above its name in a block
                // 100 wide.
                System.Windows.Controls.Image image_cursor = new System.Windows.Controls.Image();
                image_cursor.Source = obj.image.Source;
                image_cursor.Width = 48;
                image_cursor.Height = 48;
               
                TextBlock text_cursor = new TextBlock();
                text_cursor.Text = obj.text.Text;
                text_cursor.FontSize = 15;
                text_cursor.TextWrapping = TextWrapping.Wrap;
                text_cursor.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                // A block line height of 15 inside a height of 30 shows at most two lines of the
                // name, so longer names are cut off.
                text_cursor.LineHeight = 15;
                text_cursor.Height = 30;
                text_cursor.Width = 100;
                text_cursor.TextAlignment = TextAlignment.Center;
                text_cursor.VerticalAlignment = VerticalAlignment.Center;
                text_cursor.Margin = new Thickness(0, 5, 0, 0);
                StackPanel panel_cursor = new StackPanel();
                panel_cursor.Orientation = Orientation.Vertical;
                panel_cursor.VerticalAlignment = VerticalAlignment.Center;
                panel_cursor.HorizontalAlignment = HorizontalAlignment.Center;
                panel_cursor.Children.Add(image_cursor);
                panel_cursor.Children.Add(text_cursor);
                // A white rounded card with a gray edge at 0.9 opacity; it is never placed in the
                // visual tree and is used only as the source for the cursor in
                // DragSource_GiveFeedback.
                my_cursor = new Border();
                my_cursor.Height = 99;
                my_cursor.Width = 102;
                my_cursor.Background = System.Windows.Media.Brushes.White;
                my_cursor.CornerRadius = new CornerRadius(5);
                my_cursor.Padding = new Thickness(0);
                my_cursor.BorderBrush = System.Windows.Media.Brushes.Gray;
                my_cursor.BorderThickness = new Thickness(1);
                // Display-mode formatting with ClearType rendering is set on the card so its text
                // is drawn with those options when it becomes the cursor image.
                my_cursor.SetValue(System.Windows.Media.TextOptions.TextFormattingModeProperty, System.Windows.Media.TextFormattingMode.Display);
                my_cursor.SetValue(System.Windows.Media.TextOptions.TextRenderingModeProperty, System.Windows.Media.TextRenderingMode.ClearType);
                my_cursor.Opacity = 0.9;
                my_cursor.Child = panel_cursor;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// True while DoDragDrop is running, so mouse moves that arrive during the drag cannot
        /// start a second one.
        /// </summary>
        bool isDragging = false;
        private void wrapPanel_PreviewMouseMove(object sender, MouseEventArgs e)
        {                     
            try
            {
                // A move without the left button ends any pending press by forgetting the item, so
                // a later move cannot drag it.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    if (obj != null)
                    {
                        obj = null;
                    }
                    return;
                }
                //201709 Drag
                Point mousePos = e.GetPosition(null);
                // The distance from the press point decides when a drag begins; for example, with
                // a minimum drag distance of 4, a move 3 pixels right and 5 down exceeds it
                // vertically and starts the drag.
                Vector diff = startPoint - mousePos;

                // A drag needs a pressed item whose dragDropEffect is not None, with no drag
                // already in progress.
                if (obj != null && obj.dragDropEffect != DragDropEffects.None && !isDragging && e.LeftButton == MouseButtonState.Pressed)
                {
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {

                        // The temporary shortcut is named after the app plus a culture-specific
                        // postfix from the global data; for example, appName "Quote" with an empty
                        // postfix gives "Quote.lnk" in the temp folder.
                        string shortcutFileName = Path.GetTempPath() + obj.appName + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false) + ".lnk";
                        try
                        {
                            System.Windows.DataObject dragDataObj = new System.Windows.DataObject();
                            // Only a Copy effect carries data: a shortcut that launches the
                            // manager exe with the arguments "run <appId>" from the app root,
                            // offered as a file drop list so the drop target receives a .lnk file.
                            // Other effects drag an empty data object.
                            if (obj.dragDropEffect == DragDropEffects.Copy)
                            {
                                ShellLink shellLink = new ShellLink();
                                shellLink.Target = Prop.AppRootPath + MainContent.AppManagerExeName;
                                shellLink.Arguments = "run " + obj.appId;
                                shellLink.WorkingDirectory = Prop.AppRootPath;
                                shellLink.Description = obj.appName;
                                shellLink.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                                shellLink.IconPath = obj.IconFileName.Replace('\\', '/');
                                shellLink.Save(shortcutFileName);
                                StringCollection filePath = new StringCollection();
                                filePath.Add(shortcutFileName);
                                dragDataObj.SetFileDropList(filePath);
                            }
                            isDragging = true;
                            // The feedback handler is attached only for the length of this drag
                            // and is detached once DoDragDrop returns.
                            GiveFeedbackEventHandler handler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            this.GiveFeedback += handler;
                            // Initialize the drag & drop operation
                            DragDrop.DoDragDrop(this, dragDataObj, obj.dragDropEffect);
                            this.GiveFeedback -= handler;
                            isDragging = false;
                        }
                        finally
                        {
                            // The shortcut is deleted after the drag ends, whether or not it was
                            // dropped, so the drop target has to copy it during the drop.
                            if (File.Exists(shortcutFileName))
                            {
                                File.Delete(shortcutFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the system drag cursor with a cursor built from my_cursor on every feedback
        /// event; UseDefaultCursors is turned off and the event is marked handled so WPF does not
        /// put its own cursor back.
        /// </summary>
        void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                System.Windows.Point point = System.Windows.Input.Mouse.GetPosition(null);
                System.Windows.Input.Mouse.SetCursor(CursorHelper.CreateCursor(my_cursor, 0, 0, 96, 96));
                // For a Copy drag the card is made visible on each feedback event.
                if (obj.dragDropEffect == DragDropEffects.Copy)
                {
                    my_cursor.Visibility = Visibility.Visible;
                }
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //201904
        void btn_manageAccount_Click(object sender, RoutedEventArgs e)
        {
            MainContent.self.ShowPage(Define.TabPage.GOAPPSTORE, 1, "", "");
        }
        void btn_applyAccount_Click(object sender, RoutedEventArgs e)
        {
            MainContent.OpenTradeAccount();
        }

        /// <summary>
        /// Each link text block carries a Tag of "1" to "4" that names the global setting holding
        /// its URL; any other tag does nothing, and a sender without a Tag throws and the error is
        /// logged.
        /// </summary>
        private void text_link_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                switch ((sender as TextBlock).Tag.ToString())
                {
                    case "1":
                        OpenLink(Func.GetAppGlobalPermanentData("BrokerUrl", "", false).ToString());
                        break;
                    case "2":
                        OpenLink(Func.GetAppGlobalPermanentData("CustomerServiceUrl", "", false).ToString());
                        break;
                    case "3":
                        OpenLink(Func.GetAppGlobalPermanentData("WeiboUrl", "", false).ToString());
                        break;
                    case "4":
                        OpenLink(Func.GetAppGlobalPermanentData("FBUrl", "", false).ToString());
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs on every Loaded event: the banner is added only on the first, while the class list
        /// is fetched again on each load outside the postfix "4" layout.
        /// </summary>
        private void AppList3_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    SetBanner();
                }
                //201904
                if (MainContent.MainWindowPostfix != "4")
                {
                    SetClass();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.NORMAL, this, "CloseSystem from btn_logout_Click");
            MainContent.self.CloseSystem(false, true, true);
        }

        /// <summary>
        /// Adding an element that is already a child of the panel would throw, so an existing item
        /// is left in place and only the border update runs.
        /// </summary>
        public void AddAppListItem(AppListItemBig2 item)
        {
            try
            {
                if (!wrapPanel.Children.Contains(item))
                {
                    wrapPanel.Children.Add(item);
                }
                UpdateItemBorder();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        void UpdateItemBorder()
        {
        }
        /// <summary>
        /// Removes the first item with the given appId from both the shared item list and the wrap
        /// panel; an unknown id changes nothing.
        /// </summary>
        public void RemoveAppListItem(string appid)
        {
            try
            {
                // Iterates a copy of the list so that removing from
                // MainContent.list_appListItemBig2 inside the loop does not break the enumeration.
                foreach (AppListItemBig2 v in MainContent.list_appListItemBig2.Cast<AppListItemBig2>().ToList())
                {
                    if (v.appId == appid)
                    {
                        if (MainContent.list_appListItemBig2.Contains(v))
                        {
                            MainContent.list_appListItemBig2.Remove(v);
                        }
                        // An item that is in the shared list but not shown in the panel is still
                        // removed from the list before the loop stops.
                        if (!wrapPanel.Children.Contains(v))
                        {
                            break;
                        }
                        wrapPanel.Children.Remove(v);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        //201904
        private void SetClass()
        {
            // Downloads the class list on a new thread so the UI stays responsive, then fills the
            // panel on the dispatcher; a blank ClassChoiceUrl setting skips the request.
            try
            {
                Thread actionThread = new Thread(() =>
                {
                    try
                    {
                        string urlClassChoice = Func.GetAppGlobalPermanentData("ClassChoiceUrl", "", false).Replace("[LOCALE]", MainContent.url_locale);

                        if (urlClassChoice != "")
                        {
                            //繼續拿class data
                            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(urlClassChoice + "&" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                            // The request URL ends with "&" plus the current time as
                            // yyyyMMddHHmmss, so each fetch uses a different URL and the
                            // configured URL is expected to already carry a query string; the
                            // shared proxy is used when one is set.
                            if (MainContent.m_proxy != null)
                            {
                                httpWebRequest.Proxy = MainContent.m_proxy;
                            }
                            httpWebRequest.Method = "GET";
                            // A single GET without keep-alive or 100-continue; GetResponse blocks
                            // this worker thread and throws on HTTP errors, which the outer catch
                            // logs.
                            httpWebRequest.KeepAlive = false;
                            httpWebRequest.ServicePoint.Expect100Continue = false;
                            httpWebRequest.ContentType = "text/plain";
                            using (Stream responseStream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream())
                            {
                                if (responseStream == null)
                                {
                                    responseStream.Close();
                                    return;
                                }
                                // The whole body is read here as UTF-8, so the work queued on the
                                // UI thread only has to handle a string.
                                Encoding encoding = Encoding.GetEncoding("utf-8");
                                StreamReader streamReader = new StreamReader(responseStream, encoding);
                                string html = streamReader.ReadToEnd();
                                streamReader.Close();
                                responseStream.Close();
                                // UI controls may only be changed on their dispatcher thread, so
                                // parsing and filling are queued there at Background priority.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate()
                                {
                                    try
                                    {
                                        // Eight hidden ClassItem slots are created on the first
                                        // fill only; later fetches reuse them.
                                        if (stackPanel_class.Children.Count == 0)
                                        {
                                            for(int i = 0; i < 8; i++)
                                            {
                                                ClassItem item = new ClassItem();
                                                item.text_className.Text = "";
                                                item.Tag = "";
                                                item.Margin = new Thickness(0, 10, 0, 0);
                                                item.Visibility = Visibility.Collapsed;
                                                stackPanel_class.Children.Add(item);
                                            }
                                        }
                                        if (html != null)
                                        {
                                            // A body that is not a JSON array yields null here and
                                            // leaves the panel unchanged.
                                            Newtonsoft.Json.Linq.JArray classArray = JsonConvert.DeserializeObject(html) as Newtonsoft.Json.Linq.JArray;
                                            if (classArray != null)
                                            {
                                                int index = 0;
                                                foreach (JObject o in classArray)
                                                {
                                                    // Filling stops after seven accepted entries: the
                                                    // first goes to the featured image and text, the
                                                    // next six to slots 1 to 6. Returning here also
                                                    // skips the hiding loop below.
                                                    if (index >= 7)
                                                    {
                                                        return;
                                                    }
                                                    // Entries that lack any of id, name, index or
                                                    // urlCourse are skipped without using up a position;
                                                    // an index that is not an integer throws, and the
                                                    // rest of the list is not processed.
                                                    if (o["id"] != null && o["name"] != null && o["index"] != null && o["urlCourse"] != null)
                                                    {
                                                        int ii = int.Parse(o["index"].ToString());
                                                        string classid = o["id"].ToString().Trim();
                                                        string title = o["name"].ToString().Trim();
                                                        string url = o["urlCourse"].ToString().Trim();
                                                        // A name with embedded image markup keeps only the
                                                        // text after the last '>', so "<img
                                                        // src=a.png>Basics" becomes "Basics".
                                                        if (title.Contains("<img"))
                                                        {
                                                            string[] arr = title.Split('>');
                                                            title = arr[arr.Length - 1].Trim();
                                                        }
                                                        // Position 0 is the featured class; its handlers are
                                                        // removed before they are added so repeated loads do
                                                        // not attach them twice.
                                                        if (index == 0)
                                                        {
                                                            stackPanel_firstClass.Visibility = Visibility.Visible;
                                                            image_firstClass.Tag = url;
                                                            image_firstClass.PreviewMouseLeftButtonUp -= image_firstClass_PreviewMouseLeftButtonUp;
                                                            image_firstClass.PreviewMouseLeftButtonUp += image_firstClass_PreviewMouseLeftButtonUp;
                                                            text_firstClass.Text = title;
                                                            text_firstClass.Tag = url;
                                                            text_firstClass.MouseLeftButtonUp -= text_MouseLeftButtonUp;
                                                            text_firstClass.MouseLeftButtonUp += text_MouseLeftButtonUp;
                                                        }
                                                        else
                                                        {
                                                            // Later entries go into the slot with the same
                                                            // position number, so slot 0 of stackPanel_class is
                                                            // never filled by this loop.
                                                            ClassItem classItem = stackPanel_class.Children[index] as ClassItem;
                                                            classItem.text_className.Text = title;
                                                            classItem.Tag = url;
                                                            classItem.Margin = new Thickness(0, 10, 0, 0);
                                                            classItem.Visibility = Visibility.Visible;
                                                        }
                                                        index++;
                                                    }
                                                }
                                                // Hides the slots from the array's length upward,
                                                // counting every array element and not only the
                                                // accepted ones; for example, 8 slots and a
                                                // 3-element array hide slots 7 down to 3.
                                                for (int i = stackPanel_class.Children.Count - 1; i > classArray.Count - 1; i--)
                                                {
                                                    stackPanel_class.Children[i].Visibility = Visibility.Collapsed;
                                                }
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
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                // The apartment state has to be set before Start, because it cannot be changed
                // once the thread is running.
                actionThread.SetApartmentState(ApartmentState.STA);
                actionThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Both featured-class handlers open the URL stored in the sender's Tag with "&amp;locale="
        /// and the current locale appended, so the stored URL is expected to already have a query
        /// string.
        /// </summary>
        private void image_firstClass_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Controls.Image item = sender as System.Windows.Controls.Image;
                if (item != null && item.Tag != null)
                {
                    OpenLink(item.Tag.ToString() + "&locale=" + MainContent.url_locale);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Does the same as the image handler, but for the featured class title text.
        /// </summary>
        private void text_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock item = sender as TextBlock;
                if (item != null && item.Tag != null)
                {
                    OpenLink(item.Tag.ToString() + "&locale=" + MainContent.url_locale) ;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Passes a non-empty URL to the shell's default handler and ignores an empty string.
        /// </summary>
        public void OpenLink(string url)
        {
            try
            {
                if (url != "")
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // If the shell launch throws, the error is logged and Internet Explorer is started
                // with the URL; an exception from this fallback is not caught here.
                if (url != "")
                {
                    // if failed, then we use iexplore
                    System.Diagnostics.Process.Start("iexplore", url);
                }
            }
        }

        /// <summary>
        /// The vertical bar is hidden while the pointer is outside the list; Hidden still lets the
        /// content scroll, and entering the list shows the bar again when it is needed.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewer_applist.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            scrollViewer_applist.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
