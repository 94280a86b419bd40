// Stand-in for the SMTP server that the execution service mails its notifications through (none
// can be had here): a loopback SMTP server, served by the SmtpServer package, that keeps each
// message it receives as an .eml file, one copy per recipient:
//
//     <PRINOVEX_STANDIN_ROOT>/smtp/<recipient address>/<received time>_<id>.eml
//
// (PRINOVEX_STANDIN_ROOT defaults to <temp>/prinovex-standin.) It offers STARTTLS with the
// ASP.NET Core development certificate of the user who runs it (CN=localhost; made and trusted
// with "dotnet dev-certs https --trust"), so clients that always ask for TLS connect to
// "localhost". Sign-in (AUTH PLAIN/LOGIN) is offered on the secured connection and takes the
// User and Password settings when they are given (mail is then taken only once signed in as that
// user), any user otherwise.
//
// Start: dotnet run --project stubs/MailServer -- --Port 2525 [--User u --Password p]
// Port 0 takes a free port; the port is printed as "Listening on localhost:<port>".
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace MailServer
{
    public sealed class MailServerHost : IDisposable
    {
        /// <summary>The ASP.NET Core HTTPS development certificate's marker extension.</summary>
        private const string DevelopmentCertificateOid = "1.3.6.1.4.1.311.84.1.1";

        private readonly SmtpServer.SmtpServer Server;
        private readonly CancellationTokenSource Stopping = new CancellationTokenSource();
        private readonly Task Running;

        public int Port { get; }

        /// <summary>Where received mail is kept: one folder a recipient.</summary>
        public string Folder { get; }

        private MailServerHost(IConfiguration Settings)
        {
            Port = Settings.GetValue("Port", 25);
            if (Port == 0)
            {
                var Probe = new TcpListener(IPAddress.Loopback, 0);
                Probe.Start();
                Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
                Probe.Stop();
            }
            string Root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
            Folder = Path.Combine(string.IsNullOrEmpty(Root) ? Path.Combine(Path.GetTempPath(), "prinovex-standin") : Root, "smtp");
            string User = Settings["User"], Password = Settings["Password"];

            var Options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(Endpoint => Endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, Port)).Certificate(DevelopmentCertificate()).AuthenticationRequired(User != null))
                .Build();
            var Services = new ServiceProvider();
            Services.Add(new EmlStore(Folder));
            Services.Add(new DelegatingUserAuthenticator((Name, Secret) => User == null || (Name == User && Secret == Password)));
            Server = new SmtpServer.SmtpServer(Options, Services);
            Running = Server.StartAsync(Stopping.Token);
        }

        /// <summary>Starts the server; settings: Port (default 25; 0 for a free one), User, Password.</summary>
        public static MailServerHost Start(string[] args)
        {
            return new MailServerHost(new ConfigurationBuilder().AddCommandLine(args).Build());
        }

        public static void Main(string[] args)
        {
            using var Host = Start(args);
            Console.WriteLine($"Listening on localhost:{Host.Port}");
            Host.Running.Wait();
        }

        private static X509Certificate2 DevelopmentCertificate()
        {
            using var Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            Store.Open(OpenFlags.ReadOnly);
            return Store.Certificates.Cast<X509Certificate2>()
                .Where(Certificate => Certificate.HasPrivateKey && Certificate.Extensions[DevelopmentCertificateOid] != null && Certificate.NotAfter > DateTime.Now)
                .OrderByDescending(Certificate => Certificate.NotAfter).FirstOrDefault()
                ?? throw new InvalidOperationException("No ASP.NET Core development certificate: run \"dotnet dev-certs https --trust\".");
        }

        public void Dispose()
        {
            Stopping.Cancel();
            try { Running.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
        }

        /// <summary>Writes each message as received, once for every recipient.</summary>
        private sealed class EmlStore : MessageStore
        {
            private readonly string Folder;

            public EmlStore(string Folder)
            {
                this.Folder = Folder;
            }

            public override async Task<SmtpResponse> SaveAsync(ISessionContext Context, IMessageTransaction Transaction, ReadOnlySequence<byte> Buffer, CancellationToken CancellationToken)
            {
                byte[] Message = Buffer.ToArray();
                string Name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}_{Guid.NewGuid():N}.eml";
                foreach (var Recipient in Transaction.To)
                {
                    string Mailbox = Path.Combine(Folder, $"{Recipient.User}@{Recipient.Host}".ToLowerInvariant());
                    Directory.CreateDirectory(Mailbox);
                    await File.WriteAllBytesAsync(Path.Combine(Mailbox, Name), Message, CancellationToken);
                }
                return SmtpResponse.Ok;
            }
        }
    }
}
