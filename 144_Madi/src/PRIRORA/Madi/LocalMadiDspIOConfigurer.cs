/*
 * Registers DSP audio slot assignments for MADI ports at the local terminals that
 * LocalHostMadiConnectionFactory resolves. For every given port, the connector's routable inputs
 * are registered as sources at the port's Tx terminal. The routable outputs are registered as
 * destinations at the Rx terminal.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Connections;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.Madi
{
    /// <summary>
    /// Registers the DSP audio slot assignments at the local MADI terminals.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class LocalMadiDspIOConfigurer
    {
        /// <summary>
        /// Provides the terminals. Each terminal number is 100 plus the connector's Tx or Rx index.
        /// </summary>
        private readonly LocalHostMadiConnectionFactory theLocalMadiConnectionFactory;


        /// <summary>
        /// Composition injects the shared factory, so the private constructor is only reachable
        /// through composition.
        /// </summary>
        [ImportingConstructor]
        private LocalMadiDspIOConfigurer(LocalHostMadiConnectionFactory theLocalMadiConnectionFactory)
        {
            this.theLocalMadiConnectionFactory = theLocalMadiConnectionFactory;
        }

        public void ConfigureDspIOAtPorts(IEnumerable<PrimaryMadiPortDriver> madiPorts)
        {
            PriroraAssert.Assert(madiPorts != null);
            // Every element is checked before any registration, so a null port never leaves a
            // partial set of registrations.
            PriroraAssert.Assert(PriroraAssert.ForAll(madiPorts, madiPort => madiPort != null));

            foreach (var madiDriver in madiPorts)
            {
                AddCommand(madiDriver);
            }
        }

        private void AddCommand(PrimaryMadiPortDriver madiDriver)
        {
            PriroraAssert.Assert(madiDriver != null);
            // Inputs of the connector feed the DSP, so they are registered as sources at the
            // transmit-side terminal.
            DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(
               theLocalMadiConnectionFactory.GetLocalMadiTerminal(madiDriver, SignalFlows.Tx),
               madiDriver.MadiConnector.AllRoutableInputs);

            // Outputs are registered as destinations at the receive-side terminal of the same
            // port.
            DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(
                theLocalMadiConnectionFactory.GetLocalMadiTerminal(madiDriver, SignalFlows.Rx),
                madiDriver.MadiConnector.AllRoutableOutputs);
        }
    }
}
