using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public abstract partial class BaseRepository<T>
    {
        /// <summary>
        /// The query (all entities when it is null) narrowed by the filter: every "Key==Value" pair
        /// of FilterQuery whose key names a stored property of T must match, and SearchText must
        /// occur, in any case, in one of T's text columns. Values reach the database as parameters.
        /// </summary>
        protected IQueryable<T> PrepareQuery(FilterParams filterParams, IQueryable<T> query)
        {
            query = query ?? GetDbContext().Set<T>().AsNoTracking();
            if (filterParams == null)
                return query;

            foreach (var Filter in Helper.DecodeFilterString(filterParams.FilterQuery))
            {
                PropertyInfo Property = typeof(T).GetProperty(Filter.Key);
                if (!IsValueColumn(Property))
                    continue;
                Type Type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
                object Value = Type.IsEnum ? Enum.Parse(Type, Filter.Value, true) : Convert.ChangeType(Filter.Value, Type, CultureInfo.InvariantCulture);
                query = query.Where(Property.Name + " == @0", Value);
            }

            if (!string.IsNullOrEmpty(filterParams.SearchText))
            {
                // Text columns only: not the stored forms behind other properties (_X, m_X).
                var Conditions = typeof(T).GetProperties()
                    .Where(p => p.PropertyType == typeof(string) && IsValueColumn(p) && !p.Name.StartsWith("_") && !p.Name.StartsWith("m_"))
                    .Select(p => $"({p.Name} != null && {p.Name}.ToLower().Contains(@0))")
                    .ToList();
                if (Conditions.Count > 0)
                    query = query.Where(string.Join(" || ", Conditions), filterParams.SearchText.ToLower());
            }
            return query;
        }

        private static bool IsValueColumn(PropertyInfo Property)
        {
            if (Property == null || !Property.CanRead || Property.GetSetMethod() == null || Property.GetCustomAttribute<NotMappedAttribute>() != null)
                return false;
            Type Type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
            return Type == typeof(string) || !Type.IsClass;
        }
    }
}
