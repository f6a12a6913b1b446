/*
 * Supplies TDM connection support for bulk I/O devices. LocalHostTdmTerminalLookup is a shared
 * part that picks, among the imported LocalHostTdmConnectionFactory components, the one whose
 * protocol matches, and asks it for a local transmit or receive terminal.
 * TdmDeviceConnectionManager works for one device driver. It builds connection IDs that pair such
 * a local terminal with a terminal on the device's host ID, using the driver's TDM protocol and
 * its host's Id as content type. It has the protocol build the connections and registers or
 * deregisters them with NetManager's ConnectionsManager. RefreshConnections first deregisters the
 * directions the host may not use and then registers the ones it may.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.UtilsLib.CustomEventArgs;
using PRIRORA.UtilsLib.Services;
using CommunicationsProtocol = PRIRORA.SolraLor.CommunicationsProtocol;

namespace PRIRORA.BulkIO
{
    #region Connections

    /// <summary>
    /// Looks up local host TDM terminals using the connection factory that matches a communications protocol.
    /// </summary>
    [Export(typeof(ILooksUpLocalHostTdmTerminals))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LocalHostTdmTerminalLookup : InitComponentImporter<LocalHostTdmConnectionFactory>,
                                                       ILooksUpLocalHostTdmTerminals
    {
        /// <summary>
        /// Returns the first factory whose protocol equals the given one, or null when none
        /// matches.
        /// </summary>
        private LocalHostTdmConnectionFactory FindFactory(TdmCommunicationsProtocol 
            communicationsProtocol)
        {
            return Components.FirstOrDefault(factory => 
                                             factory.CommunicationsProtocol.Equals(communicationsProtocol));
        }

        #region ILooksUpLocalHostTdmTerminals Members

        /// <summary>
        /// Asks the matching factory for a local terminal with a Transmit flow and throws
        /// ArgumentException if no factory supports the protocol.
        /// </summary>
        Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, 
                                                           int contentType)
        {
            var factory = FindFactory(communicationsProtocol);
            if(factory == null)
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");

            // The content type is narrowed to short because that is the type the factory takes.
            return factory.GetLocalTerminal((short)contentType, SignalFlows.Transmit);
        }

        /// <summary>
        /// Same lookup as GetTxTerminal, but asks for a terminal with a Receive flow.
        /// </summary>
        Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, 
                                                           int contentType)
        {
            var factory = FindFactory(communicationsProtocol);
            if(factory == null)
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");

            return factory.GetLocalTerminal((short)contentType, SignalFlows.Receive);
        }
        #endregion
    }

    /// <summary>
    /// Essentially a wrapper around a TdmCommunicationsProtocol object that helps maintain device related connections
    /// in a TDM network.
    /// </summary>
    internal class TdmDeviceConnectionManager : DeviceDriverPropertyManager
    {
        /// <summary>
        /// All state lives in the base class, which holds the device driver this manager works on.
        /// </summary>
        public TdmDeviceConnectionManager(DeviceDriverBase deviceDriver)
            : base(deviceDriver)
        {

        }

        /// <summary>
        /// Reads the protocol on each access and throws InvalidOperationException when the driver
        /// is null or its protocol is not a TdmCommunicationsProtocol.
        /// </summary>
        TdmCommunicationsProtocol TdmProtocol
        {
            get
            {
                DeviceDriverBase deviceDriver = DeviceDriver;
                if(deviceDriver == null)
                    throw new InvalidOperationException("Device driver is null");

                // The as-cast yields null both when no protocol is set and when a non-TDM protocol
                // is set, and both cases throw.
                var protocol = deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol;
                if(protocol == null)
                    throw new InvalidOperationException(
                        $"Can not build connections for \"{deviceDriver}\" " + $"because communications protocol is not set.");
                return protocol;
            }
        }

        /// <summary>
        /// The id of the host of the device, used as the content type of the local terminals.
        /// </summary>
        public int ContentType
        {
            // Throws if there is no driver or the driver has no host, so every connection ID built
            // here needs a hosted driver.
            get
            {
                if(DeviceDriver == null)
                    throw new InvalidOperationException("Device driver is null");

                IHostsDevices host = DeviceDriver.Host;
                if(host == null)
                    throw new InvalidOperationException(
                        $"Can not build connections for \"{DeviceDriver}\" because it has no host.");

                return host.Id;
            }
        }

        /// <summary>
        /// Deregister the connections the host may no longer use and register the ones it may use
        /// </summary>
        /// <param name="environment"></param>
        public void RefreshConnections(IEnvironment environment)
        {
            // The service lookup happens before the checks, so a missing NetManager fails even
            // when nothing would be deregistered.
            ConnectionsManager connectionsManager = environment.Services.Get<NetManager>().Connections;
            // Only directions that are now disallowed are removed. Allowed ones stay, and
            // RegisterConnections then registers them.
            if(!HostCanTransmitToDevice)
            {
                ConnectionID transmitId = GetTransmitConnectionId(environment);
                connectionsManager.Deregister(transmitId);
            }

            if(!HostCanReceiveFromDevice)
            {
                ConnectionID receiveId = GetReceiveConnectionId(environment);
                connectionsManager.Deregister(receiveId);
            }

            // The result of registering is not returned to the caller.
            RegisterConnections(environment);
        }

        /// <summary>
        /// Register the connections to support communication with the device
        /// </summary>
        /// <param name="environment"></param>
        /// <returns>True if all went well</returns>
        public bool RegisterConnections(IEnvironment environment)
        {
            // A build method returns null for a direction the host may not use, and WhereNotNull
            // drops it, so the array holds zero, one or two connections.
            var connections = new[]
            {
                BuildTransmitConnection(environment),
                BuildReceiveConnection(environment)
            }.WhereNotNull().ToArray();

            // With both directions disallowed there is nothing to register, and this counts as
            // success.
            if(connections.Length == 0)
                return true;

            ConnectionsManager connectionsManager = environment.Services.Get<NetManager>().Connections;
            // Returns true only when the Register call gives back an empty sequence.
            return !connectionsManager.Register(connections).Any();
        }

        private ConnectionID GetTransmitConnectionId(IEnvironment environment)
        {
            var transmitTerminal =
                environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(TdmProtocol, ContentType);

            // The transmit ID runs from the local Tx terminal to terminal 0 on the device's host
            // ID.
            var requestTerminal = new Terminal(DeviceAddress.HostID, 0);
            return new ConnectionID(transmitTerminal, requestTerminal, SignalFlows.Transmit);
        }

        private ConnectionID GetReceiveConnectionId(IEnvironment environment)
        {
            // The receive ID starts at terminal 1 on the device's host ID and ends at the local Rx
            // terminal.
            var requestTerminal = new Terminal(DeviceAddress.HostID, 1);
            var receiveTerminal =
                environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(TdmProtocol, ContentType);

            return new ConnectionID(requestTerminal, receiveTerminal, SignalFlows.Transmit);
        }

        /// <summary>
        /// Returns null when the host may not transmit to the device. Otherwise the TDM protocol
        /// builds the connection from the transmit ID.
        /// </summary>
        private Connection BuildTransmitConnection(IEnvironment environment)
        {
            if(!HostCanTransmitToDevice)
                return null;

            ConnectionID connectionId = GetTransmitConnectionId(environment);
            return TdmProtocol.BuildConnection(connectionId);
        }

        /// <summary>
        /// Returns null when the host may not receive from the device. Otherwise the TDM protocol
        /// builds the connection from the receive ID.
        /// </summary>
        private Connection BuildReceiveConnection(IEnvironment environment)
        {
            if(!HostCanReceiveFromDevice)
                return null;

            ConnectionID connectionId = GetReceiveConnectionId(environment);
            return TdmProtocol.BuildConnection(connectionId);
        }
    }

    #endregion
}
