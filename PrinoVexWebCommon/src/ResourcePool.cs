using System.Collections.Concurrent;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// A fixed set of resources shared by threads: Get waits until one is free, Return frees it.
    /// </summary>
    public class ResourcePool<T>
    {
        private readonly BlockingCollection<T> FreeResources = new BlockingCollection<T>(new ConcurrentQueue<T>());

        public void Add(T Resource)
        {
            FreeResources.Add(Resource);
        }

        public T Get()
        {
            return FreeResources.Take();
        }

        public void Return(T Resource)
        {
            FreeResources.Add(Resource);
        }
    }
}
