// Stand-in for the history-data engine VeldaDor (the COM class DraleRixData and its event delegates). The engine
// signs in to the data servers, downloads tick and 1-minute data and imports it into the local data store; those
// servers can't be had here, so this stand-in is not the engine: it keeps the classification roots it is given,
// signs in to nothing and downloads nothing. A login and each schedule end in the engine's error event, never in
// a finished download or import.
using System.Threading;

namespace VeldaDor
{
    public delegate void _IDraleRixDataEvents_OnFinishedDownloadEventHandler(string bstrSymbol);

    public delegate void _IDraleRixDataEvents_OnFinishedImportEventHandler(string bstrSymbol);

    public delegate void _IDraleRixDataEvents_OnDownloadSpeedEventHandler(string bstrSpeed);

    public class DraleRixData
    {
        private string classifications = "";
        private Timer schedule;

        public event _IDraleRixDataEvents_OnErrorMessageEventHandler OnErrorMessage;

        public event _IDraleRixDataEvents_OnFinishedDownloadEventHandler OnFinishedDownload;

        public event _IDraleRixDataEvents_OnFinishedImportEventHandler OnFinishedImport;

        public event _IDraleRixDataEvents_OnDownloadSpeedEventHandler OnDownloadSpeed;

        /// <summary>Keeps the classification roots ("stock|future|option"); there is no server to use the rest.</summary>
        public void SetServerInformation(string ftpServers, int port, string user, string password, string classificationUrl, string classifications)
        {
            this.classifications = classifications ?? "";
        }

        /// <summary>There is no data server to sign in to: reports the failed login.</summary>
        public void LoginToSFTP()
        {
            OnErrorMessage?.Invoke(DraleRixDataErrorCode.LOGIN_FAIL);
        }

        /// <summary>How many days of tick and 1-minute data the engine keeps in sync; nothing is synced here.</summary>
        public void SynDays(int tickDays, int tickDaysFuture, int minuteDays, int minuteDaysFuture)
        {
        }

        /// <summary>"root[ENG]" gives the roots given to SetServerInformation; the tree under them comes from the
        /// classification service, which is not reached, so any other key gives "".</summary>
        public string GetSymbolClassifications(string key)
        {
            return key == "root[ENG]" ? classifications : "";
        }

        /// <summary>Starts the download of the key; with no server it fails, reported from the schedule's own
        /// thread a moment after this call returns, as the engine reports.</summary>
        public void StartSchedule(string key)
        {
            lock (this)
            {
                schedule?.Dispose();
                Timer timer = null;
                timer = new Timer(state => Fail(timer), null, Timeout.Infinite, Timeout.Infinite);
                schedule = timer;
                timer.Change(1000, Timeout.Infinite);
            }
        }

        private void Fail(Timer timer)
        {
            lock (this)
            {
                if (schedule != timer)
                {
                    return;
                }
                schedule.Dispose();
                schedule = null;
            }
            OnErrorMessage?.Invoke(DraleRixDataErrorCode.DOWNLOAD_FILE_FAIL);
        }

        public void CloseSchedule()
        {
            lock (this)
            {
                schedule?.Dispose();
                schedule = null;
            }
        }

        public void Close()
        {
            CloseSchedule();
        }
    }
}
