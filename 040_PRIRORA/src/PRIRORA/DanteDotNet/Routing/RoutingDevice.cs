using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Reflection;
using SolteRen;
using SolteRen.ConMon;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// A Dante device opened for routing. Its requests to the Dante API are queued on the owning
    /// <see cref="Devices"/> and submitted on the runtime thread; its state follows the Dante
    /// API's, and what the network browser reports about the device (its name, its network status)
    /// is applied to it. Control messages to the device go through the ConMon client.
    /// </summary>
    public class RoutingDevice : Device
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("RoutingDevice", SourceLevels.Information);

        /// <summary>
        /// Requests the Dante API has not answered within this time are cancelled as timed out.
        /// </summary>
        private const ulong RequestTimeoutMs = 10000;

        private static readonly List<RoutingDevice> all = new List<RoutingDevice>();

        private readonly Devices devices;

        static RoutingDevice()
        {
            SetTrace(Trace);
        }

        public RoutingDevice(Devices devices)
            : base(devices)
        {
            this.devices = devices;
            ClockingStatusHandler = new DeviceClockingStatusHandler(this, Trace);
            SwitchVlanConfigHandler = new DeviceSwitchVlanConfigHandler(this, Trace);
            NetworkInterfacesHandler = new DeviceNetworkInterfacesHandler(this, Trace);
            SampleRateHandler = new DeviceSampleRateHandler(this, Trace);
            ManufacturerVersionsHandler = new DeviceManufacturerVersionsHandler(this, Trace);
            DeviceTxChannels = new DeviceTxChannels(GetTxChannelHandles);
            DeviceRxChannels = new DeviceRxChannels(GetRxChannelHandles);
            lock (all)
            {
                all.Add(this);
            }
        }

        /// <summary>
        /// A snapshot of the routing devices that have not been disposed.
        /// </summary>
        public static RoutingDevice[] All
        {
            get
            {
                lock (all)
                {
                    return all.ToArray();
                }
            }
        }

        /// <summary>
        /// A snapshot of the routing devices that have not been disposed, as <see cref="All"/>.
        /// </summary>
        public static RoutingDevice[] GetAllRoutingDevices() => All;

        /// <summary>
        /// The routing devices that are open (not disposed and not closed).
        /// </summary>
        public static IEnumerable<RoutingDevice> GetAllOpenRoutingDevices()
        {
            return All.Where(device => device.IsOpen);
        }

        /// <summary>
        /// The device's clocking status, read and changed through control messages.
        /// </summary>
        public DeviceClockingStatusHandler ClockingStatusHandler { get; }

        /// <summary>
        /// The device's switch and VLAN configuration, read and changed through control messages.
        /// </summary>
        public DeviceSwitchVlanConfigHandler SwitchVlanConfigHandler { get; }

        /// <summary>
        /// The device's connections on the local network interfaces and its interface status.
        /// </summary>
        public DeviceNetworkInterfacesHandler NetworkInterfacesHandler { get; }

        /// <summary>
        /// The device's sample rate, read and changed through control messages.
        /// </summary>
        public DeviceSampleRateHandler SampleRateHandler { get; }

        /// <summary>
        /// The device's manufacturer and versions, read through control messages.
        /// </summary>
        public DeviceManufacturerVersionsHandler ManufacturerVersionsHandler { get; }

        /// <summary>
        /// The device's transmit channels, obtained once the Dante API has listed them.
        /// </summary>
        public DeviceTxChannels DeviceTxChannels { get; }

        /// <summary>
        /// The device's receive channels, obtained once the Dante API has listed them.
        /// </summary>
        public DeviceRxChannels DeviceRxChannels { get; }

        /// <summary>
        /// True while the device is active: the Dante API has queried it, so its channels are
        /// known. It drops when the device leaves the active state (closes, loses the device or
        /// reopens).
        /// </summary>
        public bool HasValidChannels { get; private set; }

        /// <summary>
        /// Raised after <see cref="HasValidChannels"/> changed.
        /// </summary>
        public event EventHandler HasValidChannelsChanged;

        /// <summary>
        /// Raised after <see cref="Device.CanCommunicate"/> changed.
        /// </summary>
        public event EventHandler CanCommunicateChanged;

        /// <summary>
        /// Raised after the device was reopened under another name than the one it had.
        /// </summary>
        public event EventHandler<RenameEventArgs> NameChanged;

        /// <summary>
        /// Raised when the device is about to be reopened.
        /// </summary>
        public event EventHandler Reopening;

        /// <summary>
        /// Raised when the device's handle is being closed, before its requests are dropped and
        /// its channels invalidated.
        /// </summary>
        public event EventHandler Closing;

        /// <summary>
        /// The network status the browser last reported for the device.
        /// </summary>
        public NodeNetworkStatus NodeNetworkStatus { get; private set; }

        /// <summary>
        /// The device as the browser last reported it; null once the browser has lost it.
        /// </summary>
        public SolteRen.Browsing.Device BrowsedDevice { get; private set; }

        /// <summary>
        /// Opens the device on the runtime thread; the request's callback tells the outcome.
        /// </summary>
        public void RequestOpenRemote(OpenRemoteRequest request)
        {
            devices.EnqueueWork(this.GetMethodInvoker(nameof(OpenRemote), request), IntPtr.Zero);
        }

        public void ApplyNetworkStatus(NodeNetworkStatus nodeNetworkStatus)
        {
            if (NodeNetworkStatus != nodeNetworkStatus)
            {
                TraceEvent(TraceEventType.Information, 0, "\"{0}\": network status {1} -> {2}", DebugName, NodeNetworkStatus, nodeNetworkStatus);
                NodeNetworkStatus = nodeNetworkStatus;
            }
        }

        /// <summary>
        /// Follows the browsed device: when the browser reports it under another name than the one
        /// the device was opened with, the device is reopened under the new name.
        /// </summary>
        internal void HandleBrowserEvent(Browser.WorkItemEvent browserEvent, SolteRen.Browsing.Device browsedDevice)
        {
            if (browserEvent == Browser.WorkItemEvent.NodeRemoved)
            {
                BrowsedDevice = null;
                return;
            }

            BrowsedDevice = browsedDevice;
            string browsedName = Names.BrowsedName;
            if (IsOpen && !string.IsNullOrEmpty(browsedName) && !string.Equals(browsedName, browsedDevice.Name))
            {
                TraceEvent(TraceEventType.Information, 0, "\"{0}\": browsed as \"{1}\", reopening", DebugName, browsedDevice.Name);
                RequestReopenRemote(browsedDevice.Name);
            }
        }

        /// <summary>
        /// Cancels the requests the Dante API has left unanswered for too long; true if there were
        /// any.
        /// </summary>
        public bool CancelTimedOutRequests(out uint requestCount)
        {
            requestCount = 0;
            foreach (Request request in GetAllActiveRequests())
            {
                if (request.Age > RequestTimeoutMs)
                {
                    CancelRequest(request, true);
                    requestCount++;
                }
            }

            return requestCount > 0;
        }

        /// <summary>
        /// Sends a control message to the device through the ConMon client; false if there is no
        /// client to send it.
        /// </summary>
        public bool SendControlMessage(TxMessage message, string context)
        {
            ConMon.Client client = ConMonClientProvider.Instance.Client;
            if (client == null)
            {
                TraceEvent(TraceEventType.Warning, 0, "\"{0}\": no ConMon client to send {1} ({2})", DebugName, message, context);
                message.Dispose();
                return false;
            }

            var request = new TxMessageRequest(message);
            request.Callback = sent =>
            {
                if (!sent.WasSuccessful)
                {
                    TraceEvent(TraceEventType.Warning, 0, "\"{0}\": sending {1} ({2}) failed: {3}", DebugName, sent.Message, context, sent.ErrorString);
                }
            };
            client.RequestSendControlMessage(request);
            return true;
        }

        /// <summary>
        /// The device reported another preferred master setting than before.
        /// </summary>
        internal void HandlePreferredMasterChanged(ClockingStatus previousStatus)
        {
            TraceEvent(TraceEventType.Information, 0, "\"{0}\": preferred master changed from {1}", DebugName, previousStatus.PreferredMaster);
        }

        /// <summary>
        /// The device's addresses changed on these networks: it is reopened so that its
        /// connections are made again on the new addresses.
        /// </summary>
        internal void ReconnectConnections(PerNetworkResources<DeviceConnection> changedConnections)
        {
            TraceEvent(TraceEventType.Information, 0, "\"{0}\": readdressed on {1}, reconnecting", DebugName, changedConnections);
            RequestReopenRemote(Names.BrowsedName);
        }

        /// <summary>
        /// Renames the device on the network, on the runtime thread; the device is opened again
        /// under the new name and <see cref="NameChanged"/> tells the change.
        /// </summary>
        public void RequestRename(string newName)
        {
            devices.EnqueueWork(this.GetMethodInvoker(nameof(RenameRemote), new RenameRemoteRequest(newName, ResolvedInManagedDomain)), DapiResourceId);
        }

        /// <summary>
        /// Queues a request of one of the device's channels: the channel's named method takes it
        /// on the runtime thread.
        /// </summary>
        internal bool EnqueueChannelWork(Channel channel, string methodName, Request request)
        {
            devices.EnqueueWork(channel.GetMethodInvoker(methodName, request), DapiResourceId);
            return true;
        }

        /// <summary>
        /// Subscribes the receive channel to the subscription's transmit channel (the blank one clears it),
        /// on the runtime thread; a failure is traced.
        /// </summary>
        public void SetSubscription(RxChannel rxChannel, DanteSubscription subscription)
        {
            var request = new BatchDanteSubscriptionRequest(new Dictionary<SolteRen.Routing.RxChannel, DanteSubscription> { { rxChannel, subscription } });
            request.Callback = done =>
            {
                if (!done.WasSuccessful)
                {
                    TraceEvent(TraceEventType.Warning, 0, "\"{0}\": subscribing {1} to {2} failed: {3}", DebugName, rxChannel, subscription, done.ErrorString);
                }
                done.Dispose();
            };
            devices.EnqueueWork(this.GetMethodInvoker(nameof(SetSubscriptions), request), DapiResourceId);
        }

        /// <summary>
        /// Subscribes the receive channel to a slot of an RENSAVIA67 flow, on the runtime thread; a failure
        /// is traced.
        /// </summary>
        public void SetSubscription(RxChannel rxChannel, Rensavia67Subscription subscription)
        {
            var request = new Rensavia67SubscriptionRequest(rxChannel, subscription);
            request.Callback = done =>
            {
                if (!done.WasSuccessful)
                {
                    TraceEvent(TraceEventType.Warning, 0, "\"{0}\": subscribing {1} to {2} failed: {3}", DebugName, rxChannel, subscription, done.ErrorString);
                }
            };
            rxChannel.RequestSetRensavia67Subscription(request);
        }

        private void RequestReopenRemote(string browsedName)
        {
            Reopening?.Invoke(this, EventArgs.Empty);
            devices.EnqueueWork(this.GetMethodInvoker(nameof(ReopenRemote), new ReopenRemoteRequest(browsedName, ResolvedInManagedDomain)), DapiResourceId);
        }

        protected override void UpdateState(int stateUpdateReason, object stateUpdateData)
        {
            if (stateUpdateData is DeviceState newState)
            {
                SetState(newState, stateUpdateData);
            }
        }

        protected override void HandleStateChanged(DeviceState oldState, DeviceState newState)
        {
            base.HandleStateChanged(oldState, newState);

            bool hasValidChannels = newState == DeviceState.Active;
            if (HasValidChannels != hasValidChannels)
            {
                HasValidChannels = hasValidChannels;
                HasValidChannelsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void PerformCloseActions()
        {
            Closing?.Invoke(this, EventArgs.Empty);
            base.PerformCloseActions();
        }

        protected override void HandleCanCommunicateChanged()
        {
            CanCommunicateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void HandleRenamed(string oldName)
        {
            TraceEvent(TraceEventType.Information, 0, "\"{0}\": renamed from \"{1}\"", DebugName, oldName);
            NameChanged?.Invoke(this, new RenameEventArgs(oldName, Names.BrowsedName));
        }

        protected override void EnterState(DeviceState currState, DeviceState nextState, object stateUpdateData)
        {
            TraceEvent(TraceEventType.Verbose, 0, "\"{0}\": {1} -> {2}", DebugName, currState, nextState);
        }

        protected override void ExitState(DeviceState currState, DeviceState nextState, object stateUpdateData)
        {
        }

        protected override void RefreshTxChannels()
        {
            TraceEvent(TraceEventType.Verbose, 0, "\"{0}\": TX channels changed ({1})", DebugName, TxChannelCount);
            DeviceTxChannels.Refresh();
        }

        protected override void RefreshRxChannels()
        {
            TraceEvent(TraceEventType.Verbose, 0, "\"{0}\": RX channels changed ({1})", DebugName, RxChannelCount);
            DeviceRxChannels.Refresh();
        }

        protected override void RefreshTxNames()
        {
            TraceEvent(TraceEventType.Verbose, 0, "\"{0}\": TX labels changed", DebugName);
            DeviceTxChannels.RefreshNames();
        }

        protected override void TxChannelMarkStale(uint index)
        {
            TraceEvent(TraceEventType.Verbose, 0, "\"{0}\": TX channel {1} stale", DebugName, index);
            DeviceTxChannels.GetChannelByIndex(index)?.MarkChannelAsStale();
        }

        protected override void RxChannelMarkStale(uint index)
        {
            TraceEvent(TraceEventType.Verbose, 0, "\"{0}\": RX channel {1} stale", DebugName, index);
            DeviceRxChannels.UpdateOnLinkStatus(index);
        }

        protected override void InvalidateAllChannels()
        {
            TraceEvent(TraceEventType.Verbose, 0, "\"{0}\": channels invalidated", DebugName);
            DeviceTxChannels.Invalidate();
            DeviceRxChannels.Invalidate();
        }

        public override string ToString()
        {
            return DebugName;
        }

        protected override void TraceEvent(Enum level, int id, string format, params object[] args)
        {
            Trace.TraceEvent((TraceEventType)level, id, format, args);
        }

        /// <summary>
        /// The interfaces the ConMon manager was configured with, so the device is opened on them;
        /// null (any interface) before they are configured.
        /// </summary>
        protected override ManagerInterface[] FetchConfiguredNetworkInterfaces()
        {
            return NetworkInterfaceManager.ConfiguredNetworkInterfaces;
        }

        /// <summary>
        /// Marks the whole component as stale on the runtime thread, so the Dante API reads it
        /// again.
        /// </summary>
        protected override void RequestUpdateStaleComponent(DeviceComponentId deviceComponentId)
        {
            AddComponentToUpdateBatch(deviceComponentId, new uint[0]);
            devices.EnqueueWork(this.GetMethodInvoker(nameof(MarkComponentsToUpdateAsStale), new BlankRequest()), DapiResourceId);
        }

        /// <summary>
        /// Drops the device's queued work and tells the devices' listeners it is gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            bool wasListed;
            lock (all)
            {
                wasListed = all.Remove(this);
            }

            if (disposing && wasListed)
            {
                ClockingStatusHandler.Dispose();
                SwitchVlanConfigHandler.Dispose();
                NetworkInterfacesHandler.Dispose();
                SampleRateHandler.Dispose();
                ManufacturerVersionsHandler.Dispose();
                devices.RemoveWorkForDevice(DapiResourceId, DebugName);
                Devices.DeviceDestroyed?.Invoke(devices, new RoutingDeviceEventArgs(this));
            }

            base.Dispose(disposing);
        }
    }
}
