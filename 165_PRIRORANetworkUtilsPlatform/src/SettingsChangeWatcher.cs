/*
 * Watches the machine's network adapters and tells registered receivers when an adapter's hardware
 * state or IP configuration differs from what the receiver currently reports. NetworkChange
 * address and availability events, and on-demand forced checks, all lead to one pass. Under a
 * single lock, that pass compares WMI hardware data first and then IP settings for each matching
 * receiver. Receivers are keyed by unique identifier and are added under the same lock. When a
 * known adapter shows a device error after detection has finished, the hardware check also tries
 * to restart it and blocks the pass while it waits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.NetworkUtils.Platform
{
    public class SettingsChangeWatcher : Singleton<SettingsChangeWatcher> {

        /// <summary>
        /// Loop bound for restart attempts in each pass. Every failed attempt costs a five-second
        /// wait, so two attempts keep the pass, and the lock, busy for about ten seconds.
        /// </summary>
        const int MaxRestartAttemptAfterInit = 2;

        // This WMI query is faster, but be aware that VMware network adapters are not treated
        // as physical adapters by Windows, and therefore they will not fire events.
        const string AllNetworkInterfacesQueryStr = "SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=\"True\"";

        // Key - adapter unique identifier
        readonly Dictionary<string, IAdapterChangeReceiver> m_receivers;
        /// <summary>
        /// Looks up IP settings from an interface GUID string during the IP pass.
        /// </summary>
        readonly NetworkInterfaceUtils m_ifUtils = new NetworkInterfaceUtils();

        /// <summary>
        /// Guards m_receivers and makes whole check passes run one at a time. Because of it, a
        /// registration never happens in the middle of an enumeration and two events never compare
        /// at once.
        /// </summary>
        private readonly object m_lock = new object();

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SettingsChangeWatcher", SourceLevels.Information);

        /// <summary>
        /// The dictionary is created before the handlers are attached, so an event that fires at
        /// once still finds it ready. The NetworkChange events are raised on background threads, so
        /// handlers can overlap and rely on m_lock to run in turn.
        /// </summary>
        public SettingsChangeWatcher() {
            m_receivers = new Dictionary<string, IAdapterChangeReceiver>();

            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        /// <summary>
        /// The first registration for an identifier is kept. A later receiver with the same
        /// identifier is logged as an error and dropped, and the original stays in place. A newly
        /// added receiver is first checked on the next pass.
        /// </summary>
        public void AddChangeReceiver(IAdapterChangeReceiver receiver) {
            lock (m_lock) {
                if (!m_receivers.ContainsKey(receiver.UniqueIdentifier)) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Add adapter with identifier {0}({1}) to receivers list.", 
                        receiver.UniqueIdentifier,
                        receiver.ConnectionName);
                    m_receivers.Add(receiver.UniqueIdentifier, receiver);
                } else { // There should be only one receiver/adapter with the same uuid
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate adapter with identifier {0}({1})",
                        receiver.UniqueIdentifier,
                        receiver.ConnectionName);
                }
            }
        }

        /// <summary>
        /// Runs a full pass on a thread-pool task and returns at once, so the caller is not held up
        /// by WMI queries or restart waits. An exception is logged, then rethrown into the task
        /// only when UnhandledExceptionsTerminateProcess is set; otherwise it ends here.
        /// </summary>
        public void ForceCheckForSettingsChanges() {
            Task.Run(() => {
                try {
                    ThreadManager.AddAndSetDebugName("Force Check Network Adapter Settings Change");
                    CheckForSettingsChanges();
                } catch (Exception e) {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(ForceCheckForSettingsChanges)}: Exception: {e}");
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                } finally {
                    // Runs whether or not the exception was rethrown, so the debug name is always
                    // cleared.
                    ThreadManager.ClearDebugName();
                }
            });
        }

        /// <summary>
        /// Runs the same full pass as an address change. The availability flag is only logged and
        /// does not filter which adapters are checked.
        /// </summary>
        void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) {
            ThreadManager.AddAndSetDebugName("Network Adapter Availability Change");
            s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(OnNetworkAvailabilityChanged)} available={e.IsAvailable}");

            CheckForSettingsChanges();
            ThreadManager.ClearDebugName();
        }

        /// <summary>
        /// Runs the pass on the event's own thread and blocks that thread for the whole pass,
        /// including any restart waits.
        /// </summary>
        void OnNetworkAddressChanged(object sender, EventArgs eventArgs) {
            ThreadManager.AddAndSetDebugName("Network Adapter Settings Change");
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(OnNetworkAddressChanged)}");

            CheckForSettingsChanges();
            ThreadManager.ClearDebugName();
        }

        /// <summary>
        /// Hardware is checked before IP, so within one pass a receiver hears about enable or error
        /// changes before its IP changes. Holding m_lock across both stops two triggers from mixing
        /// their steps.
        /// </summary>
        void CheckForSettingsChanges() {
            lock (m_lock) {
                CheckForAdapterHardwareChanges();
                CheckForAdapterIpSettingsChanges();
            }
        }

        // Checks each adapter which is known for changes in enabled status.
        void CheckForAdapterHardwareChanges() {
            try {
                // Millisecond tick count for the elapsed-time trace. Integer subtraction still
                // gives the right span if the counter wraps between the two reads.
                int start = Environment.TickCount;
                
                 // Filter adapters.
                 var scope = new ManagementScope("\\\\.\\ROOT\\cimv2");
                 // No WMI query is made once shutdown has begun, but the elapsed-time trace below
                 // still runs.
                 if (!LifetimeManagement.ApplicationHasBegunShuttingDown) { 
                     using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(AllNetworkInterfacesQueryStr))) {
                         using (var results = searcher.Get()) {
                             foreach (ManagementBaseObject mo in results) {
                                 // The searcher, the result collection and each returned object
                                 // are all disposed through using blocks, even when a comparison
                                 // throws.
                                 using (mo) {
                                     var uid = AdapterWmiUtils.GetAdapterUniqueIdentifier(mo);
                                     // Adapters with no registered receiver are skipped. The
                                     // lookup works only if this identifier matches the key used
                                     // in AddChangeReceiver.
                                     if (m_receivers.TryGetValue(uid, out var adapter)) {
                                         s_trace.TraceEvent(TraceEventType.Verbose, 0,
                                             "Got guid = {0} for adapter {1}({2})",
                                             adapter.GuidStr,
                                             adapter.UniqueIdentifier,
                                             adapter.ConnectionName);

                                         // Got components.
                                         var newHwSettings = AdapterWmiUtils.GetHwSettings(mo);
                                         CheckHwSettingsChanged(adapter, newHwSettings);
                                     }
                                 }
                             }
                         }
                     }
                 }
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(CheckForAdapterHardwareChanges)} took {Environment.TickCount - start}");
            } catch (Exception e) {
                // An exception ends the hardware pass for all remaining adapters. It is caught
                // here, so the IP pass still runs.
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckForAdapterHardwareChanges: Exception {0}", e);
            }
        }

        void CheckForAdapterIpSettingsChanges() {
            try {
                int start = Environment.TickCount;
                
                // GetAllNetworkInterfaces is called only once. The Select is lazy, so each
                // Contains below scans this same snapshot again rather than querying the system
                // again.
                var ifacesIds = NetworkInterface.GetAllNetworkInterfaces().Select(f => f.Id);

                // Only receivers whose GuidStr matches the Id of an interface present now are
                // checked. A receiver for a missing interface gets neither a notification nor an
                // error trace.
                foreach (var current in m_receivers.Where(r => ifacesIds.Contains(r.Value.GuidStr))) {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Checking IP settings for \"{0}({1}) - {2}\"",
                        current.Value.UniqueIdentifier,
                        current.Value.ConnectionName,
                        current.Value.GuidStr);
                    
                    var newIpSettings = m_ifUtils.GetIpSettings(current.Value.GuidStr);

                    // A null result is logged and the receiver is not notified, and the loop moves
                    // on to the next receiver.
                    if (newIpSettings != null) {
                        CheckIpSettingsChanged(current.Value, newIpSettings);
                    } else {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            "CheckForAdapterIpSettingsChanges: Could not get IP settings for {0}({1})",
                            current.Value.UniqueIdentifier,
                            current.Value.ConnectionName);
                    }
                }

                s_trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"{nameof(CheckForAdapterIpSettingsChanges)} took {Environment.TickCount - start}");
            } catch (Exception e) {
                // The try wraps the whole loop, so an exception on one adapter skips every adapter
                // after it in this pass.
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckForAdapterIpSettingsChanges: Exception {0}", e);
            }
        }

        /// <summary>
        /// Compares the receiver's current hardware settings with a fresh WMI snapshot using
        /// HwSettings.Equals. It logs each field that differs among those it knows, then notifies
        /// the receiver once.
        /// </summary>
        void CheckHwSettingsChanged(IAdapterChangeReceiver adapter, HwSettings newHwSettings) {
            var oldSettings = adapter.CurrentHwSettings;

            if (oldSettings.Equals(newHwSettings) == false) {
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "HwChange change detected for {0} ({1})",
                    adapter.UniqueIdentifier,
                    newHwSettings.NetConnectionId);

                if (newHwSettings.Enabled != oldSettings.Enabled) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') Enabled change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.Enabled,
                        newHwSettings.Enabled);
                }

                if (newHwSettings.MediaConnectionStatus != oldSettings.MediaConnectionStatus) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') media state change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.MediaConnectionStatus.GetUserDescription(),
                        newHwSettings.MediaConnectionStatus.GetUserDescription());
                }

                if (newHwSettings.LastErrorCode != oldSettings.LastErrorCode) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') last error code change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.LastErrorCode,
                        newHwSettings.LastErrorCode);
                }

                if (newHwSettings.ConfigManagerErrCode != oldSettings.ConfigManagerErrCode) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') config manager error code change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.ConfigManagerErrCode,
                        newHwSettings.ConfigManagerErrCode);
                }

                if (newHwSettings.ErrorDescription != oldSettings.ErrorDescription) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') last error description change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.ErrorDescription,
                        newHwSettings.ErrorDescription);
                }

                // The next pass compares against whatever CurrentHwSettings returns after this
                // call. If the receiver does not pick up the new settings, the same change is
                // reported again.
                adapter.HardwareSettingsChanged(newHwSettings);
            }

            // Cannot restart adapter during init.
            if (newHwSettings.ConfigManagerErrCode != ConfigManagerErrorCode.DeviceOk && AdapterConfig.HasDetectionFinished()) {
                // We only care about the adapters with errors because certain actions may have caused them
                // to go down.
                s_trace.TraceEvent(TraceEventType.Error, 0, "Adapter error code: {0}", newHwSettings.ConfigManagerErrCode);
                // Makes up to two attempts to restart the adapter.
                for (int i = 0; i < MaxRestartAttemptAfterInit; ++i) {
                    // Need to get config again as it may be removed by the time we reach here; just betting to the lifetime of the adapter.
                    var adapterCfg = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapter.UniqueIdentifier);

                    // A null here ends all remaining attempts, not just this one.
                    if (adapterCfg == null) {
                        // Adapter might be  no longer there to allow restart.
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"Adapter {adapter.UniqueIdentifier}({adapter.ConnectionName}) restart operation aborted. Adapter configuration is null");

                        break;
                    }

                    // The restart block sits outside the change check, so an adapter that stays in
                    // error is restarted on every pass, not only when its state changes. Example:
                    // attempt 1 still reports an error and attempt 2 reports DeviceOk. That makes
                    // two restarts, about ten seconds of waiting and one error trace.
                    adapterCfg.RestartAdapter();

                    // Wait 5 seconds and verify if restart was successful.
                    Thread.Sleep(5000);

                    // Result can be null because adapter was removed when waiting for it to become available.
                    var errCode = adapterCfg?.GetConfigManagerErrorCode();

                    // A null errCode is not DeviceOk, so it counts as a failed attempt and is
                    // logged with an empty code.
                    if (errCode == ConfigManagerErrorCode.DeviceOk) {
                        break;
                    }

                    // Logs a one-based attempt number. After the second failure the loop ends with
                    // the adapter still in error, and the next pass in which the error remains
                    // tries again.
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        $"Adapter {adapter.UniqueIdentifier}({adapter.ConnectionName}) restart attempt {i + 1}. Error code: {errCode}");
                }
            }
        }

        /// <summary>
        /// Uses the IpSettings overload of Equals, which compares all ten fields, but only six of
        /// them get their own trace below. A change only in IpAddr, or only in the APIPA,
        /// multiple-address or conflict flags, still notifies the receiver. In that case the
        /// summary trace shows the flags through ToString but never shows IpAddr.
        /// </summary>
        void CheckIpSettingsChanged(IAdapterChangeReceiver adapter, IpSettings newIpSettings) {
            var oldSettings = adapter.CurrentIpSettings;

            if (!newIpSettings.Equals(oldSettings)) {
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "{0}: change detected for {1} (GUID '{2}', UniqueId '{3}') old=\"{4}\" new=\"{5}\"",
                    nameof(CheckIpSettingsChanged),
                    adapter.ConnectionName,
                    adapter.GuidStr,
                    adapter.UniqueIdentifier,
                    oldSettings,
                    newIpSettings);

                if (newIpSettings.IpEnabled != oldSettings.IpEnabled) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') IP Enabled change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.IpEnabled,
                        newIpSettings.IpEnabled);
                }

                if (newIpSettings.UnvalidatedIpAddress != oldSettings.UnvalidatedIpAddress) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') IP address change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.UnvalidatedIpAddress,
                        newIpSettings.UnvalidatedIpAddress);
                }

                if (newIpSettings.NetMask != oldSettings.NetMask) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') IP netmask change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.NetMask,
                        newIpSettings.NetMask);
                }

                if (newIpSettings.DnsAddrs != oldSettings.DnsAddrs) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') IP DNS address change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.DnsAddrs,
                        newIpSettings.DnsAddrs);
                }

                if (newIpSettings.Gateway != oldSettings.Gateway) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') IP gateway change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.Gateway,
                        newIpSettings.Gateway);
                }

                if (newIpSettings.DhcpMode != oldSettings.DhcpMode) {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "Adapter '{0}' (GUID '{1}', UniqueId '{2}') DHCP mode change from \"{3}\" to \"{4}\"",
                        adapter.ConnectionName,
                        adapter.GuidStr,
                        adapter.UniqueIdentifier,
                        oldSettings.DhcpMode,
                        newIpSettings.DhcpMode);
                }

                // The baseline is adapter.CurrentIpSettings. If the receiver does not reflect
                // newIpSettings there, the same difference is detected and reported again on the
                // next pass.
                adapter.IpSettingsChanged(newIpSettings);
            }
        }
    }
}
