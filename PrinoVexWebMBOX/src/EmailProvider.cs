/*
 * Serves email items from mbox files, using repository entries that record each message's mbox
 * file and byte range. ConvertToItem builds lightweight items from repository entries for the
 * iterators, while Read by ID loads the full message. One FileStream stays open across reads and
 * is reopened only when a message lies in a different mbox file.
 */
using System;
using System.IO;
using System.Text;
using Chilkat;
using PrinoVex.Web.Common;
using PrinoVex.Web.MBOX.DataProvider.Model;

namespace PrinoVex.Web.MBOX
{

	public class EmailProvider : MBOXBaseProvider<EmailItem>, IEmailProvider<EmailItem>
	{
		private string ExistingMboxFile;
		private FileStream FileStream;
		private string MimeContent;
		private Chilkat.Email Email;

		/// <summary>
		/// Matches the exact runtime type, so subclasses of either entity type yield null. The as
		/// cast also yields null when TItem does not match, and the iterators skip such items.
		/// </summary>
		public override TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true)
		{
			object value = null;
			if (typeof(FilesystemFolder) == Item.GetType())
			{
				value = ConvertFolderItem(Item);
			}
			else if (typeof(FilesystemFile) == Item.GetType())
			{
				value = new EmailItem(UserEmailID, Item)
				{
					ItemID = Item.SourceID,
					ParentItemID = Item.ParentID,
					SizeEstimate = 0,
					ItemName = Item.Name,
				};
			}
			return (value as TItem);
		}

		public override EmailItem Read(ProviderSelect ProviderSelect)
		{
			EmailItem email = null;
			try
			{
				Email = new Chilkat.Email();
				if (string.IsNullOrEmpty(ProviderSelect.ItemID))
				{
					throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
				}
				// Start and End are byte offsets within the mbox file. For example, Start 1000 and
				// End 1500 give a 500-byte buffer.
				var FinalStart = MBOXRepository.FileRepo.GetBySourceID(ProviderSelect.ItemID).Start;
				long End = MBOXRepository.FileRepo.GetBySourceID(ProviderSelect.ItemID).End;
				var CurrentMboxFile = MBOXRepository.FileRepo.GetBySourceID(ProviderSelect.ItemID).MBOXFile;
				if (CurrentMboxFile != ExistingMboxFile)
				{
					FileStream?.Close();
					FileStream = new FileStream(CurrentMboxFile, FileMode.Open, FileAccess.Read);
					ExistingMboxFile = CurrentMboxFile;
				}
				FileStream.Seek(FinalStart, SeekOrigin.Begin);
				Byte[] bytes = new byte[End - FinalStart];
				// The decode is bounded by n rather than count, because a single Read may return
				// fewer bytes than requested.
				int start = 0, count = (int)(End - FinalStart), n = FileStream.Read(bytes, start, count);
				MimeContent = Encoding.UTF8.GetString(bytes, 0, n);

				Email.SetFromMimeText(MimeContent);
				// Raw holds the MIME as Chilkat re-serializes it, not the exact bytes read from
				// the file.
				MimeContent = Email.GetMime();

				email = new EmailItem(UserEmailID, Email)
				{
					ItemID = ProviderSelect.ItemID,
					ParentItemID = ProviderSelect.ParentID,
					Raw = MimeContent,
					SizeEstimate = Email.Size,
					ItemName = Email.Subject,
					IsRead = false,
					ItemDateTime = DateTime.Parse(Email.EmailDateStr)
				};
				Array.Clear(bytes, 0, n);
			}
			catch (Exception ex)
			{
				// Any failure, including an empty ItemID, is rethrown as a ProviderException with
				// the original exception attached.
				throw new ProviderException("Error reading email", new Error(ErrorCode.PROVIDER_ERROR_READING_ITEM, ex));
			}
			return email;
		}

		public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
		{
			var Iterator = new ItemIterator(this);
			Iterator.Initialize(ProviderQuery);
			return Iterator;
		}

		public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
		{
			var Iterator = new FolderIterator(this);
			Iterator.Initialize(ProviderQuery);
			return Iterator;
		}
	}
}
