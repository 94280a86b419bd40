using System;
using log4net;

namespace Logger
{
    /// <summary>
    /// The log a class writes to, named after that class, written through log4net.
    /// </summary>
    public class LogFile
    {
        private readonly ILog m_objLog;

        public LogFile(Type p_typeOwner)
        {
            m_objLog = LogManager.GetLogger(p_typeOwner);
        }

        public void Debug(string p_strMessage)
        {
            m_objLog.Debug(p_strMessage);
        }

        public void Error(string p_strMessage)
        {
            m_objLog.Error(p_strMessage);
        }

        public void Error(string p_strMessage, Exception p_objException)
        {
            m_objLog.Error(p_strMessage, p_objException);
        }
    }
}

namespace MailExaminerCommon
{
    /// <summary>
    /// Placeholder: the message helper imports this older root namespace of the library, but
    /// uses nothing from it (its hash types are in TORTEZA.MailExaminerCommon).
    /// </summary>
    public static class MailExaminerCommonNamespace
    {
    }
}
