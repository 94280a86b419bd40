using System.Collections.Generic;

namespace PrinoVex.Web.ExecutionService.Helpers
{
    /// <summary>
    /// The service's own settings (token signing and the users that may sign in), read from
    /// appsettings at start.
    /// </summary>
    public static class ConfigurationUtility
    {
        public static ServiceConfiguration Configuration { get; set; }
    }

    public class ServiceConfiguration
    {
        public AuthConfiguration Auth { get; set; }

        public List<User> Users { get; set; } = new List<User>();
    }

    public class AuthConfiguration
    {
        public string Secret { get; set; }

        public string Issuer { get; set; }
    }

    public class User
    {
        public string Email { get; set; }

        public string Audience { get; set; }

        public string GetAudience() => Audience;
    }
}
