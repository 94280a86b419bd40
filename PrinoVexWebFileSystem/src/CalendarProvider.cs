/*
 * Stores and retrieves calendar appointments as files below the configured root folder. Initialize
 * sets the workload to Calendar and picks .ics for Windows impersonation when no extension is
 * configured. Reading a single item checks its path against the root and loads it with
 * Aspose.Email. Listing items or folders returns iterator objects built on this provider. Writing
 * names the file after the item plus the extension and passes PrepareCalenderItem so WriteFile can
 * describe the written file. Read, Write, ReadFolder and WriteFolder report failures as
 * ProviderException with ProviderError.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Linq.Expressions;

namespace PrinoVex.Web.FileSystem
{
    public class CalendarProvider : PrinoVex.Web.FileSystem.FileSystemBaseProvider<PrinoVex.Web.Common.CalendarItem>, PrinoVex.Web.Common.ICalendarProvider<PrinoVex.Web.Common.CalendarItem>
    {
        /// <summary>
        /// ItemID is taken as the file path itself. The root check runs before any parsing, so a
        /// path outside the root fails without the file being opened. The title is the last '/'
        /// segment, and the parent is derived from the path relative to the root.
        /// </summary>
        public override Web.Common.CalendarItem Read(Web.Common.ProviderSelect ProviderSelect)
        {
            PrinoVex.Web.Common.CalendarItem Item = null;
            var FilePath = ProviderSelect.ItemID.ToString();
            if (!FileSystemHelper.IsUnderRoot(RootPath, FilePath))
            {
                throw new Common.ProviderException("Error reading Calendar", new Common.Error(Common.ErrorCode.ProviderError, new UnauthorizedAccessException("Item is outside the root folder")));
            }
            var Title = FilePath.Split('/').Last();
            var ParentID = FileSystemHelper.GetParent(FilePath.Substring(RootPath.Length + 1));



            try
            {
                Aspose.Email.Calendar.Appointment calenderAppointment = Aspose.Email.Calendar.Appointment.Load(ProviderSelect.ItemID);

                Item = new PrinoVex.Web.Common.CalendarItem(UserEmailID, calenderAppointment)
                {
                    ParentItemID = ParentID,
                    ItemName = Title,
                    ItemID = FilePath
                };
            }
            catch (Exception Exc)
            {
                throw new Common.ProviderException("Error reading Calendar", new Common.Error(Common.ErrorCode.ProviderError, Exc));
            }

            return Item;
        }

        public override Common.IProvider<Common.CalendarItem> Initialize()
        {
            this.WorkLoadType = DataProvider.Model.WorkLoadType.Calendar;
            base.Initialize();
            // Only fills a missing extension, and only in WindowsImpersonation mode; other modes
            // keep FileExtension as it is, possibly null.
            if (FileExtension == null && Authenticator.AuthenticationConfig.AuthenticationMode == Common.AuthenticationMode.WindowsImpersonation)
            {
                FileExtension = ".ics";
            }
            return this;
        }

        public override PrinoVex.Web.Common.IPageIterator<PrinoVex.Web.Common.CalendarItem> Read(PrinoVex.Web.Common.ProviderQuery ProviderQuery)
        {
            try
            {
                // The return value of Initialize is ignored, so for a parent outside the root, or
                // for the workload's top folder, the iterator comes back with no files.
                var itemIter = new ItemIterator(this);
                itemIter.Initialize(ProviderQuery);
                return itemIter;
            }
            catch (Exception Exc)
            {
                throw new Common.ProviderException("Error getting calendar iterator", new Common.Error(Common.ErrorCode.ProviderError, Exc));
            }
        }

        /// <summary>
        /// Has the callback shape WriteFile expects; the last argument is unused, and the result
        /// describes the file that was written.
        /// </summary>
        private PrinoVex.Web.Common.ProviderItem PrepareCalenderItem(PrinoVex.Web.Common.ProviderItem SourceItem, PrinoVex.Web.FileSystem.DataProvider.Model.FilesystemFile DestinationFileObj, object Object)
        {
            return new PrinoVex.Web.Common.CalendarItem(UserEmailID, DestinationFileObj)
            {
                ItemID = DestinationFileObj.ID.ToString(),
                ItemName = DestinationFileObj.Name,
                ParentItemID = DestinationFileObj.ParentID.ToString()
            };
        }

        public override Web.Common.CalendarItem Write(PrinoVex.Web.Common.CalendarItem Item)
        {
            try
            {
                // SingleFile and SingleRead pass Item.Item as it is. Other modes require a
                // CalendarEvent and serialize it with the domain name; any other payload type ends
                // as an InvalidCastException, wrapped below. The file name is ItemName plus
                // FileExtension, so "Team sync" becomes Team sync.ics.
                switch (this.ProviderResourceContext.ExportMode)
                {
                    case PrinoVex.Web.Common.ExportMode.SingleFile:
                    case PrinoVex.Web.Common.ExportMode.SingleRead:
                        {
                            return WriteFile(Item, Item.ItemName + this.FileExtension, Item.Item, PrepareCalenderItem);
                        }

                    default:
                        {
                            PrinoVex.Web.FileSystem.Documents.ICalendar.CalendarEvent Calendar = (PrinoVex.Web.FileSystem.Documents.ICalendar.CalendarEvent)Item.Item;
                            return WriteFile(Item, Item.ItemName + this.FileExtension, Calendar.ToString(Item, DomainName), PrepareCalenderItem);
                        }
                }

            }
            catch (Exception Exc)
            {
                throw new Common.ProviderException("Error writing calendar", new Common.Error(Common.ErrorCode.ProviderError, Exc));
            }
        }

        public override Web.Common.IPageIterator<Web.Common.FolderItem> ReadFolder(Web.Common.ProviderQuery ProviderQuery)
        {
            try
            {
                var Itr = new FolderIterator(this);
                Itr.Initialize(ProviderQuery);
                return Itr;
            }
            catch (Exception Exc)
            {
                throw new Common.ProviderException("Error getting calendar folder iterator", new Common.Error(Common.ErrorCode.ProviderError, Exc));
            }
        }

        /// <summary>
        /// Adds only the calendar-specific error message around the base folder write.
        /// </summary>
        public override Web.Common.FolderItem WriteFolder(Web.Common.FolderItem Item)
        {
            try
            {
                return base.WriteFolder(Item);
            }
            catch (Exception Exc)
            {
                throw new Common.ProviderException("Error writing calendar folder", new Common.Error(Common.ErrorCode.ProviderError, Exc));
            }
        }
    }
}
