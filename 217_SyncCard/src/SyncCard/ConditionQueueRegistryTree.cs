/*
 * Sets up a dummy sync card with an empty device id. It offers the same four internal frame rates
 * but only the Internal source, which is also the default. Its three parts get the shared Trace
 * and one new ActivatorManagerRegistryTree in place of the card itself.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	/*
	 * Dummy Sync Card.
	 */
	public sealed class ConditionQueueRegistryTree :
		DockingPaneConverterRegistryTree
	{
		public ConditionQueueRegistryTree() : base( string.Empty )
		{
			ProjectOptionsStubLoader registryRoot = new ProjectOptionsStubLoader
			{
				SupportedInternalFrameRates = new List<eFrameRate>
				{
					eFrameRate.e25Hz, eFrameRate.e30Hz, eFrameRate.e24Hz, eFrameRate.e2997DF
				}
			};
			// The chained assignment sets DefaultSourceName first, then copies that same value
			// into SupportedSourceNames.
			registryRoot.SupportedSourceNames  = registryRoot.DefaultSourceName = TimecodeSourceNames.Internal;
			ActivatorManagerRegistryTree activatorManagerTree = new ActivatorManagerRegistryTree();
			ReplaceAndTestStream =
				new ToolboxSetRegistryTree( Trace, activatorManagerTree );
			CopyNetworkAndTestStream = new ClientOptionsRegistryTree( Trace, activatorManagerTree );
			RegisterSymbolAndTestStream =
				new PaneTreeStubLoader( Trace, registryRoot, activatorManagerTree );

			// No device id is logged, since it is always empty here.
			Trace.TraceEvent
					( System.Diagnostics.TraceEventType.Verbose, 0
					, "Created dummy sync card (Timecode port {0}, MIDI port {1})"
					, RegisterSymbolAndTestStream.TimecodePortUid, CopyNetworkAndTestStream.JoinAspect );
		}
	}
}
