/*
 * Helpers for MainContent that copy folders and extract archives with the bundled 7z.exe. They
 * also route framework messages into app launches, and launch installed apps by reading each app's
 * AppInfo.xml. Others stop and record running apps, drive the gray overlay, taskbar badge and
 * blinking tray icon, back up and restore update.xml, prune and save favorites, open account
 * windows and look up the region. Several methods share static or instance state: error_flag is
 * set by the 7-Zip stderr handler and read by UnZip after the process exits, sysTrayIconIndex and
 * list_icon carry the tray animation between timer ticks, and login_id gates launching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Forms;
using I4Framework;
using System.Xml.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using APPManager.Download;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;
using APPManager.SystemManager;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Linq;
using Newtonsoft.Json;
using TCoreAPI;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;

namespace APPManager
{
	/// <summary>
	/// MainContent.xaml 的互動邏輯
	/// </summary>
	public partial class MainContent : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Copies each file of source into destDirectory with overwrite and, when recursive,
		/// descends into subfolders. Returns 1 if everything copied and 0 if any file, subtree or
		/// setup step failed; a failed file is logged and the loop goes on with the rest.
		/// </summary>
		public static int CopyTo(DirectoryInfo source, string destDirectory, bool recursive)
        {
			int ret = 1;
            try
			{
				DirectoryInfo target = new DirectoryInfo(destDirectory);

				if (Directory.Exists(target.FullName) == false)
				{
					Directory.CreateDirectory(target.FullName);
				}

				foreach (FileInfo fiSource in source.GetFiles())
				{
					try
					{
						// Paths are built with a backslash, and passing true replaces a file of
						// the same name already in the target.
						fiSource.CopyTo(target.FullName + @"\" + fiSource.Name, true);
					}
					catch (Exception ex)
					{
						ret = 0;
						Func.SystemLogger(Define.LogStatus.LOG_ERROR, null, "檔案複製失敗 " + target.FullName + @"\" + fiSource.Name);
						Func.SystemLogger(Define.LogStatus.LOG_ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
					}
				}

				if (recursive == true)
				{
					foreach (DirectoryInfo sourceSubDir in source.GetDirectories())
					{
						try
						{
							// A 0 from any subtree sticks, because ret only moves from 1 to 0. For
							// example, three subfolders returning 1, 0 and 1 leave ret at 0.
							int ret_recursive = CopyTo(sourceSubDir, target.FullName + @"\" + sourceSubDir.Name, recursive);
							if(ret_recursive == 0)
							{
								ret = ret_recursive;
							}
						}
						catch(Exception)
						{
							ret = 0;
							continue;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ret = 0;
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
			return ret;
		}

		/// <summary>
		/// Extracts the archive by running AppRootPath\7z\7z.exe and blocking until it ends.
		/// Success needs the exe to exist, no exception, and no non-blank line on 7z's stderr.
		/// </summary>
		public static bool UnZip(string zipFilePath, string destinationPath, Encoding encoding)
		{
			// error_flag is static and shared with process7z_ErrorDataReceived, so it is cleared
			// first; otherwise stderr from an earlier extraction would fail this one.
			error_flag = 0;

			if (zipFilePath != string.Empty)
			{
				try
				{
					string destination_dir = destinationPath;
					if (!System.IO.Directory.Exists(destination_dir))
					{
						System.IO.Directory.CreateDirectory(destination_dir);
					}

					string extractorPath = Prop.AppRootPath + "7z\\7z.exe";
					if (File.Exists(extractorPath))
					{
						Process process7z = new Process();
						process7z.StartInfo.FileName = extractorPath; // the real exe.
						// x extracts with folder structure, -o is joined to the output folder with
						// no space, -y answers yes to prompts such as overwrite, and -bsp1 sends
						// progress to stdout.
						process7z.StartInfo.Arguments = "x \"" + zipFilePath + "\" -o\"" + destination_dir + "\" -y -bsp1"; // 代表解壓縮至destination_dir
						process7z.StartInfo.UseShellExecute = false;
						// Both streams are redirected and read asynchronously; stdout is read only
						// so its pipe keeps draining, while stderr lines go to the handler.
						process7z.StartInfo.RedirectStandardOutput = true;
						process7z.StartInfo.RedirectStandardError = true;
						process7z.StartInfo.CreateNoWindow = true;

						process7z.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);
						process7z.Start();
						process7z.BeginErrorReadLine();
						process7z.BeginOutputReadLine();
						// The parameterless WaitForExit also waits for the asynchronous stream
						// reads to finish, so error_flag is settled before it is checked below.
						process7z.WaitForExit();
					}
					else
                    {
						Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "解壓縮失敗 7z.exe 不存在");
						return false;
					}

					if (error_flag == 1)
                    {
						return false;
					}
					return true;
				}
				catch (Exception ex)
				{
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread for each stderr line. Any line with visible text marks the
		/// extraction as failed, while the final null Data sent at end of stream is ignored.
		/// </summary>
		private static void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
			try
			{
				System.Diagnostics.Trace.WriteLine("[process7z_ErrorDataReceived] " + e.Data);
				if (e.Data != null && e.Data.Trim().Length > 0)
				{
					error_flag = 1;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}		

		/// <summary>
		/// Deletes files directly in path, not in subfolders, whose full path contains filename,
		/// compared case-insensitively through ToUpper. The directory part counts too: filename
		/// "app1" matches both "APP1.zip" and "app12.7z".
		/// </summary>
		public void DeleteZipFile(string path, string filename)
		{
			string[] files = Directory.GetFiles(path);
			foreach (string s in files)
			{
				if (s.ToUpper().Contains(filename.ToUpper()))
				{
					File.Delete(s);
				}
			}
		}

		/// <summary>
		/// Routes framework messages by the text of Group. The shape of MsgData depends on the
		/// group: List&lt;string&gt; for tray messages, string[] for I4_APP_RUN, and an app id via
		/// ToString otherwise. Any exception, including from a null Group or MsgData in the first
		/// log line, is logged and swallowed.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
		{
			try
			{
				Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "[OnFrameworkMessageEx] Group=" + Group.ToString() + " MsgData=" + MsgData.ToString());

				if (Group.ToString() == "UpdateAppCountText")
				{
					// The badge shows the total number of pending updates; for example, 2 app
					// updates and 1 system update give "3".
					SetOverLayIcon((hash_update_app.Count + hash_update_system.Count).ToString());
				}
				else if (Group.ToString() == "TCWebSocket_SystemTrayMessage")        //SYSTEM TRAY WebSocket訊息
				{
					List<string> list = MsgData as List<string>;
					if (list != null)
					{
						// Needs at least two entries; a shorter list throws and ends in the outer
						// catch.
						ShowSystemTrayMessage(list[0], list[1]);
					}
				}
				else if (Group.ToString() == "LoadApp") // an app installed while waiting to run
				{
					GrayWindow(false);
					ExecRunAsApp(MsgData.ToString());
				}
				else if (Group.ToString() == "TCWebSocket_ExecApp") //執行指定程式
				{
					string appId = MsgData.ToString();
					Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "[ExecRunAsApp] 4");
					ExecRunAsApp(appId);
				}
				else if (Group.ToString() == "I4_APP_RUN") //開啟新的App視窗2(run app), UpdateAppManager啟動時指定了 I4AppName, I4_APP_RUN, run appId
				{
					// The cast throws when MsgData is not a string[], and that is caught below.
					string[] list = (string[])MsgData;
					Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "MsgData=" + string.Join(" ", list));
					if (list[0] == "ShowMainWindow") //顯示介面
					{
						ShowMainWindow();
						// The optional second entry is a page index. Only integers of 1 or more
						// open a page: "2" calls ShowPage(2, 1), while "0" or "abc" is ignored.
						if (list.Count() > 1)
						{
							int show_page_index = -1;
							if (int.TryParse(list[1], out show_page_index))
							{
								if(show_page_index >= 1)
                                {
									ShowPage(show_page_index, 1);
								}								
							}
						}						
					}
					else if (list[0] == "run") //執行介面
					{
						// An id containing a comma is rejected before it is used anywhere.
						if (list[1].Contains(","))
						{
							Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "run 參數錯誤!! " + list[1]);
							return;
						}
						string appId = list[1];
						// appid_shortcut keeps the requested id; it is cleared only after an
						// immediate launch further down.
						appid_shortcut = appId;
						if (appId == "SystemManager")
						{
							// SystemManager is not launched. Only a third argument of Logout or
							// CloseSystem does anything.
							if(list.Length > 2 && list[2]== "Logout")
                            {
								TCLogInOut(true);
							}
							else if (list.Length > 2 && list[2] == "CloseSystem")
							{
								Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "CloseSystem from OnFrameworkMessageEx run SystemManager CloseSystem");
								CloseSystem(false, true, true);
							}
						}
						else
						{
							runAppFromShortcut = true;
							// Unless the third argument is "First", a missing login starts
							// ConnectTCore(false) before the launch check.
							if (list.Count() <= 2 || list[2] != "First")
							{
								if (login_id == "")
								{
									ConnectTCore(false);
								}
							}

							// Launching needs a login_id and a windowSate other than -3. If login
							// has not finished, the id is queued in hash_ranas_app keyed by
							// itself, so repeated requests for one app leave one entry.
							if (login_id != "" && windowSate != -3)
							{
								if (SYSTEM_STATUS_LOGINOK == false)
								{
									hash_ranas_app[appId] = appId;
									//plz click login btn on user center
								}
								else
								{
									if(list.Count() > 2 && list[2] == "First")
                                    {
										// With "First", the main window is hidden before the app
										// starts.
										System.Windows.Application.Current.MainWindow.Hide();
									}
									Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "[ExecRunAsApp] 5");
									ExecRunAsApp(appId);
									runAppFromShortcut = false;
									appid_shortcut = "";
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Launches the installed app appId from appPath\appId\AppInfo.xml. It returns at once with
		/// no login. A missing or unreadable AppInfo.xml, or any exception, leads to
		/// ReDownloadErrorApp instead of a launch.
		/// </summary>
		public void ExecRunAsApp(string appId, string exec_param = "", bool setOwner = true)
		{
			Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "[ExecRunAsApp] appId=" + appId + " exec_param=" + exec_param + " setOwner=" + setOwner.ToString());
			if (login_id == "") { return; }

			string path = appPath + appId + "\\";
			// Rejects ids that resolve outside appPath, such as "..\Other", and an empty id, which
			// resolves to appPath itself.
			if (IsAppFolderInside(appPath, path) == false)
			{
				Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "[ExecRunAsApp] appId 參數錯誤!! " + appId);
				return;
			}
			if (File.Exists(path + "AppInfo.xml") == false)
			{
				ReDownloadErrorApp(appId);
				return;
			}

			try
			{
				I4Framework.Serializable.Property<string, string> mapData = AppInfo.GetAppInfoMap(path + "AppInfo.xml", this);
				if (mapData == null)
				{
					ReDownloadErrorApp(appId);
					return;
				}

				// APPDIR, APPEXE and APPNAME are read without a ContainsKey check, unlike CATE and
				// FORCE, which fall back to "" and "0". For example, APPDIR "bin" and APPEXE
				// "run.exe" give appPath\appId\bin\run.exe.
				string AppRootDirectory = mapData["APPDIR"];
				string AppExe = mapData["APPEXE"];
				string executable = path + AppRootDirectory + "\\" + AppExe;             

				string strAppTitle = mapData["APPNAME"];
				// A name in dict_appName overrides the APPNAME from AppInfo.xml as the window
				// title.
				if (dict_appName.ContainsKey(appId))
                {
					strAppTitle = dict_appName[appId];
				}
				string strCate = mapData.ContainsKey("CATE") ? mapData["CATE"] : "";
				string strForce = mapData.ContainsKey("FORCE") ? mapData["FORCE"] : "0";
				ExecuteApp(executable, appId, strCate, "", strAppTitle, false, strForce, true, null, null, "", exec_param, setOwner, true);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, "[ExecRunAsApp] " + ex.Message + System.Environment.NewLine + ex.StackTrace);
				ReDownloadErrorApp(appId);
			}
		}

		/// <summary>
		/// True only when folder lies strictly below baseFolder. The root gets a trailing
		/// separator, so "C:\Apps" does not match "C:\AppsX\a", and the length test rejects the
		/// root itself. A null or empty base means the current directory, and any path error
		/// returns false.
		/// </summary>
		private static bool IsAppFolderInside(string baseFolder, string folder)
		{
			try
			{
				string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					root += Path.DirectorySeparatorChar;
				}
				string full = Path.GetFullPath(folder);
				return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Collects processes whose main module lies under AppRootPath\AppFiles, writes each module
		/// path to OpenAppList.txt, then kills each one and waits for it to exit. Processes whose
		/// MainModule cannot be read are skipped by the empty catch. The file is overwritten each
		/// call, so with nothing running it ends up empty.
		/// </summary>
		public static void KillAndSaveAllRunningApps()
		{
			List<Process> runningAppProcess = new List<Process>();
			foreach (Process process in Process.GetProcesses())
			{
				try
				{
					if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
					{
						runningAppProcess.Add(process);
					}
				}
				catch (Exception ex)
				{
				}
			}

			StreamWriter sw_appList = new StreamWriter(Prop.AppUsersRootPath + "OpenAppList.txt");
			//用來保存正在執行的程式
			if (runningAppProcess.Count > 0)
			{
				foreach (Process runApp in runningAppProcess)
				{
					sw_appList.WriteLine(runApp.MainModule.FileName);
					runApp.Kill();
					runApp.WaitForExit();
				}
				// The gray overlay is cleared only when at least one process was killed.
				GrayWindow(false);
			}
			sw_appList.Close();
		}

		/// <summary>
		/// Shows or collapses the element named DisableWindowBorder in the main window and does
		/// nothing if it is absent. Called off the UI thread, the WPF access throws, which is only
		/// logged.
		/// </summary>
		public static void GrayWindow(bool enable)
		{
			try
			{
				Border DisableWindowBorder = System.Windows.Application.Current.MainWindow.FindName("DisableWindowBorder") as Border;
				if (DisableWindowBorder == null)
				{
					return;
				}

				if (enable)
				{
					DisableWindowBorder.Visibility = Visibility.Visible;
				}
				else
				{
					DisableWindowBorder.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Fills the ReDirUrl template by replacing [param1] to [param4] and [LOCALE]. [param4] is
		/// the MD5 of the eight-digit local date, the user id, Common.pwd_md5 and url, joined in
		/// that order, so the result changes from day to day. On error it logs and returns "".
		/// </summary>
		public static string GetUrl(string url)
		{
			try
			{
				string redir_url = Func.GetAppGlobalPermanentData("ReDirUrl");
				// Without a login_id, the id from Common.loginData is used instead.
				string uid = login_id == "" ? Common.loginData.Id : login_id;
				string pwd_md5 = Common.CreateMD5Hash(System.DateTime.Today.ToString("yyyyMMdd") + uid + Common.pwd_md5 + url);
				string cgi_url = redir_url.Replace("[param1]", url).Replace("[param2]", uid).Replace("[param3]", Common.pwd_md5).Replace("[param4]", pwd_md5).Replace("[LOCALE]", url_locale);
				return cgi_url; ;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
				return "";
			}
		}

		public static void SaveAppItemOrder()
		{
			try
			{
				// Runs only in layout mode "1". It saves ids comma-separated in list order and
				// skips null entries, so items A, null, B give "A,B".
				if (NewAppManager == "1")
				{
					string list_apps = "";
					foreach (AppListItemBig item in list_appListItemBig)
					{
						if (item != null)
						{
							if (list_apps.Length > 0)
							{
								list_apps += ",";
							}
							list_apps += item.appId;
						}
					}
					Func.SetAppCommonProperty("AppItemOrder", list_apps);
                }
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		
		/// <summary>
		/// Saves a shortcut to AppRootPath + AppManagerExeName in the all-users Start Menu Programs
		/// folder. This happens only when ShowApps is "1" and StartMenuName is non-empty. The file
		/// name is StartMenuName plus the culture's Postfix value plus ".lnk".
		/// </summary>
		void CreateAPPMShortCut()
		{
			try
			{
				if (Func.GetAppGlobalPermanentData("ShowApps", "1") == "1")
				{
					string strLnkFileName = Func.GetAppGlobalPermanentData("StartMenuName");
					if (strLnkFileName == "")
					{
						return;
					}
					string CommonStartMenu = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms); //所有用戶開始功能表目錄位置
					string startMenulinkFile = CommonStartMenu + "\\" + strLnkFileName + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture) + ".lnk";
					Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "startMenulinkFile = " + startMenulinkFile);

					//建立捷徑
					ShellLink sc = new ShellLink();
					sc.Target = Prop.AppRootPath + AppManagerExeName;
					// Two specific executable names are pointed at Launcher.exe instead, provided
					// that file exists.
					if (sc.Target.Contains("MCTrader.exe") && File.Exists(Prop.AppRootPath + "Launcher.exe"))
					{
						sc.Target = Prop.AppRootPath + "Launcher.exe";
					}
					if (sc.Target.Contains("JALRELOR.exe") && File.Exists(Prop.AppRootPath + "Launcher.exe"))
					{
						sc.Target = Prop.AppRootPath + "Launcher.exe";
					}

					sc.WorkingDirectory = Prop.AppRootPath;
					sc.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;

					//LOGO
					string IconFile = Prop.AppRootPath + @"UpdateAppManager\AppLogo.ico"; //因為AppManager被刪除掉所以改為UpdateAppManager                                                                                       
					// The icon comes from the current culture's dictionary folder. If it is
					// missing, the shortcut is saved without an icon path; when present, its
					// separators are turned into forward slashes.
					IconFile = Prop.AppRootPath + Prop.AppCulture + @"\Dictionaries\Images\AppLogo.ico";
					if (System.IO.File.Exists(IconFile))
					{
						sc.IconPath = IconFile.Replace('\\', '/');
					}

					sc.Save(startMenulinkFile);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}		

		/// <summary>
		/// Renders count through the OverlayIcon DataTemplate from the main window's resources into
		/// a 16x16, 96 DPI bitmap and sets it as the taskbar overlay. An empty count or "0" removes
		/// the overlay.
		/// </summary>
		private void SetOverLayIcon(string count)
        {
			try
			{
				TaskbarItemInfo taskbarItemInfo = System.Windows.Application.Current.MainWindow.FindName("taskbarItemInfo") as TaskbarItemInfo;
				if (taskbarItemInfo != null)
				{
					if (count == "" || count == "0")
					{
						taskbarItemInfo.Overlay = null;
					}
					else
					{
						int width = 16;
						int height = 16;
						string overlayText = count;
						RenderTargetBitmap targetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
						ContentControl control = new ContentControl();
						control.ContentTemplate = (System.Windows.DataTemplate)System.Windows.Application.Current.MainWindow.Resources["OverlayIcon"];
						control.Content = overlayText;
						control.Arrange(new Rect(0, 0, width, height));
						targetBitmap.Render(control);
						taskbarItemInfo.Overlay = targetBitmap;
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Creates the timer on the first call and later only reschedules it, by default starting
		/// at once with a 150 ms period. SystemTrayBlink then runs on thread-pool threads.
		/// </summary>
		public void SetSystemTrayTimer(int dueTime = 0, int periodTime = 150)
        {
			if (sysTrayTimer == null)
			{
				sysTrayTimer = new System.Threading.Timer(SystemTrayBlink, null, dueTime, periodTime);
			}
			else
			{
				sysTrayTimer.Change(dueTime, periodTime);
			}
		}

		/// <summary>
		/// On first use, loads up to six AppLogoUpdate0 to 5 icons, or their debug_ variants when
		/// DebugMode.txt exists. Each tick then shows the frame at sysTrayIconIndex and advances,
		/// wrapping to 0. Missing files are skipped, so there may be fewer frames; with none,
		/// loading is tried again on every tick.
		/// </summary>
		private void SystemTrayBlink(object state)
		{
			try
			{
				if(list_icon.Count == 0)
                {
					for(int i = 0; i < 6; i++)
                    {
						System.Drawing.Icon icon = null;
						string file = Prop.AppDictionariesAPath + "Images\\AppLogoUpdate" + i + ".ico";

						if (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt"))
						{
							file = Prop.AppDictionariesAPath + "Images\\debug_AppLogoUpdate" + i + ".ico";
						}

						if (System.IO.File.Exists(file))
						{
							icon = new System.Drawing.Icon(file);
							list_icon.Add(icon);
						}
					}
				}

				if(sysTrayIconIndex >= 0 && sysTrayIconIndex <= list_icon.Count -1)
				{
					var icon = list_icon[sysTrayIconIndex];
					if (m_notifyIcon != null && icon != null)
					{
						m_notifyIcon.Icon = icon;
					}
					if (sysTrayIconIndex < list_icon.Count -1)
					{
						// After frame 0 is shown, the next tick is delayed 300 ms and later ticks
						// return to 150 ms. Frame 0 therefore stays up longer each cycle, and a
						// period passed to SetSystemTrayTimer is replaced by 150.
						if(sysTrayIconIndex == 0 && sysTrayTimer != null)
                        {
							sysTrayTimer.Change(300, 150);
						}
						sysTrayIconIndex++;
					}
					else
					{
						sysTrayIconIndex = 0;
					}
				}
				else
                {
					sysTrayIconIndex = 0;
				}				
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		//還原update.xml
		public static void RestoreUpdateXml()
		{
			try
			{
				string destFile = Prop.AppRootPath + @"update.xml";
				string destFile_bak = destFile + ".bak";
				if (File.Exists(destFile_bak))
				{
					System.IO.File.Copy(destFile_bak, destFile, true);
					Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[RestoreUpdateXml] Restore " + destFile);
				}
				else
				{
					Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[RestoreUpdateXml] Restore " + destFile + " failed!! .bak not exist!!");
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		//備份update.xml
		public static void BackUpdateXml(string filePath)
		{
			try
			{
				string destFile = filePath + ".bak";
				System.IO.File.Copy(filePath, destFile, true);
				Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "Backup " + filePath);
			}
			catch(Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		//檢查Favorite Apps是否已被刪除(在系統程式啟動時刪除一次)
		void CheckFavoriteApps()
		{
			// Runs on the UI dispatcher and blocks until done. It first drops favorites whose app
			// is missing or hidden in the list the current layout mode uses, then rewrites
			// favorite_apps.txt as one line of "id;name" pairs.
			try
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {

					// ToList takes a snapshot, so removing from FavoriteApps inside the loop does
					// not disturb the enumeration.
					foreach (string appId in FavoriteApps.ToList())
					{
						// An app not found in the scanned list counts as removed.
						bool remove_flag = true;
						if (NewAppManager == "1")
						{
							foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
							{
								if (item.appId == appId)
								{
									remove_flag = item.Visibility != Visibility.Visible;
									break;
								}
							}
						}
						else if (NewAppManager == "2" || MainWindowPostfix == "4")
						{
							if (AppList3.self != null)
							{
								foreach (AppListItemBig2 item in AppList3.self.wrapPanel.Children)
								{
									if (item.appId == appId)
									{
										remove_flag = item.Visibility != Visibility.Visible;
										break;
									}
								}
							}
							else if (AppList.self != null)
							{
								foreach (var item in AppList.self.stackPanel1.Children)
								{
									AppListItem item2 = item as AppListItem;
									if (item2 != null)
									{
										if (item2.appId == appId)
										{
											// In this AppList fallback, being present is enough
											// and visibility is not checked.
											remove_flag = false;
											break;
										}
									}
								}
							}
						}
						else if (NewAppManager == "0")
						{ 
							foreach (var item in AppList.self.stackPanel1.Children)
							{
								AppListItem item2 = item as AppListItem;
								if (item2 != null)
								{
									if (item2.appId == appId)
									{
										remove_flag = item2.Visibility != Visibility.Visible;
										break;
									}
								}
							}
						}

						if (remove_flag == true)
						{
							FavoriteApps.Remove(appId);
						}
					}

					StreamWriter sw_fav = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
					string fav_info = "";
					foreach (string appId in FavoriteApps)
					{
						string appName = "";
						if (NewAppManager == "1")
						{
							foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
							{
								if (item.appId == appId)
								{
									appName = item.appName;
									break;
								}
							}
						}
						else if (NewAppManager == "2" || MainWindowPostfix == "4")
						{
							// For these two version types, names come from both AppList panels,
							// and a match in stackPanel2 overwrites one from stackPanel1.
							if (Common.version_type == Common.VersionType.AlgoStarsOEM || Common.version_type == Common.VersionType.SolviTec)
							{
								foreach (var item in AppList.self.stackPanel1.Children)
								{
									AppListItem item2 = item as AppListItem;
									if (item2 != null)
									{
										if (item2.appId == appId)
										{
											appName = item2.appName;
											break;
										}
									}
								}

								foreach (var item in AppList.self.stackPanel2.Children)
								{
									AppListItem item2 = item as AppListItem;
									if (item2 != null)
									{
										if (item2.appId == appId)
										{
											appName = item2.appName;
											break;
										}
									}
								}
							}
							else
							{
								foreach (AppListItemBig2 item in AppList3.self.wrapPanel.Children)
								{
									if (item.appId == appId)
									{
										appName = item.appName;
										break;
									}
								}
							}
						}
						else if (NewAppManager == "0")
						{
							foreach (var item in AppList.self.stackPanel1.Children)
							{
								AppListItem item2 = item as AppListItem;
								if (item2 != null)
								{
									if (item2.appId == appId)
									{
										appName = item2.appName;
										break;
									}
								}
							}
						}

						if (fav_info.Length > 0)
						{
							fav_info += ",";
						}
						// For example, A named Alpha and B with no matching item give
						// "A;Alpha,B;".
						fav_info += appId + ";" + appName;
					}
					sw_fav.WriteLine(fav_info);
					sw_fav.Close();
				}
				)).Wait();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// An empty BrokerListUrl opens the OpenAccountUrl page, and "local" shows a modal login
		/// window with the gray overlay. Any other value shows one shared BrokerListWindow, loaded
		/// and focused on first use and re-shown and centered later.
		/// </summary>
		public static void OpenTradeAccount()
		{
			try
			{
				string BrokerListUrl = Func.GetAppGlobalPermanentData("BrokerListUrl");
				if (BrokerListUrl == "")
				{
					self.ShowWebPage(System.Windows.Application.Current.MainWindow, Func.GetAppGlobalPermanentData("OpenAccountUrl"));
				}
				else if (BrokerListUrl == "local") //本地
				{
					TradeAccountLoginWindow2 win = new TradeAccountLoginWindow2();
					win.Owner = System.Windows.Application.Current.MainWindow;
					GrayWindow(true);
					win.ShowDialog();
					GrayWindow(false);
				}
				else
				{
					if (win_broker == null)
					{
						win_broker = new BrokerListWindow();

						if (MainWindowPostfix == "4")
                        {
							if (MainContent.connWin != null)
							{
								win_broker.Owner = MainContent.connWin;
							}
							else
							{
								win_broker.Owner = System.Windows.Application.Current.MainWindow;
							}
							win_broker.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						}
						else
						{
							win_broker.Owner = System.Windows.Application.Current.MainWindow;
						}

						win_broker.brokerList.GetBrokerList();
						win_broker.brokerList.textBox_search.Focus();
						win_broker.Show();
						win_broker.Activate();
					}
					else
					{
						win_broker.Owner = System.Windows.Application.Current.MainWindow;
						win_broker.Show();
						win_broker.Activate();
						// Centers the window over the main window; for example, main Top 100 and
						// height 600 with a broker height of 400 give Top 100 + 300 − 200 = 200.
						win_broker.Top = System.Windows.Application.Current.MainWindow.Top + System.Windows.Application.Current.MainWindow.ActualHeight / 2 - win_broker.ActualHeight / 2;
						win_broker.Left = System.Windows.Application.Current.MainWindow.Left + System.Windows.Application.Current.MainWindow.ActualWidth / 2 - win_broker.ActualWidth / 2;
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		private static void GetRegion()
		{
			try
			{
				// RegionQuery holds '|'-separated URLs. Each is fetched on its own thread, and a
				// thread that finishes while region is still empty stores its text as region and
				// in the Region property.
				string RegionQueryUrl = Func.GetAppGlobalPermanentData("RegionQuery");
				if (RegionQueryUrl == "")
				{
					return;
				}
				Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[GetRegion] start");
				string[] arr_query_url = RegionQueryUrl.Split('|');
				List<string> list_query_url = arr_query_url.ToList();

				waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

				// Parallel.For only starts the threads and returns without waiting, so the
				// downloads go on after this method returns.
				System.Threading.Tasks.Parallel.For(0, list_query_url.Count, (i) =>
				{
					Thread t_getRegion = new Thread(delegate ()
					{
						try
						{
							string cgi = list_query_url[i];
							Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[GetRegion] thread_" + i + " start cgi=" + cgi);
							WebClient wc = new WebClient();
							string strRegion = wc.DownloadString(cgi);
							if(region == "")
                            {
								region = strRegion;
								Func.SetAppCommonProperty("Region", region);
							}
							Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[GetRegion] thread_" + i + " region=" + region);
							waitHandle.Set();
						}
						catch (WebException ex)
						{
							Func.SystemLogger(Define.LogStatus.LOG_ERROR, null, "[GetRegion] WebException " + ex.Message + System.Environment.NewLine + ex.StackTrace);
						}
						catch (Exception ex)
						{
							Func.SystemLogger(Define.LogStatus.LOG_ERROR, null, "[GetRegion] " + ex.Message + System.Environment.NewLine + ex.StackTrace);
						}
					});
					t_getRegion.Start();
				});
				

				//等第一個thread回傳結果, 其餘thread自行結束
				if (region == "")
				{
					Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[GetRegion] waitHandle start");

					waitHandle.Reset();
					// If no thread signals within 2 seconds, region falls back to the saved Region
					// property, with "CN" as the default.
					if (waitHandle.WaitOne(2000, true))
					{
						Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[GetRegion] waitHandle released");
					}
					else // timeout
					{
						Func.SystemLogger(Define.LogStatus.LOG_DEBUG, System.Windows.Application.Current, "[GetRegion] waitHandle timeout");
						region = Func.GetAppCommonProperty("Region", "CN").ToString();
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.LOG_ERROR, System.Windows.Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
	}
}
