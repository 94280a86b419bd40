/*
 * Supplies one ModuleSettings object per named route, all taken from a single encrypted JSON file
 * found beside the executing assembly. The static constructor builds the file path and then calls
 * LoadSettings. LoadSettings passes the file through Helper.DecryptFileContents and deserializes
 * the resulting text into the private SettingJson class. If that does not produce an object, it
 * falls back to a SettingJson whose every route holds its own new ModuleSettings. Each public
 * getter on Settings forwards to the SettingJson property of the same name, so one word serves as
 * getter name, backing property name and JSON key. Nothing is read until some member of Settings
 * is first touched.
 */
namespace PrinoVex.Web.ExecutionHandler
{
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Newtonsoft.Json;
    using PrinoVex.Web.Common;

    /// <summary>
    /// Holds one ModuleSettings per migration route, read once from the encrypted settings file
    /// when the class is first used. The values are never reloaded, so a changed file takes effect
    /// only in a new process.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Full path of the settings file, fixed once in the static constructor.
        /// </summary>
        private static readonly string SettingsJsonPath;
        /// <summary>
        /// Assigned only by the static constructor. The getters read it without locking, which
        /// works because it is never reassigned afterwards.
        /// </summary>
        private static SettingJson SettingJsonObj;

        /// <summary>
        /// The order matters here: SettingsJsonPath must be set before LoadSettings runs, because
        /// LoadSettings reads it. Swapping the two lines would pass a null path to File.Exists,
        /// which then returns false, and every route would silently get default settings.
        /// </summary>
        static Settings()
        {
            // The file is looked up beside the executing assembly, not in the current working
            // directory. The result is the same wherever the process is started from.
            SettingsJsonPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/prinovex.umc";
            // LoadSettings catches its own exceptions, so a missing or unreadable file does not
            // make the type initializer fail.
            SettingJsonObj = LoadSettings();
        }
                
