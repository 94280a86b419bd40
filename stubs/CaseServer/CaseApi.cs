// Stand-in for the forensic case server and its client service: the routes the 009 proxies call.
// One entity answers as {"Item": ...}; a list as {"Items": [...], "Pages": {...}}; a failure as
// {"Message": ...} with its status. All but POST authentication and the client service's
// plugins/invokeplugin need "Authorization: Bearer <token>" from POST authentication.
//
//   POST authentication                                  {LoginID, PasswordHash} -> {Token, RefreshToken}
//   master/projects[/{id}], GET master/projects/defaultproject
//   master/plugins/dataload[/{id}], master/plugins/dataexport[/{id}], GET .../getbyname/{name}
//   cases[/{id}]  (POST cases/{id} makes the case with that ID), GET cases/{id}/
//   cases/{c}/custodians[/{id}], GET cases/{c}/custodians/byemailaddress/{address}
//   cases/{c}/evidences[/{id}], POST cases/{c}/evidences/childnodes (folders by a rule group),
//     GET cases/{c}/evidences/childnodes/{folderID}
//   cases/{c}/dataloadjobs[/{id}], GET|POST cases/{c}/dataloadjobs/evidences/{evidenceID},
//     GET cases/{c}/dataloadjobs/evidences/byname/{evidenceName},
//     PUT cases/{c}/dataloadjobs/{job}/tasks/{task}
//   cases/{c}/dataexportjobs[/{id}], POST cases/{c}/dataexportjobs/{job}/items
//   cases/{c}/UnprocessedItemsLog[/{id}], POST cases/{c}/UnprocessedItemsLog/bulk
//   cases/{c}/tags[/{id}] and any other collection under a case or master: GET (paged), POST,
//     GET/PUT/PATCH (JSON Patch)/DELETE by ID
//   POST cases/{c}/Search/{workload}, GET cases/{c}/Search/{workload}/{id},
//     POST cases/{c}/Search/Items/Count (handed on to the search server)
//   POST plugins/invokeplugin/{executionType}     {CaseID, JobID, TasksToRun}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.JsonPatch;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaseServer
{
    sealed class CaseError : Exception
    {
        public int Status { get; }
        public CaseError(int status, string message) : base(message) => Status = status;
    }

    public sealed class CaseApi
    {
        readonly CaseStore store;
        readonly CaseSearch search;
        readonly string[] taskTypes;

        public CaseApi(CaseStore store, CaseSearch search, string[] taskTypes)
        {
            this.store = store;
            this.search = search;
            this.taskTypes = taskTypes;
        }

        public async Task Handle(HttpContext http)
        {
            string body;
            using (var reader = new StreamReader(http.Request.Body)) body = await reader.ReadToEndAsync();
            var raw = http.Features.Get<IHttpRequestFeature>()?.RawTarget ?? http.Request.Path.Value;
            var segs = raw.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            if (segs.Count > 0 && segs[0].Equals("api", StringComparison.OrdinalIgnoreCase)) segs.RemoveAt(0);
            int status = 200;
            JToken result;
            try
            {
                result = await Dispatch(http.Request, segs, body);
            }
            catch (CaseError e) { status = e.Status; result = new JObject { ["Message"] = e.Message }; }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException)
            {
                status = 400;
                result = new JObject { ["Message"] = e.Message };
            }
            catch (HttpRequestException e) { status = 502; result = new JObject { ["Message"] = "search server: " + e.Message }; }
            http.Response.StatusCode = status;
            http.Response.ContentType = "application/json; charset=utf-8";
            await http.Response.WriteAsync(result.ToString(Formatting.None));
        }

        static JToken Parse(string body) =>
            string.IsNullOrWhiteSpace(body) ? null : JsonConvert.DeserializeObject<JToken>(body, CaseStore.Settings);

        static JObject Item(JToken item) => new JObject { ["Item"] = item };

        static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        async Task<JToken> Dispatch(HttpRequest req, List<string> s, string body)
        {
            string m = req.Method;
            if (s.Count == 0) throw new CaseError(404, "no resource");
            if (s.Count == 1 && Is(s[0], "authentication") && m == "POST") lock (store.Lock) return Login(Parse(body) as JObject);
            if (s.Count == 3 && Is(s[0], "plugins") && Is(s[1], "invokeplugin") && m == "POST") lock (store.Lock) return InvokePlugin(s[2], Parse(body) as JObject);

            var auth = req.Headers["Authorization"].ToString();
            lock (store.Lock)
                if (!auth.StartsWith("Bearer ") || store.Root["Tokens"][auth.Substring(7).Trim()] == null)
                    throw new CaseError(401, "a valid bearer token from POST authentication is needed");

            if (Is(s[0], "master") && s.Count >= 2)
            {
                if (Is(s[1], "projects"))
                {
                    if (s.Count == 3 && Is(s[2], "defaultproject") && m == "GET")
                        lock (store.Lock)
                            return Item(store.Collection("master/projects").Children<JObject>().OrderBy(CaseStore.ID).FirstOrDefault()
                                ?? throw new CaseError(404, "no project"));
                    lock (store.Lock) return Generic("master/projects", s.Skip(2).ToList(), m, body, req.Query);
                }
                if (Is(s[1], "plugins") && s.Count >= 3)
                {
                    var key = "master/plugins/" + s[2].ToLowerInvariant();
                    if (s.Count == 5 && Is(s[3], "getbyname") && m == "GET")
                        lock (store.Lock) return Item(ByProp(key, "Name", s[4]) ?? throw new CaseError(404, $"no plugin named {s[4]}"));
                    lock (store.Lock) return Generic(key, s.Skip(3).ToList(), m, body, req.Query);
                }
            }
            if (!Is(s[0], "cases")) throw new CaseError(404, $"no resource /{string.Join("/", s)}");
            if (s.Count <= 2)
                lock (store.Lock)
                {
                    if (s.Count == 2 && m == "POST") return Create("cases", Parse(body) as JObject ?? new JObject(), long.Parse(s[1]));
                    return Generic("cases", s.Skip(1).ToList(), m, body, req.Query);
                }
            long caseId = long.Parse(s[1]);
            lock (store.Lock)
                if (store.Find("cases", caseId) == null) throw new CaseError(404, $"case {caseId} does not exist");
            var res = s[2].ToLowerInvariant();
            var rest = s.Skip(3).ToList();
            var path = $"cases/{caseId}/{res}";
            switch (res)
            {
                case "search":
                    return await Search(caseId, rest, m, Parse(body), req.Query);
                case "evidences" when rest.Count >= 1 && Is(rest[0], "childnodes"):
                    if (rest.Count == 1 && m == "POST")
                        return await search.Search(caseId, "folders", Parse(body), req.Query, false);
                    if (rest.Count == 2 && m == "GET")
                        return Item(await search.Get(caseId, "folders", rest[1], null) ?? throw new CaseError(404, $"no folder {rest[1]}"));
                    break;
            }
            lock (store.Lock)
            {
                switch (res)
                {
                    case "custodians" when rest.Count == 2 && Is(rest[0], "byemailaddress") && m == "GET":
                        return Item(ByProp(path, "EmailAddress", rest[1]) ?? throw new CaseError(404, $"no custodian with address {rest[1]}"));
                    case "dataloadjobs" when rest.Count >= 2 && Is(rest[0], "evidences"):
                        return JobForEvidence(caseId, rest, m);
                    case "dataloadjobs" when rest.Count == 3 && Is(rest[1], "tasks") && m == "PUT":
                        return UpdateTask(path, long.Parse(rest[0]), long.Parse(rest[2]), Parse(body) as JObject);
                    case "dataexportjobs" when rest.Count == 2 && Is(rest[1], "items") && m == "POST":
                        {
                            var job = store.Find(path, long.Parse(rest[0])) ?? throw new CaseError(404, $"no data export job {rest[0]}");
                            return Create($"{path}/{CaseStore.ID(job)}/items", Parse(body) as JObject ?? throw new CaseError(400, "an item is needed"), null);
                        }
                    case "unprocesseditemslog" when rest.Count == 1 && Is(rest[0], "bulk") && m == "POST":
                        return Item(new JArray(((Parse(body) as JArray) ?? new JArray()).Children<JObject>()
                            .Select(e => Create(path, e, null)["Item"]).ToArray()));
                }
                return Generic(path, rest, m, body, req.Query);
            }
        }

        #region Sign-in and plugins

        JToken Login(JObject body)
        {
            var login = (string)CaseStore.Prop(body ?? new JObject(), "LoginID");
            var pass = (string)CaseStore.Prop(body ?? new JObject(), "PasswordHash");
            bool known = ((JArray)store.Root["Users"]).Children<JObject>().Any(u =>
                Is((string)CaseStore.Prop(u, "LoginID"), login) && (string)CaseStore.Prop(u, "PasswordHash") == pass);
            if (login == null || !known) throw new CaseError(401, "unknown login or wrong password");
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            store.Root["Tokens"][token] = login;
            store.Save();
            return new JObject { ["Token"] = token, ["RefreshToken"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)) };
        }

        /// <summary>Runs a plugin command: the tasks named, of the job named, are run in their
        /// order (the stand-in does no OCR or analysis of its own, so each is marked completed),
        /// and the command is logged under PluginRuns.</summary>
        JToken InvokePlugin(string executionType, JObject command)
        {
            if (command == null) throw new CaseError(400, "a plugin command is needed");
            long caseId = (long)CaseStore.Prop(command, "CaseID"), jobId = (long)CaseStore.Prop(command, "JobID");
            var ids = (CaseStore.Prop(command, "TasksToRun") as JArray ?? new JArray()).Select(t => (long)t).ToList();
            if (store.Find("cases", caseId) == null) throw new CaseError(404, $"case {caseId} does not exist");
            var job = store.Find($"cases/{caseId}/dataloadjobs", jobId) ?? throw new CaseError(404, $"no data load job {jobId}");
            var tasks = (CaseStore.Prop(job, "Tasks") as JArray ?? new JArray()).Children<JObject>().ToList();
            var run = ids.Select(id => tasks.FirstOrDefault(t => CaseStore.ID(t) == id) ?? throw new CaseError(404, $"job {jobId} has no task {id}"))
                .OrderBy(t => (int?)CaseStore.Prop(t, "ExecutionSequence") ?? 0).ToList();
            foreach (var t in run)
            {
                var now = Now();
                CaseStore.SetProp(t, "StartedOn", now);
                CaseStore.SetProp(t, "Status", "Completed");
                CaseStore.SetProp(t, "CompletedOn", now);
                CaseStore.SetProp(t, "ModifiedOn", now);
            }
            ((JArray)store.Root["PluginRuns"]).Add(new JObject
            {
                ["ExecutionType"] = executionType, ["CaseID"] = caseId, ["JobID"] = jobId, ["TasksToRun"] = new JArray(ids), ["ReceivedOn"] = Now()
            });
            store.Save();
            return Item(job);
        }

        #endregion

        #region Entities

        static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'");

        static bool Unset(JToken t) => t == null || t.Type == JTokenType.Null || ((string)t)?.StartsWith("0001-01-01") == true;

        JObject ByProp(string path, string name, string value) =>
            store.Collection(path).Children<JObject>().FirstOrDefault(e => Is((string)CaseStore.Prop(e, name), value));

        JObject Create(string path, JObject entity, long? id)
        {
            long given = id ?? CaseStore.ID(entity);
            if (given == 0) given = store.NewID();
            if (store.Find(path, given) != null) throw new CaseError(409, $"{path}/{given} exists already");
            CaseStore.SetProp(entity, "ID", given);
            foreach (var stamp in new[] { "CreatedOn", "ModifiedOn" })
                if (Unset(CaseStore.Prop(entity, stamp))) CaseStore.SetProp(entity, stamp, Now());
            store.Collection(path).Add(entity);
            store.Save();
            return Item(entity);
        }

        /// <summary>List (paged, filtered, sorted), create, and read, replace, patch or delete by ID.</summary>
        JToken Generic(string path, List<string> rest, string m, string body, IQueryCollection q)
        {
            if (rest.Count == 0)
            {
                if (m == "POST") return Create(path, Parse(body) as JObject ?? throw new CaseError(400, "an entity is needed"), null);
                if (m == "GET") return Page(store.Collection(path).Children<JObject>(), q);
            }
            if (rest.Count != 1 || !long.TryParse(rest[0], out var id)) throw new CaseError(404, $"no resource {path}/{string.Join("/", rest)}");
            var entity = store.Find(path, id) ?? throw new CaseError(404, $"{path}/{id} does not exist");
            switch (m)
            {
                case "GET": return Item(entity);
                case "PUT":
                    {
                        var next = Parse(body) as JObject ?? throw new CaseError(400, "an entity is needed");
                        CaseStore.SetProp(next, "ID", id);
                        if (Unset(CaseStore.Prop(next, "CreatedOn"))) CaseStore.SetProp(next, "CreatedOn", CaseStore.Prop(entity, "CreatedOn"));
                        CaseStore.SetProp(next, "ModifiedOn", Now());
                        entity.Replace(next);
                        store.Save();
                        return Item(next);
                    }
                case "PATCH":
                    {
                        var patch = JsonConvert.DeserializeObject<JsonPatchDocument>(body);
                        var copy = (JObject)entity.DeepClone();
                        foreach (var op in patch.Operations)
                        {
                            // Paths name properties as the client's types spell them; the stored
                            // names are matched ignoring case.
                            op.path = Canonical(copy, op.path);
                            if (op.from != null) op.from = Canonical(copy, op.from);
                        }
                        patch.ApplyTo(copy);
                        CaseStore.SetProp(copy, "ID", id);
                        entity.Replace(copy);
                        store.Save();
                        return Item(copy);
                    }
                case "DELETE":
                    entity.Remove();
                    store.Save();
                    return Item(entity);
            }
            throw new CaseError(405, $"{m} is not served on {path}/{id}");
        }

        static string Canonical(JObject root, string pointer)
        {
            var parts = pointer.Split('/').Skip(1).ToList();
            JToken cur = root;
            for (int i = 0; i < parts.Count; i++)
                if (cur is JObject o && o.Properties().FirstOrDefault(p => Is(p.Name, parts[i])) is JProperty prop)
                {
                    parts[i] = prop.Name;
                    cur = prop.Value;
                }
                else if (cur is JArray a && int.TryParse(parts[i], out var n) && n < a.Count) cur = a[n];
                else break;
            return "/" + string.Join("/", parts);
        }

        /// <summary>One page of a list, as PageNumber, PageSize, SortBy, Descending, SearchText (in
        /// Name) and FilterQuery (URL-safe base64 of "Key=Value&amp;..." pairs) ask.</summary>
        static JObject Page(IEnumerable<JObject> all, IQueryCollection q)
        {
            int number = int.TryParse(q["PageNumber"], out var pn) ? pn : 1, size = int.TryParse(q["PageSize"], out var ps) ? ps : 0;
            var items = all.ToList();
            var text = (string)q["SearchText"];
            if (!string.IsNullOrEmpty(text))
                items = items.Where(e => ((string)CaseStore.Prop(e, "Name") ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
            var filter = (string)q["FilterQuery"];
            if (!string.IsNullOrEmpty(filter))
            {
                filter = filter.Replace(' ', '+').Replace('-', '+').Replace('_', '/');
                var pairs = Regex.Matches(Encoding.UTF8.GetString(Convert.FromBase64String(filter.PadRight(4 * ((filter.Length + 3) / 4), '='))),
                    @"(?<Key>\w+)=(?<Value>.*?(?=$|&\w+=))");
                foreach (Match p in pairs)
                    items = items.Where(e => Is(CaseStore.Prop(e, p.Groups["Key"].Value)?.ToString(), p.Groups["Value"].Value)).ToList();
            }
            var sortBy = (string)q["SortBy"];
            Func<JObject, string> key = e => string.IsNullOrEmpty(sortBy) ? CaseStore.ID(e).ToString("D20") : CaseStore.Prop(e, sortBy)?.ToString() ?? "";
            items = (Is(q["Descending"], "true") ? items.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : items.OrderBy(key, StringComparer.OrdinalIgnoreCase)).ToList();
            var page = size < 1 ? items : items.Skip(size * (number - 1)).Take(size).ToList();
            return new JObject
            {
                ["Items"] = new JArray(page),
                ["Pages"] = new JObject { ["TotalItems"] = items.Count, ["PageNumber"] = number, ["PageSize"] = size }
            };
        }

        #endregion

        #region Data load jobs

        /// <summary>GET or POST dataloadjobs/evidences/{id}, GET dataloadjobs/evidences/byname/{name}.
        /// A new job holds one pending task per configured task type, in that order.</summary>
        JToken JobForEvidence(long caseId, List<string> rest, string m)
        {
            var jobs = $"cases/{caseId}/dataloadjobs";
            bool byName = rest.Count == 3 && Is(rest[1], "byname");
            JObject Job(Func<JObject, bool> evidence) => store.Collection(jobs).Children<JObject>()
                .FirstOrDefault(j => CaseStore.Prop(j, "Evidence") is JObject e && evidence(e));
            if (byName && m == "GET")
                return Item(Job(e => Is((string)CaseStore.Prop(e, "Name"), rest[2])) ?? throw new CaseError(404, $"no data load job for evidence {rest[2]}"));
            if (rest.Count != 2) throw new CaseError(404, "no such resource");
            long evidenceId = long.Parse(rest[1]);
            var existing = Job(e => CaseStore.ID(e) == evidenceId);
            if (m == "GET") return Item(existing ?? throw new CaseError(404, $"no data load job for evidence {evidenceId}"));
            if (m != "POST") throw new CaseError(405, $"{m} is not served here");
            if (existing != null) throw new CaseError(409, $"evidence {evidenceId} has a data load job already");
            var evidence = store.Find($"cases/{caseId}/evidences", evidenceId) ?? throw new CaseError(404, $"evidence {evidenceId} does not exist");
            long jobId = store.NewID();
            string now = Now(), never = "0001-01-01T00:00:00";
            var tasks = new JArray(taskTypes.Select((type, i) => new JObject
            {
                ["ID"] = store.NewID(), ["Name"] = type, ["CreatedOn"] = now, ["ModifiedOn"] = now, ["DataTaskType"] = type,
                ["StartedOn"] = never, ["CompletedOn"] = never, ["Status"] = "Pending", ["DataLoadJobID"] = jobId, ["ExecutionSequence"] = i + 1
            }));
            var job = new JObject
            {
                ["ID"] = jobId, ["Name"] = CaseStore.Prop(evidence, "Name"), ["CreatedOn"] = now, ["ModifiedOn"] = now, ["LastModifiedOn"] = now,
                ["StartedOn"] = never, ["CompletedOn"] = never, ["ExecutionStatus"] = "Pending", ["PercentCompleted"] = 0, ["Error"] = null,
                ["Evidence"] = evidence.DeepClone(), ["ProcessedCount"] = 0, ["Tasks"] = tasks
            };
            return Create(jobs, job, jobId);
        }

        JToken UpdateTask(string jobs, long jobId, long taskId, JObject task)
        {
            var job = store.Find(jobs, jobId) ?? throw new CaseError(404, $"no data load job {jobId}");
            var tasks = CaseStore.Prop(job, "Tasks") as JArray ?? new JArray();
            var old = tasks.Children<JObject>().FirstOrDefault(t => CaseStore.ID(t) == taskId) ?? throw new CaseError(404, $"job {jobId} has no task {taskId}");
            if (task == null) throw new CaseError(400, "a task is needed");
            CaseStore.SetProp(task, "ID", taskId);
            CaseStore.SetProp(task, "DataLoadJobID", jobId);
            CaseStore.SetProp(task, "DataLoadJob", null);
            CaseStore.SetProp(task, "ModifiedOn", Now());
            old.Replace(task);
            store.Save();
            return Item(task);
        }

        #endregion

        async Task<JToken> Search(long caseId, List<string> rest, string m, JToken body, IQueryCollection q)
        {
            if (rest.Count == 2 && Is(rest[0], "items") && Is(rest[1], "count") && m == "POST")
                return Item(await search.Count(caseId, body, Is(q["IncludeEmbedded"], "true")));
            if (rest.Count == 1 && m == "POST")
                return await search.Search(caseId, CaseSearch.Index(rest[0]), body, q, !Is(q["IncludeEmbedded"], "true"));
            if (rest.Count == 2 && m == "GET")
                return Item(await search.Get(caseId, CaseSearch.Index(rest[0]), rest[1], q["IncludeFields"])
                    ?? throw new CaseError(404, $"no item {rest[1]}"));
            throw new CaseError(404, "no such search resource");
        }
    }
}
