using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PrinoVex.Web.GoogleVault;
using PrinoVex.Web.Common;
using Google.Apis.Vault.v1;
using Google.Apis.Vault.v1.Data;
using Google.Apis.Storage.v1;
using Google.Apis.Download;
using Google.Apis.Storage.v1.Data;
using System.Security.Cryptography;
using Ionic.Zip;

namespace PrinoVex.Web.GoogleVault
{
    /// <summary>
    /// GoogleVaultExports mail, drive, and hangout chats from google vault.
    /// </summary>
    public class GoogleVaultExport
    {

        #region Google Services
        /*
         * Google Vault, Google storage bucket API service
         */
        VaultService VaultServiceInstance;
        StorageService StorageServiceInstance;
        #endregion
        #region Monitoring Exports
        /*
         * This ManualResetEvent is used to handle the concurrent request to google vault API where
         * google vault doesn't embrace
         */
        private static System.Threading.ManualResetEvent manualResetEventObj = new ManualResetEvent(true);
        /*
         * This counter is used to handle the "A concurrent matter modification was detected"
         * to detect the matter is being updated by another thread at the single point of time.
         */
        private static int ConcurrentExportCounter = 0;
        /*
         * This counter is used to handle the "A concurrent matter modification was detected"
         * to detect the export is being created by other thread at the same time.
         */
        private static int ProcessingExportCount = 0;
        #endregion
        #region Required member variable
        /*
         * target mailbox of the data to be exported.
         */
        private readonly string UserEmailID;
        /*
         * Google Vault matter which holds the exports.
         */
        private Matter MatterInstance;
        /*
         * Instance of request which will hold corpus parameter of mailbox.
         */
        private Export ExportInstance;
        #endregion
        #region Default Configuration
        /*
         * Name of the matter used in google vault.
         */
        private string MatterName = "Prinovex Migrator";
        /*
         * Mounts from where the downloaded data will be backuped.
         */
        private string DownloadMount;
        /*
         * Format in which the message will be exported. Only MBOX and PST is supported
         * ExportMode == MBOX ==> backup will be inside a zip format containing mbox file as its content
         * ExportMode == PST ==> backup is itself a pst file
         */
        private string ExportMode;
        /*
         * Content from which the mail will be filtered.
         */
        private string Temrs;
        /*
         * Whether the drafts or mail with no content will be exported.
         */
        private bool ExcludeDrafts = false;
        /*
         * The count of the zip files received in bucket download.
         */
        private int DocumentZipCount = 0;
        /*
         * The count of the PST files received in bucket download.
         */
        private int PSTFileCount = 0;
        /*
         * Defines whether the exported data on google vault will be exported
         * for the set time or not.
         */
        private DateTime? StartTime { get; set; } = null;
        /*
         * Daefines whether the export data from the google vault will be within
         * two end time range
         */
        private DateTime? EndTime { get; set; } = null;
        #endregion

