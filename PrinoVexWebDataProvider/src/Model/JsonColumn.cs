using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// Stores a property that is no entity of its own (options, summaries, settings) as one JSON
    /// text column. Two values are the same when their JSON is.
    /// </summary>
    internal static class JsonColumn
    {
        private class JsonValueConverter<T> : ValueConverter<T, string>
        {
            public JsonValueConverter() : base(v => JsonConvert.SerializeObject(v), v => JsonConvert.DeserializeObject<T>(v)) { }
        }

        private class JsonValueComparer<T> : ValueComparer<T>
        {
            public JsonValueComparer() : base(
                (a, b) => JsonConvert.SerializeObject(a) == JsonConvert.SerializeObject(b),
                v => JsonConvert.SerializeObject(v).GetHashCode(),
                v => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(v)))
            { }
        }

        public static PropertyBuilder<T> HasJsonConversion<T>(this PropertyBuilder<T> Property)
        {
            Property.HasConversion(new JsonValueConverter<T>(), new JsonValueComparer<T>());
            return Property;
        }

        /// <summary>
        /// A JSON column for each mapped property of the entity whose type is a class other than
        /// string.
        /// </summary>
        public static void HasJsonColumns<TEntity>(this EntityTypeBuilder<TEntity> Builder) where TEntity : class
        {
            foreach (PropertyInfo Property in typeof(TEntity).GetProperties())
            {
                Type Type = Property.PropertyType;
                if (!Type.IsClass || Type == typeof(string) || !Property.CanWrite || Property.GetCustomAttribute<NotMappedAttribute>() != null)
                    continue;
                Builder.Property(Type, Property.Name).HasConversion(
                    (ValueConverter)Activator.CreateInstance(typeof(JsonValueConverter<>).MakeGenericType(Type)),
                    (ValueComparer)Activator.CreateInstance(typeof(JsonValueComparer<>).MakeGenericType(Type)));
            }
        }
    }
}
