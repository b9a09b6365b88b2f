// Stand-in for the history-data engine VeldaDor (the COM class DraleRixData and its event delegates). The engine
// signs in to the data servers, downloads tick and 1-minute data and imports it into the local data store; those
// servers can't be had here, so this stand-in is not the engine: it keeps the classification roots it is given
// and the classification tree of the optional input file StandInClassifications.xml in the program folder,
// signs in to nothing and downloads nothing. A login and each schedule end in the engine's error event, never in
// a finished download or import.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace VeldaDor
{
    public delegate void _IDraleRixDataEvents_OnFinishedDownloadEventHandler(string bstrSymbol);

    public delegate void _IDraleRixDataEvents_OnFinishedImportEventHandler(string bstrSymbol);

    public delegate void _IDraleRixDataEvents_OnDownloadSpeedEventHandler(string bstrSpeed);

    public class DraleRixData
    {
        /// <summary>The optional input file in the program folder, read with the server information.</summary>
        public const string InputFile = "StandInClassifications.xml";

        private string classifications = "";
        private readonly Dictionary<string, string> tree = new Dictionary<string, string>();
        private Timer schedule;

        public event _IDraleRixDataEvents_OnErrorMessageEventHandler OnErrorMessage;

        public event _IDraleRixDataEvents_OnFinishedDownloadEventHandler OnFinishedDownload;

        public event _IDraleRixDataEvents_OnFinishedImportEventHandler OnFinishedImport;

        public event _IDraleRixDataEvents_OnDownloadSpeedEventHandler OnDownloadSpeed;

        /// <summary>Keeps the classification roots ("stock|future|option") and reads the input file's tree, whose
        /// root holds &lt;Classification Key Children/&gt; elements (Children joined by '|'); there is no server to
        /// use the rest.</summary>
        public void SetServerInformation(string ftpServers, int port, string user, string password, string classificationUrl, string classifications)
        {
            this.classifications = classifications ?? "";
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InputFile);
            if (!File.Exists(file)) return;
            foreach (XElement item in XDocument.Load(file).Root.Elements("Classification"))
            {
                tree[(string)item.Attribute("Key") ?? ""] = (string)item.Attribute("Children") ?? "";
            }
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

        /// <summary>The children the input file gives for the key; else, for "root[ENG]", the roots given to
        /// SetServerInformation; else "", since the classification service is not reached.</summary>
        public string GetSymbolClassifications(string key)
        {
            string children;
            return tree.TryGetValue(key ?? "", out children) ? children : key == "root[ENG]" ? classifications : "";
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
