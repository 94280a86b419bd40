using System;
using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.Common.Resources;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ProviderFacade;
using System.Runtime.CompilerServices;
using PrinoVex.Web.ExecutionHandler.Converter;

namespace PrinoVex.Web.ExecutionHandler
{
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
                  where TResource : DataProvider.Model.Master.Resource
                  where TResourceJob : ResourceJob, new()
    {
        #region DOCUMENT_OPERATIONS

        /// <summary>
        /// NoInlining keeps this method out of JIT inlining, so it stays a separate frame in stack
        /// traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessDocumentItem(ItemContext ItemContextObj,
                                                     ExecutionContext<TResource, TResourceJob> Context,
                                                     ref Task<Error> WriteDocumentTask)
        {
            Error ResultErrorObj = null;
            DocumentItem SourceDocumentItem = null;
            DocumentItem DestinationDocumentItem = null;
            bool IsUploaded = false;
            Task<Error> WriteChunkTask = null;

            try
            {
                // On cancellation the item is skipped and returns null, so no error is recorded
                // and no item state is changed.
                if (CancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceDocumentItem = (DocumentItem)ItemContextObj.SourceItem;
                    }

                    // True only for an attachment going to a MicrosoftFacade destination. Such
                    // items take the early branch below and never reach the write task.
                    IsUploaded = Destination is MicrosoftFacade && ItemContextObj.IsAttachment;

                    // A missing or partial source item is read again in full before anything is
                    // written.
                    if (SourceDocumentItem == null || (SourceDocumentItem != null && SourceDocumentItem.IsPartialData))
                    {
                        var ResourceObj = Context.ResourceContext.Resource;
                        var MetaData = ResourceObj?.ResourceMetaData;

                        // The resource's source metadata is read dynamically. Its RootId and
                        // DriveId become the two-element parent path passed to the source read.
                        dynamic resoutceObj = MetaData != null ? HandlerHelper.DeserializeResourceData<object>(Context.ResourceContext.Resource.ResourceMetaData?.Source) : null;
                        SourceDocumentItem = Context.Source.ReadDocument(new ProviderSelect(ItemContextObj.SourceID)
                        {
                            ParentID = ItemContextObj.Folder?.SourceID,
                            ParentIDPath = resoutceObj != null ? new string[2] { resoutceObj?.RootId, resoutceObj?.DriveId } : null,
                        });
                    }

                    // Overwrites the flag on the item that was read, so it always matches the
                    // current context.
                    SourceDocumentItem.IsAttachment = ItemContextObj.IsAttachment;
                    ItemContextObj.SourceItem = SourceDocumentItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Document Read", HandlerLogger);
                }
                catch (ProviderException OADPExceptionObj)
                {
                    ResultErrorObj = new Error(ErrorCode.ProviderError, OADPExceptionObj);

                    // For attachments the read error is kept but not recorded against the item,
                    // and processing carries on past this catch.
                    if (!ItemContextObj.IsAttachment)
                    {
                        Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                        Context.ResourceContext.LogError(new LogInformation()
                        {
                            FunctionName = "ProcessDocumentItem",
                            ItemID = ItemContextObj.SourceItem?.ItemID,
                            WorkLoadType = WorkLoadType.Document.ToString(),
                            Message = "Document read failed "
                        },
                        OADPExceptionObj, HandlerLogger);
                        return ResultErrorObj;
                    }
                }

                if (IsUploaded)
                {
                    var SourceSize = SourceDocumentItem.SizeEstimate;

                    // 4194304 is 4 × 1024 × 1024 bytes, so larger attachments are refused. Leaving
                    // DestinationItem null is what triggers the oversize error below.
                    ItemContextObj.DestinationItem = SourceSize > 4194304L ? null : SourceDocumentItem;

                    if (ItemContextObj.DestinationItem == null)
                    {
                        return new Error(ErrorCode.FileTooLargeForAttachment, new Exception("Over Size Attachment"));
                    }

                    // Only chunk index 0 is read. The attachment's data is taken from that single
                    // chunk.
                    ChunkData ChunkDataObj = new ChunkData(ModuleSettings.Document.ChunkSize, SourceDocumentItem.SizeEstimate) { ChunkIndex = 0 };

                    try
                    {
                        // If the chunk read returns false, the destination item keeps whatever
                        // FileData it already had and the method still returns null.
                        if (Context.Source.ReadDocumentChunk((DocumentItem)SourceDocumentItem, ref ChunkDataObj))
                        {
                            ((DocumentItem)ItemContextObj.DestinationItem).FileData = ChunkDataObj.FileData;
                        }

                        return null;
                    }
                    catch (ProviderException OADPExceptionObj)
                    {
                        ResultErrorObj = new Error(ErrorCode.ProviderError, OADPExceptionObj);
                        return ResultErrorObj;
                    }
                }

                // Only one write per workload runs at a time. The previous task must finish first,
                // and its error, if any, is returned instead of starting a new write.
                if (WriteDocumentTask != null && WaitForAsyncTask(Context, WorkLoadType.Document, WriteDocumentTask, out ResultErrorObj))
                {
                    return ResultErrorObj;
                }

                // The task is only built here and is not started until the end of the method. It
                // captures the locals above, so they must not be reused for another item before it
                // runs.
                // The document is converted, written and its content uploaded by its write half
                // (Handler.ItemWrites), as contacts, categories and tasks are.
                WriteDocumentTask = new Task<Error>(() => ProcessDocumentItem(Context, ItemContextObj));
#if OTHER_VERSION_DOCUMENT_WRITE // Another version's document write: it writes the source item unconverted (no folder mapping) and never records the item's state; it stays out of the build (README).
                WriteDocumentTask = new Task<Error>(() =>
                {
                    Error ResultErrorObj1 = null;

                    if (IsUploaded && IsIncrementalAttachment(Context,
                                                              ItemContextObj.SourceItem.ItemProperties.ItemProperty,
                                                              ItemContextObj.DestinationItem.ItemProperties.ItemProperty))
                    {
                        return Error.GetInvalidOperation("Modified attachment",
                                                     "Procssing_Warning".RGetMsg()).AddPrefix("CTXT");
                    }

                    try
                    {
                        // WriteEnd is an inclusive end offset. With a chunk size of 1000, the
                        // first window is bytes 0 to 999.
                        int WriteStart = 0, WriteEnd = ModuleSettings.Document.ChunkSize - 1;
                        int Index = 0;
                        SourceDocumentItem = ItemContextObj.SourceItem as DocumentItem;

                        if (DestinationDocumentItem == null)
                        {
                            // A file smaller than one chunk is clamped to its size. With a chunk
                            // size of 1000 and a size of 600, WriteEnd becomes 600 and one chunk
                            // covers the whole file.
                            if (WriteEnd >= SourceDocumentItem.SizeEstimate)
                            {
                                WriteEnd = (int)SourceDocumentItem.SizeEstimate;
                            }
                        }
                        else
                        {
                            DestinationDocumentItem = Context.Destination.Write(SourceDocumentItem);
                            ItemContextObj.DestinationItem = DestinationDocumentItem;

                            if (DestinationDocumentItem != null && SourceDocumentItem.SizeEstimate > WriteEnd)
                            {
                                WriteEnd += ModuleSettings.Document.ChunkSize;
                            }
                        }

                        DocumentItem ExtractedSourceDocument = SourceDocumentItem;

                        do
                        {
                            // On the first pass the destination item has not been created yet. The
                            // content is made available first, then the destination item is
                            // created once and reused for every later chunk.
                            if (DestinationDocumentItem == null)
                            {
                                //write the source document
                                if (ExtractedSourceDocument.FileData == null || ExtractedSourceDocument.FileData.Length == 0)
                                {
                                    ChunkData ChunkDataObj1 = new ChunkData(ModuleSettings.Document.ChunkSize, ExtractedSourceDocument.SizeEstimate) { ChunkIndex = 0 };
                                    // Reads chunk 0 when the content was not already loaded. A
                                    // failed read ends the write with an invalid-operation error.
                                    if (!Context.Source.ReadDocumentChunk((DocumentItem)SourceDocumentItem, ref ChunkDataObj1))
                                    {
                                        DestinationDocumentItem = null;
                                        return Error.GetInvalidOperation("Read Chunk", "Restore opeartion failed");
                                    }

                                    // The item is taken again from the context rather than from
                                    // the local copy.
                                    ExtractedSourceDocument = (DocumentItem)ItemContextObj.SourceItem;
                                    ExtractedSourceDocument.FileData = ChunkDataObj1.FileData;
                                }

                                DestinationDocumentItem = Context.Destination.Write(ExtractedSourceDocument);
                                ItemContextObj.DestinationItem = DestinationDocumentItem;
                            }

                            // The end passed for slicing never goes past the bytes actually held,
                            // even if SizeEstimate differs from FileData.Length.
                            int ChunkEnd = ExtractedSourceDocument.FileData.Length < WriteEnd ? ExtractedSourceDocument.FileData.Length : WriteEnd;
                            byte[] chunk = Helper.GetByteChunk(ref WriteStart, ref ChunkEnd, ExtractedSourceDocument.FileData, ModuleSettings.Document.ChunkSize);

                            ChunkData DestinationChunk = new ChunkData(ModuleSettings.Document.ChunkSize,
                                                                       ExtractedSourceDocument.SizeEstimate)
                            {
                                ChunkIndex = Index,
                                FileData = chunk,
                                StartOffset = WriteStart,
                                EndOffset = WriteEnd
                            };

                            // The next window begins right after the inclusive end of this one.
                            WriteStart = WriteEnd + 1;

                            // The chunk is marked last when the next start is past the data or the
                            // end has reached the data length.
                            if (WriteStart >= ExtractedSourceDocument.FileData.Length || WriteEnd == ExtractedSourceDocument.FileData.Length)
                            {
                                DestinationChunk.IsEOF = true;
                            }

                            // Works out the next end. Example with 2500 bytes and a chunk size of
                            // 1000: the ends go 999, then 1999, then 2500, because 2500 ≤ 2000 +
                            // 1000.
                            if (ExtractedSourceDocument.FileData.Length <= (WriteStart + ModuleSettings.Document.ChunkSize))
                            {
                                WriteEnd = ExtractedSourceDocument.FileData.Length;
                            }
                            else
                            {
                                WriteEnd += ModuleSettings.Document.ChunkSize;
                            }

                            // IsUploaded is reused to hold whether this chunk was accepted.
                            IsUploaded = Context.Destination.WriteDocumentChunk(DestinationDocumentItem, ref DestinationChunk);

                            if (!IsUploaded)
                            {
                                DestinationDocumentItem = null;
                                return Error.GetInvalidOperation("Write Chunk", "Restore opeartion failed");
                            }

                            // The loop leaves only when the last chunk is both marked EOF and
                            // accepted. A rejected chunk ends the write with an error.
                            if (DestinationChunk.IsEOF && IsUploaded)
                            {
                                DestinationDocumentItem.IsEOF = true;
                                // Drops the chunk buffer once the upload is complete.
                                DestinationChunk.FileData = null;
                                break;
                            }

                            Index++;
                        }
                        while (!DestinationDocumentItem.IsEOF);
                    }
                    catch (Exception ex)
                    {
                        // Cleared before logging, so the logged ItemID here is always null.
                        DestinationDocumentItem = null;
                        ResultErrorObj1 = new Error(ErrorCode.ProcessItemError, ex);
                        Context.ResourceContext.LogError(new LogInformation()
                        {
                            FunctionName = "ProcessDocumentItem",
                            ItemID = DestinationDocumentItem?.ItemID,
                            WorkLoadType = WorkLoadType.Document.ToString(),
                            Message = "Email read failed "
                        },
                        ex, HandlerLogger);
                        return ResultErrorObj1;
                    }

                    return ResultErrorObj1;
                });
#endif

                WriteDocumentTask.Start();
            }
            catch (Exception ex)
            {
                // Any failure while setting up the read or the task is recorded against the item,
                // except for attachments, which only get the error returned.
                ResultErrorObj = new Error(ErrorCode.ProviderError, ex);
                if (!ItemContextObj.IsAttachment)
                {
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessDocumentItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.Document.ToString(),
                        Message = "Document read failed "
                    },
                    ex, HandlerLogger);
                    return ResultErrorObj;
                }
            }

            return ResultErrorObj;
        }

        /// <summary>
        /// NoInlining keeps this method out of JIT inlining, so it stays a separate frame in stack
        /// traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error UploadEMLToDrive(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, DocumentItem DestinationDocumentItem)
        {
            Error ResultErrorObj = null;
            bool IsUploaded = false;
            int ChunkIndex = 0;

            int chunkSize = ModuleSettings.Document.ChunkSize;

            int writeEnd = chunkSize - 1;

            DocumentItem emlToDriveObj = null;
            try
            {
                try
                {
                    // A conversion failure marks the item as failed and returns MimeReadFailed
                    // before anything is created at the destination.
                    emlToDriveObj = ProviderItemConveter.ConvertEMLMime((EmailItem)ItemContextObj.SourceItem, ItemContextObj.ConverterParam);
                    Context.ResourceContext.LogWarningInfo(emlToDriveObj, ItemContextObj.SourceItem.ItemID, "EML Convert", HandlerLogger);
                }
                catch (ConvertException OADPExceptionObj)
                {
                    // ResultErrorObj is still null at this point, so the item state is updated
                    // without an error object.
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    return new Error(ErrorCode.MimeReadFailed, OADPExceptionObj);
                }

                int WriteStart = 0;
                int TotalFileSize = 0;

                try
                {
                    // The converted byte length, not any size estimate, drives the windows and the
                    // EOF test.
                    TotalFileSize = emlToDriveObj.FileData.Length;

                    // The destination item must exist before any chunk is sent, because every
                    // chunk write targets it.
                    DestinationDocumentItem = Context.Destination.Write(emlToDriveObj);
                    ItemContextObj.DestinationItem = DestinationDocumentItem;

                    Context.ResourceContext.LogWarningInfo(DestinationDocumentItem, ItemContextObj.SourceItem.ItemID, "EML Convert", HandlerLogger);
                }
                catch (ProviderException OADPExceptionObj)
                {
                    ResultErrorObj = new Error(ErrorCode.ProviderError, OADPExceptionObj);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "UploadEMLToDrive",
                        ItemID = DestinationDocumentItem?.ItemID,
                        WorkLoadType = WorkLoadType.Email.ToString(),
                        Message = "Upload EML To Drive failed "
                    },
                    OADPExceptionObj, HandlerLogger);
                    return ResultErrorObj;
                }

                // Content shorter than one chunk is sent as a single chunk ending at its length.
                if (writeEnd >= emlToDriveObj.FileData.Length)
                {
                    writeEnd = emlToDriveObj.FileData.Length;
                }

                do
                {
                    ChunkData ChunkDataObj = new ChunkData(ModuleSettings.Document.ChunkSize, TotalFileSize)
                    {
                        ChunkIndex = ChunkIndex,
                        FileData = Helper.GetByteChunk(ref WriteStart,
                                                       ref writeEnd,
                                                       emlToDriveObj.FileData,
                                                       ModuleSettings.Document.ChunkSize),
                        StartOffset = WriteStart,
                        EndOffset = writeEnd,
                    };

                    WriteStart = writeEnd + 1;
                    // The chunk is last when the next start passes the total size or the end
                    // equals it.
                    if (WriteStart >= TotalFileSize || writeEnd == TotalFileSize)
                    {
                        ChunkDataObj.IsEOF = true;
                    }

                    // Example with 2500 bytes and a chunk size of 1000: the ends go 999, 1999,
                    // then 2500.
                    if (TotalFileSize <= (WriteStart + ModuleSettings.Document.ChunkSize))
                    {
                        writeEnd = TotalFileSize;
                    }
                    else
                    {
                        writeEnd = writeEnd + ModuleSettings.Document.ChunkSize;
                    }

                    IsUploaded = Context.Destination.WriteDocumentChunk(DestinationDocumentItem, ref ChunkDataObj);

                    // A rejected chunk ends the upload with an error.
                    if (!IsUploaded)
                    {
                        ResultErrorObj = Error.GetInvalidOperation("Write Chunk", "Upload EML To Drive failed");
                        break;
                    }

                    // The loop exits after the last chunk is accepted.
                    if (ChunkDataObj.IsEOF && IsUploaded)
                    {
                        DestinationDocumentItem.IsEOF = true;
                        ChunkDataObj.FileData = default(byte[]);
                        break;
                    }

                    ChunkIndex++;

                } while (!DestinationDocumentItem.IsEOF);

                // Assigning to the parameter changes only this method's copy of the reference.
                // ItemContextObj.DestinationItem keeps the item created above.
                if (!IsUploaded)
                {
                    DestinationDocumentItem = null;
                }
            }
            catch (Exception ex)
            {
                DestinationDocumentItem = null;
                ResultErrorObj = new Error(ErrorCode.ProviderError, ex);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "UploadEMLToDrive",
                    ItemID = DestinationDocumentItem?.ItemID,
                    WorkLoadType = WorkLoadType.Email.ToString(),
                    Message = "Email read failed "
                },
                ex, HandlerLogger);
                return ResultErrorObj;
            }

            return ResultErrorObj;
        }
        #endregion DOCUMENT_OPERATIONS

        #region CONTACT_OPERATIONS

        /// <summary>
        /// NoInlining keeps this method out of JIT inlining, so it stays a separate frame in stack
        /// traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessContactItem(ItemContext ItemContextObj,
                                                    ExecutionContext<TResource, TResourceJob> Context,
                                                    ref Task<Error> writetask)
        {
            Error ResultErrorObj = null;
            ContactItem SourceContactItem = null;

            try
            {
                if (CancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceContactItem = (ContactItem)ItemContextObj.SourceItem;
                    }

                    // A missing or partial contact is read again in full before it is written.
                    if (SourceContactItem == null || SourceContactItem.IsPartialData)
                    {
                        SourceContactItem = Context.Source.ReadContact(new ProviderSelect(ItemContextObj.SourceID));
                    }
                    ItemContextObj.SourceItem = SourceContactItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Contact Read", HandlerLogger);
                }
                catch (ProviderException OADPExceptionObj)
                {
                    ResultErrorObj = new Error(ErrorCode.ProviderError, OADPExceptionObj);

                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessContactItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.Contact.ToString(),
                        Message = "Contact read failed "
                    },
                    OADPExceptionObj, HandlerLogger);
                    return ResultErrorObj;
                }

                // Waits for the previous contact write. If it failed, that error is returned and
                // this item is not queued.
                if (writetask != null && WaitForAsyncTask(Context, WorkLoadType.Contact, writetask, out ResultErrorObj))
                {
                    return ResultErrorObj;
                }

                // The task converts and writes the item as it stands when the task runs.
                writetask = new Task<Error>(() =>
                {
                    try
                    {
                        return ProcessContactItem(Context, ItemContextObj);
                    }
                    catch (Exception ex)
                    {
                        SourceContactItem = null;
                        return new Error(ErrorCode.ProcessItemError, ex);
                    }
                    return null;
                });
                writetask.Start();
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.ProviderError, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessContactItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = WorkLoadType.Contact.ToString(),
                    Message = "Contact read failed "
                },
                ex, HandlerLogger);
            }

            return ResultErrorObj;
        }

        #endregion CONTACT_OPERATIONS

        #region CATEGORY_OPERATIONS

        /// <summary>
        /// NoInlining keeps this method out of JIT inlining, so it stays a separate frame in stack
        /// traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessCategoryItem(ItemContext ItemContextObj,
                                                     ExecutionContext<TResource, TResourceJob> Context,
                                                     ref Task<Error> WriteCategoryTask)
        {
            Error ResultErrorObj = null;
            CategoryItem SourceCategoryItem = null;

            try
            {
                if (CancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceCategoryItem = (CategoryItem)ItemContextObj.SourceItem;
                    }

                    // A missing or partial category is read again in full before it is written.
                    if (SourceCategoryItem == null || SourceCategoryItem.IsPartialData)
                    {
                        SourceCategoryItem = Context.Source.ReadCategory(new ProviderSelect(ItemContextObj.SourceID));
                    }
                    ItemContextObj.SourceItem = SourceCategoryItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Category Read", HandlerLogger);
                }
                catch (ProviderException OADPExceptionObj)
                {
                    ResultErrorObj = new Error(ErrorCode.ProviderError, OADPExceptionObj);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessCategoryItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.Category.ToString(),
                        Message = "Category read failed "
                    },
                    OADPExceptionObj, HandlerLogger);
                    return ResultErrorObj;
                }

                // Only one category write is in flight. The previous write's error is returned
                // before a new one is queued.
                if (WriteCategoryTask != null && WaitForAsyncTask(Context, WorkLoadType.Category, WriteCategoryTask, out ResultErrorObj))
                {
                    return ResultErrorObj;
                }

                WriteCategoryTask = new Task<Error>(() =>
                {
                    try
                    {
                        return ProcessCategoryItem(Context, ItemContextObj);
                    }
                    catch (Exception ex)
                    {
                        SourceCategoryItem = null;
                        return new Error(ErrorCode.ProcessItemError, ex);
                    }
                    return null;
                });
                WriteCategoryTask.Start();
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.ProviderError, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessCategoryItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = WorkLoadType.Category.ToString(),
                    Message = "Category read failed "
                },
                ex, HandlerLogger);
            }

            return ResultErrorObj;
        }

        #endregion CATEGORY_OPERATIONS

        #region TASK_OPERATIONS
        /// <summary>
        /// NoInlining keeps this method out of JIT inlining, so it stays a separate frame in stack
        /// traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessTaskItem(ItemContext ItemContextObj,
                                                 ExecutionContext<TResource, TResourceJob> Context,
                                                 ref Task<Error> WriteTasks)
        {
            Error ResultErrorObj = null;
            TaskItem SourceTaskItem = null;

            try
            {
                if (CancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceTaskItem = (TaskItem)ItemContextObj.SourceItem;
                    }

                    if (SourceTaskItem == null || (SourceTaskItem != null && SourceTaskItem.IsPartialData))
                    {
                        // The folder's source ID is passed as the parent. It is null when the item
                        // has no folder.
                        SourceTaskItem = Context.Source.ReadTask(new ProviderSelect(ItemContextObj.SourceID) { ParentID = ItemContextObj.Folder?.SourceID });
                    }
                    ItemContextObj.SourceItem = SourceTaskItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Task Read", HandlerLogger);
                }
                catch (ProviderException OADPExceptionObj)
                {
                    ResultErrorObj = new Error(ErrorCode.ProviderError, OADPExceptionObj);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessTaskItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.Task.ToString(),
                        Message = "Email task failed "
                    },
                    OADPExceptionObj, HandlerLogger);
                    return ResultErrorObj;
                }

                // Only one task write is in flight. The previous write's error is returned before
                // a new one is queued.
                if (WriteTasks != null && WaitForAsyncTask(Context, WorkLoadType.Task, WriteTasks, out ResultErrorObj))
                {
                    return ResultErrorObj;
                }

                WriteTasks = new Task<Error>(() =>
                {
                    try
                    {
                        return ProcessTaskItem(Context, ItemContextObj);
                    }
                    catch (Exception ex)
                    {
                        SourceTaskItem = null;
                        return new Error(ErrorCode.ProcessItemError, ex);
                    }
                    return null;
                });

                // Started last, so the ref parameter already holds the task before it runs.
                WriteTasks.Start();
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.ProviderError, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessTaskItem",
                    ItemID = SourceTaskItem?.ItemID,
                    WorkLoadType = WorkLoadType.Task.ToString(),
                    Message = "Email task failed "
                },
                ex, HandlerLogger);
            }

            return ResultErrorObj;
        }
        #endregion TASK_OPERATIONS
    }
}
