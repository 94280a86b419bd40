using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;
using TORTEZA.SysMessagingItems;
using Xunit;
using CreateIndexRequest = PrinoVex.Forensic.Common.IndexerParams.CreateIndexRequest;

namespace PrinoVex.Tests.Forensic
{
    /// <summary>
    /// An Elasticsearch node on a loopback port that records each request: no index exists (HEAD
    /// answers 404) and every other call succeeds. One for the process, since the indexer keeps
    /// the first client it makes.
    /// </summary>
    public sealed class RecordingElasticsearch : IDisposable
    {
        static readonly Lazy<RecordingElasticsearch> shared = new Lazy<RecordingElasticsearch>(() => new RecordingElasticsearch());
        public static RecordingElasticsearch Shared => shared.Value;

        readonly HttpListener listener = new HttpListener();
        readonly List<(string Request, string Body)> requests = new List<(string, string)>();
        public InitializeSettings Settings { get; }

        RecordingElasticsearch()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
            IndexerMappingConfig.TryLoadConfig(out var config);
            Settings = new InitializeSettings(new Uri($"http://127.0.0.1:{port}")) { IndexerMappingConfig = config };
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (requests) requests.Add((context.Request.HttpMethod + " " + context.Request.RawUrl, body));
                bool head = context.Request.HttpMethod == "HEAD";
                context.Response.StatusCode = head ? 404 : 200;
                context.Response.AddHeader("X-Elastic-Product", "Elasticsearch");
                context.Response.ContentType = "application/json";
                byte[] answer = Encoding.UTF8.GetBytes(head ? "" : "{\"acknowledged\":true,\"result\":\"created\"}");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The requests recorded since the last call, as "METHOD path" and the JSON body.
        /// </summary>
        public List<(string Request, string Body)> Take()
        {
            lock (requests)
            {
                var taken = requests.ToList();
                requests.Clear();
                return taken;
            }
        }

        public void Dispose() => listener.Close();
    }

    [CollectionDefinition("Forensic data folder")]
    public class ForensicDataCollection : ICollectionFixture<ForensicDataFolder>
    {
    }

    /// <summary>
    /// The Elasticsearch export as the provider runs it: the index and alias of a case are made,
    /// the mail's entities found by the link analysis, and the mail sent through the attachment
    /// pipeline. In the data folder collection, since the indexer writes its log there.
    /// </summary>
    [Collection("Forensic data folder")]
    public class IndexerExportTests
    {
        static readonly RecordingElasticsearch Elastic = RecordingElasticsearch.Shared;

        [Fact]
        public void MailIsIndexedWithItsEntities()
        {
            Elastic.Take();
            var repo = new IndexerRepository(Elastic.Settings, 5);
            var mail = new MailItem
            {
                ID = "m1",
                To = "Bob Brown <Bob@Example.com>; carol@sub.example.org",
                SenderEmailAddress = "alice@example.com",
                TransportMessageHeader = "Return-Path: <bounce@lists.example.net>\r\nTo: bob@example.com",
                m_objMailID = new MailID { m_strMailID = "x", m_objFolderID = new FolderID { m_strFolderID = "f1" } },
                NAttachments = new List<AttachmentItem> { new AttachmentItem { ID = "a1", FileName = "note.eml", EmbeddedMessage = new Mail() } }
            };

            // Addresses of the address fields, then their domains, then the header's new ones;
            // lower-cased, each once.
            mail.Entities = new LinkAnalysisFacade(repo).ExtractEntities(mail);
            Assert.Equal(new[]
            {
                (EntityType.User, "bob@example.com"), (EntityType.User, "carol@sub.example.org"), (EntityType.User, "alice@example.com"),
                (EntityType.Domain, "example.com"), (EntityType.Domain, "sub.example.org"), (EntityType.Email, "bounce@lists.example.net")
            }, mail.Entities.Select(e => (e.EntityType, e.Entity)));

            Assert.True(repo.EmailRepo.CreateIndex(new CreateIndexRequest { analyzer = LanguageAnalyzer.none, tokenizer = Tokenizer.standard }));
            Assert.True(repo.EmailRepo.CreateAlias());
            Assert.True(repo.EmailRepo.Insert(mail));

            var sent = Elastic.Take().Where(r => !r.Request.StartsWith("GET /") && !r.Request.StartsWith("HEAD ")).ToList();
            Assert.Equal(new[] { "PUT /_ingest/pipeline/attachmentpipeline", "PUT /mails", "PUT /mails/_alias/5_mails", "PUT /mails/_doc/m1?pipeline=attachmentpipeline" },
                sent.Select(r => r.Request));

            var mapping = JObject.Parse(sent[1].Body)["mappings"]["properties"];
            Assert.Equal("nested", (string)mapping["entities"]["type"]);
            Assert.Equal("keyword", (string)mapping["entities"]["properties"]["entity"]["type"]);
            Assert.Equal("keyword", (string)mapping["m_objMail_ID"]["properties"]["m_objFolderID"]["properties"]["m_strFolderID"]["type"]);
            // The pipeline writes an object into an attachment's AttachmentEntry.
            Assert.Equal("object", (string)mapping["nAttachments"]["properties"]["AttachmentEntry"]["type"]);
            Assert.Equal(5, (long)JObject.Parse(sent[2].Body)["filter"]["term"]["caseID"]["value"]);

            var document = JObject.Parse(sent[3].Body);
            Assert.Equal(mail.Entities.Select(e => e.Entity), document["entities"].Select(e => (string)e["entity"]));
            Assert.Equal("f1", (string)document["m_objMail_ID"]["m_objFolderID"]["m_strFolderID"]);
            Assert.Null(document["nAttachments"][0]["embeddedMessage"]);
        }

