/*
 * Creates, connects and drives a quote API object for the rest of the program. GetQuoteAPI builds
 * the object either through ApiLoader.dll found beside the path stored in the registry or by
 * creating the registered COM class, and NewQuote pairs that with Connect. The subscribe and
 * unsubscribe helpers fill a new DataParameters on each call and forward it to SubQuote or
 * UnsubQuote, mostly returning "" when the symbol is empty or a call throws. Shared state is the
 * connect counter with its lock object and the cached greeksType that SubGreeks and UnSubGreeks
 * both fill on first use.
 */
using System;
using System.Threading;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using TCQuoteWrapperAPILib;
using I4Framework;

namespace TCoreAPI
{
    public class Quote
    {
        /// <summary>
        /// LoadApi's return is marshalled as this COM interface; GetQuoteAPI then casts the object
        /// to TCQuoteAPIEx, which makes the runtime query the object for that interface.
        /// </summary>
        [ComImportAttribute()]
        [GuidAttribute("00020400-0000-0000-C000-000000000046")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        interface IDispatch
        {
            [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
            [PreserveSig]
            int GetTypeInfoCount();

            [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
            [PreserveSig]
            [return: MarshalAs (UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(
                [In, MarshalAs (UnmanagedType.U4)] int iTInfo,
                [In, MarshalAs (UnmanagedType.U4)] int lcid);

            [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
            [PreserveSig]
            void GetIDsOfNames(
                [In] ref Guid riid,
                [In, MarshalAs (UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgszNames,
                [In, MarshalAs (UnmanagedType.U4)] int cNames,
                [In, MarshalAs (UnmanagedType.U4)] int lcid,
                [Out, MarshalAs (UnmanagedType.LPArray)] int[] rgDispId);
        }

        /// <summary>
        /// Adds a folder to the process DLL search path; GetQuoteAPI calls it before the first
        /// LoadApi call, because a DllImport library is loaded on first use and ApiLoader.dll and
        /// what it loads must then be found in the Components folder.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Takes the folder of the configured path and a library name and returns the loaded API as
        /// a COM object; GetQuoteAPI passes TCQuoteWrapperAPI.dll.
        /// </summary>
        [DllImport("ApiLoader.dll", CharSet = CharSet.Unicode)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        [DllImport("ApiLoader.dll", CharSet = CharSet.Unicode)]
        private static extern void FreeApiLib();


        /// <summary>
        /// Counts Connect calls that got a non-null API, used only in log lines; read and written
        /// only inside the lock on obj.
        /// </summary>
        private static int count = 0;

        private static Object obj = new object();

        /// <summary>
        /// Returns a new quote API object, or null when every way of creating it throws. The work
        /// runs on a new thread and the caller blocks on Join, so QuoteAPI, captured by the lambda,
        /// is read only after that thread has finished writing it.
        /// </summary>
        public static TCQuoteAPIEx GetQuoteAPI()
        {
            TCQuoteAPIEx QuoteAPI = null;

            Thread t = new Thread(() =>
            {
                try
                {
                    string _SessionType = I4Framework.Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                    // Unlike Connect, the default system name here is empty.
                    string _TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "");

                    // In a SIM session the registry key name gets "_SIM", e.g. a system name ABC
                    // is looked up under ABC_SIM.
                    if (_SessionType == "SIM")
                    {
                        _TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "") + "_SIM";
                    }

                    // Registry.GetValue gives null when the key is missing and the default "" when
                    // the key exists without a TCore value; both leave TCorePath empty, so
                    // File.Exists fails and the direct COM creation is used.
                    Object registryValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + _TCSystemName, "TCore", "");
                    string TCorePath = "";

                    if (registryValue != null)
                    {
                        TCorePath = registryValue.ToString();
                    }


                    // The stored value must name an existing file; its folder is where
                    // Components\ApiLoader.dll is looked for, e.g. D:\T\core.exe leads to
                    // D:\T\Components.
                    if (File.Exists(TCorePath))
                    {
                        FileInfo info = new FileInfo(TCorePath);

                        if (File.Exists(info.DirectoryName + "\\Components\\ApiLoader.dll"))
                        {
                            SetDllDirectory(info.DirectoryName + "\\Components");
                            // LoadApi gets the folder of the file itself, not the Components
                            // subfolder added to the search path above.
                            IDispatch iDispatch = LoadApi(info.DirectoryName, "TCQuoteWrapperAPI.dll");

                            // If the returned object lacks TCQuoteAPIEx the cast throws and the
                            // catch below falls back to the registered COM class.
                            QuoteAPI = (TCQuoteAPIEx)iDispatch;

                            Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI.Quote","[GetQuoteAPI] use ApiLoader.dll");
                        }
                        else
                        {
                            // Without ApiLoader.dll the COM class registered under this CLSID is
                            // created directly; the else branch below does the same when the
                            // registry path is not a file.
                            Type type = Type.GetTypeFromCLSID(new Guid("A9728003-7B76-47BF-9F13-5D4102534292"));

                            QuoteAPI = (TCQuoteAPIEx)Activator.CreateInstance(type);
                            Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI.Quote", "[GetQuoteAPI] new api");
                        }
                    }
                    else
                    {
                        Type type = Type.GetTypeFromCLSID(new Guid("A9728003-7B76-47BF-9F13-5D4102534292"));

                        QuoteAPI = (TCQuoteAPIEx)Activator.CreateInstance(type);
                        Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI.Quote", "[GetQuoteAPI] new api");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception above, from the registry read, the loader or a direct
                    // creation, is logged and one more direct creation is tried.
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);

                    // A second failure, such as an unregistered class, is logged and null is returned.
                    try
                    {
                        Type type = Type.GetTypeFromCLSID(new Guid("A9728003-7B76-47BF-9F13-5D4102534292"));

                        QuoteAPI = (TCQuoteAPIEx)Activator.CreateInstance(type);
                        Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI.Quote", "[GetQuoteAPI] new api");
                    }
                    catch (Exception ex2)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex2.Message + Environment.NewLine + ex2.StackTrace);
                    }
                }
            });

            // Start and Join together make the call synchronous for the caller while the object is
            // created on another thread.
            t.Start();
            t.Join();

            return QuoteAPI;
        }


        public enum ServerType
        {
            RealTime = 1,
        }

        /// <summary>
        /// OnCommandMsg: MsgType Connect carries the connection status as an ErrorStatus code.
        /// </summary>
        public enum NotifyStatus
        {
            Connect = 2,
        }

        public enum ErrorStatus
        {
            Connect = 0,
            Success = 1,
        }

        public enum SymbolType
        {
            All = 0,
            Stock = 1,
            Future = 2,
            Option = 3,
        }

        public enum DataType
        {
            RealTime = 1,
        }

        /// <summary>
        /// A new quote API, connected; the caller hooks its events.
        /// </summary>
        public static TCQuoteAPIEx NewQuote()
        {
            // Connect's result is dropped; a null from GetQuoteAPI makes Connect return 0 and
            // NewQuote return null.
            TCQuoteAPIEx QuoteAPI = GetQuoteAPI();
            Connect(QuoteAPI);
            return QuoteAPI;
        }

        /// <summary>
        /// Returns the API's connect result, or 0 when QuoteAPI is null or anything throws. The
        /// lock makes concurrent callers connect one at a time and keeps count consistent;
        /// ConnectType defaults to 1 and is passed through unchanged.
        /// </summary>
        public static int Connect(TCQuoteAPIEx QuoteAPI, int ConnectType = 1/*Normal*/)
        {
            lock (obj)
            {
                try
                {
                    if (QuoteAPI == null) return 0;

                    count++;

                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI", "TCoreAPI Quote Connect (" + count + ") Start");


                    string _SessionType = I4Framework.Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                    string _TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR").ToString();

                    // Same SIM suffix rule as GetQuoteAPI, but the system name defaults to
                    // "JALRELOR" here, so connecting can succeed with a name that the registry
                    // lookup did not use.
                    if (_SessionType == "SIM")
                    {
                        _TCSystemName = _TCSystemName + "_SIM";
                    }

                    // Sends the host address (default "."), the system name, the application
                    // service key and the connect type.
                    int nRet = QuoteAPI.Connect(I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString(),  //主機ip
                                                _TCSystemName,  //api連線名稱
					                            I4Framework.Prop.AppServiceKey,
                                                ConnectType);


                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, "TCoreAPI", "TCoreAPI Quote Connect (" + count + ") ret=" + nRet);


                    return nRet;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI", ex.Message + Environment.NewLine + ex.StackTrace);

                    return 0;
                }
            }
        }

        /// <summary>
        /// Subscribes one symbol for DataType, setting only SecurityType EXT and Symbol. Returns
        /// SubQuote's result, or "" for a null or empty symbol or when the call throws, as it does
        /// for a null QuoteAPI.
        /// </summary>
        public static string SubSymbol(TCQuoteAPIEx QuoteAPI, int DataType, string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }

            //客戶端系統填入欲訂閱的報價資訊
            DataParameters dataParameters = null;

            dataParameters = new DataParameters();

            try
            {
                dataParameters.SecurityType = (int)TCSecurityType.EXT;
                dataParameters.Symbol = symbol;

                return QuoteAPI.SubQuote(DataType, dataParameters);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Cache shared by SubGreeks and UnSubGreeks; once non-empty it is never reloaded, so later
        /// changes to the GreeksType settings are not seen by this process.
        /// </summary>
        static string greeksType = "";
        /// <summary>
        /// Subscribes Greeks data for a symbol through the TMT data type. The Greeks kind comes
        /// from the argument when non-empty, otherwise from the cache, filled first from the common
        /// property and then from the global data with default REAL, e.g. no setting at all gives
        /// REAL.
        /// </summary>
        public static string SubGreeks(TCQuoteAPIEx QuoteAPI, string symbol ,string GreeksType = "" /*GreeksType : MDL/REAL*/)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }

            //客戶端系統填入欲訂閱的報價資訊
            DataParameters dataParameters = null;

            dataParameters = new DataParameters();

            try
            {
                dataParameters.SecurityType = (int)TCSecurityType.EXT;    
                dataParameters.Symbol = symbol;


                if (GreeksType == "")
                {
                    if (greeksType == "") 
                    {
                        greeksType = I4Framework.Func.GetAppCommonProperty("GreeksType", "").ToString();

                        if (greeksType == "")
                        {
                            greeksType = I4Framework.Func.GetAppGlobalPermanentData("GreeksType", "REAL").ToString();
                        }
                    }

                    dataParameters.GreeksType = greeksType;
                }
                else
                {
                    // An explicit argument is used only for this call and does not update the
                    // cache.
                    dataParameters.GreeksType = GreeksType;
                }

                return QuoteAPI.SubQuote((int)TCQuoteDataType.TMT, dataParameters);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Builds an unsubscribe request from separate fields instead of a symbol. Stock uses only
        /// the common fields, future adds Month, option adds Month, CallPut and StrikePrice, and
        /// any other SecurityType returns "" without calling the API.
        /// </summary>
        public static string UnSubQuote(TCQuoteAPIEx QuoteAPI, int DataType, int SecurityType, string Exchange, string Secuirty, string Month = "", string CallPut = "Call", long StrikePrice = 0, int StartTime = 0, int EndTime = 0)
        {

            //客戶端系統填入欲取消訂閱的報價資訊
            DataParameters dataParameters = null;

            dataParameters = new DataParameters();

            try
            {
                dataParameters.SecurityType = SecurityType;
                dataParameters.Security = Secuirty;
                dataParameters.Exchange = Exchange;
                dataParameters.StartTime = StartTime;
                dataParameters.EndTime = EndTime;

                switch (SecurityType)
                {
                    case (int)TCSecurityType.STOCK:
                        break;
                    case (int)TCSecurityType.FUTURE:
                        dataParameters.Month = Month;
                        break;
                    case (int)TCSecurityType.OPTION:
                        dataParameters.Month = Month;
                        dataParameters.CallPut = CallPut;
                        dataParameters.StrikePrice = StrikePrice;
                        break;
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Also reached after a logged exception, so the request then goes out with only the
            // fields set before it.
            return QuoteAPI.UnsubQuote(DataType, dataParameters);
        }

        /// <summary>
        /// Same request as SubSymbol, sent to UnsubQuote, with the same "" results for an empty
        /// symbol or a thrown call.
        /// </summary>
        public static string UnSubSymbol(TCQuoteAPIEx QuoteAPI, int DataType, string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }

            //客戶端系統填入欲取消訂閱的報價資訊
            DataParameters dataParameters = null;

            dataParameters = new DataParameters();

            try
            {
                dataParameters.SecurityType = (int)TCSecurityType.EXT;       
                dataParameters.Symbol = symbol;

                return QuoteAPI.UnsubQuote(DataType, dataParameters);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Resolves the Greeks kind the same way as SubGreeks and through the same cache, so an
        /// unsubscribe without an argument uses the kind that a subscribe without an argument used.
        /// </summary>
        public static string UnSubGreeks(TCQuoteAPIEx QuoteAPI, string symbol, string GreeksType = "" /*GreeksType : MDL/REAL*/)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }

            //客戶端系統填入欲取消訂閱的報價資訊
            DataParameters dataParameters = null;

            dataParameters = new DataParameters();

            try
            {
                dataParameters.SecurityType = (int)TCSecurityType.EXT;        
                dataParameters.Symbol = symbol;

                if (GreeksType == "")
                {
                    if (greeksType == "")
                    {
                        greeksType = I4Framework.Func.GetAppCommonProperty("GreeksType", "").ToString();

                        if (greeksType == "")
                        {
                            greeksType = I4Framework.Func.GetAppGlobalPermanentData("GreeksType", "REAL").ToString();
                        }
                    }

                    dataParameters.GreeksType = greeksType;
                }
                else
                {
                    dataParameters.GreeksType = GreeksType;
                }

                return QuoteAPI.UnsubQuote((int)TCQuoteDataType.TMT, dataParameters);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Looks up symbols through the given API, or through TCoreService.ConnectChecker.QuoteAPI
        /// when the argument is null; with neither, or on any exception, the list comes back empty.
        /// </summary>
        public static List<string> SymbolLookup(TCQuoteAPIEx QuoteAPI , int LookupType, string Keyword)
        {
            List<string> symbolList = new List<string>();

            try
            {

                string li_symbol = "";

                if (QuoteAPI != null)
                {
                    li_symbol = QuoteAPI.SymbolLookup(LookupType, Keyword);
                }
                else if (TCoreService.ConnectChecker.QuoteAPI != null)
                {

                    li_symbol = TCoreService.ConnectChecker.QuoteAPI.SymbolLookup(LookupType, Keyword);
                }

                if (!String.IsNullOrEmpty(li_symbol))
                {
                    // The API answers with one '|'-separated string and empty entries are dropped,
                    // e.g. "A|B||C" gives A, B and C.
                    symbolList.AddRange(li_symbol.Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return symbolList; 
        }

        public static void ResetSymbolLookupHash()
        {
            
        }
    }
}
