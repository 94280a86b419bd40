using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Paging;
using Xunit;

namespace PrinoVex.Tests.DataProvider
{
    /// <summary>
    /// The database of a resource kind ([workspace]/Users/Users.db) and the workload databases of
    /// one resource ([workspace]/Users/[resource]/[resource]_[workload].db), as a migration job
    /// writes and reports them.
    /// </summary>
    public class ResourceDatabaseTests : IClassFixture<WebDataFolder>
    {
        private readonly WebDataFolder Folder;

        public ResourceDatabaseTests(WebDataFolder Folder)
        {
            this.Folder = Folder;
        }

        [Fact]
        public void ResourceWorkloadDatabasesAreCreatedAndReportedThroughTheViews()
        {
            string Domain = Folder.NewWorkspace();
            var Repository = new Repository(Domain);
            Repository.MasterRepo.UserRepo.Insert(new User { Name = "Alice", SourceEmailID = "alice@src.example.org", DestinationEmailID = "alice@dst.example.org", MarkedForExecution = true });
            string UsersFolder = Path.Combine(Helper.GetAppDataDomainPath(Domain), "Users");
            Assert.True(File.Exists(Path.Combine(UsersFolder, "Users.db")));

            // The resource's workload databases are found by its source address, which is stored
            // as its file key.
            var Context = Repository.GetResourceRepository<User>("alice@src.example.org");
            Assert.Equal("alice@src.example.org", Repository.MasterRepo.UserRepo.GetBySourceID("alice@src.example.org").DatabaseAddress);

            Context.FolderRepo.Insert(WorkLoadType.Email, new Folder { WorkLoadType = WorkLoadType.Email, SourceID = "f1", SourcePath = "Inbox", DestinationID = "d1", DestinationPath = "Posteingang", Status = ExecutionStatus.Completed });
            Context.ProcessedItemRepo.Insert(WorkLoadType.Email, new List<ProcessedItem>
            {
                new ProcessedItem { WorkLoadType = WorkLoadType.Email, SourceID = "m1", SourceParentID = "f1", DestinationParentID = "d1", SourceName = "Hello", Status = ExecutionStatus.Completed, Size = 10 },
                new ProcessedItem { WorkLoadType = WorkLoadType.Email, SourceID = "m2", SourceParentID = "f1", SourceName = "Broken", Status = ExecutionStatus.Error, Error = new Error(ErrorCode.MailBoxDoesNotExist, "boom") },
            });
            Context.WorkLoadJobRepo.Insert(WorkLoadType.Email, new WorkLoadJob { WorkLoadType = WorkLoadType.Email, Name = "Inbox", Status = ExecutionStatus.Error, Error = new Error(ErrorCode.MailBoxDoesNotExist, "quota") });
            Context.EmailThreadRepo.Insert(new Thread { SourceThreadID = "t1", DestinationThreadID = "t9" });
            Assert.True(File.Exists(Path.Combine(UsersFolder, "alice@src.example.org", "alice@src.example.org_Email.db")));

            var All = Context.ResourceReportRepo.GetAllRecords(WorkLoadType.Email, new PagingParams(), new FilterParams());
            Assert.Equal(2, All.Pages.TotalItems);
            Assert.All(All.Items, x => Assert.Equal("Inbox", x.SourcePath));
            Assert.Equal("Posteingang", All.Items.Single(x => x.SourceID == "m1").DestinationPath);
            var Failed = Assert.Single(Context.ResourceReportRepo.GetAllFailedRecords(WorkLoadType.Email, new PagingParams(), new FilterParams()).Items);
            Assert.Equal("m2", Failed.SourceID);
            Assert.Equal("Posteingang", Assert.Single(Context.ResourceReportRepo.GetAllFolderRecords(WorkLoadType.Email, new PagingParams(), new FilterParams()).Items).DestinationPath);

            // Errors come back from their JSON columns; the thread map lives with the mail.
            Assert.Equal("boom", Context.ProcessedItemRepo.Get(WorkLoadType.Email, x => x.SourceID == "m2").Error.ErrorMessage);
            Assert.Equal("quota", Assert.Single(Context.WorkLoadJobRepo.GetAll(WorkLoadType.Email)).Error.ErrorMessage);
            Assert.Equal("t9", Context.EmailThreadRepo.Get(x => x.SourceThreadID == "t1").DestinationThreadID);

            // Another workload has a file of its own; calendar items are listed without folders.
            Context.ProcessedItemRepo.Insert(WorkLoadType.Calendar, new ProcessedItem { WorkLoadType = WorkLoadType.Calendar, SourceID = "c1", Status = ExecutionStatus.Completed });
            Assert.True(File.Exists(Path.Combine(UsersFolder, "alice@src.example.org", "alice@src.example.org_Calendar.db")));
            Assert.Null(Assert.Single(Context.ResourceReportRepo.GetAllRecords(WorkLoadType.Calendar, new PagingParams(), new FilterParams()).Items).SourcePath);
            Assert.Equal(0, Context.ProcessedItemRepo.GetCount(WorkLoadType.Calendar, x => x.Status == ExecutionStatus.Error));
        }

