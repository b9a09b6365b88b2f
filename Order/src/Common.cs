using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using TCTradeWrapperAPILib;

namespace Order
{
    /// <summary>
    /// The state the order manager's controls share: settings, the accounts, reports, margins and
    /// positions from the trade API, the per-account totals, and the helpers the views use.
    /// Collections bound to a grid are changed on the UI thread.
    /// </summary>
    public static class Common
    {
        public static string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        /// <summary>The client currency of an account's base-currency margin row.</summary>
        public static string BaseCurrencyString = "BASE";
        /// <summary>"1" gives the risk as margin over equity, anything else equity over margin.</summary>
        public static string MarginLevelCal = "";
        public static int frac_Delta = 2, frac_Gamma = 4, frac_Theta = 4, frac_Vega = 4, frac_IV = 2, frac_Rho = 4;

        public enum WindowType
        {
            OutsideOfHourOrder = 11,
        }

        public static List<UserControl2> list_uc2 = new List<UserControl2>();
        /// <summary>Every order report, newest first; UserControl2.SetFilter picks its rows from it.</summary>
        public static List<ReportData> list_all_report = new List<ReportData>();
        public static ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        public static ObservableCollection<ReportData> groupReportDatas = new ObservableCollection<ReportData>();
        public static Dictionary<string, ReportData> dict_reportData = new Dictionary<string, ReportData>();
        public static Dictionary<string, ReportData> dict_groupReportData = new Dictionary<string, ReportData>();
        public static Dictionary<string, RPTExecutionReport> reportMap = new Dictionary<string, RPTExecutionReport>();
        public static Dictionary<string, RPTExecutionReport> groupReportMap = new Dictionary<string, RPTExecutionReport>();

        /// <summary>Accounts and group accounts by "BrokerID-Account"; a group's members as "BrokerID:Account".</summary>
        public static Dictionary<string, ADIAccount> accountMap = new Dictionary<string, ADIAccount>();
        public static Dictionary<string, ADIAccount> accountGroupMap = new Dictionary<string, ADIAccount>();
        public static Dictionary<string, List<string>> accountGroupDetail = new Dictionary<string, List<string>>();
        /// <summary>The "BrokerID-Account" keys shown, by group ID.</summary>
        public static Dictionary<string, List<string>> dict_groupID_showAcc = new Dictionary<string, List<string>>();

        public static ObservableCollection<MarginData> marginData = new ObservableCollection<MarginData>();
        public static Dictionary<string, MarginData> dict_marginData = new Dictionary<string, MarginData>();
        public static Dictionary<string, ADIMargin> marginMap = new Dictionary<string, ADIMargin>();

        public static List<PositionData> list_all_position = new List<PositionData>();
        public static List<PositionData> list_all_position2 = new List<PositionData>();
        public static List<PositionData> list_all_position_temp = new List<PositionData>();
        public static ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
        public static ObservableCollection<PositionData> positionDatas2 = new ObservableCollection<PositionData>();
        public static List<string> list_filter_position_symbol = new List<string>();

        public static ObservableCollection<ExerciseData> exerciseDatas = new ObservableCollection<ExerciseData>();
        public static List<ClosedPositionData> closedPositionDatas = new List<ClosedPositionData>();
        public static ObservableCollection<ClosedPositionData> closedPositionSummary = new ObservableCollection<ClosedPositionData>();

        /// <summary>Account totals by "BrokerID-Account-Currency".</summary>
        public static Dictionary<string, decimal> m_dict_AccPL = new Dictionary<string, decimal>(), m_dict_AccPLFuture = new Dictionary<string, decimal>(),
            m_dict_AccMVO = new Dictionary<string, decimal>(), m_dict_AccMVS = new Dictionary<string, decimal>(), m_dict_AccOTEnPL = new Dictionary<string, decimal>();
        /// <summary>Position values by account and symbol.</summary>
        public static Dictionary<string, decimal> m_dict_UsedMargin = new Dictionary<string, decimal>(), m_dict_FrozenMargin = new Dictionary<string, decimal>(),
            m_dict_Commission = new Dictionary<string, decimal>(), m_dict_OpenAmount = new Dictionary<string, decimal>(), m_dict_CloseAmount = new Dictionary<string, decimal>(),
            m_dict_CloseProfitByDate = new Dictionary<string, decimal>(), m_dict_CloseProfitByTrade = new Dictionary<string, decimal>(), m_dict_PreMargin = new Dictionary<string, decimal>(),
            m_dict_FrozenCash = new Dictionary<string, decimal>(), m_dict_CashIn = new Dictionary<string, decimal>(), m_dict_StrikeFrozenAmount = new Dictionary<string, decimal>();
        public static Dictionary<string, int> m_dict_StrikeFrozen = new Dictionary<string, int>(), m_dict_AbandonFrozen = new Dictionary<string, int>(),
            m_dict_CombLongPosition = new Dictionary<string, int>(), m_dict_CombShortPosition = new Dictionary<string, int>(),
            m_dict_CombLongFrozen = new Dictionary<string, int>(), m_dict_CombShortFrozen = new Dictionary<string, int>();

        /// <summary>The colour of a price against its reference and limits, as the order box colours it.</summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            return NewOrderBox.OrderBox.getColorType(type, value, reference, upper, lower);
        }

        /// <summary>Digits only (quantities).</summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            return !Regex.IsMatch(text, "[^0-9]+");
        }

        /// <summary>Digits and '.' only (prices).</summary>
        public static bool IsTextAllowed_PosNum(string text)
        {
            return !Regex.IsMatch(text, "[^0-9.]+");
        }

        /// <summary>
        /// Puts the grid's columns at the display indexes saved under the key, "2,0,1" giving
        /// column 0 display index 2; nothing saved leaves them as they are.
        /// </summary>
        public static void RestoreDataGridColumnInfo(DataGrid grid, string key, object owner)
        {
            try
            {
                string[] indexes = Func.GetAppCommonProperty(key, "").ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < indexes.Length && i < grid.Columns.Count; i++)
                {
                    grid.Columns[i].DisplayIndex = int.Parse(indexes[i]);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, owner, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the grid's shown columns and rows, as they are shown, to a CSV file the user
        /// picks (kind 1 reports, 2 positions).
        /// </summary>
        public static void ExportCsv(DataGrid grid, string title, int kind)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { FileName = title + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".csv", Filter = "CSV (*.csv)|*.csv" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            List<DataGridColumn> columns = grid.Columns.Where(c => c.Visibility == System.Windows.Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
            StringBuilder csv = new StringBuilder();
            csv.AppendLine(string.Join(",", columns.Select(c => Cell(c.Header))));
            foreach (object item in grid.Items)
            {
                csv.AppendLine(string.Join(",", columns.Select(c => Cell(c.OnCopyingCellClipboardContent(item)))));
            }
            File.WriteAllText(dialog.FileName, csv.ToString(), Encoding.UTF8);
        }

        private static string Cell(object value)
        {
            string text = value == null ? "" : value.ToString();
            return text.IndexOfAny(new char[] { ',', '"', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        public static class DispatcherHelper
        {
            /// <summary>The UI thread's dispatcher, kept by Initialize.</summary>
            public static Dispatcher UIDispatcher;

            public static void Initialize()
            {
                if (UIDispatcher == null)
                {
                    UIDispatcher = Dispatcher.CurrentDispatcher;
                }
            }
        }
    }
}