        public static IEnumerable<object[]> Languages => Enum.GetValues<LanguageAnalyzer>().Select(l => new object[] { l });

        static readonly HashSet<string> BuiltIn = new HashSet<string>
        {
            "standard", "whitespace", "keyword", "html_strip", "lowercase", "trim", "porter_stem", "apostrophe", "decimal_digit", "cjk_width", "cjk_bigram",
            "arabic_normalization", "bengali_normalization", "german_normalization", "hindi_normalization", "indic_normalization", "persian_normalization", "sorani_normalization"
        };

        /// <summary>
        /// Every index of a case can be made in the language the load settings name: its mapping
        /// can be sent, and each analyzer, filter and tokenizer it names is one the index defines
        /// or Elasticsearch has built in (else Elasticsearch refuses the index).
        /// </summary>
        [Theory]
        [MemberData(nameof(Languages))]
        public void EveryIndexNamesOnlyAnalysisItDefines(LanguageAnalyzer language)
        {
            Elastic.Take();
            var repo = new IndexerRepository(Elastic.Settings, 6);
            var request = new CreateIndexRequest { analyzer = language, tokenizer = Tokenizer.standard, PSTIndexanalyzers = language, PSTIndexTokenizers = Tokenizer.standard };
            Assert.True(repo.EmailRepo.CreateIndex(request));
            Assert.True(repo.FolderRepo.CreateIndex(request));
            Assert.True(repo.CalendarRepo.CreateIndex(request));
            Assert.True(repo.FileRepo.CreateIndex(request));
            Assert.True(repo.ChatRepo.CreateIndex(request));
            Assert.True(repo.CallRepo.CreateIndex(request));
            Assert.True(repo.SmsRepo.CreateIndex(request));
            Assert.True(repo.EntityMetadataRepo.CreateIndex(request));

            var indexes = Elastic.Take().Where(r => r.Request.StartsWith("PUT /") && !r.Request.Contains("_")).ToList();
            Assert.Equal(8, indexes.Count);
            foreach (var (index, body) in indexes)
            {
                var analysis = JObject.Parse(body)["settings"]["analysis"] ?? new JObject();
                var defined = new[] { "analyzer", "filter", "char_filter", "tokenizer" }
                    .SelectMany(kind => ((JObject)analysis[kind])?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>()).Concat(BuiltIn).ToHashSet();
                var named = (((JObject)analysis["analyzer"])?.Properties() ?? Enumerable.Empty<JProperty>())
                    .SelectMany(a => (a.Value["filter"] ?? new JArray()).Concat(a.Value["char_filter"] ?? new JArray()).Append(a.Value["tokenizer"]).Select(x => (string)x))
                    .Concat(JObject.Parse(body)["mappings"].SelectTokens("$..analyzer").Concat(JObject.Parse(body)["mappings"].SelectTokens("$..search_analyzer")).Select(x => (string)x));
                Assert.Empty(named.Where(n => !defined.Contains(n)).Select(n => index + ": " + n));
            }
        }
    }
}
