/*
 * Registers DSP audio slot assignments for each given primary port driver. It looks up the port's
 * local Blacklight terminal and registers a NetworkLayout's DSP sources and destinations there as
 * incremental assignments. A new layout is built for each port and disposed straight after both
 * registrations. The class is exported as a single shared MEF part.
 */
namespace Blacklight
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.Blacklight;
    using PRIRORA.DspIO;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Registers DSP audio slot assignments at the local Blacklight terminals of primary port drivers.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BookmarkType
    {
        private readonly LocalHostBlacklightConnectionFactory m_factory;

        private readonly IBlacklightEnvironment m_localBlacklightEnvironment;

        [ImportingConstructor]
        private BookmarkType(
            LocalHostBlacklightConnectionFactory factory,
            IBlacklightEnvironment localBlacklightEnvironment)
        {
            m_factory = factory;
            m_localBlacklightEnvironment = localBlacklightEnvironment;
        }

        public void EnableQueue(IEnumerable<PrimaryBlacklightPortDriver> localBlacklightPortDrivers)
        {
            PriroraAssert.Assert(localBlacklightPortDrivers != null);
            // The sequence and each of its elements are asserted non-null up front. Ports are then
            // registered one at a time, in enumeration order.
            PriroraAssert.Assert(PriroraAssert.ForAll(localBlacklightPortDrivers, driver => driver != null));

            foreach (var localPort in localBlacklightPortDrivers)
            {
                InsertXmlFile(localPort);
            }
        }

        private void InsertXmlFile(PrimaryBlacklightPortDriver localPort)
        {
            PriroraAssert.Assert(localPort != null);

            var localTerminal = m_factory.GetLocalBlacklightTerminal(localPort);

            // Both layout properties are read inside the using block, so each sequence is built
            // before the layout is disposed.
            using (var configuration = new NetworkLayout(localPort, m_localBlacklightEnvironment))
            {
                DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(
                    localTerminal,
                    configuration.FormatActionAndExtractControl);
                DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(
                    localTerminal,
                    configuration.BuildDriveAndExtractControl);
            }
        }
    }
}
