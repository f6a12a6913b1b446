/*
 * Handles each integrated Dante device after the base builder has done its work. It builds a
 * terminal from the driver and registers it as a dynamic port under the injected Dante protocol.
 * Then it associates that terminal with every signal streamer that FunctionProviderDatabaseEditor
 * yields. A failed association is traced and rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProjectDesignerDatabaseEditor : DeviceComponentBuilder
    {
        private readonly DanteCommunicationsProtocol protocol;
        private readonly FunctionProviderDatabaseEditor signalStreamerProviders;
        private readonly SignalTypeStreamerRegistry streamerRegistry;
        /// <summary>
        /// Each instance creates its own trace source named "DantePortBuilder" at Information
        /// level. Because the part is shared, that means one in practice.
        /// </summary>
        private readonly SeverityTraceSource trace = new("DantePortBuilder", SourceLevels.Information);

        [ImportingConstructor]
        private ProjectDesignerDatabaseEditor(
            DanteCommunicationsProtocol protocol,
            FunctionProviderDatabaseEditor signalStreamerProviders,
            SignalTypeStreamerRegistry streamerRegistry)
        {
            this.protocol = protocol;
            this.signalStreamerProviders = signalStreamerProviders;
            this.streamerRegistry = streamerRegistry;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            BuildDantePort(danteDeviceDriver);
        }

        /// <summary>
        /// Create the Dante port of the given driver, register it with the dynamic ports registry and
        /// associate the signal streamers with it.
        /// </summary>
        /// <param name="driver">Dante driver of the device.</param>
        private void BuildDantePort(DanteDeviceDriver driver)
        {
            // A null driver fails here, before BuildDanteTerminal receives it.
            PriroraAssert.Assert(driver is not null);

            var terminal = DanteConnectionFactory.BuildDanteTerminal(driver);
            // The terminal is registered before any streamer is linked to it. So the streamer loop
            // always works on a terminal that is already in DynamicPortsRegistry.
            CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(terminal,
                protocol);

            // The streamers are enumerated again for each device, so providers are read as they
            // stand when the device is integrated.
            foreach (var signalStreamer in signalStreamerProviders.SearchBookmark)
            {
                try
                {
                    streamerRegistry.AssociateStreamerWithTerminal(terminal, signalStreamer);
                }
                catch (ArgumentException ex)
                {
                    // Only ArgumentException is traced. When it is rethrown the loop stops:
                    // streamers already linked stay linked, the rest are skipped, and the terminal
                    // stays registered. Other exceptions pass through without a trace.
                    trace.TraceEvent(TraceEventType.Error, default, ex.Message);
                    throw;
                }
            }
        }
    }
}
