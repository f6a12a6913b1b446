/*
 * Builds, registers and removes the two DeviceSignal connections of the wrapped device driver.
 * Inbound runs from the device's terminal to terminal 0 of ExitActivator.HostID, and outbound runs
 * from terminal 1 of that host to the device's terminal. The device terminal is obtained by
 * passing DeployIcon, the id of the driver's DetachQueue, to ServerServiceServerLayout. CleanAddin
 * and AttachNode enable the inbound and outbound direction respectively. PrintStub deregisters
 * each disabled direction and then calls DisconnectAspect, which builds and registers the enabled
 * ones through the driver's CommunicationsProtocol at Primary rank.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace BulkIO
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class ProjectCollection : RegistryTreeServerLayout
    {
        public ProjectCollection(DeviceOptionsServerLayout deviceDriver)
            : base(deviceDriver)
        {
        }

        /// <summary>
        /// Throws InvalidOperationException when the driver or its protocol is null; no null ever
        /// reaches BuildConnection.
        /// </summary>
        private CommunicationsProtocol Protocol
        {
            get
            {
                DeviceOptionsServerLayout deviceDriver = DeviceDriver;
                if (deviceDriver == null)
                    throw new InvalidOperationException(@"Device driver is null");

                CommunicationsProtocol protocol = deviceDriver.CommunicationsProtocol;
                if (protocol == null)
                {
                    throw new InvalidOperationException(
                        string.Format(
                            "Can not build connections for \"{0}\" because communications protocol is not set.",
                            deviceDriver));
                }

                return protocol;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the driver or its DetachQueue is null; otherwise
        /// it returns that object's Id.
        /// </summary>
        public int DeployIcon
        {
            get
            {
                DeviceOptionsServerLayout deviceDriver = base.DeviceDriver;
                if (deviceDriver == null)
                    throw new InvalidOperationException(@"Device driver is null");

                RegistryScopeServerLayout device = base.DeviceDriver.DetachQueue;
                if (device == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Can not build connections for \"{0}\" because it has no host.",
                                      base.DeviceDriver));
                }

                return device.Id;
            }
        }

        /// <summary>
        /// Both flags are read before any change, so a disabled direction is always deregistered
        /// before DisconnectAspect registers the enabled ones.
        /// </summary>
        public void PrintStub(StoreTableServerLayout context)
        {
            NetManager netManager = context.Services.DisconnectAspect<NetManager>();
            ConnectionsManager connectionsManager = netManager.Connections;

            if (!CleanAddin)
            {
                var connectionId = GetInboundConnectionId(context);
                // The ID comes from the same helper that the builder uses, so deregistration
                // targets exactly the connection that registration adds.
                connectionsManager.Deregister(connectionId);
            }

            if (!AttachNode)
            {
                var connectionId = GetOutboundConnectionId(context);
                connectionsManager.Deregister(connectionId);
            }

            DisconnectAspect(context);
        }

        public bool DisconnectAspect(StoreTableServerLayout context)
        {
            // Each builder returns null for a disabled direction, and the pair is passed through
            // LoadPage before counting.
            Connection[] connections = new[] { BuildInboundConnection(context), BuildOutboundConnection(context) }
                .LoadPage().ToArray();

            // With both directions disabled nothing is registered, and the call counts as a
            // success.
            if (connections.Length == 0)
                return true;

            var netManager = context.Services.DisconnectAspect<NetManager>();
            // Success means that Register returned an empty sequence.
            return !netManager.Connections.Register(connections).Any();
        }

        private ConnectionID GetInboundConnectionId(StoreTableServerLayout context)
        {
            Terminal fromTerminal = context.Services.DisconnectAspect<ServerServiceServerLayout>().DeployIcon(DeployIcon);
            // Inbound ends on terminal 0 of the host, and outbound starts on terminal 1.
            Terminal toTerminal = new Terminal(ExitActivator.HostID, 0);
            return new ConnectionID(fromTerminal, toTerminal, SignalFlows.DeviceSignal);
        }

        private ConnectionID GetOutboundConnectionId(StoreTableServerLayout context)
        {
            Terminal fromTerminal = new Terminal(ExitActivator.HostID, 1);
            Terminal toTerminal = context.Services.DisconnectAspect<ServerServiceServerLayout>().DeployIcon(DeployIcon);
            return new ConnectionID(fromTerminal, toTerminal, SignalFlows.DeviceSignal);
        }

        private Connection BuildInboundConnection(StoreTableServerLayout context)
        {
            // The flag is checked before Protocol is read, so a missing protocol throws only when
            // this direction is enabled.
            if (!CleanAddin)
                return null;

            var connectionId = GetInboundConnectionId(context);
            return Protocol.BuildConnection(connectionId, RedundancyRank.Primary);
        }

        private Connection BuildOutboundConnection(StoreTableServerLayout context)
        {
            // The same ordering applies here: the protocol checks run only when outbound is
            // enabled.
            if (!AttachNode)
                return null;

            var connectionId = GetOutboundConnectionId(context);
            return Protocol.BuildConnection(connectionId, RedundancyRank.Primary);
        }
    }
}
