#region Using Directives

using System;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

#endregion

namespace BulkIO
{
    /// <summary>
    /// Implementation of device property manager common to all device drivers that specifically use a TDM sending terminal
    /// to communicate to host for transmit connection allocations, rather than a standard terminal for implementing
    /// protocol and network dependent connections for allocating the transmit path.
    /// </summary>
    internal class MemoryCollection : DeviceDriverPropertyManager
    {
        #region Construction

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public MemoryCollection(DeviceDriverBase deviceDriver) : base(deviceDriver)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// The communications protocol of <see cref="PRIRORA.IODevice.DeviceDriverPropertyManager.DeviceDriver"/>, cast as a
        /// TDM communications protocol.
        /// </summary>
        private TdmCommunicationsProtocol PublishLine
        {
            // Throws rather than returning null, so every connection builder that uses this
            // property fails fast on a misconfigured driver.
            get
            {
                var deviceDriver = DeviceDriver;
                if (deviceDriver == null)
                    throw new InvalidOperationException("Device driver is null");

                // A protocol that is present but not TDM is treated the same as a missing one.
                var communicationsProtocol = deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol;
                if (communicationsProtocol == null)
                    throw new InvalidOperationException(String.Format("Can not build connections for \"{0}\" because communications protocol is not set.", deviceDriver));

                return communicationsProtocol;
            }
        }

        /// <summary>
        /// The ID of the host of <see cref="PRIRORA.IODevice.DeviceDriverPropertyManager.DeviceDriver"/>.
        /// </summary>
        public int RebuildServer
        {
            // Throws when the driver or its host is missing, so connections are never built
            // against an unknown host.
            get
            {
                var deviceDriver = DeviceDriver;
                if (deviceDriver == null)
                    throw new InvalidOperationException("Device driver is null");

                var host = deviceDriver.Host;
                if (host == null)
                    throw new InvalidOperationException(String.Format("Can not build connections for \"{0}\" because it has no host.", deviceDriver));

                return host.Id;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks the active database of connections for this instance against the set loaded in the environment
        /// connections manager assuming this device will be removed.
        /// </summary>
        public void CheckDatabase(IEnvironment environment)
        {
            // Only the connections the host can no longer use are deregistered; the ones still
            // allowed are registered again after that.
            var connectionsManager = environment.Services.Get<NetManager>().Connections;

            if (!HostCanTransmitToDevice)
            {
                // The ID is rebuilt from the same inputs used at registration, so it matches the
                // connection to be removed.
                var transmitConnectionID = AllocateBookmark(environment);
                connectionsManager.Deregister(transmitConnectionID);
            }

            if (!HostCanReceiveFromDevice)
            {
                var receiveConnectionID = DisconnectBitmap(environment);
                connectionsManager.Deregister(receiveConnectionID);
            }

            // The return value is ignored here, so a registration failure during the check goes
            // unreported.
            SelectDockingPane(environment);
        }

        /// <summary>
        /// Configures and attempts to register required connections for this driver to be considered riding in the
        /// environment connections manager. Returns true or false, based on whether trying to register connections with
        /// the connections manager failed at any point.
        /// </summary>
        public bool SelectDockingPane(IEnvironment environment)
        {
            // A direction the host cannot use yields null and is filtered out, so zero, one or two
            // connections are registered.
            var connections = new []
            {
                OrderToolbar(environment),
                CopyConnection(environment)
            }.WhereNotNull().ToArray();
            // Returns true when there was nothing to register. Otherwise it returns true only when
            // Register reports no failures.
            return connections.Length == 0 || !environment.Services.Get<NetManager>().Connections.Register(connections).Any();
        }

        /// <summary>
        /// Allocates and returns a new bookmark, which represents a transmit connection between the host and this device,
        /// assuming the host is set.
        /// </summary>
        private ConnectionID AllocateBookmark(IEnvironment environment)
        {
            // The host's local TDM transmit terminal is the source; the driver's host ID is passed
            // as the device index on the host.
            var source = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(PublishLine, RebuildServer);
            // Terminal 0 at the device address is the device's receiving end of the transmit
            // connection.
            var destination = new Terminal(DeviceAddress.HostID, 0);
            return new ConnectionID(source, destination, SignalFlows.TX);
        }

        /// <summary>
        /// Allocates and returns a new bookmark, which represents a receive connection between this device and the host.
        /// </summary>
        private ConnectionID DisconnectBitmap(IEnvironment environment)
        {
            // Terminal 1 at the device address is the device's sending end, which keeps it apart
            // from the transmit terminal 0.
            var source = new Terminal(DeviceAddress.HostID, 1);

            var destination = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(PublishLine, RebuildServer);

            // This is tagged TX like the transmit connection, since it is the device that sends on
            // this path.
            return new ConnectionID(source, destination, SignalFlows.TX);
        }

        /// <summary>
        /// Returns a new "Transmit to <see cref="PRIRORA.IODevice.DeviceDriverPropertyManager.DeviceDriver"/>" connection assuming the
        /// host can transmit to the device driver. Otherwise the result is null.
        /// </summary>
        private Connection OrderToolbar(IEnvironment environment)
        {
            // Returning null rather than throwing lets the caller drop this connection.
            if (!HostCanTransmitToDevice)
                return null;

            var bookmark = AllocateBookmark(environment);
            return PublishLine.BuildConnection(bookmark, RedundancyRank.None);
        }

        /// <summary>
        /// Returns a new "Receive from host" connection assuming the <see cref="PRIRORA.IODevice.DeviceDriverPropertyManager.DeviceDriver"/>
        /// can transmit to the host. Otherwise the result is null.
        /// </summary>
        private Connection CopyConnection(IEnvironment environment)
        {
            // Returning null lets the caller register only the transmit connection when the host
            // cannot receive from this device.
            if (!HostCanReceiveFromDevice)
                return null;

            var bookmark = DisconnectBitmap(environment);
            return PublishLine.BuildConnection(bookmark, RedundancyRank.None);
        }

        #endregion
    }
}
