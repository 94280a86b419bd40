using System.Collections.Generic;
using System.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Web.Common;
using Custodian = PrinoVex.Forensic.DataProvider.Model.Case.Custodian;

namespace PrinoVex.Web.ElasticSearch
{
    /// <summary>
    /// The users of the case are its custodians. The index takes mail and calendars for any
    /// address (the e-mail and calendar providers make the custodian on their first run), so every
    /// user exists here.
    /// </summary>
    public class UserProvider : ElasticBaseProvider<UserItem>, IUserProvider<UserItem>
    {
        /// <summary>
        /// The base sets the case for a UserProvider; the case proxy is built from the token the
        /// authenticator fetched.
        /// </summary>
        public override IProvider<UserItem> Initialize()
        {
            base.Initialize();
            InitCaseApiProxy();
            return this;
        }

        /// <summary>Null when the case has no custodian with this address.</summary>
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            Custodian custodian = MailXaminerProxy.GetCustodianByEmailAddress(CaseApiProxy, ProviderSelect.ItemID);
            return custodian == null ? null : CreateUserItem(custodian);
        }

        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            UserIterator It = new UserIterator(this);
            It.Initialize(ProviderQuery);
            return It;
        }

        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            UserMetaData UserMetaData = new UserMetaData(UserItem.UserEmailID);
            UserMetaData.SetUserAppMetaData(new UserAppMetaData(UserItem.UserEmailID)
            {
                Email = new AppMetaData { Enabled = true },
                Calendar = new AppMetaData { Enabled = true }
            });
            UserMetaData.SetIsUserExist(true);
            UserMetaData.SetIsActive(true);
            return UserMetaData;
        }

        private static UserItem CreateUserItem(Custodian custodian)
        {
            return new UserItem(custodian.EmailAddress, custodian)
            {
                ItemID = custodian.EmailAddress,
                ItemName = custodian.Name,
                UserInternalID = custodian.ID.ToString(),
                LastName = custodian.LastName
            };
        }

        public class UserIterator : BasePageIterator<UserItem>
        {
            private readonly UserProvider Context;
            private PagingParams PagingParams;
            private IPagedList<Custodian> CustodiansList;

            public UserIterator(UserProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = Context.UserEmailID;
                this.Authenticator = Context.Authenticator;
            }

            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                PagingParams = new PagingParams() { PageNumber = 1, PageSize = ProviderQuery.PageSize };
                return true;
            }

            public override List<UserItem> GetPageData()
            {
                if (CustodiansList != null)
                {
                    PagingParams.PageNumber++;
                }
                CustodiansList = MailXaminerProxy.GetCustodians(Context.CaseApiProxy, new FilterParams(), PagingParams);
                return CustodiansList?.Items?.Select(CreateUserItem).ToList() ?? new List<UserItem>();
            }

            public override bool HasNextPage()
            {
                return (CustodiansList == null) ? false : CustodiansList.Pages.HasNextPage;
            }
        }
    }
}
