namespace PrinoVex.Web.ExecutionService
{
    /// <summary>
    /// The code reads some of its strings from an encrypted table that is not part of this source.
    /// They are not recovered here: each reads as empty, and the callers' own defaults stand.
    /// </summary>
    internal static class EncryptedStrings
    {
        internal static string Get(int index) => string.Empty;
    }
}
