/*
 * Fills a type's static delegate fields at run time. BindDelegates adds a fixed offset to its
 * argument to resolve the type, then points each public field at a method resolved from that
 * field's own metadata token plus another offset. The static constructor must run first, because
 * it sets SourceModule, the manifest module that both lookups resolve against.
 */
using System.Runtime.CompilerServices;

namespace DelegateBinding
{
    internal class DelegateBinder
    {
        internal static global::System.Reflection.Module SourceModule;

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BindDelegates(int typemdt)
        {
            global::System.Type type = SourceModule.ResolveType(33554432 + typemdt);
            global::System.Reflection.FieldInfo[] fields = type.GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                global::System.Reflection.FieldInfo fieldInfo = fields[i];
                global::System.Reflection.MethodInfo value = (global::System.Reflection.MethodInfo)SourceModule.ResolveMethod(fieldInfo.MetadataToken + 100663296);
                // The resolved type itself is used as the delegate type, and SetValue with a null
                // target works only on static fields.
                fieldInfo.SetValue(null, (global::System.MulticastDelegate)global::System.Delegate.CreateDelegate(type, value));
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public DelegateBinder()
        {
            ModuleInit.ModuleInitializer.EnsureInitialized();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        static DelegateBinder()
        {
            ModuleInit.ModuleInitializer.EnsureInitialized();
            SourceModule = typeof(DelegateBinder).Assembly.ManifestModule;
        }

        internal delegate void ObjectHandler(object o);
    }
}
