/*
 * Two exception types, each holding a message plus a read-only Error set once in its constructor.
 * Apart from their type they are identical, so callers can catch indexer failures and provider
 * failures separately.
 */
using System;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.Common.Exceptions
{
    public class IndexerException : Exception
    {
        public readonly Error Error;

        public IndexerException(string Message, Error Error) : base(Message)
        {
            this.Error = Error;
        }
    }

    public class ProviderException : Exception
    {
        public readonly Error Error;

        public ProviderException(string Message, Error Error) : base(Message)
        {
            this.Error = Error;
        }
    }
}
