/*
 * Gives providers the context user's email ID, the MBOX repository set, and a generic conversion
 * from FileEntity to a ProviderItem subtype, partial by default.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Repositories;

namespace PrinoVex.Web.MBOX
{
	public interface IMBOXBaseProvider
	{
		string ContextUserEmailID { get; }
		IMBOXRepository MBOXRepository { get; }
		TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true) where TItem : ProviderItem;
	}
}
