/*
 * Holds one calendar entry as a flat record of settable properties (strings, DateTime values,
 * integers, flags and three members of other types) with no logic of its own. It derives from
 * ContainerItemsBase and so carries whatever members that base defines. Every property is a public
 * auto-property, so callers can fill or change fields in any order. Nothing validates or links
 * related values such as Start, End and Duration.
 */
using System;
using TORTEZA.FileSystemItems;
using TORTEZA.SysMessagingItems;
using Stream = System.IO.Stream;

namespace PrinoVex.Forensic.IndexerItems
{
	public class CalendarItem : ContainerItemsBase
	{
		/// <summary>
		/// Each string property stays null until a caller assigns it, so code reading these values
		/// must allow for null as well as empty text.
		/// </summary>
		public string SentOnBehalfOfEmailAddress { get; set; }

		public string SentOnBehalfOfEmailType { get; set; }

		public string SentOnBehalfOfEntryID { get; set; }

		public string SentOnBehalfOfName { get; set; }

		public string SenderName { get; set; }

		public string SenderEntryID { get; set; }

		public string SenderEmailType { get; set; }

		public string ReminderSoundFile { get; set; }

		public string RequiredAttendees { get; set; }

		public string Resources { get; set; }

		public string ReplyRecipientNames { get; set; }

		public string VotingOptions { get; set; }

		public string VotingResponse { get; set; }

		/// <summary>
		/// The time-zone offsets are kept as strings rather than numbers or TimeSpan values, so any
		/// arithmetic on them needs the caller to parse them first.
		/// </summary>
		public string EndTimeZoneOffset { get; set; }

		public string StartTimeZoneOffset { get; set; }

		public string EndTimeZone { get; set; }

		public string TimeZone { get; set; }

		public string Location { get; set; }

		public string MeetingWorkspaceURL { get; set; }

		public string MessageClass { get; set; }

		public string Mileage { get; set; }

		public string GlobalAppointmentID { get; set; }

		public string NetShowURL { get; set; }

		public string NetMeetingServer { get; set; }

		public string NetMeetingOrganizerAlias { get; set; }

		public string NetMeetingDocPathName { get; set; }

		public string ConversationTopic { get; set; }

		public string ConversationIndex { get; set; }

		public string Contacts { get; set; }

		public string ConferenceServerPassword { get; set; }

		public string Categories { get; set; }

		public string Companies { get; set; }

		public string BillingInformation { get; set; }

		public string ReceivedByName { get; set; }

		public string ReceivedByEntryID { get; set; }

		public string Organizer { get; set; }

		public string OptionalAttendees { get; set; }

		public string RecurrenceString { get; set; }

		public string ICSPath { get; set; }

		public string FlagRequest { get; set; }

		public string OutlookVersion { get; set; }

		public string StartTimeZone { get; set; }

		public string RecurrenceState { get; set; }

		public string ReceivedOnBehalfOfName { get; set; }

		public string ReceivedOnBehalfOfEntryID { get; set; }

		public string EntryID { get; set; }

		/// <summary>
		/// DateTime has no null state here, so an unassigned date reads as DateTime.MinValue and
		/// can't be told apart from a date deliberately set to that value.
		/// </summary>
		public DateTime FlagDueBy { get; set; }

		public DateTime ReceivedTime { get; set; }

		public DateTime ClipStart { get; set; }

		public DateTime ClipEnd { get; set; }

		public DateTime CommonStart { get; set; }

		public DateTime CommonEnd { get; set; }

		public DateTime ReminderTime { get; set; }

		public DateTime ReplyTime { get; set; }

		/// <summary>
		/// Start, End, StartUTC, EndUTC and the time-zone variants are stored independently, so
		/// assigning one never updates another. Each keeps whatever DateTime.Kind the assigned
		/// value carried.
		/// </summary>
		public DateTime Start { get; set; }

		public DateTime StartInStartTimeZone { get; set; }

		public DateTime SentOn { get; set; }

		public DateTime StartUTC { get; set; }

