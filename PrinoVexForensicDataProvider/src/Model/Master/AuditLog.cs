/*
 * Entity stored in table E_AuditLog that records one audited action, adding to what AuditLogbase
 * holds. It stores the method, status code and user agent, optional user and action names, and
 * device, user and category references. Its members follow the same pattern as ActivityHistory:
 * private fields behind non-inlined properties, with the mandatory strings marked Required.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using PrinoVex.Forensic.DataProvider.Model.Common;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
[System.ComponentModel.DataAnnotations.Schema.Table("E_AuditLog")]
    public class AuditLog : AuditLogbase
    {

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private AuditLogDevice m_AuditLogDevice;

        /// <summary>
        /// None of the three reference properties is set by the constructor, so each stays null
        /// unless assigned or loaded.
        /// </summary>
        public AuditLogDevice AuditLogDevice { [MethodImpl(MethodImplOptions.NoInlining)]get => m_AuditLogDevice; [MethodImpl(MethodImplOptions.NoInlining)]set => m_AuditLogDevice = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private AuditLogUser m_AuditLogUser;

        public AuditLogUser AuditLogUser { [MethodImpl(MethodImplOptions.NoInlining)]get => m_AuditLogUser; [MethodImpl(MethodImplOptions.NoInlining)]set => m_AuditLogUser = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_UserName;

        /// <summary>
        /// UserName is stored as its own string and may be null; nothing here keeps it in step with
        /// AuditLogUser.
        /// </summary>
        public string UserName { [MethodImpl(MethodImplOptions.NoInlining)]get => m_UserName; [MethodImpl(MethodImplOptions.NoInlining)]set => m_UserName = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_Method;

        /// <summary>
        /// Required maps Method to a non-nullable column, so saving with Method null fails at the
        /// database and surfaces from BaseDbContext as a logged DbUpdateException.
        /// </summary>
        [Required]
        public string Method { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Method; [MethodImpl(MethodImplOptions.NoInlining)]set => m_Method = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int m_StatusCode;

        /// <summary>
        /// As with ActivityHistory.UserID, Required on an int changes nothing; an unset status
        /// saves as 0.
        /// </summary>
        [Required]
        public int StatusCode { [MethodImpl(MethodImplOptions.NoInlining)]get => m_StatusCode; [MethodImpl(MethodImplOptions.NoInlining)]set => m_StatusCode = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_UserAgent;

        [Required]
        public string UserAgent { [MethodImpl(MethodImplOptions.NoInlining)]get => m_UserAgent; [MethodImpl(MethodImplOptions.NoInlining)]set => m_UserAgent = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_ActionName;

        public string ActionName { [MethodImpl(MethodImplOptions.NoInlining)]get => m_ActionName; [MethodImpl(MethodImplOptions.NoInlining)]set => m_ActionName = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private AuditLogCategory m_AuditLogCategory;

        public AuditLogCategory AuditLogCategory { [MethodImpl(MethodImplOptions.NoInlining)]get => m_AuditLogCategory; [MethodImpl(MethodImplOptions.NoInlining)]set => m_AuditLogCategory = value; }
        /// <summary>
        /// The public parameterless constructor leaves every field at its default, so callers set
        /// the properties after construction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AuditLog(){ }
    }
}
