// Stand-in for Google.Apis.Drive.v3, which is not served here. Written from the callers in
// PrinoVex.Web.ExecutionHandler: the file metadata class they fill, as a plain property bag.
// The Drive calls themselves belong to the Google Workspace provider.
using System;
using System.Collections.Generic;

namespace Google.Apis.Drive.v3.Data
{
    /// <summary>Metadata of a Drive file or folder; Parents holds the ids of its folders.</summary>
    public class File
    {
        public virtual DateTime? CreatedTime { get; set; }
        public virtual string Description { get; set; }
        public virtual string MimeType { get; set; }
        public virtual DateTime? ModifiedTime { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<string> Parents { get; set; }
    }
}
