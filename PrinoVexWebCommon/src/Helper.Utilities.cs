using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Utils;
using TimeZoneConverter;

namespace PrinoVex.Web.Common
{
    public static partial class Helper
    {
        #region Data folders

        /// <summary>
        /// The folder of a workspace (domain): Workspaces/[domain] under the data folder, without a
        /// trailing separator.
        /// </summary>
        public static string GetAppDataDomainPath(string DomainName)
        {
            return GetAppDataFolderPath() + "Workspaces" + Path.DirectorySeparatorChar + DomainName;
        }

        /// <summary>
        /// The folder of one user's databases in a workspace, without a trailing separator.
        /// </summary>
        public static string GetAppDataDomainUserPath(string DomainName, string UserEmailID)
        {
            return GetAppDataDomainPath(DomainName) + Path.DirectorySeparatorChar + "Users" + Path.DirectorySeparatorChar + UserEmailID;
        }

        /// <summary>
        /// The folder of one resource's workload databases, [workspace]/[relative path]/[resource]/,
        /// ending with a separator.
        /// </summary>
        public static string GetAppDataDomainResourcePath(string DBRelativePath, string DomainName, string ResourceID)
        {
            string FolderPath = GetAppDataDomainPath(DomainName) + Path.DirectorySeparatorChar;
            if (!string.IsNullOrEmpty(DBRelativePath))
                FolderPath += DBRelativePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return FolderPath + Constants.InvalidFileNameChars.Replace(ResourceID, "") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The program's scratch folder, Temp under the data folder, without a trailing separator.
        /// </summary>
        public static string GetAppTempFolderPath()
        {
            string FolderPath = GetAppDataFolderPath() + "Temp";
            Directory.CreateDirectory(FolderPath);
            return FolderPath;
        }

        /// <summary>
        /// Deletes what the folder holds and keeps the folder; a missing folder is left alone.
        /// </summary>
        public static void CleanDirectory(string FolderPath)
        {
            DirectoryInfo Folder = new DirectoryInfo(FolderPath);
            if (!Folder.Exists)
                return;
            foreach (FileInfo File in Folder.GetFiles())
                File.Delete();
            foreach (DirectoryInfo SubFolder in Folder.GetDirectories())
                SubFolder.Delete(true);
        }

        /// <summary>
        /// The code's own module-settings file is encrypted, and its decoder is not part of this
        /// source: this always throws, and the caller keeps its default settings.
        /// </summary>
        public static string DecryptFileContents(string FilePath)
        {
            throw new NotSupportedException($"{FilePath} is encrypted; its decoder is not part of this source");
        }

        /// <summary>
        /// Loads an assembly that a provider needs from beside it, once.
        /// </summary>
        public static void LoadDependentAssemblies(string AssemblyPath)
        {
            string Name = Path.GetFileNameWithoutExtension(AssemblyPath);
            if (AppDomain.CurrentDomain.GetAssemblies().Any(x => x.GetName().Name == Name))
                return;
            if (File.Exists(AssemblyPath))
                AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.GetFullPath(AssemblyPath));
        }

        #endregion

        #region Names

        /// <summary>
        /// The type name of a resource class from its full name: "PrinoVex.Web.DataProvider.Model.
        /// Master.User" gives "User".
        /// </summary>
        public static string GetResourName(string ResourceTypeFullName)
        {
            string Name = ResourceTypeFullName.Split('.', '+').Last();
            int GenericMark = Name.IndexOf('`');
            return GenericMark < 0 ? Name : Name.Substring(0, GenericMark);
        }

        /// <summary>
        /// The ResourceName of a resource class: its type name ("User"), or its plural for the
        /// child resources ("TeamChannel" gives TeamChannels); a job class gives its resource's
        /// ("UserJob" gives User), whose database holds it.
        /// </summary>
        public static ResourceName GetResourNameEnum(string ResourceTypeFullName)
        {
            string Name = GetResourName(ResourceTypeFullName);
            if (Name.EndsWith("Job"))
                Name = Name.Substring(0, Name.Length - 3);
            if (Enum.TryParse(Name, false, out ResourceName Value) || Enum.TryParse(Name + "s", false, out Value))
                return Value;
            throw new ArgumentException($"No resource name for {ResourceTypeFullName}");
        }

        /// <summary>
        /// "Name (2)" for a counter of 2: the name a duplicate file or folder gets, keeping a
        /// file's extension at the end ("a.txt" gives "a (2).txt").
        /// </summary>
        public static string PrepareFileFolderNameWithCounter(string Name, int Counter)
        {
            string Extension = Path.GetExtension(Name ?? "");
            if (string.IsNullOrEmpty(Extension) || Extension.Length == Name.Length || Extension.Contains(' '))
                return $"{Name} ({Counter})";
            return $"{Name.Substring(0, Name.Length - Extension.Length)} ({Counter}){Extension}";
        }

