namespace PrinoVex.Forensic.IndexerItems
{
    /// <summary>
    /// One folder of an evidence as it is indexed; ParentFolderID links it to the folder above.
    /// </summary>
    public class FolderItem : BaseItem, IFolderItem
    {
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public string ParentFolderID { get; set; }
        public FolderType FolderType { get; set; }
    }
}
