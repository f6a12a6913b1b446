/*
 * Manages the two TDM network connections between the local host and a device driver's device. The
 * transmit connection runs from the host's local terminal to device terminal 0. The receive
 * connection runs from device terminal 1 to the host's local terminal. The driver's TDM protocol
 * builds both connections, and NetManager registers them. RefreshConnections deregisters any
 * direction that is no longer permitted, then registers the permitted ones again. The terminal
 * lookups need the driver to have a TDM protocol and a host, or the properties throw.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Connections;
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
	class TdmDeviceConnections : DeviceDriverPropertyManager
	{
		public TdmDeviceConnections(DeviceDriverBase deviceDriver)
			: base(deviceDriver)
		{
		}

		/// <summary>
		/// This throws instead of returning null, so building any connection fails fast when the
		/// driver lacks a TDM protocol.
		/// </summary>
		private TdmCommunicationsProtocol TdmProtocol
		{
			get
			{
                var driver = DeviceDriver;
				if (driver == null)
				{
					throw new InvalidOperationException("Device driver is null");
				}
				var protocol = driver.CommunicationsProtocol as TdmCommunicationsProtocol;
                if (protocol == null)
				{
					throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", driver));
				}
				return protocol;
			}
		}

		public int HostId
		{
			get
			{
                // Both a driver and its host are required. Either missing throws
                // InvalidOperationException.
                if (DeviceDriver == null)
				{
					throw new InvalidOperationException("Device driver is null");
				}
                var host = DeviceDriver.Host;
				if (host == null)
				{
					throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", DeviceDriver));
				}
				return host.Id;
			}
		}

        public void RefreshConnections(IEnvironment environment)
        {
            var connections = environment.Services.Get<NetManager>().Connections;
            // Only directions that are now disallowed are deregistered. Their ids are rebuilt from
            // the current protocol and host.
            if (!HostCanTransmitToDevice)
            {
                var transmitId = GetTransmitConnectionId(environment);
                connections.Deregister(transmitId);
            }
            if (!HostCanReceiveFromDevice)
            {
                var receiveId = GetReceiveConnectionId(environment);
                connections.Deregister(receiveId);
            }
            RegisterConnections(environment);
        }

        public bool RegisterConnections(IEnvironment environment)
		{
			// Disallowed directions yield null and are dropped. If both are disallowed, the array
			// is empty and the method returns true without contacting NetManager.
			var connections = new[] { BuildTransmitConnection(environment), BuildReceiveConnection(environment) }.WhereNotNull().ToArray();
			if (connections.Length == 0)
			{
				return true;
			}
			// Success means Register returned no items at all.
			return !environment.Services.Get<NetManager>().Connections.Register(connections).Any();
		}

        private ConnectionID GetTransmitConnectionId(IEnvironment environment)
		{
			var source = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(TdmProtocol, HostId);
			// Device terminal 0 is the target of host-to-device traffic.
			var destination = new Terminal(DeviceAddress.HostID, (short)0);
			return new ConnectionID(source, destination, SignalFlows.Transmit);
		}

        private ConnectionID GetReceiveConnectionId(IEnvironment environment)
		{
			var source = new Terminal(DeviceAddress.HostID, (short)1);
			var destination = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(TdmProtocol, HostId);
			// Both ids use SignalFlows.Transmit. The receive direction is expressed by making the
			// device's terminal 1 the source instead.
			return new ConnectionID(source, destination, SignalFlows.Transmit);
		}

        private Connection BuildTransmitConnection(IEnvironment environment)
        {
            if (!HostCanTransmitToDevice)
			{
				return null;
			}
			var connectionId = GetTransmitConnectionId(environment);
			// The connection is built at the main redundancy rank, and the receive side is built
			// the same way.
			return TdmProtocol.BuildConnection(connectionId, RedundancyRank.Main);
		}

        private Connection BuildReceiveConnection(IEnvironment environment)
		{
            if (!HostCanReceiveFromDevice)
			{
				return null;
			}
			var connectionId = GetReceiveConnectionId(environment);
			return TdmProtocol.BuildConnection(connectionId, RedundancyRank.Main);
		}
	}
}
