/*
 * Enumerations for indexed messenger records: the conversation kind a record belongs to, chat
 * message kinds and attachment kinds.
 */
namespace PrinoVex.Forensic.IndexerItems
{
    public enum ConversationType
    {
        CALL=0,
        CHAT = 1,
        SMS = 2,
        CONTACT = 3,
        CONVERSATION = 4
    }
    public enum ChatMessageType
    {
        FileRecieved = 1,
        FilePost = 2,
        FileTransfer = 7,
        FriendRequest = 50,
        RequestAccepted = 51,
        TextMessage = 61

    }
    public enum AttachmentType
    {
        /// <summary>
        /// These two members keep the same numbers, 1 and 2, as the matching ChatMessageType
        /// members.
        /// </summary>
        FileRecieved = 1,
        FilePost = 2
    }
}
