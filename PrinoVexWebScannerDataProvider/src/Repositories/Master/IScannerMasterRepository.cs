/*
 * Entry point for scanner data access that exposes a user repository and hands out file, workload
 * or combined file-and-workload repositories, each chosen by resource path and source ID.
 */
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;
using System;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Master {
    public interface IScannerMasterRepository {
        IUserRepository UserRepo { get; }
        IScannerFileWorkLoadRepository GetScannerFileWorkLoadRepo(String ResourcePath, string SourceID);
        IScannerFileRepository GetScannerFileRepo(String ResourcePath, string SourceID);
        IScannerWorkLoadRepository GetScannerWorkLoadRepo(string ResourcePath, string SourceID);
    }
}
