// Stand-in for an Elasticsearch 7 server: reading numbers and dates, and date math ("now-1d/d",
// "2020-01-01||+1M").
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SearchServer
{
    public static class Values
    {
        public static bool IsNumeric(string type) => type is "long" or "integer" or "short" or "byte" or "double" or "float"
            or "half_float" or "scaled_float" or "unsigned_long";

        public static bool IsDate(string type) => type is "date" or "date_nanos";

        public static double? Number(JsonNode n) => Number(Json.Str(n));

        public static double? Number(string s) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

        static readonly string[] Slashed = { "yyyy/MM/dd HH:mm:ss zzz", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd zzz", "yyyy/MM/dd" };

        /// <summary>A date as an ISO text (no offset: UTC), a year, or epoch milliseconds.</summary>
        public static DateTimeOffset? Date(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            if (Regex.IsMatch(s, @"^\d{1,4}$")) return new DateTimeOffset(int.Parse(s), 1, 1, 0, 0, 0, TimeSpan.Zero);
            if (Regex.IsMatch(s, @"^-?\d+$")) return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(s));
            if (Regex.IsMatch(s, @"^\d{4}-\d{2}$"))
                return new DateTimeOffset(int.Parse(s.Substring(0, 4)), int.Parse(s.Substring(5, 2)), 1, 0, 0, 0, TimeSpan.Zero);
            var style = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            if (Regex.IsMatch(s, @"^\d{4}-\d{2}-\d{2}") && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, style, out var d)) return d;
            if (DateTimeOffset.TryParseExact(s, Slashed, CultureInfo.InvariantCulture, style, out d)) return d;
            return null;
        }

        public static long Millis(DateTimeOffset d) => d.ToUnixTimeMilliseconds();

        public static string Iso(DateTimeOffset d) => d.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        /// <summary>Date math. roundUp is true for gt and lte bounds: a rounding, or a date written
        /// without its smaller parts, then stands for the end of its unit, as the server does.</summary>
        public static DateTimeOffset? DateMath(string expr, bool roundUp)
        {
            if (string.IsNullOrEmpty(expr)) return null;
            DateTimeOffset d;
            string math;
            if (expr.StartsWith("now")) { d = DateTimeOffset.UtcNow; math = expr.Substring(3); }
            else
            {
                int bar = expr.IndexOf("||", StringComparison.Ordinal);
                var text = bar < 0 ? expr : expr.Substring(0, bar);
                var parsed = Date(text);
                if (parsed == null) return null;
                d = parsed.Value;
                math = bar < 0 ? "" : expr.Substring(bar + 2);
                if (roundUp && math.Length == 0)
                {
                    // A date without its smaller parts stands for the last instant it covers.
                    if (Regex.IsMatch(text, @"^\d{1,4}$")) return d.AddYears(1).AddMilliseconds(-1);
                    if (Regex.IsMatch(text, @"^\d{4}-\d{2}$")) return d.AddMonths(1).AddMilliseconds(-1);
                    if (Regex.IsMatch(text, @"^\d{4}-\d{2}-\d{2}$")) return d.AddDays(1).AddMilliseconds(-1);
                }
            }
            foreach (Match m in Regex.Matches(math, @"([+-])(\d*)([yMwdhHms])|/([yMwdhHms])"))
            {
                if (m.Groups[4].Success) { d = Round(d, m.Groups[4].Value[0], roundUp); continue; }
                int n = (m.Groups[2].Value.Length == 0 ? 1 : int.Parse(m.Groups[2].Value)) * (m.Groups[1].Value == "-" ? -1 : 1);
                d = m.Groups[3].Value[0] switch
                {
                    'y' => d.AddYears(n),
                    'M' => d.AddMonths(n),
                    'w' => d.AddDays(7 * n),
                    'd' => d.AddDays(n),
                    'h' or 'H' => d.AddHours(n),
                    'm' => d.AddMinutes(n),
                    _ => d.AddSeconds(n)
                };
            }
            return d;
        }

        /// <summary>The start of the unit holding d, or the last millisecond of it when up.</summary>
        public static DateTimeOffset Round(DateTimeOffset d, char unit, bool up)
        {
            var u = d.UtcDateTime;
            DateTime start;
            Func<DateTime, DateTime> next;
            switch (unit)
            {
                case 'y': start = new DateTime(u.Year, 1, 1); next = x => x.AddYears(1); break;
                case 'q': start = new DateTime(u.Year, (u.Month - 1) / 3 * 3 + 1, 1); next = x => x.AddMonths(3); break;
                case 'M': start = new DateTime(u.Year, u.Month, 1); next = x => x.AddMonths(1); break;
                case 'w': start = u.Date.AddDays(-(((int)u.DayOfWeek + 6) % 7)); next = x => x.AddDays(7); break;
                case 'd': start = u.Date; next = x => x.AddDays(1); break;
                case 'h': case 'H': start = new DateTime(u.Year, u.Month, u.Day, u.Hour, 0, 0); next = x => x.AddHours(1); break;
                case 'm': start = new DateTime(u.Year, u.Month, u.Day, u.Hour, u.Minute, 0); next = x => x.AddMinutes(1); break;
                default: start = new DateTime(u.Year, u.Month, u.Day, u.Hour, u.Minute, u.Second); next = x => x.AddSeconds(1); break;
            }
            var s = new DateTimeOffset(start, TimeSpan.Zero);
            return up ? new DateTimeOffset(next(start), TimeSpan.Zero).AddMilliseconds(-1) : s;
        }

        /// <summary>Compares two values of one field type: numbers, dates, or text by ordinal.</summary>
        public static int? Compare(string type, string a, string b, bool roundUpB)
        {
            if (IsNumeric(type))
            {
                var x = Number(a); var y = Number(b);
                return x == null || y == null ? null : x.Value.CompareTo(y.Value);
            }
            if (IsDate(type))
            {
                var x = Date(a); var y = DateMath(b, roundUpB);
                return x == null || y == null ? null : x.Value.CompareTo(y.Value);
            }
            if (type == "boolean")
                return a == null || b == null ? null : (a == "true" ? 1 : 0).CompareTo(b == "true" ? 1 : 0);
            return string.CompareOrdinal(a, b);
        }

        public static bool Equal(string type, string a, string b)
        {
            if (IsNumeric(type) || IsDate(type)) return Compare(type, a, b, false) == 0;
            if (type == "boolean") return (a == "true") == (b == "true") && b is "true" or "false" or "";
            return a == b;
        }

        /// <summary>Edit distance with transpositions, stopping early past max.</summary>
        public static int Distance(string a, string b, int max)
        {
            if (Math.Abs(a.Length - b.Length) > max) return max + 1;
            var d = new int[a.Length + 1, b.Length + 1];
            for (int i = 0; i <= a.Length; i++) d[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) d[0, j] = j;
            for (int i = 1; i <= a.Length; i++)
                for (int j = 1; j <= b.Length; j++)
                {
                    int c = a[i - 1] == b[j - 1] ? 0 : 1;
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + c);
                    if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1]) d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + 1);
                }
            return d[a.Length, b.Length];
        }

        /// <summary>Fuzziness as the edit distance allowed for a term ("AUTO": 0 up to 2 letters,
        /// 1 up to 5, else 2).</summary>
        public static int Edits(string fuzziness, string term)
        {
            if (string.IsNullOrEmpty(fuzziness)) return 0;
            if (fuzziness.StartsWith("AUTO", StringComparison.OrdinalIgnoreCase))
            {
                var parts = fuzziness.Split(':', ',');
                int lo = parts.Length == 3 ? int.Parse(parts[1]) : 3, hi = parts.Length == 3 ? int.Parse(parts[2]) : 6;
                return term.Length < lo ? 0 : term.Length < hi ? 1 : 2;
            }
            return (int)Math.Min(2, Number(fuzziness) ?? 0);
        }

        /// <summary>A wildcard pattern (* and ?) as a whole-text regular expression.</summary>
        public static Regex Wildcard(string pattern, bool ignoreCase)
        {
            var rx = "^" + string.Concat(pattern.Select(ch => ch == '*' ? ".*" : ch == '?' ? "." : Regex.Escape(ch.ToString()))) + "$";
            return new Regex(rx, RegexOptions.Singleline | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
        }
    }
}
