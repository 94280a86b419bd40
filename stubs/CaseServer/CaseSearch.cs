// Stand-in for the forensic case server: searches of a case's items, handed on to the search
// server (the stand-in in stubs/SearchServer, or any Elasticsearch 7) through the case's aliases
// "{caseID}_{index}". A rule group becomes a bool query: And = must, Or = should, Not = must_not,
// NegateCriteria negates the group. A rule with a field becomes, by its data type: a range or term
// (Date, Number), a term (Boolean), an exact term or terms (NoAnalysis, SearchType Terms; on the
// keyword sub-field of a field the index holds as text), else by search type and operator a
// match, match_phrase (quoted value, Contains), match_phrase_prefix
// (StartsWith), wildcard (Wildcard, EndsWith), regexp (Regx), fuzzy match (Fuzzy), sloppy phrase
// (Proximity), or exists (IsEmpty, IsNotEmpty); NotEqual and NotContains negate it, and
// IsNestedField wraps it in a nested query on the path before the first dot. A rule without a field
// is a query_string over every field. Enum values are read by name, or by number in the order that
// PrinoVex.Forensic.Common declares them. IncludeFields names index fields or parts of a mail;
// items answer IsUnread by the item model's name, UnRead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaseServer
{
    public sealed class CaseSearch
    {
        static readonly HttpClient Http = new HttpClient();
        static readonly string[] Conditions = { "And", "Or", "", "Not" };
        static readonly string[] SearchTypes = { "Fuzzy", "Proximity", "General", "Regx", "Wildcard", "Stem", "Terms", "Partial", "StartsWith" };
        static readonly string[] DataTypes = { "String", "Date", "Boolean", "Number", "NoAnalysis" };
        static readonly string[] Operators = { "Equal", "NotEqual", "Contains", "NotContains", "StartsWith", "EndsWith", "IsEmpty", "IsNotEmpty",
            "GreaterThan", "GreaterThanEqual", "LessThan", "LessThanEqual", "Between", "NotBetween" };
        static readonly string[] Workloads = { "Email", "Calendar", "Document", "Chat", "Call", "Sms" };
        static readonly string[] Indices = { "mails", "calendars", "files", "chat", "calls", "sms" };
        // The parts of a mail by the names its callers ask for (020's selection fields), as the
        // index fields that hold them; any other name is taken as a field of the index.
        static readonly Dictionary<string, string[]> Parts = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["InternetMessageId"] = new[] { "internetMessageID" },
            ["ItemId"] = new[] { "ID", "FolderID", "IsUnread", "size" },
            ["RemotePath"] = new[] { "folderPath" },
            ["Subject"] = new[] { "subject" },
            ["DateTime"] = new[] { "receivedDateTime", "sentOn", "creationTime" },
            ["Body"] = new[] { "bodyFormat", "body", "hTMLBody" },
            ["Attachment"] = new[] { "nAttachments" },
            ["Header"] = new[] { "senderName", "senderEmailAddress", "to", "cC", "bCC", "replyTo", "importance", "transportMessageHeader" }
        };
        // Index fields that the callers' item model names otherwise (008's MailItem.UnRead).
        static readonly Dictionary<string, string> ModelNames = new Dictionary<string, string> { ["IsUnread"] = "UnRead" };
        readonly string url;

        public CaseSearch(string url) => this.url = url.TrimEnd('/');

        /// <summary>An item as its callers' model names its fields.</summary>
        static JObject Answer(JObject source)
        {
            foreach (var p in source.Properties().Where(p => ModelNames.ContainsKey(p.Name)).ToList()) p.Replace(new JProperty(ModelNames[p.Name], p.Value));
            return source;
        }

        static string Fields(string names) => string.Join(",", names.Split(',').SelectMany(n => Parts.TryGetValue(n.Trim(), out var f) ? f : new[] { n.Trim() }).Distinct());

        /// <summary>The index of a workload, given by name or by its flag value.</summary>
        public static string Index(string workload)
        {
            int at = Array.FindIndex(Workloads, w => string.Equals(w, workload, StringComparison.OrdinalIgnoreCase));
            if (at < 0 && ulong.TryParse(workload, out var flag) && flag != 0 && (flag & (flag - 1)) == 0) at = (int)Math.Log2(flag);
            if (at < 0 || at >= Indices.Length) throw new ArgumentException($"unknown workload {workload}");
            return Indices[at];
        }

        async Task<(HttpStatusCode, JObject)> Send(HttpMethod method, string path, JToken body)
        {
            var req = new HttpRequestMessage(method, url + path);
            if (body != null) req.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            var res = await Http.SendAsync(req);
            var text = await res.Content.ReadAsStringAsync();
            return (res.StatusCode, string.IsNullOrWhiteSpace(text) ? new JObject() : JsonConvert.DeserializeObject<JObject>(text, CaseStore.Settings));
        }

        /// <summary>A page of items as a PagedList: {"Items": [...], "Pages": {...}}; with
        /// Highlight=true each item carries its marked fields under "Highlights".</summary>
        public async Task<JObject> Search(long caseId, string index, JToken ruleGroup, IQueryCollection q, bool topLevelOnly)
        {
            int number = int.TryParse(q["PageNumber"], out var pn) ? pn : 1, size = int.TryParse(q["PageSize"], out var ps) ? ps : 0;
            var query = await Query(caseId, index, ruleGroup, topLevelOnly);
            var request = new JObject { ["query"] = query, ["track_total_hits"] = true };
            if (size >= 1) { request["from"] = size * (number - 1); request["size"] = size; }
            else request["size"] = 10000;
            var source = new JObject();
            if (!string.IsNullOrEmpty(q["IncludeFields"])) source["includes"] = new JArray(Fields(q["IncludeFields"]).Split(','));
            if (!string.IsNullOrEmpty(q["ExcludeFields"])) source["excludes"] = new JArray(q["ExcludeFields"].ToString().Split(','));
            if (source.Count > 0) request["_source"] = source;
            if (string.Equals(q["Highlight"], "true", StringComparison.OrdinalIgnoreCase))
                request["highlight"] = JObject.Parse(@"{""fields"":{""*"":{}},""number_of_fragments"":0,""pre_tags"":[""<mark>""],""post_tags"":[""</mark>""]}");
            var (status, res) = await Send(HttpMethod.Post, $"/{caseId}_{index}/_search", request);
            var items = new JArray();
            int total = 0;
            if (status == HttpStatusCode.OK)
            {
                total = (int)(res["hits"]["total"] is JObject t ? t["value"] : res["hits"]["total"]);
                foreach (var hit in res["hits"]["hits"].Children<JObject>())
                {
                    var item = Answer(hit["_source"] as JObject ?? new JObject());
                    if (hit["highlight"] is JObject marks) item["Highlights"] = marks;
                    items.Add(item);
                }
            }
            else if (status != HttpStatusCode.NotFound) throw new HttpRequestException($"{(int)status} {res}");
            return new JObject { ["Items"] = items, ["Pages"] = new JObject { ["TotalItems"] = total, ["PageNumber"] = number, ["PageSize"] = size } };
        }

        public async Task<JToken> Get(long caseId, string index, string id, string includeFields)
        {
            var path = $"/{caseId}_{index}/_doc/{Uri.EscapeDataString(id)}" + (string.IsNullOrEmpty(includeFields) ? "" : "?_source_includes=" + Uri.EscapeDataString(Fields(includeFields) + ",caseID"));
            var (status, res) = await Send(HttpMethod.Get, path, null);
            if (status == HttpStatusCode.NotFound) return null;
            if (status != HttpStatusCode.OK) throw new HttpRequestException($"{(int)status} {res}");
            // A get through the alias does not apply its case filter, so the case is checked here
            // (its caseID is fetched with the fields asked for).
            var source = res["_source"] as JObject;
            return source != null && source.Properties().FirstOrDefault(p => string.Equals(p.Name, "caseID", StringComparison.OrdinalIgnoreCase))?.Value.ToString() == caseId.ToString()
                ? Answer(source) : null;
        }

        /// <summary>The number of the case's items of every workload that the rule group matches.</summary>
        public async Task<long> Count(long caseId, JToken ruleGroup, bool includeEmbedded)
        {
            long total = 0;
            foreach (var index in Indices)
            {
                var (status, res) = await Send(HttpMethod.Post, $"/{caseId}_{index}/_count", new JObject { ["query"] = await Query(caseId, index, ruleGroup, !includeEmbedded) });
                if (status == HttpStatusCode.OK) total += (long)res["count"];
            }
            return total;
        }

        /// <summary>The query of a rule group on the index, whose mapping says how it holds each field.</summary>
        async Task<JObject> Query(long caseId, string index, JToken ruleGroup, bool topLevelOnly)
        {
            var (status, mapping) = await Send(HttpMethod.Get, $"/{caseId}_{index}/_mapping", null);
            var fields = status == HttpStatusCode.OK ? mapping.Properties().FirstOrDefault()?.Value["mappings"]?["properties"] as JObject : null;
            var must = new JArray();
            if (ruleGroup is JObject rg) must.Add(Group(rg, fields));
            var b = new JObject { ["must"] = must };
            if (topLevelOnly) b["must_not"] = new JArray(new JObject { ["term"] = new JObject { ["isEmbedded"] = true } });
            return new JObject { ["bool"] = b };
        }

        static string Name(JToken value, string[] names)
        {
            if (value == null || value.Type == JTokenType.Null) return names[0];
            if (value.Type == JTokenType.Integer) { int i = (int)value; return i >= 0 && i < names.Length ? names[i] : ""; }
            return value.ToString();
        }

        static JToken Get(JObject o, string name) =>
            o.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

        static JObject Group(JObject g, JObject fields)
        {
            var parts = new JArray();
            foreach (var r in (Get(g, "Rules") as JArray ?? new JArray()).Children<JObject>()) parts.Add(Rule(r, fields));
            foreach (var c in (Get(g, "RuleGroups") as JArray ?? new JArray()).Children<JObject>()) parts.Add(Group(c, fields));
            var b = new JObject();
            switch (Name(Get(g, "Condition"), Conditions).ToLowerInvariant())
            {
                case "or": b["should"] = parts; if (parts.Count > 0) b["minimum_should_match"] = 1; break;
                case "not": b["must_not"] = parts; break;
                default: b["must"] = parts; break;
            }
            var q = new JObject { ["bool"] = b };
            return (bool?)Get(g, "NegateCriteria") == true ? Not(q) : q;
        }

        static JObject Not(JObject q) => new JObject { ["bool"] = new JObject { ["must_not"] = new JArray(q) } };

        static JObject One(string kind, string field, JToken spec) => new JObject { [kind] = new JObject { [field] = spec } };

        static JObject Rule(JObject r, JObject fields)
        {
            var field = (string)Get(r, "Field");
            var value = (string)Get(r, "Value") ?? "";
            var to = (string)Get(r, "ValueTo");
            var type = Name(Get(r, "Type"), DataTypes);
            var search = Name(Get(r, "SearchType"), SearchTypes);
            var op = Name(Get(r, "Operator"), Operators);
            if (string.IsNullOrEmpty(field))
                return new JObject { ["query_string"] = new JObject { ["query"] = value, ["default_operator"] = "and" } };
            bool negate = op is "NotEqual" or "NotContains";
            JObject q;
            if (type is "Date" or "Number")
                q = op switch
                {
                    "GreaterThan" => One("range", field, new JObject { ["gt"] = value }),
                    "GreaterThanEqual" => One("range", field, new JObject { ["gte"] = value }),
                    "LessThan" => One("range", field, new JObject { ["lt"] = value }),
                    "LessThanEqual" => One("range", field, new JObject { ["lte"] = value }),
                    "Between" => One("range", field, new JObject { ["gte"] = value, ["lte"] = to }),
                    "NotBetween" => new JObject { ["bool"] = new JObject { ["should"] = new JArray(One("range", field, new JObject { ["lt"] = value }), One("range", field, new JObject { ["gt"] = to })) } },
                    _ => One("range", field, new JObject { ["gte"] = value, ["lte"] = value })
                };
            else if (type == "Boolean") q = One("term", field, new JObject { ["value"] = value.ToLowerInvariant() == "true" });
            else if (op is "IsEmpty" or "IsNotEmpty")
            {
                q = new JObject { ["exists"] = new JObject { ["field"] = field } };
                if (op == "IsEmpty") q = Not(q);
            }
            else if (type == "NoAnalysis" || search == "Terms")
            {
                // An exact value is matched as the index holds it: a field held as analysed text
                // by its keyword sub-field.
                var keyword = (fields?[field]?["fields"] as JObject)?.Properties().FirstOrDefault(f => (string)f.Value["type"] == "keyword");
                if (keyword != null) field += "." + keyword.Name;
                q = value.Contains(',') ? One("terms", field, new JArray(value.Split(','))) : One("term", field, new JObject { ["value"] = value });
            }
            else if (search == "Wildcard" || op == "EndsWith")
                q = One("wildcard", field, new JObject { ["value"] = op == "EndsWith" ? "*" + value : value, ["case_insensitive"] = true });
            else if (search == "Regx") q = One("regexp", field, new JObject { ["value"] = value });
            else if (search == "StartsWith" || op == "StartsWith") q = One("match_phrase_prefix", field, new JObject { ["query"] = value });
            else if (search == "Fuzzy") q = One("match", field, new JObject { ["query"] = value, ["fuzziness"] = "AUTO" });
            else if (search == "Proximity") q = One("match_phrase", field, new JObject { ["query"] = value, ["slop"] = (int?)Get(r, "Slop") ?? 0 });
            else if (op is "Contains" or "NotContains" || (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\"")))
                q = One("match_phrase", field, new JObject { ["query"] = value.Trim('"') });
            else q = One("match", field, new JObject { ["query"] = value, ["operator"] = "and" });
            if (negate) q = Not(q);
            if ((bool?)Get(r, "IsNestedField") == true)
                q = new JObject { ["nested"] = new JObject { ["path"] = field.Split('.')[0], ["query"] = q } };
            return q;
        }
    }
}
