namespace PrinoVex.Forensic.Indexer
{
    /// <summary>
    /// list of all searchable fields based on the search query
    /// </summary>
    public class DefaultSearchFields
    {
        /// <summary>
        /// list of fields for general search
        /// </summary>
        public FieldList GeneralSearch { get; set; }
        /// <summary>
        /// list of fields for fuzzy search
        /// </summary>
        public FieldList FuzzySearch { get; set; }
        /// <summary>
        /// list of fields for Regex search
        /// </summary>
        public FieldList RegexSearch { get; set; }
        /// <summary>
        /// list of fields for Wildcard search
        /// </summary>
        public FieldList WildcardSearch { get; set; }
        /// <summary>
        /// Fields for proximity search. Like the other entries, it stays null unless set, because
        /// nothing here assigns a default.
        /// </summary>
        public FieldList ProximitySearch { get; set; }
        /// <summary>
        /// Fields for stem search. It has no default either, so callers must handle null.
        /// </summary>
        public FieldList StemSearch { get; set; }
    }
}
