/*
 * Four category kinds, numbered from zero in declared order.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum Category
    {
        /// <summary>
        /// As value zero, UserDefined is what an unset Category holds.
        /// </summary>
        UserDefined,
        Default,
        System,
        Mailbox
    }
}
