// The shell's shared state and helpers: the edition (VersionType), the member's log-in (DoLoginEx
// and the login window's data), hashes, memory use, packing files with 7z, and the INI files of the
// order-tool settings (Win32 profile functions).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using I4Framework;

namespace APPManager
{
    public static class Common
    {
        public enum VersionType { AlgoStars, AlgoStarsOEM, SolviTec, MCTrader, Other, EvviViaOEM, ObvaRo, MasterLink }

        public static VersionType version_type = VersionType.Other;
        /// <summary>0: member id log-in, 1: mobile log-in (section list_mobile_section[loginData.MobileSection]).</summary>
        public static int loginType = 0;
        public static int LoginMCPRO = 0;
        public static string id = "", pipi = "", master = "", TradeBrokerID = "";
        public static string pwd_md5 = "", pwd_md5_encrypt = "", pwd_rsa = "";
        /// <summary>The pass code the shell gives the core; none is set.</summary>
        public static string pass_code = "";
        public static string tac_server = "", tac_server_name = "";
        public static string tcore_path = "";
        public static bool tcore_update = false, isCTP = false, install_teamviewer_enable_mcgo = false;
        /// <summary>The charting program's service id, which the member's app service key list must hold.</summary>
        public static string mc_service_key = "MC";
        public static List<string> all_mc_system_name = new List<string>();
        public static List<string> list_mobile_section = new List<string>();
        public static Dictionary<string, string> dict_product_name = new Dictionary<string, string>();
        public static DialogWindow loadingDialog;
        public static LoginData loginData = new LoginData();

        /// <summary>
        /// Signs the member in through the core with the server chosen in the login window. The core
        /// answers with OnMemberStatus: 1 closes the login window and shows the shell, anything else
        /// (or a refused request) puts the failure in the login window.
        /// </summary>
        public static void DoLoginEx(string id, string pwd, string broker, string account)
        {
            Common.id = id;
            loginData.Id = id;
            TradeBrokerID = broker;
            pwd_md5 = CreateMD5Hash(pwd);
            loginData.ErrMsg = "";
            loginData.LoginEnable = false;
            loadingDialog = new DialogWindow(15, false, "", "", false);
            loadingDialog.Show();
            MainContent.memberAPI.OnMemberStatus -= memberAPI_OnMemberStatus;
            MainContent.memberAPI.OnMemberStatus += memberAPI_OnMemberStatus;
            int result = MainContent.memberAPI.MemberLogin(tac_server, id, pwd_md5, broker, account);
            Func.SystemLogger(Define.LogStatus.INFO, "APPManager.Common", "[DoLoginEx] " + id + " result=" + result);
            if (result <= 0)
            {
                LoginFailed();
            }
        }

        private static void memberAPI_OnMemberStatus(string MemberID, int Status)
        {
            MainContent.self.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainContent.memberAPI.OnMemberStatus -= memberAPI_OnMemberStatus;
                if (Status != 1)
                {
                    LoginFailed();
                    return;
                }
                CloseLoading();
                TCoreAPI.Member.MemberID = MemberID;
                loginData.LoginEnable = true;
                if (MainContent.loginWin != null)
                {
                    MainContent.loginWin.Hide();
                }
                if (MainContent.showManager)
                {
                    Func.SendMessage(null, Define.MessageType.Normal, new[] { "ShowMainWindow" }, "I4_APP_RUN");
                }
            }));
        }

        private static void LoginFailed()
        {
            CloseLoading();
            loginData.ErrMsg = Func.GetResource("ErrorMsg.k00", "Login fail").ToString();
            loginData.LoginEnable = true;
            loginData.RegisterEnable = true;
            if (MainContent.loginWin != null && !MainContent.loginWin.IsVisible)
            {
                MainContent.loginWin.Show();
            }
        }

        private static void CloseLoading()
        {
            if (loadingDialog != null)
            {
                loadingDialog.Close();
                loadingDialog = null;
            }
        }

        /// <summary>The MD5 of the UTF-8 text as lower-case hex.</summary>
        public static string CreateMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>The memory the shell's process uses, in KB.</summary>
        public static long GetMemoryUsage()
        {
            return Process.GetCurrentProcess().WorkingSet64 / 1024;
        }

        /// <summary>Packs the folder's files into destDir\name.7z with the program's 7z.exe.</summary>
        public static void PackFiles(string srcDir, string destDir, string name)
        {
            ProcessStartInfo info = new ProcessStartInfo(Prop.AppRootPath + "7z\\7z.exe", "a \"" + destDir + "\\" + name + ".7z\" \"" + srcDir + "\\*\" -y");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }

        /// <summary>The system-update button and menu show what the server's update brings.</summary>
        public static void ShowUpdateButtonToolTip()
        {
            string tip = string.Join(Environment.NewLine, MainContent.dict_system_update_title.Keys.Select(k => MainContent.dict_system_update_title[k] + (MainContent.dict_system_update_info.ContainsKey(k) ? " " + MainContent.dict_system_update_info[k] : "")));
            if (tip == "")
            {
                return;
            }
            if (MenuBar2.self != null)
            {
                MenuBar2.self.btn4.ToolTip = tip;
            }
            MainContent.self.menu_systemUpdate.ToolTip = tip;
        }

        #region INI files
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, char[] buffer, int size, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileSection(string section, char[] buffer, int size, string filePath);

        /// <summary>Null key deletes the section, null value deletes the key.</summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>The section names of the file; null when there is none (or no file).</summary>
        public static string[] ReadSections(string filePath)
        {
            string[] sections = Read((b, n) => GetPrivateProfileString(null, null, "", b, n, filePath));
            return sections.Length == 0 ? null : sections;
        }

        public static string ReadValue(string section, string key, string filePath, string defaultValue)
        {
            string[] value = Read((b, n) => GetPrivateProfileString(section, key, defaultValue, b, n, filePath));
            return value.Length == 0 ? "" : value[0];
        }

        /// <summary>The section's "key=value" lines.</summary>
        public static string[] ReadKeyValuePairs(string section, string filePath)
        {
            return Read((b, n) => GetPrivateProfileSection(section, b, n, filePath));
        }

        /// <summary>Reads a list of null-separated strings into a buffer that grows until it fits.</summary>
        private static string[] Read(Func<char[], int, int> read)
        {
            for (int capacity = 1024; ; capacity *= 2)
            {
                char[] buffer = new char[capacity];
                int size = read(buffer, capacity);
                if (size < capacity - 2)
                {
                    return new string(buffer, 0, size).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
        }
        #endregion
    }

    /// <summary>What the login window shows and lets the user do.</summary>
    public class LoginData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string id = "", errMsg = "", newPwd = "";
        private int mobileSection = 0;
        private bool loginEnable = false, registerEnable = false;

        public string Id { get { return id; } set { PropertyChanged.ChangeAndNotify(ref id, value, () => Id); } }
        public string ErrMsg { get { return errMsg; } set { PropertyChanged.ChangeAndNotify(ref errMsg, value, () => ErrMsg); } }
        public string NewPwd { get { return newPwd; } set { PropertyChanged.ChangeAndNotify(ref newPwd, value, () => NewPwd); } }
        public int MobileSection { get { return mobileSection; } set { PropertyChanged.ChangeAndNotify(ref mobileSection, value, () => MobileSection); } }
        public bool LoginEnable { get { return loginEnable; } set { PropertyChanged.ChangeAndNotify(ref loginEnable, value, () => LoginEnable); } }
        public bool RegisterEnable { get { return registerEnable; } set { PropertyChanged.ChangeAndNotify(ref registerEnable, value, () => RegisterEnable); } }
    }
}
