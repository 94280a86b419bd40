/*
 * Groups lists of HeaderProperties by message kind (email, calendar, chat, call and SMS), each
 * behind a plain get/set property with no logic.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public class DefaultHeaderProperties
    {
        /// <summary>
        /// NEVER REMOVE THIS LINE
        /// </summary>
        public DefaultHeaderProperties()
        {
        }

        /// <summary>
        /// All five lists start null, since neither the constructor nor the field declarations
        /// create one. Callers must check for null or assign a list before adding entries.
        /// </summary>
        public List<HeaderProperties> Email
        {
            get
            {
                return m_Email;
            }
            set
            {
                m_Email = value;
            }
        }
        public List<HeaderProperties> Calendar
        {
            get
            {
                return m_Calendar;
            }
            set
            {
                m_Calendar = value;
            }
        }
        public List<HeaderProperties> Chat
        {
            get
            {
                return m_Chat;
            }
            set
            {
                m_Chat = value;
            }
        }
        public List<HeaderProperties> Call
        {
            get
            {
                return m_Call;
            }
            set
            {
                m_Call = value;
            }
        }
        public List<HeaderProperties> Sms
        {
            get
            {
                return m_Sms;
            }
            set
            {
                m_Sms = value;
            }
        }

        /// <summary>
        /// Hidden from the debugger like the other backing fields, so the lists show only through
        /// their properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<HeaderProperties> m_Email;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<HeaderProperties> m_Calendar;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<HeaderProperties> m_Chat;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<HeaderProperties> m_Call;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<HeaderProperties> m_Sms;
    }
}
