/*
 * Carries the SQLite file path and the ResourceDBType that every resource repository built from it
 * uses to choose and open its database context.
 */
namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class RepositoryContext
    {
        public readonly string DatabaseFilePath;
        public readonly PrinoVex.Web.ScannerDataProvider.Model.ResourceDBType ResourceDBType;
        public RepositoryContext(string DatabaseFilePath, PrinoVex.Web.ScannerDataProvider.Model.ResourceDBType ResourceDBType)
        {
            this.DatabaseFilePath = DatabaseFilePath;
            this.ResourceDBType = ResourceDBType;
        }
    }
}
