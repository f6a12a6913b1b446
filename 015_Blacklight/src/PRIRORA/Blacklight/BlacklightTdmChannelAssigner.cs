using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Registers the DSP source and destination slot assignments at the terminals
    /// of the Blacklight ports.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BlacklightTdmChannelAssigner
    {
        /// <summary>
        /// Instantiate a new tdm channel assigner that will access driver information
        /// for drivers fitted to the blacklight sysetm andalso will have access to the
        /// current blacklight environment that the driver will be fitted to.
        /// </summary>
        [ImportingConstructor]
        BlacklightTdmChannelAssigner(LocalHostBlacklightConnectionFactory connectionFactory, IBlacklightEnvironment blacklightEnvironment)
        {
            m_ConnectionFactory = connectionFactory;
            m_BlacklightEnvironment = blacklightEnvironment;
        }

        /// <summary>
        /// Registers the assignments for each of the devices on the blacklight
        /// console.
        /// </summary>
        /// <param name="portDrivers">Driver instances currently fitted to the host.</param>
        public void RegisterAssignments(IEnumerable<PrimaryBlacklightPortDriver> portDrivers)
        {
            PriroraAssert.Assert(portDrivers != null);
            // Each driver is asserted non-null before any port is registered.
            PriroraAssert.Assert(PriroraAssert.ForAll(portDrivers, driver => driver != null));

            foreach (var port in portDrivers) {
                RegisterAssignmentsForPort(port);
            }
        }

        void RegisterAssignmentsForPort(PrimaryBlacklightPortDriver portDriver)
        {
            PriroraAssert.Assert(portDriver != null);

            // One terminal per port, used for both the source and destination registrations below.
            var m_BlInputsTerminal = m_ConnectionFactory.GetLocalBlacklightTerminal(portDriver);

            // The invoker is disposed after both registrations, so it must not outlive this block.
            using (var slotAssigner = new DriveLayout(portDriver, m_BlacklightEnvironment)) {
                // Sources (outputs of the DSP)
                DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(
                    m_BlInputsTerminal, slotAssigner.DspSources, 0u);

                // Destinations (inputs to the DSP)
                DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(
                    m_BlInputsTerminal, slotAssigner.DspDests, 0u);
            }
        }

        readonly LocalHostBlacklightConnectionFactory m_ConnectionFactory;
        readonly IBlacklightEnvironment m_BlacklightEnvironment;
    }
}
