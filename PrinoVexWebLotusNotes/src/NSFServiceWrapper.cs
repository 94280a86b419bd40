/*
 * Manages one client's link to a locally launched Notes gRPC service process; each wrapper takes a
 * port from a shared pool. GetLotusNotesService waits on the shared Hold gate and picks a port and
 * process name. It starts the service executable if no process of that name runs, builds a gRPC
 * client over HTTPS to localhost, then opens a Notes session through LotusNotesHelper's retry
 * logic. Close shuts down one wrapper's session and process, while ForceClose kills every pooled
 * service process and holds the gate closed for all wrappers. The pool, its lock and the gate are
 * static, so every wrapper in the process shares them.
 */
namespace PrinoVex.Web.LotusNotes
{
    using Grpc.Core;
    using Grpc.Net.Client;
    using log4net;
    using NSFServiceContract;
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;
    using ProtoBuf.Grpc.Client;
    using PrinoVex.Web.Common;

    public class NSFServiceWrapper
    {
        /// <summary>
        /// Guards only the lazy creation of the shared pool in the constructor.
        /// </summary>
        private static object ServerConfigPoolLock = new object();
        /// <summary>
        /// Starts signalled; ForceClose resets it so new service requests block until its cleanup
        /// ends.
        /// </summary>
        private static ManualResetEvent Hold = new ManualResetEvent(true);
        private static ServerConfigPool ServerConfigPool = null;
        #region --------------Get/Set Properties --------------
        private INSFService LotusNotesService;
        private ServerConfig ServerConfig;
        private readonly string UserEmailID;
        private readonly string DominoServerIP;
        private readonly bool IsAdmin;
        private readonly bool IsLiveMailbox;
        private readonly string FilePath;
        /// <summary>
        /// The cached session result; null means a session must be opened. It is cleared whenever
        /// the process or client is dropped.
        /// </summary>
        protected NotesSessionResponse NoteSessionResponse;
        private readonly string Password;
        private ILog Logger;
        /// <summary>
        /// Counts InitConfig calls so the service process is restarted periodically.
        /// </summary>
        private int RestartAfterAPICount;
        /// <summary>
        /// Built from the postfix and port, for example "_S" and port 5001 give
        /// "NSFService_S_5001"; it names both the process and its executable.
        /// </summary>
        private string ServiceExeName;
        #endregion

        private void InitConfig(string ProcessPostFix = "")
        {
            // The 5001st call closes the process but keeps the port, since Close(false) leaves
            // ServerConfig in place.
            if (++RestartAfterAPICount > 5000)
            {
                Close(false);
                RestartAfterAPICount = 0;
            }
            if (ServerConfig == null)
            {
                // A port is taken once and held until Close returns it to the pool.
                ServerConfig = ServerConfigPool.Get();
            }
            // Recomputed on every call because the postfix may differ between calls.
            ServiceExeName = "NSFService" + ProcessPostFix + "_" + ServerConfig.PortNumber;

        }

        private void InitGetLotusNotesService(string ProcessPostFix = "")
        {
            // Blocks while a ForceClose is in progress.
            Hold.WaitOne();
            InitConfig(ProcessPostFix);
            LaunchgRPCService();
            GetServiceInstance();
        }
        /// <summary>
        /// Returns the client only after a session is open; throws ProviderException if the session
        /// cannot be initialised.
        /// </summary>
        public INSFService GetLotusNotesService(string ProcessPostFix = "")
        {
            InitGetLotusNotesService(ProcessPostFix);
            return GetLotusNotesSession(ProcessPostFix);
        }

