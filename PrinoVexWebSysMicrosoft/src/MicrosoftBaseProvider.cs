using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// Base of the Microsoft 365 providers: each Graph call goes through Invoke, which builds the
    /// client with the authenticator's current token, signs in again once on 401 and turns every
    /// failure into a ProviderException.
    /// </summary>
    public abstract class MicrosoftBaseProvider<T> : BaseProvider<T> where T : ProviderItem
    {
        /// <summary>
        /// The folder id the handler uses for the root of a mailbox, drive or list.
        /// </summary>
        public const string RootID = "ROOT";

        /// <summary>
        /// Runs the call; a ServiceException carries over Graph's HTTP status.
        /// </summary>
        protected TResult Invoke<TResult>(Func<GraphServiceClient, TResult> Call, string Operation)
        {
            try
            {
                try
                {
                    return Call(new GraphServiceClient(Authenticator.Token));
                }
                catch (ServiceException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized && Authenticator.RefreshToken())
                {
                    return Call(new GraphServiceClient(Authenticator.Token));
                }
            }
            catch (ProviderException)
            {
                throw;
            }
            catch (ServiceException ex)
            {
                throw new ProviderException(Operation, new Error(GetErrorCode(ex), ex) { HTTPErrorCode = (int)ex.StatusCode });
            }
            catch (Exception ex)
            {
                throw new ProviderException(Operation, new Error(ErrorCode.ExceptionOccured, ex));
            }
        }

        protected void Invoke(Action<GraphServiceClient> Call, string Operation)
        {
            Invoke(Client => { Call(Client); return true; }, Operation);
        }

        /// <summary>
        /// A missing user, group or mailbox stops the resource; other misses only the item.
        /// </summary>
        private static ErrorCode GetErrorCode(ServiceException ex)
        {
            switch (ex.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return ErrorCode.APIFailed_Unauthorized;
                case HttpStatusCode.Forbidden:
                    return ErrorCode.NotEnoughPermission;
                case HttpStatusCode.NotFound:
                    return ex.Code == "Request_ResourceNotFound" ? ErrorCode.MailBoxDoesNotExist : ErrorCode.PROVIDER_ERROR_READING_ITEM;
                case HttpStatusCode.Conflict:
                    return ErrorCode.Conflict;
                case HttpStatusCode.BadRequest:
                    return ErrorCode.APIFailed_BadRequest;
                case HttpStatusCode.RequestedRangeNotSatisfiable:
                    return ErrorCode.SERVICE_UPLOAD_CHUNK_FAIL;
                default:
                    return ErrorCode.APIFailed_Undefined;
            }
        }

        /// <summary>
        /// The handler's "ROOT" (or no id) is the container's root, "" for the Graph stand-in.
        /// </summary>
        protected static string FromRoot(string ID)
        {
            return string.IsNullOrEmpty(ID) || ID == RootID ? "" : ID;
        }

        protected static string ToRoot(string ID)
        {
            return string.IsNullOrEmpty(ID) ? RootID : ID;
        }

        /// <summary>
        /// The resource (team, group, site) a query or write names, else the provider's own.
        /// </summary>
        protected string ResourceOr(string ID)
        {
            return string.IsNullOrEmpty(ID) || ID == RootID ? UserEmailID : ID;
        }

        protected static bool IsConflict(ProviderException ex)
        {
            return ex.Error?.ErrorCode == ErrorCode.Conflict;
        }

        protected static DateTime ToUtc(DateTimeOffset? Time)
        {
            return Time?.UtcDateTime ?? DateTime.MinValue;
        }

        /// <summary>
        /// An iterator over the pages Graph gives: Read gets a page of Top after SkipToken.
        /// </summary>
        protected IPageIterator<TItem> Pages<TItem>(ProviderQuery ProviderQuery, GraphPageIterator<TItem>.PageReader Read) where TItem : ProviderItem
        {
            var Iterator = new GraphPageIterator<TItem>(UserEmailID, Authenticator, Read);
            Iterator.Initialize(ProviderQuery);
            return Iterator;
        }

        /// <summary>
        /// An iterator that pages, PageSize at a time, through a list Graph gives whole.
        /// </summary>
        protected IPageIterator<TItem> Pages<TItem>(ProviderQuery ProviderQuery, Func<IEnumerable<TItem>> Load) where TItem : ProviderItem
        {
            List<TItem> All = null;
            return Pages<TItem>(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                All ??= Load().ToList();
                int Skip = string.IsNullOrEmpty(SkipToken) ? 0 : int.Parse(SkipToken);
                NextSkipToken = Skip + Top < All.Count ? (Skip + Top).ToString() : null;
                return All.Skip(Skip).Take(Top).ToList();
            });
        }
    }
}
