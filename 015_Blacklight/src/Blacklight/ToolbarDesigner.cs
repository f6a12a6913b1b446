/*
 * Shared MEF export that publishes DSP audio slot assignments for primary Blacklight ports.
 * PublishSelection checks its input and visits each port in turn. For each port, the local
 * Blacklight terminal is looked up once and a BitmapAttribute supplies the sources and
 * destinations, which are registered at that terminal in the DSP source and destination
 * registries.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ToolbarDesigner
    {
        /// <summary>
        /// Creates a new instance of 
        /// <see cref="ToolbarDesigner"/>.
        /// </summary>
        /// <param name="terminalMap">The factory providing the local BL terminals.</param>
        /// <param name="environment">The environment providing the sample rate status.</param>
        [ImportingConstructor]
        private ToolbarDesigner(LocalHostBlacklightConnectionFactory terminalMap,
            IBlacklightEnvironment environment)
        {
            _terminalMap = terminalMap;
            _environment = environment;
        }

        /// <summary>
        /// Publishes the current routing table to the given 
        /// list of <paramref name="primaryBlacklightPortDrivers"/>.
        /// </summary>
        /// <param name="primaryBlacklightPortDrivers">
        /// The list ports to publish the routing to.
        /// </param>
        public void PublishSelection(IEnumerable<PrimaryBlacklightPortDriver> primaryBlacklightPortDrivers)
        {
            PriroraAssert.Assert(primaryBlacklightPortDrivers != null);
            // ForAll walks the sequence and the loop walks it again, so a deferred query, such as
            // the one AddinTable passes, is evaluated twice whenever this check runs.
            PriroraAssert.Assert(PriroraAssert.ForAll(primaryBlacklightPortDrivers, primaryPort => primaryPort != null));

            foreach (var primaryBlacklightPortDriver in primaryBlacklightPortDrivers)
            {
                UncheckStream(primaryBlacklightPortDriver);
            }
        }

        private void UncheckStream(PrimaryBlacklightPortDriver primaryBlacklightPortDriver)
        {
            PriroraAssert.Assert(primaryBlacklightPortDriver != null);

            // The terminal lookup is done once per port and shared by both registrations below.
            var localBlacklightTerminal = _terminalMap.GetLocalBlacklightTerminal(primaryBlacklightPortDriver);

            // Both endpoint properties are read and handed to the registry inside this block,
            // before the BitmapAttribute is disposed.
            using (var endpoints = new BitmapAttribute(primaryBlacklightPortDriver, _environment))
            {
                // Sources are registered before destinations, both at the same terminal and both
                // with 0u as the last argument. In the live family each list is capped as
                // BitmapAttribute computes it.
                TerminalSlotAssignmentRegistryExtensions.RegisterIncrementalAssignmentsAtTerminal<IDspSource>(DspAudioSlotAssignmentRegistry.Sources,
                                                                                                    localBlacklightTerminal,
                                                                                                    endpoints.DisconnectFormAndReplaceBuilder,
                                                                                                    0u);

                TerminalSlotAssignmentRegistryExtensions.RegisterIncrementalAssignmentsAtTerminal<IDspDest>(DspAudioSlotAssignmentRegistry.Dests,
                                                                                                    localBlacklightTerminal,
                                                                                                    endpoints.EditPaneAndReplaceBuilder,
                                                                                                    0u);
            }
        }

        private readonly LocalHostBlacklightConnectionFactory _terminalMap;
        private readonly IBlacklightEnvironment _environment;
    }
}
