/*
 * Names the states a download item can take, including waiting, importing and error.
 */
namespace TickDownloader
{
    public enum DownloadItemStatus
    {
        Pause,
        Downloading,
        Waiting,
        Finish,
        Importing,
        Error
    }
}
