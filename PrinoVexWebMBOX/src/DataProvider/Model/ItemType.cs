/*
 * Numbers item kinds from 1 to 6, so the default value 0 matches no named member.
 */
namespace PrinoVex.Web.MBOX.DataProvider.Model
{
    public enum ItemType
    {
        Document = 1,
        Email = 2,
        Calendar = 3,
        Contact = 4,
        User = 5,
        Other = 6,
    }

}
