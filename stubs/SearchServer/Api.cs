// Stand-in for an Elasticsearch 7 server: the REST routes. Index: HEAD/PUT/GET/DELETE /{index},
// /{index}/_mapping, /{index}/_settings, /{index}/_alias/{name}, /_alias/{name}, POST /_aliases,
// /{index}/_refresh, /{index}/_flush. Documents: /{index}/_doc/{id}, POST /{index}/_doc,
// /{index}/_create/{id}, /{index}/_source/{id}, POST /{index}/_update/{id}, /_bulk and
// /{index}/_bulk. Queries: /_search, /{index}/_search, /_count, /{index}/_count,
// /{index}/_update_by_query, /{index}/_delete_by_query. Also GET / (server info, which NEST
// checks first), /_cluster/health and /_ingest/pipeline/{id}. Every answer carries the
// X-elastic-product header that NEST 7.14 and later look for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace SearchServer
{
    public sealed class Api
    {
        readonly Store store;
        static readonly JsonObject Shards = new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 };

        public Api(Store store) => this.store = store;

        public async Task Handle(HttpContext http)
        {
            var req = http.Request;
            http.Response.Headers["X-elastic-product"] = "Elasticsearch";
            string body;
            using (var reader = new StreamReader(req.Body)) body = await reader.ReadToEndAsync();
            // The raw target keeps an escaped "/" or "%" inside a document ID as sent.
            var raw = http.Features.Get<IHttpRequestFeature>()?.RawTarget ?? req.Path.Value;
            var segs = raw.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            int status;
            JsonNode result;
            try
            {
                lock (store.Lock) (status, result) = Dispatch(req.Method, segs, req.Query, body);
            }
            catch (EsError e) { (status, result) = (e.Status, Error(e)); }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException || e is KeyNotFoundException)
            {
                (status, result) = (400, Error(new EsError(400, "parse_exception", e.Message)));
            }
            http.Response.StatusCode = status;
            if (req.Method == "HEAD" || result == null) return;
            http.Response.ContentType = "application/json; charset=UTF-8";
            await http.Response.WriteAsync(result.ToJsonString());
        }

        static JsonObject Error(EsError e)
        {
            var cause = new JsonObject { ["type"] = e.Type, ["reason"] = e.Message };
            if (e.IndexName != null) cause["index"] = e.IndexName;
            var err = (JsonObject)cause.DeepClone();
            err["root_cause"] = new JsonArray(cause);
            return new JsonObject { ["error"] = err, ["status"] = e.Status };
        }

        static JsonObject Parse(string body) =>
            string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body) as JsonObject ?? throw new EsError(400, "parse_exception", "request body must be an object");

        static EsError NoRoute(string method, string[] s) =>
            new EsError(405, "method_not_allowed", $"Incorrect HTTP method for uri [/{string.Join("/", s)}] and method [{method}]");

        static JsonObject Ack() => new JsonObject { ["acknowledged"] = true };

        (int, JsonNode) Dispatch(string m, string[] s, IQueryCollection q, string body)
        {
            if (s.Length == 0)
            {
                if (m != "GET" && m != "HEAD") throw NoRoute(m, s);
                return (200, new JsonObject
                {
                    ["name"] = Environment.MachineName,
                    ["cluster_name"] = "prinovex-standin",
                    ["cluster_uuid"] = "prinovex-standin-0000000000",
                    ["version"] = new JsonObject
                    {
                        ["number"] = "7.17.5", ["build_flavor"] = "default", ["build_type"] = "tar", ["build_hash"] = "standin",
                        ["build_date"] = "2022-06-23T21:57:28.736740635Z", ["build_snapshot"] = false, ["lucene_version"] = "8.11.1",
                        ["minimum_wire_compatibility_version"] = "6.8.0", ["minimum_index_compatibility_version"] = "6.0.0-beta1"
                    },
                    ["tagline"] = "You Know, for Search"
                });
            }
            switch (s[0])
            {
                case "_cluster" when s.Length >= 2 && s[1] == "health":
                    return (200, new JsonObject
                    {
                        ["cluster_name"] = "prinovex-standin", ["status"] = "green", ["timed_out"] = false, ["number_of_nodes"] = 1,
                        ["number_of_data_nodes"] = 1, ["active_primary_shards"] = store.Indices.Count, ["active_shards"] = store.Indices.Count,
                        ["relocating_shards"] = 0, ["initializing_shards"] = 0, ["unassigned_shards"] = 0, ["delayed_unassigned_shards"] = 0,
                        ["number_of_pending_tasks"] = 0, ["number_of_in_flight_fetch"] = 0, ["task_max_waiting_in_queue_millis"] = 0,
                        ["active_shards_percent_as_number"] = 100.0
                    });
                case "_bulk": return Bulk(null, body, q);
                case "_search": return Search(null, Parse(body), q);
                case "_count": return Count(null, Parse(body), q);
                case "_refresh":
                case "_flush":
                    return Refresh(null);
                case "_ingest" when s.Length == 3 && s[1] == "pipeline": return Pipeline(m, s[2], body);
                case "_alias":
                case "_aliases":
                    if (m == "POST" && s.Length == 1) return Aliases(Parse(body));
                    if (m is "GET" or "HEAD") return GetAlias(m, null, s.Length > 1 ? s[1] : null);
                    throw NoRoute(m, s);
                case "_mapping" when m == "GET": return Mappings(null);
            }
            var index = s[0];
            if (s.Length == 1)
                switch (m)
                {
                    case "HEAD":
                        return (store.Targets(index, true).Count > 0 ? 200 : 404, null);
                    case "PUT": return CreateIndex(index, Parse(body));
                    case "GET":
                        return (200, new JsonObject(store.Targets(index).Select(t => KeyValuePair.Create(t.Index.Name, (JsonNode)new JsonObject
                        {
                            ["aliases"] = new JsonObject(t.Index.Aliases.Select(a => KeyValuePair.Create(a.Key, (JsonNode)a.Value.DeepClone()))),
                            ["mappings"] = t.Index.Mappings.DeepClone(),
                            ["settings"] = Json.Unflatten(t.Index.Settings, "")
                        }))));
                    case "DELETE":
                        foreach (var t in store.Targets(index)) store.Indices.Remove(t.Index.Name);
                        store.Save();
                        return (200, Ack());
                    default: throw NoRoute(m, s);
                }
            switch (s[1])
            {
                case "_doc" when s.Length == 2 && m == "POST":
                    return Write(() => IndexDoc(index, null, Parse(body), Json.Str(q["op_type"].FirstOrDefault()) ?? "index", q["pipeline"].FirstOrDefault(), q), index, q);
                case "_doc" when s.Length == 3:
                case "_create" when s.Length == 3:
                    switch (m)
                    {
                        case "PUT":
                        case "POST":
                            return Write(() => IndexDoc(index, s[2], Parse(body), s[1] == "_create" ? "create" : q["op_type"].FirstOrDefault() ?? "index",
                                q["pipeline"].FirstOrDefault(), q), index, q);
                        case "GET":
                        case "HEAD":
                            {
                                var (ix, doc) = Find(index, s[2]);
                                var r = new JsonObject { ["_index"] = ix?.Name ?? index, ["_type"] = "_doc", ["_id"] = s[2] };
                                if (doc == null) { r["found"] = false; return (404, r); }
                                r["_version"] = doc.Version; r["_seq_no"] = doc.SeqNo; r["_primary_term"] = 1; r["found"] = true;
                                r["_source"] = Filter(doc.Source, SourceSpec(null, q));
                                return (200, r);
                            }
                        case "DELETE":
                            return Write(() =>
                            {
                                var ix = store.WriteTarget(index);
                                if (!ix.Live.TryGetValue(s[2], out var old))
                                    return (404, Result(ix, new Doc { Id = s[2], Version = 1, SeqNo = ix.SeqNo++ }, "not_found"));
                                ix.Remove(s[2]);
                                return (200, Result(ix, new Doc { Id = s[2], Version = old.Version + 1, SeqNo = ix.SeqNo++ }, "deleted"));
                            }, index, q);
                    }
                    break;
                case "_source" when s.Length == 3 && m is "GET" or "HEAD":
                    {
                        var (ix, doc) = Find(index, s[2]);
                        if (doc == null) throw new EsError(404, "resource_not_found_exception", $"Document not found [{index}]/[_doc]/[{s[2]}]", index);
                        return (200, Filter(doc.Source, SourceSpec(null, q)));
                    }
                case "_update" when s.Length == 3 && m == "POST":
                    return Write(() => UpdateDoc(index, s[2], Parse(body)), index, q);
                case "_bulk": return Bulk(index, body, q);
                case "_search": return Search(index, Parse(body), q);
                case "_count": return Count(index, Parse(body), q);
                case "_refresh":
                case "_flush":
                case "_forcemerge":
                    return Refresh(index);
                case "_update_by_query" when m == "POST": return ByQuery(index, Parse(body), q, false);
                case "_delete_by_query" when m == "POST": return ByQuery(index, Parse(body), q, true);
                case "_mapping":
                    if (m == "GET") return Mappings(index);
                    if (m is "PUT" or "POST")
                    {
                        var mapping = Parse(body);
                        foreach (var t in store.Targets(index))
                        {
                            CheckAnalyzers(t.Index, mapping);
                            Json.Merge(t.Index.Mappings, mapping);
                        }
                        store.Save();
                        return (200, Ack());
                    }
                    break;
                case "_settings":
                    if (m == "GET")
                        return (200, new JsonObject(store.Targets(index).Select(t => KeyValuePair.Create(t.Index.Name,
                            (JsonNode)new JsonObject { ["settings"] = Json.Unflatten(t.Index.Settings, "") }))));
                    if (m == "PUT")
                    {
                        var settings = Parse(body);
                        var flat = new Dictionary<string, JsonNode>();
                        Json.Flatten(settings, "", flat);
                        var fixedKey = flat.Keys.Select(k => k.StartsWith("index.") ? k : "index." + k)
                            .FirstOrDefault(k => k.StartsWith("index.analysis.") || k == "index.number_of_shards");
                        if (fixedKey != null)
                            throw new EsError(400, "illegal_argument_exception", $"Can't update non dynamic settings [[{fixedKey}]] for open indices [[{index}]]", index);
                        foreach (var t in store.Targets(index))
                        {
                            bool was = t.Index.AutoRefresh;
                            t.Index.SetSettings(settings);
                            if (!was && t.Index.AutoRefresh) t.Index.Refresh();
                        }
                        store.Save();
                        return (200, Ack());
                    }
                    break;
                case "_alias":
                case "_aliases":
                    if (s.Length == 3 && m is "PUT" or "POST") return PutAlias(index, s[2], Parse(body));
                    if (s.Length == 3 && m == "DELETE")
                    {
                        bool any = false;
                        foreach (var t in store.Targets(index)) any |= t.Index.Aliases.Remove(s[2]);
                        if (!any) throw new EsError(404, "aliases_not_found_exception", $"aliases [{s[2]}] missing", s[2]);
                        store.Save();
                        return (200, Ack());
                    }
                    if (m is "GET" or "HEAD") return GetAlias(m, index, s.Length == 3 ? s[2] : null);
                    break;
            }
            throw NoRoute(m, s);
        }

        #region Indices

        (int, JsonNode) CreateIndex(string name, JsonObject body)
        {
            Store.CheckName(name);
            if (store.Indices.ContainsKey(name))
                throw new EsError(400, "resource_already_exists_exception", $"index [{name}/{store.Indices[name].Uuid}] already exists", name);
            var probe = new Index { Name = name };
            if (body["settings"] != null) probe.SetSettings(body["settings"]);
            probe.Analysis.Validate();
            if (body["mappings"] is JsonObject mappings) CheckAnalyzers(probe, mappings);
            var ix = store.Create(name);
            ix.SetSettings(body["settings"] ?? new JsonObject());
            if (body["mappings"] is JsonObject map) Json.Merge(ix.Mappings, map);
            foreach (var (alias, def) in body["aliases"] as JsonObject ?? new JsonObject())
                ix.Aliases[alias] = (JsonObject)def?.DeepClone() ?? new JsonObject();
            store.Save();
            return (200, new JsonObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = name });
        }

        static void CheckAnalyzers(Index ix, JsonObject mappings)
        {
            void Walk(JsonObject props)
            {
                foreach (var (_, node) in props ?? new JsonObject())
                {
                    if (node is not JsonObject def) continue;
                    foreach (var key in new[] { "analyzer", "search_analyzer" })
                        if (Json.Str(def[key]) is string a && !ix.Analysis.Known(a))
                            throw new EsError(400, "mapper_parsing_exception", $"Failed to parse mapping [_doc]: analyzer [{a}] has not been configured in mappings", ix.Name);
                    Walk(def["properties"] as JsonObject);
                    Walk(def["fields"] as JsonObject);
                }
            }
            Walk(mappings["properties"] as JsonObject);
        }

        (int, JsonNode) Mappings(string index) =>
            (200, new JsonObject(store.Targets(index).Select(t => KeyValuePair.Create(t.Index.Name, (JsonNode)new JsonObject { ["mappings"] = t.Index.Mappings.DeepClone() }))));

        (int, JsonNode) Refresh(string index)
        {
            var targets = store.Targets(index, index == null);
            foreach (var t in targets) t.Index.Refresh();
            store.Save();
            return (200, new JsonObject { ["_shards"] = new JsonObject { ["total"] = targets.Count * 2, ["successful"] = targets.Count, ["failed"] = 0 } });
        }

        (int, JsonNode) PutAlias(string index, string alias, JsonObject body)
        {
            if (store.Indices.ContainsKey(alias))
                throw new EsError(400, "invalid_alias_name_exception", $"Invalid alias name [{alias}]: an index or data stream exists with the same name as the alias", alias);
            var def = new JsonObject();
            if (body["filter"] != null) def["filter"] = body["filter"].DeepClone();
            foreach (var t in store.Targets(index))
            {
                if (def["filter"] != null) Query.Eval(def["filter"], new Ctx(t.Index, new Doc { Id = "", Source = new JsonObject() }));
                t.Index.Aliases[alias] = (JsonObject)def.DeepClone();
            }
            store.Save();
            return (200, Ack());
        }

        (int, JsonNode) Aliases(JsonObject body)
        {
            foreach (var action in Json.List(body["actions"]).OfType<JsonObject>())
            {
                var (kind, node) = action.First();
                var a = node.AsObject();
                var indices = Json.List(a["indices"] ?? a["index"]).Select(Json.Str);
                var names = Json.List(a["aliases"] ?? a["alias"]).Select(Json.Str).ToList();
                foreach (var ix in indices)
                    foreach (var name in names)
                        if (kind == "add") PutAlias(ix, name, a);
                        else if (kind == "remove") foreach (var t in store.Targets(ix)) t.Index.Aliases.Remove(name);
                        else if (kind == "remove_index") foreach (var t in store.Targets(ix)) store.Indices.Remove(t.Index.Name);
            }
            store.Save();
            return (200, Ack());
        }

        (int, JsonNode) GetAlias(string method, string index, string name)
        {
            var result = new JsonObject();
            var rx = name == null ? null : Values.Wildcard(name.Replace(",", "|"), false);
            foreach (var t in store.Targets(index, true))
            {
                var found = t.Index.Aliases.Where(a => name == null || name.Split(',').Any(n => Values.Wildcard(n, false).IsMatch(a.Key))).ToList();
                if (found.Count == 0 && name != null) continue;
                result[t.Index.Name] = new JsonObject { ["aliases"] = new JsonObject(found.Select(a => KeyValuePair.Create(a.Key, (JsonNode)a.Value.DeepClone()))) };
            }
            if (result.Count == 0 && name != null)
                return (404, new JsonObject { ["error"] = $"alias [{name}] missing", ["status"] = 404 });
            return (200, result);
        }

        (int, JsonNode) Pipeline(string method, string id, string body)
        {
            switch (method)
            {
                case "PUT":
                    var p = Parse(body);
                    Ingest.Validate(p);
                    store.Pipelines[id] = p;
                    store.Save();
                    return (200, Ack());
                case "GET":
                    if (!store.Pipelines.TryGetValue(id, out var def)) return (404, new JsonObject());
                    return (200, new JsonObject { [id] = def.DeepClone() });
                case "DELETE":
                    if (!store.Pipelines.Remove(id)) throw new EsError(404, "resource_not_found_exception", $"pipeline [{id}] is missing");
                    store.Save();
                    return (200, Ack());
            }
            throw NoRoute(method, new[] { "_ingest", "pipeline", id });
        }

        #endregion

        #region Documents

        (Index, Doc) Find(string index, string id)
        {
            var targets = store.Targets(index);
            if (targets.Count > 1)
                throw new EsError(400, "illegal_argument_exception", $"alias [{index}] has more than one index associated with it, can't execute a single index op", index);
            var ix = targets[0].Index;
            return (ix, ix.Live.GetValueOrDefault(id));
        }

        /// <summary>Runs a write, then refreshes when the request asks (refresh=true or wait_for).</summary>
        (int, JsonNode) Write(Func<(int, JsonObject)> op, string index, IQueryCollection q)
        {
            var (status, result) = op();
            var refresh = q["refresh"].FirstOrDefault();
            if (refresh != null && refresh != "false") Refresh(index);
            return (status, result);
        }

        static JsonObject Result(Index ix, Doc doc, string result) => new JsonObject
        {
            ["_index"] = ix.Name, ["_type"] = "_doc", ["_id"] = doc.Id, ["_version"] = doc.Version, ["result"] = result,
            ["_shards"] = new JsonObject { ["total"] = 2, ["successful"] = 1, ["failed"] = 0 }, ["_seq_no"] = doc.SeqNo, ["_primary_term"] = 1
        };

        static string NewId() => Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace('+', '-').Replace('/', '_').Substring(0, 20);

        (int, JsonObject) IndexDoc(string target, string id, JsonObject source, string opType, string pipeline, IQueryCollection q)
        {
            var ix = store.WriteTarget(target);
            pipeline ??= Json.Str(ix.Settings.GetValueOrDefault("index.default_pipeline"));
            if (pipeline != null && pipeline != "_none")
            {
                if (!store.Pipelines.TryGetValue(pipeline, out var p))
                    throw new EsError(400, "illegal_argument_exception", $"pipeline with id [{pipeline}] does not exist", ix.Name);
                source = Ingest.Run(p, source);
            }
            id ??= NewId();
            bool exists = ix.Live.TryGetValue(id, out var old);
            if (opType == "create" && exists)
                throw new EsError(409, "version_conflict_engine_exception", $"[{id}]: version conflict, document already exists (current version [{old.Version}])", ix.Name);
            if (q?["if_seq_no"].FirstOrDefault() is string seq && (!exists || old.SeqNo.ToString() != seq))
                throw new EsError(409, "version_conflict_engine_exception", $"[{id}]: version conflict, required seqNo [{seq}]", ix.Name);
            Mapping.Learn(ix.Mappings, source, ix.Name);
            var doc = new Doc { Id = id, Source = source, Version = (old?.Version ?? 0) + 1, SeqNo = ix.SeqNo++ };
            ix.Put(doc);
            return (exists ? 200 : 201, Result(ix, doc, exists ? "updated" : "created"));
        }

        (int, JsonObject) UpdateDoc(string target, string id, JsonObject body)
        {
            var ix = store.WriteTarget(target);
            if (!ix.Live.TryGetValue(id, out var old))
            {
                if (Json.Bool(body["doc_as_upsert"], false) && body["doc"] is JsonObject d) return IndexDoc(ix.Name, id, (JsonObject)d.DeepClone(), "create", null, null);
                if (body["upsert"] is JsonObject u) return IndexDoc(ix.Name, id, (JsonObject)u.DeepClone(), "create", null, null);
                throw new EsError(404, "document_missing_exception", $"[_doc][{id}]: document missing", ix.Name);
            }
            var source = (JsonObject)old.Source.DeepClone();
            if (body["doc"] is JsonObject doc) Json.Merge(source, doc);
            if (body["script"] != null) Script(source, body["script"]);
            if (Json.Bool(body["detect_noop"], true) && JsonNode.DeepEquals(source, old.Source))
                return (200, Result(ix, old, "noop"));
            Mapping.Learn(ix.Mappings, source, ix.Name);
            var next = new Doc { Id = id, Source = source, Version = old.Version + 1, SeqNo = ix.SeqNo++ };
            ix.Put(next);
            return (200, Result(ix, next, "updated"));
        }

        /// <summary>Runs a script of assignments to ctx._source fields (a value, or params.x) and
        /// ctx._source.remove('x'); other Painless is refused.</summary>
        static void Script(JsonObject source, JsonNode script)
        {
            var text = script is JsonValue ? Json.Str(script) : Json.Str(script["source"] ?? script["inline"]);
            var pars = script["params"] as JsonObject ?? new JsonObject();
            foreach (var stmt in (text ?? "").Split(';').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                var set = Regex.Match(stmt, @"^ctx\._source\.([\w.]+)\s*=\s*(.+)$");
                var remove = Regex.Match(stmt, @"^ctx\._source\.remove\(\s*['""]([\w.]+)['""]\s*\)$");
                if (remove.Success) { source.Remove(remove.Groups[1].Value); continue; }
                if (!set.Success)
                    throw new EsError(400, "script_exception", $"the stand-in search server runs only assignments to ctx._source fields, not [{stmt}]");
                var expr = set.Groups[2].Value.Trim();
                var p = Regex.Match(expr, @"^params(?:\.(\w+)|\[['""](\w+)['""]\])$");
                JsonNode value = p.Success ? pars[p.Groups[1].Success && p.Groups[1].Length > 0 ? p.Groups[1].Value : p.Groups[2].Value]?.DeepClone()
                    : expr.StartsWith("'") ? JsonValue.Create(expr.Trim('\'')) : JsonNode.Parse(expr);
                var path = set.Groups[1].Value.Split('.');
                var obj = source;
                foreach (var seg in path.Take(path.Length - 1)) obj = obj[seg] as JsonObject ?? (JsonObject)(obj[seg] = new JsonObject());
                obj[path[^1]] = value;
            }
        }

        (int, JsonNode) Bulk(string defaultIndex, string body, IQueryCollection q)
        {
            var lines = body.Split('\n').Where(l => l.Trim().Length > 0).ToList();
            var items = new JsonArray();
            bool errors = false;
            var touched = new HashSet<string>();
            for (int i = 0; i < lines.Count; i++)
            {
                var (op, node) = JsonNode.Parse(lines[i]).AsObject().First();
                var meta = node.AsObject();
                var index = Json.Str(meta["_index"]) ?? defaultIndex;
                var id = Json.Str(meta["_id"]);
                JsonObject source = op == "delete" ? null : JsonNode.Parse(lines[++i]).AsObject();
                try
                {
                    if (index == null) throw new EsError(400, "action_request_validation_exception", "Validation Failed: 1: index is missing;");
                    var (status, result) = op switch
                    {
                        "index" or "create" => IndexDoc(index, id, source, op, Json.Str(meta["pipeline"]) ?? q["pipeline"].FirstOrDefault(), null),
                        "update" => UpdateDoc(index, id, source),
                        "delete" => DeleteOne(index, id),
                        _ => throw new EsError(400, "illegal_argument_exception", $"Malformed action/metadata line [{i + 1}], expected one of [create, delete, index, update] but found [{op}]")
                    };
                    result["status"] = status;
                    items.Add(new JsonObject { [op] = result });
                    touched.Add(result["_index"].ToString());
                }
                catch (EsError e)
                {
                    errors = true;
                    items.Add(new JsonObject
                    {
                        [op] = new JsonObject
                        {
                            ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["status"] = e.Status,
                            ["error"] = new JsonObject { ["type"] = e.Type, ["reason"] = e.Message, ["index"] = index }
                        }
                    });
                }
            }
            var refresh = q["refresh"].FirstOrDefault();
            if (refresh != null && refresh != "false") foreach (var ix in touched) store.Indices[ix].Refresh();
            return (200, new JsonObject { ["took"] = 1, ["errors"] = errors, ["items"] = items });
        }

        (int, JsonObject) DeleteOne(string index, string id)
        {
            var ix = store.WriteTarget(index);
            if (!ix.Live.TryGetValue(id, out var old)) return (404, Result(ix, new Doc { Id = id, Version = 1, SeqNo = ix.SeqNo++ }, "not_found"));
            ix.Remove(id);
            return (200, Result(ix, new Doc { Id = id, Version = old.Version + 1, SeqNo = ix.SeqNo++ }, "deleted"));
        }

        #endregion

        #region Search

        /// <summary>The documents a search sees in its targets, with alias filters applied.</summary>
        List<Ctx> Visible(string index, IQueryCollection q)
        {
            var docs = new List<Ctx>();
            foreach (var (ix, filter) in store.Targets(index, q["ignore_unavailable"].FirstOrDefault() == "true"))
                foreach (var doc in ix.Searchable.Values.OrderBy(d => d.SeqNo))
                {
                    var c = new Ctx(ix, doc);
                    if (filter == null || Query.Matches(filter, c.Quiet())) docs.Add(c);
                }
            return docs;
        }

        static JsonNode QueryOf(JsonObject body, IQueryCollection q) =>
            q["q"].FirstOrDefault() is string text
                ? new JsonObject { ["query_string"] = new JsonObject { ["query"] = text, ["default_operator"] = q["default_operator"].FirstOrDefault() ?? "or" } }
                : body["query"];

        (int, JsonNode) Count(string index, JsonObject body, IQueryCollection q)
        {
            var query = QueryOf(body, q);
            int n = Visible(index, q).Count(c => Query.Matches(query, c));
            return (200, new JsonObject { ["count"] = n, ["_shards"] = Shards.DeepClone() });
        }

        (int, JsonNode) ByQuery(string index, JsonObject body, IQueryCollection q, bool delete)
        {
            var query = QueryOf(body, q);
            var pipeline = q["pipeline"].FirstOrDefault();
            int done = 0, noops = 0;
            var matched = Visible(index, q).Where(c => Query.Matches(query, c)).ToList();
            foreach (var c in matched)
            {
                if (!c.Ix.Live.ContainsKey(c.Doc.Id)) continue;
                if (delete) { c.Ix.Remove(c.Doc.Id); done++; continue; }
                var current = c.Ix.Live[c.Doc.Id];
                var source = (JsonObject)current.Source.DeepClone();
                if (body["script"] != null) Script(source, body["script"]);
                if (pipeline != null)
                {
                    if (!store.Pipelines.TryGetValue(pipeline, out var p))
                        throw new EsError(400, "illegal_argument_exception", $"pipeline with id [{pipeline}] does not exist", c.Ix.Name);
                    source = Ingest.Run(p, source);
                }
                Mapping.Learn(c.Ix.Mappings, source, c.Ix.Name);
                c.Ix.Put(new Doc { Id = current.Id, Source = source, Version = current.Version + 1, SeqNo = c.Ix.SeqNo++ });
                done++;
            }
            var refresh = q["refresh"].FirstOrDefault();
            if (refresh != null && refresh != "false") foreach (var ix in matched.Select(c => c.Ix).Distinct()) ix.Refresh();
            var result = new JsonObject
            {
                ["took"] = 1, ["timed_out"] = false, ["total"] = matched.Count, ["updated"] = delete ? 0 : done, ["deleted"] = delete ? done : 0,
                ["batches"] = 1, ["version_conflicts"] = 0, ["noops"] = noops,
                ["retries"] = new JsonObject { ["bulk"] = 0, ["search"] = 0 }, ["throttled_millis"] = 0, ["requests_per_second"] = -1.0,
                ["throttled_until_millis"] = 0, ["failures"] = new JsonArray()
            };
            return (200, result);
        }

        (int, JsonNode) Search(string index, JsonObject body, IQueryCollection q)
        {
            var query = QueryOf(body, q);
            var visible = Visible(index, q);
            var hits = new List<(Ctx Ctx, double Score)>();
            foreach (var c in visible)
                if (Query.Eval(query, c) is double score) hits.Add((c, score));
            var postFilter = body["post_filter"];
            var aggs = Aggs.Run((body["aggs"] ?? body["aggregations"]) as JsonObject, hits.Select(h => h.Ctx).ToList(), visible,
                q["typed_keys"].FirstOrDefault() == "true");
            if (postFilter != null) hits = hits.Where(h => Query.Matches(postFilter, h.Ctx.Quiet())).ToList();
            if (Values.Number(body["min_score"]) is double minScore) hits = hits.Where(h => h.Score >= minScore).ToList();

            var sorts = SortSpecs(body["sort"], q["sort"].FirstOrDefault());
            bool byScore = sorts.Count == 0;
            var keyed = hits.Select(h => (h.Ctx, h.Score, Keys: sorts.Select(sp => SortKey(h.Ctx, h.Score, sp)).ToList())).ToList();
            keyed.Sort((a, b) =>
            {
                if (byScore) { int c = b.Score.CompareTo(a.Score); return c != 0 ? c : a.Ctx.Doc.SeqNo.CompareTo(b.Ctx.Doc.SeqNo); }
                for (int i = 0; i < sorts.Count; i++)
                {
                    int c = CompareKeys(a.Keys[i], b.Keys[i], sorts[i].Desc);
                    if (c != 0) return c;
                }
                return a.Ctx.Doc.SeqNo.CompareTo(b.Ctx.Doc.SeqNo);
            });
            int from = Json.Int(body["from"], Json.Int(q["from"].FirstOrDefault() is string f ? JsonValue.Create(f) : null, 0));
            int size = Json.Int(body["size"], Json.Int(q["size"].FirstOrDefault() is string z ? JsonValue.Create(z) : null, 10));
            var sourceSpec = SourceSpec(body["_source"], q);
            bool trackScores = byScore || Json.Bool(body["track_scores"], false);
            var page = new JsonArray();
            foreach (var h in keyed.Skip(from).Take(size))
            {
                var hit = new JsonObject
                {
                    ["_index"] = h.Ctx.Ix.Name, ["_type"] = "_doc", ["_id"] = h.Ctx.Doc.Id,
                    ["_score"] = trackScores ? h.Score : null
                };
                if (Json.Bool(body["version"], false)) hit["_version"] = h.Ctx.Doc.Version;
                if (Json.Bool(body["seq_no_primary_term"], false)) { hit["_seq_no"] = h.Ctx.Doc.SeqNo; hit["_primary_term"] = 1; }
                var src = Filter(h.Ctx.Doc.Source, sourceSpec);
                if (src != null) hit["_source"] = src;
                if (!byScore) hit["sort"] = new JsonArray(h.Keys.Select(k => k.Value?.DeepClone()).ToArray());
                if (body["highlight"] is JsonObject hl && Highlight(hl, h.Ctx) is JsonObject marks) hit["highlight"] = marks;
                if (h.Ctx.Inner.Count > 0) hit["inner_hits"] = InnerHits(h.Ctx);
                page.Add(hit);
            }
            var track = body["track_total_hits"];
            bool exact = Json.Str(track) == "true" || (track != null && Values.Number(track) is double lim && hits.Count <= lim);
            var total = new JsonObject { ["value"] = exact || hits.Count <= 10000 ? hits.Count : 10000, ["relation"] = exact || hits.Count <= 10000 ? "eq" : "gte" };
            var result = new JsonObject
            {
                ["took"] = 1, ["timed_out"] = false, ["_shards"] = Shards.DeepClone(),
                ["hits"] = new JsonObject
                {
                    ["total"] = q["rest_total_hits_as_int"].FirstOrDefault() == "true" ? hits.Count : total,
                    ["max_score"] = trackScores && hits.Count > 0 ? hits.Max(h => h.Score) : null,
                    ["hits"] = page
                }
            };
            if (aggs.Count > 0) result["aggregations"] = aggs;
            return (200, result);
        }

        sealed class SortSpec
        {
            public string Field;
            public bool Desc;
            public string Mode;
            public bool MissingFirst;
        }

        static List<SortSpec> SortSpecs(JsonNode sort, string fromQuery)
        {
            var list = new List<SortSpec>();
            if (fromQuery != null)
                foreach (var part in fromQuery.Split(','))
                {
                    var p = part.Split(':');
                    list.Add(new SortSpec { Field = p[0], Desc = p.Length > 1 ? p[1] == "desc" : p[0] == "_score" });
                }
            foreach (var item in Json.List(sort))
            {
                if (item is JsonValue) { var f = Json.Str(item); list.Add(new SortSpec { Field = f, Desc = f == "_score" }); continue; }
                var (field, spec) = item.AsObject().First();
                var order = spec is JsonValue ? Json.Str(spec) : Json.Str(spec?["order"]);
                list.Add(new SortSpec
                {
                    Field = field,
                    Desc = order == null ? field == "_score" : order == "desc",
                    Mode = Json.Str(spec?["mode"]),
                    MissingFirst = spec is JsonObject so && Json.Str(so["missing"]) == "_first"
                });
            }
            // Sorting on the score alone, best first, is the plain relevance order.
            if (list.Count == 1 && list[0].Field == "_score" && list[0].Desc) list.Clear();
            return list;
        }

        static (JsonNode Value, bool Missing, bool First) SortKey(Ctx c, double score, SortSpec sp)
        {
            if (sp.Field == "_score") return (score, false, false);
            if (sp.Field == "_doc") return (c.Doc.SeqNo, false, false);
            if (sp.Field == "_id") return (c.Doc.Id, false, false);
            var f = Query.Resolve(c, sp.Field);
            if (f == null) return (null, true, sp.MissingFirst);
            var type = f.Type;
            var keys = Query.ValuesOf(c, f).SelectMany(v => Query.IsText(type) ? new[] { Json.Str(v) } : Query.Terms(c.Ix, f, v))
                .Where(k => k != null).Select<string, JsonNode>(k =>
                    Values.IsDate(type) ? Values.Date(k) is DateTimeOffset d ? Values.Millis(d) : null
                    : Values.IsNumeric(type) ? Values.Number(k)
                    : type == "boolean" ? (k == "true" ? 1 : 0)
                    : k).Where(k => k != null).ToList();
            if (keys.Count == 0) return (null, true, sp.MissingFirst);
            keys.Sort((a, b) => CompareValues(a, b));
            bool max = sp.Mode == "max" || (sp.Mode == null && sp.Desc);
            return (max ? keys[^1] : keys[0], false, false);
        }

        static int CompareValues(JsonNode a, JsonNode b)
        {
            var x = Values.Number(a); var y = Values.Number(b);
            if (x != null && y != null) return x.Value.CompareTo(y.Value);
            return string.CompareOrdinal(Json.Str(a), Json.Str(b));
        }

        static int CompareKeys((JsonNode Value, bool Missing, bool First) a, (JsonNode Value, bool Missing, bool First) b, bool desc)
        {
            if (a.Missing || b.Missing)
            {
                if (a.Missing && b.Missing) return 0;
                return a.Missing ? (a.First ? -1 : 1) : (b.First ? 1 : -1);
            }
            int c = CompareValues(a.Value, b.Value);
            return desc ? -c : c;
        }

        static JsonNode SourceSpec(JsonNode spec, IQueryCollection q)
        {
            var inc = q["_source_includes"].FirstOrDefault() ?? q["_source"].FirstOrDefault();
            var exc = q["_source_excludes"].FirstOrDefault();
            if (inc == "false") return false;
            if (inc == "true") inc = null;
            if (inc != null || exc != null)
                return new JsonObject
                {
                    ["includes"] = inc == null ? null : new JsonArray(inc.Split(',').Select(x => (JsonNode)x).ToArray()),
                    ["excludes"] = exc == null ? null : new JsonArray(exc.Split(',').Select(x => (JsonNode)x).ToArray())
                };
            return spec;
        }

        /// <summary>The source as _source filtering (false, patterns, includes/excludes) leaves it.</summary>
        static JsonObject Filter(JsonObject source, JsonNode spec)
        {
            if (spec == null || Json.Str(spec) == "true") return (JsonObject)source.DeepClone();
            if (Json.Str(spec) == "false") return null;
            List<string> inc, exc;
            if (spec is JsonObject o)
            {
                inc = Json.List(o["includes"] ?? o["include"]).Select(Json.Str).SelectMany(x => x.Split(',')).Where(x => x.Length > 0).ToList();
                exc = Json.List(o["excludes"] ?? o["exclude"]).Select(Json.Str).SelectMany(x => x.Split(',')).Where(x => x.Length > 0).ToList();
            }
            else { inc = Json.List(spec).Select(Json.Str).SelectMany(x => x.Split(',')).ToList(); exc = new List<string>(); }
            var incRx = inc.Select(p => Values.Wildcard(p.Trim(), false)).ToList();
            var excRx = exc.Select(p => Values.Wildcard(p.Trim(), false)).ToList();
            JsonNode Walk(JsonNode node, string path)
            {
                if (node is JsonObject obj)
                {
                    var copy = new JsonObject();
                    foreach (var (k, v) in obj)
                    {
                        var p = path.Length == 0 ? k : path + "." + k;
                        if (excRx.Any(r => r.IsMatch(p))) continue;
                        bool included = incRx.Count == 0 || incRx.Any(r => r.IsMatch(p));
                        if (included && v is not JsonObject && v is not JsonArray) { copy[k] = v?.DeepClone(); continue; }
                        bool under = incRx.Count == 0 || included || inc.Any(i => i.StartsWith(p + ".") || i.StartsWith("*"));
                        if (!under) continue;
                        var inner = included && excRx.Count == 0 ? v?.DeepClone() : Walk(v, p);
                        if (inner != null && (included || inner is not JsonObject io || io.Count > 0)) copy[k] = inner;
                    }
                    return copy;
                }
                if (node is JsonArray arr) return new JsonArray(arr.Select(x => Walk(x, path)).Where(x => x != null).ToArray());
                return incRx.Count == 0 || incRx.Any(r => r.IsMatch(path)) ? node?.DeepClone() : null;
            }
            return (JsonObject)Walk(source, "");
        }

        static JsonObject InnerHits(Ctx c)
        {
            var result = new JsonObject();
            foreach (var (name, list) in c.Inner)
            {
                var opts = list[0].Options ?? new JsonObject();
                int from = Json.Int(opts["from"], 0), size = Json.Int(opts["size"], 3);
                var hits = new JsonArray();
                foreach (var h in list.Skip(from).Take(size))
                {
                    var hit = new JsonObject
                    {
                        ["_index"] = c.Ix.Name, ["_type"] = "_doc", ["_id"] = c.Doc.Id,
                        ["_nested"] = new JsonObject { ["field"] = h.Path, ["offset"] = h.Offset },
                        ["_score"] = h.Score
                    };
                    var src = Filter(h.Source, opts["_source"]);
                    if (src != null) hit["_source"] = src;
                    hits.Add(hit);
                }
                result[name] = new JsonObject
                {
                    ["hits"] = new JsonObject
                    {
                        ["total"] = new JsonObject { ["value"] = list.Count, ["relation"] = "eq" },
                        ["max_score"] = list.Max(h => h.Score),
                        ["hits"] = hits
                    }
                };
            }
            return result;
        }

        /// <summary>Marks the terms that matched in each asked-for field: the whole value when
        /// number_of_fragments is 0, else up to that many pieces of fragment_size around them.</summary>
        static JsonObject Highlight(JsonObject def, Ctx c)
        {
            string pre = Json.List(def["pre_tags"]).Select(Json.Str).FirstOrDefault() ?? "<em>";
            string post = Json.List(def["post_tags"]).Select(Json.Str).FirstOrDefault() ?? "</em>";
            var fields = def["fields"] is JsonObject fo
                ? fo.Select(kv => (kv.Key, kv.Value as JsonObject)).ToList()
                : Json.List(def["fields"]).OfType<JsonObject>().Select(o => (o.First().Key, o.First().Value as JsonObject)).ToList();
            var result = new JsonObject();
            foreach (var (pattern, fdef) in fields)
            {
                var names = pattern.Contains('*')
                    ? Mapping.LeafFields(c.Ix.Mappings, null).Where(n => Values.Wildcard(pattern, false).IsMatch(n)).ToList()
                    : new List<string> { pattern };
                int frags = Json.Int(fdef?["number_of_fragments"], Json.Int(def["number_of_fragments"], 5));
                int size = Json.Int(fdef?["fragment_size"], Json.Int(def["fragment_size"], 100));
                bool require = Json.Bool(fdef?["require_field_match"], Json.Bool(def["require_field_match"], true));
                foreach (var name in names)
                {
                    var f = Query.Resolve(c, name);
                    if (f == null || !(Query.IsText(f.Type) || f.Type == "keyword")) continue;
                    var preds = c.Hl.Where(h => !require || h.Field == name).Select(h => h.Pred).ToList();
                    if (preds.Count == 0) continue;
                    var snippets = new JsonArray();
                    foreach (var v in Query.ValuesOf(c, f))
                    {
                        var s = Json.Str(v);
                        if (s == null) continue;
                        if (!Query.IsText(f.Type))
                        {
                            if (preds.Any(p => p(s))) snippets.Add(pre + s + post);
                            continue;
                        }
                        var analyzer = Query.IndexAnalyzer(c.Ix, f);
                        var text = analyzer.Prepare(s);
                        var spans = analyzer.Tokens(text).Where(t => preds.Any(p => p(t.Term))).Select(t => (t.Start, t.End))
                            .Distinct().OrderBy(x => x.Start).ToList();
                        if (spans.Count == 0) continue;
                        foreach (var piece in Fragments(text, spans, frags, size, pre, post)) snippets.Add(piece);
                    }
                    if (snippets.Count > 0) result[name] = snippets;
                }
            }
            return result.Count == 0 ? null : result;
        }

        static IEnumerable<string> Fragments(string text, List<(int Start, int End)> spans, int frags, int size, string pre, string post)
        {
            string Mark(int from, int to)
            {
                var sb = new System.Text.StringBuilder();
                int at = from;
                foreach (var (s, e) in spans.Where(x => x.Start >= from && x.End <= to))
                {
                    if (s < at) continue;
                    sb.Append(text, at, s - at).Append(pre).Append(text, s, e - s).Append(post);
                    at = e;
                }
                return sb.Append(text, at, to - at).ToString();
            }
            if (frags == 0) { yield return Mark(0, text.Length); yield break; }
            int count = 0, covered = 0;
            foreach (var (s, e) in spans)
            {
                if (s < covered) continue;
                if (count++ == frags) yield break;
                int from = Math.Max(covered, s - Math.Max(0, (size - (e - s)) / 2));
                while (from > covered && from < s && !char.IsWhiteSpace(text[from - 1])) from--;
                int to = Math.Min(text.Length, Math.Max(e, from + size));
                while (to < text.Length && to > e && !char.IsWhiteSpace(text[to])) to++;
                covered = to;
                yield return Mark(from, to).Trim();
            }
        }

        #endregion
    }
}