        /// <summary>
        /// Data or Mail?
        /// </summary>
        private WorkLoad Workload { get; set; }
        /// <summary>
        /// Mail Context
        /// </summary>
        private EmailProvider EmailContext { get; set; }
        /// <summary>
        /// Document Context.
        /// </summary>
        private DocumentProvider DocumentContext { get; set; }
        /// <summary>
        /// Internal use only
        /// </summary>
        public static System.Threading.CancellationToken CancellationToken { get; set; }
        /*
         * Cancellation token of the job run by this instance.
         */
        private System.Threading.CancellationToken JobCancellationToken;
        /// <summary>
        /// Initializes the google vault provider instance
        /// </summary>
        /// <param name="Authenticator"></param>
        /// <param name="UserEmailID"></param>
        public GoogleVaultExport(Common.IAuthenticator Authenticator, string UserEmailID)
        {
            DownloadMount = PrinoVex.Web.GoogleVault.Authenticator.FolderPath;
            VaultServiceInstance = new VaultService(new Google.Apis.Services.BaseClientService.Initializer()
            {
                HttpClientInitializer = (Google.Apis.Http.IConfigurableHttpClientInitializer)Authenticator.Credential,
                ApplicationName = Authenticator.AuthenticationConfig.ApplicationName
            });
            StorageServiceInstance = new StorageService(new Google.Apis.Services.BaseClientService.Initializer()
            {
                HttpClientInitializer = (Google.Apis.Http.IConfigurableHttpClientInitializer)Authenticator.Credential,
                ApplicationName = Authenticator.AuthenticationConfig.ApplicationName
            });
            this.UserEmailID = UserEmailID;
        }
        /// <summary>
        /// Initializes provider query.
        /// </summary>
        /// <param name="ProviderQuery"></param>
        public void Initialize(ProviderQuery ProviderQuery)
        {

            if (ProviderQuery.ContentType.Split('/')[0] == "MigrationContent")
            {
                DownloadMount = GoogleVaultConstant.DefaultDownloadPath;
            }
            StartTime = DateTime.SpecifyKind(ProviderQuery.From.Value, DateTimeKind.Utc);
            EndTime = DateTime.SpecifyKind(ProviderQuery.To.Value, DateTimeKind.Utc);
            ExportMode = ProviderQuery.ContentType.Split('/')[1];
        }
        /// <summary>
        /// Exports the mail from the current query of target user is exported from the google vault
        /// Checks whether the mail is exported or not, if not then it creates the export and download the data.
        /// On export completion downloads the data into the download path.
        /// </summary>
        /// <returns>The download path of the exported file.</returns>
        public string GetEmailExportPath(EmailProvider Context)
        {
            PSTFileCount = 0;
            EmailContext = Context;
            Workload = WorkLoad.MAIL;
            CancellationToken = Context.ProviderResourceContext.CancellationToken;
            JobCancellationToken = Context.ProviderResourceContext.CancellationToken;
            return ProcessExport(Workload);
        }
        /// <summary>
        /// Downloads document/data exported from google vault 
        /// Checks whether the mail is exported or not, if not then it creates the export and download the data.
        /// </summary>
        /// <returns>The path of the exported data in the local machine.</returns>
        public string GetDocuentExportPath(DocumentProvider Context)
        {
            DocumentZipCount = 0;
            DocumentContext = Context;
            Workload = WorkLoad.DRIVE;
            CancellationToken = Context.ProviderResourceContext.CancellationToken;
            JobCancellationToken = Context.ProviderResourceContext.CancellationToken;
            return ProcessExport(Workload);
        }
        /// <summary>
        /// Raises the Provider event
        /// </summary>
        /// <param name="EventName">Event to be raised</param>
        /// <param name="EventData">data to be propagated with the eventMethod</param>
        private void RaiseProviderEvent(ProviderEvent EventName, object EventData = null)
        {
            switch (Workload)
            {
                case WorkLoad.DRIVE:
                   DocumentContext.ProviderResourceContext.RaiseOnProviderProgressEvent(
                        DocumentContext,
                        new ProviderProgressEventData(ProviderWorloadType.Document, UserEmailID, EventName, EventData)
                    );
                    break;
                case WorkLoad.MAIL:
                   if (EmailContext.ProjectContent == "DownloadContent")
                   {
                       EmailContext.ProviderResourceContext.RaiseOnProviderProgressEvent(EmailContext,
                              new ProviderProgressEventData(ProviderWorloadType.Email,
                                 UserEmailID,
                                 EventName,
                                   EventData
                                 )
                             );
                    }
                    break;
            }
        }
        /// <summary>
        /// The single most important method.
        /// This methods processes the exports from google vault and returns
        /// the downloaded export path/folder.
        /// This method acts as a backup method as it only downloads the export from the vault
        /// which are not downloaded previously.
        /// This checks for the export exports currently being process by an other service thread or not.
        /// If so then it waits until other exports get completed
        /// If no exports are being process then it process the current export from the Vault
        /// Creates export for the mailbox with specified corpus if not present in the cloud
        /// else check for the current export status, if it is in progress wait for min to recheck the status
        /// If export status completed then download the export from the cloud bucket.
        /// After successful download from the bucket delete the export from the google vault to keep the storage of
        /// vault clean.
        /// </summary>
        /// <param name="workLoad">  </param>
        /// <returns>Exported folder path or file of particular user.</returns>
        private string ProcessExport(WorkLoad workLoad)
        {
            // Runs only while no matter is cached on this instance, so a second call on the same
            // object skips creating, waiting and downloading and returns null.
            if (MatterInstance == null)
            {
                RaiseProviderEvent(ProviderEvent.CreatingMatter);
                // The counter is shared by every instance in the process; a value of 2 or more
                // means another thread is already inside the matter and export creation step.
                if (Interlocked.Increment(ref ConcurrentExportCounter) >= 2)
                {
                    // Reset closes the gate for waiting threads; the finally block below is what
                    // opens it again after the current creator finishes.
                    manualResetEventObj.Reset();
                }
                // A thread claims the step by moving the count from 0 to 1; a waiter rechecks it
                // after every wake and sleeps 31 seconds each round, so creations across threads
                // are spread out instead of overlapping on the same matter.
                while (Interlocked.CompareExchange(ref ProcessingExportCount, 1, 0) != 0)
                {
                    manualResetEventObj.WaitOne();
                    Thread.Sleep(GoogleVaultConstant.SleepTimer);

                }
                try
                {
                    // Pauses 31 seconds before every matter and export creation, even with no
                    // other thread running, so consecutive matter changes are spaced apart.
                    Thread.Sleep(GoogleVaultConstant.SleepTimer);
                    MatterInstance = CreateMatterInstance();
                    ExportInstance = CreateExportInstance(workLoad);
                }
                finally
                {
                    // These decrements run even when creation throws; without them the shared
                    // counters stay high and later threads keep waiting on the loop above.
                    Interlocked.Decrement(ref ProcessingExportCount);
                    Interlocked.Decrement(ref ConcurrentExportCounter);
                    manualResetEventObj.Set();
                }

                if (ExportInstance != null)
                {
                    ExportStatus status;
                    // If the status text matches no enum member, TryParse leaves the default value
                    // EXPORT_STATUS_UNSPECIFIED, which is not COMPLETED, so the loop keeps
                    // polling.
                    Enum.TryParse(ExportInstance.Status, out status);
                    // Polls once every 60 seconds; cancellation is checked only between polls, so
                    // a stop can wait up to a minute.
                    int RetryAfter = 60000;
                    while (status != ExportStatus.COMPLETED)
                    {
                        // Returning here skips the finally below, so the export stays in the vault
                        // and a later run can pick it up by name.
                        if (JobCancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }
                        Thread.Sleep(RetryAfter);
                        ExportInstance = GoogleVaultHelper.InvokeApiCall(
                            () =>
                            {
                                return VaultServiceInstance.Matters.Exports.Get(MatterInstance.MatterId, ExportInstance.Id).Execute();
                            }
                       , this);
                        Enum.TryParse(ExportInstance.Status, out status);
                        // A failed export ends the run with an exception; it is not deleted here,
                        // but GetExport deletes a failed export of the same name on the next run.
                        if (status == ExportStatus.FAILED)
                        {
                            throw new ProviderException("Export Failed"
                              , new Error(ErrorCode.UnKnownError, null)
                          );
                        }
                        // Reports the number of artifacts exported so far on each poll; the count
                        // is 0 when the stats hold no value.
                        RaiseProviderEvent(ProviderEvent.CreatingExport,
                            new
                            {
                                ExportedCount = ExportInstance.Stats.ExportedArtifactCount.GetValueOrDefault()
                            }
                            );
                    }

                    RaiseProviderEvent(ProviderEvent.DownloadingCompleted);
                    try
                    {
                        // An export with no files in its storage sink falls through to return
                        // null, and the export is still deleted by the finally block.
                        if (ExportInstance?.CloudStorageSink?.Files?.Count > 0)
                        {

                            // Files are staged in a temporary folder named after the export; the
                            // lasting output goes into the per-user folder that is returned below.
                            string DownloadLocation = this.DownloadMount + "/" + ExportInstance.Name;
                            if (!Directory.Exists(DownloadLocation))
                            {
                                Directory.CreateDirectory(DownloadLocation);
                            }
                            RaiseProviderEvent(ProviderEvent.DownloadingFilesFromBucket);

                            int FileCount = 0;
                            foreach (CloudStorageFile item in ExportInstance.CloudStorageSink.Files)
                            {
                                // A cancellation during download returns before the count check,
                                // but the finally block still deletes the export, so the files
                                // already downloaded are kept only locally.
                                if (JobCancellationToken.IsCancellationRequested)
                                {
                                    return null;
                                }

                                // Any download or checksum failure throws here, which skips the
                                // return below while still deleting the export in the finally
                                // block.
                                DownloadExportedFile(workLoad, DownloadLocation, item.BucketName, item.ObjectName);
                                FileCount++;
                            }
                            
                            RaiseProviderEvent(ProviderEvent.DownloadingFilesFromBucketCompleted);

                            // The path is returned only when every listed file was processed; the
                            // staging folder is removed only in that case.
                            if (FileCount == ExportInstance.CloudStorageSink.Files.Count)
                            {
                                DeleteDownloadedFiles(DownloadLocation);
                                // The returned folder is built the same way as the targets used by
                                // the drive move and the mail rename, so it points at the unpacked
                                // content.
                                return (DownloadMount + "/" + this.UserEmailID + "/" + Workload.ToString());
                            }

                        }
                    }
                    finally
                    {
                        // Runs on success, on cancellation during download and on a thrown error,
                        // so each run of this block removes its export from the vault.
                        DeleteExport(ExportInstance);
                    }
                }

            }
            return null;
        }
        /// <summary>
        /// Creates the current export instance
        /// </summary>
        /// <param name="workLoad"></param>
        /// <returns></returns>
        private Export CreateExportInstance(WorkLoad workLoad)
        {
            string ExportName = "Export_" + workLoad.ToString() + "_" + this.UserEmailID;
            RaiseProviderEvent(ProviderEvent.CreatingExport);
            Export exportInstance = GetExport(MatterInstance, ExportName);
            // Reusing an existing export by name is what lets a run resume after a restart instead
            // of starting a second export.
            return exportInstance == null ? CreateExport(workLoad, ExportName) : exportInstance;
        }
        /// <summary>
        /// Deletes the downloaded bucket and raises the deletion event
        /// </summary>
        private void DeleteDownloadedFiles(string DownloadLocation)
        {
            // Deletes the whole staging folder, including anything not moved out of it, before
            // raising the completion event.
            Directory.Delete(DownloadLocation, recursive: true);
            int PSTCount = 0;
            var TotalSize = ExportInstance.Stats.SizeInBytes.GetValueOrDefault();
            var TotalFile = ExportInstance.Stats.ExportedArtifactCount.GetValueOrDefault();
            var DownloadPath = DownloadMount + "/" + UserEmailID + "/" + Workload.ToString();
            if (Workload == WorkLoad.MAIL)
            {
                // The PST count is reported only for mail; for drive the value stays 0.
                PSTCount = PSTFileCount;
            }
            RaiseProviderEvent(ProviderEvent.DeletingBucketLocalFiles,
               new
               {
                   PSTFilePath = PSTCount,
                   Filecount = TotalFile,
                   ActualDownloadPath = DownloadPath,
                   Size = TotalSize,
               }
             );
        }
        /// <summary>
        /// Deletes the export from the vault once it's download from bucket
        /// </summary>
        /// <param name="Export"></param>
        private void DeleteExport(Export Export)
        {
            GoogleVaultHelper.InvokeApiCall(
                () =>
                {
                    return VaultServiceInstance.Matters.Exports.Delete(
                        Export.MatterId,
                        Export.Id
                     ).Execute();
                }
            , this);
        }
        /// <summary>
        /// Checks whether the matter is present or not, if present return same matter else creates one.
        /// </summary>
        /// <returns></returns>
        private Matter CreateMatterInstance()
        {
            Matter matter = GetMatter();
            return matter == null ? (CreateMatter()) : (matter);
        }
        /// <summary>
        /// Gets the matter with the same name, ignoring closed and deleted matters.
        /// </summary>
        /// <returns>instance of google vault matter</returns>

