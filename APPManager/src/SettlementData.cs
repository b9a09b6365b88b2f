using System.ComponentModel;
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// The bound state of the settlement statement window: the statement text, the account and window title,
    /// the date asked for and the "downloading / no statement" notice with its Reload button.
    /// </summary>
    public class SettlementData : INotifyPropertyChanged
    {
        private string message = "";
        private string brokerAccount = "";
        private string winTitle = "";
        private string selectDateString = "";
        private string infoString = "";
        private Visibility infoVisibility = Visibility.Collapsed;
        private Visibility reloadVisibility = Visibility.Hidden;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The date of the statement last shown.</summary>
        public string DateString { get; set; }

        public string Message { get { return message; } set { message = value; Changed("Message"); } }

        public string BrokerAccount { get { return brokerAccount; } set { brokerAccount = value; Changed("BrokerAccount"); } }

        public string WinTitle { get { return winTitle; } set { winTitle = value; Changed("WinTitle"); } }

        public string SelectDateString { get { return selectDateString; } set { selectDateString = value; Changed("SelectDateString"); } }

        public string InfoString { get { return infoString; } set { infoString = value; Changed("InfoString"); } }

        public Visibility InfoVisibility { get { return infoVisibility; } set { infoVisibility = value; Changed("InfoVisibility"); } }

        public Visibility ReloadVisibility { get { return reloadVisibility; } set { reloadVisibility = value; Changed("ReloadVisibility"); } }

        private void Changed(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
