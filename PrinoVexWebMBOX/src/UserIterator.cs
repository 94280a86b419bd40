/*
 * Lists the users of a file-system source in a single page, treating each subfolder of the
 * configured folder as one user when its name parses as an email address. GetPageData builds that
 * page. HasNextPage always reports false, so callers stop after one page, and Initialize accepts
 * any query without reading it. UserProvider creates the iterator and copies its user email and
 * authenticator into the iterator's inherited state.
 */
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.IO;

namespace PrinoVex.Web.MBOX
{
    public class UserIterator : BasePageIterator<UserItem>
    {
        #region Variables
        // Variables
        List<UserItem> UsersList;
        // Object Initialization
        private readonly UserProvider Context;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserIterator(UserProvider Context)
        {
            this.Context = Context;
            UserEmailID = this.Context.UserEmailID;
            Authenticator = this.Context.Authenticator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<UserItem> GetPageData()
        {
            // When the folder is missing, the field is returned as it stands, which is null on a
            // first call.
            if (!Directory.Exists(Authenticator.AuthenticationConfig.FileSystem.FolderPath))
                return UsersList;
            string[] Dirs = Directory.GetDirectories(Authenticator.AuthenticationConfig.FileSystem.FolderPath);
            if (Dirs == null || Dirs.Count() <= 0)
                return UsersList;
            UsersList = new List<UserItem>();
            foreach (string DirPath in Dirs)
            {
                try
                {
                    DirectoryInfo DI = new DirectoryInfo(DirPath);
                    // MailAddress throws for names that are not email addresses, and the empty
                    // catch drops those folders; for example, a folder named archive is skipped.
                    MailAddress MailAddress = new MailAddress(DI.Name);
                    UserItem UserItem = new UserItem(DI.Name, null);
                    UserItem.IsMakedForExecution = true;
                    UsersList.Add(UserItem);
                }
                catch (Exception)
                {
                }
            }

            // An empty list is turned into null, so "no users" looks the same to callers as a
            // missing folder on a first call.
            if (UsersList?.Count == 0)
                return null;

            return UsersList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool HasNextPage()
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Initialize(ProviderQuery ProviderQuery)
        {
            return true;
        }
    }
}
