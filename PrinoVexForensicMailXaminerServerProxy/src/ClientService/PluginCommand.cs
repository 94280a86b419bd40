/*
 * Request body for InvokePlugin: a case, a job and the IDs of the tasks to run.
 */
using System.Collections.Generic;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.ClientService
{
    public class PluginCommand
    {
        public long CaseID { get; set; }
        public long JobID { get; set; }
        public List<long> TasksToRun { get; set; }
    }
}
