/*
 * Defines the columns shared by stored files and folders, and the kind of item each one holds.
 * FileEntity carries all the fields. FilesystemFile and FilesystemFolder add nothing to them and
 * differ only in the table names File and Folder.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
namespace PrinoVex.Web.PST.DataProvider.Model
{  
    /// <summary>
    /// Values start at 1, so an ItemType field left unset holds 0, which matches no named member.
    /// </summary>
    public enum ItemType
    {
        Document = 1,
        Email = 2,
        Calendar = 3,
        Contact = 4,
        User = 5,
        Other = 6
    }

    public class FileEntity : BaseEntity
    {
        public string Name { get; set; }
        public string SourceID { get; set; }
        public long ParentID { get; set; }
        public string DestinationID { get; set; }
        public string Path { get; set; }
        public string PSTFile { get; set; }
        public ItemType ItemType { get; set; }

        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public DateTime ItemDateTime { get; set; }
    }

    [Table("File")]
    public class FilesystemFile : FileEntity
    {

    }


    [Table("Folder")]
    public class FilesystemFolder : FileEntity
    {
    }
}
