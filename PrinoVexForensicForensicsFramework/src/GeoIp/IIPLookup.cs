/*
 * Declares an asynchronous lookup that resolves an IP address string to a GeoLocation.
 */
using System.Threading.Tasks;

namespace PrinoVex.Forensic.ForensicsFramework.GeoIp
{
    using IndexerItems;

    public interface IIPLookup
    {
        Task<GeoLocation> Lookup(string IPAddress);
    }
}
