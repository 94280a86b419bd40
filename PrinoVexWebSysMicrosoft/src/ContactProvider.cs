using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Linq;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// A user's contact folders and contacts through Graph; items carry Graph Contacts and the
    /// contact's photo. "ROOT" is the default folder, "Contacts".
    /// </summary>
    public class ContactProvider : MicrosoftBaseProvider<ContactItem>, IContactProvider<ContactItem>
    {
        public const string DefaultFolderName = "Contacts";

        /// <summary>
        /// The contact with its photo.
        /// </summary>
        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            return Invoke(Client =>
            {
                ContactItem Item = ToContactItem(Client.GetContact(UserEmailID, ProviderSelect.ItemID));
                Item.Photobytes = Client.GetContactPhoto(UserEmailID, Item.ItemID);
                return Item;
            }, "Error reading contact");
        }

        /// <summary>
        /// The contacts of the folder ParentID, without photos.
        /// </summary>
        public override IPageIterator<ContactItem> Read(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<Contact> Page = Invoke(Client => Client.ListContacts(UserEmailID, FolderID(Client, ProviderQuery.ParentID), Top, SkipToken), "Error getting contact page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(Contact =>
                {
                    ContactItem Item = ToContactItem(Contact);
                    Item.IsPartialData = true;
                    return Item;
                }).ToList();
            });
        }

        /// <summary>
        /// Makes the contact in the folder ParentItemID, with the item's photo.
        /// </summary>
        public override ContactItem Write(ContactItem Item)
        {
            Contact Contact = Item.Item as Contact ?? throw new ProviderException("Error writing contact", new Error(ErrorCode.ExceptionOccured, new InvalidArguementException("The item holds no Graph contact")));
            return Invoke(Client =>
            {
                ContactItem Written = ToContactItem(Client.CreateContact(UserEmailID, FolderID(Client, Item.ParentItemID), Contact));
                if (Item.Photobytes?.Length > 0)
                {
                    Client.SetContactPhoto(UserEmailID, Written.ItemID, Item.Photobytes);
                    Written.Photobytes = Item.Photobytes;
                }
                return Written;
            }, "Error writing contact");
        }

        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToFolderItem(Client.GetContactFolder(UserEmailID, FolderID(Client, ProviderSelect.ItemID))), "Error reading contact folder");
        }

        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, () => Invoke(Client => Client.ListContactFolders(UserEmailID).Select(ToFolderItem).ToList(), "Error getting contact folder page data"));
        }

        /// <summary>
        /// Makes the folder ItemName; one of that name already there is taken.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            string Name = Item.ItemName ?? (Item.Item as ContactFolder)?.DisplayName;
            ContactFolder Folder;
            try
            {
                Folder = Invoke(Client => Client.CreateContactFolder(UserEmailID, new ContactFolder { DisplayName = Name }), "Error writing contact folder");
            }
            catch (ProviderException ex) when (IsConflict(ex))
            {
                Folder = Invoke(Client => Client.ListContactFolders(UserEmailID).First(f => string.Equals(f.DisplayName, Name, StringComparison.OrdinalIgnoreCase)), "Error writing contact folder");
            }
            FolderItem Written = ToFolderItem(Folder);
            Written.Path = Item.Path;
            return Written;
        }

        /// <summary>
        /// "ROOT" (or none) is the default folder, made when missing.
        /// </summary>
        private string FolderID(GraphServiceClient Client, string ID)
        {
            if (!string.IsNullOrEmpty(ID) && ID != RootID)
                return ID;
            ContactFolder Default = Client.ListContactFolders(UserEmailID).FirstOrDefault(f => f.DisplayName == DefaultFolderName)
                ?? Client.CreateContactFolder(UserEmailID, new ContactFolder { DisplayName = DefaultFolderName });
            return Default.Id;
        }

        private ContactItem ToContactItem(Contact Contact)
        {
            return new ContactItem(UserEmailID, Contact)
            {
                ItemID = Contact.Id,
                ParentItemID = Contact.ParentFolderId,
                ItemName = Contact.DisplayName ?? string.Join(" ", new[] { Contact.GivenName, Contact.Surname }.Where(n => !string.IsNullOrEmpty(n))),
                ItemDateTime = ToUtc(Contact.LastModifiedDateTime ?? Contact.CreatedDateTime),
            };
        }

        private FolderItem ToFolderItem(ContactFolder Folder)
        {
            return new FolderItem(UserEmailID, Folder)
            {
                ItemID = Folder.Id,
                ItemName = Folder.DisplayName,
                ParentItemID = RootID,
                FolderType = FolderType.Contact,
                Path = "\\" + Folder.DisplayName,
            };
        }
    }
}
