using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PrinoVex.Tests.MailProviders
{
    // Debian's OpenLDAP server (package slapd) on a loopback port, in a fresh folder, holding the
    // entries given as LDIF under dc=example,dc=com; rootdn cn=admin,dc=example,dc=com with
    // password "secret". The schema adds the Active Directory attributes the Exchange user
    // provider searches by (with AD's OIDs).
    public class DirectoryServer : IDisposable
    {
        private const string Schema = @"
attributetype ( 1.2.840.113556.1.2.210 NAME 'proxyAddresses' EQUALITY caseIgnoreMatch SUBSTR caseIgnoreSubstringsMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 )
attributetype ( 1.2.840.113556.1.4.782 NAME 'objectCategory' EQUALITY distinguishedNameMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.12 SINGLE-VALUE )
attributetype ( 1.2.840.113556.1.4.221 NAME 'sAMAccountName' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
objectclass ( 1.2.840.113556.1.5.9 NAME 'user' SUP organizationalPerson STRUCTURAL MAY ( proxyAddresses $ objectCategory $ sAMAccountName $ givenName ) )
";
        private readonly string Folder = Directory.CreateTempSubdirectory("prinovex-ldap").FullName;

        public string Address { get; }

        public DirectoryServer(string entries)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "127.0.0.1:" + port;

            Directory.CreateDirectory(Path.Combine(Folder, "db"));
            File.WriteAllText(Path.Combine(Folder, "ad.schema"), Schema);
            File.WriteAllText(Path.Combine(Folder, "slapd.conf"),
                "include /etc/ldap/schema/core.schema\ninclude " + Path.Combine(Folder, "ad.schema") +
                "\npidfile " + Path.Combine(Folder, "slapd.pid") + "\nmodulepath /usr/lib/ldap\nmoduleload back_mdb\n" +
                "database mdb\nsuffix \"dc=example,dc=com\"\nrootdn \"cn=admin,dc=example,dc=com\"\nrootpw secret\ndirectory " + Path.Combine(Folder, "db") + "\n");
            File.WriteAllText(Path.Combine(Folder, "data.ldif"),
                "dn: dc=example,dc=com\nobjectClass: dcObject\nobjectClass: organization\no: Example\ndc: example\n\n" + entries);
            Run("/usr/sbin/slapadd", "-f slapd.conf -l data.ldif");
            Run("/usr/sbin/slapd", "-f slapd.conf -h ldap://" + Address + "/");
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("slapd did not start on " + Address);
        }

        private void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { WorkingDirectory = Folder, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException(program + " failed: " + errors);
            }
        }

        public void Dispose()
        {
            var pidFile = Path.Combine(Folder, "slapd.pid");
            if (File.Exists(pidFile))
            {
                using (var slapd = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())))
                {
                    slapd.Kill();
                    slapd.WaitForExit(5000);
                }
            }
            Directory.Delete(Folder, true);
        }
    }
}
