/*
 * Holds a script source with an optional parameter map. The source must be non-empty, and the
 * two-argument constructor also rejects a null map.
 */
using Nest;
using System;
using System.Collections.Generic;

namespace PrinoVex.Forensic.Indexer
{
    public class Script
    {
        public string Source { get; private set; }
        /// <summary>
        /// Stays null when the one-argument constructor is used.
        /// </summary>
        public Dictionary<string, object> Params { get; private set; }

        public Script(string Source)
        {
            if (String.IsNullOrEmpty(Source))
                throw new ArgumentNullException("Source", "Source cannnot be null or empty");

            this.Source = Source;
        }

        public Script(string Source, Dictionary<string, object> Params) : this(Source)
        {
            this.Params =  Params ?? throw new ArgumentNullException("Params", "Script Params cannnot be null or empty");
        }
    }
}
