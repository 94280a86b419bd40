namespace PrinoVex.Web.Common
{
    /// <summary>
    /// How an export or import writes its items.
    /// </summary>
    public enum ExportMode
    {
        Direct,
        PST,
        EML,
        Eml,
        MBOX,
        HTML,
        Json,
        Mime,
        Gmail,
        GoogleWorkSpace,
        EWS,
        WindowsLiveHorizon,
        SingleFile,
        SingleRead,
        ContainerForLargeItem,
        Aspose
    }
}
