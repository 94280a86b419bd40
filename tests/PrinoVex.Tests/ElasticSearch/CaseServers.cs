using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Indexer;
using PrinoVex.Web.Common;
using PrinoVex.Web.ElasticSearch;

namespace PrinoVex.Tests.ElasticSearch
{
    /// <summary>
    /// The search server and the case server over it, on free ports. The case server's data file
    /// (case/case-server.json under the root) holds the migrator's sign-in, one case and the data
    /// load plugin, entered by hand as its README says. The indexer keeps the first client it
    /// makes and the case proxy the first sign-in's token, for the process: both are forgotten
    /// when the servers start and when they stop, so that they serve these servers.
    /// </summary>
    public sealed class CaseServers : IDisposable
    {
        public readonly WebApplication Search, Cases;
        public readonly string DataFile;
        private readonly long CaseID;

        public CaseServers(string Root, long CaseID)
        {
            this.CaseID = CaseID;
            DataFile = Path.Combine(Root, "case", "case-server.json");
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
            File.WriteAllText(DataFile, new JObject
            {
                ["Users"] = new JArray(new JObject { ["LoginID"] = "MigratorApi", ["PasswordHash"] = "<API_PASSCODE>" }),
                ["Collections"] = new JObject
                {
                    ["cases"] = new JArray(new JObject { ["ID"] = CaseID, ["Name"] = "Migration" }),
                    ["master/plugins/dataload"] = new JArray(new JObject { ["ID"] = ElasticConstant.MigratorPluginID, ["Name"] = "Migrator" })
                }
            }.ToString());
            Search = SearchServer.SearchServerHost.Build(new[] { "--Port", "0" });
            Search.StartAsync().Wait();
            Cases = CaseServer.CaseServerHost.Build(new[] { "--Port", "0", "--DataFile", DataFile, "--SearchServerUrl", Search.Urls.First() });
            Cases.StartAsync().Wait();
            ForgetIndexClients();
        }

        /// <summary>The case account of a project whose mail goes to the case, for the domain.</summary>
        public MailXaminer Account(string Domain) =>
            new MailXaminer { MailXaminerServerUrl = Cases.Urls.First() + "/api", DataIngestionUrl = Search.Urls.First(), CaseID = CaseID, AssignedDomain = Domain };

        static void ForgetIndexClients()
        {
            typeof(ESClient).GetProperty("ElasticClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(MailXaminerProxy).GetProperty(nameof(MailXaminerProxy.AuthToken)).SetValue(null, null);
        }

        public void Dispose()
        {
            Cases.StopAsync().Wait();
            Search.StopAsync().Wait();
            ForgetIndexClients();
        }
    }
}
