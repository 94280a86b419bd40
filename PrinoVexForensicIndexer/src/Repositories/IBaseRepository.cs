using Nest;
using IndexerParams = PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.IndexerItems;
using System.Collections.Generic;
using System.Threading.Tasks;
using Error = PrinoVex.Forensic.Common.Error;
using RuleGroup = PrinoVex.Forensic.Common.RuleGroup;
using PrinoVex.Forensic.Indexer.Paging;

namespace PrinoVex.Forensic.Indexer.Repositories
{

    /// <summary>
    /// Common contract for every evidence-type repository; failed reads throw IndexerException
    /// instead of returning null.
    /// </summary>
    public interface IBaseRepository<T> where T : BaseItem
    {
        #region Client Methods
        ElasticClient GetElasticClient();
        #endregion
        /// <summary>Creates a new index or updates existing one's configuration.
        /// </summary>
        bool CreateIndex(IndexerParams.CreateIndexRequest CreateIndexRequest);

        /// <summary>
        /// Async form of CreateIndex with the same create-or-update behaviour.
        /// </summary>
        Task<bool> CreateIndexAsync(IndexerParams.CreateIndexRequest CreateIndexRequest);

        /// <summary>Creates the specified alias for the index.</summary>
        /// <returns>true if the operation succeeds otherwise false.</returns>
        bool CreateAlias();

        Task<bool> CreateAliasAsync();

        Task<bool> DeleteAliasAsync();

        #region Create Methods

        /// <summary>Inserts the specified entity list in one go.</summary>
        /// <param name="entityList">The entity list to insert.</param>
        /// <returns>true if the operation succeeds otherwise false.</returns>
        bool Insert(IEnumerable<T> entityList);

        /// <summary>Inserts the specified entity.</summary>
        /// <param name="entity">The entity to insert.</param>
        /// <returns>true if the operation succeeds otherwise false.</returns>
        bool Insert(T entity);

        Task<bool> InsertAsync(IEnumerable<T> entityList);

        Task<bool> InsertAsync(T entity);
        #endregion

        #region Read Methods
        /// <summary>Gets the first N entities in the index.
        /// N is defines as MinimumPageSize in the config.</summary>
        /// <returns>List of entities if success otherwise throws 'IndexerException</returns>
        List<T> GetAll();

        /// <summary>Gets a page of entities in the index.</summary>
        /// <returns>Paged list of entities if success otherwise throws 'IndexerException</returns>
        PagedList<T> GetAll(PagingParams pagingParams, FilterParams filterParams);

        /// <summary>Gets the specified entity by ID.</summary>
        /// <param name="ID">The ID of the entity to get.</param>
        /// <returns>The entity if success otherwise throws 'IndexerException'</returns>
        T GetByID(string ID);

        /// <summary>Gets the count.</summary>
        /// <param name="RuleGroup">The rule group.</param>
        /// <returns>Count of documents if success otherwise throws 'IndexerException'</returns>
        int GetCount(RuleGroup RuleGroup);

        /// <summary>Gets the first N entities in the index.
        /// N is defines as MinimumPageSize in the config.</summary>
        /// <returns>Entities if success otherwise throws 'IndexerException</returns>
        Task<List<T>> GetAllAsync();

        Task<T> GetByIDAsync(string ID);

        Task<int> GetCountAsync(RuleGroup RuleGroup);
        #endregion

        #region Update Methods

        /// <summary>
        /// Replaces the document stored under Id with the given entity.
        /// </summary>
        bool Update(string Id, T entity);

        bool Update(List<T> entityList);

        Task<bool> UpdateAsync(string Id, T entity);

        Task<bool> UpdateAsync(List<T> entityList);

        /// <summary>
        /// Applies the script or ingest pipeline to every document that matches the rule group; an
        /// empty pipeline name means no pipeline is used.
        /// </summary>
        bool UpdateByQuery(RuleGroup RuleGroup, string PipelineToUse = "", Script Script = null);

        Task<bool> UpdateByQueryAsync(RuleGroup RuleGroup, string PipelineToUse = "", Script Script = null);

        #endregion

        #region Delete Methods
        void Delete(T entity);
        void Delete(List<T> entityList);
        /// <summary>
        /// Deletes every document that matches the rule group, not just one entity.
        /// </summary>
        void Delete(RuleGroup ruleGroup);
        Task DeleteAsync(T entity);
        Task DeleteAsync(List<T> entityList);
        Task DeleteAsync(RuleGroup ruleGroup);
        #endregion

        #region Search

        /// <summary>Searches the index for documents which matches the specified RuleGroup and the provided AdditionalFields.</summary>
        /// <param name="RuleGroup">The RuleGroup to be used for searching.</param>
        /// <param name="SelectFields">The fields to select</param>
        /// <param name="ExcludeFields">The fields to exclude</param>
        /// <param name="pagingParams">The values for pagination.</param>
        /// <returns>IPaging list of entites if success otherwise throws 'IndexerException'</returns>
        PagedList<T> Search(RuleGroup RuleGroup, PagingParams pagingParams, string SelectFields = null, string ExcludeFields = null, bool EnableSearchHighlighting = true);
        #endregion

        /// <summary>[Aggregation] Gets the list of tags.</summary>
        /// <param name="RuleGroup">The rule group.</param>
        /// <returns>List of AggregationResponse if success otherwise throws 'IndexerException</returns>
        List<AggregationResponse> Aggregate(RuleGroup RuleGroup);

        /// <summary>
        /// Sets how often new writes become searchable; bulk loads can make this longer and then
        /// call RefreshIndex.
        /// </summary>
        bool SetRefreshInterval(int Seconds);

        /// <summary>
        /// Forces a refresh so that documents written just before show up in searches and counts.
        /// </summary>
        bool RefreshIndex();
        /// <summary>
        /// Fields searched when a rule names no field, as passed to
        /// IQueryBuilder.SetDefaultSearchFields.
        /// </summary>
        DefaultSearchFields GetDefaultFieldsForSearch();
    }
}
