/*
 * A WPF control that shows account and account-group toggle buttons and keeps this control's
 * visible accounts in step with them. Clicking the "all" checkbox checks or unchecks every account
 * button, rebuilds the set of accounts to show for groupID and diffs it against the old set. It
 * then calls the Show*Data methods to hide removed accounts and show added ones. On load it
 * fetches and connects the trade API on the UI dispatcher, and once only it reads productType,
 * restores the saved splitter row sizes and saves them again after each drag. An instrument update
 * recalculates costs on every position in Common.list_all_position.
 */
namespace Order
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Windows.Documents;
    using TCTradeWrapperAPILib;
    using I4Framework;
    using Newtonsoft.Json;
    using TCoreAPI;

    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Account passed to the constructor; stays empty when the control is built with no
        /// argument.
        /// </summary>
        private string default_BrokerAccount = "";

        /// <summary>
        /// Tags of buttons that are currently unchecked; each Add is guarded by Contains, so a tag
        /// appears at most once.
        /// </summary>
        List<string> list_unchecked_account = new List<string>();
        List<string> list_position_acc_symbol = new List<string>();

        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded, because WPF can raise Loaded again each
        /// time the control re-enters the visual tree.
        /// </summary>
        private bool isFirstLoad = true;

        List<string> list_select_tag = new List<string>();
        List<string> list_select_tag_group = new List<string>();
        #region === ToggleButtons ===

        public ToggleButtons() { Init(""); }
        /// <summary>
        /// A call with no arguments binds to the parameterless overload, so both constructors end
        /// in Init, with an empty account unless one is given.
        /// </summary>
        public ToggleButtons(string acc = "") { Init(acc); }

        private void Init(string acc)
        {
            InitializeComponent();
            self = this;

            default_BrokerAccount = acc;

            List<string> list_acc = new List<string>();
            // Replaces any list already stored under this groupID with a new empty one;
            // checkBox_all_Click indexes this entry directly and would throw KeyNotFoundException
            // if it were never set.
            Common.dict_groupID_showAcc[groupID] = list_acc;


            #region === 初始化 DispatcherHelper 物件 ===
            Common.DispatcherHelper.Initialize();

            Func.RegisterMessage(this, "OrderManager_ListType");
            Func.RegisterMessage(this, "ReloadPositionData");
            Func.RegisterMessage(this, "ReloadMarginData");
            Func.RegisterMessage(this, "ReloadClosedPositionData");
            Func.RegisterMessage(this, "OrderComponentReady");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountPositionPL");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountPositionPLFuture");
            Func.RegisterMessage(this, "OrderManager_ChangeAccount");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountByGroupID");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountMVO");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountMVS");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            #endregion


            // Click is raised only by user clicks, not when IsChecked is set in code, so the bulk
            // updates in the handler do not re-enter it.
            checkBox_all.Click += checkBox_all_Click;
            // This subscribes to the whole AppDomain, and each instance adds its own handler, so
            // with several instances one fatal exception is logged once per instance.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;


            
        }

        /// <summary>
        /// 未處理的例外處理 - 主要用於紀錄當機異常事件
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // Only terminating exceptions are logged; a non-terminating one passes through
                // without a log entry.
                if (e.IsTerminating)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this,
                        "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                        "[CurrentDomain_UnhandledException] ExceptionObject=" + e.ExceptionObject + " " +
                        "IsTerminating=" + e.IsTerminating);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this,
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<ToggleButton> list_t = new List<ToggleButton>();
                List<string> list_remove = new List<string>();
                List<string> list_add = new List<string>();


                // IsChecked is a nullable bool, so an indeterminate (null) checkbox takes the
                // uncheck path.
                if (checkBox_all.IsChecked == true)
                {
                    foreach (var ui in wrapPanel.Children)
                    {
                        ToggleButton t = ui as ToggleButton;
                        if (t != null) t.IsChecked = true;
                        list_t.Add(t);
                    }
                }
                else
                {
                    foreach (var ui in wrapPanel.Children)
                    {
                        ToggleButton t = ui as ToggleButton;
                        if (t != null) t.IsChecked = false;
                        list_t.Add(t);
                    }
                }

                // Each account button is processed in turn: its tag is synced into
                // list_unchecked_account, then the account and group panels are adjusted and the
                // shown set is recomputed.
                foreach (ToggleButton t in list_t)
                {
                    string tagString = t.Tag.ToString();
                    if (t.IsChecked == true)
                    {
                        if (list_unchecked_account.Contains(tagString))
                        {
                            list_unchecked_account.Remove(tagString);
                        }
                    }
                    else
                    {
                        if (!list_unchecked_account.Contains(tagString))
                        {
                            list_unchecked_account.Add(tagString);
                        }
                    }

                    List<string> list_before = new List<string>();
                    List<string> list_after = new List<string>();
                    // ToList takes a copy, so later edits to the shared list do not change this
                    // "before" snapshot used for the diff.
                    list_before = Common.dict_groupID_showAcc[groupID].ToList<string>();//在分组显示表中显示的列表

                    // A tag that is also a group key makes the selection exclusive: every account
                    // button is unchecked and every group button except t is unchecked, and all of
                    // their tags are recorded as unchecked.
                    if (Common.accountGroupMap.ContainsKey(tagString))//如果选中的是组
                    {
                        foreach (ToggleButton btn in wrapPanel.Children)
                        {
                            btn.IsChecked = false;
                            if (!list_unchecked_account.Contains(btn.Tag.ToString()))
                            {
                                list_unchecked_account.Add(btn.Tag.ToString());
                            }
                        }
                        foreach (ToggleButton tempBt in wrapPanel_Group.Children)
                        {
                            if (tempBt != t)
                            {
                                tempBt.IsChecked = false;
                                if (!list_unchecked_account.Contains(tempBt.Tag.ToString()))
                                {
                                    list_unchecked_account.Add(tempBt.Tag.ToString());
                                }
                            }
                        }


                    }
                    else
                    {
                        // A plain account tag clears every group button, so accounts and groups
                        // are never shown together from this path.
                        foreach (ToggleButton tempBt in wrapPanel_Group.Children)
                        {
                            tempBt.IsChecked = false;
                            if (!list_unchecked_account.Contains(tempBt.Tag.ToString()))
                            {
                                list_unchecked_account.Add(tempBt.Tag.ToString());
                            }
                        }
                    }


                    // list_after starts with the tags of the account buttons that are still
                    // checked after the adjustments above.
                    foreach (ToggleButton btn in wrapPanel.Children)
                    {
                        if (btn.IsChecked == true)
                        {
                            string temptag = btn.Tag.ToString();
                            list_after.Add(temptag);
                        }
                    }

                    foreach (ToggleButton btn in wrapPanel_Group.Children)
                    {
                        if (btn.IsChecked == true)
                        {
                            string temptag = btn.Tag.ToString();

                            // Each checked group expands into its member entries; an entry
                            // "A01:Main" becomes "A01-Main", matching the account tag format, and
                            // an entry with no colon is skipped.
                            List<string> tempList = Common.accountGroupDetail[temptag];
                            foreach (string acc in tempList)
                            {
                                string[] accPair = acc.Split(':');
                                if (accPair.Length > 1)//如果是循环计算的组，换行符之后会有一个空的，此时length==1
                                {
                                    string accNumber = accPair[0];
                                    string accName = accPair[1];
                                    list_after.Add(accNumber + "-" + accName);
                                }
                            }
                        }
                    }

                    // Diff of the two sets: with before {A, B} and after {B, C}, A goes to
                    // list_remove and C to list_add.
                    foreach (string temp in list_before)
                    {
                        if (!list_after.Contains(temp))//之前有，现在没有，说明是将对勾取消掉了，需要隐藏
                        {
                            list_remove.Add(temp);
                        }
                    }
                    foreach (string temp in list_after)
                    {
                        if (!list_before.Contains(temp))
                        {
                            list_add.Add(temp);
                        }
                    }

                }

                // list_remove and list_add collect across all buttons, so the same account can be
                // listed several times; the Contains checks keep the shared list free of
                // duplicates, but the Show*Data calls run once per listed entry.
                foreach (var temp in list_remove)
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(temp))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(temp);
                    }
                    ShowMarginData(false, temp);
                    ShowReportData(false, temp);
                    ShowPositionData(false, temp);
                    ShowExerciseData(false, temp);
                    ShowClosedPositionData(false,temp);
                }
                foreach (var temp in list_add)//同一个acc信息不能加两次
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(temp))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(temp);
                    }                  
                    ShowMarginData(true, temp);
                    ShowReportData(true, temp);
                    ShowPositionData(true, temp);
                    ShowExerciseData(true, temp);
                    ShowClosedPositionData(true, temp);
                }
                // Sent after all show and hide calls, so the margin column header tooltip reflects
                // the final set of shown accounts.
                Func.SendMessage(this, I4Framework.Define.MessageType.Refresh, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this,
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new thread only posts a delegate to this control's dispatcher at
                // ContextIdle, so the API setup runs on the UI thread after pending layout, render
                // and input work. TradeAPI stays null until that delegate runs.
                if (TradeAPI == null)
                {
                    new Thread(() =>
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                // All event handlers are attached before Connect is called, so any
                                // event raised once connected already has a handler.
                                TradeAPI = TCoreAPI.Trade.GetTradeAPI();
                                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                                TradeAPI.OnExecTCReport += TradeAPI_OnExecTCReport;
                                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                                TradeAPI.OnInstrumentInfoUpdate += TradeAPI_OnInstrumentInfoUpdate;
                                TCoreAPI.Trade.Connect(TradeAPI);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this,
                                    "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                                    ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }).Start();
                }

                if (isFirstLoad)
                {
                    // The flag is cleared before parsing, so if int.Parse below throws on a
                    // non-integer Tag, the outer catch logs it and the splitter hookup and row
                    // restore are skipped on this and every later load.
                    isFirstLoad = false;

                    if (this.Tag != null)
                    {
                        productType = int.Parse(this.Tag.ToString());
                    }



                    #region === 訂閱 GridSplitter.DragCompleted 事件 ===
                    // Looked up by name on the main page; if it is not found or is not a
                    // GridSplitter, row sizes are restored but never saved.
                    GridSplitter splitter = Prop.MainPage.FindName("splitter2") as GridSplitter;
                    if (splitter != null)
                    {
                        splitter.DragCompleted += splitter_DragCompleted; // 當拖拉 GridSplitter 完成後觸發
                    }
                    #endregion

                    // 還原 Grid.RowDefine.Height
                    RestoreGridRowSize();


                    
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this,
                   "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                   ex.Message + Environment.NewLine + ex.StackTrace);
            }


          

        }


        #region === GridSplitter ===
        /// <summary>
        /// 當拖拉 GridSplitter 完成後觸發
        /// </summary>
        void splitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // 儲存 Grid.RowDefine.Height
            SaveGridRowSize();
        }

        /// <summary>
        /// 儲存 Grid.RowDefine.Height
        /// </summary>
        private void SaveGridRowSize()
        {
            try
            {
                Grid grid = Prop.MainPage.FindName("OM_MainGrid") as Grid;
                if (grid != null)
                {
                    // Rows 1 and 2 are saved as pixel heights in the form "h1,h2".
                    // RestoreGridRowSize reuses them as star weights, so only their ratio matters:
                    // 300 and 150 restore as a 2:1 split at any window size.
                    double fristRowHeight = grid.RowDefinitions[1].ActualHeight;
                    double secondRowHeight = grid.RowDefinitions[2].ActualHeight;

                    Func.SetAppCommonProperty("OrderManager_RowHeightRatio", fristRowHeight + "," + secondRowHeight, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this,
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 還原 Grid.RowDefine.Height
        /// </summary>
        private void RestoreGridRowSize()
        {
            try
            {
                // The default "1,1" splits the two rows equally; a stored value without a comma
                // makes array[1] throw, which the catch logs, leaving the rows unchanged.
                string rowHeightRatio = Func.GetAppCommonProperty("OrderManager_RowHeightRatio", "1,1").ToString();
                string[] array = rowHeightRatio.Split(',');

                Grid grid = Prop.MainPage.FindName("OM_MainGrid") as Grid;
                if (grid != null)
                {
                    // TryParse writes 0 to its out argument on failure, so these initial 1s are
                    // overwritten: an unparsable part becomes a 0-star row, not 1.
                    double fristRowHeight = 1, secondRowHeight = 1;
                    double.TryParse(array[0], out fristRowHeight);
                    double.TryParse(array[1], out secondRowHeight);


                    // Star units divide the grid's remaining height among rows in proportion to
                    // their weights.
                    grid.RowDefinitions[1].Height = new GridLength(fristRowHeight, GridUnitType.Star);
                    grid.RowDefinitions[2].Height = new GridLength(secondRowHeight, GridUnitType.Star);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this,
                   "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                   ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }
        #endregion
        private void TradeAPI_OnInstrumentInfoUpdate()
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnInstrumentInfoUpdate]");

                // ToList iterates over a snapshot, so a change to the shared position list during
                // recalculation does not break the loop with a collection-modified exception.
                foreach (var item in Common.list_all_position.ToList())
                {
                    item.CalcPositionCost();
                    item.CalcOpenCost();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this,
                    "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

}
