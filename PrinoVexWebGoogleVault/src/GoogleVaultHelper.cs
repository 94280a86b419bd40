/*
 * Runs a Google API call on a worker task with a time limit and retries it based on the failure it
 * raised. It then returns the result, returns the default value, or throws a ProviderException
 * carrying the last Error. InvokeApiCall owns the retry loop. It sends GoogleApiException
 * failures, and WebException failures that carry an HTTP response, through GetErrorCodeObject,
 * which maps the status code to an ErrorCode and sets the caller's retry flag by reference,
 * sometimes after sleeping or refreshing credentials. Reauthenticate and GetContextType inspect
 * the context object, so behaviour also depends on its runtime class name and on whether it
 * implements IProviderAuthenticator.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Google;
using PrinoVex.Web.Common;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EM = Aspose.Email.Storage.Pst;
using GM = Google.GoogleApiException;

namespace PrinoVex.Web.GoogleVault
{
    public class GoogleVaultHelper
    {
        /// <summary>
        /// Shared by every method here and set once, in the static constructor, before any of them
        /// runs.
        /// </summary>
        private static readonly log4net.ILog Logger;

        static GoogleVaultHelper()
        {
            Logger = PrinoVex.Web.Common.Helper.GetLogger("GoogleVaultHelper", "APIHelperLogger", null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInternetAvailable()
        {
            // Reports whether any network interface is up; it does not check that Google's servers
            // can be reached, so true does not mean a call will succeed.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool Reauthenticate<TContext>(TContext ContextObject)
        {
            var retVal = false;
            try
            {
                // Finds IProviderAuthenticator among the context's interfaces by comparing full
                // type names and, on the first match, asks it to refresh its token; the result
                // decides whether a 401 is retried.
                foreach (var interf in ContextObject.GetType().GetInterfaces())
                {
                    if (interf.FullName == typeof(IProviderAuthenticator).FullName)
                    {
                        retVal = ((IProviderAuthenticator)(ContextObject)).RefreshToken();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including a null context or a throwing refresh, is logged and
                // reported as false, so the 401 becomes final.
                Logger.Error("Reauthenticate :- " + ex.ToString());
            }
            return retVal;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        static string GetContextType<TContext>(TContext ContextObject)
        {
            // Returns the runtime class name without its namespace, so the EmailProvider and
            // CalendarProvider checks match only those exact class names, not subclasses.
            return ContextObject.GetType().Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Error GetErrorCodeObject<TContext>(Exception exception, ref bool DoRetry, TContext ContextObject, int retryCount)
        {
            int timo = 1200; // time out factors
            // Backoff for the cases that sleep grows with the attempt number plus up to 999 ms of
            // jitter; for example retryCount 2 gives 2 × 2 × 1200 = 4800 ms plus 0–999, so 4.8–5.8
            // s.
            int rand = retryCount * 2 * timo + new Random().Next(0, 1000);
            // Stays at the enum default when a branch sets no code, as after a successful token
            // refresh or a 403 from a context of another class.
            ErrorCode errCode = default(ErrorCode);
            try
            {
                int httpErrCode = -1;
                if (exception.GetType().Name == "GoogleApiException")
                {
                    GoogleApiException eException = exception as GoogleApiException;
                    httpErrCode = (int)(eException.HttpStatusCode);
                }
                else
                {
                    // Anything that is not a GoogleApiException is treated as a WebException with
                    // an HttpWebResponse; if it is not one, the null dereference lands in the
                    // catch below, the method returns null and DoRetry is left unchanged.
                    httpErrCode = (int)((exception as System.Net.WebException).Response as System.Net.HttpWebResponse).StatusCode;
                }

                switch ((System.Net.HttpStatusCode)httpErrCode)
                {
                    case System.Net.HttpStatusCode.BadRequest: // (400) Bad Request
                        {
                            errCode = ErrorCode.GOOGLE_SDK_BAD_REQUEST;
                            // Only a failedPrecondition message makes a 400 retryable; every other
                            // bad request is final.
                            if (exception.Message.Contains("failedPrecondition"))
                                DoRetry = true;
                            else
                                DoRetry = false;
                        }
                        break;

                    case System.Net.HttpStatusCode.Unauthorized: //(401) Unauthorized
                        {
                            // A successful token refresh retries without recording a code; a
                            // failed one ends the loop as unauthorized.
                            if (Reauthenticate(ContextObject))
                                DoRetry = true;
                            else
                            {
                                errCode = ErrorCode.GOOGLE_SDK_AUTH_UNAUTHORIZED;
                                DoRetry = false;
                            }
                        }
                        break;

                    case System.Net.HttpStatusCode.PaymentRequired: //(402) PaymentRequired
                        errCode = ErrorCode.GOOGLE_SDK_AUTH_PAYMENTREQUIRED;
                        DoRetry = false;
                        break;

                    case System.Net.HttpStatusCode.Forbidden: // (403) Forbidden
                        // Both checks run; a context of any other class keeps the default code but
                        // still sleeps and retries.
                        if ("EmailProvider" == GetContextType(ContextObject))
                            errCode = ErrorCode.GOOGLE_SDK_EMAIL_FORBIDDEN;
                        if ("CalendarProvider" == GetContextType(ContextObject))
                            errCode = ErrorCode.GOOGLE_SDK_GEVENT_FORBIDDEN;

                        DoRetry = true;
                        Thread.Sleep(rand);
                        break;

                    // This case and the other retryable cases that do not call Thread.Sleep start
                    // the next attempt at once, with no backoff.
                    case System.Net.HttpStatusCode.RequestTimeout: //408
                        errCode = ErrorCode.GOOGLE_SDK_REQUEST_TIMEDOUT;
                        DoRetry = true;
                        break;

                    case System.Net.HttpStatusCode.Conflict: //(409)
                        errCode = ErrorCode.GOOGLE_SDK_FILE_CONFLICT;
                        DoRetry = false;
                        break;

                    case System.Net.HttpStatusCode.Gone: //(410)
                        errCode = ErrorCode.GOOGLE_SDK_IMPORT_RESEND;
                        DoRetry = true;
                        break;

                    case System.Net.HttpStatusCode.BadGateway: //502
                        errCode = ErrorCode.GOOGLE_SDK_BADGATEWAY;
                        DoRetry = false;
                        break;

                    case System.Net.HttpStatusCode.ServiceUnavailable: //503
                        errCode = ErrorCode.GOOGLE_SDK_SERVICEUNAVAILABLE;
                        DoRetry = true;
                        break;

                    case System.Net.HttpStatusCode.GatewayTimeout: //(504)Gateway Timeout
                        errCode = ErrorCode.GOOGLE_SDK_GATEWAYTIMEOUT;
                        DoRetry = true;
                        break;

                    case System.Net.HttpStatusCode.NotFound: // (404) Not Found
                        {
                            // Every 404 is reported as event-not-found and retried, but only a
                            // CalendarProvider context waits before the next attempt.
                            errCode = ErrorCode.GOOGLE_SDK_EVENT_NOT_FOUND;
                            if ("CalendarProvider" == GetContextType(ContextObject))
                                Thread.Sleep(rand);
                            DoRetry = true;
                        }
                        break;

                    case System.Net.HttpStatusCode.InternalServerError: //(500)
                        {
                            errCode = ErrorCode.GOOGLE_SDK_INTERNALSERVERERROR;
                            Thread.Sleep(rand);
                            DoRetry = true;
                        }
                        break;

                    case System.Net.HttpStatusCode.PreconditionFailed: //(412)
                        errCode = ErrorCode.GOOGLE_SDK_MAILBOX_UNAVAILABLE;
                        DoRetry = true;
                        break;

                    case System.Net.HttpStatusCode.RequestEntityTooLarge: //(413)
                        errCode = ErrorCode.GOOGLE_SDK_FILE_TOO_LARGE;
                        DoRetry = false;
                        break;

                    default:
                        {
                            errCode = ErrorCode.GOOGLE_SDK_UNKNOWN_ERROR;
                            DoRetry = false;
                            break;
                        }
                }
                // The raw status is kept on the Error so callers can inspect it even when the code
                // is the unknown or default one.
                Error retError = new Error(errCode, exception);
                retError.HTTPErrorCode = httpErrCode;
                return retError;
            }
            catch (Exception ex)
            {

                Logger.Error("GetErrorCodeObject :- " + ex.ToString());

            }
            // On null, the caller keeps whatever error it held before and its retry flag is
            // unchanged.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult InvokeApiCall<TContext, TResult>(InvokeApi<TResult> InvokeApiFunction, TContext ContextObject)
        {
            // Attempts are counted from 1. The finally block adds one after every attempt, and
            // another attempt runs only while needRetry is set and the counter is at most 5, so
            // five attempts at most unless a network outage resets it.
            int retryCounter = 1;
            // Minutes allowed for one attempt: 5 gives 5 × 60 × 1000 = 300000 ms; a thread abort
            // that is not supported raises it by 10 for later attempts.
            int threadTimeOut = 5;

            // needRetry carries over between attempts; handlers that do not assign it, such as the
            // cancellation and thread-abort ones, reuse the previous attempt's decision.
            bool needRetry = false;
            Error error = null;

            // The first four bytes of a fresh GUID, used only to pair the Start and End log lines
            // of one call.
            uint RequestID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);

            do
            {
                try
                {
                    Thread APIInvokeThread = null;

                    // Make an operation asynchronous
                    Task<TResult> task = new Task<TResult>(() =>
                    {
                        // Captures the worker thread so that a timed-out attempt can abort it.
                        APIInvokeThread = Thread.CurrentThread;
                        TResult result = InvokeApiFunction.Invoke();
                        Logger.Info(RequestID.ToString() + ":   End Time : " + DateTime.Now.TimeOfDay.ToString());
                        Logger.Info(RequestID.ToString() + ": End------------------------------------------------------------------");
                        return result;
                    });
                    try
                    {
                        Logger.Info(RequestID.ToString() + ": Start------------------------------------------------------------------");
                        Logger.Info(RequestID + ":   Start Time : " + DateTime.Now.TimeOfDay + ", Retry Count: " + retryCounter);
                        task.Start();
                        // check timeout exception
                        if (task.Wait(threadTimeOut * 60 * 1000))
                        {
                            // A failure inside the call surfaces from Wait wrapped in
                            // AggregateException, which is handled below.
                            return task.Result;
                        }

                        Logger.Info(RequestID + ":    Timed Out at" + DateTime.Now.TimeOfDay);
                        Logger.Info(RequestID + ": End------------------------------------------------------------------");
                        // A timeout always asks for a retry and records a timeout error, which is
                        // what gets thrown if the attempts run out.
                        needRetry = true;
                        error = new Error(ErrorCode.GOOGLE_SDK_REQUEST_TIMEDOUT, new TimeoutException());

                        // Abort can throw NotSupportedException on runtimes without thread abort;
                        // that skips the dispose and reaches the outer handler, which lengthens
                        // the wait.
                        APIInvokeThread.Abort();
                        task.Dispose();
                        continue;
                    }
                    catch (AggregateException ex)
                    {
                        if (ex.InnerException != null)
                        {
                            // Unwraps so the typed handlers below see the original exception; with
                            // no inner exception the attempt ends with nothing new recorded.
                            throw ex.InnerException;
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    Logger.Error("InvokeApiCall :- ThreadAbortException :-" + ex.ToString());
                    continue;
                }
                catch (NotSupportedException ex)
                {
                    // Only the abort-not-supported message changes state; any other
                    // NotSupportedException retries only if needRetry was already set.
                    if (ex.Message.Contains("Thread abort is not supported"))
                    {
                        Logger.Info("InvokeApiCall :- ThreadAbortNotSuported :-" + ex.ToString());
                        needRetry = true;
                        threadTimeOut += 10;
                    }
                    continue;
                }
                catch (OperationCanceledException ex)
                {
                    Logger.Error("InvokeApiCall :- OperationCanceledException :-" + ex.ToString());
                    error = new Error(ErrorCode.GOOGLE_SDK_OPERATION_CANCELLED, ex);
                    continue;
                }
                catch (GoogleApiException ex)
                {
                    // Network Error Codes 
                    error = GetErrorCodeObject(ex, ref needRetry, ContextObject, retryCounter);
                    continue;
                }
                catch (System.Net.WebException wex)
                {
                    //------------------------ Following while cancelling the request-------------------
                    System.Net.HttpStatusCode? OutErrCode = (wex.Response as System.Net.HttpWebResponse)?.StatusCode;
                    // Checked first: with no network the counter goes back to 1 and the loop
                    // sleeps 10 s, so retries continue without limit while the machine stays
                    // offline.
                    if (!IsInternetAvailable())
                    {
                        Logger.Error("InvokeApiCall :--------- NO INTERNET CONNETCTION");
                        error = new Error(ErrorCode.NETWORK_NOTAVAILABLE, wex);
                        needRetry = true;
                        retryCounter = 1;
                        Thread.Sleep(1000 * 10);
                    }
                    else if (wex.Message.Contains("(308) Resume Incomplete"))
                    {
                        // An incomplete resumable upload keeps needRetry from earlier attempts, so
                        // from a first attempt it ends the loop and is thrown to the caller.
                        error = new Error(ErrorCode.GOOGLE_SDK_RESUMABLE_INCOMPLETE, wex);
                        if (OutErrCode.HasValue)
                            error.HTTPErrorCode = (int)OutErrCode;
                    }
                    else if (wex.Status == (System.Net.WebExceptionStatus)System.Net.HttpStatusCode.InternalServerError && wex.Message.Contains("Backend Error"))
                    {
                        Logger.Error("InvokeApiCall :BACKEND ERROR :" + wex.Message);
                        error = new Error(ErrorCode.GOOGLE_SDK_INTERNALSERVERERROR, wex);
                        needRetry = true;
                    }
                    else if (wex.Status == System.Net.WebExceptionStatus.RequestCanceled)
                    {
                        Logger.Error("InvokeApiCall :REQUEST ABORTED:" + wex.Message);
                        error = new Error(ErrorCode.GOOGLE_SDK_OPERATION_CANCELLED, wex);
                        // A cancelled request is final for an EmailProvider context and retried
                        // for any other.
                        if ("EmailProvider" == GetContextType(ContextObject))
                            needRetry = false;
                        else
                            needRetry = true;
                        if (OutErrCode.HasValue)
                            error.HTTPErrorCode = (int)OutErrCode;
                    }
                    else
                    {
                        // Only WebExceptions carrying an HTTP response are mapped; others keep the
                        // previous error and retry flag.
                        if (wex.Response is System.Net.HttpWebResponse)
                        {
                            error = GetErrorCodeObject(wex, ref needRetry, ContextObject, retryCounter);
                        }
                        if (OutErrCode.HasValue && error != null)
                            error.HTTPErrorCode = (int)OutErrCode;
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    // The innermost exception's text is searched for a 401 marker so that wrapped
                    // authorization failures still reach the token refresh path.
                    var wex = ex.GetBaseException();
                    if (wex != null)
                    {
                        var strEx = wex.ToString().ToUpper();
                        if (strEx.Contains("(401)") || strEx.Contains("UNAUTHORIZED"))
                        {
                            error = GetErrorCodeObject(wex, ref needRetry, ContextObject, retryCounter);
                        }
                    }
                    if (ex.Message.Contains("A Task was cancel."))
                    {
                        Logger.Error("InvokeApiCall :TASK CANCEL :" + ex.Message);
                        error = new Error(ErrorCode.GOOGLE_SDK_OPERATION_CANCELLED, ex);
                        if ("EmailProvider" == GetContextType(ContextObject))
                            needRetry = false;
                        else
                            needRetry = true;
                    }
                    // Runs after the checks above and overrides their error and retry choice when
                    // no network is available.
                    if (!IsInternetAvailable())
                    {
                        error = new Error(ErrorCode.NETWORK_NOTAVAILABLE, ex);
                        needRetry = true;
                        retryCounter = 1;
                        Thread.Sleep(1000 * 10);
                    }
                    // Only when no earlier step or attempt has recorded an error is the failure
                    // marked unknown and final.
                    if (error == null)
                    {
                        error = new Error(ErrorCode.GOOGLE_SDK_UNKNOWN_ERROR, ex);
                        needRetry = false;
                    }
                    continue;
                }
                finally
                {
                    retryCounter++;
                }

            } while (needRetry && retryCounter <= 5);

            // Exhausted or final failures surface as ProviderException; ending without any
            // recorded error, as after an AggregateException with no inner exception, yields the
            // default value.
            if (error != null)
                throw new ProviderException(ErrorCode.API_RETRY_FAILED.ToString(), error);
            return default(TResult);
        }
    }
}
