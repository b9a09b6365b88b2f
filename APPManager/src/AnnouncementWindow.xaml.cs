// The announcements window: each message with its date, time and title, and its link, which opens
// in the shell's browser; ClearMessage empties it when the member logs out.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace APPManager
{
    public partial class AnnouncementWindow : Window
    {
        public AnnouncementWindow()
        {
            InitializeComponent();
        }

        public void AddMessage(string date, string time, string title, string msg, string url)
        {
            TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            text.Inlines.Add(new Bold(new Run(date + " " + time + " " + title)));
            text.Inlines.Add(new LineBreak());
            text.Inlines.Add(new Run(msg));
            if (url != "")
            {
                Hyperlink link = new Hyperlink(new Run(url));
                link.Click += (s, e) => Process.Start(new ProcessStartInfo(url));
                text.Inlines.Add(new LineBreak());
                text.Inlines.Add(link);
            }
            stackPanel.Children.Insert(0, text);
        }

        public void ClearMessage()
        {
            stackPanel.Children.Clear();
        }
    }
}
