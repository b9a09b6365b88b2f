/*
 * Launches an external charting application and its helper executables, keeps the layout menu and
 * default layout in step with the AppLayout_*.txt files in the application root, and schedules
 * background checks for app lists, component updates and category names. ExecMCApp checks the
 * member's service key list, picks a 32-bit or 64-bit binary under mc_root32/mc_root64, stops
 * stale server processes, runs ExecTCoreBatch and then starts the program while a loading dialog
 * waits for its main window. AutoRunMC and LoadDefalutAppLayout run the same launch and layout
 * paths without user input, and LoadDefalutAppLayout hands damaged apps to ReDownloadErrorApp.
 * CheckUpdate, CheckAppIdList and LoadCatetory run off the UI thread and post any UI changes back
 * through the Dispatcher.
 */
namespace APPManager
{
	public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// name is only shown in dialogs; exe "MC" selects the main binaries mc_exe32/mc_exe64, and
		/// any other value is a file name under the install roots; type 1 forces 32-bit, type 2
		/// forces 64-bit, and other values probe the disk.
		/// </summary>
		public void ExecMCApp(string name, string exe, int type = 0)
		{
			try
			{
				// The launch is gated on the service key list: without Common.mc_service_key a
				// modal dialog is shown and the method returns before any file is probed or any
				// process is touched.
				AppServiceKeyList = memberAPI.GetAppServiceKeyList("");
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"AppServiceKeyList = " + AppServiceKeyList});
				if (AppServiceKeyList.Contains(Common.mc_service_key) == false)
				{
					DialogWindow noServiceDialog = new DialogWindow(53, true, name, "", true);
					try
					{
						// If assigning the owner throws, the catch centers the dialog, shows it in
						// the taskbar and builds a title from resources, so the dialog can still
						// be found without an owner.
						noServiceDialog.Owner = System.Windows.Application.Current.MainWindow;
						if (MainWindowPostfix == "4")
						{
							noServiceDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
						}
					}
					catch (System.Exception)
					{
						noServiceDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
						noServiceDialog.ShowInTaskbar = true;
						noServiceDialog.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
					}
					noServiceDialog.ShowDialog();
					return;
				};
				bool has32 = false;
				bool has64 = false;
				// An explicit type takes precedence over the file checks; with type 0 and exe
				// "MC", if only mc_root64 + mc_exe64 exists then only has64 is set and the 64-bit
				// path is used without asking.
				if (type == 1)
				{
					has32 = true;
					has64 = false;
				}
				else if (type == 2)
				{
					has32 = false;
					has64 = true;
				}
				else if (exe == "MC")
				{
					if (System.IO.File.Exists(mc_root32 + mc_exe32))
					{
						has32 = true;
					};
					if (System.IO.File.Exists(mc_root64 + mc_exe64))
					{
						has64 = true;
					}
				}
				else
				{
					if (System.IO.File.Exists(mc_root32 + exe))
					{
						has32 = true;
					};
					if (System.IO.File.Exists(mc_root64 + exe))
					{
						has64 = true;
					}
				};
				string exePath = "";
				string quoteManagerPath = "";
				string portfolioPath = "";
				string tsServerPath = "";
				// With both builds present the user chooses: DialogResult true selects the 32-bit
				// root, false selects the 64-bit root, cancel_exec returns, and a null result
				// leaves every path empty.
				if (has32 && has64)
				{
					DialogWindow selectDialog = new DialogWindow(38, true, name, "", true);
					selectDialog.image_close.Visibility = System.Windows.Visibility.Visible;
					selectDialog.Owner = I4Framework.Prop.MainWindow;
					selectDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
					selectDialog.ShowDialog();
					if (selectDialog.cancel_exec)
					{
						return;
					};
					if (selectDialog.DialogResult.HasValue)
					{
						if (selectDialog.DialogResult == true)
						{
							// The three companion paths are filled only for "MC", and the server
							// cleanup below runs only when all three are non-empty.
							if (exe == "MC")
							{
								exePath = mc_root32 + mc_exe32;
								quoteManagerPath = mc_root32 + "QuoteManager.exe";
								portfolioPath = mc_root32 + "MCPortfolio.exe";
								tsServerPath = mc_root32 + "tsServer.exe";
							}
							else
							{
								exePath = mc_root32 + exe;
							}
						}
						else if (exe == "MC")
						{
							exePath = mc_root64 + mc_exe64;
							quoteManagerPath = mc_root64 + "QuoteManager.exe";
							portfolioPath = mc_root64 + "MCPortfolio.exe";
							tsServerPath = mc_root64 + "tsServer.exe";
						}
						else
						{
							exePath = mc_root64 + exe;
						}
					}
				}
				else if (has32)
				{
					if (exe == "MC")
					{
						exePath = mc_root32 + mc_exe32;
						quoteManagerPath = mc_root32 + "QuoteManager.exe";
						portfolioPath = mc_root32 + "MCPortfolio.exe";
						tsServerPath = mc_root32 + "tsServer.exe";
					}
					else
					{
						exePath = mc_root32 + exe;
					}
				}
				else if (has64)
				{
					if (exe == "MC")
					{
						exePath = mc_root64 + mc_exe64;
						quoteManagerPath = mc_root64 + "QuoteManager.exe";
						portfolioPath = mc_root64 + "MCPortfolio.exe";
						tsServerPath = mc_root64 + "tsServer.exe";
					}
					else
					{
						exePath = mc_root64 + exe;
					}
				};
				try
				{
					// Running copies of tsServer.exe from the chosen root are collected, but if
					// QuoteManager.exe or MCPortfolio.exe from that same root is running,
					// canKillServer becomes false and no server process is killed.
					if (exe == "MC" && quoteManagerPath != "" && portfolioPath != "" && tsServerPath != "")
					{
						bool canKillServer = true;
						System.Collections.Generic.List<System.Diagnostics.Process> serverProcesses = new System.Collections.Generic.List<System.Diagnostics.Process>();
						using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
						{
							using (System.Management.ManagementObjectCollection results = searcher.Get())
							{
								// WMI supplies each process's ExecutablePath and CommandLine, and
								// the join on id pairs them with killable Process objects;
								// ProcessId arrives boxed as uint, so it is unboxed as uint before
								// the int cast.
								var processItems = System.Linq.Enumerable.Join(System.Diagnostics.Process.GetProcesses(), System.Linq.Enumerable.Cast<System.Management.ManagementObject>(results), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] });
								foreach (var processItem in processItems)
								{
									// The per-item try makes one unreadable entry skip only that
									// process, not the whole scan.
									try
									{
										if (processItem.Path == tsServerPath)
										{
											serverProcesses.Add(processItem.Process);
										};
										if (processItem.Path == quoteManagerPath || processItem.Path == portfolioPath)
										{
											canKillServer = false;
										}
									}
									catch (System.Exception)
									{
									}
								}
							}
						};
						if (canKillServer && serverProcesses.Count > 0)
						{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"kill tsServer.exe " + tsServerPath});
							foreach (System.Diagnostics.Process serverProcess in serverProcesses)
							{
								serverProcess.Kill();
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					// Cleanup failures are only logged; the launch continues either way.
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
				};
				ExecTCoreBatch();
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"run MC App " + exePath});
				// Any path containing ".bat" runs hidden and is waited for on the calling thread,
				// so the method returns only after the batch exits, and no loading dialog is
				// shown.
				if (exePath.Contains(".bat"))
				{
					System.Diagnostics.ProcessStartInfo batchInfo = new System.Diagnostics.ProcessStartInfo();
					batchInfo.FileName = exePath;
					batchInfo.UseShellExecute = false;
					batchInfo.CreateNoWindow = true;
					if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
					{
						batchInfo.Verb = "runas";
					};
					System.Diagnostics.Process batchProcess = System.Diagnostics.Process.Start(batchInfo);
					batchProcess.WaitForExit();
					batchProcess.Close();
				}
				else
				{
					System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(exePath);
					System.IO.FileInfo exeInfo = new System.IO.FileInfo(exePath);
					// The working directory is the executable's own folder, so the program starts
					// in its install directory rather than in this process's current directory.
					startInfo.WorkingDirectory = exeInfo.DirectoryName;
					startInfo.UseShellExecute = false;
					startInfo.CreateNoWindow = true;
					if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
					{
						startInfo.Verb = "runas";
					};
					// The loading dialog is non-modal so this method can return; it is closed
					// either below when Start returns null or by the watcher thread once the
					// window appears.
					DialogWindow loadingDialog = new DialogWindow(4, false, name, "", true);
					try
					{
						loadingDialog.Owner = System.Windows.Application.Current.MainWindow;
						if (MainWindowPostfix == "4")
						{
							loadingDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
						}
					}
					catch (System.Exception)
					{
						loadingDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
					};
					loadingDialog.Show();
					loadingDialog.Activate();
					System.Diagnostics.Process mc_process = System.Diagnostics.Process.Start(startInfo);
					if (mc_process != null) mc_process.EnableRaisingEvents = true;
					if (mc_process == null)
					{
						GrayWindow(false);
						if (loadingDialog != null)
						{
							loadingDialog.Close();
							loadingDialog = null;
						}
					};
					System.IntPtr hwnd = System.IntPtr.Zero;
					// The watcher polls every 100 ms; Refresh and GetProcessById re-read
					// MainWindowHandle, which Process otherwise caches, until it is non-zero, and
					// any exception, such as the process having exited, ends the loop.
					System.Threading.Thread thWait = new System.Threading.Thread(() => 
					{
					try
					{
						hwnd = mc_process.MainWindowHandle;
						while (hwnd == System.IntPtr.Zero)
						{
							try
							{
								System.Threading.Thread.Sleep(100);
								mc_process.Refresh();
								mc_process = System.Diagnostics.Process.GetProcessById(mc_process.Id);
								hwnd = mc_process.MainWindowHandle;
							}
							catch (System.Exception)
							{
								break;
							}
						};
						// WPF objects belong to the UI thread, so the un-gray and close run
						// through the Dispatcher; setting the captured loadingDialog to null makes
						// the second post from finally skip closing it again.
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => 
						{
							try
							{
								GrayWindow(false);
							}
							catch (System.Exception)
							{
							}
							finally
							{
								if (loadingDialog != null)
								{
									loadingDialog.Close();
									loadingDialog = null;
								}
							}
						}));
					}
					catch (System.Exception)
					{
					}
					finally
					{
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => 
						{
							try
							{
								GrayWindow(false);
								if (loadingDialog != null)
								{
									loadingDialog.Close();
									loadingDialog = null;
								}
							}
							catch (System.Exception ex)
							{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
							}
						}));
					}
					});
					thWait.SetApartmentState(System.Threading.ApartmentState.MTA);
					thWait.Start();
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
			}
		}
		/// <summary>
		/// Starts the main application at startup unless DebugMode.txt exists in the application
		/// root or a copy from either install root is already running.
		/// </summary>
		private void AutoRunMC()
		{
			try
			{
				if (System.IO.File.Exists(I4Framework.Prop.AppRootPath + "DebugMode.txt"))
				{
					return;
				};
				bool isRunning = false;
				string path64 = mc_root64 + mc_exe64;
				string path32 = mc_root32 + mc_exe32;
				using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
				{
					using (System.Management.ManagementObjectCollection results = searcher.Get())
					{
						var processItems = System.Linq.Enumerable.Join(System.Diagnostics.Process.GetProcesses(), System.Linq.Enumerable.Cast<System.Management.ManagementObject>(results), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] });
						foreach (var processItem in processItems)
						{
							try
							{
								// Matching the full executable path means a copy of the program
								// installed elsewhere does not count as running.
								if (processItem.Path == path64 || processItem.Path == path32)
								{
									isRunning = true;
									break;
								}
							}
							catch (System.Exception ex)
							{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
							}
						}
					}
				};
				if (isRunning == false)
				{
					// 64-bit is preferred: once mc_root64 and mc_exe64 are configured, the 32-bit
					// branch is never tried, even when the 64-bit file is missing.
					if (mc_root64 != "" && mc_exe64 != "")
					{
						if (System.IO.File.Exists(mc_root64 + mc_exe64))
						{
							ExecMCApp("MultiCharts", "MC", 2);
						}
					}
					else if (mc_root32 != "" && mc_exe32 != "" && System.IO.File.Exists(mc_root32 + mc_exe32))
					{
						ExecMCApp("MultiCharts", "MC", 1);
					}
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
			}
		}
		/// <summary>
		/// Only when MainWindowPostfix is "4", the layout submenu is rebuilt from the AppLayout_*
		/// files, and each new item is routed to menu_Click with Tag "layout".
		/// </summary>
		public void ImportLayouts()
		{
			try
			{
				if (MainWindowPostfix == "4")
				{
					// ToList takes a snapshot because removing from Items while enumerating it
					// would throw; every MenuItem except menu_layout_setting is removed, while
					// separators are kept but collapsed.
					foreach (object layoutItem in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(menu_layout.Items)))
					{
						System.Windows.Controls.MenuItem menuItem = layoutItem as System.Windows.Controls.MenuItem;
						if (menuItem != null && menuItem != menu_layout_setting)
						{
							menu_layout.Items.Remove(menuItem);
						};
						System.Windows.Controls.Separator separator = layoutItem as System.Windows.Controls.Separator;
						if (separator != null)
						{
							separator.Visibility = System.Windows.Visibility.Collapsed;
						}
					};
					System.IO.DirectoryInfo rootDir = new System.IO.DirectoryInfo(I4Framework.Prop.AppRootPath);
					System.IO.FileInfo[] layoutFiles = rootDir.GetFiles("AppLayout_*");
					foreach (System.IO.FileInfo layoutFile in layoutFiles)
					{
						// Strips the 10-character "AppLayout_" prefix and the last four
						// characters, so "AppLayout_Trading.txt" becomes "Trading".
						string layoutName = layoutFile.Name.Substring(10);
						layoutName = layoutName.Substring(0, layoutName.Length - 4);
						System.Windows.Controls.MenuItem layoutMenu = new System.Windows.Controls.MenuItem();
						layoutMenu.Header = layoutName;
						layoutMenu.Tag = "layout";
						layoutMenu.Click += new System.Windows.RoutedEventHandler(menu_Click);
						// Each layout is inserted before the last two entries, which stay at the
						// end of the menu.
						menu_layout.Items.Insert(menu_layout.Items.Count - 2, layoutMenu);
					};
					// More than two entries means at least one layout was added, so the separator
					// above the fixed entries is shown again.
					if (menu_layout.Items.Count > 2)
					{
						separator_layout.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
			}
		}
		/// <summary>
		/// Branches on ShowApps and needLoadDefaultLayout; if neither applies it only sets
		/// needLoadDefaultLayout, so the layout loads on the next call.
		/// </summary>
		private void LoadDefalutAppLayout()
		{
			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"[LoadDefalutAppLayout] start"});
			try
			{
				if (ShowApps == "1")
				{
					// When ShowApps is "1", the layout name comes from the common property
					// "DefaultLayout" and its file must exist as AppLayout_<name>.txt in the
					// application root.
					string defaultLayout = I4Framework.Func.GetAppCommonProperty("DefaultLayout", "").ToString();
					if (defaultLayout != "")
					{
						if (System.IO.File.Exists(I4Framework.Prop.AppRootPath + "AppLayout_" + defaultLayout + ".txt"))
						{
							// WorkSpace handles the newer layouts (NewAppManager "2" or postfix
							// "4") and LayoutSetting handles the rest; the main window is hidden
							// once a layout is loaded.
							if (NewAppManager == "2" || MainWindowPostfix == "4")
							{
								APPManager.SystemManager.WorkSpace.self.LoadLayout(defaultLayout);
							}
							else
							{
								LayoutSetting.self.LoadLayout(defaultLayout);
							};
							System.Windows.Application.Current.MainWindow.Hide();
						}
						else
						{
							// A name with no file behind it is cleared, so later starts do not try
							// it again, and the main window is shown.
							I4Framework.Func.SetAppCommonProperty("DefaultLayout", "", false, null);
							ShowMainWindow(false, -1d, -1d);
						}
					}
					else if (isFirstTimeLoadDefalutAppLayout == false)
					{
						ShowMainWindow(false, -1d, -1d);
					}
				}
				else if (needLoadDefaultLayout)
				{
					if (System.IO.File.Exists(I4Framework.Prop.AppRootPath + "DebugMode.txt"))
					{
						return;
					};
					string defaultLayout = I4Framework.Func.GetAppGlobalPermanentData("DefaultLayout", "", false).ToString();
					if (defaultLayout != "")
					{
						string layoutPath = "";
						layoutPath = I4Framework.Prop.AppRootPath + "AppLayout_" + defaultLayout + ".txt";
						if (System.IO.File.Exists(layoutPath))
						{
							// Each line of the layout file names an app by its first comma field;
							// an app whose AppInfo.xml fails to parse (null map or exception) has
							// its directory deleted.
							System.IO.StreamReader reader = new System.IO.StreamReader(layoutPath);
							string line = null;
							while ((line = reader.ReadLine()) != null)
							{
								string appId = line.Split(',')[0];
								string appDir = appPath + appId + "\\";
								if (System.IO.File.Exists(appDir + "AppInfo.xml"))
								{
									try
									{
										if (APPManager.Download.AppInfo.GetAppInfoMap(appDir + "AppInfo.xml", this, true) == null)
										{
											I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"AppInfo.xml檔案不完整，移除App " + appId});
											if (System.IO.Directory.Exists(appDir))
											{
												DeleteDirectory(appDir, null);
											}
										}
									}
									catch (System.Exception ex)
									{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{"[LoadDefalutAppLayout] 1 " + ex.Message + System.Environment.NewLine + ex.StackTrace});
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"讀取AppInfo.xml失敗，移除App " + appId});
										if (System.IO.Directory.Exists(appDir))
										{
											DeleteDirectory(appDir, null);
										}
									}
								};
								// This check covers both an app that never had AppInfo.xml and one
								// just deleted above: the first such app is re-downloaded and the
								// method returns without loading the layout.
								if (System.IO.File.Exists(appDir + "AppInfo.xml") == false)
								{
									ReDownloadErrorApp(appId);
									reader.Close();
									return;
								}
							};
							reader.Close();
							LayoutSetting.self.LoadLayout(defaultLayout);
							System.Windows.Application.Current.MainWindow.Hide();
						}
						else
						{
							ShowMainWindow(false, -1d, -1d);
						};
					}
				}
				else
				{
					needLoadDefaultLayout = true;
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{"[LoadDefalutAppLayout] 2 " + ex.Message + System.Environment.NewLine + ex.StackTrace});
			};
			// The early returns above skip this, so the first-call flag stays true after them.
			isFirstTimeLoadDefalutAppLayout = false;
		}
		/// <summary>
		/// Deletes the app's folder, then on the UI thread opens a download window that reinstalls
		/// it; completion and failure go to the downloadingWindow_On* handlers.
		/// </summary>
		public void ReDownloadErrorApp(string appid)
		{
			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"[ReDownloadErrorApp] " + appid});
			string appDir = appPath + appid + "\\";
			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"重新下載App，先移除App " + appid});
			if (System.IO.Directory.Exists(appDir))
			{
				DeleteDirectory(appDir, this);
			};
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => 
			{
				try
				{
					// The app id is recorded in hash_waitToExec_app, and cancelDownload is reset
					// so an earlier cancel does not stop this download.
					hash_waitToExec_app[appid] = appid;
					APPManager.Download.DownloadingApp.cancelDownload = false;
					// The release type starts as "12" and becomes "06" when UpdateBeta is "2", or
					// when it is "1" and the common property OnlyRelease is "0".
					string releaseType = "12";
					if (UpdateBeta == "2")
					{
						releaseType = "06";
					}
					else if (UpdateBeta == "1" && I4Framework.Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
					{
						releaseType = "06";
					};
					APPManager.Download.DownloadingApp downloadingWindow = new APPManager.Download.DownloadingApp(appid, "", "", "", releaseType, "", false, true);
					try
					{
						downloadingWindow.Owner = System.Windows.Application.Current.MainWindow;
					}
					catch (System.Exception)
					{
						downloadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
					};
					downloadingWindow.OnFailedEvent += new APPManager.Download.DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
					downloadingWindow.OnDownloadCompletedEvent += new APPManager.Download.DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
					downloadingWindow.OnInstalledCompletedEvent += new APPManager.Download.DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
					// Setting Topmost on and then off brings the window to the front without
					// keeping it above other windows.
					downloadingWindow.Topmost = true;
					downloadingWindow.Show();
					downloadingWindow.Topmost = false;
				}
				catch (System.Exception ex)
				{
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
				}
			}));
		}
		public void SetGetAppIdListTimer(int dueTime, int periodTime)
		{
			// System.Threading.Timer callbacks run on the thread pool, so CheckAppIdList and
			// CheckUpdate run off the UI thread; each call replaces the stored timer reference.
			appIdListTimer = new System.Threading.Timer(new System.Threading.TimerCallback(CheckAppIdList), null, dueTime, periodTime);
		}
		private void CheckAppIdList(System.Object state)
		{
			LoadAppsIdFromServer("");
		}
		public void SetUpdateTimer(int dueTime, int periodTime)
		{
			updateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(CheckUpdate), null, dueTime, periodTime);
		}
		private void CheckUpdate(System.Object state)
		{
			// Declared outside the lambda so the catch can close a reader left open by a failed
			// read.
			System.Xml.XmlTextReader xmlReader = default(System.Xml.XmlTextReader);
			System.Threading.Thread thIReader = new System.Threading.Thread(() => 
			{
			try
			{
				string updatePath = I4Framework.Prop.AppRootPath + "update.xml";
				// A missing update.xml is restored instead of read; otherwise a backup is made
				// first, and any exception below also calls RestoreUpdateXml.
				if (System.IO.File.Exists(updatePath) == false)
				{
					RestoreUpdateXml();
				}
				else
				{
					BackUpdateXml(updatePath);
					I4Framework.Serializable.Property<string, string> property = new I4Framework.Serializable.Property<string, string>();
					xmlReader = new System.Xml.XmlTextReader(updatePath);
					property.ReadXml(xmlReader);
					xmlReader.Close();
					xmlReader = null;
					string UpdateManagerKey = property["UpdateManagerKey"];
					string UpdateManagerCurrVer = property["UpdateManagerCurrVer"];
					string UpdateManagerNewVer = property["UpdateManagerNewVer"];
					string TCoreKey = property["TCoreKey"];
					string TCoreCurrVer = property["TCoreCurrVer"];
					string TCoreNewVer = property["TCoreNewVer"];
					string AppManagerKey = property["AppManagerKey"];
					string AppManagerCurrVer = property["AppManagerCurrVer"];
					string AppManagerNewVer = property["AppManagerNewVer"];
					// The PermanentData and Files keys are derived from AppManagerKey with a
					// suffix, e.g. "X" gives "X.PermanentData" and "X.Files".
					string PermanentDataKey = property["AppManagerKey"] + ".PermanentData";
					string PermanentDataCurrVer = property["PermanentDataCurrVer"];
					string PermanentDataNewVer = property["PermanentDataNewVer"];
					string FilesKey = property["AppManagerKey"] + ".Files";
					string FilesCurrVer = "";
					if (property.ContainsKey("FilesCurrVer"))
					{
						FilesCurrVer = property["FilesCurrVer"];
						string FilesNewVer = property["FilesNewVer"];
					}
					else
					{
						// An update.xml written without the Files entries gets empty FilesCurrVer
						// and FilesNewVer added and is rewritten in place.
						FilesCurrVer = "";
						property["FilesCurrVer"] = "";
						property["FilesNewVer"] = "";
						System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(updatePath, System.Text.Encoding.UTF8);
						xmlWriter.Formatting = System.Xml.Formatting.Indented;
						property.WriteXml(xmlWriter);
						xmlWriter.Close();
					};
					string GetKeys = "";
					// All five keys go to the server in one comma-separated request; the result
					// maps each known key to its latest version.
					GetKeys = UpdateManagerKey + "," + TCoreKey + "," + AppManagerKey + "," + PermanentDataKey + "," + FilesKey;
					APPManager.Download.AppManagerInfoSync appManagerInfoSync = new APPManager.Download.AppManagerInfoSync();
					System.Collections.Generic.Dictionary<string, string> item = appManagerInfoSync.CheckAndDownload(GetKeys);
					// The Files key is optional; if any of the other four is missing from the
					// reply, nothing is downloaded this round.
					if (item.ContainsKey(UpdateManagerKey) == false || item.ContainsKey(TCoreKey) == false || item.ContainsKey(AppManagerKey) == false || item.ContainsKey(PermanentDataKey) == false)
					{
						I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[]{"[CheckAvailableTC] update key not found"});
					}
					else
					{
						string UpdateManagerVer = item[UpdateManagerKey];
						string TCoreVer = item[TCoreKey];
						string AppManagerVer = item[AppManagerKey];
						string PermanentDataVer = item[PermanentDataKey];
						string FilesVer = "";
						if (item.ContainsKey(FilesKey))
						{
							FilesVer = item[FilesKey];
						};
						// The five checkers are shared singletons created on first use and reused
						// on later timer ticks.
						if (APPManager.Download.CheckUpdateManagerUpdate.self == null)
						{
							APPManager.Download.CheckUpdateManagerUpdate.self = new APPManager.Download.CheckUpdateManagerUpdate();
						};
						if (APPManager.Download.CheckPermanentDataUpdate.self == null)
						{
							APPManager.Download.CheckPermanentDataUpdate.self = new APPManager.Download.CheckPermanentDataUpdate();
						};
						if (APPManager.Download.CheckFilesUpdate.self == null)
						{
							APPManager.Download.CheckFilesUpdate.self = new APPManager.Download.CheckFilesUpdate();
						};
						if (APPManager.Download.CheckTCoreUpdate.self == null)
						{
							APPManager.Download.CheckTCoreUpdate.self = new APPManager.Download.CheckTCoreUpdate();
						};
						if (APPManager.Download.CheckAppManagerUpdate.self == null)
						{
							APPManager.Download.CheckAppManagerUpdate.self = new APPManager.Download.CheckAppManagerUpdate();
						};
						// A component is downloaded when the server version is non-empty and
						// CompareVersion reports that it differs from the current version in
						// update.xml.
						if (UpdateManagerVer != "" && CompareVersion(UpdateManagerVer, UpdateManagerCurrVer) == true)
						{
							APPManager.Download.CheckUpdateManagerUpdate.self.DownloadBinary(UpdateManagerKey, UpdateManagerVer, UpdateManagerCurrVer);
						};
						if (TCoreVer != "" && CompareVersion(TCoreVer, TCoreCurrVer) == true)
						{
							APPManager.Download.CheckTCoreUpdate.self.DownloadBinary(TCoreKey, TCoreVer, TCoreCurrVer);
						};
						if (AppManagerVer != "" && CompareVersion(AppManagerVer, AppManagerCurrVer) == true)
						{
							APPManager.Download.CheckAppManagerUpdate.self.DownloadBinary(AppManagerKey, AppManagerVer, AppManagerCurrVer);
						};
						if (PermanentDataVer != "" && CompareVersion(PermanentDataVer, PermanentDataCurrVer) == true)
						{
							APPManager.Download.CheckPermanentDataUpdate.self.DownloadBinary(PermanentDataKey, PermanentDataVer, PermanentDataCurrVer);
						};
						if (FilesVer != "" && CompareVersion(FilesVer, FilesCurrVer) == true)
						{
							APPManager.Download.CheckFilesUpdate.self.DownloadBinary(FilesKey, FilesVer, FilesCurrVer);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{ex.Message + System.Environment.NewLine + ex.StackTrace});
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
				RestoreUpdateXml();
			}
			});
			thIReader.SetApartmentState(System.Threading.ApartmentState.MTA);
			thIReader.Start();
		}
		/// <summary>
		/// Returns true whenever the two strings differ, including when exactly one is empty, and
		/// false when they are equal; no ordering is applied, so ("1.2","1.3") and ("1.3","1.2")
		/// both give true, and ("","") gives false.
		/// </summary>
		public static bool CompareVersion(string ver1, string ver2)
		{
			if (ver1 == "" && ver2 == "")
			{
				return false;
			};
			if (ver1 == "" || ver2 == "")
			{
				return true;
			};
			if (ver1 != ver2)
			{
				return true;
			};
			return false;
		}
		/// <summary>
		/// Compares dot-separated parts as integers from left to right and returns true only if
		/// ver1 is higher: "1.10" vs "1.9" gives true because 10 &gt; 9, "1.2.1" vs "1.2" gives
		/// true through the extra part, and "1.2" vs "1.2.1" or equal strings give false.
		/// </summary>
		public static bool CompareVersion2(string ver1, string ver2)
		{
			bool result = false;
			string[] ary_1 = ver1.Split('.');
			string[] ary_2 = ver2.Split('.');
			for (int i = 0; i < ary_1.Length; i++)
			{
				if (i > ary_2.Length - 1)
				{
					result = true;
					break;
				};
				if (int.Parse(ary_1[i]) > int.Parse(ary_2[i]))
				{
					result = true;
					break;
				};
				if (int.Parse(ary_1[i]) < int.Parse(ary_2[i]))
				{
					result = false;
					break;
				}
			};
			return result;
		}
		/// <summary>
		/// On a background thread, loads category names once (guarded by isCategoryLoaded) and then
		/// relabels the tiles already shown.
		/// </summary>
		private void LoadCatetory()
		{
			System.Threading.Thread th = new System.Threading.Thread(() => 
			{
			try
			{
				if (isCategoryLoaded == false)
				{
					string _url = I4Framework.Func.GetAppGlobalPermanentData("AppCategoryURL", "", false);
					if (_url != "")
					{
						// The [LANG] placeholder in the URL becomes zh_tw for culture zh-cht,
						// zh_cn for zh-chs, and en_us for any other culture.
						string lang = "en_us";
						if (I4Framework.Prop.AppCulture.ToLower() == "zh-cht")
						{
							lang = "zh_tw";
						}
						else if (I4Framework.Prop.AppCulture.ToLower() == "zh-chs")
						{
							lang = "zh_cn";
						};
						_url = _url.Replace("[LANG]", lang);
						System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(_url);
						if (m_proxy != null)
						{
							request.Proxy = m_proxy;
						};
						request.Method = "GET";
						request.KeepAlive = false;
						request.ServicePoint.Expect100Continue = false;
						request.ContentType = "text/plain";
						using (System.IO.Stream stream = request.GetResponse().GetResponseStream())
						{
							if (stream == null)
							{
							}
							else
							{
								System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
								System.IO.StreamReader reader = new System.IO.StreamReader(stream, encode);
								string body = reader.ReadToEnd();
								reader.Close();
								stream.Close();
								if (body != null)
								{
									isCategoryLoaded = true;
									// The body is a JSON object of category id to name; a local
									// resource "AppCategory.k<id>" overrides the server name, and
									// the key appends the culture, so id "3" under "zh-CHT" is
									// stored as "3zh-CHT".
									System.Collections.Generic.Dictionary<string, string> data = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(body);
									foreach (string val in data.Keys)
									{
										string tCategory = I4Framework.Func.GetResource("AppCategory.k" + val, "").ToString();
										if (tCategory != "")
										{
											hash_cate_des[val + I4Framework.Prop.AppCulture] = tCategory;
										}
										else
										{
											hash_cate_des[val + I4Framework.Prop.AppCulture] = data[val];
										}
									};
									this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => 
									{
										try
										{
											// Only tiles in AppList3 are updated; it is read on
											// the UI thread because its children belong to that
											// thread.
											if (NewAppManager == "2" || MainWindowPostfix == "4")
											{
												foreach (object obj in AppList3.self.wrapPanel.Children)
												{
													APPManager.AppListItemBig2 item = (APPManager.AppListItemBig2)obj;
													if (hash_cate_des.ContainsKey(item.cate + I4Framework.Prop.AppCulture))
													{
														item.text_category.Text = hash_cate_des[item.cate + I4Framework.Prop.AppCulture].ToString();
													}
												}
											}
										}
										catch (System.Exception ex)
										{
											I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{"[LoadAppsIdFromServer] 1 " + ex.Message + System.Environment.NewLine + ex.StackTrace});
										}
									}));
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]{"[LoadAppsIdFromServer] 1 " + ex.Message + System.Environment.NewLine + ex.StackTrace});
			}
			});
			th.SetApartmentState(System.Threading.ApartmentState.MTA);
			th.Start();
		}
	}
}
