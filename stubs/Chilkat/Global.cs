// Stand-in for Chilkat.Global (Chilkat is not served here). UnlockBundle is the product's licence
// check: it stays in force, and with no licence to be had here it always refuses.
namespace Chilkat
{
    public class Global
    {
        /// <summary>Always false: no unlock code is accepted.</summary>
        public bool UnlockBundle(string unlockCode)
        {
            return false;
        }
    }
}
