using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Itenso.Rtf;
using Itenso.Rtf.Converter.Html;
using Itenso.Rtf.Converter.Image;
using Itenso.Rtf.Interpreter;
using Itenso.Rtf.Parser;
using Itenso.Rtf.Support;
using Logger;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// The state and helpers the other parts of MailManipulator share: the log, the hash property
    /// list, the temporary files of one conversion, and the header, charset, file-name and RTF
    /// helpers.
    /// </summary>
    public partial class MailManipulator
    {
        private const string CLASS_NAME = "TORTEZA.MessagingHelper.MailManipulator : ";

        private readonly LogFile m_objLogFile = new LogFile(typeof(MailManipulator));

        /// <summary>
        /// Names of the properties a mail, appointment or document is hashed over. Null or empty
        /// means the calculator's default list for the kind of item.
        /// </summary>
        public List<string> MD5PropertyList { get; set; }

        /// <summary>
        /// Temporary files of nested mails, kept until the outermost conversion deletes them.
        /// </summary>
        private List<string> m_tempPathAttachment;

        /// <summary>
        /// The mail last built from MIME text.
        /// </summary>
        private Mail m_objMail;

        /// <summary>
        /// Whether this instance has already passed the Aspose licence check.
        /// </summary>
        private bool IsValidated;

        private static readonly Regex s_regexCharSet = new Regex(@"charset\s*=\s*[""']?\s*([A-Za-z0-9_\-:.]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        static MailManipulator()
        {
            // Mail names Windows code pages (1252, 932 ...) by number and by charset name; .NET
            // has them only through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// MD5 of the named properties of any object; an empty string on failure, as in
        /// GetSHA256ValueOfGivenObject.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetMD5ValueOfGivenObject(Object pObj, List<string> pmd5HashPropertiesList)
        {
            return GetHashValueOfGivenObject(pObj, pmd5HashPropertiesList, enum_hash.enum_md5, "GetMD5ValueOfGivenObject");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSHA1ValueOfGivenObject(Object pObj, List<string> psha1HashPropertiesList)
        {
            return GetHashValueOfGivenObject(pObj, psha1HashPropertiesList, enum_hash.enum_sha1, "GetSHA1ValueOfGivenObject");
        }

        private string GetHashValueOfGivenObject(Object pObj, List<string> pHashPropertiesList, enum_hash pHash, string pstrCaller)
        {
            string pstrGeneratedHashValue = string.Empty;
            try
            {
                pstrGeneratedHashValue = new HashCodeCalculator().getHash(pObj, pHashPropertiesList, pHash);
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + pstrCaller, e);
            }
            return pstrGeneratedHashValue;
        }

        /// <summary>
        /// MD5, SHA-1 and SHA-256 of the file's bytes, read once. A file that cannot be read
        /// gives an empty dictionary (the error is logged).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<enum_hash, string> GetAllHashOfGivenFile(string p_strFilePath)
        {
            Dictionary<enum_hash, string> dictHashes = new Dictionary<enum_hash, string>();
            try
            {
                using (FileStream objStream = new FileStream(p_strFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (IncrementalHash objMD5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
                using (IncrementalHash objSHA1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1))
                using (IncrementalHash objSHA256 = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
                {
                    byte[] arrBuffer = new byte[81920];
                    int iRead;
                    while ((iRead = objStream.Read(arrBuffer, 0, arrBuffer.Length)) > 0)
                    {
                        objMD5.AppendData(arrBuffer, 0, iRead);
                        objSHA1.AppendData(arrBuffer, 0, iRead);
                        objSHA256.AppendData(arrBuffer, 0, iRead);
                    }
                    dictHashes[enum_hash.enum_md5] = Convert.ToHexString(objMD5.GetHashAndReset()).ToLowerInvariant();
                    dictHashes[enum_hash.enum_sha1] = Convert.ToHexString(objSHA1.GetHashAndReset()).ToLowerInvariant();
                    dictHashes[enum_hash.enum_sha256] = Convert.ToHexString(objSHA256.GetHashAndReset()).ToLowerInvariant();
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "GetAllHashOfGivenFile", e);
                dictHashes.Clear();
            }
            return dictHashes;
        }

        /// <summary>
        /// Parses a transport header block into header name and values. Folded lines are joined,
        /// each value is trimmed, and a header that repeats (Received ...) keeps every value in
        /// order. Names match ignoring case, so "Message-Id" is found as "Message-ID". The block
        /// ends at the first empty line. Content-Type is left out unless p_bAddContentType.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void getInternetHeaderProps(string p_strTransportHeader, out Dictionary<string, ArrayList> p_dictInternetHeaderProps, bool p_bAddContentType)
        {
            p_dictInternetHeaderProps = new Dictionary<string, ArrayList>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(p_strTransportHeader))
                return;

            List<string> lstHeaders = new List<string>();
            foreach (string strLine in p_strTransportHeader.Replace("\r\n", "\n").Split('\n'))
            {
                if (strLine.Trim().Length == 0)
                {
                    if (lstHeaders.Count > 0)
                        break;
                    continue;
                }
                if ((strLine[0] == ' ' || strLine[0] == '\t') && lstHeaders.Count > 0)
                    lstHeaders[lstHeaders.Count - 1] += strLine;
                else
                    lstHeaders.Add(strLine);
            }

            foreach (string strHeader in lstHeaders)
            {
                int iColon = strHeader.IndexOf(':');
                if (iColon <= 0)
                    continue;
                string strName = strHeader.Substring(0, iColon).Trim();
                if (strName.Length == 0 || strName.Contains(' '))
                    continue;
                if (!p_bAddContentType && strName.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    continue;

                ArrayList arrValues;
                if (!p_dictInternetHeaderProps.TryGetValue(strName, out arrValues))
                {
                    arrValues = new ArrayList();
                    p_dictInternetHeaderProps.Add(strName, arrValues);
                }
                arrValues.Add(strHeader.Substring(iColon + 1).Trim());
            }
        }

        /// <summary>
        /// The charset an HTML body declares (meta charset or content type), in lower case; an
        /// empty string when it declares none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string getCharSet(string p_strHtml)
        {
            if (string.IsNullOrEmpty(p_strHtml))
                return string.Empty;
            Match objMatch = s_regexCharSet.Match(p_strHtml);
            return objMatch.Success ? objMatch.Groups[1].Value.ToLowerInvariant() : string.Empty;
        }

        /// <summary>
        /// Removes the characters a Windows file name may not hold (&lt; &gt; : " / \ | ? * and
        /// control characters), on every platform, so names stay the same wherever the files go.
        /// Null stays null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string removeInvalidChar(string p_strFileName)
        {
            if (p_strFileName == null)
                return null;
            StringBuilder sbName = new StringBuilder(p_strFileName.Length);
            foreach (char c in p_strFileName)
            {
                if (c >= ' ' && "<>:\"/\\|?*".IndexOf(c) < 0)
                    sbName.Append(c);
            }
            return sbName.ToString();
        }

        /// <summary>
        /// Reads RTF text into its outermost group; throws when the text is not RTF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRtfGroup ParseRtf(string p_strRtf)
        {
            return new RtfParser().Parse(new RtfSource(p_strRtf));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRtfDocument InterpretRtf(IRtfGroup p_objRtfGroup, RtfVisualImageAdapter p_objImageAdapter)
        {
            return RtfInterpreter.Interpret(p_objRtfGroup, p_objImageAdapter);
        }

        /// <summary>
        /// The document as HTML; pictures stay inline in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ConvertHtml(IRtfDocument p_objRtfDocument, RtfVisualImageAdapter p_objImageAdapter)
        {
            return new RtfHtmlConverter(p_objRtfDocument).Convert();
        }
    }
}
