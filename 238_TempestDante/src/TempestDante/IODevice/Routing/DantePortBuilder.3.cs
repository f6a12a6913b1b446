/*
 * On device integration, builds a Dante terminal for the device and registers it as a dynamic port
 * under the Dante communications protocol. It then associates each signal streamer from the shared
 * DanteDeviceSignalStreamerImporter with that terminal. An ArgumentException from the registry is
 * logged at Error level and rethrown, which stops the remaining associations for that device.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DantePortBuilder : DeviceComponentBuilder
    {
        private readonly DanteDeviceSignalStreamerImporter signalStreamerImporter;
        private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;

        /// <summary>
        /// Trace source for this builder, set to pass Information events and anything more severe.
        /// </summary>
        private readonly TraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource(
            "DantePortBuilder", SourceLevels.Information);

        [ImportingConstructor]
        private DantePortBuilder(DanteDeviceSignalStreamerImporter signalStreamerImporter,
                                 SignalTypeStreamerRegistry registry)
        {
            this.signalStreamerImporter = signalStreamerImporter;
            signalTypeStreamerRegistry = registry;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            RegisterDanteTerminal(danteDeviceDriver);
        }

        private void RegisterDanteTerminal(DanteDeviceDriver dante)
        {
            PriroraAssert.Assert(dante != null);

            var danteTerminal = DanteConnectionFactory.BuildDanteTerminal(dante);
            

            // The terminal is registered before the streamer loop, so it is already a known
            // dynamic port when streamers are attached to it.
            PRIRORA.SolraLor.CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(danteTerminal, 
                                                                                   DanteCommunicationsProtocol.Instance
                );

            foreach (var streamer in signalStreamerImporter.SignalStreamers)
            {
                try
                {
                    signalTypeStreamerRegistry.AssociateStreamerWithTerminal(danteTerminal, streamer);
                }
                catch (System.ArgumentException ae)
                {
                    // A null message is replaced with an empty string before tracing, and the bare
                    // throw keeps the original stack trace for the caller.
                    traceSource.TraceEvent(TraceEventType.Error, 0, ae.Message ?? "");
                    throw;
                }
            }
        }
    }
}
