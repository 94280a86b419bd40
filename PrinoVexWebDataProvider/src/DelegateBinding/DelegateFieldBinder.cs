/*
 * Fills static delegate fields at run time from metadata tokens in this assembly's manifest
 * module. The static constructor caches that module before BindDelegateFields can run. Each call
 * finds one type from a row number and points each of its public fields at a method whose token is
 * derived from the field's own token.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DelegateBinding
{
    internal class DelegateFieldBinder
    {
        internal static Module ManifestModule;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BindDelegateFields(int typeRow)
        {
            // Adds the row to 0x02000000, so typeRow 5 resolves token 0x02000005.
            Type delegateType = ManifestModule.ResolveType(0x02000000 + typeRow);
            foreach (FieldInfo field in delegateType.GetFields())
            {
                // A field token of 0x04000003 plus 0x6000000 gives 0x0A000003. If that token
                // resolves to something other than a MethodInfo, the cast throws
                // InvalidCastException.
                var target = (MethodInfo)ManifestModule.ResolveMethod(field.MetadataToken + 0x6000000);
                // SetValue with a null target needs a static field. CreateDelegate throws if the
                // method's signature does not match delegateType.
                field.SetValue(null, (MulticastDelegate)Delegate.CreateDelegate(delegateType, target));
            }
        }

        internal delegate void ObjectHandler(object o);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DelegateFieldBinder()
        {
            ModuleStartup.StartupHook.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DelegateFieldBinder()
        {
            ModuleStartup.StartupHook.Initialize();
            // ManifestModule is set here, before any static member is first used, so it is never
            // null inside BindDelegateFields.
            ManifestModule = typeof(DelegateFieldBinder).Assembly.ManifestModule;
        }
    }
}
