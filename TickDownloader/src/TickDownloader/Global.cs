/*
 * Provides one static log4net logger, named after Global, for shared use.
 */
namespace TickDownloader
{
    class Global
    {
        public static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Global));
    }
}