        private Matter GetMatter()
        {
            try
            {
                ListMattersResponse MatterListResponse = null;
                MattersResource.ListRequest MatterListRequest = null;
                do
                {
                    MatterListResponse = GoogleVaultHelper.InvokeApiCall(
                    () =>
                    {
                        if (MatterListRequest == null)
                        {
                            MatterListRequest = VaultServiceInstance.Matters.List();
                            MatterListRequest.PageSize = 100;
                        }
                        else
                        {
                            MatterListRequest.PageToken = MatterListResponse.NextPageToken;
                        }
                        return MatterListRequest.Execute();
                    }, this);
                    // A page with no matters ends the search at once and returns null, even if
                    // later pages could exist.
                    if (MatterListResponse.Matters == null)
                    {
                        return null;
                    }
                    foreach (var matter in MatterListResponse.Matters)
                    {
                        // Only matters that are not closed or deleted are reused; a closed matter
                        // with the same name is skipped and a new one gets created.
                        if (matter.State == MatterState.CLOSED.ToString() || matter.State == MatterState.DELETED.ToString())
                        {
                            /*
                             * Ignore deleted/Closed Matters
                             */
                            continue;
                        }
                        // Matches on the exact fixed name, so every user and thread shares one
                        // matter and its exports.
                        if (matter.Name == MatterName)
                        {
                            return matter;
                        }
                    }

                } while (MatterListResponse.NextPageToken != null);
                return null;
            }
            catch (Exception err)
            {
                throw new ProviderException("Error Gettting Matter"
              , new Error(ErrorCode.UnKnownError, err)
            );
            }
        }

