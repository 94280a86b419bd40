/*
 * Builds, once per process, a lookup from each Scopes member's scope string to its ScopeMetaData.
 * The singleton constructor walks every enum value and, through ProcessScope, gathers the scope
 * strings of its alternate scopes, following alternates of alternates depth first.
 */
using System;
using System.Collections.Generic;

namespace PrinoVex.Forensic.Common
{
    public sealed class AccessControlScopes
    {
        static readonly AccessControlScopes instance = new AccessControlScopes();

        public static AccessControlScopes Instance
        {
            get { return instance; }
        }

        readonly Dictionary<string, ScopeMetaData> AllScopeList;

        AccessControlScopes()
        {
            AllScopeList = new Dictionary<string, ScopeMetaData>();
            PopulateAllScopeMetaData();
        }

        void PopulateAllScopeMetaData()
        {
            foreach (Scopes scope in Enum.GetValues(typeof(Scopes)))
            {
                var strScope = scope.GetScopeString();
                var alternateScopes = ProcessScope(scope);
                // Add throws if two members resolve to the same scope string, which would make the
                // singleton fail to build.
                AllScopeList.Add(strScope, new ScopeMetaData(scope)
                {
                    AlternateScopes = alternateScopes
                });
            }
        }

        List<string> ProcessScope(Scopes Scope)
        {
            List<string> _resultScopes = new List<string>();
            foreach (var scope in Scope.GetAlternateScopes())
            {
                _resultScopes.Add(scope.GetScopeString());
                // Each alternate comes before its own alternates, so A with alternate B, which has
                // alternate C, yields B then C.
                _resultScopes.AddRange(ProcessScope(scope));
            }
            return _resultScopes;
        }

        public Dictionary<string, ScopeMetaData> GetAllScopes()
        {
            return AllScopeList;
        }
    }
}
