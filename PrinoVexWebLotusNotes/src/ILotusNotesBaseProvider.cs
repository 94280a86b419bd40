/*
 * Declares what a Lotus Notes provider supplies: turning a FileEntity into a typed ProviderItem,
 * its workload document type, and the context user, file-workload repository and password, plus a
 * delegate for parameterless API calls.
 */
using PrinoVex.Web.ScannerDataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using PrinoVex.Web.Common;
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;

namespace PrinoVex.Web.LotusNotes
{
    public delegate TResult InvokeApi<TResult>();
    public interface ILotusNotesBaseProvider
    {
        TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true, object EmbeddedItem = null) where TItem : ProviderItem;
        WorkLoadType GetLotusDocumentType();
        string ContextUserEmailID { get; }
        IScannerFileWorkLoadRepository LotusNotesRepository { get; }
        string Password { get;  }
    }
}
