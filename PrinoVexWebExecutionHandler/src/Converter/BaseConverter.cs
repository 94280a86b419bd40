/*
 * Base for converters that turn one provider item into another. Every Convert overload returns
 * null unless a subclass overrides it, so each subclass handles only the item kinds it supports.
 * Subclasses map source identities to destination ones through lookups over the user, group and
 * team collections set on the instance, and through the folder list carried by ConverterParam.
 * Sharing hands those same collections to a nested converter, and ConvertThrough chains two
 * conversions.
 */
namespace PrinoVex.Web.ExecutionHandler.Converter {
    using PrinoVex.Web.Common;
    using PrinoVex.Web.DataProvider.Model;
    using PrinoVex.Web.DataProvider.Model.Master;
    using PrinoVex.Web.DataProvider.Model.Resource;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    public abstract class BaseConverter : IProviderItemConveter {
        public OSPlatform CurrentOSPlatform;

        /// <summary>
        /// These are the lookup sources for the GetUser, GetGroup and GetTeam style methods below.
        /// Any of them may stay null, and the lookups then return null instead of searching.
        /// </summary>
        public List<User> UserCollection { get; set; }
        public List<Group> GroupCollection { get; set; }
        public List<Team> TeamCollection { get; set; }



        /// <summary>
        /// Gmail system label names, built in the constructor. Every entry is lowercase, so an
        /// exact-case comparison against this list matches only lowercase names.
        /// </summary>
        protected readonly List<String> GSUITE_SYSTEM_FOLDERS;

        /// <summary>
        /// Default for every Convert overload: null means the item kind is not handled, and a
        /// ConvertThrough chain stops at such a null.
        /// </summary>
        public virtual UserItem Convert(UserItem UserItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual EmailItem Convert(EmailItem EmailItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual FolderItem Convert(FolderItem FolderItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual DocumentItem Convert(DocumentItem DocumentItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual CalendarItem Convert(CalendarItem CalendarItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual ContactItem Convert(ContactItem ContactItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual CategoryItem Convert(CategoryItem CategoryItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual TaskItem Convert(TaskItem TaskItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual GroupItem Convert(GroupItem GroupItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual GroupMemberItem Convert(GroupMemberItem MemberItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual TeamItem Convert(TeamItem GroupItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual TeamMemberItem Convert(TeamMemberItem TeamMemberItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual TeamChannelItem Convert(TeamChannelItem TeamChannelItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual TeamChannelMessagesItem Convert(TeamChannelMessagesItem SourceTeamChannelMessagesItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual SiteListItem Convert(SiteListItem SiteListItem, ConverterParam ConverterParam) {
            return null;
        }

        public virtual SiteListItemItem Convert(SiteListItemItem SiteListItemItem, ConverterParam ConverterParam) {
            return null;
        }


        /// <summary>
        /// Finds the mapped folder with this SourceID within ConverterParam's workload, so the same
        /// source ID under another workload is not matched. It returns null when the folder list is
        /// absent or nothing matches, and the first match wins on duplicates.
        /// </summary>
        public Folder GetFolder(String SourceID, ConverterParam ConverterParam) {
            if (ConverterParam.Folders != null) {
                return ConverterParam.Folders.FirstOrDefault(lbl => lbl.SourceID == SourceID && lbl.WorkLoadType == ConverterParam.WorkLoadType);
            }
            return null;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on SourceEmailID. The first match wins, and null
        /// comes back when the collection is unset or has no match.
        /// </summary>
        public Group GetGroup(String SourceGroupEmail) {
            if (this.GroupCollection != null) {
                return GroupCollection.FirstOrDefault(lbl => lbl.SourceEmailID == SourceGroupEmail);
            }
            return null;
        }

        public User GetUser(String SourceUserEmail) {
            if (UserCollection != null) {
                return UserCollection.FirstOrDefault(lbl => lbl.SourceEmailID == SourceUserEmail);
            }
            return null;
        }

        /// <summary>
        /// Users are tried first and groups only when UseGroupMapping is set. Example: an address
        /// found only among groups gives null with UseGroupMapping false, and the group's
        /// DestinationEmailID with it true. A user match whose DestinationEmailID is null also
        /// falls through to the group lookup.
        /// </summary>
        public String GetMappingResourceEmail(String Source, bool UseGroupMapping) {
            String DestinationEmailID = null;
            DestinationEmailID = GetUser(Source)?.DestinationEmailID;
            if (DestinationEmailID == null && UseGroupMapping) {
                DestinationEmailID = GetGroup(Source)?.DestinationEmailID;
            }
            return DestinationEmailID;
        }
        /// <summary>
        /// Same lookup as GetUser but keyed on SourceInternalID.
        /// </summary>
        public User GetUserByInternalID(String SourceInternalID) {
            if (UserCollection != null) {
                return UserCollection.FirstOrDefault(lbl => lbl.SourceInternalID == SourceInternalID);
            }
            return null;
        }
        public Group GetGroupByInternalID(String SourceInternalID) {
            if (this.GroupCollection != null) {
                return GroupCollection.FirstOrDefault(lbl => lbl.SourceInternalID == SourceInternalID);
            }
            return null;
        }
        public Team GetTeamByInternalID(String SourceInternalID) {
            if (this.TeamCollection != null) {
                return TeamCollection.FirstOrDefault(lbl => lbl.SourceInternalID == SourceInternalID);
            }
            return null;
        }
        /// <summary>
        /// The converter in Field (made at first use) that this one hands items on to, seeing this
        /// one's user, group and team collections.
        /// </summary>
        protected TConverter Sharing<TConverter>(ref TConverter Field) where TConverter : BaseConverter, new() {
            // A new converter is created only while the caller's field is null. Through ref it is
            // stored back, so later calls reuse the same instance.
            Field = Field ?? new TConverter();
            // Reassigned on every call, so the nested converter holds the same list objects and
            // picks up this converter's current collections each time it is fetched.
            Field.UserCollection = UserCollection;
            Field.GroupCollection = GroupCollection;
            Field.TeamCollection = TeamCollection;
            return Field;
        }
        /// <summary>
        /// The item converted by First and its result by Second; the item between keeps the source
        /// parent, as each converter finds the destination parent in the folder map itself. Null
        /// when First gives nothing.
        /// </summary>
        protected static T ConvertThrough<T>(T SourceItem, Func<T, T> First, Func<T, T> Second) where T : ProviderItem {
            T Between = First(SourceItem);
            if (Between == null) {
                return null;
            }
            // Writes onto the object First returned, replacing any parent First set on it.
            Between.ParentItemID = SourceItem.ParentItemID;
            return Second(Between);
        }
        /// <summary>
        /// Runs for every subclass instance, so each converter gets its own platform value and its
        /// own copy of the system folder list.
        /// </summary>
        protected BaseConverter() {
            this.CurrentOSPlatform = Helper.GetCurrentOsPlatform();
            GSUITE_SYSTEM_FOLDERS = new List<string>() {
                "important",
                "chats",
                "chat",
                "spam",
                "all mail",
                "snoozed",
                "starred",
                "scheduled",
                "social",
                "updates",
                "promotions",
                "forums",
                "sent",
                "trash",
                "unread",
                "inbox",
                "category_forums",
                "category_personal",
                "category_promotions",
                "category_social",
                "category_updates",
                "draft",
                "drafts",
                "outbox"
            };
        }
    }
}
