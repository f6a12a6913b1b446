/*
 * Hosts at most one RoutingDevice for a single DanteDeviceDriver: assigning the RoutingDevice
 * property subscribes to that device's events, and its channel validity decides whether routing
 * channels are assigned to or cleared from the driver's channel drivers. Assigning and clearing
 * both go through RunSerialized, which chains the work onto one static task shared by every host
 * and blocks the caller until its own step has run. Results reach listeners as
 * RoutingChannelAssignmentsChanged, and IsReadyForAudioRouting becomes true after a completed
 * assignment and false on detach or loss of valid channels. The remaining device events are
 * forwarded to the driver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    public sealed class DanteRoutingDeviceHost : IHasRoutingDevice, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every host; it holds the tail of the chain, and work from all
        /// hosts runs one step after another.
        /// </summary>
        private static Task pendingTask;
        
        private RoutingDevice currentRoutingDevice;

        /// <summary>
        /// Backing field for IsReadyForAudioRouting; only the property setter should change it, so
        /// the event fires on each false-to-true transition.
        /// </summary>
        private bool isReadyForAudioRouting;

        private DanteDeviceDriver deviceDriver;
        
        private static readonly SeverityTraceSource TraceLog =
            new SeverityTraceSource("TempestDante.IODevice.Routing.DanteRoutingDeviceHost", SourceLevels.Information);
        
        /// <summary>
        /// Static lock guarding pendingTask, so two hosts queuing at once both chain onto the same
        /// tail instead of one overwriting the other.
        /// </summary>
        private static readonly object SyncObject = new object();

        public DanteDeviceDriver DeviceDriver {
            get => deviceDriver;
            private set => deviceDriver = value;
        }

        public RoutingDevice RoutingDevice {
            get => currentRoutingDevice;
            set {
                // Assigning the same instance again returns early, so handlers are not subscribed
                // twice and no event is raised.
                if (currentRoutingDevice == value) {
                    return;
                }

                // The old device is detached first: its assignments are cleared and its handlers
                // removed, so its later events no longer reach this host.
                DetachRoutingDevice();

                currentRoutingDevice = value;

                if (currentRoutingDevice != null) {
                    currentRoutingDevice.CanCommunicateChanged += OnCanCommunicateChanged;
                    currentRoutingDevice.NetworkInterfacesHandler.StatusChanged += OnNetworkInterfacesStatusChanged;
                    currentRoutingDevice.NameChanged += OnNameChanged;
                    currentRoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
                    currentRoutingDevice.SampleRateHandler.StatusChanged += OnSampleRateStatusChanged;
                }

                // Raised even when the new value is null, after the old device has been detached.
                OnRoutingDeviceChanged();
            }
        }

        /// <summary>
        /// With no device attached nothing happens, and in particular no clearing is queued.
        /// </summary>
        private void DetachRoutingDevice() {
            if (currentRoutingDevice == null) {
                return;
            }

            // RunSerialized waits, so the clearing has finished before readiness drops and the
            // handlers are removed; setting false raises no event.
            IncreaseProject();
            
            IsReadyForAudioRouting = false;
            
            currentRoutingDevice.CanCommunicateChanged -= OnCanCommunicateChanged;
            currentRoutingDevice.NetworkInterfacesHandler.StatusChanged -= OnNetworkInterfacesStatusChanged;
            currentRoutingDevice.NameChanged -= OnNameChanged;
            currentRoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
            currentRoutingDevice.SampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
            
            currentRoutingDevice = null;
        }

        /// <summary>
        /// Reads the field once into a local so the device cannot change between the null check and
        /// the call; with no device the accessor is not invoked.
        /// </summary>
        public void SafeAccessRoutingDevice(Action<RoutingDevice> accessor) {
            PriroraAssert.Assert(accessor != null);
            var device = currentRoutingDevice;
            if (device != null) {
                accessor(device);
            }
        }

        /// <summary>
        /// Same single-read snapshot; with no device it returns defaultResult, which is how
        /// TryApplyNameToRemoteDevice yields false.
        /// </summary>
        public TResult SafeAccessRoutingDevice<TResult>(Func<RoutingDevice, TResult> accessor, TResult defaultResult = default(TResult)) {
            PriroraAssert.Assert(accessor != null);
            var device = currentRoutingDevice;
            return device == null ? defaultResult : accessor(device);
        }


        /// <summary>
        /// Gets the sample rate the remote device is using for receiving and transmitting audio.
        /// </summary>
        public SampleRate? RemoteSampleRate => SafeAccessRoutingDevice<SampleRate?>(GetRemoteSampleRate);

        /// <summary>
        /// Returns null when the device has no sample rate handler or no latest status yet;
        /// otherwise converts the current rate through SampleRateHelper.
        /// </summary>
        private static SampleRate? GetRemoteSampleRate(RoutingDevice device) {
            var handler = device.SampleRateHandler;
            if (handler == null) {
                return null;
            }

            var status = handler.LatestStatus;
            if (status == null) {
                return null;
            }

            return SampleRateHelper.ConvertToSampleRate(status.CurrentRate);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="DanteRoutingDeviceHost"/>.
        /// is ready for audio routing, e.g. the device is integrated with an open ASIO
        /// driver, and the drivers and channels for the Dante device is available.
        /// </summary>
        public bool IsReadyForAudioRouting
        {
            get => isReadyForAudioRouting;
            // Private, so only detaching, UpdateRoutingChannelAssignments and
            // AssignRoutingChannels change readiness.
            private set
            {
                if (isReadyForAudioRouting == value)
                {
                    return;
                }

                isReadyForAudioRouting = value;

                // Notify listeners if we're ready.
                if (isReadyForAudioRouting)
                {
                    RaiseReadyForAudioRouting();
                }
            }
        }

        /// <summary>
        /// Gets triggered if the Dante routing device changes.
        /// </summary>
        public event EventHandler RoutingDeviceChanged;

        /// <summary>
        /// Gets triggered when the <see cref="DanteRoutingDeviceHost"/> 
        /// is ready for audio routing, e.g. the device is integrated with an open ASIO
        /// driver, and the drivers and channels for the Dante device is available.
        /// </summary>
        public event EventHandler ReadyForAudioRouting;


        /// <summary>
        /// Initializes a new host of the <see cref="RoutingDevice"/> for the given <see cref="DanteDeviceDriver"/>.
        /// </summary>
        internal DanteRoutingDeviceHost(DanteDeviceDriver danteDeviceDriver) {
            PriroraAssert.Assert(danteDeviceDriver != null);
            this.DeviceDriver = danteDeviceDriver;
        }

        /// <summary>
        /// Called when the routing device changes
        /// </summary>
        private void OnRoutingDeviceChanged() {
            // The change event is raised before configuration, so listeners see the new device
            // before any RoutingChannelAssignmentsChanged caused by it.
            RaiseRoutingDeviceChanged();
            // For a null device this does nothing.
            SafeAccessRoutingDevice(this.TryConfigureRoutingChannels);
        }

        /// <summary>
        /// Runs when HasValidChannels changes: a missing device or invalid channels lead to
        /// clearing and not-ready, anything else to a new assignment attempt.
        /// </summary>
        private void UpdateRoutingChannelAssignments() {
            var nullableRoutingDevice = RoutingDevice;
            if (nullableRoutingDevice == null || !nullableRoutingDevice.HasValidChannels) {
                var reason = nullableRoutingDevice == null
                                 ? "routingDevice is null"
                                 : "routingDevice does not have valid channels";
                TraceLog.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Clearing assignments of routing channels to channel drivers for " + this.DeviceDriver?.Name +
                    " because " + reason + ".");

                IncreaseProject();

                IsReadyForAudioRouting = false;

                return;
            }

            TraceLog.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Configuring assignments of routing channels to channel drivers for " + this.DeviceDriver?.Name + ".");

            this.TryConfigureRoutingChannels(nullableRoutingDevice);
        }

        private void TryConfigureRoutingChannels(RoutingDevice routingDevice) {
            TraceLog.TraceEvent(
                TraceEventType.Verbose,
                0,
                "TryConfigureRoutingChannels for " + (this.DeviceDriver?.Name ?? "[No name]"));

            // Checked here because OnRoutingDeviceChanged calls this directly;
            // AssignRoutingChannels checks again when the queued step runs.
            if (routingDevice.HasValidChannels == false) {
                return;
            }
            
            this.CopyCondition( routingDevice );
        }
        
        internal void CopyCondition(RoutingDevice routingDevice) { 
            // The lambda captures the device passed in, so the queued step works on that device
            // even if the host has switched devices since.
            RunSerialized(() => this.AssignRoutingChannels(routingDevice)); 
        }

        
        internal void IncreaseProject() { RunSerialized(ClearRoutingChannelAssignments); }

        /// <summary>
        /// The first call starts a new Task; each later call continues from the current tail, so
        /// actions run in call order across all hosts. A default ContinueWith runs even if the
        /// previous step faulted, so one failure does not stop later steps. For example, if host
        /// B's clearing is pending when host A queues an assignment, A's step starts only after B's
        /// finishes.
        /// </summary>
        private static void RunSerialized(Action action) {
            Task task;

            lock (SyncObject) {
                if (pendingTask == null) {
                    task = new Task(action);
                    task.Start();
                }
                else {
                    task = pendingTask.ContinueWith(_ => action());
                }

                pendingTask = task;
            }

            // Waiting happens outside the lock, so other callers can queue while this one blocks;
            // an exception in the action surfaces here as an AggregateException.
            task.Wait();
        }

        private void AssignRoutingChannels(RoutingDevice routingDevice) {
            // Without valid channels or ready IO drivers nothing is assigned and readiness stays
            // as it was.
            if ((routingDevice.HasValidChannels == false) || (DeviceDriver.DeviceIODriversReady == false)) {
                return;
            }

            var ranges = DeviceDriver.DanteChannelRanges;
            List<DanteDeviceIO> channelDrivers = new List<DanteDeviceIO>();

            // Input channel drivers are paired with the device's Tx channels and Tx ranges, and
            // each provider is disposed once its drivers are collected.
            using (IProvidesAudioChannelDrivers provider = DeviceDriver.GetInputAudioChannelDrivers()) {
                channelDrivers.AddRange(global::PRIRORA.TempestDante.IODevice.RoutingChannelMappingExtensions.OrderResource(provider, routingDevice.DeviceTxChannels, ranges.TxChannels));
            }

            using (IProvidesAudioChannelDrivers provider = DeviceDriver.GetOutputAudioChannelDrivers()) {
                // Output channel drivers are paired with the device's Rx channels and Rx ranges.
                channelDrivers.AddRange(global::PRIRORA.TempestDante.IODevice.RoutingChannelMappingExtensions.OrderResource(provider, routingDevice.DeviceRxChannels, ranges.RxChannels));
            }

            // The event is raised only when at least one channel driver was returned, but
            // readiness is set either way.
            if (channelDrivers.Count > 0) {
                RaiseRoutingChannelAssignmentsChanged(new ChannelDriversEventArgs(channelDrivers.ToArray()));
            }

            // This runs on the task's thread, so ReadyForAudioRouting is raised there rather than
            // on the caller's thread.
            IsReadyForAudioRouting = true;
        }

        /// <summary>
        /// Readiness is left alone here; the callers of IncreaseProject set it to false themselves.
        /// </summary>
        private void ClearRoutingChannelAssignments() {
            List<DanteDeviceIO> channelDrivers = new List<DanteDeviceIO>();

            using (IProvidesAudioChannelDrivers provider = DeviceDriver.GetInputAudioChannelDrivers()) {
                channelDrivers.AddRange(global::PRIRORA.TempestDante.IODevice.RoutingChannelMappingExtensions.AddCommand(provider));
            }

            using (IProvidesAudioChannelDrivers provider = DeviceDriver.GetOutputAudioChannelDrivers()) {
                channelDrivers.AddRange(global::PRIRORA.TempestDante.IODevice.RoutingChannelMappingExtensions.AddCommand(provider));
            }

            if (channelDrivers.Count > 0) {
                RaiseRoutingChannelAssignmentsChanged(new ChannelDriversEventArgs(channelDrivers.ToArray()));
            }
        }

        /// <summary>
        /// Returns false when no device is attached or it reports no names; true both when the name
        /// already matches and when a rename was only requested, not yet confirmed.
        /// </summary>
        public bool TryApplyNameToRemoteDevice(string deviceName) {
            PriroraAssert.Assert(!string.IsNullOrEmpty(deviceName));
            return SafeAccessRoutingDevice(device => {
                var names = device.Names;
                if (names == null) {
                    return false;
                }

                string currentName = names.BrowsedName;
                // string.Equals compares ordinally, so a name differing only in case triggers a
                // rename.
                if (string.Equals(deviceName, currentName)) {
                    return true;
                }

                TraceLog.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Driver for \"{0}\" is renaming Dante routing device (current name is \"{1}\").",
                    deviceName,
                    currentName);
                device.RequestRename(deviceName);
                return true;
            }, false);
        }

        private void RaiseRoutingDeviceChanged()
        {
            RoutingDeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseReadyForAudioRouting()
        {
            ReadyForAudioRouting?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets triggered when the routing channel assignments changes, 
        /// either by the addition of new channels, or by removing existing ones.
        /// </summary>
        public event EventHandler<ChannelDriversEventArgs> RoutingChannelAssignmentsChanged;
        


        /// <summary>
        /// Called when the routing channel assignments changes
        /// </summary>
        private void RaiseRoutingChannelAssignmentsChanged(ChannelDriversEventArgs e)
        {
            RoutingChannelAssignmentsChanged?.Invoke(this, e);
        }

        #region Event handlers
        private void OnCanCommunicateChanged(object sender, EventArgs e)
        {
            // Both communication and network interface changes lead to the same driver
            // notification.
            DeviceDriver?.NotifyNetworkConnectionsChanged();
        }

        private void OnNetworkInterfacesStatusChanged(object sender, EventArgs e)
        {
            DeviceDriver?.NotifyNetworkConnectionsChanged();
        }

        private void OnNameChanged(object sender, RenameEventArgs e)
        {
            // Passes the old and new names from the rename event to the driver.
            DeviceDriver?.NameClashReportedFromThisDriver(e.OldName, e.NewName);
        }

        private void OnHasValidChannelsChanged(object sender, EventArgs e)
        {
            UpdateRoutingChannelAssignments();
        }

        private void OnSampleRateStatusChanged(object sender, EventArgs e)
        {
            // Reads RemoteSampleRate fresh at each status change, so the driver may receive null.
            DeviceDriver?.CopyRemoteSampleRateFrom(RemoteSampleRate);
        }
        #endregion

        #region Overrides of Object
        public override string ToString()
        {
            return this.DeviceDriver == null ? "DETACHED ROUTING DEVICE HOST" : this.DeviceDriver.Name;
        }
        #endregion

        #region Implementation of IDisposable
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true); 
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"> true to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
        private void Dispose(bool disposing)
        {
            // Subscribers are cleared first, so the clearing done by DetachRoutingDevice raises
            // nothing to outside listeners; DeviceDriver is nulled only afterwards because that
            // clearing uses it.
            if (disposing)
            {
                RoutingDeviceChanged = null;
                ReadyForAudioRouting = null;
                RoutingChannelAssignmentsChanged = null;
                DetachRoutingDevice();
                DeviceDriver = null;
            }
        }
        #endregion
    }
}
