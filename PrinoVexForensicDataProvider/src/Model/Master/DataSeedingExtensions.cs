/*
 * Defines the fixed rows that Entity Framework Core seeds into the master database. It seeds five
 * roles, two login accounts with their role links, a catalog of import reader plugins and a
 * catalog of export writer plugins. Seed is the only public entry point. It builds the identity
 * rows first and then passes the same ModelBuilder to DataImportSeed and DataExportSeed. Every row
 * goes through HasData, so it becomes part of the model's seed data rather than being inserted at
 * run time. That means these methods only have an effect while the model is being built. The
 * plugin rows hold no logic: each names a reader or writer DLL, the factory inside it and the
 * folder under which it sits, plus flags describing what the plugin handles.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
	/// <summary>
	/// The class holds no fields, so every call builds a fresh set of seed objects. It is static so
	/// that its methods can be declared as extension methods on ModelBuilder.
	/// </summary>
	public static class DataSeedingExtensions
	{
		/// <summary>
		/// NoInlining tells the JIT never to inline Seed into its caller, so Seed always keeps its
		/// own stack frame.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Seed(this ModelBuilder modelBuilder)
		{
			// Read once so that the administrator role, the three plain default roles and the
			// administrator user all carry the identical CreatedOn value. By contrast, apiRole and
			// migratorUser call DateTime.UtcNow again, so their timestamps can be a few ticks
			// later than this one.
			var DateNow = DateTime.UtcNow;

			// Kept in a local because the UserRole seed below needs its ID. It is one of only two
			// roles that are given a Scopes list, holding the single ManageUsersAndRoles scope
			// string. The name comes from the Roles enum through GetEnumString, so renaming that
			// enum text changes the seeded role name.
			var administratorRole = new Role()
			{
				Name = Roles.Administrator.GetEnumString(),
				IsActive = true,
                Category = Category.Default,
				CreatedOn = DateNow,
                Scopes = new List<string>()
                {
                    Scopes.ManageUsersAndRoles.GetScopeString()
                }
			};

            // A role placed in Category.System rather than Default, with its name and description
            // written as literals instead of taken from the Roles enum. Its only scope is
            // MailXaminer_All. It is held in a local so that migratorUser can be linked to it
            // below.
            var apiRole = new Role()
            {
                Name = "PrinoVex Migrator API",
                IsActive = true,
                Category = Category.System,
                CreatedOn = DateTime.UtcNow,
                Description = "Access control for migrator api",
                Scopes = new List<string>()
                {
                    Scopes.MailXaminer_All.GetScopeString()
                }
            };

			// Seeds five Role rows in one call: the two locals above, plus three inline roles that
			// set no Scopes and no Description. Entity Framework Core refuses seed rows of one
			// entity type that share a key value, so each of these objects must carry a distinct
			// ID by the time the model is finalized.
			modelBuilder.Entity<Role>().HasData(
				administratorRole,
                apiRole,
				new Role
				{
					Name = Roles.AuditLogExaminer.GetEnumString(),
					IsActive = true,
					Category = Category.Default,
					CreatedOn = DateNow
				},
				new Role
				{
					Name = Roles.UserManagementAdministrator.GetEnumString(),
					IsActive = true,
					Category = Category.Default,
					CreatedOn = DateNow
				},
				new Role
				{
					Name = Roles.DeviceManagementAdministrator.GetEnumString(),
					IsActive = true,
					Category = Category.Default,
					CreatedOn = DateNow
				}
			);

			// Despite the local's name, this is the account with login ID and display name
			// "administrator", and it is linked to administratorRole below. PasswordHash is stored
			// exactly as written here, because this method does no hashing of its own. Both
			// CreatedOn and ModifiedOn take the shared DateNow, so they are equal.
			var apiUser = new User
			{
				Name = "administrator",
				Active = true,
				EmailAddress = "admin@seed.example",
				PasswordHash = "<ADMIN_PASSWORD_HASH>",
				LoginID = "administrator",
				CreatedOn = DateNow,
				ModifiedOn = DateNow,
                Category = Category.Default
            };

            // The second account, in Category.System, which is linked to apiRole below. CreatedOn
            // and ModifiedOn come from two separate DateTime.UtcNow calls, so they need not be
            // identical.
            var migratorUser = new User
            {
                Name = "Migrator Service",
                Active = true,
                EmailAddress = "migrator@seed.example",
                PasswordHash = "<MIGRATOR_PASSWORD_HASH>",
                LoginID = "MigratorApi",
                CreatedOn = DateTime.UtcNow,
                ModifiedOn = DateTime.UtcNow,
                Category = Category.System
            };

            // Two HasData calls on the same entity type add to one seed set instead of replacing
            // it, so both users end up in the model.
            modelBuilder.Entity<User>().HasData(apiUser);
            // Adding migratorUser in a separate call has the same effect as passing both users to
            // a single HasData call.
            modelBuilder.Entity<User>().HasData(migratorUser);

			// Each link row copies the ID that the User and Role objects hold right now. Nothing
			// in this method assigns those IDs, so the pairing relies on the objects carrying
			// their key values from construction. The result is two links: administrator to
			// administratorRole, and the migrator account to apiRole. The five roles and two users
			// must already have been created above, because this is the first point where their
			// IDs are read.
			modelBuilder.Entity<UserRole>().HasData(
				new UserRole
				{
					UserID = apiUser.ID,
					RoleID = administratorRole.ID
				},
                new UserRole
                {
                    UserID = migratorUser.ID,
                    RoleID = apiRole.ID
                }
            );

			// The plugin seeds touch other entity types and share no objects with the identity
			// rows. Calling them last therefore changes nothing in the resulting model.
			DataImportSeed(modelBuilder);
			// Export plugins are seeded independently of import plugins; neither method reads
			// anything the other creates.
			DataExportSeed(modelBuilder);
		}

		/// <summary>
		/// Although it is declared as an extension, it is private and Seed calls it with the
		/// builder passed as a normal argument. Like Seed, it is marked never to be inlined.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void DataImportSeed(this ModelBuilder modelBuilder)
		{
			#region DataProvider Plugins

			// Seeds the bulk of the reader catalog in one call. Extensions is a comma-separated
			// list of dotted suffixes: ".*" appears for the mbox-family and DD entries, and the
			// cloud entries leave it empty. The Keywords separator varies ("ost,exchange" versus
			// "lx01, l01"), so anything splitting it must trim spaces. Several UIDs reuse one Dll,
			// Factory and PluginPath, for example every MboxEngine entry. Both ".lx01,.l01"
			// entries use ReaderLEF.dll but with different factories and reader types. The
			// Folder-mode email readers set FileBasedHash, but OLMIDENTITY does not. Only
			// ImageReader entries set ScanType. Within this call, every entry with
			// ExecutionMode.Infinite also names a MigratorPlatform.
			modelBuilder.Entity<DataLoadPlugin>().HasData(
					new DataLoadPlugin
					{
						UID = "MICROSOFTOUTLOOK",
						ReaderType = ReaderType.GeneralReaders,
						Name = "Microsoft Outlook",
						Extensions = ".pst",
						Dll = "OSTCRE.dll",
						Factory = "OSTReaderFactory",
						PluginPath = "\\Plugins\\OSTCRE",
						ReaderMode = ReaderMode.File,
						CreatedOn = DateTime.UtcNow,
						Keywords = "pst",
						PluginConfig = new DataLoadConfiguration()
						{
							DateFilter = new DateFitler()
							{
								SupportDateFilter = false
							}
						}
					},
				   new DataLoadPlugin
				   {
					   UID = "EXCHANGEOFFLINESTORAGE",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Exchange Offline Storage",
					   Extensions = ".ost",
					   Dll = "OSTCRE.dll",
					   Factory = "OSTReaderFactory",
					   PluginPath = "\\Plugins\\OSTCRE",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "ost,exchange",
					   PluginConfig = new DataLoadConfiguration()
					   {
						   DateFilter = new DateFitler()
						   {
							   SupportDateFilter = false
						   }
					   }
				   },
				   new DataLoadPlugin
				   {
					   UID = "LEFPROCESSEDEMAILS",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "LEF - Processed Emails",
					   Extensions = ".lx01,.l01",
					   Dll = "ReaderLEF.dll",
					   PluginPath = "\\Plugins\\ReaderLEF",
					   Factory = "ReadFactory_IReader2",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "lx01, l01"
				   },
				   new DataLoadPlugin
				   {
					   UID = "MOZILLATHUNDERBIRD",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Mozilla Thunderbird",
					   Extensions = ".*",
					   Dll = "MboxEngine.dll",
					   Factory = "MboxFactoryClass",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "mbox"
				   },
				   new DataLoadPlugin
				   {
					   UID = "SEAMONKEY",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Sea Monkey",
					   Extensions = ".*",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   Factory = "MboxFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = ""
				   },
				   new DataLoadPlugin
				   {
					   UID = "MBOX",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "MBOX",
					   Extensions = ".*",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   Factory = "MboxFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "mbox"
				   },
				   new DataLoadPlugin
				   {
					   UID = "THEBATDATABASE",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "The BAT! Database",
					   Extensions = ".tbb",
					   Dll = "BATMailEngine.dll",
					   PluginPath = "\\Plugins\\ReaderBAT",
					   Factory = "BATFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "tbb"
				   },
				   new DataLoadPlugin
				   {
					   UID = "MICROSOFTEXCHANGESERVER",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Microsoft Exchange Server",
					   Extensions = ".edb",
					   Dll = "EdbEngine.dll",
					   Factory = "EDBFactory",
					   PluginPath = "\\Plugins\\EDBEngine",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "edb"
				   },
				   new DataLoadPlugin
				   {
					   UID = "EUDORADATABASE",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Eudora Database",
					   Extensions = ".mbx",
					   Dll = "EudoraEngine.dll",
					   PluginPath = "\\Plugins\\ReaderEudora",
					   Factory = "EudoraFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "mbx"
				   },
				   new DataLoadPlugin
				   {
					   UID = "INCREDIMAIL2.0",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "IncrediMail 2.0",
					   Extensions = ".imm",
					   Dll = "IncrediMailEngine.dll",
					   PluginPath = "\\Plugins\\ReaderIncredimail",
					   Factory = "IcredimailFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "imm"
				   },
				   new DataLoadPlugin
				   {
					   UID = "MICROSOFTOUTLOOKFORMAC",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Microsoft Outlook for Mac",
					   Extensions = ".olm",
					   Dll = "OLMReader.dll",
					   Factory = "OLMReaderFactory",
					   PluginPath = "\\Plugins\\ReaderOLM",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "olm"
				   },
				   new DataLoadPlugin
				   {
					   UID = "LOTUSNOTES",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Lotus Notes",
					   Extensions = ".nsf",
					   Dll = "SYSCRE.dll",
					   Factory = "NSFFactory",
					   PluginPath = "\\Plugins\\ReaderNSF",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "domino, nsf",
					   ExecutionMode = ExecutionMode.Infinite,
					   MigratorPlatform = "IBM_LotusNotes"
				   },
				   new DataLoadPlugin
				   {
					   UID = "OUTLOOKEXPRESS",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Outlook Express",
					   Extensions = ".dbx",
					   Dll = "DBXReader.dll",
					   PluginPath = "\\Plugins\\ReaderDBX",
					   Factory = "DbxFactory",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "dbx"
				   },
				   new DataLoadPlugin
				   {
					   UID = "HMAILSERVER",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "hMail Server",
					   Extensions = ".eml",
					   Dll = "EMLReader.dll",
					   PluginPath = "\\Plugins\\ReaderEML",
					   Factory = "EMLFactoryClass",
					   ReaderMode = ReaderMode.Folder,
					   FileBasedHash = true,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "eml, h mail, hmail server"
				   },
				   new DataLoadPlugin
				   {
					   UID = "EMLEMLX",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "EML/EMLX",
					   Extensions = ".eml,.emlx",
					   PluginPath = "\\Plugins\\ReaderEML",
					   Dll = "EMLReader.dll",
					   Factory = "EMLFactoryClass",
					   ReaderMode = ReaderMode.Folder,
					   FileBasedHash = true,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "eml, emlx"
				   },
				   new DataLoadPlugin
				   {
					   UID = "MSG",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "MSG",
					   Extensions = ".msg",
					   Dll = "MSGReader.dll",
					   PluginPath = "\\Plugins\\ReaderMSG",
					   Factory = "MSGFactoryClass",
					   ReaderMode = ReaderMode.Folder,
					   FileBasedHash = true,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "msg"
				   },
				   new DataLoadPlugin
				   {
					   UID = "GOOGLETAKEOUT",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Google Takeout",
					   Extensions = ".mbox",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   Factory = "MboxFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "mbox"
				   },
				   new DataLoadPlugin
				   {
					   UID = "POCOMAIL",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "PocoMail",
					   Extensions = ".mbx",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   Factory = "MboxFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "mbx"
				   },
				   new DataLoadPlugin
				   {
					   UID = "NETSCAPEMAIL",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Netscape Mail",
					   Extensions = ".*",
					   Factory = "MboxFactoryClass",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = ""
				   },
				   new DataLoadPlugin
				   {
					   UID = "SPICEBIRD",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Spicebird",
					   Extensions = ".*",
					   Factory = "MboxFactoryClass",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = ""
				   },
				   new DataLoadPlugin
				   {
					   UID = "APPLEMAIL",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Apple Mail",
					   Extensions = ".emlx",
					   Dll = "EMLReader.dll",
					   PluginPath = "\\Plugins\\ReaderEML",
					   Factory = "EMLFactoryClass",
					   ReaderMode = ReaderMode.Folder,
					   FileBasedHash = true,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "emlx"
				   },
				   new DataLoadPlugin
				   {
					   UID = "EMCLIENT",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "eM Client",
					   Extensions = "",
					   Dll = "EMLReader.dll",
					   PluginPath = "\\Plugins\\ReaderEML",
					   Factory = "EMLFactoryClass",
					   ReaderMode = ReaderMode.Folder,
					   FileBasedHash = true,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = ""
				   },
				   new DataLoadPlugin
				   {
					   UID = "POSTBOX",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Postbox",
					   Extensions = ".*",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   Factory = "MboxFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = ""
				   },
				   new DataLoadPlugin
				   {
					   UID = "OPERAMAIL",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Opera Mail",
					   Extensions = ".mbs",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   Factory = "MboxFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "mbs"
				   },
				   new DataLoadPlugin
				   {
					   UID = "WINDOWSLIVEMAIL",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Windows Live Mail",
					   Extensions = ".eml",
					   Dll = "EMLReader.dll",
					   PluginPath = "\\Plugins\\ReaderEML",
					   Factory = "EMLFactoryClass",
					   ReaderMode = ReaderMode.Folder,
					   FileBasedHash = true,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "eml"
				   },
				   new DataLoadPlugin
				   {
					   UID = "COMMUNIGATEMAILSERVER",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "Communigate Mail Server",
					   Extensions = ".mbox",
					   Dll = "MboxEngine.dll",
					   PluginPath = "\\Plugins\\MBOXEngine",
					   Factory = "MboxFactoryClass",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "mbox"
				   },
				   new DataLoadPlugin
				   {
					   UID = "OLMIDENTITY",
					   ReaderType = ReaderType.GeneralReaders,
					   Name = "OLM Identity",
					   PluginPath = "\\Plugins\\ReaderOLK",
					   Extensions = ".olk14Message,.olk14MsgSource,.olk14MsgAttach,.olk14Folder,.olk15Message,.olk15MsgSource,.olk15MsgAttachment,.olk15Folder,.olk14Event,.olk14CalAttach,.olk15Event,.olk15CalAttachment",
					   Dll = "OLKFileReader.dll",
					   Factory = "OLKFileReaderFactory",
					   ReaderMode = ReaderMode.Folder,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "olk14Message, olk14MsgSource, olk14MsgAttach, olk14Folder, olk15Message, olk15MsgSource, olk15MsgAttachment, olk15Folder, olk14Event, olk14CalAttach, olk15Event, olk15CalAttachment"
				   },
				   new DataLoadPlugin
				   {
					   UID = "E01",
					   ReaderType = ReaderType.ImageReader,
					   Name = "E01",
					   Extensions = ".E01",
					   Dll = "E01Reader.dll",
					   PluginPath = "\\Plugins\\ReaderE01",
					   Factory = "E01ReaderFactory",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "e01, encase",
					   ScanType = ScanType.Quick
				   },
				   new DataLoadPlugin
				   {
					   UID = "DD",
					   ReaderType = ReaderType.ImageReader,
					   Name = "DD",
					   Extensions = ".*",
					   Dll = "DDReader.dll",
					   PluginPath = "\\Plugins\\ReaderDD",
					   Factory = "DDReaderFactory",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "dd, disk destroyer",
					   ScanType = ScanType.Quick
				   },
				   new DataLoadPlugin
				   {
					   UID = "DMG",
					   ReaderType = ReaderType.ImageReader,
					   Name = "DMG",
					   Extensions = ".dmg",
					   Dll = "DMGReader.dll",
					   PluginPath = "\\Plugins\\ReaderDMG",
					   Factory = "DMGReaderFactory",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "dmg, mac, disk image",
					   ScanType = ScanType.Quick
				   },
				   new DataLoadPlugin
				   {
					   UID = "LEF",
					   ReaderType = ReaderType.ImageReader,
					   Name = "LEF",
					   Extensions = ".lx01,.l01",
					   Dll = "ReaderLEF.dll",
					   PluginPath = "\\Plugins\\ReaderLEF",
					   Factory = "ReaderFactory",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "lx01, l01, EnCase Logical Evidence",
				   	   ScanType = ScanType.Advance
				   },
				   new DataLoadPlugin
				   {
					   UID = "ZIP",
					   ReaderType = ReaderType.ImageReader,
					   Name = "ZIP",
					   Extensions = ".zip",
					   Dll = "SysZipReader.dll",
					   PluginPath = "\\Plugins\\ReaderSysZip",
					   Factory = "SysZipReaderFactory",
					   ReaderMode = ReaderMode.File,
					   CreatedOn = DateTime.UtcNow,
					   Keywords = "zip, winzip, archive",
					   ScanType = ScanType.Quick
				   },
						#endregion

						#region BASIC EMAIL READER
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "GMAIL",
							ReaderType = ReaderType.CloudReaders,
							Name = "GMail",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "imap.gmail.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							},
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "IMAP"
						},
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "YAHOO",
							ReaderType = ReaderType.CloudReaders,
							Name = "Yahoo",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "imap.yahoo.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							},
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "IMAP"
						},
						new DataLoadPlugin
						{
							UID = "IMAP",
							ReaderType = ReaderType.CloudReaders,
							Name = "IMAP",
							Extensions = "",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "imap",
							PluginConfig = new DataLoadConfiguration()
							{
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							},
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "IMAP"
						},
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "GOOGLEAPPS",
							ReaderType = ReaderType.CloudReaders,
							Name = "Google Apps",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "gapps",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "imap.gmail.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							}
						},
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "HOTMAIL",
							ReaderType = ReaderType.CloudReaders,
							Name = "Hotmail",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "outlook.office365.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							},
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "IMAP"
						},
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "ZOHOMAIL",
							ReaderType = ReaderType.CloudReaders,
							Name = "Zoho Mail",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "imap.zoho.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							},
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "IMAP"
						},
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "ICLOUD",
							ReaderType = ReaderType.CloudReaders,
							Name = "iCloud",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "imap.mail.me.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							},
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "IMAP"
						},
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "RACKSPACE",
							ReaderType = ReaderType.CloudReaders,
							Name = "Rackspace",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "secure.emailsrvr.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							}
						},
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderImap",
							UID = "LIVE@EDU",
							ReaderType = ReaderType.CloudReaders,
							Name = "Live@EDU",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "CloudReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							PluginConfig = new DataLoadConfiguration()
							{
								HostName = "outlook.office365.com",
								PortNumber = 993,
								DateFilter = new DateFitler()
								{
									SupportDateFilter = true
								}
							}
						},
						new DataLoadPlugin
						{
							UID = "OFFICE365",
							ReaderType = ReaderType.CloudReaders,
							Name = "Office 365",
							Extensions = "",
							Dll = "ReaderOffice365.dll",
							Factory = "Office365Factory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "o365, microsoft 365",
							PluginPath = @"\Plugins\ReaderO365",
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "Microsoft_Office365"
						},
						new DataLoadPlugin
						{
							UID = "GOOGLEAPPSADMIN",
							ReaderType = ReaderType.CloudReaders,
							Name = "GSuite",
							Extensions = "",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "gsuite",
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "Google_GSuite"
						},
						new DataLoadPlugin
						{
							UID = "LIVEEXCHANGE",
							ReaderType = ReaderType.CloudReaders,
							Name = "Live Exchange",
							Extensions = "",
							Dll = "SYSCRE.dll",
							Factory = "LiveExchangeReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "",
							ExecutionMode = ExecutionMode.Infinite,
							MigratorPlatform = "Microsoft_Exchange"
						},
						#endregion

						#region Application Readers
						new DataLoadPlugin
						{
							PluginPath = @"\Plugins\ReaderSkype",
							UID = "SKYPE",
							ReaderType = ReaderType.ApplicationReaders,
							Name = "Skype",
							Extensions = ".db",
							Dll = "SkypeReader.dll",
							Factory = "SkypeReaderFactory",
							ReaderMode = ReaderMode.File,
							CreatedOn = DateTime.UtcNow,
							Keywords = "db"
				   });
            #endregion

            // Builds one more reader by serializing an anonymous object with Json.NET and
            // deserializing it into a DataLoadPlugin. Unlike every entry above, this one sets ID
            // explicitly, to 270. A value is copied only where an anonymous property name matches
            // a DataLoadPlugin member. Json.NET ignores unmatched names by default, so a
            // misspelled name would be silently dropped. Members left out keep whatever
            // DataLoadPlugin's own initialization gives them. Enums travel as their numeric values
            // and are read back into the same enum types. This entry has Infinite execution but,
            // unlike the Infinite entries above, no MigratorPlatform.
            var TableTestImport = JsonConvert.DeserializeObject<DataLoadPlugin>(JsonConvert.SerializeObject(new
            {
                ID = 270,
                UID = "PRINOVEXMIGRATOR",
                ReaderType = ReaderType.CloudReaders,
                Name = "PrinoVex Migrator",
                ReaderMode = ReaderMode.Folder,
                ExecutionMode = ExecutionMode.Infinite,
                ScanType = ScanType.Advance,
                CreatedOn = DateTime.UtcNow,
                PluginConfig = new DataLoadConfiguration { },
            }));


            // A second HasData call on DataLoadPlugin adds this row to the same seed set as the
            // catalog above. Its ID of 270 must therefore differ from the ID held by every one of
            // those entries, or model building rejects the duplicate key.
            modelBuilder.Entity<DataLoadPlugin>().HasData(TableTestImport);
        }

        /// <summary>
        /// Seeds the writer catalog and, like the other seed methods, is marked never to be
        /// inlined. It runs last from Seed and depends on nothing created before it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private static void DataExportSeed(this ModelBuilder modelBuilder)
		{
			#region DataProvider Plugins
			// Eleven writer rows in one call. WorkloadType is a flags value combined with "|". In
			// every entry, ExcludeDuplicate is set true for exactly the workloads named in
			// WorkloadType, and Calendar is set false where Calendar is not among them; CSV is the
			// only entry covering all five workloads. EML and ATTACHMENT give an empty Dll and
			// Factory and no PluginPath, with IWriterFormat false. CSV is the third entry with
			// IWriterFormat false, yet it still names a DLL. Only PST sets ExportAsSource. Only
			// EML, MSG, PDF and HTML allow MultiThreading. PRINT, CONCORDANCE and CSV turn
			// FolderHierarchy off. Win32 is false and Version is empty for every entry. The UID
			// "MSG" also appears among the readers, but that row belongs to a different entity
			// type, so the two never collide.
			modelBuilder.Entity<DataExportPlugin>().HasData(
				new DataExportPlugin
				{
					UID = "EML",
					Name = "EML",
					Extensions = ".eml",
					Dll = "",
					Factory = "",
					Version = "",
					Win32 = false,
					MultiThreading = true,
					FolderHierarchy = true,
					IWriterFormat = false,
					WorkloadType = WorkloadType.Email,
					NamingConvention = true,
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = false },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "MSG",
					Name = "MSG",
					Extensions = ".msg",
					Dll = "MSGWriter.dll",
					Factory = "MSGWriterFactory",
					Version = "",
					Win32 = false,
					MultiThreading = true,
					FolderHierarchy = true,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email | WorkloadType.Calendar,
					NamingConvention = true,
					PluginPath = @"\Plugins\MSGWriter",
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = true },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "PDF",
					Name = "PDF",
					Extensions = ".pdf",
					Dll = "PDFWriter.dll",
					Factory = "PDFWriterFactory",
					Version = "",
					PluginPath = @"\Plugins\PDFWriter",
					Win32 = false,
					MultiThreading = true,
					FolderHierarchy = true,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email | WorkloadType.Calendar,
					NamingConvention = true,
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = true },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "HTML",
					Name = "HTML",
					Extensions = ".html",
					Dll = "HTMLWriter2.dll",
					Factory = "HTMLWriter2Factory",
					Version = "",
					Win32 = false,
					MultiThreading = true,
					FolderHierarchy = true,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email | WorkloadType.Calendar,
					NamingConvention = true,
					PluginPath = @"\Plugins\HTMLWriter",
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = true },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "TIFF",
					Name = "TIFF",
					Extensions = ".tiff",
					Dll = "TIFFWriter.dll",
					Factory = "TIFFWriterFactory",
					Version = "",
					Win32 = false,
					MultiThreading = false,
					FolderHierarchy = true,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email,
					NamingConvention = true,
					PluginPath = @"\Plugins\TIFFWriter",
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = false },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "PST",
					Name = "PST",
					Extensions = ".pst",
					Dll = "PAW.dll",
					Factory = "PSTWriterFactory",
					Version = "",
					PluginPath = @"\Plugins\PSTWriter",
					Win32 = false,
					MultiThreading = false,
					FolderHierarchy = true,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email | WorkloadType.Calendar,
					NamingConvention = false,
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = true },
					ExportAsSource = true
				},
				new DataExportPlugin
				{
					UID = "PRINT",
					Name = "PRINT",
					Extensions = "",
					Dll = "PrinterWriter.dll",
					Factory = "PrinterWriterFactory",
					Version = "",
					PluginPath = @"\Plugins\PrinterWriter",
					Win32 = false,
					MultiThreading = false,
					FolderHierarchy = false,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email | WorkloadType.Calendar,
					NamingConvention = false,
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = true },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "CONCORDANCE",
					Name = "Concordance",
					Extensions = ".dat",
					Dll = "ConcordanceWriter.dll",
					Factory = "ConcordanceClsFactory",
					Version = "",
					Win32 = false,
					MultiThreading = false,
					FolderHierarchy = false,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email,
					NamingConvention = false,
					PluginPath = @"\Plugins\CONCORDANCEWriter",
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = false },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "CSV",
					Name = "CSV (Only Headers)",
					Extensions = ".csv",
					Dll = "CSVWriter.dll",
					Factory = "CSV_Writer_Factory",
					Version = "",
					Win32 = false,
					MultiThreading = false,
					FolderHierarchy = false,
					IWriterFormat = false,
					WorkloadType = WorkloadType.Email | WorkloadType.Calendar | WorkloadType.Chat | WorkloadType.Call | WorkloadType.Sms,
					NamingConvention = false,
					PluginPath = @"\Plugins\CSVWriter",
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = true, Chat = true, Call = true, Sms = true },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "HTMLREPORTER",
					Name = "HTML Reporter",
					Extensions = ".html",
					Dll = "EmailReporter.dll",
					Factory = "HTMLReporterFactory",
					Version = "",
					Win32 = false,
					MultiThreading = false,
					FolderHierarchy = true,
					IWriterFormat = true,
					WorkloadType = WorkloadType.Email,
					NamingConvention = true,
					PluginPath = @"\Plugins\HTMLReporterWriter",
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = false },
					ExportAsSource = false
				},
				new DataExportPlugin
				{
					UID = "ATTACHMENT",
					Name = "Attachment",
					Extensions = "",
					Dll = "",
					Factory = "",
					Version = "",
					Win32 = false,
					MultiThreading = false,
					FolderHierarchy = true,
					IWriterFormat = false,
					WorkloadType = WorkloadType.Email | WorkloadType.Calendar,
					NamingConvention = true,
					ExcludeDuplicate = new ExcludeDuplicate() { Email = true, Calendar = true },
					ExportAsSource = false
				});
            #endregion
        }
	}

}
