/*
 * Loads vCard contact files from under the provider's root folder and writes contacts back as
 * files through the base class's WriteFile. Read takes a full file path as ItemID and refuses any
 * path outside RootPath. It adds a missing BEGIN:VCARD or END:VCARD line before parsing the text
 * with Aspose's VCardContact. Listing items and folders is handed to iterators that are built with
 * this provider and given the query. Batch writes and single-folder reads throw
 * NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PrinoVex.Web.Common;
using System.Runtime.CompilerServices;
using PrinoVex.Web.FileSystem;

using Aspose.Email.PersonalInfo.VCard;
using PrinoVex.Web.FileSystem.Documents.VCards;

namespace PrinoVex.Web.FileSystem
{
    public class ContactProvider : FileSystemBaseProvider<ContactItem>, IContactProvider<ContactItem>
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            ContactItem Contact = null;
            StringBuilder strbuilder = null;
            StringBuilder NewContent = null;
            var FileName = ProviderSelect.ItemID.ToString();
            string ItemName = FileName.Split(new char[] { '/' }).Last();

            // The root path and the separator after it are cut off before the parent is taken, so
            // ParentItemID is relative to RootPath while ItemID stays the full path.
            string ParentID = FileSystemHelper.GetParent(FileName.Substring(RootPath.Length + 1));

            try
            {
                // The root check runs before any file access, so a path outside the root is never
                // read; the exception is then wrapped by the catch below.
                if (!FileSystemHelper.IsUnderRoot(RootPath, FileName))
                    throw new UnauthorizedAccessException("Item is outside the root folder");
                NewContent = new StringBuilder();
                string Content = File.ReadAllText(FileName);
                NewContent.Append(Content);
                // A body without the opening line gets "BEGIN:VCARD" and CRLF put in front. For
                // example, "FN:Ann\r\nEND:VCARD" becomes "BEGIN:VCARD\r\nFN:Ann\r\nEND:VCARD".
                if (!Content.StartsWith("BEGIN:VCARD"))
                {
                    strbuilder = new StringBuilder("BEGIN:VCARD");
                    NewContent.Clear();
                    NewContent.Append(strbuilder.ToString() + "\r\n" + Content.ToString());
                }
                
                // A last line of "END:VCARD", with any line ending or none, counts as closed.
                // Otherwise an END line is appended on a line of its own.
                if (Content.TrimEnd().EndsWith("\nEND:VCARD") == false)
                {
                    // This check looks at the built text rather than Content.
                    // "BEGIN:VCARD\r\nFN:Ann" ends in 'n', so CRLF is added first and END:VCARD
                    // lands on its own line.
                    if (NewContent.Length > 0 && NewContent[NewContent.Length - 1] != '\n')
                    {
                        NewContent.Append("\r\n");
                    }
                    NewContent.Append("END:VCARD");
                }
                
                // The repaired text is turned back into UTF-8 bytes so the parser reads the same
                // text that was built here.
                VCardContact vcard = VCardContact.Load(new MemoryStream(Encoding.UTF8.GetBytes(NewContent.ToString())), Encoding.UTF8);
                
                Contact = new ContactItem(UserEmailID, vcard) { ParentItemID = ParentID, ItemName = ItemName, ItemID = FileName };
            }
            catch (Exception ex)
            {
                // Every failure, including the outside-root refusal and parse errors, reaches
                // callers as a ProviderException with ProviderUnknownError.
                throw new ProviderException("Error reading Contact", new Error(ErrorCode.ProviderUnknownError, ex));
            }
            return Contact;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<ContactItem> Initialize()
        {
            // The workload type is set first so it is already in place when base.Initialize runs.
            WorkLoadType = DataProvider.Model.WorkLoadType.Contact;
            base.Initialize();
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<ContactItem> Read(ProviderQuery ProviderQuery)
        {
            try
            {
                ItemIterator ContactItemIterator = new ItemIterator(this);
                ContactItemIterator.Initialize(ProviderQuery);
                return ContactItemIterator;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting conatact iterator", new Error(ErrorCode.ProviderUnknownError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Collections.Generic.Dictionary<string, ContactItem> Write(System.Collections.Generic.List<ContactItem> Items)
        {
            // Contacts can only be written one at a time through Write(ContactItem).
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ProviderItem PrepareContactItem(ProviderItem SourceItem, DataProvider.Model.FilesystemFile DestinationFileObj, object Object)
        {
            // This is the callback WriteFile uses to build the returned item from the stored file
            // record: the record's numeric ID becomes ItemID and its ParentID becomes
            // ParentItemID.
            return new ContactItem(UserEmailID, DestinationFileObj) { ItemID = DestinationFileObj.ID.ToString(), ItemName = DestinationFileObj.Name, ParentItemID = DestinationFileObj.ParentID.ToString() };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Write(ContactItem Item)
        {
            try
            {
                // In ContainerForLargeItem mode the payload is passed on unchanged under its own
                // name. Otherwise it is cast to VCard and stored as its ToString text with ".vcf"
                // added, so "Ann" becomes "Ann.vcf".
                if (this.ProviderResourceContext.ExportMode == ExportMode.ContainerForLargeItem)
                {
                    return WriteFile(Item, Item.ItemName, Item.Item, PrepareContactItem);
                }
                else
                {
                    VCard VCard = (VCard)Item.Item;
                    if (Item != null)
                    {
                        return WriteFile(Item, Item.ItemName + ".vcf",
                            VCard.ToString(), PrepareContactItem);
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing contact", new Error(ErrorCode.ProviderUnknownError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            try
            {
                FolderIterator ContactFolderIterator = new FolderIterator(this);
                ContactFolderIterator.Initialize(ProviderQuery);
                return ContactFolderIterator;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting contact folder iterator", new Error(ErrorCode.ProviderUnknownError, ex));
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            try
            {
                // A null folder returns null without calling the base class.
                if (Item != null)
                {
                    return base.WriteFolder(Item);
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing contact folder", new Error(ErrorCode.ProviderUnknownError, ex));
            }

        }
    }
}
