using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.FileSystem
{
    /// <summary>
    /// Users of the configured folder: one subfolder per user, named by the user's email address.
    /// </summary>
    public class UserProvider : FileSystemBaseProvider<UserItem>, IUserProvider<UserItem>
    {
        public override IProvider<UserItem> Initialize()
        {
            return this;
        }

        /// <summary>
        /// A source read from disk (FileSystemRead) needs the user's folder; a destination creates
        /// it when it writes, so there every user counts as existing.
        /// </summary>
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            string FolderPath = Path.Combine(Authenticator.AuthenticationConfig.FileSystem.FolderPath, UserItem.UserEmailID);
            bool IsUserExist = Authenticator.AuthenticationConfig.AuthenticationMode != AuthenticationMode.FileSystemRead || Directory.Exists(FolderPath);
            UserMetaData UserMetaData = new UserMetaData(UserItem.UserEmailID).SetFolderPath(FolderPath).SetIsUserExist(IsUserExist);
            UserMetaData.SetUserAppMetaData(new UserAppMetaData(UserItem.UserEmailID)
            {
                Email = new AppMetaData() { Enabled = IsUserExist },
                Calendar = new AppMetaData() { Enabled = IsUserExist },
                Contact = new AppMetaData() { Enabled = IsUserExist },
                Document = new AppMetaData() { Enabled = IsUserExist }
            });
            return UserMetaData;
        }

        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            return new UserItem(ProviderSelect.ItemID, null);
        }

        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            UserIterator Iterator = new UserIterator(this);
            Iterator.Initialize(ProviderQuery);
            return Iterator;
        }

        /// <summary>
        /// One page with every subfolder whose name is an email address.
        /// </summary>
        public class UserIterator : BasePageIterator<UserItem>
        {
            public UserIterator(UserProvider Context)
            {
                UserEmailID = Context.UserEmailID;
                Authenticator = Context.Authenticator;
            }

            public override List<UserItem> GetPageData()
            {
                string FolderPath = Authenticator.AuthenticationConfig.FileSystem.FolderPath;
                if (!Directory.Exists(FolderPath))
                    return new List<UserItem>();
                return Directory.GetDirectories(FolderPath).Select(x => new DirectoryInfo(x).Name).OrderBy(x => x)
                    .Where(x => MailAddress.TryCreate(x, out MailAddress Address) && Address.Address == x)
                    .Select(x => new UserItem(x, null) { IsMakedForExecution = true }).ToList();
            }
        }
    }
}
