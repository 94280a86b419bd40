/*
 * Declares the enums that describe how text is analyzed and how indexes are queried: tokenizers,
 * language analyzers, aggregation kinds, permission scopes and field data types. None of these
 * enums has executable code. Their behavior comes only from attributes: ScopeMetaData on four
 * scope members, and a Newtonsoft string converter on FieldDataType.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrinoVex.Forensic.Common.Exceptions;
using PrinoVex.Forensic.Common.IndexerParams;
using System;

namespace PrinoVex.Forensic.Common
{
    /// <summary>
    /// Member names are lowercase with underscores, matching the names of the built-in
    /// Elasticsearch tokenizers; renaming one changes the text that ToString returns. standard is
    /// 0, so it is the value of an unset Tokenizer.
    /// </summary>
    public enum Tokenizer
    {
        standard,
        letter,
        lowercase,
        whitespace,
        uax_url_email
    }

    /// <summary>
    /// Members take implicit values in declaration order, from english at 0 to none at 36. An unset
    /// LanguageAnalyzer therefore reads as english, not none. english_exact reuses the English
    /// link, and inserting a language anywhere but the end shifts every later value.
    /// </summary>
    public enum LanguageAnalyzer
    {
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/en/EnglishAnalyzer.html */
        english,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/en/EnglishAnalyzer.html */
        english_exact,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/ar/ArabicAnalyzer.html */
        arabic,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/hy/ArmenianAnalyzer.html */
        armenian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/eu/BasqueAnalyzer.html */
        basque,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/bn/BengaliAnalyzer.html */
        bengali,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/br/BrazilianAnalyzer.html */
        brazilian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/bg/BulgarianAnalyzer.html */
        bulgarian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/ca/CatalanAnalyzer.html */
        catalan,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/cjk/CJKAnalyzer.html */
        cjk,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/cz/CzechAnalyzer.html */
        czech,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/da/DanishAnalyzer.html */
        danish,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/nl/DutchAnalyzer.html */
        dutch,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/et/EstonianAnalyzer.html */
        estonian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/fi/FinnishAnalyzer.html */
        finnish,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/fr/FrenchAnalyzer.html */
        french,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/gl/GalicianAnalyzer.html */
        galician,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/de/GermanAnalyzer.html */
        german,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/el/GreekAnalyzer.html */
        greek,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/hi/HindiAnalyzer.html */
        hindi,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/hu/HungarianAnalyzer.html */
        hungarian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/id/IndonesianAnalyzer.html */
        indonesian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/ga/IrishAnalyzer.html */
        irish,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/it/ItalianAnalyzer.html */
        italian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/lv/LatvianAnalyzer.html */
        latvian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/lt/LithuanianAnalyzer.html */
        lithuanian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/no/NorwegianAnalyzer.html */
        norwegian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/fa/PersianAnalyzer.html */
        persian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/pt/PortugueseAnalyzer.html */
        portuguese,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/ro/RomanianAnalyzer.html */
        romanian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/ru/RussianAnalyzer.html */
        russian,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/ckb/SoraniAnalyzer.html */
        sorani,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/es/SpanishAnalyzer.html */
        spanish,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/sv/SwedishAnalyzer.html */
        swedish,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/tr/TurkishAnalyzer.html */
        turkish,
        /** @link https://lucene.apache.org/core/6_5_0/analyzers-common/org/apache/lucene/analysis/th/ThaiAnalyzer.html */
        thai,
        /// <summary>
        /// No language: "_none_" is the empty stop-word list.
        /// </summary>
        none,
    }

    /// <summary>
    /// Kinds of aggregation to run over search results. Their names are PascalCase forms of
    /// Elasticsearch aggregation types such as value_count and date_histogram. ValueCount is 0, the
    /// default.
    /// </summary>
    public enum AggregationType
    {
        ValueCount,
        Filters,
        Sum,
        Terms,
        DateHistogram,
        SignificantText,
    }

    /// <summary>
    /// Permission scopes grouped by area: settings, cases, custodians, evidence, search and
    /// documents, keywords and tags, users, roles, devices, export and modules. Most areas start
    /// with an _All member followed by view, create, edit or delete variants. Only four members
    /// carry ScopeMetaData: this first catch-all and the three module scopes. Reflection finds no
    /// such attribute on any other member.
    /// </summary>
    public enum Scopes
    {
        /// <summary>
        /// As the first member it has the value 0, so an unset Scopes value reads as this catch-all
        /// scope.
        /// </summary>
        [ScopeMetaData("mailxaminer.all")]
        MailXaminer_All,

        MailXaminer_Settings_All,
        MailXaminer_Settings_View,
        MailXaminer_Settings_Edit,

        MailXaminer_Cases_All,
        MailXaminer_Cases_View,
        MailXaminer_Cases_Create,
        MailXaminer_Cases_Edit,
        MailXaminer_Cases_Delete,

        MailXaminer_Cases_Custodian_All,
        MailXaminer_Cases_Custodian_View,
        MailXaminer_Cases_Custodian_Create,
        MailXaminer_Cases_Custodian_Edit,
        MailXaminer_Cases_Custodian_Delete,

        MailXaminer_Cases_Evidence_All,
        MailXaminer_Cases_Evidence_View,
        MailXaminer_Cases_Evidence_Edit,
        MailXaminer_Cases_Evidence_Add,
        MailXaminer_Cases_Evidence_Remove,
        MailXaminer_Cases_Evidence_Settings,

        MailXaminer_Cases_Search,
        MailXaminer_Cases_Document_All,
        MailXaminer_Cases_Document_Preview,
        MailXaminer_Cases_Document_Download,
        MailXaminer_Cases_Search_Filter,
        MailXaminer_Cases_Search_Tabs,

        MailXaminer_Cases_Keywords_All,
        MailXaminer_Cases_Keywords_View,
        MailXaminer_Cases_Tags_All,
        MailXaminer_Cases_Tags_View,
        MailXaminer_Cases_StandardFilters_View,
        MailXaminer_Cases_MediaFilters_View,
        MailXaminer_Cases_Report_Download,

        MailXaminer_Cases_Settings_View,

        MailXaminer_Users_All,
        MailXaminer_Users_View,
        MailXaminer_Users_Create,
        MailXaminer_Users_Edit,
        MailXaminer_Users_Delete,

        MailXaminer_Roles_All,
        MailXaminer_Roles_View,
        MailXaminer_Roles_Create,
        MailXaminer_Roles_Edit,
        MailXaminer_Roles_Delete,

        MailXaminer_Devices_All,
        MailXaminer_Devices_View,
        MailXaminer_Devices_Create,
        MailXaminer_Devices_Edit,
        MailXaminer_Devices_Delete,

        MailXaminer_Cases_Export_All,
        MailXaminer_Cases_Export_View,
        MailXaminer_Cases_Export_Create,


        /// <summary>
        /// Only these three set ModuleScope = true on their attribute, which sets them apart from
        /// every other member.
        /// </summary>
        [ScopeMetaData("mailxaminer.module.imageanalysis", ModuleScope = true)]
        MailXaminer_Module_ImageAnalysis,
        [ScopeMetaData("mailxaminer.module.ocr", ModuleScope = true)]
        MailXaminer_Module_OCR,
        [ScopeMetaData("mailxaminer.module.linkanalysis", ModuleScope = true)]
        MailXaminer_Module_LinkAnalysis,

        /// <summary>
        /// This member has no prefix and no attribute. Its implicit value is 55, the last of the 56
        /// members; inserting a scope above it renumbers it and every member after the insertion
        /// point.
        /// </summary>
        ManageUsersAndRoles,

    }

    /// <summary>
    /// StringEnumConverter makes Newtonsoft write and read this enum as its member name, such as
    /// "Date", rather than as a number. Renaming a member therefore changes the JSON and stops
    /// earlier JSON from reading back. The other enums in this file carry no such attribute.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FieldDataType
    {
        String,
        Date,
        Boolean,
        Number,
        NoAnalysis
    }
}
