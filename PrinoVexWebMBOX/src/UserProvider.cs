/*
 * Supplies user listings and per-user metadata for a mailbox source read from a configured folder.
 * Read with a query returns a UserIterator that scans the folder's subdirectories. Read with a
 * select wraps the requested ID around an empty User. GetUserMetaData always builds email,
 * calendar and contact entries for one user, and a document entry only when the Document workload
 * is selected.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.MBOX.DataProvider.Model;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.MBOX
{
    public class UserProvider :
                MBOXBaseProvider<UserItem>,
                IUserProvider<UserItem>,
                IProviderAuthenticator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider< UserItem> Initialize()
        {
            return this;
        }

        /// <summary>
        /// Users are not stored as files or folders: no stored record converts to a user.
        /// </summary>
        public override TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            bool IsDirExists = true;
            UserMetaData UMD = new UserMetaData(UserItem.UserEmailID);
            UserAppMetaData UAD = new UserAppMetaData(UserItem.UserEmailID);
            UMD.SetUserAppMetaData(UAD);
            UMD.UserAppMetaData.Email = new AppMetaData();
            UMD.UserAppMetaData.Calendar = new AppMetaData();
            UMD.UserAppMetaData.Contact = new AppMetaData();

            if (Authenticator.AuthenticationConfig.SelectedWorkloads.Contains("Document"))
                UMD.UserAppMetaData.Document = new AppMetaData();

            // The parts are joined with a forward slash, giving the configured folder followed by
            // a subfolder named after the user's email.
            string FilePath = Authenticator.AuthenticationConfig.FileSystem.FolderPath + "/" + UserItem.UserEmailID;

            // In other authentication modes the folder is never checked, so IsDirExists keeps its
            // true default and no file count is set.
            if (Authenticator.AuthenticationConfig.AuthenticationMode == AuthenticationMode.FileSystem)
            {
                if (Directory.Exists(FilePath))
                {
                    IsDirExists = true;
                    // Only files ending in .mbox directly inside the user's folder are counted;
                    // subfolders are not searched.
                    UMD.SetFileCount(Directory.GetFiles(FilePath, "*.mbox").Length);
                }
                else
                {
                    IsDirExists = false;
                }
            }


            UMD.SetFolderPath(FilePath);
            UMD.SetIsUserExist(IsDirExists);
            // User
            UMD.UserAppMetaData.Email.Enabled = IsDirExists;
            UMD.UserAppMetaData.Calendar.Enabled = IsDirExists;
            UMD.UserAppMetaData.Contact.Enabled = IsDirExists;
            // Document stays null unless the Document workload was selected above, hence the
            // check.
            if (UMD.UserAppMetaData.Document != null)
                UMD.UserAppMetaData.Document.Enabled = IsDirExists;

            return UMD;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            User User = new User();
            return new UserItem(ProviderSelect.ItemID, User);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            UserIterator UserIterator = new UserIterator(this);
            // Initialize returns true for any query and its result is not checked here.
            UserIterator.Initialize(ProviderQuery);
            return UserIterator;
        }
    }
}
