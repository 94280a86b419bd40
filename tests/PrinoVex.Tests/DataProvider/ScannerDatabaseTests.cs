using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.ScannerDataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using PrinoVex.Web.ScannerDataProvider.Repositories.Master;
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;
using Xunit;
using File = PrinoVex.Web.ScannerDataProvider.Model.Resource.File;
using User = PrinoVex.Web.ScannerDataProvider.Model.Resource.User;
using WorkLoadType = PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType;

namespace PrinoVex.Tests.DataProvider
{
    /// <summary>
    /// The scanner's databases: a user's NSF workload database as the Lotus Notes providers open
    /// and page through it, and the scanner's master database with its per-source databases.
    /// </summary>
    public class ScannerDatabaseTests : IClassFixture<WebDataFolder>
    {
        private readonly WebDataFolder Folder;

        public ScannerDatabaseTests(WebDataFolder Folder)
        {
            this.Folder = Folder;
        }

        [Fact]
        public void NsfWorkloadDatabaseTracksTheScanAndPagesItsDocuments()
        {
            string Domain = Folder.NewWorkspace();
            string DatabasePath = DataProviderHelper.GetResourceWorkLoadDatabasePath("Users", Domain, "dave@src.example.org", "NSF");
            Assert.Equal(Path.Combine(Helper.GetAppDataDomainPath(Domain), "Users", "dave@src.example.org", "dave@src.example.org_NSF.db"), DatabasePath);
            var Repository = new ScannerFileWorkLoadRepository(new RepositoryContext(DatabasePath, ResourceDBType.FileWorkLoad));

            Repository.UserRepo.Insert(new User { SourceEmailID = "dave@src.example.org", ScanStatus = ExecutionStatus.Pending, SourceFiles = new SourceFiles { Files = new List<long> { 1 } } });
            var Nsf = new File { FilePath = "dave.nsf", ScanStatus = ExecutionStatus.Pending };
            Repository.FileRepo.Insert(Nsf);
            Assert.False(Repository.FileRepo.IsCompeted(Nsf.ID));
            Assert.False(Repository.UserRepo.IsCompeted());
            Repository.FileRepo.MarkExecutionStatus(Nsf.ID, ExecutionStatus.Completed);
            Repository.UserRepo.MarkExecutionStatus(ExecutionStatus.Completed);
            Assert.True(Repository.FileRepo.IsCompeted(Nsf.ID));
            Assert.True(Repository.UserRepo.IsCompeted());
            Assert.Equal(new long[] { 1 }, Repository.UserRepo.GetCurrentUser().SourceFiles.Files);

            var Inbox = new WorkloadFolder { Name = "Inbox", Path = "Inbox", SourceID = "F1", WorkLoadType = WorkLoadType.Email };
            Repository.WorkLoadFolderRepo.Insert(Inbox);
            Repository.WorkLoadFileRepo.Insert(Enumerable.Range(1, 3).Select(i => new WorkLoadFile { Name = "m" + i, SourceID = "D" + i, ParentID = Inbox.ID, WorkLoadType = WorkLoadType.Email, CreatedOn = new DateTime(2024, 1, i) }));
            Assert.Equal("m2", Repository.WorkLoadFileRepo.GetBySourceID("D2").Name);
            Assert.Equal(Inbox.ID, Repository.WorkLoadFolderRepo.GetByPath("Inbox").ID);
            // A document is listed once: its source id is unique.
            Assert.Throws<DbUpdateException>(() => Repository.WorkLoadFileRepo.Insert(new WorkLoadFile { SourceID = "D1" }));

            // Pages of a folder's documents, newest first, as the providers' iterators read them.
            var Page = Repository.WorkLoadFileRepo.Search(new PagingParams { PageNumber = 1, PageSize = 2 }, "NSFFile", x => x.ParentID == Inbox.ID, "CreatedOn", true);
            Assert.Equal(new[] { "m3", "m2" }, Page.Items.Select(x => x.Name));
            Assert.True(Page.Pages.HasNextPage);
            Page = Repository.WorkLoadFileRepo.Search(new PagingParams { PageNumber = Page.Pages.NextPage, PageSize = 2 }, "Name", x => x.ParentID == Inbox.ID, "WorkLoadType");
            Assert.Equal("m3", Assert.Single(Page.Items).Name);
        }

        [Fact]
        public void ScannerMasterKeepsUsersAndOpensPerSourceDatabasesBesideIt()
        {
            string Domain = Folder.NewWorkspace();
            string MasterPath = Path.Combine(Helper.GetAppDataDomainPath(Domain), "Scanner", "Master.db");
            var Master = new ScannerMasterRepository(MasterPath);
            Master.UserRepo.Insert(new PrinoVex.Web.ScannerDataProvider.Model.Master.User { SourceEmailID = "dave@src.example.org", ScanCompleted = true });
            Assert.True(new ScannerMasterRepository(MasterPath).UserRepo.Get(x => x.SourceEmailID == "dave@src.example.org").ScanCompleted);

            var Workload = Master.GetScannerWorkLoadRepo("Users", "dave");
            Workload.WorkLoadFolderRepo.Insert(new WorkloadFolder { Name = "Inbox", Path = "Inbox", SourceID = "F1" });
            Assert.True(System.IO.File.Exists(Path.Combine(Helper.GetAppDataDomainPath(Domain), "Scanner", "Users", "dave.db")));
            Assert.Equal("Inbox", Master.GetScannerFileWorkLoadRepo("Users", "dave").WorkLoadFolderRepo.GetBySourceID("F1").Name);
        }
    }
}
