/*
 * Keeps the keep-alive monitoring of a Dante Client's KeepaliveServer in step with the device
 * drivers known to DeviceDriverLookup, and copies the status changes the server reports onto the
 * matching drivers. RegisterReference sets the Keepalive property, which moves the status handler
 * from the old server to the new one. DetachDirectory starts monitoring a driver's name or reads
 * its current status. CheckBookmark stops monitoring a name once no other driver uses it, and
 * EnableAction stops monitoring names that no known driver has any more. Monitoring is keyed by
 * device name, so drivers that share a name share one subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Keeps the keep-alive monitoring of Dante devices in step with the known device drivers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeploymentAttributeBuilderType))]
    [Export]
    internal sealed class ReferenceProviderBuilderType : DeploymentAttributeBuilderType
    {
        private readonly DeviceDriverLookup driverLookup;
        /// <summary>
        /// Null until RegisterReference receives a client with a server; DetachDirectory and
        /// CheckBookmark use it through Keepalive without a null check, so a server has to be
        /// registered first.
        /// </summary>
        private KeepaliveServer keepaliveServer;

        [ImportingConstructor]
        private ReferenceProviderBuilderType(DeviceDriverLookup deviceDriverLookup)
        {
            driverLookup = deviceDriverLookup;
        }

        /// <summary>Trace source for general device logging.</summary>
        private static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Comms.DevicesKeepaliveConfig", true);
        /// <summary>
        /// Assigning the same instance returns early, so the handler is never attached twice. The
        /// old server's handler is detached first, so a replaced server can no longer change driver
        /// status.
        /// </summary>
        private KeepaliveServer Keepalive { get => keepaliveServer;
            set
            {
                if (ReferenceEquals(keepaliveServer, value)) return;
                if (keepaliveServer != null) {keepaliveServer.DeviceStatusUpdated -= KeepaliveServer_DeviceStatusUpdated;}
                keepaliveServer = value; 
                if (keepaliveServer != null) {keepaliveServer.DeviceStatusUpdated += KeepaliveServer_DeviceStatusUpdated;}
            }
        }
        /// <summary>
        /// Builds a fresh set from all current drivers on every read, so callers get a snapshot
        /// taken at that moment.
        /// </summary>
        private HashSet<string> KnownDeviceNames
        {
            get
            {
                var devices = driverLookup.AllDevices;
                return new HashSet<string>(
                    devices.Select(device => device.Name).Distinct());
            }
        }

        /// <summary>
        /// When the name is already monitored, for example by a driver with the same name, the
        /// driver takes the server's current status, with null treated as Offline. Otherwise
        /// monitoring is started, and on success the status is left for later DeviceStatusUpdated
        /// events to set.
        /// </summary>
        public void DetachDirectory(DanteDeviceDriver device)
        {
            string deviceName = device.Name;
            if (Keepalive.IsMonitoringDevice(deviceName))
            {
                device.DeviceNetworkStatus = Keepalive.GetDeviceNetworkStatus(deviceName) ?? DeviceNetworkStatus.Offline;
                return;
            }
            if (Keepalive.StartMonitoringDevice(deviceName)) {return;}
            // When starting fails, the error goes to both trace sources and the driver is marked
            // Offline.
            traceSource.TraceEvent(TraceEventType.Error, 0,
                "Unable to configure keep-alive for {0}.", deviceName);
            Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0,
                @"Failed to configure keep-alive for Dante device ""{0}"".", deviceName);
            device.DeviceNetworkStatus = DeviceNetworkStatus.Offline;
        }

        public void CheckBookmark(DanteDeviceDriver device)
        {
            // If there is another device instance with the same name, then leave the keepalive subscription in place.
            var devices = driverLookup.GetDeviceDrivers(device.Name, false);
            // Excluding this driver leaves only others with the same name; if any remain, the
            // shared subscription must stay in place.
            if (devices.Except(new[]{device}).Any())
            {
                return;
            }

            // Cancel keepalive subscriptions
            DeconfigureKeepalive(device.Name);
        }
        private void DeconfigureKeepalive(string deviceName)
        {
            // A failed stop is only logged as a warning, and no driver status is changed.
            if (Keepalive.StopMonitoringDevice(deviceName)) {return;}
            traceSource.TraceEvent(TraceEventType.Warning, 0,
                "Unable to deconfigure keep-alive for {0}.", deviceName);
            Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Warning, 0,
                @"Failed to deconfigure keep-alive for Dante device ""{0}"".", deviceName);
        }

        private void UpdateDeviceNetworkStatus(string deviceName, DeviceNetworkStatus status)
        {
            var devices = driverLookup.GetDeviceDrivers(deviceName, false);
            // A name with no matching driver is ignored without logging.
            if(devices.Length == 0){return;}
            Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0,
                @"Dante keep-alive system reports that device ""{0}"" has entered the {1} state.", deviceName, status.ToString().ToLower());
            // Every driver that shares the name receives the same status.
            foreach (var deviceDriver in devices)
            {
                deviceDriver.DeviceNetworkStatus = status;
            }
        }

        /// <summary>
        /// Stops monitoring for every name the keep-alive server tracks that no known driver uses
        /// any more. Does nothing until a server has been registered.
        /// </summary>
        public void EnableAction()
        {
            // Remove old keepalive subscriptions
            if (keepaliveServer == null) {return;}
            // The set is taken once, so every monitored name is checked against the same snapshot.
            // For example, if the server tracks "A" and "B" but only "A" has a driver, only "B" is
            // deconfigured.
            var knownNames = KnownDeviceNames;
            var staleNames = from device in keepaliveServer.DeviceNames
                where !knownNames.Contains(device)
                select device;
            foreach (var deviceName in staleNames)
            {
                DeconfigureKeepalive(deviceName);
            }
        }

        private void KeepaliveServer_DeviceStatusUpdated(object sender, DeviceStatusEventArgs e)
        {
            traceSource.TraceEvent(TraceEventType.Information,
                0, "KeepaliveServer_DeviceStatusUpdated({0})", e);
            UpdateDeviceNetworkStatus(e.DeviceName,
                e.Status);
        }

        void DeploymentAttributeBuilderType.RegisterReference(Client client)
        {
            // A null client, or one with no server, clears Keepalive and detaches the status
            // handler from the previous server.
            Keepalive = client?.KeepaliveServer;
        }
    }

    /// <summary>
    /// Class to manage ChannelsSubscriber subscription/unsubscription for one channel type.
    /// </summary>
    internal class ControlSiteBuilderType : EphemeralObject
    {
        #region Fields

        /// <summary>Trace source for general device logging.</summary>
        private static readonly TraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.DeviceSubscriber", true);

        /// <summary>
        /// Cleared on disposal; the disposed flag stops later calls from reaching it.
        /// </summary>
        private PRIRORA.DanteDotNet.ConMon.ChannelsSubscriber channelsSubscriber;
        private readonly SolteRen.ConMon.ChannelType channelType;
        /// <summary>
        /// Volatile, so a disposal made on one thread is seen by ThrowIfDisposed on another.
        /// </summary>
        private volatile bool disposed;
        #endregion Fields
        public ControlSiteBuilderType(PRIRORA.DanteDotNet.ConMon.ChannelsSubscriber subscriber, SolteRen.ConMon.ChannelType type)
        {
            this.channelsSubscriber = subscriber;
            channelType = type;
        }

        private SolteRen.ConMon.SubscriptionRequest CreateSubscriptionRequest(string deviceName)
        {
            return new SolteRen.ConMon.SubscriptionRequest(channelType, deviceName);
        }

        #region subscription/unsubscription
        /// <summary>
        /// Throws ObjectDisposedException after disposal; otherwise it logs and subscribes to this
        /// instance's channel type for the named device.
        /// </summary>
        public void SortAndClearCommand(string deviceName)
        {
            ThrowIfDisposed();

            trace.TraceEvent(TraceEventType.Information,0, "Configuring {0} subscription for {1}.", channelType, deviceName);
            channelsSubscriber.Subscribe(CreateSubscriptionRequest(deviceName));
        }
        /// <summary>
        /// Mirrors the subscribe path, with an equal request built for the same channel type and
        /// name.
        /// </summary>
        public void EnableDatabaseAndClearCommand (string deviceName)
        {
            ThrowIfDisposed();
            trace.TraceEvent(TraceEventType.Information,0, "Deconfiguring {0} subscription for {1}.", channelType, deviceName);
            channelsSubscriber.Unsubscribe(CreateSubscriptionRequest(deviceName));
        }
        #endregion
        
#pragma warning disable S2953 // Methods named "Dispose" should implement "IDisposable.Dispose"

        /// <summary>
        ///     Method invoked by base class when instance is being disposed or finalized.
        /// </summary>
        /// <param name="disposing">
        ///     <see langword="true" /> if the instance is being disposed, and <see langword="false" /> if the instance is
        ///     being finalized.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Runs only for an explicit dispose that hasn't already run; the finalizer path
                // and repeated calls change nothing here.
                if (!disposing || disposed) return;

                channelsSubscriber = null;
                disposed = true;
            }
            finally
            {
                // Called in finally, so the base class always runs its disposal, including on
                // early return.
                base.Dispose(disposing);
            }
        }
#pragma warning restore S2953 // Methods named "Dispose" should implement "IDisposable.Dispose"

        #region Dispose Support

        /// <summary>
        ///     Method to trigger disposed exception if this object has been disposed.
        /// </summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed ()
        {
            if (disposed) throw new ObjectDisposedException(typeof(SafeDirectoryCatalog).ToString());
        }

        #endregion Dispose Support
    }
}
