using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;

namespace PrinoVex.Web.Common
{
    public class Error
    {
        // Codes after which going on with the same resource or workload is pointless: the account,
        // its licence or its permissions are missing, or the run was cancelled.
        private static readonly ErrorCode[] DisContinueErrorCodes = new ErrorCode[]
        {
            ErrorCode.AuthenticationFailed, ErrorCode.ERR70001_AUTHENTICATION_FAILED, ErrorCode.UNAUTHORIZED,
            ErrorCode.APIFailed_Unauthorized, ErrorCode.GOOGLE_SDK_AUTH_UNAUTHORIZED, ErrorCode.NoLicense,
            ErrorCode.NotEnoughPermission, ErrorCode.NO_READ_WRITE_PERMISSION, ErrorCode.PaymentRequired,
            ErrorCode.GOOGLE_SDK_AUTH_PAYMENTREQUIRED, ErrorCode.InsufficientStorage, ErrorCode.MailBoxDoesNotExist,
            ErrorCode.GOOGLE_SDK_MAILBOX_UNAVAILABLE, ErrorCode.AccountWithDestinationEmailDoesNotExist,
            ErrorCode.DestinationUserAccountObjectMismatch, ErrorCode.CancelledProcess
        };

        public Exception ErrorException { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ErrorCode ErrorCode { get; set; }
        public DateTime ErrorDateTime { get; set; }

        public string ErrorExceptionJson { get; set; }
        public long ErrorID { get; private set; }

        public string ErrorMessage { get; set; }
        public int HTTPErrorCode { get; set; }

        /// <summary>
        /// The error's own message, else that of its exception.
        /// </summary>
        [JsonIgnore]
        public string Message => ErrorMessage ?? ErrorException?.Message;

        [JsonIgnore]
        public Exception Exception => ErrorException;

        public Error()
        {
            // The first 4 bytes of a new GUID as an unsigned value: a random, never negative id.
            this.ErrorID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);
        }

        public Error(ErrorCode ErrorCode)
            :
            this()
        {
            this.ErrorCode = ErrorCode;
            this.ErrorException = null;
        }

        public Error(ErrorCode ErrorCode, Exception ErrorException)
            :
            this(ErrorCode)
        {
            this.ErrorException = ErrorException;
            this.ErrorDateTime = DateTime.Now;
        }

        /// <summary>
        /// An error told by a message. The optional exception keeps new Error(code, null) on the
        /// (ErrorCode, Exception) constructor.
        /// </summary>
        public Error(ErrorCode ErrorCode, string ErrorMessage, Exception ErrorException = null)
            :
            this(ErrorCode, ErrorException)
        {
            this.ErrorMessage = ErrorMessage;
        }

        /// <summary>
        /// Puts a context tag before the message, e.g. "CTXT: Read Chunk: failed".
        /// </summary>
        public Error AddPrefix(string Prefix)
        {
            ErrorMessage = string.IsNullOrEmpty(ErrorMessage) ? Prefix : Prefix + ": " + ErrorMessage;
            return this;
        }

        public static Error GetInvalidOperation(string Operation, string Message)
        {
            string Text = string.IsNullOrEmpty(Message) ? Operation : Operation + ": " + Message;
            return new Error(ErrorCode.OPERATION_FAILED, Text, new InvalidOperationException(Text));
        }

        /// <summary>
        /// Matches the outer code first, then follows nested ProviderException errors down the
        /// chain; null gives false.
        /// </summary>
        public static bool ErrorCodeIs(ErrorCode ErrorCode, Error Error)
        {
            if (Error != null)
            {
                if (Error.ErrorCode == ErrorCode) return true;

                if (Error.ErrorException is ProviderException pEx)
                {
                    return ErrorCodeIs(ErrorCode, pEx.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// True when the error, or one nested in it through ProviderException, carries a code after
        /// which the workload should not go on; ReturnError is that error, else null.
        /// </summary>
        public static bool ValidateErrorToDisContinue(Error InputError, out Error ReturnError)
        {
            ReturnError = null;
            for (Error Current = InputError; Current != null; Current = (Current.ErrorException as ProviderException)?.Error)
            {
                if (DisContinueErrorCodes.Contains(Current.ErrorCode))
                {
                    ReturnError = Current;
                    return true;
                }
            }
            return false;
        }
    }
}
