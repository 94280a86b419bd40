/*
 * Holds an application identifier string, plus a messenger type field that the constructor leaves
 * at its default value.
 */
using System;

namespace FileItems
{
    public class AppID
    {
        public string m_strAppID;
        public MessengerType m_MessengerType;

        public AppID(string p_strAppID)
        {
            m_strAppID = String.Empty;
            m_strAppID = p_strAppID;
        }
    }
}
