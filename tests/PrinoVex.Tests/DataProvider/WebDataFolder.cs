using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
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

        private static readonly object ListLock = new object();

        /// <summary>
        /// Lists the workspace in Workspaces.json for the programs' background services. The file
        /// is written whole under another name and moved over the old one, so that a program of
        /// another test class, reading it at start, sees the old list or the new one and never a
        /// half-written file (the program's reader then finds no list).
        /// </summary>
        public static void List(string Name, string Mode)
        {
            lock (ListLock)
            {
                var All = AppWorkspace.GetWorkspaces();
                All.WorkspaceList.Add(new Workspace { Name = Name, ProjectMode = Mode, CreatedOn = DateTime.Now });
                string Listing = Helper.GetAppDataFolderPath() + "Workspaces.json";
                File.WriteAllText(Listing + ".new", JsonConvert.SerializeObject(All, Formatting.Indented));
                File.Move(Listing + ".new", Listing, true);
            }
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
