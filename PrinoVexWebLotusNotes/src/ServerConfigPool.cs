/*
 * Fills a resource pool up front with one ServerConfig per port, from StartingPort up to but not
 * including StartingPort + ResourceCount.
 */
namespace PrinoVex.Web.LotusNotes
{
    using PrinoVex.Web.Common;
    public class ServerConfigPool : ResourcePool<ServerConfig>
    {
        public int StartingPort { get; private set; }
        public int ResourceCount { get; private set; }
        public ServerConfigPool(int StartingPort, int ResourceCount)
        {
            this.StartingPort = StartingPort;
            this.ResourceCount = ResourceCount;
            // For example, 5000 and 3 give ports 5000, 5001 and 5002; a count of zero or less
            // leaves the pool empty.
            for (int i = this.StartingPort; i < (this.StartingPort + this.ResourceCount); i++)
            {
                base.Add(new ServerConfig(i));
            }
        }
    }
}
