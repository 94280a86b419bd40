/*
 * Feeds resources to a producer-consumer processor and then keeps feeding it resources requested
 * while it runs. Start subscribes to a named event bus and creates the queue of requested resource
 * IDs, so Start must run before events arrive. Each event whose project name matches this project
 * has its resource ID queued. ProcessResourceList sends the initial list, then blocks on that
 * queue, loads each requested resource, marks it and passes it on. Stop unsubscribes from the bus
 * and completes the queue, which ends the wait.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ProviderFacade;

namespace PrinoVex.Web.ExecutionHandler
{
	public class LiveProcessingHandler<TResource, TResourceJob> : Handler<TResource, TResourceJob>
		where TResource : Resource
		where TResourceJob : ResourceJob, new()
	{
		private readonly IEventBus ProcessUserEventBus = null;
		private BlockingCollection<string> ProducerItemCollection = null;

		public LiveProcessingHandler(long ProjectID, IProviderFacade Source, IProviderFacade Destination, IRepository Repository) : base(ProjectID, Source, Destination, Repository, null)
		{
			ProcessUserEventBus = EventBus.GetInstance("processresourceeventbus");
		}

		public override void Start(HandlerStartParams HandlerStartParams)
		{
			ProcessUserEventBus.Unsubscribe<string>(ProcessResourceEvent);
			ProcessUserEventBus.Subscribe<string>(ProcessResourceEvent);
			// A new queue is created on each Start because Stop completes the old one, and Add on
			// a completed BlockingCollection throws.
			ProducerItemCollection = new BlockingCollection<string>();
			base.Start(HandlerStartParams);
		}

		private void ProcessResourceEvent(EventMessage<string> ResourceEvent)
		{
			if (!string.IsNullOrEmpty(ResourceEvent.Payload))
			{
				dynamic ResourceDetails = JsonConvert.DeserializeObject<dynamic>(ResourceEvent.Payload);

				// The payload must carry ProjectName and ResourceID fields; .Value reads each JSON
				// token's plain value.
				if (Project.Name == ResourceDetails.ProjectName.Value)
				{
					ProducerItemCollection.Add(ResourceDetails.ResourceID.Value);
				}
			}
		}


		public override void ProcessResourceList(ProducerConsumer<TResource> ResourceProcessor, List<TResource> Resource_List)
		{
			string OnDemandSourceId = null;
			do
			{
				// On the first pass this is null, so only the passed-in list is fed.
				if (!string.IsNullOrEmpty(OnDemandSourceId))
				{
					TResource ResourceToAdd = ResourceRepo.GetBySourceID(OnDemandSourceId);
					bool AddOnDemandResourceToList = true;
					// A resource already held by the processor, matched by SourceEmailID, is
					// neither re-marked, saved nor queued again.
					foreach (TResource AlreadyInListResource in ResourceProcessor.GetItemList())
					{
						if (AlreadyInListResource.SourceEmailID == OnDemandSourceId)
						{
							AddOnDemandResourceToList = false;
							break;
						}
					}
					if (AddOnDemandResourceToList)
					{
						MarkResourceAndWorkloadStatus(ResourceToAdd);
						ResourceRepo.Update(ResourceToAdd);
						Resource_List.Add(ResourceToAdd);
					}
				}

				foreach (TResource Resource in Resource_List)
				{
					if (CancellationToken.IsCancellationRequested)
					{
						break;
					}
					ResourceProcessor.AddItem(Resource);
				}
				// Reset so the next pass holds only the newly requested resource.
				Resource_List = new List<TResource>();
				// Blocks until an on-demand ID arrives; Stop calls CompleteAdding, so an idle wait
				// ends there instead of hanging (TryTake gives false there, where Take throws).
				ProducerItemCollection.TryTake(out OnDemandSourceId, System.Threading.Timeout.Infinite);
				// When Stop has completed the queue, the loop ends even if an ID was just taken.
				if (ProducerItemCollection.IsAddingCompleted)
				{
					break;
				}
			} while (!CancellationToken.IsCancellationRequested);
		}


		public override void ProcessResource(TResource Resource)
		{
			base.ProcessResource(Resource);

			// Cleared and saved after the base processing so the stored resource no longer shows
			// as marked for execution.
			Resource.MarkedForExecution = false;
			ResourceRepo.Update(Resource);
		}

		public override void Stop()
		{
			ProcessUserEventBus.Unsubscribe<string>(ProcessResourceEvent);
			// Releases the TryTake blocked in ProcessResourceList.
			ProducerItemCollection.CompleteAdding();
			base.Stop();
		}
	}
}
