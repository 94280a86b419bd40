/*
 * Reads one Lotus Notes calendar entry. The stored file record named by the select's item ID gives
 * the NSF file path and note ID. A gRPC call to the NSF service then returns the entry's content
 * and attachments, and the result is converted into a CalendarItem. GetLotusDocumentType reports
 * Calendar, which the shared iterators use to filter records.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Web.Common;
using System.Resources;
using System.Globalization;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using System.Runtime.InteropServices;
using System.Reflection.Emit;

namespace PrinoVex.Web.LotusNotes
{
    public class CalendarProvider : LotusNotesBaseProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        public override PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType GetLotusDocumentType()
        {
            return ScannerDataProvider.Model.WorkLoadType.Calendar;
        }

        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            // ItemID must parse as a 64-bit integer, or Int64.Parse throws before any service call
            // is made.
            var file = LotusNotesRepository.WorkLoadFileRepo.GetByID(Int64.Parse(ProviderSelect.ItemID));
            var calenderResponse = ReadCalendar(file);

            var item = ConvertToProviderItem(file, false, calenderResponse);
            item.SizeEstimate = file.Size;
            // The null-conditional passes a null list when no response came back, and Attachment
            // treats that as no attachments.
            Attachment(item, calenderResponse?.AttachmentList);
            return item;
        }

        private void Attachment(CalendarItem SourceCalendarItem, List<Attachment> AttachmentList)
        {
            // Attachments is reset to an empty list first, so an item with no attachments gets an
            // empty list rather than null.
            SourceCalendarItem.Attachments = new List<DocumentItem>();
            if (AttachmentList != null && AttachmentList.Count > 0)
            {
                SourceCalendarItem.HasAttachments = true;
            }
            else
            {
                SourceCalendarItem.HasAttachments = false;
                return;
            }

            foreach (Attachment curAttachment in AttachmentList)
            {
                SourceCalendarItem.Attachments.Add(
                    new DocumentItem(SourceCalendarItem.UserEmailID, null)
                    {
                        FileData = curAttachment.FileData,
                        ItemName = curAttachment.Name,
                        IsEOF = curAttachment.IsEOF,
                        IsAttachment = curAttachment.IsAttachment,
                        IsPartialData = false
                    });
            }
            AttachmentList = null;
        }
        
        private NotesCalendarResponse ReadCalendar(PrinoVex.Web.ScannerDataProvider.Model.Resource.WorkLoadFile File)
        {
            try
            {
                CheckCurrentFilePath(File.FilePath);
                // The lambda captures this variable and it is also passed by ref, so any change
                // InvokeApiCall makes to it lengthens the deadline of later invocations: factor 1
                // gives 6 seconds, and factor 2 gives 12.
                int ExternalRetryFactor = 1;
                return LotusNotesHelper.InvokeApiCall(() =>
                {
                    var objNSF = NSFServiceWrapper.GetLotusNotesService("");
                    // A new request, with a new RequestID, is built on each invocation of the
                    // lambda.
                    var request = new NotesCalendarRequest
                    {
                        UserEmailID = this.UserEmailID,
                        RequestID = Guid.NewGuid().ToString(),
                        NoteDocumentID = File.SourceID,
                        NSFFile = File.FilePath
                    };

                    var ExpirationTime = DateTime.UtcNow;
                    var CallContext = new Grpc.Core.CallOptions(deadline: ExpirationTime.AddSeconds(6 * ExternalRetryFactor), cancellationToken: ProviderResourceContext.CancellationToken);
                    return objNSF.ReadCalendar(request, CallContext).Result;
                }
                , NSFServiceWrapper, 7000, ref ExternalRetryFactor);
            }
            catch (Exception Ex)
            {
                // Any exception from the path check or the service call is wrapped as a
                // ProviderException with ServiceCallFailed, and the original exception is kept
                // inside the Error.
                throw new ProviderException("Request to NSFService ReadCalendar Failed ", new Error(ErrorCode.ServiceCallFailed, Ex));
            }
        }
    }
}
