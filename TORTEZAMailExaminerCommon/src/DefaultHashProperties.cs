using System.Collections.Generic;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MailConstants
{
    /// <summary>
    /// The properties an item is hashed over when no list of names is given: for a mail, who sent
    /// it to whom, when, and what it says; for an appointment, what, where and when; for a
    /// document, its title, subject, author, type and size. Any other object is hashed as a mail
    /// (the index items carry the same property names).
    /// </summary>
    public static class DefaultHashProperties
    {
        public static readonly IList<string> Mail = new[] { "SenderEmailAddress", "To", "CC", "BCC", "Subject", "SentOn", "Body" };
        public static readonly IList<string> Appointment = new[] { "Subject", "Location", "Start", "End", "Body" };
        public static readonly IList<string> Document = new[] { "Title", "Subject", "Author", "Extension", "Size" };

        public static IList<string> For(object p_objItem)
        {
            if (p_objItem is AppointmentItem)
                return Appointment;
            if (p_objItem is MetaDataProperties)
                return Document;
            return Mail;
        }
    }
}
