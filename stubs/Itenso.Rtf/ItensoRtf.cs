// Stand-in for the Itenso.Rtf library (not served): only what the message helper calls to turn
// an RTF body into HTML. Parsing and conversion are handed on to RtfPipe.
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using Itenso.Rtf.Converter.Image;
using Itenso.Rtf.Support;

namespace Itenso.Rtf
{
    /// <summary>
    /// The outermost group of an RTF text, checked to be RTF.
    /// </summary>
    public interface IRtfGroup
    {
        string RtfText { get; }
    }

    /// <summary>
    /// An RTF document ready for conversion, with the adapter for its pictures.
    /// </summary>
    public interface IRtfDocument
    {
        IRtfGroup Group { get; }
        RtfVisualImageAdapter ImageAdapter { get; }
    }
}

namespace Itenso.Rtf.Support
{
    /// <summary>
    /// RTF text to be parsed.
    /// </summary>
    public sealed class RtfSource
    {
        public RtfSource(string p_strRtf)
        {
            Text = p_strRtf ?? throw new ArgumentNullException(nameof(p_strRtf));
        }

        public string Text { get; }

        static RtfSource()
        {
            // RTF bodies name Windows code pages (\ansicpg1252 ...), which .NET has only through
            // this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}

namespace Itenso.Rtf.Parser
{
    public class RtfParser
    {
        /// <summary>
        /// Reads the whole text through RtfPipe's tokenizer. Throws NotSupportedException when the
        /// text is not RTF (it must open with "{\rtf").
        /// </summary>
        public IRtfGroup Parse(RtfSource p_objSource)
        {
            if (!p_objSource.Text.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
                throw new NotSupportedException("The text is not RTF: it does not open with {\\rtf.");
            new RtfPipe.Parser(p_objSource.Text).Tokens().Count();
            return new RtfGroup(p_objSource.Text);
        }

        private sealed class RtfGroup : IRtfGroup
        {
            public RtfGroup(string p_strRtf)
            {
                RtfText = p_strRtf;
            }

            public string RtfText { get; }
        }
    }
}

namespace Itenso.Rtf.Interpreter
{
    public static class RtfInterpreter
    {
        public static IRtfDocument Interpret(IRtfGroup p_objGroup, RtfVisualImageAdapter p_objImageAdapter)
        {
            if (p_objGroup == null)
                throw new ArgumentNullException(nameof(p_objGroup));
            return new RtfDocument(p_objGroup, p_objImageAdapter);
        }

        private sealed class RtfDocument : IRtfDocument
        {
            public RtfDocument(IRtfGroup p_objGroup, RtfVisualImageAdapter p_objImageAdapter)
            {
                Group = p_objGroup;
                ImageAdapter = p_objImageAdapter;
            }

            public IRtfGroup Group { get; }
            public RtfVisualImageAdapter ImageAdapter { get; }
        }
    }
}

namespace Itenso.Rtf.Converter.Image
{
    /// <summary>
    /// How pictures of a document would be saved: the file name pattern and the image format.
    /// The HTML converter here keeps every picture inline (a data: URI), so nothing is saved.
    /// </summary>
    public class RtfVisualImageAdapter
    {
        public RtfVisualImageAdapter(string p_strFileNamePattern, ImageFormat p_objImageFormat)
        {
            FileNamePattern = p_strFileNamePattern;
            ImageFormat = p_objImageFormat;
        }

        public string FileNamePattern { get; }
        public ImageFormat ImageFormat { get; }
    }
}

namespace Itenso.Rtf.Converter.Html
{
    public class RtfHtmlConverter
    {
        private readonly IRtfDocument m_objDocument;

        public RtfHtmlConverter(IRtfDocument p_objDocument)
        {
            m_objDocument = p_objDocument ?? throw new ArgumentNullException(nameof(p_objDocument));
        }

        /// <summary>
        /// The document as an HTML fragment (a div of paragraphs), by RtfPipe.
        /// </summary>
        public string Convert()
        {
            return RtfPipe.Rtf.ToHtml(m_objDocument.Group.RtfText);
        }
    }
}
