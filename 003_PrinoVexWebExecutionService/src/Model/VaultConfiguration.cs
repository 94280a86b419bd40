/*
 * Carries one configuration entry as a string key and a string value.
 */
namespace PrinoVex.Web.ExecutionService.Model
{
    internal class VaultConfiguration
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
