/*
 * Tells top-level containers (0) apart from normal folders (1) for folder items.
 */
namespace PrinoVex.Forensic.IndexerItems
{
    public enum FolderType
    {
        TopLevelContainer = 0,
        NormalFolder = 1
    }

   
}
