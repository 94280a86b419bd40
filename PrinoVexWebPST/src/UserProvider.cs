/*
 * Supplies user items for the PST provider and describes each user's PST setup. GetUserMetaData
 * builds that description from the authentication configuration: a folder path for each user,
 * which workloads are present, and, in Active Directory mode, whether the folder exists and how
 * many .pst files it holds. The two Read overloads either wrap an ID in a UserItem over a new,
 * empty User model or hand a query to a UserIterator. Initialize needs no setup and returns the
 * same instance.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST
{
    public class UserProvider : PSTBaseProvider<UserItem>, IUserProvider<UserItem>
    {        
        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ItemType GetPSTDocumentType()
        {
            return ItemType.User;
        }

        /// <summary>
        /// Users are not stored as files or folders: no stored record converts to a user.
        /// </summary>
        public override TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true)
        {
            return null;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            // Stays true unless Active Directory mode finds no user folder; in other modes the
            // user counts as existing and no file count is set.
            bool IsUserExist = true;
            var UserMetaData = new UserMetaData(UserItem.UserEmailID);
            var UserAppMetaData = new UserAppMetaData(UserItem.UserEmailID);
            UserMetaData.SetUserAppMetaData(UserAppMetaData);

            UserMetaData.UserAppMetaData.Email = new AppMetaData();
            UserMetaData.UserAppMetaData.Calendar = new AppMetaData();
            UserMetaData.UserAppMetaData.Contact = new AppMetaData();
            // Document metadata exists only when that workload is selected, which is why it gets a
            // null check further down.
            if (Authenticator.AuthenticationConfig.SelectedWorkloads.Contains("Document"))
                UserMetaData.UserAppMetaData.Document = new AppMetaData();

            // Joined with "/": a base path "base" and user "u1" give "base/u1".
            var FolderPath = Authenticator.AuthenticationConfig.FileSystem.FolderPath + "/" +UserItem.UserEmailID;
            if (Authenticator.AuthenticationConfig.AuthenticationMode == AuthenticationMode.ActiveDirectory)
            {
                if (System.IO.Directory.Exists(FolderPath))
                {
                    IsUserExist = true;
                    // Counts only the .pst files directly in the folder, because
                    // Directory.GetFiles does not search subfolders by default.
                    UserMetaData.SetFileCount(System.IO.Directory.GetFiles(FolderPath, "*.pst").Length);
                }
                else
                {
                    IsUserExist = false;
                }
            }
            UserMetaData.SetFolderPath(FolderPath);
            UserMetaData.SetIsUserExist(IsUserExist);
            // Each workload that is present is enabled exactly when the user exists.
            UserMetaData.UserAppMetaData.Email.Enabled = IsUserExist;
            UserMetaData.UserAppMetaData.Calendar.Enabled = IsUserExist;
            UserMetaData.UserAppMetaData.Contact.Enabled = IsUserExist;
            if (UserMetaData.UserAppMetaData.Document != null)
                UserMetaData.UserAppMetaData.Document.Enabled = IsUserExist;
            

            return UserMetaData;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            UserItem User = null;
            DataProvider.Model.User user = new DataProvider.Model.User();
            // No lookup happens here: the item carries the requested ID and a default User model.
            User = new UserItem(ProviderSelect.ItemID, user);
            return User;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            // The iterator is given this provider and initialized with the query before it is
            // returned.
            UserIterator UserIterator = new UserIterator(this);
            UserIterator.Initialize(ProviderQuery);
            return UserIterator;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<UserItem> Initialize()
        {
            return this;
        }
    }
}
