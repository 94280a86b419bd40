/*
 * Models a user resource stored in the Resource table, with name fields, a trimmed internal ID,
 * per-user options, and workload options and a summary that the constructor presets for user
 * workloads.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("Resource")]
    public class User : Resource
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }

        private string userInternalId = null;
        public string UserInternalID
        {
            get { return this.userInternalId; }
            // Null or empty input is ignored, so the prior value is kept; other input is trimmed,
            // so "  a1 " becomes "a1" and "   " becomes empty.
            set
            {
                if (!(string.IsNullOrEmpty(value)))
                {
                    this.userInternalId = value.Trim();
                }
            }
        }

        public ResourceOptions Options { get; set; } = null;

        public User()
        {
            userInternalId = string.Empty;
            this.Options = new ResourceOptions();

            this.WorkLoadOptions = new WorkLoadOptions().InitaializeUserWorkLoad();
            this.Summary = new WorkLoadSummaryDetails().InitializeUsersWorkloadSummary();
        }
    }

    public class ResourceOptions
    {
        public bool IgnoreIicenseValidation { get; set; } = false;
    }
}
