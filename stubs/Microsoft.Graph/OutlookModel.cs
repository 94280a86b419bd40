// Stand-in for the Microsoft Graph v4 model: the mail, category and To Do classes that the
// Microsoft 365 provider reads and writes, with the members it uses.
using System;

namespace Microsoft.Graph
{
    public class Message : OutlookItem
    {
        public string ConversationId { get; set; }
        public bool? HasAttachments { get; set; }
        public Importance? Importance { get; set; }
        public string InternetMessageId { get; set; }
        public bool? IsDraft { get; set; }
        public bool? IsRead { get; set; }
        public string ParentFolderId { get; set; }
        public DateTimeOffset? ReceivedDateTime { get; set; }
        public DateTimeOffset? SentDateTime { get; set; }
        public string Subject { get; set; }
    }

    public enum CategoryColor
    {
        None, Preset0, Preset1, Preset2, Preset3, Preset4, Preset5, Preset6, Preset7, Preset8, Preset9, Preset10, Preset11,
        Preset12, Preset13, Preset14, Preset15, Preset16, Preset17, Preset18, Preset19, Preset20, Preset21, Preset22, Preset23, Preset24
    }

    public class OutlookCategory : Entity
    {
        public CategoryColor? Color { get; set; }
        public string DisplayName { get; set; }
    }

    public class TodoTaskList : Entity
    {
        public string DisplayName { get; set; }
    }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public class TodoTask : Entity
    {
        public ItemBody Body { get; set; }
        public DateTimeTimeZone CompletedDateTime { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeTimeZone DueDateTime { get; set; }
        public Importance? Importance { get; set; }
        public bool? IsReminderOn { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public DateTimeTimeZone ReminderDateTime { get; set; }
        public TaskStatus? Status { get; set; }
        public string Title { get; set; }
    }
}
