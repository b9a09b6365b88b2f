// The clock UserInfo shows (MainContent.serverTimeData): the core's time (this machine's plus the
// difference the member API reports), refreshed every second.
using System;
using System.ComponentModel;
using System.Threading;

namespace APPManager
{
    public class ServerTimeData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string time = "";
        private readonly Timer timer;

        public ServerTimeData()
        {
            timer = new Timer(state => Time = DateTime.Now.AddSeconds(TimeDiff).ToString("HH:mm:ss"), null, 0, 1000);
        }

        /// <summary>The seconds the core's clock is ahead of this machine's.</summary>
        public int TimeDiff { get; set; }

        public string Time
        {
            get { return time; }
            set { PropertyChanged.ChangeAndNotify(ref time, value, () => Time); }
        }
    }
}
