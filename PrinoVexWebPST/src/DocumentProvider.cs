/*
 * Sets up the PST document provider. Authentication runs with the configured settings before the
 * base file-system initialization, then the workload is marked as PST and the provider returns
 * itself.
 */
using PrinoVex.Web.Common;
using System.Runtime.CompilerServices;
using PrinoVex.Web.FileSystem;
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST
{
    public class DocumentProvider : FileSystem.DocumentProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<DocumentItem> Initialize()
        {
            new Authenticator().Initialize(Authenticator.AuthenticationConfig);
            base.Initialize();
            WorkLoadType = FileSystem.DataProvider.Model.WorkLoadType.PST;
            return this;
        }
    }
}
