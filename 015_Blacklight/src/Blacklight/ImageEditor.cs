/*
 * Extension and helper methods that relate Blacklight port drivers to each other and to redundancy
 * events. Event indices are converted to global port indices before the driver registry is
 * searched. A port's device type is read from the port itself when it is primary. Otherwise, and
 * only when redundancy is enabled, it is read from its partner driver with the same range index
 * and redundancy rank, provided that partner is primary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal static class ImageEditor
    {
        private static readonly int portsPerRank = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort);

        /// <summary>
        /// Interleaves local indices into two blocks: even indices fill the first block, and odd
        /// indices fill the block that starts at portsPerRank. With portsPerRank 4, indices 0, 2
        /// and 4 give 0, 1 and 2, and indices 1 and 3 give 4 and 5.
        /// </summary>
        private static int ToGlobalPortIndex(int index)
        {
            int num;

            if (index % 2 == 0)
            {
                num = index / 2;
            }
            else
            {
                num = (index + 1) / 2 + ImageEditor.portsPerRank - 1;
            }

            return num;
        }

        public static BlacklightPortDriver CheckDatabase(RedundantEnvironmentResourceEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");
            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(eventArgs.EnvironmentRedundancyRank, ImageEditor.ToGlobalPortIndex(eventArgs.Index));
        }

        public static bool SelectDockingPane(this BlacklightPortDriversManager blacklightPortDriversManager)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            // True means redundancy is off, so a non-primary port has no partner to take its
            // device type from.
            return !blacklightPortDriversManager.IsRedundancyEnabled;
        }

        public static BlacklightPortDriver AllocateBookmark(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            // The partner is the first other driver (different GlobalIndex) that shares
            // IndexInRange and DspCoreRedundancyRank. The result is null when none matches.
            return blacklightPortDriversManager.AllBlacklightPortDrivers.FirstOrDefault(candidate =>
                candidate.IndexInRange == port.IndexInRange &&
                candidate.DspCoreRedundancyRank == port.DspCoreRedundancyRank &&
                candidate.GlobalIndex != port.GlobalIndex);
        }

        public static BlacklightDeviceType DisconnectBitmap(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            if (port is PrimaryBlacklightPortDriver primaryPort)
            {
                BlacklightDeviceType? configuredDeviceType = primaryPort.ConfiguredDeviceType;
                if (!configuredDeviceType.HasValue)
                {
                    return BlacklightDeviceType.Unknown;
                }

                return configuredDeviceType.GetValueOrDefault();
            }
            // A non-primary port reports Unknown unless redundancy is on and its partner is a
            // primary driver with a configured device type.
            if (blacklightPortDriversManager.SelectDockingPane())
            {
                return BlacklightDeviceType.Unknown;
            }

            if (blacklightPortDriversManager.AllocateBookmark(port) is PrimaryBlacklightPortDriver pairedPrimaryPort)
            {
                BlacklightDeviceType? configuredDeviceType2 = pairedPrimaryPort.ConfiguredDeviceType;
                if (!configuredDeviceType2.HasValue)
                {
                    return BlacklightDeviceType.Unknown;
                }

                return configuredDeviceType2.GetValueOrDefault();
            }

            return BlacklightDeviceType.Unknown;
        }
    }
}
