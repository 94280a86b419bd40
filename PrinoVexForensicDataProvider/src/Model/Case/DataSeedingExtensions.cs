/*
 * Builds the starting rows that EF Core seeds through HasData: a default dashboard, two roles, a
 * default custodian, a default search instance, eighteen predefined tags, a tree of standard
 * filters and one case-settings record. Each filter that holds a regular expression is a child: it
 * reuses its rule-less parent's per-workload field map and takes its ParentID from that parent.
 * File-type filters hold comma-separated extension lists compared with Equal, and three property
 * filters test a named flag against the text true. All filters are built first and then registered
 * in one HasData call, so a new filter is seeded only once it is added to that array.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    using Common = PrinoVex.Forensic.Common;

    /// <summary>
    /// Hosts the Seed extension method on ModelBuilder. Each HasData call inside it attaches rows
    /// to the entity type it names, and EF Core carries those rows into migrations as seed data.
    /// </summary>
    public static class DataSeedingExtensions
    {
        /// <summary>
        /// NoInlining stops the JIT from folding this large method body into its caller, so Seed
        /// always runs in its own stack frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Seed(this ModelBuilder modelBuilder)
        {
            // Read once and reused as CreatedOn for the roles, custodian, search instance and
            // tags, so those rows share one identical value. The dashboard and every standard
            // filter call DateTime.UtcNow themselves, so their timestamps can differ slightly from
            // this one and from each other.
            var time = DateTime.UtcNow;
            // Single dashboard row named Default with IsDefault set. Its CreatedOn comes from a
            // separate DateTime.UtcNow call rather than from the shared time.
            modelBuilder.Entity<Dashboard>().HasData(new Dashboard[] {
                new Dashboard(){ Name ="Default", CreatedOn = DateTime.UtcNow, IsDefault = true  }
            });
            // Two active roles in Category.Default, for the Investigator and Reviewer members of
            // the Roles enum. Their Name strings come from GetEnumString on those members, not
            // from string literals.
            modelBuilder.Entity<Role>().HasData(new Role[] {
                new Role(){ Name = Roles.Investigator.GetEnumString(), IsActive = true, Category = Category.Default, CreatedOn = time },
                new Role(){ Name = Roles.Reviewer.GetEnumString(), IsActive = true, Category =Category.Default, CreatedOn = time }
            });
            // One active custodian named Default in Category.Default. Name and EmailAddress are
            // both [Required] on Custodian, so both are filled in here.
            modelBuilder.Entity<Custodian>().HasData(new Custodian[]{
                new Custodian(){ Name = "Default", EmailAddress = "default@mx.com", Active = true , Category = Category.Default, CreatedOn = time},
            });
            // The default search instance is flagged Default, Open and IsSelected, with Order 1.
            // Its Query and NavigationQuery strings come from DataProviderHelper. Its Settings
            // turn recursive results off and give each of the six column groups (Email, Calendar,
            // Chat, Call, Sms and Document) an empty SelectedColumns list, so every group starts
            // with a list object holding zero columns rather than a null.
            modelBuilder.Entity<SearchInstance>().HasData(new SearchInstance[]{
                new SearchInstance(){ Name = "Default", CreatedOn= time, Query = DataProviderHelper.GetDefaultSearchQuery(), NavigationQuery = DataProviderHelper.GetDefaultNavigationQuery(),  Default = true , Open =true , IsSelected = true ,Description = "This is default", Order = 1
                ,Settings = new SearchInstanceSettings{ ShowResultsRecursively = false , ColumnSelection = new SearchInstanceSettings.ColumnSelections{
                    Email = new SearchInstanceSettings.Columns{ SelectedColumns = new List<SearchInstanceSettings.DisplayColumn>()},
                    Calendar =  new SearchInstanceSettings.Columns{ SelectedColumns = new List<SearchInstanceSettings.DisplayColumn>()},
                    Chat = new SearchInstanceSettings.Columns{ SelectedColumns =  new List<SearchInstanceSettings.DisplayColumn>()},
                    Call = new SearchInstanceSettings.Columns { SelectedColumns = new List<SearchInstanceSettings.DisplayColumn>()},
                    Sms  = new SearchInstanceSettings.Columns { SelectedColumns = new List<SearchInstanceSettings.DisplayColumn>()},
                    Document = new SearchInstanceSettings.Columns { SelectedColumns = new List<SearchInstanceSettings.DisplayColumn>()}
                } }}
            });
            // Eighteen tags, all flagged Predefined and all sharing the one CreatedOn time. Names
            // are stored exactly as written, including the space in ID Credit Card and the
            // run-together SwimUnderwear and QRBarcode.
            modelBuilder.Entity<Tag>().HasData(new Tag[]{
                new Tag { Name = "Drugs", CreatedOn = time, Predefined = true},
                new Tag { Name = "Extremism", CreatedOn = time, Predefined = true},
                new Tag { Name = "Gore", CreatedOn = time, Predefined = true},
                new Tag { Name = "Porn", CreatedOn = time, Predefined = true},
                new Tag { Name = "SwimUnderwear", CreatedOn = time, Predefined = true},
                new Tag { Name = "Weapons", CreatedOn = time, Predefined = true},
                new Tag { Name = "CSAM", CreatedOn = time, Predefined = true},
                new Tag { Name = "Chat", CreatedOn = time, Predefined = true},
                new Tag { Name = "Currency", CreatedOn = time, Predefined = true},
                new Tag { Name = "Document", CreatedOn = time, Predefined = true},
                new Tag { Name = "ID Credit Card", CreatedOn = time, Predefined = true},
                new Tag { Name = "Map", CreatedOn = time, Predefined = true},
                new Tag { Name = "QRBarcode", CreatedOn = time, Predefined = true},
                new Tag { Name = "Tattoo", CreatedOn = time, Predefined = true},
                new Tag { Name = "Vehicle", CreatedOn = time, Predefined = true},
                new Tag { Name = "Alcohol", CreatedOn = time, Predefined = true },
                new Tag { Name = "Gambling", CreatedOn = time, Predefined = true},
                new Tag { Name = "Face", CreatedOn = time, Predefined = true},
            });
            {
            #region Logical Patterns

                // Rule-less parent of the card-number group. Its map lists field names per
                // workload: body, hTMLBody and subject for Json and PST, name for DiskEmail,
                // message for Chat and messagebody for Sms; Call has no entry. Its three children
                // assign this same Dictionary object, not a copy, so a change to the map made
                // before HasData would show up in all four filters.
                StandardFilter creditCard = new StandardFilter {
                    Name = "Credit Card",
                    ConstantID = StandardFilters.CREDITCARDNUMBER,
                    StandardFilterType = StandardFilterType.Pattern,
                    CreatedOn = DateTime.UtcNow,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },   {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                        {WorkloadType.Chat, new ApplicableFields{ Fields = new List<string> { "message" } } },
                        {WorkloadType.Sms, new ApplicableFields{ Fields = new List<string> { "messagebody" } } },
                    }
                };

                // Generic card-number child of creditCard, taking its field map and ParentID from
                // that parent. Its one rule uses MATCHES with SearchType ANY_TERM and leaves Field
                // empty, unlike the property filters further down, which name a field.
                var creditCardStandards = new StandardFilter {
                    Name = "Credit Card Standard",
                    ConstantID = StandardFilters.CREDITCARDSTANDARDS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = creditCard.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The pattern accepts two shapes, each needing a separator from -, _
                            // or . between parts. The first is six digits, a separator and twelve
                            // digits, as in 123456-123456789012. The second is four groups of four
                            // digits, as in 1234-5678-9012-3456 or 1234.5678.9012.3456. A bare run
                            // of sixteen digits has no separator and fits neither shape.
                            Field = string.Empty,
                            Value = "(([0-9]{6}[\\-_\\.]{1}[0-9]{12})|(([0-9]{4}[\\-_\\.]{1}){3}[0-9]{4}))",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = creditCard.ID,
                };

                // Card child of creditCard whose numbers begin with 5. Apart from its Name,
                // ConstantID and pattern, it is built exactly like creditCardStandards, including
                // the shared field map and ParentID.
                var masterCard = new StandardFilter {
                    Name = "Master Card",
                    ConstantID = StandardFilters.MASTERCARD,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = creditCard.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Matches a 5 and three more digits, then two groups of a separator
                            // plus four digits, then a separator and the last four:
                            // 5123-4567-8901-2345 fits. Each separator is chosen on its own from
                            // -, _ or ., so mixed forms like 5123_4567.8901-2345 also fit.
                            Field = string.Empty,
                            Value = "(5[0-9]{3})[\\-_\\.]{1}(([0-9]{4})[\\-_\\.]{1}){2}([0-9]{4})",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = creditCard.ID,
                };

                // Card child of creditCard whose numbers begin with 4. Only the leading digit of
                // its pattern differs from the masterCard child.
                var visa = new StandardFilter {
                    Name = "Visa",
                    ConstantID = StandardFilters.VISA,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = creditCard.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Same layout as the pattern above but with a leading 4, so
                            // 4111-1111-1111-1111 fits. The same number written without separators
                            // does not.
                            Field = string.Empty,
                            Value = "(4[0-9]{3})[\\-_\\.]{1}(([0-9]{4})[\\-_\\.]{1}){2}([0-9]{4})",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = creditCard.ID,
                };

                // Rule-less parent of the date and time group. Its map has the same entries as
                // creditCard's but is a separate Dictionary instance, and its five children share
                // it by reference.
                var dateTimePattern = new StandardFilter {
                    Name = "Dates and Times",
                    ConstantID = StandardFilters.DATEANDTIMES,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },   {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                        {WorkloadType.Chat, new ApplicableFields{ Fields = new List<string> { "message" } } },
                        {WorkloadType.Sms, new ApplicableFields{ Fields = new List<string> { "messagebody" } } },
                    },
                    CreatedOn = DateTime.UtcNow
                };
                // Clock-time child of dateTimePattern that allows an optional seconds part. It
                // takes its ParentID and field map from that parent.
                var twentyFourHoursWithSecs = new StandardFilter {
                    Name = "24 Hours format with seconds",
                    ConstantID = StandardFilters._24HOURSFORMATWITHSECONDS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = dateTimePattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The hour is 0 to 19 with an optional leading 0 or 1, or else 20 to
                            // 23. Minutes and seconds each allow an optional tens digit from 0 to
                            // 5. So 23:59:59, 08:30 and even 9:5 fit, and the :ss part may be left
                            // off.
                            Field = string.Empty,
                            Value = "((([0-1]?[0-9])|([2][0-3])):([0-5]?[0-9])(:([0-5]?[0-9]))?)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = dateTimePattern.ID,
                };

                // Child of dateTimePattern for day-month-year dates that use a three-letter
                // English month abbreviation.
                var dateBasedOnMonth = new StandardFilter {
                    Name = "Date based on month",
                    ConstantID = StandardFilters.DATEBASEDONMONTH,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = dateTimePattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Matches two digits, one separator from - : . or _, a three-letter
                            // month in which each letter may be either case, another separator and
                            // four digits. So 05-Mar-2021, 12.dec.2020 and 01_jAN_1999 all fit.
                            // The two separators are chosen independently, and the day is any two
                            // digits with no check against the month.
                            Field = string.Empty,
                            Value = "([0-9]{2}[\\-\\:\\.\\_]{1}([j|J][a|A][n|N]|[f|F][e|E][b|B]|[m|M][a|A][r|R]|[a|A][p|P][r|R]|[m|M][a|A][y|Y]|[j|J][u|U][n|N]|[j|J][u|U][l|L]|[A|a][u|U][g|G]|[S|s][e|E][p|P]|[O|o][c|C][t|T]|[N|n][O|o][V|v]|[D|d][e|E][C|c])[\\-\\:\\.\\_]{1}[0-9]{4})",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = dateTimePattern.ID,
                };

                // Child of dateTimePattern for numeric dates whose four-digit year runs from 2000
                // to 2099. The separators in its pattern are unescaped dots, which in a regular
                // expression match any single character. So 31.12.2023, 31/12/2023 and 31-12-2023
                // all fit, and 7.3.2024 fits too because leading zeros on day and month are
                // optional.
                var dateInDel_MM_YY = new StandardFilter {
                    Name = "Date in dd.mm.yyyy",
                    ConstantID = StandardFilters.DATEINDD_MM_YY,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = dateTimePattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The four branches stand for 31-day months, 30-day months, days up to
                            // 28 in any month, and day 29 in the years listed after "20".
                            Field = string.Empty,
                            Value = "((0?[1-9]|[12][0-9]|3[01]).(0?[13578]|1[02]).20[0-9]{2}|(0?[1-9]|[12][0-9]|30).(0?[13456789]|1[012]).20[0-9]{2}|(0?[1-9]|1[0-9]|2[0-8]).(0?[123456789]|1[012]).20[0-9]{2}|(0?[1-9]|[12][0-9]).(0?[123456789]|1[012]).20(00|04|08|12|16|20|24|28|32|36|40|44|48|52|56|60|64|68|72|76|80|84|88|92|96))",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = dateTimePattern.ID,
                };

                // Child of dateTimePattern that matches a full English month name anywhere in the
                // text, with no day or year needed around it.
                var fullNameOfMonth = new StandardFilter {
                    Name = "Date in dd.mm.yyyy",
                    ConstantID = StandardFilters.FULLNAMEOFMONTH,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = dateTimePattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The first letter may be either case, but the rest must be lowercase:
                            // January, june, March, august and October fit, while JANUARY does
                            // not. Shared spellings are factored out: j plus anuary, une or uly;
                            // ma plus rch or y; a plus pril or ugust; sept, nov or dec plus em and
                            // then ber; octo plus ber.
                            Field = string.Empty,
                            Value = "(?:[j|J](anuary|u(ne|ly))|[f|F]ebruary|[m|M]a(rch|y)|[a|A](pril|ugust)|((([s|S]ept|[N|n]ov|[D|d]ec)em)|[o|O]cto)ber)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = dateTimePattern.ID,
                };

                // Child of dateTimePattern for strict two-digit hh:mm times with no seconds part.
                var timeInhhmm = new StandardFilter {
                    Name = "Date in dd.mm.yyyy",
                    ConstantID = StandardFilters.TIMEINHH_MMFORMAT,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = dateTimePattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Both parts need two digits: the hour runs 00 to 23 and the minute 00
                            // to 59. So 07:45 and 23:59 fit, but 7:45 does not, unlike the 24-hour
                            // rule above with its optional leading digits.
                            Field = string.Empty,
                            Value = "(([0-1][0-9]|[2][0-3])\\:([0-5][0-9]))",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = dateTimePattern.ID,
                };

                // Rule-less parent named Domain Names, with its own copy of the text-field map.
                // Its eight children (seven single-suffix rules and othersDomain) all reuse this
                // Dictionary.
                var internetPattern = new StandardFilter {
                    Name = "Domain Names",
                    ConstantID = StandardFilters.DOMAINNAME,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },   {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                        {WorkloadType.Chat, new ApplicableFields{ Fields = new List<string> { "message" } } },
                        {WorkloadType.Sms, new ApplicableFields{ Fields = new List<string> { "messagebody" } } },
                    },
                    CreatedOn = DateTime.UtcNow
                };

                // One or more name characters, then a literal ".com", for example "example.com".
                var dotCom = new StandardFilter {
                    Name = ".com",
                    ConstantID = StandardFilters.DOTCOM,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.com)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Same shape as the .com rule with "edu".
                var dotEdu = new StandardFilter {
                    Name = ".edu",
                    ConstantID = StandardFilters.DOTEDU,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // As with .com, the match starts after the last dot before the suffix,
                            // so mail.school.edu yields school.edu. An uppercase suffix such as
                            // SCHOOL.EDU is not found.
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.edu)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Same shape as the .com rule with "gov".
                var dotGov = new StandardFilter {
                    Name = ".gov",
                    ConstantID = StandardFilters.DOTGOV,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Text that follows the suffix does not stop the match, so
                            // agency.gov/page still yields agency.gov.
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.gov)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Same shape as the .com rule with "info".
                var dotInfo = new StandardFilter {
                    Name = ".info",
                    ConstantID = StandardFilters.DOTINFO,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The suffix ends the pattern with no word boundary, so
                            // site.information contains a match, site.info.
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.info)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Same shape as the .com rule with "museum".
                var dotMuseum = new StandardFilter {
                    Name = ".museum",
                    ConstantID = StandardFilters.DOTMUSEUM,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Hyphens and percent signs are allowed in the name class, so
                            // my-city.museum fits whole.
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.museum)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Same shape as the .com rule with "net".
                var dotNet = new StandardFilter {
                    Name = ".net",
                    ConstantID = StandardFilters.DOTNET,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Because + and % are in the name class, a+b.net fits whole, while in
                            // cdn.host.net only host.net is matched.
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.net)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Same shape as the .com rule with "org".
                var dotOrg = new StandardFilter {
                    Name = ".org",
                    ConstantID = StandardFilters.DOTORG,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The class includes digits, so a digits-only name such as 123.org
                            // fits, as does charity.org.
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.org)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Child of internetPattern named for other domains. Its pattern contains an @, so
                // only text shaped like an email address can match it.
                var othersDomain = new StandardFilter {
                    Name = ".Any other domain name",
                    ConstantID = StandardFilters.OTHERSDOMAINS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internetPattern.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "[0-9a-zA-Z._%+\\-]+@[0-9a-zA-Z._%+\\-]+\\.([a-z]{2}|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|pro|tel|travel)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internetPattern.ID,
                };

                // Rule-less parent of the email-address group, with its own map of address fields.
                // Json and PST use eight header fields (bCC, cC, senderEmailAddress,
                // sentOnBehalfOfEmailAddress, to, mailFrom, recipients and replyTo), Chat uses
                // sender and participants, and Call uses callInitiator. DiskEmail and Sms have no
                // entry. All six of its children reuse this Dictionary.
                var emails = new StandardFilter {
                    Name = "Email",
                    ConstantID = StandardFilters.EMAILS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "bCC" , "cC", "senderEmailAddress", "sentOnBehalfOfEmailAddress", "to", "mailFrom", "recipients", "replyTo" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "bCC" , "cC", "senderEmailAddress", "sentOnBehalfOfEmailAddress", "to", "mailFrom", "recipients", "replyTo" } } },   {WorkloadType.Chat,new ApplicableFields{ Fields = new List<string> { "sender","participants" } } },
                        {WorkloadType.Call, new ApplicableFields{ Fields = new List<string> { "callInitiator" } } },
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Uses the same Name, ConstantID and regular expression as dotCom. The two seeded
                // rows differ only in their field map, since this one uses the address fields of
                // emails, and in their ParentID.
                var emailDotCom = new StandardFilter {
                    Name = ".com",
                    ConstantID = StandardFilters.DOTCOM,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = emails.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.com)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = emails.ID,
                };

                // Address child for .edu. The email group has children for .com, .edu, .gov, .net
                // and .org only, with no .info or .museum child.
                var emailDotEdu = new StandardFilter
                {
                    Name = ".edu",
                    ConstantID = StandardFilters.DOTEDU,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = emails.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.edu)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = emails.ID,
                };

                // Address child for .gov, with its field map and ParentID taken from emails.
                var emailDotGov = new StandardFilter {
                    Name = ".gov",
                    ConstantID = StandardFilters.DOTGOV,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = emails.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.gov)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = emails.ID,
                };

                // Address child for .net, with its field map and ParentID taken from emails.
                var emailDotNet = new StandardFilter {
                    Name = ".net",
                    ConstantID = StandardFilters.DOTNET,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = emails.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.net)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = emails.ID,
                };

                // Address child for .org, with its field map and ParentID taken from emails.
                var emailDotOrg = new StandardFilter {
                    Name = ".org",
                    ConstantID = StandardFilters.DOTORG,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = emails.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "([0-9a-zA-Z_%+\\-]+\\.org)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = emails.ID,
                };

                // Catch-all address child of emails. Its regular expression is the same text as
                // othersDomain's, but it runs over the address fields instead of the body fields.
                var emailOthers = new StandardFilter {
                    Name = "Any other email address pattern",
                    ConstantID = StandardFilters.DOTCOM,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = emails.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Needs a full address containing @. A plain host name such as
                            // example.org does not fit, which is what sets this child apart from
                            // its single-suffix siblings.
                            Field = string.Empty,
                            Value = "[0-9a-zA-Z._%+\\-]+@[0-9a-zA-Z._%+\\-]+\\.([a-z]{2}|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|pro|tel|travel)",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = emails.ID,
                };
                // Second rule-less parent, named Internet Patterns. It shares its ConstantID with
                // internetPattern but holds its own Dictionary with the same text-field map. Its
                // two children, macAddress and url, reuse that Dictionary.
                var internet = new StandardFilter {
                    Name = "Internet Patterns",
                    ConstantID = StandardFilters.DOMAINNAME,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },   {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                        {WorkloadType.Chat, new ApplicableFields{ Fields = new List<string> { "message" } } },
                        {WorkloadType.Sms, new ApplicableFields{ Fields = new List<string> { "messagebody" } } },
                    },
                    CreatedOn = DateTime.UtcNow
                };

                // Child of internet for hardware addresses written as six hex pairs.
                var macAddress = new StandardFilter {
                    Name = "MAC Address",
                    ConstantID = StandardFilters.MAC,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internet.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Matches six pairs of hex digits in either case, with one or two
                            // separator characters from :, - or . after each of the first five
                            // pairs. So 00:1A:2b:3C:4d:5E, 00-1A-2B-3C-4D-5E and
                            // 00::1A::2B::3C::4D::5E fit. Dotted groups of four such as
                            // 001a.2b3c.4d5e do not, because every pair needs a separator after
                            // it.
                            Field = string.Empty,
                            Value = "(([0-9a-fA-F]{1}[0-9a-fA-F]{1}[:\\-\\.]{1,2}){5}([0-9a-fA-F]{1}[0-9a-fA-F]{1}))",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internet.ID,
                };

                // Child of internet for web and file-transfer addresses, with or without a scheme.
                var url = new StandardFilter {
                    Name = "URL (http,https,ftp,ftps)",
                    ConstantID = StandardFilters.URL,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = internet.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "((((ht|f)tps?)\\://)?[0-9a-z._%+\\-]+\\.(biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|pro|tel|travel|[a-z]{2})(\\:[0-9]{1,5}){0,2}(/($|[a-zA-Z0-9\\.\\?\\+\\*\\$\\~&%/#_,;'=\\-]+))*)+",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = internet.ID,
                };

                // Rule-less parent named Others, with its own text-field map. It is the parent of
                // the product-key and TCP/IP address children.
                var others = new StandardFilter {
                    Name = "Others",
                    ConstantID = StandardFilters.OTHERS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },   {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                        {WorkloadType.Chat, new ApplicableFields{ Fields = new List<string> { "message" } } },
                        {WorkloadType.Sms, new ApplicableFields{ Fields = new List<string> { "messagebody" } } },
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Child of others for 25-character product keys.
                var microsoftProductKeys = new StandardFilter {
                    Name = "Microsoft Product Keys",
                    ConstantID = StandardFilters.MICROSOFTPRODUCTKEYS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = others.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Matches five groups of five characters, each an uppercase letter or
                            // a digit from 1 to 9, joined by hyphens. So
                            // ABCDE-FGH12-34567-89XYZ-QRSTU fits. A zero or a lowercase letter
                            // anywhere in a group breaks that group.
                            Field = string.Empty,
                            Value = "([A-Z1-9]{5}-[A-Z1-9]{5}-[A-Z1-9]{5}-[A-Z1-9]{5}-[A-Z1-9]{5})",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = others.ID,
                };

                // Child of others for dotted four-part numeric addresses.
                var tcpIpAddress = new StandardFilter {
                    Name = "TCP/IP Address",
                    ConstantID = StandardFilters.TCPIPADDRESS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = others.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            Field = string.Empty,
                            Value = "[1-2]?[0-9]?[0-9]\\.[1-2]?[0-9]?[0-9]\\.[1-2]?[0-9]?[0-9]\\.[1-2]?[0-9]?[0-9]",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = others.ID,
                };

                // Rule-less parent named Personal Identifiers, with its own text-field map. Its
                // five children are amexNumber, bankSortcode, dinerCard, nationalInsuranceNumber
                // and ssn.
                var personalIdentifiers = new StandardFilter {
                    Name = "Personal Identifiers",
                    ConstantID = StandardFilters.PERSONALIDENTIFIERS,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },   {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                        {WorkloadType.Chat, new ApplicableFields{ Fields = new List<string> { "message" } } },
                        {WorkloadType.Sms, new ApplicableFields{ Fields = new List<string> { "messagebody" } } },
                    },
                    CreatedOn = DateTime.UtcNow
                };

                // Each branch starts with "3", one of '4', '|' or '7', then a digit class.
                var amexNumber = new StandardFilter {
                    Name = "American Express Number",
                    ConstantID = StandardFilters.AMEXNUMBER,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = personalIdentifiers.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The second branch is a 4-6-5 digit grouping with an optional space
                            // or hyphen after the first two groups, as in 3782 822463 10005. The
                            // third branch is a 4-4-4-3 grouping, as in 3782-8224-6310-005. Both
                            // come to fifteen digits.
                            Field = string.Empty,
                            Value = "((3[4|7][0-9]{13})([0-9]{13})|(3[4|7][0-9]{2}[- ]?[0-9]{6}[- ]?[0-9]{5})|(3[4|7][0-9]{2}[- ]?[0-9]{4}[- ]?[0-9]{4}[- ]?[0-9]{3}))",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = personalIdentifiers.ID,
                };

                // Child of personalIdentifiers for sort codes written as three hyphenated pairs.
                var bankSortcode = new StandardFilter {
                    Name = "Bank Sort Code (UK)",
                    ConstantID = StandardFilters.BANKSORTCODE,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = personalIdentifiers.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Matches three two-digit groups joined by hyphens only, as in
                            // 12-34-56. Spaced forms such as 12 34 56 do not fit. Because nothing
                            // anchors the pattern, it also finds 23-45-67 inside a longer run such
                            // as 123-45-6789.
                            Field = string.Empty,
                            Value = "([0-9]{2}[-][0-9]{2}[-][0-9]{2})",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = personalIdentifiers.ID,
                };

                // Child of personalIdentifiers for fourteen-digit card numbers that begin with 3.
                var dinerCard = new StandardFilter {
                    Name = "Diner Club Card",
                    ConstantID = StandardFilters.DINERCLUBCARD,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = personalIdentifiers.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // After a 3 and one of 0, 6 or 8, the pattern takes three shapes. The
                            // first is a plain run making fourteen digits in all. The second is
                            // 4-4-4-2 with optional hyphens, as in 3056-9309-0259-04, and the
                            // third is 4-6-4, as in 3056-930902-5904.
                            Field = string.Empty,
                            Value = "((3[0|6|8]{1}[0-9]{12})|(3[0|6|8]{1}[0-9]{2}[\\-]?[0-9]{4}[\\-]?[0-9]{4}[\\-]?[0-9]{2})|(3[0|6|8]{1}[0-9]{2}[\\-]?[0-9]{6}[\\-]?[0-9]{4}))",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = personalIdentifiers.ID,
                };

                // Child of personalIdentifiers for the two-letter, six-digit identifier format.
                var nationalInsuranceNumber = new StandardFilter {
                    Name = "National Insurance Number",
                    ConstantID = StandardFilters.NATIONALINSURANCENUMBER,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = personalIdentifiers.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Matches two letters, six digits and an optional final letter, with
                            // no spaces, so AB123456C fits. The first letter may not be D, F, I,
                            // Q, U or V, and the second may not be those or O. The final letter,
                            // if present, is one of A to D, F or M, and every letter may be either
                            // case.
                            Field = string.Empty,
                            Value = "([a-ceghj-pr-tw-zA-CEGHJ-PR-TW-Z]{1}[a-ceghj-npr-tw-zA-CEGHJ-NPR-TW-Z]{1}[0-9]{6}[a-dfmA-DFM]{0,1})",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = personalIdentifiers.ID,
                };

                // Child of personalIdentifiers for hyphenated nine-digit numbers.
                var ssn = new StandardFilter {
                    Name = "Social Security Number",
                    ConstantID = StandardFilters.SSN,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = personalIdentifiers.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Matches three, two and four digits joined by hyphens, as in
                            // 123-45-6789. A nine-digit run without hyphens does not fit.
                            Field = string.Empty,
                            Value = "[0-9]{3}[\\-][0-9]{2}[\\-][0-9]{4}",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = personalIdentifiers.ID,
                };

                // Rule-less parent named Phone Numbers. Its map is the text-field map plus
                // callInitiator for Call, and its UK and US children reuse it.
                var phoneNumber = new StandardFilter {
                    Name = "Phone Numbers",
                    ConstantID = StandardFilters.PHONENUMBER,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },
    {WorkloadType.PST,new ApplicableFields{ Fields = new List<string> { "body" , "hTMLBody", "subject" } } },   {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                        {WorkloadType.Chat, new ApplicableFields{ Fields = new List<string> { "message" } } },
                        {WorkloadType.Sms, new ApplicableFields{ Fields = new List<string> { "messagebody" } } },
                        {WorkloadType.Call, new ApplicableFields{ Fields = new List<string> { "callInitiator" } } },
                    },
                    CreatedOn = DateTime.UtcNow
                };

                // UK number child of phoneNumber.
                var phonenumberUk = new StandardFilter {
                    Name = "UK",
                    ConstantID = StandardFilters.UK,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = phoneNumber.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // Three alternatives are tried in order, one per area code length. The
                            // first is +44 or 0 with four digits, then six or seven digits. The
                            // second is three digits, then 3 and 4. The third is two digits, then
                            // 4 and 4. The 0 form of the code may be wrapped in parentheses, and
                            // single hyphens between parts are optional. An extension such as #123
                            // or -#1234 may follow. For example, 020-1234-5678 fails the first two
                            // branches and fits the third.
                            Field = string.Empty,
                            Value = "(((\\+44\\-?[0-9]{4}|\\(?0[0-9]{4}\\)?)\\-?[0-9]{3}[0-9]?[0-9]{3})|((\\+44\\-?[0-9]{3}|\\(?0[0-9]{3}\\)?)\\-?[0-9]{3}\\-?[0-9]{4})|((\\+44\\-?[0-9]{2}|\\(?0[0-9]{2}\\)?)\\-?[0-9]{4}\\-?[0-9]{4}))(\\-?\\#([0-9]{4}|[0-9]{3}))?",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = phoneNumber.ID,
                };

                // US number child of phoneNumber.
                var phonenumberUs = new StandardFilter {
                    Name = "US",
                    ConstantID = StandardFilters.US,
                    StandardFilterType = StandardFilterType.Pattern,
                    ApplicableFields = phoneNumber.ApplicableFields,
                    Rules = new List<Rule> {
                        new Rule {
                            // The +1 prefix is required exactly once. Then come an optional - or
                            // ., a three-digit area code that may be in parentheses, and then 3
                            // and 4 digits, each optionally preceded by - or .. So
                            // +1-(555)-123-4567 and +1.555.123.4567 fit, but 555-123-4567 without
                            // +1 does not.
                            Field = string.Empty,
                            Value = "(\\+1){1}[\\-\\.]?\\(?([0-9]{3})\\)?[\\-\\.]?([0-9]{3})[\\-\\.]?([0-9]{4})",
                            Operator = Common.Operator.MATCHES,
                            SearchType = Common.SearchType.ANY_TERM
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ParentID = phoneNumber.ID,
                };

                // Default filter with no field map and no ParentID. Its rule names a field
                // directly instead of leaving Field empty.
                var custom = new StandardFilter
                {
                    Name = "Marked as Privilege",
                    ConstantID = StandardFilters.MARKEDASPRIVILEGE,
                    StandardFilterType = StandardFilterType.Pattern,
                    Rules = new List<Rule> {
                        new Rule {
                            // With Operator Equal and SearchType PROPERTY_TYPE, the field
                            // isMarkAsPrivilage is compared with Value, which is the
                            // four-character string true, not a boolean.
                            Field = "isMarkAsPrivilage",
                            Value = "true",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    Default = true,

                };

                // Default bookmark filter, shaped like the privilege filter above: no field map,
                // no parent and one property rule.
                var bookmark = new StandardFilter
                {
                    Name = "Bookmark",
                    ConstantID = StandardFilters.BOOKMARK,
                    StandardFilterType = StandardFilterType.Pattern,
                    Rules = new List<Rule> {
                        new Rule {
                            // Compares isBookmark with the string true.
                            Field = "isBookmark",
                            Value = "true",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    Default = true,
                };

                // Default filter for deleted items, shaped like the two property filters above.
                var deleted = new StandardFilter
                {
                    Name = "Deleted",
                    ConstantID = StandardFilters.DELETED,
                    StandardFilterType = StandardFilterType.Pattern,
                    Rules = new List<Rule> {
                        new Rule {
                            // Compares isDeleted with the string true.
                            Field = "isDeleted",
                            Value = "true",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    Default = true,
                };


            #endregion

            #region File Type

                // Rule-less Media parent. For Json and PST it puts a nested path,
                // nAttachments.extension, under NestedFields instead of Fields, while DiskEmail
                // uses the name field. Its four children reuse this Dictionary and take their
                // ParentID from this filter.
                var microsoftOffice = new StandardFilter
                {
                    Name = "Microsoft Office",
                    ConstantID = StandardFilters.MICROSOFTOFFICE,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Spreadsheet child of microsoftOffice. Like its siblings, it sets
                // ApplicableFields and ParentID after Rules, which has no effect in an object
                // initializer.
                var excel = new StandardFilter
                {
                    Name = "Excel",
                    ConstantID = StandardFilters.EXCEL,
                    StandardFilterType = StandardFilterType.Media,
                    Rules = new List<Rule> {
                        new Rule {
                            // Value holds one comma-separated list of extensions without leading
                            // dots (xlsx, xls and xlm), compared with Equal.
                            Field = string.Empty,
                            Value = "xlsx,xls,xlm",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ApplicableFields = microsoftOffice.ApplicableFields,
                    ParentID = microsoftOffice.ID,
                };

                // Word-processing child of microsoftOffice.
                var word = new StandardFilter
                {
                    Name = "Word",
                    ConstantID = StandardFilters.WORD,
                    StandardFilterType = StandardFilterType.Media,
                    Rules = new List<Rule> {
                        new Rule {
                            // Three extensions: docx, doc and docm.
                            Field = string.Empty,
                            Value = "docx,doc,docm",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ApplicableFields = microsoftOffice.ApplicableFields,
                    ParentID = microsoftOffice.ID,
                };

                // Presentation child of microsoftOffice.
                var powerpoint = new StandardFilter
                {
                    Name = "Powerpoint",
                    ConstantID = StandardFilters.POWERPOINT,
                    StandardFilterType = StandardFilterType.Media,
                    Rules = new List<Rule> {
                        new Rule {
                            // Three extensions: pptx, ppt and pptm.
                            Field = string.Empty,
                            Value = "pptx,ppt,pptm",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ApplicableFields = microsoftOffice.ApplicableFields,
                    ParentID = microsoftOffice.ID,
                };

                // Database-file child of microsoftOffice.
                var access = new StandardFilter
                {
                    Name = "Access",
                    ConstantID = StandardFilters.ACCESS,
                    StandardFilterType = StandardFilterType.Media,
                    Rules = new List<Rule> {
                        new Rule {
                            // Two extensions: accdb and mdb.
                            Field = string.Empty,
                            Value = "accdb,mdb",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    ApplicableFields = microsoftOffice.ApplicableFields,
                    ParentID = microsoftOffice.ID,
                };

                // Stand-alone Media filter with no ParentID. It carries its own copy of the
                // attachment-extension map along with its own rule, and the filters after it up to
                // the images filter follow the same shape.
                var compressed = new StandardFilter
                {
                    Name = "Compressed",
                    ConstantID = StandardFilters.COMPRESSED,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Four archive extensions; both 7zip and 7z are listed.
                            Field = string.Empty,
                            Value = "zip,rar,7zip,7z",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Stand-alone Media filter for a single document extension.
                var pdf = new StandardFilter
                {
                    Name = "PDF",
                    ConstantID = StandardFilters.PDF,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Only pdf.
                            Field = string.Empty,
                            Value = "pdf",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Stand-alone Media filter for markup files.
                var xml = new StandardFilter
                {
                    Name = "XML",
                    ConstantID = StandardFilters.XML,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Only xml.
                            Field = string.Empty,
                            Value = "xml",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Stand-alone Media filter for plain-text files.
                var textDocuments = new StandardFilter
                {
                    Name = "Text Documents",
                    ConstantID = StandardFilters.TEXTDOCUMENTS,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Only txt.
                            Field = string.Empty,
                            Value = "txt",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Media filter for saved messages. It shares ConstantID EMAILS with the emails
                // pattern parent and differs from it by StandardFilterType Media.
                var fileTypeEmails = new StandardFilter
                {
                    Name = "Emails",
                    ConstantID = StandardFilters.EMAILS,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Three message-file extensions: eml, emlx and msg.
                            Field = string.Empty,
                            Value = "eml,emlx,msg",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Stand-alone Media filter for program files.
                var executable = new StandardFilter
                {
                    Name = "Executable",
                    ConstantID = StandardFilters.EXECUTABLES,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Only exe is listed.
                            Field = string.Empty,
                            Value = "exe",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Stand-alone Media filter for video files.
                var video = new StandardFilter
                {
                    Name = "Video",
                    ConstantID = StandardFilters.VIDEO,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Nine video extensions, including 3gp and avchd.
                            Field = string.Empty,
                            Value = "mp4,3gp,mov,avi,mkv,wmv,flv,avchd,webm",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // Stand-alone Media filter for audio files.
                var audio = new StandardFilter
                {
                    Name = "Audio",
                    ConstantID = StandardFilters.AUDIO,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Three audio extensions: mp3, wav and aac.
                            Field = string.Empty,
                            Value = "mp3,wav,aac",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                };

                // The only Media filter flagged Default = true, alongside the three default
                // property filters.
                var image = new StandardFilter
                {
                    Name = "Images",
                    ConstantID = StandardFilters.IMAGES,
                    StandardFilterType = StandardFilterType.Media,
                    ApplicableFields = new Dictionary<WorkloadType, ApplicableFields>
                    {
                        {WorkloadType.Json, new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension" }, } },
                        {WorkloadType.PST,new ApplicableFields{ NestedFields = new List<string> { "nAttachments.extension"} } },
                        {WorkloadType.DiskEmail,new ApplicableFields{ Fields = new List<string> { "name" } } },
                    },
                    Rules = new List<Rule> {
                        new Rule {
                            // Ten image extensions, with both the jpg/jpeg and tif/tiff spellings
                            // listed.
                            Field = string.Empty,
                            Value = "jpg,jpeg,png,gif,bmp,tif,tiff,webp,tga,pcx",
                            Operator = Common.Operator.Equal,
                            SearchType = Common.SearchType.PROPERTY_TYPE
                        }
                    },
                    CreatedOn = DateTime.UtcNow,
                    Default = true
                };
                #endregion
                // Registers all 58 filters built above in a single HasData call. A filter object
                // that is defined but not listed in this array is not seeded.
                modelBuilder.Entity<StandardFilter>().HasData(new StandardFilter[] {   
                    creditCard, creditCardStandards , masterCard , visa , custom , bookmark, deleted , dateTimePattern , 
                    twentyFourHoursWithSecs , dateBasedOnMonth , dateInDel_MM_YY , fullNameOfMonth,  timeInhhmm, 
                    internetPattern , dotCom , dotEdu , dotGov , dotInfo , dotMuseum , dotNet , dotOrg , othersDomain , emails , emailDotCom , 
                    emailDotEdu , emailDotGov , emailDotNet , emailDotOrg , 
                    emailOthers, internet , macAddress , url , others , microsoftProductKeys , tcpIpAddress , personalIdentifiers , amexNumber , 
                    bankSortcode , dinerCard , nationalInsuranceNumber , ssn , phoneNumber , phonenumberUk , 
                    phonenumberUs , microsoftOffice , excel , word , powerpoint , access , image , compressed , pdf , xml , textDocuments , fileTypeEmails , 
                    executable , video , audio });
            }
            modelBuilder.Entity<CaseSetting>().HasData(new CaseSetting[]{
                new CaseSetting
                {
                    // Naming conventions are property-based: Email uses Subject and
                    // ReceivedDateTime, Calendar uses Subject, and loose files use MD5 and SHA1.
                    // Each has delimiter _, date format dd-MM-yyyy, an empty prefix and suffix,
                    // and every Bates counter at 0. All header property lists start empty. PDF
                    // defaults are A4 paper and Bates numbers starting at 1 with 2 digits, placed
                    // top-right, with a top-middle date stamp and font size 11. Each option in the
                    // lists pairs a display Name with a Value that joins property names with +,
                    // such as Subject+ReceivedDateTime.
                    Name = "Case Settings",
                    ReportSettings = new ReportSetting{FilePath = string.Empty ,FileBase64 = string.Empty,Copyright = string.Empty},
                    LoadSettings = new LoadSettings
                    {
                        
                       GeneralSetting = new LoadSettings.GeneralSettings{},
                       IndexSetting = new LoadSettings.IndexSettings { },
                       HashSetting = new LoadSettings.HashSettings{MailHashProperties = new List<string>()
                        ,CalendarHashProperties = new List<string>(),CallHashProperties = new List<string>()
                        ,ChatHashProperties = new List<string>(),SmsHashProperties = new List<string>()
                        ,FileHashProperties  = new List<string>() },
                        DecryptionSetting = new LoadSettings.DecryptionSettings{}
                    },
                    ExportSettings = new ExportSettings
                    {
                        GeneralSetting = new GeneralSetting{
                        ExcludeDuplicate = false,
                        ExportAsSource =  false ,
                        MaintainHierarchy = true ,
                        PSTSplitSize = 15,
                        CSVSplitSize = 10,
                        PSTFileName = "PrinoVex_PST_Export",
                        CSVFileName = "PrinoVex_CSV_Export",
                        },
                        PSTSettings = new PSTSettings{ PSTExportMode= PSTExportMode.OUTLOOK },
                        ExcludeDuplicateParams = new ExcludeDuplicateParams{
                            MailProperty  = new ExcludeDuplicateParams.ExcludeDuplicateProperty
                            { MD5 = true , SHA1 = true , SHA256 = true },
                            CalendarProperty  = new ExcludeDuplicateParams.ExcludeDuplicateProperty
                            { MD5 = true , SHA1 = true , SHA256 = true },
                            ChatProperty  = new ExcludeDuplicateParams.ExcludeDuplicateProperty
                            { MD5 = true , SHA1 = true , SHA256 = true },
                            CallProperty  = new ExcludeDuplicateParams.ExcludeDuplicateProperty
                            { MD5 = true , SHA1 = true , SHA256 = true },
                            SmsProperty  = new ExcludeDuplicateParams.ExcludeDuplicateProperty
                            { MD5 = true , SHA1 = true , SHA256 = true },
                        },
                        NamingConvention = new NamingConvention{
                            Email = new NamingConventionProperties{
                                NamingConventionsProperties = new List<string>{"Subject" , "ReceivedDateTime" },
                                Delimiter = "_" , DateTimeFormat = "dd-MM-yyyy" , Prefix = "" , Suffix = "" , 
                                NamingConventionType = NamingConventionType.PROPERTY_BASED,
                                BatesNumbers = new BatesNumber{Incrementby = 0 , BatesStartNumber = 0, NumberOfDigits = 0 , NamingConventionCurrentBatesNumber = 0}
                            },
                            Calendar = new NamingConventionProperties{
                                NamingConventionsProperties = new List<string>{"Subject"},
                                Delimiter = "_" , DateTimeFormat = "dd-MM-yyyy" , Prefix = "" , Suffix = "" , 
                                NamingConventionType = NamingConventionType.PROPERTY_BASED,
                                BatesNumbers = new BatesNumber{Incrementby = 0 , BatesStartNumber = 0, NumberOfDigits = 0, NamingConventionCurrentBatesNumber = 0}
                            },
                            LooseFiles = new NamingConventionProperties{
                                NamingConventionsProperties = new List<string>{"MD5" , "SHA1"},
                                Delimiter = "_" , DateTimeFormat = "dd-MM-yyyy" , Prefix = "" , Suffix = "" , 
                                NamingConventionType = NamingConventionType.PROPERTY_BASED,
                                BatesNumbers = new BatesNumber{Incrementby = 0 , BatesStartNumber = 0, NumberOfDigits = 0 , NamingConventionCurrentBatesNumber = 0}
                            }
                        },
                        HeaderProperties = new DefaultHeaderProperties{
                           Email = new List<HeaderProperties>(),
                           Calendar = new List<HeaderProperties>(),
                           Chat = new List<HeaderProperties>(),
                           Call = new List<HeaderProperties>(),
                           Sms = new List<HeaderProperties>()
                        },
                        PDFSettings = new PDFSettings{
                            PageLayout = new PageLayout{ Paper_Size = "A4"},
                            PDFProperties = new PDFProperties{WorkloadHeaderProperties = new DefaultHeaderProperties{
                                 Email = new List<HeaderProperties>(), Calendar = new List<HeaderProperties>(), Chat = new List<HeaderProperties>(),
                                 Call = new List<HeaderProperties>(), Sms = new List<HeaderProperties>() 
                            }},
                            AttachmentNamingConvention = new AttachmentNamingConvention{
                                Delimiter = "_" ,
                                BatesNumber = new BatesNumber{BatesStartNumber = 1, NumberOfDigits = 2}
                            },
                            BatesNumber = new BatesNumber{ 
                                Color = new Color(), BatesNumberPosition = Position.TOP_RIGHT, BatesStartNumber = 1 ,
                                CheckDateTime = true , DateStampPosition = Position.TOP_MIDDLE ,DateTimeFormat = "dd-MM-yyyy",
                                FontType = "courier" , FontSize = 11 , Prefix = "Exported File name" , NumberOfDigits = 2
                             }
                        },
                        NamingConventionPropertyList = new NamingConventionList{
                            Email = new List<NamingConventionProperty>{
                                new NamingConventionProperty{ Name = "Subject + Received Date Time" , Value = "Subject+ReceivedDateTime" },
                                new NamingConventionProperty{ Name = "Sender Email Address + Subject + Received DateTime" , Value = "SenderEmailAddress+Subject+ReceivedDateTime" },
                                new NamingConventionProperty{ Name = "Received DateTime + Sender Email Address + Subject" , Value = "ReceivedDateTime+SenderEmailAddress+Subject" },
                                new NamingConventionProperty{ Name = "Sender Email Address + Received DateTime + Subject" , Value = "SenderEmailAddress+ReceivedDateTime+Subject" },
                                new NamingConventionProperty{ Name = "Received DateTime + Sender Email Address" , Value = "ReceivedDateTime+SenderEmailAddress" },
                                new NamingConventionProperty{ Name = "MD5" , Value = "MD5" },
                                new NamingConventionProperty{ Name = "MD5 + SHA1" , Value = "MD5+SHA1" },
                                new NamingConventionProperty{ Name = "Sender Email Address + To + CC" , Value = "SenderEmailAddress+To+CC" },
                                new NamingConventionProperty{ Name = "Sender Email Address + BCC" , Value = "SenderEmailAddress+BCC" },
                                new NamingConventionProperty{ Name = "Reserved4 + Reserved5 + Alternate Recipient Allowed" , Value = "_Reserved4+_Reserved5+AlternateRecipientAllowed" },
                                new NamingConventionProperty{ Name = "AutoForwarded + Reserved4" , Value = "AutoForwarded+_Reserved4" }
                            },
                            Calendar = new List<NamingConventionProperty>{
                                new NamingConventionProperty{ Name = "MD5" , Value = "MD5" },
                                new NamingConventionProperty{ Name = "Subject" , Value = "Subject" },
                                new NamingConventionProperty{ Name = "MD5 + SHA1" , Value = "MD5+SHA1" },
                                new NamingConventionProperty{ Name = "MD5 + Resources + OptionalAttendees" , Value = "MD5+Resources+OptionalAttendees" },
                                new NamingConventionProperty{ Name = "Resources+ OptionalAttendees" , Value = "Resources+OptionalAttendees" }
                            },
                            LooseFiles = new List<NamingConventionProperty>{
                                new NamingConventionProperty{ Name = "FileName" , Value = "Name" },
                                new NamingConventionProperty{ Name = "MD5 + SHA1" , Value = "MD5+SHA1" }
                            }
                        }
                    }
                },
            });
        }
    }
}
