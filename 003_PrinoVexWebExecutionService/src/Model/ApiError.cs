/*
 * Describes an API error: an HTTP status, and optionally an error code and an application process
 * error. ToString serializes the whole object with Newtonsoft.Json.
 */
using System.Net;
using Newtonsoft.Json;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ExecutionService.Model
{
    public class ApiError
    {
        public ApiError(HttpStatusCode statusCode)
        {
            // Status and code have getters only and are fixed at construction, while Message and
            // Hint can be set afterwards.
            HttpStatusCode = statusCode;
        }
        public ApiError(HttpStatusCode statusCode, ErrorCode errorCode)
        {
            HttpStatusCode = statusCode;
            ErrorCode = errorCode;
        }
        public ApiError(HttpStatusCode statusCode, ErrorCode errorCode, Common.Error applicationProcessError)
        {
            HttpStatusCode = statusCode;
            ErrorCode = errorCode;
            ApplicationProcessError = applicationProcessError;
        }
        public HttpStatusCode HttpStatusCode { get; }

        public ErrorCode ErrorCode { get; }

        public string Message { get; set; }

        public Common.Error ApplicationProcessError { get; set; }

        public string Hint { get; set; }

        public override string ToString()
        {
            // Getter-only properties are included in the JSON along with the settable ones.
            return JsonConvert.SerializeObject(this);
        }
    }
}
