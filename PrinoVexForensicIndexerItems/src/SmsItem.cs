/*
 * SMS record built on the messenger record base. It adds sender, target and reply numbers, message
 * body, status, price, currency, time and a hash ID. Its index ID is derived from the evidence,
 * conversation and SMS identifiers.
 */
using System;
using FileItems;
using Nest;

namespace PrinoVex.Forensic.IndexerItems
{
    public class SmsItem : MessengerRecordBase
    {
        /// <summary>
        /// The ID is computed on every read: evidence 7, conversation "12" and SMS "3" give
        /// "7:12:3". SMSID and its conversation ID must be set first, or the read throws.
        /// </summary>
        [Text(Name = "ID")]
        public override string ID
        {
            get
            {
                // The ID joins evidence ID, conversation ID and SMS ID with colons, so different
                // parts do not join into the same string.
                return string.Format("{0}:{1}:{2}", this.EvidenceID, this.SMSID.m_objConvID.m_strConvID, this.SMSID.m_strSMSID);
            }
        }
        /// <summary>
        /// Ignore leaves this property out of the mapped document fields.
        /// </summary>
        [Text(Ignore = true, Store = true)]
        public string _folderpath { get; set; }
        #region Publi Properties
        public int m_iConvID { get; set; }
        
        public SMSID SMSID { get; set; }
        public string TargetNos { get; set; }
        public string ReplyNos { get; set; }
        public string Messagebody { get; set; }
        public SMSStatus Status { get; set; }
        
        public double Price { get; set; }
        
        public string Currency { get; set; }
        public string SenderID { get; set; }
        public DateTime SmsTime { get; set; }
        public string HashId { get; set; }
        #endregion

        public SmsItem() : base()
        {
        }
    }
}