        /// <summary>
        /// Cuts a folder name to MaxLength characters (no limit when it is 0 or less); trailing
        /// spaces and dots, which no file system keeps, are dropped.
        /// </summary>
        public static string TrimFolderName(string FolderName, int MaxLength)
        {
            if (string.IsNullOrEmpty(FolderName))
                return FolderName;
            if (MaxLength > 0 && FolderName.Length > MaxLength)
                FolderName = FolderName.Substring(0, MaxLength);
            return FolderName.TrimEnd(' ', '.');
        }

        /// <summary>
        /// Cuts a file name to MaxLength characters (no limit when it is 0 or less), keeping its
        /// extension.
        /// </summary>
        public static string TrimFileName(string FileName, int MaxLength)
        {
            if (string.IsNullOrEmpty(FileName) || MaxLength <= 0 || FileName.Length <= MaxLength)
                return FileName;
            string Extension = Path.GetExtension(FileName);
            if (Extension.Length >= MaxLength)
                return FileName.Substring(0, MaxLength);
            return FileName.Substring(0, MaxLength - Extension.Length) + Extension;
        }

        /// <summary>
        /// The extension a file of this MIME type takes, or "" when the name has one already or the
        /// type is unknown.
        /// </summary>
        public static string GetFileExtension(string MimeType, string FileName)
        {
            if (!string.IsNullOrEmpty(Path.GetExtension(FileName ?? "")) || string.IsNullOrEmpty(MimeType))
                return "";
            return MimeTypes.TryGetExtension(MimeType, out string Extension) ? Extension : "";
        }

        public static string GetDomainNameFromEmailAdress(string EmailAddress)
        {
            if (string.IsNullOrEmpty(EmailAddress) || !EmailAddress.Contains('@'))
                return null;
            return EmailAddress.Substring(EmailAddress.LastIndexOf('@') + 1);
        }

        public static bool ValidateEmailAddress(string EmailAddress)
        {
            return !string.IsNullOrWhiteSpace(EmailAddress) && MailboxAddress.TryParse(EmailAddress, out MailboxAddress Address)
                && Address.Address == EmailAddress.Trim() && Address.Address.IndexOf('@') > 0 && !Address.Address.EndsWith("@");
        }

        /// <summary>
        /// "Key==Value;Key2==Value2" as pairs; a part without "==" is skipped.
        /// </summary>
        public static List<KeyValuePair<string, string>> DecodeFilterString(string FilterQuery)
        {
            List<KeyValuePair<string, string>> Filters = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(FilterQuery))
                return Filters;
            foreach (string Part in FilterQuery.Split(';'))
            {
                int Separator = Part.IndexOf("==", StringComparison.Ordinal);
                if (Separator <= 0)
                    continue;
                Filters.Add(new KeyValuePair<string, string>(Part.Substring(0, Separator).Trim(), Part.Substring(Separator + 2)));
            }
            return Filters;
        }

        #endregion

        #region Items

        /// <summary>
        /// Adds the errors met with an item to its warnings.
        /// </summary>
        public static void AddWarningErrortoItem(ProviderItem Item, List<Error> Errors)
        {
            if (Item == null || Errors == null || Errors.Count == 0)
                return;
            if (Item.WarningErrors == null)
                Item.WarningErrors = new List<Error>();
            Item.WarningErrors.AddRange(Errors);
        }

        /// <summary>
        /// Bytes Start to End of the data (End inclusive, cut at the end of the data and to at
        /// most ChunkSize bytes); End is set to the last byte taken.
        /// </summary>
        public static byte[] GetByteChunk(ref int Start, ref int End, byte[] Data, int ChunkSize)
        {
            int Last = Math.Min(End, Data.Length - 1);
            if (ChunkSize > 0)
                Last = Math.Min(Last, Start + ChunkSize - 1);
            if (Start < 0 || Last < Start)
                return new byte[0];
            byte[] Chunk = new byte[Last - Start + 1];
            Array.Copy(Data, Start, Chunk, 0, Chunk.Length);
            End = Last;
            return Chunk;
        }

        /// <summary>
        /// The MIME text of a raw message as Gmail gives it (base64url).
        /// </summary>
        public static string GetMimeFromEmailRaw(string Raw)
        {
            return Encoding.UTF8.GetString(GetMimeBytesFromEmailRaw(Raw));
        }

        /// <summary>
        /// The MIME bytes of a raw message as Gmail gives it (base64url).
        /// </summary>
        public static byte[] GetMimeBytesFromEmailRaw(string Raw)
        {
            string Base64 = Raw.Replace('-', '+').Replace('_', '/');
            Base64 = Base64.PadRight(4 * ((Base64.Length + 3) / 4), '=');
            return Convert.FromBase64String(Base64);
        }

        private static HeaderList ReadHeaders(string MimeContent)
        {
            using (MemoryStream Stream = new MemoryStream(Encoding.UTF8.GetBytes(MimeContent)))
            {
                return HeaderList.Load(Stream);
            }
        }

