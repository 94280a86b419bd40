/*
 * Two enums: the direction of a data operation, and the modes a PST export can run in.
 */
namespace PrinoVex.Forensic.Common
{
    public enum DataOperationType
    {
        Import,
        Export
    }

    public enum PSTExportMode
    {
        Normal,
        Speedup,
        OUTLOOK
    }
}
