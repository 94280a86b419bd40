using PrinoVex.Web.Common;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.LotusNotes
{
    public class EmailProvider : LotusNotesBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        #region Read Method
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType GetLotusDocumentType()
        {
            return PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType.Email;
        }
        /// <summary>
        ///This API reads a email from  Lotus Notes.
        ///</summary>
        /// <param name="ProviderSelect">
        ///The ProviderSelect object contains parameters required to read a Email item
        ///from Output location.
        ///The ProviderSelect object contains the ID of Email item.
        /// </param>
        /// <returns>
        ///This API returns a instance of EmailItem class which contains the properties of
        ///Email as well as binary data.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            // The item ID must parse as a long; a bad ID throws here, outside the
            // ProviderException wrapping used by ReadEmail.
            var fl = LotusNotesRepository.WorkLoadFileRepo.GetByID(long.Parse(ProviderSelect.ItemID));
            var result = ReadEmail(fl);

            var Result = ConvertToProviderItem(fl, false, result);
            // The size estimate is taken from the workload record rather than the fetched email.
            Result.SizeEstimate = fl.Size;
            return Result;

        }

        /// <summary>
        ///This API reads Emails from  Lotus Notes as per the ProviderQuery.
        ///</summary>
        /// <param name="ProviderQuery">
        ///The ProviderQuery object contains parameters required to select the Email items.
        /// </param>
        /// <returns>
        ///This API returns a instance of IPageIterator<EmailItem> class which is ineterator over email collection 
        ///as per the ProviderQuery filteration.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            // Paging is delegated to EmailIterator, which is initialized with the query before it
            // is returned.
            var iterator = new EmailIterator(this);
            iterator.Initialize(ProviderQuery);
            return iterator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private NotesEmailResponse ReadEmail(WorkLoadFile File)
        {
            try
            {
                CheckCurrentFilePath(File.FilePath);
                NotesEmailResponse result = null;
                int ExternalRetryFactor = 1;
                // result is always null at this point, so the call is always made.
                if (result == null)
                {
                    // The lambda rebuilds the request and deadline on every attempt, so each retry
                    // gets a fresh RequestID and a deadline scaled by the current
                    // ExternalRetryFactor, which the helper may raise by ref. With a factor of 1
                    // the deadline is 6 seconds, with 2 it is 12.
                    result = LotusNotesHelper.InvokeApiCall(() =>
                    {
                        var client = NSFServiceWrapper.GetLotusNotesService("");
                        var request = new NSFServiceContract.NotesEmailRequest();

                        request.UserEmailID = UserEmailID;
                        request.RequestID = Guid.NewGuid().ToString();
                        request.NoteDocumentID = File.SourceID;
                        request.NSFFile = File.FilePath;

                        //Switching to gRPC Deadline
                        var deadline = DateTime.UtcNow.AddSeconds(6 * ExternalRetryFactor);
                        var callOptions = new Grpc.Core.CallOptions(deadline: deadline, cancellationToken: ProviderResourceContext.CancellationToken);
                        // Result blocks until the call ends, and a gRPC error or deadline surfaces
                        // as an AggregateException caught below.
                        return client.ReadEmail(request, callOptions).Result;
                    }, NSFServiceWrapper, 7000, ref ExternalRetryFactor);
                }
                return result;
            }

            catch (Exception ex)
            {
                // All failures, including cancellation, are reported as LotusNotesServiceError
                // with the original exception kept inside.
                throw new ProviderException("Request to NSFService ReadEmail Failed ", new Error(ErrorCode.LotusNotesServiceError, ex));
            }
        }


        #endregion

        #region Iterators
        public class EmailIterator : BaseIterator<EmailItem>
        {
            private readonly LotusNotesBaseProvider<EmailItem> Context;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public EmailIterator(LotusNotesBaseProvider<EmailItem> Context) : base(Context, true)
            {
                this.Context = Context;

            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<EmailItem> GetPageData()
            {
                List<EmailItem> Page_Result = new List<EmailItem>();

                // The list is filled in place by the base class; an empty list means the page held
                // no emails.
                ItemGetPageData(ref Page_Result, true);

                return Page_Result;
            }
        }
        #endregion
    }
}
