namespace TickDownloader.Properties
{
    /// <summary>
    /// The program's resources: the tray icon, embedded as logo.ico.
    /// </summary>
    internal class Resources
    {
        internal static System.Drawing.Icon logo
        {
            get { return new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("TickDownloader.logo.ico")); }
        }
    }
}
