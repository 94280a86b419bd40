namespace PrinoVex.Forensic.Indexer
{
    /// <summary>
    /// Constants for the index
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// This is static readonly, not const, so other assemblies read it at run time.
        /// </summary>
        public static readonly string defaultIndex = "MailXaminer";
    }
}
