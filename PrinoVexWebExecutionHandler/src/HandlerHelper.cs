/*
 * Static helpers for a handler that moves items from a source provider to a destination provider.
 * They pick per-workload options and summaries, resolve destination names and parent folders, map
 * modes, and choose the item converter and module settings for a provider pair. The five
 * per-workload lookups (two options, two summaries, and GetWorkLoadType) each handle the same
 * fifteen WorkLoadType members, and GetWorkLoadType turns a workload name into one of them. The
 * class declares no fields; state changes only through the arguments, the Settings objects whose
 * LicenseRequired flag the converter lookup writes, and the context object
 * SetProviderResourceContext fills. Inside this class only the two parent-folder lookups call each
 * other, the ID lookup falling back to the recursive path walk.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.ProviderFacade;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Declares no fields, so every method's result depends only on its arguments and on the
    /// Settings members read by the converter lookup.
    /// </summary>
    public class HandlerHelper
    {
        /// <summary>
        /// Returns the module's options for the given workload type, or null for a type with no
        /// case here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModuleWorkLoadOptions GetModuleWorkLoadOptions(WorkLoadType WorkLoadType, ModuleSettings ModuleSettings)
        {
            // ModuleSettings is dereferenced only inside a matching case, so an unlisted type
            // returns null even when ModuleSettings itself is null, while a listed type with a
            // null ModuleSettings throws. For example, WorkLoadType.Task returns
            // ModuleSettings.Task, and callers must handle null for any value outside the fifteen
            // handled here.
            switch (WorkLoadType)
            {
                case WorkLoadType.Contact:
                    {
                        return ModuleSettings.Contact;
                    }
                case WorkLoadType.Calendar:
                    {
                        return ModuleSettings.Calendar;
                    }
                case WorkLoadType.Document:
                    {
                        return ModuleSettings.Document;
                    }
                case WorkLoadType.Email:
                    {
                        return ModuleSettings.Email;
                    }
                case WorkLoadType.Category:
                    {
                        return ModuleSettings.Category;
                    }
                case WorkLoadType.Task:
                    {
                        return ModuleSettings.Task;
                    }
                case WorkLoadType.GroupMember:
                    {
                        return ModuleSettings.GroupMember;
                    }
                case WorkLoadType.TeamMember:
                    {
                        return ModuleSettings.TeamMember;
                    }
                case WorkLoadType.TeamChannel:
                    {
                        return ModuleSettings.TeamChannel;
                    }
                case WorkLoadType.TeamChannelMessage:
                    {
                        return ModuleSettings.TeamChannelMessage;
                    }
                case WorkLoadType.TeamChannelFile:
                    {
                        return ModuleSettings.TeamChannelFile;
                    }
                case WorkLoadType.SiteDocumentLibrary:
                    {
                        return ModuleSettings.SiteDocumentLibrary;
                    }
                case WorkLoadType.SiteDocumentLibraryFile:
                    {
                        return ModuleSettings.SiteDocumentLibraryFile;
                    }
                case WorkLoadType.SiteGenericList:
                    {
                        return ModuleSettings.SiteGenericList;
                    }
                case WorkLoadType.SiteGenericListItem:
                    {
                        return ModuleSettings.SiteGenericListItem;
                    }
            }
            // Reached only for a WorkLoadType value without a case above. The caller gets null
            // rather than an exception and must check for it before reading options.
            return null;
        }

        /// <summary>
        /// Same mapping as the module options but read from the project's own settings; unknown
        /// types give null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WorkLoadOption GetProjectModuleWorkLoadOptions(WorkLoadType WorkLoadType, PrinoVex.Web.DataProvider.Model.Master.Project Project)
        {
            // Unlike the module lookup, this reads Project.WorkLoadOptions and returns a
            // WorkLoadOption rather than a ModuleWorkLoadOptions. Project and its WorkLoadOptions
            // are dereferenced only in a matching case. For example, WorkLoadType.Calendar returns
            // Project.WorkLoadOptions.Calendar.
            switch (WorkLoadType)
            {
                case WorkLoadType.Contact:
                    {
                        return Project.WorkLoadOptions.Contact;
                    }
                case WorkLoadType.Calendar:
                    {
                        return Project.WorkLoadOptions.Calendar;
                    }
                case WorkLoadType.Document:
                    {
                        return Project.WorkLoadOptions.Document;
                    }
                case WorkLoadType.Email:
                    {
                        return Project.WorkLoadOptions.Email;
                    }
                case WorkLoadType.Category:
                    {
                        return Project.WorkLoadOptions.Category;
                    }
                case WorkLoadType.Task:
                    {
                        return Project.WorkLoadOptions.Task;
                    }
                case WorkLoadType.GroupMember:
                    {
                        return Project.WorkLoadOptions.GroupMember;
                    }
                case WorkLoadType.TeamMember:
                    {
                        return Project.WorkLoadOptions.TeamMember;
                    }
                case WorkLoadType.TeamChannel:
                    {
                        return Project.WorkLoadOptions.TeamChannel;
                    }
                case WorkLoadType.TeamChannelMessage:
                    {
                        return Project.WorkLoadOptions.TeamChannelMessage;
                    }
                case WorkLoadType.TeamChannelFile:
                    {
                        return Project.WorkLoadOptions.TeamChannelFile;
                    }
                case WorkLoadType.SiteDocumentLibrary:
                    {
                        return Project.WorkLoadOptions.SiteDocumentLibrary;
                    }
                case WorkLoadType.SiteDocumentLibraryFile:
                    {
                        return Project.WorkLoadOptions.SiteDocumentLibraryFile;
                    }
                case WorkLoadType.SiteGenericList:
                    {
                        return Project.WorkLoadOptions.SiteGenericList;
                    }
                case WorkLoadType.SiteGenericListItem:
                    {
                        return Project.WorkLoadOptions.SiteGenericListItem;
                    }
            }
            // An unlisted workload type returns null here, just as the module lookup does, so both
            // results need a null check.
            return null;
        }

        /// <summary>
        /// A null destination path means the folder keeps its source path; an empty string is not
        /// null and is returned as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFolderDestinationPath(Folder Folder)
        {
            // Example: DestinationPath null and SourcePath "Inbox/Sub" gives "Inbox/Sub".
            // DestinationPath "" gives "", not the source path.
            if (Folder.DestinationPath != null) return Folder.DestinationPath;
            else return Folder.SourcePath;
        }

        /// <summary>
        /// A null destination name falls back to the source name; only null triggers the fallback.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetItemDestinationName(ProcessedItem ProcessedItem)
        {
            // Example: DestinationName null and SourceName "Report" gives "Report". A whitespace
            // or empty DestinationName is kept as it is.
            if (ProcessedItem.DestinationName != null) return ProcessedItem.DestinationName;
            else return ProcessedItem.SourceName;
        }

        /// <summary>
        /// Overload for Folder with the same rule as the ProcessedItem version: the destination
        /// name is used unless it is null, and then the source name is used. Overload resolution
        /// picks this one from the static type of the argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetItemDestinationName(Folder ProcessedItem)
        {
            if (ProcessedItem.DestinationName != null) return ProcessedItem.DestinationName;
            else return ProcessedItem.SourceName;
        }


        /// <summary>
        /// Walks up a slash separated source path until a registered folder matches, trimming one
        /// segment per call. For "Inbox/A/B" it tries "Inbox/A", then "Inbox"; when no slash
        /// remains it returns null. Each call shortens the string, so the recursion always ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Folder GetEmailDestinationParentFolder(string FolderPath, ConverterParam ConverterParam)
        {
            // Stays null unless a trimmed prefix matches a registered folder; it is returned as is
            // from each level of the recursion.
            Folder ParentFolder = null;

            // A null path or one without a slash (a top-level folder such as "Inbox") has no
            // parent to search, so both give null. A path with a trailing slash, such as "Inbox/",
            // is trimmed to "Inbox" on the first step.
            if (FolderPath != null && FolderPath.Contains("/"))
            {
                // FolderPath is reassigned before the lambda below runs. FirstOrDefault evaluates
                // the query at once, so the captured variable compares against the trimmed prefix.
                // For example, "Inbox/A/B" becomes "Inbox/A". A leading slash, as in "/Inbox",
                // leaves "", which is looked up once and then ends the walk.
                FolderPath = FolderPath.Substring(0, FolderPath.LastIndexOf('/'));
                // Matches on SourcePath only, without the workload type filter the ID lookup below
                // applies.
                ParentFolder = ConverterParam.Folders.Where(folder => folder.SourcePath == FolderPath).FirstOrDefault();
                // No folder has this exact prefix, so the search moves up one more level. The
                // recursion depth is at most the number of slashes in the original path.
                if (ParentFolder == null)
                {
                    return GetEmailDestinationParentFolder(FolderPath, ConverterParam);
                }
                // When several folders share the same SourcePath, the first one in
                // ConverterParam.Folders order wins.
                return ParentFolder;
            }
            return null;
        }

        /// <summary>
        /// Looks the parent up by source ID within the current workload type first and falls back
        /// to the path walk only when no folder with that ID is known.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Folder GetEmailDestinationParentFolder(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            // SourceFolderItem.ParentItemID is matched against SourceID with equality only.
            // Restricting the match to ConverterParam.WorkLoadType keeps a folder with the same ID
            // from another workload from being chosen. The first match in list order is used.
            Folder ParentFolder = ConverterParam.Folders.Where(lbl => lbl.SourceID == SourceFolderItem.ParentItemID && lbl.WorkLoadType == ConverterParam.WorkLoadType).FirstOrDefault();
            if (ParentFolder == null)
            {
                // Falls back to the path walk on SourceFolderItem.Path, which ignores workload
                // type. A null Path makes the whole lookup return null.
                ParentFolder = GetEmailDestinationParentFolder(SourceFolderItem.Path, ConverterParam);
            }
            return ParentFolder;
        }

        /// <summary>
        /// Translates the module's mode into a MailboxMode. Normal and Archive map one to one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MailboxMode GetMode(ModuleMode moduleMode)
        {
            // Example: ModuleMode.Archive gives MailboxMode.Archive. A caller cannot tell an
            // unlisted mode from Normal by the result alone.
            switch (moduleMode)
            {
                case ModuleMode.Normal:
                    {
                        return PrinoVex.Web.Common.MailboxMode.Normal;
                    }
                case ModuleMode.Archive:
                    {
                        return PrinoVex.Web.Common.MailboxMode.Archive;
                    }
            }
            // Modes other than Normal and Archive fall back to Normal.
            return PrinoVex.Web.Common.MailboxMode.Normal;
        }

        /// <summary>
        /// Returns the same-named Common ExportMode for the four listed values. Eml, PST, MBOX and
        /// Json map by name, so for these the result equals the input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ExportMode GetExportMode(ExportMode exportmode)
        {
            // Example: ExportMode.Json gives Json. Any value outside these four cases reaches the
            // fallback below and comes back as Eml, so the result for an unlisted value does not
            // preserve the input.
            switch (exportmode)
            {
                case ExportMode.Eml:
                    {
                        return PrinoVex.Web.Common.ExportMode.Eml;
                    }
                case ExportMode.PST:
                    {
                        return PrinoVex.Web.Common.ExportMode.PST;
                    }
                case ExportMode.MBOX:
                    {
                        return PrinoVex.Web.Common.ExportMode.MBOX;
                    }
                case ExportMode.Json:
                    {
                        return PrinoVex.Web.Common.ExportMode.Json;
                    }
            }
            // Unlisted export modes fall back to Eml.
            return PrinoVex.Web.Common.ExportMode.Eml;
        }


        /// <summary>
        /// Writes two fields of the passed context and returns nothing, so the caller's object is
        /// changed in place and any earlier ResourceName or ProcessAllFolders is overwritten. The
        /// Project argument is read only for its ProjectMode and ProjectUIMode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetProviderResourceContext<TResource>(ProviderResourceContext ProviderResourceContext, PrinoVex.Web.DataProvider.Model.Master.Project Project) where TResource : Resource
        {
            // The resource name is derived from the full type name of TResource, so it follows the
            // generic argument rather than the runtime type of any object passed in.
            ProviderResourceContext.ResourceName = PrinoVex.Web.Common.Helper.GetResourNameEnum(typeof(TResource).FullName);
            // All folders are processed only for a Copy project shown in the Advanced UI mode; any
            // other combination leaves this false.
            ProviderResourceContext.ProcessAllFolders = Project.ProjectMode == ProjectMode.Copy && Project.ProjectUIMode == ProjectUIMode.Advanced;
        }

        /// <summary>
        /// For TeamChannelMessage the summary property is the plural TeamChannelMessages. Unknown
        /// types give null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WorkLoadSummary GetResourceSummay<TResource>(WorkLoadType WorkLoadType, TResource Resource) where TResource : Resource
        {
            // Resource.Summary is read only inside a matching case, so an unlisted workload type
            // returns null without touching Resource. Example: WorkLoadType.TeamChannelFile
            // returns Resource.Summary.TeamChannelFile. Every other case uses the property with
            // the same name as the enum member.
            switch (WorkLoadType)
            {
                case WorkLoadType.Contact:
                    {
                        return Resource.Summary.Contact;
                    }
                case WorkLoadType.Calendar:
                    {
                        return Resource.Summary.Calendar;
                    }
                case WorkLoadType.Document:
                    {
                        return Resource.Summary.Document;
                    }
                case WorkLoadType.Email:
                    {
                        return Resource.Summary.Email;
                    }
                case WorkLoadType.Category:
                    {
                        return Resource.Summary.Category;
                    }
                case WorkLoadType.Task:
                    {
                        return Resource.Summary.Task;
                    }
                case WorkLoadType.GroupMember:
                    {
                        return Resource.Summary.GroupMember;
                    }
                case WorkLoadType.TeamMember:
                    {
                        return Resource.Summary.TeamMember;
                    }
                case WorkLoadType.TeamChannel:
                    {
                        return Resource.Summary.TeamChannel;
                    }
                case WorkLoadType.TeamChannelMessage:
                    {
                        return Resource.Summary.TeamChannelMessages;
                    }
                case WorkLoadType.TeamChannelFile:
                    {
                        return Resource.Summary.TeamChannelFile;
                    }
                case WorkLoadType.SiteDocumentLibrary:
                    {
                        return Resource.Summary.SiteDocumentLibrary;
                    }
                case WorkLoadType.SiteDocumentLibraryFile:
                    {
                        return Resource.Summary.SiteDocumentLibraryFile;
                    }
                case WorkLoadType.SiteGenericList:
                    {
                        return Resource.Summary.SiteGenericList;
                    }
                case WorkLoadType.SiteGenericListItem:
                    {
                        return Resource.Summary.SiteGenericListItem;
                    }
            }

            // Reached only for a workload type outside the fifteen cases. Callers must check for
            // null before updating counts.
            return null;
        }

        /// <summary>
        /// Mirrors the resource summary lookup on the job's summary, with the same plural name for
        /// channel messages and null for unknown types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WorkLoadSummary GetResourceJobSummay<TResourceJob>(WorkLoadType WorkLoadType, TResourceJob ResourceJob) where TResourceJob : ResourceJob
        {
            // Same fifteen cases as the resource version, read from ResourceJob.Summary instead of
            // Resource.Summary. Code that updates both summaries gets matching entries for a given
            // workload type.
            switch (WorkLoadType)
            {
                case WorkLoadType.Contact:
                    {
                        return ResourceJob.Summary.Contact;
                    }
                case WorkLoadType.Calendar:
                    {
                        return ResourceJob.Summary.Calendar;
                    }
                case WorkLoadType.Document:
                    {
                        return ResourceJob.Summary.Document;
                    }
                case WorkLoadType.Email:
                    {
                        return ResourceJob.Summary.Email;
                    }
                case WorkLoadType.Category:
                    {
                        return ResourceJob.Summary.Category;
                    }
                case WorkLoadType.Task:
                    {
                        return ResourceJob.Summary.Task;
                    }
                case WorkLoadType.GroupMember:
                    {
                        return ResourceJob.Summary.GroupMember;
                    }
                case WorkLoadType.TeamMember:
                    {
                        return ResourceJob.Summary.TeamMember;
                    }
                case WorkLoadType.TeamChannel:
                    {
                        return ResourceJob.Summary.TeamChannel;
                    }
                case WorkLoadType.TeamChannelMessage:
                    {
                        return ResourceJob.Summary.TeamChannelMessages;
                    }
                case WorkLoadType.TeamChannelFile:
                    {
                        return ResourceJob.Summary.TeamChannelFile;
                    }
                case WorkLoadType.SiteDocumentLibrary:
                    {
                        return ResourceJob.Summary.SiteDocumentLibrary;
                    }
                case WorkLoadType.SiteDocumentLibraryFile:
                    {
                        return ResourceJob.Summary.SiteDocumentLibraryFile;
                    }
                case WorkLoadType.SiteGenericList:
                    {
                        return ResourceJob.Summary.SiteGenericList;
                    }
                case WorkLoadType.SiteGenericListItem:
                    {
                        return ResourceJob.Summary.SiteGenericListItem;
                    }
            }

            // An unlisted workload type returns null, exactly as in the resource summary lookup.
            return null;
        }

        /// <summary>
        /// Maps a workload name to its enum value by exact, case sensitive match. Any unknown name,
        /// null included, becomes Email rather than failing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WorkLoadType GetWorkLoadType(string WorLoadName)
        {

            // Each case string equals the name of the enum member it returns, so the name produced
            // by ToString on any of these fifteen members maps back to the same member. By
            // contrast, "contact" in lower case matches no case and becomes Email.
            switch (WorLoadName)
            {
                case "Contact":
                    {
                        return WorkLoadType.Contact;
                    }
                case "Calendar":
                    {
                        return WorkLoadType.Calendar;
                    }
                case "Document":
                    {
                        return WorkLoadType.Document;
                    }
                case "Email":
                    {
                        return WorkLoadType.Email;
                    }
                case "Category":
                    {
                        return WorkLoadType.Category;
                    }
                case "Task":
                    {
                        return WorkLoadType.Task;
                    }
                case "GroupMember":
                    {
                        return WorkLoadType.GroupMember;
                    }
                case "TeamMember":
                    {
                        return WorkLoadType.TeamMember;
                    }
                case "TeamChannel":
                    {
                        return WorkLoadType.TeamChannel;
                    }
                case "TeamChannelMessage":
                    {
                        return WorkLoadType.TeamChannelMessage;
                    }
                case "TeamChannelFile":
                    {
                        return WorkLoadType.TeamChannelFile;
                    }
                case "SiteDocumentLibrary":
                    {
                        return WorkLoadType.SiteDocumentLibrary;
                    }
                case "SiteDocumentLibraryFile":
                    {
                        return WorkLoadType.SiteDocumentLibraryFile;
                    }
                case "SiteGenericList":
                    {
                        return WorkLoadType.SiteGenericList;
                    }
                case "SiteGenericListItem":
                    {
                        return WorkLoadType.SiteGenericListItem;
                    }
            }
            // Because the fallback is Email, a misspelled or null name cannot be told apart from a
            // real "Email" by the result alone.
            return WorkLoadType.Email;
        }

        /// <summary>
        /// Groups count as enabled when they are selected as a resource, or when Document or
        /// Calendar is both marked for execution and set to use group mapping. Only those two
        /// workloads are checked for group mapping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsGroupEnabled(PrinoVex.Web.DataProvider.Model.Master.Project Project)
        {
            // Checked first, so when groups are selected as a resource the workload options are
            // not read at all.
            if (Project.Resources.Groups.IsSelected) return true;
            else
            {
                // Document is tested before Calendar. Both flags must be true for the same
                // workload: Document marked for execution with group mapping off, and Calendar
                // with group mapping on but not marked, gives false.
                if (Project.WorkLoadOptions.Document.MarkedForExecution && Project.WorkLoadOptions.Document.UseGroupMapping) return true;
                else if (Project.WorkLoadOptions.Calendar.MarkedForExecution && Project.WorkLoadOptions.Calendar.UseGroupMapping) return true;
            }

            // Reached when groups are not selected and neither Document nor Calendar has both
            // flags set. Other workloads that may use group mapping do not affect the result.
            return false;
        }

        /// <summary>
        /// Copies only the project, project job, start offset and retry settings into a fresh
        /// parameter object for a nested handler; any other field of the parent is left at its
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HandlerStartParams PreapreHandlerStartParams(HandlerStartParams ParentHandlerParam)
        {
            // A new object is built, so later assignments to the child's properties do not change
            // the parent's HandlerStartParams. For example, a parent with ProjectID 7 and
            // FailedItemsRetry true gives a child with the same two values.
            return new HandlerStartParams
            {
                ProjectID = ParentHandlerParam.ProjectID,
                ProjectJobID = ParentHandlerParam.ProjectJobID,
                IgnoreStartDateOffSet = ParentHandlerParam.IgnoreStartDateOffSet,
                FailedItemsRetry = ParentHandlerParam.FailedItemsRetry
            };
        }

        /// <summary>
        /// Chooses the item converter and module settings for a source and destination provider
        /// pair and sets whether a license is required. The pairs are tested in order and the first
        /// match wins, so a later branch with the same pair as an earlier one is never reached;
        /// File System to Google Drive appears twice and only the first takes effect. Several pairs
        /// share one converter class but get different settings, for example Exchange to Msg, Mbox
        /// and Pdf all use the EML converter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetProviderConverterAndModuleSettings(ProviderType Source, ProviderType Destination, ResourceDBParam ResourceDBParam, out IProviderItemConveter ProviderItemConveter, out ModuleSettings ModuleSettings)
        {
            {
                // Both out parameters start as null so that the chain below can leave them unset
                // when no pair matches. The null check after the chain relies on that starting
                // value to tell "no match" from a match.
                ProviderItemConveter = null;
                ModuleSettings = null;
                // Each branch sets a converter instance and picks one Settings member.
                // ResourceDBParam is not read in any branch of this chain; only the
                // Microsoft_Office365 to Microsoft_Office365 case after it uses it.
                if (Source == ProviderType.Google_GSuite && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new GoogleToGoogle();
                    ModuleSettings = Settings.GoogleToGoogle;
                }
                else if (Source == ProviderType.Microsoft_Office365_Archive && Destination == ProviderType.Microsoft_Office365_Archive)
                {
                    // Same converter class as the Microsoft to Microsoft case after the chain, but
                    // with the archive-to-archive settings, and without reading ResourceDBParam.
                    ProviderItemConveter = new MicrosoftToMicrosoft();
                    ModuleSettings = Settings.MicrosoftArchiveToMicrosoftArchive;
                }
                else if (Source == ProviderType.PST && Destination == ProviderType.Microsoft_Office365)
                {
                    ProviderItemConveter = new PSTToMicrosoft();
                    ModuleSettings = Settings.PSTToMicrosoft;
                }
                else if (Source == ProviderType.PST && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new PSTToGoogle();
                    ModuleSettings = Settings.PSTToGoogle;
                }
                else if (Source == ProviderType.Google_GSuite && Destination == ProviderType.Microsoft_Office365)
                {
                    ProviderItemConveter = new GoogleToMicrosoft();
                    ModuleSettings = Settings.GoogleToMicrosoft;
                }
                else if (Source == ProviderType.Microsoft_Office365 && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new MicrosoftToGoogle();
                    ModuleSettings = Settings.MicrosoftToGoogle;
                }
                else if (Source == ProviderType.Microsoft_Exchange && Destination == ProviderType.Microsoft_Office365)
                {
                    // Exchange to Office 365 has its own converter and settings, while Exchange as
                    // a source for PST, MSG, MBOX, PDF, FileSystem and Elasticsearch is handled by
                    // later branches.
                    ProviderItemConveter = new ExchangeToO365();
                    ModuleSettings = Settings.ExchageToO365;
                }
                else if (Source == ProviderType.Google_GVault && (Destination == ProviderType.PST || Destination == ProviderType.MBOX))
                {
                    // One branch covers two destinations: Google_GVault to PST and Google_GVault
                    // to MBOX both get this converter and the same GoogleVaultToPSTMBox settings.
                    ProviderItemConveter = new GoogleVaultConverter(); //GoogleVaultConverter
                    ModuleSettings = Settings.GoogleVaultToPSTMBox;
                }
                else if (Source == ProviderType.Google_GSuite && Destination == ProviderType.PST)
                {
                    ProviderItemConveter = new GoogleToPST();
                    ModuleSettings = Settings.GoogleToPST;
                }
                else if (Source == ProviderType.Microsoft_Office365 && Destination == ProviderType.PST)
                {
                    ProviderItemConveter = new MicrosoftToPST();
                    ModuleSettings = Settings.MicrosoftToPST;
                }
                else if (Source == ProviderType.Google_GVault && Destination == ProviderType.Microsoft_Office365)
                {
                    // Google_GVault to Microsoft_Office365 and to Microsoft_Office365_Archive
                    // share the GoogleVaultToO365 converter and differ only in the settings
                    // chosen.
                    ProviderItemConveter = new GoogleVaultToO365();
                    ModuleSettings = Settings.GoogleVaultToOffice365;
                }
                else if (Source == ProviderType.Google_GVault && Destination == ProviderType.Microsoft_Office365_Archive)
                {
                    ProviderItemConveter = new GoogleVaultToO365();
                    ModuleSettings = Settings.GoogleVaultToOffice365Archive;
                }
                else if (Source == ProviderType.Microsoft_Office365 && Destination == ProviderType.FileSystem)
                {
                    // MicrosoftToFileSystem is also used for Exchange and for Office 365 Archive
                    // as sources, with ExchangeToEML and MicrosoftArchiveToEML settings
                    // respectively.
                    ProviderItemConveter = new MicrosoftToFileSystem();
                    ModuleSettings = Settings.MicrosoftToFileSystem;
                }

                else if (Source == ProviderType.Google_GSuite && Destination == ProviderType.FileSystem)
                {
                    ProviderItemConveter = new GoogleToFileSystem();
                    ModuleSettings = Settings.GoogleToFileSystem;
                }
                else if (Source == ProviderType.IBM_LotusNotes && Destination == ProviderType.Microsoft_Office365)
                {
                    // LotusNotesToMicrosoft serves both Microsoft_Office365 and
                    // Microsoft_Office365_Archive destinations. Only the settings member differs
                    // between the two branches.
                    ProviderItemConveter = new LotusNotesToMicrosoft();
                    ModuleSettings = Settings.LotusNotesToMicrosoft;
                }
                else if (Source == ProviderType.IBM_LotusNotes && Destination == ProviderType.Microsoft_Office365_Archive)
                {
                    ProviderItemConveter = new LotusNotesToMicrosoft();
                    ModuleSettings = Settings.LotusNotesToMicrosoftArchive;
                }
                else if (Source == ProviderType.IBM_LotusNotes && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new LotusNotesToGoogle();
                    ModuleSettings = Settings.LotusNotesToGoogle;
                }
                else if (Source == ProviderType.IMAP && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new ImapToGoogle();
                    ModuleSettings = Settings.ImapToGoogle;
                }
                else if (Source == ProviderType.IMAP && Destination == ProviderType.Microsoft_Office365)
                {
                    ProviderItemConveter = new ImapToOffice365();
                    ModuleSettings = Settings.ImapToOffice365;
                }
                else if (Source == ProviderType.IMAP && Destination == ProviderType.IMAP)
                {
                    ProviderItemConveter = new ImapToImap();
                    ModuleSettings = Settings.ImapToImap;
                }
                else if ((Source == ProviderType.Microsoft_Office365 || Source == ProviderType.Microsoft_Exchange) && Destination == ProviderType.Elasticsearch)
                {
                    // Either Microsoft_Office365 or Microsoft_Exchange as source with
                    // Elasticsearch as destination gets this one converter and settings pair.
                    // License handling for it is set after the chain.
                    ProviderItemConveter = new MicrosoftToElasticSearch();
                    ModuleSettings = Settings.MicrosoftToElasticSearch;
                }
                else if (Source == ProviderType.Microsoft_Exchange && Destination == ProviderType.FileSystem)
                {
                    // Exchange to FileSystem reuses the Office 365 file system converter but takes
                    // the ExchangeToEML settings rather than MicrosoftToFileSystem.
                    ProviderItemConveter = new MicrosoftToFileSystem();
                    ModuleSettings = Settings.ExchangeToEML;
                }
                else if (Source == ProviderType.Microsoft_Exchange && Destination == ProviderType.MSG)
                {
                    // MicrosoftToEML is the converter for Exchange, Office 365 and Office 365
                    // Archive sources when the destination is MSG, MBOX or PDF. Each of those
                    // pairs selects its own settings member.
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.ExchangeToMSG;
                }
                else if (Source == ProviderType.Microsoft_Exchange && Destination == ProviderType.MBOX)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.ExchangeToMBOX;
                }
                else if (Source == ProviderType.Google_GSuite && Destination == ProviderType.Elasticsearch)
                {
                    ProviderItemConveter = new GoogleToElasticSearch();
                    ModuleSettings = Settings.GoogleToElasticSearch;
                }
                else if (Source == ProviderType.IMAP && Destination == ProviderType.Elasticsearch)
                {
                    ProviderItemConveter = new IMAPToElasticSearch();
                    ModuleSettings = Settings.ImapToElasticSearch;
                }
                else if (Source == ProviderType.IBM_LotusNotes && Destination == ProviderType.Elasticsearch)
                {
                    ProviderItemConveter = new LotusNotesToElasticSearch();
                    ModuleSettings = Settings.LotusNotesToElasticSearch;
                }
                else if (Source == ProviderType.Microsoft_Office365 && Destination == ProviderType.MSG)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.MicrosoftToMSG;
                }
                else if (Source == ProviderType.Microsoft_Exchange && Destination == ProviderType.PST)
                {
                    ProviderItemConveter = new ExchangeToPST();
                    ModuleSettings = Settings.ExchangeToPST;
                }
                else if (Source == ProviderType.Google_GSuite && Destination == ProviderType.MSG)
                {
                    // GoogleToEML likewise serves Google_GSuite to MSG, MBOX and PDF, with one
                    // settings member per destination.
                    ProviderItemConveter = new GoogleToEML();
                    ModuleSettings = Settings.GoogleToMSG;
                }
                else if (Source == ProviderType.Google_GSuite && Destination == ProviderType.MBOX)
                {
                    ProviderItemConveter = new GoogleToEML();
                    ModuleSettings = Settings.GoogleToMbox;
                }
                else if (Source == ProviderType.Microsoft_Office365 && Destination == ProviderType.MBOX)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.MicrosoftToMBOX;
                }

                else if (Source == ProviderType.Microsoft_Exchange && Destination == ProviderType.PDF)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.ExchangeToPDF;
                }
                else if (Source == ProviderType.Microsoft_Office365_Archive && Destination == ProviderType.PST)
                {
                    ProviderItemConveter = new MicrosoftToPST();
                    ModuleSettings = Settings.MicrosoftArchiveToPST;
                }
                else if (Source == ProviderType.PST && Destination == ProviderType.Microsoft_Office365_Archive)
                {
                    ProviderItemConveter = new PSTToMicrosoft();
                    ModuleSettings = Settings.PSTToMicrosoftArchive;
                }
                else if (Source == ProviderType.FileSystem && Destination == ProviderType.Google_GSuite)
                {
                    // FilesystemToGoolge is shared by the FileSystem, MBOX and MSG sources going
                    // to Google_GSuite. The settings member is what distinguishes them.
                    ProviderItemConveter = new FilesystemToGoolge();
                    ModuleSettings = Settings.FileSystemToGoogle;
                }
                else if (Source == ProviderType.Elasticsearch && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new ElasticSerachToGoogle();
                    ModuleSettings = Settings.ElasticSearchToGoogle;
                }
                else if (Source == ProviderType.Microsoft_Office365_Archive && Destination == ProviderType.FileSystem)
                {
                    ProviderItemConveter = new MicrosoftToFileSystem();
                    ModuleSettings = Settings.MicrosoftArchiveToEML;
                }
                else if (Source == ProviderType.Microsoft_Office365_Archive && Destination == ProviderType.MSG)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.MicrosoftArchiveToMSG;
                }
                else if (Source == ProviderType.Microsoft_Office365_Archive && Destination == ProviderType.MBOX)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.MicrosoftArchiveToMBOX;
                }

                else if (Source == ProviderType.MBOX && Destination == ProviderType.Google_GSuite)
                {
                    // MBOX to Google_GSuite uses the file system converter, while MBOX to
                    // Microsoft destinations uses MBOXToMicrosoft further down.
                    ProviderItemConveter = new FilesystemToGoolge();
                    ModuleSettings = Settings.MBOXToGoogle;
                }
                else if (Source == ProviderType.MSG && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new FilesystemToGoolge();
                    ModuleSettings = Settings.MSGToGoogle;
                }
                else if (Source == ProviderType.MSG && Destination == ProviderType.Microsoft_Office365)
                {
                    // FilesystemToMicrosoft is used for MSG and FileSystem sources to Office 365,
                    // to Office 365 Archive and to Exchange. Each pair has its own settings
                    // member.
                    ProviderItemConveter = new FilesystemToMicrosoft();
                    ModuleSettings = Settings.MSGToMicrosoft;
                }
                else if (Source == ProviderType.MBOX && Destination == ProviderType.Microsoft_Office365)
                {
                    // MBOXToMicrosoft covers MBOX to Microsoft_Office365, to
                    // Microsoft_Office365_Archive and to Microsoft_Exchange.
                    ProviderItemConveter = new MBOXToMicrosoft();
                    ModuleSettings = Settings.MBOXToMicrosoft;
                }
                else if (Source == ProviderType.FileSystem && Destination == ProviderType.Microsoft_Office365)
                {
                    ProviderItemConveter = new FilesystemToMicrosoft();
                    ModuleSettings = Settings.FileSystemToMicrosoft;
                }

                else if (Source == ProviderType.MSG && Destination == ProviderType.Microsoft_Office365_Archive)
                {
                    ProviderItemConveter = new FilesystemToMicrosoft();
                    ModuleSettings = Settings.MSGToMicrosoftArchive;
                }
                else if (Source == ProviderType.MBOX && Destination == ProviderType.Microsoft_Office365_Archive)
                {
                    ProviderItemConveter = new MBOXToMicrosoft();
                    ModuleSettings = Settings.MBOXToMicrosoftArchive;
                }

                else if (Source == ProviderType.FileSystem && Destination == ProviderType.Microsoft_Office365_Archive)
                {
                    ProviderItemConveter = new FilesystemToMicrosoft();
                    ModuleSettings = Settings.EMLToMicrosoftArchive;
                }
                else if (Source == ProviderType.PST && Destination == ProviderType.Microsoft_Exchange)
                {
                    // PST to Microsoft_Exchange has its own converter, distinct from the
                    // PSTToMicrosoft converter used for the Office 365 and Office 365 Archive
                    // destinations.
                    ProviderItemConveter = new PSTToExchange();
                    ModuleSettings = Settings.PSTToExchange;
                }
                else if (Source == ProviderType.Google_GSuite && Destination == ProviderType.PDF)
                {
                    ProviderItemConveter = new GoogleToEML();
                    ModuleSettings = Settings.GoogleToPDF;
                }
                else if (Source == ProviderType.FileSystem && Destination == ProviderType.Google_GSuite)
                {
                    ProviderItemConveter = new FilesystemToGoolge();
                    ModuleSettings = Settings.FileSystemToGoogle;
                }
                else if (Source == ProviderType.Microsoft_Office365 && Destination == ProviderType.PDF)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.MicrosoftToPDF;
                }
                else if (Source == ProviderType.MBOX && Destination == ProviderType.Microsoft_Exchange)
                {
                    ProviderItemConveter = new MBOXToMicrosoft();
                    ModuleSettings = Settings.MBOXToExchange;
                }
                else if (Source == ProviderType.Microsoft_Office365_Archive && Destination == ProviderType.PDF)
                {
                    ProviderItemConveter = new MicrosoftToEML();
                    ModuleSettings = Settings.MicrosoftArchiveToPDF;
                }
                else if (Source == ProviderType.FileSystem && Destination == ProviderType.Microsoft_Exchange)
                {
                    ProviderItemConveter = new FilesystemToMicrosoft();
                    ModuleSettings = Settings.FileSystemToExchange;
                }
                else if (Source == ProviderType.MSG && Destination == ProviderType.Microsoft_Exchange)
                {
                    ProviderItemConveter = new FilesystemToMicrosoft();
                    ModuleSettings = Settings.MSGToExchange;
                }
                // Runs after the whole pair chain, so Microsoft to Microsoft is only reached when
                // no earlier branch matched. Its settings depend on the resource name, not the
                // provider pair alone, so it cannot sit in the chain with the others. The
                // LicenseRequired flag is written onto the shared Settings object each time, so
                // the last call decides its value for every later reader of that same object.
                if (ModuleSettings == null && Source == ProviderType.Microsoft_Office365 && Destination == ProviderType.Microsoft_Office365)
                {
                    ProviderItemConveter = new MicrosoftToMicrosoft();
                    // The switch compares the resource name exactly and case sensitively, so
                    // "teams" in lower case falls through to the default case. Each case both
                    // picks a Settings member and writes LicenseRequired on it.
                    switch (ResourceDBParam.ResourceName)
                    {
                        // Teams and Sites set LicenseRequired to true, Groups, Channels and the
                        // two site list kinds set it to false, and any other resource name falls
                        // back to the general mailbox settings with a license required.
                        case "Teams":
                            // Example: ResourceName "Teams" selects MSTeamsToMSTeams and marks it
                            // as requiring a license.
                            ModuleSettings = Settings.MSTeamsToMSTeams;
                            ModuleSettings.LicenseRequired = true;
                            break;
                        case "Groups":
                            // Groups, Channels and the two site list kinds are the resource names
                            // here whose settings are marked as not needing a license.
                            ModuleSettings = Settings.MSGroupsToMSGroups;
                            ModuleSettings.LicenseRequired = false;
                            break;
                        case "Channels":
                            ModuleSettings = Settings.MSTeamChannelsToMSTeamChannels;
                            ModuleSettings.LicenseRequired = false;
                            break;
                        case "Sites":
                            ModuleSettings = Settings.MSSitesToMSSites;
                            ModuleSettings.LicenseRequired = true;
                            break;
                        case "SiteDocumentLibrary":
                            ModuleSettings = Settings.MSSiteDocumentLibToMSSiteDocumentLib;
                            ModuleSettings.LicenseRequired = false;
                            break;
                        case "SiteGenericList":
                            ModuleSettings = Settings.MSSiteGenericListToMSSiteGenericList;
                            ModuleSettings.LicenseRequired = false;
                            break;
                        // Any resource name not listed here, including null, takes the general
                        // Microsoft to Microsoft settings.
                        default:
                            // The default also covers a null ResourceName, because a switch on a
                            // null string matches no case label and goes to default.
                            ModuleSettings = Settings.MicrosoftToMicrosoft;
                            ModuleSettings.LicenseRequired = true;
                            break;
                    }
                }
                else if (ModuleSettings == null)
                {
                    // Reached when no branch matched and the pair is not Microsoft_Office365 to
                    // itself. For example, PST to PST throws here. Neither out parameter is used
                    // in that case, since the exception ends the call.
                    throw new NotSupportedException($"No converter and module settings for the route {Source} to {Destination}");
                }
                else if (Destination == ProviderType.Elasticsearch || Source == ProviderType.Elasticsearch)
                {
                    // Elasticsearch on either side clears the license flag. For example,
                    // Microsoft_Exchange to Elasticsearch and Elasticsearch to Google_GSuite both
                    // end with LicenseRequired false.
                    ModuleSettings.LicenseRequired = false;
                }
                else
                {
                    // Every other matched pair ends with LicenseRequired true. Because the flag is
                    // set after selection, it overrides any value left on that Settings member by
                    // an earlier call.
                    ModuleSettings.LicenseRequired = true;
                }
            }
        }

        /// <summary>
        /// Builds the handler for a nested resource by name. The result is returned as object
        /// because each case closes the generic Handler over different resource and job types, so
        /// callers must cast to the matching type. Unknown names get the base Resource handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetNestedHandlerInstance(ResourceDBParam resourceDBParam, long ProjectID, IProviderFacade Source, IProviderFacade Destination, IRepository Repository)
        {
            // The names compared here match three of the resource names in the Microsoft to
            // Microsoft switch above. "Teams", "Groups" and "Sites", like any unlisted or null
            // name, reach the default and get the base Resource handler. resourceDBParam itself
            // must not be null, since its ResourceName is read before any case.
            switch (resourceDBParam.ResourceName)
            {
                case "Channels":
                    {
                        // Example: ResourceName "Channels" returns a Handler<TeamChannel,
                        // TeamChannelJob>. A caller that casts it to Handler<Resource,
                        // ResourceJob> gets an InvalidCastException, because each closed generic
                        // type is distinct.
                        return new Handler<TeamChannel, TeamChannelJob>(ProjectID, Source, Destination, Repository, resourceDBParam);
                    }
                case "SiteDocumentLibrary":
                    {
                        return new Handler<SiteDocumentLibrary, SiteDocumentLibraryJob>(ProjectID, Source, Destination, Repository, resourceDBParam);
                    }
                case "SiteGenericList":
                    {
                        return new Handler<SiteGenericList, SiteGenericListJob>(ProjectID, Source, Destination, Repository, resourceDBParam);
                    }
                default:
                    {
                        // The same constructor arguments are passed in every case. Only the
                        // generic resource and job types change, and resourceDBParam is handed on
                        // unchanged.
                        return new Handler<Resource, ResourceJob>(ProjectID, Source, Destination, Repository, resourceDBParam);
                    }
            }
        }


        /// <summary>
        /// Uses Newtonsoft.Json with default settings and no type information, so the string
        /// records only public data, not the runtime type. A null argument gives the text "null".
        /// Pair it with DeserializeResourceData and the matching T to read the data back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SerializeResourceData(object TeamData)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(TeamData);
        }

        /// <summary>
        /// The serialized form must deserialize back into the same T, so these two are used as a
        /// pair with default Newtonsoft.Json settings on both sides.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T DeserializeResourceData<T>(string TeamData)
        {
           // T must be supplied by the caller, since the serialized text carries no type name. The
           // text "null" gives default(T), and malformed JSON makes Newtonsoft.Json throw instead
           // of returning a value.
           return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(TeamData);
        }

    }

   
}
