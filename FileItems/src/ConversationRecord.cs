/*
 * Holds a conversation's identifier, its participants and its creator as public fields with no
 * logic.
 */
using System;

namespace FileItems
{    
    public class ConversationRecord : MessangerRecord
    {
        public ConversationID ConvID;
        public String Participants;
        public String Creator;
    }
}
