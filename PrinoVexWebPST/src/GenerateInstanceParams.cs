using System;
using System.Runtime.CompilerServices;
using PrinoVex.Web.PST.DataProvider.Model;
using PrinoVex.Web.Common;
using PrinoVex.Web.PST.DataProvider.Repositories;

namespace PrinoVex.Web.PST
{
    /// <summary>
    /// the class will hold required information for declaring a new scan
    /// </summary>
    public class GenerateInstanceParams
    {
        internal string SourcePath;
        internal string FileType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal GenerateInstanceParams()
        {
            SourcePath = String.Empty;
            FileType = String.Empty;
        }
    }
}
