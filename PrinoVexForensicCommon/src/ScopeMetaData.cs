/*
 * Collects the leaf scopes reachable from a scope: the scope itself plus, recursively, every other
 * scope in an AccessControlScopes set that lists it among its alternate scopes. Scopes whose
 * string ends in ".all" are skipped. ConvertToStringList turns such a list into scope strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Forensic.Common
{
    public class ScopeMetaData
    {
        public readonly Scopes Scope;


        public List<string> AlternateScopes { get; set; }

        public ScopeMetaData(Scopes Scope)
        {
            this.Scope = Scope;
        }

        /// <summary>
        /// Get Leaft Node Scopes
        /// </summary>
        public static void PrepareLeaftScopes(Scopes Scope, AccessControlScopes AccessControlScopes, ref List<Scopes> LeaftScopes)
        {
            // A null list is replaced, so a caller may pass null and read the filled list back
            // through ref.
            if (LeaftScopes == null)
                LeaftScopes = new List<Scopes>();

            AddLeaftScopes(ref LeaftScopes, Scope);

            var ScopeForLoop = new List<Scopes>();

            foreach (var obj in AccessControlScopes.GetAllScopes())
            {
                // Picks every other scope whose alternates include the given one, and the loop
                // below recurses into each.
                if (obj.Value.Scope != Scope && obj.Value.Scope.GetAlternateScopes().Count(item => item == Scope) > 0)
                {
                    ScopeForLoop.Add(obj.Value.Scope);
                }
            }

            foreach (var item in ScopeForLoop)
            {
                PrepareLeaftScopes(item, AccessControlScopes, ref LeaftScopes);
                AddLeaftScopes(ref LeaftScopes, item);
            }
        }

        private static void AddLeaftScopes(ref List<Scopes> LeaftScopes, Scopes Scope)
        {
            string scopeString = Scope.GetScopeString();
            // Duplicates and ".all" scopes are left out, so a scope reached by several paths
            // appears once.
            if (!LeaftScopes.Contains(Scope) && !scopeString.EndsWith(".all"))
            {
                LeaftScopes.Add(Scope);
            }
        }

        /// <summary>
        /// Convert Scopes List to String List
        /// </summary>
        public static List<string> ConvertToStringList(List<Scopes> LeaftScopes)
        {
            List<string> ResultObj = new List<string>();
            foreach (var item in LeaftScopes)
            {
                ResultObj.Add(item.GetScopeString());
            }
            return ResultObj;
        }
    }
}
