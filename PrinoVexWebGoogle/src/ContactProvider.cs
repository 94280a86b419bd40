using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// The user's Google contacts; the contact groups are the folders, and every contact is in
    /// My Contacts.
    /// </summary>
    public class ContactProvider : GoogleBaseProvider<ContactItem>, IContactProvider<ContactItem>
    {
        private const string SystemGroupPrefix = "System Group: ";

        public PeopleServiceService PeopleServiceObj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<ContactItem> Initialize()
        {
            base.Initialize();
            PeopleServiceObj = new PeopleServiceService(ServiceInitializer);
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                var Request = PeopleServiceObj.People.Get(ProviderSelect.ItemID);
                Request.PersonFields = GoogleConstant.PersonFields;
                return ToContactItem(Request.Execute(), ProviderSelect.ParentID);
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading contact", Ex);
            }
        }

        private ContactItem ToContactItem(Person Person, string GroupID)
        {
            return new ContactItem(UserEmailID, Person)
            {
                ItemID = Person.ResourceName,
                ItemName = Person.Names?.FirstOrDefault()?.DisplayName ?? Person.EmailAddresses?.FirstOrDefault()?.Value,
                ParentItemID = GroupID ?? GoogleConstant.MyContactsGroup
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<ContactItem> Read(ProviderQuery ProviderQuery)
        {
            ContactIterator ContactIterator = new ContactIterator(this);
            ContactIterator.Initialize(ProviderQuery);
            return ContactIterator;
        }

        /// <summary>
        /// Pages through the contacts of a group (ParentID); My Contacts, or no group, gives them all.
        /// </summary>
        public class ContactIterator : BasePageIterator<ContactItem>
        {
            private readonly ContactProvider Context;
            private PeopleResource.ConnectionsResource.ListRequest ListRequestObj;
            private ListConnectionsResponse ConnectionsList;
            private string GroupID;

            public ContactIterator(ContactProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                GroupID = string.IsNullOrEmpty(ProviderQuery.ParentID) ? GoogleConstant.MyContactsGroup : ProviderQuery.ParentID;
                ListRequestObj = Context.PeopleServiceObj.People.Connections.List("people/me");
                ListRequestObj.PersonFields = GoogleConstant.PersonFields;
                ListRequestObj.PageSize = ProviderQuery.PageSize;
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<ContactItem> GetPageData()
            {
                try
                {
                    if (ConnectionsList != null && ConnectionsList.NextPageToken != null)
                    {
                        ListRequestObj.PageToken = ConnectionsList.NextPageToken;
                    }
                    ConnectionsList = ListRequestObj.Execute();
                    return (ConnectionsList.Connections ?? new List<Person>())
                        .Where(Person => GroupID == GoogleConstant.MyContactsGroup
                            || (Person.Memberships ?? new List<Membership>()).Any(m => m.ContactGroupMembership?.ContactGroupResourceName == GroupID))
                        .Select(Person => Context.ToContactItem(Person, GroupID)).ToList();
                }
                catch (Exception Ex)
                {
                    throw Fail("Error getting contact page data", Ex);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return ConnectionsList != null && ConnectionsList.NextPageToken != null;
            }
        }

        /// <summary>
        /// Adds the contact; memberships that name no group are dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Write(ContactItem Item)
        {
            try
            {
                Person Person = (Person)Item.Item;
                Person.Memberships = Person.Memberships?.Where(m => !string.IsNullOrEmpty(m?.ContactGroupMembership?.ContactGroupResourceName)).ToList();
                var Request = PeopleServiceObj.People.CreateContact(Person);
                Request.PersonFields = GoogleConstant.PersonFields;
                Person Created = Request.Execute();
                return ToContactItem(Created, Created.Memberships?.FirstOrDefault()?.ContactGroupMembership?.ContactGroupResourceName);
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing contact", Ex);
            }
        }

        private List<ContactGroup> Groups()
        {
            var Groups = new List<ContactGroup>();
            var Request = PeopleServiceObj.ContactGroups.List();
            ListContactGroupsResponse Page;
            do
            {
                Page = Request.Execute();
                Groups.AddRange(Page.ContactGroups ?? new List<ContactGroup>());
                Request.PageToken = Page.NextPageToken;
            }
            while (Page.NextPageToken != null);
            return Groups;
        }

        private FolderItem ToFolderItem(ContactGroup Group)
        {
            return new FolderItem(UserEmailID, Group)
            {
                ItemID = Group.ResourceName,
                ItemName = Group.FormattedName ?? Group.Name,
                Path = Group.FormattedName ?? Group.Name,
                FolderType = FolderType.Contacts,
                IsRootFolder = Group.ResourceName == GoogleConstant.MyContactsGroup
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            try
            {
                ContactGroup Group = Groups().FirstOrDefault(g => g.ResourceName == ProviderSelect.ItemID);
                if (Group == null)
                {
                    throw new InvalidArguementException("No contact group " + ProviderSelect.ItemID);
                }
                return ToFolderItem(Group);
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading contact folder", Ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            ContactGroupIterator GroupIterator = new ContactGroupIterator(this);
            GroupIterator.Initialize(ProviderQuery);
            return GroupIterator;
        }

        /// <summary>
        /// Pages through the contact groups, the system ones first.
        /// </summary>
        public class ContactGroupIterator : BasePageIterator<FolderItem>
        {
            private readonly ContactProvider Context;
            private ContactGroupsResource.ListRequest ListRequestObj;
            private ListContactGroupsResponse GroupsList;

            public ContactGroupIterator(ContactProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                ListRequestObj = Context.PeopleServiceObj.ContactGroups.List();
                ListRequestObj.PageSize = ProviderQuery.PageSize;
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<FolderItem> GetPageData()
            {
                try
                {
                    if (GroupsList != null && GroupsList.NextPageToken != null)
                    {
                        ListRequestObj.PageToken = GroupsList.NextPageToken;
                    }
                    GroupsList = ListRequestObj.Execute();
                    return (GroupsList.ContactGroups ?? new List<ContactGroup>()).Select(Context.ToFolderItem).ToList();
                }
                catch (Exception Ex)
                {
                    throw Fail("Error getting contact folder page data", Ex);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return GroupsList != null && GroupsList.NextPageToken != null;
            }
        }

        /// <summary>
        /// "System Group: X" is the system group shown as X ("My Contacts", "Family", ...); any
        /// other name is the user group of that name, made when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            try
            {
                string Name = ((ContactGroup)Item.Item).Name;
                var Groups = this.Groups();
                ContactGroup Group = Name != null && Name.StartsWith(SystemGroupPrefix)
                    ? Groups.FirstOrDefault(g => g.GroupType == "SYSTEM_CONTACT_GROUP" && string.Equals(g.FormattedName, Name.Substring(SystemGroupPrefix.Length), StringComparison.OrdinalIgnoreCase))
                    : Groups.FirstOrDefault(g => g.GroupType != "SYSTEM_CONTACT_GROUP" && string.Equals(g.Name, Name, StringComparison.OrdinalIgnoreCase));
                if (Group == null)
                {
                    Group = PeopleServiceObj.ContactGroups.Create(new CreateContactGroupRequest { ContactGroup = new ContactGroup { Name = Name } }).Execute();
                }
                FolderItem Written = ToFolderItem(Group);
                Written.ParentItemID = Item.ParentItemID;
                Written.ItemDateTime = Item.ItemDateTime;
                return Written;
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing contact folder", Ex);
            }
        }
    }
}
