using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The tenant's users: read, listed a page at a time, and made.
    /// </summary>
    public class UserProvider : MicrosoftBaseProvider<UserItem>, IUserProvider<UserItem>
    {
        /// <summary>
        /// By id, user principal name or mail address.
        /// </summary>
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToUserItem(Client.GetUser(ProviderSelect.ItemID)), "Error reading user");
        }

        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<User> Page = Invoke(Client => Client.ListUsers(Top, SkipToken), "Error getting user page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(ToUserItem).ToList();
            });
        }

        /// <summary>
        /// Makes the user under the item's address, with the profile of the source user it carries
        /// and the item's names and password.
        /// </summary>
        public override UserItem Write(UserItem Item)
        {
            User Source = Item.Item as User ?? new User();
            User Destination = new User
            {
                UserPrincipalName = Item.UserEmailID,
                Mail = Item.UserEmailID,
                MailNickname = Source.MailNickname ?? Item.UserEmailID?.Split('@')[0],
                GivenName = Item.FirstName ?? Source.GivenName,
                Surname = Item.LastName ?? Source.Surname,
                DisplayName = Item.ItemName ?? Source.DisplayName ?? string.Join(" ", new[] { Item.FirstName, Item.LastName }.Where(n => !string.IsNullOrEmpty(n))),
                JobTitle = Source.JobTitle,
                Department = Source.Department,
                OfficeLocation = Source.OfficeLocation,
                MobilePhone = Source.MobilePhone,
                BusinessPhones = Source.BusinessPhones,
                PreferredLanguage = Source.PreferredLanguage,
                AccountEnabled = true,
                PasswordProfile = string.IsNullOrEmpty(Item.Password) ? null : new PasswordProfile { Password = Item.Password, ForceChangePasswordNextSignIn = true },
            };
            return Invoke(Client => ToUserItem(Client.CreateUser(Destination)), "Error writing user");
        }

        /// <summary>
        /// Whether the user is there and enabled; a user of the tenant has a mailbox and a drive.
        /// </summary>
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            UserMetaData UserMetaData = new UserMetaData(UserItem.UserEmailID);
            User User;
            try
            {
                User = Invoke(Client => Client.GetUser(UserItem.UserEmailID), "Error in GetUserMetaData");
            }
            catch (ProviderException ex) when (ex.Error?.ErrorCode == ErrorCode.MailBoxDoesNotExist)
            {
                return UserMetaData.SetIsUserExist(false);
            }
            UserAppMetaData UserAppMetaData = new UserAppMetaData(UserItem.UserEmailID)
            {
                Email = new AppMetaData { Enabled = true },
                Calendar = new AppMetaData { Enabled = true },
                Contact = new AppMetaData { Enabled = true },
                Document = new AppMetaData { Enabled = true },
            };
            return UserMetaData.SetIsUserExist(true).SetIsActive(User.AccountEnabled != false).SetUserAppMetaData(UserAppMetaData);
        }

        private UserItem ToUserItem(User User)
        {
            return new UserItem(User.Mail ?? User.UserPrincipalName, User)
            {
                ItemID = User.Id,
                ItemName = User.DisplayName,
                FirstName = User.GivenName,
                LastName = User.Surname,
                UserInternalID = User.Id,
            };
        }
    }
}
