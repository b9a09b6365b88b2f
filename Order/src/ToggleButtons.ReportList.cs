/*
 * Routes a ReportData record into shared static lists on Common and asks every control in
 * Common.list_uc2 to re-run its filter for that record. insertReport accepts only records whose
 * isTransmitYn is "Y" and that have either dataGubun "O" or one of four log_gubun codes. setReport
 * also removes from reportDatas and groupReportDatas any record that is not transmitted, or that
 * has neither dataGubun "O" nor data_type "R". For accepted records, reportType 0 prepends to
 * list_all_report and refreshes the controls, 1 prepends to groupReportDatas only, and any other
 * value changes nothing. Every control refresh is queued on this control's dispatcher rather than
 * run inside the call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using I4Framework;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        public void insertReport(ReportData reportData, Boolean isLog, Int32 reportType)
        {
            // Background priority queues the refreshes behind input and rendering work on the
            // dispatcher.
            DispatcherPriority priority = DispatcherPriority.Background;

            if (reportData.isTransmitYn != "Y")
            {
                return;
            }

            // A record passes when dataGubun is "O", whatever its log_gubun; otherwise log_gubun
            // must be "71", "51", "52" or "61". For example, dataGubun "X" with log_gubun "51"
            // passes, while "X" with "50" returns.
            if (reportData.dataGubun != "O" && reportData.log_gubun != "71" && reportData.log_gubun != "51" && reportData.log_gubun != "52" && reportData.log_gubun != "61")
            {
                return;
            }

            try
            {
                if (reportType == 0)
                {
                    // Inserting at index 0 keeps the newest record first. There is no duplicate
                    // check, so the same record passed twice appears twice.
                    Common.list_all_report.Insert(0, reportData);

                    // Parallel.ForEach only spreads out the BeginInvoke calls. The SetFilter calls
                    // still run one at a time on the dispatcher thread, in an order that is not
                    // fixed.
                    Parallel.ForEach(Common.list_uc2, (uc2) =>
                    {
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() => {
                            try
                            {
                                // This try/catch runs inside each queued callback, so a failure in
                                // one control is logged without affecting the callbacks queued for
                                // the others.
                                uc2.SetFilter(null, true, reportData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    });
                }
                else if (reportType == 1)
                {
                    // Group reports are only stored here. No control refresh is queued for them.
                    Common.groupReportDatas.Insert(0, reportData);
                }
            }
            catch (Exception ex)
            {
                // This outer catch sees failures from Insert or from Parallel.ForEach itself, not
                // from SetFilter, which runs later in the queued callbacks.
                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }


        public void setReport(ReportData reportData, Boolean isLog, Int32 reportType)
        {
            DispatcherPriority priority = DispatcherPriority.Background;

            if (reportData.isTransmitYn != "Y")
            {
                try
                {
                    // Non-transmitted records are withdrawn from both lists. Controls are still
                    // refreshed with the record so they can re-evaluate it.
                    if (Common.reportDatas.Contains(reportData))
                    {
                        Common.reportDatas.Remove(reportData);
                    }

                    Parallel.ForEach(Common.list_uc2, (uc2) =>
                    {
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() => {
                            try
                            {
                                uc2.SetFilter(null, true, reportData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    });

                    if (Common.groupReportDatas.Contains(reportData))
                    {
                        Common.groupReportDatas.Remove(reportData);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                }

                return;
            }

            // Records reaching this point are transmitted. They are withdrawn the same way unless
            // dataGubun is "O" or data_type is "R", so "O" with data_type "X" still goes on to be
            // stored.
            if (reportData.dataGubun != "O" && reportData.data_type != "R")
            {
                try
                {
                    if (Common.reportDatas.Contains(reportData))
                    {
                        Common.reportDatas.Remove(reportData);
                    }

                    Parallel.ForEach(Common.list_uc2, (uc2) =>
                    {
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() => {
                            try
                            {
                                uc2.SetFilter(null, true, reportData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    });

                    if (Common.groupReportDatas.Contains(reportData))
                    {
                        Common.groupReportDatas.Remove(reportData);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                }

                return;
            }

            try
            {
                // Same storage rule as insertReport, applied after setReport's wider removal
                // checks.
                if (reportType == 0)
                {
                    Common.list_all_report.Insert(0, reportData);

                    Parallel.ForEach(Common.list_uc2, (uc2) =>
                    {
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                        {
                            try
                            {
                                uc2.SetFilter(null, true, reportData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    });
                }
                else if (reportType == 1)
                {
                    Common.groupReportDatas.Insert(0, reportData);
                }
            }
            catch (Exception ex)
            {
                // Logs with the current managed thread id so that entries from concurrent callers
                // can be told apart.
                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