		public DateTime ExpiryTime { get; set; }

		public DateTime EndUTC { get; set; }

		public DateTime EndInEndTimeZone { get; set; }

		public DateTime End { get; set; }

		public DateTime DeferredDeliveryTime { get; set; }

		public DateTime CreationTime { get; set; }

		public DateTime LastModificationTime { get; set; }

		/// <summary>
		/// Integer properties default to 0 when never assigned, so a 0 may mean either "unset" or a
		/// real zero.
		/// </summary>
		public int FlagIcon { get; set; }

		public int _Reserved4 { get; set; }

		public int _Reserved5 { get; set; }

		public int Flags { get; set; }

		/// <summary>
		/// Duration is stored apart from Start and End, and nothing here keeps it consistent with
		/// the gap between them.
		/// </summary>
		public int Duration { get; set; }

		public int BodyFormat { get; set; }

		public int RecurrenceType { get; set; }

		public int ApptProposalNum { get; set; }

		public int ApptCounterProposalDuration { get; set; }

		public int IntendedBusyStatus { get; set; }

		public int ApptAuxFlags { get; set; }

		public int ApptUnsendableRecips { get; set; }

		public int AutoStartWhen { get; set; }

		public int AppointmentSequenceNumber { get; set; }

		public int TaskMode { get; set; }

		public int BusyStatus { get; set; }

		public int MeetingStatus { get; set; }

		public int NetMeetingType { get; set; }

		public int ResponseStatus { get; set; }

		public int ApptColor { get; set; }

		public int Sensitivity { get; set; }

		/// <summary>
		/// Size is a 32-bit int, so it can't hold a value above int.MaxValue.
		/// </summary>
		public int Size { get; set; }

		public int ReminderMinutesBeforeStart { get; set; }

		public int OutlookInternalVersion { get; set; }

		public int FlagStatus { get; set; }

		public int Importance { get; set; }

		public int InternetCodepage { get; set; }

		/// <summary>
		/// Boolean properties default to false, so an unassigned flag reads the same as one
		/// explicitly set to false.
		/// </summary>
		public bool DownloadPictures { get; set; }

		public bool DeleteAfterSubmit { get; set; }

		public bool AllDayEvent { get; set; }

		public bool AlternateRecipientAllowed { get; set; }

		public bool AutoForwarded { get; set; }

		public bool ConferenceServerAllowExternal { get; set; }

		public bool ReadReceiptRequested { get; set; }

		public bool ForceUpdateToAllAttendees { get; set; }

		public bool OriginatorDeliveryReportRequested { get; set; }

		public bool NoAging { get; set; }

		public bool Modified { get; set; }

		public bool HidePaperClip { get; set; }

		public bool NetMeetingAutoStart { get; set; }

		public bool IsRecurring { get; set; }

		public bool IsOnlineMeeting { get; set; }

		public bool IsPrivate { get; set; }

		public bool ReplyRequested { get; set; }

		public bool MeetingRequestWasSent { get; set; }

		public bool ApptCounterProposal { get; set; }

		public bool AllowNewTimeProposal { get; set; }

		public bool UnRead { get; set; }

		public bool SendAsICal { get; set; }

		public bool RecipientReassignmentProhibited { get; set; }

		public bool ReminderOverrideDefault { get; set; }

		public bool ReminderPlaySound { get; set; }

		public bool ReminderSet { get; set; }

		public bool Submitted { get; set; }

		public bool Sent { get; set; }

		public bool ResponseRequested { get; set; }

		/// <summary>
		/// These three members start at their type's default value and change only when a caller
		/// assigns them.
		/// </summary>
		public AppoinmentType AppoinmentType { get; set; }

		public AppointmentID Appointment_ID { get; set; }

		public Recurrence RecurrenceObject { get; set; }

		/// <summary>
		/// The parameterless constructor sets nothing itself. Every property keeps its default
		/// until assigned, apart from anything the base class constructor, which runs first, sets
		/// up.
		/// </summary>
		public CalendarItem()
		{
		}
	}
}
