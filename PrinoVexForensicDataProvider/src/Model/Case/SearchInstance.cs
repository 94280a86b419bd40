/*
 * Describes a saved search as an EF Core entity stored in the SearchInstance table, together with
 * the plain classes it carries: search criteria, a navigation query, display settings and an
 * optional dashboard link. SearchInstance holds a SearchQuery for the main criteria and a
 * NavigationQuery that wraps only a RuleGroup. SearchInstanceSettings nests one column selection
 * per content type. Every field is private behind a pass-through property with no validation, and
 * is hidden from the debugger so each value appears once, under its property. Reference and
 * collection members start null until a caller assigns them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PrinoVex.Forensic.Common;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    /// <summary>
    /// The Table attribute fixes the table name to SearchInstance, overriding the name EF Core
    /// would otherwise take from the DbSet or class name.
    /// </summary>
    [Table("SearchInstance")]
    public class SearchInstance : BaseEntity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SearchQuery query;
        /// <summary>
        /// Query is null on a new instance, so code reading its lists or rules must test it first.
        /// </summary>
        public SearchQuery Query { get => query; set => query = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool @default;
        /// <summary>
        /// The backing field needs the @ prefix because default is a C# keyword.
        /// </summary>
        public bool Default { get => @default; set => @default = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool open;
        public bool Open { get => open; set => open = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isSelected;
        public bool IsSelected { get => isSelected; set => isSelected = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string description;
        public string Description { get => description; set => description = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int order;
        /// <summary>
        /// Order starts at 0, so instances never given an order tie with each other and with any
        /// explicitly set to 0.
        /// </summary>
        public int Order { get => order; set => order = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SearchInstanceSettings settings;

        /// <summary>
        /// Settings is null until assigned; readers must not assume the false defaults of
        /// SearchInstanceSettings exist without an object.
        /// </summary>
        public SearchInstanceSettings Settings { get => settings; set => settings = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NavigationQuery navigationQuery;
        public NavigationQuery NavigationQuery { get => navigationQuery; set => navigationQuery = value; }

        /// <summary>
        /// DashboardID and Dashboard follow EF Core's naming convention for a foreign key and its
        /// navigation; because the ID is nullable, the link is optional and null means no
        /// dashboard.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long? dashboardID;
        public long? DashboardID { get => dashboardID; set => dashboardID = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dashboard dashboard;
        public Dashboard Dashboard { get => dashboard; set => dashboard = value; }
    }

    /// <summary>
    /// Every list and rule here starts null rather than empty, so callers must null-check before
    /// enumerating or reading them.
    /// </summary>
    public class SearchQuery
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<object> custodians;
        public IList<object> Custodians { get => custodians; set => custodians = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<object> folders;
        public IList<object> Folders { get => folders; set => folders = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<Keyword> keywords;
        public IList<Keyword> Keywords { get => keywords; set => keywords = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<Tag> tags;
        public IList<Tag> Tags { get => tags; set => tags = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<StandardFilter> standardFilters;
        public IList<StandardFilter> StandardFilters { get => standardFilters; set => standardFilters = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RuleGroup ruleGroup;
        /// <summary>
        /// RuleGroup and SimpleSearchRule are independent; nothing here requires either one, or
        /// forbids both, to be set.
        /// </summary>
        public RuleGroup RuleGroup { get => ruleGroup; set => ruleGroup = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Rule simpleSearchRule;
        public Rule SimpleSearchRule { get => simpleSearchRule; set => simpleSearchRule = value; }
    }

    /// <summary>
    /// Its RuleGroup is a separate property from SearchQuery.RuleGroup; the two refer to different
    /// objects unless a caller assigns the same one.
    /// </summary>
    public class NavigationQuery
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RuleGroup ruleGroup;
        public RuleGroup RuleGroup { get => ruleGroup; set => ruleGroup = value; }
    }

    internal partial class SearchInstanceConfiguration : IEntityTypeConfiguration<SearchInstance>
    {
    }

    /// <summary>
    /// The three flags are set to false explicitly, matching the bool default, so a new settings
    /// object starts with all of them off.
    /// </summary>
    public class SearchInstanceSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool showResultsRecursively = false;
        public bool ShowResultsRecursively { get => showResultsRecursively; set => showResultsRecursively = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool showRuleDetailInFilter = false;
        public bool ShowRuleDetailInFilter { get => showRuleDetailInFilter; set => showRuleDetailInFilter = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool showCountByNavigationSelection = false;
        public bool ShowCountByNavigationSelection { get => showCountByNavigationSelection; set => showCountByNavigationSelection = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ColumnSelections columnSelection;
        /// <summary>
        /// Each content type gets its own Columns object through ColumnSelections, and any of those
        /// may itself be null.
        /// </summary>
        public ColumnSelections ColumnSelection { get => columnSelection; set => columnSelection = value; }

        /// <summary>
        /// A column is identified by its string ID alone; no set of valid IDs is enforced here.
        /// </summary>
        public class DisplayColumn
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string id;
            public string ID { get => id; set => id = value; }
        }

        public class ColumnSelections
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Columns email;
            public Columns Email { get => email; set => email = value; }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Columns calendar;
            public Columns Calendar { get => calendar; set => calendar = value; }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Columns chat;
            public Columns Chat { get => chat; set => chat = value; }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Columns call;
            public Columns Call { get => call; set => call = value; }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Columns sms;
            public Columns Sms { get => sms; set => sms = value; }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Columns document;
            public Columns Document { get => document; set => document = value; }
        }

        public class Columns
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private IList<DisplayColumn> selectedColumns;
            /// <summary>
            /// As an IList, SelectedColumns keeps the order the caller gave and does not reject
            /// duplicate columns.
            /// </summary>
            public IList<DisplayColumn> SelectedColumns { get => selectedColumns; set => selectedColumns = value; }
        }
    }
}
