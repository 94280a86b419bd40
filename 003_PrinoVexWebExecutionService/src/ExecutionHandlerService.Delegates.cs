/*
 * Declares three private delegate shapes nested in the partial ExecutionHandlerService, so only
 * that class can use them: one builds a resource from a provider item, one passes a resource a set
 * of column names, and one pairs a resource with a single provider item.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionHandler;
using Microsoft.Extensions.Logging;
using Quartz;
using System.Security.Cryptography.X509Certificates;
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
        /// <summary>
        /// The out on TResource and in on TResourceItem let a factory that returns a more derived
        /// resource, or accepts a less derived item, be used where another type pair is expected;
        /// new() requires TResource to have a parameterless constructor.
        /// </summary>
        private delegate TResource ResourceFactory<out TResource, in TResourceItem>(
            IRepository Repository,
            TResourceItem ResourceItem,
            bool AsSource)
            where TResource : Resource, new()
            where TResourceItem : ProviderItem
            ;

        /// <summary>
        /// Receives the resource together with an array of column names; nothing is returned, so
        /// any effect has to land on the resource itself.
        /// </summary>
        private delegate void ResourceColumnsHandler<TResource>(
            TResource Resource,
            string[] Columns)
            where TResource : Resource
            ;

        /// <summary>
        /// Takes one resource and one item and returns nothing.
        /// </summary>
        private delegate void ResourceItemMapper<TResource, TResourceItem>(
            TResource Resource,
            TResourceItem ResourceItem)
            where TResource : Resource
            where TResourceItem : ProviderItem
            ;
    }
}
