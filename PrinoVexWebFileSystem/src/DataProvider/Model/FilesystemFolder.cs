using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.FileSystem.DataProvider.Model
{
    /// <summary>
    /// Holds folder information.
    /// </summary>
    [Table("Folder")]
    public class FilesystemFolder : FileEntity
    {

    }
}
