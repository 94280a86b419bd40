/*
 * Enumerates three resource kinds, valued 1 through 3.
 */
using System;

namespace PrinoVex.Web.ScannerDataProvider.Model {
    [Flags]
    public enum ResourceDBType : int {
        FileWorkLoad = 1,
        File = 2,
        Workload = 3
    }
}
