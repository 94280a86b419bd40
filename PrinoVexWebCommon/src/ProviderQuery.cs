using System;

namespace PrinoVex.Web.Common
{
    public class Filter
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// What a provider's page iterator lists: the items under ParentID (or ParentIDPath), a page of
    /// PageSize at a time, optionally between From and To.
    /// </summary>
    public class ProviderQuery
    {
        public int PageSize { get; set; }
        public string ParentID { get; set; }
        public string[] ParentIDPath { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public string[] SelectFields { get; set; }
        public string OrderBy { get; set; }
        public bool OrderDescending { get; set; }
        public string ContentType { get; set; }
        public Filter Filter { get; set; }
    }

    /// <summary>
    /// One item a provider reads, by its ID.
    /// </summary>
    public class ProviderSelect
    {
        public string ItemID { get; set; }
        public string ParentID { get; set; }
        public string[] ParentIDPath { get; set; }
        public string[] SelectFields { get; set; }

        public ProviderSelect()
        {
        }

        public ProviderSelect(string ItemID)
        {
            this.ItemID = ItemID;
        }
    }
}
