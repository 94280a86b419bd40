using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// Pages through a Graph collection: each GetPageData reads the next page, HasNextPage says
    /// whether Graph named one after it.
    /// </summary>
    public class GraphPageIterator<T> : BasePageIterator<T> where T : ProviderItem
    {
        public delegate List<T> PageReader(int Top, string SkipToken, out string NextSkipToken);

        private readonly PageReader Reader;
        private int PageSize;
        private string NextSkipToken;
        private bool IsLastPageRead;

        public GraphPageIterator(string UserEmailID, IAuthenticator Authenticator, PageReader Reader)
        {
            this.UserEmailID = UserEmailID;
            this.Authenticator = Authenticator;
            this.Reader = Reader;
        }

        public override bool Initialize(ProviderQuery ProviderQuery)
        {
            // Graph's own default page is 100 items.
            PageSize = ProviderQuery?.PageSize > 0 ? ProviderQuery.PageSize : 100;
            NextSkipToken = null;
            IsLastPageRead = false;
            return true;
        }

        public override List<T> GetPageData()
        {
            if (IsLastPageRead)
                return new List<T>();
            try
            {
                List<T> Page = Reader(PageSize, NextSkipToken, out NextSkipToken);
                IsLastPageRead = NextSkipToken == null;
                return Page;
            }
            catch (ProviderException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting page data", new Error(ErrorCode.ExceptionOccured, ex));
            }
        }

        public override bool HasNextPage()
        {
            return NextSkipToken != null;
        }
    }
}
