using System;
using System.Collections.Generic;
using TORTEZA.FileSystemItems;
using TORTEZA.SysMessagingItems;
using System.Runtime.CompilerServices;
using Nest;

namespace PrinoVex.Forensic.IndexerItems
{
    public class FileItem : CommonBaseItem
    {
        /// <summary>
        /// FileName of the file item.
        /// </summary>
        [Text(Ignore = true)]
        public string FileName { [MethodImpl(MethodImplOptions.NoInlining)] get { return Name; } [MethodImpl(MethodImplOptions.NoInlining)] set { Name = value; } }
        /// <summary>
        /// Data of the file.
        /// </summary>
        [Text(Index = false)]
        public string Data { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Saved file path of file.
        /// </summary>
        public string SavedFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Short name of the file.
        /// </summary>
        public string ShortName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// FileName
        /// </summary>
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// CompleteId for file.
        /// </summary>
        [Text(Index = false)]
        public string CompleteId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Path of evidence file.
        /// </summary>
        public string SourceEvidencePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// if data is saved on disk.
        /// </summary>
        public bool IsDataOnDisk { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// if File is deleted.
        /// </summary>
        public bool Deleted { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// if Data is resisient
        /// </summary>
        public bool IsDataResident { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Actual size of file.
        /// </summary>
        public long ActualSize { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Size of file on disk.
        /// </summary>
        public long SizeOnDisk { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Attribute of file.
        /// </summary>
        public int Attributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Last Access Time of file.
        /// </summary>
        public DateTime LastAccess { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Modification Time of file.
        /// </summary>
        public DateTime Modified { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Creation Time of file.
        /// </summary>
        public DateTime Created { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Meta data properties of the item, this container shall contain the data related to metadata.
        /// </summary>
        public MetaDataPropertiesContainer MetaDataProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// FileID for the file.
        /// </summary>
        public FileID FileID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// List of parent folder's names for the file.
        /// </summary>
		[Object(Ignore = true)]
        public List<string> ParentFolderNames { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// List of paths where file exists.
        /// </summary>
        [Object(Ignore = true)]
        public List<string> FilePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// List of parent folder's IDs for the file.
        /// </summary>
        [Object(Ignore = true)]
        public List<FolderID> ParentFolderIDs { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Reader stream for VMFile.
        /// </summary>
        [Object(Ignore = true)]
        public object VMReaderStream { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Reader stream for ReaderAPI files.
        /// </summary>
        [Object(Ignore = true)]
        public object ReaderStream { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// List of the size of data item.
        /// </summary>
        [Object(Ignore = true)]
        public List<long> Sizes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// List of offsets of the data item streams.
        /// </summary>
        [Object(Ignore = true)]
        public List<long> Offsets { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Scan Results
        /// </summary>
        [Object]
        public List<Dictionary<string, double>> ScanResults { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
		/// FileItem object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public FileItem() { }
    }

    /// <summary>
    /// Metadata properties container.
    /// </summary>
    public class MetaDataPropertiesContainer
    {
        /// <summary>
        /// Basic properties of the messages.
        /// </summary>
        public MetaDataProperties BasicProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Common document properties of the message items.
        /// </summary>
        public DocumentProperties CommonDocumentProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Pdf document properties of the message items.
        /// </summary>
        public PDFProperties PDFProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Office doucment properties of the message items.
        /// </summary>
        public OfficeMetaData OfficeProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Image metadata properties of the item.
        /// </summary>
        public JpegImageProperties JpegImageProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Image metadata properties of the item.
        /// </summary>
        public ImageProperties ImageProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// MetaDataPropertiesContainer object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetaDataPropertiesContainer() { }
    }
}
