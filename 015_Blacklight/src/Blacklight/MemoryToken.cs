/*
 * Registers DSP source and destination slot assignments for Blacklight port drivers at their local
 * terminals. RebuildServer walks the given drivers in order. For each one it gets the local
 * terminal from the connection factory and a WindowManager over that driver and the environment,
 * then registers the manager's input and output channel lists incrementally at that terminal. One
 * shared instance is created by composition.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class MemoryToken
    {
        private readonly LocalHostBlacklightConnectionFactory connectionFactory;

        private readonly IBlacklightEnvironment environment;

        [ImportingConstructor]
        private MemoryToken(LocalHostBlacklightConnectionFactory connectionFactory, IBlacklightEnvironment environment)
        {
            this.connectionFactory = connectionFactory;
            this.environment = environment;
        }

        public void RebuildServer(IEnumerable<PrimaryBlacklightPortDriver> portDrivers)
        {
            PriroraAssert.Assert(portDrivers != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(portDrivers, driver => driver != null));

            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in portDrivers)
            {
                this.RegisterAssignments(primaryBlacklightPortDriver);
            }
        }

        private void RegisterAssignments(PrimaryBlacklightPortDriver portDriver)
        {
            PriroraAssert.Assert(portDriver != null);

            var terminal = this.connectionFactory.GetLocalBlacklightTerminal(portDriver);
            // The WindowManager is disposed once both registrations return. Its properties build
            // their channel arrays when they are read as arguments.
            using (var channels = new WindowManager(portDriver, this.environment))
            {
                DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, channels.ChangeMenuItemAndPublishLine, 0u);
                DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, channels.BuildMethodAndPublishLine, 0u);
            }
        }
    }
}
