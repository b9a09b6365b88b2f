/*
 * Shows one entry of a top-level menu with an arrow icon, highlighting text and arrow while
 * hovered. A static flag shared by all instances records whether the pointer is over an entry that
 * has a child menu; entries built with showChildItem false hide the arrow and never touch the
 * flag. An entry whose text is "---" becomes a one-pixel separator once loaded. The two arrow
 * images are static and are loaded on the UI thread at idle priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;


namespace TickDownloader
{
    /// <summary>
    /// TopItem.xaml 的互動邏輯
    /// </summary>
    public partial class TopItem : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Separate from SubItem.IsMouseInSubMenu; only entries that show a child menu set or clear
        /// it.
        /// </summary>
        public static bool IsMouseInSubMenu = false;
        
        private bool m_showChildItem = true;

        public TopItem(bool showChildItem = true)
        {
            InitializeComponent();

            // Posted at ApplicationIdle, so the load waits until the UI is idle; until then
            // hovering sets a null image source.
            if (img_white == null || img_black == null)
            {
                new Thread(new ThreadStart(() =>
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        img_white = GetImageFromUri("right_arrow_white.png");
                        img_black = GetImageFromUri("right_arrow_black.png");
                    }));
                })).Start();
            }
            this.MouseEnter += new MouseEventHandler(TopItem_MouseEnter);
            this.MouseLeave += new MouseEventHandler(TopItem_MouseLeave);
            this.Loaded += new RoutedEventHandler(TopItem_Loaded);

            m_showChildItem = showChildItem;
            if (!m_showChildItem) image.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Checked on Loaded rather than in the constructor, so text assigned after construction
        /// counts; hit testing is turned off so the separator gets no hover or click.
        /// </summary>
        void TopItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.textBlock.Text == "---")
            {
                this.separator.Visibility = Visibility.Visible;
                this.textBlock.Visibility = Visibility.Hidden;
                this.image.Visibility = Visibility.Hidden;
                this.grid.Height = 1;
                this.IsHitTestVisible = false;
            }
        }
        void TopItem_MouseLeave(object sender, MouseEventArgs e)
        {
            this.textBlock.Foreground = Brushes.Black;
            this.image.Source = img_black;
            if (m_showChildItem)
                IsMouseInSubMenu = false;
        }

        void TopItem_MouseEnter(object sender, MouseEventArgs e)
        {
            this.textBlock.Foreground = Brushes.White;
            this.image.Source = img_white;
            if (m_showChildItem)
                IsMouseInSubMenu = true;
        }

        /// <summary>
        /// Same pack URI loader as in DownloadItem: any failure returns null.
        /// </summary>
        private BitmapImage GetImageFromUri(string fileName)
        {  
            try
            {  
                BitmapImage img = new BitmapImage();  
                img.BeginInit();
                Uri uri = new Uri("pack://application:,,,/TickDownloader;component/" + fileName, UriKind.RelativeOrAbsolute);
                img.UriSource = uri;
                img.EndInit();  
                return img;  
            }  
            catch    
            {}
            return null;  
        }  
        private static BitmapImage img_white = null;
        private static BitmapImage img_black = null;  
    }
}
