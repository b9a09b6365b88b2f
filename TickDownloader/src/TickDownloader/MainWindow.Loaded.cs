using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace TickDownloader
{
    public partial class MainWindow
    {
        /// <summary>
        /// Start-up once the window exists: tray and its menu, the settings menu, the hook a second instance
        /// messages, the engine's events, the command line (data-source settings), then the symbol-tree loader,
        /// whose completion starts the queue, re-sync and import-watchdog threads.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ShowTray();
            InitialNotifyIconMenu();
            AddSettingItem("全部启动下载", "StartAllDownload");
            AddSettingItem("全部暂停下载", "SuspendAllDownload");
            AddSettingItem("全部删除", "DeleteAllDownload");
            AddSettingItem("清除数据库", "DeleteDatabase");
            AddSettingItem("导出数据库", "ExportDatabase");
            AddSettingItem("导入数据库", "ImportDatabase");
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WindowProcess);

            tc.OnErrorMessage += tc_OnErrorMessage;
            tc.OnFinishedDownload += tc_OnFinishedDownload;
            tc.OnFinishedImport += tc_OnFinishedImport;
            tc.OnDownloadSpeed += tc_OnDownloadSpeed;
            ExecuteCommandArgument();

            // The task list is saved in this folder.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + Path.GetDirectoryName(TASK_INFORMATION_PATH));
            // Background threads, so that closing from the tray ends the process.
            thread_task = new Thread(ThreadTaskPorcess) { IsBackground = true };
            thread_synchronize = new Thread(ThreadTaskSynchronize) { IsBackground = true };
            thread_task_monitor = new Thread(ThreadTaskMonitor) { IsBackground = true };
            thread_load_symbol_classifications = new BackgroundWorker();
            thread_load_symbol_classifications.DoWork += thread_load_symbol_classifications_DoWork;
            thread_load_symbol_classifications.RunWorkerCompleted += thread_load_symbol_classifications_RunWorkerCompleted;
            thread_load_symbol_classifications.RunWorkerAsync();
        }
    }
}
