using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal static class DomainDictionary
    {
        /// <summary>
        /// Even and odd indices alternate between the two halves of the port range.
        /// </summary>
        private const int PortsPerPair = 2;
        private static readonly int MaxPortCount = AssignerRegularityHelper.Max((AssignerRegularity)42);

        /// <summary>
        /// Maps an interleaved index to a global port index: even indices fill the first half, odd
        /// ones the second. Example with MaxPortCount 4: 0→0, 2→1, 1→4, 3→5.
        /// </summary>
        private static int PublishSelection(int index)
        {
            int result;
            if (index % 2 == 0)
                result = index / 2;
            else
                result = (index + 1) / 2 + MaxPortCount - 1;
            return result;
        }

        /// <summary>
        /// Gets a <see cref="BlacklightPortDriver"/> based on an 
        /// <see cref="RedundantEnvironmentResourceEventArgs"/> object.
        /// </summary>
        /// <param name="eventArgs">
        /// A <see cref="RedundantEnvironmentResourceEventArgs"/> object to use on finding the port.
        /// </param>
        /// <returns>
        /// An instance of <see cref="BlacklightPortDriver"/> or <c>null</c>.
        /// </returns>
        public static BlacklightPortDriver UncheckStream(RedundantEnvironmentResourceEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");

            // The redundancy rank and the de-interleaved index together pick the port; the result
            // may be null.
            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(eventArgs.EnvironmentRedundancyRank, PublishSelection(eventArgs.Index));
        }

        /// <summary>
        /// Indicates whether redundancy is disabled on this instance of the BL driver or not.
        /// </summary>
        /// <param name="blacklightPortDriversManager">
        /// An instance of <see cref="BlacklightPortDriversManager"/>
        /// to use when asking for this information
        /// </param>
        /// <returns>
        /// <c>true</c> if redundancy is disabled or of <c>false</c> if not.
        /// </returns>
        public static bool LoadMenu(this BlacklightPortDriversManager blacklightPortDriversManager)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            return !blacklightPortDriversManager.IsRedundancyEnabled;
        }

        /// <summary>
        /// Finds the first other BL port that has the same index in range and
        /// the same DSP core redundancy rank as <paramref name="port"/>.
        /// </summary>
        /// <param name="blacklightPortDriversManager">
        /// The instance of the <see cref="BlacklightPortDriversManager"/>
        /// to use when query the BL ports.
        /// </param>
        /// <param name="port">
        /// The BL port to query for the neighbor.
        /// </param>
        /// <returns>
        /// An instance of <see cref="BlacklightPortDriver"/> if any.
        /// </returns>
        public static BlacklightPortDriver GenerateAssembly(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            // The partner matches on index in range and redundancy rank but must be a different
            // global port; returns null when none exists, and only the first match is used.
            return blacklightPortDriversManager.AllBlacklightPortDrivers.FirstOrDefault(blacklightPort =>
                blacklightPort.IndexInRange == port.IndexInRange &&
                blacklightPort.DspCoreRedundancyRank == port.DspCoreRedundancyRank &&
                !(blacklightPort.GlobalIndex == port.GlobalIndex));
        }

        /// <summary>
        /// Gets the <see cref="BlacklightDeviceType"/> of 
        /// the spcified BL port on the BL card.
        /// </summary>
        /// <param name="blacklightPortDriversManager">
        /// The instance of the <see cref="BlacklightPortDriversManager"/>.
        /// </param>
        /// <param name="port">
        /// The port to use when query the device type.
        /// </param>
        /// <returns>
        /// The configured device type, or <see cref="BlacklightDeviceType.None"/> if there is none.
        /// </returns>
        public static BlacklightDeviceType DisconnectPage(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port)
        {
            PriroraAssert.Assert(blacklightPortDriversManager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(port != null, "port != null");

            // A primary port reports its own configured type; other ports borrow it from their
            // partner.
            var primaryPort = port as PrimaryBlacklightPortDriver;
            BlacklightDeviceType selectedDeviceType;

            if (primaryPort != null)
            {
                if (primaryPort.ConfiguredDeviceType == null)
                    return BlacklightDeviceType.None;

                selectedDeviceType = primaryPort.ConfiguredDeviceType.GetValueOrDefault();
                return selectedDeviceType;
            }

            // Without redundancy a non-primary port has no partner to ask, so it has no type.
            if (blacklightPortDriversManager.LoadMenu())
                return BlacklightDeviceType.None;

            // The partner counts only if it is itself primary; otherwise the result is None.
            var secondaryPort = blacklightPortDriversManager.GenerateAssembly(port) as PrimaryBlacklightPortDriver;

            if (secondaryPort != null)
            {
                if (secondaryPort.ConfiguredDeviceType == null)
                    return BlacklightDeviceType.None;

                selectedDeviceType = secondaryPort.ConfiguredDeviceType.GetValueOrDefault();
                return selectedDeviceType;
            }

            return BlacklightDeviceType.None;
        }
    }
}
