/*
 * Maps the shared processed-item fields to a separate ProcessedItem table, adding no columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Model.Resource
{
    [Table("ProcessedItem")]
    public class ProcessedItem : ProcessedItemBase
    {
    }
}
