namespace PrinoVex.Web.Common
{
    public class ApiPermission
    {
        public bool Value { get; set; }
        public bool IsValidationDone { get; set; }
        public bool IsRequired { get; set; }
    }

    /// <summary>
    /// The read and write permission of one workload.
    /// </summary>
    public class Workload
    {
        public ApiPermission Read { get; set; } = new ApiPermission();
        public ApiPermission Write { get; set; } = new ApiPermission();
    }

    /// <summary>
    /// What IAuthenticator.FetchPermissions found, one Workload a workload; PermissionUtil reads
    /// the properties by name.
    /// </summary>
    public class WorkLoadPermissions
    {
        public Workload User { get; set; } = new Workload();
        public Workload Email { get; set; } = new Workload();
        public Workload Calendar { get; set; } = new Workload();
        public Workload Contact { get; set; } = new Workload();
        public Workload Document { get; set; } = new Workload();
        public Workload Directory { get; set; } = new Workload();
    }
}
