/*
 * Routes topics published through the member API to UI actions, each matched by an exact,
 * case-sensitive string compare on the topic name. Every case except CheckPageCode does its work
 * inside Dispatcher.Invoke, so the publisher waits until the UI work, including any modal dialog,
 * has finished. Settlement messages open or reuse one window per broker and can publish an ",OK"
 * reply on the same API. Remote button requests look for a running copy of an app to record its
 * window placement and queue a launch request before an update. ShowForm and ShowForm2 parse a
 * page and position string, and ExecRunAsApp either runs an installed app or reports that it is
 * missing. Errors inside each case are logged and not rethrown.
 */
namespace APPManager
{
    using Button = System.Windows.Controls.Button;
    using I4Framework;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    using APPManager.SystemManager;
    using System.Windows.Threading;
    using System.Windows.Resources;
    using System.Windows.Markup;


    public partial class MainContent : UserControl, IComponentConnector
    {
        /// <summary>
        /// Handles one published topic: strTopic picks the case and strParam carries its text
        /// payload, which every case parses in its own format. Topic names with no matching case
        /// reach the default branch and do nothing. The ref pVarRet is never assigned here, so the
        /// caller sees whatever value it passed in.
        /// </summary>
        private void MemberAPI_OnTopicPublish(string strTopic, int lParam, string strParam, ref object pVarRet)
        {
            switch (strTopic)
            {
                case "CTP_SETTLEMENT":
                    {
                        // Invoke is synchronous, so the settlement window is created and shown on
                        // the UI thread and the publisher blocks until this lambda ends. A return
                        // inside the lambda ends only the lambda, not the switch.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                string strBroker = "";
                                ShowSettlementWindow ssw = null;
                                // The payload shape decides the mode: four or more '@'-separated
                                // parts select mode 1, and anything shorter is parsed the other
                                // way below with mode 0. For example "B1@a@b@c" splits into four
                                // parts, giving broker "B1" and mode 1.
                                string[] arrBroker = strParam.Split(new char[] { '@' });

                                if (arrBroker.Count() >= 4)
                                {
                                    strBroker = arrBroker[0];

                                    // dict_settlementWin keeps one window per broker key. A repeat
                                    // message for a known broker is passed to the existing window
                                    // through ShowMessage instead of opening a second window.
                                    if (dict_settlementWin.ContainsKey(strBroker))
                                    {
                                        ssw = dict_settlementWin[strBroker];
                                        ssw.ShowMessage(strParam, 1);
                                    }
                                    else
                                    {
                                        ssw = new ShowSettlementWindow(strParam, 1);
                                        // The indexer adds the key or replaces an existing value,
                                        // so it cannot throw on a duplicate key.
                                        dict_settlementWin[strBroker] = ssw;
                                    }
                                }
                                else
                                {
                                    // Fallback parse: the broker is the text before the first ':'
                                    // and then before the first '@'. For example "B1@acc:text"
                                    // gives arr[0] "B1@acc" and then "B1". With no ':' at all,
                                    // strBroker stays "", so every such message shares the empty
                                    // key and its one window.
                                    string[] arr = strParam.Split(new char[] { ':' });

                                    if (arr.Length > 1)
                                    {
                                        strBroker = arr[0];
                                        // Split always returns at least one element, so index 0
                                        // exists even when there is no '@'.
                                        strBroker = strBroker.Split(new char[] { '@' })[0];
                                    }

                                    if (dict_settlementWin.ContainsKey(strBroker))
                                    {
                                        ssw = dict_settlementWin[strBroker];
                                        ssw.ShowMessage(strParam, 0);
                                    }
                                    else
                                    {
                                        ssw = new ShowSettlementWindow(strParam, 0);
                                        dict_settlementWin[strBroker] = ssw;
                                    }
                                }

                                // An "Algo" or empty login key forces the auto-check flag to "1".
                                // Any other login reads the common property
                                // ShowAutoCheckSettlement, which defaults to "0" and so leaves
                                // auto-check off.
                                string logon_account = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                                string show_auto_check_settlement = "";
                                if (logon_account == "Algo" || logon_account == "")
                                {
                                    show_auto_check_settlement = "1";
                                }
                                else
                                {
                                    show_auto_check_settlement = Func.GetAppCommonProperty("ShowAutoCheckSettlement", "0").ToString();
                                }

                                // With the double negation removed, this branch runs only when the
                                // broker is in list_autoCheckSettlement_account and the flag is
                                // not "0". The reply is then published at once, and the window is
                                // neither shown nor activated, and no web page is opened. The
                                // window is still kept in dict_settlementWin.
                                if (!(list_autoCheckSettlement_account.Contains(strBroker) == false || show_auto_check_settlement == "0"))
                                {
                                    SystemLogger(Define.LogStatus.debug, this, $"send topic CTP_SETTLEMENT lParam=0 strParam={ssw.broker_acc},OK");
                                    memberAPI.TopicPublish("CTP_SETTLEMENT", 0, ssw.broker_acc + ",OK", "");
                                    return;
                                }

                                // Show returns without waiting for the user, so the steps below
                                // run right after the window appears. A failure here is logged and
                                // does not stop the web page step.
                                try
                                {
                                    ssw.Show();
                                    ssw.Activate();
                                }
                                catch (Exception e)
                                {
                                    SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                                }

                                // show web page
                                try
                                {
                                    // Writes each suppressed broker to the debug log, so the log
                                    // shows the list's contents at the moment the decision is
                                    // made.
                                    foreach (var item in list_do_not_show_margin_center_url)
                                    {
                                        SystemLogger(Define.LogStatus.debug, this, "list_do_not_show_margin_center_url......" + item);
                                    }

                                    // list_do_not_show_margin_center_url works as a one-time
                                    // suppression. If the broker is listed, the page is skipped
                                    // and that entry is removed, so the next settlement message
                                    // for the same broker opens the page again.
                                    if (list_do_not_show_margin_center_url.Contains(strBroker) == false)
                                    {
                                        SystemLogger(Define.LogStatus.debug, this, "list_do_not_show_margin_center_url do not have " + strBroker + " -> show web page");
                                        // The URL comes from global permanent data. An empty value
                                        // opens nothing, and any other value goes straight to
                                        // Process.Start. Errors in this block are swallowed
                                        // without logging.
                                        string webPage = Func.GetAppGlobalPermanentData("MarginCenterUrl", "", false);
                                        if (webPage != "")
                                        {
                                            Process.Start(new ProcessStartInfo(webPage));
                                        }
                                    }
                                    else
                                    {
                                        list_do_not_show_margin_center_url.Remove(strBroker);
                                        SystemLogger(Define.LogStatus.debug, this, "list_do_not_show_margin_center_url remove " + strBroker);
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignore errors.
                                }

                                // Because Show does not block, this reads whatever DialogResult
                                // the window holds at this moment. Null counts as not accepted,
                                // and no reply is sent.
                                try
                                {
                                    // The null test must come first, because casting a null bool?
                                    // to bool throws InvalidOperationException.
                                    if (ssw.DialogResult != null && (bool)ssw.DialogResult == true)
                                    {
                                        SystemLogger(Define.LogStatus.debug, this, $"send topic CTP_SETTLEMENT lParam=0 strParam={ssw.broker_acc},OK");
                                        memberAPI.TopicPublish("CTP_SETTLEMENT", 0, ssw.broker_acc + ",OK", "");
                                    }
                                }
                                catch (Exception e)
                                {
                                    SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }
                            catch (Exception e)
                            {
                                SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                        break;
                    }
                case "Notice":
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // The payload must be a JSON object with Title and Msg; AppID is
                                // optional. Valid JSON that is not an object makes the 'as' cast
                                // yield null, so msg["Title"] throws. A missing Title or Msg
                                // returns null from the indexer and then throws on ToString. Both
                                // cases are logged together with the topic and payload. The JSON
                                // literal null gives a null result and shows nothing. For example
                                // {"Title":"T","Msg":"M"} shows T and M with AppID "".
                                object notice = JsonConvert.DeserializeObject(strParam);
                                if (notice != null)
                                {
                                    JObject msg = notice as JObject;
                                    string Title = msg["Title"].ToString();
                                    string Msg = msg["Msg"].ToString();
                                    string AppID = "";
                                    if (msg["AppID"] != null)
                                    {
                                        AppID = msg["AppID"].ToString();
                                    }

                                    // Only Title, Msg and AppID come from the payload; every other
                                    // argument is fixed.
                                    ShowSystemTrayMessage(Title, Msg, "", AppID, "", false, 0, 0, "", "", "", "", true);
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        }));
                        break;
                    }
                case "RemoteUIButton":
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // Computes the beta level: 2 when UpdateBeta is "2", or when
                                // UpdateBeta is "1" and the OnlyRelease property is "0". Otherwise
                                // it stays 0, and only 0 matters for the check below.
                                int UpdateBeta_int = 0;
                                if (UpdateBeta == "2")
                                {
                                    UpdateBeta_int = 2;
                                }
                                else if (UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                                {
                                    UpdateBeta_int = 2;
                                }

                                // When alertAppid holds "TCore" and the beta level is 0, the
                                // request ends after a modal dialog (kind 8). No process is
                                // inspected and no update is queued.
                                if (alertAppid.ContainsKey("TCore") && UpdateBeta_int == 0)
                                {
                                    DialogWindow ntd = new DialogWindow(8, true, "", "", true);
                                    // If setting Owner throws, the dialog becomes a standalone
                                    // window: centered on screen, shown in the taskbar, and titled
                                    // from the login window resource plus the postfix for the
                                    // current culture.
                                    try
                                    {
                                        ntd.Owner = App.Current.MainWindow;
                                        // With an owner, only postfix "4" forces screen centering;
                                        // other postfixes keep the dialog's default startup
                                        // location.
                                        if (MainWindowPostfix == "4")
                                        {
                                            ntd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        ntd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        ntd.ShowInTaskbar = true;

                                        ntd.Title =
                                            Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() +
                                            Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);

                                    }

                                    // ShowDialog blocks until the user closes the dialog. Because
                                    // this runs inside Dispatcher.Invoke, the publishing caller
                                    // stays blocked for that time too.
                                    ntd.ShowDialog();
                                    return;
                                }

                                // The payload is comma-separated. arr[0] is the app id and arr[6],
                                // when present, is copied into RemoteMode. No other field is read
                                // here, and an empty payload gives AppID "".
                                var arr = strParam.Split(new char[] { ',' });
                                string AppID = arr[0];
                                string RemoteMode = "";

                                // WMI's Win32_Process supplies the executable path and command
                                // line, and the join with Process.GetProcesses pairs them with
                                // Process objects by id. WMI returns ProcessId as a boxed uint32,
                                // so it must be unboxed as uint before the int conversion; a
                                // direct (int) cast would throw. Both using blocks dispose the WMI
                                // searcher and the collection.
                                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                using (ManagementObjectCollection objects = searcher.Get())
                                {
                                    var query = from p in Process.GetProcesses()
                                                join mo in objects.Cast<ManagementObject>()
                                                on p.Id equals (int)(uint)mo["ProcessId"]
                                                select new
                                                {
                                                    Process = p,
                                                    Path = (string)mo["ExecutablePath"],
                                                    CommandLine = (string)mo["CommandLine"],
                                                };
                                    // Only the first process whose path lies under
                                    // AppFiles\<AppID>\ is used. A process with a null path
                                    // throws inside the try; that error is logged and the loop
                                    // moves on.
                                    foreach (var item in query)
                                    {
                                        try
                                        {
                                            string path = item.Path;
                                            // The root path is joined with no separator, so it
                                            // must end in a backslash for the prefix to match. For
                                            // example root "C:\M\" and AppID "X" give the prefix
                                            // "C:\M\AppFiles\X\".
                                            string app_root_path = Prop.AppRootPath;

                                            if (path.StartsWith(app_root_path + "AppFiles\\" + AppID + "\\"))
                                            {
                                                int ProcessId = item.Process.Id;
                                                MyProcess2 myPro = new MyProcess2();
                                                // The window handle is looked up from the process
                                                // id, and GetWindowPlacement fills info2 with the
                                                // window's normal (restored) bounds and its show
                                                // state.
                                                IntPtr p_handle = myPro.FindWindowsHandle(ProcessId);
                                                WINDOWPLACEMENT info2;
                                                info2 = new WINDOWPLACEMENT();
                                                GetWindowPlacement(p_handle, ref info2);

                                                // The code reads the rectangle's Width and Height as
                                                // the right and bottom edges and subtracts x and y
                                                // to get the size. For example X=100, Y=50,
                                                // Width=900, Height=650 gives a size of 800 by 600,
                                                // which is kept.
                                                int x = info2.rcNormalPosition.X;
                                                int y = info2.rcNormalPosition.Y;
                                                int right = info2.rcNormalPosition.Width;
                                                int bottom = info2.rcNormalPosition.Height;
                                                int showCmd = info2.showCmd;

                                                string w8 = "";

                                                if (arr.Length > 6)
                                                {
                                                    w8 = arr[6];
                                                }

                                                int width = right - x;
                                                int height = bottom - y;
                                                // A window narrower or shorter than 300 sends -1 for
                                                // right and bottom. For example X=100 and Width=350
                                                // gives a width of 250, so both become -1 while x, y
                                                // and showCmd are still sent.
                                                if (width < 300 || height < 300)
                                                {
                                                    right = -1;
                                                    bottom = -1;
                                                }

                                                // RemoteMode has the form
                                                // AppID,x,y,right,bottom,showCmd,w8. When the
                                                // payload has fewer than seven fields, w8 is "" and
                                                // the string ends with a comma.
                                                RemoteMode = AppID + "," + x.ToString() + "," + y.ToString() + "," + right.ToString() + "," + bottom.ToString() + "," + showCmd.ToString() + "," + w8;
                                                break;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Func.SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                                        }
                                    }
                                }


                                // Picks the list to search: NewAppManager "1" or "2", or postfix
                                // "4", use AppManagement's small items; any other setting uses the
                                // older AppList items.
                                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                                {
                                    // Switches to page 2 (column 1) first, then searches the
                                    // small-item list.
                                    ShowPage(2, 1, "", "");
                                    // The typed foreach casts every child to AppListItemSmall. A
                                    // child of another type throws InvalidCastException, which the
                                    // outer handler logs, and the search stops. The null test only
                                    // skips null children.
                                    foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                    {
                                        if (item != null)
                                        {
                                            if (item.appId == AppID)
                                            {
                                                // Only the first item with this id is considered. If
                                                // its id is not in hash_update_app, nothing is
                                                // queued or updated and the request ends quietly.
                                                if (!self.hash_update_app.ContainsKey(item.appId))
                                                {
                                                    break;
                                                }
                                                // hash_waitToExec_app holds one launch request per
                                                // app id, and a newer request overwrites an older
                                                // one. It stores the raw payload when no running
                                                // process matched, or RemoteMode with the captured
                                                // placement when one did, before the item's update
                                                // starts.
                                                if (RemoteMode == "")
                                                {
                                                    hash_waitToExec_app[AppID] = strParam;
                                                }
                                                else
                                                {
                                                    hash_waitToExec_app[AppID] = RemoteMode;
                                                }

                                                item.DoUpdate(false, true, false, true);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The older list uses an 'as' cast, so children of other types
                                    // are skipped instead of throwing. The rest follows the same
                                    // rules as the branch above, with DoUpdate's two-argument
                                    // overload.
                                    foreach (var item1 in AppList.self.stackPanel1.Children)
                                    {
                                        AppListItem item = item1 as AppListItem;
                                        if (item != null)
                                        {
                                            if (item.appId == AppID)
                                            {
                                                if (!self.hash_update_app.ContainsKey(item.appId))
                                                {
                                                    break;
                                                }
                                                if (RemoteMode == "")
                                                {
                                                    hash_waitToExec_app[AppID] = strParam;
                                                }
                                                else
                                                {
                                                    hash_waitToExec_app[AppID] = RemoteMode;
                                                }
                                                item.DoUpdate(false, true);
                                                break;
                                            }
                                        }
                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        }));
                        break;
                    }
                case "ShowForm":
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // -1 marks "no position". The values stay -1 unless a token with
                                // exactly two comma parts is found.
                                double tx = -1;
                                double ty = -1;

                                // Postfix "4" only fills the store window's empty content with
                                // page1_3 and opens the app store tab. The payload is ignored and
                                // ShowMainWindow is not called.
                                if (MainWindowPostfix == "4")
                                {
                                    if (appStoreWin.Context.Content == null)
                                    {
                                        appStoreWin.Context.Content = page1_3;
                                    }
                                    ShowPage(Define.TabPage.GOAPPSTORE, 1, "", "");
                                }
                                else
                                {
                                    if (MainWindowPostfix == "4")
                                    {
                                        ShowMainWindow(true, -1, -1);
                                        return;
                                    }

                                    // Space-separated tokens, three forms. Three or more tokens:
                                    // token 1 is an app id whose info page opens, token 2 is
                                    // "x,y", and token 0 is not read. Two tokens: token 0 is
                                    // "row,column" or a page number, and token 1 is "x,y". One
                                    // token: "x,y". For example "3,2 100,200" gives ShowPage(3,2)
                                    // and a position of 100,200.
                                    var arr = strParam.Split(new Char[] { ' ' });

                                    if (arr.Length > 2)
                                    {
                                        // NewAppManager "1" skips the info page, but the
                                        // coordinates are still parsed.
                                        if (NewAppManager != "1")
                                        {
                                            // NewAppManager "2" searches AppList3's wrap panel and
                                            // lets the matching item open its own info page. An
                                            // unknown id does nothing.
                                            if (NewAppManager == "2" || MainWindowPostfix == "4")
                                            {
                                                AppListItemBig2 atItem = null;
                                                foreach (var i in AppList3.self.wrapPanel.Children)
                                                {
                                                    AppListItemBig2 item = i as AppListItemBig2;
                                                    if (item != null)
                                                    {
                                                        if (item.appId == arr[1])
                                                        {
                                                            atItem = item;
                                                            break;
                                                        }
                                                    }
                                                }

                                                if (atItem != null)
                                                {
                                                    atItem.GoToInfoPage();
                                                }
                                            }
                                            else
                                            {
                                                AppListItem atItem = null;
                                                foreach (var i in AppList.self.stackPanel1.Children)
                                                {
                                                    AppListItem item = i as AppListItem;
                                                    if (item != null)
                                                    {
                                                        if (item.appId == arr[1])
                                                        {
                                                            atItem = item;
                                                            break;
                                                        }
                                                    }
                                                }

                                                if (atItem != null)
                                                {
                                                    // AppInfoPage.self is one shared instance, created
                                                    // the first time it is needed. Every field is
                                                    // overwritten from the matching item before it
                                                    // becomes the content, so no data from an earlier
                                                    // app remains.
                                                    if (AppInfoPage.self == null)
                                                    {
                                                        AppInfoPage.self = new AppInfoPage();
                                                    }

                                                    AppInfoPage.self.appId = atItem.appId;
                                                    AppInfoPage.self.appName = atItem.appName;
                                                    AppInfoPage.self.image.Source = atItem.image.Source;
                                                    AppInfoPage.self.appVersion = atItem.appVersion;
                                                    AppInfoPage.self.appNewVersion = atItem.appNewVersion;
                                                    AppInfoPage.self.exeFileName = atItem.ExeFileName;
                                                    AppInfoPage.self.statusCode = atItem.statusCode;
                                                    self.Context.Content = AppInfoPage.self;
                                                }
                                            }
                                        }


                                        // Exactly two comma parts are needed. A part that fails to
                                        // parse sets its value to 0, not -1, because TryParse
                                        // writes its default on failure; for example "abc,200"
                                        // gives tx 0 and ty 200.
                                        var arr2 = arr[2].Split(new Char[] { ',' });
                                        if (arr2.Length == 2)
                                        {
                                            double.TryParse(arr2[0], out tx);
                                            double.TryParse(arr2[1], out ty);
                                        }
                                    }
                                    else if (arr.Length > 1)
                                    {
                                        var arr1 = arr[0].Split(new Char[] { ',' });

                                        if (arr1.Length > 1)
                                        {
                                            // A failed int parse leaves 0, which fails the >= 1
                                            // test, so "0,2" or "a,2" change no page.
                                            int row = -1;
                                            int column = -1;
                                            int.TryParse(arr1[0], out row);
                                            int.TryParse(arr1[1], out column);
                                            if (row >= 1 && column >= 1)
                                            {
                                                ShowPage(row, column, "", "");
                                            }
                                        }
                                        else
                                        {
                                            // A single number opens that page in column 1; for
                                            // example "5 10,20" calls ShowPage(5,1).
                                            int page_no = -1;
                                            if (int.TryParse(arr[0], out page_no))
                                            {
                                                ShowPage(page_no, 1, "", "");
                                            }
                                        }

                                        var arr2 = arr[1].Split(new Char[] { ',' });
                                        if (arr2.Length == 2)
                                        {
                                            double.TryParse(arr2[0], out tx);
                                            double.TryParse(arr2[1], out ty);
                                        }
                                    }
                                    else if (arr.Length == 1)
                                    {
                                        // The one-token form only sets a position and leaves the
                                        // page unchanged.
                                        var arr2 = arr[0].Split(new Char[] { ',' });
                                        if (arr2.Length == 2)
                                        {
                                            double.TryParse(arr2[0], out tx);
                                            double.TryParse(arr2[1], out ty);
                                        }
                                    }

                                    // Shows the main window at the parsed position, or with -1,-1
                                    // when none was given.
                                    ShowMainWindow(true, tx, ty);
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                        break;
                    }
                // Parses the same three payload forms as ShowForm, with no app store branch. Page
                // and info-page changes apply under every postfix, and only the showing of the
                // window depends on it.
                case "ShowForm2":
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                double tx2 = -1;
                                double ty2 = -1;
                                var arr = strParam.Split(new Char[] { ' ' });

                                if (arr.Length > 2)
                                {
                                    if (NewAppManager != "1")
                                    {
                                        if (NewAppManager == "2" || MainWindowPostfix == "4")
                                        {
                                            AppListItemBig2 atItem = null;
                                            foreach (var i in AppList3.self.wrapPanel.Children)
                                            {
                                                AppListItemBig2 item = i as AppListItemBig2;
                                                if (item != null)
                                                {
                                                    if (item.appId == arr[1])
                                                    {
                                                        atItem = item;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (atItem != null)
                                            {
                                                atItem.GoToInfoPage();
                                            }
                                        }
                                        else
                                        {
                                            AppListItem atItem = null;
                                            foreach (var i in AppList.self.stackPanel1.Children)
                                            {
                                                AppListItem item = i as AppListItem;
                                                if (item != null)
                                                {
                                                    if (item.appId == arr[1])
                                                    {
                                                        atItem = item;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (atItem != null)
                                            {
                                                if (AppInfoPage.self == null)
                                                {
                                                    AppInfoPage.self = new AppInfoPage();
                                                }

                                                AppInfoPage.self.appId = atItem.appId;
                                                AppInfoPage.self.appName = atItem.appName;
                                                AppInfoPage.self.image.Source = atItem.image.Source;
                                                AppInfoPage.self.appVersion = atItem.appVersion;
                                                AppInfoPage.self.appNewVersion = atItem.appNewVersion;
                                                AppInfoPage.self.exeFileName = atItem.ExeFileName;
                                                AppInfoPage.self.statusCode = atItem.statusCode;
                                                self.Context.Content = AppInfoPage.self;
                                            }
                                        }
                                    }

                                    var arr2 = arr[2].Split(new Char[] { ',' });
                                    if (arr2.Length == 2)
                                    {
                                        double.TryParse(arr2[0], out tx2);
                                        double.TryParse(arr2[1], out ty2);
                                    }
                                }
                                else if (arr.Length > 1)
                                {
                                    var arr1 = arr[0].Split(new Char[] { ',' });

                                    if (arr1.Length > 1)
                                    {
                                        int row = -1;
                                        int column = -1;
                                        int.TryParse(arr1[0], out row);
                                        int.TryParse(arr1[1], out column);
                                        if (row >= 1 && column >= 1)
                                        {
                                            ShowPage(row, column, "", "");
                                        }
                                    }
                                    else
                                    {
                                        int page_no = -1;
                                        if (int.TryParse(arr[0], out page_no))
                                        {
                                            ShowPage(page_no, 1, "", "");
                                        }
                                    }

                                    var arr2 = arr[1].Split(new Char[] { ',' });
                                    if (arr2.Length == 2)
                                    {
                                        double.TryParse(arr2[0], out tx2);
                                        double.TryParse(arr2[1], out ty2);
                                    }
                                }
                                else if (arr.Length == 1)
                                {
                                    var arr2 = arr[0].Split(new Char[] { ',' });
                                    if (arr2.Length == 2)
                                    {
                                        double.TryParse(arr2[0], out tx2);
                                        double.TryParse(arr2[1], out ty2);
                                    }

                                    // Under postfix "4", only the one-token form shows the window,
                                    // and the parsed position is not used.
                                    if (MainWindowPostfix == "4")
                                    {
                                        ShowMainWindow(true, -1, -1);
                                    }
                                }

                                // Under any other postfix, the window is shown at the parsed
                                // position for every payload form.
                                if (MainWindowPostfix != "4")
                                {
                                    ShowMainWindow(true, tx2, ty2);
                                }

                                // For the SolviTec build the window is shown again with -1,-1
                                // after any move above, so that call comes last.
                                if (Common.version_type == Common.VersionType.SolviTec)
                                {
                                    ShowMainWindow(true, -1, -1);
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                        break;
                    }
                case "ExecRunAsApp":
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // The payload has the form "path?args". For example "AppX?-a 1"
                                // gives path "AppX" and args "-a 1". Only the part between the
                                // first and second '?' becomes args, so "A?b?c" gives "b".
                                var arr = strParam.Split(new Char[] { '?' });
                                string path = arr[0];
                                string args = "";
                                // Every run started from this topic uses silent mode.
                                bool silent = true;

                                if (arr.Length > 1)
                                {
                                    args = arr[1];
                                }

                                // An app counts as installed when AppInfo.xml exists in its
                                // folder. appPath is joined with no separator, so it must end in
                                // one.
                                if (File.Exists(appPath + path + @"\" + @"AppInfo.xml"))
                                {
                                    SystemLogger(Define.LogStatus.debug, this, "[ExecRunAsApp] 1");
                                    ExecRunAsApp(path, args, silent);
                                }
                                else
                                {
                                    // Not installed: the main window is brought forward and the
                                    // app's display name is looked up to fill the modal dialog
                                    // (kind 30).
                                    SystemWindows.GlobalActivate(App.Current.MainWindow);
                                    string appName = "";
                                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                                    {
                                        // The typed foreach casts each entry to AppListItemSmall,
                                        // and the first entry with a matching id supplies the
                                        // name.
                                        foreach (AppListItemSmall item1 in list_appListItemSmall)
                                        {
                                            if (item1.appId == path)
                                            {
                                                appName = item1.appName;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The older layout searches stackPanel2, not the
                                        // stackPanel1 list used by the other topics, and skips
                                        // children that are not AppListItem.
                                        foreach (var item in AppList.self.stackPanel2.Children)
                                        {
                                            AppListItem app = item as AppListItem;
                                            if (app != null)
                                            {
                                                if (app.appId == path)
                                                {
                                                    appName = app.appName;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // With no match, the dialog uses the generic name "APP".
                                    if (appName == "")
                                    {
                                        appName = "APP";
                                    }

                                    var wnd = new DialogWindow(30, true, appName, "", true);

                                    // Same Owner fallback as the RemoteUIButton dialog: if setting
                                    // Owner throws, the dialog stands alone, centered and shown in
                                    // the taskbar.
                                    try
                                    {
                                        wnd.Owner = App.Current.MainWindow;
                                        if (MainWindowPostfix == "4")
                                        {
                                            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        wnd.ShowInTaskbar = true;

                                        wnd.Title =
                                            Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() +
                                            Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                    }
                                    wnd.ShowDialog();


                                    // Runs only after the modal dialog closes, and then opens the
                                    // info page for the requested path.
                                    ShowAppInfoPage(path);
                                }

                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                        break;
                    }
                case "CheckPageCode":
                    {
                        // This case does not use Dispatcher.Invoke, so ShowMainWindow runs on the
                        // thread that published the topic. Postfix "4" does nothing.
                        if (MainWindowPostfix != "4")
                        {
                            ShowMainWindow(true);
                        }
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
