using System;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// What an EventBus hands each subscriber: the payload, the bus and event it came on, and who
    /// sent it.
    /// </summary>
    public class EventMessage<T>
    {
        public string EventName { get; private set; }
        public T Payload { get; private set; }
        public string Origin { get; private set; }
        public DateTime PublishedOn { get; private set; }

        public EventMessage(string EventName, T Payload, string Origin)
        {
            this.EventName = EventName;
            this.Payload = Payload;
            this.Origin = Origin;
            this.PublishedOn = DateTime.Now;
        }
    }

    /// <summary>
    /// Asks the mail service to send the notifications of a project for a template.
    /// </summary>
    public class MigrationEvent
    {
        public string ProjectName { get; private set; }
        public NotificationTemplateId NotificationID { get; private set; }

        public MigrationEvent(string ProjectName, NotificationTemplateId NotificationID)
        {
            this.ProjectName = ProjectName;
            this.NotificationID = NotificationID;
        }
    }

    /// <summary>
    /// Asks the task scheduler to run, refresh or stop a project's schedule.
    /// </summary>
    public class ScheduleEvent
    {
        public ScheduleEventId ScheduleEventId { get; set; }
        public long ProjectID { get; set; }
        public long ScheduleID { get; set; }
        public string RepositoryDomainName { get; set; }
    }

    /// <summary>
    /// Who started a handler run (the ERP through a standard job, or the scheduler through a
    /// schedule run), the id of that job or schedule, and the object itself.
    /// </summary>
    public class HandlerContext
    {
        public InvokeOrigin Origin { get; private set; }
        public long OriginID { get; private set; }
        public object OriginObject { get; private set; }

        public HandlerContext(InvokeOrigin Origin, long OriginID, object OriginObject)
        {
            this.Origin = Origin;
            this.OriginID = OriginID;
            this.OriginObject = OriginObject;
        }
    }
}
