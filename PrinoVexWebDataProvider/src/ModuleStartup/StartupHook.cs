/*
 * Provides the Initialize method that DelegateFieldBinder's constructors call. Its body is empty,
 * so a call only makes sure this class is loaded and its empty static constructor has run.
 */
namespace ModuleStartup
{
    internal class StartupHook
    {
        static bool initialized;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StartupHook()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static StartupHook()
        {
        }
    }
}
