// Stand-in for an Elasticsearch 7 server: indices, documents, aliases, mappings and ingest
// pipelines, kept in memory and, when Persist is set, saved under <PRINOVEX_STANDIN_ROOT>/search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SearchServer
{
    /// <summary>An error answered in the server's error shape with its HTTP status.</summary>
    public sealed class EsError : Exception
    {
        public int Status { get; }
        public string Type { get; }
        public string IndexName { get; }

        public EsError(int status, string type, string reason, string index = null) : base(reason)
        {
            Status = status;
            Type = type;
            IndexName = index;
        }
    }

    public sealed class Doc
    {
        public string Id;
        public JsonObject Source;
        public long Version;
        public long SeqNo;
    }

    public sealed class Index
    {
        public string Name;
        public string Uuid = Guid.NewGuid().ToString("N").Substring(0, 22);
        /// <summary>Settings by dotted key, e.g. "index.refresh_interval".</summary>
        public Dictionary<string, JsonNode> Settings = new Dictionary<string, JsonNode>();
        public JsonObject Mappings = new JsonObject { ["properties"] = new JsonObject() };
        /// <summary>Alias name to its definition ({"filter": ...} or empty).</summary>
        public Dictionary<string, JsonObject> Aliases = new Dictionary<string, JsonObject>();
        /// <summary>Documents as written; Searchable is what a search sees, as of the last refresh.</summary>
        public Dictionary<string, Doc> Live = new Dictionary<string, Doc>();
        public Dictionary<string, Doc> Searchable = new Dictionary<string, Doc>();
        public long SeqNo;
        Analysis analysis;

        public Analysis Analysis => analysis ??= new Analysis(Json.Unflatten(Settings, "index.analysis."));

        /// <summary>A refresh interval of -1 keeps new writes out of searches until a refresh.</summary>
        public bool AutoRefresh => Json.Str(Settings.GetValueOrDefault("index.refresh_interval")) != "-1";

        public void Put(Doc doc)
        {
            Live[doc.Id] = doc;
            if (AutoRefresh) Searchable[doc.Id] = doc;
        }

        public void Remove(string id)
        {
            Live.Remove(id);
            if (AutoRefresh) Searchable.Remove(id);
        }

        public void Refresh() => Searchable = new Dictionary<string, Doc>(Live);

        public void SetSettings(JsonNode settings)
        {
            var flat = new Dictionary<string, JsonNode>();
            Json.Flatten(settings, "", flat);
            foreach (var kv in flat)
            {
                var key = kv.Key.StartsWith("index.") ? kv.Key : "index." + kv.Key;
                Settings[key] = kv.Value is JsonArray || kv.Value == null ? kv.Value : JsonValue.Create(Json.Str(kv.Value));
            }
            analysis = null;
        }
    }

    public sealed class Store
    {
        public readonly object Lock = new object();
        public readonly Dictionary<string, Index> Indices = new Dictionary<string, Index>();
        public readonly Dictionary<string, JsonObject> Pipelines = new Dictionary<string, JsonObject>();
        readonly string folder;

        public Store(string folder)
        {
            this.folder = folder;
            if (folder != null) Load();
        }

        public static void CheckName(string name)
        {
            if (string.IsNullOrEmpty(name) || name != name.ToLowerInvariant() || name.StartsWith("_") || name.StartsWith("-")
                || name.IndexOfAny(new[] { '\\', '/', '*', '?', '"', '<', '>', '|', ' ', ',', '#', ':' }) >= 0)
                throw new EsError(400, "invalid_index_name_exception", $"Invalid index name [{name}], must be lowercase and hold no special characters", name);
        }

        public Index Create(string name)
        {
            CheckName(name);
            if (Indices.ContainsKey(name))
                throw new EsError(400, "resource_already_exists_exception", $"index [{name}/{Indices[name].Uuid}] already exists", name);
            if (Indices.Values.Any(i => i.Aliases.ContainsKey(name)))
                throw new EsError(400, "invalid_index_name_exception", $"Invalid index name [{name}], already exists as alias", name);
            var ix = new Index { Name = name };
            ix.Settings["index.number_of_shards"] = "1";
            ix.Settings["index.number_of_replicas"] = "1";
            Indices[name] = ix;
            return ix;
        }

        /// <summary>The index and alias filter behind each name of a comma-separated target.</summary>
        public List<(Index Index, JsonNode Filter)> Targets(string expr, bool ignoreUnavailable = false)
        {
            var result = new List<(Index, JsonNode)>();
            foreach (var part in (string.IsNullOrEmpty(expr) ? "_all" : expr).Split(','))
            {
                if (part == "_all" || part.Contains('*'))
                {
                    var rx = new Regex("^" + Regex.Escape(part == "_all" ? "*" : part).Replace("\\*", ".*") + "$");
                    foreach (var ix in Indices.Values.Where(i => rx.IsMatch(i.Name))) Add(result, ix, null);
                    foreach (var ix in Indices.Values)
                        foreach (var al in ix.Aliases.Where(a => part != "_all" && rx.IsMatch(a.Key))) Add(result, ix, al.Value["filter"]);
                    continue;
                }
                if (Indices.TryGetValue(part, out var direct)) { Add(result, direct, null); continue; }
                var aliased = Indices.Values.Where(i => i.Aliases.ContainsKey(part)).ToList();
                if (aliased.Count == 0 && !ignoreUnavailable)
                    throw new EsError(404, "index_not_found_exception", $"no such index [{part}]", part);
                foreach (var ix in aliased) Add(result, ix, ix.Aliases[part]["filter"]);
            }
            return result;
        }

        static void Add(List<(Index, JsonNode)> list, Index ix, JsonNode filter)
        {
            // An index reached both directly and through an alias is searched once, unfiltered.
            int at = list.FindIndex(t => t.Item1 == ix);
            if (at < 0) list.Add((ix, filter));
            else if (filter == null || list[at].Item2 == null) list[at] = (ix, null);
            else list[at] = (ix, new JsonObject { ["bool"] = new JsonObject { ["should"] = new JsonArray(list[at].Item2.DeepClone(), filter.DeepClone()) } });
        }

        /// <summary>The one index a write goes to: the index itself, an alias of exactly one index,
        /// or a new index made on the fly.</summary>
        public Index WriteTarget(string name)
        {
            if (Indices.TryGetValue(name, out var ix)) return ix;
            var aliased = Indices.Values.Where(i => i.Aliases.ContainsKey(name)).ToList();
            if (aliased.Count == 1) return aliased[0];
            if (aliased.Count > 1)
                throw new EsError(400, "illegal_argument_exception", $"no write index is defined for alias [{name}]", name);
            return Create(name);
        }

        #region Saving

        public void Save()
        {
            if (folder == null) return;
            Directory.CreateDirectory(folder);
            foreach (var dir in Directory.GetDirectories(folder))
                if (!Indices.ContainsKey(Path.GetFileName(dir))) Directory.Delete(dir, true);
            foreach (var ix in Indices.Values)
            {
                var dir = Path.Combine(folder, ix.Name);
                Directory.CreateDirectory(dir);
                var meta = new JsonObject
                {
                    ["uuid"] = ix.Uuid,
                    ["seq_no"] = ix.SeqNo,
                    ["settings"] = new JsonObject(ix.Settings.Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.DeepClone()))),
                    ["mappings"] = ix.Mappings.DeepClone(),
                    ["aliases"] = new JsonObject(ix.Aliases.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value.DeepClone())))
                };
                File.WriteAllText(Path.Combine(dir, "index.json"), meta.ToJsonString());
                File.WriteAllLines(Path.Combine(dir, "docs.jsonl"), ix.Live.Values.Select(d => new JsonObject
                {
                    ["_id"] = d.Id, ["_version"] = d.Version, ["_seq_no"] = d.SeqNo, ["_source"] = d.Source.DeepClone()
                }.ToJsonString()));
            }
            File.WriteAllText(Path.Combine(folder, "_pipelines.json"),
                new JsonObject(Pipelines.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value.DeepClone()))).ToJsonString());
        }

        void Load()
        {
            if (!Directory.Exists(folder)) return;
            var pipelines = Path.Combine(folder, "_pipelines.json");
            if (File.Exists(pipelines))
                foreach (var kv in JsonNode.Parse(File.ReadAllText(pipelines)).AsObject()) Pipelines[kv.Key] = kv.Value.DeepClone().AsObject();
            foreach (var dir in Directory.GetDirectories(folder))
            {
                var metaFile = Path.Combine(dir, "index.json");
                if (!File.Exists(metaFile)) continue;
                var meta = JsonNode.Parse(File.ReadAllText(metaFile)).AsObject();
                var ix = new Index { Name = Path.GetFileName(dir), Uuid = Json.Str(meta["uuid"]), SeqNo = (long)meta["seq_no"] };
                foreach (var kv in meta["settings"].AsObject()) ix.Settings[kv.Key] = kv.Value?.DeepClone();
                ix.Mappings = meta["mappings"].DeepClone().AsObject();
                foreach (var kv in meta["aliases"].AsObject()) ix.Aliases[kv.Key] = kv.Value.DeepClone().AsObject();
                var docs = Path.Combine(dir, "docs.jsonl");
                if (File.Exists(docs))
                    foreach (var line in File.ReadLines(docs).Where(l => l.Length > 0))
                    {
                        var d = JsonNode.Parse(line).AsObject();
                        ix.Live[Json.Str(d["_id"])] = new Doc { Id = Json.Str(d["_id"]), Version = (long)d["_version"], SeqNo = (long)d["_seq_no"], Source = d["_source"].DeepClone().AsObject() };
                    }
                ix.Refresh();
                Indices[ix.Name] = ix;
            }
        }

        #endregion
    }

    /// <summary>Field mappings: looking a field up, and mapping new fields as documents bring them.</summary>
    public static class Mapping
    {
        public sealed class Field
        {
            public string Path;
            /// <summary>Path of the value in the object searched (relative inside a nested query).</summary>
            public string[] Source;
            public JsonObject Def;
            /// <summary>The multi-field (e.g. "subject.keyword") when the path names one.</summary>
            public JsonObject Sub;
            public string Type => Json.Str((Sub ?? Def)["type"]) ?? (Def["properties"] != null ? "object" : "text");
            public JsonObject Own => Sub ?? Def;
        }

        static readonly Regex DateLike = new Regex(@"^\d{4}-\d{2}-\d{2}(T\d{2}:\d{2}(:\d{2}(\.\d{1,9})?)?(Z|[+-]\d{2}(:?\d{2})?)?)?$|^\d{4}/\d{2}/\d{2}( \d{2}:\d{2}:\d{2})?( [+-]\d{4})?$");

        /// <summary>Looks a dotted path up. Null when unmapped, or when it lies inside a nested
        /// object that the current nested query (prefix) does not cover.</summary>
        public static Field Resolve(JsonObject mappings, string path, string nestedPrefix)
        {
            var segs = path.Split('.');
            var props = mappings["properties"] as JsonObject;
            JsonObject def = null;
            string walked = "";
            for (int i = 0; i < segs.Length; i++)
            {
                if (props?[segs[i]] is JsonObject next)
                {
                    walked = walked.Length == 0 ? segs[i] : walked + "." + segs[i];
                    def = next;
                    if (Json.Str(def["type"]) == "nested" && i < segs.Length - 1
                        && (nestedPrefix == null || !(nestedPrefix == walked || nestedPrefix.StartsWith(walked + "."))))
                        return null;
                    props = def["properties"] as JsonObject;
                    continue;
                }
                if (def != null && i == segs.Length - 1 && def["fields"]?[segs[i]] is JsonObject sub)
                    return new Field { Path = path, Def = def, Sub = sub, Source = Relative(segs.Take(i), nestedPrefix) };
                return null;
            }
            return def == null ? null : new Field { Path = path, Def = def, Source = Relative(segs, nestedPrefix) };
        }

        static string[] Relative(IEnumerable<string> segs, string nestedPrefix)
        {
            var all = segs.ToArray();
            return nestedPrefix == null ? all : all.Skip(nestedPrefix.Split('.').Length).ToArray();
        }

        /// <summary>Every leaf field visible from the nested prefix (null: the document root).</summary>
        public static List<string> LeafFields(JsonObject mappings, string nestedPrefix)
        {
            var list = new List<string>();
            void Walk(JsonObject props, string at, bool hidden)
            {
                if (props == null) return;
                foreach (var kv in props)
                {
                    var path = at.Length == 0 ? kv.Key : at + "." + kv.Key;
                    var def = kv.Value as JsonObject;
                    var type = Json.Str(def?["type"]);
                    bool inNested = nestedPrefix != null && (path == nestedPrefix || path.StartsWith(nestedPrefix + ".") || nestedPrefix.StartsWith(path + "."));
                    bool nowHidden = hidden || (type == "nested" && !inNested);
                    if (def?["properties"] is JsonObject inner) Walk(inner, path, nowHidden);
                    else if (!nowHidden && (nestedPrefix == null || path.StartsWith(nestedPrefix + "."))) list.Add(path);
                }
            }
            Walk(mappings["properties"] as JsonObject, "", false);
            return list;
        }

        /// <summary>Maps the fields of a new document the way dynamic mapping does, and refuses a
        /// value that its field's type cannot hold.</summary>
        public static void Learn(JsonObject mappings, JsonObject source, string index)
        {
            if (Json.Str(mappings["dynamic"]) == "false") return;
            Walk(mappings["properties"] as JsonObject ?? (JsonObject)(mappings["properties"] = new JsonObject()), source, "", index,
                Json.Str(mappings["dynamic"]) == "strict");
        }

        static void Walk(JsonObject props, JsonObject obj, string at, string index, bool strict)
        {
            foreach (var kv in obj)
            {
                var path = at.Length == 0 ? kv.Key : at + "." + kv.Key;
                foreach (var v in Json.Flat(kv.Value))
                {
                    if (v == null) continue;
                    var def = props[kv.Key] as JsonObject;
                    if (def == null)
                    {
                        if (strict)
                            throw new EsError(400, "strict_dynamic_mapping_exception", $"mapping set to strict, dynamic introduction of [{kv.Key}] within [_doc] is not allowed", index);
                        def = Infer(v);
                        props[kv.Key] = def;
                    }
                    if (Json.Str(def["enabled"]) == "false") continue;
                    if (v is JsonObject child)
                    {
                        var t = Json.Str(def["type"]);
                        if (t != null && t != "object" && t != "nested")
                            throw new EsError(400, "mapper_parsing_exception", $"failed to parse field [{path}] of type [{t}] in document: found an object", index);
                        var inner = def["properties"] as JsonObject ?? (JsonObject)(def["properties"] = new JsonObject());
                        Walk(inner, child, path, index, strict);
                    }
                    else Check(def, v, path, index);
                }
            }
        }

        static JsonObject Infer(JsonNode v)
        {
            if (v is JsonObject) return new JsonObject { ["properties"] = new JsonObject() };
            var e = v.GetValueKind();
            if (e == JsonValueKind.True || e == JsonValueKind.False) return new JsonObject { ["type"] = "boolean" };
            if (e == JsonValueKind.Number)
                return new JsonObject { ["type"] = v.ToJsonString().IndexOfAny(new[] { '.', 'e', 'E' }) >= 0 ? "float" : "long" };
            var s = Json.Str(v);
            if (DateLike.IsMatch(s)) return new JsonObject { ["type"] = "date" };
            return new JsonObject
            {
                ["type"] = "text",
                ["fields"] = new JsonObject { ["keyword"] = new JsonObject { ["type"] = "keyword", ["ignore_above"] = 256 } }
            };
        }

        static void Check(JsonObject def, JsonNode v, string path, string index)
        {
            var type = Json.Str(def["type"]);
            if ((type == null && def["properties"] != null) || type == "object" || type == "nested")
                throw new EsError(400, "mapper_parsing_exception", $"object mapping for [{path}] tried to parse field [{path}] as object, but found a concrete value", index);
            var s = Json.Str(v);
            bool bad = Values.IsNumeric(type) ? Values.Number(v) == null
                     : type == "date" || type == "date_nanos" ? Values.Date(s) == null
                     : type == "boolean" ? !(s == "true" || s == "false" || s == "")
                     : false;
            if (bad)
                throw new EsError(400, "mapper_parsing_exception", $"failed to parse field [{path}] of type [{type}] in document", index);
        }
    }

    public static class Json
    {
        public static string Str(JsonNode n)
        {
            if (n is not JsonValue v) return null;
            switch (v.GetValueKind())
            {
                case JsonValueKind.String: return v.GetValue<string>();
                case JsonValueKind.True: return "true";
                case JsonValueKind.False: return "false";
                case JsonValueKind.Number: return v.ToJsonString();
                default: return null;
            }
        }

        public static int Int(JsonNode n, int def) => n == null ? def : int.TryParse(Str(n), NumberStyles.Any, CultureInfo.InvariantCulture, out var i) ? i : def;

        public static bool Bool(JsonNode n, bool def) => n == null ? def : Str(n) == "true";

        /// <summary>Arrays flattened, at any depth.</summary>
        public static IEnumerable<JsonNode> Flat(JsonNode n)
        {
            if (n is JsonArray a) { foreach (var x in a) foreach (var y in Flat(x)) yield return y; }
            else yield return n;
        }

        /// <summary>An object or array of objects as a list (the forms a clause list may take).</summary>
        public static List<JsonNode> List(JsonNode n) => n == null ? new List<JsonNode>() : n is JsonArray a ? a.ToList() : new List<JsonNode> { n };

        /// <summary>Values at a dotted path, arrays flattened on the way.</summary>
        public static List<JsonNode> At(JsonNode root, IReadOnlyList<string> segs)
        {
            var cur = new List<JsonNode> { root };
            foreach (var s in segs)
            {
                var next = new List<JsonNode>();
                foreach (var node in cur.SelectMany(Flat))
                    if (node is JsonObject o && o.TryGetPropertyValue(s, out var child) && child != null) next.Add(child);
                cur = next;
            }
            return cur.SelectMany(Flat).Where(n => n != null).ToList();
        }

        public static void Flatten(JsonNode n, string prefix, Dictionary<string, JsonNode> into)
        {
            if (n is JsonObject o)
                foreach (var kv in o) Flatten(kv.Value, prefix.Length == 0 ? kv.Key : prefix + "." + kv.Key, into);
            else if (prefix.Length > 0) into[prefix] = n?.DeepClone();
        }

        /// <summary>The keys under a prefix, rebuilt as nested objects.</summary>
        public static JsonObject Unflatten(Dictionary<string, JsonNode> flat, string prefix)
        {
            var root = new JsonObject();
            foreach (var kv in flat.Where(k => k.Key.StartsWith(prefix)).OrderBy(k => k.Key, StringComparer.Ordinal))
            {
                var segs = kv.Key.Substring(prefix.Length).Split('.');
                var cur = root;
                for (int i = 0; i < segs.Length - 1; i++)
                    cur = cur[segs[i]] as JsonObject ?? (JsonObject)(cur[segs[i]] = new JsonObject());
                cur[segs[^1]] = kv.Value?.DeepClone();
            }
            return root;
        }

        /// <summary>Merges b into a: objects field by field, anything else replaced.</summary>
        public static void Merge(JsonObject a, JsonObject b)
        {
            foreach (var kv in b)
            {
                if (kv.Value is JsonObject bo && a[kv.Key] is JsonObject ao) Merge(ao, bo);
                else a[kv.Key] = kv.Value?.DeepClone();
            }
        }
    }
}
