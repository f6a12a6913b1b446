/*
 * On each Dante device integration, this builder creates a terminal for the device and registers
 * it as a dynamic port with the Dante protocol. It then associates every streamer the importer
 * yields at that moment with the terminal. An ArgumentException from the registry is logged at
 * Error level and rethrown. That stops the loop, leaving the terminal registered and any earlier
 * streamers already associated.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.CoreComponentsImporter;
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
	internal sealed class DantePortBuilder : DeviceComponentBuilder
	{
		private readonly SignalStreamerProviderImporter signalStreamerImporter;
		private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;
		private readonly SeverityTraceSource trace = new SeverityTraceSource("DantePortBuilder", SourceLevels.Information);

		[ImportingConstructor]
		private DantePortBuilder(SignalStreamerProviderImporter signalStreamerImporter, SignalTypeStreamerRegistry signalTypeStreamerRegistry)
		{
			this.signalStreamerImporter = signalStreamerImporter;
			this.signalTypeStreamerRegistry = signalTypeStreamerRegistry;
		}
		
		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			BuildDantePort(danteDeviceDriver);
		}

		private void BuildDantePort(DanteDeviceDriver danteDeviceDriver)
		{
			PriroraAssert.Assert(danteDeviceDriver != null);
			Terminal terminal = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);
			ConnectionsManager.DynamicPortsRegistry.Register(terminal, DanteCommunicationsProtocol.Instance);

			// The importer's projection is lazy, so this loop sees whichever providers the
			// importer holds at integration time.
			foreach (IStreamsSignalTypes streamer in signalStreamerImporter.SignalStreamers)
			{
				try
				{
					signalTypeStreamerRegistry.AssociateStreamerWithTerminal(terminal, streamer);
				}
				catch (ArgumentException ex)
				{
					trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
					// A bare throw keeps the original stack trace, so callers still see the
					// registry's own failure after it has been logged.
					throw;
				}
			}
		}
	}
}
