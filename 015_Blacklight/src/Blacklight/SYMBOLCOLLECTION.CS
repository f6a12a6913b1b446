namespace Blacklight
{
#region USING_DIRECTIVES

using System.Linq;

using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

#endregion

    /// <summary>
    ///     Contains static extension methods for working with Blacklight port drivers.
    /// </summary>
    internal static class SymbolCollection
    {
        #region CONSTANTS

        /// <summary>
        ///     The number of interleaved resource indices per port.
        /// </summary>
        private const int IndexInterleave = 2;

        #endregion

        #region STATIC FIELDS

        /// <summary>
        ///     The maximum synchronisation object.
        /// </summary>
        private static readonly int maxRegularity =
            (int)AssignerRegularityHelper.Max(AssignerRegularity.SystemClock_48kHz);

        #endregion

        #region METHODS

        /// <summary>
        ///     Gets the full index of the <see cref="PRIRORA.Blacklight.BlacklightPortDriver" /> corresponding to the
        ///     <paramref name="index" />.
        /// </summary>
        /// <param name="index">
        ///     An integer between 0 and <see cref="AssignerRegularityHelper" />.Max(AssignerRegularity.MADI_48kHz).
        /// </param>
        /// <returns>The full index.</returns>
        private static int ToGlobalIndex(int index)
        {
            return index % SymbolCollection.IndexInterleave == 0
                       ? index / SymbolCollection.IndexInterleave
                       : (index + 1) / SymbolCollection.IndexInterleave + SymbolCollection.maxRegularity - 1;
        }

        public static BlacklightPortDriver AllocateTemplate(
            this BlacklightPortDriversRegistry registry,
            int globalIndex,
            RedundancyRank dspCoreRedundancyRank)
        {
            return registry.GetPortByGlobalIndex(dspCoreRedundancyRank, globalIndex);
        }

        public static BlacklightPortDriver AllocateTemplate(
            this BlacklightPortDriversRegistry registry,
            RedundantEnvironmentResourceEventArgs eventArgs)
        {
            RedundancyRank redundancyRank = eventArgs.EnvironmentRedundancyRank;
            return registry.AllocateTemplate(ToGlobalIndex(eventArgs.Index), redundancyRank);
        }

        /// <summary>
        /// Determines whether redundancy is disabled.
        /// </summary>
        /// <param name="manager">The port drivers manager.</param>
        /// <returns><c>true</c> if redundancy is not enabled; otherwise <c>false</c>.</returns>
        public static bool CheckAction(this BlacklightPortDriversManager manager)
        {
            return !manager.IsRedundancyEnabled;
        }

        /// <summary>
        /// Finds another port driver with the same index in range and DSP core redundancy rank.
        /// </summary>
        /// <param name="manager">The port drivers manager.</param>
        /// <param name="portDriver">The port driver.</param>
        /// <returns>The matching port driver, or <c>null</c> if there is none.</returns>
        public static BlacklightPortDriver DetachMethod(
            this BlacklightPortDriversManager manager,
            BlacklightPortDriver portDriver)
        {
            CounterpartMatcher matcher = new CounterpartMatcher();
            matcher.portDriver = portDriver;
            return manager.AllBlacklightPortDrivers.FirstOrDefault(matcher.IsCounterpart);
        }

        /// <summary>
        /// Gets the configured device type of the primary port driver associated with a port driver.
        /// </summary>
        /// <param name="manager">The port drivers manager.</param>
        /// <param name="portDriver">The port driver.</param>
        /// <returns>The configured device type.</returns>
        public static BlacklightDeviceType RebuildOutline(
            this BlacklightPortDriversManager manager,
            BlacklightPortDriver portDriver)
        {
            BlacklightPortDriver counterpart;
            if (portDriver is PrimaryBlacklightPortDriver)
            {                
                return portDriver.ConfiguredDeviceType ?? BlacklightDeviceType.NoDevice;
            }

            if (manager.CheckAction())
            {
                return BlacklightDeviceType.NoDevice;
            }
                
            counterpart = manager.DetachMethod(portDriver);
            if (counterpart is PrimaryBlacklightPortDriver)
            {
                return counterpart.ConfiguredDeviceType ?? BlacklightDeviceType.NoDevice;
            }

            return BlacklightDeviceType.NoDevice;
        }

        #endregion

        #region OTHER MEMBERS

        /// <summary>
        /// Matches port drivers that share a position with a given port driver.
        /// </summary>
        private sealed class CounterpartMatcher
        {
            #region FIELDS

            /// <summary>
            ///     The port driver to match against.
            /// </summary>
            public BlacklightPortDriver portDriver;

            #endregion

            #region METHODS

            /// <summary>
            /// Determines whether a port driver is a counterpart of the matched port driver.
            /// </summary>
            /// <param name="candidate">The candidate port driver.</param>
            /// <returns><c>true</c> if the candidate is a counterpart; otherwise <c>false</c>.</returns>
            public bool IsCounterpart(BlacklightPortDriver candidate)
            {
                return candidate.IndexInRange == this.portDriver.IndexInRange
                       && candidate.DspCoreRedundancyRank == this.portDriver.DspCoreRedundancyRank
                       && candidate.GlobalIndex != this.portDriver.GlobalIndex;
            }

            #endregion
        }

        #endregion
    }
}
