/*
 * Enumerates four execution event kinds: started, stopped, completed and failed.
 */
namespace PrinoVex.Web.ExecutionHandler.Events
{
    public enum EventType
    {
        ExecutionStarted,
        ExecutionStopped,
        ExecutionCompleted,
        ExecutionFailed
    }
}
