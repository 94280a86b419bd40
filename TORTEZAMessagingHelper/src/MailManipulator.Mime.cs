/*
 * Turns a Mail item into message text or files, and turns MIME text back into a Mail item.
 * GenerateMIME builds the message with Chilkat: date, transport headers, Message-ID, an HTML body
 * taken from raw bytes, an HTML string or RTF, then attachments, recipients, sender, subject and
 * X-Priority, and returns GetMime as a string. Embedded Mail attachments are first written to
 * uniquely named files beside the target path. Those paths go into the shared m_tempPathAttachment
 * list, which only a call with isRecursive equal to 0 deletes afterwards. The bool overload of
 * convertEmailItemToEml writes an EML file with MailBee, and convertMailToMSG_2 turns an EML file
 * into a Unicode MSG with Aspose. GenerateMailFromMIME parses MIME with Chilkat and returns
 * whatever m_objMail holds after CreateSysMailUsingChilkat has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aspose.Email;
using Aspose.Email.Mapi;
using System.Runtime.InteropServices;
using TORTEZA.SysMessagingItems;
using log4net;
using Logger;
using System.IO;
using MailBee.Mime;
using System.Security.Cryptography.X509Certificates;
using ExifLib;
using System.Windows.Forms;
using Chilkat;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.Security.Cryptography;
using MailExaminerCommon;
using Itenso.Rtf;
using Itenso.Rtf.Parser;
using System.Net.Mail;
using Itenso.Rtf.Interpreter;
using Itenso.Rtf.Converter.Image;
using iTextSharp.text.pdf;
using Itenso.Rtf.Converter.Html;
using Itenso.Rtf.Support;
using System.Runtime.CompilerServices;

namespace TORTEZA.MessagingHelper
{
    public partial class MailManipulator
    {
        #region Create MIME/EML And  MSG From Email Item i.e. SYSMail

        /// <summary>
        /// Builds MIME text for p_emailItem in one Chilkat.Email object and returns it as a string.
        /// Every failure inside the main try is logged and leaves the result empty. p_emlFilePath
        /// is only used for its directory, where embedded messages are written. isRecursive decides
        /// whether the temporary files listed in m_tempPathAttachment are deleted when the method
        /// finishes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GenerateMIME(Mail p_emailItem, string p_emlFilePath, string p_tempFolderPath, int isRecursive = 0)
        {
            bool bReturnValue = false;
            Hashtable htInternetHeaderProp = new Hashtable();

            // Holds the HTML that becomes the alternative body. It is set by one of the three body
            // branches, and the inline attachment step can rewrite its content IDs.
            string strHTMLBody = null;
            string strCharSet = string.Empty;
            // Receives the HTML converted from RTF. On that path it is copied into strHTMLBody
            // whenever it is non-empty.
            string strBodyHtml = "";
            bool isMultipartAlternative = false;
            // Starts empty, so any exception before GetMime makes the method return an empty
            // string rather than null.
            string strRFC822Eml = string.Empty;


            try
            {
                Chilkat.Email objEmail = new Chilkat.Email();
                string strXPriority = "X-Priority";

                string strMessageIDHeader;

                #region Set received date

                // The date comes from SentOn when it is set, otherwise from ReceivedDateTime. When
                // both equal DateTime.MinValue, no date is assigned here.
                if (p_emailItem.SentOn != System.DateTime.MinValue)
                {
                    // Marks the value as local time without shifting it, so Chilkat reads the
                    // stored clock time as the local date.
                    System.DateTime DT = System.DateTime.SpecifyKind(p_emailItem.SentOn, DateTimeKind.Local);
                    objEmail.LocalDate = DT;
                }
                else
                {
                    if (p_emailItem.ReceivedDateTime != System.DateTime.MinValue)
                    {
                        System.DateTime DT = System.DateTime.SpecifyKind(p_emailItem.ReceivedDateTime, DateTimeKind.Local);
                        objEmail.LocalDate = DT;
                    }
                }
                #endregion


                // Raw transport headers take priority. They are parsed into the item's dictionary
                // and then copied onto the message, so headers already held in the dictionary are
                // used only when no raw header text exists.
                if ((!string.IsNullOrEmpty(p_emailItem.TransportMessageHeader)))
                {
                    bool flag = false;
                    // Because this is an out argument, the item's dictionary is replaced by the
                    // one getInternetHeaderProps builds, and no earlier entries are merged in.
                    getInternetHeaderProps(p_emailItem.TransportMessageHeader, out p_emailItem.m_dictInternetHeaderProps, flag);
                    addDictValuesToEmlHeader(p_emailItem.m_dictInternetHeaderProps, ref objEmail, flag);
                }
                else if (p_emailItem.m_dictInternetHeaderProps != null && p_emailItem.m_dictInternetHeaderProps.Count > 0)
                {
                    addDictValuesToEmlHeader(p_emailItem.m_dictInternetHeaderProps, ref objEmail, false);
                }

                // Creates an empty dictionary so that the Message-ID check below and later callers
                // never dereference null.
                if (p_emailItem.m_dictInternetHeaderProps == null)
                    p_emailItem.m_dictInternetHeaderProps = new Dictionary<string, ArrayList>();

                strMessageIDHeader = "Message-ID";
                // Adds a Message-ID only when the header set lacks one. The same list is written
                // into the message and stored in the item's dictionary, so a second run does not
                // add it again.
                if (!p_emailItem.m_dictInternetHeaderProps.ContainsKey(strMessageIDHeader))
                {
                    Dictionary<string, ArrayList> dictEmailMessageId = new Dictionary<string, ArrayList>();
                    ArrayList oEmailMessageId = new ArrayList();
                    if (!(string.IsNullOrEmpty(p_emailItem.InternetMessageID)))
                        oEmailMessageId.Add(p_emailItem.InternetMessageID);
                    else
                    {
                        // With no InternetMessageID, an empty value is still added, so the header
                        // key exists in the dictionary afterwards.
                        oEmailMessageId.Add("");
                    }
                    dictEmailMessageId.Add(strMessageIDHeader, oEmailMessageId);
                    addDictValuesToEmlHeader(dictEmailMessageId, ref objEmail, false);
                    p_emailItem.m_dictInternetHeaderProps.Add(strMessageIDHeader, oEmailMessageId);
                }

                #region Handling BodyHtml

                // Raw HTML bytes take precedence over the HTMLBody string and the RTF body. Only
                // the first non-empty source in that order supplies strHTMLBody.
                if ((p_emailItem.ByteArrHtmlBody != null) && (p_emailItem.ByteArrHtmlBody.Length != 0))
                {
                    // The bytes are first read as UTF-8 only so that getCharSet can find a charset
                    // name in the text. The real decoding happens below, once the encoding is
                    // chosen.
                    string strBody = new UTF8Encoding().GetString(p_emailItem.ByteArrHtmlBody);
                    strCharSet = getCharSet(strBody);
                    Encoding objEncoding = null;

                    // A positive InternetCodepage wins over the charset found in the text. If .NET
                    // does not know that code page, the exception is swallowed, objEncoding stays
                    // null, and UTF-8 is used below.
                    if (p_emailItem.InternetCodepage > 0)
                    {
                        try
                        {
                            objEncoding = Encoding.GetEncoding(p_emailItem.InternetCodepage);
                            // The body charset becomes the encoding's BodyName. For example, code
                            // page 65001 yields "utf-8", which the Charset assignment near the end
                            // then puts on the message.
                            strCharSet = objEncoding.BodyName;
                        }
                        catch (System.Exception) { }
                    }
                    else if (strCharSet.Contains("utf-8") || strCharSet.Contains("unicode") || (strCharSet.Trim() == ""))
                        objEncoding = Encoding.GetEncoding("utf-8");
                    else
                    {
                        // GetEncoding throws for a charset name .NET does not know. UTF-8 is then
                        // used for decoding and as the body charset.
                        try
                        {
                            objEncoding = Encoding.GetEncoding(strCharSet);
                            objEmail.Charset = strCharSet;
                        }
                        catch (System.Exception)
                        {
                            strCharSet = "utf-8";
                        }
                    }
                    
                    // This covers the unknown code page and unknown charset cases, so decoding
                    // below never runs with a null encoding.
                    if (objEncoding == null)
                        objEncoding = Encoding.GetEncoding("utf-8");

                    // Decodes the full byte array again with the chosen encoding. Text read as
                    // UTF-8 above served only for charset detection.
                    strHTMLBody = objEncoding.GetString(p_emailItem.ByteArrHtmlBody);

                }

                else if (!(string.IsNullOrEmpty(p_emailItem.HTMLBody))) // at least one is not empty
                {
                    // Takes the charset from the HTML string itself. The string is used as it is,
                    // with no re-encoding.
                    strCharSet = getCharSet(p_emailItem.HTMLBody);
                    strHTMLBody = p_emailItem.HTMLBody;
                }
                else if ((!(string.IsNullOrEmpty(p_emailItem.RTFBody))))
                {
                    // Converts RTF to HTML with the Itenso RTF parser, interpreter and HTML
                    // converter, using an image adapter configured from ProgramSettings. Any
                    // exception leaves strHTMLBody null, and the method then falls back to a plain
                    // body.
                    try
                    {
                        ProgramSettings objSettings = new ProgramSettings();
                        // Create the image adapter:
                        RtfVisualImageAdapter imageAdapter = new RtfVisualImageAdapter(
                        objSettings.ImageFileNamePattern, objSettings.ImageFormat);


                        // On this path strHTMLBody is set from the HTML converted from RTF, which
                        // is also stored in HTMLBody, or else by the Aspose fallback.
                        IRtfGroup rtfDocumentRoot = null;
                        // Always true inside this branch, since the outer condition already
                        // checked RTFBody.
                        if (!(string.IsNullOrEmpty(p_emailItem.RTFBody)))
                            rtfDocumentRoot = ParseRtf(p_emailItem.RTFBody);
                        IRtfDocument rtfDocument = InterpretRtf(rtfDocumentRoot, imageAdapter);
                        // Parse, interpret and convert must run in this order. Each step consumes
                        // the previous result, and the image adapter is shared between
                        // interpretation and conversion.
                        strBodyHtml = ConvertHtml(rtfDocument, imageAdapter);

                        // A non-empty conversion result is also written back to the item's
                        // HTMLBody, so the caller's Mail object carries the HTML afterwards.
                        if (!string.IsNullOrEmpty(strBodyHtml))
                        {
                            p_emailItem.HTMLBody = strBodyHtml;
                            strHTMLBody = strBodyHtml;
                        }
                        else
                        {
                            // When the Itenso conversion yields nothing, Aspose's MapiMessage
                            // turns the RTF body into HTML. That result is stored on the item and
                            // used as the body.
                            MapiMessage mapiMsgNew = new MapiMessage();
                            mapiMsgNew.SetBodyContent(p_emailItem.RTFBody, Aspose.Email.Mapi.BodyContentType.Rtf);
                            p_emailItem.HTMLBody = mapiMsgNew.BodyHtml;
                            strHTMLBody = p_emailItem.HTMLBody;
                            // The temporary MapiMessage is disposed only when no exception occurs.
                            // An exception skips this line and lands in the catch below.
                            mapiMsgNew.Dispose();
                        }
                    }
                    catch (System.Exception) { }
                }

                #endregion Handling BodyHtml


                #region Handling Attachments

                // Each attachment is handled on its own, with its own catch. One failing
                // attachment is logged and skipped while the loop continues. The counters feed the
                // debug summary after the loop.
                if (p_emailItem.Attachments != null && p_emailItem.Attachments.Count > 0)
                {
                    string strFile = string.Empty;
                    string strExtension = string.Empty;
                    string strNewPath = string.Empty;
                    string strOldPath = string.Empty;
                    bool isTemporary = false;
                    int nNotAdded = 0;
                    int nInlineAttachment = 0;
                    int nAdded = 0; ;
                    // The list is created lazily and shared across calls. Embedded message files
                    // written below are added to it so the cleanup in finally can delete them.
                    if (m_tempPathAttachment == null)
                        m_tempPathAttachment = new List<string>();

                    m_objLogFile.Debug("Total Attachment Count =>" + p_emailItem.Attachments.Count.ToString());


                    //Attachment Handling
                    foreach (TORTEZA.SysMessagingItems.Attachment objAttachments in p_emailItem.Attachments)
                        if (objAttachments != null)
                        {
                            try
                            {
                                #region Get File and Extension

                                // #1 try to Read extension from Objet property 
                                strExtension = objAttachments.Extension;
                                // Works out a file stem (strFile) and an extension (strExtension)
                                // for the attachment. The fallback parsing in the catch below runs
                                // only if something in this block throws.
                                try
                                {
                                    string strFileName = string.Empty;
                                    // #2 if Extension not found , check if attachment path is present , if yes read it from attachmentPAth


                                    if ((string.IsNullOrEmpty(strExtension)) && !((string.IsNullOrEmpty(objAttachments.Attachment_Path))))
                                    {
                                        // Fallback extension taken from the attachment's path.
                                        // Path.GetExtension includes the dot, for example ".pdf".
                                        strExtension = Path.GetExtension(objAttachments.Attachment_Path);
                                    }

                                    // #3 build a unique file name from the extension of the attachment or its file name


                                    if (!string.IsNullOrEmpty(objAttachments.Extension))
                                    {
                                        // The generated name is a fresh GUID plus the extension,
                                        // for example "<guid>.pdf". The stem computed below is
                                        // therefore the GUID, not the attachment's own name.
                                        strFileName = Guid.NewGuid().ToString() + objAttachments.Extension;
                                    }
                                    else if (!string.IsNullOrEmpty((Path.GetExtension(objAttachments.FileName))))
                                    {
                                        strFileName = Guid.NewGuid().ToString() + (Path.GetExtension(objAttachments.FileName));

                                    }
                                    // Runs only if neither Extension nor FileName supplied an
                                    // extension. The Extension test inside repeats the first one,
                                    // so in practice only DisplayName's extension is tried here.
                                    if (string.IsNullOrEmpty(strFileName))
                                    {
                                        if (!string.IsNullOrEmpty(objAttachments.Extension))
                                        {
                                            strFileName = Guid.NewGuid().ToString() + objAttachments.Extension;
                                        }
                                        else if (!string.IsNullOrEmpty((Path.GetExtension(objAttachments.DisplayName))))
                                        {
                                            strFileName = Guid.NewGuid().ToString() + (Path.GetExtension(objAttachments.DisplayName));

                                        }
                                    }

                                    // Invalid characters are stripped before the stem is taken, so
                                    // strFile contains only what removeInvalidChar keeps.
                                    strFileName = removeInvalidChar(strFileName);

                                    // The stem is everything before the last dot. For "<guid>.msg"
                                    // that is the GUID. A name without a dot is used whole.
                                    if (strFileName.Contains("."))
                                        strFile = strFileName.Substring(0, strFileName.LastIndexOf("."));
                                    else
                                        strFile = strFileName;
                                }
                                catch (System.Exception)
                                {
                                    // Runs only after an exception above. It takes stem and
                                    // extension from FileName, DisplayName or FileNameLong in that
                                    // order, and any further exception leaves the earlier values
                                    // in place.
                                    try
                                    {

                                        if (!string.IsNullOrEmpty(objAttachments.FileName))
                                        {
                                            // The stem is the text before the last dot and the
                                            // extension the text from it. A name without a dot
                                            // makes LastIndexOf return -1, Substring throws, and
                                            // the empty catch below swallows it.
                                            strFile = (objAttachments.FileName).Substring(0, objAttachments.FileName.LastIndexOf('.'));
                                            strExtension = objAttachments.FileName.Substring((objAttachments.FileName.LastIndexOf('.')));  //Will also work Just check for zero case
                                            if (!string.IsNullOrEmpty(objAttachments.Extension))
                                                objAttachments.Extension = strExtension;
                                        }
                                        else if (!string.IsNullOrEmpty(objAttachments.DisplayName))
                                        {
                                            strFile = objAttachments.DisplayName.Substring(0, objAttachments.FileName.LastIndexOf('.'));
                                            strExtension = (objAttachments.FileName).Substring((objAttachments.DisplayName.LastIndexOf('.')));  //Will also work Just check for zero case
                                            if (!string.IsNullOrEmpty(objAttachments.Extension))
                                                objAttachments.Extension = strExtension;
                                        }
                                        else if (!string.IsNullOrEmpty(objAttachments.FileNameLong))
                                        {
                                            strFile = objAttachments.FileNameLong.Substring(0, objAttachments.FileNameLong.LastIndexOf('.'));
                                            strExtension = objAttachments.FileName.Substring((objAttachments.FileName.LastIndexOf('.')));  //Will also work Just check for zero case
                                            if (!string.IsNullOrEmpty(objAttachments.Extension))
                                                objAttachments.Extension = strExtension;
                                        }
                                    }
                                    catch (System.Exception) { }
                                }
                                #endregion Get File and Extension

                                #region Embbeded Attachment

                                // Embedded items come first. A Mail object is serialised to its
                                // own file, and other embedded items are attached from their bytes
                                // or from their path on disk.
                                if (objAttachments.IsEmbeded)
                                {
                                    // Compares the runtime type's full name in lower case, so only
                                    // objects whose exact type is TORTEZA.SysMessagingItems.Mail
                                    // take this branch. Any other type goes to the else branch.
                                    if ((objAttachments.EmbeddedMessage != null) &&
                                        ((objAttachments.EmbeddedMessage).GetType().ToString().ToLower().Equals(@"torteza.sysmessagingitems.mail")))
                                    {
                                        int nCount = 1;
                                        string strDir = Path.GetDirectoryName(p_emlFilePath);
                                        // Without a known extension, the embedded message is
                                        // written as an EML file. Only ".msg" selects the MSG
                                        // writer below.
                                        if (string.IsNullOrEmpty(strExtension))
                                        {
                                            strExtension = ".eml";
                                        }

                                        if (string.IsNullOrEmpty(strFile))
                                            strFile = "Untitled";
                                        // The file is placed in the directory of p_emlFilePath, so
                                        // that path must have a directory part.
                                        strNewPath = strDir + "\\" + strFile + strExtension;
                                        // Finds a free file name by appending a counter. With dir
                                        // C:\out, stem "Report" and ".eml": if Report.eml exists,
                                        // Report1.eml is tried, then Report2.eml, and so on.
                                        while (File.Exists(strNewPath))
                                        {
                                            strNewPath = strDir + "\\" + strFile + (nCount++).ToString() + strExtension;
                                        }
                                        Mail ItemMail = (Mail)objAttachments.EmbeddedMessage;



                                        // The comparison is case-sensitive, so ".MSG" is written
                                        // as EML.
                                        if (strExtension == ".msg")
                                        {
                                            isTemporary = convertEmailItemToMsg(ref ItemMail, strNewPath, p_tempFolderPath, 1);
                                        }
                                        else
                                            isTemporary = convertEmailItemToEml(ref ItemMail, strNewPath, p_tempFolderPath, 1);
                                        // A true result means the embedded file was written. The
                                        // file is attached only when the attachment has a
                                        // FileName, but it is still recorded for deletion and
                                        // counted as added.
                                        if (isTemporary)
                                        {

                                            if (!string.IsNullOrEmpty(objAttachments.FileName))
                                            {
                                                // Appends Extension when FileName does not already
                                                // end with it. For example, "Minutes" with ".eml" is
                                                // attached as "Minutes.eml".
                                                if ((!string.IsNullOrEmpty(objAttachments.Extension)) && (!objAttachments.FileName.EndsWith(objAttachments.Extension)))
                                                {
                                                    objEmail.AddDataAttachment(removeInvalidChar(objAttachments.FileName) + objAttachments.Extension, File.ReadAllBytes(strNewPath));
                                                }
                                                else
                                                {
                                                    objEmail.AddDataAttachment(removeInvalidChar(objAttachments.FileName), File.ReadAllBytes(strNewPath));
                                                }

                                            }

                                            // Recorded so that the outermost call deletes the file
                                            // in its finally block. The bytes have already been
                                            // read into the message by then.
                                            m_tempPathAttachment.Add(strNewPath);
                                            nAdded++;
                                        }
                                    }
                                    else
                                    {

                                        try
                                        {
                                            // An embedded item that is not a Mail is attached from
                                            // its byte array. Only when there are no bytes is a
                                            // file on disk tried.
                                            if (objAttachments.AsArray != null)
                                            {
                                                //Check for extension
                                                string strExtenionForAttach = GetFileExtension(removeInvalidChar(objAttachments.FileName));
                                                // A name without an extension gets ".eml". This
                                                // changes the attachment object's FileName as well;
                                                // for example, "Forwarded" becomes "Forwarded.eml".
                                                if (string.IsNullOrEmpty(strExtenionForAttach))
                                                {
                                                    strExtenionForAttach = ".eml";
                                                    objAttachments.FileName += strExtenionForAttach;
                                                }

                                                objEmail.AddDataAttachment(removeInvalidChar(objAttachments.FileName), objAttachments.AsArray);
                                            }
                                            else //MS Outlook Path
                                            {
                                                // Without in-memory bytes, the content must exist at
                                                // Attachment_Path. Otherwise the attachment is
                                                // logged as skipped and counted in nNotAdded.
                                                if (File.Exists(objAttachments.Attachment_Path))
                                                {
                                                    //Check for extension
                                                    string strExtenionForAttach = Path.GetExtension(removeInvalidChar(objAttachments.FileName));
                                                    // Extension is appended only when the cleaned
                                                    // FileName has none, so "notes" with Extension
                                                    // ".txt" becomes "notes.txt".
                                                    if (string.IsNullOrEmpty(strExtenionForAttach))
                                                        objEmail.AddDataAttachment(removeInvalidChar(objAttachments.FileName) + objAttachments.Extension, File.ReadAllBytes(objAttachments.Attachment_Path));
                                                    else
                                                        objEmail.AddDataAttachment(removeInvalidChar(objAttachments.FileName), File.ReadAllBytes(objAttachments.Attachment_Path));

                                                    nAdded++;
                                                }
                                                else
                                                {
                                                    // Logs file name, display name and embedded type to
                                                    // identify the skipped item. Nothing is added to the
                                                    // message on this path.
                                                    m_objLogFile.Debug("################### Attachment Object Got Skipped in EML");

                                                    if (!string.IsNullOrEmpty(objAttachments.FileName))
                                                    {
                                                        m_objLogFile.Debug("File Name =>" + objAttachments.FileName);
                                                    }
                                                    else
                                                        m_objLogFile.Debug("File Name Not Present !!!!!!!!!!!");
                                                    if (!string.IsNullOrEmpty(objAttachments.DisplayName))
                                                    {
                                                        m_objLogFile.Debug("Display Name =>" + objAttachments.DisplayName);
                                                    }
                                                    else
                                                        m_objLogFile.Debug("Display Name Not Present !!!!!!!!!!!");

                                                    if (objAttachments.EmbeddedMessage != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(objAttachments.EmbeddedMessage.GetType().ToString()))
                                                        {
                                                            m_objLogFile.Debug("This item is currently not supported for Export");
                                                            m_objLogFile.Debug("Item type =>" + objAttachments.EmbeddedMessage.GetType().ToString());

                                                        }
                                                    }
                                                    nNotAdded++;
                                                }
                                            }
                                        }
                                        catch (System.Exception exx)
                                        {
                                            m_objLogFile.Error(exx.Message + "\n" + exx.StackTrace);
                                        }
                                    }
                                }
                                #endregion Embbeded Attachment

                                else if (objAttachments.Hidden)
                                {
                                    // Hidden attachments become related (inline) parts. The string
                                    // returned by AddRelatedData replaces the attachment's
                                    // ContentID in the HTML, so references in the body point at
                                    // the new part.
                                    string strContentIDAttachReturn = objEmail.AddRelatedData(removeInvalidChar(objAttachments.FileName), objAttachments.AsArray);
                                    // The replacement only changes strHTMLBody. It works because
                                    // the HTML body is added to the message after this loop ends.
                                    if (!string.IsNullOrEmpty(strHTMLBody) && !string.IsNullOrEmpty(objAttachments.ContentID))
                                        strHTMLBody = strHTMLBody.Replace(objAttachments.ContentID, strContentIDAttachReturn);
                                    nInlineAttachment++;

                                }
                                else // genral attachment
                                {
                                    //Check for extension
                                    if (!string.IsNullOrEmpty(strExtension) && !(removeInvalidChar(objAttachments.FileName)).EndsWith(strExtension)) // for attach without ext.
                                    {
                                        // A regular attachment whose cleaned name lacks the known
                                        // extension gets it appended. For example, "invoice" with
                                        // ".pdf" becomes "invoice.pdf".
                                        objEmail.AddDataAttachment(removeInvalidChar(objAttachments.FileName) + strExtension, objAttachments.AsArray);
                                        nAdded++;
                                    }
                                    else
                                    {
                                        objEmail.AddDataAttachment(removeInvalidChar(objAttachments.FileName), objAttachments.AsArray);
                                        nAdded++;
                                    }
                                }
                            }
                            catch (Exception exx)
                            {
                                // Any error for this attachment, for example null bytes or an
                                // unreadable file, is logged here, and the loop moves to the next
                                // attachment.
                                m_objLogFile.Error(exx.Message + "\n" + exx.StackTrace);
                            }
                        }

                    // The three counters give a per-message summary in the debug log: skipped,
                    // added, and inline.
                    m_objLogFile.Debug("XXXXXX Attachment in Eml NOT added XXXXXXX  => " + nNotAdded.ToString());
                    m_objLogFile.Debug("!!!!!!!! Attachment in Eml ADDED !!!!!!!!!  =>  " + nAdded.ToString());
                    m_objLogFile.Debug("###########Inline body Image attachment   =>  " + nInlineAttachment.ToString());


                }

                #endregion Handling Attachments

                //Synchronize the Html and Text Body Content
                if (!string.IsNullOrEmpty(strHTMLBody))
                {
                    // The HTML body is added only after all attachments are processed, so content
                    // ID replacements made for inline parts are included.
                    objEmail.AddHtmlAlternativeBody(strHTMLBody);
                }
                else
                {
                    // Without HTML, the plain body is taken from the first non-empty of Body, the
                    // RTF conversion result and BodyPrefix. If all are empty, no body is set.
                    if (!string.IsNullOrEmpty(p_emailItem.Body))
                    {
                        objEmail.Body = p_emailItem.Body;
                    }
                    else if (!string.IsNullOrEmpty(strBodyHtml))
                    {
                        objEmail.Body = strBodyHtml;
                    }
                    else if (!string.IsNullOrEmpty(p_emailItem.BodyPrefix))
                    {
                        objEmail.Body = p_emailItem.BodyPrefix;
                    }
                }

                // This is the last charset assignment, so it overrides the one set in the HTML
                // byte branch. An empty strCharSet gives "utf-8".
                if (!string.IsNullOrEmpty(strCharSet))

                    objEmail.Charset = strCharSet;
                else
                    objEmail.Charset = "utf-8";

                // Address strings holding "CN=" entries are split and added one by one. Other
                // lists with a separator go into a raw header, and a single address goes through
                // Chilkat's multiple-address call.
                if (!(string.IsNullOrEmpty(p_emailItem.BCC)))
                {
                    // A comma takes precedence over a semicolon as separator. A CN= value
                    // containing neither adds no BCC recipient.
                    if (p_emailItem.BCC.Contains("CN="))
                    {
                        if (p_emailItem.BCC.Contains(","))
                        {

                            string[] strArray = p_emailItem.BCC.ToString().Split(',');
                            foreach (string strMail in strArray)
                            {
                                if (!(string.IsNullOrEmpty(strMail)))
                                {
                                    // Quotes are removed and ";" is appended, and the same string
                                    // serves as both name and address. For example, "\"CN=Ann\""
                                    // becomes "CN=Ann;".
                                    string strScrubbedMail = strMail.Replace("\"", "") + ";";
                                    objEmail.AddBcc(strScrubbedMail, strScrubbedMail);
                                }
                            }

                        }
                        else if (p_emailItem.BCC.Contains(";"))
                        {

                            string[] strArray = p_emailItem.BCC.ToString().Split(';');
                            foreach (string strMail in strArray)
                            {
                                if (!(string.IsNullOrEmpty(strMail)))
                                {
                                    string strScrubbedMail = strMail.Replace("\"", "") + ";";
                                    objEmail.AddBcc(strScrubbedMail, strScrubbedMail);
                                }
                            }
                        }
                    }
                    else if (p_emailItem.BCC.Contains(";") || p_emailItem.BCC.Contains(","))
                    {
                        // The whole BCC string, separators included, is written as one BCC header
                        // field without parsing.
                        objEmail.AddHeaderField("BCC", p_emailItem.BCC);
                        isMultipartAlternative = true;
                    }
                    else
                        objEmail.AddMultipleBcc(p_emailItem.BCC);
                }



                if (!(string.IsNullOrEmpty(p_emailItem.CC)))
                {
                    // Same three-way split as for BCC. Entries containing "CN=" are added one by
                    // one, and a CN= value without a comma or semicolon adds nothing.
                    if (p_emailItem.CC.Contains("CN="))
                    {
                        if (p_emailItem.CC.Contains(","))
                        {

                            string[] strArray = p_emailItem.CC.ToString().Split(',');
                            foreach (string strMail in strArray)
                            {
                                if (!(string.IsNullOrEmpty(strMail)))
                                {
                                    string strScrubbedMail = strMail.Replace("\"", "") + ";";
                                    objEmail.AddCC(strScrubbedMail, strScrubbedMail);
                                }
                            }

                        }
                        else if (p_emailItem.CC.Contains(";"))
                        {

                            string[] strArray = p_emailItem.CC.ToString().Split(';');
                            foreach (string strMail in strArray)
                            {
                                if (!(string.IsNullOrEmpty(strMail)))
                                {
                                    string strScrubbedMail = strMail.Replace("\"", "") + ";";
                                    objEmail.AddCC(strScrubbedMail, strScrubbedMail);
                                }
                            }
                        }
                    }
                    else if (p_emailItem.CC.Contains(";") || p_emailItem.CC.Contains(","))
                    {
                        // The unparsed CC list is written as a single CC header.
                        objEmail.AddHeaderField("CC", p_emailItem.CC);
                    }
                    else
                        objEmail.AddMultipleCC(p_emailItem.CC);
                }

                if (!(string.IsNullOrEmpty(p_emailItem.To)))
                {
                    // Same CN= handling as for BCC and CC, here through AddTo.
                    if (p_emailItem.To.Contains("CN="))
                    {
                        if (p_emailItem.To.Contains(","))
                        {
                            string[] strArray = p_emailItem.To.ToString().Split(',');
                            foreach (string strMail in strArray)
                            {
                                if (!(string.IsNullOrEmpty(strMail)))
                                {
                                    string strScrubbedMail = strMail.Replace("\"", "") + ";";
                                    objEmail.AddTo(strScrubbedMail, strScrubbedMail);
                                }
                            }
                        }
                        else if (p_emailItem.To.Contains(";"))
                        {
                            string[] strArray = p_emailItem.To.ToString().Split(';');
                            foreach (string strMail in strArray)
                            {
                                if (!(string.IsNullOrEmpty(strMail)))
                                {
                                    string strScrubbedMail = strMail.Replace("\"", "") + ";";
                                    objEmail.AddTo(strScrubbedMail, strScrubbedMail);
                                }
                            }
                        }
                    }
                    else if (p_emailItem.To.Contains(";") || p_emailItem.To.Contains(","))
                    {
                        p_emailItem.To = p_emailItem.To.TrimEnd();
                        p_emailItem.To = p_emailItem.To.Trim(';');
                        objEmail.AddHeaderField("TO", p_emailItem.To);
                    }
                    else
                    {
                        // A To value with no separator and no CN= is passed to AddMultipleTo as it
                        // is.
                        objEmail.AddMultipleTo(p_emailItem.To);
                    }
                }

                // Without an email address, the display name is used for both From and FromName.
                if (!string.IsNullOrEmpty(p_emailItem.SenderEmailAddress))
                {
                    objEmail.From = p_emailItem.SenderEmailAddress;
                    objEmail.FromName = p_emailItem.SenderName;
                }
                else
                {
                    objEmail.From = p_emailItem.SenderName;
                    objEmail.FromName = p_emailItem.SenderName;

                }

                if (!string.IsNullOrEmpty(p_emailItem.Subject))
                    objEmail.Subject = p_emailItem.Subject;



                try
                {

                    // Importance is compared with the ImportanceType values cast to int. Only LOW,
                    // NORMAL and HIGH add an X-Priority header, and any other value adds none.
                    switch (p_emailItem.Importance)
                    {
                        case (int)ImportanceType.LOW:
                            objEmail.AddHeaderField(strXPriority, "Low");
                            break;
                        case (int)ImportanceType.NORMAL:
                            objEmail.AddHeaderField(strXPriority, "Normal");
                            break;
                        case (int)ImportanceType.HIGH:
                            objEmail.AddHeaderField(strXPriority, "High");
                            break;
                    }

                }
                catch (System.Exception) { }

                // Serialises the finished message, and must run before Dispose. Anything added
                // after this line would not appear in the returned text.
                strRFC822Eml = objEmail.GetMime();
                if (objEmail != null)
                {
                    objEmail.Dispose();
                    objEmail = null;
                }

            }
            catch (System.Exception exx)
            {
                m_objLogFile.Error(exx.Message + "\n" + exx.StackTrace);
            }
            finally
            {
                // Only a call with isRecursive equal to 0 deletes the files listed in
                // m_tempPathAttachment. Calls with any other value leave them in place.
                if (isRecursive == 0)
                {
                    if (m_tempPathAttachment != null)
                    {
                        foreach (string strFile in m_tempPathAttachment)
                        {
                            try
                            {
                                // Each deletion is tried separately, and a file that cannot be
                                // deleted is skipped without stopping the loop.
                                File.Delete(strFile);
                            }
                            catch (System.Exception) { }
                        }
                    }
                }
            }
            return strRFC822Eml;
        }


        /// <summary>
        /// Loads MIME text into a Chilkat email and hands it to CreateSysMailUsingChilkat along
        /// with the folder and temp paths. It then returns the m_objMail field, so the result
        /// depends on that call having filled the field.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Mail GenerateMailFromMIME(string MIME, string p_strFolderPath, string p_strTempPath)
        {

            Chilkat.Email objEmail = new Chilkat.Email();
            // The MIME text must be set on the Chilkat object before it is passed on. The
            // SetFromMimeText result is not checked.
            objEmail.SetFromMimeText(MIME);

            CreateSysMailUsingChilkat(p_strFolderPath, p_strTempPath, objEmail);
            return m_objMail;
        }

        /// <summary>
        /// Converts an EML file on disk into a Unicode MSG file with Aspose. Errors are logged and
        /// not reported to the caller, and the loaded message is disposed in all cases.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void convertMailToMSG_2(string MSGFileName, string EMLFileName)
        {
            Aspose.Email.MailMessage objMail = null;
            try
            {
                // ValidatePSTAspose runs only while IsValidated is false. Once it has run without
                // throwing, later calls skip it.
                if (!IsValidated)
                {
                    ValidatePSTAspose();
                    IsValidated = true;
                }
                objMail = Aspose.Email.MailMessage.Load(EMLFileName, new Aspose.Email.EmlLoadOptions());
                // DefaultMsgUnicode selects Unicode MSG output. An existing file at MSGFileName is
                // handled by Aspose's Save.
                objMail.Save(MSGFileName, Aspose.Email.SaveOptions.DefaultMsgUnicode);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                if (objMail != null)
                    objMail.Dispose();
            }
        }

        /// <summary>
        /// Returns the text from the last dot of the cleaned name, including the dot. For example,
        /// "report.final.pdf" gives ".pdf". Null or empty input, or a name without a dot, gives
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetFileExtension(string pFile)
        {
            string fileExtension = null;
            int nLastIndex = 0;
            try
            {
                if (string.IsNullOrEmpty(pFile))
                    return fileExtension;
                // Invalid characters are removed first, so the extension is read from the cleaned
                // name.
                pFile = removeInvalidChar(pFile);
                if (pFile.Contains("."))
                {
                    nLastIndex = pFile.LastIndexOf('.');
                    fileExtension = pFile.Substring((nLastIndex));
                }

            }
            catch (Exception exx)
            {
                m_objLogFile.Error(exx.Message + "\n" + exx.StackTrace);
            }
            return fileExtension;
        }


        #endregion Create MIME/EML And  MSG From Email Item i.e. SYSMail

        #region Create EML and MSG Irrespective of Conversion mode from Email Item i,e, SYSMail
        /// <summary>
        /// Writes p_emailItem to an EML file, or delegates to the three-argument overload when
        /// p_bUsingChilkat is true. Otherwise it uses MailBee and returns true only when
        /// SaveMessage succeeds. Any exception is logged and the method returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool convertEmailItemToEml(ref Mail p_emailItem, string p_emlFilePath, string p_tempFolderPath, bool p_bUsingChilkat)
        {
            if (p_bUsingChilkat)
                return convertEmailItemToEml(ref p_emailItem, p_emlFilePath, p_tempFolderPath);

            bool bReturnValue = false;
            // The MailBee message collects the body, attachments, charset, addresses, sender, date
            // and subject before one SaveMessage call writes the file.
            MailBee.Mime.MailMessage objMessage = new MailBee.Mime.MailMessage();
            Hashtable htInternetHeaderProp = new Hashtable();
            string strHTMLBody = null;
            string strCharSet = string.Empty;
            string strBodyText = "";

            try
            {
                if (string.IsNullOrEmpty(p_emlFilePath))
                {
                    // A missing path becomes a GUID-named .eml file in the temp folder, also
                    // stored on the item. The folder and name are joined without a separator, so
                    // p_tempFolderPath must end in one.
                    p_emlFilePath = p_tempFolderPath + Guid.NewGuid().ToString() + ".eml";
                    p_emailItem.m_strEMLFilePath = p_emlFilePath;
                }

                string strXPriority = "X-Priority";
                string strMessageIDHeader;
                MailBee.Mime.EmailAddressCollection objAddresses;
                MailBee.Mime.EmailAddress objFromAddress;

                // Parsing transport headers replaces the item's header dictionary through the out
                // argument. The headers are not copied into the MailBee message.
                if (!string.IsNullOrEmpty(p_emailItem.TransportMessageHeader))
                {
                    bool flag = false;
                    getInternetHeaderProps(p_emailItem.TransportMessageHeader, out p_emailItem.m_dictInternetHeaderProps, flag);
                }

                if (p_emailItem.m_dictInternetHeaderProps == null)
                    p_emailItem.m_dictInternetHeaderProps = new Dictionary<string, ArrayList>();

                strMessageIDHeader = "Message-ID";
                // A Message-ID is stored in the item's dictionary only when it is missing there
                // and InternetMessageID is non-empty. It is not written to the MailBee message
                // here.
                if (!p_emailItem.m_dictInternetHeaderProps.ContainsKey(strMessageIDHeader) && !string.IsNullOrEmpty(p_emailItem.InternetMessageID))
                {
                    Dictionary<string, ArrayList> dictEmailMessageId = new Dictionary<string, ArrayList>();
                    ArrayList oEmailMessageId = new ArrayList();
                    oEmailMessageId.Add(p_emailItem.InternetMessageID);
                    dictEmailMessageId.Add(strMessageIDHeader, oEmailMessageId);
                    p_emailItem.m_dictInternetHeaderProps.Add(strMessageIDHeader, oEmailMessageId);
                }

                #region Handling Body

                // The same charset selection as in GenerateMIME. The bytes are read as UTF-8 for
                // getCharSet, a positive code page wins, and unknown encodings leave UTF-8.
                if ((p_emailItem.ByteArrHtmlBody != null) && (p_emailItem.ByteArrHtmlBody.Length != 0))
                {
                    string strBody = new UTF8Encoding().GetString(p_emailItem.ByteArrHtmlBody);
                    strCharSet = getCharSet(strBody);
                    Encoding objEncoding = null;

                    // Any positive code page is used here. A code page or charset .NET does
                    // not know leaves UTF-8.
                    if (p_emailItem.InternetCodepage > 0)
                    {
                        try
                        {
                            // For an unknown code page, the exception leaves objEncoding null, and
                            // strCharSet keeps the value getCharSet returned.
                            objEncoding = Encoding.GetEncoding(p_emailItem.InternetCodepage);
                            strCharSet = objEncoding.BodyName;
                        }
                        catch (System.Exception) { }
                    }
                    else if (strCharSet.Contains("utf-8") || strCharSet.Contains("unicode") || (strCharSet.Trim() == ""))
                        objEncoding = Encoding.GetEncoding("utf-8");
                    else
                    {
                        try
                        {
                            objEncoding = Encoding.GetEncoding(strCharSet);
                            objMessage.Charset = strCharSet;
                        }
                        catch (System.Exception)
                        {
                            strCharSet = "utf-8";
                        }
                    }

                    if (objEncoding == null)
                        objEncoding = Encoding.GetEncoding("utf-8");

                    // Decodes the full byte array with the chosen encoding. The text read as UTF-8
                    // above was only used to find the charset.
                    strHTMLBody = objEncoding.GetString(p_emailItem.ByteArrHtmlBody);
                }
                else if (!string.IsNullOrEmpty(p_emailItem.HTMLBody))
                {
                    strCharSet = getCharSet(p_emailItem.HTMLBody);
                    strHTMLBody = p_emailItem.HTMLBody;
                }
                else if (!string.IsNullOrEmpty(p_emailItem.RTFBody))
                {
                    try
                    {
                        ProgramSettings objSettings = new ProgramSettings();
                        // Create the image adapter:
                        RtfVisualImageAdapter imageAdapter = new RtfVisualImageAdapter(
                        objSettings.ImageFileNamePattern, objSettings.ImageFormat);

                        IRtfGroup rtfDocumentRoot = null;
                        if (!string.IsNullOrEmpty(p_emailItem.RTFBody))
                            rtfDocumentRoot = ParseRtf(p_emailItem.RTFBody);
                        IRtfDocument rtfDocument = InterpretRtf(rtfDocumentRoot, imageAdapter);
                        // The RTF result goes straight into strHTMLBody. Any exception leaves it
                        // null, and the plain-text fallback below then runs.
                        strHTMLBody = ConvertHtml(rtfDocument, imageAdapter);
                    }
                    catch (System.Exception) { }

                    // Fall back to the plain text of the RTF body
                    if (!string.IsNullOrEmpty(p_emailItem.RTFBody) && string.IsNullOrEmpty(strHTMLBody))
                    {
                        // A WinForms RichTextBox reads the RTF and returns its text, which becomes
                        // the plain body when the HTML conversion yielded nothing.
                        using (RichTextBox rtbBody = new RichTextBox())
                        {
                            rtbBody.Rtf = p_emailItem.RTFBody;
                            if (!string.IsNullOrEmpty(rtbBody.Text))
                                strBodyText = rtbBody.Text;
                        }
                    }
                }

                // Body priority is HTML, then Body, then text from RTF, then BodyPrefix. Only the
                // first non-empty one is set.
                if (!string.IsNullOrEmpty(strHTMLBody))
                {
                    objMessage.BodyHtmlText = strHTMLBody;
                }
                else if (!string.IsNullOrEmpty(p_emailItem.Body))
                {
                    objMessage.BodyPlainText = p_emailItem.Body;
                }
                else if (!string.IsNullOrEmpty(strBodyText))
                {
                    objMessage.BodyPlainText = strBodyText;
                }
                else if (!string.IsNullOrEmpty(p_emailItem.BodyPrefix))
                {
                    objMessage.BodyPlainText = p_emailItem.BodyPrefix;
                }

                #endregion Handling Body

                #region Handling Attachments

                // Each attachment has its own try/catch, so a failure is logged and the rest are
                // still attached.
                if (p_emailItem.Attachments != null && p_emailItem.Attachments.Count > 0)
                {
                    foreach (TORTEZA.SysMessagingItems.Attachment objAttachment in p_emailItem.Attachments)
                    {
                        if (objAttachment != null)
                        {
                            try
                            {
                                if (objAttachment.IsEmbeded)
                                {
                                    if ((objAttachment.EmbeddedMessage != null) &&
                                        (objAttachment.EmbeddedMessage.GetType().ToString().ToLower().Equals(@"torteza.sysmessagingitems.mail")))
                                    {
                                        int nCount = 1;
                                        // The embedded message is written next to the target EML,
                                        // named after the cleaned FileName, or "Untitled" when
                                        // that is empty.
                                        string strDir = Path.GetDirectoryName(p_emlFilePath);
                                        string strFile = objAttachment.FileName;
                                        strFile = removeInvalidChar(strFile);
                                        if (string.IsNullOrEmpty(strFile))
                                            strFile = "Untitled";
                                        // Uses the same counter scheme as GenerateMIME.
                                        // "Reply.eml" taken leads to "Reply1.eml", then
                                        // "Reply2.eml", until a free name is found.
                                        string strNewPath = strDir + "\\" + strFile + ".eml";
                                        while (File.Exists(strNewPath))
                                        {
                                            strNewPath = strDir + "\\" + strFile + (nCount++).ToString() + ".eml";
                                        }
                                        Mail ItemMail = (Mail)objAttachment.EmbeddedMessage;

                                        // The nested message is written by the three-argument
                                        // overload. It is attached by file path only when that
                                        // call returns true.
                                        if (convertEmailItemToEml(ref ItemMail, strNewPath, p_tempFolderPath))
                                            objMessage.Attachments.Add(strNewPath);
                                        try
                                        {
                                            // The nested file is deleted right after it is
                                            // attached. Deletion is attempted even when the nested
                                            // write failed, and any error is only logged.
                                            File.Delete(strNewPath);
                                        }
                                        catch (System.Exception exx)
                                        {
                                            m_objLogFile.Error(exx.Message + "\n" + exx.StackTrace);
                                        }
                                    }
                                }
                                else if (objAttachment.Hidden)
                                {
                                    // Hidden and regular attachments are added the same way:
                                    // bytes, FileName and ContentID, with Base64 transfer
                                    // encoding.
                                    objMessage.Attachments.Add(objAttachment.AsArray, objAttachment.FileName, objAttachment.ContentID, null, null, NewAttachmentOptions.None, MailTransferEncoding.Base64);
                                }
                                else
                                {
                                    objMessage.Attachments.Add(objAttachment.AsArray, objAttachment.FileName, objAttachment.ContentID, null, null, NewAttachmentOptions.None, MailTransferEncoding.Base64);
                                }
                            }
                            catch (System.Exception exx)
                            {
                                m_objLogFile.Error(exx.Message + "\n" + exx.StackTrace);
                            }
                        }
                    }
                }

                #endregion Handling Attachments

                // An empty strCharSet leaves MailBee's default charset in place, unlike
                // GenerateMIME, which sets "utf-8".
                if (!string.IsNullOrEmpty(strCharSet))
                    objMessage.Charset = strCharSet;

                objAddresses = null;
                if (!string.IsNullOrEmpty(p_emailItem.BCC))
                {
                    // BCC and CC are split on commas and semicolons, while To is split on semicolons below.
                    string[] strArray = p_emailItem.BCC.Split(',', ';');
                    objAddresses = new MailBee.Mime.EmailAddressCollection();
                    for (int nIndex = 0; nIndex < strArray.Length; nIndex++)
                    {
                        objAddresses.Add(strArray[nIndex]);
                    }
                    objMessage.Bcc = objAddresses;
                }

                objAddresses = null;
                if (!string.IsNullOrEmpty(p_emailItem.CC))
                {
                    string[] strArray = p_emailItem.CC.Split(',', ';');
                    objAddresses = new MailBee.Mime.EmailAddressCollection();
                    for (int nIndex = 0; nIndex < strArray.Length; nIndex++)
                    {
                        objAddresses.Add(strArray[nIndex]);
                    }
                    objMessage.Cc = objAddresses;
                }

                objAddresses = null;
                if (!string.IsNullOrEmpty(p_emailItem.To))
                {
                    string[] strArray = p_emailItem.To.Split(';');
                    objAddresses = new MailBee.Mime.EmailAddressCollection();
                    for (int nIndex = 0; nIndex < strArray.Length; nIndex++)
                    {
                        objAddresses.Add(strArray[nIndex]);
                    }
                    objMessage.To = objAddresses;
                }

                objFromAddress = null;
                // With an address, both AsString and Email are set from it. Without one, only the
                // display name is set and the email stays empty.
                objFromAddress = new MailBee.Mime.EmailAddress();
                if (!string.IsNullOrEmpty(p_emailItem.SenderEmailAddress))
                {
                    objFromAddress.AsString = p_emailItem.SenderEmailAddress;
                    objFromAddress.Email = p_emailItem.SenderEmailAddress;
                    objMessage.From = objFromAddress;
                }
                else
                {
                    objFromAddress.DisplayName = p_emailItem.SenderName;
                    objMessage.From = objFromAddress;
                }

                // SentOn is used when set, else ReceivedDateTime. Unlike GenerateMIME, the
                // DateTime kind is not changed before assignment.
                if (p_emailItem.SentOn != System.DateTime.MinValue)
                    objMessage.Date = p_emailItem.SentOn;
                else
                {
                    if (p_emailItem.ReceivedDateTime != System.DateTime.MinValue)
                        objMessage.Date = p_emailItem.ReceivedDateTime;
                }

                if (!string.IsNullOrEmpty(p_emailItem.Subject))
                    objMessage.Subject = p_emailItem.Subject;

                // The file is written first, and only then is it read back to add the Bcc line. If
                // SaveMessage fails, the method returns false without touching the file.
                if (objMessage.SaveMessage(p_emlFilePath))
                {
                    if (!string.IsNullOrEmpty(p_emailItem.BCC))
                    {
                        string[] strLines = File.ReadAllLines(p_emlFilePath);
                        // Adds a new first line, "Bcc : " plus the raw BCC string, ahead of the
                        // saved header. WriteAllLines rewrites every line with Environment.NewLine
                        // endings.
                        strLines[0] = "Bcc : " + p_emailItem.BCC + Environment.NewLine + strLines[0];
                        File.WriteAllLines(p_emlFilePath, strLines);
                    }
                    bReturnValue = true;
                }
                else
                    bReturnValue = false;
            }
            catch (System.Exception exx)
            {
                m_objLogFile.Error(exx.Message + "\n" + exx.StackTrace);
            }
            // Stays false when any step above throws, because the catch only logs.
            return bReturnValue;
        }
        #endregion Create EML and MSG Irrespective of Conversion mode from Email Item i,e, SYSMail

    }  //This class will handle all email and attachemtn manipulation.

}  //namespace
