/*
 * Picks whether a shared import/export window runs in import or export mode.
 */
namespace TickDownloader
{
    public enum ImportExportWindowType
    {
        Import,
        Export
    }
}
