namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using PrinoVex.Web.LotusNotes.NSFServiceContract;
    
    /// <summary>
    /// NotesCalendarResponse
    /// </summary>
    [DataContract]
    public class NotesCalendarResponse
    {
        /// <summary>
        /// ErrorInfo
        /// </summary>
        [DataMember(Order = 1)]
        public ErrorInfo ErrorInfo { get; set; }

        /// <summary>
        /// RequestID
        /// </summary>
        [DataMember(Order = 2)]
        public string RequestID { get; set; }

        /// <summary>
        /// NoteDocumentID
        /// </summary>
        [DataMember(Order = 3)]
        public string NoteDocumentID { get; set; }

        /// <summary>
        /// Result
        /// </summary>
        [DataMember(Order = 4)]
        public bool Result { get; set; }

        /// <summary>
        /// Subject
        /// </summary>
        [DataMember(Order = 5)]
        public string Subject { get; set; }

        /// <summary>
        /// Body
        /// </summary>
        [DataMember(Order = 6)]
        public string Body { get; set; }

        /// <summary>
        /// Location
        /// </summary>
        [DataMember(Order = 7)]
        public string Location { get; set; }

        /// <summary>
        /// BusyPriority
        /// </summary>
        [DataMember(Order = 8)]
        public string BusyPriority { get; set; }

        /// <summary>
        /// PublicAccess
        /// </summary>
        [DataMember(Order = 9)]
        public string PublicAccess { get; set; }

        /// <summary>
        /// OrgConfidential
        /// </summary>
        [DataMember(Order = 10)]
        public string OrgConfidential { get; set; }

        /// <summary>
        /// NOTICETYPE
        /// </summary>
        [DataMember(Order = 11)]
        public string NOTICETYPE { get; set; }

        /// <summary>
        /// Importance
        /// </summary>
        [DataMember(Order = 12)]
        public string Importance { get; set; }

        /// <summary>
        /// AppointmentType
        /// </summary>
        [DataMember(Order = 13)]
        public string AppointmentType { get; set; }

        /// <summary>
        /// Categories
        /// </summary>
        [DataMember(Order = 14)]
        public string[] Categories { get; set; }

        /// <summary>
        /// Alarms
        /// </summary>
        [DataMember(Order = 15)]
        public string Alarms { get; set; }

        /// <summary>
        /// AlarmOffset
        /// </summary>
        [DataMember(Order = 16)]
        public string AlarmOffset { get; set; }

        /// <summary>
        /// RequiredAttendees
        /// </summary>
        [DataMember(Order = 17)]
        public string[] RequiredAttendees { get; set; }

        /// <summary>
        /// AltRequiredNames
        /// </summary>
        [DataMember(Order = 18)]
        public string[] AltRequiredNames { get; set; }

        /// <summary>
        /// SendTo
        /// </summary>
        [DataMember(Order = 19)]
        public string[] SendTo { get; set; }

        /// <summary>
        /// AltOptionalNames
        /// </summary>
        [DataMember(Order = 20)]
        public string[] AltOptionalNames { get; set; }

        /// <summary>
        /// OptionalAttendees
        /// </summary>
        [DataMember(Order = 21)]
        public string[] OptionalAttendees { get; set; }

        /// <summary>
        /// CopyTo
        /// </summary>
        [DataMember(Order = 22)]
        public string[] CopyTo { get; set; }

        /// <summary>
        /// AltFYINames
        /// </summary>
        [DataMember(Order = 23)]
        public string[] AltFYINames { get; set; }

        /// <summary>
        /// FYIAttendees
        /// </summary>
        [DataMember(Order = 24)]
        public string[] FYIAttendees { get; set; }

        /// <summary>
        /// BlindCopyTo
        /// </summary>
        [DataMember(Order = 25)]
        public string[] BlindCopyTo { get; set; }

        /// <summary>
        /// Created
        /// </summary>
        [DataMember(Order = 26)]
        public DateTime Created { get; set; }

        /// <summary>
        /// LastModified
        /// </summary>
        [DataMember(Order = 27)]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Repeats
        /// </summary>
        [DataMember(Order = 28)]
        public string Repeats { get; set; }

        /// <summary>
        /// STARTDATETIME
        /// </summary>
        [DataMember(Order = 29)]
        public DateTime STARTDATETIME { get; set; }

        /// <summary>
        /// EndDateTime
        /// </summary>
        [DataMember(Order = 30)]
        public DateTime EndDateTime { get; set; }

        /// <summary>
        /// StartTimeZone
        /// </summary>
        [DataMember(Order = 31)]
        public string StartTimeZone { get; set; }

        /// <summary>
        /// EndTimeZone
        /// </summary>
        [DataMember(Order = 32)]
        public string EndTimeZone { get; set; }

        /// <summary>
        /// RepeatUnit
        /// </summary>
        [DataMember(Order = 33)]
        public string RepeatUnit { get; set; }

        /// <summary>
        /// RepeatForUnit
        /// </summary>
        [DataMember(Order = 34)]
        public string RepeatForUnit { get; set; }

        /// <summary>
        /// RepeatHow
        /// </summary>
        [DataMember(Order = 35)]
        public string RepeatHow { get; set; }

        /// <summary>
        /// RepeatDates
        /// </summary>
        [DataMember(Order = 36)]
        public string[] RepeatDates { get; set; }

        /// <summary>
        /// RepeatInterval
        /// </summary>
        [DataMember(Order = 37)]
        public string RepeatInterval { get; set; }

        /// <summary>
        /// RepeatInstanceDates
        /// </summary>
        [DataMember(Order = 38)]
        public DateTime RepeatInstanceDates { get; set; }

        /// <summary>
        /// CalendarDateTime
        /// </summary>
        [DataMember(Order = 39)]
        public DateTime CalendarDateTime { get; set; }

        /// <summary>
        /// RepeatFor
        /// </summary>
        [DataMember(Order = 40)]
        public string RepeatFor { get; set; }

        /// <summary>
        /// RepeatAdjust
        /// </summary>
        [DataMember(Order = 41)]
        public string[] RepeatAdjust { get; set; }

        /// <summary>
        /// dispAppointmentType
        /// </summary>
        [DataMember(Order = 42)]
        public string dispAppointmentType { get; set; }

        /// <summary>
        /// Chair
        /// </summary>
        [DataMember(Order = 43)]
        public string Chair { get; set; }

        /// <summary>
        /// BookFreeTime
        /// </summary>
        [DataMember(Order = 44)]
        public string BookFreeTime { get; set; }

        /// <summary>
        /// RoomToReserve
        /// </summary>
        [DataMember(Order = 45)]
        public string RoomToReserve { get; set; }

        /// <summary>
        /// Resources
        /// </summary>
        [DataMember(Order = 46)]
        public string Resources { get; set; }

        /// <summary>
        /// ReturnReceipt
        /// </summary>
        [DataMember(Order = 47)]
        public string ReturnReceipt { get; set; }

        /// <summary>
        /// OnlineMeeting
        /// </summary>
        [DataMember(Order = 48)]
        public string OnlineMeeting { get; set; }

        /// <summary>
        /// STRoomName
        /// </summary>
        [DataMember(Order = 49)]
        public string STRoomName { get; set; }

        /// <summary>
        /// MeetingPassword
        /// </summary>
        [DataMember(Order = 50)]
        public string MeetingPassword { get; set; }

        /// <summary>
        /// dspSTConfPhone
        /// </summary>
        [DataMember(Order = 51)]
        public string dspSTConfPhone { get; set; }

        /// <summary>
        /// STUnyteConferenceURL
        /// </summary>
        [DataMember(Order = 52)]
        public string STUnyteConferenceURL { get; set; }

        /// <summary>
        /// Sign
        /// </summary>
        [DataMember(Order = 53)]
        public string Sign { get; set; }

        /// <summary>
        /// Encrypt
        /// </summary>
        [DataMember(Order = 54)]
        public string Encrypt { get; set; }

        /// <summary>
        /// DeliveryReport
        /// </summary>
        [DataMember(Order = 55)]
        public string DeliveryReport { get; set; }

        /// <summary>
        /// DeliveryPriority
        /// </summary>
        [DataMember(Order = 56)]
        public string DeliveryPriority { get; set; }

        /// <summary>
        /// PreventCounter
        /// </summary>
        [DataMember(Order = 57)]
        public string PreventCounter { get; set; }

        /// <summary>
        /// PreventDelegate
        /// </summary>
        [DataMember(Order = 58)]
        public string PreventDelegate { get; set; }

        /// <summary>
        /// AttachmentList
        /// </summary>
        [DataMember(Order = 59)]
        public List<Attachment> AttachmentList { get; set; }
    }
}
