/*
 * Keeps the network connections between a device's host and the device in step with the direction
 * flags inherited from DeviceDriverPropertyManager. One Tx connection runs from the host's
 * transmit terminal to device terminal 0, and another runs from device terminal 1 to the host's
 * receive terminal. Their ids are built from the driver's TDM protocol, the host id and the device
 * address, and the protocol builds each connection at primary redundancy rank. UpdateConnections
 * removes the directions the host no longer uses and then registers the ones it does.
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
    internal class TdmConnectionPropertyManager : DeviceDriverPropertyManager
    {
        public TdmConnectionPropertyManager(DeviceDriverBase deviceDriver) : base(deviceDriver)
        {
        }

        /// <summary>
        /// Throws rather than returning null, so every id-building and connection-building step
        /// fails early when the driver or its TDM protocol is missing.
        /// </summary>
        private TdmCommunicationsProtocol TdmProtocol
        {
            get
            {
                var driver = base.DeviceDriver;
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

        /// <summary>
        /// Throws when the driver or its host is missing, because the terminal lookup needs the
        /// host's id.
        /// </summary>
        public int HostId
        {
            get
            {
                if (base.DeviceDriver == null)
                {
                    throw new InvalidOperationException("Device driver is null");
                }

                var host = base.DeviceDriver.Host;
                if (host == null)
                {
                    throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", base.DeviceDriver));
                }

                return host.Id;
            }
        }

        public void UpdateConnections(IEnvironment environment)
        {
            var connections = environment.Services.Get<PRIRORA.SolraLor.NetManager>().Connections;
            // Deregistration uses the same ids that registration builds, so a direction that has
            // been turned off is removed by its matching id.
            if (!base.HostCanTransmitToDevice)
            {
                var txConnectionId = GetTxConnectionId(environment);
                connections.Deregister(new[] { txConnectionId });
            }

            if (!base.HostCanReceiveFromDevice)
            {
                var rxConnectionId = GetRxConnectionId(environment);
                connections.Deregister(new[] { rxConnectionId });
            }

            RegisterConnections(environment);
        }

        public bool RegisterConnections(IEnvironment environment)
        {
            // A disabled direction builds null and is dropped, so zero, one or two connections are
            // registered.
            var connections = new[] {BuildTxConnection(environment), BuildRxConnection(environment)}.WhereNotNull().ToArray();
            if (connections.Length == 0)
            {
                // With both directions off, nothing is sent to the registry and the call counts as
                // a success.
                return true;
            }

            // Returns true only when the result of Register contains no elements.
            return !environment.Services.Get<PRIRORA.SolraLor.NetManager>().Connections.Register(connections).Any();
        }

        private ConnectionID GetTxConnectionId(IEnvironment environment)
        {
            var hostTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(this.TdmProtocol, this.HostId);
            // The device side uses its address's HostID with terminal 0 for the host-to-device
            // path; the receive path below uses terminal 1.
            var deviceTerminal = new Terminal(base.DeviceAddress.HostID, 0);
            return new ConnectionID(hostTerminal, deviceTerminal, SignalFlows.Tx);
        }

        private ConnectionID GetRxConnectionId(IEnvironment environment)
        {
            var deviceTerminal = new Terminal(base.DeviceAddress.HostID, (short)1);
            var hostTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(this.TdmProtocol, this.HostId);
            return new ConnectionID(deviceTerminal, hostTerminal, SignalFlows.Tx);
        }

        private Connection BuildTxConnection(IEnvironment environment)
        {
            if (!base.HostCanTransmitToDevice)
            {
                return null;
            }

            var connectionId = GetTxConnectionId(environment);
            return this.TdmProtocol.BuildConnection(connectionId, RedundancyRank.Primary);
        }

        private Connection BuildRxConnection(IEnvironment environment)
        {
            if (!base.HostCanReceiveFromDevice)
            {
                return null;
            }

            var connectionId = GetRxConnectionId(environment);
            return this.TdmProtocol.BuildConnection(connectionId, RedundancyRank.Primary);
        }

    }
}
