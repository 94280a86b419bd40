using System;
using System.Collections.Generic;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Base of every provider. A provider overrides what it supports; the rest throws
    /// NotSupportedException, except Write of a list, which writes the items one by one.
    /// </summary>
    public abstract class BaseProvider<T> : IProvider<T> where T : ProviderItem
    {
        public string UserEmailID { get; protected set; }
        public IAuthenticator Authenticator { get; protected set; }
        public ProviderResourceContext ProviderResourceContext { get; protected set; } = new ProviderResourceContext();

        /// <summary>
        /// The provider works for the user its authenticator signed in.
        /// </summary>
        public virtual IProvider<T> SetAuthenticator(IAuthenticator Authenticator)
        {
            this.Authenticator = Authenticator;
            this.UserEmailID = Authenticator?.UserEmailID;
            return this;
        }

        public virtual IProvider<T> SetProviderResourceContext(ProviderResourceContext ProviderResourceContext)
        {
            this.ProviderResourceContext = ProviderResourceContext;
            return this;
        }

        public virtual IProvider<T> Initialize()
        {
            return this;
        }

        public virtual T Read(ProviderSelect ProviderSelect)
        {
            throw new NotSupportedException($"{GetType().Name} does not read single items");
        }

        public virtual IPageIterator<T> Read(ProviderQuery ProviderQuery)
        {
            throw new NotSupportedException($"{GetType().Name} does not list items");
        }

        public virtual T Write(T Item)
        {
            throw new NotSupportedException($"{GetType().Name} does not write items");
        }

        /// <summary>
        /// Writes each item with Write(T); the result maps each source item's ItemID to what was
        /// written.
        /// </summary>
        public virtual Dictionary<string, T> Write(List<T> Items)
        {
            Dictionary<string, T> Written = new Dictionary<string, T>();
            foreach (T Item in Items)
            {
                Written[Item.ItemID] = Write(Item);
            }
            return Written;
        }

        public virtual FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new NotSupportedException($"{GetType().Name} does not read folders");
        }

        public virtual IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            throw new NotSupportedException($"{GetType().Name} does not list folders");
        }

        public virtual FolderItem WriteFolder(FolderItem Item)
        {
            throw new NotSupportedException($"{GetType().Name} does not write folders");
        }

        public virtual bool RefreshToken()
        {
            return Authenticator != null && Authenticator.RefreshToken();
        }

        /// <summary>
        /// Null: nothing found wrong.
        /// </summary>
        public virtual Error Analyze()
        {
            return null;
        }

        public virtual bool Close()
        {
            return true;
        }
    }
}
