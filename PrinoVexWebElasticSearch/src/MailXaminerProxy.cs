/*
 * Wraps a remote case server behind static, blocking helpers for custodians, evidence and
 * data-load jobs. GetAuthenticationToken stores a bearer token in static state.
 * InitServiceProxySettings then builds the server and client proxies with that token and returns a
 * per-case API proxy. Most helpers take that case proxy. GetOrCreateEvidence,
 * MarkIngestTaskAsComplete and GetDataLoadJobByEvidence instead use the stored ServerProxy, and
 * InvokeDataloadPlugin uses ClientServerProxy, so initialisation must come first. Every async call
 * is blocked on with .Result or .Wait(), and several lookups swallow AggregateException so the
 * get-or-create helpers can treat a failed lookup as "not found".
 */
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy;
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.ClientService;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Custodian = PrinoVex.Forensic.DataProvider.Model.Case.Custodian;
using Evidence = PrinoVex.Forensic.DataProvider.Model.Case.Evidence;
using FolderItem = PrinoVex.Forensic.IndexerItems.FolderItem;

namespace PrinoVex.Web.ElasticSearch
{
    public static class MailXaminerProxy
    {
        #region props

        public static IServerAuthenticationProxy ServerAuthenticationProxy { get; private set; }

        /// <summary>
        /// Null until InitServiceProxySettings runs, so the evidence and data-load helpers that
        /// dereference it depend on that call having happened.
        /// </summary>
        private static IServerProxy ServerProxy { get; set; }

        public static IClientServiceProxy ClientServerProxy { get; private set; }

        /// <summary>
        /// Holds the full header value, "Bearer " followed by the server's token. Proxies built
        /// before GetAuthenticationToken runs receive null here.
        /// </summary>
        public static string AuthToken { get; private set; }

        #endregion props

        #region prop settings

        /// <summary>
        /// Both proxies share one new HttpClient and capture whatever AuthToken holds at this
        /// moment. Each call replaces the static proxies for all callers, and the returned proxy is
        /// scoped to CaseID.
        /// </summary>
        public static ICaseApiProxy InitServiceProxySettings(long CaseID, string MXServerUrl)
        {
            var httpClient = new HttpClient();
            ServerProxy = new ServerProxy(MXServerUrl, AuthToken, httpClient);
            ClientServerProxy = new ClientServiceProxy("http://localhost:5000/api", AuthToken, httpClient);
            return ServerProxy.GetCaseApiProxyClient(CaseID);
        }

        public static string GetAuthenticationToken(string MxServerUrl, string LoginID, string Password)
        {
            var httpClient = new HttpClient();
            // Authentication failures surface from .Result as an AggregateException, which this
            // method does not catch.
            var auth = new ServerAuthenticationProxy(MxServerUrl, httpClient).AuthenticationApi.Authenticate(LoginID, Password).Result;
            AuthToken = "Bearer " + auth.Token;
            return AuthToken;
        }

        #endregion prop settings

        #region custodian methods

        /// <summary>
        /// Returns null both when no custodian matches and when the lookup fails with an
        /// AggregateException. GetOrCreateCustodian relies on that null to decide to create one.
        /// </summary>
        public static Custodian GetCustodianByEmailAddress(ICaseApiProxy CaseApiProxy, string UserEmailID)
        {
            Custodian cust = null;
            try
            {
                cust = CaseApiProxy.CustodianApi.GetByEmailAddressAsync(UserEmailID).Result;
            }
            catch (AggregateException) { }
            return cust;
        }

        /// <summary>
        /// Mutates the caller's object, forcing Category, Active and CreatedOn (local time, not
        /// UTC) before sending it.
        /// </summary>
        public static Custodian CreateCustodian(ICaseApiProxy CaseApiProxy, Custodian Custodian)
        {
            Custodian.Category = Category.Mailbox;
            Custodian.CreatedOn = DateTime.Now;
            Custodian.Active = true;
            return CaseApiProxy.CustodianApi.CreateAsync(Custodian).Result;
        }

