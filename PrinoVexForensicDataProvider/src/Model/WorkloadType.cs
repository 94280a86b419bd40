/*
 * Flags on a 64-bit base with one bit per workload, so values combine: Email | Chat is 1 + 8 = 9.
 */
using System;

namespace PrinoVex.Forensic.DataProvider.Model
{
    [Flags]
    public enum WorkloadType : ulong
    {
        Email = 1 << 0,
        Calendar = 1 << 1,
        Document = 1 << 2,
        Chat = 1 << 3,
        Call = 1 << 4,
        Sms = 1 << 5,
        Json = 1 << 6,
        PST = 1 << 7,
        DiskEmail = 1 << 8
    }
}
