/*
 * Enumerates workload categories, with All valued 1 and the specific categories valued 2 through
 * 5.
 */
using System;

namespace PrinoVex.Web.ScannerDataProvider.Model {
    [Flags]
    public enum WorkLoadType : int {        
        All = 1,
        Document = 2,
        Email = 3,
        Calendar = 4,
        Contact = 5
    }
}
