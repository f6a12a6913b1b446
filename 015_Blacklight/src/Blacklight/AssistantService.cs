namespace Blacklight
{
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    internal static class AssistantService
    {
        private const int indexStep = 2;

        private static readonly int OddIndexOffset = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.AgioPortsPerCard);

        /// <summary>
        /// Maps an interleaved event index to a global port index: even indices map to index/2, odd
        /// ones to a block starting at OddIndexOffset. With an offset of 4, index 4 gives 2 and
        /// index 3 gives 5.
        /// </summary>
        private static int GenerateAssignmentDefinition(int index)
        {
            int globalIndex;

            if (index % indexStep == 0)
            {
                globalIndex = index / indexStep;
            }
            else
            {
                globalIndex = ((index + 1) / indexStep) + OddIndexOffset - 1;
            }
            return globalIndex;
        }

        /// <summary>
        /// Returns the Blacklight port driver for the redundancy rank and index held by the specified event arguments.
        /// </summary>
        /// <param name="eventArgs">
        /// The event arguments identifying the port.
        /// </param>
        /// <returns>
        /// The Blacklight port driver with the matching global index.
        /// </returns>
        public static BlacklightPortDriver InsertXmlFile(RedundantEnvironmentResourceEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");

            return BlacklightPortDriversRegistry.GetPortByGlobalIndex(eventArgs.EnvironmentRedundancyRank, GenerateAssignmentDefinition(eventArgs.Index));
        }
        /// <summary>
        /// Returns true if redundancy is not enabled on the specified manager.
        /// </summary>
        /// <param name="manager">
        /// A BlacklightPortDriversManager instance.
        /// </param>
        /// <returns>
        /// True if redundancy is disabled.
        /// </returns>
        public static bool BatchBuildMemory(this BlacklightPortDriversManager manager)
        {
            PriroraAssert.Assert(manager != null, "blacklightPortDriversManager != null");
            return !manager.IsRedundancyEnabled;
        }
        /// <summary>
        /// Returns the other port driver in the manager with the same index in range and DSP core as the specified port.
        /// Returns null if none found.
        /// </summary>
        /// <param name="manager">
        /// The BlacklightPortDriversManager instance.
        /// </param>
        /// <param name="testPort">
        /// A BlacklightPortDriver instance.
        /// </param>
        /// <returns>
        /// Another blacklight port driver.
        /// </returns>
        public static BlacklightPortDriver JoinCondition(this BlacklightPortDriversManager manager, BlacklightPortDriver testPort)
        {
            PriroraAssert.Assert(manager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(testPort != null, "port != null");

            // Finds the partner port on the same DSP core that shares the index in range but has a
            // different global index; returns null if there is none.
            return manager.AllBlacklightPortDrivers.FirstOrDefault(blackBox => blackBox.IndexInRange == testPort.IndexInRange && blackBox.DspCoreRedundancyRank == testPort.DspCoreRedundancyRank && blackBox.GlobalIndex != testPort.GlobalIndex);
        }
        /// <summary>
        /// Returns the configured device type for a port, falling back to a primary partner port on
        /// the same card when the port is secondary; returns the default device type when neither
        /// gives one.
        /// </summary>
        public static BlacklightDeviceType SortStream(this BlacklightPortDriversManager manager, BlacklightPortDriver testPort)
        {
            PriroraAssert.Assert(manager != null, "blacklightPortDriversManager != null");
            PriroraAssert.Assert(testPort != null, "port != null");

            PrimaryBlacklightPortDriver testBlacklightPortDriver;
            if ((testBlacklightPortDriver = testPort as PrimaryBlacklightPortDriver) != null)
            {
                // An unconfigured primary port yields the default device type rather than null.
                return testBlacklightPortDriver.ConfiguredDeviceType ?? default(BlacklightDeviceType);
            }

            // From here on, the testPort is a secondary port
            // If we cannot determine the device type for the particular secondary port, look in
            // the other ports belonging to the same card - we might be able to find a primary port
            // which defines the device type for all ports. 

            // Without redundancy there is no other port to look in.
            if (manager.BatchBuildMemory())
            {
                return default(BlacklightDeviceType);
            }

            var primaryPort = manager.JoinCondition(testPort);
            // The partner may be null or itself secondary, and both cases fall through to the
            // default.
            if ((testBlacklightPortDriver = primaryPort as PrimaryBlacklightPortDriver) != null)
            {
                return testBlacklightPortDriver.ConfiguredDeviceType ?? default(BlacklightDeviceType);
            }

            return default(BlacklightDeviceType);
        }
    }
}
