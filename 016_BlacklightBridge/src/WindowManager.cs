/*
 * When constructed, builds one PartitionTable per port index yielded by
 * AssignerRegularityHelper.AllRegulars for the maximum port count. Every table shares the same
 * configuration manager, streaming node builder and driver lookup. As a shared export, all
 * importers see the same set of tables.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.TempestDante.IODevice.Routing.Construction.Sinks;

namespace Blacklight.Bridge
{
	/// <summary>
	/// Provides a reapplier for each bridge driver port.
	/// </summary>
	[Export]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class WindowManager
	{
		[ImportingConstructor]
		internal WindowManager( BlacklightBridgeConfigurationManager configurationManager ,StreamingNodeBuilder streamingNodeBuilder ,DeviceDriverLookup deviceDriverLookup )
		{
			this.reappliersByPort = new Dictionary< int ,PartitionTable >();

			foreach ( int index in AssignerRegularityHelper.AllRegulars( BlacklightBridgeDriver.MaximumBlacklightBridgeDriverPorts ) )
			{
				// Add throws on a repeated key, so the index sequence must hold no duplicates.
				ReappliersByPort.Add
				(
					index ,
					new PartitionTable
					(
						configurationManager ,
						streamingNodeBuilder ,
						deviceDriverLookup
					)
				);
			}
		}

		private readonly Dictionary< int ,PartitionTable > reappliersByPort;
		/// <summary>
		/// Returns the live dictionary, so callers can change its entries.
		/// </summary>
		public Dictionary< int ,PartitionTable > ReappliersByPort { get { return reappliersByPort; } }
	}
}
