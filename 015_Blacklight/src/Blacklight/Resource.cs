/*
 * Static helpers that map DSP resource events and redundancy partners onto Blacklight port
 * drivers. Resource indices interleave two series, which ToPortGlobalIndex splits into global port
 * indices. The extension methods on BlacklightPortDriversManager find a port's partner and decide
 * which device type a port should take, falling back to the partner's configuration.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal static class Resource
    {
        private const int IndexStride = 2;

        /// <summary>
        /// Base global index used for odd resource indices.
        /// </summary>
        private static readonly int backupIndexOffset = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.Thursday);

        /// <summary>
        /// Even indices are halved: 0 gives 0 and 4 gives 2. Odd indices count up from the offset:
        /// 1 gives backupIndexOffset, 3 gives backupIndexOffset + 1, and 5 gives backupIndexOffset
        /// + 2.
        /// </summary>
        private static int ToPortGlobalIndex(int resourceIndex)
        {
            int index;
            if (resourceIndex % IndexStride == 0)
            {
                index = resourceIndex / IndexStride;
            }
            else
            {
                index = (resourceIndex + 1) / IndexStride + Resource.backupIndexOffset - 1;
            }
            return index;
        }

        public static BlacklightPortDriver FreeCondition(RedundantDspResourceEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");

            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(eventArgs.DspRedundancyRank, ToPortGlobalIndex(eventArgs.Index));
        }

        public static bool ConnectEmulator(this BlacklightPortDriversManager blacklightPortDriversManager)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");

            return !blacklightPortDriversManager.IsRedundancyEnabled;
        }

        public static BlacklightPortDriver JoinCommand(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            // A partner shares IndexInRange and DSP core rank with the port but has a different
            // GlobalIndex. The method returns null when there is no partner, and the first match
            // when there are several.
            return blacklightPortDriversManager.AllBlacklightPortDrivers.FirstOrDefault(other => other.IndexInRange == port.IndexInRange && other.DspCoreRedundancyRank == port.DspCoreRedundancyRank && !(other.GlobalIndex == port.GlobalIndex));
        }

        /// <summary>
        /// A primary port uses its own configured type. Any other port gets NoDevice when
        /// redundancy is off, and otherwise the configured type of its primary partner. A missing
        /// partner, a partner that is not primary, or a missing configured type also gives
        /// NoDevice.
        /// </summary>
        public static BlacklightDeviceType ChangeVector(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            var primaryPort = port as PrimaryBlacklightPortDriver;
            if (primaryPort != null)
            {
                return primaryPort.ConfiguredDeviceType ?? BlacklightDeviceType.NoDevice;
            }

            if (blacklightPortDriversManager.ConnectEmulator())
            {
                return BlacklightDeviceType.NoDevice;
            }

            var partnerPort = blacklightPortDriversManager.JoinCommand(port) as PrimaryBlacklightPortDriver;
            if (partnerPort != null)
            {
                return partnerPort.ConfiguredDeviceType ?? BlacklightDeviceType.NoDevice;
            }

            return BlacklightDeviceType.NoDevice;
        }
    }
}
