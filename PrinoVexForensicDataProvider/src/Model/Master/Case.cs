/*
 * Entity stored in table E_Case describing one case: a description, a database address, a data
 * storage directory, an avatar and its UserCase links, plus the key and audit fields of
 * BaseEntity. Beside the ID key it carries CaseID, a random number picked on first read.
 * CaseConfiguration makes CaseID an alternate key, so the column is unique and can be the target
 * of foreign keys.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using PrinoVex.Forensic.DataProvider.Model.Common;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
[System.ComponentModel.DataAnnotations.Schema.Table("E_Case")]
    public class Case : CaseBase
    {
        private long m_CaseID;
        /// <summary>
        /// None keeps the database from generating CaseID, so the value produced by the getter is
        /// the one inserted.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [JsonProperty]
        public long CaseID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Takes the first four bytes of a new GUID as an unsigned 32-bit number, so CaseID
                // lies between 1 and 4294967295 once assigned. A draw of 0 is returned as is and
                // replaced by a new draw on the next read.
                if (this.m_CaseID == 0) this.m_CaseID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);
                return this.m_CaseID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { m_CaseID = value; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_Description;

        public string Description { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Description; [MethodImpl(MethodImplOptions.NoInlining)]set => m_Description = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_DatabaseAddress;

        public string DatabaseAddress { [MethodImpl(MethodImplOptions.NoInlining)]get => m_DatabaseAddress; [MethodImpl(MethodImplOptions.NoInlining)]set => m_DatabaseAddress = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private IList<UserCase> m_UserCases;

        /// <summary>
        /// Not created by the constructor, so the list is null until assigned or loaded.
        /// </summary>
        public IList<UserCase> UserCases { [MethodImpl(MethodImplOptions.NoInlining)]get => m_UserCases; [MethodImpl(MethodImplOptions.NoInlining)]set => m_UserCases = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_CaseDataStorageDirectory;

        public string CaseDataStorageDirectory { [MethodImpl(MethodImplOptions.NoInlining)]get => m_CaseDataStorageDirectory; [MethodImpl(MethodImplOptions.NoInlining)]set => m_CaseDataStorageDirectory = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_Avatar;

        public string Avatar { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Avatar; [MethodImpl(MethodImplOptions.NoInlining)]set => m_Avatar = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Case()
        {
            this.m_CaseID = 0;
        }
    }

    /// <summary>
    /// Takes effect only when a context applies it, for example through
    /// ModelBuilder.ApplyConfiguration.
    /// </summary>
    public class CaseConfiguration : IEntityTypeConfiguration<Case>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
public void Configure(EntityTypeBuilder<Case> builder)
        {
            builder
                .HasAlternateKey(Case => new { Case.CaseID });
        }
    }
}
