using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;

namespace PrinoVex.Forensic.Common
{
    /// <summary>
    /// Paths of the forensic data folder, loggers and small formatting helpers. The data folder is
    /// PRINOVEX_FORENSIC_DATA when that variable is set, else PrinoVex/Forensic under the local
    /// application data folder.
    /// </summary>
    public static class Helper
    {
        public const string DataFolderVariable = "PRINOVEX_FORENSIC_DATA";

        public static string GetAppDataFolderPath()
        {
            var path = Environment.GetEnvironmentVariable(DataFolderVariable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PrinoVex", "Forensic");
            return path;
        }

        /// <summary>
        /// The folder of one case, ending with a separator.
        /// </summary>
        public static string GetAppDataCasePath(string CaseName)
        {
            return Path.Combine(GetAppDataFolderPath(), "Cases", CaseName) + Path.DirectorySeparatorChar;
        }

        public static string GetAppTempFolderPath()
        {
            var path = Path.Combine(GetAppDataFolderPath(), "Temp");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Returns the path itself when no file has it, else the first free name made by putting
        /// the number into NumberPattern before the extension: "a.txt" with "_{0}" gives "a_1.txt".
        /// </summary>
        public static string NextAvailableFilename(string FilePath, string NumberPattern)
        {
            if (!File.Exists(FilePath))
                return FilePath;
            var folder = Path.GetDirectoryName(FilePath) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(FilePath);
            var extension = Path.GetExtension(FilePath);
            for (int i = 1; ; i++)
            {
                var candidate = Path.Combine(folder, name + string.Format(NumberPattern, i) + extension);
                if (!File.Exists(candidate))
                    return candidate;
            }
        }

        /// <summary>
        /// Formats a byte count with the largest unit that keeps it at 1 or more: 1536 gives
        /// "1.5 KB".
        /// </summary>
        public static string ConvertBytesToUnit(double Bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            int unit = 0;
            while (Math.Abs(Bytes) >= 1024 && unit < units.Length - 1)
            {
                Bytes /= 1024;
                unit++;
            }
            return Math.Round(Bytes, 2) + " " + units[unit];
        }

        /// <summary>
        /// A logger named LoggerName that writes to LogFileName.log in the Logs folder under
        /// FolderPath, or under the data folder when FolderPath is null. The appender is added
        /// once per logger.
        /// </summary>
        public static ILog GetLogger(string LoggerName, string LogFileName, string FolderPath)
        {
            var log = LogManager.GetLogger(typeof(Helper).Assembly, LoggerName);
            var logger = (Logger)log.Logger;
            lock (logger)
            {
                if (logger.GetAppender(LogFileName) == null)
                {
                    var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                    layout.ActivateOptions();
                    var appender = new RollingFileAppender
                    {
                        Name = LogFileName,
                        File = Path.Combine(FolderPath ?? GetAppDataFolderPath(), "Logs", LogFileName + ".log"),
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaxSizeRollBackups = 5,
                        MaximumFileSize = "10MB",
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = layout
                    };
                    appender.ActivateOptions();
                    logger.AddAppender(appender);
                    logger.Level = log4net.Core.Level.All;
                    logger.Additivity = false;
                    logger.Repository.Configured = true;
                }
            }
            return log;
        }
    }
}
