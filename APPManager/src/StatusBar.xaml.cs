// The shell's status bar: the log-in id (through UserInfo), a light per status the core's
// advanced-quote API reports (OnStatusInfoUpdate: 1 green, 0 red, others orange) and the charting
// program's link to the core (TCPing, which the member API's MC_LINK messages set).
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace APPManager
{
    public partial class StatusBar : UserControl
    {
        public static StatusBar self;
        /// <summary>1 while the charting program is linked to the core, else 0.</summary>
        public static int TCPing = 0;
        private readonly Dictionary<string, Ellipse> lights = new Dictionary<string, Ellipse>();

        public StatusBar()
        {
            InitializeComponent();
            self = this;
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (s, e) => text_link.Foreground = TCPing == 1 ? Brushes.Green : Brushes.Gray;
            timer.Start();
        }

        public void ChangeLoginID(string loginid)
        {
            userInfo.ChangeLoginID(loginid);
        }

        public void SetLightColor(string type, int status)
        {
            Ellipse light;
            if (!lights.TryGetValue(type, out light))
            {
                light = lights[type] = new Ellipse { Width = 10, Height = 10, Margin = new System.Windows.Thickness(4, 0, 0, 0), ToolTip = type };
                stackPanel_lights.Children.Add(light);
            }
            light.Fill = status == 1 ? Brushes.Green : status == 0 ? Brushes.Red : Brushes.Orange;
        }
    }
}