        /// <summary>
        /// The decoded Subject header of a MIME message; null when it has none.
        /// </summary>
        public static string GetEmailSubject(string MimeContent)
        {
            return ReadHeaders(MimeContent)[HeaderId.Subject];
        }

        /// <summary>
        /// The Date header of a MIME message; throws when it is missing or not a date.
        /// </summary>
        public static DateTime GetCreationDateFromMimeContent(string MimeContent)
        {
            string Date = ReadHeaders(MimeContent)[HeaderId.Date];
            if (Date == null || !DateUtils.TryParse(Date, out DateTimeOffset Value))
                throw new FormatException("The message has no readable Date header");
            return Value.LocalDateTime;
        }

        #endregion

        #region Time

        /// <summary>
        /// The last second of the day: 23:59:59.
        /// </summary>
        public static DateTime GetDateWithDayEndTime(DateTime Date)
        {
            return Date.Date.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// The Windows name of an IANA (Olson) time zone; a name that is already a Windows name, or
        /// that is unknown, comes back as it is.
        /// </summary>
        public static string OslonTimeZoneToSystemTimeZoneName(string OlsonTimeZone)
        {
            if (!string.IsNullOrEmpty(OlsonTimeZone) && TZConvert.TryIanaToWindows(OlsonTimeZone, out string WindowsName))
                return WindowsName;
            return OlsonTimeZone;
        }

        /// <summary>
        /// The IANA (Olson) name of a Windows time zone; a name that is already an IANA name, or
        /// that is unknown, comes back as it is.
        /// </summary>
        public static string SystemTimeZoneToOslonTimeZoneName(string SystemTimeZone)
        {
            if (!string.IsNullOrEmpty(SystemTimeZone) && TZConvert.TryWindowsToIana(SystemTimeZone, out string IanaName))
                return IanaName;
            return SystemTimeZone;
        }

        /// <summary>
        /// A time zone id that TimeZoneInfo.FindSystemTimeZoneById finds on this machine, from a
        /// Windows or IANA id.
        /// </summary>
        public static string SystemTimeZoneToOslonTimeZoneNameUsingTimeZoneID(string TimeZoneID)
        {
            if (string.IsNullOrEmpty(TimeZoneID))
                return TimeZoneID;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return OslonTimeZoneToSystemTimeZoneName(TimeZoneID);
            return SystemTimeZoneToOslonTimeZoneName(TimeZoneID);
        }

        #endregion

        #region Machine

        public static OSPlatform GetCurrentOsPlatform()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return OSPlatform.Windows;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return OSPlatform.OSX;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD)) return OSPlatform.FreeBSD;
            return OSPlatform.Linux;
        }

        /// <summary>
        /// Ends every process of this name (without ".exe"); one that has already ended is
        /// skipped. No name names no process (on Linux, GetProcessesByName("") lists them all).
        /// </summary>
        public static void KillProcess(string ProcessName)
        {
            if (string.IsNullOrEmpty(ProcessName))
                return;
            foreach (Process Process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProcessName)))
            {
                try
                {
                    Process.Kill(true);
                }
                catch (InvalidOperationException)
                {
                }
                finally
                {
                    Process.Dispose();
                }
            }
        }

        /// <summary>
        /// Whether this machine has a network connection that is up, other than loopback.
        /// </summary>
        public static bool InternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable()
                && NetworkInterface.GetAllNetworkInterfaces().Any(x => x.OperationalStatus == OperationalStatus.Up
                    && x.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        #endregion

        #region Encryption

        private static Aes CreateAes(string Key)
        {
            Aes Aes = Aes.Create();
            Aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Key ?? ""));
            return Aes;
        }

        /// <summary>
        /// AES-256 (key: SHA-256 of the given key) with a random IV written before the cipher text;
        /// base64.
        /// </summary>
        public static string AES_Encrypt(string PlainText, string Key)
        {
            if (PlainText == null)
                return null;
            using (Aes Aes = CreateAes(Key))
            {
                Aes.GenerateIV();
                byte[] Cipher = Aes.EncryptCbc(Encoding.UTF8.GetBytes(PlainText), Aes.IV);
                return Convert.ToBase64String(Aes.IV.Concat(Cipher).ToArray());
            }
        }

        /// <summary>
        /// The text AES_Encrypt encrypted with the same key; null when the text is not such a
        /// cipher text or the key is another.
        /// </summary>
        public static string AES_Decrypt(string CipherText, string Key)
        {
            if (string.IsNullOrEmpty(CipherText))
                return null;
            try
            {
                byte[] Data = Convert.FromBase64String(CipherText);
                if (Data.Length < 32)
                    return null;
                using (Aes Aes = CreateAes(Key))
                {
                    byte[] Plain = Aes.DecryptCbc(Data.AsSpan(16).ToArray(), Data.AsSpan(0, 16).ToArray());
                    return Encoding.UTF8.GetString(Plain);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
