using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Web.Common;
using PrinoVex.Web.ElasticSearch;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace PrinoVex.Tests.ElasticSearch
{
    /// <summary>
    /// Mail migrated into the forensic index: 011 signs in to the case server, makes the
    /// custodian, evidence and data load job there, writes each message into the search server's
    /// index, and closes the job with the count of what the index holds. In the forensic data
    /// folder collection, whose tests the indexer's one client per process would otherwise serve
    /// at another address: this test points that client at its own search server for its run.
    /// </summary>
    [Collection("Forensic data folder")]
    public class EmailProviderTests : IDisposable
    {
        const long CaseID = 42;
        readonly string root = Path.Combine(Path.GetTempPath(), "prinovex-standin-" + Guid.NewGuid().ToString("N"));
        readonly CaseServers servers;

        public EmailProviderTests()
        {
            if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", Path.Combine(Path.GetTempPath(), "prinovex-tests-" + Guid.NewGuid()));
            servers = new CaseServers(root, CaseID);
        }

        static EmailItem Message(string id, string subject, string body) => new EmailItem("alice@example.com", new MailItem
        {
            ID = id,
            Subject = subject,
            Body = body,
            SenderEmailAddress = "alice@example.com",
            To = "bob@example.org; 'carol@example.net'",
            ReceivedDateTime = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc),
            m_objMailID = new MailID { m_strMailID = id, m_objFolderID = new FolderID { m_strFolderID = "inbox" } }
        }) { SizeEstimate = 100 };

        [Fact]
        public void WrittenMailIsFoundInTheIndex()
        {
            var config = new AuthenticationConfig().SetUserID("alice@example.com");
            config.MailXaminer = servers.Account("example.com");
            var authenticator = new Authenticator().Initialize(config);
            Assert.True(authenticator.Authenticate());

            var provider = new EmailProvider();
            provider.SetAuthenticator(authenticator);
            provider.Initialize();
            var written = new[]
            {
                provider.Write(Message("m/1", "Quarterly budget", "The budget for the second quarter is attached.")),
                provider.Write(Message("m2", "Lunch", "Shall we meet at noon?"))
            };
            Assert.True(provider.Close());
            Assert.True(authenticator.LogOFF());

            // The IDs are prefixed with the evidence the case server made for the mailbox.
            var data = JObject.Parse(File.ReadAllText(servers.DataFile));
            var evidence = (JObject)data["Collections"][$"cases/{CaseID}/evidences"].Single();
            Assert.Equal("alice@example.com", (string)evidence["Name"]);
            Assert.Equal(200, (long)evidence["Size"]);
            Assert.Equal(new[] { $"{evidence["ID"]}m1", $"{evidence["ID"]}m2" }, written.Select(w => w.ItemID));

            // The job counts the top-level mails of the evidence; its ingest task is complete.
            var job = data["Collections"][$"cases/{CaseID}/dataloadjobs"].Single();
            Assert.Equal(2, (int)job["ProcessedCount"]);
            Assert.Equal((int)PrinoVex.Forensic.DataProvider.Model.Status.Completed, (int)job["ExecutionStatus"]);
            Assert.Equal("Completed", (string)job["Tasks"].Single(t => (string)t["DataTaskType"] == "INGEST")["Status"]);

            // The mailbox is now a user of the case, as the facade's user provider lists and reads them.
            var custodianID = (string)data["Collections"][$"cases/{CaseID}/custodians"].Single()["ID"];
            var users = new UserProvider();
            users.SetAuthenticator(authenticator);
            users.Initialize();
            Assert.Equal(new[] { ("alice@example.com", custodianID) }, users.Read(new ProviderQuery { PageSize = 10 }).GetPageData().Select(u => (u.ItemID, u.UserInternalID)));
            Assert.Null(users.Read(new ProviderSelect("bob@example.org")));

            // A search through the indexer finds the budget mail by a word of its body, in the
            // custodian's mails of the case.
            IndexerMappingConfig.TryLoadConfig(out var mapping);
            var repo = new IndexerRepository(new InitializeSettings(new Uri(servers.Search.Urls.First())) { IndexerMappingConfig = mapping }, CaseID);
            var found = repo.EmailRepo.Search(new RuleGroup
            {
                Condition = Condition.And,
                Rules = new List<Rule>
                {
                    new Rule { Field = "body", Value = "quarter", SearchType = SearchType.General, Type = FieldDataType.String, Operator = Operator.Equal },
                    new Rule { Field = "custodianID", Value = custodianID, SearchType = SearchType.Terms, Operator = Operator.Equal }
                }
            }, new PagingParams { PageNumber = 1, PageSize = 10 });
            var mail = Assert.Single(found.Items);
            Assert.Equal("Quarterly budget", mail.Subject);
            Assert.Equal(new[] { "bob@example.org", "carol@example.net" }, mail.RecipientsFieldForReport);
            Assert.Equal(new[] { "example.com", "example.org", "example.net" }, mail.DomainFieldForReport);
        }

        [Fact]
        public void MailAttachedToAMailIsIndexed()
        {
            var config = new AuthenticationConfig().SetUserID("alice@example.com");
            config.MailXaminer = servers.Account("example.com");
            var authenticator = new Authenticator().Initialize(config);
            Assert.True(authenticator.Authenticate());
            var provider = new EmailProvider();
            provider.SetAuthenticator(authenticator);
            provider.Initialize();

            var minutes = Message("m3", "Minutes", "The agenda is attached.");
            ((MailItem)minutes.Item).Attachments = new System.Collections.ArrayList { new MailItem { ID = "m3a", Subject = "Agenda", IsEmbedded = true, NAttachments = new List<AttachmentItem>() } };
            provider.Write(minutes);
            Assert.True(provider.Close());

            var evidenceID = (string)JObject.Parse(File.ReadAllText(servers.DataFile))["Collections"][$"cases/{CaseID}/evidences"].Single()["ID"];
            IndexerMappingConfig.TryLoadConfig(out var mapping);
            var repo = new IndexerRepository(new InitializeSettings(new Uri(servers.Search.Urls.First())) { IndexerMappingConfig = mapping }, CaseID);
            Assert.Equal("Agenda", repo.EmailRepo.GetByID(evidenceID + "m3a")?.Subject);
        }

        public void Dispose()
        {
            servers.Dispose();
            Directory.Delete(root, true);
        }
    }
}
