/*
 * Describes how email fields are to be mapped in a search index. It loads that description from a
 * JSON file named index_mapping.conf beside the executing assembly, and falls back to built-in
 * defaults. PropertyMappingConfig gives one field's type, analyzer and term-vector flag, plus up
 * to three optional sub-field variants, each a MultiFieldMapping. WorkloadMappingConfig groups
 * these per workload, and IndexerMappingConfig holds the Email workload. TryLoadConfig reads the
 * file and SerializeDefaultConfigToFile writes the defaults to the same path, so a written file is
 * what later loads return.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace PrinoVex.Forensic.Common.IndexerParams
{
    /// <summary>
    /// One indexed property of a workload. The setters are internal, so outside this assembly
    /// values arrive only through JSON; [JsonProperty] lets Json.NET use the non-public setters
    /// when deserializing.
    /// </summary>
    public class PropertyMappingConfig
    {
        /// <summary>
        /// Name of the source field the mapping applies to, such as "Body" or "To" in the defaults.
        /// </summary>
        [JsonProperty]
        public string Property { get; internal set; }

        /// <summary>
        /// StringEnumConverter reads and writes the enum by member name, so the file holds "Text"
        /// rather than a number.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public MappingType FieldType { get; internal set; }

        /// <summary>
        /// Term-vector flag for the main field itself. In the defaults only HTMLBody and RTFBody
        /// set it, while Body sets it only on its three sub-fields.
        /// </summary>
        [JsonProperty]
        public bool StoreTermVectors { get; internal set; }

        /// <summary>
        /// Analyzer name for the main field. In the defaults only InternetMessageID sets one,
        /// "not_analyzed", and that property has no sub-field variants.
        /// </summary>
        [JsonProperty]
        public string Analyzer { get; internal set; }

        /// <summary>
        /// Each of these three variants is optional. A null in JSON, or a variant left unset in the
        /// defaults, means that variant is not described for the property.
        /// </summary>
        [JsonProperty]
        public MultiFieldMapping EdgeNGram { get; internal set; }

        [JsonProperty]
        public MultiFieldMapping Stem { get; internal set; }

        [JsonProperty]
        public MultiFieldMapping NotAnalyzed { get; internal set; }
    }

    /// <summary>
    /// Settings for one sub-field variant of a property. Apply switches it on, while Analyzer and
    /// SearchAnalyzer stay null unless given, which the defaults do only for the address fields.
    /// </summary>
    public class MultiFieldMapping
    {
        [JsonProperty]
        public bool Apply { get; internal set; }

        [JsonProperty]
        public string Analyzer { get; internal set; }

        /// <summary>
        /// Analyzer for query text, kept apart from the indexing Analyzer. The address fields pair
        /// edge_ngrammed_recipients at index time with edge_ngrammed_search_recipients here.
        /// </summary>
        [JsonProperty]
        public string SearchAnalyzer { get; internal set; }

        [JsonProperty]
        public bool StoreTermVectors { get; internal set; }
    }

    /// <summary>
    /// Mapping settings for one workload; IndexerMappingConfig uses it for Email.
    /// </summary>
    public class WorkloadMappingConfig
    {
        /// <summary>
        /// A JSON document that omits PropertyMappings gets an empty list here instead of null, so
        /// callers can enumerate it without a null check.
        /// </summary>
        public WorkloadMappingConfig()
        {
            IndexAttachmentIfApplicable = false;
            PropertyMappings = new List<PropertyMappingConfig>();
        }

        [JsonProperty]
        public bool IndexAttachmentIfApplicable { get; internal set; }

        [JsonProperty]
        public IList<PropertyMappingConfig> PropertyMappings { get; internal set; }
    }

    /// <summary>
    /// Root of the mapping file, whose only property is the Email workload.
    /// </summary>
    public sealed class IndexerMappingConfig
    {
        [JsonProperty]
        public WorkloadMappingConfig Email { get; private set; }

        /// <summary>
        /// Try to load the values from index_mapping.conf file, if the file couldn't be located then returns the default values as a static object
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryLoadConfig(out IndexerMappingConfig IndexerMappingConfig)
        {
            // The out value and the flag start cleared so the finally block can tell whether
            // loading got through.
            IndexerMappingConfig = null;
            bool IsSuccess = false;
            // The file is looked for in the folder of the assembly that holds this code, not in
            // the working directory. NoInlining keeps GetExecutingAssembly resolving to this
            // method's own assembly.
            var JSONConfigFilePath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "index_mapping.conf");
            try
            {
                // A missing file is not an error: the try block ends without setting the flag, the
                // finally block puts the defaults in place, and false is returned.
                if (File.Exists(JSONConfigFilePath))
                {
                    var JSONConfig = File.ReadAllText(JSONConfigFilePath);
                    IndexerMappingConfig = JsonConvert.DeserializeObject<IndexerMappingConfig>(JSONConfig);
                    // The flag is assigned before the return leaves the try block, so the finally
                    // block sees true and keeps the deserialized object.
                    return IsSuccess = true;
                }
            }
            finally
            {
                // If reading or parsing throws, this still assigns the defaults, but the exception
                // then propagates to the caller after the finally block.
                if (!IsSuccess)
                    IndexerMappingConfig = GetDefaults();
            }
            // Reached only when the file was missing, so IsSuccess is false here and the out value
            // holds the defaults.
            return IsSuccess;
        }

        /// <summary>
        /// Writes the defaults as JSON to the same path TryLoadConfig reads, replacing any existing
        /// file. After that, TryLoadConfig returns true with the same mappings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SerializeDefaultConfigToFile()
        {
            var DefaultConfig = GetDefaults();
            var ContentString = JsonConvert.SerializeObject(DefaultConfig);
            var JSONConfigFilePath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "index_mapping.conf");
            File.WriteAllText(JSONConfigFilePath, ContentString);
        }

        /// <summary>
        /// Builds a new object on each call, so a caller may change the result without affecting
        /// later loads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IndexerMappingConfig GetDefaults()
        {
            var IndexerMappingConfigObj = new IndexerMappingConfig()
            {
                Email = new WorkloadMappingConfig()
                {
                    IndexAttachmentIfApplicable = false,
                    PropertyMappings = new List<PropertyMappingConfig>()
                    {
                        new PropertyMappingConfig()
                        {
                            // Seventeen Email properties follow, all Text. Body, BodyPrefix,
                            // HTMLBody, RTFBody, Subject and TransportMessageHeader get edge
                            // n-gram, not-analyzed and stem variants. The address fields (To, CC,
                            // BCC, ReplyTo, SenderEmailAddress and SentOnBehalfOfEmailAddress) get
                            // edge n-gram with the recipient analyzers plus not-analyzed, but no
                            // stem. The name fields get only edge n-gram and not-analyzed.
                            Property = "Body",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true, StoreTermVectors = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true, StoreTermVectors = true},
                            Stem = new MultiFieldMapping() { Apply = true, StoreTermVectors = true },
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "BodyPrefix",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                            Stem = new MultiFieldMapping() { Apply = true }
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "HTMLBody",
                            StoreTermVectors = true,
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true, StoreTermVectors = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true, StoreTermVectors = true},
                            Stem = new MultiFieldMapping() { Apply = true, StoreTermVectors = true },
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "RTFBody",
                            StoreTermVectors = true,
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true, StoreTermVectors = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true, StoreTermVectors = true},
                            Stem = new MultiFieldMapping() { Apply = true, StoreTermVectors = true },
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "Subject",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                            Stem = new MultiFieldMapping() { Apply = true },
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "To",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping()
                            {
                                Apply = true,
                                Analyzer = "edge_ngrammed_recipients",
                                SearchAnalyzer = "edge_ngrammed_search_recipients"
                            },
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "SenderEmailAddress",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping()
                            {
                                Apply = true,
                                Analyzer = "edge_ngrammed_recipients",
                                SearchAnalyzer = "edge_ngrammed_search_recipients"
                            },
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "CC",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping()
                            {
                                Apply = true,
                                Analyzer = "edge_ngrammed_recipients",
                                SearchAnalyzer = "edge_ngrammed_search_recipients"
                            },
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "BCC",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping()
                            {
                                Apply = true,
                                Analyzer = "edge_ngrammed_recipients",
                                SearchAnalyzer = "edge_ngrammed_search_recipients"
                            },
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "TransportMessageHeader",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                            Stem = new MultiFieldMapping() { Apply = true },
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "ReceivedByName",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true}
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "SenderName",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true}
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "ReceivedOnBehalfOfName",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true}
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "SentOnBehalfOfName",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping(){Apply = true},
                            NotAnalyzed = new MultiFieldMapping() {Apply = true}
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "SentOnBehalfOfEmailAddress",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping()
                            {
                                Apply = true,
                                Analyzer = "edge_ngrammed_recipients",
                                SearchAnalyzer = "edge_ngrammed_search_recipients"
                            },
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "ReplyTo",
                            FieldType = MappingType.Text,
                            EdgeNGram = new MultiFieldMapping()
                            {
                                Apply = true,
                                Analyzer = "edge_ngrammed_recipients",
                                SearchAnalyzer = "edge_ngrammed_search_recipients"
                            },
                            NotAnalyzed = new MultiFieldMapping() {Apply = true},
                        },
                        new PropertyMappingConfig()
                        {
                            Property = "InternetMessageID",
                            FieldType = MappingType.Text,
                            Analyzer = "not_analyzed",
                        },
                    }
                }
            };
            // The returned object holds only the Email workload, with IndexAttachmentIfApplicable
            // left false.
            return IndexerMappingConfigObj;
        }
    }

    /// <summary>
    /// Carries a Uri, fixed at construction, together with a mapping config that stays null until a
    /// caller assigns it, for example one obtained from TryLoadConfig.
    /// </summary>
    public class InitializeSettings
    {
        public Uri uri { get; }

        public InitializeSettings(Uri uri)
        {
            this.uri = uri;
        }

        private IndexerMappingConfig _IndexerMappingConfig;
        public IndexerMappingConfig IndexerMappingConfig
        {
            get => _IndexerMappingConfig;
            set => _IndexerMappingConfig = value;
        }
    }
}