        /// <summary>
        /// Kills each pooled process named NSFService_&lt;port&gt; in parallel and cleans its
        /// port's temp folder. Errors for one port are logged without stopping the others, and the
        /// gate is reopened after the outer catch.
        /// </summary>
        public void ForceClose()
        {
            Hold.Reset();
            try
            {
                // The upper bound is exclusive: a start of 5000 and a count of 3 cover ports 5000
                // to 5002.
                Parallel.For(ServerConfigPool.StartingPort, ServerConfigPool.StartingPort + ServerConfigPool.ResourceCount, (X) =>
                {
                    var ProcessAlias = "NSFService_" + X;
                    try
                    {
                        // The new Exception only carries the message through the error logger.
                        LogError(new LogInformation { Message = "======START FORCECLOSE LOTUSNOTESSERVICE  " + ProcessAlias + "======" }, new Exception(), "NSFServiceWrapper");
                        Helper.KillProcess(ProcessAlias);
                        Helper.CleanDirectory(Helper.GetAppTempFolderPath() + Path.DirectorySeparatorChar + X);
                        LogError(new LogInformation { Message = "======END FORCECLOSE LOTUSNOTESSERVICE  " + ProcessAlias + "======" }, new Exception(), "NSFServiceWrapper");
                    }
                    catch (Exception nException)
                    {
                        LogError(new LogInformation { Message = "=======Error in ForceClose " + ProcessAlias + "======" }, nException, "NSFServiceWrapper");
                    }
                });
                // Gives the killed processes time to exit before the Notes client processes are
                // checked.
                Thread.Sleep(3000);

                KillLotusNotesClientProcess();
            }
            catch
            {
            }
            Hold.Set();
        }

        /// <summary>
        /// Kills the Notes client processes only when no NSFService_S_&lt;port&gt; process is
        /// running. The loop is inclusive, so 5000 and 3 check ports 5000 to 5003.
        /// </summary>
        public void KillLotusNotesClientProcess()
        {
            try
            {
                LogError(new LogInformation { Message = "======INSIDE KillLotusNotesClientProcess======" }, new Exception(), "NSFServiceWrapper");
                for (var ProcessCount = ServerConfigPool.StartingPort; ProcessCount <= ServerConfigPool.StartingPort + ServerConfigPool.ResourceCount; ProcessCount++)
                {
                    Process[] nServiceExePool = Process.GetProcessesByName("NSFService_S_" + ProcessCount);
                    if (nServiceExePool != null && nServiceExePool.Count() > 0)
                    {

                        // Any running service process leaves the client processes untouched.
                        return;
                    }
                }
                LogError(new LogInformation { Message = "======START KillLotusNotesClientProcess======" }, new Exception(), "NSFServiceWrapper");
                Helper.KillProcess("nsd");
                Helper.KillProcess("ntmulti");
                Helper.KillProcess("nnotesmm");
                LogError(new LogInformation { Message = "======END KillLotusNotesClientProcess======" }, new Exception(), "NSFServiceWrapper");
                Thread.Sleep(3000);
            }
            catch (Exception nException)
            {
                LogError(new LogInformation { Message = "=======Error in KillLotusNotesClientProcess methode ======" }, nException, "NSFServiceWrapper");
            }
        }

        /// <summary>
        /// Closes the remote session with a 3-second deadline, then kills this wrapper's process
        /// and cleans its temp folder. ResetConfig false keeps the port, so a restart reuses the
        /// same port and process name; true returns the port to the pool.
        /// </summary>
        public void Close(bool ResetConfig = true)
        {
            try
            {
                LogError(new LogInformation { Message = "======START CLOSE LOTUSNOTESSERVICE  " + ServiceExeName + "======" }, new Exception(), "NSFServiceWrapper");
                try
                {
                    LotusNotesService?.CloseSession(new CallOptions(deadline: DateTime.UtcNow.AddSeconds(3)));
                }
                catch (Exception)
                {
                    //ignore
                }
                if (ServerConfig != null)
                {
                    Helper.KillProcess(ServiceExeName);
                    Helper.CleanDirectory(Helper.GetAppTempFolderPath() + Path.DirectorySeparatorChar + (ServerConfig?.PortNumber));
                }
                // Waits for the killed process to exit before the client state is dropped.
                Thread.Sleep(3000);
                NoteSessionResponse = null;
                LotusNotesService = null;
                if (ServerConfig != null & ResetConfig)
                {
                    ServerConfigPool.Return(ServerConfig);
                    ServerConfig = null;
                }
                LogError(new LogInformation { Message = "======END CLOSE LOTUSNOTESSERVICE  " + ServiceExeName + "======" }, new Exception(), "NSFServiceWrapper");
            }
            catch (Exception nException)
            {
                LogError(new LogInformation { Message = "=======Error in Close methode " + ServiceExeName + "======" }, nException, "NSFServiceWrapper");
            }
            // Reset even when closing failed, so the restart count starts over.
            RestartAfterAPICount = 0;
        }

