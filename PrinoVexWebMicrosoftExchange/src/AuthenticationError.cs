using PrinoVex.Web.Common;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// Errors of an authentication that gave no exception, each carried as the ErrorCode it is
    /// cast to.
    /// </summary>
    public enum AuthenticationError
    {
        AuthenticationFailed = (int)ErrorCode.AuthenticationFailed
    }
}
