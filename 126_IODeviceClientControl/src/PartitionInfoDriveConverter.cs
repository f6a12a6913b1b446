/*
 * Abstract handler base whose per-index override returns true for every classification and index;
 * its protected constructor limits construction to derived types.
 */
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes.IODevice;

namespace IODevice.ClientControl
{
    internal abstract class PartitionInfoDriveConverter : ClassificationsHandler
    {
        protected PartitionInfoDriveConverter()
        {
        }

        public override bool HandleClassificationAtIndex(Classification classification, int index)
        {
            return true;
        }
    }
}
