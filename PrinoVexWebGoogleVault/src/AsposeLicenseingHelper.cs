/*
 * Loads a licence for the Aspose email library. ValidateAsposeLicense reads an encoded data file
 * from the folder of the executing assembly and passes it through EncryptDecryptLicense, a
 * byte-wise XOR with the key field. It then hands the result to License.SetLicense through a
 * memory stream.
 */
using Aspose.Email;
using System;
using System.IO;
using System.Reflection;

namespace PrinoVex.Web.GoogleVault
{
    internal class AsposeLicenseingHelper
    {
        private readonly byte[] AsposeEncryptionKEY = new byte[] { 0x00, 0x00, 0x00, 0x00 }; // LICENSE_KEY_PLACEHOLDER

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void ValidateAsposeLicense ( ) {
            var assemblyPath = Assembly.GetExecutingAssembly ( ).Location;
            var licPath = "unis000.dat";
            // The licence file is looked up beside the executing assembly.
            licPath = Path.Combine ( Path.GetDirectoryName ( assemblyPath ) , licPath );
            // ReadAllBytes throws if the file is absent or unreadable, and nothing here catches
            // it, so the caller gets the exception.
            var encLic = File.ReadAllBytes ( licPath );
            var licBytes = EncryptDecryptLicense ( encLic , AsposeEncryptionKEY );
            MemoryStream ms = new MemoryStream ( licBytes );
            License lic = new License ( );
            lic.SetLicense ( ms );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private byte[] EncryptDecryptLicense ( byte[] licBytes , byte[] pkey ) {
            var decB = new byte[licBytes.Length];
            // Each byte is XORed with the key byte at the same index, and XOR undoes itself, so
            // one routine both encodes and decodes.
            for ( int i = 0 ; i < licBytes.Length ; i++ ) decB [ i ] = Convert.ToByte ( licBytes [ i ] ^ pkey [ i ] );
            return decB;
        }
    }
}
