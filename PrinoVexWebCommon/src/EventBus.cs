using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// One in-process bus a name (names are matched exactly). Publish hands the payload, on the
    /// publishing thread, to every subscriber of the bus whose type the payload is; a subscriber
    /// that throws is logged and does not keep the others from their message.
    /// </summary>
    public class EventBus : IEventBus
    {
        private static readonly ConcurrentDictionary<string, EventBus> Instances = new ConcurrentDictionary<string, EventBus>(StringComparer.Ordinal);
        private static readonly ILog Logger = Helper.GetLogger("EventBus", "EventBusLogger", null);

        private readonly object SubscribersLock = new object();
        private readonly List<KeyValuePair<Type, Delegate>> Subscribers = new List<KeyValuePair<Type, Delegate>>();

        public string Name { get; private set; }

        private EventBus(string Name)
        {
            this.Name = Name;
        }

        public static EventBus GetInstance(string Name)
        {
            return Instances.GetOrAdd(Name, n => new EventBus(n));
        }

        public void Subscribe<T>(Action<EventMessage<T>> Handler)
        {
            lock (SubscribersLock)
            {
                Subscribers.Add(new KeyValuePair<Type, Delegate>(typeof(T), Handler));
            }
        }

        public void Unsubscribe<T>(Action<EventMessage<T>> Handler)
        {
            lock (SubscribersLock)
            {
                int Index = Subscribers.FindIndex(x => x.Key == typeof(T) && x.Value.Equals(Handler));
                if (Index >= 0)
                    Subscribers.RemoveAt(Index);
            }
        }

        public void Publish<T>(string EventName, T Payload, string Origin)
        {
            List<KeyValuePair<Type, Delegate>> Receivers;
            lock (SubscribersLock)
            {
                Receivers = Subscribers.Where(x => x.Key == typeof(T) || (Payload != null && x.Key.IsInstanceOfType(Payload))).ToList();
            }

            foreach (var Receiver in Receivers)
            {
                try
                {
                    object Message = Activator.CreateInstance(typeof(EventMessage<>).MakeGenericType(Receiver.Key), EventName, Payload, Origin);
                    Receiver.Value.DynamicInvoke(Message);
                }
                catch (Exception Ex)
                {
                    new LogInformation { FunctionName = "EventBus -> Publish", Message = $"Subscriber of {Name}/{EventName} failed" }
                        .WriteErrorLog((Ex as TargetInvocationException)?.InnerException ?? Ex, Logger);
                }
            }
        }
    }
}
