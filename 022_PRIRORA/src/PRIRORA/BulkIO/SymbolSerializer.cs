/*
 * Builds and removes the host-side TDM connections between the local host and a device driver.
 * Each connection ID pairs a local terminal with a device terminal at the driver address's HostID.
 * The local terminal is looked up through the ILooksUpLocalHostTdmTerminals service by the
 * driver's TDM protocol and its host's Id. The inherited HostCanTransmitToDevice and
 * HostCanReceiveFromDevice flags decide which directions are wanted. BuildConnectionsForDevice
 * first deregisters each unwanted direction, then registers the wanted ones through
 * BatchBuildConnectionsForDevice.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.NetConfig;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    class SymbolSerializer : DeviceDriverPropertyManager
    {
        public SymbolSerializer(DeviceDriverBase deviceDriver) : base(deviceDriver)
        {
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no driver or its protocol is not a
        /// TdmCommunicationsProtocol, so every ID or connection built here needs both.
        /// </summary>
        private TdmCommunicationsProtocol protocol
        {
            get
            {
                DeviceDriverBase deviceDriver = base.DeviceDriver;
                if (deviceDriver == null)
                {
                    throw new InvalidOperationException("Device driver is null");
                }
                TdmCommunicationsProtocol tdmCommunicationsProtocol = deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol;
                if (tdmCommunicationsProtocol == null)
                {
                    throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", deviceDriver));
                }
                return tdmCommunicationsProtocol;
            }
        }

        /// <summary>
        /// The host's Id is what gets passed as the channel when looking up local terminals.
        /// </summary>
        public int hostId
        {
            get
            {
                if (base.DeviceDriver == null)
                {
                    throw new InvalidOperationException("Device driver is null");
                }
                IHostsDevices host = base.DeviceDriver.Host;
                if (host == null)
                {
                    throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", base.DeviceDriver));
                }
                return host.Id;
            }
        }

        public void BuildConnectionsForDevice(IEnvironment environment)
        {
            NetManager netManager = environment.Services.Get<NetManager>();
            ConnectionsManager connection = netManager.Connections;
            // Deregistration still builds the connection ID, so the protocol and host must resolve
            // even for a direction that is being dropped.
            if (!base.HostCanTransmitToDevice)
            {
                ConnectionID connectionId = this.OutConnectionID(environment);
                connection.Deregister(new ConnectionID[]
                {
                    connectionId
                });
            }
            if (!base.HostCanReceiveFromDevice)
            {
                ConnectionID connectionId2 = this.InConnectionID(environment);
                connection.Deregister(new ConnectionID[]
                {
                    connectionId2
                });
            }
            // The success flag it returns is not passed back to this method's caller.
            this.BatchBuildConnectionsForDevice(environment);
        }

        public bool BatchBuildConnectionsForDevice(IEnvironment e)
        {
            // Unwanted directions yield null and are dropped, so the array holds zero, one or two
            // connections.
            Connection[] array = new Connection[]
            {
                this.OutConnection(e),
                this.InConnection(e)
            }.WhereNotNull<Connection>().ToArray<Connection>();
            // Returns true without touching the manager when there is nothing to register;
            // otherwise it returns true only when Register returns an empty sequence.
            return array.Length == 0 || !e.Services.Get<NetManager>().Connections.Register(array).Any();
        }

        private ConnectionID OutConnectionID(IEnvironment environment)
        {
            Terminal from = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(this.protocol, this.hostId);
            // The outgoing ID runs from the local Tx terminal to device terminal 0.
            Terminal to = new Terminal(base.DeviceAddress.HostID, 0);
            return new ConnectionID(from, to, SignalFlows.Tx);
        }

        private ConnectionID InConnectionID(IEnvironment environment)
        {
            // The incoming ID runs from device terminal 1 to the local Rx terminal; both IDs are
            // built with SignalFlows.Tx.
            Terminal from = new Terminal(base.DeviceAddress.HostID, 1);
            Terminal to = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(this.protocol, this.hostId);
            return new ConnectionID(from, to, SignalFlows.Tx);
        }

        private Connection OutConnection(IEnvironment environment)
        {
            if (!base.HostCanTransmitToDevice)
            {
                return null;
            }
            ConnectionID connectionID = this.OutConnectionID(environment);
            // Both directions build their connection through the protocol at primary redundancy
            // rank.
            return this.protocol.BuildConnection(connectionID, RedundancyRank.Primary);
        }

        private Connection InConnection(IEnvironment environment)
        {
            if (!base.HostCanReceiveFromDevice)
            {
                return null;
            }
            ConnectionID connectionID = this.InConnectionID(environment);
            return this.protocol.BuildConnection(connectionID, RedundancyRank.Primary);
        }
    }
}
