using PrinoVex.Web.Common;
using System;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// A converter's failure to turn a source item into the destination's form; Error says what
    /// went wrong (the handler records it against the item as a conversion failure).
    /// </summary>
    public class ConvertException : Exception
    {
        public readonly Error Error;

        public ConvertException(string Message, Error Error)
            : base(Message, Error?.ErrorException)
        {
            this.Error = Error;
        }
    }
}
