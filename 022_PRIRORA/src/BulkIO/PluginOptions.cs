/*
 * Manages the TDM network connections between a device driver and its local host, one for each
 * direction in which the host can transmit to or receive from the device. LoadMenu builds a
 * connection for each direction that is allowed and registers them with the NetManager's
 * connection service. UncheckStream first deregisters the connection for any direction that is not
 * allowed and then calls LoadMenu again. Connection IDs come from one pair of helper methods, so
 * the IDs deregistered here match the ones built for registration. Most paths read TdmProtocol or
 * PublishSelection, and both throw InvalidOperationException when the driver, its TDM protocol or
 * its host is missing.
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
    internal class PluginOptions : DeviceDriverPropertyManager
    {
        public PluginOptions(DeviceDriverBase deviceDriver) : base(deviceDriver)
        {
        }

        private TdmCommunicationsProtocol TdmProtocol
        {
            get
            {
                var device = DeviceDriver;
                if (device == null)
                {
                    throw new InvalidOperationException("Device driver is null");
                }

                // A protocol of any other type yields null from the cast and is reported as not
                // set.
                var protocol = device.CommunicationsProtocol as TdmCommunicationsProtocol;
                if (protocol == null)
                {
                    throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", device));
                }

                return protocol;
            }
        }

        public int PublishSelection
        {
            get
            {
                if(DeviceDriver == null)
                {
                    throw new InvalidOperationException("Device driver is null");
                }

                var host = DeviceDriver.Host;
                if (host == null)
                {
                    throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", DeviceDriver));
                }

                // The host Id selects which local TDM terminals are used for this device.
                return host.Id;
            }
        }

        public void UncheckStream(IEnvironment environment)
        {
            var manager = environment.Services.Get<PRIRORA.SolraLor.NetManager>().Connections;

            // GetTransmitConnectionId is only reached when this direction is not allowed, so it
            // can still throw from TdmProtocol or PublishSelection.
            if (!HostCanTransmitToDevice)
            {
                var connectionId = GetTransmitConnectionId(environment);
                manager.Deregister(connectionId);
            }

            if (!HostCanReceiveFromDevice)
            {
                var connectionId = GetReceiveConnectionId(environment);
                manager.Deregister(connectionId);
            }

            // Re-registers the connections for the directions that are still allowed; its result
            // is discarded.
            LoadMenu(environment);
        }

        public bool LoadMenu(IEnvironment environment)
        {
            // WhereNotNull drops the null returned for each direction that is not allowed.
            var connections = new[]
            {
                BuildTransmitConnection(environment),
                BuildReceiveConnection(environment),
            }.WhereNotNull().ToArray();

            if (connections.Length == 0)
            {
                // Nothing to register counts as success.
                return true;
            }

            // Returns true only when Register yields no items.
            return !environment.Services.Get<PRIRORA.SolraLor.NetManager>().Connections.Register(connections).Any();
        }

        private ConnectionID GetTransmitConnectionId(IEnvironment environment)
        {
            var terminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(TdmProtocol, PublishSelection);
            // Transmit goes from the local Tx terminal to terminal 0 of the device's host ID.
            var remote = new Terminal(DeviceAddress.HostID, 0);
            return new ConnectionID(terminal, remote, SignalFlows.TransmitOrReceive);
        }

        private ConnectionID GetReceiveConnectionId(IEnvironment environment)
        {
            // Receive goes from terminal 1 of the device's host ID to the local Rx terminal, so
            // the two directions never share a device terminal.
            var terminal = new Terminal(DeviceAddress.HostID, 1);
            var remote = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(TdmProtocol, PublishSelection);
            return new ConnectionID(terminal, remote, SignalFlows.TransmitOrReceive);
        }

        private Connection BuildTransmitConnection(IEnvironment environment)
        {
            if (!HostCanTransmitToDevice)
            {
                return null;
            }

            var connectionId = GetTransmitConnectionId(environment);
            // Both directions are built at primary redundancy rank only.
            var connection = TdmProtocol.BuildConnection(connectionId, RedundancyRank.PrimaryRank);
            return connection;
        }

        private Connection BuildReceiveConnection(IEnvironment environment)
        {
            if (!HostCanReceiveFromDevice)
            {
                return null;
            }

            var connectionId = GetReceiveConnectionId(environment);
            var connection = TdmProtocol.BuildConnection(connectionId, RedundancyRank.PrimaryRank);
            return connection;
        }
    }
}
