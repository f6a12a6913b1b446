/*
 * Builds, registers and deregisters the TDM connections between the local host and the host of a
 * device driver held by the base class. TdmProtocol and JoinAspect read that driver and throw
 * InvalidOperationException when the driver, its TDM protocol or its host is missing. The output
 * connection runs from the local Tx terminal to terminal 0 of DisconnectDialog.HostID. The input
 * connection runs from terminal 1 of that host to the local Rx terminal. Each direction is built
 * only while its flag, LoadWindow for output and QuoteSymbol for input, is true. UnregisterEditor
 * deregisters the disabled directions and then registers the enabled ones through InsertPane.
 */
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using System;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace BulkIO
{
    internal class PathManager : DatabaseLayoutRegistryTree
    {
        public PathManager(ContextLayoutRegistryTree deviceDriver)
            : base(deviceDriver)
        {
        }

        /// <summary>
        /// The "as" cast yields null for any protocol that is not a TdmCommunicationsProtocol, and
        /// that case is reported as an unset protocol.
        /// </summary>
        private TdmCommunicationsProtocol TdmProtocol
        {
            get
            {
                var component = DeviceDriver;
                if (component == null)
                    throw new InvalidOperationException("Device driver is null");
                var protocol = component.CommunicationsProtocol as TdmCommunicationsProtocol;
                if (protocol == null)
                    throw new InvalidOperationException(string.Format(
                        "Can not build connections for \"{0}\" because communications protocol is not set.",
                        component));
                return protocol;
            }
        }

        /// <summary>
        /// Returns the Id of the driver's host, which is the host id used to look up the local Tx
        /// and Rx terminals.
        /// </summary>
        public int JoinAspect
        {
            get
            {
                var deviceDriver = DeviceDriver;
                if (deviceDriver == null)
                    throw new InvalidOperationException("Device driver is null");
                var mediaStationHost = DeviceDriver.IncreaseBookmarkAndTestStream;
                if (mediaStationHost == null)
                    throw new InvalidOperationException(string.Format(
                        "Can not build connections for \"{0}\" because it has no host.",
                        DeviceDriver));
                return mediaStationHost.Id;
            }
        }

        /// <summary>
        /// Connection IDs are rebuilt for each direction whose flag is false and deregistered
        /// first. InsertPane then registers the directions whose flag is true, and its result is
        /// discarded.
        /// </summary>
        public void UnregisterEditor(ResourceFactoryRegistryTree context)
        {
            var netManager = context.Services.LoadControl<NetManager>();
            var connectionsManager = netManager.Connections;
            if (!LoadWindow)
            {
                var outputConnectionId = GetOutputConnectionId(context);
                connectionsManager.Deregister(outputConnectionId);
            }

            if (!QuoteSymbol)
            {
                var inputConnectionId = GetInputConnectionId(context);
                connectionsManager.Deregister(inputConnectionId);
            }

            InsertPane(context);
        }

        public bool InsertPane(ResourceFactoryRegistryTree context)
        {
            // Both builders return null for a disabled direction. If nothing is left after
            // TestStream, nothing is registered and the call reports success.
            var connections = (new Connection[] { BuildOutputConnection(context), BuildInputConnection(context) }).TestStream()
                .ToArray();
            if (connections.Length == 0)
                return true;
            var netManager = context.Services.LoadControl<NetManager>();
            // Success means Register returned no errors for any of the connections.
            var registrationErrors = netManager.Connections.Register(connections);
            return !registrationErrors.Any();
        }

        private ConnectionID GetOutputConnectionId(ResourceFactoryRegistryTree context)
        {
            var source = context.Services.LoadControl<ILooksUpLocalHostTdmTerminals>()
                .GetTxTerminal(TdmProtocol, JoinAspect);
            // Output goes to terminal 0 on the device's host.
            var destination = new Terminal(DisconnectDialog.HostID, 0);
            return new ConnectionID(source, destination, SignalFlows.Tx);
        }

        private ConnectionID GetInputConnectionId(ResourceFactoryRegistryTree context)
        {
            // Input comes from terminal 1 on the device's host. Like the output ID, this ID is
            // built with SignalFlows.Tx.
            var source = new Terminal(DisconnectDialog.HostID, 1);
            var destination = context.Services.LoadControl<ILooksUpLocalHostTdmTerminals>()
                .GetRxTerminal(TdmProtocol, JoinAspect);
            return new ConnectionID(source, destination, SignalFlows.Tx);
        }

        private Connection BuildOutputConnection(ResourceFactoryRegistryTree context)
        {
            if (!LoadWindow)
                return null;
            var connectionId = GetOutputConnectionId(context);
            // The connection is built by the driver's own TDM protocol with the default redundancy
            // rank.
            return TdmProtocol.BuildConnection(connectionId, default(RedundancyRank));
        }

        private Connection BuildInputConnection(ResourceFactoryRegistryTree context)
        {
            if (!QuoteSymbol)
                return null;
            var connectionId = GetInputConnectionId(context);
            return TdmProtocol.BuildConnection(connectionId, default(RedundancyRank));
        }
    }
}
