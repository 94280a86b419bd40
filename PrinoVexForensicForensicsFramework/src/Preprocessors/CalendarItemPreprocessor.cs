using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AutoMapper;
using TORTEZA.SysMessagingItems;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.ForensicsFramework.Attachments;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.ForensicsFramework.Preprocessors
{
    /// <summary>
    /// Pre processor for cal items from dat providers
    /// </summary>
    public class CalendarItemPreprocessor : MailContainerPreprocessor<CalendarItem, AppointmentItem>
    {
        /// <summary>
        /// Without ItemPropertiesForHashing (as for embedded appointments), the hash takes the
        /// default properties of an appointment.
        /// </summary>
        public CalendarItemPreprocessor(long CaseID, Evidence Evidence, IMapper Mapper, IAttachmentWriter AttachmentWriter, IIndexerRepository IndexerRepository, List<string> ItemPropertiesForHashing = null)
            : base(CaseID, Evidence, Mapper, AttachmentWriter, IndexerRepository, ItemPropertiesForHashing)
        {
        }

        /// <summary>
        /// Generate the folder id for each cal item ( EvidenceID_FolderShortID) while browsing
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GenerateFolderID(CalendarItem CalendarItem)
        {
            // The folder ID is the evidence ID, an underscore, then the source folder ID with
            // every "br>" removed, so items from different evidence sources never share a folder
            // ID.
            return $"{CalendarItem.EvidenceID}_{CalendarItem.Appointment_ID.m_objFolderID.m_strFolderID.Replace("br>", string.Empty)}";
        }
        /// <summary>
        /// Generate the item id for cal items
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GenerateItemID(CalendarItem CalendarItem)
        {
            // No separator is added here, and FolderID must already be set before this runs.
            return CalendarItem.FolderID + CalendarItem.Appointment_ID.m_strGenericID.Replace("br>", string.Empty);
        }
    }
}
