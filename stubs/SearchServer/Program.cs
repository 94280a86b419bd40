// Stand-in for an Elasticsearch 7 server (none can be had here): a loopback HTTP server answering
// the REST calls that NEST 7 makes, in the JSON shapes NEST parses.
//
// Start: dotnet run --project stubs/SearchServer -- --Port 9200 [--Persist true]
// Port 0 takes a free port; the address is printed as "Now listening on: ...". With Persist, the
// indices are saved under <PRINOVEX_STANDIN_ROOT>/search (default <temp>/prinovex-standin/search)
// on every refresh, index change and shutdown, and loaded again at start.
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SearchServer
{
    public static class SearchServerHost
    {
        /// <summary>Builds the server; settings: Port (default 9200), Persist (default false).</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            int port = builder.Configuration.GetValue("Port", 9200);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            string folder = null;
            if (builder.Configuration.GetValue("Persist", false))
                folder = Path.Combine(Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT") is string root && root.Length > 0
                    ? root : Path.Combine(Path.GetTempPath(), "prinovex-standin"), "search");
            var store = new Store(folder);
            var app = builder.Build();
            var api = new Api(store);
            app.Run(api.Handle);
            app.Lifetime.ApplicationStopping.Register(() => { lock (store.Lock) store.Save(); });
            return app;
        }

        public static void Main(string[] args) => Build(args).Run();
    }
}
