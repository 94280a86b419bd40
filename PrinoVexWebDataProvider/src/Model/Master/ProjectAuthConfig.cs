/*
 * Maps an Entity Framework entity that describes authentication between a source project and a
 * destination project. The authentication settings are stored only as encrypted JSON in
 * AuthConfigJson. The unmapped AuthConfig property encrypts on set, and decrypts and deserializes
 * on get. Two checks walk every ProjectAuthWorkLoadOption inside WorkLoadOptions and consider only
 * options that are default or marked for execution. A counter guarded by a lock tracks how many
 * resources are currently blocked on this instance.
 */
namespace PrinoVex.Web.DataProvider.Model.Master
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using PrinoVex.Web.Common;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;

    [Table("ProjectAuthConfig")]
    public class ProjectAuthConfig : BaseEntity
    {
        public Project SourceProject { get; set; }
        public Project DestinationProject { get; set; }

        public string Name { get; set; }
        public bool Enabled { get; set; }

        public string AuthConfigJson { get; set; }
        public const string AuthConfigKey = "<AUTH_CONFIG_KEY>";

        /// <summary>
        /// This property will return AuthenticationConfig constructed from AuthConfigJson
        /// </summary>
        [NotMapped]
        public AuthenticationConfig AuthConfig
        {
            get
            {
                // Null or empty storage yields null. Any other value goes through AES_Decrypt
                // first, and the stored text is parsed as plain JSON only when AES_Decrypt returns
                // null.
                if (!string.IsNullOrEmpty(AuthConfigJson))
                {
                    //First try to decrypt it and then if it fails try it as a normal string
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<AuthenticationConfig>(Helper.AES_Decrypt(AuthConfigJson, AuthConfigKey) ?? AuthConfigJson);
                }
                else return null;
            }
            set
            {
                // Assigning null doesn't clear the column: it stores an encrypted "{}", so a later
                // read returns an AuthenticationConfig with default values instead of null.
                if (value != null)
                {
                    AuthConfigJson = Helper.AES_Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(value), AuthConfigKey);
                }
                else AuthConfigJson = Helper.AES_Encrypt("{}", AuthConfigKey);
            }
        }

        [NotMapped]
        public bool PermissionValidationDone => GetPermissionValidationDone();

        [NotMapped]
        public bool IsConfigValid => GetIsConfigValid();

        /// <summary>
        /// Reflects over every public property of WorkLoadOptions and returns false at the first
        /// included option whose Permission.Value is false. Options that are neither default nor
        /// marked for execution are skipped, so when no option is included the result is true.
        /// </summary>
        public bool GetIsConfigValid()
        {
            var properties = this.WorkLoadOptions.GetType().GetProperties();
            foreach (var prop in properties)
            {
                object myVar = prop.GetValue(this.WorkLoadOptions, null);
                if (myVar is ProjectAuthWorkLoadOption)
                {
                    var workLoadOption = (ProjectAuthWorkLoadOption)myVar;
                    if (workLoadOption.IsDefault || workLoadOption.MarkedForExecution)
                    {
                        if(!workLoadOption.Permission.Value)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the options the same way as GetIsConfigValid, but tests
        /// Permission.IsValidationDone instead of Permission.Value.
        /// </summary>
        private bool GetPermissionValidationDone()
        {
            var properties = this.WorkLoadOptions.GetType().GetProperties();
            foreach (var prop in properties)
            {
                object myVar = prop.GetValue(this.WorkLoadOptions, null);
                if (myVar is ProjectAuthWorkLoadOption)
                {
                    var workLoadOption = (ProjectAuthWorkLoadOption)myVar;
                    if (workLoadOption.IsDefault || workLoadOption.MarkedForExecution)
                    {
                        if (!workLoadOption.Permission.IsValidationDone)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public ProjectAuthWorkLoadOptions WorkLoadOptions { get; set; }
        /// <summary>
        /// Kept in memory per instance and starts at zero. It has no lower bound, so calling
        /// FreeResource without a matching BlockResource makes it negative.
        /// </summary>
        private int ResourceCount;
        private object ResourceObject = 0;

        public ProjectAuthConfig()
        {
            // Creating WorkLoadOptions here lets both permission checks use it without a null
            // test.
            this.WorkLoadOptions = new ProjectAuthWorkLoadOptions();
        }

        public int GetResourceCount()
        {
            return this.ResourceCount;
        }

        /// <summary>
        /// Increments under the lock and returns the count read afterward. For example, two
        /// BlockResource calls followed by one FreeResource leave the count at 1.
        /// </summary>
        public int BlockResource()
        {
            lock(this.ResourceObject){
                this.ResourceCount++;
            }
            return this.ResourceCount;
        }
        public int FreeResource()
        {
            lock(this.ResourceObject){
                this.ResourceCount--;
            }
            return this.ResourceCount;
        }
    }

    public partial class ProjectAuthConfigConfiguration : IEntityTypeConfiguration<ProjectAuthConfig>
    {
        public ProjectAuthConfigConfiguration()
        {
        }
    }


}
