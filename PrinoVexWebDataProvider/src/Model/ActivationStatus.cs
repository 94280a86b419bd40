/*
 * Activation outcome for a resource, each value with a display label. The states take separate
 * bits, so they can combine.
 */
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model
{
    [System.Flags]
    public enum ActivationStatus
    {
        [EnumString("None")]
        None = 0,

        [EnumString("Activated")]
        Activated = 1 << 0,

        [EnumString("Activation Failed")]
        ActivationFailed = 1 << 1
    }
}
