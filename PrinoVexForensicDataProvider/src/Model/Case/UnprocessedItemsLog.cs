/*
 * Base entity mapped to table UnprocessedItemsLog that adds a User string.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("UnprocessedItemsLog")]
    public class UnprocessedItemsLog : BaseEntity
    {
        public string User { get; set; }
    }
}
