/*
 * Generic CRUD contract over HTTP for one BaseEntity type T. It covers reading by ID, creating,
 * updating in full or by JSON Patch, deleting, and listing with filter and paging parameters.
 * Update returns T directly rather than a Task. The two Read helpers turn an HttpResponseMessage,
 * such as one from ExecuteAsync, into raw text or a deserialized T.
 */
using Microsoft.AspNetCore.JsonPatch;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using PrinoVex.Forensic.MailXaminerServerProxy.HttpRequestBuilder;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public interface IProxy<T> : IHttpProxy
        where T : BaseEntity
    {
        Task<T> ReadAndDeserializeResponseAsync(HttpResponseMessage responseMessage);
        Task<string> ReadResponseAsync(HttpResponseMessage responseMessage);

        Task<T> GetAsync(long ID, string[] queryParameters = null);
        Task<T> DeleteAsync(long ID);
        Task<T> CreateAsync(T RequestBody);

        Task<T> UpdateAsync(long ID, T RequestBody);
        T Update(long ID, T RequestBody);
        Task<T> PatchAsync(long ID, JsonPatchDocument<T> RequestBody);

        IPagedList<T> GetAllAsync(FilterParams FilterParams, PagingParams PagingParams);
    }
}
