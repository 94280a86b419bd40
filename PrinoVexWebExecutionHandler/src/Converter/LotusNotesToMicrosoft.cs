using PrinoVex.Web.Common;
using System.Runtime.CompilerServices;
using EWS = Microsoft.Exchange.WebServices.Data;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Lotus Notes to Microsoft 365 (and to its archive): mail and folders are built as for
    /// Exchange (Microsoft 365 takes the EWS message with its MIME); the EWS contacts and
    /// appointments made for Exchange become Graph contacts and events.
    /// </summary>
    public class LotusNotesToMicrosoft : LotusNotesToExchange
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            ContactItem DestinationContactItem = base.Convert(SourceContactItem, ConverterParam);
            if (DestinationContactItem?.Item is EWS.Contact Contact)
                DestinationContactItem.Item = ExchangeToO365.ToGraphContact(Contact);
            return DestinationContactItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            CalendarItem DestinationCalendarItem = base.Convert(SourceCalendarItem, ConverterParam);
            if (DestinationCalendarItem?.Item is EWS.Appointment Appointment)
                DestinationCalendarItem.Item = ExchangeToO365.ToGraphEvent(Appointment);
            return DestinationCalendarItem;
        }
    }
}
