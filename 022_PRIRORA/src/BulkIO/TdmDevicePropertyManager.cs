/*
 * Derives TDM connection IDs for one device driver from its communications protocol, its host's Id
 * and the device address, then registers or deregisters them through the NetManager found in the
 * environment services. The transmit path runs from the host's local Tx terminal to device
 * terminal 0, and the receive path runs from device terminal 1 to the host's Rx terminal.
 * RefreshConnections first deregisters the directions the host may not use and then calls
 * RegisterConnections for the directions still allowed. Both directions read TdmProtocol and
 * HostId, so they throw when the driver, its host or its TDM protocol is missing.
 */
using System;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace BulkIO
{
    internal class TdmDevicePropertyManager : DeviceDriverPropertyManager
    {
        #region Constructors

        public TdmDevicePropertyManager(DeviceDriverBase deviceDriver)
            : base(deviceDriver)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// A protocol of any other type is treated the same as no protocol, so every connection ID
        /// is built from a real TDM protocol.
        /// </summary>
        private TdmCommunicationsProtocol TdmProtocol
        {
            get
            {
                var deviceDriver = DeviceDriver;
                if(deviceDriver == null)
                {
                    throw new InvalidOperationException("Device driver is null");
                }
                var protocol = deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol;
                if(protocol == null)
                {
                    throw new InvalidOperationException(
                        $"Can not build connections for \"{deviceDriver}\" because communications protocol is not set.");
                }
                return protocol;
            }
        }

        /// <summary>
        /// This throws rather than returning a default Id, so a driver without a host never
        /// produces connection IDs.
        /// </summary>
        public int HostId
        {
            get
            {
                if(DeviceDriver == null)
                {
                    throw new InvalidOperationException("Device driver is null");
                }
                var host = DeviceDriver.Host;
                if(host == null)
                {
                    throw new InvalidOperationException(
                        $"Can not build connections for \"{DeviceDriver}\" because it has no host.");
                }
                return host.Id;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The IDs to deregister are rebuilt from the current protocol and host, so they match only
        /// connections registered under the same values; deregistering still looks up terminals and
        /// can throw like registration.
        /// </summary>
        public void RefreshConnections(IEnvironment environment)
        {
            var connections = environment.Services.Get<NetManager>().Connections;
            if(HostCanTransmitToDevice == false)
            {
                var transmitId = GetTransmitConnectionId(environment);
                connections.Deregister(new[] {transmitId});
            }
            if(HostCanReceiveFromDevice == false)
            {
                var receiveId = GetReceiveConnectionId(environment);
                connections.Deregister(new[] {receiveId});
            }
            RegisterConnections(environment);
        }

        public bool RegisterConnections(IEnvironment environment)
        {
            // A disabled direction yields null and is filtered out, so the array holds zero, one
            // or two connections.
            var connections = new Connection[] {BuildTransmitConnection(environment), BuildReceiveConnection(environment)}.WhereNotNull().ToArray();
            if(connections.Length == 0)
            {
                // Having nothing to register counts as success.
                return true;
            }
            // Success means Register returned an empty sequence; any element it returns makes the
            // result false.
            return
                environment.Services.Get<NetManager>()
                         .Connections.Register(connections)
                         .Any() == false;
        }

        private ConnectionID GetTransmitConnectionId(
            IEnvironment environment)
        {
            var source = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(TdmProtocol, HostId);
            // Terminal 0 at the device's address is the device end of the transmit path.
            var destination = new Terminal(DeviceAddress.HostID, 0);
            return new ConnectionID(source, destination, SignalFlows.Out);
        }

        private ConnectionID GetReceiveConnectionId(
            IEnvironment environment)
        {
            var source = new Terminal(DeviceAddress.HostID, 1);
            var destination = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(TdmProtocol, HostId);
            // Both IDs use SignalFlows.Out; the direction shows in which end is the source, and
            // here the device is the source.
            return new ConnectionID(source, destination, SignalFlows.Out);
        }

        private Connection BuildTransmitConnection(IEnvironment environment)
        {
            if(HostCanTransmitToDevice == false)
            {
                return null;
            }
            var connectionId = GetTransmitConnectionId(environment);
            // Both directions are built with the FibreChannelPrimary redundancy rank.
            return TdmProtocol.BuildConnection(connectionId, RedundancyRank.FibreChannelPrimary);
        }

        private Connection BuildReceiveConnection(IEnvironment environment)
        {
            if(HostCanReceiveFromDevice == false)
            {
                return null;
            }
            var connectionId = GetReceiveConnectionId(environment);
            return TdmProtocol.BuildConnection(connectionId, RedundancyRank.FibreChannelPrimary);
        }

        #endregion Methods
    }
}
