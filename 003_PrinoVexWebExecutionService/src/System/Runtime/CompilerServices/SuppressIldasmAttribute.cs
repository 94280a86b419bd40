using System;
using System.Runtime.CompilerServices;
using PrinoVex.Web.ExecutionService.Protection;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Apply this to an assembly to prevent ILDASM from decompiling the assembly
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SuppressIldasmAttribute()
        {
            // Constructing the attribute always runs ProtectionStub.Initialize, whose shown body
            // is empty.
            ProtectionStub.Initialize();
        }
    }
}
