using Nest;

namespace PrinoVex.Forensic.IndexerItems
{
    /// <summary>
    /// Explicit values fix the stored numbers, so reordering members does not change existing data.
    /// </summary>
    public enum EntityType
    {
        Person = 0,
        IP = 1,
        Domain=2,
        User = 3,
        Email = 4,
        PhoneNumber = 5,
        ORGName = 6
    }
    
}
