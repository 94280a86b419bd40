/*
 * Abstract base for persisted entities that gives each one a 64-bit key, a required name, and
 * required creation and modification times. The key is filled lazily: reading ID while it is still
 * 0 takes a new value from DataProviderHelper.GetUniqueID. The timestamps are set by BaseDbContext
 * when saving.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using PrinoVex.Forensic.Common;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model
{
public abstract class BaseEntity : IBaseEntity
    {
        private long m_ID;
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [JsonProperty]
        [Key]
        public long ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // 0 means unassigned, so the first read fixes the value and later reads return the
                // same number. That first read may come from any caller, a serializer or EF Core.
                if (this.m_ID == 0) this.m_ID = DataProviderHelper.GetUniqueID();
                return this.m_ID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { m_ID = value; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_Name;

        [Required]
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Name; [MethodImpl(MethodImplOptions.NoInlining)]set => m_Name = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime m_CreatedOn;

        [Required]
        public System.DateTime CreatedOn { [MethodImpl(MethodImplOptions.NoInlining)]get => m_CreatedOn; [MethodImpl(MethodImplOptions.NoInlining)]set => m_CreatedOn = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime m_ModifiedOn;

        [Required]
        public System.DateTime ModifiedOn { [MethodImpl(MethodImplOptions.NoInlining)]get => m_ModifiedOn; [MethodImpl(MethodImplOptions.NoInlining)]set => m_ModifiedOn = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected BaseEntity() {
            // Starts at 0 so the ID getter treats the entity as not yet numbered.
            this.m_ID = 0;
        }
    }
}