        /// <summary>
        /// Copies the credentials and locations from the configuration. The first wrapper in the
        /// process reads StartingPortNumber and ResourceCount from NSFService.dll.config in the
        /// service folder to build the shared pool; later wrappers reuse it.
        /// </summary>
        public NSFServiceWrapper(AuthenticationConfig AuthenticationConfig)
        {

            UserEmailID = AuthenticationConfig.AdminEmailID;
            Password = AuthenticationConfig.Password;
            DominoServerIP = AuthenticationConfig.ExchangeServer.ServerIP;
            FilePath = AuthenticationConfig.FileSystem.FilePath;
            IsAdmin = AuthenticationConfig.IsAdminUser;
            IsLiveMailbox = AuthenticationConfig.IsLiveMailbox;
            lock (ServerConfigPoolLock)
            {
                if (ServerConfigPool == null)
                {
                    var NotesProviderConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap {
                        ExeConfigFilename =  LotusNotesConstant.NSFServiceFolderPath + "NSFService.dll.config"
                    }, ConfigurationUserLevel.None);
            
                    var StartingPort = Convert.ToInt32(NotesProviderConfig.AppSettings.Settings["StartingPortNumber"].Value);
                    var ResourceCount = Convert.ToInt32(NotesProviderConfig.AppSettings.Settings["ResourceCount"].Value);
                    ServerConfigPool = new ServerConfigPool(StartingPort, ResourceCount);
                }
            }
        }

        /// <summary>
        /// Must be called before any close or session failure, since LogError writes through this
        /// logger.
        /// </summary>
        public void Initialize(ILog Logger)
        {
            this.Logger = Logger;
        }

        protected void LogError(LogInformation LogInfo, Exception exception, string FileName)
        {
            LogInfo.ResourceID = FileName;
             LogInfo.WriteErrorLog(exception, Logger);
        }

