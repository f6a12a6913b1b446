/*
 * Builds the routable audio sources and destinations of each added Dante device once its routing
 * host reports it is ready, then raises BuiltRoutableSourcesAndDests with the result.
 * HandleDeviceAdded marks the host as pending and tries to build at once. If the host is not ready
 * yet, the ReadyForAudioRouting handler tries again later. Both paths meet in TryBuildRoutables,
 * where the pendingHosts set, guarded by buildLock, lets only one call build for a given host.
 */
namespace PRIRORA.TempestDante.IODevice.Routing.Construction
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    ///     A builder for routable audio objects for a Dante device.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SourceDestAutoBuilder : DeviceComponentBuilder
    {
        [Import]
        private DanteIORegistry ioRegistry;

        private readonly object buildLock = new object();

        /// <summary>
        /// Holds hosts that are added but not yet built. The building call removes the entry, and
        /// it stays while the host is not ready or lacks a routing device or driver.
        /// </summary>
        private readonly HashSet<DanteRoutingDeviceHost> pendingHosts = new HashSet<DanteRoutingDeviceHost>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="SourceDestAutoBuilder" /> class.
        /// </summary>
        public SourceDestAutoBuilder()
        {
        }

        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);

            var deviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            lock (this.buildLock)
            {
                this.pendingHosts.Add(deviceHost);
            }

            // Subscribing before the first attempt means a ready signal raised between the
            // readiness check and the subscription is not lost; a successful attempt unsubscribes
            // straight away.
            deviceHost.ReadyForAudioRouting += this.HandleReadyForAudioRouting;
            if (this.TryBuildRoutables(deviceHost))
            {
                deviceHost.ReadyForAudioRouting -= this.HandleReadyForAudioRouting;
            }
        }

        private void HandleReadyForAudioRouting(object sender, System.EventArgs e)
        {
            var deviceHost = (DanteRoutingDeviceHost)sender;
            deviceHost.ReadyForAudioRouting -= this.HandleReadyForAudioRouting;

            // Any false result is raised as an exception, whether it comes from readiness, a
            // missing routing device or a missing driver. A call for a host that is already built
            // returns true and does nothing.
            if (!this.TryBuildRoutables(deviceHost))
            {
                throw new System.InvalidOperationException(
                    "Failed to build routables for device that reported its audio I/O to be built.");
            }
        }


        /// <summary>
        /// Returns false while the host cannot yet be built, and true once the host has been built,
        /// by this call or an earlier one.
        /// </summary>
        private bool TryBuildRoutables(DanteRoutingDeviceHost deviceHost)
        {
            if (!deviceHost.IsReadyForAudioRouting)
            {
                return false;
            }

            var routingDevice = deviceHost.RoutingDevice;
            if (routingDevice == null)
            {
                global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Dante device \"{0}\" is ready for routing but has no Dante routing device; routable audio sources and dests can not be built.",
                    deviceHost);
                return false;
            }

            var deviceDriver = deviceHost.DeviceDriver;
            if (deviceDriver == null)
            {
                return false;
            }

            DeviceAudioSourcesAndDestsEventArgs args;

            lock (this.buildLock)
            {
                // Only the first caller for a pending device builds; a later caller finds it built.
                if (!this.pendingHosts.Remove(deviceHost))
                {
                    return true;
                }

                // Constructing the collection registers each source and dest with ioRegistry.
                // Sources and Dests are read into args before the collection is disposed, and its
                // Dispose only clears the collection's own fields.
                using (var routables = new global::TempestDante.IODevice.Routing.DeviceRoutablesCollection(this.ioRegistry, deviceDriver.DanteDeviceIO))
                {
                    args = new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, routables.Sources, routables.Dests);
                }
            }

            // The event is raised outside the lock, so subscribers do not run while buildLock is
            // held.
            this.OnBuiltRoutableSourcesAndDests(args);

            return true;
        }

        #region Routable Sources/Dests

        /// <summary>
        ///     The built sources and destinations event.
        /// </summary>
        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> BuiltRoutableSourcesAndDests;

        private void OnBuiltRoutableSourcesAndDests(DeviceAudioSourcesAndDestsEventArgs args)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from leaving it null
            // between the check and the call.
            var handler = this.BuiltRoutableSourcesAndDests;
            handler?.Invoke(this, args);
        }

        #endregion
    }
}
