/*
 * Holds four integer tallies of resources: overall totals and selected counts, each also given for
 * a filtered view.
 */
namespace PrinoVex.Web.ExecutionService.Model
{
    public class ResourceCounts
    {
        public int TotalResources { get; set; }

        public int SelectedResources { get; set; }

        public int TotalResourcesForFilter { get; set; }

        public int SelectedResourcesForFilter { get; set; }
    }
}
