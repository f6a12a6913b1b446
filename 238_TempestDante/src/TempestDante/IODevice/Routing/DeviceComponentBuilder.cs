/*
 * On device integration, and after the base handling, this builder builds a Dante terminal from
 * the driver and registers it as a dynamic port under the Dante communications protocol. It then
 * associates every streamer from the provider container with that terminal. The streamers come
 * from DanteDeviceSignalStreamerProviders, which projects each imported provider's SignalStreamer.
 * An ArgumentException from the registry is logged at error level and rethrown, which stops the
 * remaining associations for that device.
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
using CreationPolicy = System.ComponentModel.Composition.CreationPolicy;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// This extends the base-class DeviceComponentBuilder to supplement the base functionality by
	/// associating the signal streamers of every IProvidesDanteDeviceSignalStreamer with the underlying endpoint.
	/// </summary>
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteTerminalStreamerBuilder : DeviceComponentBuilder
	{
		[ImportingConstructor]
#pragma warning disable IDE1006
		DanteTerminalStreamerBuilder(DanteDeviceSignalStreamerProviders signalStreamerProviders, SignalTypeStreamerRegistry streamerRegistry)
#pragma warning restore IDE1006
		{
			this.signalStreamerProviders = signalStreamerProviders;
			this.streamerRegistry = streamerRegistry;
		}


		#region Implementation

        protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);

            AssociateStreamersWithTerminal(danteDeviceDriver);
        }

        private void AssociateStreamersWithTerminal(DanteDeviceDriver danteDeviceDriver)
		{
			PriroraAssert.Assert(danteDeviceDriver != null);

            // Each integration builds a new terminal, and it is registered as a port before any
            // streamer is associated with it.
            var terminal = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);
            CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(terminal, DanteCommunicationsProtocol.Instance);

			// SignalStreamers is a Select over the imported providers, so it is evaluated afresh
			// on each integration.
			foreach (var signalStreamer in signalStreamerProviders.SignalStreamers) {
				try
				{
					streamerRegistry.AssociateStreamerWithTerminal(terminal, signalStreamer);
				}
				catch (ArgumentException ex)
				{
					// The null-coalescing keeps a null message from reaching the trace call.
					log.TraceEvent(TraceEventType.Error, 0,
																ex.Message ?? "");
					// The rethrow keeps the original stack trace. The terminal stays registered as
					// a port, and the streamers after the failing one are not associated.
					throw;
				}
			}
		}
		#endregion


		#region Instance Data

		private readonly DanteDeviceSignalStreamerProviders signalStreamerProviders;
		private readonly PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry streamerRegistry;

		/// <summary>
		/// The trace source name differs from the class name; events at Information level and above
		/// are traced.
		/// </summary>
		private readonly SeverityTraceSource log = new SeverityTraceSource(
											"DantePortBuilder", SourceLevels.Information);

		#endregion
	}
}
