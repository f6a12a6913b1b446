using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Component concerned with announcing locally-generated blacklight terminal ports to the network host.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ComponentDesigner
    {
        private readonly LocalHostBlacklightConnectionFactory connectionFactory;
        private readonly IBlacklightEnvironment environment;

        [ImportingConstructor]
        private ComponentDesigner(LocalHostBlacklightConnectionFactory connectionFactory, IBlacklightEnvironment environment)
        {
            this.connectionFactory = connectionFactory;
            this.environment = environment;
        }
        public void DeleteStore(IEnumerable<PrimaryBlacklightPortDriver> blacklightPortDrivers)
        {
            PriroraAssert.Assert(blacklightPortDrivers != null);
            // Null entries are rejected before any registration, so a bad element cannot leave a
            // partial registration behind.
            PriroraAssert.Assert(PriroraAssert.ForAll(blacklightPortDrivers, p => p != null));

            foreach (PrimaryBlacklightPortDriver blacklightPortDriver in blacklightPortDrivers)
            {
                this.RegisterPortAssignments(blacklightPortDriver);
            }
        }

        /// <summary>
        /// Register the audio DSP sources and destinations of this port at its local terminal
        /// on the network host.
        /// </summary>
        /// <param name="port">Port for which to build DSP slots.</param>
        private void RegisterPortAssignments(PrimaryBlacklightPortDriver port)
        {
            PriroraAssert.Assert(port != null);

            // Obtain the local terminal that serves as container for audio inputs and outputs
            Terminal terminal = this.connectionFactory.GetLocalBlacklightTerminal(port);

            // Sources are registered before destinations, both on the same terminal and inside one
            // context, which is disposed afterwards.
            using (var context = new FunctionContext(port, this.environment))
            {
                //
                // Register audio sources on blacklight device.
                //
                DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(
                    terminal,
                    context.InsertTemplateAndPublishAssistant);

                //
                // Register audio destinations on blacklight device.
                //
                DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(
                    terminal,
                    context.SelectClientAndPublishAssistant);
            }
        }
    }
}
