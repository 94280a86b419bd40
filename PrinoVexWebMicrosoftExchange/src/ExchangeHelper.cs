/*
 * Runs EWS and HTTP calls with a time limit and retries, and turns failures into Error objects.
 * InvokeApiCall runs the delegate on a long-running task and waits up to five minutes. On failure
 * it passes the innermost exception to ProcessException, which classifies it first by message text
 * and then by type. HTTP statuses, whether taken from a WebException or mapped from an EWS error,
 * go through GetErrorCodeObject. It picks the ErrorCode, sleeps for a backoff and sets the DoRetry
 * flag passed by reference. For authentication-like failures, Reauthenticate asks the context
 * object to refresh its token, and the retry depends on the result. CreateHttpWebRequestObj
 * separately builds a preset HttpWebRequest for a chunk upload or download.
 */
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Web.MicrosoftExchange
{
    public static class ExchangeHelper
    {
        static log4net.ILog Logger = Helper.GetLogger("ExchangeHelper", "APIHelperLogger");
        /// <summary>
        /// Maps an HTTP status to an ErrorCode and writes the retry decision into DoRetry; for
        /// retryable statuses it also blocks the calling thread for the backoff before returning.
        /// Conflict (409) is the only listed status that leaves DoRetry unchanged, so it keeps
        /// whatever value the caller passed in.
        /// </summary>
        private static ErrorCode GetErrorCodeObject<TContext>(HttpStatusCode StatusCode, ref bool DoRetry, TContext ContextObject, int RetryCount)
        {

            int baseRetrySendDelay = 1200;

            // The backoff grows linearly with the attempt number, plus up to 999 ms of jitter:
            // attempt 1 waits 1200–2199 ms and attempt 3 waits 3600–4599 ms.
            int expRetrySend = RetryCount * baseRetrySendDelay + new Random().Next(0, 1000);

            ErrorCode ecode = ErrorCode.None;
            try
            {


                switch (StatusCode)
                {
                    //400
                    case HttpStatusCode.BadRequest:
                        //The request is malformed, such as if the payload format is incorrect. Rectify the failing request.
                        ecode = ErrorCode.APIFailed_BadRequest;
                        DoRetry = false;

                        break;

                    //401
                    case HttpStatusCode.Unauthorized:

                        ecode = ErrorCode.APIFailed_Unauthorized;
                        // A 401 is retried only when the context could refresh its token;
                        // otherwise the call ends with APIFailed_Unauthorized.
                        if (Reauthenticate(ContextObject))
                        {
                            DoRetry = true;
                        }
                        else
                        {
                            DoRetry = false;
                        }

                        break;
                    //402
                    case HttpStatusCode.PaymentRequired:
                        //The app has exceeded is quota or resource limit. Try again later after the client checks their quota.
                        ecode = ErrorCode.PaymentRequired;
                        DoRetry = false;
                        break;

                    //403
                    case HttpStatusCode.Forbidden:
                        //The client does not have access rights to the content; that is, it is unauthorized, so the server is refusing to give the requested resource. Unlike 401, the client's identity is known to the server.
                        if ("EmailProvider" == GetContextType(ContextObject))
                        {
                            ecode = ErrorCode.EmailError_AccessDenied;
                        }
                        if ("CalendarProvider" == GetContextType(ContextObject))
                        {
                            ecode = ErrorCode.CalendarError_AccessDenied;
                        }

                        DoRetry = true;
                        Thread.Sleep(expRetrySend);
                        break;

                    //408
                    case HttpStatusCode.RequestTimeout:
                        //Server timed out waiting for the email message
                        ecode = ErrorCode.RequestTimeout;

                        Thread.Sleep(expRetrySend);
                        DoRetry = true;
                        break;

                    //409
                    case HttpStatusCode.Conflict:
                        ecode = ErrorCode.Conflict;
                        break;
                    //410
                    case HttpStatusCode.Gone:
                        ecode = ErrorCode.Gone;
                        DoRetry = false;
                        break;

                    //502
                    case HttpStatusCode.BadGateway:
                        //Bad Gateway.
                        ecode = ErrorCode.APIFailed_BadGateway;
                        DoRetry = false;
                        break;

                    //503
                    case HttpStatusCode.ServiceUnavailable:
                        //The server is unavailable because it is overloaded or down for maintenance.
                        ecode = ErrorCode.APIFailed_ServiceUnavailable;
                        Thread.Sleep(expRetrySend);
                        Logger.Info("ServiceUnavailable : trying to Reauthenticate");
                        // The refresh result is ignored here: a 503 is always retried after the
                        // backoff, whether or not the token was refreshed.
                        Reauthenticate(ContextObject);
                        DoRetry = true;
                        break;

                    //504	
                    case HttpStatusCode.GatewayTimeout:
                        //"The request service failed because of an error on a request processing component. The client should retry the request after a reasonable wait interval."
                        ecode = ErrorCode.APIFailed_GatewayTimeout;
                        Thread.Sleep(expRetrySend);
                        DoRetry = true;
                        break;

                    //404
                    case HttpStatusCode.NotFound:
                        // A 404 maps to CalendarError_NotFound for every context type, email
                        // included.
                        ecode = ErrorCode.CalendarError_NotFound;
                        DoRetry = false;
                        break;
                    // 500
                    case HttpStatusCode.InternalServerError:
                        ecode = ErrorCode.SomethingWentWrong;
                        Thread.Sleep(expRetrySend);
                        DoRetry = true;
                        break;
                    case HttpStatusCode.PreconditionFailed:
                        ecode = ErrorCode.APIFailed_PreconditionFailed;
                        Thread.Sleep(expRetrySend);
                        DoRetry = true;
                        break;
                    default:
                        ecode = ErrorCode.APIFailed_Undefined;
                        DoRetry = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception inside the mapping is only logged; the code set before it is
                // returned, and DoRetry keeps its last assigned value.
                Logger.Error("GetErrorCodeObject :- " + ex.ToString());
            }
            return ecode;
        }

        /// <summary>
        /// Reads the status from the WebException's response and maps it. When the response is
        /// missing or is not an HttpWebResponse, the cast or the property access throws. The error
        /// is then reported as APIFailed_Undefined with HTTP 500, and DoRetry is left as it was.
        /// </summary>
        private static Error ProcessWebExceptionException<TContext>(WebException WebException, ref bool DoRetry, TContext ContextObject, int RetryCount)
        {
            HttpStatusCode StatusCode;
            ErrorCode ErrorCodeO;
            try
            {
                StatusCode = ((System.Net.HttpWebResponse)WebException.Response).StatusCode;
                ErrorCodeO = GetErrorCodeObject(StatusCode, ref DoRetry, ContextObject, RetryCount);
            }
            catch (Exception)
            {
                StatusCode = HttpStatusCode.InternalServerError;
                ErrorCodeO = ErrorCode.APIFailed_Undefined;
                Logger.Error($"ProcessWebExceptionException :- WebException casting Error -----------");
                Logger.Error($"ProcessWebExceptionException :- WebException casting Error End-----------");
            }

            return new Error(ErrorCodeO, WebException) { HTTPErrorCode = (int)StatusCode };
        }

        /// <summary>
        /// Message tests run before type tests, so branch order decides the outcome. For example, a
        /// WebException whose text contains "Unauthorized" takes the re-authentication branch and
        /// never reaches ProcessWebExceptionException.
        /// </summary>
        private static Error ProcessException<TContext>(object ExceptionObj, ref bool DoRetry, TContext ContextObject, int RetryCount)
        {


            var exceptionObj = (Exception)ExceptionObj;
            // "507" and "509" are matched as plain substrings anywhere in the message text, not as
            // a parsed status.
            if (exceptionObj.Message.Contains("507"))
            {
                DoRetry = false;
                Logger.Error("ProcessException :- InsufficientStorage");
                return new Error(ErrorCode.InsufficientStorage, exceptionObj);
            }
            else if (exceptionObj.Message.Contains("509"))
            {
                DoRetry = true;
                Logger.Error("ProcessException :- BandwidthLimitExceeded");
                // Random.Next(1, 1000) waits 1–999 ms before the retry.
                Thread.Sleep(new Random().Next(1, 1000));
                return new Error(ErrorCode.APIFailed_BandwidthLimitExceeded, exceptionObj);
            }
            else if (exceptionObj.Message.Contains("The underlying connection was closed"))
            {
                DoRetry = true;
                Thread.Sleep(1000);
                return new Error(ErrorCode.ProviderConnectFailure, exceptionObj);
            }
            else if (exceptionObj.Message.Contains("Unauthorized") || exceptionObj.Message.Contains("(401) Unauthorized.")
                || exceptionObj.Message.StartsWith("The SSL connection could not be established")
                || exceptionObj.Message.Contains("HttpRequestException: The SSL connection could not be established")
                || exceptionObj.Message.Contains("IOException: Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host")
                || exceptionObj.Message.Contains("SocketException: An existing connection was forcibly closed by the remote host")
                || exceptionObj.Message.Contains("ServiceRequestException: The request failed. The SSL connection could not be established")
                || exceptionObj.Message.Contains("The request failed. The remote server returned an error: (401)")
                )
            {
                // All of these connection and TLS messages are handled like a 401: the attempt is
                // retried only if the context refreshed its token.
                if (Reauthenticate(ContextObject))
                {
                    DoRetry = true;
                }
                else
                {
                    DoRetry = false;
                }
                return new Error(ErrorCode.APIFailed_Unauthorized, exceptionObj);
            }
            else if (ExceptionObj is Microsoft.Exchange.WebServices.Data.ServerBusyException)
            {
                var ewsException = (Microsoft.Exchange.WebServices.Data.ServerBusyException)ExceptionObj;

                Logger.Info("ProcessServiceException :- Retry After : " + ewsException.BackOffMilliseconds.ToString() + " Milliseconds");
                Thread.Sleep(ewsException.BackOffMilliseconds);
                DoRetry = true;
                return new Error(ErrorCode.EWS_ServerBusyException, exceptionObj);
            }
            else if (ExceptionObj is System.Net.WebException)
            {
                return ProcessWebExceptionException((WebException)ExceptionObj, ref DoRetry, ContextObject, RetryCount);
            }
            else if (ExceptionObj is System.Threading.ThreadAbortException)
            {
                DoRetry = true;
                // Thread aborts and task cancellations are both reported as timeouts and retried
                // after 1–499 ms.
                Thread.Sleep(new Random().Next(1, 500));
                return new Error(ErrorCode.APIFailed_Timeout, (Exception)ExceptionObj);
            }
            else if (ExceptionObj is System.Threading.Tasks.TaskCanceledException)
            {
                DoRetry = true;
                Thread.Sleep(new Random().Next(1, 500));
                return new Error(ErrorCode.APIFailed_Timeout, (Exception)ExceptionObj);
            }
            else if (ExceptionObj is Microsoft.Exchange.WebServices.Data.ServiceRequestException)
            {
                var eObj = (Microsoft.Exchange.WebServices.Data.ServiceRequestException)ExceptionObj;
                // This overload returns null when the message matches none of the authentication
                // patterns; that case is reported as an undefined error.
                return ProcessEWSServiceException(eObj, ref DoRetry, ContextObject, RetryCount)
                    ?? new Error(ErrorCode.APIFailed_Undefined, exceptionObj);
            }
            else if (ExceptionObj is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
            {
                var eObj = (Microsoft.Exchange.WebServices.Data.ServiceResponseException)ExceptionObj;
                return ProcessEWSServiceException(eObj, ref DoRetry, ContextObject, RetryCount);
            }
            else if (exceptionObj.Message.Contains("The operation has timed out"))
            {
                Logger.Error("The request failed. The operation has timed out.");
                DoRetry = true;
                return new Error(ErrorCode.RequestTimeout, exceptionObj);
            }
            else
            {
                // Anything not recognised above ends the retries.
                DoRetry = false;
                return new Error(ErrorCode.APIFailed_Undefined, exceptionObj);
            }
        }

        /// <summary>
        /// Maps an EWS error code to an HTTP status, so that GetErrorCodeObject makes the retry
        /// decision. Code 263 is handled as 503: backoff, token refresh and retry. Every other code
        /// is handled as 400, which ends the retries with APIFailed_BadRequest.
        /// </summary>
        private static Error ProcessEWSServiceException<TContext>(Microsoft.Exchange.WebServices.Data.ServiceResponseException serviceResponseException, ref bool doRetry, TContext context, int RetryCount)
        {
            Logger.Info("ProcessEWSServiceException - ServiceResponseException = ErrorCode : " + serviceResponseException.ErrorCode.ToString() + " Message : " + serviceResponseException.Message);
            switch ((int)serviceResponseException.ErrorCode)
            {
                case 263:
                    {
                        var eCode = HttpStatusCode.ServiceUnavailable;
                        return new Error(GetErrorCodeObject(eCode, ref doRetry, context, RetryCount), serviceResponseException) { HTTPErrorCode = (int)eCode };
                    }

                default:
                    {
                        var eCode = HttpStatusCode.BadRequest;
                        return new Error(GetErrorCodeObject(eCode, ref doRetry, context, RetryCount), serviceResponseException) { HTTPErrorCode = (int)eCode };
                    }

            }
        }

        /// <summary>
        /// Treats the listed connection and TLS messages as a 401, so the status mapping retries
        /// only after a successful token refresh.
        /// </summary>
        private static Error ProcessEWSServiceException<TContext>(Microsoft.Exchange.WebServices.Data.ServiceRequestException exceptionObj, ref bool doRetry, TContext contextObject, int RetryCount)
        {
            if (exceptionObj.Message.Contains("Unauthorized") || exceptionObj.Message.Contains("(401) Unauthorized.")
                || exceptionObj.Message.StartsWith("The SSL connection could not be established")
                || exceptionObj.Message.Contains("HttpRequestException: The SSL connection could not be established")
                || exceptionObj.Message.Contains("IOException: Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host")
                || exceptionObj.Message.Contains("SocketException: An existing connection was forcibly closed by the remote host")
                || exceptionObj.Message.Contains("ServiceRequestException: The request failed. The SSL connection could not be established")
                || exceptionObj.Message.Contains("The request failed. The remote server returned an error: (401)")
                )
            {
                var eCode = HttpStatusCode.Unauthorized;
                return new Error(GetErrorCodeObject(eCode, ref doRetry, contextObject, RetryCount), exceptionObj) { HTTPErrorCode = (int)eCode };
            }

            return null;
        }

        //This Method handles Task exception in the proper way and returns result of the task
        public static TResult InvokeApiCall<TContext, TResult>(InvokeApi<TResult> InvokeApiFunction, TContext ContextObject)
        {
            // With 5 here and a decrement after each attempt, up to six attempts run: the counter
            // goes 4, 3, 2, 1, 0 and the loop stops at -1. The attempt number passed to the
            // handlers, orgRetryCount + 1 - RetryCount, is 1 on the first attempt and 6 on the
            // last.
            int RetryCount = 5;
            var orgRetryCount = RetryCount;
            bool DoRetry = false;
            Error error = null;
            // A random 32-bit ID taken from the first four bytes of a new Guid; it ties together
            // the start, end and timeout log lines of this one call.
            uint RequestID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);
            do
            {
                try
                {
                    System.Threading.Thread APIInvokeThread = null;

                    //Code to handle timeout
                    var exchangeTask = new System.Threading.Tasks.Task<TResult>(() =>
                    {
                        // Records the worker thread so that the timeout branch can abort it.
                        APIInvokeThread = System.Threading.Thread.CurrentThread;
                        TResult result = InvokeApiFunction.Invoke();
                        Logger.Info(RequestID.ToString() + ":   End Time : " + DateTime.Now.TimeOfDay.ToString());
                        Logger.Info(RequestID.ToString() + ": End------------------------------------------------------------------");
                        return result;
                    }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
                    Logger.Info(RequestID.ToString() + ": Start------------------------------------------------------------------");
                    Logger.Info(RequestID.ToString() + ":   Start Time : " + DateTime.Now.TimeOfDay.ToString() + ", Retry Count: " + (orgRetryCount + 1 - RetryCount).ToString());
                    exchangeTask.Start(System.Threading.Tasks.TaskScheduler.Default);
                    // 300000 ms is five minutes; if the task faults, Wait throws an
                    // AggregateException, which is handled by the catch below.
                    if (exchangeTask.Wait(300000))
                    {
                        return exchangeTask.Result;
                    }
                    else
                    {
                        Logger.Info(RequestID.ToString() + ":    Timed Out at" + DateTime.Now.TimeOfDay.ToString());
                        Logger.Info(RequestID.ToString() + ": End------------------------------------------------------------------");
                        DoRetry = true;
                        error = new Error(ErrorCode.APIFailed_Timeout, new TimeoutException("The API call timed out."));
                        try
                        {
                            // Failures from Abort or Dispose are swallowed so that the timeout
                            // still leads to a retry.
                            APIInvokeThread.Abort();
                            exchangeTask.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                        if (exchangeTask.Exception != null)
                        {
                            // This throw is inside the try, so the AggregateException goes to the
                            // catch below and is classified like any other failure.
                            throw exchangeTask.Exception;
                        }
                        // continue jumps to the loop condition after the finally block has run;
                        // DoRetry is true, so another attempt follows while the count allows.
                        continue;
                    }
                }
                catch (AggregateException ae)//task.wait exception Inner exception set to Aggregate exception
                {
                    // Unwraps nested AggregateExceptions and classifies the first inner exception
                    // that is not an aggregate. Only InnerException, the first of possibly
                    // several, is examined. If there is none, the error from an earlier attempt is
                    // kept.
                    while (ae.InnerException != null)
                    {

                        AggregateException aex = ae.InnerException as AggregateException;
                        if (aex != null)
                            ae = aex;
                        else
                        {
                            error = ProcessException(ae.InnerException, ref DoRetry, ContextObject, orgRetryCount + 1 - RetryCount);

                            break;
                        }
                    }
                }
                catch (Exception ex)//task.result exception
                {
                    error = ProcessException(ex, ref DoRetry, ContextObject, orgRetryCount + 1 - RetryCount);
                }
                finally
                {
                    // The finally block also runs when an attempt returns a result, so the count
                    // drops after every attempt, whether it succeeded or not.
                    RetryCount--;
                    if (error != null)
                    {
                        // When the connection is down, it waits 10 s and retries; the counter is
                        // lowered to 1 at most, never raised, so the loop still ends while the
                        // connection stays down.
                        if (!Helper.InternetConnection())
                        {
                            DoRetry = true;
                            RetryCount = Math.Min(RetryCount, 1);
                            Thread.Sleep(10000);
                        }

                        // Failures are logged at Info while attempts remain, and at Error once the
                        // count has fallen below zero, that is, after the last attempt.
                        if (RetryCount >= 0)
                        {
                            Logger.Info(JsonConvert.SerializeObject(error));
                        }
                        else
                        {
                            Logger.Error("InvokeApiCall :- Retry completed -----------------");
                            Logger.Error(JsonConvert.SerializeObject(error));
                            Logger.Error("InvokeApiCall :- Retry completed End -------------");

                        }
                    }
                }
            }
            while (DoRetry && RetryCount >= 0);

            // The last recorded Error is wrapped in a ProviderException; default(TResult) is
            // returned only when the loop ends with no error recorded.
            if (error != null)
            {
                throw new ProviderException(Web.Common.ErrorCode.ProviderUnknownError.ToString(), error);
            }
            return default(TResult);
        }

        private static bool Reauthenticate<TContext>(TContext ContextObject)
        {
            // If Office 365, Reauth internet connection if not straight return retry true
            // All sources refer to https://msdn.microsoft.com/en-us/library/office/dn720380(v=exchg.150).aspx

            // If context is Office 365 and refreshtoken fails ... Another check to refresh token force fully
            // If Exchange
            // CONTINUOUS 401 error a more appropriate error code instead of a general error. A more appropriate error  http://support.microsoft.com/kb/2876208
            //https://msdn.microsoft.com/en-us/library/office/dn720380(v=exchg.150).aspx

            bool RefreshTokenResult = false;
            try
            {
                // The context's interfaces are compared by full name. A context that does not
                // implement IProviderAuthenticator, or whose RefreshToken throws, yields false,
                // and callers treat that as a failed refresh.
                foreach (var it in ContextObject.GetType().GetInterfaces())
                {
                    if (it.FullName == typeof(PrinoVex.Web.Common.IProviderAuthenticator).FullName)
                    {
                        RefreshTokenResult = ((PrinoVex.Web.Common.IProviderAuthenticator)ContextObject).RefreshToken();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return RefreshTokenResult;
        }

        private static string GetContextType<TContext>(TContext ContextObject)
        {
            // Returns the runtime type's simple name without its namespace, so a subclass of
            // EmailProvider with another name does not match "EmailProvider".
            return ContextObject.GetType().Name;
        }

        /// <summary>
        /// Builds a request for one chunk URL: uploads use PUT, and other requests keep the default
        /// method. Both bypass any proxy and authenticate with the credentials of the current
        /// security context.
        /// </summary>
        public static HttpWebRequest CreateHttpWebRequestObj(string ChunkURL, bool isUploadURL)
        {
            HttpWebRequest httpWebRequest = null;
            if (isUploadURL)
            {
                httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(ChunkURL);
                httpWebRequest.Method = "PUT";
            }
            else
            {
                httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(ChunkURL));
            }

            // Create & Initiate Http Request
            httpWebRequest.Proxy = null;
            // This setting is process-wide, so each call sets the connection limit to 100 for
            // every ServicePoint created later, not only this request's.
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;
            httpWebRequest.KeepAlive = true;
            // The connect/response timeout and the stream read/write timeout are both 600000 ms,
            // i.e. ten minutes.
            httpWebRequest.Timeout = httpWebRequest.ReadWriteTimeout = 600000; //  10 Min Reader Timeout
            httpWebRequest.UseDefaultCredentials = true;
            // PreAuthenticate sends the credentials with later requests to the same URI after the
            // first authentication, which saves a challenge round trip.
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            return httpWebRequest;
        }
    }
}
