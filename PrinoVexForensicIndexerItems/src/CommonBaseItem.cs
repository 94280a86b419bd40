using Nest;
using System.Collections.Generic;

namespace PrinoVex.Forensic.IndexerItems
{
    /// <summary>
    /// Class  CommonBaseItem
    /// </summary>
    public class CommonBaseItem : BaseItem, ICommonBaseItem
    {
        /// <summary>
        /// Gets or sets the folder path.
        /// </summary>
        /// <value>
        /// The folder path.
        /// </value>
        public string FolderPath { get; set; }
        /// <summary>
        /// Gets or sets the folder identifier.
        /// </summary>
        /// <value>
        /// The identifier of the folder.
        /// </value>
        [Text(Ignore = true, Store = true)]
        public string _folderID { get; set; }
        /// <summary>
        /// Gets or sets the folder identifier.
        /// </summary>
        /// <value>
        /// The folder identifier.
        /// </value>
        [Text(Name = "FolderID")]
        public virtual string FolderID { get { return _folderID; } set { _folderID = value; } }
        /// <summary>
        /// Gets or sets the highlights.
        /// </summary>
        /// <value>
        /// The highlights.
        /// </value>
        [Text(Ignore = true, Store = false)]
        public Dictionary<string, List<string>> Highlights { get; set; }
        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>
        /// The tags.
        /// </value>
        public List<long> Tags { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is bookmark.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is bookmark; otherwise, <c>false</c>.
        /// </value>
        public bool IsBookmark { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is mark as privilage.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is mark as privilage; otherwise, <c>false</c>.
        /// </value>
        public bool IsMarkAsPrivilage { get; set; }
        /// <summary>
        /// Gets or sets the analysis eligibility.
        /// </summary>
        /// <value>
        /// The analysis eligibility.
        /// </value>
        public AnalysisEligibility AnalysisEligibility { get; set; }
        /// <summary>
        /// Gets or sets the entities.
        /// </summary>
        /// <value>
        /// The entities.
        /// </value>
        public List<EntityMetadataItem> Entities { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonBaseItem" /> class.
        /// </summary>
        public CommonBaseItem()
        {
            // Highlights starts as an empty dictionary so callers can add or read entries without
            // a null check. Its attribute marks it Ignore with Store false, so it lives only on
            // the object and is never written to the index. Tags and Entities are not created here
            // and stay null until assigned, so code that enumerates them must check for null
            // first.
            Highlights = new Dictionary<string, List<string>>();
            // AnalysisEligibility is always created here, so its four flags (OCR, Image, Video,
            // Text) begin false and the object is never null on a newly built item. Replacing it
            // with null afterwards is still possible through the public setter.
            AnalysisEligibility = new AnalysisEligibility();
        }
    }

    /// <summary>
    /// Class  AnalysisEligibility
    /// </summary>
    public class AnalysisEligibility
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is OCR.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is OCR; otherwise, <c>false</c>.
        /// </value>
        public bool OCR { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnalysisEligibility"/> is image.
        /// </summary>
        /// <value>
        ///   <c>true</c> if image; otherwise, <c>false</c>.
        /// </value>
        public bool Image { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnalysisEligibility"/> is video.
        /// </summary>
        /// <value>
        ///   <c>true</c> if video; otherwise, <c>false</c>.
        /// </value>
        public bool Video { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnalysisEligibility"/> is text.
        /// </summary>
        /// <value>
        ///   <c>true</c> if text; otherwise, <c>false</c>.
        /// </value>
        public bool Text { get; set; }
    }
}
