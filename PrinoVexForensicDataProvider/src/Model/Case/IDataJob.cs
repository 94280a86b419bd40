/*
 * Extends the base entity contract with job timestamps, execution status, percent completed, an
 * error object and a string property m_ErrorJSON.
 */
using System;
using C = PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public interface IDataJob : IBaseEntity
    {
        DateTime StartedOn { get; set; }
        DateTime CompletedOn { get; set; }
        DateTime LastModifiedOn { get; set; }
        Status ExecutionStatus { get; set; }
        decimal PercentCompleted { get; set; }

        C.Error Error { get; set; }
        string m_ErrorJSON { get; set; }
    }
}
