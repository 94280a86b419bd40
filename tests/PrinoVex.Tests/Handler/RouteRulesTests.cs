using System;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionHandler;
using Xunit;

namespace PrinoVex.Tests.Handler
{
    /// <summary>
    /// The converter and module settings a handler takes for its project's route, and whether the
    /// route's resources must pass the licence gate.
    /// </summary>
    public class RouteRulesTests
    {
        [Theory]
        [InlineData(ProviderType.Microsoft_Office365, ProviderType.Elasticsearch, "Users", "MicrosoftToElasticSearch", false)]
        [InlineData(ProviderType.Microsoft_Exchange, ProviderType.Elasticsearch, "Users", "MicrosoftToElasticSearch", false)]
        [InlineData(ProviderType.Elasticsearch, ProviderType.Google_GSuite, "Users", "ElasticSerachToGoogle", false)]
        [InlineData(ProviderType.FileSystem, ProviderType.Microsoft_Office365, "Users", "FilesystemToMicrosoft", true)]
        [InlineData(ProviderType.PST, ProviderType.Microsoft_Exchange, "Users", "PSTToExchange", true)]
        [InlineData(ProviderType.Microsoft_Office365, ProviderType.Microsoft_Office365, "Users", "MicrosoftToMicrosoft", true)]
        [InlineData(ProviderType.Microsoft_Office365, ProviderType.Microsoft_Office365, "Teams", "MicrosoftToMicrosoft", true)]
        [InlineData(ProviderType.Microsoft_Office365, ProviderType.Microsoft_Office365, "Groups", "MicrosoftToMicrosoft", false)]
        [InlineData(ProviderType.Microsoft_Office365, ProviderType.Microsoft_Office365, "Channels", "MicrosoftToMicrosoft", false)]
        public void ARouteTakesItsConverterAndItsLicenceRule(ProviderType Source, ProviderType Destination, string ResourceName,
                                                             string Converter, bool LicenseRequired)
        {
            HandlerHelper.GetProviderConverterAndModuleSettings(Source, Destination, new ResourceDBParam { ResourceName = ResourceName },
                                                                out var ItemConverter, out var Settings);

            Assert.Equal(Converter, ItemConverter.GetType().Name);
            Assert.Equal(LicenseRequired, Settings.LicenseRequired);
        }

        [Theory]
        [InlineData(ProviderType.FileSystem, ProviderType.Elasticsearch)]
        [InlineData(ProviderType.Microsoft_Exchange, ProviderType.Microsoft_Exchange)]
        public void ARouteWithoutAConverterIsRefusedByName(ProviderType Source, ProviderType Destination)
        {
            var Refused = Assert.Throws<NotSupportedException>(() => HandlerHelper.GetProviderConverterAndModuleSettings(
                Source, Destination, new ResourceDBParam { ResourceName = "Users" }, out _, out _));

            Assert.Contains($"{Source} to {Destination}", Refused.Message);
        }
    }
}
