/*
 * Holds the columns that file and folder records share, with the ID key coming from BaseEntity.
 * Two subclasses with no members of their own map this same shape onto separate tables.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using PrinoVex.Web.MBOX.DataProvider.Model;

namespace PrinoVex.Web.MBOX.DataProvider.Model
{
    public class FileEntity : BaseEntity
    {

        public string Name { get; set; }

        public string SourceID { get; set; }

        public string ParentID { get; set; }

        public string DestinationID { get; set; }

        public string Path { get; set; }

        public string MBOXFile { get; set; }

        public ItemType ItemType { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime ModifiedOn { get; set; }

        public DateTime ItemDateTime { get; set; }

        public long Start { get; set; }

        public long End { get; set; }

    }

    /// <summary>
    /// The subclasses differ only by their Table attribute, so File and Folder rows are told apart
    /// by table and not by any column.
    /// </summary>
    [Table("File")]
    public class FilesystemFile : FileEntity
    {

    }

    [Table("Folder")]
    public class FilesystemFolder : FileEntity
    {

    }
}
