// Stand-in for Microsoft Graph: the store behind GraphServiceClient. No Microsoft 365 tenant can
// be had here, so each tenant is a folder on this machine:
//
//   <PRINOVEX_STANDIN_ROOT>/graph/<tenant>/            a tenant, named by its domain (matched ignoring case)
//     users/<upn>/user.json                            a user (Graph JSON, optional); found by <upn>, upn or mail
//     users/<upn>/mail/<folder>/.../                   mail folders as nested directories; id = path, e.g. "Inbox/Projects"
//     users/<upn>/mail/<folder>/.folder.json           optional {"displayName": ...}
//     users/<upn>/mail/<folder>/<name>.eml             a message (MIME); id = "<folder id>/<name>"
//     users/<upn>/mail/<folder>/<name>.json            optional: its other properties (isRead, categories, receivedDateTime, ...)
//     users/<upn>/calendars/<calendar>/<name>.json     an event (Graph JSON); id = "<calendar>/<name>"
//     users/<upn>/calendars/<calendar>/<name>/<file>   the event's attachments
//     users/<upn>/contacts/<folder>/<name>.json        a contact; <name>.photo its photo; id = "<folder>/<name>"
//     users/<upn>/categories.json                      the master category list (array of {id, displayName, color})
//     users/<upn>/todo/<list>/<name>.json              a To Do task; the list's id is <list>, the task's <name>
//     users/<upn>/{calendars,contacts,todo}/<x>/.folder.json   optional: the calendar's {"name"}, the folder's or list's {"displayName"}
//     users/<upn>/drive/...                            the user's OneDrive: folders and files as they are
//     groups/<id>/group.json                           a group (optional; found by <id> or mail); members.json: user ids
//     groups/<id>/team.json                            present when the group has a team
//     groups/<id>/channels/<id>/channel.json           a channel (optional); messages/<id>.json its messages
//     groups/<id>/drive/...                            the group's files; a channel's files are in <channel name>/
//     sites/<id>/site.json                             a site (optional); drive/... its default library
//     sites/<id>/lists/<id>/list.json                  a list ({"displayName", "list": {"template"}}); items/<id>.json
//     sites/<id>/lists/<id>/drive/...                  a document library's files
//     .uploads/<session>.json, .part                   a file being uploaded, until its last chunk
//
// Ids are the names of the files and directories (a user's is its folder's name); a missing
// display name comes from the name, a missing date from the file's times. Drive ids name the
// drive's owner ("users/<upn>", "groups/<id>", "sites/<id>", "sites/<id>/lists/<id>"),
// drive item ids are paths inside the drive ("" is its root). Items made through the client get a
// GUID name. PRINOVEX_STANDIN_ROOT defaults to <system temp>/prinovex-standin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Graph
{
    internal sealed class TenantStore
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase), new DateConverter() },
        };

        private TenantStore(string name, string directory)
        {
            Name = name;
            Directory = directory;
        }

        internal string Name { get; }

        internal string Directory { get; }

        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "prinovex-standin");
                return Path.Combine(root, "graph");
            }
        }

        internal static TenantStore Open(string tenant, HttpStatusCode missing)
        {
            if (!string.IsNullOrEmpty(tenant) && tenant.IndexOfAny(new[] { '/', '\\', '\0' }) < 0 && !tenant.StartsWith(".", StringComparison.Ordinal)
                && System.IO.Directory.Exists(Root))
            {
                var found = System.IO.Directory.EnumerateDirectories(Root).FirstOrDefault(d => string.Equals(Path.GetFileName(d), tenant, StringComparison.OrdinalIgnoreCase));
                if (found != null) return new TenantStore(Path.GetFileName(found), found);
            }
            throw new ServiceException(missing, "invalid_tenant", $"Tenant '{tenant}' not found.");
        }

        /// <summary>The '/'-separated id's segments; empty, "." and ".." segments are refused.</summary>
        internal static string[] Segments(string id)
        {
            if (string.IsNullOrEmpty(id)) return new string[0];
            var segments = id.Split('/');
            if (segments.Any(s => s.Length == 0 || s == "." || s == ".." || s.IndexOfAny(new[] { '\\', '\0' }) >= 0))
                throw new ServiceException(HttpStatusCode.BadRequest, "ErrorInvalidIdMalformed", $"Id is malformed: '{id}'.");
            return segments;
        }

        /// <summary>The path of the parts (each itself a '/'-separated id) under the tenant.</summary>
        internal string PathOf(params string[] parts)
        {
            return Path.Combine(new[] { Directory }.Concat(parts.SelectMany(Segments)).ToArray());
        }

        internal static ServiceException NotFound(string what, string id)
        {
            return new ServiceException(HttpStatusCode.NotFound, "ErrorItemNotFound", $"The {what} '{id}' was not found.");
        }

        internal static string NewName() => Guid.NewGuid().ToString("N");

        internal static T ReadJson<T>(string file) where T : class
        {
            return System.IO.File.Exists(file) ? JsonSerializer.Deserialize<T>(System.IO.File.ReadAllText(file), Json) : null;
        }

        internal static void WriteJson(string file, object value)
        {
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, JsonSerializer.Serialize(value, value.GetType(), Json));
        }

        /// <summary>Directories in name order, skipping those whose name starts with a dot.</summary>
        internal static IEnumerable<string> Directories(string directory)
        {
            return System.IO.Directory.Exists(directory)
                ? System.IO.Directory.GetDirectories(directory).Where(d => !Path.GetFileName(d).StartsWith(".", StringComparison.Ordinal)).OrderBy(d => d, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
        }

        /// <summary>Files of the extension in name order.</summary>
        internal static IEnumerable<string> Files(string directory, string extension)
        {
            return System.IO.Directory.Exists(directory)
                ? System.IO.Directory.GetFiles(directory, "*" + extension).Where(f => !Path.GetFileName(f).StartsWith(".", StringComparison.Ordinal)).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
        }

        /// <summary>A page of top items after skipToken (an offset); the next token while more follow.</summary>
        internal static CollectionPage<T> Page<T>(IEnumerable<T> all, int top, string skipToken)
        {
            int skip = string.IsNullOrEmpty(skipToken) ? 0 : int.Parse(skipToken, CultureInfo.InvariantCulture);
            var list = all.ToList();
            if (top <= 0) top = 100;
            var page = list.Skip(skip).Take(top).ToList();
            return new CollectionPage<T>(page, skip + page.Count < list.Count ? (skip + page.Count).ToString(CultureInfo.InvariantCulture) : null);
        }

        /// <summary>Graph writes a Date as "yyyy-MM-dd".</summary>
        private sealed class DateConverter : JsonConverter<Date>
        {
            public override Date Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var value = DateTime.ParseExact(reader.GetString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return new Date(value.Year, value.Month, value.Day);
            }

            public override void Write(Utf8JsonWriter writer, Date value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.ToString());
            }
        }
    }
}
