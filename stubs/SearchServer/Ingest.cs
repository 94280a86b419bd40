// Stand-in for an Elasticsearch 7 server: ingest pipelines run on documents as they are indexed.
// Processors: foreach, attachment, set, remove, rename, lowercase, uppercase, trim. The
// attachment processor reads the base64 data and takes the text out of plain text, HTML, XML,
// RTF, mail (headers dropped), Office Open XML (docx, xlsx, pptx) and simple PDF files; other
// files get their content type only.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SearchServer
{
    public static class Ingest
    {
        static readonly string[] Known = { "foreach", "attachment", "set", "remove", "rename", "lowercase", "uppercase", "trim" };

        /// <summary>Refuses a pipeline holding a processor the stand-in cannot run.</summary>
        public static void Validate(JsonObject pipeline)
        {
            foreach (var p in Json.List(pipeline["processors"]).OfType<JsonObject>().SelectMany(Nested))
                if (!Known.Contains(p.Key))
                    throw new EsError(400, "parse_exception", $"No processor type exists with name [{p.Key}]");
        }

        static IEnumerable<KeyValuePair<string, JsonNode>> Nested(JsonObject p)
        {
            foreach (var kv in p)
            {
                yield return kv;
                if (kv.Key == "foreach" && kv.Value?["processor"] is JsonObject inner)
                    foreach (var x in Nested(inner)) yield return x;
            }
        }

        public static JsonObject Run(JsonObject pipeline, JsonObject source)
        {
            var doc = (JsonObject)source.DeepClone();
            foreach (var p in Json.List(pipeline["processors"]).OfType<JsonObject>())
                Processor(p, doc, null);
            return doc;
        }

        /// <summary>Runs one processor; value holds "_ingest._value" inside foreach.</summary>
        static void Processor(JsonObject p, JsonObject doc, JsonNode[] value)
        {
            var (kind, node) = p.First();
            var cfg = node.AsObject();
            try
            {
                if (cfg["if"] != null)
                    throw new EsError(400, "illegal_argument_exception", "conditions (if) are not run by the stand-in search server");
                Apply(kind, cfg, doc, value);
            }
            catch (Exception) when (Json.Bool(cfg["ignore_failure"], false)) { }
        }

        static void Apply(string kind, JsonObject cfg, JsonObject doc, JsonNode[] value)
        {
            var field = Json.Str(cfg["field"]);
            bool ignoreMissing = Json.Bool(cfg["ignore_missing"], false);
            JsonNode Get(string path) => Find(doc, value, path, false, out var parent, out var key) ? parent is JsonNode[] v ? v[0] : ((JsonObject)parent)[key] : null;
            void Missing(string path)
            {
                if (!ignoreMissing) throw new EsError(400, "illegal_argument_exception", $"field [{path}] not present as part of path [{path}]");
            }
            switch (kind)
            {
                case "foreach":
                    {
                        var target = Get(field);
                        if (target == null) { Missing(field); return; }
                        if (target is JsonArray arr)
                            for (int i = 0; i < arr.Count; i++)
                            {
                                var slot = new[] { arr[i] };
                                Processor(cfg["processor"].AsObject(), doc, slot);
                                if (!ReferenceEquals(slot[0], arr[i])) arr[i] = slot[0]?.DeepClone();
                            }
                        else if (target is JsonObject obj)
                            foreach (var k in obj.Select(x => x.Key).ToList())
                            {
                                var slot = new[] { obj[k] };
                                Processor(cfg["processor"].AsObject(), doc, slot);
                                if (!ReferenceEquals(slot[0], obj[k])) obj[k] = slot[0]?.DeepClone();
                            }
                        else throw new EsError(400, "illegal_argument_exception", $"field [{field}] of type [{target.GetValueKind()}] cannot be cast to a list or map");
                        return;
                    }
                case "attachment":
                    {
                        var data = Json.Str(Get(field));
                        if (data == null) { Missing(field); return; }
                        var target = Json.Str(cfg["target_field"]) ?? "attachment";
                        int limit = Json.Int(cfg["indexed_chars"], 100000);
                        if (Json.Str(cfg["indexed_chars_field"]) is string lf && Values.Number(Get(lf)) is double n) limit = (int)n;
                        var name = Json.Str(cfg["resource_name"]) is string rn ? Json.Str(Get(rn)) : null;
                        var result = Extract(Convert.FromBase64String(data), name, limit);
                        var wanted = Json.List(cfg["properties"]).Select(Json.Str).ToList();
                        if (wanted.Count > 0)
                            foreach (var k in result.Select(x => x.Key).Where(k => !wanted.Contains(k)).ToList()) result.Remove(k);
                        Set(doc, value, target, result);
                        if (Json.Bool(cfg["remove_binary"], false)) Remove(doc, value, field);
                        return;
                    }
                case "set":
                    {
                        if (!Json.Bool(cfg["override"], true) && Get(field) != null) return;
                        var v = cfg["value"] is JsonValue jv && Json.Str(jv) is string s && cfg["value"].GetValueKind() == System.Text.Json.JsonValueKind.String
                            ? JsonValue.Create(Regex.Replace(s, @"\{\{\{?\s*([^}\s]+)\s*\}?\}\}", m => Json.Str(Get(m.Groups[1].Value)) ?? ""))
                            : cfg["value"]?.DeepClone();
                        if (Json.Bool(cfg["ignore_empty_value"], false) && string.IsNullOrEmpty(Json.Str(v))) return;
                        Set(doc, value, field, v);
                        return;
                    }
                case "remove":
                    foreach (var f in Json.List(cfg["field"]).Select(Json.Str))
                        if (!Remove(doc, value, f)) Missing(f);
                    return;
                case "rename":
                    {
                        var v = Get(field);
                        if (v == null) { Missing(field); return; }
                        Remove(doc, value, field);
                        Set(doc, value, Json.Str(cfg["target_field"]), v.DeepClone());
                        return;
                    }
                default:
                    {
                        var s = Json.Str(Get(field));
                        if (s == null) { Missing(field); return; }
                        Set(doc, value, Json.Str(cfg["target_field"]) ?? field,
                            kind == "lowercase" ? s.ToLowerInvariant() : kind == "uppercase" ? s.ToUpperInvariant() : s.Trim());
                        return;
                    }
            }
        }

        /// <summary>Walks a processor path: "_ingest._value..." inside the foreach element,
        /// "_source..." or a plain path in the document.</summary>
        static bool Find(JsonObject doc, JsonNode[] value, string path, bool create, out object parent, out string key)
        {
            parent = null; key = null;
            var segs = path.Split('.').ToList();
            JsonNode cur = doc;
            if (segs.Count >= 2 && segs[0] == "_ingest" && segs[1] == "_value")
            {
                if (value == null) return false;
                segs.RemoveRange(0, 2);
                if (segs.Count == 0) { parent = value; return true; }
                cur = value[0];
            }
            else if (segs[0] == "_source") segs.RemoveAt(0);
            for (int i = 0; i < segs.Count - 1; i++)
            {
                if (cur is not JsonObject o) return false;
                if (o[segs[i]] == null)
                {
                    if (!create) return false;
                    o[segs[i]] = new JsonObject();
                }
                cur = o[segs[i]];
            }
            if (cur is not JsonObject last || (!create && !last.ContainsKey(segs[^1]))) return false;
            parent = last;
            key = segs[^1];
            return true;
        }

        static void Set(JsonObject doc, JsonNode[] value, string path, JsonNode v)
        {
            if (!Find(doc, value, path, true, out var parent, out var key))
                throw new EsError(400, "illegal_argument_exception", $"cannot set [{path}]");
            if (parent is JsonNode[] slot) slot[0] = v;
            else ((JsonObject)parent)[key] = v;
        }

        static bool Remove(JsonObject doc, JsonNode[] value, string path)
        {
            if (!Find(doc, value, path, false, out var parent, out var key) || parent is not JsonObject o) return false;
            return o.Remove(key);
        }

        #region Text extraction

        /// <summary>What the attachment processor gives for a file: content_type, content,
        /// content_length, and title where the file names one.</summary>
        public static JsonObject Extract(byte[] data, string name, int limit)
        {
            string type, text = null, title = null;
            if (Starts(data, "%PDF")) { type = "application/pdf"; text = Pdf(data); }
            else if (Starts(data, "PK\u0003\u0004")) (type, text) = Zip(data);
            else if (Starts(data, "{\\rtf")) { type = "application/rtf"; text = Rtf(Encoding.ASCII.GetString(data)); }
            else if (Decode(data) is string s)
            {
                var head = s.TrimStart().Length > 512 ? s.TrimStart().Substring(0, 512) : s.TrimStart();
                if (Regex.IsMatch(head, @"^(<!DOCTYPE html|<html)|<body", RegexOptions.IgnoreCase))
                {
                    type = "text/html; charset=UTF-8";
                    title = Regex.Match(s, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                    text = Analysis.StripHtml(Regex.Replace(s, @"<head\b.*?</head\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase));
                }
                else if (head.StartsWith("<?xml")) { type = "application/xml"; text = Analysis.StripHtml(s); }
                else if (Regex.IsMatch(head, @"^(Received|From|Return-Path|MIME-Version|Message-ID|Date|Subject|To):", RegexOptions.IgnoreCase | RegexOptions.Multiline)
                         && Regex.IsMatch(s, @"\r?\n\r?\n"))
                {
                    type = "message/rfc822";
                    title = Regex.Match(s, @"^Subject:\s*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                    text = Regex.Split(s, @"\r?\n\r?\n", RegexOptions.None).Skip(1).Aggregate("", (a, b) => a + "\n" + b);
                }
                else type = "text/plain; charset=UTF-8";
                text ??= s;
            }
            else type = "application/octet-stream";
            var result = new JsonObject { ["content_type"] = type };
            if (!string.IsNullOrEmpty(title)) result["title"] = title;
            if (name != null) result["name"] = name;
            text = Regex.Replace(text ?? "", @"[ \t]+\n", "\n").Trim();
            if (limit >= 0 && text.Length > limit) text = text.Substring(0, limit);
            if (text.Length > 0)
            {
                result["content"] = text;
                result["content_length"] = text.Length;
            }
            return result;
        }

        static bool Starts(byte[] data, string magic) => data.Length >= magic.Length && magic.Select((c, i) => data[i] == c).All(x => x);

        /// <summary>The bytes as text when they read as UTF-8 or UTF-16 without control characters.</summary>
        static string Decode(byte[] data)
        {
            string s;
            if (data.Length >= 2 && (data[0] == 0xFF && data[1] == 0xFE || data[0] == 0xFE && data[1] == 0xFF))
                s = (data[0] == 0xFF ? Encoding.Unicode : Encoding.BigEndianUnicode).GetString(data, 2, data.Length - 2);
            else
            {
                try { s = new UTF8Encoding(false, true).GetString(data); }
                catch (DecoderFallbackException) { return null; }
                s = s.TrimStart('\uFEFF');
            }
            return s.Any(c => char.IsControl(c) && c != '\r' && c != '\n' && c != '\t' && c != '\f') ? null : s;
        }

        static (string, string) Zip(byte[] data)
        {
            try
            {
                using var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                string Read(ZipArchiveEntry e) { using var r = new StreamReader(e.Open()); return r.ReadToEnd(); }
                string Texts(IEnumerable<ZipArchiveEntry> parts, string tag) => string.Join("\n", parts.Select(p =>
                    string.Join(" ", Regex.Matches(Read(p), $@"<{tag}(?:\s[^>]*)?>([^<]*)</{tag}>").Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)))));
                if (zip.GetEntry("word/document.xml") is ZipArchiveEntry doc)
                    return ("application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                        Texts(new[] { doc }, "w:t").Replace("</w:p>", "\n"));
                if (zip.GetEntry("xl/sharedStrings.xml") is ZipArchiveEntry xl)
                    return ("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", Texts(new[] { xl }, "t"));
                var slides = zip.Entries.Where(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$")).OrderBy(e => e.FullName.Length).ThenBy(e => e.FullName).ToList();
                if (slides.Count > 0)
                    return ("application/vnd.openxmlformats-officedocument.presentationml.presentation", Texts(slides, "a:t"));
                return ("application/zip", string.Join("\n", zip.Entries.Select(e => e.FullName)));
            }
            catch (InvalidDataException) { return ("application/zip", null); }
        }

        static string Rtf(string rtf)
        {
            rtf = Regex.Replace(rtf, @"\{\\\*[^{}]*(\{[^{}]*\}[^{}]*)*\}|\{\\(fonttbl|colortbl|stylesheet|info)[^{}]*(\{[^{}]*\}[^{}]*)*\}", "");
            rtf = Regex.Replace(rtf, @"\\par[d]?\b ?|\\line\b ?", "\n");
            rtf = Regex.Replace(rtf, @"\\'([0-9a-fA-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            rtf = Regex.Replace(rtf, @"\\[a-zA-Z]+-?\d* ?|[{}]", "");
            return rtf.Replace("\\\\", "\\");
        }

        /// <summary>Text shown by Tj and TJ in the page streams of a PDF (deflated or plain).</summary>
        static string Pdf(byte[] data)
        {
            var raw = Encoding.Latin1.GetString(data);
            var sb = new StringBuilder();
            foreach (Match m in Regex.Matches(raw, @"stream\r?\n(.*?)\r?\nendstream", RegexOptions.Singleline))
            {
                var body = m.Groups[1].Value;
                int obj = raw.LastIndexOf(" obj", m.Index, StringComparison.Ordinal);
                if (raw.Substring(Math.Max(0, obj), m.Index - Math.Max(0, obj)).Contains("FlateDecode"))
                {
                    try
                    {
                        using var z = new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(body)), CompressionMode.Decompress);
                        using var r = new StreamReader(z, Encoding.Latin1);
                        body = r.ReadToEnd();
                    }
                    catch (Exception) { continue; }
                }
                foreach (Match t in Regex.Matches(body, @"\((?:\\.|[^\\)])*\)\s*Tj|\[(?:[^\]]*)\]\s*TJ|T\*|ET"))
                {
                    if (t.Value == "T*" || t.Value == "ET") { sb.Append('\n'); continue; }
                    foreach (Match s in Regex.Matches(t.Value, @"\(((?:\\.|[^\\)])*)\)"))
                        sb.Append(Regex.Replace(s.Groups[1].Value, @"\\([nrt()\\])", e => e.Groups[1].Value switch { "n" => "\n", "r" => "", "t" => "\t", var x => x }));
                }
            }
            return Regex.Replace(sb.ToString(), @"\n{2,}", "\n");
        }

        #endregion
    }
}
