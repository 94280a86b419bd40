/*
 * Exception that carries an HTTP status code beside its message. One constructor also keeps an
 * inner exception as the cause.
 */
using System;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Exceptions
{
    public class ServerProxyException : Exception
    {
        /// <summary>
        /// The setter is private, and only the constructors assign it, so it keeps the value it was
        /// given.
        /// </summary>
        public int HttpStatusCode { get; private set; }

        public ServerProxyException(int HttpStatusCode, string message)
            : base(message)
        {
            this.HttpStatusCode = HttpStatusCode;
        }

        public ServerProxyException(int HttpStatusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.HttpStatusCode = HttpStatusCode;
        }
    }
}