        /// <summary>
        /// Creates the instance of google matter to process the further calls of export.
        /// </summary>
        /// <returns> Google Vault Matter data structure</returns>
        private Matter CreateMatter()
        {
            return GoogleVaultHelper.InvokeApiCall(
                () =>
                {
                    return VaultServiceInstance.Matters.Create(new Matter { Name = MatterName }).Execute();
                }
            , this);
        }
        /// <summary>
        /// Creates/gets the Export instance query base on the matter.
        /// Searching for mail or drive or messages is query.
        /// </summary>
        /// <returns>Instance of the google export data structure</returns>
        private Export GetExport(Matter Matter, string ExportName)
        {
            try
            {
                ListExportsResponse ExportListResponse = null;
                ExportsResource.ListRequest ExportListRequest = null;
                do
                {
                    if (ExportListRequest == null)
                    {
                        ExportListRequest = VaultServiceInstance?.Matters?.Exports?.List(Matter.MatterId);
                        ExportListRequest.PageSize = 50;
                    }
                    else
                    {
                        ExportListRequest.PageToken = ExportListResponse.NextPageToken;
                    }
                    ExportListResponse = GoogleVaultHelper.InvokeApiCall(
                    () => ExportListRequest.Execute()
                    , this);

                    // A page with no exports ends the search and leads to a new export being
                    // created.
                    if (ExportListResponse.Exports == null)
                    {
                        break;
                    }

                    Export Export = ExportListResponse?.Exports?.Where(
                       exportItem => exportItem.Name == ExportName
                       )?.FirstOrDefault();
                    if (Export != null)
                    {
                        // A failed export is deleted and treated as absent, so a new export with
                        // the same name gets created in its place.
                        if (Export.Status == ExportStatus.FAILED.ToString())
                        {
                            DeleteExport(Export);
                            break;
                        }
                        return Export;
                    }
                } while (ExportListResponse.NextPageToken != null);

                return null;
            }
            catch (Exception err)
            {
                throw new ProviderException("Error Getting Export"
              , new Error(ErrorCode.UnKnownError, err)
            );
            }

        }
        /// <summary>
        /// Sets the query for an export
        /// </summary>
        /// <param name="workLoad"></param>
        /// <param name="export"></param>
        private void SetExportQuery(WorkLoad workLoad, ref Export export)
        {
            AccountInfo accountInfo = new AccountInfo //To search for the content of target email ID
            {
                Emails = new List<string>()
            };
            accountInfo.Emails.Add(UserEmailID);
            switch (workLoad)
            {
                case WorkLoad.DRIVE:
                    // Drive exports are limited to the user's own account, leave out shared drives
                    // and leave out access information.
                    export.Query = new Query
                    {
                        Corpus = "DRIVE",
                        DataScope = DataScope.ALL_DATA.ToString(),
                        AccountInfo = accountInfo,
                        StartTime = this.StartTime,
                        EndTime = this.EndTime,
                        SearchMethod = "ACCOUNT",
                        DriveOptions = new DriveOptions()
                        {
                            IncludeSharedDrives = false,
                        },
                    };
                    export.ExportOptions = new ExportOptions()
                    {
                        DriveOptions = new DriveExportOptions()
                        {
                            IncludeAccessInfo = false
                        },
                    };
                    break;
                case WorkLoad.MAIL:
                    export.Query = new Query
                    {
                        Corpus = workLoad.ToString(),
                        DataScope = DataScope.ALL_DATA.ToString(),
                        AccountInfo = accountInfo,
                        StartTime = this.StartTime,
                        EndTime = this.EndTime,
                        SearchMethod = "ACCOUNT",
                        MailOptions = new MailOptions()
                        {
                            ExcludeDrafts = false
                        }
                    };
                    export.ExportOptions = new ExportOptions()
                    {
                        MailOptions = new MailExportOptions()
                        {
                            ExportFormat = ExportMode,
                        }
                    };
                    break;
            }
        }
        /// <summary>
        /// Creates the export and return its instance.
        /// </summary>
        /// <param name="workLoad"></param>
        /// <param name="ExportName"></param>
        /// <returns>Instance of the google export data structure</returns>
        private Export CreateExport(WorkLoad workLoad, string ExportName)
        {
            Export export = new Export()
            {
                Name = ExportName,
            };
            SetExportQuery(workLoad, ref export);
            try
            {
                return GoogleVaultHelper.InvokeApiCall(
                   () => VaultServiceInstance.Matters.Exports.Create(export, MatterInstance.MatterId).Execute()
               , this);
            }
            catch (Exception err)
            {

                throw new ProviderException("Error Creating Export"
               , new Error(ErrorCode.UnKnownError, err)
             );
            }

        }
        /// <summary>
        /// Downloads the Exported files for the vault
        /// </summary>
        /// <param name="workLoad"></param>
        /// <param name="downloadLocation"></param>
        /// <param name="bucketName"></param>
        /// <param name="objectName"></param>
        /// <returns>True if downloads successfully</returns>
        private bool DownloadExportedFile(WorkLoad workLoad, string downloadLocation,
                                   string bucketName, string objectName)
        {

            try
            {
                string fileDownloadName = null;

                Google.Apis.Storage.v1.Data.Object BucketObject = GoogleVaultHelper.InvokeApiCall(
                () => StorageServiceInstance.Objects.Get(bucketName, objectName).Execute()
                , this);
                if (BucketObject.ContentDisposition != null)
                {
                    var DispositionParticals = BucketObject.ContentDisposition.Split(';');
                    if (DispositionParticals.Length > 0)
                    {
                        foreach (var DispositionPartical in DispositionParticals)
                        {
                            var split = DispositionPartical.Split('=');
                            // Picks the filename part of the content disposition; for a header
                            // like attachment; filename=a.zip the split gives "filename" and
                            // "a.zip". A value containing a second '=' is skipped.
                            if (split.Length == 2 && split[0].ToUpper().Equals("FILENAME"))
                            {
                                fileDownloadName = split[1];
                            }
                        }
                    }
                }
                if (fileDownloadName == null)
                {
                    // Falls back to the last path segment of the object name, for example
                    // a/b/c.zip gives c.zip.
                    fileDownloadName = BucketObject.Name.Substring(BucketObject.Name.LastIndexOf("/") + 1);
                }

                string completeSingleFilePath = downloadLocation + "/" + fileDownloadName;
                var mediaDownloader = new MediaDownloader(StorageServiceInstance);
                // A file that is already present with a matching MD5 is not downloaded again; one
                // that does not match is deleted first.
                if (!IsFileDownloadedAndValid(completeSingleFilePath, BucketObject.Md5Hash, true))
                {
                    IDownloadProgress progress = null;
                    do
                    {
                        // OpenWrite does not truncate, so the mismatched copy has to be deleted by
                        // the check above; otherwise old bytes could remain past the end of a
                        // shorter download.
                        using (var outputFile = System.IO.File.OpenWrite(completeSingleFilePath))
                        {
                            progress = GoogleVaultHelper.InvokeApiCall(
                               () => mediaDownloader.Download(BucketObject.MediaLink, outputFile)
                           , this);
                        }
                        // A failed download without an exception is not thrown; the checksum check
                        // below then fails and the download is tried again without limit.
                        if (progress.Status == DownloadStatus.Failed)
                        {
                            if (progress.Exception != null)
                            {
                                File.Delete(completeSingleFilePath);
                                throw progress.Exception;
                            }

                        }
                    } while (!IsFileDownloadedAndValid(completeSingleFilePath, BucketObject.Md5Hash, true));
                }

                if (BucketObject.ContentType.ToUpper() == "APPLICATION/ZIP")
                {
                    // Each zip unpacks into a folder named after the zip without its extension,
                    // next to it in the staging folder.
                    string extractedPath = Path.GetFullPath(downloadLocation) + "/" + Path.GetFileNameWithoutExtension(completeSingleFilePath);
                    var zip = new ZipFile(completeSingleFilePath);
                    zip.ExtractAll(extractedPath);
                    zip.Dispose();
                    File.Delete(completeSingleFilePath);
                    if (Directory.Exists(extractedPath))
                    {
                        switch (workLoad)
                        {
                            case WorkLoad.DRIVE:
                                string DownloadFolder = DownloadMount + "/" + UserEmailID + "/" + Workload.ToString();
                                if (!Directory.Exists(DownloadFolder))
                                {
                                    Directory.CreateDirectory(DownloadFolder);
                                }
                                // The target folder name is the number of entries already there
                                // plus one, for example 3 entries give folder 4, so repeated
                                // exports add folders instead of overwriting.
                                var FileCount = Directory.GetFileSystemEntries(DownloadFolder).Count();
                                FileCount++;
                                Directory.Move(extractedPath, DownloadFolder + "/" + FileCount);
                                break;
                            case WorkLoad.MAIL:
                                // Mail exports hold inner zips; each one is unpacked and its
                                // result is renamed into the per-user folder.
                                ExtractAllZipsFile(extractedPath);
                                break;
                            default:
                                break;
                        }
                    }
                }
                return true;
            }
            catch (Exception err)
            {

                throw new ProviderException("Error Downloading Export File"
               , new Error(ErrorCode.UnKnownError, err)
             );
            }

        }
        /// <summary>
        /// Copy all of the PST file to the defined folder with appropriate rename.
        /// </summary>
        /// <param name="FolderPath">Extracted folder path</param>
        private void ExtractAllZipsFile(string FolderPath)
        {
            var root = new DirectoryInfo(FolderPath);
            // Goes through every nested zip; the result of each one is handled by the steps below.
            foreach(var file  in root.GetFiles("*.zip", SearchOption.AllDirectories)
              )
                {
                    using (var zip = new ZipFile(file.FullName))
                    {
                        // Inner zips are unpacked into the outer folder, and the move below
                        // assumes this creates a file named after the inner zip without its
                        // extension.
                        zip.ExtractAll(FolderPath);
                    }

                    string extractedZipFileDir = Path.GetDirectoryName(file.FullName) + "/" + Path.GetFileNameWithoutExtension(file.FullName);
                    string DownloadFolder = DownloadMount + "/" + UserEmailID + "/" + Workload.ToString();
                    File.Delete(file.FullName);
                    if (!Directory.Exists(DownloadFolder))
                    {
                        Directory.CreateDirectory(DownloadFolder);
                    }
                    var FileCount = new DirectoryInfo(DownloadFolder)
                        .GetFiles()
                        .Where(f => f.Name.Contains(UserEmailID))
                        .Count();
                    FileCount++;
                    string actualSavedFile = DownloadFolder + "/" + UserEmailID + FileCount + "."+ExportMode.ToLower() ;
                    if (File.Exists(actualSavedFile))
                    {
                        File.Delete(actualSavedFile);
                    }
                    // File.Move is used, so the unpacked entry at that path must be a file and not
                    // a folder.
                    System.IO.File.Move(extractedZipFileDir, actualSavedFile);
                    PSTFileCount++;
                }
        }
 /// <summary>
        /// Checks whether the file exists and have the same md5Hash value as the passed one.
        /// </summary>
        /// <param name="FilePath">Downloaded file obect</param>
        /// <param name="Md5Hash">MD5 hash of the object in the remote source</param>
        /// <param name="DeleteIfNotValidFile">IF given MD5 file is not equal to donwloaded object then delete the file</param>
        /// <returns></returns>

