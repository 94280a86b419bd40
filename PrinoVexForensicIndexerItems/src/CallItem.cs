/*
 * Holds one call record from a messenger source as a flat set of settable properties for NEST to
 * index. The only computed member is ID, which is rebuilt on every read from the base record's
 * EvidenceID and the conversation and call identifiers inside CallID. Callers create the item with
 * the empty constructor and then fill the properties.
 */
using FileItems;
using Nest;
using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.IndexerItems
{
    public class CallItem : MessengerRecordBase
    {

        /// <summary>
        /// Ignore is set, so NEST leaves this property out of the indexed document; it is still an
        /// ordinary settable value on the object.
        /// </summary>
        [TextAttribute(Ignore = true, Store = true)]
        public string _folderpath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
        /// <summary>
        /// Joins three parts with colons: EvidenceID "E1", conversation "C7" and call "42" give
        /// "E1:C7:42". A null argument formats as an empty part, so "E1::42" is possible. There is
        /// no setter, so the indexed value is whatever these fields hold when the getter runs.
        /// </summary>
        [Text(Name = "ID")]
        public override string ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => string.Format("{0}:{1}:{2}", EvidenceID, CallID.m_objConvID.m_strConvID, CallID.m_strCallID);
        }

        /// <summary>
        /// Stored apart from the conversation id inside CallID. ID does not read it, so changing
        /// ConvID leaves ID unchanged.
        /// </summary>
        public int ConvID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public FileItems.CallID CallID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public DateTime DateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string RecieverNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public FileItems.CallStatus CallStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public FileItems.CallType CallType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public TimeSpan CallDuration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public bool ISConferenceCall
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string CallInitiator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string HashId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Assigns nothing: string properties stay null, DateTime is DateTime.MinValue,
        /// CallDuration is TimeSpan.Zero and ISConferenceCall is false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CallItem()
        {
        }
    }
}
