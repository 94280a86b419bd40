// Stand-in: written from the calls this project makes, not the library's code.
using System;
using System.IO;

namespace Aspose.Email
{
    /// <summary>
    /// The licence check of the mail library. The library itself is not used here, so no licence
    /// can be applied: SetLicense always refuses, and every licence check of the code built on it
    /// fails as it would with no valid licence.
    /// </summary>
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("No licence can be applied: this is a stand-in for the licensed mail library, and its licence check always refuses.");
        }
    }
}
