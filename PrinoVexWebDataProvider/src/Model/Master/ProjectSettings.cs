/*
 * Groups the per-project options that Project creates in its constructor: a concurrency figure, a
 * multiple-accounts switch, MX-change state, SMTP server details, notification settings and an
 * instance name. The constructor builds each nested object so callers can read their members
 * without null checks right after construction.
 */
namespace PrinoVex.Web.DataProvider.Model.Master
{
    // ProjectSettings => ProjectMxSettings , SMTPConfiguration, NotificationSettings
    public class ProjectSettings
    {
        public int ConcurrentUsers { get; set; }
        public bool EnableAddMutilpleAccounts { get; set; }
        public ProjectMxSettings ProjectMxSettings { get; set; }
        public SMTPConfiguration SMTPConfig { get; set; }
        public NotificationSettings NotificationSettings { get; set; }
        public string InstanceName { get; set; }
        public ProjectSettings()
        {
            // Default read by Project.GetConcurrencyUserCount as users per valid config pair.
            this.ConcurrentUsers = 10;
            this.ProjectMxSettings = new ProjectMxSettings();
            this.SMTPConfig = new SMTPConfiguration();
            this.NotificationSettings = new NotificationSettings();
        }
    }
    /// <summary>
    /// Has no constructor, so both flags start false and both domain names start null.
    /// </summary>
    public class ProjectMxSettings
    {
        public bool ShowEnableApplyMXChange { get; set; }
        public bool MXChangeApplyed { get; set; }
        public string NewSourceDomainName { get; set; }
        public string NewDestionationDomainName { get; set; }
    }
    /// <summary>
    /// Enabled starts false and Port starts 0 until a caller sets them.
    /// </summary>
    public class SMTPConfiguration
    {
        public bool Enabled { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Sender { get; set; }
        public string SenderName { get; set; }
    }
  
}
