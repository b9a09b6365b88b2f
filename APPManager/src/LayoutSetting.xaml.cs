// The layouts page: saves the running apps as a layout, opens one (after closing the running apps),
// makes one the layout opened at start (DefaultLayout, which the start-up and the restart read) and
// deletes one. Loading and starting are WorkSpace's.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using APPManager.SystemManager;
using I4Framework;

namespace APPManager
{
    public partial class LayoutSetting : UserControl
    {
        public static LayoutSetting self;

        /// <summary>
        /// self is replaced by each new instance.
        /// </summary>
        public LayoutSetting()
        {
            InitializeComponent();
            self = this;
            // The list is read again every time the page is loaded, not just once.
            Loaded += (s, e) => Refresh();
        }

        public void LoadLayout(string name)
        {
            WorkSpace.self.LoadLayout(name);
        }

        public void ExecuteLayoutApps(object sender, string name)
        {
            WorkSpace.self.ExecuteLayoutApps(sender, name);
        }

        private void Refresh()
        {
            listBox_layout.ItemsSource = WorkSpace.LayoutNames();
            MainContent.self.ImportLayouts();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            string name = textBox_name.Text.Trim();
            // A blank name, or one with characters not allowed in a file name, is ignored without
            // a message. An existing name goes to SaveLayout like any other.
            if (name != "" && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
            {
                WorkSpace.self.SaveLayout(name);
                Refresh();
            }
        }

        private void btn_load_Click(object sender, RoutedEventArgs e)
        {
            // The selection is checked first, so running apps are closed only when a layout is
            // chosen. The layout opens only when KillRunningApps returns false.
            if (listBox_layout.SelectedItem != null && !AppList.KillRunningApps(null))
            {
                LoadLayout(listBox_layout.SelectedItem.ToString());
            }
        }

        private void btn_default_Click(object sender, RoutedEventArgs e)
        {
            // With no selection "" is written, which clears the default. Both stores always get
            // the same value.
            string name = listBox_layout.SelectedItem == null ? "" : listBox_layout.SelectedItem.ToString();
            Func.SetAppCommonProperty("DefaultLayout", name);
            Func.SetAppGlobalPermanentData("DefaultLayout", name);
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (listBox_layout.SelectedItem != null)
            {
                // Deleting the default layout leaves its name in DefaultLayout.
                File.Delete(WorkSpace.LayoutFile(listBox_layout.SelectedItem.ToString()));
                Refresh();
            }
        }
    }
}
