using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen.Browsing;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Defines the resources required to run a <see cref="KeepaliveServer" />. Notifies the
    /// outside world of keep-alives and connects the various dependencies.
    /// </summary>
    public class KeepaliveEnvironment
    {
        /// <summary>
        /// Log message accessor.
        /// </summary>
        private readonly TraceSource traceSource;

        /// <summary>
        /// Keep-alive update handler.
        /// </summary>
        private readonly KeepaliveUpdateHandler updateHandler;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="traceSource">The message logger.</param>
        /// <param name="updateHandler">The keep-alive handler.</param>
        public KeepaliveEnvironment(
            TraceSource traceSource,
            KeepaliveUpdateHandler updateHandler)
        {
            // Both dependencies are required for the lifetime of the environment; the server reads
            // them on every status change and never checks them again.
            PriroraAssert.Assert(traceSource != null);
            PriroraAssert.Assert(updateHandler != null);
            this.traceSource = traceSource;
            this.updateHandler = updateHandler;
        }

        /// <summary>
        /// Log message accessor.
        /// </summary>
        public TraceSource TraceSource
        {
            get { return traceSource; }
        }

        /// <summary>
        /// Keep-alive update handler.
        /// </summary>
        public KeepaliveUpdateHandler UpdateHandler
        {
            get { return updateHandler; }
        }
    }

    /// <summary>
    /// Observes keepalives on Dante network devices. Keeps track of known/unknown/offline devices.
    /// </summary>
    public sealed class KeepaliveServer : IDisposable
    {
        /// <summary>
        /// Delay in milliseconds for timer firing on device offline notification.
        /// </summary>
        private const Int32 DeviceOfflineDelayMS = 15000;

        /// <summary>
        /// ConMon client accessor.
        /// </summary>
        private ConMon.Client _conMonClient;

        /// <summary>
        /// Keep-alive context within which this instance is bounded.
        /// </summary>
        private readonly KeepaliveEnvironment _environment;

        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private volatile bool _disposed;

        /// <summary>
        /// Guard lock on <see cref="deviceDictionaryByName" />, used to control access to device
        /// information.
        /// </summary>
        /// <remarks>
        /// All changes to <see cref="deviceDictionaryByName" /> or changes to
        /// the contents of that dictionary must happen only when this lock has been acquired.
        /// </remarks>
        private readonly object deviceDictionaryGuardLock = new object();

        /// <summary>
        /// Dictionary of devices referenced by device names.
        /// </summary>
        private readonly Dictionary<String, DeviceToken> deviceDictionaryByName =
            new Dictionary<String, DeviceToken>();

        /// <summary>
        /// Flag to indicate whether a Dante connection is available.
        /// </summary>
        private bool _danteNetworkConnectionAvailable = true;
        
        /// <summary>
        /// Called when device status has been updated.
        /// </summary>
        public event EventHandler<DeviceStatusEventArgs> DeviceStatusUpdated;

        /// <summary>
        /// Creates a <see cref="KeepaliveServer" /> instance.
        /// </summary>
        /// <param name="conMonClient">The ConMon client to use.</param>
        /// <param name="environment">The <see cref="KeepaliveEnvironment" /> to use.</param>
        internal KeepaliveServer(ConMon.Client conMonClient, KeepaliveEnvironment environment)
        {
            // The constructor wires the instance to the client immediately, so the client must be
            // ready to accept event handlers and a monitoring request before this runs.
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
            PriroraAssert.Assert(environment != null, "environment != null");

            this._conMonClient = conMonClient;
            this._environment = environment;

            // Disconnection pushes every monitored device to Unknown; Dispose removes this handler
            // again.
            this._conMonClient.Disconnected += this.ConMonClient_Disconnected;

            // Keep-alive status arrives only through this event, so it is hooked up before
            // monitoring messages are requested, and no early change is missed.
            SubscribeToConfiguredChannelSubscriptionNotifications();

            // Asks for receive-side keep-alive monitoring messages; DisposePrivate sends the
            // matching request with false.
            RequestMonitoringMessages(true);
        }

        /// <summary>
        /// Log message accessor.
        /// </summary>
        private TraceSource Log
        {
            get { return _environment.TraceSource; }
        }

        /// <summary>
        /// Makes a keep-alive subscription request for the device with the given name.
        /// </summary>
        /// <param name="deviceName">The network device name.</param>
        /// <returns>A keep-alive subscription.</returns>
        private static SubscriptionRequest MakeKeepaliveSubscriptionRequest(string deviceName)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            return new SubscriptionRequest(ChannelType.KeepAlive, deviceName);
        }

        /// <summary>
        /// Indicates whether the subscription is on the keep-alive channel.
        /// </summary>
        /// <param name="subscription">The network device subscription to evaluate.</param>
        /// <returns>True if it is a keep-alive subscription, else false.</returns>
        private static bool IsDesiredSubscription(ClientSubscription subscription)
        {
            PriroraAssert.Assert(subscription != null, "subscription != null");
            return subscription.Channel == ChannelType.KeepAlive;
        }

        /// <summary>
        /// Converts a keep-alive rx status to a device network status.
        /// </summary>
        /// <param name="rxStatus">The keep-alive rx status to be converted.</param>
        /// <returns>The device network status.</returns>
        private DeviceNetworkStatus ConvertConMonRxStatusToDeviceNetworkStatus(RxStatus rxStatus)
        {
            // Every RxStatus that cannot prove the device is present or absent maps to Unknown,
            // and a value added to the enum later reaches the default branch and throws.
            switch (rxStatus)
            {
                case RxStatus.None:
                case RxStatus.Preparing:
                case RxStatus.Resolved:
                case RxStatus.Unresolved:
                case RxStatus.Policy:
                case RxStatus.CommsError:
                case RxStatus.InvalidReply:
                case RxStatus.TxNoChannel:
                    return DeviceNetworkStatus.Unknown;
                case RxStatus.NoConnection:
                    // NoConnection means Offline only while the local Dante link is up; with the
                    // link down, the device's absence says nothing about the device, so it stays
                    // Unknown.
                    return _danteNetworkConnectionAvailable
                        ? DeviceNetworkStatus.Offline
                        : DeviceNetworkStatus.Unknown;
                case RxStatus.Unicast:
                case RxStatus.Multicast:
                case RxStatus.Domain:
                    return DeviceNetworkStatus.Online;
                default:
                    throw new ArgumentOutOfRangeException("rxStatus");
            }
        }
        
        /// <summary>
        /// Fetches a device by its name.
        /// </summary>
        /// <param name="name">The device name we want to fetch the device for.</param>
        /// <returns>The corresponding <see cref="Device"/>.</returns>
        private static Device FetchDevice(string name)
        {
            // Extension lookup by name; the caller in SetDeviceNetworkStatusIfNeeded tolerates a
            // null result.
            return DeviceExtensions.GetDevice(name);
        }

        /// <summary>
        /// Returns a snapshot of the names of all devices currently being monitored.
        /// </summary>
        /// <returns>The device names.</returns>
        public String[] DeviceNames
        {
            get
            {
                lock (deviceDictionaryGuardLock)
                {
                    // ToArray copies the keys under the lock, so callers may enumerate the result
                    // while other threads add or remove devices.
                    return deviceDictionaryByName.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Fetch the device network status for the device with the given name, or null if unknown.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns>The <see cref="DeviceNetworkStatus" /> for the specified device, or null if
        /// monitoring was never started.</returns>
        public DeviceNetworkStatus? GetDeviceNetworkStatus(string deviceName)
        {
            PriroraAssert.Assert(!String.IsNullOrEmpty(deviceName), "!string.IsNullOrEmpty(deviceName)");

            RxStatus? rxStatus = FetchKeepaliveRxStatus(deviceName);
            return rxStatus == null ? null : (DeviceNetworkStatus?)ConvertConMonRxStatusToDeviceNetworkStatus(rxStatus.Value);
        }

        /// <summary>
        /// Fetch the keep-alive rx status for the device with the given name.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns>The <see cref="RxStatus" /> for the specified device, or null if monitoring was never
        /// started.</returns>
        private RxStatus? FetchKeepaliveRxStatus(string deviceName)
        {
            ClientSubscription clientSubscription = FetchKeepaliveSubscription(deviceName);
            return clientSubscription == null ? null : (RxStatus?)clientSubscription.RxStatus;
        }

        /// <summary>
        /// Find any existing client subscription for the device represented by the specified <paramref name="deviceName"/>.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns>The client subscription.</returns>
        private ClientSubscription FetchKeepaliveSubscription(string deviceName)
        {
            PriroraAssert.Assert(!String.IsNullOrEmpty(deviceName), "!string.IsNullOrEmpty(deviceName)");

            // Returns null for unmonitored names even if the client still holds a keep-alive
            // subscription for them, so GetDeviceNetworkStatus reports null rather than a stale
            // status.
            if (!IsMonitoringDevice(deviceName))
            {
                return null;
            }

            // The first keep-alive subscription whose device name matches by ordinal comparison
            // wins; names differing only in case are distinct devices.
            return this._conMonClient
                .ConfiguredChannelSubscriptions
                .AllSubscriptions
                .Where(IsDesiredSubscription)
                .FirstOrDefault(s => String.Equals(s.DeviceName, deviceName));
        }

        /// <summary>
        /// Begin monitoring keep-alives on the device with the given name.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns>
        /// <c>true</c> on success, else <c>false</c> if monitoring of the specified device was already started or
        /// some error occurred.
        /// </returns>
        public bool StartMonitoringDevice(string deviceName)
        {
            bool success = false;

            lock (this.deviceDictionaryGuardLock)
            {
                // A name already in the dictionary is rejected before any subscribe call, so one
                // name never gets two subscriptions or two tokens.
                if (this.deviceDictionaryByName.ContainsKey(deviceName))
                {
                    Log.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "{0}: Monitoring of \"{1}\" has already been started.",
                        "KeepaliveServer.StartMonitoringDevice",
                        deviceName);
                    return false;
                }

                // The token is added only after the subscribe call succeeds, so the dictionary
                // never holds a device without a subscription. The call runs while the lock is
                // held.
                if (this._conMonClient.ChannelsSubscriber.Subscribe(MakeKeepaliveSubscriptionRequest(deviceName)))
                {
                    success = true;
                    this.deviceDictionaryByName.Add(deviceName, new DeviceToken());
                }
            }

            // Logging happens after the lock is released so the trace listeners never run while
            // the dictionary is locked.
            if (success)
            {
                Log.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0}: Monitoring of \"{1}\" started.",
                    "KeepaliveServer.StartMonitoringDevice",
                    deviceName);
                return true;
            }
            else
            {
                Log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "{0}: Monitoring of \"{1}\" not started; ConMon client failed to subscribe keepalive.",
                    "KeepaliveServer.StartMonitoringDevice",
                    deviceName);
                return false;
            }
        }

        /// <summary>
        /// Stop monitoring keep-alives on the device with the given name.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns>
        /// <c>true</c> on success, else <c>false</c> if monitoring of the specified device was never started or
        /// some error occurred.
        /// </returns>
        public bool StopMonitoringDevice(string deviceName)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");

            bool success = false;

            lock (this.deviceDictionaryGuardLock)
            {
                if (!this.deviceDictionaryByName.ContainsKey(deviceName))
                {
                    Log.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "{0}: Monitoring of \"{1}\" was never started.",
                        "KeepaliveServer.StopMonitoringDevice",
                        deviceName);
                    return false;
                }

                // If the unsubscribe call fails, the device stays in the dictionary and its
                // pending offline timer keeps running.
                if (this._conMonClient.ChannelsSubscriber.Unsubscribe(MakeKeepaliveSubscriptionRequest(deviceName)))
                {
                    success = true;
                    // The timer is cancelled before the token is removed; once the token is gone,
                    // CancelDeferOfflineTimer can no longer find the timer to dispose it.
                    CancelDeferOfflineTimer(deviceName);
                    this.deviceDictionaryByName.Remove(deviceName);
                }
            }

            if (success)
            {
                Log.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0}: Monitoring of \"{1}\" stopped.",
                    "KeepaliveServer.StopMonitoringDevice",
                    deviceName);
                return true;
            }
            else
            {
                Log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "{0}: Monitoring of \"{1}\" not stopped; ConMon client failed to unsubscribe keepalive.",
                    "KeepaliveServer.StopMonitoringDevice",
                    deviceName);
                return false;
            }
        }

        /// <summary>
        /// Returns a value indicating whether keep-alives are being monitored on the device with the
        /// given name.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns><c>true</c> if we are monitoring the specified device, else <c>false</c>.</returns>
        public bool IsMonitoringDevice(string deviceName)
        {
            lock (this.deviceDictionaryGuardLock)
            {
                return this.deviceDictionaryByName.ContainsKey(deviceName);
            }
        }

        /// <summary>
        /// Informs the <see cref="KeepaliveServer" /> that a Dante network connection is either available or not
        /// available. When a Dante connection is not available all currently monitored devices will be considered
        /// unknown (unless they were already flagged offline).
        /// When a Dante connection is available a callback will be invoked on all active keep-alive subscriptions for
        /// which the current rx status is <see cref="RxStatus.NoConnection" />.  Such callback calls are simulated
        /// within the context of this method. This simulation is particularly important so that devices previously
        /// flagged as offline will get updated when a Dante network connection goes from being unavailable to
        /// becoming available.
        /// </summary>
        /// <param name="available">Indicate whether a Dante network connection is available.</param>
        /// <remarks>
        /// The caller is responsible for ensuring that this method is only called when there was a corresponding Dante
        /// connection state transition. E.g. network cable plugged in / unplugged.
        /// </remarks>
        public void InformDanteNetworkConnectionAvailable(bool available)
        {
            // Repeating the current value returns early, so devices are not re-evaluated when
            // nothing changed.
            if (this._danteNetworkConnectionAvailable == available)
            {
                return;
            }

            // This flag must be set before the loop below, because
            // ConvertConMonRxStatusToDeviceNetworkStatus reads it to decide between Offline and
            // Unknown.
            this._danteNetworkConnectionAvailable = available;

            if (this._danteNetworkConnectionAvailable)
            {
                Log.TraceInformation("Informed that a Dante connection is available");
            }
            else
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "Informed that a Dante connection is not available");
            }

            // Lock the dictionary as we enumerate over it, as both operations can take a while.
            lock (this.deviceDictionaryGuardLock)
            {
                // ToList snapshots the matching names first; AdjustDeviceNetworkStatus may change
                // tokens while the dictionary is being enumerated. Only NoConnection devices are
                // touched, because they are the only status whose meaning depends on the link.
                // Going down turns them Unknown at once. Going up starts the deferred offline
                // timer.
                foreach (string deviceName in
                this.deviceDictionaryByName.Keys
                    .Where(this.DeviceNameHasNoConnectionKeepaliveSubscription)
                    .ToList())
                {
                    this.AdjustDeviceNetworkStatus(
                        deviceName,
                        this.ConvertConMonRxStatusToDeviceNetworkStatus(RxStatus.NoConnection),
                        $"InformDanteNetworkConnectionAvailable({available})");
                }
            }
        }

        /// <summary>
        /// Subscribe to ConfiguredChannelSubscription.SubscriptionStatusChanged.
        /// </summary>
        private void SubscribeToConfiguredChannelSubscriptionNotifications()
        {
            ConfiguredChannelSubscriptions configuredChannelSubscriptions =
                this._conMonClient.ConfiguredChannelSubscriptions;
            PriroraAssert.Assert(
                configuredChannelSubscriptions != null,
                "configuredChannelSubscriptions != null");
            configuredChannelSubscriptions.SubscriptionStatusChanged +=
                this.ConfiguredChannelSubscriptions_SubscriptionStatusChanged;
        }

        /// <summary>
        /// Request monitoring messages from ConMon.
        /// </summary>
        /// <param name="on">Indicate whether monitoring messages should be turned on or off.</param>
        private void RequestMonitoringMessages(bool on)
        {
            this._conMonClient.MessagingConfiguration.RequestReceiveMonitoringMessages(
                new MonitoringMessageRequest(ChannelType.KeepAlive, ChannelDirection.RX, on));
        }

        /// <summary>
        /// Called on disconnection with ConMon, indicates that ConMon is terminating. All monitored devices
        /// are set to an unknown network status.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="empty">Event args.</param>
        private void ConMonClient_Disconnected(object sender, EventArgs empty)
        {
            lock (this.deviceDictionaryGuardLock)
            {
                // With no devices there is nothing to reset, so the method leaves early.
                if (this.deviceDictionaryByName.Count == 0)
                {
                    // There are no devices to inform about being disconnected, all statuses are still unknown.
                    return;
                }
                // DeviceNames returns a copy, so adjusting statuses while looping is allowed.
                // Reentering the lock here is fine because Monitor locks are reentrant on the same
                // thread.
                foreach (String deviceName in DeviceNames)
                {
                    this.AdjustDeviceNetworkStatus(deviceName, DeviceNetworkStatus.Unknown, "ConMonClient_Disconnected");
                }
            }
        }

        /// <summary>
        /// Callback invoked when configured channel subscriptions have changed. This method may result in
        /// DeviceStatusUpdate events being raised.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void ConfiguredChannelSubscriptions_SubscriptionStatusChanged(object sender, ClientSubscriptionEventArgs e)
        {
            ClientSubscription subscription = e.Subscription;
            // Non-keep-alive channels share this event and are ignored.
            if (!IsDesiredSubscription(subscription))
            {
                return;
            }

            string deviceName = subscription.DeviceName;
            // A subscription without a device name cannot be matched to a token, so it is dropped.
            if (deviceName == null)
            {
                return;
            }

            DeviceNetworkStatus status = this.ConvertConMonRxStatusToDeviceNetworkStatus(subscription.RxStatus);
            this.AdjustDeviceNetworkStatus(deviceName, status, $"SubscriptionStatusChanged({subscription.RxStatus} => {status})");
        }

        /// <summary>
        /// Cancel the timer started by <see cref="DeferOfflineAdjustDeviceNetworkStatus" /> if it exists.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns><c>true</c> if the timer wasn't complete, and was successfully cancelled.</returns>
        private bool CancelDeferOfflineTimer(string deviceName)
        {
            lock (this.deviceDictionaryGuardLock)
            {
                DeviceToken token;
                // Missing devices and devices with no pending timer both return false. The timer
                // callback relies on this false to skip marking a device Offline when the offline
                // was already cancelled or the device was removed.
                if (this.deviceDictionaryByName.TryGetValue(deviceName, out token)
                    && token.DeferOfflineTimer != null)
                {
                    token.DeferOfflineTimer.Dispose();
                    token.DeferOfflineTimer = null;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adjust the device network status for the given device. When a device goes offline, the update to its
        /// status will be delayed for a number of seconds to allow for a chance to recover.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="networkStatus">The new <see cref="DeviceNetworkStatus" /> state.</param>
        /// <param name="callerName">The function from which this method was called.</param>
        private void AdjustDeviceNetworkStatus(
            string deviceName,
            DeviceNetworkStatus networkStatus,
            string callerName
            )
        {
            lock (this.deviceDictionaryGuardLock)
            {
                // Offline is never set directly. It becomes Unknown now and turns Offline 15000 ms
                // later only if no other status arrives first. For example, NoConnection at t=0
                // and KeepalivePresent at t=5 s leave the device Online and never Offline.
                if (networkStatus == DeviceNetworkStatus.Offline)
                {
                    // Use case: we receive a status of offline, but the transition may need to be delayed.
                    // Start a timer (that if completed) will update the device network status to offline
                    // asynchronously.

                    // Append caller name with additional content, to allow for better logging.
                    string deferCaller = @"defer offline from " + callerName;

                    // A timer that is already pending is kept, not restarted, so repeated Offline
                    // reports within the window do not push the deadline back.
                    DeferOfflineAdjustDeviceNetworkStatus(deviceName, deferCaller);

                    // In addition to starting the timer, we set the network status to unknown synchronously.
                    // However, after DeviceOfflineDelayMS has elapsed the device will update
                    // the network status to offline, creating a network status window which
                    // has the effect of latching the unknown state in the meantime.
                    SetDeviceNetworkStatusIfNeeded(deviceName, DeviceNetworkStatus.Unknown, deferCaller);
                }
                else
                {
                    // Use case: we receive a new status that is not offline, so we must set the new status immediately.
                    // If a timer was present due to a previous offline request, we must cancel it.
                    CancelDeferOfflineTimer(deviceName);
                    // Any status other than Offline cancels the pending timer first, so a late
                    // timer tick cannot overwrite a recovery.
                    SetDeviceNetworkStatusIfNeeded(deviceName, networkStatus, callerName);
                }
            }
        }

        /// <summary>
        /// Starts a timer to adjust the device network status to offline after a certain amount time is passed.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="callerName">The function from which this method was called.</param>
        private void DeferOfflineAdjustDeviceNetworkStatus(string deviceName, string callerName)
        {
            lock (this.deviceDictionaryGuardLock)
            {
                DeviceToken token;
                if (this.deviceDictionaryByName.TryGetValue(deviceName, out token) &&
                    token.DeferOfflineTimer == null)
                {
                    // A single shot after DeviceOfflineDelayMS; the callback runs on a thread-pool
                    // thread and takes the same lock.
                    token.DeferOfflineTimer = new Timer(this.AdjustDeviceNetworkStatusToOffline,
                                                        new DeferOfflineData(deviceName, callerName),
                                                        DeviceOfflineDelayMS,
                                                        /* Timeout.Infinite == single execution after x milliseconds */
                                                        Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Adjust the device network status to <see cref="DeviceNetworkStatus.Offline" />.
        /// </summary>
        /// <param name="state">
        /// An instance of the <see cref="DeferOfflineData" /> class containing the device
        /// name and the name of the caller from which the timer was started.
        /// </param>
        private void AdjustDeviceNetworkStatusToOffline(object state)
        {
            // Exceptions are logged here because an unhandled exception on a timer thread would
            // end the process.
            try
            {
                lock (this.deviceDictionaryGuardLock)
                {
                    DeferOfflineData deferOfflineData = state as DeferOfflineData;
                    PriroraAssert.Assert(deferOfflineData != null, "flagDeviceOfflineData != null");

                    // In case the delayed Offline status should happen (meaning we're still monitoring this device),
                    // cancel the timer, setting its reference to null, and set the corresponding Offline status.
                    if (this.CancelDeferOfflineTimer(deferOfflineData.DeviceName))
                    {
                        SetDeviceNetworkStatusIfNeeded(deferOfflineData.DeviceName, DeviceNetworkStatus.Offline, 
                            "FlagDeviceOffline from " + deferOfflineData.CallerName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"FlagDeviceOffline failed with {ex}");

            }
        }

        /// <summary>
        /// Set the <see cref="DeviceNetworkStatus" /> if there was a transition, and signal its update to
        /// <see cref="DeviceStatusUpdated" /> eventually invoking the user's update handler.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="networkStatus">The new <see cref="DeviceNetworkStatus" /> state.</param>
        /// <param name="caller">The function from which this method was called.</param>
        private void SetDeviceNetworkStatusIfNeeded(string deviceName, DeviceNetworkStatus networkStatus, string caller)
        {
            lock (this.deviceDictionaryGuardLock)
            {
                DeviceToken token;
                if (this.deviceDictionaryByName.TryGetValue(deviceName, out token))
                {
                    DeviceNetworkStatus? lastNetworkStatus = token.NetworkStatus;

                    // Nothing to do as the device network status has not changed.

                    if (lastNetworkStatus != null && lastNetworkStatus == networkStatus)
                    {
                        return;
                    }

                    // The cached status is updated under the lock but announced afterwards, so two
                    // threads may call the handler in either order.
                    token.NetworkStatus = networkStatus;
                }
            }

            // Don't hold lock while calling out to 'updateHandler'.
            this._environment.UpdateHandler(
                                        () =>
                                            {
                                                // A device that went offline is asked to reconfirm itself.
                                                if (networkStatus == DeviceNetworkStatus.Offline)
                                                {
                                                    ((NetworkNode)FetchDevice(deviceName))?.Reconfirm(false);
                                                }
                                                // This runs inside the delegate given to the update
                                                // handler, so the handler decides the thread and
                                                // timing of the event and the Reconfirm call.
                                                this.DispatchDeviceNetworkStatusUpdated(
                                                    new DeviceStatusEventArgs(deviceName, (NodeNetworkStatus)networkStatus),
                                                    caller);
                                            });
        }

        /// <summary>
        /// Called to dispatch a device network status change through the <see cref="DeviceStatusUpdated" /> event.
        /// </summary>
        /// <param name="deviceStatusEventArgs">
        /// The <see cref="DeviceStatusEventArgs" /> that is to be passed in the event args of the
        /// event.
        /// </param>
        /// <param name="caller">The function from which this method was called.</param>
        /// <remarks>
        /// Note: The specified <see cref="DeviceStatusEventArgs" /> is not checked to see if it is actually different
        /// from the status currently in the cache and so may be a no-op.
        /// </remarks>
        private void DispatchDeviceNetworkStatusUpdated(DeviceStatusEventArgs deviceStatusEventArgs, string caller)
        {
            this.Log.TraceEvent(
                TraceEventType.Information,
                0,
                $"Device \"{deviceStatusEventArgs.DeviceName}\" state is now {deviceStatusEventArgs.Status} from {caller}");

            // Subscribers are invoked synchronously on whatever thread the update handler uses.
            this.DeviceStatusUpdated?.Invoke(this, deviceStatusEventArgs);
        }

        /// <summary>
        /// State kept for a monitored device: its last network status and the deferred offline timer.
        /// </summary>
        /// <remarks>Guarded by <see cref="deviceDictionaryGuardLock" />.</remarks>
        private class DeviceToken
        {
            /// <summary>
            /// Member variable accessor.
            /// </summary>
            public Timer DeferOfflineTimer { get; set; }

            /// <summary>
            /// Member variable accessor.
            /// </summary>
            public DeviceNetworkStatus? NetworkStatus { get; set; }
        }

        /// <summary>
        /// This object is used as the state when starting a timer through
        /// <see cref="DeferOfflineAdjustDeviceNetworkStatus" />.
        /// </summary>
        private class DeferOfflineData
        {
            /// <summary>
            /// Device we are processing.
            /// </summary>
            private readonly string _deviceName;
            /// <summary>
            /// Name of the caller that started the timer.
            /// </summary>
            private readonly string _callerName;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="deviceName">Device name.</param>
            /// <param name="callerName">Caller name.</param>
            public DeferOfflineData(string deviceName, string callerName)
            {
                this._deviceName = deviceName;
                this._callerName = callerName;
            }

            /// <summary>
            /// Member variable accessor.
            /// </summary>
            public String DeviceName
            {
                get { return this._deviceName; }
            }

            /// <summary>
            /// Member variable accessor.
            /// </summary>
            public String CallerName
            {
                get { return this._callerName; }
            }
        }

        /// <summary>
        /// Frees all resources owned by this <see cref="KeepaliveServer" /> instance.
        /// </summary>
        public void Dispose()
        {
            this.DisposePrivate(true);
        }

        /// <summary>
        /// Frees resources.
        /// </summary>
        /// <param name="disposing">If managed resources are disposing or not.</param>
        private void DisposePrivate(bool disposing)
        {
            // The first call does all the work, and later calls do nothing. Clearing the event
            // first stops listeners from hearing any status changes raised during teardown.
            if (disposing && !this._disposed)
            {
                DeviceStatusUpdated = null;

                RequestMonitoringMessages(false);
                lock (this.deviceDictionaryGuardLock)
                {
                    // Timers are disposed before the dictionary is cleared; afterwards their
                    // tokens can no longer be reached.
                    foreach (String deviceName in DeviceNames)
                    {
                        CancelDeferOfflineTimer(deviceName);
                    }
                    deviceDictionaryByName.Clear();
                }
                // ConMonClient branch object is owned and will be disposed of elsewhere.
                if (this._conMonClient != null)
                {
                    // The client is only detached here, not disposed, because its lifetime is
                    // managed elsewhere.
                    this._conMonClient.Disconnected -= ConMonClient_Disconnected;
                    this._conMonClient = null;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Determine whether Dante has rx status <see cref="RxStatus.NoConnection" /> for the given device.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns><c>true</c> if the rx status is <see cref="RxStatus.NoConnection" />, else <c>false</c>.</returns>
        private bool DeviceNameHasNoConnectionKeepaliveSubscription(string deviceName)
        {
            RxStatus? rxStatus = FetchKeepaliveRxStatus(deviceName);
            // A device that is not monitored, or has no subscription, yields null here, which
            // never equals NoConnection.
            return rxStatus == RxStatus.NoConnection;
        }
    }

}
