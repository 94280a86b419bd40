/*
 * Holds the state for one resource of a project as a plain data object with no logic of its own.
 * The resource, project, repository, job and the email-match flag are set once by the constructor
 * and have private setters. The two provider facades and the source, destination and to-update
 * lists can be set publicly and stay null until a caller assigns them. Each member is a property
 * over a private field, and every accessor is marked NoInlining, so the JIT keeps each one as a
 * separate call.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using System.Collections.Generic;
using PrinoVex.Web.ExecutionHandler;
using Microsoft.Extensions.Logging;
using Quartz;
using System.Security.Cryptography.X509Certificates;
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.ExecutionService
{
    /// <summary>
    /// The constraints match those on the service's delegates, except that TResource needs no
    /// parameterless constructor here.
    /// </summary>
    public class ResourceValidateContext<TResource, TResourceItem>
        where TResource : Resource
        where TResourceItem : ProviderItem
    {
        /// <summary>
        /// The first four fields and the email flag are written only through the constructor.
        /// </summary>
        private TResource _resource;
        private Project _project;
        private IRepository _repository;
        private StandardJob _standardJob;
        private IProviderFacade _sourceFacade;
        private IProviderFacade _destinationFacade;
        /// <summary>
        /// These lists are held by reference, so a list read through its property is the same
        /// instance the context keeps, and changes made to it are seen by every holder of the
        /// context.
        /// </summary>
        private List<TResourceItem> _sourceResourceItems;
        private List<TResourceItem> _destinationResourceItems;
        private List<TResource> _toUpdateResourceItems;
        private bool _destinationEmailIDSameAsSource;

        /// <summary>
        /// The private setter means the resource cannot be replaced after construction, though its
        /// own members can still change.
        /// </summary>
        public TResource Resource
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _resource; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set{  _resource= value; }
        }

        public Project Project
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _project; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set{  _project= value; }
        }

        public IRepository Repository
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _repository; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set{  _repository= value; }
        }

        public StandardJob StandardJob
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _standardJob; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set{  _standardJob= value; }
        }

        /// <summary>
        /// The source and destination facades have public setters and are not set by the
        /// constructor, so they read as null until a caller assigns them.
        /// </summary>
        public IProviderFacade SourceFacade
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _sourceFacade; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set{  _sourceFacade= value; }
        }

        public IProviderFacade DestinationFacade
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _destinationFacade; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set{  _destinationFacade= value; }
        }

        /// <summary>
        /// This is null until assigned, so callers must set it before enumerating it.
        /// </summary>
        public List<TResourceItem> SourceResourceItems
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _sourceResourceItems; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set{  _sourceResourceItems= value; }
        }

        public List<TResourceItem> DestinationResourceItems
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _destinationResourceItems; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set{  _destinationResourceItems= value; }
        }

        /// <summary>
        /// Unlike the two item lists, this holds TResource objects rather than provider items.
        /// </summary>
        public List<TResource> ToUpdadateResourceItems
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _toUpdateResourceItems; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set{  _toUpdateResourceItems= value; }
        }

        /// <summary>
        /// This is fixed by the constructor argument and cannot be changed afterwards.
        /// </summary>
        public bool DestinationEmailIDSameAsSource
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get{ return _destinationEmailIDSameAsSource; }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set{  _destinationEmailIDSameAsSource= value; }
        }

        /// <summary>
        /// No argument is checked, so a null passed in is stored as is and only fails when a caller
        /// uses that property.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ResourceValidateContext(
            TResource Resource, 
            Project Project, 
            IRepository Repository, 
            StandardJob StandardJob,
            bool DestinationEmailIDSameAsSource)
        {
            // Assigning through the private setters rather than the fields sends each value
            // through the same accessor that later reads return.
            this.Resource = Resource;
            this.Project = Project;
            this.Repository = Repository;
            this.StandardJob = StandardJob;
            // Only these five values are set here; the facades and all three lists keep their
            // default of null.
            this.DestinationEmailIDSameAsSource = DestinationEmailIDSameAsSource;
        }
    }
}
