/*
 * Export variants: folder, word cloud or default, numbered from zero.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum ExportMode
    {
        FolderExport,
        WordCloudExport,
        DefaultExport
    }
}
