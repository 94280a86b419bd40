/*
 * Holds the state carried through a work-load run, in three nested contexts plus a per-item one.
 * The base execution context keeps the resource context, the source and destination services, a
 * thread-safe error queue and a completion event. The job context adds the work-load job, a main
 * processing delegate and a producer-consumer of batch contexts. The batch context adds the item
 * contexts and folders to handle and an item processing delegate, so a batch is also a job and an
 * execution context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ProviderFacade;
using static System.Char;
using Error = PrinoVex.Web.Common.Error;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// The first constructor leaves WorkLoadJob null; because the field is readonly, only the
    /// second constructor can set it.
    /// </summary>
    public class WorkLoadJobExecutionContext<TResource, TResourceJob> : ExecutionContext<TResource, TResourceJob>
                                                                        where TResource : Resource
                                                                        where TResourceJob : ResourceJob
    {
        public readonly WorkLoadJob WorkLoadJob;
        /// <summary>
        /// Assigned by the caller; nothing in these classes invokes it.
        /// </summary>
        public WorkLoadMainProcessing<TResource, TResourceJob> WorkLoadMainProcessingFunction;

        /// <summary>
        /// Carries batch contexts of the same resource types, so each batch passed through it keeps
        /// the job's services and types.
        /// </summary>
        public ProducerConsumer<BatchExecutionContext<TResource, TResourceJob>> ProducerConsumer { get; set; }

        /// <summary>
        /// NoInlining keeps each of these constructors and methods as its own frame, so it shows up
        /// separately in stack traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkLoadJobExecutionContext(ResourceContext<TResource, TResourceJob> ResourceContext,
                                           IResourceServices Source, IResourceServices Destination) : base(ResourceContext, Source, Destination)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkLoadJobExecutionContext(ResourceContext<TResource, TResourceJob> ResourceContext,
                                           IResourceServices Source, IResourceServices Destination
                                          , WorkLoadJob WorkLoadJob) : base(ResourceContext, Source, Destination)
        {
            this.WorkLoadJob = WorkLoadJob;
        }
    }

    public class ExecutionContext<TResource, TResourceJob> where TResource : Resource where TResourceJob : ResourceJob
    {
        public readonly ResourceContext<TResource, TResourceJob> ResourceContext;
        public readonly IResourceServices Source;
        public readonly IResourceServices Destination;

        /// <summary>
        /// Handlers receive the raising context as Sender, which may be a job or batch subclass.
        /// </summary>
        public delegate void Completed(object Sender);

        public event Completed OnCompleted;


        /// <summary>
        /// Readonly and created in the constructor, so it is never null and never swapped; a
        /// ConcurrentQueue lets several threads add errors at once.
        /// </summary>
        public readonly ConcurrentQueue<Error> ErrorQueue;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExecutionContext(ResourceContext<TResource, TResourceJob> ResourceContext, IResourceServices Source,
                                IResourceServices Destination)
        {
            this.ResourceContext = ResourceContext;
            this.Source = Source;
            this.Destination = Destination;
            ErrorQueue = new ConcurrentQueue<Error>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseOnCompletedEvent()
        {
            // With no subscribers nothing happens; handlers run on the calling thread, one after
            // another.
            OnCompleted?.Invoke(this);
        }
    }

    /// <summary>
    /// Passes WorkLoadJob up the chain, so a batch always goes through the job-setting constructor.
    /// </summary>
    public class BatchExecutionContext<TResource, TResourceJob> : WorkLoadJobExecutionContext<TResource, TResourceJob>
                                                                        where TResource : Resource
                                                                        where TResourceJob : ResourceJob
    {
        public List<ItemContext> ToProcessItemsContexts;
        public List<Folder> FolderList;
        public WorkLoadItemProcessing<TResource, TResourceJob> WorkLoadItemProcessingFunction;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BatchExecutionContext(ResourceContext<TResource, TResourceJob> ResourceContext,
                                           IResourceServices Source, IResourceServices Destination,
                                          WorkLoadJob WorkLoadJob) : base(ResourceContext, Source, Destination, WorkLoadJob
                                                                         )
        {
            // The item list starts empty, but FolderList is not set here and stays null until
            // assigned.
            this.ToProcessItemsContexts = new List<ItemContext>();
        }
    }

    public class ItemContext
    {
        /// <summary>
        /// These four readonly fields are fixed by the constructor; the item, converter and record
        /// fields below stay writable.
        /// </summary>
        public readonly Folder Folder;
        public readonly WorkLoadJob WorkLoadJob;
        public readonly ModuleWorkLoadOptions ModuleWorkLoadOptions;
        public readonly string SourceID;
        public ProviderItem SourceItem;
        public ProviderItem DestinationItem;
        public ConverterParam ConverterParam;
        public ProcessedItem ProcessedItemRecord;
        public bool IsAttachment;
        /// <summary>
        /// The lock this item holds while its devices security group is assigned.
        /// </summary>
        public LockDetails CurrLockDetails;
        /// <summary>
        /// The file that keeps the item's extracted text when it does not fit its body.
        /// </summary>
        public string ExtractedTextSaveLocation;

        /// <summary>
        /// Reads through WorkLoadJob, which the constructor never checks, so a null job makes this
        /// property throw NullReferenceException.
        /// </summary>
        public DataProvider.Model.WorkLoadType WorkLoadType => WorkLoadJob.WorkLoadType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ItemContext(string SourceID, Folder Folder, WorkLoadJob WorkLoadJob, ModuleWorkLoadOptions ModuleWorkLoadOptions)
        {
            this.SourceID = SourceID;
            this.Folder = Folder;
            this.WorkLoadJob = WorkLoadJob;
            this.ModuleWorkLoadOptions = ModuleWorkLoadOptions;
        }
    }
}
