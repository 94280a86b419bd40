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
        /// <summary>
        /// An e-mail address: the link analyzers extract addresses as User and match them as
        /// Email, so the two names are one value.
        /// </summary>
        Email = User,
        PhoneNumber = 5,
        ORGName = 6
    }
    
}