        private static bool IsFileDownloadedAndValid(string FilePath, string Md5Hash, bool DeleteIfNotValidFile)
        {
            if (System.IO.File.Exists(FilePath))
            {
                string UploadMd5Hash = null;
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream stream = File.OpenRead(FilePath))
                    {
                        // Compares a base64 MD5 because storage objects report their MD5 in base64
                        // form.
                        UploadMd5Hash = Convert.ToBase64String(md5.ComputeHash(stream));
                    }
                }
                if (UploadMd5Hash == Md5Hash)
                {
                    return true;
                }
                if (DeleteIfNotValidFile)
                {
                    File.Delete(FilePath);
                }
            }
            return false;
        }
        /// <summary>
        /// Matter State
        /// </summary>
        private enum MatterState
        {
            STATE_UNSPECIFIED = 0,
            OPEN = 1,
            CLOSED = 2,
            DELETED = 3
        }
        /// <summary>
        /// Export Status
        /// </summary>
        private enum ExportStatus
        {
            EXPORT_STATUS_UNSPECIFIED = 0,
            COMPLETED = 1,
            FAILED = 2,
            IN_PROGRESS = 3
        }
        /// <summary>
        /// Export Data Scope
        /// </summary>
        private enum DataScope
        {
            DATA_SCOPE_UNSPECIFIED = 0,
            ALL_DATA = 1,
            HELD_DATA = 2,
            UNPROCESSED_DATA = 3
        }

        /// <summary>
        /// Export Work load
        /// </summary>
        private enum WorkLoad
        {
            CORPUS_TYPE_UNSPECIFIED = 0,
            DRIVE = 1, //To Export Document
            MAIL = 2, // To EXport Maill
            GROUPS = 3,
            HANGOUTS_CHAT = 4
        }
    }
}
