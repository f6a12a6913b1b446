/*
 * Resolves Blacklight port drivers and their configured device types from redundant DSP resource
 * events and from the other drivers held by a BlacklightPortDriversManager. RebuildPath turns an
 * event index into a slot with Slot, then looks the driver up in the registry by redundancy rank
 * and slot. ConnectNode returns a primary driver's own device type. For a non-primary driver with
 * redundancy enabled, it uses the type of the partner driver that DisposeFunction finds.
 */
#region Using Directives

using System;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.Blacklight;
using System.Collections.Generic;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    internal static class BookmarkSet
    {
        /// <summary>
        /// Even indexes fill slots upward from zero and odd indexes fill slots upward from
        /// CompositeKeyComparer. Index 4 gives 2, index 1 gives CompositeKeyComparer, and index 3
        /// gives CompositeKeyComparer plus 1.
        /// </summary>
        private static Int32 Slot(int index)
        {
            var blacklightMainArray = index % 2 == 0 ? index / 2 : (index + 1) / 2 + CompositeKeyComparer - 1;
            return (int) blacklightMainArray;
        }

        /// <summary>
        /// Slot reads this as the first slot for odd indexes. As a static readonly field, the type
        /// initializer sets it before any method of the class runs.
        /// </summary>
        private static readonly Int32 CompositeKeyComparer = AssignerRegularity.Half.Max();

        public static BlacklightPortDriver RebuildPath(
            RedundantDspResourceEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");
            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(eventArgs.DspRedundancyRank, Slot(eventArgs.Index));
        }

        public static bool DisconnectBitmap(
            this BlacklightPortDriversManager blacklightPortDriversManager)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            return !blacklightPortDriversManager.IsRedundancyEnabled;
        }

        public static BlacklightPortDriver DisposeFunction(
            this BlacklightPortDriversManager blacklightPortDriversManager, [NotNull] BlacklightPortDriver port)
        {

            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            // The partner shares IndexInRange and DspCoreRedundancyRank but has a different
            // GlobalIndex, which excludes the port itself. The result is null when no driver
            // matches, and the first match is returned when several do.
            return blacklightPortDriversManager.AllBlacklightPortDrivers.FirstOrDefault(saveStream);
            bool saveStream(BlacklightPortDriver other)
            {
                return  other.IndexInRange == port.IndexInRange
                       && other.DspCoreRedundancyRank == port.DspCoreRedundancyRank
                       && other.GlobalIndex != port.GlobalIndex;
            }
        }

        public static BlacklightDeviceType ConnectNode(
            this BlacklightPortDriversManager blacklightPortDriversManager, [NotNull] BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            var primaryBlacklightPortDriver = port as PrimaryBlacklightPortDriver;
            if (primaryBlacklightPortDriver != null)
                return primaryBlacklightPortDriver.ConfiguredDeviceType.GetValueOrDefault();

            // A non-primary port only gets a device type through its partner, so without
            // redundancy there is none to use.
            if (blacklightPortDriversManager.DisconnectBitmap())
                return BlacklightDeviceType.None;

            var first = blacklightPortDriversManager.DisposeFunction(port) as PrimaryBlacklightPortDriver;
            // A partner that is missing or is not primary also yields None.
            return first != null ? first.ConfiguredDeviceType.GetValueOrDefault() : BlacklightDeviceType.None;
        }
    }
}
