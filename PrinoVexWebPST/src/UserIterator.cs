/*
 * Lists users by scanning the configured file-system folder. Each subfolder whose name parses as
 * an email address becomes one UserItem marked for execution. All users arrive in a single page,
 * since HasNextPage returns false and Initialize accepts any query.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using PrinoVex.Web.Common;
using System.Net.Mail;

namespace PrinoVex.Web.PST
{
    public class UserIterator : BasePageIterator<UserItem>
    {
        /// <summary>
        /// Collection of users
        /// </summary>
        List<UserItem> UsersList;

        private readonly UserProvider Context;
        public UserIterator(UserProvider Context)
        {
            this.Context = Context;
            this.UserEmailID = this.Context.UserEmailID;
            this.Authenticator = this.Context.Authenticator;
        }
        public override List<UserItem> GetPageData()
        {
            // When the folder or its subfolders are missing, this returns the list from an earlier
            // call, or null on the first call.
            if (!Directory.Exists(Authenticator.AuthenticationConfig.FileSystem.FolderPath))
            {
                return UsersList;
            }
            string[] UserDirectoryPaths = Directory.GetDirectories(Authenticator.AuthenticationConfig.FileSystem.FolderPath);

            if (UserDirectoryPaths == null || UserDirectoryPaths.Count() <= 0)
            {
                return UsersList;
            }

            UsersList = new List<UserItem>();
            foreach (string CurrentDirectory in UserDirectoryPaths)
            {
                try
                {
                    DirectoryInfo CurrentDirectoryInfo = new DirectoryInfo(CurrentDirectory);
                    // The instance is built only to validate the name: a name such as "archive"
                    // makes MailAddress throw, and the empty catch skips that folder.
                    new MailAddress(CurrentDirectoryInfo.Name);
                    UsersList.Add(new UserItem(CurrentDirectoryInfo.Name, null) { IsMakedForExecution = true });
                }
                catch (Exception)
                { }
            }
            // An empty result, where no folder name was a valid address, is returned as null.
            return UsersList?.Count==0 ? null : UsersList;
        }

        public override bool HasNextPage()
        {
            return false;
        }

        public override bool Initialize(ProviderQuery ProviderQuery)
        {
            return true;
        }
    }
}
