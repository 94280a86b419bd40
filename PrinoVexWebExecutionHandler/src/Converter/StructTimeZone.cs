/*
 * Pairs two public strings, a display name and a standard name.
 */
using System;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public struct StructTimeZone
    {
        public string displayname;
        public string standardname;
    }
}
