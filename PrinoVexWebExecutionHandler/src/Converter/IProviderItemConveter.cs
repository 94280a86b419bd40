/*
 * Declares a contract for converting provider items: each Convert overload takes one item type
 * plus a ConverterParam and returns an item of that same type, and ConvertEMLMime is the one
 * exception, returning a document for an email. Implementations also expose settable user, group
 * and team lists, along with lookup methods that resolve folders, users, groups, teams and mapped
 * email addresses from source identifiers or emails. Callers pass a ConverterParam with each
 * conversion and with the folder lookup.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using System;
using System.Collections.Generic;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public interface IProviderItemConveter
    {
        // for user
        UserItem Convert(UserItem EmailItem, ConverterParam ConverterParam);

        // for email

        EmailItem Convert(EmailItem EmailItem, ConverterParam ConverterParam);

        // for folder
        FolderItem Convert(FolderItem FolderItem, ConverterParam ConverterParam);

        // for docuemtn
        DocumentItem Convert(DocumentItem DocumentItem, ConverterParam ConverterParam);

        // for Calendar
        CalendarItem Convert(CalendarItem DocumentItem, ConverterParam ConverterParam);

        // for contact
        ContactItem Convert(ContactItem ContactItem, ConverterParam ConverterParam);

        // for Category
        CategoryItem Convert(CategoryItem CategoryItem, ConverterParam ConverterParam);

        // for task
        TaskItem Convert(TaskItem TaskItem, ConverterParam ConverterParam);
        /// <summary>
        /// Takes the source email but returns a DocumentItem, so callers get back a different item
        /// type than the one they passed in.
        /// </summary>
        DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam ConverterParam);

        /// <summary>
        /// Both lists have setters, so a caller can assign or replace the user and group data an
        /// implementation holds.
        /// </summary>
        List<User> UserCollection { get; set; }
        List<Group> GroupCollection { get; set; }

        // for groups
        GroupItem Convert(GroupItem GroupItem, ConverterParam ConverterParam);

        // for group members
        GroupMemberItem Convert(GroupMemberItem GroupMemberItem, ConverterParam ConverterParam);

        // for teams
        TeamItem Convert(TeamItem GroupItem, ConverterParam ConverterParam);

        // for teams member
        TeamMemberItem Convert(TeamMemberItem TeamMemberItem, ConverterParam ConverterParam);

        // for teams channel
        TeamChannelItem Convert(TeamChannelItem TeamChannelItem, ConverterParam ConverterParam);

        // for team channel message
        TeamChannelMessagesItem Convert(TeamChannelMessagesItem TeamChannelMessageItem, ConverterParam ConverterParam);

        List<Team> TeamCollection { get; set; }

        // for sitelist
        SiteListItem Convert(SiteListItem SiteListItem, ConverterParam ConverterParam);

        // for sitelist items
        SiteListItemItem Convert(SiteListItemItem SiteListItemItem, ConverterParam ConverterParam);
        
        /// <summary>
        /// This is the only lookup that also takes a ConverterParam; the user, group and team
        /// lookups take just a string.
        /// </summary>
        Folder GetFolder(string SourceID, ConverterParam ConverterParam);
        User GetUser(string SourceUserEmail);
        User GetUserByInternalID(string SourceUserInternalID);

        Group GetGroup(string SourceGroupEmail);

        Group GetGroupByInternalID(string SourceGroupInternalID);

        string GetMappingResourceEmail(string SourceEmail,bool UseGroupMapping);

        Team GetTeamByInternalID(string SourceInternalID);
    }
}
