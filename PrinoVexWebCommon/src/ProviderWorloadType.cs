namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Workload a provider progress event belongs to.
    /// </summary>
    public enum ProviderWorloadType
    {
        Email,
        Document,
        Scan,
        Scanning,
        Crawl
    }
}
