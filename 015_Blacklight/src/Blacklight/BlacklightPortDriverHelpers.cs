/*
 * Resolves Blacklight port drivers and their configured device types from DSP resource events and
 * from other drivers. MainPortIndex folds an event's downstream port index onto a main port index.
 * That index, with the event's DSP rank, selects a driver from BlacklightPortDriversRegistry. A
 * driver's partner is the other driver with the same index in range and DSP core rank. A
 * non-primary driver reports its partner's configured type only when redundancy is enabled.
 */
using System;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal static class BlacklightPortDriverHelpers
    {
        const Int32 NumberOfDownStreamPortsPerMainPort = 2;

        /// <summary>
        /// Offset at which MainPortIndex places odd downstream indexes; it is the per-card maximum
        /// from AssignerRegularityHelper.
        /// </summary>
        static readonly Int32 blacklightPortsPerMainPort =
            AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard);

        /// <summary>
        /// Even index 2k maps to k, and odd index 2k+1 maps to k plus blacklightPortsPerMainPort,
        /// so the two interleaved downstream sets land in separate blocks. If that value were 4,
        /// index 4 gives 2 and index 3 gives (3+1)/2 + 4 - 1 = 5.
        /// </summary>
        static Int32 MainPortIndex(Int32 downstreamPortIndex)
        {
            Int32 retVal;
            if (downstreamPortIndex % NumberOfDownStreamPortsPerMainPort == 0)
            {
                retVal = downstreamPortIndex / NumberOfDownStreamPortsPerMainPort;
            }
            else
            {
                retVal = (downstreamPortIndex + 1) / NumberOfDownStreamPortsPerMainPort +
                         blacklightPortsPerMainPort - 1;
            }
            return retVal;
        }

        public static BlacklightPortDriver GetBlacklightPortDriver(RedundantDspResourceEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");

            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(
                eventArgs.DspRedundancyRank, MainPortIndex(eventArgs.Index));
        }

        public static Boolean IsBlacklightInSplitMode(
            this BlacklightPortDriversManager blacklightPortDriversManager)
        {
            PriroraAssert.Assert(
                blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            return !blacklightPortDriversManager.IsRedundancyEnabled;
        }

        public static BlacklightPortDriver GetBlacklightPortDriverPartner(
            this BlacklightPortDriversManager blacklightPortDriversManager,
            BlacklightPortDriver port)
        {
            PriroraAssert.Assert(
                blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");
            // Returns null when no other driver matches; the GlobalIndex test keeps the port from
            // matching itself.
            return
                blacklightPortDriversManager.AllBlacklightPortDrivers
                                            .FirstOrDefault(
                                                v =>
                                                v.IndexInRange == port.IndexInRange &&
                                                v.DspCoreRedundancyRank ==
                                                port.DspCoreRedundancyRank &&
                                                v.GlobalIndex != port.GlobalIndex);
        }

        public static BlacklightDeviceType GetConfiguredDeviceForBlacklightPort(
            this BlacklightPortDriversManager blacklightPortDriversManager,
            BlacklightPortDriver port)
        {
            PriroraAssert.Assert(
                blacklightPortDriversManager != null, "blacklightPortDriversManager != null");

            PriroraAssert.Assert(port != null, "port != null");

            var primaryPort = port as PrimaryBlacklightPortDriver;

            if (primaryPort != null)
            {
                return primaryPort.ConfiguredDeviceType ?? BlacklightDeviceType.None;
            }

            // Split mode means redundancy is off, so in split mode a non-primary port has no
            // device of its own and none to borrow.
            if (blacklightPortDriversManager.IsBlacklightInSplitMode())
            {
                    return BlacklightDeviceType.None;
            }

            var redundantPrimaryPort = blacklightPortDriversManager.GetBlacklightPortDriverPartner(port) as PrimaryBlacklightPortDriver;

            // A missing partner, or one that is not primary, also yields None.
            return redundantPrimaryPort?.ConfiguredDeviceType ?? BlacklightDeviceType.None;
        }
    }
}
