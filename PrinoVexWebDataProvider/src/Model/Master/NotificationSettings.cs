/*
 * Holds notification and license settings as plain data objects. NotificationSettings owns a
 * NotificationItem for the start event. Each item is bound to a NotificationTemplateId when it is
 * constructed, and that id can't be changed afterward. Its subject, body, HTML flag and enabled
 * flag stay editable. LicenseDetail pairs a resource name with an activation code.
 */
namespace PrinoVex.Web.DataProvider.Model.Master
{
    using PrinoVex.Web.Common;
    public class NotificationSettings
    {
        public NotificationItem OnStartEvent { get; set; }
        /// <summary>
        /// This constructor sets default values to the attributes of its 
        /// </summary>
        public NotificationSettings()
        {
            // The item constructor sets only the template id, so Enabled starts false and Subject
            // and Body start null.
            OnStartEvent = new NotificationItem(NotificationTemplateId.OnStartEvent);
        }
    }
    public class NotificationItem
    {
        public NotificationTemplateId NotificationTemplateID { get; private set; }
        public bool Enabled { get; set; }
        public string Subject { get; set; }
        public bool IsBodyHtml { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// This constructor sets default values to the attributes of its 
        /// </summary>
        public NotificationItem(NotificationTemplateId NotificationTemplateID)
        {
            this.NotificationTemplateID = NotificationTemplateID;
        }
    }
    public class LicenseDetail
    {
        /// <summary>
        /// Json.NET writes and reads ResourceName as the enum member's name rather than its number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ResourceName ResourceName { get; set; }
        public string ActivationCode { get; set; }
        public LicenseDetail(ResourceName ResourceName, string ActivationCode)
        {
            this.ResourceName = ResourceName;
            this.ActivationCode = ActivationCode;
        }
    }


}
