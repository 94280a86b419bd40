/*
 * Runs one remote call on its own long-running task with a timeout, and retries it after timeouts
 * and after certain gRPC or session failures. InvokeApiCall drives the retry loop. It unwraps
 * inner exceptions and passes them to ProcessException, which classifies them; for deadline or
 * session faults it has HandleServiceExeRetry close or force-close the wrapper's service process
 * before the next try. The caller's ExternalRetryFactor is shared by reference: it stretches each
 * attempt's wait and ends the loop once it reaches 3. If an error was recorded when the loop ends,
 * it is logged and raised as a ProviderException; otherwise the default value is returned.
 */
namespace PrinoVex.Web.LotusNotes
{
    using Grpc.Core;
    using log4net;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PrinoVex.Web.Common;
    using PrinoVex.Web.LotusNotes.NSFServiceContract;

    public static class LotusNotesHelper
    {
        private static ILog Logger = Helper.GetLogger("LotusNotesHelper", "APIHelperLogger", null);

        #region --------------Get Logger ---------------

        /// <summary>
        /// Builds a per-mailbox logger whose folder sits under a Users subfolder named after the
        /// mailbox ID.
        /// </summary>
        internal static ILog SetLogger(string SourceEmailID)
        {
            return Helper.GetLogger($"{SourceEmailID}_LNProvider", "MimeLogger", $@"{"Migration_Default"}{"\\Users"}{"\\" + SourceEmailID}");
        }

        #endregion

