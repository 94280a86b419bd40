// Stand-in for an Elasticsearch 7 server: text analysis. Analyzers are built from an index's
// "analysis" settings out of char filters, a tokenizer and token filters, or taken from the
// built-in ones by name. Filters the stand-in does not know pass tokens on unchanged; stemming is a
// light English one for every language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SearchServer
{
    public sealed class Token
    {
        public string Term;
        public int Pos;
        /// <summary>Offsets in the text after char filters.</summary>
        public int Start, End;
    }

    public sealed class Analyzer
    {
        public readonly List<Func<string, string>> CharFilters = new List<Func<string, string>>();
        public Func<string, List<Token>> Tokenizer;
        public readonly List<Func<List<Token>, List<Token>>> Filters = new List<Func<List<Token>, List<Token>>>();

        public string Prepare(string text) => CharFilters.Aggregate(text ?? "", (t, f) => f(t));

        /// <summary>Tokens of text that has been through Prepare.</summary>
        public List<Token> Tokens(string prepared) => Filters.Aggregate(Tokenizer(prepared), (t, f) => f(t));

        public List<Token> Analyze(string text) => Tokens(Prepare(text));
    }

    public sealed class Analysis
    {
        readonly JsonObject cfg;
        readonly Dictionary<string, Analyzer> cache = new Dictionary<string, Analyzer>();

        static readonly string[] English = { "a", "an", "and", "are", "as", "at", "be", "but", "by", "for", "if", "in", "into", "is", "it",
            "no", "not", "of", "on", "or", "such", "that", "the", "their", "then", "there", "these", "they", "this", "to", "was", "will", "with" };
        static readonly string[] FrenchArticles = { "l", "m", "t", "qu", "n", "s", "j", "d", "c", "jusqu", "quoiqu", "lorsqu", "puisqu" };
        static readonly string[] Tokenizers = { "standard", "classic", "uax_url_email", "whitespace", "keyword", "letter", "lowercase",
            "pattern", "ngram", "edge_ngram", "path_hierarchy", "thai", "icu_tokenizer" };
        static readonly string[] Languages = { "arabic", "armenian", "basque", "bengali", "brazilian", "bulgarian", "catalan", "cjk", "czech",
            "danish", "dutch", "english", "estonian", "finnish", "french", "galician", "german", "greek", "hindi", "hungarian", "indonesian",
            "irish", "italian", "latvian", "lithuanian", "norwegian", "persian", "portuguese", "romanian", "russian", "sorani", "spanish",
            "swedish", "turkish", "thai" };

        public Analysis(JsonObject cfg) => this.cfg = cfg ?? new JsonObject();

        public bool Defines(string name) => cfg["analyzer"]?[name] != null;

        public bool Known(string name) => Defines(name) || name is "standard" or "simple" or "whitespace" or "keyword" or "stop" or "pattern"
            or "fingerprint" || Languages.Contains(name);

        /// <summary>The analyzer of that name; the index's "default" one when defined, else
        /// standard, for "default".</summary>
        public Analyzer Get(string name)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(name, out var a)) cache[name] = a = Build(name);
                return a;
            }
        }

        /// <summary>Builds every analyzer the settings define, so that a bad one is refused when the
        /// index is made.</summary>
        public void Validate()
        {
            foreach (var kv in cfg["analyzer"] as JsonObject ?? new JsonObject()) Get(kv.Key);
        }

        Analyzer Build(string name)
        {
            if (cfg["analyzer"]?[name] is JsonObject def)
            {
                var type = Json.Str(def["type"]) ?? "custom";
                if (type != "custom") return BuiltIn(type, def);
                var a = new Analyzer { Tokenizer = Tokenizer(Json.Str(def["tokenizer"]) ?? throw Bad($"analyzer [{name}] must specify a tokenizer")) };
                foreach (var cf in Json.List(def["char_filter"])) a.CharFilters.Add(CharFilter(Json.Str(cf)));
                foreach (var f in Json.List(def["filter"])) a.Filters.Add(Filter(Json.Str(f)));
                return a;
            }
            if (name is "default" or "default_search") return Defines("default") && name == "default_search" ? Get("default") : BuiltIn("standard", null);
            if (!Known(name)) throw Bad($"failed to find analyzer [{name}]");
            return BuiltIn(name, null);
        }

        static EsError Bad(string reason) => new EsError(400, "illegal_argument_exception", reason);

        Analyzer BuiltIn(string type, JsonObject def)
        {
            var a = new Analyzer();
            switch (type)
            {
                case "keyword": a.Tokenizer = Tokenizer("keyword"); break;
                case "whitespace": a.Tokenizer = Tokenizer("whitespace"); break;
                case "simple": a.Tokenizer = Tokenizer("lowercase"); break;
                case "stop":
                    a.Tokenizer = Tokenizer("lowercase");
                    a.Filters.Add(Stop(def?["stopwords"] ?? "_english_", false));
                    break;
                case "pattern":
                    a.Tokenizer = PatternTokenizer(Json.Str(def?["pattern"]) ?? @"\W+");
                    a.Filters.Add(Map(t => t.ToLowerInvariant()));
                    break;
                case "standard":
                case "fingerprint":
                    a.Tokenizer = Tokenizer("standard");
                    a.Filters.Add(Map(t => t.ToLowerInvariant()));
                    if (def?["stopwords"] != null) a.Filters.Add(Stop(def["stopwords"], false));
                    break;
                default:
                    if (!Languages.Contains(type)) throw Bad($"Unknown analyzer type [{type}]");
                    a.Tokenizer = Tokenizer("standard");
                    a.Filters.Add(Map(t => t.ToLowerInvariant()));
                    a.Filters.Add(Stop(def?["stopwords"] ?? $"_{type}_", false));
                    a.Filters.Add(Map(t => Stem(t, type)));
                    break;
            }
            return a;
        }

        #region Tokenizers

        static readonly Regex Word = new Regex(@"[\p{L}\p{M}\p{N}_]+(?:['’.:][\p{L}\p{M}\p{N}_]+)*", RegexOptions.Compiled);
        static readonly Regex UrlEmail = new Regex(@"https?://[^\s<>""]+|[\p{L}\p{N}._%+-]+@[\p{L}\p{N}-]+(?:\.[\p{L}\p{N}-]+)+|[\p{L}\p{M}\p{N}_]+(?:['’.:][\p{L}\p{M}\p{N}_]+)*", RegexOptions.Compiled);

        Func<string, List<Token>> Tokenizer(string name)
        {
            var def = cfg["tokenizer"]?[name] as JsonObject;
            var type = def != null ? Json.Str(def["type"]) : name;
            int max = Json.Int(def?["max_token_length"], 255);
            switch (type)
            {
                case "standard":
                case "classic":
                case "thai":
                case "icu_tokenizer":
                    return t => Split(Word, t, max);
                case "uax_url_email": return t => Split(UrlEmail, t, max);
                case "whitespace": return t => Split(new Regex(@"\S+"), t, max);
                case "letter": return t => Split(new Regex(@"\p{L}+"), t, max);
                case "lowercase": return t => Split(new Regex(@"\p{L}+"), t, max).Select(x => { x.Term = x.Term.ToLowerInvariant(); return x; }).ToList();
                case "keyword": return t => new List<Token> { new Token { Term = t, Pos = 0, Start = 0, End = t.Length } };
                case "pattern": return PatternTokenizer(Json.Str(def?["pattern"]) ?? @"\W+");
                case "path_hierarchy":
                    {
                        var sep = Json.Str(def?["delimiter"]) ?? "/";
                        return t =>
                        {
                            var list = new List<Token>();
                            for (int i = 0; i <= t.Length; i++)
                                if ((i == t.Length || t.Substring(i).StartsWith(sep)) && i > 0)
                                    list.Add(new Token { Term = t.Substring(0, i), Pos = list.Count, Start = 0, End = i });
                            return list;
                        };
                    }
                case "ngram":
                case "edge_ngram":
                    {
                        int min = Json.Int(def?["min_gram"], 1), maxg = Json.Int(def?["max_gram"], 2);
                        var chars = Json.List(def?["token_chars"]).Select(Json.Str).ToList();
                        var rx = chars.Count == 0 ? new Regex(@"[\s\S]+") : new Regex("[" + string.Concat(chars.Select(c => c switch
                        {
                            "letter" => @"\p{L}", "digit" => @"\p{N}", "whitespace" => @"\s", "punctuation" => @"\p{P}", "symbol" => @"\p{S}", _ => ""
                        })) + "]+");
                        return t =>
                        {
                            var list = new List<Token>();
                            foreach (var w in Split(rx, t, int.MaxValue))
                                for (int s = 0; s < (type == "edge_ngram" ? 1 : w.Term.Length); s++)
                                    for (int len = min; len <= maxg && s + len <= w.Term.Length; len++)
                                        list.Add(new Token { Term = w.Term.Substring(s, len), Pos = list.Count, Start = w.Start + s, End = w.Start + s + len });
                            return list;
                        };
                    }
                default:
                    throw Bad($"failed to find tokenizer under name [{name}]");
            }
        }

        static Func<string, List<Token>> PatternTokenizer(string pattern)
        {
            var rx = new Regex(pattern);
            return t =>
            {
                var list = new List<Token>();
                int at = 0;
                foreach (Match m in rx.Matches(t).Append(null))
                {
                    int end = m == null ? t.Length : m.Index;
                    if (end > at) list.Add(new Token { Term = t.Substring(at, end - at), Pos = list.Count, Start = at, End = end });
                    if (m != null) at = m.Index + m.Length;
                }
                return list;
            };
        }

        static List<Token> Split(Regex rx, string text, int max)
        {
            var list = new List<Token>();
            foreach (Match m in rx.Matches(text))
                for (int i = 0; i < m.Length; i += max)
                {
                    int len = Math.Min(max, m.Length - i);
                    list.Add(new Token { Term = m.Value.Substring(i, len), Pos = list.Count, Start = m.Index + i, End = m.Index + i + len });
                }
            return list;
        }

        #endregion

        #region Token filters

        static Func<List<Token>, List<Token>> Map(Func<string, string> f) => ts => ts.Select(t => new Token { Term = f(t.Term), Pos = t.Pos, Start = t.Start, End = t.End }).ToList();

        Func<List<Token>, List<Token>> Filter(string name)
        {
            var def = cfg["filter"]?[name] as JsonObject;
            var type = def != null ? Json.Str(def["type"]) : name;
            switch (type)
            {
                case "lowercase": return Map(t => t.ToLowerInvariant());
                case "uppercase": return Map(t => t.ToUpperInvariant());
                case "trim": return Map(t => t.Trim());
                case "asciifolding": return Map(Fold);
                case "decimal_digit": return Map(t => string.Concat(t.Select(c => char.IsDigit(c) ? (char)('0' + (int)char.GetNumericValue(c)) : c)));
                case "cjk_width": return Map(t => t.Normalize(NormalizationForm.FormKC));
                case "apostrophe": return Map(t => { int i = t.IndexOfAny(new[] { '\'', '’' }); return i < 0 ? t : t.Substring(0, i); });
                case "stop": return Stop(def?["stopwords"] ?? "_english_", Json.Bool(def?["ignore_case"], false));
                case "stemmer":
                case "snowball":
                    return Map(t => Stem(t, Json.Str(def?["language"]) ?? Json.Str(def?["name"]) ?? "english"));
                case "porter_stem":
                case "kstem":
                    return Map(t => Stem(t, "english"));
                case "stemmer_override":
                    {
                        var rules = Json.List(def?["rules"]).Select(Json.Str).Select(r => r.Split("=>"))
                            .Where(p => p.Length == 2).SelectMany(p => p[0].Split(',').Select(k => (k.Trim(), p[1].Trim())))
                            .GroupBy(p => p.Item1).ToDictionary(g => g.Key, g => g.First().Item2);
                        return Map(t => rules.TryGetValue(t, out var r) ? r : t);
                    }
                case "elision":
                    {
                        var articles = def?["articles"] != null ? Json.List(def["articles"]).Select(Json.Str).ToArray() : FrenchArticles;
                        bool ci = Json.Bool(def?["articles_case"], false);
                        return Map(t =>
                        {
                            int i = t.IndexOfAny(new[] { '\'', '’' });
                            return i > 0 && articles.Any(a => string.Equals(a, t.Substring(0, i), ci ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) ? t.Substring(i + 1) : t;
                        });
                    }
                case "truncate": { int len = Json.Int(def?["length"], 10); return Map(t => t.Length > len ? t.Substring(0, len) : t); }
                case "length":
                    {
                        int min = Json.Int(def?["min"], 0), max = Json.Int(def?["max"], int.MaxValue);
                        return ts => ts.Where(t => t.Term.Length >= min && t.Term.Length <= max).ToList();
                    }
                case "unique": return ts => ts.GroupBy(t => t.Term).Select(g => g.First()).ToList();
                case "edge_ngram":
                case "edgeNGram":
                case "ngram":
                case "nGram":
                    {
                        int min = Json.Int(def?["min_gram"], 1), max = Json.Int(def?["max_gram"], 2);
                        bool keep = Json.Bool(def?["preserve_original"], false), edge = type.StartsWith("edge");
                        return ts => ts.SelectMany(t =>
                        {
                            var grams = new List<Token>();
                            for (int s = 0; s < (edge ? 1 : t.Term.Length); s++)
                                for (int len = min; len <= max && s + len <= t.Term.Length; len++)
                                    grams.Add(new Token { Term = t.Term.Substring(s, len), Pos = t.Pos, Start = t.Start, End = t.End });
                            if (keep && !grams.Any(g => g.Term == t.Term)) grams.Add(t);
                            return grams;
                        }).ToList();
                    }
                default:
                    // Normalisers, shingles, synonyms and the like: tokens pass unchanged.
                    return ts => ts;
            }
        }

        Func<List<Token>, List<Token>> Stop(JsonNode words, bool ignoreCase)
        {
            var list = Json.List(words).Select(Json.Str).ToList();
            var set = new HashSet<string>(list.Count == 1 && list[0].StartsWith("_") ? (list[0] == "_english_" ? English : Array.Empty<string>()) : list,
                ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            return ts => ts.Where(t => !set.Contains(t.Term)).ToList();
        }

        static string Fold(string t)
        {
            var sb = new StringBuilder();
            foreach (var c in t.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>A light English stemmer (plurals, -ing, -ed, -ly, final e); other languages
        /// are left as they are.</summary>
        public static string Stem(string w, string language)
        {
            if (!(language ?? "").Contains("english") && language != "porter" && language != "porter2") return w;
            if (w.Length <= 3 || !w.All(char.IsLetter)) return w;
            if (w.EndsWith("'s")) w = w.Substring(0, w.Length - 2);
            if (w.EndsWith("ies") && w.Length > 4) w = w.Substring(0, w.Length - 3) + "y";
            else if (w.EndsWith("sses")) w = w.Substring(0, w.Length - 2);
            else if (w.EndsWith("s") && !w.EndsWith("ss") && !w.EndsWith("us") && !w.EndsWith("is")) w = w.Substring(0, w.Length - 1);
            foreach (var suffix in new[] { "ing", "ed", "ly" })
                if (w.EndsWith(suffix) && w.Length - suffix.Length >= 3 && w.Substring(0, w.Length - suffix.Length).Any(c => "aeiouy".Contains(c)))
                {
                    w = w.Substring(0, w.Length - suffix.Length);
                    if (w.Length > 2 && w[^1] == w[^2] && !"lsz".Contains(w[^1])) w = w.Substring(0, w.Length - 1);
                    break;
                }
            if (w.EndsWith("e") && w.Length > 4) w = w.Substring(0, w.Length - 1);
            return w;
        }

        #endregion

        #region Char filters

        Func<string, string> CharFilter(string name)
        {
            var def = cfg["char_filter"]?[name] as JsonObject;
            var type = def != null ? Json.Str(def["type"]) : name;
            switch (type)
            {
                case "html_strip": return StripHtml;
                case "pattern_replace":
                    {
                        var rx = new Regex(Json.Str(def?["pattern"]) ?? "");
                        var rep = (Json.Str(def?["replacement"]) ?? "");
                        return t => rx.Replace(t, rep);
                    }
                case "mapping":
                    {
                        var pairs = Json.List(def?["mappings"]).Select(Json.Str).Select(m => m.Split("=>"))
                            .Where(p => p.Length == 2).Select(p => (Unescape(p[0].Trim()), Unescape(p[1].Trim()))).ToList();
                        return t => pairs.Aggregate(t, (s, p) => p.Item1.Length == 0 ? s : s.Replace(p.Item1, p.Item2));
                    }
                default:
                    throw Bad($"failed to find char_filter under name [{name}]");
            }
        }

        static string Unescape(string s) => Regex.Replace(s, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());

        public static string StripHtml(string t)
        {
            t = Regex.Replace(t, @"<!--.*?-->|<(script|style)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"<(br|p|div|li|tr|h\d)\b[^>]*>|</(p|div|li|tr|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(t);
        }

        #endregion
    }
}
