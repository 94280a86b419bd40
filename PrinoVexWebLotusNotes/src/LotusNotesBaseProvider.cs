/*
 * Base provider for Lotus Notes NSF sources: it keeps a per-user workload database of users,
 * files, folders and items, drives a remote NSF scan service over gRPC, and turns stored records
 * into provider items. SetAuthenticator must run before Initialize, because Initialize builds the
 * logger, the repository and the service wrapper from the authentication config and the user's
 * email ID. Analyze calls VerifyScan. VerifyScan registers local .nsf files when the mailbox is
 * not live, scans each pending file, then rolls file statuses up into the user's status and raises
 * Stopped or Paused. ReadFolder and Read fetch records by numeric ID or return page iterators, and
 * the converters map records to FolderItem or T, with subclasses supplying the workload type.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.ScannerDataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using PrinoVex.Web.DataProvider.Paging;
using System.Net.Http;
using Grpc.Core;
using Grpc.Net.Client;
using WorkLoadType = PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType;

namespace PrinoVex.Web.LotusNotes
{
    /// <summary>
    /// This Class Basically manage all common actions need to implemented for any lotus notes provider.
    /// The common stuff includes all code for 
    ///     -> Scanning 
    ///     -> Reading
    ///     -> Handle Provider Iterator for Enumarete each one.
    ///     
    /// This is a Template Pattern in which subclass can redefine what type of items needs to be access for the given source and destination combination. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class LotusNotesBaseProvider<T> : BaseProvider<T>, ILotusNotesBaseProvider where T : ProviderItem
    {
        #region Variables
        /// <summary>
        /// Path of the NSF file the service connection is currently working on.
        /// CheckCurrentFilePath keeps it and uses it to decide when the connection must be closed.
        /// </summary>
        protected string CurrentNSFFilePath;

        /// <summary>
        /// This object is used for to invoked NSF API services
        /// </summary>
        protected NSFServiceWrapper NSFServiceWrapper;

        /// <summary>
        /// This Object is used to write the log 
        /// </summary>
        internal ILog Logger;

        /// <summary>
        /// lock object reserved for scanning
        /// </summary>
        private static Object LockScan = new Object();


        #endregion


        #region Lotus Notes Scan  Properties
        /// <summary>
        /// Exposes the inherited UserEmailID as a read-only property; every scan request and
        /// converted item uses this same ID.
        /// </summary>
        public string ContextUserEmailID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return UserEmailID;
            }
        }

        /// <summary>
        /// Per-user workload database; Initialize creates it only when nothing was assigned
        /// beforehand, so a repository set through the property takes precedence.
        /// </summary>
        private IScannerFileWorkLoadRepository lotusNotesRepository;
        public IScannerFileWorkLoadRepository LotusNotesRepository
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return lotusNotesRepository;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lotusNotesRepository = value;
            }
        }

        /// <summary>
        /// Filled by SetAuthenticator from the authentication config after authentication has run;
        /// the setter is private, so only that path assigns it.
        /// </summary>
        private string password;
        /// <summary>
        /// This is used to pass password id for External Authentication
        /// </summary>
        public string Password
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return password;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                password = value;
            }
        }
        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected LotusNotesBaseProvider()
        {
            // Loads the scanner data provider assembly from the same directory as the executing
            // assembly, so the repository and model types used below can be resolved at run time.
            Helper.LoadDependentAssemblies(Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString(), "PrinoVex.Web.ScannerDataProvider.dll"));
        }

        #endregion

        /// <summary>
        /// This method is used to log.
        /// </summary>
        /// <param name="LogInfo">holds the log information</param>
        /// <param name="exception">holds the exception</param>
        /// <param name="FileName">filename</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void LogError(LogInformation LogInfo, Exception exception, string FileName)
        {
            // Overwrites ResourceID on the caller's LogInformation before writing, so the passed
            // object is changed by this call.
            LogInfo.ResourceID = FileName;
            LogInfo.WriteErrorLog(exception, Logger);
        }

        #region IProvider

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Error Analyze()
        {
            // VerifyScan registers files and runs the whole scan, so Analyze blocks until scanning
            // finishes, is cancelled, or fails.
            try
            {
                this.VerifyScan();
            }
            catch (Exception ex)
            {
                // Any failure, including a missing NSF folder or a wrapped scan error, becomes a
                // ProviderAnalysisFailed error instead of an exception; a null return means the
                // analysis succeeded.
                return new Error(ErrorCode.ProviderAnalysisFailed, ex);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Close()
        {
            // Uses the wrapper that Initialize creates, so Close expects Initialize to have run.
            // The connection is closed with true here, as on a file change, before the base class
            // closes.
            this.NSFServiceWrapper.Close(true);
            return base.Close();
        }

        #endregion


        #region FolderAccess

        /// <summary>
        /// Read a folder based on the provided ProviderSelect parameters.
        /// </summary>
        /// <param name="ProviderSelect">Parameter to select a particular folder item</param>
        /// <returns>Returns a FolderItem object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            // ItemID must be a decimal integer string, because long.Parse throws on anything else;
            // an unknown ID returns null rather than throwing.
            var LotusNotesDB = this.LotusNotesRepository.WorkLoadFolderRepo.GetByID(long.Parse(ProviderSelect.ItemID));
            if (LotusNotesDB != null)
            {
                // Passing false marks the folder as fully loaded rather than partial data.
                return this.ConvertToProviderItem(LotusNotesDB, false);
            }

            return null;
        }

        /// <summary>
        /// Read List of Folder based on provided ProviderQuery paramters.
        /// </summary>
        /// <param name="ProviderQuery">Parameter to filter out a list of folder to be received.</param>
        /// <returns>Returns folder iterator which contains a list of folder to be provided.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            // The iterator keeps this provider as its context and pages through folders according
            // to the query given to Initialize.
            var FolderIterator = new FolderIterator(this);
            FolderIterator.Initialize(ProviderQuery);
            return FolderIterator;
        }

        #endregion

        #region ItemAccess

        /// <summary>
        /// Read Item based on ProviderSelect
        /// </summary>
        /// <param name="ProviderSelect">Paramter to select a perticular item to be integrated to destination</param>
        /// <returns>Return a item which neeeds to be pushed to destination</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override T Read(ProviderSelect ProviderSelect)
        {
            // Looks the file record up by the numeric ItemID and converts it to T with the default
            // IsPartialData of true.
            var LnDB = this.LotusNotesRepository.WorkLoadFileRepo.GetByID(long.Parse(ProviderSelect.ItemID));
            return this.ConvertToProviderItem(LnDB);
        }

        /// <summary>
        ///  Read the Items based on Folder Item Present...
        /// </summary>
        /// <param name="ProviderQuery">Query which contains the details of items to be integrated</param>
        /// <returns>Return Iterator for the given provider which holds the instance of each item related to the folder.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<T> Read(ProviderQuery ProviderQuery)
        {
            // Same pattern as the folder iterator, but pages through items of type T.
            var PstItemIterator = new ItemIterator(this);
            PstItemIterator.Initialize(ProviderQuery);
            return PstItemIterator;
        }

        #endregion


        #region Authenticator

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<T> SetAuthenticator(IAuthenticator Authenticator)
        {
            // Stores the authenticator in the base class first, then authenticates only if that
            // has not already happened, so calling this twice does not authenticate twice.
            base.SetAuthenticator(Authenticator);
            if (!base.Authenticator.IsAuthenticated)
            { base.Authenticator.Authenticate(); }
            // Read after authentication so the password held in the config is the one in place
            // once Authenticate has run.
            Password = this.Authenticator.AuthenticationConfig.Password;
            return this;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Initialize DB
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<T> Initialize()
        {
            // The logger is built for the current user, so UserEmailID must already be set when
            // Initialize runs.
            Logger = LotusNotesHelper.SetLogger(UserEmailID);
            if (LotusNotesRepository == null)
            {
                // The database path is built from the fixed parts "Users", "Migration_Default",
                // the user's email ID and "NSF", so each user gets a separate file workload
                // database.
                LotusNotesRepository = new ScannerFileWorkLoadRepository(new RepositoryContext(
                                                                                                DataProviderHelper.GetResourceWorkLoadDatabasePath(
                                                                                                                                                       "Users",
                                                                                                                                                       "Migration_Default",
                                                                                                                                                       UserEmailID,
                                                                                                                                                       "NSF"
                                                                                                                                                     ),
                                                                                                ResourceDBType.FileWorkLoad
                                                                                               )
                                                                       );
            }

            // The wrapper is created only once; later Initialize calls keep the existing
            // connection and skip the reset below.
            if (NSFServiceWrapper == null)
            {

                NSFServiceWrapper = new NSFServiceWrapper(Authenticator.AuthenticationConfig);
                NSFServiceWrapper.Initialize(Logger);

                if (ProviderResourceContext.IsRerunFullMigration)
                {
                    // On a full rerun, every user and file status goes back to Pending before any
                    // scan, so VerifyScan and Scan treat all files as unscanned again.
                    ResetScanStatus();
                }
            }

            return base.Initialize();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetScanStatus()
        {
            // Read outside the try, so a failure while fetching the user is not caught here; once
            // inside, errors are logged and not rethrown.
            var user = LotusNotesRepository.UserRepo.GetCurrentUser();
            try
            {
                if (user != null)
                {
                    // Progress messages go through LogError with an empty Exception, so they are
                    // written to the error log with the user's email ID as resource.
                    this.LogError(new LogInformation() { Message = $" Reset Scan Status initiated..." }, new Exception(), this.UserEmailID);
                    user.ScanStatus = ExecutionStatus.Pending;
                    this.LotusNotesRepository.UserRepo.Update(user);

                    // Every file in the repository is reset, not only those linked to the user,
                    // and all of them are written back in one Update call.
                    List<ScannerDataProvider.Model.Resource.File> userFilesToBeUpdated = this.LotusNotesRepository.FileRepo.GetAll().ToList();

                    foreach (var nsfFile in userFilesToBeUpdated)
                    {
                        nsfFile.ScanStatus = ExecutionStatus.Pending;
                    }
                    this.LotusNotesRepository.FileRepo.Update(userFilesToBeUpdated);
                    this.LogError(new LogInformation() { Message = $" Reset Scan Status completed successfully..." }, new Exception(), this.UserEmailID);
                }
            }
            catch (Exception ex)
            {
                this.LogError(new LogInformation() { Message = $"Exception while reseting the User / file(s) Scan Status." }, ex, this.UserEmailID);
            }
        }

        // VerifyScan
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void VerifyScan()
        {
            // Only non-live mailboxes are read from disk: the .nsf files directly under
            // FolderPath\UserEmailID are registered, without looking in subfolders.
            // Directory.GetFiles throws if that folder does not exist, and Analyze turns that into
            // an error.
            if (!Authenticator.AuthenticationConfig.IsLiveMailbox)
            {
                string[] NSFFiles = Directory.GetFiles(Path.Combine(Authenticator.AuthenticationConfig.FileSystem.FolderPath, UserEmailID), "*.nsf");
                User user = new User()
                {
                    SourceEmailID = UserEmailID
                };
                UpdateFiles(user, NSFFiles);
            }

            // The scan runs when the stored user is not yet complete, and it always runs for a
            // live mailbox.
            if (!LotusNotesRepository.UserRepo.IsCompeted() || Authenticator.AuthenticationConfig.IsLiveMailbox)
            {

                //  Invoking the page function for to raise the event migration started...
                this.ProviderResourceContext.RaiseOnProviderProgressEvent(this, new ProviderProgressEventData(ProviderWorloadType.Scanning, this.UserEmailID, ProviderEvent.Started, null));

                // mark the user status to initiated...
                LotusNotesRepository.UserRepo.MarkExecutionStatus(ExecutionStatus.Initiated);
                // Scan already logs and swallows per-file failures, so this catch wraps failures
                // raised outside the per-file loop, such as the file query, as
                // NSFSERVICE_CONNECT_FAILED.
                try
                {
                    this.Scan();
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Request to NSFService Scan is failed ", new Error(ErrorCode.NSFSERVICE_CONNECT_FAILED, ex));
                }
                finally
                {
                    // The scan counts as complete only when no file is left in any status other
                    // than Completed. For example, three files with one still Paused makes the
                    // count 1, so the result is false.
                    bool IsScanCompleted = LotusNotesRepository.FileRepo.GetCount(nsffile => nsffile.ScanStatus != ExecutionStatus.Completed, null) == 0;

                    // Runs in finally, so the user's status is recalculated even when the scan
                    // threw or was cancelled.
                    UpdateUserStatus(IsScanCompleted);

                    //  Invoking the page function for to raise the event migration is completed...

                    if (IsScanCompleted)
                    {
                        // Stopped is raised only for a full completion; any other outcome,
                        // cancellation included, raises Paused.
                        this.ProviderResourceContext.RaiseOnProviderProgressEvent(this, new ProviderProgressEventData(ProviderWorloadType.Scanning, this.UserEmailID, ProviderEvent.Stopped, null));
                    }
                    else
                    {
                        this.ProviderResourceContext.RaiseOnProviderProgressEvent(this, new ProviderProgressEventData(ProviderWorloadType.Scanning, this.UserEmailID, ProviderEvent.Paused, null));
                    }
                }
            }
        }
        /// <summary>
        /// Derives the user's scan status. A true Result sets Completed; otherwise the status comes
        /// from all file statuses, in order: any Initiated, then all Error, then all Completed,
        /// then any Completed or Paused. If no rule matches, the previous status stays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateUserStatus(bool Result)
        {

            // Fetched outside the try, and the Update at the end also runs outside it, so only the
            // status calculation is protected by the catch.
            User user = LotusNotesRepository.UserRepo.GetCurrentUser();
            try
            {
                if (Result)
                {
                    user.ScanStatus = ExecutionStatus.Completed;
                }
                else
                {
                    // Collects one status per file. For example, statuses {Error, Completed,
                    // Pending} contain no Initiated, are not all Error and not all Completed, but
                    // hold a Completed, so the user becomes Paused.
                    List<ExecutionStatus> countOfStatuses = this.LotusNotesRepository.FileRepo.GetAll().Select(File => File.ScanStatus)?.ToList();

                    if (countOfStatuses != null)
                    {
                        if (countOfStatuses.Any(File => File == ExecutionStatus.Initiated))
                        {
                            user.ScanStatus = ExecutionStatus.Initiated;
                        }
                        else if (countOfStatuses.Count(File => File == ExecutionStatus.Error) == countOfStatuses.Count)
                        {
                            user.ScanStatus = ExecutionStatus.Error;
                        }
                        else if (countOfStatuses.Count(File => File == ExecutionStatus.Completed) == countOfStatuses.Count)
                        {
                            user.ScanStatus = ExecutionStatus.Completed;
                        }
                        else if (countOfStatuses.Any(File => File == ExecutionStatus.Completed || File == ExecutionStatus.Paused))
                        {
                            user.ScanStatus = ExecutionStatus.Paused;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(new LogInformation() { Message = $"Exception while updating the User Scan Status." }, ex, this.UserEmailID);
            }

            // The user is saved whether or not the calculation threw, keeping whatever status was
            // set before the failure.
            this.LotusNotesRepository.UserRepo.Update(user);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Scan()
        {
            List<long> FileIDs = null;
            if (Authenticator.AuthenticationConfig.IsLiveMailbox)
            {
                // For a live mailbox the condition is true for every status, so every registered
                // file is scanned again each time.
                FileIDs = LotusNotesRepository.FileRepo.Search(nsffile => nsffile.ScanStatus != ExecutionStatus.Completed || nsffile.ScanStatus == ExecutionStatus.Completed).Select(File => File.ID).ToList();
            }
            else
            {
                // For NSF files on disk, only files not yet Completed are scanned, so a repeated
                // Analyze picks up where the last one stopped.
                FileIDs = LotusNotesRepository.FileRepo.Search(nsffile => nsffile.ScanStatus != ExecutionStatus.Completed).Select(File => File.ID).ToList();
            }


            if (FileIDs != null)
            {
                foreach (long FileID in FileIDs)
                {
                    try
                    {
                        // Cancellation is checked before each file, so a file already being
                        // scanned runs to the end and the loop then returns without scanning the
                        // rest.
                        if (ProviderResourceContext.CancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // A failure on one file is logged with its ID, and the loop goes on to the
                        // next file.
                        this.Scan(FileID);
                    }
                    catch (Exception ex)
                    {
                        this.LogError(new LogInformation()
                        {
                            Message = $"Request to NSFService Scan is failed. For File Id  [ {FileID}]"
                        }, ex, this.UserEmailID);
                    }

                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private NSFScannerResponse Scan(long FileID)
        {
            try
            {
                // Multiplies the 12-hour call deadline. It is captured by the lambda and also
                // passed by ref to the helper, so any change the helper makes is seen by the
                // lambda the next time it runs.
                int ExternalRetryFactor = 1;
                return LotusNotesHelper.InvokeApiCall<NSFScannerResponse>(() =>
                {
                    // Key passed unchanged to the wrapper to pick the service client used for
                    // scanning.
                    var NsfService = "_S";

                    var NsfServiceClient = NSFServiceWrapper.GetLotusNotesService(NsfService);

                    var ScannerRequest = new NSFScannerRequest();

                    ScannerRequest.UserEmailID = this.UserEmailID;
                    // Each attempt builds a new request with a fresh GUID as RequestID, together
                    // with the user and the numeric file ID.
                    ScannerRequest.RequestID = Guid.NewGuid().ToString();
                    ScannerRequest.NSFFileID = FileID;
                    // With a factor of 1 the deadline is 12 hours from the current UTC time; a
                    // factor of 2 would give 24 hours.
                    var CallOptions = new CallOptions(deadline: DateTime.UtcNow.AddHours(12 * ExternalRetryFactor));

                    // Blocks on the async gRPC call through Result, so the calling thread waits
                    // for the whole scan of one file.
                    var CloudMigratorResponse = NsfServiceClient.ScanAsync(ScannerRequest, CallOptions).Result;

                    return CloudMigratorResponse;

                }, NSFServiceWrapper, 28801000, ref ExternalRetryFactor);
            }
            catch (Exception ex)
            {
                // Every failure from the helper is rethrown as a ProviderException; Scan() then
                // catches it, logs it and goes on to the next file.
                throw new ProviderException("Request to NSFService Scan is failed ", new Error(ErrorCode.NSFSERVICE_CONNECT_FAILED, ex));
            }
            finally
            {
                // The connection is closed with false after every file, whether the call succeeded
                // or failed.
                NSFServiceWrapper.Close(false);
            }
        }

        /// <summary>
        /// updates the NSFfiles
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateFiles(User user, string[] NSFFiles)
        {
            // A null array does nothing; an empty array still makes sure the user record exists
            // and saves it.
            if (NSFFiles != null)
            {

                // Looks the user up by SourceEmailID. A new user is inserted as Pending, and an
                // existing one replaces the passed object so its ID and file list are used from
                // here on.
                if (!this.LotusNotesRepository.UserRepo.GetExists(x => x.SourceEmailID == user.SourceEmailID))
                {
                    //USER Not Exists. Create One..
                    user = new User()
                    {
                        SourceEmailID = user.SourceEmailID,
                        ScanStatus = ExecutionStatus.Pending
                    };
                    this.LotusNotesRepository.UserRepo.Insert(user);
                }
                else
                {
                    //Get the User in DB
                    user = this.LotusNotesRepository.UserRepo.Get(x => x.SourceEmailID == user.SourceEmailID);
                }


                // Older user records can lack a file list, so an empty one is created before IDs
                // are added.
                if (user.SourceFiles == null)
                {
                    user.SourceFiles = new SourceFiles() { Files = new List<long>() };
                }


                foreach (string NSFFile in NSFFiles)
                {

                    // Paths are matched exactly, so a file already on record is skipped and a
                    // repeated run never registers the same path twice. Records whose files have
                    // left the disk are kept.
                    var File = this.LotusNotesRepository.FileRepo.Search(file => file.FilePath == NSFFile)?.ToList();

                    if (File == null || File.Count == 0)
                    {

                        var DBFile = new ScannerDataProvider.Model.Resource.File()
                        {
                            FilePath = NSFFile,
                            UserID = user.ID,
                            ScanStatus = ExecutionStatus.Pending
                        };

                        // Any newly found file puts the user back to Pending, so a finished user
                        // is scanned again when new NSF files appear.
                        user.ScanStatus = ExecutionStatus.Pending;
                        this.LotusNotesRepository.FileRepo.Insert(DBFile);

                        // The ID is read from DBFile after Insert and added to the user's file
                        // list; the user record is saved once, after the loop.
                        user.SourceFiles.Files.Add(DBFile.ID);

                    }


                }
                //save the user
                this.LotusNotesRepository.UserRepo.Update(user);
            }
        }

        #endregion

        #region Converter

        /// <summary>
        /// This item Converter converts a FileEntity --> Any Generic Item 
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="Item"></param>
        /// <param name="IsPartialData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true, object EmbeddedItem = null) where TItem : ProviderItem
        {
            // The type check is exact, so a subclass of WorkloadFolder takes the generic path
            // below instead of getting a FolderType.
            if (typeof(WorkloadFolder) == Item.GetType())
            {
                var Folder = this.ConvertToProviderItem<FolderItem>(Item, IsPartialData, EmbeddedItem);
                // The folder type follows the workload type supplied by the subclass; any workload
                // type other than Email, Calendar or Contact leaves FolderType unchanged.
                switch (this.GetLotusDocumentType())
                {
                    case WorkLoadType.Email:
                        Folder.FolderType = FolderType.Email;
                        break;

                    case WorkLoadType.Calendar:
                        Folder.FolderType = FolderType.Calendar;
                        break;

                    case WorkLoadType.Contact:
                        Folder.FolderType = FolderType.Contact;
                        break;
                }

                // The cast through object gives null when TItem cannot hold a FolderItem, instead
                // of throwing.
                return (object)Folder as TItem;
            }

            return this.ConvertToProviderItem<TItem>(Item, IsPartialData, EmbeddedItem);
        }


        /// <summary>
        /// Supplied by each subclass; ConvertToItem uses it to set the type of converted folders.
        /// </summary>
        public abstract WorkLoadType GetLotusDocumentType();

        /// <summary>
        /// This Engine converts a FileEntity data to Item Data for a provider.
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="Item"></param>
        /// <param name="IsPartialData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TItem ConvertToProviderItem<TItem>(FileEntity Item, bool IsPartialData = true, object EmbeddedItem = null) where TItem : ProviderItem
        {
            // TItem must have a public constructor taking the user email ID and the embedded item;
            // otherwise Activator throws and the conversion fails.
            var ProviderItem = Activator.CreateInstance(typeof(TItem), this.UserEmailID, EmbeddedItem) as TItem;
            // IDs become strings, for example a record with ID 42 and ParentID 7 gives ItemID "42"
            // and ParentItemID "7".
            ProviderItem.ItemID = Item.ID.ToString();
            ProviderItem.ParentItemID = Item.ParentID.ToString();
            ProviderItem.ItemName = Item.Name;
            ProviderItem.ItemDateTime = Item.CreatedOn;
            ProviderItem.IsPartialData = IsPartialData;

            return ProviderItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual T ConvertToProviderItem(WorkLoadFile Item, bool IsPartialData = true, object EmbeddedItem = null)
        {
            // Virtual so a subclass can add fields of its own; by default it goes through
            // ConvertToItem, which builds a plain T for a file record.
            return ConvertToItem<T>(Item, IsPartialData, EmbeddedItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual FolderItem ConvertToProviderItem(WorkloadFolder Item, bool IsPartialData = true, object EmbeddedItem = null)
        {
            // Goes through ConvertToItem so the folder gets its FolderType from the subclass's
            // workload type.
            return ConvertToItem<FolderItem>(Item, IsPartialData, EmbeddedItem);
        }

        #endregion

        #region Logger

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void LogItemInfo(LogInformation logInformation)
        {
            // Writes information through the error log with an empty Exception and a null file
            // name, so ResourceID ends up null.
            this.LogError(logInformation, new Exception(), null);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void CheckCurrentFilePath(string NSFFilePath)
        {
            // The first path is simply stored; after that, a call with a different path stores it
            // and closes the connection with true, and a call with the same path does nothing.
            if (string.IsNullOrEmpty(this.CurrentNSFFilePath))
            {
                this.CurrentNSFFilePath = NSFFilePath;
            }
            else
            {
                if (this.CurrentNSFFilePath != NSFFilePath)
                {
                    this.CurrentNSFFilePath = NSFFilePath;
                    this.NSFServiceWrapper.Close(true);
                }
            }
        }

        #region FileIterator

        /// <summary>
        /// This is used for to integrate a new Iterator
        /// </summary>
        public class FolderIterator : BaseIterator<FolderItem>
        {
            /// <summary>
            /// Passes true to the base iterator with this provider as context; ItemIterator differs
            /// only in passing false.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public FolderIterator(LotusNotesBaseProvider<T> Context)
                : base(Context, true)
            {
            }
        }

        /// <summary>
        /// Pages through items of type T for a query, using this provider as context, as set up in
        /// Read(ProviderQuery).
        /// </summary>
        public class ItemIterator : BaseIterator<T>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ItemIterator(LotusNotesBaseProvider<T> Context)
                : base(Context, false)
            {
            }
        }

        #endregion
    }
}
