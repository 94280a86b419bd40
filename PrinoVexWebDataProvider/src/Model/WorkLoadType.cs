/*
 * Numbers each kind of workload item, from 1 through 33: mail, calendar, contacts, tasks,
 * categories, group and team members, channels and their messages and files, sites with libraries,
 * lists and pages, drives, and mailbox archives.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrinoVex.Web.DataProvider.Model
{
    [System.Flags]
    public enum WorkLoadType
    {
        /// <summary>
        /// Numbering starts at 1, so default(WorkLoadType), which is 0, matches no member.
        /// </summary>
        Document = 1,
        Email = 2,
        Calendar = 3,
        Contact = 4,
        Category = 5,
        Task = 6,
        GroupMember = 7,
        TeamMember = 8,
        TeamChannel = 9,
        User = 10,
        Group = 11,
        Team = 12,
        TeamChannelMessage = 13,
        TeamChannelFile = 14,
        Site = 15,
        SiteDocumentLibrary = 16,
        SiteDocumentLibraryFile = 17,
        SiteGenericList = 18,
        SiteGenericListItem = 19, 
        // Named as the execution service and handler name them; no member above means these.
        Gmail = 20,
        Office365Email = 21,
        Drive = 22,
        OneDrive = 23,
        OneDriveForBusiness = 24,
        MyFilesDocument = 25,
        AssosiatedVideosForSites = 26,
        SitesPages = 27,
        SubSites = 28,
        MailboxPersonalArchive = 29,
        Cases = 30,
        DestinationUserMailBoxMigration = 31,
        DestinationSiteContentMigration = 32,
        DestinationGroupSettingMigration = 33,
    }
}
