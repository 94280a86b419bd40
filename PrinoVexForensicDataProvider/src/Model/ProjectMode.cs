/*
 * Flags-marked project mode in which the first member is zero and BackupRestore is 1.
 */
using System;

namespace PrinoVex.Forensic.DataProvider.Model
{
    [Flags]
    public enum ProjectMode
    {
        MailXaminerFull = 0,
        BackupRestore = 1
    }
}
