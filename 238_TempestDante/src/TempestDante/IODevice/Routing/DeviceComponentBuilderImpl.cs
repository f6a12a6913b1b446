/*
 * When a Dante device is integrated, this builds a terminal for its driver, registers that
 * terminal as a dynamic port under the Dante protocol, and then associates each streamer from the
 * registry imports with it. Registration comes before association, so the streamers are tied to a
 * terminal the port registry already holds. An ArgumentException from any association is traced as
 * an error and rethrown, and the streamers after it are then never associated.
 */
using System;
using System.Collections.Generic;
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
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceComponentBuilderImpl : DeviceComponentBuilder
	{
		private readonly DanteCommunicationsProtocol _communicationsProtocol;
		private readonly DanteDeviceSignalStreamerRegistryImports _registryImports;
		private readonly SignalTypeStreamerRegistry _streamer;

		/// <summary>
		/// Traces events at Information level and above under this source name.
		/// </summary>
		private readonly SeverityTraceSource _tracer =
			new SeverityTraceSource("DantePortBuilder",
			                        SourceLevels.Information);

		[ImportingConstructor]
		private DeviceComponentBuilderImpl(
			DanteCommunicationsProtocol communicationsProtocol,
			DanteDeviceSignalStreamerRegistryImports registryImports,
			SignalTypeStreamerRegistry streamer)
		{
			_communicationsProtocol = communicationsProtocol;
			_registryImports = registryImports;
			_streamer = streamer;
		}

		protected override void HandleDeviceIntegrated(
			DanteDeviceDriver danteDeviceDriver)
		{
			// The base handler runs first, before any terminal is built or registered.
			base.HandleDeviceIntegrated(danteDeviceDriver);
			HandleDeviceDriver(danteDeviceDriver);
		}

		private void HandleDeviceDriver(DanteDeviceDriver deviceDriver)
		{
			// Precondition: the integration event must supply a driver.
			PriroraAssert.Assert(deviceDriver != null);
			Terminal terminal =
				DanteConnectionFactory.BuildDanteTerminal(deviceDriver);
			CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(terminal,
			                                                 _communicationsProtocol);
			IEnumerable<IStreamsSignalTypes> streamers =
				_registryImports.SignalStreamers;
			foreach (IStreamsSignalTypes signalStreamer in streamers)
			{
				try
				{
					_streamer.AssociateStreamerWithTerminal(terminal,
					                                        signalStreamer);
				}
				catch (ArgumentException e)
				{
					_tracer.TraceEvent(TraceEventType.Error, 0, e.Message);
					// The bare throw keeps the original stack trace, and the terminal stays
					// registered in the port registry.
					throw;
				}
			}
		}
	}
}
