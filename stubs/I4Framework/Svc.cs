// Stand-in for the maker's application framework I4Framework: Svc, the framework's shared services of the
// trading core. Each request for a port gets the one API of that service, made and connected to the core
// on the first request as the parts connect theirs (TCHostAddress, TCSystemName, "_SIM" for a SIM
// session, the app's service key).
using System;
using System.Collections.Generic;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace I4Framework.Svc
{
    public static class Svc
    {
        private static readonly Dictionary<string, object> services = new Dictionary<string, object>();

        public static void GetQuoteApi(string port, out TCQuoteAPIEx api, string caller)
        {
            api = (TCQuoteAPIEx)Service("quote:" + port, caller, () =>
            {
                TCQuoteAPIEx quote = new TCQuoteAPIEx();
                quote.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), SystemName(), Prop.AppServiceKey, 1);
                return quote;
            });
        }

        public static void GetTradeApi(string port, out CTCTradeAPIEx api, string caller)
        {
            api = (CTCTradeAPIEx)Service("trade:" + port, caller, () =>
            {
                CTCTradeAPIEx trade = new CTCTradeAPIEx();
                trade.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), SystemName(), Prop.AppServiceKey, 1);
                return trade;
            });
        }

        private static string SystemName()
        {
            string name = Func.GetAppGlobalPermanentData("TCSystemName", "");
            return Func.GetAppGlobalPermanentData("SessionType", "") == "SIM" ? name + "_SIM" : name;
        }

        private static object Service(string key, string caller, Func<object> create)
        {
            lock (services)
            {
                object api;
                if (!services.TryGetValue(key, out api))
                {
                    services[key] = api = create();
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, "I4Framework.Svc", "[" + key + "] connected for " + caller);
                }
                return api;
            }
        }
    }
}
