/*
 * Keeps a JSON list of named workspaces in the app data folder in step with the workspace folders
 * that actually exist on disk. GetWorkspaces loads the list, drops entries whose folder is gone
 * and saves the file again when anything was dropped. UpdateWorkspaceList builds on it to append a
 * new name. Both methods log exceptions and swallow them instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace PrinoVex.Web.ExecutionService.Helpers
{
    /// <summary>
    /// Class AppWorkspace.
    /// </summary>
    public static class AppWorkspace
    {
        /// <summary>
        /// The log
        /// </summary>
        static log4net.ILog Log;

        /// <summary>
        /// Initializes static members of the <see cref="AppWorkspace"/> class.
        /// </summary>
        static AppWorkspace()
        {
            // The static constructor creates the logger once, before either method first runs.
            Log = PrinoVex.Web.Common.Helper.GetLogger("PrinoVex.Web.ExecutionService", "AppSettings", null);
        }
        public static Workspaces GetWorkspaces()
        {
            // Starts empty, so a missing file yields an empty list rather than null.
            var Workspaces = new Workspaces();
            try
            {
                var WorkspacePath = GetPath();
                if (File.Exists(WorkspacePath))
                {
                    Workspaces = JsonConvert.DeserializeObject<Workspaces>(File.ReadAllText(WorkspacePath));
                }


                var tempWorkspaces = new List<Workspace>();
                // Entries whose folder under AppData Workspaces is gone are dropped.
                foreach (var item in Workspaces.WorkspaceList)
                {
                    if (Directory.Exists(Common.Helper.GetAppDataDomainPath(item.Name)))
                    {
                        tempWorkspaces.Add(item);
                    }
                }

                // The filter only removes entries, so a different count means at least one was
                // dropped; with no change the file is not rewritten.
                if (tempWorkspaces.Count != Workspaces.WorkspaceList.Count)
                {
                    Workspaces.WorkspaceList = tempWorkspaces;
                    File.WriteAllText(GetPath(), JsonConvert.SerializeObject(Workspaces, Formatting.Indented));
                }
            }
            catch (Exception ex) { Log.Error("GetWorkspaces :" + ex); }
            // After an exception this returns whatever was loaded so far, which may be unpruned or
            // empty.
            return Workspaces;
        }

        public static void UpdateWorkspaceList(string Name, string ProjectMode)
        {
            try
            {
                var Workspaces = GetWorkspaces();
                // Read the file again without swallowing errors, so that an unreadable file is not
                // taken as an empty list and overwritten.
                var WorkspacePath = GetPath();
                if (File.Exists(WorkspacePath))
                {
                    Workspaces = JsonConvert.DeserializeObject<Workspaces>(File.ReadAllText(WorkspacePath));
                }
                // Names are compared with ordinal, case-sensitive ==; an existing name leaves the
                // file and its CreatedOn untouched.
                if (Workspaces.WorkspaceList.FirstOrDefault(w => w.Name == Name) == null)
                {
                    Workspaces.WorkspaceList.Add(new Workspace() { Name = Name, ProjectMode = ProjectMode, CreatedOn = DateTime.Now.ToLocalTime() });
                    File.WriteAllText(GetPath(), JsonConvert.SerializeObject(Workspaces, Formatting.Indented));
                }
            }
            catch (Exception ex) { Log.Error("UpdateWorkspaceList :" + ex); }
        }

        private static string GetPath()
        {
            // Plain string concatenation, so the folder path must already end in a separator for
            // the file to land inside it.
            return Common.Helper.GetAppDataFolderPath() + "Workspaces.json";
        }
    }

    /// <summary>
    /// Class Workspaces.
    /// </summary>
    public class Workspaces
    {
        public Workspaces()
        {
            // Keeps WorkspaceList non-null so the loops and Add calls above work on a fresh
            // instance.
            WorkspaceList = new List<Workspace>();
        }
        /// <summary>
        /// Gets or sets the workspace list.
        /// </summary>
        /// <value>The workspace list.</value>
        public List<Workspace> WorkspaceList { get; set; }
    }


    public class Workspace
    {
        public string Name { get; set; }

        public string ProjectMode { get; set; }

        public DateTime CreatedOn { get; set; }


    }

}
