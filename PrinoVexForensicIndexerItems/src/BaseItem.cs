using Nest;
using PrinoVex.Forensic.IndexerItems;
using System;

namespace PrinoVex.Forensic.IndexerItems
{
    /// <summary>
    /// Class  BaseItem
    /// </summary>
    public class BaseItem : IBaseItem
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Text(Ignore = true, Store = true)]

        public string _id { get; set; }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Text(Name = "ID")]
        public virtual string ID { get { return _id; } set { _id = value; } }
        /// <summary>
        /// Gets or sets the case identifier.
        /// </summary>
        /// <value>
        /// The case identifier.
        /// </value>
        public long CaseID { get; set; }
        /// <summary>
        /// Gets or sets the evidence identifier.
        /// </summary>
        /// <value>
        /// The evidence identifier.
        /// </value>
        public long EvidenceID { get; set; }
        /// <summary>
        /// Gets or sets the custodian identifier.
        /// </summary>
        /// <value>
        /// The custodian identifier.
        /// </value>
        public long CustodianID { get; set; }
        /// <summary>
        /// Gets or sets the MD5.
        /// </summary>
        /// <value>
        /// The MD5.
        /// </value>
        public string MD5 { get; set; }
        /// <summary>
        /// Gets or sets the SHA1.
        /// </summary>
        /// <value>
        /// The SHA1.
        /// </value>
        public string SHA1 { get; set; }
        /// <summary>
        /// Gets or sets the SHA256.
        /// </summary>
        /// <value>
        /// The SHA256.
        /// </value>
        public string SHA256 { get; set; }
        /// <summary>
        /// Gets or sets the indexed on.
        /// </summary>
        /// <value>
        /// The indexed on.
        /// </value>
        public DateTime IndexedOn { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseItem"/> class.
        /// </summary>
        public BaseItem()
        {
            // IndexedOn starts as the local clock time at construction, so an item that is never
            // assigned a time carries the moment it was created, not the moment it reached the
            // index. DateTime.Now has Kind Local, so the stored value depends on the machine's
            // time zone; items built on hosts in different zones can differ by hours for the same
            // instant.
            IndexedOn = DateTime.Now;
        }
    }
}
