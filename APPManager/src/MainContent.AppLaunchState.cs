using I4Framework;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace APPManager {
	public partial class MainContent : UserControl, IComponentConnector {
		/// <summary>
		/// Sequential layout makes the fields marshal in this order, matching the native
		/// WINDOWPLACEMENT; reordering them breaks the call.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Sequential)]
		private struct WINDOWPLACEMENT {
			public int length;
			public int flags;
			public int showCmd;
			public System.Drawing.Point ptMinPosition;
			public System.Drawing.Point ptMaxPosition;
			public System.Drawing.Rectangle rcNormalPosition;
		}

#if SOUND_PLAYBACK // SoundPlayback needs sc and wav_path, which nothing defines, so it is built only with SOUND_PLAYBACK.
		private sealed partial class SoundPlayback {
			public SoundPlayback() {
			}
			/// <summary>
			/// Any failure to open or play the file is logged, and no error is shown.
			/// </summary>
			internal void PlaySound() {
				try {
					this.sc.rv.rn.mediaPlayer.Open(new Uri(this.wav_path));
					this.sc.rv.rn.mediaPlayer.Play();
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.sc.rv.rn, new string[]
					{
						ex.Message + Environment.NewLine + ex.StackTrace
					});
					return;
				}
			}
		}
#endif

		private sealed class AppWindowActivation {
			public ProcessStartInfo psinfo;
			public IntPtr hwnd;
			public Process eprocess;
			public MainContent.AppLoadingInfo loading;
			public ThreadStart restoreLayoutThreadStart;
			public AppWindowActivation() {
			}
			internal void ActivateWindow() {
				try {
					// Launches of TickDownloader.exe skip window activation. Only the outer
					// finally still runs for them and closes the loading screen.
					if (!this.psinfo.FileName.Contains("TickDownloader.exe")) {
						MyProcess2 mypr2 = new MyProcess2();
						this.hwnd = mypr2.FindWindowsHandle(this.eprocess.Id);
						// Polls every 100 ms until the new process owns a window. If a lookup
						// throws, for example because the process has already exited, the loop
						// breaks and hwnd stays zero, which sends control to the fallback branch
						// below.
						while (this.hwnd == IntPtr.Zero) {
							try {
								Thread.Sleep(100);
								this.eprocess.Refresh();
								this.eprocess = Process.GetProcessById(this.eprocess.Id);
								this.hwnd = mypr2.FindWindowsHandle(this.eprocess.Id);
							} catch (Exception ex) {
								Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.loading.launch.owner, new string[]
								{
									"[ExecuteApp] 2 " + ex.Message + Environment.NewLine + ex.StackTrace
								});
								break;
							}
						}
						if (this.loading.launch.releaseGrayThreadStart == null) {
							this.loading.launch.releaseGrayThreadStart = new ThreadStart(this.loading.launch.ReleaseGrayWindow);
						}
						// Released on the UI thread as soon as the wait ends, whether or not a
						// window was found. ReleaseGrayWindow leaves the gray overlay up while a
						// loading window is still loaded.
						this.loading.launch.owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, this.loading.launch.releaseGrayThreadStart);
						try {
							try {
								if (this.hwnd != IntPtr.Zero) {
									// A synthetic key event with virtual key 0 is sent before
									// SetForegroundWindow. ShowWindow 5 shows the window in its
									// current size and position.
									MainContent.keybd_event(0, 0, 0u, 0);
									Win32.ShowWindow(this.hwnd, 5);
									Win32.SetForegroundWindow(this.hwnd);
									if (this.restoreLayoutThreadStart == null) {
										this.restoreLayoutThreadStart = new ThreadStart(this.RestoreLayout);
									}
									// Layout restore sleeps for several seconds, so it runs on its
									// own thread to keep this one free.
									Thread thread = new Thread(this.restoreLayoutThreadStart);
									thread.Start();
								} else {
									// The fallback runs when no window was found for the started
									// process. It brings forward the first running process whose
									// main module path matches exeFileName. Processes that deny
									// MainModule access are skipped silently.
									Process[] processes = Process.GetProcesses();
									for (int i = 0; i < processes.Length; i++) {
										Process process = processes[i];
										try {
											if (process.MainModule.FileName == this.loading.launch.exeFileName) {
												MainContent.keybd_event(0, 0, 0u, 0);
												Win32.ShowWindow(mypr2.FindWindowsHandle(process.Id), 5);
												Win32.SetForegroundWindow(mypr2.FindWindowsHandle(process.Id));
												break;
											}
										} catch (Exception) {
										}
									}
								}
							} catch (Exception ex) {
								Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.loading.launch.owner, new string[]
								{
									"[ExecuteApp] 3-2 " + ex.Message + Environment.NewLine + ex.StackTrace
								});
							}
						} finally {
							// When restoreOpenApp is set, FinishLoading is not queued here, and
							// the loading state is left to the outer finally.
							if (!this.loading.launch.restoreOpenApp) {
								if (this.loading.finishLoadingThreadStart == null) {
									this.loading.finishLoadingThreadStart = new ThreadStart(this.loading.FinishLoading);
								}
								this.loading.launch.owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, this.loading.finishLoadingThreadStart);
							}
						}
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.loading.launch.owner, new string[]
					{
						"[ExecuteApp] 4 " + ex.Message + Environment.NewLine + ex.StackTrace
					});
				} finally {
					// This runs even after an exception or a TickDownloader launch. The loading
					// screen is cleared only once no loading window is still loaded.
					if (this.loading.launch.loadingWin == null || !this.loading.launch.loadingWin.IsLoaded) {
						if (this.loading.closeLoadingThreadStart == null) {
							this.loading.closeLoadingThreadStart = new ThreadStart(this.loading.CloseLoading);
						}
						this.loading.launch.owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, this.loading.closeLoadingThreadStart);
					}
				}
			}
			internal void RestoreLayout() {
				try {
					// Makes up to four attempts, after 500 ms and then 2000 ms each, roughly 6.5 s
					// in all. Placement is reapplied each time in case the app moves its own
					// window while starting. An attempt does nothing while app is null or the
					// process reports no main window.
					for (int i = 0; i <= 3; i++) {
						if (this.loading.launch.app != null && this.eprocess.MainWindowHandle != IntPtr.Zero) {
							if (i == 0) {
								Thread.Sleep(500);
							} else {
								Thread.Sleep(2000);
							}
							Func.SystemLogger(Define.LogStatus.LOG_INFO, this.loading.launch.owner, new string[]
							{
								"............restore layout size & position " + this.loading.launch.appId + " ProcessID=" + this.eprocess.Id
							});
							Func.SystemLogger(Define.LogStatus.LOG_INFO, this.loading.launch.owner, new string[]
							{
								"............X = " + this.loading.launch.app.x
							});
							Func.SystemLogger(Define.LogStatus.LOG_INFO, this.loading.launch.owner, new string[]
							{
								"............Y = " + this.loading.launch.app.y
							});
							Func.SystemLogger(Define.LogStatus.LOG_INFO, this.loading.launch.owner, new string[]
							{
								"............Width = " + this.loading.launch.app.width
							});
							Func.SystemLogger(Define.LogStatus.LOG_INFO, this.loading.launch.owner, new string[]
							{
								"............Height = " + this.loading.launch.app.height
							});
							// A width and height of -1 together mean no usable saved size, so the
							// window keeps its own layout. A single -1 is still applied.
							if (this.loading.launch.app.width == -1 && this.loading.launch.app.height == -1) {
								Func.SystemLogger(Define.LogStatus.LOG_INFO, this.loading.launch.owner, new string[]
								{
									"............size error!! do not restore!!"
								});
							} else {
								//Use SetWindowPlacement
								MainContent.WINDOWPLACEMENT placement = default(MainContent.WINDOWPLACEMENT);
								// SetWindowPlacement fails unless length holds the marshalled size
								// of the struct, so it is set before any other field.
								placement.length = Marshal.SizeOf(typeof(MainContent.WINDOWPLACEMENT));
								// The saved status is passed through as the ShowWindow command, so
								// a maximized or minimized state is restored along with the normal
								// bounds.
								placement.showCmd = this.loading.launch.app.status;
								placement.rcNormalPosition.X = this.loading.launch.app.x;
								placement.rcNormalPosition.Y = this.loading.launch.app.y;
								// System.Drawing.Rectangle stores X, Y, Width and Height, while
								// the native RECT reads left, top, right and bottom. The layout's
								// width and height hold the right and bottom edges, as
								// GetAppWindowPlacement saves them, so they go in unchanged.
								placement.rcNormalPosition.Width = this.loading.launch.app.width;
								placement.rcNormalPosition.Height = this.loading.launch.app.height;
								bool placed = MainContent.SetWindowPlacement(this.hwnd, ref placement);
								Func.SystemLogger(Define.LogStatus.LOG_INFO, this.loading.launch.owner, new string[]
								{
									"............ret = " + placed + " ProcessID=" + this.eprocess.Id
								});
							}
						}
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.loading.launch.owner, new string[]
					{
						"[ExecuteApp] 3-1-1 " + ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}
		}

		private sealed class AppLaunchInfo {
			public DialogWindow loadingWin;
			public MainContent.layout_appid app;
			public string appId;
			public string exeFileName;
			public bool restoreOpenApp;
			public string appName;
			public MainContent owner;
			public ThreadStart releaseGrayThreadStart;
			public AppLaunchInfo() {
			}
			internal void ReleaseGrayWindow() {
				try {
					if (this.loadingWin == null || !this.loadingWin.IsLoaded) {
						MainContent.GrayWindow(false);
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.owner, new string[]
					{
						"[ExecuteApp] 3-1 " + ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}
		}

		private sealed class AppLoadingInfo {
			public Timer appLoadingTimer;
			public DialogWindow loadingDialog;
			public MainContent.AppLaunchInfo launch;
			public ThreadStart finishLoadingThreadStart;
			public ThreadStart closeLoadingThreadStart;
			public AppLoadingInfo() {
			}
			internal void FinishLoading() {
				try {
					if (this.launch.loadingWin == null || !this.launch.loadingWin.IsLoaded) {
						if (this.appLoadingTimer != null) {
							this.appLoadingTimer.Dispose();
							this.appLoadingTimer = null;
						}
						if (this.loadingDialog != null) {
							this.loadingDialog.Close();
							this.loadingDialog = null;
						}
						// An empty appId means no list item was disabled, so no re-enable message
						// is sent.
						if (this.launch.appId != "") {
							Func.SendMessage(this.launch.owner, Define.MessageType.APP_TO_APPMANAGER, null, "EnableAppListItem" + this.launch.appId);
						}
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.launch.owner, new string[]
					{
						"[ExecuteApp] 3-3 " + ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}
			internal void CloseLoading() {
				try {
					MainContent.GrayWindow(false);
					if (this.appLoadingTimer != null) {
						this.appLoadingTimer.Dispose();
						this.appLoadingTimer = null;
					}
					if (this.loadingDialog != null) {
						this.loadingDialog.Close();
						this.loadingDialog = null;
					}
					if (this.launch.appId != "") {
						Func.SendMessage(this.launch.owner, Define.MessageType.APP_TO_APPMANAGER, null, "EnableAppListItem" + this.launch.appId);
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.launch.owner, new string[]
					{
						ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}
			internal void ReleaseLoading() {
				try {
					if (this.launch.loadingWin == null || !this.launch.loadingWin.IsLoaded) {
						MainContent.GrayWindow(false);
						if (this.appLoadingTimer != null) {
							this.appLoadingTimer.Dispose();
							this.appLoadingTimer = null;
						}
						if (this.loadingDialog != null) {
							this.loadingDialog.Close();
							this.loadingDialog = null;
						}
						if (this.launch.appId != "") {
							Func.SendMessage(this.launch.owner, Define.MessageType.APP_TO_APPMANAGER, null, "EnableAppListItem" + this.launch.appId);
						}
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.launch.owner, new string[]
					{
						ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}
			internal void ReleaseLoadingFallback() {
				try {
					if (this.launch.loadingWin == null || !this.launch.loadingWin.IsLoaded) {
						MainContent.GrayWindow(false);
						if (this.appLoadingTimer != null) {
							this.appLoadingTimer.Dispose();
							this.appLoadingTimer = null;
						}
						if (this.loadingDialog != null) {
							this.loadingDialog.Close();
							this.loadingDialog = null;
						}
						if (this.launch.appId != "") {
							Func.SendMessage(this.launch.owner, Define.MessageType.APP_TO_APPMANAGER, null, "EnableAppListItem" + this.launch.appId);
						}
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.launch.owner, new string[]
					{
						ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}
		}

		private sealed class AppStartFailure {
			public Win32Exception ex2;
			public MainContent.AppLoadingInfo loading;
			public AppStartFailure() {
			}
			internal void ReportFailure() {
				try {
					if (this.loading.launch.loadingWin == null || !this.loading.launch.loadingWin.IsLoaded) {
						MainContent.GrayWindow(false);
						if (this.loading.appLoadingTimer != null) {
							this.loading.appLoadingTimer.Dispose();
							this.loading.appLoadingTimer = null;
						}
						if (this.loading.loadingDialog != null) {
							this.loading.loadingDialog.Close();
							this.loading.loadingDialog = null;
						}
						if (this.loading.launch.appId != "") {
							Func.SendMessage(this.loading.launch.owner, Define.MessageType.APP_TO_APPMANAGER, null, "EnableAppListItem" + this.loading.launch.appId);
						}
					}
					// Error 740 is reported to the user in a message box; every other start
					// failure only gets its loading state cleared.
					if (this.ex2.NativeErrorCode == 740) {
						MessageBox.Show(this.ex2.Message, this.loading.launch.appName, MessageBoxButton.OK);
					}
				} catch (Exception ex) {
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this.loading.launch.owner, new string[]
					{
						ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}
		}
	}
}
