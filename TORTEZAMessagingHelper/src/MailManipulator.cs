/*
 * Builds standard mail files from in-memory message items and computes hash values for messages,
 * appointments and documents. The hash methods each create a HashCodeCalculator, pass it
 * MD5PropertyList when that list has entries and otherwise use its default overload, and return an
 * empty string when an exception is logged. convertEmailItemToEml fills a Chilkat.Email from a
 * Mail item: date, copied internet headers, Message-ID, body, attachments, recipients, sender,
 * subject and priority. It then saves the EML file and may prepend a Bcc line to it. Embedded mail
 * attachments are converted by nested calls into files that the outer call attaches, and their
 * paths are gathered in the shared m_tempPathAttachment list. Only the outermost call, with
 * isRecursive 0, deletes those files. addDictValuesToMsgHeader copies a parsed header dictionary
 * into an Aspose MailMessage.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TORTEZA.MailConstants;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Pop3;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;


using Res = TORTEZA.MessagingHelper.Resources;
using System.Security.Cryptography;
using System.Drawing;
using Logger;
using Itenso.Rtf;
using log4net;
using Itenso.Rtf.Converter.Html;
using System.Windows.Forms;
using ExifLib;

using Aspose.Email.Mapi;

namespace TORTEZA.MessagingHelper
{
    public partial class MailManipulator
    {
        /// <summary>
        /// Returns the FILETIME value of dateTime (100-nanosecond ticks since 1601, from
        /// ToFileTime) as 8 bytes, least significant byte first. For example, a value of
        /// 0x0102030405060708 gives the bytes 08 07 06 05 04 03 02 01.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] convertDateTime(DateTime dateTime)
        {
            long dateTimeLongValue = dateTime.ToFileTime();
            byte[] DateTimeByteArray = new byte[8];   // Creates a new byte array
            DateTimeByteArray[0] = (byte)(dateTimeLongValue & 0xFF);
            DateTimeByteArray[1] = (byte)((dateTimeLongValue & 0xFF00) >> 8);
            DateTimeByteArray[2] = (byte)((dateTimeLongValue & 0xFF0000) >> 16);
            DateTimeByteArray[3] = (byte)((dateTimeLongValue & 0xFF000000) >> 24);
            DateTimeByteArray[4] = (byte)((dateTimeLongValue & 0xFF00000000) >> 32);
            DateTimeByteArray[5] = (byte)((dateTimeLongValue & 0xFF0000000000) >> 40);
            DateTimeByteArray[6] = (byte)((dateTimeLongValue & 0xFF000000000000) >> 48);
            // The cast to ulong is needed because the mask literal is a ulong, which cannot be
            // combined with a long by &. It also makes the shift logical, so the top byte comes
            // out unchanged.
            DateTimeByteArray[7] = (byte)(((ulong)dateTimeLongValue & 0xFF00000000000000) >> 56);
            return DateTimeByteArray;
        }

        /// <summary>
        /// Hashes pObj with SHA256 over the properties named in psha256HashPropertiesList. Any
        /// exception from the calculator is logged, and the empty string is returned instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSHA256ValueOfGivenObject(Object pObj, List<string> psha256HashPropertiesList)
        {
            string pstrGeneratedHashValue = string.Empty;
            HashCodeCalculator objHash = null;
            try
            {
                objHash = new HashCodeCalculator();
                pstrGeneratedHashValue = objHash.getHash(pObj, psha256HashPropertiesList, MailExaminerCommon.enum_hash.SHA256);
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "GetSHA256ValueOfGivenObject", e);
            }
            return pstrGeneratedHashValue;
        }

        /// <summary>
        /// Hashes a Mail with SHA256 through the calculator's mail overload, restricted to
        /// MD5PropertyList when that list is non-null and non-empty. Returns the empty string if
        /// hashing throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSHA256Value(Mail p_objMail)
        {
            string msgNameGetSHA256Value = "GetSHA1Value()";
            string hashValueMail = string.Empty;

            HashCodeCalculator hashCalculator = null;
            try
            {
                hashCalculator = new HashCodeCalculator();
                if (MD5PropertyList != null && MD5PropertyList.Count > 0)
                    hashValueMail = hashCalculator.getMailSHA256HashCode(p_objMail, MD5PropertyList);
                else
                    hashValueMail = hashCalculator.getMailSHA256HashCode(p_objMail);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + msgNameGetSHA256Value, ex);
            }

            return hashValueMail;
        }


        /// <summary>
        /// Chooses a SHA1 hash routine from the short runtime type name, so only the exact names
        /// AppointmentItem, Mail and MetaDataProperties are hashed. p_obj must not be null, because
        /// GetType is called outside any try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSHA1ValueGeneric(Object p_obj)
        {
            string msgNameGetSHA1ValueGeneric = "GetSHA1ValueGeneric";
            string hashValueAppointment = string.Empty;

            HashCodeCalculator hashCalculator = null;
            switch (p_obj.GetType().Name)
            {
                // With a property list an appointment goes through GetCalendarSHA1HashCode, and
                // without one through GetAppointmentSHA1HashCode. Each case has its own try, so a
                // failure leaves the result empty and returns normally.
                case "AppointmentItem":
                    try
                    {
                        AppointmentItem p_objAppointmentItem = (AppointmentItem)p_obj;
                        hashCalculator = new HashCodeCalculator();
                        if (MD5PropertyList != null && MD5PropertyList.Count > 0)
                            hashValueAppointment = hashCalculator.GetCalendarSHA1HashCode(p_objAppointmentItem, MD5PropertyList);
                        else
                            hashValueAppointment = hashCalculator.GetAppointmentSHA1HashCode(p_objAppointmentItem);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Error(CLASS_NAME + msgNameGetSHA1ValueGeneric, ex);
                    }
                    break;
                // A Mail is hashed by getMailSHA1HashCode, restricted to MD5PropertyList when that
                // list has entries.
                case "Mail":
                    try
                    {
                        Mail p_objMail = (Mail)p_obj;
                        hashCalculator = new HashCodeCalculator();
                        if (MD5PropertyList != null && MD5PropertyList.Count > 0)
                            hashValueAppointment = hashCalculator.getMailSHA1HashCode(p_objMail, MD5PropertyList);
                        else
                            hashValueAppointment = hashCalculator.getMailSHA1HashCode(p_objMail);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Error(CLASS_NAME + msgNameGetSHA1ValueGeneric, ex);
                    }
                    break;
                // A document's metadata object is hashed by GetDocumentSHA1HashCode, with or
                // without the property list.
                case "MetaDataProperties":
                    try
                    {
                        MetaDataProperties p_objMetaDataProperties = (MetaDataProperties)p_obj;
                        hashCalculator = new HashCodeCalculator();
                        if (MD5PropertyList != null && MD5PropertyList.Count > 0)
                            hashValueAppointment = hashCalculator.GetDocumentSHA1HashCode(p_objMetaDataProperties, MD5PropertyList);
                        else
                            hashValueAppointment = hashCalculator.GetDocumentSHA1HashCode(p_objMetaDataProperties);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Error(CLASS_NAME + msgNameGetSHA1ValueGeneric, ex);
                    }
                    break;
                // Any other type name yields the empty string, and nothing is logged.
                default:
                    break;
            }

            return hashValueAppointment;
        }

        /// <summary>
        /// SHA256 counterpart for appointments. With a non-empty MD5PropertyList it uses the
        /// calendar routine, otherwise the appointment routine, and it returns the empty string on
        /// a logged exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSHA256Value(AppointmentItem p_objAppointmentItem)
        {
            string msgNameGetSHA256Value = "GetSHA256Value : AppointmentItem";
            string hashValueAppointment = string.Empty;

            HashCodeCalculator hashCalculator = null;
            try
            {
                hashCalculator = new HashCodeCalculator();
                if (MD5PropertyList != null && MD5PropertyList.Count > 0)
                    hashValueAppointment = hashCalculator.GetCalendarSHA256HashCode(p_objAppointmentItem, MD5PropertyList);
                else
                    hashValueAppointment = hashCalculator.GetAppointmentSHA256HashCode(p_objAppointmentItem);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + msgNameGetSHA256Value, ex);
            }
            return hashValueAppointment;
        }

        /// <summary>
        /// SHA256 counterpart for document metadata. The property list is used only when it is
        /// non-null and has entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSHA256Value(MetaDataProperties p_objMetaDataProperties)
        {
            string msgNameGetSHA256Value = "GetSHA256Value()";
            string hashValueAppointment = string.Empty;

            HashCodeCalculator hashCalculator = null;

            try
            {
                hashCalculator = new HashCodeCalculator();

                if (MD5PropertyList != null && MD5PropertyList.Count > 0)
                    hashValueAppointment = hashCalculator.GetDocumentSHA256HashCode(p_objMetaDataProperties, MD5PropertyList);
                else
                    hashValueAppointment = hashCalculator.GetDocumentSHA256HashCode(p_objMetaDataProperties);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + msgNameGetSHA256Value, ex);
            }

            return hashValueAppointment;
        }

        /// <summary>
        /// Copies parsed header entries (name to list of values) into the message's Headers. It
        /// returns false when the message is null or its header text is empty. It returns true once
        /// any entry with a non-empty value list has been handled, even if adding that header then
        /// failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool addDictValuesToMsgHeader(Dictionary<string, ArrayList> p_dictInternetHeadProps, ref Aspose.Email.MailMessage f_createMSG, bool p_bAddContenTypeToHeader)
        {
            if (f_createMSG == null || string.IsNullOrEmpty(f_createMSG.Headers.ToString()))
                return false;

            bool bFlag = false;
            // These names are matched case-sensitively, because they are carried by the message's
            // own address and subject fields. Only To, Cc and Bcc get a second, case-insensitive
            // check further down, so a key such as "Bcc" is not caught here but is skipped there.
            ArrayList arrHeaders = new ArrayList { "To", "From", "Cc", "Subject", "BCc"
            };
            try
            {
                string HeadersString = f_createMSG.Headers.ToString();

                if (p_dictInternetHeadProps != null && p_dictInternetHeadProps.Count > 0)
                {
                    foreach (KeyValuePair<string, ArrayList> pair in p_dictInternetHeadProps)
                    {
                        // Content-Type is copied only when the caller asks for it.
                        if (!p_bAddContenTypeToHeader)
                        {
                            if (pair.Key.CompareTo("Content-Type") == 0)
                                continue;
                        }

                        if (arrHeaders.Contains(pair.Key))
                        {
                            continue;
                        }


                        if (pair.Value != null && pair.Value.Count > 0)
                        {
                            // Only the first value is tested for emptiness. A non-string first
                            // value throws here, outside the inner try, so the outer catch ends
                            // the loop and the result reflects only the keys handled so far.
                            if (!string.IsNullOrEmpty((String)pair.Value[0]))
                            {
                                try
                                {
                                    // Keys skipped here leave the return flag unchanged, because
                                    // this continue bypasses the flag assignment below.
                                    if (pair.Key.ToLower() == "to" || pair.Key.ToLower() == "cc" || pair.Key.ToLower() == "bcc")
                                    {
                                        continue;
                                    }

                                    // Each value becomes its own header line under the same name.
                                    // For example, a "Received" key with three values adds three
                                    // Received headers, in list order.
                                    f_createMSG.Headers.Add(pair.Key, (String)pair.Value[0]);
                                    if (pair.Value.Count > 1)
                                    {
                                        // Starts at 1 because index 0 was already added just
                                        // above.
                                        for (int ite = 1; ite < pair.Value.Count; ite++)
                                            f_createMSG.Headers.Add(pair.Key, (String)pair.Value[ite]);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (pair.Key == "Message-ID")
                            {
                                // Reached only when the first value is null or empty and the key
                                // is exactly "Message-ID".
                                f_createMSG.MessageId = (String)pair.Value[0];
                            }
                            // Set for every entry with at least one value that got past the skip
                            // checks, whether or not the inner Add succeeded, since failures there
                            // are swallowed.
                            bFlag = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return bFlag;
        }

        /// <summary>
        /// Passes isRecursive 0, so this call counts as the outermost one and deletes the temporary
        /// files of embedded messages when it finishes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool convertEmailItemToEml(ref Mail p_emailItem, string p_emlFilePath, string p_tempFolderPath)
        {
            return convertEmailItemToEml(ref p_emailItem, p_emlFilePath, p_tempFolderPath, 0);
        }

        /// <summary>
        /// Writes p_emailItem to p_emlFilePath as an EML file and returns true only if the save
        /// succeeded. p_emailItem is passed by ref because the method writes back to it: the header
        /// dictionary, HTMLBody, To, BCC and attachment names can all change. A non-zero
        /// isRecursive marks a nested call for an embedded message, which keeps its temporary files
        /// for the caller. p_tempFolderPath is only forwarded to those nested calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool convertEmailItemToEml(ref Mail p_emailItem, string p_emlFilePath, string p_tempFolderPath, int isRecursive = 0)
        {
            #region variables
            bool bFlag = false;
            Hashtable htMimeType = new Hashtable();
            string HtmlContent = null;
            string charSet = "";
            string rtfHtmlString = "";
            // Set when BCC is written as a raw header field, so that the Bcc line added after
            // saving is not written a second time.
            bool isBCCThere = false;

            #endregion

            try
            {
                Chilkat.Email email = new Chilkat.Email();
                string propertyName;

                // To Set Date
                if (p_emailItem.SentOn != DateTime.MinValue)
                {
                    // SentOn takes priority over ReceivedDateTime, and DateTime.MinValue means a
                    // date is not set. SpecifyKind keeps the ticks and only marks the value as
                    // local time. If neither date is set, the email keeps its default date.
                    DateTime localDate = DateTime.SpecifyKind(p_emailItem.SentOn, DateTimeKind.Local);
                    email.LocalDate = localDate;
                }
                else
                {
                    if (p_emailItem.ReceivedDateTime != DateTime.MinValue)
                    {
                        DateTime localDate = DateTime.SpecifyKind(p_emailItem.ReceivedDateTime, DateTimeKind.Local);
                        email.LocalDate = localDate;
                    }
                }

                // 1.  TO Add Header
                if (!string.IsNullOrEmpty(p_emailItem.TransportMessageHeader))
                {
                    bool addContentType = false;
                    // Re-parses the transport header into the item's own dictionary, which
                    // replaces any dictionary already there. Because addContentType is false, the
                    // original Content-Type header is not copied.
                    this.getInternetHeaderProps(p_emailItem.TransportMessageHeader, out p_emailItem.m_dictInternetHeaderProps, addContentType);
                    addDictValuesToEmlHeader(p_emailItem.m_dictInternetHeaderProps, ref email, addContentType);
                }
                else if (p_emailItem.m_dictInternetHeaderProps != null && p_emailItem.m_dictInternetHeaderProps.Count > 0)
                {
                    // Without a transport header, an already-parsed dictionary is reused as it is.
                    addDictValuesToEmlHeader(p_emailItem.m_dictInternetHeaderProps, ref email, false);
                }

                // To Add Message Id
                if (p_emailItem.m_dictInternetHeaderProps == null)
                    p_emailItem.m_dictInternetHeaderProps = new Dictionary<string, ArrayList>();

                propertyName = "Message-ID";
                // A Message-ID is added only if the header dictionary does not already contain
                // one. InternetMessageID is used when set, and an empty value otherwise. The entry
                // is also stored in the item's dictionary, so converting the same item again does
                // not add a second Message-ID.
                if (!p_emailItem.m_dictInternetHeaderProps.ContainsKey(propertyName))
                {
                    Dictionary<string, ArrayList> dictInternetHeaderProps = new Dictionary<string, ArrayList>();
                    ArrayList hdrValue = new ArrayList();
                    if (!string.IsNullOrEmpty(p_emailItem.InternetMessageID))
                        hdrValue.Add(p_emailItem.InternetMessageID);
                    else
                    {
                        hdrValue.Add(string.Empty);
                    }

                    dictInternetHeaderProps.Add(propertyName, hdrValue);
                    addDictValuesToEmlHeader(dictInternetHeaderProps, ref email, false);
                    p_emailItem.m_dictInternetHeaderProps.Add(propertyName, hdrValue);
                }

                // To GET BODY Content Html Or Text
                // Fetching HTML body
                if (p_emailItem.ByteArrHtmlBody != null && p_emailItem.ByteArrHtmlBody.Length != 0)
                {
                    // The bytes are first decoded as UTF-8 only to read the charset declared in
                    // the markup. The final text is decoded again further down with the encoding
                    // chosen here.
                    string strBodyContent = new UTF8Encoding().GetString(p_emailItem.ByteArrHtmlBody);

                    charSet = getCharSet(strBodyContent);

                    Encoding new_encding = null;
                    // A positive InternetCodepage overrides the declared charset, and charSet
                    // becomes that encoding's BodyName. An invalid code page is ignored: the
                    // decoder then falls back to UTF-8 while charSet keeps the declared value.
                    if (p_emailItem.InternetCodepage > 0)
                    {
                        try
                        {
                            new_encding = Encoding.GetEncoding(p_emailItem.InternetCodepage);
                            charSet = new_encding.BodyName;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (charSet.Contains("utf-8") || charSet.Contains("unicode") || charSet.Trim() == "")
                        new_encding = Encoding.GetEncoding("utf-8");
                    else
                    {
                        // GetEncoding throws for an unknown charset name. UTF-8 is then used
                        // for decoding and as the body charset.
                        try
                        {
                            new_encding = Encoding.GetEncoding(charSet);
                            // email.Charset is set again from charSet after the body is chosen, so
                            // the value that counts is the final value of charSet.
                            email.Charset = charSet;
                        }
                        catch (Exception)
                        {
                            charSet = "utf-8";
                        }
                    }

                    // Covers both a failed code-page lookup and an unknown charset name.
                    if (new_encding == null)
                        new_encding = Encoding.GetEncoding("utf-8");
                    HtmlContent = new_encding.GetString(p_emailItem.ByteArrHtmlBody);
                }
                else if (!string.IsNullOrEmpty(p_emailItem.HTMLBody))
                {
                    // A string body needs no decoding. Only its declared charset is read.
                    charSet = getCharSet(p_emailItem.HTMLBody);
                    HtmlContent = p_emailItem.HTMLBody;
                }
                else if (!string.IsNullOrEmpty(p_emailItem.RTFBody))
                {
                    #region Working with Itenso
                    try
                    {
                        // The RTF is parsed into a group, interpreted into a document with an
                        // image adapter, and converted to HTML. If that HTML is empty, an Aspose
                        // MapiMessage performs the conversion instead. Exceptions are swallowed,
                        // and the plain-text fallback below then runs.
                        ProgramSettings defaultSettings = new ProgramSettings();
                        Itenso.Rtf.Converter.Image.RtfVisualImageAdapter imageAdapter = new Itenso.Rtf.Converter.Image.RtfVisualImageAdapter(defaultSettings.ImageFileNamePattern, defaultSettings.ImageFormat);
                        Itenso.Rtf.IRtfGroup rtfGroup = null;

                        if (!string.IsNullOrEmpty(p_emailItem.RTFBody))
                            rtfGroup = this.ParseRtf(p_emailItem.RTFBody);

                        Itenso.Rtf.IRtfDocument document = this.InterpretRtf(rtfGroup, imageAdapter);

                        rtfHtmlString = this.ConvertHtml(document, imageAdapter);
                        if (!string.IsNullOrEmpty(rtfHtmlString))
                        {
                            // Only HTMLBody is updated here. HtmlContent takes this string in the
                            // else branch after this block.
                            p_emailItem.HTMLBody = rtfHtmlString;
                        }
                        else
                        {
                            // Fallback conversion: the RTF is loaded as an RTF body and the
                            // message's HTML rendering is read back into both HTMLBody and
                            // HtmlContent.
                            Aspose.Email.Mapi.MapiMessage msg = new Aspose.Email.Mapi.MapiMessage();
                            msg.SetBodyContent(p_emailItem.RTFBody, Aspose.Email.Mapi.BodyContentType.Rtf);
                            p_emailItem.HTMLBody = msg.BodyHtml;
                            HtmlContent = p_emailItem.HTMLBody;
                            msg.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    #endregion

                    // When the converter produced no HTML, a RichTextBox extracts plain text into
                    // rtfHtmlString. That text is used as the body only if HtmlContent and Body
                    // are both empty. This also runs after the MapiMessage fallback, but
                    // HtmlContent has priority then.
                    if (!string.IsNullOrEmpty(p_emailItem.RTFBody) && string.IsNullOrEmpty(rtfHtmlString))
                    {
                        using (RichTextBox rtb = new RichTextBox())
                        {
                            rtb.Rtf = p_emailItem.RTFBody;
                            if (!string.IsNullOrEmpty(rtb.Text))
                                rtfHtmlString = rtb.Text;
                        }
                    }
                    else
                        HtmlContent = rtfHtmlString;
                }

                // To Convert Attachment
                if (((GenericMessageItem)p_emailItem).Attachments != null && ((GenericMessageItem)p_emailItem).Attachments.Count > 0)
                {
                    // These variables are declared outside the loop, so an attachment whose name
                    // steps all fail keeps the name and extension of the previous attachment.
                    string strFileNameWithoutExtension = string.Empty;
                    string strAttachmentFileExtension = string.Empty;
                    string TempAttachmentfilePath = string.Empty;
                    string TempAttachmentfileName = string.Empty;
                    bool eachRes = false;

                    // skipCount counts attachments with no data to add, inlineAttach counts hidden
                    // parts added as related data, and finalCount counts attachments added. They
                    // are used only in the debug log.
                    int skipCount = 0, inlineAttach = 0, finalCount = 0;

                    // Temp paths are collected across recursive calls and deleted by the outermost call
                    if (m_tempPathAttachment == null)
                        m_tempPathAttachment = new List<string>();

                    m_objLogFile.Debug("Total Attachment Count =>" + ((GenericMessageItem)p_emailItem).Attachments.Count.ToString());
                    foreach (Attachment AttachItem in ((GenericMessageItem)p_emailItem).Attachments)
                    {
                        if (AttachItem != null)
                        {
                            try
                            {
                                // The extension comes from Extension, and otherwise from the
                                // extension of Attachment_Path.
                                strAttachmentFileExtension = AttachItem.Extension;
                                try
                                {
                                    // Handles attachments whose extension or file name is not set in the object
                                    string strAttachmentFileNameLocalVariable = string.Empty;
                                    if (string.IsNullOrEmpty(strAttachmentFileExtension) && !string.IsNullOrEmpty(AttachItem.Attachment_Path))
                                    {
                                        strAttachmentFileExtension = Path.GetExtension(AttachItem.Attachment_Path);
                                    }

                                    // The working name is a new GUID plus an extension taken from
                                    // Extension, FileName or DisplayName, in that order, so the
                                    // base name is the GUID. If none of these gives an extension,
                                    // the name stays empty and an embedded message is later saved
                                    // as "Untitled".
                                    if (!string.IsNullOrEmpty(AttachItem.Extension))
                                    {
                                        strAttachmentFileNameLocalVariable = Guid.NewGuid().ToString() + AttachItem.Extension;
                                    }
                                    else if (!string.IsNullOrEmpty(Path.GetExtension(AttachItem.FileName)))
                                    {
                                        strAttachmentFileNameLocalVariable = Guid.NewGuid().ToString() + Path.GetExtension(AttachItem.FileName);
                                    }
                                    if (string.IsNullOrEmpty(strAttachmentFileNameLocalVariable))
                                    {
                                        if (!string.IsNullOrEmpty(AttachItem.Extension))
                                        {
                                            strAttachmentFileNameLocalVariable = Guid.NewGuid().ToString() + AttachItem.Extension;
                                        }
                                        else if (!string.IsNullOrEmpty(Path.GetExtension(AttachItem.DisplayName)))
                                        {
                                            strAttachmentFileNameLocalVariable = Guid.NewGuid().ToString() + Path.GetExtension(AttachItem.DisplayName);
                                        }
                                    }
                                    strAttachmentFileNameLocalVariable = removeInvalidChar(strAttachmentFileNameLocalVariable);
                                    // The base name is everything before the last dot, and a name
                                    // with no dot is used whole.
                                    if (strAttachmentFileNameLocalVariable.Contains("."))
                                        strFileNameWithoutExtension = strAttachmentFileNameLocalVariable.Substring(0, strAttachmentFileNameLocalVariable.LastIndexOf("."));
                                    else
                                        strFileNameWithoutExtension = strAttachmentFileNameLocalVariable;
                                }
                                catch (Exception)
                                {
                                    // File name may be empty or not set in the object
                                    try
                                    {

                                        // Fallback split at the last dot of FileName, DisplayName
                                        // or FileNameLong. A name without a dot makes Substring
                                        // get -1 and throw, and the inner catch keeps the earlier
                                        // values.
                                        if (!string.IsNullOrEmpty(AttachItem.FileName))
                                        {
                                            strFileNameWithoutExtension = AttachItem.FileName.Substring(0, AttachItem.FileName.LastIndexOf('.'));
                                            strAttachmentFileExtension = AttachItem.FileName.Substring(AttachItem.FileName.LastIndexOf('.'));

                                            // Extension is overwritten only when it already had a
                                            // value.
                                            if (!string.IsNullOrEmpty(AttachItem.Extension)) AttachItem.Extension = strAttachmentFileExtension;

                                        }
                                        else if (!string.IsNullOrEmpty(AttachItem.DisplayName))
                                        {
                                            strFileNameWithoutExtension = AttachItem.DisplayName.Substring(0, AttachItem.FileName.LastIndexOf('.'));
                                            strAttachmentFileExtension = AttachItem.FileName.Substring(AttachItem.DisplayName.LastIndexOf('.'));

                                            if (!string.IsNullOrEmpty(AttachItem.Extension)) AttachItem.Extension = strAttachmentFileExtension;
                                        }
                                        else if (!string.IsNullOrEmpty(AttachItem.FileNameLong))
                                        {
                                            strFileNameWithoutExtension = AttachItem.FileNameLong.Substring(0, AttachItem.FileNameLong.LastIndexOf('.'));
                                            strAttachmentFileExtension = AttachItem.FileName.Substring(AttachItem.FileName.LastIndexOf('.'));

                                            if (!string.IsNullOrEmpty(AttachItem.Extension)) AttachItem.Extension = strAttachmentFileExtension;
                                        }

                                    }
                                    catch (Exception)
                                    {

                                    }
                                }

                                // Each attachment falls into one of three branches: embedded (a
                                // nested Mail or other embedded data), hidden (an inline part
                                // referenced from the HTML), or a regular file attachment.
                                if (AttachItem.IsEmbeded)
                                {
                                    // An embedded Mail is recognised by comparing its lowercased
                                    // full type name with the Mail type's name.
                                    if (AttachItem.EmbeddedMessage != null && AttachItem.EmbeddedMessage.GetType().ToString().ToLower().Equals("torteza.sysmessagingitems.mail"))
                                    {
                                        int count = 1;
                                        // The nested file goes into the output EML's folder, not
                                        // into p_tempFolderPath. The extension defaults to .eml
                                        // and the base name to "Untitled".
                                        string tempPath = Path.GetDirectoryName(p_emlFilePath);
                                        if (string.IsNullOrEmpty(strAttachmentFileExtension))
                                        {
                                            strAttachmentFileExtension = ".eml";
                                        }

                                        if (string.IsNullOrEmpty(strFileNameWithoutExtension))
                                            strFileNameWithoutExtension = "Untitled";

                                        TempAttachmentfilePath = tempPath + "\\" + strFileNameWithoutExtension + strAttachmentFileExtension;
                                        // Avoids overwriting existing files. If "Untitled.eml"
                                        // exists, "Untitled1.eml" is tried next, then
                                        // "Untitled2.eml", and so on.
                                        while (File.Exists(TempAttachmentfilePath))
                                        {
                                            TempAttachmentfilePath = tempPath + "\\" + strFileNameWithoutExtension + count++ + strAttachmentFileExtension;
                                        }

                                        Mail m = (Mail)AttachItem.EmbeddedMessage;

                                        // A .msg extension gives an MSG conversion and anything
                                        // else an EML conversion. Passing 1 keeps the nested call
                                        // from deleting temporary files that this call still has
                                        // to read.
                                        if (strAttachmentFileExtension == ".msg")
                                        {
                                            eachRes = convertEmailItemToMsg(ref m, TempAttachmentfilePath, p_tempFolderPath, 1);
                                        }
                                        else
                                        {
                                            eachRes = convertEmailItemToEml(ref m, TempAttachmentfilePath, p_tempFolderPath, 1);
                                        }

                                        // After a successful conversion the file's bytes are
                                        // attached under the cleaned FileName. Extension is
                                        // appended when FileName does not already end with it, so
                                        // "Report" with ".msg" becomes "Report.msg". With no
                                        // FileName nothing is attached, but the path is still
                                        // recorded and counted.
                                        if (eachRes)
                                        {
                                            if (!string.IsNullOrEmpty(AttachItem.FileName))
                                            {
                                                if (!string.IsNullOrEmpty(AttachItem.Extension) && !AttachItem.FileName.EndsWith(AttachItem.Extension))
                                                {
                                                    email.AddDataAttachment(removeInvalidChar(AttachItem.FileName) + AttachItem.Extension, File.ReadAllBytes(TempAttachmentfilePath));
                                                }
                                                else
                                                {
                                                    email.AddDataAttachment(removeInvalidChar(AttachItem.FileName), File.ReadAllBytes(TempAttachmentfilePath));
                                                }
                                            }
                                            // The path is recorded for deletion by the outermost
                                            // call's finally block.
                                            m_tempPathAttachment.Add(TempAttachmentfilePath);
                                            finalCount++;
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Non-Mail embedded content is attached from its byte
                                            // array when it has one. If the cleaned FileName has
                                            // no extension, ".eml" is appended, and this also
                                            // changes the item's FileName.
                                            if (AttachItem.AsArray != null)
                                            {
                                                string sAttExtention = GetFileExtension(removeInvalidChar(AttachItem.FileName));
                                                if (String.IsNullOrEmpty(sAttExtention))
                                                {
                                                    // .eml extension missing from content
                                                    sAttExtention = ".eml";
                                                    AttachItem.FileName = AttachItem.FileName + sAttExtention;
                                                }
                                                email.AddDataAttachment(removeInvalidChar(AttachItem.FileName), AttachItem.AsArray);
                                            }
                                            else
                                            {
                                                // Without in-memory data the attachment is read from
                                                // Attachment_Path. A missing file is logged with its
                                                // names and counted as skipped.
                                                if (File.Exists(AttachItem.Attachment_Path))
                                                {
                                                    string extn = Path.GetExtension(removeInvalidChar(AttachItem.FileName));
                                                    // FileName without an extension gets Extension
                                                    // appended, for example "scan" with ".png" gives
                                                    // "scan.png".
                                                    if (string.IsNullOrEmpty(extn))
                                                        email.AddDataAttachment(removeInvalidChar(AttachItem.FileName) + AttachItem.Extension, File.ReadAllBytes(AttachItem.Attachment_Path));
                                                    else
                                                        email.AddDataAttachment(removeInvalidChar(AttachItem.FileName), File.ReadAllBytes(AttachItem.Attachment_Path));
                                                    finalCount++;
                                                }
                                                else
                                                {
                                                    m_objLogFile.Debug("################### Attachment Object Got Skipped in EML");
                                                    if (!string.IsNullOrEmpty(AttachItem.FileName))
                                                    {
                                                        m_objLogFile.Debug("File Name =>" + AttachItem.FileName);
                                                    }
                                                    else
                                                        m_objLogFile.Debug("File Name Not Present !!!!!!!!!!!");

                                                    if (!string.IsNullOrEmpty(AttachItem.DisplayName))
                                                    {
                                                        m_objLogFile.Debug("Display Name =>" + AttachItem.DisplayName);
                                                    }
                                                    else
                                                        m_objLogFile.Debug("Display Name Not Present !!!!!!!!!!!");

                                                    if (AttachItem.EmbeddedMessage != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(AttachItem.EmbeddedMessage.GetType().ToString()))
                                                        {
                                                            m_objLogFile.Debug("This item is currently not supported for Export");
                                                            m_objLogFile.Debug("Item type =>" + AttachItem.EmbeddedMessage.GetType().ToString());
                                                        }
                                                    }

                                                    skipCount++;
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            m_objLogFile.Error(e.Message + "\n" + e.StackTrace);
                                        }
                                    }
                                }
                                else if (AttachItem.Hidden)
                                {
                                    // The related part's Content-ID, returned by AddRelatedData,
                                    // replaces every textual occurrence of the original ContentID
                                    // in the HTML, so inline references point to the new part.
                                    // This depends on HtmlContent having been chosen before the
                                    // loop, and on the HTML body being added only after it.
                                    string conID = email.AddRelatedData(removeInvalidChar(AttachItem.FileName), AttachItem.AsArray);
                                    if (!string.IsNullOrEmpty(HtmlContent) && !string.IsNullOrEmpty(AttachItem.ContentID))
                                        HtmlContent = HtmlContent.Replace(AttachItem.ContentID, conID);

                                    inlineAttach++;
                                }
                                else
                                {
                                    // The extension is added when the cleaned name does not end
                                    // with it. With no extension the name is kept.
                                    if (!string.IsNullOrEmpty(strAttachmentFileExtension) && !removeInvalidChar(AttachItem.FileName).EndsWith(strAttachmentFileExtension))
                                    {
                                        // For example, FileName "report" with extension ".pdf" is
                                        // attached as "report.pdf".
                                        email.AddDataAttachment(removeInvalidChar(AttachItem.FileName) + strAttachmentFileExtension, AttachItem.AsArray);
                                        finalCount++;
                                    }
                                    else
                                    {
                                        email.AddDataAttachment(removeInvalidChar(AttachItem.FileName), AttachItem.AsArray);
                                        finalCount++;
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                m_objLogFile.Error(err.Message + "\n" + err.StackTrace);
                            }
                        }

                    }

                    // Debug summary of the three attachment counters.
                    m_objLogFile.Debug("XXXXXX Attachment in Eml NOT added XXXXXXX  => " + skipCount.ToString());
                    m_objLogFile.Debug("!!!!!!!! Attachment in Eml ADDED !!!!!!!!!  =>  " + finalCount.ToString());
                    m_objLogFile.Debug("###########Inline body Image attachment   =>  " + inlineAttach.ToString());
                }

                // To Convert Body
                if (!string.IsNullOrEmpty(HtmlContent))
                {
                    email.AddHtmlAlternativeBody(HtmlContent);
                }
                else if (!string.IsNullOrEmpty(p_emailItem.Body))
                {
                    email.Body = p_emailItem.Body;
                }
                else if (!string.IsNullOrEmpty(rtfHtmlString))
                {
                    email.Body = rtfHtmlString;
                }
                else if (!string.IsNullOrEmpty(p_emailItem.BodyPrefix))
                {
                    email.Body = p_emailItem.BodyPrefix;
                }

                // To Set Character Set for BOdy Type
                if (!string.IsNullOrEmpty(charSet))
                    email.Charset = charSet;
                else
                    email.Charset = "utf-8";

                // BCC, CC and To share one pattern. Values containing "CN=" are split on commas,
                // or on semicolons when there are no commas; each part loses its quotes, gets ";"
                // appended, and is passed as both name and address. A "CN=" value with neither
                // separator adds nothing.
                if (!string.IsNullOrEmpty(p_emailItem.BCC))
                {
                    if (p_emailItem.BCC.Contains("CN="))
                    {
                        if (p_emailItem.BCC.Contains(","))
                        {
                            string[] bcc = p_emailItem.BCC.ToString().Split(',');
                            foreach (var item in bcc)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    string tmpBCC = item.Replace("\"", "") + ";";
                                    email.AddBcc(tmpBCC, tmpBCC);
                                }
                            }
                        }
                        else if (p_emailItem.BCC.Contains(";"))
                        {
                            string[] bcc = p_emailItem.BCC.ToString().Split(';');
                            foreach (var item in bcc)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    string tmpBCC = item.Replace("\"", "") + ";";
                                    email.AddBcc(tmpBCC, tmpBCC);
                                }
                            }
                        }
                    }
                    else if (p_emailItem.BCC.Contains(";") || p_emailItem.BCC.Contains(","))
                    {
                        email.AddHeaderField("BCC", p_emailItem.BCC);
                        isBCCThere = true;
                    }
                    else
                        email.AddMultipleBcc(p_emailItem.BCC);
                }

                if (!string.IsNullOrEmpty(p_emailItem.CC))
                {
                    // Same splitting as BCC. CC needs no flag, because nothing is added to the
                    // file after saving.
                    if (p_emailItem.CC.Contains("CN="))
                    {
                        if (p_emailItem.CC.Contains(","))
                        {
                            string[] cc = p_emailItem.CC.ToString().Split(',');
                            foreach (var item in cc)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    string tmpCC = item.Replace("\"", "") + ";";
                                    email.AddCC(tmpCC, tmpCC);
                                }
                            }
                        }
                        else if (p_emailItem.CC.Contains(";"))
                        {
                            string[] cc = p_emailItem.CC.ToString().Split(';');
                            foreach (var item in cc)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    string tmpCC = item.Replace("\"", "") + ";";
                                    email.AddCC(tmpCC, tmpCC);
                                }
                            }
                        }
                    }
                    else if (p_emailItem.CC.Contains(";") || p_emailItem.CC.Contains(","))
                    {
                        // A plain CC list is written as a raw header field.
                        email.AddHeaderField("CC", p_emailItem.CC);
                    }
                    else
                        email.AddMultipleCC(p_emailItem.CC);
                }

                if (!string.IsNullOrEmpty(p_emailItem.To))
                {
                    // Same splitting as BCC and CC.
                    if (p_emailItem.To.Contains("CN="))
                    {
                        if (p_emailItem.To.Contains(","))
                        {
                            string[] arrTo = p_emailItem.To.ToString().Split(',');
                            foreach (var item in arrTo)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    string tmpTo = item.Replace("\"", "") + ";";
                                    email.AddTo(tmpTo, tmpTo);
                                }
                            }
                        }
                        else if (p_emailItem.To.Contains(";"))
                        {
                            string[] arrTo = p_emailItem.To.ToString().Split(';');
                            foreach (var item in arrTo)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    string tmpTo = item.Replace("\"", "") + ";";
                                    email.AddTo(tmpTo, tmpTo);
                                }
                            }
                        }
                    }
                    else if (p_emailItem.To.Contains(";") || p_emailItem.To.Contains(","))
                    {
                        p_emailItem.To = p_emailItem.To.TrimEnd();
                        p_emailItem.To = p_emailItem.To.Trim(';');
                        email.AddHeaderField("TO", p_emailItem.To);
                    }
                    else
                    {
                        email.AddMultipleTo(p_emailItem.To);
                    }
                }


                // When there is no sender address, the sender name is used as both the From value
                // and the display name.
                if (!string.IsNullOrEmpty(p_emailItem.SenderEmailAddress))
                {
                    email.From = p_emailItem.SenderEmailAddress;
                    email.FromName = p_emailItem.SenderName;
                }
                else
                {
                    email.From = p_emailItem.SenderName;
                    email.FromName = p_emailItem.SenderName;
                }

                if (!string.IsNullOrEmpty(p_emailItem.Subject))
                    email.Subject = p_emailItem.Subject;

                try
                {
                    // Only the three ImportanceType values add an X-Priority header. Any other
                    // value adds nothing, and errors are ignored.
                    switch (p_emailItem.Importance)
                    {
                        case (int)ImportanceType.LOW:
                            email.AddHeaderField("X-Priority", "Low");
                            break;
                        case (int)ImportanceType.NORMAL:
                            email.AddHeaderField("X-Priority", "Normal");
                            break;
                        case (int)ImportanceType.HIGH:
                            email.AddHeaderField("X-Priority", "High");
                            break;
                    }
                }
                catch (Exception)
                {
                }

                // To Save EML 
                if (email.SaveEml(p_emlFilePath))
                {
                    // Add BCC to the created EML file
                    if (!string.IsNullOrEmpty(p_emailItem.BCC))
                    {
                        if (!isBCCThere)
                        {
                            string[] contents = File.ReadAllLines(p_emlFilePath);
                            p_emailItem.BCC = p_emailItem.BCC.Replace(" ", "");
                            contents[0] = "Bcc : " + p_emailItem.BCC.Trim() + Environment.NewLine + contents[0];
                            File.WriteAllLines(p_emlFilePath, contents);
                        }

                    }

                    // True only after the save, and any Bcc rewrite, have completed.
                    bFlag = true;
                }
                else
                    bFlag = false;

                if (email != null)
                {
                    // The Chilkat object is released once the file has been written.
                    email.Dispose();
                    email = null;
                }
            }
            catch (Exception err)
            {
                // Any exception is logged, and the result stays false unless the save had already
                // succeeded.
                m_objLogFile.Error(err.Message + "\n" + err.StackTrace);
            }
            finally
            {
                // Skipped on recursive calls so that files of embedded attachments are still available to the outer conversion
                if (isRecursive == 0)
                {
                    // Deletes every recorded nested-message file. Failures such as a file that is
                    // already gone or locked are ignored, one file at a time.
                    if (m_tempPathAttachment != null)
                    {
                        foreach (var item in m_tempPathAttachment)
                        {
                            try
                            {
                                File.Delete(item);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

            }

            return bFlag;
        }
    }
}
