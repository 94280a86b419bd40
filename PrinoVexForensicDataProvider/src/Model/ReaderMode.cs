/*
 * Whether a reader takes a single file (2) or a folder (4).
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum ReaderMode
    {
        File = 2,
        Folder = 4
    }
}
