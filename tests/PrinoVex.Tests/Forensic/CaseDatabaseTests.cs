using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Repositories;
using Xunit;

namespace PrinoVex.Tests.Forensic
{
    /// <summary>
    /// One fresh data folder for the collection, removed at its end; the tests use cases of their own.
    /// </summary>
    public sealed class ForensicDataFolder : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "prinovex-case-" + Guid.NewGuid().ToString("N"));

        public ForensicDataFolder()
        {
            Environment.SetEnvironmentVariable(Helper.DataFolderVariable, root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Helper.DataFolderVariable, null);
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            log4net.LogManager.ShutdownRepository(typeof(Helper).Assembly);
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// The case and master databases are made on first use in a fresh folder and read back through
    /// their repositories. In one collection, so the data folder setting is not shared between threads.
    /// </summary>
    [Collection("Forensic data folder")]
    public class CaseDatabaseTests
    {
        [Fact]
        public void CaseDatabaseIsCreatedSeededAndReadBack()
        {
            var repo = new CaseContextRepository(new CaseDataProviderContext(7, "Case7"));
            var alice = new Custodian { Name = "Alice", LastName = "Liddell", EmailAddress = "alice@example.org", Active = true, Category = Category.UserDefined };
            repo.CustodianRepo.Insert(alice);
            repo.CustodianRepo.Insert(new Custodian { Name = "Bob", EmailAddress = "bob@example.org", Active = false });

            Assert.True(File.Exists(DataProviderHelper.GetCaseDatabasePath("Case7")));

            // A second repository over the same case reads what the first one wrote.
            var again = new CaseContextRepository(new CaseDataProviderContext(7, "Case7"));
            var read = again.CustodianRepo.GetByID(alice.ID);
            Assert.Equal("Liddell", read.LastName);
            Assert.Equal("alice@example.org", read.EmailAddress);
            Assert.True(read.Active);
            Assert.NotEqual(default(DateTime), read.CreatedOn);
            Assert.Equal(3, again.CustodianRepo.GetCount()); // with the seeded "Default"

            // Seeded rows keep their JSON columns: rules of the standard filters and the search query.
            var visa = again.StandardFiltersRepo.Search(x => x.ConstantID == StandardFilters.VISA).Single();
            Assert.Equal(Operator.MATCHES, visa.Rules.Single().Operator);
            Assert.Matches(visa.Rules.Single().Value, "4111-1111-1111-1111");
            Assert.Contains(WorkloadType.Sms, visa.ApplicableFields.Keys);
            var search = again.SearchInstanceRepo.Search(x => x.Default).Single();
            Assert.Equal(SearchType.ExtractedText, search.Query.SimpleSearchRule.SearchType);
        }

        [Fact]
        public void RuleGroupSearchAndPagingSelectTheRightRows()
        {
            var custodians = new CaseContextRepository(new CaseDataProviderContext(8, "Case8")).CustodianRepo;
            foreach (var name in new[] { "Carol", "Dave", "Erin", "Frank" })
                custodians.Insert(new Custodian { Name = name, EmailAddress = name.ToLower() + "@example.org", Active = true });

            var either = new RuleGroup
            {
                Condition = Condition.Or,
                Rules = new List<Rule> { new Rule { Field = "Name", Value = "Dave" }, new Rule { Field = "EmailAddress", Value = "erin@example.org" } }
            };
            var found = custodians.Search(either, new PagingParams());
            Assert.Equal(new[] { "Dave", "Erin" }, found.Items.Select(x => x.Name).OrderBy(x => x));

            var both = new RuleGroup { Condition = Condition.And, Rules = either.Rules };
            Assert.Empty(custodians.Search(both, new PagingParams()).Items);

            // Pages of two, sorted by name descending: Frank, Erin | Default, Dave | Carol.
            var page2 = custodians.GetAll(new PagingParams { PageNumber = 2, PageSize = 2 }, new FilterParams { SortBy = "Name", Descending = true });
            Assert.Equal(new[] { "Default", "Dave" }, page2.Items.Select(x => x.Name));
            Assert.Equal(5, page2.Pages.TotalItems);
            Assert.Equal(3, page2.Pages.TotalPages);

            var searched = custodians.GetAll(new PagingParams(), new FilterParams { SearchText = "r", SortBy = "Name" });
            Assert.Equal(new[] { "Carol", "Erin", "Frank" }, searched.Items.Select(x => x.Name));

            // FilterQuery is URL-safe base64 of "EmailAddress=carol@example.org".
            var query = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("EmailAddress=carol@example.org")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var filtered = custodians.GetAll(new PagingParams(), new FilterParams { FilterQuery = query });
            Assert.Equal("Carol", filtered.Items.Single().Name);

            Assert.Throws<ArgumentException>(() => custodians.GetAll(new PagingParams(), new FilterParams { SortBy = "Name; drop" }));
        }

        [Fact]
        public void EmptyRuleGroupSearchPagesAllRows()
        {
            var custodians = new CaseContextRepository(new CaseDataProviderContext(9, "Case9")).CustodianRepo;
            foreach (var name in new[] { "Gina", "Hank" })
                custodians.Insert(new Custodian { Name = name, EmailAddress = name.ToLower() + "@example.org", Active = true });

            var page = custodians.Search(new RuleGroup { Condition = Condition.And, Rules = new List<Rule>() }, new PagingParams { PageNumber = 1, PageSize = 2 });
            Assert.Equal(2, page.Items.Count());
            Assert.Equal(3, page.Pages.TotalItems); // with the seeded "Default"
        }

        [Fact]
        public void MasterDatabaseLinksCasesToSeededUsers()
        {
            var master = new MasterRepository();
            var admin = master.UserRepo.Search(x => x.LoginID == "administrator").Single();
            var adminRole = master.RoleRepo.Search(x => x.Name == Roles.Administrator.GetEnumString()).Single();
            Assert.Equal(new[] { Scopes.ManageUsersAndRoles.GetScopeString() }, adminRole.Scopes);

            var first = new PrinoVex.Forensic.DataProvider.Model.Master.Case { Name = "First" };
            var second = new PrinoVex.Forensic.DataProvider.Model.Master.Case { Name = "Second" };
            master.CaseRepo.Insert(new[] { first, second });
            master.CaseRepo.AssignCaseUser(second.ID, admin.ID);

            var cases = new MasterRepository().UserRepo.GetUserCases(admin.ID, new PagingParams());
            Assert.Equal("Second", cases.Items.Single().Name);
            Assert.Equal("administrator", master.CaseRepo.GetCaseUserByID(second.ID, admin.ID).LoginID);
            Assert.Null(master.CaseRepo.GetCaseUserByID(first.ID, admin.ID));
        }
    }
}
