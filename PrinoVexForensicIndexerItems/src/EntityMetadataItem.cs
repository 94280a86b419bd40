/*
 * Holds one entity string together with its GeoLocation and EntityType as plain settable
 * properties, none of which is checked or filled in, so each stays at its default until a caller
 * sets it.
 */
using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.IndexerItems
{
    /// <summary>
    /// Inherits from BaseItem. Every accessor and the empty constructor are marked NoInlining, so
    /// the JIT keeps each of them as a separate call.
    /// </summary>
    public class EntityMetadataItem : BaseItem
    {
        /// <summary>
        /// Entity object
        /// </summary>
        public String Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// GeoLocation object
        /// </summary>
        public GeoLocation GeoLocation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// EntityType object
        /// </summary>
        public EntityType EntityType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// EntityMetadataItem object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityMetadataItem() { }
    }
}
