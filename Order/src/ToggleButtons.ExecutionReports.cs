/*
 * Turns each incoming execution report into a display record and merges it into state shared
 * through Common. First the transaction date and time are formatted and shifted from UTC to local
 * time, then the COND text, the stop price and SlicedType are derived from the report. Next the
 * record for the report's ReportID is either updated in place or built new and stored in a
 * dictionary. On an update, the sets among list_execType1 to list_execType9 and list_canNotCancel
 * that hold the old and new ExecType are compared, so the views refilter only when that membership
 * changes. Last, new records and disconnect records go to the shared report lists and to every
 * UserControl2 in Common.list_uc2, either queued on this control's Dispatcher or written directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using I4Framework.Define;


namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Turns one execution report into a ReportData record and hands it on. reportType 0 keys
        /// the record into Common.dict_reportData and 1 into Common.dict_groupReportData, both by
        /// ReportID. Any other reportType leaves reportData null, so the later ExecType read throws
        /// and only a warning is logged. With useDispatcher a new record goes into
        /// Common.list_all_report (or Common.groupReportDatas) on this control's Dispatcher at the
        /// given priority and the open UserControl2 views filter it in; without it the record only
        /// goes into those lists, for the views' next full SetFilter.
        /// </summary>
        private void SendMessageToUC2(TCTradeWrapperAPILib.RPTExecutionReport report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle, int reportType = 0)
        {
           
            // Every step below sits inside this one try, so a failure anywhere ends the call with
            // a logged warning and nothing is published. Date and time parsing has its own inner
            // catches, so a bad timestamp costs only the time text and the rest of the report is
            // still processed.
            try
            {
                #region 日期
                // Date and time are kept as strings because they are copied straight into
                // ReportData.Date and ReportData.Time for display.
                string date = "";
                string time = "";
                // A zero TransactDate means no date came with the report. The date column then
                // shows "-" and only the time of day is converted.
                if (report.TransactDate == 0)
                {
                    try
                    {
                        date = "-";
                        // TransactTime packs hours, minutes and seconds as decimal digits HHMMSS.
                        // For example, 93015 gives 9, 30 and 15, which format as "09:30:15". The %
                        // 100 on the hour keeps it to at most two digits.
                        time = String.Format("{0:00}:{1:00}:{2:00}", (report.TransactTime / 10000) % 100, (report.TransactTime / 100) % 100, report.TransactTime % 100);
                        // With no date, DateTime.Parse puts the current date under the time. The
                        // value is marked as UTC, turned into local time, and only the clock part
                        // is kept, so a shift across midnight is not shown anywhere.
                        time = DateTime.SpecifyKind(DateTime.Parse(time),DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
                    catch (Exception ex)
                    {
                        // A time that does not parse, such as one with minutes above 59, leaves
                        // the time column empty while the date stays "-".
                        time = "";
                    }
                }
                else
                {
                    // TransactDate is read as a yyyyMMdd number, so an eight-digit value is cut
                    // into year, month and day characters below.
                    date = Convert.ToString(report.TransactDate);
                    try
                    {
                        // Values shorter than eight digits stay as raw digits. The ten-character
                        // check further down then fails, so neither date nor time is moved to
                        // local time.
                        if (date.Length >= 8)
                        {
                            // Produces a ten-character "yyyy/MM/dd" text; any digits after the
                            // eighth are dropped.
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                        }
                        time = String.Format("{0:00}:{1:00}:{2:00}", (report.TransactTime / 10000) % 100, (report.TransactTime / 100) % 100, report.TransactTime % 100);
                        // Only a fully formatted ten-character date is joined with the time.
                        // Otherwise time keeps the formatted text straight from the report, still
                        // in UTC.
                        if(date.Length == 10){
                        // Date and time are parsed together, so a UTC-to-local shift past midnight
                        // also moves the date. For a zone ahead of UTC, a late UTC time shows on
                        // the next local day.
                        var new_time = DateTime.SpecifyKind(DateTime.Parse(date + " " + time),DateTimeKind.Utc);
                        var new_time2 = new_time.ToLocalTime();
                        date = new_time2.ToString("yyyy/MM/dd");
                        time = new_time2.ToString("HH:mm:ss");
                    }
                    }
                    catch (Exception ex)
                    {
                        // A parse failure empties only the time. The date keeps whatever
                        // formatting already happened, which may be the slashed date still in UTC.
                        time = "";
                    }
                }
                #endregion
                #region COND
                // COND text for the record. For OrderType 5 or 6 it holds TrailingAmount as text;
                // for every other order type it stays empty.
                string x = "";
                if (report.OrderType == 5 || report.OrderType == 6)
                {
                    if (x != "")
                    {
                        x += ",";
                    }
                    x += report.TrailingAmount.ToString();
                }
                // Set by one of the two reportType branches below; every later step reads and
                // publishes this record.
                ReportData reportData = null;
                // Set to true only when the ReportID was already known. The publishing step then
                // queues nothing for a non-negative ExecType, because a known record has already
                // been changed in place.
                bool NeedCompareExecType = false;
                #endregion // COND
                #region StopPrice
                // The stop price falls back through three sources: the report's StopPrice, then
                // the "TouchPrice" item, then the price written in TouchCondition. Each later
                // source is tried only while the value so far is zero or negative.
                long StopPrice = report.StopPrice;
                if (StopPrice <= 0)
                {
                    // A missing or non-numeric TouchPrice makes TryParse set StopPrice to 0, so
                    // the next check goes on to TouchCondition.
                    long.TryParse(report.GetItemData("TouchPrice"), out StopPrice);
                    if (StopPrice <= 0)
                    {
                        // The condition text is split on single spaces. For "IF LAST>=2234.25 THEN
                        // SELL 2 FITX@MARKET" the second word is "LAST>=2234.25".
                        string TouchCondition = report.TouchCondition;
                        //Old rule: IF LastD=2234.25 THEN SELL 2 FITX@MARKET
                        //New rule: IF LAST>=2234.25 THEN SELL 2 FITX@MARKET
                        //New rule: IF LAST<=2234.25 THEN SELL 2 FITX@MARKET
                       string[]touches_p= TouchCondition.Split(' ');
                       // A condition with only one word, including an empty string, leaves
                       // StopPrice unchanged, normally at 0.
                       if (touches_p.Length > 1)
                       {
                           // The price is taken from the second word, after its last '=', which
                           // covers every rule form above. A null TouchCondition throws here
                           // and drops the whole report.
                           string touch_p = touches_p[1];
                           // For "LAST>=2234.25", LastIndexOf('=') is 5, so the text after it is
                           // "2234.25", and ConvertToTrade turns it into the symbol's long trade
                           // value. A word with no '=' gives index -1, and then the whole word is
                           // converted.
                           StopPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, touch_p.Substring(touch_p.LastIndexOf('=') + 1));
                       }
                    }
                }
                #endregion
                // SlicedType comes from the report's "SlicedType" item. Missing or non-numeric
                // text gives 0.
                int SlicedType = 0;
                int.TryParse(report.GetItemData("SlicedType"), out SlicedType);
                // Both reportType branches run the same merge-or-create steps against their own
                // dictionary, so a change to one branch normally belongs in the other as well.
                if (reportType == 0)
                {//order report
                    #region 身高體重類
                    //如果在Dictionary裡面有出現ReportID就不用new了
                    if (Common.dict_reportData.ContainsKey(report.ReportID))
                    {
                        // Marks the report as an update, so the Dispatcher publishing step does
                        // not insert the same record into the front of a list a second time.
                        NeedCompareExecType = true;
                        reportData = Common.dict_reportData[report.ReportID];
                        // An error report carries only the error details. The stored record keeps
                        // every other field, including its earlier ExecType, and no view is
                        // refiltered.
                        if(report.ExecType == (int)TCTradeWrapperAPILib.ErrorExecType.etError)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                        //找出何時相等
                        String e1 = "";
                        // e1 lists, in a fixed order, every set that holds the stored ExecType,
                        // and "6," is added when the type is not in list_canNotCancel. For
                        // example, a type found only in list_execType2 gives "6,2,".
                        if (list_execType9.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "9,";
                        }
                        if (list_execType8.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "8,";
                        }
                        if (list_execType7.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "7,";
                        }
                        if(!list_canNotCancel.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "6,";
                        }
                        if (list_execType4.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "4,";

                        }
                        if (list_execType3.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "3,";
                        }
                        if (list_execType2.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "2,";

                        }
                        if (list_execType1.Contains(reportData.ExecType))
                        {
                            e1 = e1 + "1,";

                        }
                        //找出何時相等
                        String e2 = "";
                        // e2 builds the same signature for the incoming ExecType, so the two
                        // strings can be compared directly.
                        if (list_execType9.Contains(report.ExecType))
                        {
                            e2 = e2 + "9,";
                        }
                        if (list_execType8.Contains(report.ExecType))
                        {
                            e2 = e2 + "8,";
                        }
                        if (list_execType7.Contains(report.ExecType))
                        {
                            e2 = e2 + "7,";
                        }
                        if (!list_canNotCancel.Contains(report.ExecType))
                        {
                            e2 = e2 + "6,";
                        }
                        if (list_execType4.Contains(report.ExecType))
                        {
                            e2 = e2 + "4,";

                        }
                        if (list_execType3.Contains(report.ExecType))
                        {
                            e2 = e2 + "3,";
                        }
                        if (list_execType2.Contains(report.ExecType))
                        {
                            e2 = e2 + "2,";

                        }
                        if (list_execType1.Contains(report.ExecType))
                        {
                            e2 = e2 + "1,";

                        }

                        
                        // compare is true only when the two signatures differ, that is, when the
                        // ExecType moved into or out of at least one set. A change between two
                        // types with the same memberships does not refilter the views.
                        var compare = false;
                        if (e1 != e2)
                        {
                            compare = true;
                        }
           
                        #region 一老二老
                        // These assignments must come after e1 is built, because e1 reads the
                        // stored ExecType that the assignment just below replaces.
                        reportData.PositionEffect = report.PositionEffect;
                        reportData.ExecType = report.ExecType;
                        reportData.Date = date;
                        reportData.Time = time;
                        reportData.Account = report.Account;
                        reportData.ReportID = report.ReportID;
                        // Status is the numeric code, a colon and a space, then the API's text for
                        // that code.
                        reportData.Status = report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType);
                        // Negative quantities are shown as 0.
                        reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                        reportData.OriginalQty = report.OriginalQty< 0 ? 0 : report.OriginalQty;
                        reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                        // A negative StopPrice shows as an empty string, while 0 is still
                        // formatted. The update path formats it with ConvertToDisplay2 and zero
                        // extra decimals.
                        reportData.StopPrice = StopPrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, StopPrice, true, 0);
                        reportData.OrderPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price);
                        // The tick size decides how many decimals the average price shows: one
                        // more than the tick size itself has.
                        TCoreAPI.Util.InstrumentInfo instrumentInfo2 = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                        int number2 = -1;
                        decimal d2 = 0;
                        String s_ret2 = "";
                        // With TickSize "0.25", d2.ToString() is "0.25": '.' is at index 1 and the
                        // length is 4, so number2 is 4 - 1 - 1 = 2 and AvgPrice gets 3 decimals. A
                        // tick size of "1" gives 0 and then 1 decimal. decimal keeps trailing
                        // zeros, so "0.50" counts as 2. ToString uses the current culture, so a
                        // comma separator makes IndexOf('.') return -1 and number2 0.
                        if (Decimal.TryParse(instrumentInfo2.TickSize, out d2))
                        {
                            var tick_size2 = d2.ToString();

                            if (tick_size2.IndexOf('.') > 0)
                            {
                                number2 = tick_size2.Length - tick_size2.IndexOf('.') - 1;
                            }
                            else
                            {
                                number2 = 0;
                            }
                            // Int64.MinValue marks a report with no average price, which shows as
                            // an empty string.
                            s_ret2 = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, number2 + 1);
                        }
                        else
                        {
                            // A tick size that does not parse falls back to the plain display
                            // conversion, with no decimal count passed.
                            s_ret2 = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                        }
                        reportData.AvgPrice = s_ret2;
                        reportData.C13 = report.ExecType.ToString();
                        reportData.ErrorCode = report.ErrorCode;
                        reportData.ExecTypeText = report.ExecTypeText;
                        reportData.Trader = report.UserKey1; //--用決策欄收Trader
                        reportData.OrderType = report.OrderType;
                        reportData.TimeInForce = report.TimeInForce;
                        reportData.OrderID = report.OrderID;
                        reportData.COND = x;
                        reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
                        reportData.LeavesQty = report.LeavesQty;
                        //新增欄位
                        reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
                        // StrikePrice and CallPut are filled only for symbols that start with
                        // "TC.O.". Other symbols get empty strings, and a negative strike also
                        // shows as empty.
                        reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                        reportData.Symbol = report.Symbol;
                        reportData.Group = report.Group;
                        reportData.TouchCondition=report.TouchCondition;
                        reportData.SlicedType = SlicedType;
                        reportData.Strategy = report.Strategy;
                        reportData.UserKey1 = report.UserKey1;
                        #endregion  //一老二老
                        // This refilter runs whatever useDispatcher says, straight from the
                        // calling thread. When compare is false no filter runs again, and the
                        // record object is still changed in place for every holder of it.
                        if (compare)
                        {
                        // Each open view filters the record again on its Dispatcher.
                        Parallel.ForEach<UserControl2>(Common.list_uc2, f =>
                                {   
                                   SetReportFilter(f, reportData, priority);
                                });
                        }
                        }
                        
                    }
                    else //就new出來
                    {
                        // A missing SpreadType item is stored as "0".
                        var SpreadType = report.GetItemData("SpreadType");
                        if(SpreadType == "")
                        {
                            SpreadType = "0";
                        }
                        // Uses the same tick-size decimals rule as the update path: one decimal
                        // more than the tick size.
                        TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                        int number = -1;
                        decimal d = 0;
                        String s_ret = "";
                        if (Decimal.TryParse(instrumentInfo.TickSize, out d))
                        {
                            var tick_size = d.ToString();

                            if (tick_size.IndexOf('.') > 0)
                            {
                                number = tick_size.Length - tick_size.IndexOf('.') - 1;
                            }
                            else
                            {
                                number = 0;
                            }
                            s_ret = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, number + 1);
                        }
                        else
                        {
                            s_ret = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                        }
                        // New records format StopPrice with ConvertToDisplay, while the update
                        // path uses ConvertToDisplay2. BrokerID, ProductNo, Side, SymbolA, SymbolB
                        // and SpreadType are set only here; updates never touch them.
                        reportData = new ReportData(
                            Date: date,
                            Time: time,
                            BrokerID: report.BrokerID,
                            Account: report.Account,
                            ReportID: report.ReportID,
                            ProductNo: TCoreAPI.Util.GetProductShowName(report.Symbol),
                            Side: report.Side.ToString(),
                            PositionEffect: report.PositionEffect,
                            Status: report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType),
                            OrderQty: report.OrderQty < 0 ? 0 : report.OrderQty,
                            CumQty: report.CumQty < 0 ? 0 : report.CumQty,
                            StopPrice: StopPrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, StopPrice),
                            OrderPrice: TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price),
                            AvgPrice: s_ret,
                            C13: report.ExecType.ToString(),
                            ExecTypeText: report.ExecTypeText,
                            Trader: report.UserKey1,//--用決策欄收Trader
                            OrderType: report.OrderType,
                            TimeInForce: report.TimeInForce,
                            OrderID: report.OrderID,
                            COND: x,
                            ItsOdSeq: report.GetItemData("ItsOdSeq"),
                            ExecType: report.ExecType,
                            LeavesQty: report.LeavesQty,
                            //新增欄位
                            StrikePrice: report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",
                            CallPut: report.Symbol.StartsWith("TC.O.") ? report.CallPut : "",
                            Symbol: report.Symbol,
                            SymbolA: report.SymbolA,
                            SymbolB: report.SymbolB,
                            Group: report.Group,
                            TouchCondition: report.TouchCondition,
                            OriginalQty: report.OriginalQty < 0 ? 0 : report.OriginalQty,
                            ErrorCode: report.ErrorCode,
                            SlicedType: SlicedType,
                            Strategy: report.Strategy,
                            UserKey1: report.UserKey1,
                            SpreadType: SpreadType

                                );

                        // The name lookup is guarded on its own, so a failing lookup only logs a
                        // warning and the record is still stored, without ProductName.
                        string productName = "";
                        try
                        {
                            productName = TCoreAPI.Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG_WARNING, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);

                        }
                        // An empty name leaves ProductName as the constructor set it.
                        if (productName != "")
                        {
                            reportData.ProductName = productName;
                        }
                        //將新增的資料丟到Dictionary
                        Common.dict_reportData[report.ReportID] = reportData;
                    }
                    #endregion

                }
                else if (reportType == 1)// group report
                {
                    #region 身高體重類
                    //如果在Dictionary裡面有出現ReportID就不用new了
                    if (Common.dict_groupReportData.ContainsKey(report.ReportID))
                    {
                        // Same update rules as for order reports, applied to the group dictionary.
                        NeedCompareExecType = true;
                        reportData = Common.dict_groupReportData[report.ReportID];
                        if (report.ExecType == (int)TCTradeWrapperAPILib.ErrorExecType.etError)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            //找出何時相等
                            String e1 = "";
                            // Same membership signature as e1 for order reports, built from the
                            // stored ExecType.
                            if (list_execType9.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "9,";
                            }
                            if (list_execType8.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "8,";
                            }
                            if (list_execType7.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "7,";
                            }
                            if (!list_canNotCancel.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "6,";
                            }
                            if (list_execType4.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "4,";

                            }
                            if (list_execType3.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "3,";
                            }
                            if (list_execType2.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "2,";

                            }
                            if (list_execType1.Contains(reportData.ExecType))
                            {
                                e1 = e1 + "1,";

                            }
                            //找出何時相等
                            String e2 = "";
                            // Same signature for the incoming ExecType, compared with e1 below.
                            if (list_execType9.Contains(report.ExecType))
                            {
                                e2 = e2 + "9,";
                            }
                            if (list_execType8.Contains(report.ExecType))
                            {
                                e2 = e2 + "8,";
                            }
                            if (list_execType7.Contains(report.ExecType))
                            {
                                e2 = e2 + "7,";
                            }
                            if (!list_canNotCancel.Contains(report.ExecType))
                            {
                                e2 = e2 + "6,";
                            }
                            if (list_execType4.Contains(report.ExecType))
                            {
                                e2 = e2 + "4,";

                            }
                            if (list_execType3.Contains(report.ExecType))
                            {
                                e2 = e2 + "3,";
                            }
                            if (list_execType2.Contains(report.ExecType))
                            {
                                e2 = e2 + "2,";

                            }
                            if (list_execType1.Contains(report.ExecType))
                            {
                                e2 = e2 + "1,";

                            }
                            var compare = false;
                            if (e1 != e2)
                            {
                                compare = true;
                            }

                            #region 一老二老
                            // Same field updates as for order reports. They again follow e1, which
                            // must read the old ExecType.
                            reportData.PositionEffect = report.PositionEffect;
                            reportData.ExecType = report.ExecType;
                            reportData.Date = date;
                            reportData.Time = time;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;
                            reportData.Status = report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType);
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            reportData.StopPrice = StopPrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, StopPrice, true, 0);
                            reportData.OrderPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price);
                            TCoreAPI.Util.InstrumentInfo instrumentInfo2 = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                            int number2 = -1;
                            decimal d2 = 0;
                            String s_ret2 = "";
                            if (Decimal.TryParse(instrumentInfo2.TickSize, out d2))
                            {
                                var tick_size2 = d2.ToString();

                                if (tick_size2.IndexOf('.') > 0)
                                {
                                    number2 = tick_size2.Length - tick_size2.IndexOf('.') - 1;
                                }
                                else
                                {
                                    number2 = 0;
                                }
                                s_ret2 = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, number2 + 1);
                            }
                            else
                            {
                                s_ret2 = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                            }
                            reportData.AvgPrice = s_ret2;
                            reportData.C13 = report.ExecType.ToString();
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                            reportData.Trader = report.UserKey1;//--用決策欄收Trader
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = x;
                            reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
                            reportData.LeavesQty = report.LeavesQty;
                            //新增欄位
                            reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
                            reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                            reportData.Symbol = report.Symbol;
                            reportData.Group = report.Group;
                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = SlicedType;
                            reportData.Strategy = report.Strategy;
                            reportData.UserKey1 = report.UserKey1;
                            #endregion  //一老二老
                            if (compare)
                            {
                                // Group reports have no grid to filter them (as in insertReport);
                                // the record is changed in place.
                            }
                        }

                    }
                    else //就new出來
                    {
                        // Group records get the same SpreadType default and the same average price
                        // decimals as order records.
                        var SpreadType = report.GetItemData("SpreadType");
                        if (SpreadType == "")
                        {
                            SpreadType = "0";
                        }
                        TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                        int number = -1;
                        decimal d = 0;
                        String s_ret = "";
                        if (Decimal.TryParse(instrumentInfo.TickSize, out d))
                        {
                            var tick_size = d.ToString();

                            if (tick_size.IndexOf('.') > 0)
                            {
                                number = tick_size.Length - tick_size.IndexOf('.') - 1;
                            }
                            else
                            {
                                number = 0;
                            }
                            s_ret = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, number + 1);
                        }
                        else
                        {
                            s_ret = report.AvgPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                        }
                        // Built like a new order record; only the dictionary it is keyed into
                        // differs.
                        reportData = new ReportData(
                            Date: date,
                            Time: time,
                            BrokerID: report.BrokerID,
                            Account: report.Account,
                            ReportID: report.ReportID,
                            ProductNo: TCoreAPI.Util.GetProductShowName(report.Symbol),
                            Side: report.Side.ToString(),
                            PositionEffect: report.PositionEffect,
                            Status: report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType),
                            OrderQty: report.OrderQty < 0 ? 0 : report.OrderQty,
                            CumQty: report.CumQty < 0 ? 0 : report.CumQty,
                            StopPrice: StopPrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, StopPrice),
                            OrderPrice: TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price),
                            AvgPrice: s_ret,
                            C13: report.ExecType.ToString(),
                            ExecTypeText: report.ExecTypeText,
                            Trader: report.UserKey1,//--用決策欄收Trader
                            OrderType: report.OrderType,
                            TimeInForce: report.TimeInForce,
                            OrderID: report.OrderID,
                            COND: x,
                            ItsOdSeq: report.GetItemData("ItsOdSeq"),
                            ExecType: report.ExecType,
                            LeavesQty: report.LeavesQty,
                            //新增欄位
                            StrikePrice: report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",
                            CallPut: report.Symbol.StartsWith("TC.O.") ? report.CallPut : "",
                            Symbol: report.Symbol,
                            SymbolA: report.SymbolA,
                            SymbolB: report.SymbolB,
                            Group: report.Group,
                            TouchCondition: report.TouchCondition,
                            OriginalQty: report.OriginalQty<0 ? 0 : report.OriginalQty,
                            ErrorCode: report.ErrorCode,
                            SlicedType: SlicedType,
                            Strategy: report.Strategy,
                            UserKey1: report.UserKey1,
                            SpreadType: SpreadType

                                );

                        // Same guarded name lookup as for order records; a failure is logged and
                        // the record keeps no ProductName.
                        string productName = "";
                        try
                        {
                            productName = TCoreAPI.Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG_WARNING, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);

                        }
                        if (productName != "")
                        {
                            reportData.ProductName = productName;
                        }
                        //將新增的資料丟到Dictionary
                        Common.dict_groupReportData[report.ReportID] = reportData;
                    }
                    #endregion

                }

                #region 丟訊息到UC2
                // On this path, work is queued on this control's Dispatcher at the given priority
                // and runs later on its thread. A known ReportID with a non-negative ExecType
                // queues nothing here.
                if (useDispatcher)
                {
                    // A negative ExecType marks a host disconnect. Every open view filters the
                    // record out (SetFilter shows no report with a negative ExecType), whether the
                    // ReportID was new or known.
                    if (reportData.ExecType < 0) // 主機斷線
                    {
                        // BeginInvoke queues the work and returns at once. The lambda captures
                        // reportData and reportType, so the work reads the record as it stands
                        // when it runs.
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                            {
                                Parallel.ForEach<UserControl2>(Common.list_uc2, f =>
                                {
                                    SetReportFilter(f, reportData, priority);
                                });
                            }));
                    }
                    else if (!NeedCompareExecType)//如果ReportID尚未出現過
                    {
                        // Only a ReportID seen for the first time, with a non-negative ExecType,
                        // gets here.
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                        {
                            // The new record goes to the front of the shared list here, on the UI
                            // thread; each view then filters it in on its Dispatcher. Group
                            // reports have no grid (as in insertReport).
                            if (reportType == 0)
                            {
                                // Inserting at index 0 keeps the newest reports first in the
                                // shared list.
                                Common.list_all_report.Insert(0, reportData);
                            }
                            else if (reportType == 1)
                            {
                                // Group records go to the front of their own list in the same way.
                                Common.groupReportDatas.Insert(0, reportData);
                            }
                            Parallel.ForEach<UserControl2>(Common.list_uc2, f =>
                            {
                                if (reportType == 0)
                                {
                                    SetReportFilter(f, reportData, priority);
                                }
                            });
                        }));
                    }
                }
                else
                {
                    // The direct path runs on the calling thread with no Dispatcher. A disconnect
                    // record is taken out of both lists if present, while its dictionary entry
                    // stays.
                    if (reportData.ExecType < 0) // 主機斷線
                    {
                        try
                        {
                            // Both lists are checked because reportType is not used on this
                            // branch.
                            if (Common.list_all_report.Contains(reportData))
                            {
                                Common.list_all_report.Remove(reportData);
                            }
                            if(Common.groupReportDatas.Contains(reportData))
                            {
                                Common.groupReportDatas.Remove(reportData);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while removing is logged, and the method then returns
                            // normally.
                            Func.SystemLogger(LogStatus.LOG_WARNING, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else if (reportType == 0)
                    {
                        // Appends at the end, unlike the Dispatcher path, which inserts at the
                        // front. This path does not check NeedCompareExecType, so it adds the
                        // record whether the ReportID was new or known.
                        Common.list_all_report.Add(reportData);
                    }
                    else if (reportType == 1)
                    {
                        // Group records are appended to their own list the same way, whatever the
                        // dictionary held before.
                        Common.groupReportDatas.Add(reportData);
                    }
                }
                #endregion//丟訊息到UC2
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace tagged with the managed thread id. A dictionary
                // write that already happened stays in place.
                Func.SystemLogger(LogStatus.LOG_WARNING, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