        public static TResult InvokeApiCall<TResult>(InvokeApi<TResult> InvokeApiFunction, NSFServiceWrapper ContextObject, int RequestTimeOutMillSeconds, ref int ExternalRetryFactor)
        {
            // LastRetry counts 2, 1, 0, which would allow three passes, but ExternalRetryFactor
            // usually ends the loop sooner: starting at 1 it becomes 2 and then 3, so only two
            // attempts run.
            const int RetryCount = 2;
            var LastRetry = RetryCount;
            var DoRetry = false;
            Error Errorlog = null;
            // Takes the first four bytes of a new GUID as a number that tags every log line of
            // this call, across all retries.
            var RequestID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);
            do
            {
                try
                {
                    // The task records its own thread here so that a call which times out can be
                    // aborted.
                    Thread APIInvokeThread = null;
                    // LongRunning asks the default scheduler for a dedicated thread rather than a
                    // pool thread, so the captured thread runs only this call.
                    var APITask = new Task<TResult>(() =>
                    {
                        APIInvokeThread = Thread.CurrentThread;
                        var Result = InvokeApiFunction();
                        Logger.Info(RequestID + ":   End Time : " + DateTime.Now.TimeOfDay.ToString());
                        Logger.Info(RequestID + ": End------------------------------------------------------------------");
                        return Result;
                    }, TaskCreationOptions.LongRunning);
                    Logger.Info(RequestID + ": Start------------------------------------------------------------------");
                    // The attempt number is RetryCount + 1 - LastRetry, giving 1, 2, 3 on
                    // successive passes.
                    Logger.Info(RequestID + ":   Start Time : " + DateTime.Now.TimeOfDay.ToString() + ", Retry Count: " + (RetryCount + 1 - LastRetry));
                    APITask.Start(TaskScheduler.Default);
                    // The wait grows with the shared factor: with 11000 ms and a factor of 2, the
                    // second attempt waits 22000 ms. If the call faults, Wait throws an
                    // AggregateException, which is handled below.
                    if (APITask.Wait(RequestTimeOutMillSeconds * ExternalRetryFactor))
                    {
                        return APITask.Result;
                    }
                    // Reached only on timeout, which always asks for another pass.
                    Logger.Info(RequestID + ":    Timed Out at" + DateTime.Now.TimeOfDay.ToString());
                    Logger.Info(RequestID + ": End------------------------------------------------------------------");
                    DoRetry = true;
                    try
                    {
                        // Either call can throw, for example Dispose on an unfinished task; such
                        // errors are ignored so the loop can go on.
                        APIInvokeThread?.Abort();
                        APITask?.Dispose();
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                    // A task that faulted just after the timeout has its AggregateException
                    // rethrown into the handler below.
                    if (APITask?.Exception != null)
                    {
                        throw APITask?.Exception;
                    }

                }
                catch (AggregateException ae)
                {
                    // Walks down nested AggregateExceptions to the first inner exception that is
                    // not one; only that exception is classified.
                    while (ae.InnerException != null)
                    {
                        if (ae.InnerException is AggregateException nExceptionObj)
                        {
                            ae = nExceptionObj;
                        }
                        else
                        {
                            // Passes the attempt number so ProcessException can choose between a
                            // normal close and a force close.
                            Errorlog = ProcessException(ae.InnerException, ref DoRetry, ContextObject, RetryCount + 1 - LastRetry);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Other exceptions are recorded without touching DoRetry, so a true value left
                    // by an earlier timeout still allows another pass.
                    Errorlog = new Error(ErrorCode.InvokeAPIServerError, ex);
                }
                finally
                {
                    // Runs on success too, so the caller's factor is one higher after every
                    // attempt, including the one that returned.
                    LastRetry -= 1;
                    ExternalRetryFactor++;
                }
            } while (DoRetry && LastRetry >= 0 && ExternalRetryFactor < 3);
            // An error from any attempt triggers the throw, even if a later attempt only timed
            // out; a run of timeouts alone returns default.
            if (Errorlog != null)
            {
                Logger.Error("InvokeApiCall :- " + Errorlog, Errorlog.ErrorException);
                throw new ProviderException(ErrorCode.InvokeAPIServerError.ToString(), Errorlog);
            }
            return default;
        }

        /// <summary>
        /// Unavailable retries without touching the process. A deadline exceeded or an
        /// uninitialised session restarts the service and retries. Anything else stops retrying and
        /// is recorded as an unknown server error.
        /// </summary>
        private static Error ProcessException(Exception ExceptionObj, ref bool DoRetry, NSFServiceWrapper ContextObject, int RetryCount)
        {
            if(ExceptionObj is RpcException nRpcException && nRpcException.StatusCode == StatusCode.Unavailable)
            {
                DoRetry = true;
                return new Error(ErrorCode.NSFServiceIsUnavailable, ExceptionObj);
            }
            if (ExceptionObj is RpcException rpcException && rpcException.StatusCode == StatusCode.DeadlineExceeded)
            {
                HandleServiceExeRetry(ContextObject, RetryCount);
                DoRetry = true;
                return new Error(ErrorCode.NSFServiceExeTimeOut, ExceptionObj);
            }
            if (ExceptionObj is ProviderException nExceptionObj && nExceptionObj.Error.ErrorCode == ErrorCode.NSFService_NoteSessionNotInitialized)
            {
                HandleServiceExeRetry(ContextObject, RetryCount);
                DoRetry = true;
                return new Error(ErrorCode.NSFService_NoteSessionNotInitialized, ExceptionObj);
            }
            DoRetry = false;
            return new Error(ErrorCode.NSFServertokuServerUnknownError, ExceptionObj);
        }

        /// <summary>
        /// Attempts 1 and 2 close only this wrapper's process and keep its port; later attempts
        /// kill every pooled service process.
        /// </summary>
        private static void HandleServiceExeRetry(NSFServiceWrapper ContextObject, int RetryCount)
        {
            if (RetryCount <= 2)
            {
                Logger.Info("START CLOSE LOTUSNOTESSERVICE");
                ContextObject.Close(false);
                Logger.Info("END CLOSE LOTUSNOTESSERVICE");
            }
            else
            {
                Logger.Info("START FORCECLOSE LOTUSNOTESSERVICE");
                ContextObject.ForceClose();
                Logger.Info("END FORCECLOSE LOTUSNOTESSERVICE");
            }
        }
    }
}
