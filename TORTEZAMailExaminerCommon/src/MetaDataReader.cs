using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// Reads the metadata of a file saved from an attachment: size, dates and attributes from the
    /// file system; title, subject and author from the document info of a PDF, or from the core
    /// properties (docProps/core.xml) of an Office Open XML file (.docx, .xlsx, .pptx ...).
    /// Other files get the file-system values only.
    /// </summary>
    public class MetaDataReader
    {
        private const string CORE_PROPERTIES = "docProps/core.xml";

        /// <summary>
        /// Returns null when the path names no file. A document whose properties cannot be read
        /// (damaged or encrypted) still gets its file-system values.
        /// </summary>
        public MetaDataProperties ReadAttachmentMetaData(string p_strFilePath)
        {
            if (string.IsNullOrEmpty(p_strFilePath) || !File.Exists(p_strFilePath))
                return null;

            FileInfo objFileInfo = new FileInfo(p_strFilePath);
            MetaDataProperties objProperties = new MetaDataProperties
            {
                Extension = objFileInfo.Extension,
                Size = (int)Math.Min(objFileInfo.Length, int.MaxValue),
                AttributeAsString = objFileInfo.Attributes.ToString(),
                CreationDate = objFileInfo.CreationTime,
                LastModifiedDate = objFileInfo.LastWriteTime,
                LastAccessTimeDate = objFileInfo.LastAccessTime
            };

            try
            {
                if (objFileInfo.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    ReadPdfInfo(p_strFilePath, objProperties);
                else
                    ReadOpenXmlCoreProperties(p_strFilePath, objProperties);
            }
            catch (Exception)
            {
                // Not a readable document of that kind: the file-system values stand.
            }
            return objProperties;
        }

        private static void ReadPdfInfo(string p_strFilePath, MetaDataProperties p_objProperties)
        {
            iTextSharp.text.pdf.PdfReader objReader = new iTextSharp.text.pdf.PdfReader(p_strFilePath);
            try
            {
                IDictionary<string, string> dictInfo = objReader.Info;
                p_objProperties.Title = ValueOf(dictInfo, "Title");
                p_objProperties.Subject = ValueOf(dictInfo, "Subject");
                p_objProperties.Author = ValueOf(dictInfo, "Author");
            }
            finally
            {
                objReader.Close();
            }
        }

        private static void ReadOpenXmlCoreProperties(string p_strFilePath, MetaDataProperties p_objProperties)
        {
            using (ZipArchive objArchive = ZipFile.OpenRead(p_strFilePath))
            {
                ZipArchiveEntry objEntry = objArchive.GetEntry(CORE_PROPERTIES);
                if (objEntry == null)
                    return;
                using (Stream objStream = objEntry.Open())
                {
                    XDocument objCore = XDocument.Load(objStream);
                    XNamespace nsDc = "http://purl.org/dc/elements/1.1/";
                    p_objProperties.Title = (string)objCore.Root.Element(nsDc + "title");
                    p_objProperties.Subject = (string)objCore.Root.Element(nsDc + "subject");
                    p_objProperties.Author = (string)objCore.Root.Element(nsDc + "creator");
                }
            }
        }

        private static string ValueOf(IDictionary<string, string> p_dictInfo, string p_strKey)
        {
            string strValue;
            return p_dictInfo != null && p_dictInfo.TryGetValue(p_strKey, out strValue) ? strValue : null;
        }
    }
}
