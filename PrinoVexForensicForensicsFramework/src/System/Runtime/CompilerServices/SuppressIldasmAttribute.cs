/*
 * Declares an empty, sealed attribute inside the System.Runtime.CompilerServices namespace.
 */
using System;

namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute
    { }
}