        /// <summary>
        /// Each route getter returns the shared instance held by SettingJsonObj, not a copy. A
        /// change made through one caller is seen by every later caller for the rest of the
        /// process. NoInlining keeps every getter a separate method call instead of letting the JIT
        /// fold it into the caller.
        /// </summary>
        public static ModuleSettings GoogleToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToGoogle; }
        }

        /// <summary>
        /// Whichever Settings getter is called first triggers the static constructor, so that
        /// caller waits while the file is found, decrypted and parsed. Every later getter only
        /// reads a field. The runtime runs that constructor once, even when several threads touch
        /// Settings at the same moment.
        /// </summary>
        public static ModuleSettings MicrosoftToMicrosoft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToMicrosoft; }
        }
        #region Cloud to Cloud

        /// <summary>
        /// Returns whatever LoadSettings left in SettingJsonObj.GoogleToMicrosoft. There is no
        /// fallback at this level, so if the file mapped the key GoogleToMicrosoft to null, this
        /// getter hands null to the caller.
        /// </summary>
        public static ModuleSettings GoogleToMicrosoft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToMicrosoft; }
        }

        /// <summary>
        /// SettingJsonObj is never null here. LoadSettings starts from a new SettingJson, keeps it
        /// when deserialization yields null, and keeps it when an exception is caught. A getter can
        /// fail only if the static constructor itself threw, and in that case the runtime raises
        /// TypeInitializationException on every access to Settings.
        /// </summary>
        public static ModuleSettings MicrosoftToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToGoogle; }
        }
        #endregion

        #region Cloud to file system

        /// <summary>
        /// Each route gets its own default ModuleSettings from its own property initializer in
        /// SettingJson. The MicrosoftToFileSystem and GoogleToFileSystem defaults are therefore two
        /// separate objects even when neither key is in the file.
        /// </summary>
        public static ModuleSettings MicrosoftToFileSystem
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToFileSystem; }
        }

        /// <summary>
        /// Settings declares no setters and SettingJson's setters are private, so code outside
        /// Settings has no way to swap in another object for this route.
        /// </summary>
        public static ModuleSettings GoogleToFileSystem
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToFileSystem; }
        }
        #endregion

        #region Lotus Notes

        /// <summary>
        /// LotusNotesToMicrosoft is declared in SettingJson's LotusNotes region, while
        /// LotusNotesToGoogle and LotusNotesToExchange sit in a separate Lotus Notes To Cloud
        /// region there. Region placement has no effect, because each getter is tied to its backing
        /// property by name alone.
        /// </summary>
        public static ModuleSettings LotusNotesToMicrosoft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.LotusNotesToMicrosoft; }
        }

        /// <summary>
        /// Adding a route takes two declarations: a [JsonProperty] property with a new
        /// ModuleSettings initializer in SettingJson, and a getter here. A getter naming a property
        /// that SettingJson lacks does not compile.
        /// </summary>
        public static ModuleSettings LotusNotesToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.LotusNotesToGoogle; }
        }

        /// <summary>
        /// If SettingJson.LotusNotesToExchange lost its new ModuleSettings() initializer, a
        /// settings file without this key would leave the property null, and this getter would then
        /// return null instead of a default object.
        /// </summary>
        public static ModuleSettings LotusNotesToExchange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.LotusNotesToExchange; }
        }
        #endregion

        #region Exchange To Office365
        /// <summary>
        /// The name ExchageToO365 is also the JSON key this route is read from. Renaming it changes
        /// which key in the file is matched.
        /// </summary>
        public static ModuleSettings ExchageToO365
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ExchageToO365; }
        }
        #endregion

        #region IMAP To Cloud
        /// <summary>
        /// ImapToGoogle, ImapToOffice365 and ImapToImap each read their own key. Because names are
        /// matched without regard to case, a file key written as imaptogoogle still lands in
        /// ImapToGoogle.
        /// </summary>
        public static ModuleSettings ImapToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ImapToGoogle; }
        }

        /// <summary>
        /// Under Newtonsoft.Json's default MissingMemberHandling, a key that matches none of
        /// SettingJson's properties is skipped. A misspelt key such as ImapToOffice356 therefore
        /// leaves ImapToOffice365 at its default, and no error is raised.
        /// </summary>
        public static ModuleSettings ImapToOffice365
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ImapToOffice365; }
        }
        /// <summary>
        /// Decryption and parse errors are swallowed before anything is assigned. A corrupted file
        /// therefore gives this route and every other route their defaults together, so no route
        /// can end up holding values from a parse that failed.
        /// </summary>
        public static ModuleSettings ImapToImap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ImapToImap; }
        }
        #endregion

        #region Exchange To File System

        /// <summary>
        /// ExchangeToEML and ExchangeToMSG read separate keys into separate objects. Settings given
        /// for one of them in the file are not applied to the other.
        /// </summary>
        public static ModuleSettings ExchangeToEML
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ExchangeToEML; }
        }

        public static ModuleSettings ExchangeToMSG
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ExchangeToMSG; }
        }
        #endregion
                
        #region Microsoft To File System

        public static ModuleSettings MicrosoftToMSG
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToMSG; }
        }

        public static ModuleSettings MicrosoftToEML
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToEML; }
        }
        #endregion
        
        #region Exchange to PST and MBOX

        /// <summary>
        /// ExchangeToMBOX sits in the Exchange to PST and MBOX region, but the route named
        /// ExchangeToPST is declared further down, outside any region. The two keys are independent
        /// of each other.
        /// </summary>
        public static ModuleSettings ExchangeToMBOX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ExchangeToMBOX; }
        }

        /// <summary>
        /// The key is GoogleVaultToPSTMBox, with mixed casing in the name. Because matching ignores
        /// case, a file that writes GoogleVaultToPstMbox still fills this property. Renaming the
        /// property to a different word, rather than only a different case, would break the match.
        /// </summary>
        public static ModuleSettings GoogleVaultToPSTMBox
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleVaultToPSTMBox; }
        }

        /// <summary>
        /// MicrosoftToPST and GoogleToPST are declared in the opposite order in SettingJson. Only
        /// the names tie each getter to its property and key, so the two orders need not agree.
        /// </summary>
        public static ModuleSettings MicrosoftToPST
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToPST; }
        }

        public static ModuleSettings GoogleToPST
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToPST; }
        }

        #endregion

        #region Open Office 365
        public static ModuleSettings GoogleVaultToOffice365
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleVaultToOffice365; }
        }
        #endregion

        #region File System To Cloud

        public static ModuleSettings PSTToMicrosoft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.PSTToMicrosoft; }
        }

        public static ModuleSettings PSTToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.PSTToGoogle; }
        }
        #endregion
        
        #region Office 365 Archive
        /// <summary>
        /// GoogleVaultToOffice365Archive and GoogleVaultToOffice365 are different keys. Matching
        /// compares whole property names, so a file that sets only the shorter key leaves this
        /// route at its default.
        /// </summary>
        public static ModuleSettings GoogleVaultToOffice365Archive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleVaultToOffice365Archive; }
        }
        #endregion

        #region Microsoft Archive
        public static ModuleSettings MicrosoftArchiveToMicrosoftArchive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftArchiveToMicrosoftArchive; }
        }
        #endregion

        #region Lotus Notes Archive
        /// <summary>
        /// LotusNotesToMicrosoftArchive and LotusNotesToMicrosoft are separate routes. A file entry
        /// for one of them leaves the other at its own default.
        /// </summary>
        public static ModuleSettings LotusNotesToMicrosoftArchive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.LotusNotesToMicrosoftArchive; }
        }
        #endregion

        #region MS Teams To MS Team
        public static ModuleSettings MSTeamsToMSTeams
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSTeamsToMSTeams; }
        }
        #endregion

        #region MS Group To MS Group
        /// <summary>
        /// MSGroupsToMSGroups begins with the letters MSG, as MSGToGoogle, MSGToMicrosoft and
        /// MSGToExchange do. It is still a different name and so a different key, because matching
        /// is on the whole name and not on a prefix.
        /// </summary>
        public static ModuleSettings MSGroupsToMSGroups
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSGroupsToMSGroups; }
        }
        #endregion

        #region MS Team Channels To MS Team Channels
        public static ModuleSettings MSTeamChannelsToMSTeamChannels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSTeamChannelsToMSTeamChannels; }
        }
        #endregion

        #region MSSites To MSSites
        /// <summary>
        /// MSSitesToMSSites, MSSiteDocumentLibToMSSiteDocumentLib and
        /// MSSiteGenericListToMSSiteGenericList share a prefix. Each is still matched as a whole
        /// name, so none of them reads another's key.
        /// </summary>
        public static ModuleSettings MSSitesToMSSites
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSSitesToMSSites; }
        }
        #endregion

        #region MSSite DocumentLib To MSSite DocumentLib
        public static ModuleSettings MSSiteDocumentLibToMSSiteDocumentLib
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSSiteDocumentLibToMSSiteDocumentLib; }
        }
        #endregion

        #region MSSite GenericList To MSSite GenericList
        public static ModuleSettings MSSiteGenericListToMSSiteGenericList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSSiteGenericListToMSSiteGenericList; }
        }
        #endregion

        #region MicrosoftToElasticSearch
        /// <summary>
        /// MicrosoftToElasticSearch, GoogleToElasticSearch, ImapToElasticSearch and
        /// LotusNotesToElasticSearch read four distinct keys. ElasticSearchToGoogle, further down,
        /// is a fifth and unrelated key.
        /// </summary>
        public static ModuleSettings MicrosoftToElasticSearch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToElasticSearch; }
        }
        #endregion

        #region GoogleToElasticSearch
        public static ModuleSettings GoogleToElasticSearch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToElasticSearch; }
        }
        #endregion

        #region IMAPToElasticSearch
        /// <summary>
        /// The getter is spelled ImapToElasticSearch, but its region is labelled
        /// IMAPToElasticSearch. Only the property name counts, and case-insensitive matching
        /// accepts either spelling as the file key.
        /// </summary>
        public static ModuleSettings ImapToElasticSearch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ImapToElasticSearch; }
        }
        #endregion
        #region LotusNotes To ElasticSearch
        public static ModuleSettings LotusNotesToElasticSearch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.LotusNotesToElasticSearch; }
        }

        #endregion
        public static ModuleSettings ExchangeToPST
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ExchangeToPST; }
        }

        public static ModuleSettings GoogleToEML
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToEML; }
        }

        public static ModuleSettings GoogleToMSG
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToMSG; }
        }

        /// <summary>
        /// GoogleToMbox is written with Mbox, while MicrosoftToMBOX and ExchangeToMBOX use MBOX.
        /// The file may use either casing for any of these keys, but C# callers must use the exact
        /// casing of each getter name shown here.
        /// </summary>
        public static ModuleSettings GoogleToMbox
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToMbox; }
        }

        public static ModuleSettings MicrosoftToMBOX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToMBOX; }
        }
        #region Exchange To PDF

        /// <summary>
        /// ExchangeToPDF, GoogleToPDF, MicrosoftToPDF and MicrosoftArchiveToPDF each have their own
        /// key and their own default object. No PDF route here is derived from another.
        /// </summary>
        public static ModuleSettings ExchangeToPDF
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ExchangeToPDF; }
        }

        #endregion

        #region Microsoft Archive To FS

        /// <summary>
        /// MicrosoftArchiveToPST reads its own key. A file that sets only MicrosoftToPST does not
        /// affect it, because the longer name belongs to a different property.
        /// </summary>
        public static ModuleSettings MicrosoftArchiveToPST
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftArchiveToPST; }
        }
        #endregion

        #region FS to MS Archive
        /// <summary>
        /// PSTToMicrosoftArchive and PSTToMicrosoft are separate keys. Since the match is on the
        /// full name, an entry for PSTToMicrosoft alone does not fill this route.
        /// </summary>
        public static ModuleSettings PSTToMicrosoftArchive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.PSTToMicrosoftArchive; }
        }
        #endregion

        #region Elastic Search To Google
        public static ModuleSettings ElasticSearchToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.ElasticSearchToGoogle; }
        }
        #endregion

        #region Archive To File System

        /// <summary>
        /// MicrosoftArchiveToEML, MicrosoftArchiveToMSG and MicrosoftArchiveToMBOX are three keys
        /// with three default objects. They are declared in the same order here and in SettingJson.
        /// </summary>
        public static ModuleSettings MicrosoftArchiveToEML
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftArchiveToEML; }
        }

        public static ModuleSettings MicrosoftArchiveToMSG
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftArchiveToMSG; }
        }

        public static ModuleSettings MicrosoftArchiveToMBOX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftArchiveToMBOX; }
        }
        #endregion

        #region File System To Google
        public static ModuleSettings MSGToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSGToGoogle; }
        }

        /// <summary>
        /// In SettingJson, MBOXToGoogle sits outside the File System To Google region that holds
        /// MSGToGoogle, while here both are inside it. This placement has no effect on loading.
        /// </summary>
        public static ModuleSettings MBOXToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MBOXToGoogle; }
        }

        #endregion

        #region File System To Office 365
        /// <summary>
        /// MSGToMicrosoft and MBOXToMicrosoft are declared in the same order in SettingJson's File
        /// System To Office365 region. Each returns its own object.
        /// </summary>
        public static ModuleSettings MSGToMicrosoft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSGToMicrosoft; }
        }


        public static ModuleSettings MBOXToMicrosoft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MBOXToMicrosoft; }
        }
        #endregion

        #region File System To Office 365 Archive
        /// <summary>
        /// MSGToMicrosoftArchive, MBOXToMicrosoftArchive and EMLToMicrosoftArchive appear in
        /// reverse order in SettingJson. The names connect them, not their positions.
        /// </summary>
        public static ModuleSettings MSGToMicrosoftArchive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSGToMicrosoftArchive; }
        }


        public static ModuleSettings MBOXToMicrosoftArchive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MBOXToMicrosoftArchive; }
        }

        public static ModuleSettings EMLToMicrosoftArchive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.EMLToMicrosoftArchive; }
        }
        #endregion
        
        /// <summary>
        /// PSTToExchange sits outside any region here but inside a PST To Exchange region in
        /// SettingJson. It is read from the key PSTToExchange like every other route.
        /// </summary>
        public static ModuleSettings PSTToExchange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.PSTToExchange; }
        }

        #region GoogleToPdf

        /// <summary>
        /// GoogleToPDF ends in PDF in capitals. A file key spelled GoogleToPdf still matches,
        /// because Newtonsoft.Json tries an exact name first and falls back to a case-insensitive
        /// comparison when none is found.
        /// </summary>
        public static ModuleSettings GoogleToPDF
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.GoogleToPDF; }
        }

        #endregion

        #region File System To Cloud

        public static ModuleSettings FileSystemToGoogle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.FileSystemToGoogle; }
        }

        public static ModuleSettings FileSystemToMicrosoft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.FileSystemToMicrosoft; }
        }
        #endregion

        #region Microsoft To PDF

        public static ModuleSettings MicrosoftToPDF
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftToPDF; }
        }

        #endregion
        #region MBOX To Exchange
        /// <summary>
        /// MBOXToExchange, FileSystemToExchange, MSGToExchange, PSTToExchange and
        /// LotusNotesToExchange are five separate keys ending in ToExchange. Each of them has its
        /// own default object.
        /// </summary>
        public static ModuleSettings MBOXToExchange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MBOXToExchange; }
        }
        #endregion

        #region Microsoft Archive To PDF
        public static ModuleSettings MicrosoftArchiveToPDF
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MicrosoftArchiveToPDF; }
        }
        #endregion

        #region FileSystem to Exchange
        public static ModuleSettings FileSystemToExchange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.FileSystemToExchange; }
        }
        #endregion

        #region MSG to Exchange
        public static ModuleSettings MSGToExchange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SettingJsonObj.MSGToExchange; }
        }
        #endregion


        #region LoadSetting
        /// <summary>
        /// This method will deserialize the prinovex.umc to a SettingJson class object and
        /// return it.
        /// </summary>
        /// <returns>SettingJson deserialized Objects</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SettingJson LoadSettings()
        {
            // The instance starts out with every route set to a new ModuleSettings. Whatever fails
            // below, the caller gets a full object rather than one with null routes.
            SettingJson tempSettingObject = new SettingJson();

            // Any failure in decrypting or deserializing is swallowed. tempSettingObject is then
            // left as the all-default instance, because the assignment happens only after both
            // calls succeed.
            try
            {
                // If there is no file, nothing is read and every route keeps its default.
                if (File.Exists(SettingsJsonPath))
                {
                    // The file is decrypted to a JSON string first and then mapped onto
                    // SettingJson. Keys are matched to property names, and Newtonsoft.Json ignores
                    // case when it does this. A route the file leaves out keeps the default from
                    // its property initializer. A key set to an explicit null replaces that
                    // default with null.
                    tempSettingObject = JsonConvert.DeserializeObject<SettingJson>(Helper.DecryptFileContents(SettingsJsonPath)) ?? tempSettingObject;
                }
            }
            catch { }

            // Either the deserialized object or the all-default instance.
            return tempSettingObject;
        }
        #endregion // LoadSetting

        #region internal class

        /// <summary>
        /// This is the class for the json object used to deserialize the prinovex.umc.
        /// </summary>
        private class SettingJson
        {
            /// <summary>
            /// [JsonProperty] is what lets Newtonsoft.Json write through the private setter.
            /// Without it, the value from the file would not be assigned, and the route would keep
            /// its default. The order of the properties in this class has no bearing on the JSON,
            /// since matching is done by name.
            /// </summary>
            [JsonProperty] public ModuleSettings GoogleToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            /// <summary>
            /// After construction, the deserializer's calls to the private setter are the only
            /// writes to these properties. Within Settings, the public getters are read only by the
            /// matching route getters.
            /// </summary>
            [JsonProperty] public ModuleSettings MicrosoftToMicrosoft { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #region Cloud To Cloud

            /// <summary>
            /// Property initializers run inside the default constructor that Newtonsoft.Json calls.
            /// The default object for each route therefore exists before any key from the file is
            /// applied.
            /// </summary>
            [JsonProperty] public ModuleSettings GoogleToMicrosoft { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MicrosoftToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Cloud To File System

            [JsonProperty] public ModuleSettings MicrosoftToFileSystem { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings GoogleToFileSystem { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region LotusNotes

            [JsonProperty] public ModuleSettings LotusNotesToMicrosoft { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Exchange To Office365
            /// <summary>
            /// The spelling ExchageToO365 must match the key written in the settings file.
            /// </summary>
            [JsonProperty] public ModuleSettings ExchageToO365 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region IMAP To Cloud
            [JsonProperty] public ModuleSettings ImapToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            [JsonProperty] public ModuleSettings ImapToOffice365 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            [JsonProperty] public ModuleSettings ImapToImap { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion
            
            #region Exchange To File System

            [JsonProperty] public ModuleSettings ExchangeToEML { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings ExchangeToMSG { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion
            
            #region Microsoft To File System

            [JsonProperty] public ModuleSettings MicrosoftToEML { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MicrosoftToMSG { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion
            
            #region Exchange To PST And MBOX

            [JsonProperty] public ModuleSettings ExchangeToMBOX { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings GoogleVaultToPSTMBox { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings GoogleToPST { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MicrosoftToPST { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Lotus Notes To Cloud
            [JsonProperty] public ModuleSettings LotusNotesToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings LotusNotesToExchange { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Old 365 Vault
            /// <summary>
            /// Backs Settings.GoogleVaultToOffice365. The region label here differs from the one in
            /// Settings, but only the property name is used for matching.
            /// </summary>
            [JsonProperty] public ModuleSettings GoogleVaultToOffice365 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region File System To Cloud

            /// <summary>
            /// PSTToMicrosoft and PSTToGoogle sit in the same kind of region as FileSystemToGoogle
            /// and FileSystemToMicrosoft further down. They are still read from separate keys.
            /// </summary>
            [JsonProperty] public ModuleSettings PSTToMicrosoft { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings PSTToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Office 365 Archive
            [JsonProperty] public ModuleSettings GoogleVaultToOffice365Archive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Microsoft Archive To Microsoft
            [JsonProperty] public ModuleSettings MicrosoftArchiveToMicrosoftArchive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Lotus Notes To Archive
            [JsonProperty] public ModuleSettings LotusNotesToMicrosoftArchive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Ms Teams to Ms Team
            [JsonProperty] public ModuleSettings MSTeamsToMSTeams { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Ms Group to Ms Group
            [JsonProperty] public ModuleSettings MSGroupsToMSGroups { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Ms Team Channels to Ms Team Channels
            [JsonProperty] public ModuleSettings MSTeamChannelsToMSTeamChannels { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region MSSites To MSSites
            [JsonProperty] public ModuleSettings MSSitesToMSSites { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region MSSite DocumentLib To MSSite DocumentLib
            [JsonProperty] public ModuleSettings MSSiteDocumentLibToMSSiteDocumentLib { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region MSSite GenericList To MSSite GenericList
            [JsonProperty] public ModuleSettings MSSiteGenericListToMSSiteGenericList { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region MicrosoftToElasticSearch
            [JsonProperty] public ModuleSettings MicrosoftToElasticSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region GoogleToElasticSearch
            [JsonProperty] public ModuleSettings GoogleToElasticSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region IMAPToElasticSearch
            [JsonProperty] public ModuleSettings ImapToElasticSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion
            #region LotusNotesToElasticSearch
            [JsonProperty] public ModuleSettings LotusNotesToElasticSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            /// <summary>
            /// These five routes sit outside any region but are read from the file the same way as
            /// the rest.
            /// </summary>
            [JsonProperty] public ModuleSettings ExchangeToPST { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings GoogleToEML { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings GoogleToMSG { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings GoogleToMbox { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MicrosoftToMBOX { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #region Exchange To PDF

            [JsonProperty] public ModuleSettings ExchangeToPDF { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            #endregion

            #region Microsoft Archive To FS

            [JsonProperty] public ModuleSettings MicrosoftArchiveToPST { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region FS to MS Archive

            [JsonProperty] public ModuleSettings PSTToMicrosoftArchive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Elastic Search To Google

            [JsonProperty] public ModuleSettings ElasticSearchToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion


            #region Archive To File System

            [JsonProperty] public ModuleSettings MicrosoftArchiveToEML { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MicrosoftArchiveToMSG { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MicrosoftArchiveToMBOX { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region File System To Google
            [JsonProperty] public ModuleSettings MSGToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            #endregion
            /// <summary>
            /// Backs Settings.MBOXToGoogle, read from the key MBOXToGoogle.
            /// </summary>
            [JsonProperty] public ModuleSettings MBOXToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            #region File System To Office365 Archive

            [JsonProperty] public ModuleSettings EMLToMicrosoftArchive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MBOXToMicrosoftArchive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings MSGToMicrosoftArchive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region File System To Office365
            [JsonProperty] public ModuleSettings MSGToMicrosoft { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            [JsonProperty] public ModuleSettings MBOXToMicrosoft { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region PST To Exchange
            [JsonProperty] public ModuleSettings PSTToExchange { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region GoogleToPDF
            [JsonProperty] public ModuleSettings GoogleToPDF { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            #endregion

            #region File System To Cloud

            [JsonProperty] public ModuleSettings FileSystemToGoogle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            [JsonProperty] public ModuleSettings FileSystemToMicrosoft { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region Microsoft TO PDF

            [JsonProperty] public ModuleSettings MicrosoftToPDF { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();

            #endregion

            #region MBOX To Exchange
            [JsonProperty] public ModuleSettings MBOXToExchange { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region MSArchive TO PDF
            [JsonProperty] public ModuleSettings MicrosoftArchiveToPDF { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region FS to Exchange
            [JsonProperty] public ModuleSettings FileSystemToExchange { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

            #region MSG to Exchange
            /// <summary>
            /// This is the last route property. A route added to this class without a matching
            /// Settings getter would still be read from the file, but code outside Settings could
            /// not reach it, because both SettingJson and SettingJsonObj are private.
            /// </summary>
            [JsonProperty] public ModuleSettings MSGToExchange { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new ModuleSettings();
            #endregion

        }
        #endregion
    }
}
