using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    /// <summary>
    /// A saved query form of a case, as the case server hands it out; only its name and dates are
    /// read here.
    /// </summary>
    [Table("QueryForm")]
    public class QueryForm : BaseEntity
    {
    }
}
