/*
 * Shows a tutorial window; each checkbox click saves ShowTeachWindow at once, "0" when checked and
 * "1" when not. OK closes the window, clears MainContent's reference, forces a collection and logs
 * memory use.
 */
using I4Framework;
using System;
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// TeachWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TeachWindow : Window
    {
        public TeachWindow()
        {
            InitializeComponent();
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            checkbox.Click += new RoutedEventHandler(checkbox_Click);
        }

        void checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (checkbox.IsChecked == true)
            {
                Func.SetAppCommonProperty("ShowTeachWindow", "0", false, null);
            }
            else
            {
                Func.SetAppCommonProperty("ShowTeachWindow", "1", false, null);
            }
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Dropping the shared reference lets the closed window be reclaimed by the GC.Collect
            // call that follows.
            MainContent.teachWin = null;

            // 釋放記憶體
            GC.Collect();
            Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, new string[] { "memory usage = " + Common.GetMemoryUsage().ToString("#,0") + " KB" });
        }
    }
}