        public static IPagedList<Custodian> GetCustodians(ICaseApiProxy CaseApiProxy, FilterParams FilterParams, PagingParams PagingParams)
        {
            // Unlike its neighbours, this hands back GetAllAsync's return value directly without
            // .Result.
            return CaseApiProxy.CustodianApi.GetAllAsync(FilterParams, PagingParams);
        }

        public static IPagedList<FolderItem> GetCustodianFolders(ICaseApiProxy CaseApiProxy, RuleGroup ruleGroup, PagingParams PagingParams)
        {
            // The ?. only guards against a null task. A faulted task still throws from .Result.
            return CaseApiProxy.EvidenceApi.GetFoldersAsync(ruleGroup, PagingParams)?.Result;
        }

        public static FolderItem GetCustodianFolderByID(ICaseApiProxy CaseApiProxy, string FolderID)
        {
            return CaseApiProxy.EvidenceApi.GetFolderAsync(FolderID)?.Result;
        }

        public static IPagedList<MailItem> GetCustodianEmails(ICaseApiProxy CaseApiProxy, RuleGroup ruleGroup, PagingParams PagingParams, string IncludedFields, string ExcludedFields = null, bool Highlight = false, bool IncludeEmbedded = false)
        {
            return CaseApiProxy.SearchApi.Search<MailItem>(ruleGroup, WorkloadType.Email, PagingParams, IncludedFields, ExcludedFields, Highlight, IncludeEmbedded)?.Result;
        }

        public static MailItem GetCustodianEmailByID(ICaseApiProxy CaseApiProxy, string ItemId, string IncludedFields, string ExcludedFields = null, bool Highlight = false)
        {
            return CaseApiProxy.SearchApi.GetItembyID<MailItem>(ItemId, WorkloadType.Email, IncludedFields, ExcludedFields, Highlight)?.Result;
        }

        /// <summary>
        /// Any lookup failure, not just a missing custodian, leads to a create attempt. The new
        /// custodian uses the email address as its name too.
        /// </summary>
        public static Custodian GetOrCreateCustodian(ICaseApiProxy CaseApiProxy, string UserEmailID)
        {
            var cust = GetCustodianByEmailAddress(CaseApiProxy, UserEmailID);
            if (cust == null)
            {
                cust = CreateCustodian(CaseApiProxy, new Custodian
                {
                    Category = Category.Mailbox,
                    EmailAddress = UserEmailID,
                    Name = UserEmailID,
                });
            }
            return cust;
        }

        #endregion custodian methods

        #region evidence methods

        public static Evidence GetOrCreateEvidence(ICaseApiProxy CaseApiProxy, string EvidenceName, Custodian Custodian, MailXaminer MailXaminerConfig)
        {
            // A zero plugin ID is replaced with a fixed default and written back onto the caller's
            // config object, so the change persists after this call.
            if (MailXaminerConfig.DataLoadPluginID == 0)
            {
                MailXaminerConfig.DataLoadPluginID = 270;
            }

            // Uses the static ServerProxy rather than the case proxy passed in, so
            // InitServiceProxySettings must have run.
            DataLoadPlugin DataPlugin = ServerProxy.DataLoadPluginApi.GetAsync(MailXaminerConfig.DataLoadPluginID, null).Result;

            var Evidence = new Evidence
            {
                Name = EvidenceName,
                Custodian = Custodian,
                LoadSettings = GetDataLoadSettings(MailXaminerConfig),
                Configuration = DataPlugin
            };

            return CaseApiProxy.EvidenceApi.CreateAsync(Evidence).Result;
        }

        #endregion evidence methods

        #region data load methods

