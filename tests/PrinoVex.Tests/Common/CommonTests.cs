using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionService;
using Xunit;

namespace PrinoVex.Tests.Common
{
    public class CommonTests
    {
        // The loggers of ProducerConsumer and EventBus write under the data folder: a fresh one.
        static CommonTests()
        {
            if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prinovex-tests-" + Guid.NewGuid()));
        }

        // An iterator as the providers write them: it hands out one page per GetPageData and says
        // through HasNextPage whether another follows.
        private class PagedUsers : BasePageIterator<UserItem>
        {
            private readonly int Total, PageSize;
            private int Next;

            public PagedUsers(int Total, int PageSize)
            {
                this.Total = Total;
                this.PageSize = PageSize;
                UserEmailID = "admin@example.org";
            }

            public override List<UserItem> GetPageData()
            {
                var Page = Enumerable.Range(Next, Math.Min(PageSize, Total - Next)).Select(i => new UserItem("u" + i + "@example.org") { ItemID = i.ToString() }).ToList();
                Next += Page.Count;
                return Page;
            }

            public override bool HasNextPage() => Next < Total;
        }

        // An iterator that only knows its one page, and keeps the base class's Initialize and
        // HasNextPage.
        private class OnePage : BasePageIterator<FolderItem>
        {
            public override List<FolderItem> GetPageData() => new List<FolderItem> { new FolderItem("u@example.org", null) { ItemID = "Inbox" } };
        }

        // The loop the execution service and the handler run over a provider's iterator.
        private static List<T> ReadAll<T>(IPageIterator<T> Iterator) where T : ProviderItem
        {
            var Items = new List<T>();
            Assert.True(Iterator.Initialize(new ProviderQuery { PageSize = 500 }));
            int Pages = 0;
            do
            {
                Items.AddRange(Iterator.GetPageData());
                Assert.True(++Pages < 100, "the iterator never ends");
            } while (Iterator.HasNextPage());
            return Items;
        }

        [Theory]
        [InlineData(0, 10)]
        [InlineData(25, 10)]
        [InlineData(30, 10)]
        public void PageIteratorLoopReadsEveryItemOnce(int Total, int PageSize)
        {
            var Items = ReadAll(new PagedUsers(Total, PageSize));
            Assert.Equal(Enumerable.Range(0, Total).Select(i => i.ToString()), Items.Select(x => x.ItemID));
            Assert.Equal("Inbox", Assert.Single(ReadAll(new OnePage())).ItemID);
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(200, 4)]
        [InlineData(3, 8)]
        public void ProducerConsumerFinishesEveryItem(int Items, int Consumers)
        {
            var Done = new ConcurrentBag<string>();
            var Worker = new ProducerConsumer<string>("test", Consumers, Item =>
            {
                if (Item == "bad") throw new InvalidOperationException("bad item");
                Task.Delay(Item.Length % 3).Wait();
                Done.Add(Item);
            });
            Worker.StartConsumer();
            for (int i = 0; i < Items; i++)
            {
                Worker.AddItem("item" + i);
                if (i == Items / 2) Worker.AddItem("bad");
            }
            Worker.AddingCompleted();
            Worker.WaitToFinish();

            Assert.Equal(Enumerable.Range(0, Items).Select(i => "item" + i).OrderBy(x => x), Done.OrderBy(x => x));
            Assert.True(Worker.ErrorQueue.TryDequeue(out Error Failed));
            Assert.Equal(ErrorCode.ExceptionOccured, Failed.ErrorCode);
            Assert.Empty(Worker.ErrorQueue);
        }

        [Fact]
        public void EventBusDeliversByBusNameAndPayloadType()
        {
            string Name = "bus-" + Guid.NewGuid();
            var Received = new List<string>();
            Action<EventMessage<MigrationEvent>> OnMigration = m => Received.Add("migration:" + m.Payload.ProjectName + ":" + m.EventName + ":" + m.Origin);
            Action<EventMessage<string>> OnText = m => Received.Add("text:" + m.Payload);

            EventBus.GetInstance(Name).Subscribe(OnMigration);
            EventBus.GetInstance(Name).Subscribe<string>(m => throw new InvalidOperationException("a failing subscriber"));
            EventBus.GetInstance(Name).Subscribe(OnText);
            EventBus.GetInstance(Name + "-other").Subscribe<string>(m => Received.Add("other bus:" + m.Payload));

            IEventBus Bus = EventBus.GetInstance(Name);
            Bus.Publish("Migration_Started", new MigrationEvent("P1", NotificationTemplateId.StartEvent), "HandlerBase");
            Bus.Publish("Live", "r1", "LiveProcessing");
            Bus.Unsubscribe(OnText);
            Bus.Publish("Live", "r2", "LiveProcessing");

            Assert.Same(Bus, EventBus.GetInstance(Name));
            Assert.Equal(new[] { "migration:P1:Migration_Started:HandlerBase", "text:r1" }, Received);
        }

        [Theory]
        [InlineData(ActivationStatus.ActivationFailed, "Activation Failed")]
        [InlineData(StandardJobName.FetchSourceResources, "fetch source resources")]
        [InlineData(ActivationStatus.Activated | ActivationStatus.ActivationFailed, "Activated, ActivationFailed")]
        public void GetEnumStringGivesTheDisplayTextOrTheName(Enum Value, string Expected)
        {
            Assert.Equal(Expected, Value.GetEnumString());
        }

        [Fact]
        public void HandlerCommandQueueTopElementWaitsForACommand()
        {
            var Queue = new HandlerCommandQueue<string>();
            var Taken = Task.Run(() => Queue.getTopElement());
            Assert.False(Taken.Wait(200));

            Queue.Add("first");
            Queue.Add("second");
            Assert.True(Taken.Wait(5000));
            Assert.Equal("first", Taken.Result);
            Assert.Equal("second", Queue.getTopElement());
        }
    }
}
