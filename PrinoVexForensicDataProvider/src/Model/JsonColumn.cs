using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;

namespace PrinoVex.Forensic.DataProvider.Model
{
    /// <summary>
    /// Stores a property that is no entity of its own (settings, rule groups, lists) as one JSON
    /// text column. Two values are the same when their JSON is, so EF Core sees changes made inside
    /// them.
    /// </summary>
    internal static class JsonColumn
    {
        public static PropertyBuilder<T> HasJsonConversion<T>(this PropertyBuilder<T> Property)
        {
            Property.HasConversion(
                v => JsonConvert.SerializeObject(v),
                v => JsonConvert.DeserializeObject<T>(v),
                new ValueComparer<T>(
                    (a, b) => JsonConvert.SerializeObject(a) == JsonConvert.SerializeObject(b),
                    v => JsonConvert.SerializeObject(v).GetHashCode(),
                    v => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(v))));
            return Property;
        }
    }
}
