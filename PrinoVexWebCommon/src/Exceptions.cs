using System;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// A provider's failure; Error says what went wrong, and may itself wrap another
    /// ProviderException (Error.ErrorCodeIs follows that chain).
    /// </summary>
    public class ProviderException : Exception
    {
        public readonly Error Error;

        public ProviderException(string Message, Error Error)
            : base(Message, Error?.ErrorException)
        {
            this.Error = Error;
        }
    }

    public class AuthenticatorException : Exception
    {
        public const string FailedToAuthenticateUser = "Failed to authenticate user: ";

        public readonly Error Error;

        public AuthenticatorException(string Message, Error Error)
            : base(Message, Error?.ErrorException)
        {
            this.Error = Error;
        }
    }

    /// <summary>
    /// The signed-in account is not an administrator where the job needs one.
    /// </summary>
    public class NotAnAdminException : Exception
    {
        public NotAnAdminException(string Message)
            : base(Message)
        {
        }
    }

    public class InvalidArguementException : Exception
    {
        public InvalidArguementException(string Message)
            : base(Message)
        {
        }
    }
}
