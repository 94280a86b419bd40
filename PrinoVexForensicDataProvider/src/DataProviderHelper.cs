/*
 * Builds the file paths for the master, per-case and per-export-job SQLite-style databases,
 * creating each parent folder on demand so callers can open the file right away.
 * DeleteCaseDatabase reuses the case path logic and removes the whole case folder. It also makes
 * random numeric IDs and fresh default search and navigation query objects, so each caller gets
 * its own lists and IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider
{
    public static class DataProviderHelper
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetMasterDatabasePath()
        {
            // Only the folder is created here; the database file itself is left for whoever opens
            // the returned path.
            var appDataPath = Helper.GetAppDataFolderPath();
            if (!Directory.Exists(appDataPath)) Directory.CreateDirectory(appDataPath);
            return appDataPath = Path.Combine(appDataPath, "MasterDatabase.db");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetCaseDatabasePath(string CaseName)
        {
            var appDataPath = Helper.GetAppDataCasePath(CaseName);
            if (!Directory.Exists(appDataPath)) Directory.CreateDirectory(appDataPath);
            // Plain concatenation, so the case folder string must already end with a separator or
            // the file lands beside the folder instead of inside it.
            var path = appDataPath + CaseName + ".db";
            return path;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteCaseDatabase(string CaseName)
        {
            // Calling the path builder also creates the case folder if it is missing, so the
            // Exists check below normally passes.
            var path = GetCaseDatabasePath(CaseName);
            var path2 = System.IO.Path.GetDirectoryName(path);
            if (System.IO.Directory.Exists(path2))
            {
                // Deletes the case folder recursively, removing the database along with every
                // other file under it, including the Jobs subfolder.
                System.IO.Directory.Delete(path2, true);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetExportTrackerDatabasePath(string JobName, string CaseName)
        {
            var appDataPath = Helper.GetAppDataCasePath(CaseName);
            // The trailing separator is required because the job name is concatenated straight
            // onto this folder.
            appDataPath = System.IO.Path.Combine(appDataPath, @"Jobs") + Path.DirectorySeparatorChar;
            if (!Directory.Exists(appDataPath)) Directory.CreateDirectory(appDataPath);
            // For example, job "Export1" gives <case folder>/Jobs/Export1.db.
            var path = appDataPath + JobName + ".db";
            return path;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static long GetUniqueID()
        {
            // Reads the first four bytes of a new random GUID as an unsigned 32-bit number, so the
            // result is always between 0 and 4294967295 and never negative once widened to long.
            return BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(),0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SearchQuery GetDefaultSearchQuery()
        {
            // Every collection is created empty rather than left null, and the root group and
            // simple rule get new IDs on each call, so two default queries never share state.
            var searchQuery = new SearchQuery
            {
                Custodians = new List<object>(),
                Folders = new List<object>(),
                Keywords = new List<Keyword>(),
                Tags = new List<Tag>(),
                StandardFilters = new List<StandardFilter>(),
                RuleGroup = new Common.RuleGroup()
                {
                    ID = GetUniqueID(),
                    Condition = Condition.Or,
                    Rules = new List<Rule>(),
                    RuleGroups = new List<Common.RuleGroup>()
                },
                SimpleSearchRule = new Rule()
                {
                    ID = GetUniqueID(),
                    SearchType = SearchType.ExtractedText
                }
            };

            return searchQuery;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NavigationQuery GetDefaultNavigationQuery()
        {
            // Unlike the search default, the root group gets no ID or Condition here, so those
            // keep their type defaults.
            var navigationQuery = new NavigationQuery
            {
                RuleGroup = new Common.RuleGroup()
                {
                    Rules = new List<Rule>(),
                    RuleGroups = new List<Common.RuleGroup>()
                },
            };

            return navigationQuery;
        }
    }
}
