/*
 * Provides three bulk I/O pieces: an interface that exposes a command level, a shared lookup that
 * maps a TDM protocol to an imported connection factory, and a property manager that registers a
 * device's TDM connections. The lookup returns the host-side transmit or receive terminal for a
 * protocol and host id. The property manager pairs that host terminal with a terminal at the
 * device's address to build up to two connection IDs. It then registers the resulting connections
 * with the NetManager's ConnectionsManager, or deregisters directions the host can no longer use.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Linq;
using Diag = System.Diagnostics;

namespace PRIRORA.BulkIO
{
    namespace Diagnostics
    {
        /// <summary>
        /// Imported by DeviceCommandsBootstrap, which nests the DEVice level under the level
        /// returned here.
        /// </summary>
        public interface IProvidesCmdLevel
        {
            PRIRORA.CmdInterp.CmdLevel CmdLevel { get; }
        }
    }
}

namespace PRIRORA
{
    namespace BulkIO
    {
        /// <summary>
        /// Shared creation policy, so one lookup and one set of imported factories serve every
        /// importer.
        /// </summary>
        [Export(typeof(ILooksUpLocalHostTdmTerminals))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        sealed class LocalHostTdmTerminalLookup : UtilsLib.Composition.InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
        {
            LocalHostTdmConnectionFactory FindFactory(TdmCommunicationsProtocol communicationsProtocol)
            {
                // The first factory whose protocol equals the requested one is used; the result is
                // null when none match.
                return Components.FirstOrDefault(factory => factory.CommunicationsProtocol.Equals(communicationsProtocol));
            }

            SolraLor.Connections.Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
            {
                LocalHostTdmConnectionFactory factory = FindFactory(communicationsProtocol);
                if (factory == null) throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
                // hostId is narrowed to short, so it must fit in 16 bits.
                return factory.GetLocalTerminal((short)hostId, SignalFlows.Transmit);
            }

            SolraLor.Connections.Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
            {
                LocalHostTdmConnectionFactory factory = FindFactory(communicationsProtocol);
                if (factory == null) throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
                return factory.GetLocalTerminal((short)hostId, SignalFlows.Receive);
            }
        }
    }
}

namespace PRIRORA
{
	namespace BulkIO
	{
        class TdmConnectionsPropertyManager : IODevice.DeviceDriverPropertyManager
        {
            public TdmConnectionsPropertyManager(IODevice.DeviceDriverBase deviceDriver) : base(deviceDriver)
            {
            }

            /// <summary>
            /// Throws instead of returning null when there is no driver or its protocol is not TDM.
            /// As a result, every method that builds IDs or connections can throw
            /// InvalidOperationException.
            /// </summary>
            TdmCommunicationsProtocol TdmProtocol
            {
                get
                {
                    IODevice.DeviceDriverBase driver = DeviceDriver;
                    if (driver == null) throw new InvalidOperationException("Device driver is null");
                    TdmCommunicationsProtocol protocol = driver.CommunicationsProtocol as TdmCommunicationsProtocol;
                    if (protocol == null) throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", driver));
                    return protocol;
                }
            }

            /// <summary>
            /// Throws when either the driver or its host is missing.
            /// </summary>
            public int HostId
            {
                get
                {
                    if (DeviceDriver == null) throw new InvalidOperationException("Device driver is null");
                    IODevice.IHostsDevices host = DeviceDriver.Host;
                    if (host == null) throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", DeviceDriver));
                    return host.Id;
                }
            }

            /// <summary>
            /// Rebuilds the IDs of directions that are no longer allowed and deregisters them, then
            /// registers the allowed directions again. Deregistration only matches if the IDs are
            /// built exactly as they were at registration.
            /// </summary>
            public void RefreshConnections(IODevice.IEnvironment environment)
            {
                ConnectionsManager connectionsManager = environment.Services.Get<NetManager>().Connections;
                if (!HostCanTransmitToDevice) connectionsManager.Deregister(TransmitConnectionID(environment));
                if (!HostCanReceiveFromDevice) connectionsManager.Deregister(ReceiveConnectionID(environment));
                RegisterConnections(environment);
            }

            public bool RegisterConnections(IODevice.IEnvironment environment)
            {

                // Each builder returns null for a direction the host may not use, and WhereNotNull
                // drops those, leaving zero, one or two connections.
                Connection[] connections = new Connection[]
                {
                    BuildTransmitConnection(environment),
                    BuildReceiveConnection(environment)
                }.WhereNotNull().ToArray();

                // Having nothing to register counts as success.
                if (connections.Length == 0) return true;
                // Returns true only when Register returns an empty sequence; any element in it
                // makes the result false.
                return !environment.Services.Get<NetManager>().Connections.Register(connections).Any();
            }

            ConnectionID TransmitConnectionID(IODevice.IEnvironment environment)
            {
                Terminal sourceTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(TdmProtocol, HostId);
                // On the transmit path, the device end is terminal 0 at the device's address, used
                // as the destination.
                Terminal destinationTerminal = new Terminal(DeviceAddress.HostID, 0);
                return new ConnectionID(sourceTerminal, destinationTerminal, SignalFlows.Transmit);
            }

            ConnectionID ReceiveConnectionID(IODevice.IEnvironment environment)
            {
                // On the receive path, terminal 1 at the device's address is the source and the
                // host's Rx terminal is the destination; both IDs carry SignalFlows.Transmit.
                Terminal sourceTerminal = new Terminal(DeviceAddress.HostID, 1);
                Terminal destinationTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(TdmProtocol, HostId);
                return new ConnectionID(sourceTerminal, destinationTerminal, SignalFlows.Transmit);
            }

            Connection BuildTransmitConnection(IODevice.IEnvironment environment)
            {
                // Returns null when the host cannot transmit to the device, and
                // RegisterConnections then skips it.
                if (!HostCanTransmitToDevice) return null;
                ConnectionID id = TransmitConnectionID(environment);
                return TdmProtocol.BuildConnection(id);
            }

            Connection BuildReceiveConnection(IODevice.IEnvironment environment)
            {
                if (!HostCanReceiveFromDevice) return null;
                ConnectionID id = ReceiveConnectionID(environment);
                return TdmProtocol.BuildConnection(id);
            }
        }
	}
}
