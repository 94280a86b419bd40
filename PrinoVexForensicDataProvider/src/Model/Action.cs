namespace PrinoVex.Forensic.DataProvider.Model
{
    //Enum for Audit Log Actions
    public enum Action
    {
        /// <summary>
        /// Members take implicit values from their order, so inserting one in the middle renumbers
        /// every later member.
        /// </summary>
        Scan,
        Export,
        Search,
        Tag,
        Bookmark,
        Report,
        Markasprivilege,
        General
    }
}
