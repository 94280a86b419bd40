using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.FileSystem;
using PrinoVex.Web.ProviderFacade;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// This Class is used for handle each Resource Execution
    /// </summary>
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        #region propertyDeclaration
        private readonly object UniqueNameLock = new object();

        #endregion
        #region constants

        #endregion
        #region constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Handler(long ProjectID, IProviderFacade Source, IProviderFacade Destination, IRepository Repository,
            ResourceDBParam ResourceDBParam = null
            )
            : base(ProjectID, Source, Destination, Repository, ResourceDBParam)
        {

        }
        #endregion
        #region methodsProtectedOverridedFromHandler


        #region methodsProtectedOverrided

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessEmailItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteEmailTask)
        {
            EmailItem SourceEmailItem = null;
            Error ResultErrorObj = null;
            object objThread = null;
            try
            {
                // Cancellation returns null, not an error, so a stopped job does not mark this
                // item as failed.
                if (CancellationToken.IsCancellationRequested)
                {
                    return null;
                }
                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceEmailItem = (EmailItem)ItemContextObj.SourceItem;
                    }
                    // An item passed in with only partial data is read again in full from the
                    // source. A missing item is read as well. Either way the write always gets the
                    // complete email.
                    if (SourceEmailItem == null || (SourceEmailItem != null && SourceEmailItem.IsPartialData))
                    {
                        SourceEmailItem = Context.Source.ReadEmail(new ProviderSelect(ItemContextObj.SourceID)
                        {
                            ParentID = ItemContextObj.Folder?.SourceID
                        });
                    }
                    ItemContextObj.SourceItem = SourceEmailItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Email Read", HandlerLogger);
                }
                catch (ProviderException PEx)
                {
                    ResultErrorObj = new Error(ErrorCode.GeneralException, PEx);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessEmailItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.Email.ToString(),
                        Message = "Email read failed "
                    }, PEx, HandlerLogger);
                    return ResultErrorObj;

                }
                // Only the Google source supplies a parent item ID worth recording. It is stored
                // on the processed record so the link can be rebuilt on the destination.
                if (Source is GoogleFacade)
                {
                    if (SourceEmailItem?.ParentItemID != null)
                    {
                        ItemContextObj.ProcessedItemRecord.SourceParentID = SourceEmailItem.ParentItemID;
                    }
                }
                // The thread lookup happens here on the calling thread. The background write then
                // receives the thread object and never touches the shared thread state itself.
                if (SourceEmailItem.ThreadID != null)
                {
                    objThread = Context.ResourceContext.GetEmailThread(SourceEmailItem.ThreadID);
                }

                // The previous write must finish, and its error must be checked, before a new task
                // replaces it. Otherwise that task would be dropped unobserved and its failure
                // lost.
                if (WriteEmailTask != null)
                {
                    if (WaitForAsyncTask(Context, WorkLoadType.Email, WriteEmailTask, out ResultErrorObj))
                        return ResultErrorObj;
                }
                // The write runs in the background so the caller can read the next email while
                // this one is written. The task goes back through the ref parameter, and the next
                // call waits on it before it starts another one. At most one email write is in
                // flight per caller.
                WriteEmailTask = new Task<Error>(() =>
                {
                    return new EmailWriteState { Owner = this, SourceEmailItem = SourceEmailItem, ItemContextObj = ItemContextObj, Context = Context, objThread = (DataProvider.Model.Resource.Thread)objThread }.WriteEmail();
                });
                WriteEmailTask.Start();

                return ResultErrorObj;
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.GeneralException, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessEmailItem",
                    ItemID = SourceEmailItem?.ItemID,
                    WorkLoadType = WorkLoadType.Email.ToString(),
                    Message = "Email read failed "
                }, ex, HandlerLogger);
                return ResultErrorObj;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessCalendarItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteTask)
        {
            CalendarItem SourceCalendarItem = null;
            Error ResultErrorObj = null;
            string SourceItemTimeZone;
            try
            {
                if (CancellationToken.IsCancellationRequested)
                {
                    return null;
                }
                try
                {

                    SourceCalendarItem = Context.Source.ReadCalendar(new ProviderSelect(ItemContextObj.SourceID)
                    {
                        ParentID = ItemContextObj.Folder?.SourceID
                    });
                    // The time zone must be taken before SourceItem is overwritten two lines
                    // below. It comes from the item first passed in, or from the processed
                    // record's ContextData when that item is null. A fresh read alone would not
                    // carry it.
                    SourceItemTimeZone = ((CalendarItem)ItemContextObj.SourceItem)?.TimeZone ?? ItemContextObj.ProcessedItemRecord.ContextData;
                    SourceCalendarItem.TimeZone = SourceItemTimeZone;
                    ItemContextObj.SourceItem = SourceCalendarItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Calendar Read", HandlerLogger);
                }
                catch (ProviderException PEx)
                {
                    ResultErrorObj = new Error(ErrorCode.GeneralException, PEx);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessCalendarItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.Calendar.ToString(),
                        Message = "Calendar read failed "
                    }, PEx, HandlerLogger);
                    return ResultErrorObj;

                }
                if (WriteTask != null)
                {
                    if (WaitForAsyncTask(Context, WorkLoadType.Calendar, WriteTask, out ResultErrorObj))
                        return ResultErrorObj;
                }
                // Same pipelining as for email: the next calendar read overlaps this background
                // write, and the previous write is awaited first.
                WriteTask = new Task<Error>(() =>
                {
                    return ProcessCalendarItem(Context, ItemContextObj);
                });
                WriteTask.Start();
                return ResultErrorObj;
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.GeneralException, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessCalendarItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = WorkLoadType.Calendar.ToString(),
                    Message = "Calendar read failed "
                }, ex, HandlerLogger);
                return ResultErrorObj;
            }
        }
        /// <summary>
        /// Uploads each calendar attachment as a document and then replaces the event's attachment
        /// list with the destination copies. This lets the written event point at files that
        /// already exist on the destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error AddAttachment(ExecutionContext<TResource, TResourceJob> Context, WorkLoadJob WorkLoadJob, ConverterParam ConvertParamObj, IResourceServices Sourceprovider, IResourceServices DestinationDocumentProvider, CalendarItem SourceCalendarItem)
        {
            Error ResultErrorObj = null;
            List<DocumentItem> SourceCollabratedItem = new List<DocumentItem>();
            ItemContext ItmConCollabratedAttachmentDoc = null;
            Task<Error> TUploadFile = null;
            Error TUploadFileResult = null;

            try
            {
                foreach (PrinoVex.Web.Common.DocumentItem AttachmentItem in SourceCalendarItem.Attachments)
                {


                    ItmConCollabratedAttachmentDoc = new ItemContext(AttachmentItem.ItemID, null, WorkLoadJob, HandlerHelper.GetModuleWorkLoadOptions(WorkLoadJob.WorkLoadType, ModuleSettings))
                    {
                        SourceItem = AttachmentItem,
                        ConverterParam = new ConverterParam(Context.Destination.ResourceID, WorkLoadType.Document, ModuleSettings)
                        {
                            Folders = ConvertParamObj.Folders
                        },
                        IsAttachment = true,
                    };

                    // The item context is built before the cancel check, but nothing is uploaded
                    // once cancellation is seen. The loop ends with a CancelledProcess error.
                    if (CancellationToken.IsCancellationRequested)
                    {
                        ResultErrorObj = new Error(ErrorCode.CancelledProcess)
                        {
                            ErrorMessage = "The process is cancled."
                        };
                        break;
                    }
                    // An attachment already migrated successfully is not uploaded again. Its
                    // destination document is read back and reused. If that read fails, the
                    // attachment is skipped unless the error rules say to stop.
                    ProcessedItem PItem = Context.ResourceContext.GetProcessedItem(AttachmentItem.ItemID, WorkLoadType.Document);
                    if (PItem != null && PItem.Status == ExecutionStatus.Completed)
                    {
                        try
                        {
                            DocumentItem DestinationItemObj = Context.Destination.ReadDocument(new ProviderSelect(PItem.DestinationID));
                            if (DestinationItemObj != null)
                            {
                                SourceCollabratedItem.Add(new DocumentItem(Context.Destination.ResourceID, DestinationItemObj)
                                {
                                    ItemName = AttachmentItem.ItemName,
                                    MimeType = AttachmentItem.MimeType,
                                    IsAttachment = AttachmentItem.IsAttachment,
                                    WebContentLink = DestinationItemObj.WebContentLink,
                                    WebViewLink = DestinationItemObj.WebViewLink,
                                    FileData = DestinationItemObj.FileData,
                                    ItemID = DestinationItemObj.ItemID

                                });
                            }
                            continue;
                        }
                        catch (ProviderException PEx)
                        {
                            Error ERR = new Error(ErrorCode.GeneralException, PEx);
                            if (ValidateErrorToDisContinue(Context, WorkLoadType.Document, ERR, out ResultErrorObj))
                                break;
                            continue;
                        }
                    }
                    TUploadFileResult = ProcessDocumentItem(ItmConCollabratedAttachmentDoc, Context, ref TUploadFile);
                    if (ValidateErrorToDisContinue(Context, WorkLoadType.Document, TUploadFileResult, out ResultErrorObj))
                        break;
                    // The upload must be finished before DestinationItem is read. Otherwise the
                    // attachment would be missing from the new list.
                    if (TUploadFile != null && !TUploadFile.IsCompleted)
                    {
                        TUploadFile.Wait();
                    }
                    if (ItmConCollabratedAttachmentDoc.DestinationItem != null)
                    {
                        DocumentItem DestinationItemObj = (DocumentItem)ItmConCollabratedAttachmentDoc.DestinationItem;
                        SourceCollabratedItem.Add(new DocumentItem(Context.Destination.ResourceID, DestinationItemObj)
                        {
                            ItemName = AttachmentItem.ItemName,
                            MimeType = AttachmentItem.MimeType,
                            IsAttachment = AttachmentItem.IsAttachment,
                            WebContentLink = DestinationItemObj.WebContentLink,
                            WebViewLink = DestinationItemObj.WebViewLink,
                            FileData = DestinationItemObj.FileData,
                            ItemID = DestinationItemObj.ItemID

                        });
                    }
                }

                if (TUploadFile != null && !TUploadFile.IsCompleted)
                {
                    TUploadFile.Wait();
                }
                if (CancellationToken.IsCancellationRequested)
                {
                    // A cancelled run with an error returns before the list is replaced, so the
                    // event keeps its source attachments.
                    if (ResultErrorObj != null)
                        return ResultErrorObj;
                }
                // From here on, Attachments holds destination documents with their destination IDs
                // and links. The source names and MIME types are kept.
                SourceCalendarItem.Attachments = SourceCollabratedItem;


            }
            catch (Exception ex)
            {
                Context.ResourceContext.LogError(new LogInformation()
                {

                    ItemID = SourceCalendarItem?.ItemID,
                    WorkLoadType = WorkLoadType.Calendar.ToString(),
                    Message = "AddAttachment() "
                }, ex, HandlerLogger);
            }

            return ResultErrorObj;
        }

