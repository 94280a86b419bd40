namespace PrinoVex.Web.ExecutionService
{
    /// <summary>
    /// The origins that events on the service's buses carry, one a kind of event.
    /// </summary>
    public static class RabbitMQRoutingKeyName
    {
        public const string LiveProcessing = "LiveProcessing";
    }
}
