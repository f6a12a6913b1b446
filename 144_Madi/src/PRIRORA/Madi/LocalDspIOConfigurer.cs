/*
 * Registers DSP audio slot assignments for MADI ports, using one shared instance created by
 * composition. For each primary port, the connector's routable inputs become DSP sources at the
 * port's local input terminal. Its routable outputs become DSP destinations at the local output
 * terminal. Those terminals are supplied by the local host connection factory.
 */
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine.IO;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;

namespace PRIRORA.Madi {
    /// <summary>
    /// Manages IO transport for this session.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public sealed class LocalDspIOConfigurer {
        #region Members

        private readonly LocalHostMadiConnectionFactory _localHost;
        #endregion

        #region Constructors

        [ImportingConstructor]
        private LocalDspIOConfigurer(LocalHostMadiConnectionFactory localHost, SignalTypeStreamerRegistry signalTypeRegistry, DspAudioSignalStreamer dspAudioSignalStreamer) {
            // The local host factory is the only constructor argument kept in a field.
            _localHost = localHost;
        }

        #endregion

        #region Methods

        public void ConfigureDspIOAtPorts(System.Collections.Generic.IEnumerable<PrimaryMadiPortDriver> madiPorts) {
            PriroraAssert.Assert(madiPorts != null);
            // Checks that every element is non-null before any port is registered.
            PriroraAssert.Assert(PriroraAssert.ForAll(madiPorts, p => p != null));
            foreach(PrimaryMadiPortDriver port in madiPorts) {
                SaveStream(port);
            }
        }

        private void SaveStream(PrimaryMadiPortDriver remote) {
            PriroraAssert.Assert(remote != null);
            // Inputs of the remote port map to the local terminal of the Input flow, which is
            // registered as a source.
            DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal<IDspSource>(_localHost.GetLocalMadiTerminal(remote, SignalFlows.Input), remote.MadiConnector.AllRoutableInputs);
            // Outputs are registered as destinations at the local terminal of the Output flow.
            DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal<IDspDest>(_localHost.GetLocalMadiTerminal(remote, SignalFlows.Output), remote.MadiConnector.AllRoutableOutputs);
        }

        #endregion
    }
}
