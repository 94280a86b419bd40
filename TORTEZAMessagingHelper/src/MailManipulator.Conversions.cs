using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MimeKit;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// The MailManipulator members that speak to Chilkat and Aspose: headers into a Chilkat
    /// email, a Mail from a Chilkat email, a Mail to MSG, and the Aspose licence check.
    /// </summary>
    public partial class MailManipulator
    {
        /// <summary>
        /// Name of the Aspose licence file, looked for beside the program.
        /// </summary>
        private const string ASPOSE_LICENCE_FILE = "Aspose.Email.lic";

        /// <summary>
        /// Copies parsed header values into a Chilkat email, as addDictValuesToMsgHeader does
        /// for an Aspose message: address and subject headers are left to the message's own
        /// fields, Content-Type only when asked for, every value of a repeated header as its own
        /// line, and a header whose first value is empty is skipped. Returns true when at least
        /// one header had values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool addDictValuesToEmlHeader(Dictionary<string, ArrayList> p_dictInternetHeadProps, ref Chilkat.Email p_objEmail, bool p_bAddContenTypeToHeader)
        {
            bool bFlag = false;
            if (p_objEmail == null || p_dictInternetHeadProps == null)
                return bFlag;

            foreach (KeyValuePair<string, ArrayList> pair in p_dictInternetHeadProps)
            {
                string strKey = pair.Key.ToLower();
                if (!p_bAddContenTypeToHeader && strKey == "content-type")
                    continue;
                if (strKey == "to" || strKey == "from" || strKey == "cc" || strKey == "bcc" || strKey == "subject")
                    continue;
                if (pair.Value == null || pair.Value.Count == 0)
                    continue;

                bFlag = true;
                if (string.IsNullOrEmpty((String)pair.Value[0]))
                    continue;
                try
                {
                    foreach (object objValue in pair.Value)
                        p_objEmail.AddHeaderField(pair.Key, (String)objValue);
                }
                catch (Exception ex)
                {
                    m_objLogFile.Error(CLASS_NAME + "addDictValuesToEmlHeader", ex);
                }
            }
            return bFlag;
        }

        /// <summary>
        /// Writes the mail as an MSG file: first as EML in the temp folder, then converted by
        /// Aspose (which needs its licence). Returns whether the MSG file exists afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool convertEmailItemToMsg(ref Mail p_emailItem, string p_msgFilePath, string p_tempFolderPath, int isRecursive = 0)
        {
            string strEmlPath = Path.Combine(string.IsNullOrEmpty(p_tempFolderPath) ? Path.GetTempPath() : p_tempFolderPath, Guid.NewGuid().ToString() + ".eml");
            try
            {
                if (!convertEmailItemToEml(ref p_emailItem, strEmlPath, p_tempFolderPath, isRecursive))
                    return false;
                convertMailToMSG_2(p_msgFilePath, strEmlPath);
                return File.Exists(p_msgFilePath);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "convertEmailItemToMsg", ex);
                return false;
            }
            finally
            {
                try
                {
                    File.Delete(strEmlPath);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sets the Aspose licence from the licence file beside the program. Throws when there is
        /// none or Aspose refuses it; the caller then does no Aspose work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidatePSTAspose()
        {
            string strLicencePath = Path.Combine(AppContext.BaseDirectory, ASPOSE_LICENCE_FILE);
            Aspose.Email.License objLicense = new Aspose.Email.License();
            objLicense.SetLicense(new MemoryStream(File.ReadAllBytes(strLicencePath)));
        }

        /// <summary>
        /// Builds m_objMail from the email's MIME text (read by MimeKit). Leaves m_objMail null
        /// when the text cannot be read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateSysMailUsingChilkat(string p_strFolderPath, string p_strTempPath, Chilkat.Email p_objEmail)
        {
            m_objMail = null;
            try
            {
                using (MemoryStream objStream = new MemoryStream(Encoding.UTF8.GetBytes(p_objEmail.GetMime())))
                {
                    m_objMail = CreateSysMail(MimeMessage.Load(objStream));
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "CreateSysMailUsingChilkat", ex);
            }
        }

        /// <summary>
        /// A Mail with the message's addresses, dates, headers and bodies. Attached messages
        /// become embedded Mails, other attachments keep their bytes, and inline parts the HTML
        /// body refers to by Content-ID become hidden attachments.
        /// </summary>
        private Mail CreateSysMail(MimeMessage p_objMessage)
        {
            Mail objMail = new Mail();
            objMail.Subject = p_objMessage.Subject;
            MailboxAddress objSender = p_objMessage.From.Mailboxes.FirstOrDefault();
            if (objSender != null)
            {
                objMail.SenderName = objSender.Name;
                objMail.SenderEmailAddress = objSender.Address;
            }
            objMail.To = JoinAddresses(p_objMessage.To);
            objMail.CC = JoinAddresses(p_objMessage.Cc);
            objMail.BCC = JoinAddresses(p_objMessage.Bcc);
            if (p_objMessage.Date != DateTimeOffset.MinValue)
                objMail.SentOn = p_objMessage.Date.LocalDateTime;
            objMail.InternetMessageID = p_objMessage.MessageId;
            objMail.Importance = (int)p_objMessage.Importance;

            using (MemoryStream objHeaders = new MemoryStream())
            {
                p_objMessage.Headers.WriteTo(objHeaders);
                objMail.TransportMessageHeader = Encoding.UTF8.GetString(objHeaders.ToArray());
            }
            getInternetHeaderProps(objMail.TransportMessageHeader, out objMail.m_dictInternetHeaderProps, true);

            objMail.Body = p_objMessage.TextBody;
            objMail.HTMLBody = p_objMessage.HtmlBody;

            objMail.Attachments = new ArrayList();
            foreach (MimeEntity objEntity in p_objMessage.Attachments)
                objMail.Attachments.Add(CreateSysAttachment(objEntity, false));
            foreach (MimePart objPart in p_objMessage.BodyParts.OfType<MimePart>())
            {
                if (!objPart.IsAttachment && !(objPart is TextPart) && !string.IsNullOrEmpty(objPart.ContentId))
                    objMail.Attachments.Add(CreateSysAttachment(objPart, true));
            }
            return objMail;
        }

        private TORTEZA.SysMessagingItems.Attachment CreateSysAttachment(MimeEntity p_objEntity, bool p_bHidden)
        {
            TORTEZA.SysMessagingItems.Attachment objAttachment = new TORTEZA.SysMessagingItems.Attachment();
            objAttachment.ContentID = p_objEntity.ContentId;
            objAttachment.Hidden = p_bHidden;
            using (MemoryStream objContent = new MemoryStream())
            {
                if (p_objEntity is MessagePart objMessagePart)
                {
                    objMessagePart.Message.WriteTo(objContent);
                    objAttachment.IsEmbeded = true;
                    objAttachment.EmbeddedMessage = CreateSysMail(objMessagePart.Message);
                    objAttachment.FileName = p_objEntity.ContentDisposition?.FileName ?? (objMessagePart.Message.Subject ?? "Untitled") + ".eml";
                }
                else
                {
                    MimePart objPart = (MimePart)p_objEntity;
                    objPart.Content?.DecodeTo(objContent);
                    objAttachment.FileName = objPart.FileName;
                }
                objAttachment.AsArray = objContent.ToArray();
            }
            objAttachment.DisplayName = objAttachment.FileName;
            objAttachment.Extension = string.IsNullOrEmpty(objAttachment.FileName) ? null : Path.GetExtension(objAttachment.FileName);
            return objAttachment;
        }

        private static string JoinAddresses(InternetAddressList p_lstAddresses)
        {
            return p_lstAddresses.Count == 0 ? null : string.Join("; ", p_lstAddresses.Select(a => a.ToString()));
        }
    }
}
