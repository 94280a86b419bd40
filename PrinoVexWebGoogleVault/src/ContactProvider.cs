using PrinoVex.Web.Common;

namespace PrinoVex.Web.GoogleVault
{
    /// <summary>
    /// A Google Vault export (mail and Drive) holds no contacts. The facade sets this provider up
    /// for each resource beside the mail provider; it lists nothing (BaseProvider's reads refuse).
    /// </summary>
    public class ContactProvider : BaseProvider<ContactItem>, IContactProvider<ContactItem>
    {
    }
}
