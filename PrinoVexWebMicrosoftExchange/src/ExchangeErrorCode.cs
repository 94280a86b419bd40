using PrinoVex.Web.Common;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// Errors of the Exchange sign-in, each carried as the ErrorCode it is cast to.
    /// </summary>
    public enum ExchangeErrorCode
    {
        ServiceAccountFailedToAuthenticate = (int)ErrorCode.AuthenticationFailed
    }
}
