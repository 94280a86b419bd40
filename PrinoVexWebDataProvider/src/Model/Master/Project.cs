/*
 * Models a migration project that maps to the Project table and holds source and destination
 * authentication configs, licensing, schedules and nested settings. Its methods treat each
 * credential list as a pool: only configs that passed permission validation and are valid can be
 * handed out, and each hand-out is matched by a release call that frees the config again. The
 * number of usable pairs, multiplied by the per-config concurrency setting, gives how many users
 * can run at once.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("Project")]
    public class Project: BaseEntity
    {
        public string Name { get; set; }
        public string SourceDomainName { get; set; }
       
        /// <summary>
        /// StringEnumConverter makes Newtonsoft write and read these enums by name instead of by
        /// number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ProviderType SourceType { get; set; }
        public List<ProjectAuthConfig> SourceAuthConfigs { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ProviderType DestinationType { get; set; }
        public List<ProjectAuthConfig> DestinationAuthConfigs { get; set; }
        public string ActivationKey { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectState State { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectMode ProjectMode { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectUIMode ProjectUIMode { get; set; }
        public Resources Resources { get; set; }
        public WorkLoadOptions WorkLoadOptions { get; set; }
        public ProjectSettings ProjectSettings { get; set; }
        public System.DateTime From { get; set; }
        public List<LicenseDetail> LicenseDetails { get; set; }
        public List<Schedule> Schedules { get; set; }
        /// <summary>
        /// Every collection and nested object is created here except LicenseDetails and Schedules,
        /// which stay null until assigned; From gets a fixed early default.
        /// </summary>
        public Project()
        {
            this.From = new DateTime(1990, 01, 01);
            SourceAuthConfigs = new List<ProjectAuthConfig>();
            DestinationAuthConfigs = new List<ProjectAuthConfig>();
            this.Resources = new Resources();
            // InitializeAllWorkload is chained, so its return value, not the bare instance,
            // becomes WorkLoadOptions.
            this.WorkLoadOptions = new WorkLoadOptions().InitializeAllWorkload();
            this.ProjectSettings = new ProjectSettings();
        }
        public AuthenticationConfig GetDefaultSourceAuthConfig()
        {
            // Returns null both when the list is empty and when the first entry has no AuthConfig;
            // validity is not checked here, unlike the pool methods.
            return SourceAuthConfigs.FirstOrDefault()?.AuthConfig;
        }
        public AuthenticationConfig GetDefaultDestinationAuthConfig()
        {
            return DestinationAuthConfigs.FirstOrDefault()?.AuthConfig;
        }
        // find proper source and destination config for task
        public ProjectAuthConfig GetSourceAuthConfigFromPool()
        {
            // Ascending order on GetResourceCount picks the least used valid config; ties keep
            // list order.
            var SrcConfig = SourceAuthConfigs.Where(x => x.PermissionValidationDone && x.IsConfigValid).OrderBy(p => p.GetResourceCount()).FirstOrDefault();
            if (SrcConfig != null)
            {
                SrcConfig.BlockResource(); // mark this config for used
                return SrcConfig;
            }
            else return null;
        }
        public int GetValidConfigsCount()
        {
            // Both lists use the same filter as the pool methods, so the count matches what those
            // methods can hand out.
            int SrcConfigsCount = SourceAuthConfigs.Count(x => x.PermissionValidationDone && x.IsConfigValid);
            int DestConfigsCount = DestinationAuthConfigs.Count(x => x.PermissionValidationDone && x.IsConfigValid);
            // Each concurrent task needs one source and one destination config, so the smaller
            // side limits it: 3 valid source and 2 valid destination give 2.
            return Math.Min(SrcConfigsCount, DestConfigsCount);
        }
        public int GetConcurrencyUserCount()
        {
            // With 2 usable pairs and the default ConcurrentUsers of 10 this returns 20; no valid
            // configs on either side gives 0.
            return GetValidConfigsCount() * this.ProjectSettings.ConcurrentUsers;
        }
        public void ReleaseSourceAuthConfigToPool(ProjectAuthConfig SrcProjectAuthConfig)
        {
            // The argument is not checked against the pool or for null, and a null argument throws
            // NullReferenceException.
            SrcProjectAuthConfig.FreeResource();
        }
        public ProjectAuthConfig GetDestinationAuthConfigFromPool()
        {
            var DestConfig = DestinationAuthConfigs.Where(x => x.PermissionValidationDone && x.IsConfigValid).OrderBy(p => p.GetResourceCount()).FirstOrDefault();
            if (DestConfig != null)
            {
                DestConfig.BlockResource(); // mark this config for used
                return DestConfig;
            }
            else return null;
        }
        public void ReleaseDestinationAuthConfigToPool(ProjectAuthConfig DestProjectAuthConfig)
        {
            DestProjectAuthConfig.FreeResource();
        }
        public LicenseDetail GetResourceLiceseDetail(ResourceName ResourceName)
        {
            // LicenseDetails is not created by the constructor, so a null list yields null instead
            // of an exception.
            if (LicenseDetails == null) return null;
            return LicenseDetails.FirstOrDefault(L => L.ResourceName == ResourceName);
        }
    }
    public partial class ProjectConfiguration : IEntityTypeConfiguration<Project>
    {
    }


}
