/*
 * Sets up a per-user mailbox provider when authentication runs in folder mode. Initialize resolves
 * the user's data path and reuses or creates the repository. It then registers the files under the
 * user's folder and runs a scan, which is skipped once the repository records it as completed,
 * raising start and completion progress events around it. Stored entities become folder items here
 * and typed items through the derived classes' ConvertToItem. The nested iterators only hand this
 * provider to the base iterator, with true for folders and false for items.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Repositories;
using System;
using System.Collections.Generic;
using System.IO;

namespace PrinoVex.Web.MBOX
{
    public abstract class MBOXBaseProvider<T> : BaseProvider<T>, IMBOXBaseProvider where T : ProviderItem
    {
        /// <summary>
        /// Null until Initialize runs in folder mode, and created anew on each such call.
        /// </summary>
        public MBOXScanner MBOXScannerObj;

        protected string UserDBPath;
        /// <summary>
        /// Initialize only creates a repository when none is set, so later calls reuse the same
        /// one.
        /// </summary>
        public IMBOXRepository MBOXRepository { get; private set; }

        public string ContextUserEmailID
        {
            get
            {
                return UserEmailID;
            }
        }

        public class FolderIterator : BaseIterator<FolderItem>
        {
            public FolderIterator(MBOXBaseProvider<T> Context) : base(Context, true)
            {
            }
        }

        public class ItemIterator : BaseIterator<T>
        {
            public ItemIterator(MBOXBaseProvider<T> Context) : base(Context, false)
            {
            }
        }

        /// <summary>
        /// An entity of email type maps to SubFolder and any other to Folder, so ItemType.Email
        /// yields FolderType.SubFolder. The ID, parent ID, name and path are copied from the
        /// entity.
        /// </summary>
        protected FolderItem ConvertFolderItem(FileEntity Item)
        {
            FolderType FolderType = FolderType.Folder;
            if (Item.ItemType == ItemType.Email)
                FolderType = FolderType.SubFolder;

            return new FolderItem(UserEmailID, Item)
            {
                ItemID = Item.SourceID,
                ParentItemID = Item.ParentID,
                ItemName = Item.Name,
                FolderType = FolderType,
                Path = Item.Path
            };
        }

        public abstract TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true) where TItem : ProviderItem;

        public override IProvider<T> Initialize()
        {
            if (Authenticator.AuthenticationConfig.AuthenticationMode.Equals(AuthenticationMode.ForFolders))
            {
                UserDBPath = PrinoVex.Web.Common.Helper.GetAppDataDomainUserPath(Authenticator.AuthenticationConfig.WorkSpaceName, UserEmailID);

                MBOXRepository = MBOXRepository
                    ?? new MBOXRepository(Authenticator.AuthenticationConfig.WorkSpaceName, UserEmailID);

                MBOXScannerObj = new MBOXScanner(MBOXRepository, Authenticator.AuthenticationConfig);
                // Runs on every folder-mode Initialize, even when the scan below is skipped. The
                // folder is Path.Combine(FolderPath, UserEmailID).
                MBOXScannerObj.UpdateMBOXFilesToDB(Path.Combine(Authenticator.AuthenticationConfig.FileSystem.FolderPath, UserEmailID));

                if (!MBOXRepository.UserRepo.IsScanCompeted())
                {
                    ProviderResourceContext.RaiseOnProviderProgressEvent(this,
                        new ProviderProgressEventData(ProviderWorloadType.Scan, UserEmailID, ProviderEvent.Scan_Started, null));

                    // The completion flag is set only when Scan returns true, so an unsuccessful
                    // scan runs again on the next Initialize. The completed event is raised either
                    // way.
                    if (MBOXScannerObj.Scan())
                    {
                        MBOXRepository.UserRepo.MarkScanCompeted();
                    }
                    ProviderResourceContext.RaiseOnProviderProgressEvent(this,
                        new ProviderProgressEventData(ProviderWorloadType.Scan, UserEmailID, ProviderEvent.Scan_Completed, null));
                }
            }
            // Base initialization runs in every authentication mode; in folder mode it comes after
            // the scan.
            return base.Initialize();
        }

        public override bool RefreshToken()
        {
            // Always reports that no token was refreshed.
            return false;
        }

        public override IProvider<T> SetAuthenticator(IAuthenticator Authenticator)
        {
            base.SetAuthenticator(Authenticator);

            // Returns this provider so calls can be chained.
            return this;
        }

        public override T Write(T Item)
        {
            return null;
        }

        public override Dictionary<String, T> Write(List<T> Items)
        {
            return null;
        }

        public override FolderItem WriteFolder(FolderItem Item)
        {
            return null;
        }
    }
}
