using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The local broker list (BrokerListUrl "local") that TradeAccountLoginWindow2 offers, read
    /// from BrokerList.ini in the program folder, one section per login key:
    /// Name (shown), SessionType (matched against MainContent.SessionType), Key (broker IDs, comma
    /// separated) and ConnectName (the connection names in the same order).
    /// </summary>
    public class BrokerList2
    {
        public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_BrokerSessionType = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();

        /// <summary>Reads the file again, so each login window shows it as it is now.</summary>
        public BrokerList2()
        {
            dict_BrokerList.Clear();
            dict_BrokerSessionType.Clear();
            dict_BrokerSessionKey.Clear();
            dict_BrokerSessionName.Clear();
            try
            {
                string path = Prop.AppRootPath + "BrokerList.ini";
                string[] sections = Common.ReadSections(path);
                if (sections == null) return;
                foreach (string key in sections)
                {
                    dict_BrokerList[key] = Common.ReadValue(key, "Name", path, key);
                    dict_BrokerSessionType[key] = Common.ReadValue(key, "SessionType", path, "");
                    List<string> brokers = Common.ReadValue(key, "Key", path, "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    string[] names = Common.ReadValue(key, "ConnectName", path, "").Split(',');
                    dict_BrokerSessionKey[key] = brokers;
                    // A connection without a name is shown by its broker ID.
                    dict_BrokerSessionName[key] = brokers.Select((broker, i) => i < names.Length && names[i] != "" ? names[i] : broker).ToList();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, "BrokerList2", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
