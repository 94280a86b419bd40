// Stand-in for Google.Apis.Drive.v3, which is not served here. Written from the callers in
// PrinoVex.Web.ExecutionHandler and the Google Workspace provider: the file metadata class they
// fill, as a plain property bag. DriveService.cs holds the Drive calls the provider makes.
using System;
using System.Collections.Generic;

namespace Google.Apis.Drive.v3.Data
{
    /// <summary>Metadata of a Drive file or folder; Parents holds the ids of its folders.</summary>
    public class File
    {
        public virtual DateTime? CreatedTime { get; set; }
        public virtual string Description { get; set; }
        public virtual string Id { get; set; }
        public virtual string MimeType { get; set; }
        public virtual DateTime? ModifiedTime { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<string> Parents { get; set; }
        /// <summary>The size of a file's content in bytes; folders have none.</summary>
        public virtual long? Size { get; set; }
    }

    /// <summary>One page of a files list.</summary>
    public class FileList
    {
        public virtual IList<File> Files { get; set; }
        public virtual string NextPageToken { get; set; }
    }
}
