// Stand-in for the forensic case server and its client service (none can be had here): a loopback
// HTTP server answering the calls of the 009 proxies (PrinoVex.Forensic.MailXaminerServerProxy).
//
// Start: dotnet run --project stubs/CaseServer -- --Port 5000 [--ClientServicePort 5000]
//        [--DataFile path] [--SearchServerUrl http://127.0.0.1:9200] [--DataLoadTasks INGEST]
// Every route is served with or without a leading "/api", on Port and on ClientServicePort (when
// set and different), both on 127.0.0.1. The data file defaults to
// <PRINOVEX_STANDIN_ROOT>/case/case-server.json (root default <temp>/prinovex-standin).
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CaseServer
{
    public static class CaseServerHost
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var config = builder.Configuration;
            int port = config.GetValue("Port", 5000);
            int clientPort = config.GetValue("ClientServicePort", port);
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, port);
                if (clientPort != port) k.Listen(IPAddress.Loopback, clientPort);
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var file = config["DataFile"];
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT") is string root && root.Length > 0
                    ? root : Path.Combine(Path.GetTempPath(), "prinovex-standin"), "case", "case-server.json");
            var store = new CaseStore(file);
            var search = new CaseSearch(config["SearchServerUrl"] ?? "http://127.0.0.1:9200");
            var tasks = (config["DataLoadTasks"] ?? "INGEST").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var app = builder.Build();
            app.Run(new CaseApi(store, search, tasks).Handle);
            return app;
        }

        public static void Main(string[] args) => Build(args).Run();
    }
}
