/*
 * Carries an event's type, project and handler context; all three are set only through the
 * constructor, since the setters are private.
 */
namespace PrinoVex.Web.ExecutionHandler.Events {
    using PrinoVex.Web.Common;
    using PrinoVex.Web.DataProvider.Model.Master;
    using PrinoVex.Web.DataProvider.Model.Resource;

    public class HandlerEvent {
        public EventType EventType { get; private set; }
        public HandlerContext Context { get; private set; }
        public Project Project { get; private set; }

        public HandlerEvent(EventType EventType, Project Project, HandlerContext Context) {
            this.EventType = EventType;
            this.Context = Context;
            this.Project = Project;
        }
    }
}
