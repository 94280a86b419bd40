/*
 * Members every indexed item carries: a string ID mapped through NEST as a text field named "ID",
 * plus case, evidence and custodian numbers, three hashes and the index time.
 */
using System;
using Nest;

namespace PrinoVex.Forensic.IndexerItems
{
    public interface IBaseItem
    {
        [Text(Name = "ID")]
        string ID { get; set; }
        long CaseID { get; set; }
        long EvidenceID { get; set; }
        long CustodianID { get; set; }
        string MD5 { get; set; }
        string SHA1 { get; set; }
        string SHA256 { get; set; }
        DateTime IndexedOn { get; set; }
    }
}
