/*
 * Carries one row of a resource workload view: the source and destination item identities and
 * paths, size, progress, run count, status, job IDs, context data and raw error JSON. Most
 * properties only pass through to private fields, some are auto-properties, and the class holds no
 * logic or checks.
 */
using System;

namespace PrinoVex.Web.DataProvider.Model.Resource.Views
{
    public class ResourceWorkLoadDetails
    {
        /// <summary>
        /// These fields are read and written only through the matching properties below.
        /// </summary>
        WorkLoadType _WorkLvadType;
        string _SourceID;
        string _SourceName;
        string _SourcePath;
        string _DestinationPath;
        string _DestinationID;
        string _DestinationName;
        DateTime _ItemDateTime;
        long _Size;
        ExecutionStatus _Status;
        long _WorkLoadJobID;
        long _ResourceJobID;
        string _ContextData;
        bool _IsMakedForExecution;
        string _Note;
        bool _IsReadError;
        string _ErrorJSON;
        public WorkLoadType WorkLoadType { get => _WorkLvadType; set => _WorkLvadType = value; }
        public string SourceID { get => _SourceID; set => _SourceID = value; }
        public string SourceParentID { get; set; }
        public string SourceName { get => _SourceName; set => _SourceName = value; }
        public string SourcePath { get => _SourcePath; set => _SourcePath = value; }
        public string DestinationPath { get => _DestinationPath; set => _DestinationPath = value; }
        public string DestinationID { get => _DestinationID; set => _DestinationID = value; }
        public string DestinationParentID { get; set; }
        public string DestinationName { get => _DestinationName; set => _DestinationName = value; }
        /// <summary>
        /// Holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime ItemDateTime { get => _ItemDateTime; set => _ItemDateTime = value; }
        public long RunCount { get; set; }
        public long Size { get => _Size; set => _Size = value; }
        public long PercentCompleted { get; set; }
        public ExecutionStatus Status { get => _Status; set => _Status = value; }
        public long CompletedOn { get; set; }
        public long WorkLoadJobID { get => _WorkLoadJobID; set => _WorkLoadJobID = value; }
        public long ResourceJobID { get => _ResourceJobID; set => _ResourceJobID = value; }
        public string ContextData { get => _ContextData; set => _ContextData = value; }
        public bool IsMakedForExecution { get => _IsMakedForExecution; set => _IsMakedForExecution = value; }
        public string Note { get => _Note; set => _Note = value; }
        public bool IsReadError { get => _IsReadError; set => _IsReadError = value; }
        /// <summary>
        /// Kept as raw JSON text and never parsed here, unlike Notification.m_Error, which rebuilds
        /// an Error object.
        /// </summary>
        public string ErrorJSON { get => _ErrorJSON; set => _ErrorJSON = value; }
    }
}
