/*
 * Wraps Entity Framework's SaveChanges in a retry loop for the context classes that derive from
 * it. Concurrency and update exceptions are logged and rethrown at once. Any other exception whose
 * message contains "database is locked" is retried after a random pause, and everything else is
 * logged and rethrown. Name can be set only from derived classes and appears only in the log
 * messages.
 */
using log4net;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.Common;
using System;
using System.Threading;

namespace PrinoVex.Web.DataProvider.Model
{
    public class BaseDbContext : DbContext
    {
        private string _databaseName;
        public string Name { get => _databaseName; protected set => _databaseName = value; }
        /// <summary>
        /// The logger is static, so every context instance writes to the same logger.
        /// </summary>
        private static readonly ILog Logger = Helper.GetLogger("DataBaseOperation", "DataBaseLogger");
        public override int SaveChanges()
        {
            // This allows up to 10 attempts: each lock failure decrements retry, so failures 1 to
            // 9 log a warning and sleep, and the tenth logs an error and rethrows.
            int retry = 10;
            bool retryException = false;
            do
            {
                try
                {
                    retryException = false;
                    return base.SaveChanges();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // DbUpdateConcurrencyException derives from DbUpdateException, so this catch
                    // must come before the next one to keep its own log label.
                    new LogInformation { FunctionName = "BaseDbContext -> SaveChanges() - DbUpdateConcurrencyException", Message = $"Error updating database {Name}" }.WriteErrorLog(ex, Logger);
                    throw;
                }
                catch (DbUpdateException ex)
                {
                    new LogInformation { FunctionName = "BaseDbContext -> SaveChanges() - DbUpdateException", Message = $"Error updating database {Name}" }.WriteErrorLog(ex, Logger);
                    throw;
                }
                catch (Exception ex) //SqliteLockException
                {
                    // Only exceptions that are not a DbUpdateException reach this check, so the
                    // lock retry applies to them alone, and the match is on the message text.
                    if (ex.Message.Contains("database is locked"))
                    {
                        retryException = true;
                        retry--;
                        if (retry == 0)
                        {
                            new LogInformation { FunctionName = "BaseDbContext -> SaveChanges()", Message = $"Retry Completed, Error updating database {Name}" }.WriteErrorLog(ex, Logger);
                            throw;
                        }
                        else
                        {
                            new LogInformation { FunctionName = "BaseDbContext -> SaveChanges()", Message = $"Retry : {retry}, Error updating database {Name}" }.WriteWarningLog(ex, Logger);
                            // Random.Next(100, 600) yields a pause of 100 to 599 ms, which spreads
                            // out retries from several callers.
                            Thread.Sleep(new Random().Next(100, 600));
                        }
                    }
                    else
                    {
                        // Other errors are logged and rethrown to the caller.
                        new LogInformation { FunctionName = "BaseDbContext -> SaveChanges()", Message = $"Error updating database {Name}" }.WriteErrorLog(ex, Logger);
                        throw;
                    }
                }
            } while (retryException && retry > 0);
            // -1 means nothing was saved; every path above returns or throws first.
            return -1;
        }
    }
}
