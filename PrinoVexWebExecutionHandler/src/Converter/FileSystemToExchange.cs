using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;
using Error = PrinoVex.Web.Common.Error;
namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Converts file-system source items into Exchange items. E-mails go through the base converter
    /// unchanged; only mail folders are built here.
    /// </summary>
    public class FileSystemToExchange : FilesystemToMicrosoft
    {
        #region public Methods
        /// <summary>
        /// this Method is used to convert the EmailItem to Email for Exchange
        /// </summary>
        /// <param name="EmailItem"><see cref="EmailItem">see the class for detail</see></param>
        /// <param name="ConverterParam"><see cref="ConverterParam">see the class for detail</see></param>
        /// <exception cref="ConvertException">When there is an error in convert, it will throw the <see cref="ConvertException"></see></exception>
        /// <returns>After Converting the <see cref="EmailItem"/>, it returns the <see cref="EmailItem"/> that is for exchange</returns>
        public override EmailItem Convert(EmailItem EmailItem, ConverterParam ConverterParam)
        {
            return base.Convert(EmailItem,ConverterParam);
        }
        /// <summary>
        /// this Method is used to convert the FolderItem to a mail Folder for Exchange
        /// </summary>
        /// <param name="SourceFolderItem"><see cref="FolderItem">see the class for detail</see></param>
        /// <param name="ConverterParam"><see cref="ConverterParam">see the class for detail</see></param>
        /// <exception cref="ConvertException">When there is an error in convert, it will throw the <see cref="ConvertException"></see></exception>
        /// <returns>After Converting the <see cref="FolderItem"/>, it returns the <see cref="FolderItem"/> that is for Exchange</returns>
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            FolderItem FolderItem = null;
            Folder ParentFolder = null;
            try
            {
                // ItemName is read before the folder is built so the same value feeds both the
                // display name and FolderItem.ItemName.
                string ItemName = SourceFolderItem.ItemName;

                if (SourceFolderItem.FolderType == FolderType.Mail)
                {
                    MailFolder MailFolder = new MailFolder();
                    MailFolder.DisplayName = ItemName;
                    FolderItem = new FolderItem(ConverterParam.DestinationEmailID, MailFolder);
                }

                // FolderItem stays null for any non-mail folder type, so those folders are skipped
                // and null is returned to the caller.
                if (FolderItem != null)
                {
                    // If the source parent has not been migrated yet, the folder falls back to the
                    // root. The root lookup may also return null, in which case ParentItemID
                    // becomes "ROOT".
                    ParentFolder = this.GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                    if (ParentFolder == null)
                    {
                        ParentFolder = this.GetFolder("ROOT", ConverterParam);
                    }
                    else
                    {
                        // This path-length fallback only applies to Drive folders, so it never
                        // fires for the mail folders built above. A null ModuleSettings makes the
                        // comparison false.
                        if ((HandlerHelper.GetFolderDestinationPath(ParentFolder)+Path.DirectorySeparatorChar+FolderItem.ItemName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength
                            && SourceFolderItem.FolderType==FolderType.Drive)
                        {
                            ParentFolder = this.GetFolder("ROOT", ConverterParam);
                        }
                    }

                    FolderItem.FolderType = SourceFolderItem.FolderType;
                    FolderItem.ItemName = ItemName;
                    FolderItem.ParentItemID = ParentFolder == null ? "ROOT" : ParentFolder.DestinationID;
                    // Drops the leading "Top of Personal Folders" segment but keeps the backslash,
                    // e.g. "Top of Personal Folders\Inbox" becomes "\Inbox". If there is no
                    // backslash, the whole path is dropped and an empty path remains.
                    if (SourceFolderItem.Path.StartsWith("Top of Personal Folders"))
                    {
                        int SeparatorIndex = SourceFolderItem.Path.IndexOf('\\');
                        FolderItem.Path=SourceFolderItem.Path.Remove(0, SeparatorIndex < 0 ? SourceFolderItem.Path.Length : SeparatorIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a null source or parameter, is wrapped in a
                // ConvertException.
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.EXCEPTION, ex));
            }

            return FolderItem;
        }
        #endregion
    }
}
