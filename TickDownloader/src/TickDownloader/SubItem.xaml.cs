/*
 * Shows one pickable entry of a submenu; releasing the left button on it asks MainWindow.self to
 * add a download item named by its text and keyed by its Tag. A static flag, shared by all
 * instances, tells whether the pointer is over a sub item, and the text turns white while the
 * pointer is over the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace TickDownloader
{
    /// <summary>
    /// SubItem.xaml 的互動邏輯
    /// </summary>
    public partial class SubItem : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set on enter and cleared on leave of any SubItem, so it reflects only the last such
        /// event.
        /// </summary>
        public static bool IsMouseInSubMenu = false;

        public SubItem()
        {
            InitializeComponent();
            this.MouseEnter += new MouseEventHandler(SubItem_MouseEnter);
            this.MouseLeave += new MouseEventHandler(SubItem_MouseLeave);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(SubItem_MouseLeftButtonUp);
        }

        void SubItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Tag must be set, or ToString throws on null.
            MainWindow.self.AddDownloadItem(this.textBlock.Text, this.Tag.ToString());
        }

        void SubItem_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseInSubMenu = false;
        }

        void SubItem_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseInSubMenu = true;
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.textBlock.Foreground = Brushes.White;
        }

        private void grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.textBlock.Foreground = Brushes.Black;
        }
    }
}
