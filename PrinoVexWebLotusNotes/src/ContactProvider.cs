using PrinoVex.Web.Common;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.LotusNotes
{
    public class ContactProvider : LotusNotesBaseProvider<ContactItem>, IContactProvider<ContactItem>
    {
        #region Read Method
        /// <summary>
        /// Maps this provider to the contact workload type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType GetLotusDocumentType()
        {
            return PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType.Contact;
        }
        /// <summary>
        ///This API reads a Contact from  Lotus Notes.
        ///</summary>
        /// <param name="ProviderSelect">
        ///The ProviderSelect object contains parameters required to read a Contact item
        ///from Output location.
        ///The ProviderSelect object contains the ID of Contact item.
        /// </param>
        /// <returns>
        ///This API returns a instance of ContactItem class which contains the properties of
        ///Contact as well as binary data.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            // The item ID must parse as a long; a non-numeric ID throws before any remote call is
            // made, and that exception is not wrapped in a ProviderException.
            var fl = LotusNotesRepository.WorkLoadFileRepo.GetByID(long.Parse(ProviderSelect.ItemID));
            var result = ReadContact(fl);

            var Result = ConvertToProviderItem(fl, false, result);
            // The size comes from the stored workload record, not from the returned contact data.
            Result.SizeEstimate = fl.Size;
            return Result;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private NotesContactResponse ReadContact(WorkLoadFile File)
        {
            NotesContactResponse result = null;
            try
            {
                CheckCurrentFilePath(File.FilePath);
                int ExternalRetryFactor = 1;
                // The deadline is computed inside the lambda so each retry rebuilds it from the
                // current ExternalRetryFactor, which the helper can change by ref: a factor of 2
                // gives 8 seconds instead of 4.
                result = LotusNotesHelper.InvokeApiCall(() =>
                {
                    var client = NSFServiceWrapper.GetLotusNotesService("");
                    var request = new NSFServiceContract.NotesContactRequest();

                    request.UserEmailID = UserEmailID;
                    request.RequestID = Guid.NewGuid().ToString();
                    request.NoteDocumentID = File.SourceID;
                    request.NSFFile = File.FilePath;

                    //Switching to gRPC Deadline
                    var deadline = DateTime.UtcNow.AddSeconds(4 * ExternalRetryFactor);
                    var callOptions = new Grpc.Core.CallOptions(deadline: deadline, cancellationToken: ProviderResourceContext.CancellationToken);
                    // Blocking on Result wraps a gRPC failure in an AggregateException; the catch
                    // below turns it into a ProviderException.
                    return client.ReadContact(request, callOptions).Result;
                }, NSFServiceWrapper, 5000, ref ExternalRetryFactor);
            }

            catch (Exception ex)
            {
                // Every failure, including cancellation through the resource context token, leaves
                // as a LotusNotesServiceError.
                throw new ProviderException("Request to NSFService ReadContact Failed ", new Error(ErrorCode.LotusNotesServiceError, ex));
            }

            return result;
        }
        #endregion
    }
}
