using System;

namespace PrinoVex.Web.ExecutionService.Exceptions
{
    /// <summary>
    /// A request lacks a header the service needs to serve it; the exception handler answers 400.
    /// </summary>
    public class MissingHttpHeadersException : Exception
    {
        public MissingHttpHeadersException(string message) : base(message)
        {
        }
    }
}
