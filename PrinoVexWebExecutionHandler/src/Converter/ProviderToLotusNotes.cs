using Chilkat;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.LotusNotes.NSFServiceContract.Enumerators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Attachment = PrinoVex.Web.LotusNotes.NSFServiceContract.Attachment;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Base of the converters with a Lotus Notes source: reads Notes time zone strings
    /// ("Z=5 DO=1 DL=3 -1 1 11 1 1 ZX=11 ZN=Eastern"), Notes names ("CN=Jane Doe/O=Acme") and
    /// builds a MIME message from the fields of a Notes mail document.
    /// </summary>
    public class ProviderToLotusNotes : ProviderToElasticSearch
    {
        #region Time zones

        /// <summary>
        /// The zone name after "ZN=", e.g. "Eastern"; null when the string has none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetLotusNotesTimeZoneString(string TimeZone)
        {
            Match ZoneName = Regex.Match(TimeZone ?? "", @"ZN=([^=]+?)\s*$");
            return ZoneName.Success ? ZoneName.Groups[1].Value.Trim() : null;
        }

        /// <summary>
        /// "DO=1" marks a zone that keeps daylight saving time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool CheckDayLightSavingSupport(string TimeZone)
        {
            return Regex.IsMatch(TimeZone ?? "", @"(^|\s)DO=1(\s|$)");
        }

        /// <summary>
        /// The Windows id of a Notes zone name: "Eastern" gives "Eastern Standard Time" (names in
        /// NonStandrardTimeZone stay as they are), no name gives "UTC". A zone that keeps no
        /// daylight saving while the named one does is the zone of the same offset without it,
        /// as "US Mountain Standard Time" for "Mountain" with DO=0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetStandardTimeZoneName(string LotusNotesTimeZone, bool ObservesDayLightSavings)
        {
            if (string.IsNullOrEmpty(LotusNotesTimeZone))
                return "UTC";
            string ZoneID = LotusNotesTimeZone.Contains("Standard Time") || NonStandrardTimeZone.Contains(LotusNotesTimeZone)
                ? LotusNotesTimeZone : LotusNotesTimeZone + " Standard Time";
            if (!ObservesDayLightSavings && TimeZoneInfo.TryFindSystemTimeZoneById(ZoneID, out TimeZoneInfo Zone) && Zone.SupportsDaylightSavingTime)
            {
                string Without = TimeZoneInfo.GetSystemTimeZones().Where(z => !z.SupportsDaylightSavingTime && z.BaseUtcOffset == Zone.BaseUtcOffset)
                    .Select(z => TimeZoneConverter.TZConvert.TryIanaToWindows(z.Id, out string WindowsID) ? WindowsID : z.Id)
                    .FirstOrDefault(id => id.EndsWith(ZoneID));
                return Without ?? ZoneID;
            }
            return ZoneID;
        }

        /// <summary>
        /// The wall time in the zone ZoneID of a Notes time, which the service gives in UTC
        /// (a local time is converted as it is); an unknown zone leaves the time as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DateTime CalculateDateTime(DateTime NotesDateTime, string ZoneID)
        {
            if (NotesDateTime == DateTime.MinValue || !TimeZoneInfo.TryFindSystemTimeZoneById(ZoneID ?? "", out TimeZoneInfo Zone))
                return NotesDateTime;
            DateTime Time = NotesDateTime.Kind == DateTimeKind.Local ? NotesDateTime.ToUniversalTime() : DateTime.SpecifyKind(NotesDateTime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(Time, Zone);
        }

        /// <summary>
        /// The days of a month or year rule's RepeatAdjust, as "15" or "1, 15".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetDayOfMonth(string[] RepeatAdjust)
        {
            return RepeatAdjust == null ? null : string.Join(", ", RepeatAdjust.Where(d => !string.IsNullOrWhiteSpace(d)).Select(d => d.Trim()));
        }

        #endregion

        #region Names and addresses

        /// <summary>
        /// The SMTP address of a Notes name: an address is kept, "Jane Doe &lt;jane@acme.com&gt;"
        /// gives its address, and a Notes name ("CN=Jane Doe/O=Acme") the source address of the
        /// user of that name; an unknown name gives its common name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetMappingResourceSMTP(string NotesName)
        {
            if (string.IsNullOrWhiteSpace(NotesName))
                return NotesName;
            Match Angle = Regex.Match(NotesName, "<([^>]+@[^>]+)>");
            if (Angle.Success)
                return Angle.Groups[1].Value.Trim();
            if (NotesName.Contains("@"))
                return NotesName.Trim();
            string CommonName = Regex.Replace(NotesName.Split('/')[0], "^CN=", "", RegexOptions.IgnoreCase).Trim();
            return UserCollection?.FirstOrDefault(u => string.Equals(u.Name, CommonName, StringComparison.OrdinalIgnoreCase)
                || string.Equals((u.FirstName + " " + u.LastName).Trim(), CommonName, StringComparison.OrdinalIgnoreCase))?.SourceEmailID ?? CommonName;
        }

        /// <summary>
        /// The destination address of a source address by the user and group mappings, else the
        /// source address itself.
        /// </summary>
        public string GetMappingResourceEmail(string SourceEmail)
        {
            return GetMappingResourceEmail(SourceEmail, true) ?? SourceEmail;
        }

        #endregion

        #region Mail

        /// <summary>
        /// Fills a message that has no raw MIME from the fields of the Notes document: subject,
        /// sender, dates and the plain-text body.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void GetEmailProperties(NotesEmailResponse NotesEmailResponse, Email Mime)
        {
            Mime.Subject = NotesEmailResponse.Subject ?? "";
            string From = GetMappingResourceSMTP(NotesEmailResponse.Principal ?? NotesEmailResponse.From);
            if (From?.Contains("@") == true)
                Mime.FromAddress = From;
            else if (!string.IsNullOrEmpty(From))
                Mime.FromName = From;
            DateTime Date = NotesEmailResponse.PostedDate != DateTime.MinValue ? NotesEmailResponse.PostedDate : NotesEmailResponse.Created;
            if (Date != DateTime.MinValue)
                Mime.EmailDate = Date;
            Mime.SetTextBody(NotesEmailResponse.Body ?? "", "text/plain");
        }

        /// <summary>
        /// Adds the document's SendTo, CopyTo and BlindCopyTo to the message, each list only when
        /// the message has none of that kind yet (a raw MIME keeps its own To and Cc).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void GetEmailRecipients(Email Mime, NotesEmailResponse NotesEmailResponse)
        {
            void Add(string[] Names, int Present, Func<string, string, bool> AddOne)
            {
                if (Present > 0 || Names == null)
                    return;
                foreach (string Name in Names.Where(n => !string.IsNullOrWhiteSpace(n)))
                {
                    string Address = GetMappingResourceSMTP(Name);
                    AddOne(Address.Contains("@") ? "" : Address, Address.Contains("@") ? Address : "");
                }
            }
            Add(NotesEmailResponse.SendTo, Mime.NumTo, Mime.AddTo);
            Add(NotesEmailResponse.CopyTo, Mime.NumCC, Mime.AddCC);
            Add(NotesEmailResponse.BlindCopyTo, Mime.NumBcc, Mime.AddBcc);
        }

        /// <summary>
        /// Adds the attachments the service sent apart from the MIME; an attachment may come in
        /// several pieces of one name, the last marked IsEOF. Those not marked IsAttachment are
        /// inline (related) parts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void EmailAttachment(Email Mime, List<Attachment> AttachmentList)
        {
            List<byte> Data = new List<byte>();
            for (int i = 0; i < (AttachmentList?.Count ?? 0); i++)
            {
                Attachment Piece = AttachmentList[i];
                Data.AddRange(Piece.FileData ?? new byte[0]);
                if (!Piece.IsEOF && i + 1 < AttachmentList.Count && AttachmentList[i + 1].Name == Piece.Name)
                    continue;
                if (Piece.IsAttachment)
                    Mime.AddDataAttachment(Piece.Name, Data.ToArray());
                else
                    Mime.AddRelatedData(Piece.Name, Data.ToArray());
                Data.Clear();
            }
        }

        #endregion
    }
}
