using System;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// In-process publish and subscribe on one named bus; a subscriber gets every payload of its
    /// type published on that bus.
    /// </summary>
    public interface IEventBus
    {
        void Publish<T>(string EventName, T Payload, string Origin);
        void Subscribe<T>(Action<EventMessage<T>> Handler);
        void Unsubscribe<T>(Action<EventMessage<T>> Handler);
    }
}
