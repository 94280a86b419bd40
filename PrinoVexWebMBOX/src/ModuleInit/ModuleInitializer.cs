/*
 * Provides EnsureInitialized, which both DelegateBinder constructors call; its body is empty, so a
 * call only runs this class's static constructor on first use, and that constructor is empty too.
 */
using System.Runtime.CompilerServices;

namespace ModuleInit
{
    internal class ModuleInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EnsureInitialized()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleInitializer()
        {            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ModuleInitializer()
        {
        }

        private static bool initialized;
    }

}
