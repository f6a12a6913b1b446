/*
 * Sets up a physical sync card for a device id. A ProjectOptionsStubLoader lists four internal
 * frame rates and allows RunningClock or ExternalLtc as sources. Three parts are then built, each
 * with the shared Trace and this card, and only the timecode part also takes that configuration.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	/*
	 * Physical Sync Card.
	 */
	public sealed class CommandTypeRegistryTree :
		DockingPaneConverterRegistryTree
	{
		public CommandTypeRegistryTree( string deviceId ) : base( deviceId )
		{
			ProjectOptionsStubLoader registryRoot = new ProjectOptionsStubLoader
			{
				SupportedInternalFrameRates = new List<eFrameRate>
				{
					eFrameRate.e25Hz, eFrameRate.e30Hz, eFrameRate.e24Hz, eFrameRate.e2997DF
				}
			};
			registryRoot.SupportedSourceNames = TimecodeSourceNames.RunningClock
			                                    | TimecodeSourceNames.ExternalLtc;
			ReplaceAndTestStream =
				new ToolboxSetRegistryTree( Trace, this );
			CopyNetworkAndTestStream = new ClientOptionsRegistryTree( Trace, this );
			RegisterSymbolAndTestStream = new PaneTreeStubLoader( Trace, registryRoot, this );

			// This is logged only after all three parts exist, because it reads the timecode and
			// MIDI port values from them.
			Trace.TraceEvent
					( System.Diagnostics.TraceEventType.Verbose, 0
					, "Created physical sync card {0} (Timecode port {1}, MIDI port {2})"
					, this.FreeOptionsAndTestStream, RegisterSymbolAndTestStream.TimecodePortUid
					, CopyNetworkAndTestStream.JoinAspect );
		}
	}
}
