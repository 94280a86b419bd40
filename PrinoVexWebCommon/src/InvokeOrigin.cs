namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Who queued a handler command.
    /// </summary>
    public enum InvokeOrigin
    {
        Erp,
        Scheduler
    }
}
