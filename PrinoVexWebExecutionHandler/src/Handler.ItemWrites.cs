/*
 * Writes one migrated item of each kind (document, calendar event, contact, category, task) to the
 * handler's destination facade. Each method follows the same path: convert the source item with
 * ProviderItemConveter, write it with Context.Destination.Write, and store the result on the
 * ItemContext. It then records the item's state through the resource context and returns an Error,
 * or null on success. Conversion failures and provider write failures are caught separately,
 * logged with the method name and work-load type, and returned early. Documents whose converted
 * copy is partial data are then streamed by ProcessDocumentChunks in ChunkSize pieces, either
 * overlapping one background write with the next read or strictly in sequence, as module settings
 * choose.
 */
using System;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ProviderFacade;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Web.ExecutionHandler
{
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob> where TResource : Resource where TResourceJob : ResourceJob, new()
    {
        /// <summary>
        /// Process the  Document  Item
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <returns></returns>
        public virtual Error ProcessDocumentItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj)
        {
            // Returns null on success or the first Error hit. The document is converted, may be
            // renamed to a unique name, and is written as an item. When the converted copy holds
            // only partial data, its content is then uploaded by ProcessDocumentChunks, which
            // reads ItemContextObj.DestinationItem and so needs the write to come first. Anything
            // the inner handlers don't catch is reported by the outer catch as
            // SERVICE_PROVIDER_FAIL.
            Error ResultErrorObj = null;
            // Passed by ref to ProcessDocumentChunks, which leaves its last background chunk write
            // here; IsUploaded receives that method's out flag.
            Task<Error> WriteChunkTask = null;
            bool IsUploaded = false;
            try
            {
                DocumentItem SourceDocumentItem = ItemContextObj.SourceItem as DocumentItem;
                DocumentItem DestinationDocument = null;
                try
                {
                    DestinationDocument = ProviderItemConveter.Convert(SourceDocumentItem, ItemContextObj.ConverterParam) as DocumentItem;
                    // For destinations other than the file system and PST facades, the converted
                    // item takes the destination ID recorded for this item, so the write targets
                    // that item; with no processed record the ID becomes null.
                    if (!(this.Destination is FileSystemFacade || this.Destination is PSTFacade)) DestinationDocument.ItemID = ItemContextObj.ProcessedItemRecord?.DestinationID;
                    Context.ResourceContext.LogWarningInfo(DestinationDocument, SourceDocumentItem.ItemID, "Document Convert", HandlerLogger);
                }
                catch (ConvertException ex1)
                {
                    // A conversion failure is recorded with true as the second state argument,
                    // unlike the write failures below, and the method stops before anything is
                    // written.
                    ResultErrorObj = new Error(ErrorCode.SERVICE_XLATEFAIL, ex1);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessDocumentItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Document.ToString(),
                        Message = "Document Conversion failed "
                    }, ex1, HandlerLogger);
                    return ResultErrorObj;
                }
                if (ModuleSettings.Document.RequiredUniqueName)
                {
                    // Unique naming happens only when RunCount is 0; a null record makes the
                    // comparison null rather than true, so that case skips the block.
                    if (ItemContextObj.ProcessedItemRecord?.RunCount == 0)
                    {
                        // The lock serializes EnsureUniqueName and the record update for every
                        // thread that shares UniqueNameLock, so the name chosen and the name saved
                        // belong to one item at a time.
                        lock (UniqueNameLock)
                        {
                            // The record below is filled from DestinationDocument after this call,
                            // so it takes whatever name and parent EnsureUniqueName left on it.
                            Context.ResourceContext.EnsureUniqueName(SourceDocumentItem, DestinationDocument);

                            //Update the new unique name in processed item props
                            ItemContextObj.ProcessedItemRecord.DestinationParentID = DestinationDocument.ParentItemID;
                            // DestinationName is stored only when the name differs from the source
                            // name; an unchanged name stores null.
                            ItemContextObj.ProcessedItemRecord.DestinationName = ItemContextObj.ProcessedItemRecord.SourceName == DestinationDocument.ItemName ? (string)null : DestinationDocument.ItemName;
                            Context.ResourceContext.UpdateProcessedItem(ItemContextObj.ProcessedItemRecord);
                        }
                    }
                }
                DocumentItem DestinationDocumentItem = null;
                try
                {
                    // The item returned by Write, not DestinationDocument, becomes
                    // ItemContextObj.DestinationItem, and that is the object the chunk upload
                    // writes into.
                    DestinationDocumentItem = Context.Destination.Write(DestinationDocument);
                    ItemContextObj.DestinationItem = DestinationDocumentItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceDocumentItem.ItemID, "Document Write", HandlerLogger);
                }
                catch (ProviderException ex2)
                {
                    // For attachments a provider failure is swallowed: no state update, no log,
                    // DestinationItem keeps its earlier value, and execution goes on to the
                    // partial-data check.
                    if (!ItemContextObj.IsAttachment)
                    {
                        ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex2);
                        Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                        Context.ResourceContext.LogError(new LogInformation()
                        {
                            FunctionName = "ProcessDocumentItem",
                            ItemID = ItemContextObj.SourceItem?.ItemID,
                            WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Document.ToString(),
                            Message = "Document write failed "
                        }, ex2, HandlerLogger);
                        return ResultErrorObj;
                    }
                }

                // IsPartialData on the converted copy decides whether content still has to be sent
                // in chunks; the chunk result becomes this method's result and is passed to the
                // state update below.
                if (DestinationDocument.IsPartialData)
                {

                    ResultErrorObj = ProcessDocumentChunks(Context, ItemContextObj, ref WriteChunkTask, ItemContextObj.IsAttachment, out IsUploaded);
                }

                //Update the document process status to completed. 
                if (!ItemContextObj.IsAttachment)
                {
                    // Attachment documents get no state update here, either on success or after a
                    // chunk failure.
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                }
            }
            catch (Exception ex)
            {
                // Catches anything else, for example a null DestinationDocument when the converted
                // item isn't a DocumentItem.
                ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessDocumentItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Document.ToString(),
                    Message = "Document write failed "
                }, ex, HandlerLogger);
                return ResultErrorObj;
            }
            return ResultErrorObj;
        }

        /// <summary>
        /// Process the document  Chunks
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <param name="WriteChunkTask"></param>
        /// <param name="IsAtt"></param>
        /// <returns></returns>
        public virtual Error ProcessDocumentChunks(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, ref Task<Error> WriteChunkTask, bool IsAtt, out bool IsUploaded)
        {
            // Uploads the source document's bytes into ItemContextObj.DestinationItem in ChunkSize
            // pieces and returns null or an Error. Both branches step the same byte window over
            // the file. They differ in whether the write of one chunk runs in a background task
            // while the next chunk is read. Any exception escaping either branch, including one
            // rethrown by Task.Wait, becomes SERVICE_READ_CHUNK_FAIL in the outer catch.
            Error ResultErrorObj = null;
            IsUploaded = false;
            try
            {
                DocumentItem SourceDocumentItem = ItemContextObj.SourceItem as DocumentItem;
                DocumentItem DestinationDocument = ItemContextObj.DestinationItem as DocumentItem;

                #region AsyncChunkFlag
                if (ModuleSettings.Chunk.UseAsyncChunk)
                {
                    // offsetEnd is exclusive: a chunk covers offsetStart to offsetEnd - 1, as
                    // EndOffset below shows. isLastChunk starts true only when the whole file fits
                    // in one chunk.
                    long offsetStart = 0;
                    long offsetEnd = SourceDocumentItem.ChunkSize; //this is the chunk size

                    bool isLastChunk = (SourceDocumentItem.FileSize <= SourceDocumentItem.ChunkSize);

                    int ChunkIndex = 0;
                    // With ChunkSize 4 and FileSize 10 the chunks are [0,3], [4,7] and [8,9], the
                    // last flagged IsEOF, after which offsetEnd becomes 14 and the loop ends. A
                    // file smaller than ChunkSize, such as 3 bytes, never enters the loop, so no
                    // chunk is written; a file of exactly ChunkSize is a single EOF chunk.
                    while (offsetEnd <= SourceDocumentItem.FileSize)
                    {
                        // GetDataByteChunk reads the range held in these two properties, so they
                        // are set before each read.
                        SourceDocumentItem.ChunkOffsetStart = offsetStart;
                        SourceDocumentItem.ChunkOffsetEnd = offsetEnd;
                        byte[] ChunkBytes = SourceDocumentItem.GetDataByteChunk();
                        // Only the async branch checks for a failed read; it records state with
                        // true and returns without waiting on the chunk write that may still be
                        // running.
                        if (ChunkBytes == null)
                        {
                            Error ResultError = new Error(ErrorCode.SERVICE_READ_CHUNK_FAIL, new Exception("Read data fail"));
                            Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultError);
                            Context.ResourceContext.LogError(new LogInformation()
                            {
                                FunctionName = "ProcessDocumentChunks",
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Document.ToString(),
                                Message = "Error processing document chunks"
                            }, ResultError.Exception, HandlerLogger);
                            return ResultError;
                        }
                        ChunkData ChunkDataObj = new ChunkData()
                        {
                            FileData = ChunkBytes,
                            FileName = SourceDocumentItem.Name,
                            FileSize = SourceDocumentItem.FileSize,
                            StartOffset = offsetStart,
                            EndOffset = offsetEnd - 1,
                            IsEOF = isLastChunk,
                            CreatedOnSource = SourceDocumentItem.CreationTime,
                            ModifiedOnSource = SourceDocumentItem.LastModificationTime,
                            AccessedOnSource = SourceDocumentItem.LastAccessTime,
                            ChunkIndex = ChunkIndex
                        };
                        // The upload session URL travels only with the first chunk, and only when
                        // the destination item carries one.
                        if (ChunkDataObj.ChunkIndex == 0 && !string.IsNullOrEmpty(DestinationDocument.UploadSessionUrl))
                            ChunkDataObj.UploadSessionUrl = DestinationDocument.UploadSessionUrl;

                        // Waiting on the previous task keeps at most one chunk write in flight and
                        // sends chunks in index order; if that task faulted, Wait throws an
                        // AggregateException that lands in the outer catch.
                        if (WriteChunkTask != null)
                            WriteChunkTask.Wait();

                        // The lambda captures this iteration's ChunkDataObj and the shared
                        // ResultErrorObj, which it both reads and writes. The Error each task
                        // returns is never read; the method's result is ResultErrorObj after the
                        // final Wait.
                        WriteChunkTask = Task.Run<Error>(() =>
                        {
                            bool IsWritten = false;
                            try
                            {
                                IsWritten = Context.Destination.WriteDocumentChunk(DestinationDocument, ref ChunkDataObj);
                                // A false return throws a plain Exception, which the
                                // ProviderException handler below doesn't catch; it faults the
                                // task and surfaces at the next Wait.
                                if (!IsWritten) throw new Exception("Write Chunk Fails");
                            }
                            catch (ProviderException ex)
                            {
                                ResultErrorObj = new Error(ErrorCode.SERVICE_UPLOAD_CHUNK_FAIL, ex);
                                IsWritten = false;
                                Context.ResourceContext.LogError(new LogInformation()
                                {
                                    FunctionName = "ProcessDocumentChunks",
                                    ItemID = SourceDocumentItem?.ItemID,
                                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Document.ToString(),
                                    Message = "Error processing chuncks"
                                }, ex, HandlerLogger);
                                return ResultErrorObj;
                            }

                            // Once any chunk has set ResultErrorObj, a later EOF chunk no longer
                            // marks DestinationDocument complete.
                            if (ChunkDataObj.IsEOF && IsWritten && ResultErrorObj == null)
                            {
                                DestinationDocument.IsEOF = true;
                                ChunkDataObj.FileData = null;
                                ResultErrorObj = null;
                            }

                            // Errors while saving progress are swallowed and leave the result
                            // unchanged.
                            try
                            {
                                if (ItemContextObj.ProcessedItemRecord != null)
                                {

                                    // Progress is measured to the end of this chunk: for [4,7] of
                                    // a 10-byte file it is 8 / 10 * 100 = 80.00, and an empty file
                                    // reports 100. The decimal cast keeps the division from
                                    // truncating to a whole number.
                                    ItemContextObj.ProcessedItemRecord.PercentCompleted = ChunkDataObj.FileSize == 0 ? 100 : Math.Round(((decimal)(ChunkDataObj.EndOffset + 1)) / ChunkDataObj.FileSize * 100, 2);

                                    // Only chunks 0, 2, 4 and so on save the record, so a final
                                    // chunk at an odd index leaves the stored percentage at the
                                    // previous chunk's value.
                                    if (ChunkDataObj.ChunkIndex % 2 == 0)
                                    {
                                        Context.ResourceContext.UpdateProcessedItem(ItemContextObj.ProcessedItemRecord);
                                    }
                                }
                            }
                            catch
                            {
                                //ignore
                            }
                            return ResultErrorObj;
                        });

                        // With FileSize 8 and ChunkSize 4, after [0,3] the remaining 4 bytes are
                        // not more than ChunkSize. offsetEnd therefore clamps to 8 and [4,7] goes
                        // out as the EOF chunk. When nothing remains, offsetEnd instead jumps past
                        // FileSize just to end the loop.
                        if ((SourceDocumentItem.FileSize - offsetEnd) > SourceDocumentItem.ChunkSize)
                        {
                            offsetStart = offsetEnd;
                            offsetEnd = offsetEnd + SourceDocumentItem.ChunkSize;
                        }
                        else
                        {
                            offsetStart = offsetEnd;
                            isLastChunk = true;
                            offsetEnd = (SourceDocumentItem.FileSize - offsetEnd) == 0 ? offsetEnd + SourceDocumentItem.ChunkSize : SourceDocumentItem.FileSize;
                        }
                        ChunkIndex++;
                    }

                    // Waits for the final write so DestinationDocument.IsEOF and ResultErrorObj
                    // are settled before they are read.
                    if (WriteChunkTask != null)
                        WriteChunkTask.Wait();
                    // True only if a written EOF chunk marked the destination complete; when no
                    // chunk was sent, it keeps whatever IsEOF already held.
                    IsUploaded = DestinationDocument.IsEOF;
                }
                #endregion
                #region SyncChunk
                else /// sync Chunk
                {
                    #region NewLogic
                    // Same window stepping as the async branch, but each chunk is written and its
                    // progress saved before the next is read.
                    long offsetStart = 0;
                    long offsetEnd = SourceDocumentItem.ChunkSize; //this is the chunk size

                    bool isLastChunk = (SourceDocumentItem.FileSize <= SourceDocumentItem.ChunkSize);
                    int ChunkIndex = 0;
                    while (offsetEnd <= SourceDocumentItem.FileSize)
                    {
                        SourceDocumentItem.ChunkOffsetStart = offsetStart;
                        SourceDocumentItem.ChunkOffsetEnd = offsetEnd;
                        byte[] ChunkBytes = SourceDocumentItem.GetDataByteChunk();
                        ChunkData ChunkDataObj = new ChunkData()
                        {
                            FileData = ChunkBytes,
                            FileName = SourceDocumentItem.Name,
                            FileSize = SourceDocumentItem.FileSize,
                            StartOffset = offsetStart,
                            EndOffset = offsetEnd - 1,
                            IsEOF = isLastChunk,
                            CreatedOnSource = SourceDocumentItem.CreationTime,
                            ModifiedOnSource = SourceDocumentItem.LastModificationTime,
                            AccessedOnSource = SourceDocumentItem.LastAccessTime,
                            ChunkIndex = ChunkIndex

                        };
                        if (ChunkDataObj.ChunkIndex == 0 && !string.IsNullOrEmpty(DestinationDocument.UploadSessionUrl))
                            ChunkDataObj.UploadSessionUrl = DestinationDocument.UploadSessionUrl;

                        bool IsWritten = false;
                        try
                        {
                            IsWritten = Context.Destination.WriteDocumentChunk(DestinationDocument, ref ChunkDataObj);
                            // The message counts chunks from 1 against TotalChunks + 1. This plain
                            // Exception escapes the ProviderException handler: the finally still
                            // logs a warning, then the outer catch returns SERVICE_READ_CHUNK_FAIL
                            // and the loop stops.
                            if (!IsWritten) throw new Exception($"Write Chunk Fails ! Chunk Index - {ChunkDataObj.ChunkIndex}, ChunkProcessed {ChunkDataObj.ChunkIndex + 1} out of {(DestinationDocument as DocumentItem).TotalChunks + 1}");
                        }
                        catch (ProviderException ex)
                        {
                            // A ProviderException doesn't stop the loop. Later chunks are still
                            // written, but the stored error blocks the EOF mark and is what the
                            // method returns.
                            ResultErrorObj = new Error(ErrorCode.SERVICE_DOCUMENT_WRITE_FAIL, ex);
                            IsWritten = false;
                            ChunkDataObj.FileData = null;
                            Context.ResourceContext.LogError(new LogInformation()
                            {
                                FunctionName = "ProcessDocumentChunks",
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Document.ToString(),
                                Message = "Error processing document chunks"
                            }, ex, HandlerLogger);
                        }
                        finally
                        {
                            // In sync mode, only a written EOF chunk, with no earlier chunk
                            // error, marks the destination complete. IsUploaded is set only by
                            // the async path.
                            if (IsWritten)
                            {
                                if (ChunkDataObj.IsEOF && ResultErrorObj == null)
                                {
                                    DestinationDocument.IsEOF = true;
                                    ChunkDataObj.FileData = null;
                                    ResultErrorObj = null;
                                }
                            }
                            else
                            {
                                // The warning is logged against the destination item's SourceID.
                                Context.ResourceContext.LogWarningInfo(DestinationDocument, DestinationDocument.SourceID, "Write Chunk Fails", HandlerLogger);
                                ChunkDataObj.FileData = null;
                            }
                        }

                        try
                        {
                            if (ItemContextObj.ProcessedItemRecord != null)
                            {

                                // Same progress rule as the async branch: end of chunk over file
                                // size, rounded to two places, saved only on even chunk indexes.
                                ItemContextObj.ProcessedItemRecord.PercentCompleted = ChunkDataObj.FileSize == 0 ? 100 : Math.Round(((decimal)(ChunkDataObj.EndOffset + 1)) / ChunkDataObj.FileSize * 100, 2);

                                if (ChunkDataObj.ChunkIndex % 2 == 0)
                                {
                                    Context.ResourceContext.UpdateProcessedItem(ItemContextObj.ProcessedItemRecord);
                                }
                            }
                        }
                        catch { 
                            //ignore
                        }
                        finally
                        {
                            // Dropping the chunk buffer and forcing a collection after every chunk
                            // releases its bytes before the next read allocates another.
                            ChunkDataObj.FileData = null;
                            ChunkDataObj = null;
                            GC.Collect();
                        }

                        if ((SourceDocumentItem.FileSize - offsetEnd) > SourceDocumentItem.ChunkSize)
                        {
                            offsetStart = offsetEnd;
                            offsetEnd = offsetEnd + SourceDocumentItem.ChunkSize;
                        }
                        else
                        {
                            offsetStart = offsetEnd;
                            isLastChunk = true;
                            offsetEnd = (SourceDocumentItem.FileSize - offsetEnd) == 0 ? offsetEnd + SourceDocumentItem.ChunkSize : SourceDocumentItem.FileSize;
                        }
                        ChunkIndex++;
                    }
                    #endregion
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Catches faults from either branch, including AggregateException from Task.Wait.
                // No state update is made here; ProcessDocumentItem records the returned error for
                // non-attachments.
                ResultErrorObj = new Error(ErrorCode.SERVICE_READ_CHUNK_FAIL, ex);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessDocumentChunks",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Document.ToString(),
                    Message = "Error processing chuncks"
                }, ex, HandlerLogger);
            }

            return ResultErrorObj;
        }

      

        /// <summary>
        /// Process the  Calendar Item
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <returns></returns>
        public virtual Error ProcessCalendarItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj)
        {
            // Adds attachments first, then converts and writes the event, returning null or an
            // Error. An attachment error doesn't stop the event write. If the write then succeeds,
            // the state is recorded with no error, but the attachment error is still returned.
            Error ResultErrorObj = null;
            // Never reassigned in this method, so a successful write always stores "UTC" in
            // ProcessedItemRecord.ContextData.
            string SourceItemTimeZone = "UTC";
            CalendarItem SourceCalendarItem = ItemContextObj.SourceItem as CalendarItem;
            try
            {
                string SourceItemId = ItemContextObj.SourceID;
                #region ProcessAttachment
                if (SourceCalendarItem.HasAttachments)
                {

                    // Attachments are added here for every source and destination pair except the
                    // seven listed, such as Microsoft to Microsoft or Google to file system; for
                    // those pairs nothing is attached in this step.
                    if ((!((this.Source is MicrosoftFacade) && (this.Destination is MicrosoftFacade)))
                       && (!((this.Source is LotusNotesFacade) && (this.Destination is MicrosoftFacade)))
                       && (!((this.Source is GoogleFacade) && (this.Destination is PSTFacade)))
                        && (!((this.Source is PSTFacade) && (this.Destination is MicrosoftFacade)))
                        && (!((this.Source is LotusNotesFacade) && (this.Destination is ElasticSearchFacade)))
                        && (!((this.Source is GoogleFacade) && (this.Destination is FileSystemFacade)))
                        && (!((this.Source is MicrosoftFacade) && (this.Destination is FileSystemFacade)))

                        )
                    {
                        ResultErrorObj = AddAttachment(Context, ItemContextObj.WorkLoadJob, ItemContextObj.ConverterParam, Context.Source, Context.Destination, SourceCalendarItem);
                    }

                }
                #endregion
                #region EventWriteProcess

                // When cancellation is requested and attachments failed, the method returns null
                // without writing the event or touching its state.
                if (this.CancellationToken.IsCancellationRequested
                        && ResultErrorObj != null)
                {
                    return null;
                }

                CalendarItem DestinationItem = null;
                try
                {
                    DestinationItem = ProviderItemConveter.Convert(SourceCalendarItem, ItemContextObj.ConverterParam) as CalendarItem;
                    Context.ResourceContext.LogWarningInfo(DestinationItem, SourceCalendarItem.ItemID, "Calendar Convert", HandlerLogger);
                }
                catch (ConvertException ex1)
                {
                    ResultErrorObj = new Error(ErrorCode.SERVICE_XLATEFAIL, ex1);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessCalendarItem",
                        ItemID = SourceCalendarItem?.ItemID,
                        WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Calendar.ToString(),
                        Message = "Calendar Conversion failed "
                    }, ex1, HandlerLogger);
                    return ResultErrorObj;
                }
                try
                {
                    // An item converted without a parent falls back to the folder's destination
                    // ID, or to null when ItemContextObj.Folder is null.
                    if (DestinationItem.ParentItemID == null)
                        DestinationItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                    var resultItem = Context.Destination.Write(DestinationItem);
                    ItemContextObj.DestinationItem = resultItem;
                    ItemContextObj.ProcessedItemRecord.ContextData = SourceItemTimeZone;
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceCalendarItem.ItemID, "Contact Write", HandlerLogger);
                }
                catch (ProviderException ex2)
                {
                    ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex2);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessCalendarItem",
                        ItemID = SourceCalendarItem?.ItemID,
                        WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Calendar.ToString(),
                        Message = "Calendar write failed "
                    }, ex2, HandlerLogger);
                    return ResultErrorObj;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // This outer catch only logs and returns; unlike the inner handlers, it records no
                // work-load state.
                ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessCalendarItem",
                    ItemID = SourceCalendarItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Calendar.ToString(),
                    Message = "Calendar write failed "
                }, ex, HandlerLogger);
                return ResultErrorObj;
            }
            return ResultErrorObj;
        }

        /// <summary>
        /// Process the Contact Item
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <returns></returns>
        public virtual Error ProcessContactItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj)
        {
            // Converts and writes one contact, returning null or an Error. Only ConvertException
            // and ProviderException are caught, so any other exception reaches the caller with no
            // state update or log.
            Error ResultErrorObj = null;
            ContactItem SourceContactItem = ItemContextObj.SourceItem as ContactItem;
            #region ContactWriteProcess
            ContactItem DestinationItem = null;
            try
            {
                DestinationItem = ProviderItemConveter.Convert(SourceContactItem, ItemContextObj.ConverterParam) as ContactItem;
                Context.ResourceContext.LogWarningInfo(DestinationItem, SourceContactItem.ItemID, "Contact Convert", HandlerLogger);
            }
            catch (ConvertException ex1)
            {
                ResultErrorObj = new Error(ErrorCode.SERVICE_XLATEFAIL, ex1);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessContactItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Contact.ToString(),
                    Message = "Contact Conversion failed "
                }, ex1, HandlerLogger);
                return ResultErrorObj;
            }
            try
            {
                var resultItem = Context.Destination.Write(DestinationItem);
                ItemContextObj.DestinationItem = resultItem;
                // For a Google destination whose first warning says another folder can't be
                // updated, the record gets a note. The write still counts as a success and the
                // state is recorded with no error.
                if (Destination is GoogleFacade && resultItem.WarningErrors != null)
                {
                    var googleUpdateReadOnlyError = resultItem.WarningErrors.FirstOrDefault();
                    if (googleUpdateReadOnlyError != null && googleUpdateReadOnlyError.ErrorCode == ErrorCode.SERVICE_OTHER_FOLDER_UPDATE_NOT_ALLOWED)
                    {
                        ItemContextObj.ProcessedItemRecord.Note = "Error photo write contact";
                    }
                }
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);
                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceContactItem.ItemID, "Contact Write", HandlerLogger);
            }
            catch (ProviderException ex2)
            {
                ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex2);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessContactItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Contact.ToString(),
                    Message = "Contact write failed "
                }, ex2, HandlerLogger);
                return ResultErrorObj;
            }
            #endregion
            return ResultErrorObj;
        }

        /// <summary>
        /// Process the Category Item
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <returns></returns>
        public virtual Error ProcessCategoryItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj)
        {
            // Same convert-then-write sequence as contacts, with no destination-specific handling;
            // exceptions other than ConvertException and ProviderException reach the caller.
            Error ResultErrorObj = null;
            CategoryItem SourceCategoryItem = ItemContextObj.SourceItem as CategoryItem;
            #region CategoryWriteProcess
            CategoryItem DestinationItem = null;
            try
            {
                DestinationItem = ProviderItemConveter.Convert(SourceCategoryItem, ItemContextObj.ConverterParam) as CategoryItem;
                Context.ResourceContext.LogWarningInfo(DestinationItem, SourceCategoryItem.ItemID, "Category Convert", HandlerLogger);
            }
            catch (ConvertException ex1)
            {
                ResultErrorObj = new Error(ErrorCode.SERVICE_XLATEFAIL, ex1);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessCategoryItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Category.ToString(),
                    Message = "Category Conversion failed "
                }, ex1, HandlerLogger);
                return ResultErrorObj;
            }
            try
            {
                var resultItem = Context.Destination.Write(DestinationItem);
                ItemContextObj.DestinationItem = resultItem;
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);
                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceCategoryItem.ItemID, "Category Write", HandlerLogger);
            }
            catch (ProviderException ex2)
            {
                ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex2);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessCategoryItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Category.ToString(),
                    Message = "Category write failed "
                }, ex2, HandlerLogger);
                return ResultErrorObj;
            }
            #endregion
            return ResultErrorObj;
        }

        /// <summary>
        /// process the task Item
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="ItemContextObj"></param>
        /// <returns></returns>
        public virtual Error ProcessTaskItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj)
        {
            // Converts and writes one task, returning null or an Error. A provider failure on
            // write doesn't return early, but the result is the same Error. Any other exception is
            // logged and recorded with true as the state flag, while the calendar outer catch
            // records nothing.
            Error ResultErrorObj = null;
            string SourceItemId = ItemContextObj.SourceID;
            TaskItem SourceTaskItem = ItemContextObj.SourceItem as TaskItem;
            #region TaskWriteOperation
            try
            {
                #region CancellationTokenForceFix 
                if (this.CancellationToken.IsCancellationRequested
                 && ResultErrorObj != null)
                {
                    return null;
                }
                #endregion
                TaskItem DestinationTaskItem = null;
                TaskItem resultItem = null;
                try
                {
                    DestinationTaskItem = ProviderItemConveter.Convert(SourceTaskItem, ItemContextObj.ConverterParam) as TaskItem;
                    Context.ResourceContext.LogWarningInfo(DestinationTaskItem, SourceTaskItem.ItemID, "Task Convert", HandlerLogger);
                }
                catch (ConvertException ex1)
                {
                    ResultErrorObj = new Error(ErrorCode.SERVICE_XLATEFAIL, ex1);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessTaskItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Task.ToString(),
                        Message = "Task Conversion failed "
                    }, ex1, HandlerLogger);
                    return ResultErrorObj;
                }
                try
                {
                    // Same parent fallback as calendar items: the folder's destination ID, or null
                    // when there is no folder.
                    if (DestinationTaskItem.ParentItemID == null)
                        DestinationTaskItem.ParentItemID = ItemContextObj.Folder?.DestinationID;

                    resultItem = Context.Destination.Write(DestinationTaskItem);
                    ItemContextObj.DestinationItem = resultItem;
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, DestinationTaskItem.ItemID, "Task Write", HandlerLogger);
                }
                catch (ProviderException ex2)
                {
                    ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex2);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation()
                    {
                        FunctionName = "ProcessTaskItem",
                        ItemID = SourceTaskItem?.ItemID,
                        WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Task.ToString(),
                        Message = "Task write failed "
                    }, ex2, HandlerLogger);
                }
            }
            catch (Exception ex)
            {
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessTaskItem",
                    ItemID = ItemContextObj.SourceItem?.ItemID,
                    WorkLoadType = PrinoVex.Web.DataProvider.Model.WorkLoadType.Task.ToString(),
                    Message = "Task write failed "
                }, ex, HandlerLogger);
                ResultErrorObj = new Error(ErrorCode.SERVICE_PROVIDER_FAIL, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                return ResultErrorObj;
            }
            #endregion
            return ResultErrorObj;
        }

    }



}
