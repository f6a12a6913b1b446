/*
 * When a Dante device is integrated, builds a terminal for its driver, registers it as a dynamic
 * port under the Dante protocol, and then ties every streamer from SignalStreamerProviderImporter
 * to that terminal. It is exported as a shared DeviceComponentBuilder, so one instance serves
 * every device.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DantePortBuilder : DeviceComponentBuilder
	{
		private readonly TraceSource _traceSource = new SeverityTraceSource("DantePortBuilder", SourceLevels.Information);
		private readonly SignalStreamerProviderImporter _registry;
		private readonly SignalTypeStreamerRegistry _streamerRegistry;

		[ImportingConstructor]
		private DantePortBuilder(SignalStreamerProviderImporter registry, SignalTypeStreamerRegistry streamerRegistry)
		{
			_registry = registry;
			_streamerRegistry = streamerRegistry;
		}

		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			// Runs after the base handling. The terminal is registered as a port before any
			// streamer is associated with it.
			RegisterDanteTerminal(danteDeviceDriver);
		}

		private void RegisterDanteTerminal(DanteDeviceDriver driver)
		{
			PriroraAssert.Assert(driver != null);

			var danteIo = DanteConnectionFactory.BuildDanteTerminal(driver);

			CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(danteIo, DanteCommunicationsProtocol.Instance);

			foreach (var streamer in _registry.SignalStreamers)
			{
				try
				{
					_streamerRegistry.AssociateStreamerWithTerminal(danteIo, streamer);
				}
				catch (ArgumentException argumentException)
				{
					_traceSource.TraceEvent(TraceEventType.Error, 0, argumentException.Message ?? "");
					// The error is logged and then rethrown, so streamers after the failing one
					// are not associated.
					throw;
				}
			}
		}
	}
}
