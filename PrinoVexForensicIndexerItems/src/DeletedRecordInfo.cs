namespace PrinoVex.Forensic.IndexerItems
{
    /// <summary>
    /// Details of a record recovered from free space; nothing reads its members yet, so it holds
    /// none.
    /// </summary>
    public class DeletedRecordInfo
    {
    }
}
