using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// The form of the error report dialog: the app the report is about (item 0 is the prompt; each item's
    /// Tag is "appid,name,canReport", the app manager's own being "AppManager,APPManager,1"), the user's
    /// description, and an attached file.
    /// </summary>
    public partial class ErrorReport : UserControl
    {
        public string attach_file_path = "";

        /// <summary>
        /// appid preselects the matching app. An appid of "" or one with no listed item leaves the
        /// "-" prompt selected. msg fills the description box.
        /// </summary>
        public ErrorReport(string appid, string msg)
        {
            InitializeComponent();

            // The prompt's empty Tag never matches an id, so it is only chosen by default.
            combobox_app.Items.Add(new ComboBoxItem() { Content = "-", Tag = "" });
            AddItem("AppManager", "APPManager", Func.GetResource("App.Name", "APP Manager").ToString());
            if (Directory.Exists(MainContent.AppFilesPath))
            {
                foreach (DirectoryInfo dir in new DirectoryInfo(MainContent.AppFilesPath).GetDirectories())
                {
                    // Only folders whose AppInfo.xml can be read are listed. A name in
                    // dict_appName wins over APPNAME.
                    Property<string, string> info = AppInfo.GetAppInfoMap(dir.FullName + "\\AppInfo.xml", this, true);
                    if (info != null)
                    {
                        string name = MainContent.dict_appName.ContainsKey(dir.Name) ? MainContent.dict_appName[dir.Name].ToString() : info["APPNAME"];
                        AddItem(dir.Name, name, name);
                    }
                }
            }
            combobox_app.SelectedIndex = 0;
            // Matching on "appid," keeps "App1" from selecting "App10,...". When several items
            // match, the last one stays selected.
            foreach (ComboBoxItem item in combobox_app.Items)
            {
                if (appid != "" && item.Tag.ToString().StartsWith(appid + ","))
                {
                    combobox_app.SelectedItem = item;
                }
            }
            text_description.Text = msg;
        }

        private void AddItem(string appid, string name, string text)
        {
            // Commas in the name become spaces so the name cannot add fields to the Tag; "A,B"
            // gives "A B".
            combobox_app.Items.Add(new ComboBoxItem() { Content = text, Tag = appid + "," + name.Replace(",", " ") + ",1" });
        }

        private void btn_attach_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                // Cancelling the dialog keeps the file chosen before.
                attach_file_path = dialog.FileName;
                text_attach.Text = Path.GetFileName(attach_file_path);
            }
        }
    }
}
