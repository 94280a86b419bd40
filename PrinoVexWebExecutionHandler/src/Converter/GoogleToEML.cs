/*
 * Declares a Gmail-to-export converter that adds nothing to ProviderToExport: its only member is
 * an empty parameterless constructor, so every behaviour it has is inherited from the base class.
 */
using System;

using Google.Apis.Gmail.v1.Data;
using Google.Apis.Gmail.v1;

using PrinoVex.Web.Common;
using TORTEZA.SysMessagingItems;
using PrinoVex.Web.FileSystem;
using Newtonsoft.Json;
using PrinoVex.Web.DataProvider.Model.Resource;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class GoogleToEML : ProviderToExport
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]        public GoogleToEML()
        {
		}
    }
}
