/*
 * Static strings used by the Exchange code: the EWS path appended to a server host, lists of item
 * and folder message classes, and directory attribute names with LDAP and GC path prefixes.
 */
using System;

namespace PrinoVex.Web.MicrosoftExchange
{
    class ExchangeConstant
    {
        public static string ServerEWSResourceVersion = @"/EWS/Exchange.asmx";

        /// <summary>
        /// Each list holds several class names in one string, separated by commas without spaces.
        /// </summary>
        public static string EmailItemClass = "IPM.Note,IPM.Schedule.Meeting.Request,REPORT.IPM.Note.NDR,IPM.Schedule.Meeting.Resp.Pos";
        public static string EmailFolderClass = "IPF.Note,IPF.Note.OutlookHomepage";
        public static string CalendarItemClass = "IPM.Appointment";
        public static string CalendarFolderClass = "IPF.Appointment,IPF.Appointment.Birthday";
        public static string ContactItemClass = "IPM.Contact";
        public static string ContactFolderClass = "IPF.Contact";
        public static string GivenName = "givenName";
        public static string SamAccountName = "samaccountname";
        public static string LastName = "sn";
        public static string EmailAddress = "proxyaddresses";
        public static string Protocol = "LDAP://";
        public static string ProtocolIncludeSubDomain = "GC://";
    }
}
