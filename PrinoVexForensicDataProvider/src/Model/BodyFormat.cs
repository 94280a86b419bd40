namespace PrinoVex.Forensic.DataProvider.Model
{
    /// <summary>
    /// The values of an indexed item's BodyFormat, which says which body is the original.
    /// </summary>
    public static class BodyFormat
    {
        public const int PlainText = 1;
        public const int HTML = 2;
    }
}
