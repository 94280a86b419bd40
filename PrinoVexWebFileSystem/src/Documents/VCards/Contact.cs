/*
 * Declares enums for vCard address types, contact types and format versions.
 */
namespace PrinoVex.Web.FileSystem.Documents.VCards
{
    public enum AddressType
    {
        HOME, WORK
    }

    public enum ContactType
    {
        HOME, WORK, WORK_FAX, HOME_FAX, CELL, PAGER, PRIMARY
    }

    public enum VCardVersion
    {
        V2_1, V3, V4
    }
}
