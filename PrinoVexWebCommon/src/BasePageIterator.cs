using System.Collections.Generic;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Base of every provider's page iterator. The callers read a page with GetPageData and go on
    /// while HasNextPage is true; an iterator that does not override HasNextPage gives one page.
    /// </summary>
    public abstract class BasePageIterator<T> : IPageIterator<T> where T : ProviderItem
    {
        public string UserEmailID { get; protected set; }
        public IAuthenticator Authenticator { get; protected set; }

        public virtual bool Initialize(ProviderQuery ProviderQuery)
        {
            return true;
        }

        public abstract List<T> GetPageData();

        public virtual bool HasNextPage()
        {
            return false;
        }
    }
}
