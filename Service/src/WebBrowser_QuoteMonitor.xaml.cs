using System;
using System.Windows;

namespace Service
{
    /// <summary>
    /// Shows the web page of a stock (WebBrowser_QuoteMonitor).
    /// </summary>
    public partial class WebBrowser_QuoteMonitor : Window
    {
        public WebBrowser_QuoteMonitor(string url)
        {
            InitializeComponent();
            Title = url;
            browser.Navigate(new Uri(url));
        }
    }
}
