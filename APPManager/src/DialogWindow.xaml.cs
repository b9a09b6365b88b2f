// The shell's dialog, which its callers create by type code: a message, a question (OK/Cancel,
// answered through DialogResult) or a progress note without buttons. p1 is the app's name (or the
// title for type 0), p2 the text (type 0, and 16 when it asks to restart) or "1" for a forced update
// (type 2). On OK type 1 starts the system update and the restart question restarts the shell; the
// loading dialog (4) shows a stop button when the app is slow to start.
using System;
using System.Collections.Generic;
using System.Windows;
using I4Framework;

namespace APPManager
{
    public partial class DialogWindow : Window
    {
        public enum DialogType
        {
            ExitConfirmation = 100,
            LoadingClose = 101,
            MCStillRunningWarning = 102,
        }

        public string appId = "", appName = "", ExeFileName = "", appCate = "", timeStamp = "";
        /// <summary>Set when the dialog was closed with its close button, which cancels the action.</summary>
        public bool cancel_exec = false;
        private readonly int type;
        private readonly bool restartPrompt;

        private static readonly int[] progressTypes = { 4, 6, 15, 32, (int)DialogType.LoadingClose };
        private static readonly int[] messageTypes = { -1, 8, 9, 10, 11, 29, 30, 34, 36, 37, 44, 45, 46, 47, 48, 53, 58, 59 };
        private static readonly Dictionary<int, string> texts = new Dictionary<int, string>
        {
            { -1, "The operation failed." },
            { 1, "A system update is ready. Close the apps and update now?" },
            { 2, "[APP] has a new version. Update it now?" },
            { 3, "Log out?" },
            { 4, "Starting [APP]..." },
            { 5, "[APP] is running. Close it to go on?" },
            { 6, "Closing the running program..." },
            { 8, "The trading core is being updated. Try again later." },
            { 9, "This account has logged in elsewhere and was logged out here." },
            { 10, "[APP] cannot run: its run key is not valid." },
            { 11, "[APP] is damaged and will be downloaded again." },
            { 15, "Loading..." },
            { 16, "There are [count] working orders. Go on?" },
            { 29, "[APP] is installed." },
            { 30, "[APP] is not installed." },
            { 32, "Closing..." },
            { 37, "A program ended abnormally. Check your working orders." },
            { 38, "Run the 32-bit or the 64-bit [APP]?" },
            { 49, "Switch the chart's hot key?" },
            { 53, "Your account has no service for [APP]." },
            { 100, "Close the system?" },
            { 101, "Closing..." },
            { 102, "The charting program is still running. Close it too?" },
        };

        public DialogWindow(int type, bool modal = true, string p1 = "", string p2 = "", bool owned = false)
        {
            InitializeComponent();
            this.type = type;
            restartPrompt = type == 16 && p2 != "";
            ShowInTaskbar = !owned;
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }
            Title = Func.GetResource("App.Name", "APP Manager").ToString();
            string text;
            texts.TryGetValue(type, out text);
            text1.Text = type == 0 ? p1 : Title;
            text3.Text = type == 0 || (type == 16 && p2 != "") ? p2 : Func.GetResource("APPM.DialogWindow.k" + type, text ?? "").ToString().Replace("[APP]", p1);
            if (Array.IndexOf(progressTypes, type) >= 0)
            {
                btn_ok.Visibility = btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (Array.IndexOf(messageTypes, type) >= 0 || (type == 2 && p2 == "1"))
            {
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            if (type == 38)
            {
                btn_ok.Content = "32-bit";
                btn_cancel.Content = "64-bit";
            }
        }

        public DialogWindow(DialogType type, bool modal = true, string p1 = "", string p2 = "", bool owned = false)
            : this((int)type, modal, p1, p2, owned)
        {
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Answer(true);
            if (type == 1)
            {
                MainContent.DoSystemUpdate();
            }
            else if (restartPrompt)
            {
                MainContent.ReStartAppManager();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Answer(false);
        }

        private void image_close_Click(object sender, RoutedEventArgs e)
        {
            cancel_exec = true;
            Close();
        }

        /// <summary>The loading dialog's stop: the app is left to start, the shell is usable again.</summary>
        private void btn_stop_Click(object sender, RoutedEventArgs e)
        {
            cancel_exec = true;
            MainContent.GrayWindow(false);
            Close();
        }

        /// <summary>A modal dialog returns the answer; a modeless one just closes.</summary>
        private void Answer(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }
}
