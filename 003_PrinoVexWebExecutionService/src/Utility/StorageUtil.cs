/*
 * Deletes files more than ten minutes old from directories in the system temp folder whose names
 * start with "tmp". Only files directly inside each directory are checked; the directories
 * themselves are kept. A failed delete is logged and skipped, and any other failure is logged at
 * information level.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;

namespace PrinoVex.Web.ExecutionService.Utility
{
    public static class StorageUtil
    {

        /// <summary>
        /// 
        /// Clears temporary storage
        /// 
        /// </summary>
        public static void ClearTemporaryStorage(ILogger Logger)
        {
            try
            {

                string tempPath = Path.GetTempPath();
                var dir = Directory.GetDirectories(tempPath, "tmp*");
                if (dir != null)
                {
                    Logger.LogInformation(string.Format("Deleting {0} unused temporary directories", dir.Count()), new Exception());
                    foreach (var folder in dir)
                    {
                        // The cutoff uses local time. A file last written 11 minutes ago is
                        // deleted, and one written 9 minutes ago is kept.
                        var oldLogFiles = Directory.GetFiles(folder).Select(FileName => new FileInfo(FileName)).Where(f => f.LastWriteTime < DateTime.Now.AddMinutes(-10)).ToList();
                        foreach (var file in oldLogFiles)
                        {
                            try { file.Delete(); }
                            catch (Exception e) { Logger.LogError(e, "Temporary file deleting failed."); }
                        }
                    }
                }
            }
            catch (Exception e) { Logger.LogInformation(e, "Clear temporary storage failed."); }
        }

    }
}
