using System;
using System.Diagnostics;
using System.IO;

namespace PrinoVex.Web.ExecutionHandler.Utility
{
    /// <summary>
    /// Finds and runs the standard job program, which runs one standard job out of the service's
    /// process. That program is not part of this source: it is looked for beside the service.
    /// </summary>
    public static class ExecutionServiceUtil
    {
        public static string GetStandardMigrationJobExePath()
        {
            return Path.Combine(AppContext.BaseDirectory, "PrinoVex.Web.StandardJob" + (OperatingSystem.IsWindows() ? ".exe" : ""));
        }

        /// <summary>
        /// Runs the program with the job's parameters as its one argument and waits for it to end.
        /// </summary>
        public static void RunExecutionServiceExe(string ExeFilePath, string Parameters)
        {
            var StartInfo = new ProcessStartInfo(ExeFilePath.Trim('"')) { UseShellExecute = false };
            StartInfo.ArgumentList.Add(Parameters);
            using (var Process = System.Diagnostics.Process.Start(StartInfo))
            {
                Process.WaitForExit();
            }
        }

        /// <summary>
        /// Quotes a path that holds spaces, so that a command line keeps it as one argument.
        /// </summary>
        public static string FixPath(this string Path)
        {
            return "\"" + Path + "\"";
        }
    }
}
