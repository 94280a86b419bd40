/*
 * Wraps one attachment identifier string, which starts empty rather than null.
 */
using System;

namespace FileItems
{
    public class AttachmentID
    {
        public String m_strAttachmentID;
        public AttachmentID()
        {
            m_strAttachmentID = String.Empty;
        }
    }
}
