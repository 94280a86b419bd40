// Stand-in for Google.Apis.Vault.v1, which is not served here. Written from the calls of
// PrinoVex.Web.GoogleVault (matters list and create; exports create, get, list and delete).
// Google's servers cannot be reached, so the vault is a local folder under
// <PRINOVEX_STANDIN_ROOT>/google (the root defaults to <temp>/prinovex-standin):
//   <domain>/users/<local part>/mail/...    the mail of a user: the .mbox or .pst files an export takes
//   <domain>/users/<local part>/drive/...   the Drive files of a user
//   vault/matters/<matterId>/matter.json    a matter
//   vault/matters/<matterId>/exports/<exportId>.json   an export of the matter
//   vault/buckets/<bucket>/<object name>    the storage objects the exports are written to
// An export is done when it is created: its object is one zip. For MAIL it holds, for each file of
// the export's format found in an account's mail folder, a zip "<account>-<n>.<format>.zip" with
// that file in it as "<account>-<n>.<format>"; for DRIVE it holds the account's drive folder. The
// query's dates are not applied. LocalStorageInitializer serves the objects to the Storage client.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Google.Apis.Services;
using Google.Apis.Vault.v1.Data;
using Newtonsoft.Json;

namespace Google.Apis.Vault.v1
{
    public class VaultService
    {
        public VaultService(BaseClientService.Initializer initializer)
        {
            Matters = new MattersResource();
        }

        public virtual MattersResource Matters { get; }
    }

    public class MattersResource
    {
        public virtual ExportsResource Exports { get; } = new ExportsResource();

        public virtual CreateRequest Create(Matter body)
        {
            return new CreateRequest(body);
        }

        public virtual ListRequest List()
        {
            return new ListRequest();
        }

        public class CreateRequest
        {
            private readonly Matter m_Body;

            public CreateRequest(Matter body)
            {
                m_Body = body;
            }

            public virtual Matter Execute()
            {
                if (string.IsNullOrEmpty(m_Body?.Name))
                    throw LocalVault.Error(HttpStatusCode.BadRequest, "A matter needs a name.");
                var matter = new Matter { MatterId = LocalVault.NewId(), Name = m_Body.Name, State = "OPEN" };
                Directory.CreateDirectory(LocalVault.MatterFolder(matter.MatterId));
                LocalVault.Write(Path.Combine(LocalVault.MatterFolder(matter.MatterId), "matter.json"), matter);
                return matter;
            }
        }

        /// <summary>Lists the matters in the order they were made, PageSize (default 100) a page.</summary>
        public class ListRequest
        {
            public virtual int? PageSize { get; set; }
            public virtual string PageToken { get; set; }

            public virtual ListMattersResponse Execute()
            {
                string folder = Path.Combine(LocalVault.VaultFolder, "matters");
                var matters = Directory.Exists(folder)
                    ? Directory.GetDirectories(folder)
                        .OrderBy(Directory.GetCreationTimeUtc).ThenBy(f => f, StringComparer.Ordinal)
                        .Select(f => LocalVault.Read<Matter>(Path.Combine(f, "matter.json")))
                        .ToList()
                    : new List<Matter>();
                var page = LocalVault.Page(matters, PageSize, PageToken, out string next);
                return new ListMattersResponse { Matters = page, NextPageToken = next };
            }
        }
    }

    public class ExportsResource
    {
        public virtual CreateRequest Create(Export body, string matterId)
        {
            return new CreateRequest(body, matterId);
        }

        public virtual GetRequest Get(string matterId, string exportId)
        {
            return new GetRequest(matterId, exportId);
        }

        public virtual DeleteRequest Delete(string matterId, string exportId)
        {
            return new DeleteRequest(matterId, exportId);
        }

        public virtual ListRequest List(string matterId)
        {
            return new ListRequest(matterId);
        }

        public class CreateRequest
        {
            private readonly Export m_Body;
            private readonly string m_MatterId;

            public CreateRequest(Export body, string matterId)
            {
                m_Body = body;
                m_MatterId = matterId;
            }

