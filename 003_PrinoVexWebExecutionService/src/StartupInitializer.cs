using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using PrinoVex.Web.ExecutionService.Extensions;
using PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.ExecutionService.Services;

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
        public static JobProcessingSetting JobProcessingSetting { get; private set; }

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

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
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
