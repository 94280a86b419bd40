/*
 * Prepares mail-container items for indexing: it stamps each item with case, evidence, custodian
 * and source, gets folder and item IDs from derived classes, normalizes the folder path, hashes
 * the item, builds recipient and domain lists for reports, and unpacks attachments. PreprocessItem
 * is the entry point and fixes the order of these steps. Attachments that are .msg or .eml files,
 * or embedded mail or appointment objects, become separate index items. Those items are
 * preprocessed through MailItemPreprocessor or CalendarItemPreprocessor, which recurses into their
 * own attachments, and are inserted into the indexer repository; other attachments stay on the
 * parent's NAttachments.
 */
using AutoMapper;
using TORTEZA.MailExaminerCommon;
using TORTEZA.MessagingHelper;
using TORTEZA.SysMessagingItems;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.ForensicsFramework.Attachments;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Indexer.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PrinoVex.Forensic.ForensicsFramework.Preprocessors
{
	/// <summary>
	/// TIndexItem is the item being indexed; TSysMessagingItem is the type it is mapped to for
	/// property-based hashing.
	/// </summary>
	public abstract class MailContainerPreprocessor<TIndexItem, TSysMessagingItem>
		where TIndexItem : ContainerItemsBase
		where TSysMessagingItem : GenericMessageItem
	{
		/// <summary>
		/// Gets Evidence for giving <see cref="ContainerItemsBase"/>
		/// </summary>
		protected Evidence Evidence { get; private set; }
		/// <summary>
		/// Gets Case ID for giving <see cref="ContainerItemsBase"/>
		/// </summary>
		protected long CaseID { get; private set; }
		protected IAttachmentWriter AttachmentWriter { get; private set; }
		protected IIndexerRepository IndexerRepository { get; private set; }
		/// <summary>
		/// Property names handed to the MailManipulator hash methods when hashes are computed from
		/// the item rather than from the source file.
		/// </summary>
		readonly List<string> ItemPropertiesForHashing;

		private IMapper Mapper { get; set; }

		protected MailContainerPreprocessor(long CaseID, Evidence Evidence, IMapper Mapper, IAttachmentWriter AttachmentWriter, IIndexerRepository IndexerRepository, List<string> ItemPropertiesForHashing)
		{
			this.Evidence = Evidence;
			this.CaseID = CaseID;
			this.ItemPropertiesForHashing = ItemPropertiesForHashing;
			this.Mapper = Mapper;
			this.AttachmentWriter = AttachmentWriter;
			this.IndexerRepository = IndexerRepository;
		}

		/// <summary>
		/// Case, evidence and source fields are assigned before GenerateFolderID and GenerateItemID
		/// run, so both generators can read them; the folder ID is produced before the item ID.
		/// </summary>
		public virtual void PreprocessItem(TIndexItem Item)
		{
			MailManipulator mailManipulator = new MailManipulator();

			Item.CaseID = CaseID;
			Item.EvidenceID = Evidence.ID;
			Item.CustodianID = Evidence.Custodian.ID;

			Item.SourceFilePath = Evidence.Path;

			Item.FolderID = GenerateFolderID(Item);
			Item.ID = GenerateItemID(Item);

			SetFolderPath(Item);

			// Hashing maps the item as it is at this point, so the HTMLBody fill-in and attachment
			// handling below do not affect an object-based hash.
			CalculateHash(Item, mailManipulator);

			// The byte form of the HTML body is decoded as UTF-8 only when no string body is
			// present.
			if (String.IsNullOrEmpty(Item.HTMLBody) && Item.ByteArrHtmlBody != null)
				Item.HTMLBody = Encoding.UTF8.GetString(Item.ByteArrHtmlBody);

			SetReportingStatistics(Item);

			// NAttachments is reset on each call because ProcessAttachments and
			// PopulateAttachmentProperties only append to it.
			Item.NAttachments = new List<AttachmentItem>();
			ProcessAttachments(Item);
		}

		protected virtual void SetFolderPath(TIndexItem Item)
		{
			if (!String.IsNullOrEmpty(Item.FolderPath))
				Item.FolderPath = NormalizeFolderPath(Item.FolderPath);
		}

		/// <summary>
		/// Forces the path to begin with the evidence name. With Evidence.Name "Box": "\Box\Inbox"
		/// is unchanged, "/Box/Inbox" becomes "//Box/Inbox", "Box/Inbox" becomes "\Box/Inbox",
		/// "/Inbox" becomes "\Box/Inbox" and "Inbox" becomes "\Box/Inbox". When Name is null or
		/// empty, IndexOf("") returns 0, so the third branch takes every path not matched earlier.
		/// </summary>
		protected virtual string NormalizeFolderPath(string FolderPath)
		{
			string strFolderPath = FolderPath;
			if (strFolderPath.IndexOf(@"\" + Evidence.Name) == 0 && strFolderPath.StartsWith(@"\" + Evidence.Name))
			{
				return strFolderPath;
			}
			else if (strFolderPath.IndexOf(@"/" + Evidence.Name) == 0 && strFolderPath.StartsWith(@"/" + Evidence.Name))
			{
				return @"/" + strFolderPath;
			}
			else if (strFolderPath.IndexOf(Evidence.Name ?? "") == 0 && strFolderPath.StartsWith(Evidence.Name ?? ""))
			{
				return @"\" + strFolderPath;
			}
			else if (strFolderPath.IndexOf(@"\") == 0 & !strFolderPath.StartsWith(@"\" + Evidence.Name))
			{
				string restOfFolderPath = strFolderPath.Substring(1);
				return @"\" + Evidence.Name + restOfFolderPath;
			}
			else if (strFolderPath.IndexOf(@"/") == 0 && !strFolderPath.StartsWith(@"/" + Evidence.Name))
			{
				return @"\" + Evidence.Name + strFolderPath;
			}
			else if (strFolderPath.IndexOf(@"\") != 0 && !strFolderPath.StartsWith(@"\" + Evidence.Name))
			{
				return @"\" + Evidence.Name + @"/" + strFolderPath;
			}
			else
				return strFolderPath;
		}

		/// <summary>
		/// Uses one of two modes. In source-file mode it hashes the file at AbsoluteFilePath, sets
		/// only enabled algorithms that the result contains, and leaves every hash untouched if the
		/// result is null or empty. In object mode it hashes the listed properties of the mapped
		/// item and sets disabled algorithms to an empty string.
		/// </summary>
		protected void CalculateHash(TIndexItem Item, MailManipulator MailManipulator)
		{
			var e = Mapper.Map<TIndexItem, TSysMessagingItem>(Item);

			if (Evidence.LoadSettings.HashSetting.CalculateHashOnSourceFile)
			{
				var hash = MailManipulator.GetAllHashOfGivenFile(Item.AbsoluteFilePath);
				if (hash == null || hash.Count == 0) return;
				if (Evidence.LoadSettings.HashSetting.MD5 && hash.ContainsKey(enum_hash.enum_md5)) Item.MD5 = hash[enum_hash.enum_md5];
				if (Evidence.LoadSettings.HashSetting.SHA1 && hash.ContainsKey(enum_hash.enum_sha1)) Item.SHA1 = hash[enum_hash.enum_sha1];
				if (Evidence.LoadSettings.HashSetting.SHA256 && hash.ContainsKey(enum_hash.enum_sha256)) Item.SHA256 = hash[enum_hash.enum_sha256];
			}
			else
			{
				Item.MD5 = Evidence.LoadSettings.HashSetting.MD5 ? MailManipulator.GetMD5ValueOfGivenObject(e, ItemPropertiesForHashing) : String.Empty;
				Item.SHA1 = Evidence.LoadSettings.HashSetting.SHA1 ? MailManipulator.GetSHA1ValueOfGivenObject(e, ItemPropertiesForHashing) : String.Empty;
				Item.SHA256 = Evidence.LoadSettings.HashSetting.SHA256 ? MailManipulator.GetSHA256ValueOfGivenObject(e, ItemPropertiesForHashing) : String.Empty;
			}
		}
		protected virtual void SetReportingStatistics(TIndexItem Item)
		{
			char[] charsToTrim = new char[] { ' ', '\'' };
			var LstTo = Item.To?.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries)?.Select(a => a.Trim(charsToTrim))?.ToList();
			var LstCC = Item.CC?.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries)?.Select(a => a.Trim(charsToTrim))?.ToList();
			var LstBcc = Item.BCC?.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries)?.Select(a => a.Trim(charsToTrim))?.ToList();

			Item.RecipientsFieldForReport = new List<string>();
			if (LstTo != null) Item.RecipientsFieldForReport.AddRange(LstTo);
			if (LstCC != null) Item.RecipientsFieldForReport.AddRange(LstCC);
			if (LstBcc != null) Item.RecipientsFieldForReport.AddRange(LstBcc);

			// The index is -1 when there is no sender or no '@', which gives an empty sender
			// domain; that empty value is still added as the first entry of DomainFieldForReport.
			int index = !String.IsNullOrEmpty(Item.SenderEmailAddress) ? Item.SenderEmailAddress.IndexOf("@") : -1;

			Item.DomainSenderFieldForReport = index >= 0 ? Item.SenderEmailAddress.Substring(index + 1) : string.Empty;
			Item.DomainFieldForReport = new List<string>() { Item.DomainSenderFieldForReport };

			if (Item.RecipientsFieldForReport != null)
			{
				Item.DomainRecipientsFieldForReport = new List<string>();
				foreach (string strEmail in Item.RecipientsFieldForReport)
				{
					if (!String.IsNullOrEmpty(strEmail))
					{
						index = strEmail.IndexOf("@");
						// A recipient without '@' adds an empty domain, so domains keep their
						// position against recipients, except where empty recipient strings were
						// skipped.
						Item.DomainRecipientsFieldForReport.Add(index >= 0 ? strEmail.Substring(index + 1) : string.Empty);
					}
				}
				Item.DomainFieldForReport.AddRange(Item.DomainRecipientsFieldForReport);
			}
		}

		/// <summary>
		/// Attachments with neither content bytes nor an embedded object, and embedded objects of
		/// any other type, are not added to NAttachments. The counter advances only for unnamed
		/// attachments, giving EmbeddedAttachment_1, EmbeddedAttachment_2 and so on.
		/// </summary>
		protected virtual void ProcessAttachments(TIndexItem Item)
		{
			int iAttachmentCounter = 1;
			if (Item.Attachments?.Count > 0)
			{
				Item.IsAttach = true;
				Item.AttachmentCount = Item.Attachments.Count;
				foreach (TORTEZA.SysMessagingItems.Attachment calAttachment in Item.Attachments)
				{
					AttachmentItem attachmentItem = Mapper.Map<TORTEZA.SysMessagingItems.Attachment, AttachmentItem>(calAttachment);
					attachmentItem.ID = Guid.NewGuid().ToString();
					if (String.IsNullOrEmpty(attachmentItem.FileName)) attachmentItem.FileName = String.Format("EmbeddedAttachment_{0}", iAttachmentCounter++);
					if (attachmentItem.AsArray != null && attachmentItem.AsArray.Length != 0)
					{
						// The file on disk is named with a GUID plus the extension as mapped; the
						// extension fallback below has not run yet, so this name can have no
						// extension.
						attachmentItem.PathOnDisk = AttachmentWriter.Write(String.Format("{0}{1}", Guid.NewGuid(), attachmentItem.Extension), attachmentItem.AsArray, false);
						GetFileMetaDataPropertiesOfAttachment(attachmentItem.PathOnDisk, attachmentItem);
						if (Evidence.LoadSettings.GeneralSetting.UploadAttachmentsWhenScanning)
						{
							// With upload enabled, the content travels as base64 in Data and the
							// temporary file is removed. A failed delete is ignored and PathOnDisk
							// keeps the path.
							attachmentItem.Data = Convert.ToBase64String(attachmentItem.AsArray);
							try
							{
								System.IO.File.Delete(attachmentItem.PathOnDisk);
								attachmentItem.PathOnDisk = string.Empty;
							}
							catch (Exception) { }
						}
						if (String.IsNullOrEmpty(attachmentItem.Extension))
						{
							if (!String.IsNullOrEmpty(attachmentItem.FileNameLong))
								attachmentItem.Extension = Path.GetExtension(attachmentItem.FileNameLong);
							else if (!String.IsNullOrEmpty(attachmentItem.FileName))
								attachmentItem.Extension = Path.GetExtension(attachmentItem.FileName);
						}
						// A file name that equals the extension carries no real name, so it is
						// cleared.
						if (attachmentItem.Extension != null && attachmentItem.Extension.Equals(attachmentItem.FileName)) attachmentItem.FileName = string.Empty;
						// The match is exact and case-sensitive. The bytes are read as UTF-8 MIME
						// text and parsed into a Mail, which becomes its own indexed message.
						if (attachmentItem.Extension == ".msg" || attachmentItem.Extension == ".eml")
						{
							string MIMEbodyString = Encoding.UTF8.GetString(attachmentItem.AsArray);
							MailManipulator mailManipulator = new MailManipulator();
							Mail mail = mailManipulator.GenerateMailFromMIME(MIMEbodyString, Path.GetDirectoryName(Evidence.Path), Helper.GetAppTempFolderPath());

							MailItem EmbeddedMessage = Mapper.Map<Mail, MailItem>(mail);

							// The child message's ID is the attachment ID, which links the
							// attachment entry to the inserted message; a new folder GUID is
							// stored on both.
							EmbeddedMessage.m_objMailID = new MailID { m_strMailID = attachmentItem.ID, m_objFolderID = new FolderID() { m_strFolderID = Guid.NewGuid().ToString() } };

							attachmentItem.MailFolderID = EmbeddedMessage.m_objMailID.m_objFolderID.m_strFolderID;

							PopulateAttachmentProperties(EmbeddedMessage, Item, attachmentItem);

							MailItemPreprocessor mailItemPreprocessor = new MailItemPreprocessor(CaseID, Evidence, Mapper, AttachmentWriter, IndexerRepository);
							mailItemPreprocessor.PreprocessItem(EmbeddedMessage);

							IndexerRepository.EmailRepo.Insert(EmbeddedMessage);
						}
						else
							Item.NAttachments.Add(attachmentItem);
					}
					else if (attachmentItem.IsEmbeded)
					{
						// The check compares exact types, so subclasses of Mail or AppointmentItem
						// match neither branch.
						if (attachmentItem.EmbeddedMessage.GetType() == typeof(Mail))
						{
							Mail mailEmbedded = (Mail)attachmentItem.EmbeddedMessage;

							MailItem EmbeddedMailItem = Mapper.Map<Mail, MailItem>(mailEmbedded);

							EmbeddedMailItem.m_objMailID = new MailID { m_strMailID = attachmentItem.ID, m_objFolderID = new FolderID() { m_strFolderID = Guid.NewGuid().ToString() } };

							attachmentItem.MailFolderID = EmbeddedMailItem.m_objMailID.m_objFolderID.m_strFolderID;

							PopulateAttachmentProperties(EmbeddedMailItem, Item, attachmentItem);

							MailItemPreprocessor mailItemPreprocessor = new MailItemPreprocessor(CaseID, Evidence, Mapper, AttachmentWriter, IndexerRepository);
							mailItemPreprocessor.PreprocessItem(EmbeddedMailItem);

							IndexerRepository.EmailRepo.Insert(EmbeddedMailItem);
						}
						else if (attachmentItem.EmbeddedMessage.GetType() == typeof(AppointmentItem))
						{
							AppointmentItem appointmentEmbedded = (AppointmentItem)attachmentItem.EmbeddedMessage;

							CalendarItem EmbeddedCalendarItem = Mapper.Map<AppointmentItem, CalendarItem>(appointmentEmbedded);

							EmbeddedCalendarItem.Appointment_ID = new AppointmentID { m_strGenericID = attachmentItem.ID, m_objFolderID = new FolderID() { m_strFolderID = Guid.NewGuid().ToString() } };

							attachmentItem.MailFolderID = EmbeddedCalendarItem.Appointment_ID.m_objFolderID.m_strFolderID;

							PopulateAttachmentProperties(EmbeddedCalendarItem, Item, attachmentItem);

							CalendarItemPreprocessor calendarItemPreprocessor = new CalendarItemPreprocessor(CaseID, Evidence, Mapper, AttachmentWriter, IndexerRepository);
							calendarItemPreprocessor.PreprocessItem(EmbeddedCalendarItem);

							IndexerRepository.CalendarRepo.Insert(EmbeddedCalendarItem);
						}
					}
				}
			}
			// The raw attachments are cleared once converted; NAttachments holds the results.
			if (Item.Attachments != null) Item.Attachments.Clear();
		}

		/// <summary>
		/// Runs before the child is preprocessed, so the child's SetFolderPath then normalizes the
		/// "parentPath/parentID" value. The entry kept on the parent drops Data and
		/// EmbeddedMessage, because the content now lives in the separately inserted child item.
		/// </summary>
		private void PopulateAttachmentProperties<TExchangItem>(TExchangItem item, TIndexItem Item, AttachmentItem attachmentItem)
			where TExchangItem : ContainerItemsBase
		{
			item.FolderPath = Item.FolderPath + @"/" + Item.ID;
			attachmentItem.Data = null;
			attachmentItem.EmbeddedMessage = null;

			item.IsEmbedded = true;
			Item.NAttachments.Add(attachmentItem);
		}

		/// <summary>
		/// Metadata is read from the written file, then its dates and size are overwritten with the
		/// attachment's own values; LastAccessTimeDate takes the modification time. A null reader
		/// result leaves these values unset.
		/// </summary>
		private void GetFileMetaDataPropertiesOfAttachment(string PathOnDisk, AttachmentItem attachmentItem)
		{
			var objMeta = new MetaDataReader();
			attachmentItem.FileMetaDataProperties = objMeta.ReadAttachmentMetaData(PathOnDisk);

			if (attachmentItem.FileMetaDataProperties != null)
			{
				attachmentItem.FileMetaDataProperties.CreationDate = attachmentItem.CreationTime;
				attachmentItem.FileMetaDataProperties.LastModifiedDate = attachmentItem.LastModificationTime;
				attachmentItem.FileMetaDataProperties.LastAccessTimeDate = attachmentItem.LastModificationTime;
				attachmentItem.FileMetaDataProperties.Size = attachmentItem.FileSize;
			}
		}

		/// <summary>
		/// Derived classes supply both IDs; PreprocessItem assigns them to FolderID and ID.
		/// </summary>
		protected abstract string GenerateFolderID(TIndexItem Item);
		protected abstract string GenerateItemID(TIndexItem Item);
	}
}
