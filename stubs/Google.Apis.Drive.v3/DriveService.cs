// Stand-in for Google.Apis.Drive.v3, which is not served here: the calls the Google Workspace
// provider makes (files list, get with ranged download, create, upload whole or in a resumable
// session of chunks). The signed-in user's My Drive is a folder of plain files and folders:
//   <user folder>/drive/<path>                   a file or folder; its id is the path ("/"-separated),
//                                                My Drive itself is "root"
//   <user folder>/drive-uploads/<session>.json   an open upload session (the file's metadata)
//   <user folder>/drive-uploads/<session>.part   the bytes received so far
// A file's MIME type follows its name's extension, folders are application/vnd.google-apps.folder;
// times are the file system's. Two items of one name in one folder cannot be kept (409). Q takes
// clauses joined by "and": 'id' in parents, mimeType/name = or != 'x', modifiedTime < <= > >= 'time',
// trashed = false|true (nothing is ever trashed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Upload;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace Google.Apis.Drive.v3
{
    public class DriveService
    {
        public DriveService(BaseClientService.Initializer initializer)
        {
            Files = new FilesResource(initializer);
        }

        public virtual FilesResource Files { get; }
    }

    public class FilesResource
    {
        private readonly BaseClientService.Initializer m_Initializer;

        public FilesResource(BaseClientService.Initializer initializer)
        {
            m_Initializer = initializer;
        }

        public virtual ListRequest List() => new ListRequest(m_Initializer);
        public virtual GetRequest Get(string fileId) => new GetRequest(m_Initializer, fileId);
        public virtual CreateRequest Create(DriveFile body) => new CreateRequest(m_Initializer, body);
        public virtual CreateMediaUpload Create(DriveFile body, Stream stream, string contentType) => new CreateMediaUpload(m_Initializer, body, stream);

        /// <summary>
        /// Sends one chunk of a resumable upload session (what the resumable protocol's PUT with
        /// "Content-Range: bytes offset-end/total" does). The total is given with the last chunk.
        /// </summary>
        public virtual UploadChunkRequest UploadChunk(Uri uploadUri, Stream chunk, long offset, long? totalSize) => new UploadChunkRequest(m_Initializer, uploadUri, chunk, offset, totalSize);

        /// <summary>Lists the files Q selects, folders first then by name, PageSize (default 100, at most 1000) a page.</summary>
        public class ListRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;

            public ListRequest(BaseClientService.Initializer initializer)
            {
                m_Initializer = initializer;
            }

            public virtual string Q { get; set; }
            public virtual int? PageSize { get; set; }
            public virtual string PageToken { get; set; }
            public virtual string Fields { get; set; }

            public virtual Data.FileList Execute()
            {
                var drive = LocalDrive.Open(m_Initializer);
                var test = LocalDrive.Query(Q);
                if (PageSize > 1000)
                    throw LocalAccount.Error(LocalDrive.Service, HttpStatusCode.BadRequest, "Invalid pageSize.");
                var files = drive.All().Where(test)
                    .OrderBy(f => f.MimeType == LocalDrive.FolderType ? 0 : 1).ThenBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ThenBy(f => f.Id, StringComparer.Ordinal)
                    .ToList();
                var page = LocalAccount.Page(LocalDrive.Service, files, PageSize, 100, PageToken, out string next);
                return new Data.FileList { Files = page, NextPageToken = next };
            }
        }

        public class GetRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly string m_FileId;

            public GetRequest(BaseClientService.Initializer initializer, string fileId)
            {
                m_Initializer = initializer;
                m_FileId = fileId;
            }

            public virtual string Fields { get; set; }

            public virtual DriveFile Execute()
            {
                var drive = LocalDrive.Open(m_Initializer);
                return drive.Describe(drive.PathOf(m_FileId));
            }

            /// <summary>Writes the bytes of the range (From to To, both inclusive) of a file's content.</summary>
            public virtual IDownloadProgress DownloadRange(Stream stream, RangeHeaderValue range)
            {
                long written = 0;
                try
                {
                    var drive = LocalDrive.Open(m_Initializer);
                    string path = drive.PathOf(m_FileId);
                    if (Directory.Exists(path))
                        throw LocalAccount.Error(LocalDrive.Service, HttpStatusCode.Forbidden, "Only files with binary content can be downloaded.");
                    var window = range?.Ranges.SingleOrDefault();
                    using (var file = System.IO.File.OpenRead(path))
                    {
                        long from = window?.From ?? 0;
                        long to = Math.Min(window?.To ?? file.Length - 1, file.Length - 1);
                        if (from > to && !(from == 0 && file.Length == 0))
                            throw LocalAccount.Error(LocalDrive.Service, (HttpStatusCode)416, "Requested range not satisfiable.");
                        file.Seek(from, SeekOrigin.Begin);
                        var buffer = new byte[81920];
                        while (written < to - from + 1)
                        {
                            int read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, to - from + 1 - written));
                            if (read == 0)
                                break;
                            stream.Write(buffer, 0, read);
                            written += read;
                        }
                    }
                    return new Progress(written, null);
                }
                catch (Exception ex)
                {
                    return new Progress(written, ex);
                }
            }

            private class Progress : IDownloadProgress
            {
                public Progress(long bytes, Exception exception)
                {
                    BytesDownloaded = bytes;
                    Exception = exception;
                }

                public DownloadStatus Status => Exception == null ? DownloadStatus.Completed : DownloadStatus.Failed;
                public long BytesDownloaded { get; }
                public Exception Exception { get; }
            }
        }

        /// <summary>Makes a folder, or an empty file, under the body's one parent (default My Drive).</summary>
        public class CreateRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly DriveFile m_Body;

            public CreateRequest(BaseClientService.Initializer initializer, DriveFile body)
            {
                m_Initializer = initializer;
                m_Body = body;
            }

            public virtual string Fields { get; set; }

            public virtual DriveFile Execute()
            {
                var drive = LocalDrive.Open(m_Initializer);
                string path = drive.NewPath(m_Body);
                if (m_Body.MimeType == LocalDrive.FolderType)
                    Directory.CreateDirectory(path);
                else
                    System.IO.File.WriteAllBytes(path, new byte[0]);
                LocalDrive.Stamp(path, m_Body);
                return drive.Describe(path);
            }
        }

        /// <summary>A file with content: Upload sends it whole, InitiateSession opens a resumable session.</summary>
        public class CreateMediaUpload
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly DriveFile m_Body;
            private readonly Stream m_Stream;

            public CreateMediaUpload(BaseClientService.Initializer initializer, DriveFile body, Stream stream)
            {
                m_Initializer = initializer;
                m_Body = body;
                m_Stream = stream;
            }

            public virtual string Fields { get; set; }
            public virtual DriveFile ResponseBody { get; private set; }

            public virtual IUploadProgress Upload()
            {
                long sent = 0;
                try
                {
                    var drive = LocalDrive.Open(m_Initializer);
                    string path = drive.NewPath(m_Body);
                    using (var file = System.IO.File.Create(path))
                        m_Stream.CopyTo(file);
                    LocalDrive.Stamp(path, m_Body);
                    ResponseBody = drive.Describe(path);
                    sent = ResponseBody.Size ?? 0;
                    return new Progress(sent, null);
                }
                catch (Exception ex)
                {
                    return new Progress(sent, ex);
                }
            }

            /// <summary>Checks where the file goes and returns the session's upload URI.</summary>
            public virtual Uri InitiateSession()
            {
                var drive = LocalDrive.Open(m_Initializer);
                drive.NewPath(m_Body);
                string session = LocalAccount.NewId();
                LocalAccount.Write(drive.SessionFile(session, ".json"), m_Body);
                System.IO.File.WriteAllBytes(drive.SessionFile(session, ".part"), new byte[0]);
                return new Uri("https://www.googleapis.com/upload/drive/v3/files?uploadType=resumable&upload_id=" + session);
            }

            private class Progress : IUploadProgress
            {
                public Progress(long bytes, Exception exception)
                {
                    BytesSent = bytes;
                    Exception = exception;
                }

                public UploadStatus Status => Exception == null ? UploadStatus.Completed : UploadStatus.Failed;
                public long BytesSent { get; }
                public Exception Exception { get; }
            }
        }

        /// <summary>
        /// Appends a chunk at its offset, which must be where the session's bytes end. With the
        /// total given, the file is made once all its bytes are in; until then Execute gives null.
        /// </summary>
        public class UploadChunkRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly Uri m_UploadUri;
            private readonly Stream m_Chunk;
            private readonly long m_Offset;
            private readonly long? m_TotalSize;

            public UploadChunkRequest(BaseClientService.Initializer initializer, Uri uploadUri, Stream chunk, long offset, long? totalSize)
            {
                m_Initializer = initializer;
                m_UploadUri = uploadUri;
                m_Chunk = chunk;
                m_Offset = offset;
                m_TotalSize = totalSize;
            }

            public virtual DriveFile Execute()
            {
                var drive = LocalDrive.Open(m_Initializer);
                var match = Regex.Match(m_UploadUri?.Query ?? "", "[?&]upload_id=([0-9a-f]+)(&|$)");
                string meta = match.Success ? drive.SessionFile(match.Groups[1].Value, ".json") : null;
                if (meta == null || !System.IO.File.Exists(meta))
                    throw LocalAccount.Error(LocalDrive.Service, HttpStatusCode.NotFound, "No such upload session.");
                string part = Path.ChangeExtension(meta, ".part");
                long received = new FileInfo(part).Length;
                if (m_Offset != received)
                    throw LocalAccount.Error(LocalDrive.Service, HttpStatusCode.BadRequest, "The chunk starts at " + m_Offset + ", the session holds " + received + " bytes.");
                using (var file = new FileStream(part, FileMode.Append))
                    m_Chunk.CopyTo(file);
                if (m_TotalSize == null)
                    return null;
                received = new FileInfo(part).Length;
                if (received != m_TotalSize)
                    throw LocalAccount.Error(LocalDrive.Service, HttpStatusCode.BadRequest, "The session holds " + received + " bytes, not the " + m_TotalSize + " announced.");
                var body = LocalAccount.Read<DriveFile>(meta);
                string path = drive.NewPath(body);
                System.IO.File.Move(part, path);
                System.IO.File.Delete(meta);
                LocalDrive.Stamp(path, body);
                return drive.Describe(path);
            }
        }
    }

    /// <summary>The My Drive folder of the signed-in user.</summary>
    internal class LocalDrive
    {
        public const string Service = "drive";
        public const string FolderType = "application/vnd.google-apps.folder";

        private string Root, Uploads;

        public static LocalDrive Open(BaseClientService.Initializer initializer)
        {
            string folder = LocalAccount.UserFolder(Service, LocalAccount.SignedInUser(Service, initializer));
            var drive = new LocalDrive { Root = Path.Combine(folder, "drive"), Uploads = Path.Combine(folder, "drive-uploads") };
            Directory.CreateDirectory(drive.Root);
            return drive;
        }

        /// <summary>The path of an existing file or folder.</summary>
        public string PathOf(string id)
        {
            if (id == "root")
                return Root;
            string path = string.IsNullOrEmpty(id) || id.StartsWith("/") || id.Split('/').Any(p => p.Length == 0 || p == "." || p == "..")
                ? null : Path.Combine(new[] { Root }.Concat(id.Split('/')).ToArray());
            if (path == null || !(System.IO.File.Exists(path) || Directory.Exists(path)))
                throw LocalAccount.Error(Service, HttpStatusCode.NotFound, "File not found: " + id + ".");
            return path;
        }

        public string IdOf(string path)
        {
            return path == Root ? "root" : Path.GetRelativePath(Root, path).Replace('\\', '/');
        }

        public string SessionFile(string session, string extension)
        {
            Directory.CreateDirectory(Uploads);
            return Path.Combine(Uploads, session + extension);
        }

        /// <summary>Where a new file of this metadata goes: a free name in its one parent folder.</summary>
        public string NewPath(DriveFile body)
        {
            string name = body?.Name;
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == "." || name == "..")
                throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "Invalid file name " + name + ".");
            if (body.Parents != null && body.Parents.Count > 1)
                throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "A file can have only one parent.");
            string parent = PathOf(body.Parents?.FirstOrDefault() ?? "root");
            if (!Directory.Exists(parent))
                throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "The parent " + body.Parents[0] + " is not a folder.");
            string path = Path.Combine(parent, name);
            if (System.IO.File.Exists(path) || Directory.Exists(path))
                throw LocalAccount.Error(Service, HttpStatusCode.Conflict, "The folder already holds an item named " + name + ".");
            return path;
        }

        public static void Stamp(string path, DriveFile body)
        {
            if (body.ModifiedTime != null)
            {
                if (Directory.Exists(path))
                    Directory.SetLastWriteTimeUtc(path, body.ModifiedTime.Value.ToUniversalTime());
                else
                    System.IO.File.SetLastWriteTimeUtc(path, body.ModifiedTime.Value.ToUniversalTime());
            }
        }

        public DriveFile Describe(string path)
        {
            bool folder = Directory.Exists(path);
            var info = folder ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            return new DriveFile
            {
                Id = IdOf(path),
                Name = path == Root ? "My Drive" : info.Name,
                MimeType = folder ? FolderType : MimeKit.MimeTypes.GetMimeType(info.Name),
                Parents = path == Root ? null : new List<string> { IdOf(Path.GetDirectoryName(path)) },
                Size = folder ? (long?)null : ((FileInfo)info).Length,
                CreatedTime = info.CreationTimeUtc,
                ModifiedTime = info.LastWriteTimeUtc
            };
        }

        public List<DriveFile> All()
        {
            return Directory.GetFileSystemEntries(Root, "*", SearchOption.AllDirectories).Select(Describe).ToList();
        }

        private static readonly Regex Clause = new Regex(
            @"\G\s*(?:'(?<parent>(?:[^'\\]|\\.)*)'\s+in\s+parents|(?<field>mimeType|name|modifiedTime)\s*(?<op>!=|<=|>=|=|<|>)\s*'(?<value>(?:[^'\\]|\\.)*)'|trashed\s*=\s*(?<trashed>true|false))\s*(?<and>and\b)?",
            RegexOptions.IgnoreCase);

        /// <summary>The test a Q text puts on each file.</summary>
        public static Func<DriveFile, bool> Query(string q)
        {
            Func<DriveFile, bool> test = f => true;
            int at = 0;
            bool more = !string.IsNullOrWhiteSpace(q);
            while (more)
            {
                var m = Clause.Match(q, at);
                if (!m.Success || m.Length == 0)
                    throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "Invalid Value: q (" + q + ").");
                at += m.Length;
                more = m.Groups["and"].Success;
                var previous = test;
                Func<DriveFile, bool> clause;
                if (m.Groups["parent"].Success)
                {
                    string parent = Unescape(m.Groups["parent"].Value);
                    clause = f => f.Parents != null && f.Parents.Contains(parent);
                }
                else if (m.Groups["trashed"].Success)
                {
                    bool trashed = m.Groups["trashed"].Value.ToLowerInvariant() == "true";
                    clause = f => !trashed;
                }
                else
                {
                    string field = m.Groups["field"].Value, op = m.Groups["op"].Value, value = Unescape(m.Groups["value"].Value);
                    if (field == "modifiedTime")
                    {
                        if (op == "!=" || !DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset time))
                            throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "Invalid Value: q (" + q + ").");
                        clause = f =>
                        {
                            int c = new DateTimeOffset(DateTime.SpecifyKind(f.ModifiedTime.Value, DateTimeKind.Utc)).CompareTo(time);
                            return op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : op == ">=" ? c >= 0 : c == 0;
                        };
                    }
                    else
                    {
                        if (op != "=" && op != "!=")
                            throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "Invalid Value: q (" + q + ").");
                        clause = f => (field == "name" ? f.Name : f.MimeType) == value == (op == "=");
                    }
                }
                test = f => previous(f) && clause(f);
            }
            if (at < (q?.Length ?? 0) && q.Substring(at).Trim().Length > 0)
                throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "Invalid Value: q (" + q + ").");
            return test;
        }

        private static string Unescape(string value)
        {
            return Regex.Replace(value, @"\\(.)", "$1");
        }
    }
}
