using System.Runtime.InteropServices;

namespace PrinoVex.Web.ExecutionService {
    /// <summary>
    /// Values are distinct bits and can be OR-ed together, for example ENABLE | HARD_CAP = 0x5.
    /// </summary>
    public enum CpuFlags {
        /// <summary>
        /// Enables CPU rate control for the job.
        /// If this value is not specified, the system ignores the contents of the 
        /// related JOBOBJECT_CPU_RATE_CONTROL_INFORMATION structure.
        /// </summary>
        JOB_OBJECT_CPU_RATE_CONTROL_ENABLE = 0x1,
        /// Enables weight-based CPU scheduling for the job. The value of the weight is 
        /// contained in the related JOBOBJECT_CPU_RATE_CONTROL_INFORMATION structure. 
        /// Range between 1-9.
        JOB_OBJECT_CPU_RATE_CONTROL_WEIGHT_BASED = 0x2,
        /// <summary>
        /// Sets a hard cap on CPU usage for the job. The value of the maximum 
        /// CPU rate is in the CpuRate member of the related 
        /// JOBOBJECT_CPU_RATE_CONTROL_INFORMATION structure.
        /// </summary>
        JOB_OBJECT_CPU_RATE_CONTROL_HARD_CAP = 0x4
    }
}

namespace PrinoVex.Web.ExecutionService.Interop {
    /// <summary>
    /// This is the native layout of JOBOBJECT_CPU_RATE_CONTROL_INFORMATION, so the offsets must not
    /// change.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct ControlInfo {

        [FieldOffset(0)]
        public CpuFlags ControlFlags;
        /// <summary>
        /// In hard-cap mode this is a share of the CPU times 100, so 2000 means 20%.
        /// </summary>
        [FieldOffset(4)]
        public uint CpuRate;
        /// <summary>
        /// CpuRate, Weight and MinRate share offset 4, so writing one overwrites the others. The flags decide
        /// which one applies.
        /// </summary>
        [FieldOffset(4)]
        public uint Weight;
        [FieldOffset(4)]
        public uint MinRate;
    }
}
