/*
 * Builds, registers and deregisters the NetManager connections between a MADI device driver and
 * the local host's TDM terminals. The protocol comes from the driver. The local terminal comes
 * from the ILooksUpLocalHostTdmTerminals service, indexed by the driver's host Id, while the
 * device side uses DeviceAddress.HostID with terminal 0 or 1. HostCanTransmitToDevice and
 * HostCanReceiveFromDevice decide which of the two connections are built.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
	class MadiPortConnectionCollection : DeviceDriverPropertyManager
	{
		public MadiPortConnectionCollection(DeviceDriverBase deviceDriver)
			: base(deviceDriver)
		{
		}

		/// <summary>
		/// Throws InvalidOperationException instead of returning null when there is no driver or
		/// its protocol is not a TdmCommunicationsProtocol. Every connection builder below
		/// therefore fails fast on a misconfigured driver.
		/// </summary>
		private TdmCommunicationsProtocol Protocol
		{
			get
			{
				var deviceDriver = DeviceDriver;

				if (deviceDriver == null)
				{
					throw new InvalidOperationException("Device driver is null");
				}

				var protocol = deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol;

				if (protocol == null)
				{
					throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", deviceDriver));
				}

				return protocol;
			}
		}

		/// <summary>
		/// The host Id doubles as the index for the local terminal lookup. It throws when the
		/// driver or its host is missing.
		/// </summary>
		public int HostId
		{
			get
			{
				if (DeviceDriver == null)
				{
					throw new InvalidOperationException("Device driver is null");
				}

				var deviceHost = DeviceDriver.Host;

				if (deviceHost == null)
				{
					throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", DeviceDriver));
				}

				return deviceHost.Id;
			}
		}

		public void DeregisterDeviceConnections(IEnvironment environment)
		{
			// remove the connection registrations if necessary
			var netManager = environment.Services.Get<NetManager>();
			var connectionsManager = netManager.Connections;

			// A direction's connection is deregistered when that direction's host flag is false.
			// RegisterDeviceConnections then registers whichever directions the flags allow.
			if (!HostCanTransmitToDevice)
			{
				var connectionId = GetDeviceConnectionToLocalTerminal(environment);
				connectionsManager.Deregister(connectionId);
			}

			if (!HostCanReceiveFromDevice)
			{
				var connectionId = GetLocalConnectionToDeviceTerminal(environment);
				connectionsManager.Deregister(connectionId);
			}

			RegisterDeviceConnections(environment);
		}

		public bool RegisterDeviceConnections(IEnvironment environment)
		{
			// A direction whose flag is false gives null and is dropped, so the array holds zero,
			// one or two connections.
			var connections = new[]
				{
					GetDeviceToLocalConnection(environment),
					GetLocalToDeviceConnection(environment)
				}
				.WhereNotNull()
				.ToArray();

			if (connections.Length == 0)
			{
				return true;
			}

			// Returns true only when Register yields no items. With no connections at all, it
			// returns true without calling the manager.
			return environment.Services.Get<NetManager>().Connections.Register(connections).Any() == false;
		}

		private ConnectionID GetDeviceConnectionToLocalTerminal(IEnvironment environment)
		{
			var localTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(Protocol, HostId);
			var deviceTerminal = new Terminal(DeviceAddress.HostID, 0);
			return new ConnectionID(localTerminal, deviceTerminal, SignalFlows.Transmit);
		}

		private ConnectionID GetLocalConnectionToDeviceTerminal(IEnvironment environment)
		{
			var localTerminal = new Terminal(DeviceAddress.HostID, 1);
			var deviceTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(Protocol, HostId);
			// Both IDs use SignalFlows.Transmit. They differ only in the order of the two
			// terminals and in the device terminal number, 0 or 1.
			return new ConnectionID(localTerminal, deviceTerminal, SignalFlows.Transmit);
		}

		private Connection GetDeviceToLocalConnection(IEnvironment environment)
		{
			if (!HostCanTransmitToDevice)
			{
				return null;
			}

			// Get the connection ID
			var connectionId = GetDeviceConnectionToLocalTerminal(environment);
			return Protocol.BuildConnection(connectionId, RedundancyRank.Primary);
		}

		private Connection GetLocalToDeviceConnection(IEnvironment environment)
		{
			if (!HostCanReceiveFromDevice)
			{
				return null;
			}

			//  Get the connection ID
			var connectionId = GetLocalConnectionToDeviceTerminal(environment);
			return Protocol.BuildConnection(connectionId, RedundancyRank.Primary);
		}
	}
}
