/*
 * Ingests folders and attachments into an Elasticsearch-backed indexer and tracks the run as a
 * data load job in the case service. Initialize reads the configuration and builds the index
 * request. For providers other than UserProvider, it also sets up the case API proxy, custodian,
 * evidence, data load job, indexer repository and folder index, in that order, because each step
 * reads state set by the one before. Writes stamp each item with case, custodian and evidence IDs,
 * then insert it. Close refreshes the folder index, counts ingested emails and calendar items, and
 * marks the job and evidence complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy;
using PrinoVex.Web.Common;
using FolderItem = PrinoVex.Web.Common.FolderItem;

namespace PrinoVex.Web.ElasticSearch {
	/// <summary>Elastic Connector</summary>
	/// <typeparam name="T">Type of UserBaseItem or FolderBaseItem</typeparam>
	/// <seealso cref="PrinoVex.Web.Common.BaseProvider{T}" />
	public abstract class ElasticBaseProvider<T>: BaseProvider<T> where T: ProviderItem {
		#region Public Properties

		/// <summary>Create index request</summary>
		protected CreateIndexRequest CreateIndexRequest { get; private set; }

		/// <summary>Case ID</summary>
		protected long CaseID { get; private set; }

		/// <summary>Evidence Object</summary>
		protected Evidence Evidence { get; private set; }

		/// <summary>Custodian object</summary>
		protected Custodian Custodian { get; private set; }

		/// <summary>Indexer repository</summary>
		protected IIndexerRepository IndexerRepository { get; set; }

		/// <summary>Data Load Job</summary>
		private DataLoadJob DataLoadJob { get; set; }

		/// <summary>
		/// Static, so it is shared by every instance with the same T, and each Initialize call
		/// overwrites it with its own configured URL.
		/// </summary>
		public static string ElasticSearchUrl { get; private set; }

		/// <summary>Case API Proxy</summary>
		protected ICaseApiProxy CaseApiProxy { get; set; }

		/// <summary>Mail Xaminer Config</summary>
		protected MailXaminer MailXaminerConfig => Authenticator.AuthenticationConfig.MailXaminer;

		/// <summary>Load Setting</summary>
		protected LoadSettings LoadSettings => MailXaminerProxy.GetDataLoadSettings(MailXaminerConfig);

		/// <summary>Link analysis Object</summary>
		protected ILinkAnalysisFacade LinkAnalysisFacade { get; private set; }

		#endregion Public Properties

		#region Constructor

		#endregion Constructor

		#region Protected Methods

		/// <summary>Initializes the provider.</summary>
		/// <returns>IProvider&lt;T&gt;.</returns>
		public override IProvider<T> Initialize() {
			base.Initialize();

			// Set before InitialiseIndexerRepository runs, because that method builds the
			// repository Uri from this value.
			ElasticSearchUrl = MailXaminerConfig.DataIngestionUrl;
			CaseID = MailXaminerConfig.CaseID;
			// LoadSettings calls the proxy on each access, so the analyzer is fetched here once
			// per Initialize.
			CreateIndexRequest = new CreateIndexRequest {
				analyzer = LoadSettings.IndexSetting.LanguageAnalyzer,
				tokenizer = Tokenizer.standard
			};
			// For UserProvider instances, none of the case, evidence, job, repository or link
			// analysis state is set up here.
			if (!(this is UserProvider)) {
				InitializeMailXaminerProxy(UserEmailID);
				InitialiseIndexerRepository();
				// The repository must exist before its folder index can be created, so this
				// follows InitialiseIndexerRepository.
				CreateIndexAndAlias(IndexerRepository.FolderRepo);
				LinkAnalysisFacade = new LinkAnalysisFacade(IndexerRepository);
			}

			return this;
		}

		/// <summary>Initialiases Case API Proxy</summary>
		protected void InitCaseApiProxy() => CaseApiProxy = MailXaminerProxy.InitServiceProxySettings(CaseID, MailXaminerConfig.MailXaminerServerUrl);

		///<summary>Initialize custodian </summary>
		protected void InitCustodian(string CustodianName) => Custodian = MailXaminerProxy.GetOrCreateCustodian(CaseApiProxy, CustodianName);

		/// <summary>Initialize evidence</summary>
		protected void InitEvidence(string EvidenceName) {
			// The evidence is fetched or created, then overwritten locally with custodian, plugin
			// and grouping, then pushed back to the server.
			Evidence = MailXaminerProxy.GetOrCreateEvidence(CaseApiProxy, EvidenceName, Custodian, MailXaminerConfig);
			Evidence.Custodian = Custodian;
			Evidence.DataLoadPluginID = MailXaminerConfig.DataLoadPluginID;
			Evidence.GroupingBy = MailXaminerConfig.AssignedDomain;
			// Blocks on the async update and replaces Evidence with the object the server returns.
			Evidence = UpdateEvidence().Result;
		}

		/// <summary>Initialize data load job</summary>
		protected void InitDataLoadJob() {
			DataLoadJob = MailXaminerProxy.CreateDataLodJob(CaseApiProxy, Evidence.ID);
			// A job already in progress is left as it is, with no timestamps reset and no patch
			// sent.
			if (DataLoadJob.ExecutionStatus != Status.Inprogress) {
				DataLoadJob.StartedOn = DataLoadJob.LastModifiedOn = DateTime.UtcNow;
				DataLoadJob.ExecutionStatus = Status.Inprogress;
				if (DataLoadJob.Tasks?.Count > 0) {
					// Only the first INGEST task is marked in progress, and any other tasks are
					// left untouched.
					DataLoadTask task = DataLoadJob.Tasks.FirstOrDefault(x => x.DataTaskType== DataTaskType.INGEST);
					if (task != null) {
                    // The task start time also becomes the job's LastModifiedOn, which the patch
                    // below then sends.
                    task.StartedOn = DataLoadJob.LastModifiedOn = DateTime.UtcNow;
                    task.Status= Status.Inprogress;
					CaseApiProxy.DataLoadJobApi.UpdateDataLoadTaskAsync(DataLoadJob.ID, task.ID, task).Wait();
					}
				}

				// Only the six fields listed in GetJsonPatchDocumentOfDataLoadJob reach the
				// server.
				DataLoadJob = UpdateDataLoadJob().Result;
			}
		}

		/// <summary>Initialialize Mail Xaminer proxy</summary>
		private void InitializeMailXaminerProxy(string CustodianName) {
			InitCaseApiProxy();
			InitCustodian(CustodianName);
			// The evidence is named after the custodian's email address, so one evidence exists
			// per custodian mailbox.
			InitEvidence(Custodian.EmailAddress);
			InitDataLoadJob();
		}

		/// <summary>Write folder</summary>
		/// <param name="Item"></param>
		/// <returns>FolderItem</returns>
		public override FolderItem WriteFolder(FolderItem Item) {
			// Item.Item must hold an indexer FolderItem, otherwise the cast throws
			// InvalidCastException.
			PrinoVex.Forensic.IndexerItems.FolderItem f = (PrinoVex.Forensic.IndexerItems.FolderItem)Item.Item;
			f.CaseID = CaseID;
			f.CustodianID = Custodian.ID;
			f.EvidenceID = Evidence.ID;
			// The ID is prefixed with the evidence ID so it is unique per evidence. For example,
			// evidence 42 and folder ID "a/b " become "42a/b ", then "42ab".
			f.ID = SenitizeIdForIngestion($"{Evidence.ID}{f.ID}");
			// The wrapper gets the new ID so the caller can refer to the folder as it was indexed.
			Item.ItemID = f.ID;

			IndexerRepository.FolderRepo.Insert(f);
			return Item;
		}

		/// <summary>Initialize Index Repository</summary>
		protected void InitialiseIndexerRepository() {
			// The bool result is ignored, so config is whatever the out parameter holds even when
			// loading fails.
			IndexerMappingConfig.TryLoadConfig(out IndexerMappingConfig config);
			InitializeSettings settings = new InitializeSettings(new Uri(ElasticSearchUrl)){IndexerMappingConfig=config};
			IndexerRepository = new IndexerRepository(settings, CaseID);
		}

		/// <summary>Create index and Create alias</summary>
		protected void CreateIndexAndAlias<TItem>(IDocumentRepository<TItem> documentRepository) where TItem: BaseItem {
			// The index is created, then the alias, then refresh is disabled with -1 during bulk
			// ingestion. RefreshAndFinalizeIndexes later restores it.
			documentRepository.CreateIndex(CreateIndexRequest);
			documentRepository.CreateAlias();
			//Disable auto refresh for ingestion
			documentRepository.SetRefreshInterval(-1);
		}

		/// <summary>Refresh index and Set index refresh interval</summary>
		protected void RefreshAndFinalizeIndexes<TItem>(IDocumentRepository<TItem> documentRepository, int refreshInterval = 1) where TItem : BaseItem {
			documentRepository.RefreshIndex(); //Makes all operations performed since the last refresh available for search. 
			// Restores periodic refresh after the explicit refresh has made all inserted documents
			// searchable.
			documentRepository.SetRefreshInterval(refreshInterval);
		}

		/// <summary>Add item size to evidence size</summary>
		protected void SyncProcessedItemData(ProviderItem Item) => Evidence.Size += Item.SizeEstimate;

		/// <summary>Refresh index and Set index refresh interval</summary>
		public override bool Close() {
			//Refresh folder index and set refresh interval       
			RefreshAndFinalizeIndexes(IndexerRepository.FolderRepo);

			// Only email and calendar documents are counted. Folders written to the folder index
			// do not add to ProcessedCount.
			DataLoadJob.ProcessedCount = GetProcessedCountFromElasticSearch();
			DataLoadJob.ExecutionStatus = Status.Completed;
			DataLoadJob.CompletedOn = DataLoadJob.LastModifiedOn = DateTime.UtcNow;
			DataLoadJob.PercentCompleted = 100;
			// The job patch is sent before the evidence update, and both calls block until the
			// server replies.
			DataLoadJob = UpdateDataLoadJob().Result;
			// Sends Evidence.Size, which SyncProcessedItemData has accumulated from each item's
			// SizeEstimate.
			Evidence = UpdateEvidence().Result;
			return true;
		}

		/// <summary>Get processed count from Elastic Search</summary>
		/// <returns></returns>
		private int GetProcessedCountFromElasticSearch() {
			// Matches documents of the current evidence whose isEmbedded field is false, so items
			// flagged as embedded are not counted.
			RuleGroup SearchParam = new RuleGroup {
				Rules = new List<Rule> {
					new Rule { Field= "evidenceID", Value=Evidence.ID.ToString()},
					new Rule { Field= "isEmbedded", Value="false", Type=FieldDataType.Boolean, SearchType= SearchType.General}
				}
			};
			// The same filter is run against both repositories and the two counts are summed.
			return IndexerRepository.EmailRepo.GetCount(SearchParam) + IndexerRepository.CalendarRepo.GetCount(SearchParam);
		}

		/// <summary>Update Data Load Job</summary>
		private async Task<DataLoadJob> UpdateDataLoadJob() => await CaseApiProxy.DataLoadJobApi.PatchAsync(DataLoadJob.ID, GetJsonPatchDocumentOfDataLoadJob(DataLoadJob));

		/// <summary>Update Evidence</summary>
		private async Task<Evidence> UpdateEvidence() => await CaseApiProxy.EvidenceApi.UpdateAsync(Evidence.ID, Evidence);

		/// <summary>Get Json Patch Document Of Data Load Job</summary>
		/// <param name="dataLoadJob"></param>
		/// <returns></returns>
		private JsonPatchDocument<DataLoadJob> GetJsonPatchDocumentOfDataLoadJob(DataLoadJob dataLoadJob) {
			// Replaces the status, timestamp, percent and count fields. Other job fields, such as
			// Tasks, are not part of the patch.
			JsonPatchDocument<DataLoadJob> jsonPatchDocument = new JsonPatchDocument<DataLoadJob>();
			jsonPatchDocument.Replace(x => x.ExecutionStatus, dataLoadJob.ExecutionStatus);
			jsonPatchDocument.Replace(x => x.StartedOn, dataLoadJob.StartedOn);
			jsonPatchDocument.Replace(x => x.LastModifiedOn, dataLoadJob.LastModifiedOn);
			jsonPatchDocument.Replace(x => x.PercentCompleted, dataLoadJob.PercentCompleted);
			jsonPatchDocument.Replace(x => x.ProcessedCount, dataLoadJob.ProcessedCount);
			jsonPatchDocument.Replace(x => x.CompletedOn, dataLoadJob.CompletedOn);
			return jsonPatchDocument;
		}

		/// <summary>Replace / with Empty</summary>
		/// <param name="Id">Message ID</param>
		/// <returns>Sanitized Id</returns>
		protected string SenitizeIdForIngestion(string Id) => Id.Replace("/", string.Empty).Trim();

		/// <summary>Ingest attachments and their nested attachments</summary>
		/// <param name="AttachmentCollection">Collection for attachments</param>
		/// <param name="DocumentRepository">Document Repository Object for indexing the item</param>
		protected void IngestNestedAttachment<TBaseIndexerItem>(ArrayList AttachmentCollection, IDocumentRepository<TBaseIndexerItem> DocumentRepository)
			where TBaseIndexerItem : ContainerItemsBase {
			// Each element is cast to TBaseIndexerItem, so a collection holding any other type
			// throws during the loop.
			foreach (TBaseIndexerItem attachmentItem in AttachmentCollection) {
                // MIME content is cleared before indexing, so the raw content is not sent to the
                // index.
                attachmentItem.MimeContent = null;
				
					attachmentItem.CaseID = CaseID;
					attachmentItem.CustodianID = Custodian.ID;
					attachmentItem.EvidenceID = Evidence.ID;
                // Uses the same evidence-ID prefix and slash removal as WriteFolder, so attachment
                // IDs follow the folder ID format.
                attachmentItem.ID = SenitizeIdForIngestion($"{Evidence.ID}{attachmentItem.ID}");
               
                // The recursion is depth-first, so nested attachments are inserted by the inner
                // call before this level's collection is inserted.
                if (attachmentItem.Attachments?.Count > 0) {
					//Ingesting sub attachments
					IngestNestedAttachment(attachmentItem.Attachments, DocumentRepository);
				}
			}
			// The whole collection at this level goes in one Insert call, after every item in it
			// has been stamped.
			DocumentRepository.Insert(AttachmentCollection.Cast<TBaseIndexerItem>());
		}
		#endregion Protected Methods
	}
}
