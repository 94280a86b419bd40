/*
 * Holds two lists of field names: plain fields and nested fields.
 */
using System.Collections.Generic;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public class ApplicableFields
    {
        public List<string> Fields { get; set; }
        public List<string> NestedFields { get; set; }
    }
}