        [Fact]
        public void UserSummaryViewAddsEachUsersWorkloadCounters()
        {
            string Domain = Folder.NewWorkspace();
            var UserRepo = new Repository(Domain).MasterRepo.UserRepo;
            var Alice = new User { Name = "Alice", SourceEmailID = "alice@src.example.org" };
            Alice.Summary.Email.ReadCount = 5;
            Alice.Summary.Email.ProcessedCount = 4;
            Alice.Summary.Email.FailedCount = 1;
            Alice.Summary.Email.TotalItemsProcessedSize = 400;
            Alice.Summary.Task.ProcessedCount = 2;
            var Bob = new User { Name = "Bob", SourceEmailID = "bob@src.example.org" };
            Bob.Summary.Email.ProcessedCount = 7;
            Bob.Summary.Document.TotalItemsProcessedSize = 9000;
            UserRepo.Insert(new[] { Alice, Bob });

            var Rows = UserRepo.GetUsersWorkLoadSummaryDetails().ToDictionary(x => x.UserEmailID);
            Assert.Equal(2, Rows.Count);
            var A = Rows["alice@src.example.org"];
            Assert.Equal((5, 4, 1, 400, 2, 0), (A.EmailReadCount, A.EmailProcessedCount, A.EmailFailedCount, A.EmailProcessedSize, A.TaskProcessedCount, A.DocumentProcessedSize));
            var B = Rows["bob@src.example.org"];
            Assert.Equal((0, 7, 9000, 0), (B.EmailReadCount, B.EmailProcessedCount, B.DocumentProcessedSize, B.TaskProcessedCount));
        }

        [Fact]
        public void WorkloadSummaryViewCountsCompletedUpdatedAndFailedItems()
        {
            string Domain = Folder.NewWorkspace();
            var Repository = new Repository(Domain);
            Repository.MasterRepo.UserRepo.Insert(new User { SourceEmailID = "carol@src.example.org" });
            var Context = Repository.GetResourceRepository<User>("carol@src.example.org");
            Context.ProcessedItemRepo.Insert(WorkLoadType.Document, new[]
            {
                new ProcessedItem { SourceID = "1", Status = ExecutionStatus.Completed, Size = 10 },
                new ProcessedItem { SourceID = "2", Status = ExecutionStatus.Updated, Size = 5 },
                new ProcessedItem { SourceID = "3", Status = ExecutionStatus.Error, Size = 7 },
                new ProcessedItem { SourceID = "4", Status = ExecutionStatus.Pending, Size = 1 },
            });
            Context.FolderRepo.Insert(WorkLoadType.Document, new[] { new Folder { SourceID = "a", Status = ExecutionStatus.Completed }, new Folder { SourceID = "b", Status = ExecutionStatus.Error } });

            using (var Db = Context.ProcessedItemRepo.GetDbContext(WorkLoadType.Document))
            using (DbCommand Command = Db.Database.GetDbConnection().CreateCommand())
            {
                Db.Database.OpenConnection();
                Command.CommandText = "SELECT WorkLoad, TotalItems, TotalItemsSize, CompletedItems, CompletedItemsSize, FailedItems, FailedItemsSizes, TotalFolders, FailedFolders FROM SummaryView";
                using (DbDataReader Reader = Command.ExecuteReader())
                {
                    Assert.True(Reader.Read());
                    Assert.Equal("Document", Reader.GetString(0));
                    Assert.Equal(new long[] { 4, 23, 2, 15, 1, 7, 2, 1 }, Enumerable.Range(1, 8).Select(Reader.GetInt64));
                }
            }
        }

        [Theory]
        [InlineData(ActivationStatus.None)]
        [InlineData(ActivationStatus.Activated)]
        [InlineData(ActivationStatus.ActivationFailed)]
        public void ActivationFieldsAreStoredEncryptedUnderTheSourceAddress(ActivationStatus State)
        {
            string Domain = Folder.NewWorkspace();
            var User = new User { Name = "Dan", SourceEmailID = "dan@src.example.org" };
            User.ActivationState = State;
            User.ActivationID = "ACT-1234";
            User.SourcePassword = "s3cret";
            new Repository(Domain).MasterRepo.UserRepo.Insert(User);

            var Read = new Repository(Domain).MasterRepo.UserRepo.GetBySourceID("dan@src.example.org");
            Assert.Equal(State, Read.ActivationState);
            Assert.Equal("ACT-1234", Read.ActivationID);
            Assert.Equal("s3cret", Read.SourcePassword);
            Assert.DoesNotContain("ACT-1234", Read._ActivationKey);
            Assert.DoesNotContain("s3cret", Read._SourcePassword);

            // Under another source address the same columns no longer open.
            Read.SourceEmailID = "eve@src.example.org";
            Assert.Equal(State == ActivationStatus.None ? ActivationStatus.None : ActivationStatus.ActivationFailed, Read.ActivationState);
            Assert.NotEqual("ACT-1234", Read.ActivationID);
        }
    }
}
