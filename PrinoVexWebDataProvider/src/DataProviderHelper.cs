/*
 * Builds the file paths of a domain's database files under its app-data folder, creating each
 * containing folder before returning, and supplies a default ResourceDBParam when none is given.
 * The master database has one fixed file per domain. Resource databases use a folder and a file
 * both named after ResourceDBParam.ResourceName, optionally under DBRelativePath. Workload
 * databases are named after the resource ID, with an optional suffix. PrepareResourceDBParam is
 * the usual source of the ResourceName that the path builders use.
 */
using System.IO;
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories;

namespace PrinoVex.Web.DataProvider
{
    public static class DataProviderHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMasterDatabasePath(string domainName)
        {
            var DatabaseDirectory = Helper.GetAppDataDomainPath(domainName);
            if (!Directory.Exists(DatabaseDirectory))
            {
                Directory.CreateDirectory(DatabaseDirectory);
            }

            // Only the folder is created here; the file name is appended afterwards with a forward
            // slash whatever the platform separator is.
            DatabaseDirectory += "/MasterDatabase.db";

            return DatabaseDirectory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetResourceDatabasePath(ResourceDBParam ResourceDBParam, string domainName)
        {
            var DatabaseDirectory = Helper.GetAppDataDomainPath(domainName);

            if (!string.IsNullOrEmpty(ResourceDBParam.DBRelativePath))
            {
                // Backslashes are turned into forward slashes, so a relative path such as "a\b"
                // becomes "a/b" and joins the rest of the path consistently.
                DatabaseDirectory += "/" + ResourceDBParam.DBRelativePath.Replace('\\', '/');
            }

            DatabaseDirectory += "/" + ResourceDBParam.ResourceName;

            if (!Directory.Exists(DatabaseDirectory))
            {
                Directory.CreateDirectory(DatabaseDirectory);
            }

            // The folder uses the raw ResourceName, but the file name drops whatever
            // Constants.InvalidFileNameChars matches, so with ResourceName "Users" the result is
            // ".../Users/Users.db".
            DatabaseDirectory += "/" + Constants.InvalidFileNameChars.Replace(ResourceDBParam.ResourceName, "") + ".db";

            return DatabaseDirectory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetResourceWorkLoadDatabasePath(string DBRelativePath, string DomainName, string ResourceID)
        {
            var DatabaseDirectory = Helper.GetAppDataDomainResourcePath(DBRelativePath, DomainName, ResourceID);

            if (!Directory.Exists(DatabaseDirectory))
            {
                Directory.CreateDirectory(DatabaseDirectory);
            }

            // The file name is joined straight onto the directory string, with no "/" added here,
            // after characters matched by InvalidFileNameChars are removed from the ID.
            return DatabaseDirectory + Constants.InvalidFileNameChars.Replace(ResourceID, "") + ".db";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetResourceWorkLoadDatabasePath(string DBRelativePath, string DomainName, string ResourceID, string Suffix)
        {
            var DatabaseDirectory = Helper.GetAppDataDomainResourcePath(DBRelativePath, DomainName, ResourceID);

            if (!Directory.Exists(DatabaseDirectory))
            {
                Directory.CreateDirectory(DatabaseDirectory);
            }

            // Same as the three-argument overload, but with "_" and the suffix before the
            // extension, so ID "R1" with suffix "log" yields directory + "R1_log.db".
            return DatabaseDirectory + Constants.InvalidFileNameChars.Replace(ResourceID, "") + "_" + Suffix + ".db";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceDBParam PrepareResourceDBParam<TResource>()
            where TResource : Resource
        {
            // Passing null makes the overload build the default param for TResource.
            return PrepareResourceDBParam<TResource>(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceDBParam PrepareResourceDBParam<TResource>(ResourceDBParam ResourceDBParam)
            where TResource : Resource
        {
            // A non-null param is returned exactly as given, so its ResourceName is not filled in
            // or checked even if it is empty.
            if (ResourceDBParam == null)
            {
                ResourceDBParam = new ResourceDBParam();
                // The name is pluralised by appending "s": if GetResourName returns "User",
                // ResourceName becomes "Users".
                ResourceDBParam.ResourceName = Helper.GetResourName(typeof(TResource).FullName) + "s";
            }

            return ResourceDBParam;
        }
    }
} 
