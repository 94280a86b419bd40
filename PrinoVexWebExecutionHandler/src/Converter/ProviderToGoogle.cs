/*
 * Adds a Google Meet conference-creation request to a Google Calendar event in place. It creates
 * the ConferenceData, CreateRequest and ConferenceSolutionKey objects only where they are missing,
 * so any values already set on them are kept.
 */
using Newtonsoft.Json;
using System;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionHandler.Converter;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.IO.Compression;
using Aspose.Email.Mapi;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Tools;
using Aspose.Email;
using TimeZoneConverter;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class ProviderToGoogle : BaseConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateMeetingLink(ref Event DestinationEvent)
        {
            // DestinationEvent is passed by ref, but only its members change and the caller's
            // reference is never replaced. A null event throws here.
            if (DestinationEvent.ConferenceData == null)
            {
                DestinationEvent.ConferenceData = new ConferenceData();
            }
            if (DestinationEvent.ConferenceData.CreateRequest == null)
            {
                DestinationEvent.ConferenceData.CreateRequest = new CreateConferenceRequest();
            }
            if (DestinationEvent.ConferenceData.CreateRequest.ConferenceSolutionKey == null)
            {
                DestinationEvent.ConferenceData.CreateRequest.ConferenceSolutionKey = new ConferenceSolutionKey();
            }
            // A fresh request ID is used on every call, so each call asks for a new conference.
            DestinationEvent.ConferenceData.CreateRequest.RequestId = Guid.NewGuid().ToString();
            // "hangoutsMeet" selects Google Meet as the conference kind and overwrites any type
            // already set on the key.
            DestinationEvent.ConferenceData.CreateRequest.ConferenceSolutionKey.Type = "hangoutsMeet";
        }
    }
}
