/*
 * Case lifecycle states; each EnumString attribute carries the same text as its member name.
 */
using PrinoVex.Forensic.Common;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum CaseStatus
    {
        [EnumString("Open")]
        Open,
        [EnumString("Closed")]
        Closed,
        [EnumString("MarkForDelete")]
        MarkForDelete
    };
}
