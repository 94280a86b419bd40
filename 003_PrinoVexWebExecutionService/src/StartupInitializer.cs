using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.ExecutionService.Controllers;
using PrinoVex.Web.ExecutionService.Exceptions;
using PrinoVex.Web.ExecutionService.Extensions;
using PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.ExecutionService.Scheduler;
using PrinoVex.Web.ExecutionService.Scheduler.Jobs;
using PrinoVex.Web.ExecutionService.Services;
using PrinoVex.Web.ExecutionService.WorkerService;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace PrinoVex.Web.ExecutionService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<StartupInitializer>());
    }

    /// <summary>
    /// The start of the execution service: reads the settings, registers the services that the
    /// controllers and background services take, and lays the request pipeline.
    /// </summary>
    public class StartupInitializer
    {
        /// <summary>
        /// The request header that names the workspace (AppData/Workspaces/&lt;name&gt;) whose
        /// databases a request reads and writes.
        /// </summary>
        public const string WorkspaceHeader = "WorkspaceName";

        public static JobProcessingSetting JobProcessingSetting { get; private set; }

        private static readonly object TemplatesLock = new object();

        public IConfiguration Configuration { get; }

        public StartupInitializer(IConfiguration configuration)
        {
            Configuration = configuration;
            ConfigurationUtility.Configuration = configuration.Get<ServiceConfiguration>();
            JobProcessingSetting = configuration.GetSection(nameof(JobProcessingSetting)).Get<JobProcessingSetting>() ?? new JobProcessingSetting();
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.Configure<AppSettings>(Configuration.GetSection(nameof(AppSettings)));
            services.AddCors();
            services.AddControllers().AddNewtonsoftJson();
            services.AddScoped<ICSVService, CSVService>();
            services.AddSingleton<HandlerCommandQueue<HandlerCommand>>();
            services.AddHttpContextAccessor();
            services.AddScoped<IRepository>(provider => new Repository(GetWorkspaceName(provider.GetRequiredService<IHttpContextAccessor>().HttpContext)));
            services.AddTransient<StandardJobsController>();

            // Quartz: TaskSchedulerEx starts the scheduler and gives it this job factory, which
            // resolves each job in its own scope. Each host has a scheduler of its own (named
            // apart), as the job factory is this host's; it is shut down when the host stops.
            services.AddSingleton<IScheduler>(provider => new StdSchedulerFactory(new NameValueCollection
            {
                ["quartz.scheduler.instanceName"] = "PrinoVex-" + Guid.NewGuid().ToString("N")
            }).GetScheduler().Result);
            services.AddSingleton<IJobFactory, SchedulerJobFactory>();
            services.AddTransient<StartExecutionJob>();
            services.AddTransient<RerunCrashedExecutionJobs>();
            services.AddTransient<CleanTemporaryStorageJob>();

            // TaskScheduler re-queues the same unfinished jobs as RerunCrashedExecutionJobs and
            // clears the same temporary storage as CleanTemporaryStorageJob, on fixed timers; the
            // Quartz jobs do it on the schedules of the master database, so TaskScheduler is left
            // out.
            services.AddHostedService<ExecutionHandlerService>();
            services.AddHostedService<TaskSchedulerEx>();
            services.AddHostedService<MailService>();

            var auth = ConfigurationUtility.Configuration.Auth;
            services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(options =>
                {
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(auth.Secret)),
                        ValidIssuer = auth.Issuer,
                        ValidAudiences = ConfigurationUtility.Configuration.Users.Select(user => user.GetAudience())
                    };
                });
        }

        private static string GetWorkspaceName(HttpContext context)
        {
            string name = context?.Request.Headers[WorkspaceHeader];
            if (string.IsNullOrEmpty(name))
            {
                throw new MissingHttpHeadersException($"The request has no {WorkspaceHeader} header.");
            }
            return name;
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime lifetime)
        {
            lifetime.ApplicationStopped.Register(() => app.ApplicationServices.GetRequiredService<IScheduler>().Shutdown().Wait());
            // The mapping templates ship beside the program and reach the data folder, where
            // TemplatesController reads them; a template already there is kept.
            string DataFolder = PrinoVex.Web.Common.Helper.GetAppDataFolderPath();
            lock (TemplatesLock)
                foreach (string Template in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Templates")))
                    if (!File.Exists(DataFolder + Path.GetFileName(Template)))
                        File.Copy(Template, DataFolder + Path.GetFileName(Template));
            CrmHelper.Initialize(env);
            app.UseExceptionHandler(env);
            app.UseRouting();
            app.CorsAllowAll();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints();
        }
    }

    public class JobProcessingSetting
    {
        public int ParallelJobsPerCycle { get; set; } = 1;
    }
}
