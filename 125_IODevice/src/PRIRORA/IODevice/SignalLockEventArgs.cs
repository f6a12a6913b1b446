/*
 * Event data that adds a PortLock status to the DSP rank and index held by the base class.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public class SignalLockEventArgs : RedundantDspResourceEventArgs
    {
        private readonly PortLock status;

        public SignalLockEventArgs(RedundancyRank dspRedundancyRank, int index, PortLock status) : base(dspRedundancyRank,
            index)
        {
            this.status = status;
        }

        public PortLock Status => status;

        public override string ToString()
        {
            // Produces "<status> at Index <n> in <rank> OCP".
            return string.Format("{0} at {1}", Status, base.ToString());
        }
    }
}
