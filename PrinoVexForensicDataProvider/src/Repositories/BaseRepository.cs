using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using System.Linq.Dynamic.Core;
using PrinoVex.Forensic.DataProvider.Paging;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    /// <summary>
    /// base repository for all generic entity
    /// </summary>
    public abstract partial class BaseRepository<T> : IBaseRepository<T> where T : BaseEntity
    {
        public BaseRepository()
        {

        }

        /// <summary>
        /// Get All entity
        /// </summary>
        public virtual List<T> GetAll()
        {
            DbContext context = GetDbContext();
            return context.Set<T>().AsNoTracking().ToList();
        }

        /// <summary>
        /// Search entity base on predecate
        /// </summary>
        public virtual List<T> Search(Expression<Func<T, bool>> predicate)
        {
            DbContext context = GetDbContext();
            return context.Set<T>().Where(predicate).AsNoTracking().ToList();
        }

        /// <summary>
        /// Searh entity with paging
        /// </summary>
        public virtual PagedList<T> Search(RuleGroup RuleGroup, PagingParams pagingParams)
        {
            // The values list is filled while GetSearchExpression runs, so ToArray has to be
            // called after the string is built. Building the string in its own statement first
            // keeps that order.
            var entities = GetDbContext().Set<T>().AsNoTracking();

            List<object> values = new List<object>();
            // An empty rule group produces an empty predicate string, and then no filter is applied.
            string searchExpression = GetSearchExpression(RuleGroup, values);
            if (!string.IsNullOrEmpty(searchExpression))
            {
                entities = entities.Where(searchExpression, values.ToArray());
            }

            // Paging is applied by PagedList to the query as built here, without tracking.
            return new PagedList<T>(entities, pagingParams);
        }

        /// <summary>
        /// Search data and paignate it
        /// </summary>
        public virtual PagedList<T> Search(Expression<Func<T, bool>> predicate, PagingParams pagingParams, FilterParams filterParams)
        {
            DbContext context = GetDbContext();
            var records = context.Set<T>().Where(predicate).AsNoTracking();
            return GetAll(pagingParams, filterParams, records);
        }
        /// <summary>
        /// Check whether given condition data existed or not
        /// </summary>
        public virtual bool GetExists(Expression<Func<T, bool>> predicate)
        {
            DbContext context = GetDbContext();
            // Any stops at the first match found.
            return context.Set<T>().Where(predicate).AsNoTracking().Any();
        }


        /// <summary>
        /// Method to Insert record to db
        /// </summary>
        public virtual void Insert(IEnumerable<T> entityList)
        {
            DbContext context = GetDbContext();
            foreach (T entity in entityList)
            {
                // All entities are marked first and then saved in one SaveChanges call. An empty
                // list saves nothing.
                context.Entry(entity).State = EntityState.Added;
            }
            // If saving fails, none of the marked entities are written.
            context.SaveChanges();
        }

        /// <summary>
        /// Method to Insert record to db
        /// </summary>
        public virtual void Insert(T entity)
        {
            DbContext context = GetDbContext();
            context.Entry(entity).State = EntityState.Added;
            context.SaveChanges();
        }

        /// <summary>
        /// Method to delete record to db
        /// </summary>
        public virtual void Delete(T entity)
        {
            DbContext context = GetDbContext();
            // Deleting by entry state needs only the key to be set. The entity does not have to be
            // loaded first.
            context.Entry(entity).State = EntityState.Deleted;
            context.SaveChanges();
        }

        /// <summary>
        /// Delete a list from a db
        /// </summary>
        public virtual void Delete(List<T> entityList)
        {
            DbContext context = GetDbContext();
            foreach (T entity in entityList)
            {
                // All deletions are sent in a single SaveChanges call.
                context.Entry(entity).State = EntityState.Deleted;
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Method to save changes to db
        /// </summary>
        public virtual void Update(T entity)
        {
            DbContext context = GetDbContext();
            // Marking the entry Modified updates every mapped column from this instance, not only
            // the changed ones.
            context.Entry(entity).State = EntityState.Modified;
            context.SaveChanges();
        }

        /// <summary>
        /// Update a list to a db
        /// </summary>
        public virtual void Update(List<T> entityList)
        {
            DbContext context = GetDbContext();
            foreach (T entity in entityList)
            {
                // An ID of 0 marks a new record to insert. Any other ID is sent as a full-row
                // update.
                context.Entry(entity).State = entity.ID == 0 ? EntityState.Added : EntityState.Modified;
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Returns count for the collection
        /// </summary>
        public virtual int GetCount()
        {
            DbContext context = GetDbContext();
            // The count is run by the database and loads no entities.
            return context.Set<T>().Count();
        }

        /// <summary>
        /// Get count according to condition
        /// </summary>
        public virtual int GetCount(Expression<Func<T, bool>> predicate)
        {
            DbContext context = GetDbContext();
            // The count is run by the database and loads no entities.
            return context.Set<T>().Where(predicate).Count();
        }
        /// <summary>
        /// Find object by ID
        /// </summary>
        public virtual T GetByID(long ID)

        {
            DbContext context = GetDbContext();
            // The lambda parameter is named T and hides the type parameter inside the lambda only.
            return context.Set<T>().Where(T => T.ID == ID).AsNoTracking().FirstOrDefault();
        }
        /// <summary>
        /// To Get Entry From Table  Base On PredicateDecision
        /// </summary>
        public T Get(Expression<Func<T, bool>> predicate)
        {
            DbContext context = GetDbContext();
            // Unlike GetByID, this query is tracked by the context and returns null when nothing
            // matches.
            return context.Set<T>().FirstOrDefault(predicate);
        }

        /// <summary>
        /// Return context which inherits from db context
        /// </summary>
        public virtual DbContext GetDbContext()
        {
            return null;
        }
        /// <summary>
        /// Get Expression from Rule and Rule group
        /// </summary>
        private string GetSearchExpression(RuleGroup RuleGroup, List<object> values)
        {
            // Builds a System.Linq.Dynamic.Core predicate string. Every field value goes into the
            // shared values list and is referenced by position, so no user text is written into
            // the expression itself. Example: two rules joined by the condition give "Name=@0" +
            // condition + "Path=@1" with values ["a", "b"].
            StringBuilder SearchExpreession = new StringBuilder();

            // Rules come before nested groups, and every item at this level is joined by the same
            // condition. A group with no rules and no subgroups returns an empty string.
            if (RuleGroup.Rules != null && RuleGroup.Rules.Count > 0)
            {
                SearchExpreession.Append(GetRuleExpression(RuleGroup.Rules.First(), values));
                for (int i = 1; i < RuleGroup.Rules.Count; i++)
                {
                    Rule cRule = RuleGroup.Rules[i];
                    SearchExpreession.Append(RuleGroup.Condition.GetEnumString());
                    SearchExpreession.Append(GetRuleExpression(cRule, values));
                }
            }

            if (RuleGroup.RuleGroups != null && RuleGroup.RuleGroups.Count > 0)
            {
                // The condition goes in before the first subgroup only when some rule text already
                // exists, so the result never starts with a dangling operator.
                if (SearchExpreession.Length > 0)
                {
                    SearchExpreession.Append(RuleGroup.Condition.GetEnumString());
                }
                // Each subgroup is put in parentheses so its own condition keeps its grouping
                // against this level's condition. The recursion shares the same values list, so
                // the placeholder numbers keep rising across the whole tree.
                SearchExpreession.Append("(" + GetSearchExpression(RuleGroup.RuleGroups.First(), values) + ")");
                for (int i = 1; i < RuleGroup.RuleGroups.Count; i++)
                {
                    RuleGroup cRuleGroup = RuleGroup.RuleGroups[i];
                    SearchExpreession.Append(RuleGroup.Condition.GetEnumString());
                    SearchExpreession.Append("(" + GetSearchExpression(cRuleGroup, values) + ")");
                }
            }

            return SearchExpreession.ToString();
        }

        /// <summary>
        ///  Create string expression for LINQ from Rule
        /// </summary>
        private string GetRuleExpression(Rule Rule, List<object> values)
        {
            // Only names that resolve to public instance properties of T are allowed into the
            // expression text. Anything else throws before it reaches the query.
            if (!IsPropertyPath(Rule.Field))
            {
                throw new ArgumentException("Unknown search field: " + Rule.Field);
            }
            // The placeholder index is the current count, taken before the Add below. If the Add
            // is moved above this line, every index is off by one.
            string FieldCondition = Rule.Field + "=@" + values.Count;
            // A null value becomes an empty string, and every value is compared as its string
            // form.
            values.Add(Rule.Value == null ? string.Empty : Rule.Value.ToString());
            return FieldCondition;
        }

        /// <summary>
        ///  Check that a field names a public property (or property path) of the entity
        /// </summary>
        private static bool IsPropertyPath(string field)
        {
            // Null, empty or whitespace-only names are rejected outright.
            if (string.IsNullOrWhiteSpace(field))
            {
                return false;
            }
            Type type = typeof(T);
            // A dotted path is checked one part at a time, and each part must be a property of the
            // type reached by the previous part. Matching ignores case, and each part is trimmed
            // first.
            foreach (string part in field.Split('.'))
            {
                string name = part.Trim();
                PropertyInfo property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    return false;
                }
                // Checking continues on the property's declared type. For a collection, that type
                // is the collection type, not its element type.
                type = property.PropertyType;
            }
            return true;
        }

        #region "Async Functions"
        /// <summary>
        /// Get All entity
        /// </summary>
        public virtual async Task<List<T>> GetAllAsync()
        {
            DbContext context = GetDbContext();
            return await context.Set<T>().AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// Search entity base on predecate
        /// </summary>
        public virtual async Task<List<T>> SearchAsync(Expression<Func<T, bool>> predicate)
        {
            DbContext context = GetDbContext();
            return await context.Set<T>().Where(predicate).AsNoTracking().ToListAsync();
        }
        /// <summary>
        /// Check whether given condition data existed or not
        /// </summary>
        public virtual async Task<bool> GetExistsAsync(Expression<Func<T, bool>> predicate)
        {
            DbContext context = GetDbContext();
            return await context.Set<T>().Where(predicate).AsNoTracking().AnyAsync();
        }
        /// <summary>
        /// Find object by ID
        /// </summary>
        public virtual async Task<T> GetByIDAsync(long ID)
        {
            DbContext context = GetDbContext();
            return await context.Set<T>().Where(T => T.ID == ID).AsNoTracking().FirstOrDefaultAsync();
        }
        /// <summary>
        /// To Get Entry From Table  Base On PredicateDecision
        /// </summary>
        public virtual async Task<T> GetAsync(Expression<Func<T, bool>> predicate)
        {
            // This query is tracked by the context, unlike GetByIDAsync.
            return await GetDbContext().Set<T>().FirstOrDefaultAsync(predicate);
        }

        /// <summary>
        /// Method to Insert record to db
        /// </summary>
        public virtual async Task InsertAsync(IEnumerable<T> entityList)
        {
            DbContext context = GetDbContext();
            foreach (T entity in entityList)
            {
                context.Entry(entity).State = EntityState.Added;
            }
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Method to Insert record to db
        /// </summary>
        public virtual async Task InsertAsync(T entity)
        {
            DbContext context = GetDbContext();
            context.Entry(entity).State = EntityState.Added;
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Method to delete record to db
        /// </summary>
        public virtual async Task DeleteAsync(T entity)
        {
            DbContext context = GetDbContext();
            context.Entry(entity).State = EntityState.Deleted;
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Delete a list from a db
        /// </summary>
        public virtual async Task DeleteAsync(List<T> entityList)
        {
            DbContext context = GetDbContext();
            foreach (T entity in entityList)
            {
                context.Entry(entity).State = EntityState.Deleted;
            }
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Method to save changes to db
        /// </summary>
        public virtual async Task UpdateAsync(T entity)
        {
            DbContext context = GetDbContext();
            context.Entry(entity).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Update a list to a db
        /// </summary>
        public virtual async Task UpdateAsync(List<T> entityList)
        {
            DbContext context = GetDbContext();
            foreach (T entity in entityList)
            {
                // An ID of 0 is inserted and any other ID is updated, the same rule as the
                // synchronous Update.
                context.Entry(entity).State = entity.ID == 0 ? EntityState.Added : EntityState.Modified;
            }
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns count for the collection
        /// </summary>
        public virtual async Task<int> GetCountAsync()
        {
            DbContext context = GetDbContext();
            return await context.Set<T>().CountAsync();
        }

        /// <summary>
        /// Get count according to condition
        /// </summary>
        public virtual async Task<int> GetCountAsync(Expression<Func<T, bool>> predicate)
        {
            DbContext context = GetDbContext();
            return await context.Set<T>().Where(predicate).CountAsync();
        }
        #endregion
    }
}