            /// <summary>Checks the query, writes the export's object and keeps the finished export.</summary>
            public virtual Export Execute()
            {
                LocalVault.RequireMatter(m_MatterId);
                var query = m_Body?.Query;
                if (string.IsNullOrEmpty(m_Body?.Name) || query == null)
                    throw LocalVault.Error(HttpStatusCode.BadRequest, "An export needs a name and a query.");
                if (query.Corpus != "MAIL" && query.Corpus != "DRIVE")
                    throw LocalVault.Error(HttpStatusCode.BadRequest, "The corpus " + query.Corpus + " is not supported.");
                var accounts = query.AccountInfo?.Emails ?? new List<string>();
                if (accounts.Count == 0)
                    throw LocalVault.Error(HttpStatusCode.BadRequest, "The query names no account.");
                foreach (var account in accounts)
                {
                    if (LocalVault.UserFolder(account) == null || !Directory.Exists(LocalVault.UserFolder(account)))
                        throw LocalVault.Error(HttpStatusCode.BadRequest, "No account " + account + " in the domain.");
                }

                var export = new Export
                {
                    Id = LocalVault.NewId(),
                    MatterId = m_MatterId,
                    Name = m_Body.Name,
                    Query = query,
                    ExportOptions = m_Body.ExportOptions,
                    CloudStorageSink = new CloudStorageSink { Files = new List<CloudStorageFile>() },
                    Stats = new ExportStats { ExportedArtifactCount = 0, SizeInBytes = 0 }
                };
                WriteObject(export, accounts);
                export.Status = "COMPLETED";
                LocalVault.Write(LocalVault.ExportFile(m_MatterId, export.Id), export);
                return export;
            }

            private static void WriteObject(Export export, IList<string> accounts)
            {
                bool mail = export.Query.Corpus == "MAIL";
                string format = (export.ExportOptions?.MailOptions?.ExportFormat ?? "MBOX").ToLowerInvariant();
                var entries = new List<KeyValuePair<string, string>>();
                foreach (var account in accounts)
                {
                    string folder = Path.Combine(LocalVault.UserFolder(account), mail ? "mail" : "drive");
                    if (!Directory.Exists(folder))
                        continue;
                    var files = Directory.GetFiles(folder, mail ? "*." + format : "*",
                            new EnumerationOptions { RecurseSubdirectories = true, MatchCasing = MatchCasing.CaseInsensitive })
                        .OrderBy(f => f, StringComparer.Ordinal).ToList();
                    for (int i = 0; i < files.Count; i++)
                    {
                        string entry = mail
                            ? account + "-" + (i + 1) + "." + format
                            : (accounts.Count > 1 ? account + "/" : "") + Path.GetRelativePath(folder, files[i]).Replace('\\', '/');
                        entries.Add(new KeyValuePair<string, string>(entry, files[i]));
                    }
                }
                if (entries.Count == 0)
                    return;

                string objectName = export.MatterId + "/" + export.Id + "/" + export.Name + "-1.zip";
                string path = LocalVault.ObjectPath(LocalVault.Bucket, objectName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                {
                    foreach (var entry in entries)
                    {
                        if (!mail)
                        {
                            zip.CreateEntryFromFile(entry.Value, entry.Key);
                            continue;
                        }
                        // Each mail file goes in a zip of its own, named after it.
                        using (var inner = zip.CreateEntry(entry.Key + ".zip").Open())
                        using (var innerZip = new ZipArchive(inner, ZipArchiveMode.Create))
                            innerZip.CreateEntryFromFile(entry.Value, entry.Key);
                    }
                }
                export.CloudStorageSink.Files.Add(new CloudStorageFile { BucketName = LocalVault.Bucket, ObjectName = objectName });
                export.Stats.ExportedArtifactCount = entries.Count;
                export.Stats.SizeInBytes = entries.Sum(e => new FileInfo(e.Value).Length);
            }
        }

        public class GetRequest
        {
            private readonly string m_MatterId;
            private readonly string m_ExportId;

            public GetRequest(string matterId, string exportId)
            {
                m_MatterId = matterId;
                m_ExportId = exportId;
            }

            public virtual Export Execute()
            {
                string file = LocalVault.ExportFile(m_MatterId, m_ExportId);
                if (!File.Exists(file))
                    throw LocalVault.Error(HttpStatusCode.NotFound, "No export " + m_ExportId + " in matter " + m_MatterId + ".");
                return LocalVault.Read<Export>(file);
            }
        }

