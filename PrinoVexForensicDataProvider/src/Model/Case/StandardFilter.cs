/*
 * Models a standard filter as an EF Core entity in the StandardFilter table; filters can form a
 * tree through a nullable parent link and a child list. Its two enum properties serialize to JSON
 * as names, and each filter carries a rule list and applicable fields keyed by workload.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PrinoVex.Forensic.Common;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("StandardFilter")]
    public class StandardFilter : BaseEntity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private StandardFilters constantID;
        /// <summary>
        /// StringEnumConverter makes Json.NET write ConstantID as the enum member name rather than
        /// its number, so renaming a member changes the JSON and older stored names stop matching.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public StandardFilters ConstantID { get => constantID; set => constantID = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool @default;
        public bool Default { get => @default; set => @default = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private StandardFilterType standardFilterType;
        [JsonConverter(typeof(StringEnumConverter))]
        public StandardFilterType StandardFilterType { get => standardFilterType; set => standardFilterType = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Rule> rules;
        public List<Rule> Rules { get => rules; set => rules = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<WorkloadType, ApplicableFields> applicableFields;
        /// <summary>
        /// Keyed by WorkloadType, so each workload has at most one ApplicableFields entry; the
        /// dictionary is null until assigned.
        /// </summary>
        public Dictionary<WorkloadType, ApplicableFields> ApplicableFields { get => applicableFields; set => applicableFields = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long? parentID;
        /// <summary>
        /// A null ParentID marks a top-level filter; Parent and Children are the two ends of this
        /// self-reference, and being virtual lets EF Core lazy-loading proxies fill them when that
        /// feature is enabled.
        /// </summary>
        public long? ParentID { get => parentID; set => parentID = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private StandardFilter parent;
        public virtual StandardFilter Parent { get => parent; set => parent = value; }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<StandardFilter> children;
        public virtual List<StandardFilter> Children { get => children; set => children = value; }
    }
}
