/*
 * Shared MEF part that registers DSP audio slot assignments for primary Blacklight ports. For each
 * port it gets the local Blacklight terminal from the connection factory and wraps the port in a
 * DiskScope. It then registers the port's routable sources and destinations at that terminal in
 * the DSP audio slot assignment registry.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Connections;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.IO;

namespace Blacklight
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ServerList
    {
        private readonly LocalHostBlacklightConnectionFactory connectionFactory;
        private readonly IBlacklightEnvironment environment;
        [ImportingConstructor]
        private ServerList(LocalHostBlacklightConnectionFactory connectionFactory, IBlacklightEnvironment environment)
        {
            this.connectionFactory = connectionFactory;
            this.environment = environment;
        }

        public void ShowNetwork(IEnumerable<PrimaryBlacklightPortDriver> ports)
        {
            PriroraAssert.Assert(ports != null);
            // This check enumerates ports, and the loop below enumerates them again.
            PriroraAssert.Assert(PriroraAssert.ForAll(ports, port => port != null));

            foreach (PrimaryBlacklightPortDriver port in ports)
            {
                RegisterAssignments(port);
            }
        }
        
        private void RegisterAssignments(PrimaryBlacklightPortDriver port)
        {
            PriroraAssert.Assert(port != null);

            Terminal terminal = this.connectionFactory.GetLocalBlacklightTerminal(port);
            using (DiskScope channels = new DiskScope(port, environment))
            {
                // Sources are registered before destinations, both with 0u as the final argument.
                // The DiskScope properties are evaluated here, so the channel lists reflect the
                // environment's sample rate at call time, and the scope is disposed after both
                // calls.
                DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, channels.GenerateDockingPaneAndReplacePage, 0u);
                DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, channels.IncreaseDeviceAndReplacePage, 0u);
            }
        }
    }
}