        /// <summary>Deletes an export and the storage objects it was written to.</summary>
        public class DeleteRequest
        {
            private readonly string m_MatterId;
            private readonly string m_ExportId;

            public DeleteRequest(string matterId, string exportId)
            {
                m_MatterId = matterId;
                m_ExportId = exportId;
            }

            public virtual Empty Execute()
            {
                var export = new GetRequest(m_MatterId, m_ExportId).Execute();
                foreach (var file in export.CloudStorageSink?.Files ?? new List<CloudStorageFile>())
                {
                    string path = LocalVault.ObjectPath(file.BucketName, file.ObjectName);
                    if (File.Exists(path))
                        File.Delete(path);
                }
                File.Delete(LocalVault.ExportFile(m_MatterId, m_ExportId));
                return new Empty();
            }
        }

        /// <summary>Lists the exports of a matter, PageSize (default 50) a page.</summary>
        public class ListRequest
        {
            private readonly string m_MatterId;

            public ListRequest(string matterId)
            {
                m_MatterId = matterId;
            }

            public virtual int? PageSize { get; set; }
            public virtual string PageToken { get; set; }

            public virtual ListExportsResponse Execute()
            {
                LocalVault.RequireMatter(m_MatterId);
                string folder = Path.Combine(LocalVault.MatterFolder(m_MatterId), "exports");
                var exports = Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "*.json")
                        .OrderBy(File.GetCreationTimeUtc).ThenBy(f => f, StringComparer.Ordinal)
                        .Select(LocalVault.Read<Export>)
                        .ToList()
                    : new List<Export>();
                var page = LocalVault.Page(exports, PageSize ?? 50, PageToken, out string next);
                return new ListExportsResponse { Exports = page, NextPageToken = next };
            }
        }
    }

    /// <summary>Where the stand-in keeps the vault, and its small helpers.</summary>
    internal static class LocalVault
    {
        public const string Bucket = "vault-exports";

        public static string GoogleRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Path.GetTempPath(), "prinovex-standin");
                return Path.Combine(root, "google");
            }
        }

        public static string VaultFolder
        {
            get { return Path.Combine(GoogleRoot, "vault"); }
        }

        public static string MatterFolder(string matterId)
        {
            return Path.Combine(VaultFolder, "matters", matterId);
        }

        public static string ExportFile(string matterId, string exportId)
        {
            return Path.Combine(MatterFolder(matterId), "exports", exportId + ".json");
        }

        public static string ObjectPath(string bucket, string objectName)
        {
            return Path.Combine(VaultFolder, "buckets", bucket, objectName);
        }

        /// <summary>The folder of the user "local@domain"; null for a text that is no address.</summary>
        public static string UserFolder(string email)
        {
            int at = email?.LastIndexOf('@') ?? -1;
            return at <= 0 ? null
                : Path.Combine(GoogleRoot, email.Substring(at + 1).ToLowerInvariant(), "users", email.Substring(0, at).ToLowerInvariant());
        }

        public static void RequireMatter(string matterId)
        {
            if (string.IsNullOrEmpty(matterId) || !File.Exists(Path.Combine(MatterFolder(matterId), "matter.json")))
                throw Error(HttpStatusCode.NotFound, "No matter " + matterId + ".");
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static T Read<T>(string file)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
        }

        public static void Write(string file, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        /// <summary>One page of a list; the page token is the position of the page's first item.</summary>
        public static IList<T> Page<T>(List<T> items, int? pageSize, string pageToken, out string nextPageToken)
        {
            int start = 0;
            if (!string.IsNullOrEmpty(pageToken) && !int.TryParse(pageToken, out start))
                throw Error(HttpStatusCode.BadRequest, "Invalid page token.");
            int size = pageSize ?? 100;
            var page = items.Skip(start).Take(size).ToList();
            nextPageToken = start + size < items.Count ? (start + size).ToString() : null;
            return page.Count > 0 ? page : null;
        }

        public static GoogleApiException Error(HttpStatusCode status, string message)
        {
            return new GoogleApiException("vault", message) { HttpStatusCode = status };
        }
    }
}
