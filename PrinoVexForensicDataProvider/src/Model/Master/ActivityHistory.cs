/*
 * Entity stored in table E_ActivityHistory that records one action taken by a user. It holds who
 * acted, the method and status code recorded for the action, the client's user agent and an
 * optional action name. The key, name and audit times come from BaseEntity, so BaseDbContext
 * stamps these rows like any other.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
[System.ComponentModel.DataAnnotations.Schema.Table("E_ActivityHistory")]
    public class ActivityHistory : BaseEntity
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long m_UserID;

        /// <summary>
        /// Required has no effect on nullability for a non-nullable long; the column is non-null
        /// either way, and an unset value saves as 0.
        /// </summary>
        [Required]
        public long UserID { [MethodImpl(MethodImplOptions.NoInlining)]get => m_UserID; [MethodImpl(MethodImplOptions.NoInlining)]set => m_UserID = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_Method;

        [Required]
        public string Method { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Method; [MethodImpl(MethodImplOptions.NoInlining)]set => m_Method = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int m_StatusCode;

        [Required]
        public int StatusCode { [MethodImpl(MethodImplOptions.NoInlining)]get => m_StatusCode; [MethodImpl(MethodImplOptions.NoInlining)]set => m_StatusCode = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_UserAgent;

        [Required]
        public string UserAgent { [MethodImpl(MethodImplOptions.NoInlining)]get => m_UserAgent; [MethodImpl(MethodImplOptions.NoInlining)]set => m_UserAgent = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_ActionName;

        /// <summary>
        /// ActionName is the only string in this class without Required, so it maps to a nullable
        /// column and may be left null.
        /// </summary>
        public string ActionName { [MethodImpl(MethodImplOptions.NoInlining)]get => m_ActionName; [MethodImpl(MethodImplOptions.NoInlining)]set => m_ActionName = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
public ActivityHistory(){ }
    }
}
