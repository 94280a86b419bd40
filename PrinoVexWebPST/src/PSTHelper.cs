using System;
using System.IO;

namespace PrinoVex.Web.PST
{
    public class PSTHelper
    {
        /// <summary>
        /// The mail library's licence check, made as the Google Vault provider makes it: the
        /// licence file beside the program goes to License.SetLicense. The library is not to be
        /// had, and its stand-in refuses every licence, so this always throws.
        /// </summary>
        public void ValidateAsposeLicense()
        {
            string LicensePath = Path.Combine(AppContext.BaseDirectory, "unis000.dat");
            using (Stream License = File.Exists(LicensePath) ? File.OpenRead(LicensePath) : Stream.Null)
            {
                new Aspose.Email.License().SetLicense(License);
            }
        }
    }
}
