/*
 * Maps source folder, document, email, contact and calendar items onto destination names and
 * parent folders for a file-system target. Each path does the same steps: look up the destination
 * parent with GetFolder, falling back to the "ROOT" folder, then replace invalid file-name
 * characters with "_" and trim the name to a length budget. It then re-parents the item under ROOT
 * when the parent path plus the name is longer than the configured MaxPathLength. The Convert
 * overloads return new destination items that copy the source metadata. The Get*ParentFolder
 * helpers return the folder and hand back the cleaned name through their ref argument.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.IO;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionHandler.Converter;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Newtonsoft;
using System.Text.RegularExpressions;
namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class ProviderToFileSystem : BaseConverter
    {
        /// <summary>
        /// Builds one character class from every invalid file-name character, escaped so characters
        /// such as "\" stay literal; for example "a/b" becomes "a_b".
        /// </summary>
        private static readonly Regex InvalidFileNameChars = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        /// <summary>
        /// NoInlining, repeated on each method here, stops the JIT from inlining the method into
        /// its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            // For contact workloads, some Google contact groups are dropped: a null return means
            // the folder is not converted, so callers must accept null.
            if (ConverterParam.WorkLoadType == WorkLoadType.Contact)
                if (IsGoogleContactGroup(SourceFolderItem))
                    return null;
            try
            {
                int MaxLength = ConverterParam.ModuleSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
                Folder EmailDestinationParentFolder = null;
                // Email folders get their parent from HandlerHelper, while other workloads look up
                // the source parent ID directly.
                if (ConverterParam.WorkLoadType == WorkLoadType.Email)
                {
                    EmailDestinationParentFolder = HandlerHelper.GetEmailDestinationParentFolder(SourceFolderItem, ConverterParam);
                }
                else
                {
                    EmailDestinationParentFolder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                }

                if (EmailDestinationParentFolder == null)
                {
                    EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
                }
                // The name is cleaned before it is trimmed, so each replaced character still
                // counts as one character of the budget.
                string DestFolderName = PrinoVex.Web.Common.Helper.TrimFolderName(InvalidFileNameChars.Replace(SourceFolderItem.ItemName, "_"), MaxLength);
                // Trailing dots are removed after trimming, so a name such as "Notes..." becomes
                // "Notes" and the result can be shorter than MaxLength.
                if (DestFolderName.EndsWith("."))
                {
                    DestFolderName = DestFolderName.TrimEnd('.');
                }
                if (EmailDestinationParentFolder != null)
                {
                    // Comparing the int length with a nullable int gives false when MaxPathLength
                    // is null, so a missing setting never triggers the ROOT fallback.
                    bool folderValidFlag = (HandlerHelper.GetFolderDestinationPath(EmailDestinationParentFolder) + "\\" + DestFolderName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength;
                    int? MaxPathLength = ConverterParam.ModuleSettings?.Document.MaxPathLength;
                    if (folderValidFlag && MaxPathLength != null)
                    {
                        // When the full path would be too long, the folder moves to ROOT and keeps
                        // its trimmed name, which shortens the path to ROOT's path plus the name.
                        EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
                    }
                }
                else
                {
                    EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
                }
                return new FolderItem(ConverterParam.DestinationEmailID, SourceFolderItem.Item)
                {
                    ItemID = SourceFolderItem.ItemID,
                    ItemName = DestFolderName,
                    ItemDateTime = SourceFolderItem.ItemDateTime,
                    ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime,
                    FolderType = SourceFolderItem.FolderType,
                    ParentItemID = EmailDestinationParentFolder == null ? "ROOT" : EmailDestinationParentFolder.DestinationID
                };
            }
            catch (Exception ex)
            {
                // Any failure inside the try, including a null setting or a null name, reaches
                // callers as a ConvertException tagged DataValidationError, with the original
                // exception kept inside the Error.
                throw new ConvertException("Error convert Folder item", new PrinoVex.Web.Common.Error(ErrorCode.DataValidationError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            try
            {
                // Uses the same name budget as folders: MaxFileNameLength minus the destination
                // email ID length minus 10.
                int MaxLength = ConverterParam.ModuleSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
                Folder EmailDestinationParentFolder = GetFolder(SourceDocumentItem.ParentItemID, ConverterParam);
                if (EmailDestinationParentFolder == null)
                {
                    EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
                }
                string DestFileName = PrinoVex.Web.Common.Helper.TrimFileName(InvalidFileNameChars.Replace(SourceDocumentItem.ItemName, "_"), MaxLength);

                if (EmailDestinationParentFolder != null)
                {
                    // The length check runs before the extension is appended, so the checked path
                    // does not include the extension.
                    bool fileValidFlag = (HandlerHelper.GetFolderDestinationPath(EmailDestinationParentFolder) + "\\" + DestFileName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength;
                    int? MaxPathLength = ConverterParam.ModuleSettings?.Document.MaxPathLength;
                    if (fileValidFlag && MaxPathLength != null)
                    {
                        EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
                    }
                }
                else
                {
                    EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
                }
                if (SourceDocumentItem.MimeType != null)
                {
                    // Helper.GetFileExtension is given the MIME type and the current name, and its
                    // result is appended to the trimmed name after the path check.
                    DestFileName = DestFileName + PrinoVex.Web.Common.Helper.GetFileExtension(SourceDocumentItem.MimeType, DestFileName);
                }

                // The partial-data, EOF and new-version flags and the size estimate are copied as
                // they are, so chunked document transfers keep their state across the conversion.
                return new DocumentItem(ConverterParam.DestinationEmailID, SourceDocumentItem.Item)
                {
                    ItemID = SourceDocumentItem.ItemID,
                    ItemName = DestFileName,
                    ItemDateTime = SourceDocumentItem.ItemDateTime,
                    IsPartialData = SourceDocumentItem.IsPartialData,
                    IsEOF = SourceDocumentItem.IsEOF,
                    IsNewVersion = SourceDocumentItem.IsNewVersion,
                    ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime,
                    SizeEstimate = SourceDocumentItem.SizeEstimate,
                    ParentItemID = EmailDestinationParentFolder == null ? "ROOT" : EmailDestinationParentFolder.DestinationID
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Document item", new PrinoVex.Web.Common.Error(ErrorCode.DataValidationError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Convert(UserItem UserItem, ConverterParam converterParam)
        {
            // User items pass through unchanged: the same instance is returned.
            return UserItem;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Folder GetEmailParentFolder(EmailItem SourceEmailItem, ConverterParam ConverterParam, ref string EmailFileName)
        {
            int MaxLength = ConverterParam.ModuleSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
            Folder EmailDestinationParentFolder = null;
            EmailDestinationParentFolder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);
            if (EmailDestinationParentFolder == null)
                EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
            EmailFileName = PrinoVex.Web.Common.Helper.TrimFileName(InvalidFileNameChars.Replace(EmailFileName, "_"), MaxLength);
            // GetFolderDestinationPath receives the folder found above or the ROOT folder; the
            // name is measured with a "\" separator between the path and the name.
            bool fileValidFlag = (HandlerHelper.GetFolderDestinationPath(EmailDestinationParentFolder) + "\\" + EmailFileName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength;
            int? MaxPathLength = ConverterParam.ModuleSettings?.Document.MaxPathLength;
            if (fileValidFlag && MaxPathLength != null)
            {
                EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
            }
            return EmailDestinationParentFolder;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Folder GetContactParentFolder(ContactItem SourceContactItem, ConverterParam ConverterParam, ref string ContactFileName)
        {
            int MaxLength = ConverterParam.ModuleSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
            Folder EmailDestinationParentFolder = null;
            EmailDestinationParentFolder = GetFolder(SourceContactItem.ParentItemID, ConverterParam);
            if (EmailDestinationParentFolder == null)
            {
                EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
            }
            ContactFileName = PrinoVex.Web.Common.Helper.TrimFileName(InvalidFileNameChars.Replace(ContactFileName, "_"), MaxLength);
            bool fileValidFlag = (HandlerHelper.GetFolderDestinationPath(EmailDestinationParentFolder) + "\\" + ContactFileName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength;
            int? MaxPathLength = ConverterParam.ModuleSettings?.Document.MaxPathLength;
            if (fileValidFlag && MaxPathLength != null)
            {
                EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
            }

            return EmailDestinationParentFolder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Folder GetParentFolder(object SourceItem, ConverterParam ConverterParam, ref string CalendarFileName)
        {
            // Reads ParentItemID by reflection, so any item type works as long as it has a public
            // string property with that exact name; without it GetProperty returns null and the
            // call throws.
            string ParentItemID = (string)SourceItem.GetType().GetProperty("ParentItemID").GetValue(SourceItem);
            int MaxLength = ConverterParam.ModuleSettings.Document.MaxFileNameLength - ConverterParam.DestinationEmailID.Length - 10;
            Folder EmailDestinationParentFolder = null;
            EmailDestinationParentFolder = GetFolder(ParentItemID, ConverterParam);
            if (EmailDestinationParentFolder == null)
            {
                EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
            }
            // An empty or null calendar name takes the parent folder's SourceName before it is
            // cleaned and trimmed.
            if (string.IsNullOrEmpty(CalendarFileName))
                CalendarFileName = EmailDestinationParentFolder.SourceName;
            CalendarFileName = PrinoVex.Web.Common.Helper.TrimFileName(InvalidFileNameChars.Replace(CalendarFileName, "_"), MaxLength);
            bool fileValidFlag = (HandlerHelper.GetFolderDestinationPath(EmailDestinationParentFolder) + "\\" + CalendarFileName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength;
            int? MaxPathLength = ConverterParam.ModuleSettings?.Document.MaxPathLength;
            if (fileValidFlag && MaxPathLength != null)
            {
                EmailDestinationParentFolder = GetFolder("ROOT", ConverterParam);
            }
            return EmailDestinationParentFolder;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsGoogleContactGroup(FolderItem SourceFodlerItem)
        {
            // The user's email is split at "@" and rebuilt with "%40" so it matches the
            // URL-encoded form used inside Google group item IDs.
            string[] Temp = SourceFodlerItem.UserEmailID.Split('@');
            string Url = "http://www.google.com/m8/feeds/groups/" + Temp[0] + "%40" + Temp[1] + "/base/";
            // The Contains check narrows the search to this user's group feed; only an exact match
            // on one of the three suffixed IDs counts as a group to skip.
            if (SourceFodlerItem.ItemID.Contains(Url))
            {
                string Fannumber1 = Url + "f";
                string Fannumber2 = Url + "e";
                string Fannumber3 = Url + "d";
                if (SourceFodlerItem.ItemID == Fannumber1 || SourceFodlerItem.ItemID == Fannumber2 || SourceFodlerItem.ItemID == Fannumber3)
                    return true;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TrimFileName(string Name, int MaxLength)
        {
            try
            {
                if (Name.Length > MaxLength)
                {
                    Name = Name.Substring(0, MaxLength - 2) + "..";
                }
                // Whitespace is trimmed after truncation, so a name whose cut ends in a space can
                // end up shorter than MaxLength.
                Name = Name.Trim();
            }
            catch (Exception ex)
            {
            }
            // Any exception is swallowed and Name is returned as it stood: with MaxLength below 2,
            // Substring throws and the name comes back untrimmed; a null name comes back null.
            return Name;
        }
    }
}
