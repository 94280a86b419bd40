namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// The helper's string resources. MailManipulator.cs names it (as Res) but reads none of
    /// them yet.
    /// </summary>
    internal static class Resources
    {
    }
}
