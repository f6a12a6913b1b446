/*
 * Extension helpers for Blacklight port drivers: they turn a redundancy event's index into a
 * global index, fetch the driver for that index and rank, and resolve a port's configured device
 * type. DeployDockingPane calls CloseStub and QuoteOptions, so a non-primary port can take its
 * type from a partner driver. Every path that finds no configured type returns
 * default(BlacklightDeviceType).
 */
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    internal static class AssistantInvoker
    {
        private const int InterleaveFactor = 2;

        /// <summary>
        /// Where odd event indices begin in the global numbering, taken once from
        /// AssignerRegularityHelper.Max for BlacklightPort.
        /// </summary>
        private static readonly int secondaryIndexOffset = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort);

        /// <summary>
        /// Interleaves two index ranges: even indices map to 0, 1, 2, ... and odd ones to
        /// secondaryIndexOffset onward; with an offset of 8, index 4 gives 2, index 1 gives 8 and
        /// index 5 gives 3 + 8 - 1 = 10.
        /// </summary>
        private static int ToGlobalIndex(int index) {
            int globalIndex;
            if (index % 2 == 0) {
                globalIndex = index / 2;
            } else {
                globalIndex = (index + 1) / 2 + AssistantInvoker.secondaryIndexOffset - 1;
            }
            return globalIndex;
        }

        public static BlacklightPortDriver IncreaseAction(this BlacklightPortDriversRegistry registry, int globalIndex, RedundancyRank rank) {
            return registry.GetPortByGlobalIndex(rank, globalIndex);
        }

        public static BlacklightPortDriver IncreaseAction(this BlacklightPortDriversRegistry registry, RedundantEnvironmentResourceEventArgs args) {
            RedundancyRank rank = args.EnvironmentRedundancyRank;
            return registry.IncreaseAction(AssistantInvoker.ToGlobalIndex(args.Index), rank);
        }

        public static bool CloseStub(this BlacklightPortDriversManager manager) {
            return !manager.IsRedundancyEnabled;
        }

        public static BlacklightPortDriver QuoteOptions(this BlacklightPortDriversManager manager, BlacklightPortDriver port) {
            // Partner lookup: the first other driver with the same IndexInRange and
            // DspCoreRedundancyRank but a different GlobalIndex, or null when there is none.
            return manager.AllBlacklightPortDrivers.FirstOrDefault(candidate => candidate.IndexInRange == port.IndexInRange && candidate.DspCoreRedundancyRank == port.DspCoreRedundancyRank && !(candidate.GlobalIndex == port.GlobalIndex));
        }

        public static BlacklightDeviceType DeployDockingPane(this BlacklightPortDriversManager manager, BlacklightPortDriver port) {
            PrimaryBlacklightPortDriver primary;
            BlacklightDeviceType? deviceType;
            if ((primary = (port as PrimaryBlacklightPortDriver)) != null) {
                deviceType = primary.ConfiguredDeviceType;
                if (!deviceType.HasValue) {
                    return default(BlacklightDeviceType);
                }
                return deviceType.GetValueOrDefault();
            }
            // Without redundancy there is no partner, so a non-primary port gets the default type.
            if (manager.CloseStub()) {
                return default(BlacklightDeviceType);
            }
            PrimaryBlacklightPortDriver partner;
            if ((partner = (manager.QuoteOptions(port) as PrimaryBlacklightPortDriver)) != null) {
                deviceType = partner.ConfiguredDeviceType;
                if (!deviceType.HasValue) {
                    return default(BlacklightDeviceType);
                }
                return deviceType.GetValueOrDefault();
            }
            return default(BlacklightDeviceType);
        }
    }
}
