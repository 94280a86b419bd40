using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace PrinoVex.Web.Common
{
    public static partial class Helper
    {
        public const string ExcecutionServiceLog = "ExecutionService";
        public const string UserManagerLog = "UserManager";

        private const string LogRepositoryName = "PrinoVex.Web";
        private static readonly object LoggerLock = new object();
        private static readonly ConcurrentDictionary<string, ILog> Loggers = new ConcurrentDictionary<string, ILog>();

        /// <summary>
        /// The program's data folder, ending with a separator: the folder the environment variable
        /// PRINOVEX_APPDATA names, else PrinoVex/AppData under the user's local application data,
        /// so that the services the program starts from other folders (nsfsvc/) find the same
        /// databases. It is created when missing.
        /// </summary>
        public static string GetAppDataFolderPath()
        {
            string Folder = Environment.GetEnvironmentVariable("PRINOVEX_APPDATA");
            if (string.IsNullOrWhiteSpace(Folder))
                Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrinoVex", "AppData");

            Folder = Path.GetFullPath(Folder);
            if (!Folder.EndsWith(Path.DirectorySeparatorChar))
                Folder += Path.DirectorySeparatorChar;

            Directory.CreateDirectory(Folder);
            return Folder;
        }

        /// <summary>
        /// A log4net logger writing to "Logs/[LogPath/]LogFileName.log" under the data folder; the
        /// same file name, logger name and path give the same logger. LogPath may use '\' or '/'.
        /// </summary>
        public static ILog GetLogger(string LogFileName, string LoggerName, string LogPath = null)
        {
            string RelativeFolder = string.IsNullOrEmpty(LogPath) ? "" : LogPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            string Key = LoggerName + "|" + LogFileName + "|" + RelativeFolder;
            return Loggers.GetOrAdd(Key, _ =>
            {
                lock (LoggerLock)
                {
                    Hierarchy Repository;
                    if (Array.Exists(LogManager.GetAllRepositories(), x => x.Name == LogRepositoryName))
                        Repository = (Hierarchy)LogManager.GetRepository(LogRepositoryName);
                    else
                        Repository = (Hierarchy)LogManager.CreateRepository(LogRepositoryName);

                    string FilePath = Path.Combine(GetAppDataFolderPath(), "Logs", RelativeFolder, LogFileName + ".log");
                    PatternLayout Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                    Layout.ActivateOptions();
                    RollingFileAppender Appender = new RollingFileAppender
                    {
                        Name = Key,
                        File = FilePath,
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaxSizeRollBackups = 5,
                        MaximumFileSize = "10MB",
                        StaticLogFileName = true,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = Layout
                    };
                    Appender.ActivateOptions();

                    Logger Logger = (Logger)Repository.GetLogger(Key);
                    Logger.Additivity = false;
                    Logger.Level = log4net.Core.Level.All;
                    Logger.AddAppender(Appender);
                    Repository.Configured = true;
                    return LogManager.GetLogger(LogRepositoryName, Key);
                }
            });
        }
    }
}
