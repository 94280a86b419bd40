using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Groups the handler creates on the destination for the members it writes.
    /// </summary>
    public enum WellKnownPredefinedGroup
    {
        TeamMemberGroup
    }

    /// <summary>
    /// Kinds of source master list; aliases apply to a user list only.
    /// </summary>
    public enum WellKnownSourceMaster
    {
        USER_LIST
    }

    /// <summary>
    /// The item kinds ItemPostProcessing tells apart.
    /// </summary>
    public enum ProviderItemType
    {
        Channel,
        ChannelMessage
    }

    /// <summary>
    /// Why an item was written another way than to its own workload (noted on its record).
    /// </summary>
    public enum WriteFailReason
    {
        NoPermissions
    }

    /// <summary>
    /// A source master setting of a workload: a master list whose alias the handler sets on the
    /// destination address of each member it writes.
    /// </summary>
    public class SourceMasterSetting : ISourceMaster
    {
        public string MasterType { get; set; }
        public bool AliasEnabled { get; set; }
        public string AliasName { get; set; }
    }

    /// <summary>
    /// Shape serialized into a site list resource's source and destination metadata.
    /// </summary>
    internal class SiteData
    {
        public string RootId { get; set; }
        public string DriveId { get; set; }
        public object Columns { get; set; }
    }

    /// <summary>
    /// A message read again to take its body.
    /// </summary>
    public class LookupData
    {
        public string MessageID { get; set; }
        public string Body { get; set; }
    }

    public class LookupState
    {
        public LookupData LookupData { get; set; }
    }

    /// <summary>
    /// An entry held in a lock dictionary; removing the key releases it.
    /// </summary>
    public class LockDetails
    {
        public ConcurrentDictionary<string, byte> lockDictionary;
        public string key;
    }

    public static class GenericConcurrentDictionaryOprations<TKey, TValue>
    {
        public static bool TryRemove(ConcurrentDictionary<TKey, TValue> Dictionary, TKey Key, out TValue Value)
        {
            return Dictionary.TryRemove(Key, out Value);
        }
    }

    /// <summary>
    /// Reads the text of one file, or null for a file it cannot read as text.
    /// </summary>
    public interface IDocumentReader
    {
        string ReadText(string FilePath);
    }

    /// <summary>
    /// Reads files whose content is text (plain, CSV, JSON, XML, Markdown) as they are, and HTML
    /// without its tags.
    /// </summary>
    public class TextDocumentReader : IDocumentReader
    {
        private static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".xml", ".md", ".log" };

        public string ReadText(string FilePath)
        {
            string Extension = Path.GetExtension(FilePath).ToLowerInvariant();
            if (Extension == ".htm" || Extension == ".html")
            {
                return WebUtility.HtmlDecode(Regex.Replace(File.ReadAllText(FilePath), "<[^>]*>", " "));
            }
            return TextExtensions.Contains(Extension) ? File.ReadAllText(FilePath) : null;
        }
    }

    /// <summary>
    /// The processing a workload asks for besides the copy itself: the text of a message's body
    /// and, with it, of its attachments.
    /// </summary>
    public class MasterProcessingOptions
    {
        public bool TextExtraction { get; private set; }
        public bool TextExtractionWithAttachment { get; private set; }

        public MasterProcessingOptions(ModuleWorkLoadOptions ModuleWorkLoadOptions)
        {
            TextExtraction = ModuleWorkLoadOptions?.TextExtraction ?? false;
            TextExtractionWithAttachment = ModuleWorkLoadOptions?.TextExtractionWithAttachment ?? false;
        }

        public bool HasMasterProcessingOptions()
        {
            return TextExtraction || TextExtractionWithAttachment;
        }

        /// <summary>
        /// A reader for the attachment files of one item, kept in the given folder.
        /// </summary>
        public IDocumentReader GetBodyTextExtractionDocumentReader(string AttachmentFolder)
        {
            Directory.CreateDirectory(AttachmentFolder);
            return new TextDocumentReader();
        }
    }

    /// <summary>
    /// What the text extraction of one item works with.
    /// </summary>
    public class ExecutionContextForProcessTab
    {
        public string WorkLoadFailedFilesDestination;
        public object ResourceContext;
        public IResourceServices Source;
        public IResourceServices Destination;
        public int ThreadCount;
        public object ProducerConsumer;
        public IAuthenticator SessionInformation;
        public ModuleWorkLoadOptions ResourceWorkLoadOptions;
        public bool KeepDeleted;
        public bool SpecificCombination;
    }

    public static class ServiceConfigurationSettings
    {
        public static int ThreadCount { get; } = Environment.ProcessorCount;
    }

    /// <summary>
    /// Where processing keeps its scratch files: under the application's temporary folder.
    /// </summary>
    public static class Configurations
    {
        public static class ProcessingConfigurations
        {
            public static ProcessingConfiguration Default { get; } = new ProcessingConfiguration();
        }

        public class ProcessingConfiguration
        {
            public string ScratchSpace => Path.Combine(Helper.GetAppTempFolderPath(), "Scratch");
        }
    }

    /// <summary>
    /// Builds the body of a message whose text was extracted.
    /// </summary>
    public static class ExchangeHelperMethods
    {
        /// <summary>
        /// Characters a message body field holds; a longer text is kept in a file instead.
        /// </summary>
        public const int BodyFieldLimit = 28 * 1024;

        public static bool IsBodyHavingDataExceedingFieldLimit(string Body)
        {
            return Body != null && Body.Length > BodyFieldLimit;
        }

        /// <summary>
        /// The attachments' text follows the body, apart from it.
        /// </summary>
        public static string ConvertAttachmentTextToEmailBody(string AttachmentText, string Body)
        {
            if (string.IsNullOrEmpty(AttachmentText)) return Body;
            return (Body ?? string.Empty) + Environment.NewLine + "----- Attachments -----" + Environment.NewLine + AttachmentText;
        }

        /// <summary>
        /// An HTML body that names the message, its date and subject, then holds the text; with a
        /// save location, the text goes to that file and the body names the file instead.
        /// </summary>
        public static string GenerateHTMLContentFromMetaData(string MessageID, DateTime Created, string Subject, ref string Text, string SaveLocation)
        {
            var Html = new StringBuilder();
            Html.Append("<html><body>");
            Html.Append("<p>Message: ").Append(WebUtility.HtmlEncode(MessageID)).Append("</p>");
            Html.Append("<p>Created: ").Append(Created.ToString("u")).Append("</p>");
            Html.Append("<p>Subject: ").Append(WebUtility.HtmlEncode(Subject)).Append("</p>");
            if (!string.IsNullOrEmpty(SaveLocation))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SaveLocation));
                File.WriteAllText(SaveLocation, Text ?? string.Empty);
                Html.Append("<p>Text kept in: ").Append(WebUtility.HtmlEncode(SaveLocation)).Append("</p>");
            }
            else
            {
                Html.Append("<pre>").Append(WebUtility.HtmlEncode(Text)).Append("</pre>");
            }
            Html.Append("</body></html>");
            return Html.ToString();
        }
    }

    /// <summary>
    /// Where a destination keeps what belongs under one of its paths, and whether it is to be
    /// opened for reading.
    /// </summary>
    public class FunctionDestinationMapping
    {
        public string DestinationPath { get; set; }
        public string ResourceType { get; set; }
        public string DestinationProcessedItemSubPath { get; set; }
        public bool GrantReadPermission { get; set; }
    }

    /// <summary>
    /// Path mappings and permissions of a resource service. No resource service of this tree maps
    /// its destination paths to sub paths or keeps permissions on them, so a mapping has no sub
    /// path and a permission cannot be added.
    /// </summary>
    public static class ResourceServicesExtensions
    {
        extension(IResourceServices Services)
        {
            public string ResourceType => Services.GetType().Name;

            public FunctionDestinationMapping GetFunctionDestinationMapping(string DestinationPath, string ResourceType)
            {
                return new FunctionDestinationMapping() { DestinationPath = DestinationPath, ResourceType = ResourceType };
            }

            public Error AddPermissions(FunctionDestinationMapping Mapping)
            {
                return new Error(ErrorCode.GenericFailure, $"{Services.ResourceType} keeps no permissions on {Mapping?.DestinationPath}");
            }
        }
    }
}
