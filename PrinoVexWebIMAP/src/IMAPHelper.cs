using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.IMAP
{
    /// <summary>
    /// The delegate will be used as wrapper for executing all the IMAP API methods. It returns the result
    /// of the wrapped API call
    /// </summary>
    /// <returns></returns>
    public delegate TResult InvokeApi<TResult>();

    /// <summary>
    /// The IMAP helper class that provides all the supporting methods for the IMAP API methods available in the provider module
    /// </summary>
    public class IMAPHelper
    {
        public const string EMAIL_RESUMEABLE_URL = "https://www.googleapis.com/upload/gmail/v1/users/";
        public const string EMAIL_ATTACHMENT_URL = "https://www.googleapis.com/gmail/v1/users/me/messages/";
        public const string Message_Type = "message/rfc822";
        /// <summary>
        /// 4194304 = 4 * 1024 * 1024.
        /// </summary>
        public const int MAX_MESSAGE_LIMIT = 4194304; //4MB
        public const int CHUNK_SIZE = 10485760; //10 * 1024 * 1024 == 10 MB
        bool m_bStopProcess = false;

        internal Guid m_GUID;
        public Guid m_ReaderGuid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_GUID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_GUID = value; }
        }

        /// <summary>
        /// Checks whether an internet connection is available
        /// </summary>
        /// <returns></returns>
        public static bool IsInternetAvailable()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Only reachability matters here. The response stream is opened and disposed
                    // at once, without being read. Any exception, including DNS or proxy failures,
                    // is reported as no connection.
                    using (client.OpenRead("http://google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Validates the label path
        /// </summary>
        /// <param name="Labelpath"></param>
        /// <returns></returns>
        public static string ValidateLabelPath(string Labelpath)
        {
            // Order matters here. Leading backslashes are stripped first. Slashes inside names
            // then become underscores, so they are not mistaken for separators. Backslash
            // separators become slashes last. For example, "\Inbox/Old\Sub" becomes
            // "Inbox_Old/Sub".
            Labelpath = Labelpath.TrimStart('\\');
            if (Labelpath.Contains("/"))
            {
                Labelpath = Labelpath.Replace('/', '_');
            }

            if (Labelpath.Contains(@"\"))
            {
                Labelpath = Labelpath.Replace(@"\", "/");
            }
            return Labelpath;
        }

        /// <summary>
        /// To reauthenticate the token of the context's authenticator
        /// </summary>
        /// <param name="ContextObject"></param>
        private static bool Reauthenticate<TContext>(TContext ContextObject, Error ErrorObject)
        {
            var ReAuthenticationResult = false;
            try
            {
                // Only a context that implements IProvider<> gets its authenticator token
                // refreshed. Any exception, including one raised by GetGenericTypeDefinition on a
                // non-generic interface, leaves the result false.
                var DeclaredInterfaces = ContextObject.GetType().GetInterfaces();
                for (var i = 0; i < DeclaredInterfaces.Length; ++i)
                    if (DeclaredInterfaces[i].GetGenericTypeDefinition() == typeof(IProvider<>))
                    {
                        ((IAuthenticator)(ContextObject.GetType().GetProperty("Authenticator").GetValue(ContextObject, null))).RefreshToken();
                        ReAuthenticationResult = true;
                        break;
                    }
            }
            catch (Exception Ex)
            {
                ErrorObject = new Error(ErrorCode.REAUTHENTICATE_EXCEPTION_OCCURRED, Ex);
            }
            return ReAuthenticationResult;
        }

        /// <summary>
        /// To get the Context Type of IMAP API
        /// </summary>
        /// <param name="ContextObject"></param>
        /// <returns></returns>
        private static string GetContextType<TContext>(TContext ContextObject)
        {
            return ContextObject.GetType().Name;
        }

        /// <summary>
        /// The entrypoint for invoking any API calls for IMAP APIs. The API calls have been surrounded for retries
        /// </summary>
        /// <typeparam name="TContext"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="InvokeApiFunction"></param>
        /// <param name="ContextObject"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult InvokeApiCall<TContext, TResult>(InvokeApi<TResult> InvokeApiFunction, TContext ContextObject, Chilkat.Imap Imapclient)
        {
            // Retries is decremented in the finally block and the loop runs while it is 0 or more,
            // so there are up to four attempts. delayMilliSec = 3 * 10000 + 0..999, which is 30000
            // to 30999 ms.
            var Retries = 3;
            var ExecuteTryBlock = false;
            Error ErrorOccured = null;
            var RetryDelayBase = 10000;
            var TotalThreadTimeout = 180000;
            int delayMilliSec = Retries * RetryDelayBase + new Random().Next(0, 1000);
            do
            {
                try
                {
                    // The worker thread is captured inside the task so that it can be aborted if
                    // the call overruns the timeout.
                    Thread APIInvokeThread = null;
                    //Create a task that executes the code from the delegate provided
                    var APICallTask = new Task<TResult>(() =>
                    {
                        //Set meta data about the sub thread that executes this task
                        APIInvokeThread = Thread.CurrentThread;
                        return InvokeApiFunction.Invoke();
                    }, TaskCreationOptions.LongRunning);
                    try
                    {
                        APICallTask.Start(TaskScheduler.Default);
                        // The call waits at most 180000 ms (3 minutes) on each attempt.
                        bool is_completed = APICallTask.Wait(TotalThreadTimeout);
                        //The task has successfully completed
                        if (is_completed)
                        {
                            // Some cases the task thread executing the code from the Invokeapifunction 
                            // wont throw exception instead it continues with the code execution forwardly.
                            // So we are adding the additional condiion to check whether we cant exception after the code execution,
                            // the codition checks the chilkat object connectivity,if it is not connected we will throw exception for reconnecting
                            if (Imapclient.IsConnected())
                                return APICallTask.Result;
                            else
                                throw new Exception("IMAP Server Disconnected");
                        }
                        else //Task has not execute successfully within a threshold time. So the sub thread needs to be terminated
                        {
                            ExecuteTryBlock = true; //The request should be retried on the main thread
                            ErrorOccured = new Error(ErrorCode.TASK_CANCELLED_TIME_ELAPSED, new TimeoutException("The API call timed out."));
                            // Thread.Abort is available on .NET Framework. It stops the stuck
                            // worker so that it does not keep holding the Chilkat connection.
                            if (APIInvokeThread != null)
                                APIInvokeThread.Abort(); //Abort the sub thread on which the task ran, so that it does not block the access to the mail server
                            if (APICallTask.IsCompleted)
                                APICallTask.Dispose();
                        }
                    }
                    catch (AggregateException e)
                    {
                        // The inner exception is rethrown so that the outer handler matches on the
                        // real Chilkat message, not on the AggregateException wrapper.
                        if (e.InnerException != null)
                            throw e.InnerException;
                    }
                }
                catch (Exception Ex)
                {
                    // Errors are classified by message text, so these checks depend on the exact
                    // wording of the exceptions.
                    if (Ex.Message.Contains("A Task was cancel."))
                    {
                        ErrorOccured = new Error(ErrorCode.TASK_CANCELLED_TIME_ELAPSED, Ex);
                        ExecuteTryBlock = true;
                    }
                    if (Ex.Message.Contains("Chilkat License Validation failed"))
                    {
                        ErrorOccured = new Error(ErrorCode.CHILKAT_LICENSE_VALIDATION_FAILED, Ex);
                        ExecuteTryBlock = false;
                        throw new ProviderException(ErrorCode.PROVIDER_EXCEPTION_OCCURRED.ToString(), ErrorOccured);
                    }
                    else if (!IsInternetAvailable())
                    {
                        ErrorOccured = new Error(ErrorCode.NO_INTERNET_AVAILABLE, Ex);
                        ExecuteTryBlock = true;
                        // The finally block decrements this to 0, which leaves exactly one more
                        // attempt after an outage.
                        Retries = 1;
                        // The handler waits 30 seconds for the connection to return before testing
                        // it again and re-logging in.
                        System.Threading.Thread.Sleep(30000);
                        if (IsInternetAvailable())
                        {
                            Reauthenticate(ContextObject, ErrorOccured);
                        }
                    }
                    else if (IsInternetAvailable() && !Ex.Message.Contains("Error Get Raw Content") && !Ex.Message.Contains("Error SelectParentFolder"))
                    {
                        ErrorOccured = new Error(ErrorCode.IMAP_API_EXCEPTION_OCCURRED, Ex);
                        // With internet available, a re-login happens only if the client has
                        // dropped. ExecuteTryBlock is not changed here, so the loop continues with
                        // its value from an earlier attempt.
                        if (!Imapclient.IsConnected())
                        {
                            Reauthenticate(ContextObject, ErrorOccured);
                        }
                    }
                    else if (Ex.Message.Contains("Error Get Raw Content"))
                    {
                        System.Threading.Thread.Sleep(delayMilliSec);
                        Reauthenticate(ContextObject, ErrorOccured);
                        ErrorOccured = new Error(ErrorCode.CHILKATAPI_EXCEPTION, Ex);
                        ExecuteTryBlock = true;

                    }
                    else if (Ex.Message.Contains("Error SelectParentFolder"))
                    {
                        Reauthenticate(ContextObject, ErrorOccured);
                        ErrorOccured = new Error(ErrorCode.CHILKATAPI_EXCEPTION, Ex);
                        ExecuteTryBlock = true;
                    }
                    else
                    {
                        ErrorOccured = new Error(ErrorCode.IMAP_API_EXCEPTION_OCCURRED, Ex);
                        ExecuteTryBlock = false;
                    }
                }
                finally
                {
                    // The decrement runs on every pass, whether the attempt succeeded, failed or
                    // timed out.
                    Retries--;
                }

            } while (ExecuteTryBlock && Retries >= 0);

            // A recorded error, a timeout included, is wrapped in a ProviderException.
            if (ErrorOccured != null)
            {
                throw new ProviderException(ErrorCode.PROVIDER_EXCEPTION_OCCURRED.ToString(), ErrorOccured);
            }

            return default(TResult);
        }

        /// <summary>
        /// Reauthenticate method 
        /// </summary>
        /// <typeparam name="TContext"></typeparam>
        /// <param name="ContextObject"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReAuthenticate<TContext>(TContext ContextObject)
        {
        }

        /// <summary>
        /// Creates a chunk URL
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="DocumentID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CreateChunkURL(string URL, string DocumentID)
        {
            // The URL must contain a {0} placeholder to receive DocumentID; without one,
            // DocumentID is silently ignored.
            return string.Format(URL, DocumentID);
        }

        /// <summary>
        /// Creates a Http request object for resumable upload
        /// </summary>
        /// <param name="ChunkURL"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HttpWebRequest CreateHttpWebRequestObj(string ChunkURL, bool isUploadURL)
        {
            HttpWebRequest HttpWebRequestObj = null;
            if(isUploadURL)
                HttpWebRequestObj = (HttpWebRequest)WebRequest.Create(ChunkURL);
            else
                HttpWebRequestObj = (HttpWebRequest)WebRequest.Create(new Uri(ChunkURL));
            HttpWebRequestObj.KeepAlive = true;
            // 500000 ms, which is about 8.3 minutes, applies both to the whole request and to each
            // stream read or write.
            HttpWebRequestObj.Timeout = 500000;
            HttpWebRequestObj.ReadWriteTimeout = 500000;

            HttpWebRequestObj.UseDefaultCredentials = true;
            HttpWebRequestObj.PreAuthenticate = true;
            HttpWebRequestObj.Credentials = CredentialCache.DefaultCredentials;
            // A null Proxy bypasses the system proxy. Turning off Expect100Continue sends the body
            // without waiting for a 100 response.
            HttpWebRequestObj.Proxy = null;
            HttpWebRequestObj.ServicePoint.Expect100Continue = false;
            return HttpWebRequestObj;
        }

        /// <summary>
        /// Used to validate the chilkat license 
        /// </summary>
        internal static void ValidateChilkatLicense()
        {
            Chilkat.Global chilkatglobal = new Chilkat.Global();
            bool success = chilkatglobal.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
            if (success != true)
            {
                throw new Exception("Chilkat Validation failed");
            }
        }
    }
}
