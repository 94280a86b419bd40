/*
 * Reads email files under the provider's root folder into EmailItem objects and lists items and
 * folders through ItemIterator and FolderIterator, both of which receive this provider. A single
 * read loads the file into a Chilkat Email, either directly from EML or by converting through an
 * Aspose MailMessage to MIME text first, and then builds the item from that Email. Writes pass
 * through the base WriteFile, with PrepareEmailItem building the returned item, and folder writes
 * go to the base class. Each public member that does work wraps any failure in a ProviderException
 * with ErrorCode.ProviderUnknown.
 */
using Aspose.Email;
using Chilkat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using PrinoVex.Web.Common;
using System.IO;

namespace PrinoVex.Web.FileSystem
{
    public class EmailProvider : FileSystemBaseProvider<EmailItem>, IEmailProvider<EmailItem>, IProviderAuthenticator
    {
        #region Variables
        protected readonly bool IsFolderIterator;
        /// <summary>
        /// Instance state that each single-item Read replaces with a new Email, so it holds only
        /// the most recently read message.
        /// </summary>
        private Email Email;
        private string Seen = "";
        /// <summary>
        /// MIME text of the last message read in Aspose mode; Mime-mode reads leave it unchanged.
        /// </summary>
        private string mime = "";
        #endregion

        #region Public Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            EmailItem EmailItem = null;
            string Full_path = ProviderSelect.ItemID.ToString();
            string FolderPath = RootPath;
            // The item name is the text after the last '/', so a path containing only '\'
            // separators yields the whole path.
            string strItemName = Full_path.Split('/').Last();
            // Removes RootPath and one separator before taking the parent, e.g. root "/data" and
            // path "/data/inbox/a.eml" give "inbox/a.eml", whose parent becomes the ParentItemID.
            string parentItemID = FileSystemHelper.GetParent(Full_path.Substring(Path.Combine(FolderPath).Length + 1));
            DateTime ItemDateTime = default(DateTime);
            MemoryStream stream = new MemoryStream();
            try
            {
                // This check is inside the try, so the UnauthorizedAccessException reaches callers
                // wrapped in a ProviderException.
                if (!FileSystemHelper.IsUnderRoot(FolderPath, Full_path))
                    throw new UnauthorizedAccessException("Item is outside the root folder");
                Email = new Email();
                switch (base.ProviderResourceContext.ExportMode)
                {
                    case ExportMode.Mime:
                        Email.LoadEml(Full_path);
                        // Trim removes double quotes only at the ends of the To value, so quotes
                        // inside it stay.
                        if (Email.GetHeaderField("To") != null && Email.GetHeaderField("To").Contains('\"'))
                        { 
                            string s = Email.GetHeaderField("To").Trim('\"');
                            Email.AddHeaderField("To", s);
                        }
                        break;
                    // Aspose mode serializes the message to EML in memory and reloads that text
                    // into the Chilkat Email, so both modes end with the same kind of object.
                    case ExportMode.Aspose:
                        MailMessage msg = MailMessage.Load(Full_path);
                        msg.Save(stream, SaveOptions.DefaultEml);
                        byte[] bytes = stream.ToArray();
                        mime = Encoding.UTF8.GetString(bytes);
                        Email.SetFromMimeText(mime);
                        break;
                }
                // The Date header is normalised by the helper and then parsed with the current
                // culture; a missing or unparsable date fails the whole read.
                ItemDateTime = DateTime.Parse(FileSystemHelper.GetDateTime(Email.GetHeaderField("Date")));
                // Raw is the MIME regenerated from the loaded Email rather than the file bytes,
                // and IsRead is set to true for every item.
                EmailItem = new EmailItem(UserEmailID, Email)
                {
                    ParentItemID = parentItemID,
                    ItemName = strItemName,
                    Raw = Email.GetMime(),
                    IsRead = true,
                    ItemID = Full_path,
                    ItemDateTime = ItemDateTime,
                    SizeEstimate = Email.Size
                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error reading email", new Error(ErrorCode.ProviderUnknown, ex));
            }

            return EmailItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<EmailItem> Initialize()
        {
            WorkLoadType = WorkLoadType.Email;
            base.Initialize();
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            try
            {
                // The iterator receives this provider and is initialised with the query before it
                // is returned, so query errors surface here.
                var iterator = new ItemIterator(this);
                iterator.Initialize(ProviderQuery);
                return iterator;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error reading email iterator", new Error(ErrorCode.ProviderUnknown, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Dictionary<string, EmailItem> Write(List<EmailItem> Items)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ProviderItem PrepareEmailItem(ProviderItem SourceItem, FilesystemFile DestinationFileObj, dynamic Object)
        {
            // Callback for WriteFile that builds the returned item from the destination file's ID,
            // Name and ParentID.
            var EmailItem = new EmailItem(UserEmailID, DestinationFileObj);
            EmailItem.ItemID = DestinationFileObj.ID.ToString();
            EmailItem.ItemName = DestinationFileObj.Name;
            EmailItem.ParentItemID = DestinationFileObj.ParentID.ToString();
            return EmailItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Write(EmailItem Item)
        {
            try {
                // Item.Item is the payload written under Item.ItemName, and PrepareEmailItem
                // builds the item that is returned.
                return WriteFile(Item, Item.ItemName, Item.Item, PrepareEmailItem);
            } 
            catch (Exception ex)
            {
                throw new ProviderException("Error wrirting email", new Error(ErrorCode.ProviderUnknown, ex));
            }  
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return Folder iterator
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            try
            {
                FolderIterator iterator = new FolderIterator(this);
                iterator.Initialize(ProviderQuery);
                return iterator;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting email folder iterator", new Error(ErrorCode.ProviderUnknown, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            try
            {
                return base.WriteFolder(Item);
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing email folder", new Error(ErrorCode.ProviderUnknown, ex));
            }
        }
        #endregion
    }
}
