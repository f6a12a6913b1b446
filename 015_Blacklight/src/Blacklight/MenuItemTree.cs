/*
 * Shared composition part that registers the audio of each given primary blacklight port driver at
 * its local terminal. For each driver it gets the terminal from the connection factory and opens a
 * MemoryScope for that driver. It then registers the sources, followed by the destinations, as
 * incremental assignments with the slot assignment registry. DriveSet calls LoadCondition on
 * sample-rate changes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class MenuItemTree
    {
        readonly LocalHostBlacklightConnectionFactory connectionFactory;
        readonly DspAudioSlotAssignmentRegistry slotAssignmentRegistry;
        readonly IBlacklightEnvironment environment;

        [
            ImportingConstructor
        ]
        MenuItemTree(LocalHostBlacklightConnectionFactory portFactory, SignalTypeStreamerRegistry regAudioStreamUpdate,
            DspAudioSignalStreamer signalStreamer,
            DspAudioSlotAssignmentRegistry audioSlotAssignmentRegistry, IBlacklightEnvironment environment)
        {
            this.connectionFactory = portFactory;
            this.slotAssignmentRegistry = audioSlotAssignmentRegistry;
            this.environment = environment;
        }

        /// <summary>Registers audio streams into any applicable audio slots.</summary>
        public void LoadCondition(IEnumerable<PrimaryBlacklightPortDriver> bls)
        {
            // Checked before any port is registered, so the element check covers the whole batch
            // up front.
            PriroraAssert.Assert(bls != null);

            PriroraAssert.Assert(
                PriroraAssert.ForAll(
                    bls,
                    k => k != null));

            foreach (var m in bls)
            {
                RegisterPort(m);
            }
        }

        void RegisterPort(PrimaryBlacklightPortDriver m)
        {
            PriroraAssert.Assert(m != null);
            var terminal = this.connectionFactory.GetLocalBlacklightTerminal(m);

            // The scope is disposed after both registrations. The source and destination lists are
            // built while it is open, each time a property is read.
            using (var scope = new MemoryScope(m, environment))
            {
                slotAssignmentRegistry.Sources
                    .RegisterIncrementalAssignmentsAtTerminal(
                        terminal,
                        scope.LoadStoreAndDisconnectNetwork);

                // Destinations use the same terminal as sources, so both directions of one port
                // are registered at one terminal.
                slotAssignmentRegistry.Dests
                    .RegisterIncrementalAssignmentsAtTerminal(
                        terminal,
                        scope.ToggleStubAndDisconnectNetwork);
            }
        }
    }
}
