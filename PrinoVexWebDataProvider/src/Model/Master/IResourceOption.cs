/*
 * Per-resource options: a selection flag, untyped workload options, and the
 * IgnoreIicenseValidation switch.
 */
namespace PrinoVex.Web.DataProvider.Model.Master
{
    public interface IResourceOption
    {
        bool IsSelected { get; set; }
        object WorkLoadOptions { get; set; }
        bool IgnoreIicenseValidation { get; set; }
    }
}
