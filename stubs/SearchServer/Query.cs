// Stand-in for an Elasticsearch 7 server: the query DSL, run against each stored document. bool
// (must, filter, should, must_not, minimum_should_match), match, match_phrase, match_phrase_prefix,
// multi_match (best_fields, most_fields, cross_fields, phrase, phrase_prefix; fuzziness), term,
// terms, range (numbers, dates with date math, text), exists, wildcard, prefix, regexp, fuzzy, ids,
// nested (with inner hits), constant_score, dis_max, boosting, match_all, match_none, query_string
// and simple_query_string. Scores are simple counts of what matched, not BM25.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SearchServer
{
    public sealed class InnerHit
    {
        /// <summary>The inner_hits options of the nested query (size, from, _source).</summary>
        public JsonObject Options;
        public int Offset;
        public JsonObject Source;
        public double Score;
        public string Path;
    }

    /// <summary>One document (or one nested object of it) under evaluation, with what the matching
    /// clauses leave behind for inner hits and highlighting.</summary>
    public sealed class Ctx
    {
        public Index Ix;
        public Doc Doc;
        public JsonObject Obj;
        public string Nested;
        public Dictionary<string, List<InnerHit>> Inner = new Dictionary<string, List<InnerHit>>();
        public List<(string Field, Func<string, bool> Pred)> Hl = new List<(string, Func<string, bool>)>();

        public Ctx(Index ix, Doc doc) { Ix = ix; Doc = doc; Obj = doc.Source; }

        Ctx() { }

        /// <summary>The same object, with nothing recorded (for must_not and filters of aliases).</summary>
        public Ctx Quiet() => new Ctx { Ix = Ix, Doc = Doc, Obj = Obj, Nested = Nested };

        public Ctx Into(JsonObject obj, string path) => new Ctx { Ix = Ix, Doc = Doc, Obj = obj, Nested = path, Hl = Hl };
    }

    public static class Query
    {
        static readonly ConditionalWeakTable<JsonObject, JsonNode> Parsed = new ConditionalWeakTable<JsonObject, JsonNode>();

        public static bool Matches(JsonNode q, Ctx c) => Eval(q, c) != null;

        /// <summary>The score of the document under the query, or null when it does not match.</summary>
        public static double? Eval(JsonNode q, Ctx c)
        {
            if (q is not JsonObject o || o.Count == 0) return 1;
            int hlMark = c.Hl.Count;
            var innerKeys = c.Inner.Keys.ToList();
            var kv = o.First();
            var r = Run(kv.Key, kv.Value, c);
            if (r == null)
            {
                c.Hl.RemoveRange(hlMark, c.Hl.Count - hlMark);
                foreach (var k in c.Inner.Keys.Except(innerKeys).ToList()) c.Inner.Remove(k);
            }
            return r;
        }

        static double? Run(string kind, JsonNode body, Ctx c)
        {
            var b = body as JsonObject;
            double boost = Values.Number(b?["boost"]) ?? 1;
            switch (kind)
            {
                case "match_all": return boost;
                case "match_none": return null;
                case "bool": return Bool(b, c);
                case "constant_score": return Eval(b["filter"], c.Quiet()) != null ? boost : null;
                case "dis_max":
                    {
                        var scores = Json.List(b["queries"]).Select(x => Eval(x, c)).Where(s => s != null).Select(s => s.Value).ToList();
                        return scores.Count == 0 ? null : scores.Max() + (Values.Number(b["tie_breaker"]) ?? 0) * (scores.Sum() - scores.Max());
                    }
                case "boosting":
                    {
                        var s = Eval(b["positive"], c);
                        if (s == null) return null;
                        return Eval(b["negative"], c.Quiet()) != null ? s * (Values.Number(b["negative_boost"]) ?? 1) : s;
                    }
                case "ids":
                    return c.Nested == null && Json.List(b["values"]).Select(Json.Str).Contains(c.Doc.Id) ? boost : null;
                case "nested": return Nested(b, c);
                case "exists": return Exists(Json.Str(b["field"]), c) ? boost : null;
                case "multi_match": return MultiMatch(b, c);
                case "query_string":
                case "simple_query_string":
                    return Eval(Parsed.GetValue(b, x => new QueryStringParser(x, kind == "simple_query_string").Parse()), c);
                case "_fields":
                    {
                        // A query_string clause of a kind that takes one field, over each of its fields.
                        double? best = null;
                        foreach (var f in Fields(c, Json.List(b["fields"]).Select(Json.Str)).Select(x => x.Field))
                        {
                            var s = Eval(new JsonObject { [Json.Str(b["kind"])] = new JsonObject { [f] = b["spec"].DeepClone() } }, c);
                            if (s != null) best = Math.Max(best ?? 0, s.Value);
                        }
                        return best;
                    }
            }
            if (b == null || b.Count == 0) throw new EsError(400, "parsing_exception", $"[{kind}] query malformed, no field");
            var field = b.First(p => p.Key != "boost" && p.Key != "_name").Key;
            var spec = b[field];
            var so = spec as JsonObject;
            boost = Values.Number(so?["boost"]) ?? boost;
            switch (kind)
            {
                case "match":
                    return Match(c, field, Json.Str(so != null ? so["query"] : spec), so, "match") * boost;
                case "match_phrase":
                    return Match(c, field, Json.Str(so != null ? so["query"] : spec), so, "phrase") * boost;
                case "match_phrase_prefix":
                    return Match(c, field, Json.Str(so != null ? so["query"] : spec), so, "phrase_prefix") * boost;
                case "term":
                    {
                        var value = Json.Str(so != null ? so["value"] ?? so["term"] : spec);
                        bool ci = Json.Bool(so?["case_insensitive"], false);
                        var cmp = ci ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                        return Leaf(c, field, (type, t) => Values.IsNumeric(type) || Values.IsDate(type) || type == "boolean"
                            ? Values.Equal(type, t, value) : string.Equals(t, value, cmp)) ? boost : null;
                    }
                case "terms":
                    {
                        var values = Json.List(spec).Select(Json.Str).ToList();
                        return Leaf(c, field, (type, t) => values.Any(v => Values.Equal(type, t, v))) ? boost : null;
                    }
                case "wildcard":
                case "prefix":
                    {
                        var value = Json.Str(so != null ? so["value"] ?? so["wildcard"] ?? so["prefix"] : spec);
                        bool ci = Json.Bool(so?["case_insensitive"], false);
                        var rx = kind == "prefix" ? new Regex("^" + Regex.Escape(value), ci ? RegexOptions.IgnoreCase : RegexOptions.None) : Values.Wildcard(value, ci);
                        return Leaf(c, field, (type, t) => rx.IsMatch(t)) ? boost : null;
                    }
                case "regexp":
                    {
                        Regex rx;
                        try
                        {
                            rx = new Regex("^(?:" + Json.Str(so != null ? so["value"] : spec) + ")$",
                                RegexOptions.Singleline | (Json.Bool(so?["case_insensitive"], false) ? RegexOptions.IgnoreCase : RegexOptions.None));
                        }
                        catch (ArgumentException e) { throw new EsError(400, "query_shard_exception", "failed to create query: " + e.Message); }
                        return Leaf(c, field, (type, t) => rx.IsMatch(t)) ? boost : null;
                    }
                case "fuzzy":
                    {
                        var value = Json.Str(so != null ? so["value"] : spec);
                        int edits = Values.Edits(Json.Str(so?["fuzziness"]) ?? "AUTO", value);
                        return Leaf(c, field, (type, t) => Values.Distance(t, value, edits) <= edits) ? boost : null;
                    }
                case "range": return Range(c, field, so) ? boost : null;
            }
            throw new EsError(400, "parsing_exception", $"unknown query [{kind}]");
        }

        static double? Bool(JsonObject b, Ctx c)
        {
            double score = 0;
            var must = Json.List(b["must"]);
            var filter = Json.List(b["filter"]);
            foreach (var m in must)
            {
                var s = Eval(m, c);
                if (s == null) return null;
                score += s.Value;
            }
            foreach (var f in filter)
                if (Eval(f, c) == null) return null;
            foreach (var n in Json.List(b["must_not"]))
                if (Eval(n, c.Quiet()) != null) return null;
            var should = Json.List(b["should"]);
            int matched = 0;
            foreach (var s in should)
            {
                var r = Eval(s, c);
                if (r == null) continue;
                matched++;
                score += r.Value;
            }
            int min = MinimumShould(b["minimum_should_match"], should.Count, must.Count + filter.Count == 0 ? 1 : 0);
            if (should.Count > 0 && matched < min) return null;
            return score * (Values.Number(b["boost"]) ?? 1);
        }

        static int MinimumShould(JsonNode spec, int count, int dflt)
        {
            var s = Json.Str(spec);
            if (string.IsNullOrEmpty(s)) return dflt;
            bool pct = s.EndsWith("%");
            var n = Values.Number(pct ? s.TrimEnd('%') : s) ?? 0;
            int v = pct ? (int)Math.Floor(count * Math.Abs(n) / 100) : (int)Math.Abs(n);
            return n < 0 ? count - v : v;
        }

        static double? Nested(JsonObject b, Ctx c)
        {
            var path = Json.Str(b["path"]);
            var f = Mapping.Resolve(c.Ix.Mappings, path, c.Nested);
            if (f == null || f.Type != "nested")
            {
                if (Json.Bool(b["ignore_unmapped"], false)) return null;
                throw new EsError(400, "query_shard_exception", $"failed to create query: [nested] nested object under path [{path}] is not of nested type", c.Ix.Name);
            }
            var hits = new List<InnerHit>();
            int offset = 0;
            foreach (var node in Json.At(c.Obj, f.Source))
            {
                if (node is JsonObject obj)
                {
                    var s = Eval(b["query"], c.Into(obj, path));
                    if (s != null) hits.Add(new InnerHit { Offset = offset, Source = obj, Score = s.Value, Path = path });
                }
                offset++;
            }
            if (hits.Count == 0) return null;
            if (b["inner_hits"] is JsonObject ih)
            {
                hits.ForEach(h => h.Options = ih);
                c.Inner[Json.Str(ih["name"]) ?? path] = hits.OrderByDescending(h => h.Score).ToList();
            }
            var scores = hits.Select(h => h.Score).ToList();
            double score = (Json.Str(b["score_mode"]) ?? "avg") switch
            {
                "max" => scores.Max(), "min" => scores.Min(), "sum" => scores.Sum(), "none" => 0, _ => scores.Average()
            };
            return score * (Values.Number(b["boost"]) ?? 1);
        }

        #region Fields and values

        public static Analyzer IndexAnalyzer(Index ix, Mapping.Field f) => ix.Analysis.Get(Json.Str(f.Own["analyzer"]) ?? "default");

        static Analyzer SearchAnalyzer(Index ix, Mapping.Field f, string given) =>
            ix.Analysis.Get(given ?? Json.Str(f.Own["search_analyzer"]) ?? Json.Str(f.Own["analyzer"])
                ?? (ix.Analysis.Defines("default_search") ? "default_search" : "default"));

        public static bool IsText(string type) => type is "text" or "match_only_text" or "search_as_you_type";

        /// <summary>The terms a stored value is found by: analysed tokens of text, the whole value of
        /// anything else (a keyword past ignore_above is not indexed).</summary>
        public static IEnumerable<string> Terms(Index ix, Mapping.Field f, JsonNode v)
        {
            var s = Json.Str(v);
            if (s == null) return Enumerable.Empty<string>();
            var type = f.Type;
            if (IsText(type)) return IndexAnalyzer(ix, f).Analyze(s).Select(t => t.Term);
            if (type == "keyword" && s.Length > Json.Int(f.Own["ignore_above"], int.MaxValue)) return Enumerable.Empty<string>();
            if (type == "object" || type == "nested") return Enumerable.Empty<string>();
            return new[] { s };
        }

        public static Mapping.Field Resolve(Ctx c, string field) => Mapping.Resolve(c.Ix.Mappings, field, c.Nested);

        public static List<JsonNode> ValuesOf(Ctx c, Mapping.Field f) => Json.At(c.Obj, f.Source);

        /// <summary>True when a term of the field passes the test; the test also marks the field
        /// for highlighting.</summary>
        static bool Leaf(Ctx c, string field, Func<string, string, bool> test)
        {
            if (field == "_id") return c.Nested == null && test("keyword", c.Doc.Id);
            if (field == "_index") return test("keyword", c.Ix.Name);
            var f = Resolve(c, field);
            if (f == null) return false;
            var type = f.Type;
            foreach (var v in ValuesOf(c, f))
                if (Terms(c.Ix, f, v).Any(t => test(type, t)))
                {
                    c.Hl.Add((field, t => test(type, t)));
                    return true;
                }
            return false;
        }

        static bool Exists(string field, Ctx c)
        {
            if (field == "_id" || field == "_index") return true;
            var f = Resolve(c, field);
            if (f == null) return false;
            if (f.Type == "object" || f.Type == "nested") return ValuesOf(c, f).Count > 0;
            return ValuesOf(c, f).Any(v => f.Type != "keyword" || (Json.Str(v) ?? "").Length <= Json.Int(f.Own["ignore_above"], int.MaxValue));
        }

        static bool Range(Ctx c, string field, JsonObject spec)
        {
            var f = Resolve(c, field);
            if (f == null) return false;
            var type = f.Type;
            string gt = Json.Str(spec["gt"]), gte = Json.Str(spec["gte"]), lt = Json.Str(spec["lt"]), lte = Json.Str(spec["lte"]);
            if (spec["from"] != null) { if (Json.Bool(spec["include_lower"], true)) gte = Json.Str(spec["from"]); else gt = Json.Str(spec["from"]); }
            if (spec["to"] != null) { if (Json.Bool(spec["include_upper"], true)) lte = Json.Str(spec["to"]); else lt = Json.Str(spec["to"]); }
            bool In(string t) =>
                (gt == null || Values.Compare(type, t, gt, true) > 0) && (gte == null || Values.Compare(type, t, gte, false) >= 0)
                && (lt == null || Values.Compare(type, t, lt, false) < 0) && (lte == null || Values.Compare(type, t, lte, true) <= 0);
            return Leaf(c, field, (ty, t) => In(t));
        }

        /// <summary>Field names with wildcards (and ^boosts) as the fields they name.</summary>
        static List<(string Field, double Boost)> Fields(Ctx c, IEnumerable<string> names)
        {
            var list = names.Where(n => !string.IsNullOrEmpty(n)).ToList();
            if (list.Count == 0) list.Add(Json.Str(c.Ix.Settings.GetValueOrDefault("index.query.default_field")) ?? "*");
            var result = new List<(string, double)>();
            foreach (var name in list)
            {
                var parts = name.Split('^');
                double boost = parts.Length > 1 ? Values.Number(parts[1]) ?? 1 : 1;
                if (!parts[0].Contains('*')) { result.Add((parts[0], boost)); continue; }
                var rx = Values.Wildcard(parts[0], false);
                foreach (var leaf in Mapping.LeafFields(c.Ix.Mappings, c.Nested))
                    if (rx.IsMatch(leaf) && Resolve(c, leaf) is Mapping.Field lf && (IsText(lf.Type) || lf.Type == "keyword"))
                        result.Add((leaf, boost));
            }
            return result;
        }

        #endregion

        #region Full text

        static double? MultiMatch(JsonObject b, Ctx c)
        {
            var query = Json.Str(b["query"]);
            var type = Json.Str(b["type"]) ?? "best_fields";
            var mode = type == "phrase" ? "phrase" : type == "phrase_prefix" ? "phrase_prefix" : "match";
            var scores = new List<double>();
            foreach (var (field, boost) in Fields(c, Json.List(b["fields"]).Select(Json.Str)))
            {
                var s = Match(c, field, query, b, mode);
                if (s != null) scores.Add(s.Value * boost);
            }
            if (scores.Count == 0) return null;
            double tie = Values.Number(b["tie_breaker"]) ?? 0;
            var score = type == "most_fields" ? scores.Sum() : scores.Max() + tie * (scores.Sum() - scores.Max());
            return score * (Values.Number(b["boost"]) ?? 1);
        }

        /// <summary>match ("match"), match_phrase ("phrase") and match_phrase_prefix on one field.</summary>
        static double? Match(Ctx c, string field, string query, JsonObject opts, string mode)
        {
            if (query == null) return null;
            var f = Resolve(c, field);
            if (f == null) return null;
            var type = f.Type;
            var values = ValuesOf(c, f);
            if (!IsText(type))
            {
                if (type == "object" || type == "nested") return null;
                foreach (var v in values)
                    if (Terms(c.Ix, f, v).Any(t => Values.Equal(type, t, query)))
                    {
                        c.Hl.Add((field, t => Values.Equal(type, t, query)));
                        return 1;
                    }
                return null;
            }
            var q = SearchAnalyzer(c.Ix, f, Json.Str(opts?["analyzer"])).Analyze(query);
            if (q.Count == 0) return Json.Str(opts?["zero_terms_query"]) == "all" ? 1 : null;
            var analyzer = IndexAnalyzer(c.Ix, f);
            if (mode == "match")
            {
                var terms = q.Select(t => t.Term).Distinct().ToList();
                var fuzz = Json.Str(opts?["fuzziness"]);
                bool Hit(string qt, string dt) => qt == dt || (fuzz != null && Values.Distance(qt, dt, Values.Edits(fuzz, qt)) <= Values.Edits(fuzz, qt));
                var docTerms = new HashSet<string>(values.SelectMany(v => analyzer.Analyze(Json.Str(v) ?? "")).Select(t => t.Term));
                var found = terms.Where(qt => docTerms.Any(dt => Hit(qt, dt))).ToList();
                int need = (Json.Str(opts?["operator"]) ?? "or").ToLowerInvariant() == "and" ? terms.Count
                    : Math.Max(1, MinimumShould(opts?["minimum_should_match"], terms.Count, 1));
                if (found.Count < need) return null;
                c.Hl.Add((field, dt => found.Any(qt => Hit(qt, dt))));
                return found.Count / (double)terms.Count;
            }
            int slop = Json.Int(opts?["slop"], 0);
            bool prefix = mode == "phrase_prefix";
            foreach (var v in values)
                if (Phrase(q, analyzer.Analyze(Json.Str(v) ?? ""), slop, prefix))
                {
                    var words = q.Select(t => t.Term).ToList();
                    c.Hl.Add((field, dt => words.Contains(dt) || (prefix && dt.StartsWith(words[^1]))));
                    return 1;
                }
            return null;
        }

        /// <summary>The query tokens in order, each within the slop of where the phrase puts it.</summary>
        static bool Phrase(List<Token> q, List<Token> d, int slop, bool prefixLast)
        {
            List<int> Where(int i) => d.Where(t => t.Term == q[i].Term || (prefixLast && i == q.Count - 1 && t.Term.StartsWith(q[i].Term)))
                .Select(t => t.Pos).ToList();
            foreach (var p0 in Where(0))
            {
                int total = 0;
                bool ok = true;
                for (int i = 1; i < q.Count && ok; i++)
                {
                    int expected = p0 + q[i].Pos - q[0].Pos;
                    var at = Where(i);
                    if (at.Count == 0) ok = false;
                    else total += at.Min(p => Math.Abs(p - expected));
                }
                if (ok && total <= slop) return true;
            }
            return false;
        }

        #endregion
    }

    /// <summary>Turns the Lucene syntax of query_string (and the simpler one of
    /// simple_query_string) into the query DSL: terms, "phrases"~slop, field:value, wildcards,
    /// term~fuzziness, /regexp/, [a TO b] and &gt;x ranges, AND OR NOT &amp;&amp; || ! + -, and
    /// parentheses.</summary>
    sealed class QueryStringParser
    {
        readonly string text;
        readonly JsonObject opts;
        readonly bool simple;
        readonly bool andDefault;
        int at;

        public QueryStringParser(JsonObject opts, bool simple)
        {
            this.opts = opts;
            this.simple = simple;
            text = Json.Str(opts["query"]) ?? "";
            andDefault = (Json.Str(opts["default_operator"]) ?? "or").ToLowerInvariant() == "and";
        }

        public JsonNode Parse() => Group(Fields(), false);

        JsonArray Fields()
        {
            var list = Json.List(opts["fields"]).Select(Json.Str).ToList();
            if (list.Count == 0 && Json.Str(opts["default_field"]) is string df) list.Add(df);
            return new JsonArray(list.Select(x => (JsonNode)x).ToArray());
        }

        void Skip() { while (at < text.Length && char.IsWhiteSpace(text[at])) at++; }

        bool Word(string w)
        {
            Skip();
            if (string.CompareOrdinal(text, at, w, 0, w.Length) != 0) return false;
            int end = at + w.Length;
            if (char.IsLetter(w[0]) && end < text.Length && !char.IsWhiteSpace(text[end]) && text[end] != '(') return false;
            at = end;
            return true;
        }

        JsonNode Group(JsonArray fields, bool inParens)
        {
            var clauses = new List<(string Occur, JsonNode Query)>();
            string conj = null;
            while (true)
            {
                Skip();
                if (at >= text.Length || (inParens && text[at] == ')')) break;
                if (Word("AND") || Word("&&") || (simple && Word("+") && clauses.Count > 0)) { conj = "and"; continue; }
                if (Word("OR") || Word("||") || (simple && Word("|"))) { conj = "or"; continue; }
                string occur = null;
                if (Word("NOT") || Word("!") || Word("-")) occur = "must_not";
                else if (Word("+")) occur = "must";
                var q = Clause(fields);
                if (q == null) continue;
                if (conj == "and" && clauses.Count > 0 && clauses[^1].Occur == "should") clauses[^1] = ("must", clauses[^1].Query);
                if (conj == "or" && clauses.Count > 0 && clauses[^1].Occur == "must") clauses[^1] = ("should", clauses[^1].Query);
                clauses.Add((occur ?? (conj == "and" || (conj == null && andDefault) ? "must" : "should"), q));
                conj = null;
            }
            if (clauses.Count == 1 && clauses[0].Occur != "must_not") return clauses[0].Query;
            var b = new JsonObject();
            foreach (var g in clauses.GroupBy(x => x.Occur))
                b[g.Key] = new JsonArray(g.Select(x => x.Query).ToArray());
            return new JsonObject { ["bool"] = b };
        }

        JsonNode Clause(JsonArray fields)
        {
            Skip();
            if (at >= text.Length) return null;
            if (text[at] == '(')
            {
                at++;
                var g = Group(fields, true);
                Skip();
                if (at < text.Length && text[at] == ')') at++;
                Suffix();
                return g;
            }
            if (!simple)
            {
                var m = Regex.Match(text.Substring(at), @"^([\p{L}\p{N}_.*@-]+):");
                if (m.Success)
                {
                    at += m.Length;
                    return Clause(new JsonArray(m.Groups[1].Value));
                }
            }
            if (text[at] == '"')
            {
                int end = at + 1;
                var sb = new StringBuilder();
                while (end < text.Length && text[end] != '"') { if (text[end] == '\\' && end + 1 < text.Length) end++; sb.Append(text[end++]); }
                at = Math.Min(text.Length, end + 1);
                var (slop, _) = Suffix();
                return MultiMatch(fields, sb.ToString(), "phrase", slop ?? Json.Int(opts["phrase_slop"], 0), null);
            }
            if (!simple && (text[at] == '[' || text[at] == '{'))
            {
                var m = Regex.Match(text.Substring(at), @"^([\[{])\s*(\S+)\s+TO\s+(\S+?)\s*([\]}])");
                if (m.Success)
                {
                    at += m.Length;
                    var spec = new JsonObject();
                    if (m.Groups[2].Value != "*") spec[m.Groups[1].Value == "[" ? "gte" : "gt"] = m.Groups[2].Value;
                    if (m.Groups[3].Value != "*") spec[m.Groups[4].Value == "]" ? "lte" : "lt"] = m.Groups[3].Value;
                    return PerField(fields, "range", spec);
                }
            }
            if (!simple && (text[at] == '>' || text[at] == '<'))
            {
                var m = Regex.Match(text.Substring(at), @"^([<>]=?)(\S+)");
                at += m.Length;
                var op = m.Groups[1].Value switch { ">" => "gt", ">=" => "gte", "<" => "lt", _ => "lte" };
                return PerField(fields, "range", new JsonObject { [op] = m.Groups[2].Value });
            }
            if (!simple && text[at] == '/')
            {
                int end = text.IndexOf('/', at + 1);
                if (end < 0) end = text.Length;
                var rx = text.Substring(at + 1, end - at - 1);
                at = Math.Min(text.Length, end + 1);
                return PerField(fields, "regexp", new JsonObject { ["value"] = rx });
            }
            var term = new StringBuilder();
            bool wild = false;
            while (at < text.Length && !char.IsWhiteSpace(text[at]) && "()\"~^".IndexOf(text[at]) < 0 && !(simple && text[at] == '|'))
            {
                if (text[at] == '\\' && at + 1 < text.Length) { term.Append(text[at + 1]); at += 2; continue; }
                if (text[at] == '*' || text[at] == '?') wild = true;
                term.Append(text[at++]);
            }
            var (fuzzy, _) = Suffix();
            var t = term.ToString();
            if (t.Length == 0) { at++; return null; }
            if (wild)
                return PerField(fields, "wildcard", new JsonObject { ["value"] = t, ["case_insensitive"] = true });
            return MultiMatch(fields, t, "best_fields", null, fuzzy != null ? fuzzy.ToString() : Json.Str(opts["fuzziness"]));
        }

        /// <summary>Reads ~n and ^boost after a clause; returns n (~ alone: 2).</summary>
        (int?, double?) Suffix()
        {
            int? tilde = null;
            double? boost = null;
            while (at < text.Length && (text[at] == '~' || text[at] == '^'))
            {
                var kind = text[at++];
                var m = Regex.Match(text.Substring(at), @"^\d+(\.\d+)?");
                at += m.Length;
                if (kind == '~') tilde = m.Success ? (int)double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture) : 2;
                else boost = m.Success ? double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture) : 1;
            }
            return (tilde, boost);
        }

        JsonNode MultiMatch(JsonArray fields, string query, string type, int? slop, string fuzziness)
        {
            var mm = new JsonObject { ["query"] = query, ["fields"] = fields.DeepClone(), ["type"] = type, ["lenient"] = true };
            if (slop != null) mm["slop"] = slop.Value;
            if (fuzziness != null && type != "phrase") mm["fuzziness"] = fuzziness;
            return new JsonObject { ["multi_match"] = mm };
        }

        static JsonNode PerField(JsonArray fields, string kind, JsonObject spec) =>
            new JsonObject { ["_fields"] = new JsonObject { ["fields"] = fields.DeepClone(), ["kind"] = kind, ["spec"] = spec } };
    }
}
