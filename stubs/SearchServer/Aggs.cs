// Stand-in for an Elasticsearch 7 server: aggregations over the matching documents. terms,
// value_count, sum, avg, min, max, cardinality, date_histogram, filters, filter, nested and
// significant_text / significant_terms (percentage score), with sub-aggregations; keys carry the
// aggregation type ("sterms#name") when the request asks for typed_keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace SearchServer
{
    public static class Aggs
    {
        static readonly string[] Metrics = { "value_count", "sum", "avg", "min", "max", "cardinality" };

        /// <summary>Runs each aggregation over the documents; background is every document the
        /// search could see (for significant terms).</summary>
        public static JsonObject Run(JsonObject defs, List<Ctx> docs, List<Ctx> background, bool typed)
        {
            var result = new JsonObject();
            if (defs == null) return result;
            foreach (var (name, node) in defs)
            {
                var def = node.AsObject();
                var sub = (def["aggs"] ?? def["aggregations"]) as JsonObject;
                var kind = def.Select(p => p.Key).FirstOrDefault(k => k != "aggs" && k != "aggregations" && k != "meta")
                    ?? throw new EsError(400, "parsing_exception", $"Missing definition for aggregation [{name}]");
                var spec = def[kind] as JsonObject ?? new JsonObject();
                var (type, body) = One(kind, spec, sub, docs, background, typed);
                if (def["meta"] != null) body["meta"] = def["meta"].DeepClone();
                result[typed ? $"{type}#{name}" : name] = body;
            }
            return result;
        }

        static (string, JsonObject) One(string kind, JsonObject spec, JsonObject sub, List<Ctx> docs, List<Ctx> background, bool typed)
        {
            JsonObject WithSub(JsonObject body, List<Ctx> subset)
            {
                if (sub != null) foreach (var kv in Run(sub, subset, background, typed)) body[kv.Key] = kv.Value.DeepClone();
                return body;
            }
            var field = Json.Str(spec["field"]);
            if (Metrics.Contains(kind))
            {
                var values = docs.SelectMany(c => Raw(c, field)).ToList();
                var nums = values.Select(v => v.Num).Where(n => n != null).Select(n => n.Value).ToList();
                JsonNode value = kind switch
                {
                    "value_count" => values.Count,
                    "cardinality" => values.Select(v => v.Key).Distinct().Count(),
                    "sum" => nums.Sum(),
                    "avg" => nums.Count == 0 ? null : nums.Average(),
                    "min" => nums.Count == 0 ? null : nums.Min(),
                    _ => nums.Count == 0 ? null : nums.Max()
                };
                return (kind, new JsonObject { ["value"] = value });
            }
            switch (kind)
            {
                case "terms":
                    {
                        var groups = Group(docs, c => Raw(c, field).Select(v => v.Key));
                        int min = Json.Int(spec["min_doc_count"], 1), size = Json.Int(spec["size"], 10);
                        var order = spec["order"] as JsonObject ?? (spec["order"] as JsonArray)?.FirstOrDefault() as JsonObject;
                        var byKey = order?.ContainsKey("_key") == true || order?.ContainsKey("_term") == true;
                        bool asc = Json.Str(order?.First().Value) == "asc";
                        var typeOf = docs.Select(c => Query.Resolve(c, field)?.Type).FirstOrDefault(t => t != null) ?? "keyword";
                        bool numeric = Values.IsNumeric(typeOf) || Values.IsDate(typeOf) || typeOf == "boolean";
                        var ordered = groups.Where(g => g.Value.Count >= min);
                        ordered = byKey
                            ? (asc ? ordered.OrderBy(g => g.Key, Comparer(numeric)) : ordered.OrderByDescending(g => g.Key, Comparer(numeric)))
                            : (asc ? ordered.OrderBy(g => g.Value.Count) : ordered.OrderByDescending(g => g.Value.Count)).ThenBy(g => g.Key, Comparer(numeric));
                        var list = ordered.ToList();
                        var buckets = new JsonArray();
                        foreach (var g in list.Take(size))
                        {
                            var bucket = new JsonObject();
                            if (typeOf == "boolean") { bucket["key"] = g.Key == "true" ? 1 : 0; bucket["key_as_string"] = g.Key; }
                            else if (Values.IsDate(typeOf)) { var d = Values.Date(g.Key).Value; bucket["key"] = Values.Millis(d); bucket["key_as_string"] = Values.Iso(d); }
                            else if (Values.IsNumeric(typeOf)) bucket["key"] = Values.Number(g.Key);
                            else bucket["key"] = g.Key;
                            bucket["doc_count"] = g.Value.Count;
                            buckets.Add(WithSub(bucket, g.Value));
                        }
                        var type = typeOf == "boolean" || Values.IsDate(typeOf) || typeOf is "long" or "integer" or "short" or "byte" ? "lterms"
                            : Values.IsNumeric(typeOf) ? "dterms" : "sterms";
                        return (type, new JsonObject
                        {
                            ["doc_count_error_upper_bound"] = 0,
                            ["sum_other_doc_count"] = list.Skip(size).Sum(g => g.Value.Count),
                            ["buckets"] = buckets
                        });
                    }
                case "date_histogram":
                    {
                        var interval = Json.Str(spec["calendar_interval"]) ?? Json.Str(spec["fixed_interval"]) ?? Json.Str(spec["interval"]) ?? "month";
                        var groups = new SortedDictionary<long, List<Ctx>>();
                        foreach (var c in docs)
                            foreach (var start in Raw(c, field).Select(v => Values.Date(v.Key)).Where(d => d != null).Select(d => Floor(d.Value, interval)).Distinct())
                                (groups.TryGetValue(start, out var l) ? l : groups[start] = new List<Ctx>()).Add(c);
                        int min = Json.Int(spec["min_doc_count"], 0);
                        var buckets = new JsonArray();
                        if (groups.Count > 0)
                            for (var at = groups.Keys.First(); at <= groups.Keys.Last(); at = Next(at, interval))
                            {
                                var members = groups.TryGetValue(at, out var l) ? l : new List<Ctx>();
                                if (members.Count < min) continue;
                                buckets.Add(WithSub(new JsonObject
                                {
                                    ["key_as_string"] = Values.Iso(DateTimeOffset.FromUnixTimeMilliseconds(at)),
                                    ["key"] = at,
                                    ["doc_count"] = members.Count
                                }, members));
                            }
                        return ("date_histogram", new JsonObject { ["buckets"] = buckets });
                    }
                case "filters":
                    {
                        var filters = spec["filters"];
                        if (filters is JsonObject named)
                        {
                            var buckets = new JsonObject();
                            foreach (var (n, q) in named)
                            {
                                var members = docs.Where(c => Query.Matches(q, c.Quiet())).ToList();
                                buckets[n] = WithSub(new JsonObject { ["doc_count"] = members.Count }, members);
                            }
                            return ("filters", new JsonObject { ["buckets"] = buckets });
                        }
                        var list = new JsonArray();
                        foreach (var q in Json.List(filters))
                        {
                            var members = docs.Where(c => Query.Matches(q, c.Quiet())).ToList();
                            list.Add(WithSub(new JsonObject { ["doc_count"] = members.Count }, members));
                        }
                        return ("filters", new JsonObject { ["buckets"] = list });
                    }
                case "filter":
                    {
                        var members = docs.Where(c => Query.Matches(spec, c.Quiet())).ToList();
                        return ("filter", WithSub(new JsonObject { ["doc_count"] = members.Count }, members));
                    }
                case "nested":
                    {
                        var path = Json.Str(spec["path"]);
                        var inner = new List<Ctx>();
                        foreach (var c in docs)
                        {
                            var f = Query.Resolve(c, path);
                            if (f == null || f.Type != "nested") continue;
                            inner.AddRange(Query.ValuesOf(c, f).OfType<JsonObject>().Select(o => c.Into(o, path)));
                        }
                        return ("nested", WithSub(new JsonObject { ["doc_count"] = inner.Count }, inner));
                    }
                case "significant_text":
                case "significant_terms":
                    {
                        var bg = spec["background_filter"] != null ? background.Where(c => Query.Matches(spec["background_filter"], c.Quiet())).ToList() : background;
                        Func<Ctx, IEnumerable<string>> termsOf = c =>
                        {
                            var f = Query.Resolve(c, field);
                            return f == null ? Enumerable.Empty<string>() : Query.ValuesOf(c, f).SelectMany(v => Query.Terms(c.Ix, f, v)).Distinct();
                        };
                        var fg = Group(docs, termsOf);
                        var bgCounts = Group(bg, termsOf).ToDictionary(g => g.Key, g => g.Value.Count);
                        int min = Json.Int(spec["min_doc_count"], 3), size = Json.Int(spec["size"], 10);
                        var scored = fg.Where(g => g.Value.Count >= min)
                            .Select(g => (g.Key, g.Value, Bg: Math.Max(bgCounts.GetValueOrDefault(g.Key), g.Value.Count)))
                            .Select(x => (x.Key, x.Value, x.Bg, Score: x.Value.Count / (double)x.Bg))
                            .OrderByDescending(x => x.Score).ThenByDescending(x => x.Value.Count).ThenBy(x => x.Key, StringComparer.Ordinal).Take(size);
                        var buckets = new JsonArray();
                        foreach (var x in scored)
                            buckets.Add(WithSub(new JsonObject { ["key"] = x.Key, ["doc_count"] = x.Value.Count, ["score"] = x.Score, ["bg_count"] = x.Bg }, x.Value));
                        return ("sigsterms", new JsonObject { ["doc_count"] = docs.Count, ["bg_count"] = bg.Count, ["buckets"] = buckets });
                    }
            }
            throw new EsError(400, "parsing_exception", $"Unknown aggregation type [{kind}]");
        }

        /// <summary>The stored values of a field, as keys and, where they are numbers or dates, as
        /// numbers. Text fields hold no such values.</summary>
        static IEnumerable<(string Key, double? Num)> Raw(Ctx c, string field)
        {
            var f = Query.Resolve(c, field);
            if (f == null) yield break;
            var type = f.Type;
            if (Query.IsText(type))
                throw new EsError(400, "illegal_argument_exception", $"Text fields are not optimised for operations that require per-document field data like aggregations and sorting, so these operations are disabled by default. Please use a keyword field instead. Alternatively, set fielddata=true on [{field}] in order to load field data by uninverting the inverted index.");
            foreach (var v in Query.ValuesOf(c, f))
                foreach (var t in Query.Terms(c.Ix, f, v))
                    yield return (t, Values.IsDate(type) ? Values.Date(t) is DateTimeOffset d ? Values.Millis(d) : null
                        : type == "boolean" ? (t == "true" ? 1 : 0) : Values.Number(t));
        }

        static Dictionary<string, List<Ctx>> Group(List<Ctx> docs, Func<Ctx, IEnumerable<string>> keys)
        {
            var groups = new Dictionary<string, List<Ctx>>();
            foreach (var c in docs)
                foreach (var k in keys(c).Distinct())
                    (groups.TryGetValue(k, out var l) ? l : groups[k] = new List<Ctx>()).Add(c);
            return groups;
        }

        static IComparer<string> Comparer(bool numeric) => numeric
            ? Comparer<string>.Create((a, b) => (Values.Number(a) ?? Values.Date(a)?.ToUnixTimeMilliseconds() ?? 0).CompareTo(Values.Number(b) ?? Values.Date(b)?.ToUnixTimeMilliseconds() ?? 0))
            : StringComparer.Ordinal;

        static char Unit(string interval) => interval switch
        {
            "year" or "1y" => 'y', "quarter" or "1q" => 'q', "month" or "1M" => 'M', "week" or "1w" => 'w', "day" or "1d" => 'd',
            "hour" or "1h" => 'h', "minute" or "1m" => 'm', "second" or "1s" => 's', _ => '\0'
        };

        static TimeSpan Fixed(string interval)
        {
            var n = double.Parse(interval.TrimEnd('d', 'h', 'm', 's', 'M', 'y', 'w', 'q'), CultureInfo.InvariantCulture);
            return interval.EndsWith("ms") ? TimeSpan.FromMilliseconds(n) : interval[^1] switch
            {
                'd' => TimeSpan.FromDays(n), 'h' => TimeSpan.FromHours(n), 'm' => TimeSpan.FromMinutes(n), _ => TimeSpan.FromSeconds(n)
            };
        }

        static long Floor(DateTimeOffset d, string interval)
        {
            var u = Unit(interval);
            if (u != '\0') return Values.Millis(Values.Round(d, u, false));
            var span = (long)Fixed(interval).TotalMilliseconds;
            var ms = Values.Millis(d);
            return ms - ((ms % span) + span) % span;
        }

        static long Next(long at, string interval)
        {
            var u = Unit(interval);
            if (u == '\0') return at + (long)Fixed(interval).TotalMilliseconds;
            return Values.Millis(Values.Round(DateTimeOffset.FromUnixTimeMilliseconds(at), u, true)) + 1;
        }
    }
}
