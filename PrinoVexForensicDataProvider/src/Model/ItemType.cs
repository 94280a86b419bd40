/*
 * Categories of extracted item, from appointments and contacts to chats, calls and SMS, numbered 1
 * to 13.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum ItemType
    {
        APPOINTMENT = 1,
        CONTACT = 2,
        JOURNAL = 3,
        NOTE = 4,
        STICKYNOTE = 5,
        TASK = 6,
        DISTRIBUTIONLIST = 7,
        OTHERS = 8,
        ATTACHMENT = 9,
        DOCUMENT = 10,
        CHAT = 11,
        CALL = 12,
        SMS = 13
    }

}
