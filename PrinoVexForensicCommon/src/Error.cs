/*
 * Holds an error code, an optional exception and a random identifier, and walks chains of
 * ProviderException to reach inner errors. ErrorCodeIs compares codes down through errors wrapped
 * in ProviderException. GetAPIError follows both ProviderException errors and ordinary inner
 * exceptions, and returns the deepest Error it finds.
 */
using Newtonsoft.Json;
using PrinoVex.Forensic.Common.Exceptions;
using System;

namespace PrinoVex.Forensic.Common
{
    public partial class Error
    {
        public Exception ErrorException { get; set; }
        public ErrorCode ErrorCode { get; set; }
        public DateTime ErrorDateTime { get; set; }

        public string ErrorExceptionJson { get; set; }
        public long ErrorID { get; private set; }

        public string ErrorMessage { get; set; }

        public Error()
        {
            // The first four bytes of a new GUID become an unsigned 32-bit number, so ErrorID lies
            // between 0 and 4294967295 and two errors can share one.
            this.ErrorID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);
        }

        public Error(ErrorCode ErrorCode)
        {
            this.ErrorID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0);
            this.ErrorCode = ErrorCode;
            this.ErrorException = null;
        }

        public Error(ErrorCode ErrorCode, Exception ErrorException)
            :
            this(ErrorCode)
        {
            this.ErrorException = ErrorException;
            // Only this constructor sets ErrorDateTime; the other two leave it at DateTime's
            // default.
            this.ErrorDateTime = DateTime.Now;
        }

        public static bool ErrorCodeIs(ErrorCode ErrorCode, Error Error)
        {
            if (Error != null)
            {
                if (Error.ErrorCode == ErrorCode) return true;

                if (Error.ErrorException is ProviderException pEx)
                {
                    // Only ProviderException is followed here; an ordinary InnerException takes no
                    // part in this check.
                    return ErrorCodeIs(ErrorCode, pEx.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// Recurses through ProviderException errors and inner exceptions and returns the deepest
        /// ProviderException error found, or null when there is none.
        /// </summary>
        public static Error GetAPIError(Exception exception)
        {
            if (exception == null) return null;

            if (exception is ProviderException PEx)
            {
                // When the wrapped Error's exception holds another ProviderException, that inner
                // Error wins; PEx.Error is the fallback and may be null.
                return GetAPIError(PEx.Error?.ErrorException) ?? PEx.Error;
            }
            else
            {
                return GetAPIError(exception.InnerException);
            }
        }

        public static Error GetAPIError(Error Error)
        {
            if (Error != null)
                return GetAPIError(Error.ErrorException);
            return null;
        }
    }
}
