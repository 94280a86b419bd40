/*
 * Shared base for the Vault providers; its Initialize only checks the Aspose license and returns
 * null.
 */
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.GoogleVault
{
    public abstract class GoogleVaultBaseProvider<T> : BaseProvider<T> where T : ProviderItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<T> Initialize()
        {
            AsposeLicenseingHelper LicenseHelper = new AsposeLicenseingHelper();
            LicenseHelper.ValidateAsposeLicense();
            // Derived providers call this for the license check and return their own instance
            // instead of this null.
            return null;
        }
    }
}