        /// <summary>
        /// Reuses the evidence's existing job if the lookup succeeds. A lookup failure or null
        /// result creates a new job, and a creation failure propagates.
        /// </summary>
        public static DataLoadJob CreateDataLodJob(ICaseApiProxy CaseApiProxy, long EvidenceID)
        {
            DataLoadJob DataLoadJob = null;
            try
            {
                DataLoadJob = CaseApiProxy.DataLoadJobApi.GetDataLoadJobByEvidence(EvidenceID).Result;
            }
            catch (AggregateException) { }
            if (DataLoadJob == null)
            {
                DataLoadJob = CaseApiProxy.DataLoadJobApi.CreateDataloadJobForEvidence(EvidenceID).Result;
            }
            return DataLoadJob;
        }

        public static LoadSettings GetDataLoadSettings(MailXaminer MailXaminerConfig)
        {
            // A null or empty string yields defaults: no language analyzer and empty hash, general
            // and decryption settings. Otherwise the string is parsed as JSON, and malformed JSON
            // throws.
            if (string.IsNullOrEmpty(MailXaminerConfig.LoadSettings))
            {
                return new LoadSettings
                {
                    IndexSetting = new LoadSettings.IndexSettings
                    {
                        LanguageAnalyzer = LanguageAnalyzer.none
                    },
                    HashSetting = new LoadSettings.HashSettings(),
                    GeneralSetting = new LoadSettings.GeneralSettings(),
                    DecryptionSetting = new LoadSettings.DecryptionSettings()
                };
            }
            return JsonConvert.DeserializeObject<LoadSettings>(MailXaminerConfig.LoadSettings);
        }

        public static void MarkIngestTaskAsComplete(long CaseId, DataLoadJob DataLoadJob)
        {
            try
            {
                // Builds a fresh case proxy from the stored ServerProxy instead of taking one from
                // the caller. Failures of the update below are swallowed.
                var caseApiProxy = ServerProxy.GetCaseApiProxyClient(CaseId);

                // Only the first INGEST task is marked. If the job has none, nothing is sent and
                // the method returns quietly.
                var IngestTask = DataLoadJob.Tasks.FirstOrDefault(x => x.DataTaskType == DataTaskType.INGEST);
                if (IngestTask == null) return;

                IngestTask.Status = Status.Completed;
                // Both timestamps get the same UTC value in one assignment.
                IngestTask.CompletedOn = IngestTask.ModifiedOn = DateTime.UtcNow;
                caseApiProxy.DataLoadJobApi.UpdateDataLoadTaskAsync(DataLoadJob.ID, IngestTask.ID, IngestTask).Wait();
            }
            catch (AggregateException) { }
        }

        public static void InvokeDataloadPlugin(long CaseID, DataLoadJob DataLoadJob)
        {
            try
            {
                // Collects the IDs of every non-ingest task in job order. For example, tasks
                // INGEST(1), X(2), Y(3) give [2, 3].
                List<long> TasksToRun = DataLoadJob.Tasks.Where(x => x.DataTaskType != DataTaskType.INGEST)?.Select(x => x.ID)?.ToList();

                // When no non-ingest tasks exist the list is empty and nothing is invoked. The
                // check uses ?. so a null list would fall through rather than return here.
                if (TasksToRun?.Count == 0)
                {
                    return;
                }

                var command = new PluginCommand
                {
                    CaseID = CaseID,
                    JobID = DataLoadJob.ID,
                    TasksToRun = TasksToRun
                };

                // Asks the client service to run the selected tasks one after another and blocks
                // until the call returns. A failure is swallowed, so the caller cannot tell
                // whether the tasks were started.
                ClientServerProxy.InvokePluginApi.InvokePlugin(ExecutionType.Sequential, command).Wait();
            }
            catch (AggregateException) { }
        }

        public static DataLoadJob GetDataLoadJobByEvidence(long CaseId, string EvidenceName)
        {
            try
            {
                var caseApiProxy = ServerProxy.GetCaseApiProxyClient(CaseId);
                // A failed lookup returns null below, the same as a job that does not exist.
                return caseApiProxy.DataLoadJobApi.GetDataLoadJobByEvidenceName(EvidenceName).Result;
            }
            catch (AggregateException) { }
            return null;
        }

        #endregion data load methods
    }
}
