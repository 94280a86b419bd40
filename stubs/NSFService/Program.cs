// Stand-in for the NSF service (NSFService.exe): the real one is a gRPC server over a Lotus Notes
// client, which cannot be had here. This one serves the Notes databases kept in a folder (see
// NotesStore) through the same code-first contract, INSFService.
//
// It starts as NSFServiceWrapper starts the real one: from <bin>/nsfsvc, as NSFService_<port>.exe
// (a copy of NSFService.exe) with the arguments "<port> <user>", and listens on
// https://localhost:<port> (HTTP/2). Its certificate is the ASP.NET Core development certificate
// of the user who runs it ("dotnet dev-certs https --trust" makes and trusts it), which the
// wrapper accepts because it validates on this machine.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtoBuf.Grpc.Server;
using System;

namespace NSFService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var Port))
            {
                Console.Error.WriteLine("usage: NSFService <port> [user]");
                Environment.Exit(2);
                return;
            }

            var Builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            Builder.Logging.SetMinimumLevel(LogLevel.Warning);
            Builder.WebHost.ConfigureKestrel(Options => Options.ListenLocalhost(Port, Listen =>
            {
                Listen.Protocols = HttpProtocols.Http2;
                Listen.UseHttps();
            }));
            Builder.Services.AddCodeFirstGrpc();
            // One service object per process, so the session opened by InitializeNoteSession
            // holds for the calls after it.
            Builder.Services.AddSingleton<NotesService>();

            var App = Builder.Build();
            App.MapGrpcService<NotesService>();
            App.Run();
        }
    }
}
