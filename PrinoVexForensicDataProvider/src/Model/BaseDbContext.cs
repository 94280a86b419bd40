/*
 * Wraps Entity Framework Core saving so that every save first stamps creation and modification
 * times on tracked BaseEntity rows, then retries when the failure message says the database is
 * locked. SaveChanges and SaveChangesAsync share the same loop. OnBeforeSaving runs before each
 * attempt, concurrency and update exceptions are logged and rethrown at once, and lock errors are
 * retried up to ten attempts with a random pause between them. All instances log through one
 * static logger created in the static constructor, and Name labels the context in those log
 * messages.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using PrinoVex.Forensic.Common;
using System.Runtime.CompilerServices;
using System.Linq;

namespace PrinoVex.Forensic.DataProvider.Model
{
public class BaseDbContext : DbContext
    {

        /// <summary>
        /// Hidden from debugger variable windows; the value is seen through Name, which only
        /// derived contexts can set through its protected setter and which is used here only in log
        /// messages.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_Name;

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Name; [MethodImpl(MethodImplOptions.NoInlining)]protected set => m_Name = value; }
        private static readonly ILog Logger;

        [MethodImpl(MethodImplOptions.NoInlining)]
public override int SaveChanges()
        {
            // Ten attempts at most: each lock failure decrements the count, and the tenth failure
            // brings it to 0 and rethrows, so a database that stays locked gets ten attempts with
            // nine pauses between them.
            int retryCount = 10;
            bool MustRetry = false;
            do
            {
                try
                {
                    MustRetry = false;
                    // Timestamps are stamped again on each retry, so an added row's CreatedOn
                    // reflects the attempt that finally succeeds.
                    this.OnBeforeSaving();
                    return base.SaveChanges();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // DbUpdateConcurrencyException derives from DbUpdateException, so this catch
                    // must stay ahead of the next one; both are logged and rethrown without any
                    // retry.
                    new LogInformation()
                    {
                        FunctionName = nameof(BaseDbContext) + " -> SaveChanges() - DbUpdateConcurrencyException",
                        Message = "Error updating database " + this.Name
                    }.WriteErrorLog(ex, Logger); throw;
                }
                catch (DbUpdateException ex)
                {
                    new LogInformation()
                    {
                        FunctionName = nameof(BaseDbContext) + " -> SaveChanges() - DbUpdateException",
                        Message = "Error updating database " + this.Name
                    }.WriteErrorLog(ex, Logger); throw;
                }
                catch (Exception ex)
                {
                    // Lock failures are recognised only by this exact, case-sensitive text in the
                    // exception's own message; a message worded differently, or text found only on
                    // an inner exception, goes to the rethrow branch below.
                    if (ex.Message.Contains("database is locked"))
                    {
                        MustRetry = true;
                        retryCount--;
                        if (retryCount == 0)
                        {
                            new LogInformation()
                            {
                                FunctionName = nameof(BaseDbContext) + " -> SaveChanges()",
                                Message = "Retry Completed, Error updating database " + this.Name
                            }.WriteErrorLog(ex, Logger); throw;
                        }
                        else
                        {
                            new LogInformation()
                            {
                                FunctionName = nameof(BaseDbContext) + " -> SaveChanges()",
                                Message = "Retry : " + retryCount + ", Error updating database " + this.Name
                            }.WriteWarningLog(ex, Logger);
                            // Pauses between 100 and 599 milliseconds, since Random.Next excludes
                            // the upper bound; the random spread keeps competing writers from
                            // retrying in step.
                            System.Threading.Thread.Sleep(new System.Random().Next(100, 600));
                        }
                    }
                    else
                    {
                        // Any other error is logged and rethrown to the caller.
                        new LogInformation()
                        {
                            FunctionName = nameof(BaseDbContext) + " -> SaveChanges()",
                            Message = "Error updating database " + this.Name
                        }.WriteErrorLog(ex, Logger); throw;
                    }
                }

            } while ((MustRetry) && (retryCount > 0));
            // -1 means nothing was saved; every path above returns or throws first.
            return -1;
        }

        /// <summary>
        /// Follows the same retry rules as SaveChanges, passing the cancellation token to each base
        /// save attempt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            int retryCount = 10;
            bool MustRetry = false;
            do
            {
                try
                {
                    MustRetry = false;
                    this.OnBeforeSaving();
                    return await base.SaveChangesAsync(cancellationToken);
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    new LogInformation()
                    {
                        FunctionName = nameof(BaseDbContext) + " -> SaveChangesAsync() - DbUpdateConcurrencyException",
                        Message = "Error updating database " + this.Name
                    }.WriteErrorLog(ex, Logger); throw;
                }
                catch (DbUpdateException ex)
                {
                    new LogInformation()
                    {
                        FunctionName = nameof(BaseDbContext) + " -> SaveChangesAsync() - DbUpdateException",
                        Message = "Error updating database " + this.Name
                    }.WriteErrorLog(ex, Logger); throw;
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("database is locked"))
                    {
                        MustRetry = true;
                        retryCount--;
                        if (retryCount == 0)
                        {
                            new LogInformation()
                            {
                                FunctionName = nameof(BaseDbContext) + " -> SaveChangesAsync()",
                                Message = "Retry Completed, Error updating database " + this.Name
                            }.WriteErrorLog(ex, Logger); throw;
                        }
                        else
                        {
                            new LogInformation()
                            {
                                FunctionName = nameof(BaseDbContext) + " -> SaveChangesAsync()",
                                Message = "Retry : " + retryCount + ", Error updating database " + this.Name
                            }.WriteWarningLog(ex, Logger);
                            System.Threading.Thread.Sleep(new System.Random().Next(100, 600));
                        }
                    }
                    else
                    {
                        new LogInformation()
                        {
                            FunctionName = nameof(BaseDbContext) + " -> SaveChangesAsync()",
                            Message = "Error updating database " + this.Name
                        }.WriteErrorLog(ex, Logger);
                    }
                }

            } while ((MustRetry) && (retryCount > 0));
            return await base.SaveChangesAsync(cancellationToken);
        }


        /// <summary>
        /// Sets audit times for every tracked BaseEntity about to be inserted or updated; entries
        /// in other states, and entities not derived from BaseEntity, are left alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBeforeSaving()
        {
            // Entries() runs change detection by default, so entities edited without an explicit
            // Update call are already in the Modified state when filtered here.
            var entries = ChangeTracker.Entries().Where(e => e.Entity is BaseEntity && (e.State == EntityState.Added || e.State == EntityState.Modified));

            foreach (var entry in entries)
            {
                var entity = (BaseEntity)entry.Entity;
                if (entry.State == EntityState.Added)
                {
                    entity.CreatedOn = System.DateTime.UtcNow;
                    // Copies CreatedOn rather than reading the clock again, so a new row starts
                    // with both times exactly equal.
                    entity.ModifiedOn = entity.CreatedOn;
                }
                else
                    entity.ModifiedOn = System.DateTime.UtcNow;
            }
        }


        /// <summary>
        /// EF Core 3 and later read and write properties through their backing fields; this
        /// model was made for the earlier way, where values are read through the getters (so
        /// BaseEntity.ID fills itself in) and fields are used only while materializing.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.UsePropertyAccessMode(PropertyAccessMode.PreferFieldDuringConstruction);
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// The parameterless base constructor passes no options, so the provider and connection
        /// must be configured in OnConfiguring by a derived context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseDbContext() : base() { }
        
        /// <summary>
        /// Runs once, before the type is first used, so Logger is ready for every save on every
        /// instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static BaseDbContext()
        {
            Logger = Helper.GetLogger("DataBaseOperation", "DataBaseLogger", null);
        }
    }
}
