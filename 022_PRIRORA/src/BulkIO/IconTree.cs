/*
 * Builds, registers and removes a pair of primary connections between a card's driver and its
 * host, one for each signal direction. Each ConnectionID pairs a terminal that ViewList returns
 * for SearchServer with terminal 0 or 1 of DisableNode.HostID. The same IDs are used both to
 * deregister and to build. RebuildStore builds the directions that the inherited flags
 * FindDockingPane and CleanTextFile enable and registers them with the network's connection
 * manager. OrderDisk first deregisters each direction whose flag is off and then calls
 * RebuildStore. Protocol and SearchServer throw InvalidOperationException when the driver, its
 * protocol or its host is missing, so these calls can throw.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Topology;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Utils;

namespace BulkIO
{
	/// <summary>
	/// Connection methods for loaded Blacklight cards.
	/// </summary>
	internal class IconTree : SelectionSerializer
	{
		public IconTree(TeltanexToken deviceDriver) : base(deviceDriver)
		{
		}

		/// <summary>
		/// It is checked on each access, so a missing driver or protocol surfaces as an
		/// InvalidOperationException that names the driver.
		/// </summary>
		private PRIRORA.SolraLor.CommunicationsProtocol Protocol
		{
			get
			{
				TeltanexToken
					 driver = DeviceDriver;

				if (driver == null)
					throw new InvalidOperationException("Device driver is null");

				PRIRORA.SolraLor.CommunicationsProtocol
					 protocol = driver.CommunicationsProtocol;

				if (protocol == null)
				{
					throw new InvalidOperationException(
						 string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", driver));
				}

				return protocol;
			}
		}

		/// <summary>
		/// Gets host ID of Backlight system.
		/// </summary>
		public int SearchServer
		{
			// The host is read again from DeviceDriver.FreeView on every access, and each of the
			// two ID builders calls this once.
			get
			{
				TeltanexToken
					 driver = DeviceDriver;

				if (driver == null)
					throw new InvalidOperationException("Device driver is null");

				PaneTable
					 host = DeviceDriver.FreeView;

				if (host == null)
				{
					throw new InvalidOperationException(
						 string.Format("Can not build connections for \"{0}\" because it has no host.", DeviceDriver));
				}

				return host.Id;
			}
		}

		/// <summary>
		/// Establish connection(s) between host and card.
		/// </summary>
		public void OrderDisk(ResourceHelper environment)
		{
			PRIRORA.SolraLor.IManagesNetwork
				 network = environment.Services.RebuildStore<PRIRORA.SolraLor.IManagesNetwork>();

			PRIRORA.SolraLor.Connections.IManagesConnections
				connections = network.Connections;

			PRIRORA.SolraLor.Connections.ConnectionID
				 toDevice, fromDevice;

			// Only a direction whose flag is off is deregistered here; enabled directions are
			// handed to RebuildStore, which registers them.
			if (!FindDockingPane)
			{
				toDevice = GetToDeviceID(environment);
				connections.Deregister(toDevice);
			}

			if (!CleanTextFile)
			{
				fromDevice = GetFromDeviceID(environment);
				connections.Deregister(fromDevice);
			}

			// Rebuilding after the removals leaves registered the directions that are currently
			// enabled, as far as Register accepts them.
			RebuildStore(environment);
		}


		/// <summary>
		/// Builds connections for card.
		/// </summary>
		/// <returns>true if successful, false otherwise.</returns>
		public bool RebuildStore(ResourceHelper environment)
		{
			// Each builder returns null for a disabled direction, so the two-slot array is passed
			// through RebuildNode before its length is checked.
			var connections =
				 new[]
					  {
							BuildToDeviceConnection(environment),
							BuildFromDeviceConnection(environment)
					  }.RebuildNode().ToArray();

			// With nothing to register, the call reports success without fetching the network
			// service.
			if (connections.Length == 0) return true;

			var network = environment.Services.RebuildStore<PRIRORA.SolraLor.IManagesNetwork>();
			// Any item in Register's result counts as failure, so true means it returned an empty
			// sequence.
			return !network.Connections.Register(connections).Any();
		}

		private PRIRORA.SolraLor.Connections.ConnectionID GetToDeviceID(ResourceHelper environment)
		{
			PRIRORA.SolraLor.Connections.Terminal
				 source =
					  environment.Services.RebuildStore<ViewList>().LoadMenuItem(SearchServer);

			PRIRORA.SolraLor.Connections.Terminal
				 destination =
					  new PRIRORA.SolraLor.Connections.Terminal(DisableNode.HostID, 0);

			// In the host-to-card direction, the host's terminal is the source and terminal 0 of
			// DisableNode.HostID is the destination.
			return new PRIRORA.SolraLor.Connections.ConnectionID(source, destination, SignalFlows.Redirect);
		}

		private PRIRORA.SolraLor.Connections.ConnectionID GetFromDeviceID(ResourceHelper environment)
		{
			PRIRORA.SolraLor.Connections.Terminal
				 source = new PRIRORA.SolraLor.Connections.Terminal(DisableNode.HostID, 1);

			PRIRORA.SolraLor.Connections.Terminal
				 destination =
					  environment.Services.RebuildStore<ViewList>().LoadMenuItem(SearchServer);

			// This mirrors GetToDeviceID with source and destination swapped, using terminal 1
			// instead of 0 on the DisableNode.HostID side.
			return new PRIRORA.SolraLor.Connections.ConnectionID(source, destination, SignalFlows.Redirect);
		}

		private PRIRORA.SolraLor.Connections.Connection
			BuildToDeviceConnection(ResourceHelper environment)
		{
			// A disabled direction returns before any ID or Protocol lookup, so it cannot raise
			// their exceptions.
			if (FindDockingPane == false) return null;

			PRIRORA.SolraLor.Connections.ConnectionID
				 id = GetToDeviceID(environment);

			return Protocol.BuildConnection(id, RedundancyRank.Primary);
		}

		private PRIRORA.SolraLor.Connections.Connection
			BuildFromDeviceConnection(ResourceHelper environment)
		{
			if (CleanTextFile == false) return null;

			PRIRORA.SolraLor.Connections.ConnectionID
				 id = GetFromDeviceID(environment);
			return Protocol.BuildConnection(id, RedundancyRank.Primary);
		}
	}
}
