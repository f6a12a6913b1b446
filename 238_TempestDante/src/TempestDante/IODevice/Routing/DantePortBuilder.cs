/*
 * Turns each integrated Dante device into a routable port. It builds a terminal for the device and
 * registers that terminal as a dynamic port under the Dante protocol. It then associates every
 * signal streamer the importer collects with that terminal. The port is registered before any
 * streamer is associated. The first association that throws an ArgumentException is logged and
 * rethrown, so the streamers after it in the sequence are not associated with that terminal.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class DantePortBuilder : DeviceComponentBuilder
    {
        private readonly DanteSignalStreamersImporter _danteStreamersImporter;
        private readonly SignalTypeStreamerRegistry _signalTypeStreamerRegistry;

        /// <summary>
        /// This is a trace source for this class alone, at Information level, separate from the
        /// shared namespace trace source.
        /// </summary>
        private readonly SeverityTraceSource _traceSource =
            new SeverityTraceSource("DantePortBuilder", SourceLevels.Information);

        [ImportingConstructor]
        private DantePortBuilder(DanteSignalStreamersImporter danteStreamersImporter,
            SignalTypeStreamerRegistry signalTypeStreamerRegistry)
        {
            _danteStreamersImporter = danteStreamersImporter;
            _signalTypeStreamerRegistry = signalTypeStreamerRegistry;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            BuildDantePort(danteDeviceDriver);
        }

        private void BuildDantePort(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null);
            Terminal danteTerminal = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);
            CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(danteTerminal, DanteCommunicationsProtocol.Instance);
            foreach (IStreamsSignalTypes signalStreamer in _danteStreamersImporter.SignalStreamers)
            {
                try
                {
                    _signalTypeStreamerRegistry.AssociateStreamerWithTerminal(danteTerminal, signalStreamer);
                }
                catch (ArgumentException exception)
                {
                    // A null message is logged as an empty string. The bare throw then rethrows
                    // the same exception with its original stack trace, so the caller sees the
                    // real failure.
                    _traceSource.TraceEvent(TraceEventType.Error, 0, exception.Message ?? "");
                    throw;
                }
            }
        }
    }
}
