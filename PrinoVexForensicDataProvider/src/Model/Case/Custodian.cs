/*
 * Custodian entity mapped to the Custodian table, extending UserBase with the list of its linked
 * evidence.
 */
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("Custodian")]
    public class Custodian : UserBase
    {
        public List<Evidence> Evidences { get; set; }
    }
}
