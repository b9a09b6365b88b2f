/*
 * GetTradeAPI creates the trade COM object on a short-lived thread and waits for it, returning
 * null if creation throws. Connect runs its calls one at a time under a lock and numbers them for
 * the log. It reads the host and system name from global settings, adds "_SIM" in simulation
 * sessions, and returns the API's result, or 0 for a null API or an exception.
 */
using System;
using System.Threading;
using TCTradeWrapperAPILib;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>
    /// The trade API's counterpart of Quote: gets and connects the trade COM API.
    /// </summary>
    public class Trade
    {
        /// <summary>
        /// Counts Connect calls that had a non-null API; it appears only in log lines.
        /// </summary>
        private static int count = 0;

        private static Object obj = new object();

        public static CTCTradeAPIEx GetTradeAPI()
        {
            CTCTradeAPIEx TradeAPI = null;

            // Created on a new thread, in the multithreaded COM apartment, as GetQuoteAPI does.
            Thread t = new Thread(() =>
            {
                try
                {
                    TradeAPI = new CTCTradeAPIEx();
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI.Trade", "[GetTradeAPI] new api");
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Trade", ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });

            t.Start();
            // Join blocks the caller until creation ends, so TradeAPI holds the new object or null
            // when it is returned.
            t.Join();

            return TradeAPI;
        }

        public static int Connect(CTCTradeAPIEx TradeAPI, int ConnectType = 1/*Normal*/)
        {
            lock (obj)
            {
                try
                {
                    if (TradeAPI == null) return 0;

                    count++;

                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI", "TCoreAPI Trade Connect (" + count + ") Start");

                    string _SessionType = Func.GetAppGlobalPermanentData("SessionType", "");
                    string _TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR");

                    // For example, with SessionType "SIM" and a system name X, the name sent is
                    // "X_SIM". Any other session type keeps X.
                    if (_SessionType == "SIM")
                    {
                        _TCSystemName = _TCSystemName + "_SIM";
                    }

                    int nRet = TradeAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), _TCSystemName, Prop.AppServiceKey, ConnectType);

                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI", "TCoreAPI Trade Connect (" + count + ") ret=" + nRet);

                    return nRet;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI", ex.Message + Environment.NewLine + ex.StackTrace);

                    // The same 0 is returned for a null API, so a caller cannot tell the two apart
                    // from the result.
                    return 0;
                }
            }
        }

        public static string GetExecTypeText(int ExecType)
        {
            return Util.GetExecTypeText(ExecType);
        }
    }
}
