/*
 * Email encryption standards; OPENPGP is zero, so it is the default.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum EncryptionType
    {
        SMIME = 1,
        OPENPGP = 0
    }
}
