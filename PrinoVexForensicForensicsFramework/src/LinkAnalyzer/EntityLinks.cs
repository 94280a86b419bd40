using System.Collections.Generic;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer
{
    // EntityLinks is the class to hold element EntityRelation which will store entity relationships
    public class EntityLinks
    {
        /// <summary>
        /// Holds one relation per ordered participant pair as built by GenerateEntityLinks.
        /// </summary>
        public List<EntityRelation> EntityRelations { get; set; }
    }
}
