// Stand-in: written from the calls this project makes, not the library's code.
// Turns one form of a message body into another: RTF to HTML through RtfPipe, HTML to plain text.
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Email
{
    internal static class BodyConverter
    {
        static BodyConverter()
        {
            // RTF names ANSI code pages, which .NET Core only knows through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static string RtfToHtml(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
                return rtf;
            return RtfPipe.Rtf.ToHtml(new RtfPipe.RtfSource(new StringReader(rtf)), new RtfPipe.RtfHtmlSettings());
        }

        public static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            string text = Regex.Replace(html, @"<(script|style|head)\b[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</p\s*>|</div\s*>|</tr\s*>|</li\s*>|</h[1-6]\s*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]+>", "");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, @"[ \t]+\r\n", "\r\n");
            return text.Trim();
        }
    }
}
