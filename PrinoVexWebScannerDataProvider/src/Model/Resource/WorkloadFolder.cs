/*
 * Folder record in the WorkloadFolder table that adds no members, so its columns are exactly those
 * of FileEntity.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PrinoVex.Web.DataProvider.Model;

using System.Runtime.CompilerServices;


namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    [Table("WorkloadFolder")]
    public class WorkloadFolder : FileEntity
    {
    }
}