#if OTHER_VERSION_DOCUMENT_CHUNKS // Another version of the ProcessDocumentChunks that Handler.ItemWrites.cs builds (few lines match; this one sends a Microsoft -> Google attachment held in memory as one chunk); it stays out of the build (README).
        /// <summary>
        /// Reads a document chunk by chunk and writes each chunk in the background while the next
        /// one is read. IsSucess is true only after the last write has finished without error and
        /// no cancel was requested.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error ProcessDocumentChunks(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, ref Task<Error> WriteChunkTask, bool IsDocAsAttcahment, out bool IsSucess)
        {

            IsSucess = false;
            int ChunkIndex = 0;
            Error ResultErrorObj = null;
            DocumentItem SourceDocumentItem;
            DocumentItem DestinationDocument;
            try
            {
                SourceDocumentItem = (DocumentItem)ItemContextObj.SourceItem;
                DestinationDocument = (DocumentItem)ItemContextObj.DestinationItem;

                do
                {
                    // A cancel before the first chunk leaves the task null. The method then
                    // returns null with IsSucess false.
                    if (CancellationToken.IsCancellationRequested)
                    {
                        IsSucess = false;
                        break;
                    }
                    ChunkData ChunkDataObj = new ChunkData(ModuleSettings.Document.ChunkSize, SourceDocumentItem.SizeEstimate)
                    {
                        ChunkIndex = ChunkIndex,
                    };

                    try
                    {
                        // An attachment moving from the Microsoft source to the Google destination
                        // is already fully in memory. It is sent as one chunk with EOF set, so the
                        // loop runs exactly once. For example, a 1000 byte file with ChunkIndex 0
                        // gives StartOffset 0 and EndOffset 999.
                        if (SourceDocumentItem.IsAttachment && Source is MicrosoftFacade && Destination is GoogleFacade)
                        {
                            ChunkDataObj.StartOffset = ChunkDataObj.ChunkIndex * ChunkDataObj.ChuckSize;
                            ChunkDataObj.EndOffset = SourceDocumentItem.FileData.Length - 1;
                            ChunkDataObj.FileData = SourceDocumentItem.FileData;
                            ChunkDataObj.IsEOF = true;
                            DestinationDocument.MimeType = SourceDocumentItem.MimeType;
                            // Setting IsEOF on the source item is what ends the do-while loop on
                            // this path.
                            SourceDocumentItem.IsEOF = true;
                        }
                        else
                        {
                            IsSucess = Context.Source.ReadDocumentChunk(SourceDocumentItem, ref ChunkDataObj);
                            if (!IsSucess)
                                throw new Exception("Read Chunk Fails");
                            // The total file size is known only once the last chunk has been read,
                            // so the processed record's size is set then.
                            if (ChunkDataObj.IsEOF)
                            {
                                if (ItemContextObj.ProcessedItemRecord != null)
                                    ItemContextObj.ProcessedItemRecord.Size = ChunkDataObj.FileSize;
                            }
                        }
                    }
                    catch (ProviderException PEx)
                    {
                        ResultErrorObj = new Error(ErrorCode.GeneralException, PEx);

                        IsSucess = false;
                        Context.ResourceContext.LogError(new LogInformation()
                        {
                            FunctionName = "ProcessDocumentChunks",
                            ItemID = SourceDocumentItem?.ItemID,
                            WorkLoadType = WorkLoadType.Document.ToString(),
                            Message = "Error processing chuncks"
                        }, PEx, HandlerLogger);
                        return ResultErrorObj;
                    }
                    // Before the next write starts, the previous write is awaited. Its own
                    // returned error stops the document as well as a wait failure does.
                    if (WriteChunkTask != null)
                    {
                        if (WaitForAsyncTask(Context, WorkLoadType.Document, WriteChunkTask, out ResultErrorObj))
                        {
                            IsSucess = false;
                            return ResultErrorObj;
                        }
                        if (WriteChunkTask.Result != null)
                        {
                            IsSucess = false;
                            return WriteChunkTask.Result;
                        }
                    }

                    // When the document is only carried as an attachment, chunks are still read
                    // but the write does nothing and returns null.
                    WriteChunkTask = new Task<Error>(() =>
                    {
                        if (!IsDocAsAttcahment)
                            return WriteChunk(Context, ItemContextObj);
                        return null;
                    });


                    WriteChunkTask.Start();
                    ChunkIndex++;
                }
                while (!SourceDocumentItem.IsEOF);
                // The last chunk's write is still running after the loop. It must be awaited
                // before the document counts as done.
                if (WriteChunkTask != null)
                {
                    if (WaitForAsyncTask(Context, WorkLoadType.Document, WriteChunkTask, out ResultErrorObj))
                    {
                        IsSucess = false;
                        return ResultErrorObj;
                    }
                    if (WriteChunkTask.Result != null)
                    {
                        IsSucess = false;
                        return WriteChunkTask.Result;
                    }
                    // Cancellation is checked after the final write, so a document that was
                    // stopped part way is never reported as a success.
                    if (CancellationToken.IsCancellationRequested)
                    {
                        IsSucess = false;
                        return new Error(ErrorCode.CancelledProcess, new Exception("The migration process was stopped."));
                    }
                    IsSucess = true;
                }
                return ResultErrorObj;
            }
            catch (Exception ex)
            {
                // Any other failure, including a failed chunk read, is reported as a WriteError.
                ResultErrorObj = new Error(ErrorCode.WriteError, ex);


                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessDocumentChunks",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = WorkLoadType.Document.ToString(),
                    Message = "Error processing chuncks"
                }, ex, HandlerLogger);
                return ResultErrorObj;
            }

        }
#endif

        #endregion
        #endregion

    }
}
