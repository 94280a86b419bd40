using System;

namespace PrinoVex.Forensic.DataProvider.Model
{
    [Flags]
    public enum ExecutionType
    {
        DataLoad=1,
        /// <summary>
        /// DataExport is 3, which is DataLoad (1) plus bit 2. HasFlag(DataLoad) is therefore true
        /// for DataExport too.
        /// </summary>
        DataExport = 3,
        /// <summary>
        /// Plugins invoked one after another.
        /// </summary>
        Sequential = 4
    }
}
