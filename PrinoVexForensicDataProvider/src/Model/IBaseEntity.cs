/*
 * Common entity contract: creation time, a read-only ID and a settable name.
 */
using System;

namespace PrinoVex.Forensic.DataProvider.Model
{
    public interface IBaseEntity
    {
        DateTime CreatedOn { get; set; }
        long ID { get; }
        string Name { get; set; }
    }
}
