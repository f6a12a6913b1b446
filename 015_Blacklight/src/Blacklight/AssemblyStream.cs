/*
 * Registers incremental source and destination slot assignments at the local terminal of each
 * Blacklight port. BuildAssistant checks the port list and hands each port to RegisterAssignments.
 * RegisterAssignments looks up the port's terminal through the injected connection factory and
 * registers two callbacks of a per-port SymbolEventArgs there. MEF creates one shared instance,
 * and LineTree calls it whenever the sample rate changes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class AssemblyStream
    {
        private readonly LocalHostBlacklightConnectionFactory connectionFactory;
        private readonly IBlacklightEnvironment environment;

        [ImportingConstructor]
        private AssemblyStream(LocalHostBlacklightConnectionFactory connectionFactory, IBlacklightEnvironment environment)
        {
            this.connectionFactory = connectionFactory;
            this.environment = environment;
        }

        /// <summary>
        /// Both assertions run before any port is touched, so a null list or a null element stops
        /// the call before any registration starts.
        /// </summary>
        public void BuildAssistant(IEnumerable<PrimaryBlacklightPortDriver> ports)
        {
            PriroraAssert.Assert(ports != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(ports, port => port != null));

            foreach (var port in ports)
            {
                this.RegisterAssignments(port);
            }
        }

        private void RegisterAssignments(PrimaryBlacklightPortDriver port)
        {
            PriroraAssert.Assert(port != null);

            var terminal = this.connectionFactory.GetLocalBlacklightTerminal(port);

            // Sources are registered with AttachToolboxAndFindStore and destinations with
            // FormatTreeNodeAndFindStore. The object is disposed once both registrations have
            // returned.
            using (var assignments = new SymbolEventArgs(port, environment))
            {
                PRIRORA.RoutingEngine.IO.TerminalSlotAssignmentRegistryExtensions.RegisterIncrementalAssignmentsAtTerminal(PRIRORA.DspIO.DspAudioSlotAssignmentRegistry.Sources, terminal, assignments.AttachToolboxAndFindStore, 0U);
                PRIRORA.RoutingEngine.IO.TerminalSlotAssignmentRegistryExtensions.RegisterIncrementalAssignmentsAtTerminal(PRIRORA.DspIO.DspAudioSlotAssignmentRegistry.Dests, terminal, assignments.FormatTreeNodeAndFindStore, 0U);
            }
        }
    }
}
