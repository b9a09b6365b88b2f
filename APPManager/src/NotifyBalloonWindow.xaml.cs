// A notice window the core asks for (OnCommandMsg 3, /PopUpWindow): its size, whether it takes the
// focus (NonActive) and closes by itself after ten seconds (AutoAnimate), the title, and one line
// per column value other than those settings.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace APPManager
{
    public partial class NotifyBalloonWindow : Window
    {
        private static readonly string[] settings = { "Width", "Height", "AutoAnimate", "NonActive", "Type" };

        public NotifyBalloonWindow(int width, int height, uint autoAnimate, uint nonActive, string titleXml, XmlNodeList columns)
        {
            InitializeComponent();
            Width = width > 0 ? width : 300;
            Height = height > 0 ? height : 160;
            ShowActivated = nonActive == 0;
            Title = text_title.Text = titleXml;
            foreach (XmlNode column in columns)
            {
                if (!settings.Contains(column.Name))
                {
                    stackPanel.Children.Add(new TextBlock { Text = column.InnerText, TextWrapping = TextWrapping.Wrap });
                }
            }
            Left = SystemParameters.WorkArea.Right - Width;
            Top = SystemParameters.WorkArea.Bottom - Height;
            if (autoAnimate != 0)
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    Close();
                };
                timer.Start();
            }
        }
    }
}
