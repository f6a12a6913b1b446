using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Extension methods for use with blacklight port driver management/discovery.
    /// </summary>
    internal static class TextFileEditor
    {
        /// <summary>
        /// Maximum number of Blacklight ports for a Blacklight device. Corresponds to BL64.
        /// </summary>
        private static readonly int maxPortCount = AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.Regular64);

        #region Helpers
        /// <summary>
        /// Convert a DSP core-specific port index into a global blacklight port index.
        /// </summary>
        /// <param name="index">DSP Core-specific index of blacklight port in question.</param>
        /// <returns>Global index of the blacklight port.</returns>
        private static int ToGlobalPortIndex(int index)
        {
            // Even indices map to the first half, odd ones to a second range offset by the maximum
            // port count. With a maximum of 64, index 4 gives 2 and index 5 gives 3 + 64 - 1 = 66.
            int p;
            if (index % 2 == 0) // Even.
            {
                p = index / 2;
            }
            else // Odd.
            {
                p = (index + 1) / 2 + TextFileEditor.maxPortCount - 1;
            }

            return p;
        }
        #endregion

        #region Events
        /// <summary>
        /// Obtain a port driver based on event arguments.
        /// </summary>
        /// <param name="eventArgs">Event arguments specifying a rank and index.</param>
        /// <returns>Driver for specified port.</returns>
        public static BlacklightPortDriver AttachDialog(
            RedundantEnvironmentResourceEventArgs eventArgs
        )
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");
            // The global index is looked up within the event's redundancy rank, so the same global
            // index can name different ports in different ranks.
            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(
                eventArgs.EnvironmentRedundancyRank,
                ToGlobalPortIndex(eventArgs.Index)
            );
        }
        #endregion

        #region Extension Methods
        /// <summary>
        /// True if redundancy is not enabled on the Blacklight hardware.
        /// </summary>
        /// <param name="blacklightPortDriversManager">Manager of the blacklight ports.</param>
        /// <returns>True if redundancy is disabled.</returns>
        public static bool DeployCommand(this BlacklightPortDriversManager blacklightPortDriversManager)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            // This returns true when redundancy is off, so a true result means no partner lookup
            // applies.
            return !blacklightPortDriversManager.IsRedundancyEnabled;
        }

        /// <summary>
        /// Find a partner in the provided driver's DSP Core.
        /// </summary>
        /// <param name="blacklightPortDriversManager">BlacklightPortDrivers available for search.</param>
        /// <param name="port">Port for which a partner is sought.</param>
        /// <returns>Partner port.</returns>
        public static BlacklightPortDriver OpenIcon(
            this BlacklightPortDriversManager blacklightPortDriversManager,
            BlacklightPortDriver port
        )
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");
            // A partner shares the index in range and the redundancy rank but has a different
            // global index. This returns null when there is no partner.
            return blacklightPortDriversManager.AllBlacklightPortDrivers.FirstOrDefault(
                p => p.IndexInRange == port.IndexInRange &&
                     p.DspCoreRedundancyRank == port.DspCoreRedundancyRank &&
                     p.GlobalIndex != port.GlobalIndex
            );
        }

        /// <summary>
        /// Get the configured device type for the provided port.
        /// </summary>
        /// <param name="blacklightPortDriversManager">Pool of blacklight ports available for discovery.</param>
        /// <param name="port">Port of interest.</param>
        /// <returns>Configured device type.</returns>
        public static BlacklightDeviceType GenerateToolbar(
            this BlacklightPortDriversManager blacklightPortDriversManager,
            BlacklightPortDriver port
        )
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            PrimaryBlacklightPortDriver primary;
            // A primary port reports its own configured type, and an unset type counts as
            // NoDevice.
            if ((primary = port as PrimaryBlacklightPortDriver) != null)
            {
                return primary.ConfiguredDeviceType ?? BlacklightDeviceType.NoDevice;
            }

            // Without redundancy a non-primary port has no partner whose type it could take.
            if (DeployCommand(blacklightPortDriversManager))
            {
                return BlacklightDeviceType.NoDevice;
            }

            // A non-primary port takes the configured type of its primary partner, and falls back
            // to NoDevice when there is no partner or the partner is not primary.
            if ((primary = OpenIcon(blacklightPortDriversManager, port) as PrimaryBlacklightPortDriver) != null)
            {
                return primary.ConfiguredDeviceType ?? BlacklightDeviceType.NoDevice;
            }

            return BlacklightDeviceType.NoDevice;
        }
        #endregion
    }
}
