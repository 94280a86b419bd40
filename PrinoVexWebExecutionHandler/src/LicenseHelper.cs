using log4net;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Repositories;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Assigns a licence to each resource a handler runs, by asking the licence server (the CRM)
    /// to activate it. A resource the server does not activate is refused, and so is every
    /// resource when no server answers.
    /// </summary>
    public class LicenseHelper
    {
        private static readonly HttpClient LicenseClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// The licence server's base address. The program keeps it among its hidden strings (the
        /// CRM base URL that CrmHelper reads from EncryptedStrings), which are not recovered here,
        /// so it is empty and no server answers. It is not a setting.
        /// </summary>
        public string CrmBaseUrl { get; } = string.Empty;

        /// <summary>
        /// The project's activation key, sent to the server as the caller's token.
        /// </summary>
        public string AppToken { get; private set; }

        public string BearerToken { get; private set; }

        public string UserAgent { get; } = "PrinoVex.Web.ExecutionHandler";

        /// <summary>
        /// Takes the project's activation key as the token of the calls that follow; the user
        /// licence code of the project, where there is one, stands in for a missing key.
        /// </summary>
        public void SetAppToken(Project Project)
        {
            AppToken = Project?.ActivationKey;
            if (string.IsNullOrEmpty(AppToken))
            {
                AppToken = Project?.LicenseDetails?.FirstOrDefault(detail => detail.ResourceName == ResourceName.User)?.ActivationCode;
            }
            BearerToken = AppToken;
        }

        /// <summary>
        /// Asks the licence server to activate the resource. On an activation the resource keeps
        /// the activation ID and is saved as Activated; otherwise, and on any failure to reach or
        /// read the server, it is saved as ActivationFailed and false is returned. The lock keeps
        /// one activation at a time across the handler's consumer threads.
        /// </summary>
        public static bool ValidateResource<TResource>(TResource ResourceObj, string ResourceName, IResourceRepository<TResource> ResourceRepo,
                                                       Project Project, object LicenseActivationLock, LicenseHelper LicenseHelperObj,
                                                       ILog ActivationLogger, Action<Exception, LogInformation, bool> WriteLog)
            where TResource : Resource
        {
            lock (LicenseActivationLock)
            {
                LicenseValidity Validity = null;
                try
                {
                    Validity = LicenseHelperObj.RequestActivation(ResourceObj, ResourceName, Project);
                }
                catch (Exception ex)
                {
                    WriteLog(ex, new LogInformation()
                    {
                        FunctionName = nameof(ValidateResource),
                        ResourceID = ResourceObj.SourceEmailID,
                        WorkLoadType = ResourceName,
                        Message = "The licence server could not be reached: " + ex.Message
                    }, true);
                }

                bool IsActivated = Validity != null && Validity.ActivationStatus && Validity.ActivationID > 0;
                if (IsActivated)
                {
                    ResourceObj.ActivationID = Validity.ActivationID.ToString();
                    ResourceObj.ActivationState = ActivationStatus.Activated;
                }
                else
                {
                    ResourceObj.ActivationState = ActivationStatus.ActivationFailed;
                }
                ResourceRepo.Update(ResourceObj);
                new LogInformation()
                {
                    FunctionName = nameof(ValidateResource),
                    ResourceID = ResourceObj.SourceEmailID,
                    WorkLoadType = ResourceName,
                    Message = IsActivated ? "Licence activated, activation " + Validity.ActivationID
                                          : "No licence: " + (Validity?.Message ?? "no answer from the licence server")
                }.WriteInfoLog(ActivationLogger);
                return IsActivated;
            }
        }

        /// <summary>
        /// POSTs the resource to {CrmBaseUrl}licenseactivation and reads the answer as a
        /// LicenseValidity; a refused call gives a LicenseValidity that is not activated.
        /// </summary>
        private LicenseValidity RequestActivation(Resource ResourceObj, string ResourceName, Project Project)
        {
            var Request = new HttpRequestMessage(HttpMethod.Post, $"{CrmBaseUrl}licenseactivation")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    ResourceID = ResourceObj.SourceEmailID,
                    ResourceName = ResourceName,
                    ProjectName = Project.Name,
                    ProjectMode = Project.ProjectMode.ToString()
                }), Encoding.UTF8, "application/json")
            };
            Request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + BearerToken);
            Request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
            using (var Response = LicenseClient.SendAsync(Request).GetAwaiter().GetResult())
            {
                string Body = Response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!Response.IsSuccessStatusCode)
                {
                    return new LicenseValidity() { ActivationStatus = false, Message = $"{(int)Response.StatusCode} {Body}" };
                }
                return JsonConvert.DeserializeObject<LicenseValidity>(Body);
            }
        }
    }
}
