/*
 * Manages the PST file a mail provider reads from or writes to, built on Aspose.Email's
 * PersonalStorage and a folder and file repository. Initialize branches on the authentication
 * mode. FileSystem mode loads the active PST record, its size and the split limit. PST mode scans
 * PST files into a restore repository. Writers open the store through CreatePSTfile or
 * LogOnPSTStore and call ValidatePSTSizeBeforeWrite before writing, which can switch to a new
 * numbered file and rebuild the repository's folder tree in it. The open store, the PSTFile record
 * and the size counters are instance state shared by all these methods.
 */
using Aspose.Email.Storage.Pst;
using PrinoVex.Web.Common;
using PrinoVex.Web.FileSystem;
using PrinoVex.Web.PST.DataProvider.Model;
using PrinoVex.Web.PST.DataProvider.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace PrinoVex.Web.PST
{
	public abstract class PSTBaseProvider<T> : BaseProvider<T>, IPSTBaseProvider where T : PrinoVex.Web.Common.ProviderItem
	{
		#region properties
		public const string ROOT_FOLDER_ID = "ROOT";
		private readonly long instanceID;
		public long InstanceID => this.instanceID;
		private ItemType categoryType;

		protected object LockCurrentPST = new object();
		/// <summary>
		/// Size in bytes of the current PST as last read from disk. It is refreshed when a file is
		/// opened or created, and periodically in ValidatePSTSizeBeforeWrite.
		/// </summary>
		public long CurrentpstFileSize;
		/// <summary>
		/// Items counted since the file length was last read. ValidatePSTSizeBeforeWrite only
		/// resets it; nothing in this class increments it.
		/// </summary>
		public long ItemCounter;
		/// <summary>
		/// Split limit in bytes, computed in Initialize from the configured size in gigabytes; for
		/// example, 2 gives 2 × 1024³ = 2,147,483,648.
		/// </summary>
		protected long PSTSplitSize;
		/// <summary>
		/// Repository record of the PST being written. It stays null until Initialize or
		/// CreatePSTfile loads or builds it.
		/// </summary>
		protected PSTFile PSTFile;
		protected string UserDBPath;
		/// <summary>
		/// Cache of repository folders filled by GetExistingPSTFoldersList.
		/// </summary>
		protected List<FilesystemFolder> DestinationFolderList;

		public ItemType CategoryType
		{
			get
			{
				return categoryType;
			}
			protected set
			{
				categoryType = value;
			}
		}

		private string filePath;
		public string FilePath
		{
			get
			{
				return filePath;	
			}
			private set
			{
				filePath = value;
			}
		}

		private PersonalStorage pstStore;
		public PersonalStorage personalStorage
		{
			get
			{
				return pstStore;
			}
			private set
			{
				pstStore = value;
			}
		}
		public string ContextUserEmailID
		{
			get
			{
				return base.UserEmailID;
			}
		}
		public PSTScanner PSTScannerObj;

		private IPSTRepository pstRepository;
		public IPSTRepository PSTRepository
		{
			get
			{
				return pstRepository;
			}
			private set
			{
				pstRepository = value;
			}
		}
		#endregion
		#region Abstract Methods Implementation
		public override bool Close()
		{
			return ClosePSTStore();
		}
		/// <summary>
		/// Close PersonalStorage Reference
		/// </summary>
		/// <returns></returns>
		/// 
		protected bool ClosePSTStore()
		{
			bool result = false;
			// Disposes the store with up to five attempts one second apart. Returns true when it
			// was disposed or none was open, and false if every attempt threw.
			short retry = 5;
			if (personalStorage != null)
			{
				while (retry > 0)
				{
					try
					{
						this.personalStorage.Dispose();
						// Clearing the reference lets later calls treat the store as closed and
						// return true at once.
						personalStorage = null;
						result = true;
						break;
					}
					catch (Exception)
					{
						if (retry <= 0)
						{
							result = false;
							break;
						}
						Thread.Sleep(1000);
					}
					retry--;
				}
			}
			else
			{
				result = true;
			}

			return result;
		}
		/// <summary>
		/// Opens the store. When there is no PSTFile record or its file is missing, PST mode opens
		/// PSTPath and records it as FilePath, while other modes go through CreatePSTfile.
		/// Otherwise it reopens FilePath; PSTPath is not used in that branch.
		/// </summary>
		protected void LogOnPSTStore(string PSTPath)
		{
			short retry = 5;
			if (personalStorage != null)
			{
				this.ClosePSTStore();
			}
			if (PSTFile == null || !File.Exists(PSTFile.FilePath))
			{
				if (Authenticator.AuthenticationConfig.AuthenticationMode.Equals(Common.AuthenticationMode.PST))
				{
					personalStorage = PersonalStorage.FromFile(PSTPath);
					if (personalStorage != null)
					{
						FilePath = PSTPath;
						return;
					}
				}
				else
				{
					CreatePSTfile();
				}
            }
			else
			{
				// Up to five attempts one second apart; the exception from the fifth failed
				// attempt is rethrown instead of being swallowed.
				while (retry > 0)
				{
					try
					{
						personalStorage = Aspose.Email.Storage.Pst.PersonalStorage.FromFile(FilePath, true);
						if (personalStorage != null)
						{
							break;
						}
					}
					catch (Exception ex)
					{
						if (retry <= 1)
						{
							throw ex;
						}
					}
					Thread.Sleep(1000);
					retry -= 1;
				}
			}
		}
		#endregion

		#region Common Methods

		
		/// <summary>
		/// If PST File Got Crossed the Limitation Set by User , then Create new File
		/// validate the size of PST file 
		/// </summary>
		/// <param name="ItemSize"></param>
		protected void ValidatePSTSizeBeforeWrite(long ItemSize)
		{
			// The real file length is reread only once more than 50 items are counted. Between
			// rereads, the check uses CurrentpstFileSize as last read.
			if (ItemCounter > 50)
			{
				CurrentpstFileSize = new FileInfo(FilePath).Length;
				ItemCounter = 0;
			}
			// Example with a 1 GB limit of 1,073,741,824: a current size of 1,073,000,000 plus an
			// 800,000-byte item gives 1,073,800,000, which meets the limit, so a new file is
			// started.
			if (CurrentpstFileSize + ItemSize >= PSTSplitSize)
			{
				string pstPath = GetNewPSTFilePath();
				// The old record is marked inactive and saved before the new one is assigned.
				// CreatePSTfile then works from the new PSTFile as set here and does not fall back
				// to GetActiveFile.
				PSTFile.IsActive = false;
				PSTRepository.PSTFileRepo.Update(PSTFile);
				PSTFile = new PSTFile() { User = new User() { SourceEmailID = Authenticator.AuthenticationConfig.UserID }, FilePath = pstPath, IsActive = true };

				// Replication runs whenever CreatePSTfile returns true, which happens both when it
				// reopens an existing file and when it creates one.
				if (CreatePSTfile())
				{
					ReplicateFoldesInNewPST();
				}
			}
		}
		/// <summary>
		/// Create new PST File 
		/// At Source Backup Time , when any orphan item is heading , at that time this method is called to 
		/// expand the PST Size Limit for this Method 
		/// </summary>
		/// <returns></returns>
		/// <exception cref="ProviderException"></exception>
		protected bool CreatePSTfile()
		{
			string DirectoryName = null;
			bool newFile = false;
			try
			{
				// Releases any handle on the previous file before another store is opened.
				ClosePSTStore();
				if (PSTFile == null)
				{
					// Reuses the repository's active file record, and only builds a default one
					// when none exists.
					PSTFile = PSTRepository.PSTFileRepo.GetActiveFile();
				}
				if (PSTFile == null)
				{
					// The default location is FolderPath/UserID/UserID.pst.
					this.PSTFile = new PSTFile()
					{
						User = new User() { SourceEmailID = Authenticator.AuthenticationConfig.UserID },
						FilePath = Path.Combine(Authenticator.AuthenticationConfig.FileSystem.FolderPath, Authenticator.AuthenticationConfig.UserID, Authenticator.AuthenticationConfig.UserID + ".pst"),
						IsActive = true
					};
				}
				
				FilePath = PSTFile.FilePath;
				
				
				DirectoryName = new FileInfo(FilePath).DirectoryName;

				//IfDirectory Not Exists Create
				if (!Directory.Exists(DirectoryName))
				{
					Directory.CreateDirectory(DirectoryName);
				}

				//If PST File Already Exists , then take the File handler of Existing File
				if (File.Exists(FilePath))
				{
					// An existing file is reopened and measured. It returns true without seeding
					// folders or inserting a record, and newFile stays false.
					personalStorage = PersonalStorage.FromFile(FilePath, true);
					Authenticator.AuthenticationConfig.FileSystem.FilePath = FilePath;
					CurrentpstFileSize = new FileInfo(FilePath).Length;
					return true;
				}
				personalStorage = PersonalStorage.Create(FilePath, FileFormatVersion.Unicode);
				if (personalStorage != null)
				{
					ItemType CategoryValue = ItemType.Email;
					FolderInfo FolderObject = null;
					newFile = true;
					// A fresh Unicode PST is seeded with standard IPM folders, each mirrored as a
					// repository folder keyed by its display name.
					foreach (var item in System.Enum.GetValues(typeof(StandardIpmFolder)))
					{
						// These standard folders, and the enum value 12, are not created in the
						// new store.
						if ((int)item != 12 &&
						(StandardIpmFolder)item != StandardIpmFolder.Journal &&
						(StandardIpmFolder)item != StandardIpmFolder.Notes &&
						(StandardIpmFolder)item != StandardIpmFolder.Drafts &&
						(StandardIpmFolder)item != StandardIpmFolder.Outbox)
						{
							if ((StandardIpmFolder)item == StandardIpmFolder.Inbox)
							{
								CategoryValue = ItemType.Email;
								// Inbox is fetched with GetPredefinedFolder rather than created.
								FolderObject = personalStorage.GetPredefinedFolder(Aspose.Email.Storage.Pst.StandardIpmFolder.Inbox);
							}
							else if ((StandardIpmFolder)item == StandardIpmFolder.Appointments)
							{
								CategoryValue = ItemType.Calendar;
								FolderObject = personalStorage.CreatePredefinedFolder("Calender", Aspose.Email.Storage.Pst.StandardIpmFolder.Appointments);
							}
							else if ((StandardIpmFolder)item == StandardIpmFolder.SentItems)
							{
								CategoryValue = ItemType.Email;
								FolderObject = personalStorage.CreatePredefinedFolder("Sent Items", Aspose.Email.Storage.Pst.StandardIpmFolder.SentItems);
							}
							else if ((StandardIpmFolder)item == StandardIpmFolder.JunkEmail)
							{
								CategoryValue = ItemType.Email;
								// Junk mail becomes a plain subfolder of the root rather than a
								// predefined folder.
								FolderObject = personalStorage.RootFolder.AddSubFolder("Junk E-mail");
							}
							else
							{
								FolderObject = personalStorage.CreatePredefinedFolder(item.ToString(), (StandardIpmFolder)item);
								// The category follows the container class: IPF.Contact maps to
								// Contact, and everything else to Email.
								if (FolderObject.ContainerClass == "IPF.Contact")
								{
									CategoryValue = ItemType.Contact;
								}
								else
								{
									CategoryValue = ItemType.Email;
								}

							}

							// Looking up by display name means a folder already known to the
							// repository only gets its DestinationID updated, so no duplicate row
							// is added.
							FilesystemFolder fsTemp = PSTRepository.FolderRepo.GetByPath(FolderObject.DisplayName);

							if (fsTemp == null)
							{
								fsTemp = new FilesystemFolder()
								{
									Name = FolderObject.DisplayName,
									Path = FolderObject.DisplayName,
									ItemType = CategoryValue,
									DestinationID = FolderObject.EntryIdString
								};

								PSTRepository.FolderRepo.Insert(fsTemp);
							}
							else
							{
								fsTemp.DestinationID = FolderObject.EntryIdString;
								PSTRepository.FolderRepo.Update(fsTemp);
							}
						}
					}
				}
				Authenticator.AuthenticationConfig.FileSystem.FilePath = FilePath;
				CurrentpstFileSize = new FileInfo(FilePath).Length;
				// A repository record is inserted only for a file created in this call.
				if (newFile)
				{
					PSTFile.FilePath = FilePath;
					PSTRepository.PSTFileRepo.Insert(PSTFile);
				}
			}
			catch (Exception ex)
			{
				// Any failure, including repository errors, surfaces as a ProviderException
				// wrapping the original exception.
				throw new ProviderException("Error in Create PST", new Error(ErrorCode.ExceptionOccured, ex));
			}

			return newFile;
		}
		/// <summary>
		/// Converts the Folder entity to Folderitem type
		/// This is to be used while scanning and writing , both at target and source
		/// </summary>
		/// <param name="Item"></param>
		/// <returns></returns>
		protected FolderItem ConvertFolderItem(FileEntity Item)
		{
			// Email folders resolve their parent's SourceID through the repository; a ParentID of
			// 0 leaves the parent null. Calendar and contact folders use the numeric ParentID as
			// text, so 7 becomes "7". Other types keep FolderType.User and a null parent.
			string ParentItemID = null;
			var TypeCategory = FolderType.User;
			switch (Item.ItemType)
			{
				case ItemType.Email:
					TypeCategory = FolderType.Email; ;
					if (Item.ParentID != 0)
					{
						ParentItemID = PSTRepository.FolderRepo.GetByID(Item.ParentID).SourceID;
					}
					break;
				case ItemType.Calendar:
					TypeCategory = FolderType.Calendar;
					ParentItemID = Item.ParentID.ToString();

					break;
				case ItemType.Contact:
					TypeCategory = FolderType.Contact;
					ParentItemID = Item.ParentID.ToString();

					break;
			}
			FolderItem FolderObj = new FolderItem(UserEmailID, Item)
			{
				ItemID = Item.SourceID,
				ParentItemID = ParentItemID,
				ItemName = Item.Name,
				FolderType = TypeCategory,
				Path = Item.Path,
			};
			return FolderObj;
		}
		/// <summary>
		/// Recreates the Folders Already Maintained in DB inside the new PST
		/// </summary>
		public void ReplicateFoldesInNewPST()
		{
			try
			{
				List<FilesystemFolder> listFolder = new List<FilesystemFolder>();
				// Sorting by Path processes a folder before any folder whose Path it prefixes.
				// When paths nest this way, a parent gets its new DestinationID before its
				// children look it up.
				List<FilesystemFolder> folders = PSTRepository.FolderRepo.GetAll().OrderBy(s => s.Path).ToList();
				foreach (FilesystemFolder item in folders)
				{
					string ContainerClass = null;
					FolderInfo FolderObject = null;
					FilesystemFolder ParentObject = null;
					// Calendar and contact folders get their container class; all other types pass
					// null.
					switch (item.ItemType)
					{
						case ItemType.Calendar:
							ContainerClass = "IPF.Appointment";
							break;
						case ItemType.Contact:
							ContainerClass = "IPF.Contact";
							break;
						default:
							break;
					}
					// A folder with a path and a parent is added under the parent's folder, found
					// by the DestinationID in the new store. A folder whose parent row is missing
					// is skipped and keeps its old DestinationID.
					if (!string.IsNullOrEmpty(item.Path) && item.ParentID != 0)
					{
						ParentObject = PSTRepository.FolderRepo.GetByID(item.ParentID);
						if (ParentObject == null)
						{
							continue;
						}
						var ParentFolder = personalStorage.GetFolderById(ParentObject.DestinationID);
						ParentFolder.AddSubFolder(item.Name, ContainerClass);
						FolderObject = ParentFolder.GetSubFolder(item.Name);
					}
					else
					{
						// Top-level folders reuse a root subfolder of the same name if one exists,
						// such as one seeded by CreatePSTfile.
						if (personalStorage.RootFolder.GetSubFolder(item.Name) == null)
						{
							personalStorage.RootFolder.AddSubFolder(item.Name, ContainerClass);
							FolderObject = personalStorage.RootFolder.GetSubFolder(item.Name);
						}
						else
						{
							FolderObject = personalStorage.RootFolder.GetSubFolder(item.Name);
						}

					}
					// The stored DestinationID now points into the new file, so later writes
					// resolve folders there.
					item.DestinationID = FolderObject.EntryIdString;
					PSTRepository.FolderRepo.Update(item);
				}
			}
			catch (Exception ex)
			{
				throw new ProviderException("Error in ReplicateFoldesInNewPST ", new Error(ErrorCode.ExceptionOccured, ex));
			}
		}
		public void UpdateEntryInPSTFolderList(FilesystemFolder filesystemFolder)
		{
		}
		/// <summary>
		/// Get the List of Folders Already Maintained in DB
		/// </summary>
		public void GetExistingPSTFoldersList()
		{
			// Loads from the repository only when the cache is null or empty. A non-empty cache is
			// never refreshed.
			if (DestinationFolderList == null || DestinationFolderList.Count == 0)
			{
				DestinationFolderList = new List<FilesystemFolder>();
				DestinationFolderList = PSTRepository.FolderRepo.GetAll();
			}
		}
		#endregion

		#region Provider Methods

		/// <summary>
		/// check License Details
		/// Set PST Size From Authenticator
		/// </summary>
		/// <returns></returns>
		/// <exception cref="ProviderException"></exception>
		public override IProvider<T> Initialize()
		{
			try
			{
				//License
				PSTHelper pstHelper = new PSTHelper();
				// License validation runs before any mode-specific setup, and a failure stops
				// Initialize with a ProviderException.
				pstHelper.ValidateAsposeLicense();
			}
			catch (Exception ex)
			{
				throw new ProviderException("Error in Licensing", new Error(ErrorCode.ExceptionOccured, ex));
			}
			if (this.Authenticator.AuthenticationConfig.AuthenticationMode.Equals(Common.AuthenticationMode.FileSystem))
			{
				// Backups use the "Backup_Default" repository, and an already assigned repository
				// is kept. FilePath stays null when there is no active record.
				this.PSTRepository = this.PSTRepository ?? new PSTRepository("Backup_Default", base.UserEmailID);
				if (PSTFile == null)
				{
					PSTFile = PSTRepository.PSTFileRepo.GetActiveFile();
					FilePath = PSTFile?.FilePath;
				}
				// The size is read only when it is not already known and the file exists.
				if (CurrentpstFileSize == 0 && File.Exists(FilePath))
				{
					CurrentpstFileSize = new FileInfo(FilePath).Length;
				}
				PSTSplitSize = this.Authenticator.AuthenticationConfig.FileSystem.FileSize * 1024L * 1024L * 1024L;
				// Initialize leaves no store open; it is opened later through CreatePSTfile or
				// LogOnPSTStore.
				this.ClosePSTStore();
			}
			if (this.Authenticator.AuthenticationConfig.AuthenticationMode.Equals(Common.AuthenticationMode.PST))
			{
				this.UserDBPath = Helper.GetAppDataDomainUserPath("Restore_Default", UserEmailID);
				// Restores use the "Restore_Default" repository. The scanner first registers the
				// PST files under FolderPath/UserEmailID.
				this.PSTRepository = this.PSTRepository ?? new PSTRepository("Restore_Default", base.UserEmailID);
				this.PSTScannerObj = new PSTScanner(PSTRepository);
				this.PSTScannerObj.UpdatePSTFilesToDB(System.IO.Path.Combine(Authenticator.AuthenticationConfig.FileSystem.FolderPath, base.UserEmailID));
				// The scan runs only until the repository is marked complete. The mark is set only
				// when Scan returns true, so a failed scan repeats on the next Initialize. The
				// progress events bracket the scan whether or not it succeeds.
				if (!PSTRepository.UserRepo.IsScanCompeted())
				{
					ProviderResourceContext.RaiseOnProviderProgressEvent(this, new ProviderProgressEventData(ProviderWorloadType.Crawl, UserEmailID, ProviderEvent.ScanningStarted));
					if(this.PSTScannerObj.Scan())
					{
						this.PSTRepository.UserRepo.MarkScanCompeted();
					}
					ProviderResourceContext.RaiseOnProviderProgressEvent(this, new ProviderProgressEventData(ProviderWorloadType.Crawl, UserEmailID, ProviderEvent.ScanningComplete));
				}
			}
			return base.Initialize();
		}

		public override bool RefreshToken()
		{
			return false;
		}
		/// <summary>
		/// save the instance of Authenticator Context
		/// </summary>
		/// <param name="Authenticator"></param>
		/// <returns></returns>
		public override IProvider<T> SetAuthenticator(IAuthenticator Authenticator)
		{
			base.SetAuthenticator(Authenticator);
			return this;
		}
		/// <summary>
		/// Validate the target account and list account
		/// </summary>
		/// <param name="Item"></param>
		/// <returns></returns>
		/// <exception cref="ProviderException"></exception>
		public bool ValidateWriteItem(T Item)
		{
			// Uses C# string inequality, so the two email IDs must match exactly, including case.
			if (Authenticator.UserEmailID != Item.UserEmailID)
			{
				throw new ProviderException("Object is not intended for target user", new Error(ErrorCode.DestinationUserAccountObjectMismatch, new Exception(" Invalid Destination Account " + Item.UserEmailID)));
			}
			return true;
		}
		/// <summary>
		/// Create Same name new file
		/// incremented the counter ,until the new unique file name doest not found
		/// </summary>
		/// <returns></returns>
		public string GetNewPSTFilePath()
		{
			string PSTFilePath = Path.Combine(this.Authenticator.AuthenticationConfig.FileSystem.FolderPath, Authenticator.UserEmailID, Authenticator.UserEmailID + ".pst");

			// Returns the base path when no file exists there. Otherwise it tries counters 1, 2, 3
			// and so on, and returns the first path with no file.
			int Counter = 1;
			string FilePath = PSTFilePath;
			while (File.Exists(FilePath))
			{
				// The counter goes into the full path itself, e.g. ".../a@b.com/a@b.com (1).pst".
				string FileWithCounter = Helper.PrepareFileFolderNameWithCounter(PSTFilePath, Counter);
				FilePath = FileWithCounter;
				Counter++;
			}
			

			
			return FilePath;
		}

		/// <summary>
		/// This Method is Not used
		/// </summary>
		/// <param name="Item"></param>
		/// <returns></returns>
		public override T Write(T Item)
		{
			return null;
		}
		/// <summary>
		/// This Method is Not used
		/// </summary>
		/// <param name="Items"></param>
		/// <returns></returns>

		public override Dictionary<string, T> Write(List<T> Items)
		{
			return null;
		}
		/// <summary>
		/// This Method is Not used
		/// </summary>
		/// <param name="Item"></param>
		/// <returns></returns>
		public override FolderItem WriteFolder(FolderItem Item)
		{
			return null;
		}
		#endregion

		#region Get file type using provider Dretail

		private ItemType GetCategoryType(dynamic Target)
		{
			// Type tests run in this order, and User is returned when none match.
			if (Target is DocumentProvider)
			{
				return ItemType.Document;
			}
			else if (Target is ContactProvider)
			{
				return ItemType.Contact;
			}
			else if (Target is EmailProvider)
			{
				return ItemType.Email;
			}
			else if (Target is CalendarProvider)
			{
				return ItemType.Calendar;
			}

			return ItemType.User;
		}
		#endregion

		#region Start of Folder and Item Iterator

		public abstract ItemType GetPSTDocumentType();
		public abstract TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true) where TItem : PrinoVex.Web.Common.ProviderItem;
		/// <summary>
		/// The two nested iterators differ only in the flag passed to BaseIterator: true for
		/// folders, false for items of type T.
		/// </summary>
		public class FolderIterator : BaseIterator<FolderItem>
		{
			public FolderIterator(PSTBaseProvider<T> Context) : base(Context, true)
			{

			}
		}

		public class ItemIterator : BaseIterator<T>
		{
			public ItemIterator(PSTBaseProvider<T> Context) : base(Context, false)
			{

			}
		}

        #endregion
    }
}
