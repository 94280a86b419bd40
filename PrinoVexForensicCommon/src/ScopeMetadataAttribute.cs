using System;

namespace PrinoVex.Forensic.Common
{
    /// <summary>
    /// Attribute carrying a scope name, optional alternate scopes (empty by default) and a
    /// module-scope flag (false by default).
    /// </summary>
    public class ScopeMetaDataAttribute : Attribute
    {
        public readonly string Name;
        public Scopes[] AlternateScopes = new Scopes[] { };
        public bool ModuleScope = false;
        public ScopeMetaDataAttribute(string Name)
        {
            this.Name = Name;
        }
    }
}
