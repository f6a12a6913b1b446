#region Std Usings

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

#endregion

#region Proj Usings

using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.Severity;
using Terminal = PRIRORA.SolraLor.Connections.Terminal;

#endregion

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// A class that builds the Dante terminal of a device and registers it as a dynamic port.
	/// </summary>
	[Export(typeof (DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DantePortBuilder : DeviceComponentBuilder
	{
		#region Accessors

		private readonly DanteCommunicationsProtocol protocol;
		private readonly DanteSignalStreamerImporter streamerImporter;
		private readonly SignalTypeStreamerRegistry streamerRegistry;
		private readonly SeverityTraceSource trace =
			new SeverityTraceSource( "DantePortBuilder", SourceLevels.Information );

		#endregion

		#region CTOR

		[ImportingConstructor]
		private DantePortBuilder( DanteCommunicationsProtocol danteProtocol, DanteSignalStreamerImporter importer,
		                                SignalTypeStreamerRegistry registry
			)
		{
			protocol = danteProtocol;
			streamerImporter = importer;
			streamerRegistry = registry;
		}

		#endregion

		#region Overrides of DeviceComponentBuilder

		/// <summary>
		/// Prepare this Dante Device for integration into the monitoring network.
		/// </summary>
		/// <param name="danteDeviceDriver"></param>
		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			// Base handling runs first, then the terminal is built for the integrated device.
			BuildDanteTerminal(danteDeviceDriver);
		}

		/// <summary>
		/// Build and register the terminal of this Dante Device and associate the signal streamers with it.
		/// </summary>
		/// <param name="danteDeviceDriver"></param>
		private void BuildDanteTerminal (DanteDeviceDriver danteDeviceDriver)
		{
			#region Check Asserts
			// A null driver trips the assert before the factory is called.
			PRIRORA.UtilsLib.PriroraAssert.Assert( danteDeviceDriver != null );
			#endregion

			//Build a down terminal
			var terminal = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);

			//Register this terminal with the connection manager's dynamic ports
			CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register( terminal, protocol);

			#region streamers

			//Associate every signal streamer with this terminal
			foreach ( var streamer in streamerImporter.SignalStreamers )
			{
				try
				{
					// An ArgumentException is logged and rethrown, which stops association of the
					// remaining streamers; the terminal stays registered.
					streamerRegistry.AssociateStreamerWithTerminal( terminal, streamer );
				}
				catch(ArgumentException exception)
				{
					trace.TraceEvent(TraceEventType.Error, 0
						, exception.Message ?? string.Empty);
					throw;
				}
			}

			#endregion
		}
		#endregion
	}
}
