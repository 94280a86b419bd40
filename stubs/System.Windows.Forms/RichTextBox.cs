// Stand-in for the Windows Forms RichTextBox (Windows only, not runnable here): only what the
// message helper uses, setting Rtf and reading the plain Text. RtfPipe turns the RTF into HTML,
// and the text is taken from that HTML.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Windows.Forms
{
    public class RichTextBox : IDisposable
    {
        private static readonly Regex s_regexTag = new Regex(@"<(/?)([a-zA-Z0-9]+)[^>]*>", RegexOptions.Compiled);
        private string m_strRtf = string.Empty;
        private string m_strText = string.Empty;

        static RichTextBox()
        {
            // RTF names Windows code pages (\ansicpg1252 ...), which .NET has only through this
            // provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Setting RTF converts it at once; text that is not RTF throws ArgumentException.
        /// </summary>
        public string Rtf
        {
            get { return m_strRtf; }
            set
            {
                string strRtf = value ?? string.Empty;
                string strText = string.Empty;
                if (strRtf.Length > 0)
                {
                    if (!strRtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
                        throw new ArgumentException("File format is not valid.");
                    try
                    {
                        strText = TextOfHtml(RtfPipe.Rtf.ToHtml(strRtf));
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("File format is not valid.", ex);
                    }
                }
                m_strRtf = strRtf;
                m_strText = strText;
            }
        }

        /// <summary>
        /// The plain text: paragraphs and line breaks as "\n", table cells apart by a tab.
        /// </summary>
        public string Text
        {
            get { return m_strText; }
        }

        private static string TextOfHtml(string p_strHtml)
        {
            StringBuilder sbText = new StringBuilder();
            int iPosition = 0;
            foreach (Match objTag in s_regexTag.Matches(p_strHtml))
            {
                sbText.Append(WebUtility.HtmlDecode(p_strHtml.Substring(iPosition, objTag.Index - iPosition)));
                iPosition = objTag.Index + objTag.Length;
                bool bClosing = objTag.Groups[1].Value == "/";
                switch (objTag.Groups[2].Value.ToLowerInvariant())
                {
                    case "br":
                        sbText.Append('\n');
                        break;
                    case "p":
                    case "li":
                    case "tr":
                    case "h1":
                    case "h2":
                    case "h3":
                    case "h4":
                    case "h5":
                    case "h6":
                        if (bClosing)
                            sbText.Append('\n');
                        break;
                    case "td":
                    case "th":
                        if (bClosing)
                            sbText.Append('\t');
                        break;
                }
            }
            sbText.Append(WebUtility.HtmlDecode(p_strHtml.Substring(iPosition)));
            return sbText.ToString().TrimEnd('\n');
        }

        public void Dispose()
        {
        }
    }
}
