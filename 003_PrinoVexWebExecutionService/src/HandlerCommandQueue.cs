using System.Collections.Concurrent;
using System.Threading;

namespace PrinoVex.Web.ExecutionService
{
    /// <summary>
    /// The queue of commands for the execution service: controllers and scheduled jobs add, the
    /// service's loop takes them in order.
    /// </summary>
    public class HandlerCommandQueue<T>
    {
        private readonly BlockingCollection<T> Commands = new BlockingCollection<T>(new ConcurrentQueue<T>());

        public void Add(T Command)
        {
            Commands.Add(Command);
        }

        /// <summary>
        /// Takes the oldest command, waiting until one is there or the wait is cancelled.
        /// </summary>
        public T getTopElement(CancellationToken Cancellation = default)
        {
            return Commands.Take(Cancellation);
        }
    }
}
