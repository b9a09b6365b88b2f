// The clock UserInfo shows (MainContent.serverTimeData): the time, refreshed every second.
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
            timer = new Timer(state => Time = DateTime.Now.ToString("HH:mm:ss"), null, 0, 1000);
        }

        public string Time
        {
            get { return time; }
            set { PropertyChanged.ChangeAndNotify(ref time, value, () => Time); }
        }
    }
}
