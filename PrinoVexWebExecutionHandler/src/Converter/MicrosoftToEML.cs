/*
 * Declares an empty EML converter that gets all its behaviour from ProviderToExport, with RELEASE
 * defined for this file's compilation.
 */
#define RELEASE
using Microsoft.Exchange.WebServices.Data;
using EwsImpersonatedUserId = Microsoft.Exchange.WebServices.Data.ImpersonatedUserId;
using EwsConnectingIdType = Microsoft.Exchange.WebServices.Data.ConnectingIdType;
using EmailItem = PrinoVex.Web.Common.EmailItem;
namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class MicrosoftToEML : ProviderToExport
    {
    }
}
