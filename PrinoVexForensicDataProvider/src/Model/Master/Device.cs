/*
 * Maps a device to table E_Device and adds two collections of join rows to the inherited device
 * data: one links the device to users and one links it to audit log entries.
 */
using PrinoVex.Forensic.DataProvider.Model.Common;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    [Table(@"E_Device")]
    public class Device : Devicebase
    {
        /// <summary>
        /// The backing fields are hidden from debugger views, so inspect the device through the
        /// public properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<UserDevice> userDevices;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<AuditLogDevice> auditLogDevices;

        public Device() : base() { }

        public IList<UserDevice> UserDevices { get => userDevices; set => userDevices = value; }
        public IList<AuditLogDevice> AuditLogDevices { get => auditLogDevices; set => auditLogDevices = value; }
    }
}
