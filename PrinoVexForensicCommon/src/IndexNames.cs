/*
 * Index identifiers, each tagged with a lowercase EnumString giving the index name. Renaming a
 * member leaves that text unchanged, and EntityMetadata maps to the hyphenated entity-metadata.
 */
namespace PrinoVex.Forensic.Common
{
    public enum IndexNames
    {
        [EnumString("mails")]
        Mails,

        [EnumString("calendars")]
        Calendars,

        [EnumString("folders")]
        Folders,

        [EnumString("files")]
        Files,

        [EnumString("calls")]
        Calls,

        [EnumString("sms")]
        SMS,

        [EnumString("chat")]
        Chat,

        [EnumString("entity-metadata")]
        EntityMetadata
    }
}
