/*
 * Helpers that relate Blacklight port drivers to each other and to redundant DSP resource events.
 * AttachWindow turns an event's index into a global port index and looks up the port by redundancy
 * rank. OpenCondition finds a port's configured device type. For a non-primary port with
 * redundancy enabled, it borrows the type from a primary partner that has the same range index and
 * rank.
 */
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal static class FormEditor
    {
        private const int RedundancyRankCount = 2;
        private static readonly int maxAssignerIndex = AssignerRegularityHelper.Max((AssignerRegularity)42);

        /// <summary>
        /// Even indexes map to index/2, and odd indexes land after maxAssignerIndex. With
        /// maxAssignerIndex = M, index 4 gives 2, index 1 gives M and index 3 gives M + 1.
        /// </summary>
        private static int MapToGlobalIndex(int index)
        {
            int result;
            if (index % 2 == 0)
            {
                result = index / 2;
            }
            else
            {
                result = (index + 1) / 2 + FormEditor.maxAssignerIndex - 1;
            }

            return result;
        }

        public static BlacklightPortDriver AttachWindow(RedundantDspResourceEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");
            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(eventArgs.DspRedundancyRank, MapToGlobalIndex(eventArgs.Index));
        }

        public static bool CopyBuilder(this BlacklightPortDriversManager blacklightPortDriversManager)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            // Returns true when redundancy is disabled, which means there is no partner port to
            // consult.
            return !blacklightPortDriversManager.IsRedundancyEnabled;
        }

        /// <summary>
        /// Returns the first other driver with the same IndexInRange and redundancy rank but a
        /// different GlobalIndex, or null when there is none.
        /// </summary>
        public static BlacklightPortDriver RegisterTreeNode(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");
            return blacklightPortDriversManager.AllBlacklightPortDrivers.FirstOrDefault(candidate =>
                candidate.IndexInRange == port.IndexInRange
                && candidate.DspCoreRedundancyRank == port.DspCoreRedundancyRank
                && !(candidate.GlobalIndex == port.GlobalIndex));
        }

        public static BlacklightDeviceType OpenCondition(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            PrimaryBlacklightPortDriver primaryPort = port as PrimaryBlacklightPortDriver;
            if (primaryPort != null)
            {
                return primaryPort.ConfiguredDeviceType.GetValueOrDefault();
            }

            // A non-primary port has no configured device type of its own. Without redundancy
            // there is no partner to take one from, so the result is _none.
            if (CopyBuilder(blacklightPortDriversManager))
            {
                return BlacklightDeviceType._none;
            }

            PrimaryBlacklightPortDriver partnerPort = RegisterTreeNode(blacklightPortDriversManager, port) as PrimaryBlacklightPortDriver;
            if (partnerPort != null)
            {
                return partnerPort.ConfiguredDeviceType.GetValueOrDefault();
            }

            return BlacklightDeviceType._none;
        }
    }
}
