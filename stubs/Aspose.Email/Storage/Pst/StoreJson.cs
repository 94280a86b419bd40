// Stand-in: written from the calls this project makes, not the library's code.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>How the store writes a message as JSON: the item kind is named only with this assembly's types.</summary>
    internal static class StoreJson
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new OwnTypesBinder(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None
        };

        private class OwnTypesBinder : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                Type type = typeof(StoreJson).Assembly.GetType(typeName);
                if (type == null)
                    throw new JsonSerializationException("Unknown item type in the store: " + typeName);
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }
    }
}
