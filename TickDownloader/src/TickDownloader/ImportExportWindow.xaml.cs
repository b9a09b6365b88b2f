/*
 * Lets the user back up the local data folder under C:\ProgramData into one archive file with the
 * SevenZip library, or restore it from such a file. The OK handler prepares the folders on the UI
 * thread and starts a worker thread running ServenZipWork, whose progress and finished events are
 * passed back through the dispatcher to the progress bar and to ZIPFinished. A temp subfolder is
 * moved out of the data folder before work starts and moved back in ZIPFinished, so it is left out
 * of an export and survives the wipe an import does. The abort flag, shared by the cancel handler,
 * the worker and ZIPFinished, suppresses the success message after a cancel or failure.
 */
using System;
using SevenZip;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace TickDownloader
{
    /// <summary>
    /// ImportExportWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ImportExportWindow : Window
    {
        /// <summary>
        /// 匯出檔案 或  匯入檔案
        /// </summary>
        private ImportExportWindowType m_type;

        /// <summary>
        /// Creating the data folder first means GetFiles and Delete in btn_ok_Click find it even on
        /// the first run; the window type only changes the title and labels here.
        /// </summary>
        public ImportExportWindow(ImportExportWindowType type)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            System.IO.Directory.CreateDirectory("C:\\ProgramData\\TCore\\TCData");
            m_type = type;
            if (m_type == ImportExportWindowType.Export)
            {
                this.Title = "导出 数据库";
                textBlock.Text = "导出文件路径";
                btn_ok.Content = "导出";
            }
            else
            {
                this.Title = "导入 数据库";
                textBlock.Text = "导入的文件路径";
                btn_ok.Content = "导入";
            }
        }

        /// <summary>
        /// abort is set before Thread.Abort so the worker's catch block treats the resulting
        /// exception as a cancel; the message appears even when no work was started.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            btn_ok.IsEnabled = true;
            try
            {
                if (thread != null)
                {
                    this.abort = true;
                    this.thread.Abort();
                }
            }
            catch (Exception)
            {}
            MessageBox.Show("已终止", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (Txt_path.Text == "")
            {
                MessageBox.Show("请选择路径", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // step records the last stage reached, so the error message tells which folder
            // operation threw.
            string step = "-1000";
            try
            {
                string tcData = "C:\\ProgramData\\TCore\\TCData";
                // The temp folder is moved to a sibling outside the data folder, first deleting
                // any earlier copy there, because Directory.Move fails when the target already
                // exists.
                if (System.IO.Directory.Exists(tcData + "\\temp"))
                {
                    step = "-1001";
                    if (System.IO.Directory.Exists("C:\\ProgramData\\TCore\\temp"))
                    {
                        step = "-1002";
                        System.IO.Directory.Delete("C:\\ProgramData\\TCore\\temp", true);
                    }
                    step = "-1003";
                    System.IO.Directory.Move(tcData + "\\temp", "C:\\ProgramData\\TCore\\temp");
                }
                this.abort = false;
                this.btn_ok.IsEnabled = false;
                step = "-1004";
                if (m_type == ImportExportWindowType.Export)
                {
                    step = "-1005";
                    // GetFiles counts only files directly in the folder, with temp already moved
                    // out; an empty folder ends the export early and puts temp back.
                    if (System.IO.Directory.GetFiles(tcData).Length == 0)
                    {
                        MessageBox.Show("无数据资料", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                        btn_ok.IsEnabled = true;
                        if (System.IO.Directory.Exists("C:\\ProgramData\\TCore\\temp"))
                            System.IO.Directory.Move("C:\\ProgramData\\TCore\\temp", tcData + "\\temp");
                        return;
                    }
                }
                else
                {
                    step = "-1006";
                    // Import wipes the whole data folder and recreates it empty, so the archive's
                    // content replaces the old data instead of mixing with it.
                    System.IO.Directory.Delete(tcData, true);
                    step = "-1007";
                    System.IO.Directory.CreateDirectory(tcData);
                }
                // The path is passed as the thread argument; OK stays disabled until ZIPFinished
                // or cancel enables it again.
                thread = new Thread(ServenZipWork);
                thread.Start(this.Txt_path.Text);

            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("发生例外错误 发生点:{0}，请稍后再试", step), "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Raised on the worker thread, so the bar is updated through the dispatcher.
        /// </summary>
        private void ZIPProgressing(object sender, ProgressEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                this.PB_progress.Value = e.PercentDone;
            }));
        }

        /// <summary>
        /// Runs on success from the library's finished event, and on failure or cancel from the
        /// worker's catch block; either way OK is re-enabled and temp is moved back, but the bar
        /// goes to 100 and the success message shows only while abort is still false.
        /// </summary>
        private void ZIPFinished(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                string step = "-1008";
                try
                {
                    if (!this.abort)
                        this.PB_progress.Value = 100;
                    btn_ok.IsEnabled = true;
                    string tcData = "C:\\ProgramData\\TCore\\TCData";
                    step = "-1009";
                    if (System.IO.Directory.Exists("C:\\ProgramData\\TCore\\temp"))
                    {
                        System.IO.Directory.Move("C:\\ProgramData\\TCore\\temp", tcData + "\\temp");
                    }
                    step = "-1010";
                    if (!this.abort)
                        MessageBox.Show("完成", "提示", MessageBoxButton.OK, MessageBoxImage.Information);

                }
                catch (Exception)
                {
                    MessageBox.Show(string.Format("发生例外错误 发生点:{0}，请稍后再试", step), "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }));
        }

        /// <summary>
        /// Export compresses the data folder into the chosen file; import extracts the chosen file
        /// into the emptied data folder. In both cases the handlers are attached before the call
        /// that does the work.
        /// </summary>
        private void ServenZipWork(object path)
        {
            string pathStr = path as string;
            try
            {
                if (m_type == ImportExportWindowType.Export)
                {
                    SevenZipCompressor zip = new SevenZipCompressor();
                    zip.CompressionFinished += new EventHandler<EventArgs>(ZIPFinished);
                    zip.Compressing += new EventHandler<ProgressEventArgs>(ZIPProgressing);
                    zip.CompressDirectory("C:\\ProgramData\\TCore\\TCData", pathStr);                
                }
                else
                {
                    SevenZipExtractor zip = new SevenZipExtractor(pathStr);
                    zip.Extracting += new EventHandler<ProgressEventArgs>(ZIPProgressing);
                    zip.ExtractionFinished += new EventHandler<EventArgs>(ZIPFinished);
                    zip.ExtractArchive("C:\\ProgramData\\TCore\\TCData");
                }
            }
            catch (Exception)
            {
                // A failed compression or extraction raises no finished event, so ZIPFinished runs
                // here as for a cancel (OK enabled, temp folder put back, no success message), and
                // the failure is shown unless the user cancelled.
                bool cancelled = this.abort;
                // Setting abort before the call keeps ZIPFinished from filling the bar or showing
                // the success message.
                this.abort = true;
                ZIPFinished(this, EventArgs.Empty);
                if (!cancelled)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        MessageBox.Show(string.Format("发生例外错误 发生点:{0}，请稍后再试", "-1011"), "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }));
                }
            }
        }

        private Thread thread;

        private bool abort;

        /// <summary>
        /// A save dialog is used for export and an open dialog for import, both limited to the
        /// backup extension.
        /// </summary>
        private void Btn_browse_Click(object sender, RoutedEventArgs e)
        {
            if (m_type == ImportExportWindowType.Export)
            {
                System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
                fileDialog.Filter = "Ice backup|*.ice_bak";
                // Month and day are not zero-padded, so the default name's length varies with the
                // date.
                fileDialog.FileName = string.Format("DBbak_{0}{1}{2}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Txt_path.Text = fileDialog.FileName;
                }
            }
            else
            {
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.Filter = "Ice backup|*.ice_bak";
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Txt_path.Text = fileDialog.FileName;
                }
            }
        }
    }
}
