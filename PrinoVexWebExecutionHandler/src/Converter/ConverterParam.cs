/*
 * Carries the context a converter needs for one conversion. The destination mailbox ID, workload
 * type and module settings are fixed when the object is built. The folder list and resource
 * context can be assigned later. ImapToImap reads Folders to swap source folder IDs for
 * destination IDs, so the list has to be set before emails are converted.
 */
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using System;
using System.Collections.Generic;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class ConverterParam
    {
       
        public readonly string DestinationEmailID;
        public readonly WorkLoadType WorkLoadType;

        List<DataProvider.Model.Resource.Folder> folders;
        /// <summary>
        /// Settable at any time. ImapToImap searches this list by SourceID, so a null list makes
        /// its email conversion throw, and that exception is wrapped as a ConvertException.
        /// </summary>
        public List<DataProvider.Model.Resource.Folder> Folders
        {
            get
            {
              return folders;
            }
            set
            {
                folders = value;
            }
        }

        ModuleSettings moduleSettings;
        public ModuleSettings ModuleSettings
        {
            get
            {
                return moduleSettings;
            }
            // The setter is private, and only the constructor assigns it, so the settings cannot
            // be replaced from outside after construction.
            private set
            {
                moduleSettings = value;
            }
        }

        DataProvider.Model.Master.Resource _resourceContext;
        public DataProvider.Model.Master.Resource ResourceContext
        {
            get
            {
                return _resourceContext;
            }
            set
            {
                _resourceContext = value;
            }
        }

        public ConverterParam(string DestinationEmailID , WorkLoadType WorkLoadType , ModuleSettings ModuleSettings)
        {
            this.DestinationEmailID = DestinationEmailID;
            this.WorkLoadType = WorkLoadType;
            this.ModuleSettings = ModuleSettings;                       
        }
    }
}
