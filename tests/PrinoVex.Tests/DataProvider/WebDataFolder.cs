using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.ExecutionService.Helpers;

namespace PrinoVex.Tests.DataProvider
{
    /// <summary>
    /// The program's data folder for these tests: a fresh temp folder through PRINOVEX_APPDATA
    /// (unless another test class already chose one; the variable is process-wide), and a fresh
    /// workspace per test, removed at the end unless the programs list it.
    /// </summary>
    public sealed class WebDataFolder : IDisposable
    {
        private readonly List<string> Workspaces = new List<string>();

        public WebDataFolder()
        {
            if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", Path.Combine(Path.GetTempPath(), "prinovex-web-" + Guid.NewGuid().ToString("N")));
        }

        public string NewWorkspace()
        {
            string Name = "ws" + Guid.NewGuid().ToString("N");
            lock (Workspaces)
                Workspaces.Add(Name);
            return Name;
        }

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // A workspace listed for the programs' background services stays: a program of another
            // test class, still running, may open it again, and would find its database half gone.
            var Listed = AppWorkspace.GetWorkspaces().WorkspaceList.Select(Workspace => Workspace.Name).ToList();
            foreach (string Name in Workspaces.Except(Listed))
                if (Directory.Exists(Helper.GetAppDataDomainPath(Name)))
                    Directory.Delete(Helper.GetAppDataDomainPath(Name), true);
        }
    }
}
