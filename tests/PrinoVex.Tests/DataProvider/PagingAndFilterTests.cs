using System;
using System.Linq;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using Xunit;

namespace PrinoVex.Tests.DataProvider
{
    /// <summary>
    /// Five users in one workspace, paged, sorted and filtered as the resource lists of the
    /// program ask for them.
    /// </summary>
    public sealed class FiveUsers : IDisposable
    {
        public readonly WebDataFolder Folder = new WebDataFolder();
        public readonly string Domain;

        public FiveUsers()
        {
            Domain = Folder.NewWorkspace();
            new Repository(Domain).MasterRepo.UserRepo.Insert(new[]
            {
                new User { Name = "Dan", SourceEmailID = "dan@example.org", ProjectID = 1, OverallStatus = ExecutionStatus.Pending },
                new User { Name = "Alice", SourceEmailID = "alice@example.org", ProjectID = 1, MarkedForExecution = true, OverallStatus = ExecutionStatus.Completed },
                new User { Name = "Bob", SourceEmailID = "bob@example.org", ProjectID = 2, MarkedForExecution = true, OverallStatus = ExecutionStatus.Error },
                new User { Name = "Carol", SourceEmailID = "Carol.Smith@Example.org", ProjectID = 1, OverallStatus = ExecutionStatus.Completed },
                new User { Name = "Eve", SourceEmailID = "eve@example.org", ProjectID = 1, MarkedForExecution = true, OverallStatus = ExecutionStatus.Pending },
            });
        }

        public void Dispose() => Folder.Dispose();
    }

    public class PagingAndFilterTests : IClassFixture<FiveUsers>
    {
        private readonly FiveUsers Users;

        public PagingAndFilterTests(FiveUsers Users)
        {
            this.Users = Users;
        }

        [Theory]
        [InlineData(2, 2, "Name", false, null, null, "Carol,Dan", 5, 3, true)]
        [InlineData(3, 2, "Name", false, null, null, "Eve", 5, 3, false)]
        [InlineData(1, 2, "Name", true, null, null, "Eve,Dan", 5, 3, true)]
        [InlineData(1, 0, "", false, null, null, "Dan,Alice,Bob,Carol,Eve", 5, 1, false)]
        [InlineData(1, 0, "Name", false, "MarkedForExecution==true", null, "Alice,Bob,Eve", 3, 1, false)]
        [InlineData(1, 0, "Name", false, "MarkedForExecution==true;OverallStatus==Completed", null, "Alice", 1, 1, false)]
        [InlineData(1, 0, "Name", false, "NoSuchColumn==1;MarkedForExecution==false", null, "Carol,Dan", 2, 1, false)]
        [InlineData(1, 0, "Name", false, null, "carol.smith@EXAMPLE", "Carol", 1, 1, false)]
        [InlineData(1, 0, "Name", false, "ProjectID==1", "VE", "Eve", 1, 1, false)]
        public void ResourcesArePagedSortedAndFiltered(int PageNumber, int PageSize, string SortBy, bool Descending, string FilterQuery, string SearchText, string Names, int TotalItems, int TotalPages, bool HasNextPage)
        {
            var UserRepo = new Repository(Users.Domain).MasterRepo.UserRepo;
            var Filter = new FilterParams { SortBy = SortBy, Descending = Descending, FilterQuery = FilterQuery, SearchText = SearchText ?? "" };

            var Page = UserRepo.GetAll(new PagingParams { PageNumber = PageNumber, PageSize = PageSize }, Filter);

            Assert.Equal(Names, string.Join(",", Page.Items.Select(x => x.Name)));
            Assert.Equal((TotalItems, TotalPages, HasNextPage), (Page.Pages.TotalItems, Page.Pages.TotalPages, Page.Pages.HasNextPage));
            // Counting with the same filter agrees with the pages.
            Assert.Equal(TotalItems, UserRepo.GetCount(null, Filter));
        }

        [Fact]
        public void MarkedForExecutionIsPagedWithinItsProject()
        {
            var UserRepo = new Repository(Users.Domain).MasterRepo.UserRepo;
            var Page = UserRepo.GetMarkedForExecution(1, new PagingParams { PageNumber = 1, PageSize = 1 }, new FilterParams { SortBy = "Name" });
            Assert.Equal("Alice", Assert.Single(Page.Items).Name);
            Assert.Equal((2, 2, 2), (Page.Pages.TotalItems, Page.Pages.TotalPages, Page.Pages.NextPage));
        }
    }
}
