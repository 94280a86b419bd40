using System.Collections.Generic;

namespace PrinoVex.Forensic.Indexer
{
    /// <summary>
    /// List of all searchable fields
    /// </summary>
    public class FieldList
    {
        /// <summary>
        /// List of field names
        /// </summary>
        public string[] Fields { get; set; }

        /// <summary>
        /// List of field like attachment.content etc
        /// </summary>
        public string[] AdditionalNestedFields { get; set; }
    }
}
