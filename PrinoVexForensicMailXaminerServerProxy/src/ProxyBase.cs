/*
 * Generic REST client for one entity type T. Each operation builds a relative path from an ID or a
 * query string and sends it through the inherited ExecuteAsync. On a non-success status it reads
 * the body as text and throws ServerProxyException with the status code and that text. Successful
 * single-entity replies are parsed as JSON and their "Item" property is converted to T, while the
 * paged listing converts the whole JSON document. The blocking methods wait on .Result instead of
 * awaiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Paging;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
	public abstract class ProxyBase<T> : HttpProxy, IProxy<T> where T : BaseEntity
	{
		protected ProxyBase(string URI, string AuthToken, HttpClient HttpClient) : base(URI, AuthToken, HttpClient)
		{
		}

		public async Task<T> CreateAsync(T RequestBody)
		{
			// The path argument is null, so the request targets the URI given to the constructor,
			// with no ID appended.
			HttpResponseMessage responseMessage = await ExecuteAsync(HttpMethod.Post, null, RequestBody);

			if (!responseMessage.IsSuccessStatusCode)
			{
				var ResponseBody = await ReadResponseAsync(responseMessage);
				throw new ServerProxyException((int)responseMessage.StatusCode, ResponseBody);
			}

			T result = await ReadAndDeserializeResponseAsync(responseMessage);
			return result;
		}

		public async Task<T> GetAsync(long ID, string[] queryParameters = null)
		{
			var query = string.Empty;

			if (queryParameters != null)
				query = string.Join("&", queryParameters);

			// Example: ID 7 with ["a=1","b=2"] gives "7?a=1&b=2", while null or an empty array
			// gives just "7". Parameters are joined as passed and are not escaped here.
			var url = string.IsNullOrEmpty(query) ? ID.ToString() : $"{ID}?{query}";
			HttpResponseMessage responseMessage = await ExecuteAsync(HttpMethod.Get, url);

			if (!responseMessage.IsSuccessStatusCode)
			{
				var ResponseBody = await ReadResponseAsync(responseMessage);
				throw new ServerProxyException((int)responseMessage.StatusCode, ResponseBody);
			}

			T result = await ReadAndDeserializeResponseAsync(responseMessage);
			return result;
		}

		/// <summary>
		/// Although named Async, this method blocks on .Result, so failures thrown inside the tasks
		/// reach the caller wrapped in AggregateException.
		/// </summary>
		public IPagedList<T> GetAllAsync(FilterParams FilterParams, PagingParams PagingParams)
		{
			var querystr = GeneratePagingAndFilterQueryString(PagingParams, FilterParams);

			// The "?" is always prepended, so with no paging or filter values the path is just
			// "?".
			HttpResponseMessage responseMessage = ExecuteAsync(HttpMethod.Get, $"?{querystr}").Result;

			if (!responseMessage.IsSuccessStatusCode)
			{
				var ResponseBody = ReadResponseAsync(responseMessage).Result;
				throw new ServerProxyException((int)responseMessage.StatusCode, ResponseBody);
			}

			// Uses the two-type overload because the paged list sits at the top level of the JSON,
			// not under "Item".
			PagedList<T> result = ReadAndDeserializeResponseAsync<PagedList<T>, T>(responseMessage).Result;

			return result;
		}

		public async Task<T> UpdateAsync(long ID, T RequestBody)
		{
			HttpResponseMessage responseMessage = await ExecuteAsync(HttpMethod.Put, $"{ID}", RequestBody);

			if (!responseMessage.IsSuccessStatusCode)
			{
				var ResponseBody = await ReadResponseAsync(responseMessage);
				throw new ServerProxyException((int)responseMessage.StatusCode, ResponseBody);
			}

			T result = await ReadAndDeserializeResponseAsync(responseMessage);
			return result;
		}

		public async Task<T> DeleteAsync(long ID)
		{
			HttpResponseMessage responseMessage = await ExecuteAsync(HttpMethod.Delete, $"{ID}");

			if (!responseMessage.IsSuccessStatusCode)
			{
				var ResponseBody = await ReadResponseAsync(responseMessage);
				throw new ServerProxyException((int)responseMessage.StatusCode, ResponseBody);
			}

			// The server answers with the entity it removed.
			T result = await ReadAndDeserializeResponseAsync(responseMessage);
			return result;
		}

		/// <summary>
		/// Blocking twin of UpdateAsync, with the same PUT to "{ID}" and the same error handling.
		/// </summary>
		public T Update(long ID, T RequestBody)
		{
			HttpResponseMessage responseMessage = ExecuteAsync(HttpMethod.Put, $"{ID}", RequestBody).Result;

			if (!responseMessage.IsSuccessStatusCode)
			{
				var ResponseBody = ReadResponseAsync(responseMessage).Result;
				throw new ServerProxyException((int)responseMessage.StatusCode, ResponseBody);
			}

			T result = ReadAndDeserializeResponseAsync(responseMessage).Result;
			return result;
		}

		public async Task<T> PatchAsync(long ID, JsonPatchDocument<T> RequestBody)
		{
			// HttpMethod has no static Patch member on every target framework, so the method is
			// built from its name.
			HttpResponseMessage responseMessage = await ExecuteAsync(new HttpMethod("PATCH"), $"{ID}", RequestBody);

			if (!responseMessage.IsSuccessStatusCode)
			{
				var ResponseBody = await ReadResponseAsync(responseMessage);
				throw new ServerProxyException((int)responseMessage.StatusCode, ResponseBody);
			}

			T result = await ReadAndDeserializeResponseAsync(responseMessage);
			return result;
		}

		public async Task<T> ReadAndDeserializeResponseAsync(HttpResponseMessage responseMessage)
		{
			using (var stream = await responseMessage.Content.ReadAsStreamAsync())
			using (var reader = new StreamReader(stream))
			{
				string responseText = await reader.ReadToEndAsync();
				// The reply must be an object with an "Item" property holding the entity, for
				// example {"Item":{...}}. Without "Item" the conversion below throws.
				dynamic response = JsonConvert.DeserializeObject<dynamic>(responseText);
				T result = response.Item.ToObject<T>();
				return result;
			}
		}

		/// <summary>
		/// Same unwrapping of "Item" as the overload above, but the result type TR is chosen by the
		/// caller rather than fixed to T.
		/// </summary>
		public async Task<TR> ReadAndDeserializeResponseAsync<TR>(HttpResponseMessage responseMessage)
		{
			using (var stream = await responseMessage.Content.ReadAsStreamAsync())
			using (var reader = new StreamReader(stream))
			{
				string responseText = await reader.ReadToEndAsync();
				dynamic response = JsonConvert.DeserializeObject<dynamic>(responseText);
				TR result = response.Item.ToObject<TR>();
				return result;
			}
		}

		public async Task<TS> ReadAndDeserializeResponseAsync<TS, TR>(HttpResponseMessage responseMessage) where TS : IPagedList<TR>
		{
			using (var stream = await responseMessage.Content.ReadAsStreamAsync())
			using (var reader = new StreamReader(stream))
			{
				string responseText = await reader.ReadToEndAsync();
				dynamic response = JsonConvert.DeserializeObject<dynamic>(responseText);
				// The whole document is converted, so its top-level properties must match TS's
				// members directly.
				TS result = response.ToObject<TS>();
				return result;
			}
		}

		public async Task<string> ReadResponseAsync(HttpResponseMessage responseMessage)
		{
			try
			{
				using (var stream = await responseMessage.Content.ReadAsStreamAsync())
				using (var reader = new StreamReader(stream))
				{
					string responseText = await reader.ReadToEndAsync();
					return responseText;
				}
			}
			catch (Exception ex)
			{
				// A failure while reading the error body is itself reported as
				// ServerProxyException, with the original as inner exception, so callers handle a
				// single exception type.
				throw new ServerProxyException((int)responseMessage.StatusCode, ex.Message, ex);
			}
		}

		/// <summary>
		/// Example: page 2, size 20, Descending true and SortBy "Name" give
		/// "PageNumber=2&amp;PageSize=20&amp;Descending=True&amp;SortBy=Name". A false Descending
		/// and empty strings are left out, and null for both arguments gives "".
		/// </summary>
		protected string GeneratePagingAndFilterQueryString(PagingParams pagingParams, FilterParams filterParams = null)
		{
			List<string> queryStringParams = new List<string>();
			if (pagingParams != null)
			{
				queryStringParams.Add(string.Format("PageNumber={0}", pagingParams.PageNumber));
				queryStringParams.Add(string.Format("PageSize={0}", pagingParams.PageSize));
			}

			if (filterParams != null)
			{

				if (filterParams.Descending)
					queryStringParams.Add(string.Format("Descending={0}", filterParams.Descending));
				if (!string.IsNullOrEmpty(filterParams.FilterQuery))
					queryStringParams.Add("FilterQuery=" + Uri.EscapeDataString(filterParams.FilterQuery));
				if (!string.IsNullOrEmpty(filterParams.SearchText))
					queryStringParams.Add("SearchText=" + Uri.EscapeDataString(filterParams.SearchText));
				if (!string.IsNullOrEmpty(filterParams.SortBy))
					queryStringParams.Add("SortBy=" + Uri.EscapeDataString(filterParams.SortBy));
			}

			return string.Join("&", queryStringParams);
		}
	}
}