        /// <summary>
        /// Builds the client once per wrapper, until Close or a relaunch clears it. Needs
        /// ServerConfig, so InitConfig must run first. The certificate is accepted when the chain
        /// validates or the thumbprint matches the fixed value.
        /// </summary>
        public INSFService GetServiceInstance()
        {
            if (LotusNotesService == null)
            {
                var Port = ServerConfig.PortNumber;
                var httpHandler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, sslPolicyErrors) =>
                        (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) ||
                        (cert.Thumbprint == "924335146FA5DB1D645E6855C4B48759E270ED23")
                };
                GrpcChannel channel = GrpcChannel.ForAddress($"https://localhost:{Port}", new GrpcChannelOptions
                {
                    
                    HttpHandler = httpHandler,
                    MaxReceiveMessageSize = 60 * 1024 * 1024,
                    MaxSendMessageSize = 2 * 1024 * 1024
                });
                LotusNotesService = channel.CreateGrpcService<INSFService>();
            }
            return LotusNotesService;
        }

        /// <summary>
        /// Opens the session only when none is cached. The lambda reads the captured
        /// ExternalRetryFactor that InvokeApiCall increments by reference, so the gRPC deadline and
        /// the outer wait grow together: 10 s and 11 s on the first attempt, 20 s and 22 s on the
        /// second.
        /// </summary>
        public NSFServiceContract.INSFService GetLotusNotesSession(string ProcessPostFix)
        {
            if (NoteSessionResponse == null)
            {
                try
                {
                    var ExternalRetryFactor = 1;
                    NoteSessionResponse = LotusNotesHelper.InvokeApiCall(() =>
                    {
                        if(LotusNotesService == null)
                        {
                            // A close during retry handling clears the client, so the service is
                            // relaunched before retrying.
                            InitGetLotusNotesService(ProcessPostFix);
                        }
                        var OperationObject = LotusNotesService;
                        var Request = new InitializeNoteSessionRequest
                        {
                            UserEmailID = UserEmailID,
                            Password = Password,
                            DominoServerIPAddress = DominoServerIP,
                            MailBoxPath = FilePath,
                            IsAdmin = IsAdmin,
                            IsDominoConnected = IsLiveMailbox
                        };
                        var InitializeSessionResult = OperationObject.InitializeNoteSession(Request,
                        new CallOptions(deadline: DateTime.UtcNow.AddSeconds(10 * ExternalRetryFactor)))
                            .Result;
                        if (!InitializeSessionResult.IsSucess)
                        {
                            // This error code makes ProcessException restart the service and
                            // retry.
                            throw new ProviderException(" Error in initialize server notes session ", new Error(ErrorCode.NSFService_NoteSessionNotInitialized,
                                new Exception("Error in initialize server notes session")));
                        }
                        return InitializeSessionResult;
                    }, this, 11000, ref ExternalRetryFactor);

                    if (!NoteSessionResponse.IsSucess)
                    {
                        NoteSessionResponse = null;
                        LogError(new LogInformation { Message = "xxxxxxxxxxxxx NSFSESSION IS NOT INITIALIZED xxxxxxxxxxxxx" }, new Exception(), "NSFServiceWrapper");
                        throw new ProviderException(" Error in initialize server notes session ", new Error(ErrorCode.NSFService_NoteSessionNotInitialized,
                            new Exception("Error in initialize server notes session")));
                    }
                }
                catch (Exception exception)
                {
                    // Every failure is rethrown as InvokeAPIServerError, and the cache is cleared
                    // so the next call tries again.
                    NoteSessionResponse = null;
                    throw new ProviderException("Request to NSFService InitializeNoteSession falied ", new Error(ErrorCode.InvokeAPIServerError, exception));
                }

            }
            // Returns the client, not the session result.
            return LotusNotesService;
        }

        /// <summary>
        /// Reuses a process already running under this name; otherwise it clears the session and
        /// client, cleans the port's temp folder and starts a fresh service.
        /// </summary>
        private void LaunchgRPCService()
        {
            var IsNSFServiceExe = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ServiceExeName));
            if (IsNSFServiceExe != null && IsNSFServiceExe.Count() > 0)
            {
                return;
            }
            NoteSessionResponse = null;
            LotusNotesService = null;
            var nServicePath = LotusNotesConstant.NSFServiceFolderPath + ServiceExeName + (OperatingSystem.IsWindows() ? ".exe" : "");
            var nUserTempPath = Helper.GetAppTempFolderPath();
            Helper.CleanDirectory(nUserTempPath + Path.DirectorySeparatorChar + ServerConfig.PortNumber);
            if (!File.Exists(nServicePath))
            {
                // Copying gives each port its own executable name, so its process can later be
                // found and killed by name.
                File.Copy(LotusNotesConstant.NSFServiceFolderPath + "NSFService.exe", nServicePath);
            }
            var StartInfo = new ProcessStartInfo(nServicePath)
            {
                Verb = "runas",
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = ServerConfig.PortNumber + " " + UserEmailID
            };
            var NsfServiceUsingSoap = new Process
            {
                StartInfo = StartInfo,
                EnableRaisingEvents = true,
            };
            NsfServiceUsingSoap.Start();
            // A fixed wait for the service to start listening; nothing checks readiness.
            Thread.Sleep(5000);
        }
    }
}
